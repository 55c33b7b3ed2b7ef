/*
 * Each test gets a fresh class instance, so it has its own temporary storage folder, and
 * `ELRIBEX_STORAGE_DIR` points there only after `SignInWithHistory` runs. `SignInWithHistory`
 * signs a user in by saving a FirebaseData user and then reloading FirebaseControl. It also builds
 * a History whose two lists are stored in compressed files in that folder. Dispose restores the
 * variable, deletes the saved user and removes the folder, so the next test in the collection does
 * not start signed in. The "Services" collection shares ServicesFixture and keeps these classes
 * from running in parallel with each other.
 */
using ELRIBEX.Components.Data;
using ELRIBEX.Components.firebase;
using Firebase.Auth;
using JadShazamAPI;
using JadShazamAPI.Components;
using JadShazamAPI.Components.New;
using Xunit;

namespace ELRIBEX.Tests
{
    /// <summary>
    /// Cloud backup through FirebaseBackupControl: the signed-in user is the one FirebaseData holds, the
    /// storage stand-in writes under a temp ELRIBEX_STORAGE_DIR, and restored songs are filled in by the
    /// recognition service's catalog.
    /// </summary>
    [Collection("Services")]
    public class BackupTests(ServicesFixture services) : IDisposable
    {
        private readonly string storage = Directory.CreateTempSubdirectory("elribex-storage").FullName;
        /// <summary>
        /// Environment variables are process-wide, so the value from before the test is kept here
        /// and put back in Dispose for the other tests that read it.
        /// </summary>
        private readonly string before = Environment.GetEnvironmentVariable("ELRIBEX_STORAGE_DIR");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ELRIBEX_STORAGE_DIR", before);
            // Removes the user SignInWithHistory saved. This runs even when the test signed out
            // already.
            new FirebaseData().DeleteUser();
            Directory.Delete(storage, true);
        }

        /// <summary>
        /// Songs carry only an id and one artist, so the title checked after a restore ("Song A"
        /// for 501) can only come from the catalog.
        /// </summary>
        private static NewMusic Song(string id) => new() { ShazamId = id, Artists = { Identifier.FromName("Artist " + id) } };

        /// <summary>
        /// Sorted so the assertions do not depend on the order the lists keep after a merge.
        /// </summary>
        private static string[] Ids(MusicList list) => list.GetMusicList().Select(m => m.ShazamId).Order().ToArray();

        private History SignInWithHistory(string uid)
        {
            Environment.SetEnvironmentVariable("ELRIBEX_STORAGE_DIR", storage);
            FirebaseData.SaveNewUser(new FirebaseData.UserDal(new UserInfo { Uid = uid }, new FirebaseCredential { IdToken = "token-" + uid }));
            // Reloaded after the user file changes, as the signed-out test also does, so
            // FirebaseControl works with the user just saved.
            FirebaseControl.ReloadControlInstance();
            var history = new History(new CompressedSaveFile(Path.Combine(storage, "h.gz"), ""), new CompressedSaveFile(Path.Combine(storage, "l.gz"), ""), null);
            // Two history songs and one liked song give the slot counts (2, 1) checked after the
            // upload.
            history.MusicHistory.SetMusicList([Song("501"), Song("502")]);
            history.LikedHistory.SetMusicList([Song("502")]);
            return history;
        }

        [Fact]
        public async Task UploadThenRestoreMergingOrReplacingThenDelete()
        {
            Assert.NotNull(services.Address);
            var history = SignInWithHistory("user-1");
            Assert.True(await FirebaseBackupControl.UploadBackup(0));
            Assert.True(File.Exists(Path.Combine(storage, "app-storage.example", "user_data", "user-1", "backup_slot_0.backup")));
            var info = await FirebaseBackupControl.GetBackupHolderInfo();
            Assert.True(info.slots[0].IsBackedUp);
            Assert.Equal((2, 1), (info.slots[0].HistoryMusicAmount, info.slots[0].LikedMusicAmount));

            // History merges (answer: no), liked songs are replaced (answer: yes); titles come from the catalog.
            history.MusicHistory.SetMusicList([Song("503")]);
            history.LikedHistory.SetMusicList([Song("504")]);
            int asked = 0;
            // Both local lists are non-empty (503 and 504), so both callbacks run and asked ends
            // at 2. History 503 merged with the backup's 501 and 502 gives 501, 502, 503. Liked
            // 504 replaced by the backup gives 502.
            Assert.True(await FirebaseBackupControl.LoadBackup(0, () => { asked++; return Task.FromResult(false); }, () => { asked++; return Task.FromResult(true); }));
            Assert.Equal(2, asked);
            Assert.Equal(["501", "502", "503"], Ids(history.MusicHistory));
            Assert.Equal(["502"], Ids(history.LikedHistory));
            Assert.Equal("Song A", history.MusicHistory.Find("501").Title);

            // Replace; an empty local list is replaced without asking.
            history.LikedHistory.SetMusicList([]);
            // History is replaced by the backup's 501 and 502, dropping 503. The liked callback
            // would throw, so the load succeeding proves an empty list is not asked about.
            Assert.True(await FirebaseBackupControl.LoadBackup(0, () => Task.FromResult(true), () => throw new InvalidOperationException("not asked when empty")));
            Assert.Equal(["501", "502"], Ids(history.MusicHistory));
            Assert.Equal(["502"], Ids(history.LikedHistory));

            Assert.True(await FirebaseBackupControl.DeleteBackup(0));
            Assert.False(FirebaseBackupControl.BackupHolderInfo.slots[0].IsBackedUp);
            Assert.False(File.Exists(Path.Combine(storage, "app-storage.example", "user_data", "user-1", "backup_slot_0.backup")));
        }

        [Fact]
        public async Task MissingBackupsAndNoUserFail()
        {
            SignInWithHistory("user-2");
            // Shown is a static list shared by every test, so it is emptied before counting this
            // test's errors.
            FirebaseErrors.Shown.Clear();
            // Nothing stored in the slot: the error is shown and the calls fail.
            Assert.False(await FirebaseBackupControl.DeleteBackup(3));
            // Slot 3 was never uploaded. Each failing call adds one error, which is why the count
            // is 2, each with a NotFound HTTP inner exception.
            Assert.False(await FirebaseBackupControl.LoadBackup(3, () => Task.FromResult(true), () => Task.FromResult(true)));
            Assert.Equal(2, FirebaseErrors.Shown.Count);
            Assert.All(FirebaseErrors.Shown, e => Assert.Equal(System.Net.HttpStatusCode.NotFound, (e.InnerException as HttpRequestException)?.StatusCode));
            // Not a supporter (billing stand-in): no slots.
            Assert.Equal(-1, await FirebaseBackupControl.GetSlotAmount());

            // Signed out: nothing is uploaded.
            new FirebaseData().DeleteUser();
            FirebaseControl.ReloadControlInstance();
            Assert.False(FirebaseControl.IsLoggedIn());
            Assert.False(await FirebaseBackupControl.UploadBackup(1));
            // Not even the user_data folder exists, so the upload stopped before touching storage.
            Assert.False(Directory.Exists(Path.Combine(storage, "app-storage.example", "user_data")));
        }
    }
}
