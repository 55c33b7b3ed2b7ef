/*
 * Backs up and restores the user's music history and liked list in Firebase Storage under
 * user_data/<uid>/. Each slot is a JSON file, and info.json holds per-slot metadata that is
 * mirrored in the static BackupHolderInfo. Uploads and deletes change the slot file first and then
 * rewrite info.json from that in-memory copy. Call GetBackupHolderInfo first, otherwise the
 * rewritten info holds only this session's slot changes. Failures return false or null, and
 * Firebase storage errors are also shown through FirebaseErrors.
 */
using Firebase.Storage;
using JadShazamAPI.Components.New.Saves;
using ELRIBEX.Components.Data.Backup;
using ELRIBEX.New_2026.Supporters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ELRIBEX.Components.firebase
{
    public class FirebaseBackupControl
    {
        private static readonly string name_format = "backup_slot_{0}.backup";
        private static readonly string infoFile = "info.json";

        private static FirebaseControl FirebaseControl => FirebaseControl.Instance;

        public static BackupHolderInfo BackupHolderInfo { get; private set; } = new();

        public static async Task<int> GetSlotAmount()
        {
            // Supporters get 10 slots; everyone else gets -1 rather than 0.
            if (await SupporterSystem.IsSupporter(SupporterSystem.SupporterTiers.Supporter))
                return 10;

            return -1;
        }

        public static async Task<BackupHolderInfo?> GetBackupHolderInfo()
        {
            try
            {
                // If the file is missing or any other step fails, the catch returns null and the
                // previously cached BackupHolderInfo stays in place.
                var download = GetDbPath(infoFile);
                var url = await download.GetDownloadUrlAsync();
                if (string.IsNullOrEmpty(url))
                    return null;

                var client = GarmeTo.DorrolixHttp.GetClient();
                var infoJson = await client.GetHttpClient().GetStringAsync(url);

                if (string.IsNullOrEmpty(infoJson))
                    return null;

                var info = JsonConvert.DeserializeObject<BackupHolderInfo>(infoJson);
                if (info != null)
                {
                    // A successful read replaces the shared copy that UploadBackup and
                    // DeleteBackup later change and upload again.
                    BackupHolderInfo = info;
                    return BackupHolderInfo;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static async Task UploadBackupInfo()
        {
            if (BackupHolderInfo is null)
                return;

            // Nothing is uploaded while there are no slot entries, so an empty info never
            // overwrites the remote file.
            if (BackupHolderInfo.slots is null || BackupHolderInfo.slots.Count < 1)
                return;

            try
            {
                var download = GetDbPath(infoFile);

                await download.PutAsync(BackupHolderInfo.GetStream());
            }
            catch (Exception)
            {

            }
        }

        private static FirebaseStorageReference GetDbPath(string filename)
        {
            // This needs a signed-in user. Without one, the dereference throws, and every caller
            // catches that as a general failure.
            var uid = FirebaseControl.Client.User.Uid;
            return Utils.Storage.Child("user_data").Child(uid).Child(filename);
        }

        private static BackupData GetBackupData()
        {
            var historyTask = JadShazamAPI.History.Instance.MusicHistory.GetMusicList().ToMusicBackupEnumerable();
            var likedTask = JadShazamAPI.History.Instance.LikedHistory.GetMusicList().ToMusicBackupEnumerable();

            var data = new BackupData
            {
                LikedMusics = likedTask.ToArray(),
                History = historyTask.ToArray(),
            };

            return data;
        }

        private static string GetSlotName(int slot)
        {
            // Slot 3 maps to "backup_slot_3.backup".
            return string.Format(name_format, slot);
        }

        public static async Task<bool> UploadBackup(int slot)
        {
            var path = GetSlotName(slot);
            var result = false;

            // The snapshot is taken outside the try, so an exception while reading local history
            // reaches the caller instead of returning false.
            var data = GetBackupData();

            try
            {
                var download = GetDbPath(path);
                Stream stream = data.GetStream();

                await download.PutAsync(stream);

                result = true;
            }
            catch (FirebaseStorageException fex)
            {
                FirebaseErrors.ShowError(fex);
                result = false;
            }
            catch (Exception)
            {
                result = false;
            }

            if (result)
            {
                // The counts come from the same snapshot that was uploaded, and the date is stored
                // in UTC.
                BackupHolderInfo.slots[slot] = new BackupHolderInfo.BackupDataInfo
                {
                    IsBackedUp = true,
                    BackupDate = DateTime.UtcNow,

                    HistoryMusicAmount = data.History.Count(),
                    LikedMusicAmount = data.LikedMusics.Count()
                };

                // UploadBackupInfo swallows its own failures, so true is still returned when only
                // the metadata update failed.
                await UploadBackupInfo();
            }

            return result;
        }

        public static async Task<bool> DeleteBackup(int slot)
        {
            try
            {
                var path = GetSlotName(slot);
                var download = GetDbPath(path);

                // If the delete throws, the slot entry is left unchanged and false is returned.
                await download.DeleteAsync();

                BackupHolderInfo ??= new BackupHolderInfo();

                // DateTime.MinValue and zero counts mark the slot as empty in the uploaded info.
                BackupHolderInfo.slots[slot] = new BackupHolderInfo.BackupDataInfo
                {
                    IsBackedUp = false,

                    HistoryMusicAmount = 0,
                    LikedMusicAmount = 0,

                    BackupDate = DateTime.MinValue
                };

                // As in UploadBackup, a failed info.json upload still leads to true.
                await UploadBackupInfo();
                return true;
            }
            catch (FirebaseStorageException fex)
            {
                FirebaseErrors.ShowError(fex);
            }
            catch (Exception)
            {

            }

            return false;
        }

        public static async Task<bool> LoadBackup(int slot, Func<Task<bool>> AskOverwriteTheCurrenthistory, Func<Task<bool>> AskOverwriteTheCurrentLikedMusics)
        {
            try
            {
                var path = GetSlotName(slot);

                var download = GetDbPath(path);
                var url = await download.GetDownloadUrlAsync();

                var client = GarmeTo.DorrolixHttp.GetClient();
                var json = await client.GetHttpClient().GetStringAsync(url);

                if (string.IsNullOrEmpty(json))
                    return false;

                var data = JsonConvert.DeserializeObject<BackupData>(json);
                if (data is null)
                    return false;

                if (data.History != null && data.History.Any())
                {
                    // Conversion starts on the thread pool before the user is asked, so the prompt
                    // and the conversion overlap. The conversion is awaited in both branches.
                    var musics = Task.Run(() => data.History.ToMusicEnumerable(false));

                    // The user is asked only when the current list is non-empty. A true answer
                    // replaces the list, and false appends the backup's entries.
                    if (JadShazamAPI.History.Instance.MusicHistory.GetMusicList().Count > 0 ? await AskOverwriteTheCurrenthistory() : true)
                        JadShazamAPI.History.Instance.MusicHistory.SetMusicList(await musics);
                    else
                        JadShazamAPI.History.Instance.MusicHistory.AddRange(await musics);
                }

                // Liked songs go through the same ask, replace or append steps, independent of the
                // history answer. Null or empty sections of the backup are skipped.
                if (data.LikedMusics != null && data.LikedMusics.Any())
                {
                    var musics = Task.Run(() => data.LikedMusics.ToMusicEnumerable(false));

                    if (JadShazamAPI.History.Instance.LikedHistory.GetMusicAmount() > 0 ? await AskOverwriteTheCurrentLikedMusics() : true)
                        JadShazamAPI.History.Instance.LikedHistory.SetMusicList(await musics);
                    else
                        JadShazamAPI.History.Instance.LikedHistory.AddRange(await musics);
                }

                return true;

            }
            catch (FirebaseStorageException fex)
            {
                FirebaseErrors.ShowError(fex);
            }
            catch (Exception)
            {

            }

            return false;
        }
    }
}
