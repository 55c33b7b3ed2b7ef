// Temporary stand-in for Lepo.i18n.Translator until the Lepo.i18n stand-in lands: delete this file after merging it.
namespace Lepo.i18n
{
    internal static class Translator
    {
        public static string String(string key) => key;
    }
}
