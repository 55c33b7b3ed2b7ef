using System.Collections.Generic;

namespace TranslationDownloader
{
    /// <summary>The launch data's language section: the language the server chose (from the app's and the OS's), and the ones it has.</summary>
    public class LanguageJson
    {
        public string code;
        public string requested;
        public List<string> available;
    }
}
