// Test doubles for the WPF-bound members StartDataGetter.cs calls (App, MainWindow, Settings) and the
// launch-data classes that live in WPF files (Message, MraPlaylistData), so the real StartDataGetter runs in the tests.
namespace ELRIBEX
{
    public static class App
    {
        public static void RunOnUIAction(Action action) => action();
    }

    public static class MainWindow
    {
        public static Shell Instance { get; } = new();

        public class Shell
        {
            public int OfflinePrompts;
            public void ShowCheckInternetConnection() => Interlocked.Increment(ref OfflinePrompts);
        }
    }
}

namespace ELRIBEX.Components.Data
{
    public class Settings
    {
        public static Settings Instance { get; } = new();
        public string Language { get; set; } = "en";
    }
}

namespace ELRIBEX.Components.Helpers { }

namespace ELRIBEX.Components.Message
{
    public class Message
    {
        public string id;
        public string MessageContent;
    }
}

namespace ELRIBEX.New_2026.MRA_Playlists
{
    public class MraPlaylistData { }
}
