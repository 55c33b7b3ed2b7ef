// Test doubles of the app types the linked cloud-backup files name that need WPF or the MRA server (StartDataGetter itself is linked, see MraDoubles.cs).
using Firebase.Storage;

namespace ELRIBEX.Components.firebase
{
    /// <summary>Records the errors instead of showing them in the main window.</summary>
    public static class FirebaseErrors
    {
        public static List<FirebaseStorageException> Shown { get; } = [];
        public static void ShowError(FirebaseStorageException ex) => Shown.Add(ex);
    }
}

namespace ELRIBEX.New_2026.MRA_Playlists
{
    public class MraPlaylistControl
    {
        public static MraPlaylistControl Instance { get; } = new();
        public Task ResetAsync() => Task.CompletedTask;
    }
}

namespace ELRIBEX.New_2026.Supporters
{
    /// <summary>The billing stand-in's answer: not a supporter.</summary>
    public static partial class SupporterSystem
    {
        public static Task<bool> IsSupporter(SupporterTiers tier = SupporterTiers.Supporter) => Task.FromResult(false);
        public static void InvalidateCache() { }
    }
}
