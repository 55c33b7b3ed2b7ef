using Lepo.i18n;

namespace ELRIBEX
{
    /// <summary>
    /// App texts the code reaches through Lepo's <see cref="Translator"/> type (C# 14 static extension
    /// members), e.g. <c>Lepo.i18n.Translator.MusicCount(3)</c> gives "3 songs".
    /// </summary>
    public static class TranslatorExtensions
    {
        extension(Translator)
        {
            public static string MusicCount(int count) => Translator.PluralFormat("music.count.song", "music.count.songs", count);
        }
    }
}
