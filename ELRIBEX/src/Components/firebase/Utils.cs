/*
 * Turns backed-up music records into NewMusic objects and caches them across the process.
 * ToMusicAsync and ToMusic choose an id and return a cached result if there is one. Otherwise they
 * build the music from the backup, optionally fill in details, and cache it. GetMusics runs the
 * async conversion over a list in batches of five. Storage gets its auth token from the current
 * Firebase user through a factory.
 */
using Firebase.Storage;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Data.Backup;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELRIBEX.Components.firebase
{
    public static class Utils
    {
        private const int MaxConcurrentGet = 5;

        public static FirebaseStorage Storage = new FirebaseStorage("app-storage.example", new FirebaseStorageOptions
        {
            AuthTokenAsyncFactory = async () => await FirebaseControl.Instance.Client.User.GetIdTokenAsync(),
            ThrowOnCancel = true,
        });

        /// <summary>
        /// The cache is keyed by Shazam id, Apple id or lookup id. No method in this class removes
        /// entries.
        /// </summary>
        private static ConcurrentDictionary<string, NewMusic?> Pairs = [];
        private static bool GetFromPair(string id, out NewMusic? music1)
        {
            // A stored null counts as a miss.
            if (Pairs.TryGetValue(id, out var result) && result is not null)
            {
                music1 = result;
                return true;
            }

            music1 = null;
            return false;
        }

        public static async Task<NewMusic>? ToMusicAsync(this BackupData.MusicBackup? musicBackup, bool FillInformation, NewMusicExtensions.MissingValuesTolerence cachingMissingValuesTolerence = default)
        {
            if (musicBackup is null)
                return null!;

            // The lookup id is the Shazam id, then the Apple id, then the ISRC. If none is
            // present, the method returns null.
            var id = musicBackup.GetShazamId();

            if (string.IsNullOrEmpty(id))
                id = musicBackup.AppleId;

            if (string.IsNullOrEmpty(id))
                id = musicBackup.ISRC;

            if (string.IsNullOrEmpty(id))
                return null!;


            if (GetFromPair(id, out var cachedMusic) && cachedMusic is not null)
                return cachedMusic;

            var music = musicBackup.GetMusic(false);

            if (FillInformation)
            {
                var got = await MusicGetter.FillMusicInformationFastAsync(music.ToMusicGetterItem());
                if (got is not null)
                {
                    music.MergeToThis(got);
                }
            }

            // Only the async path adds the music to the temporary history.
            JadShazamAPI.History.Instance.TemporaryHistory.AddIfNotExists(music);

            // The store key can differ from the lookup key. A backup with only ISRC "X" whose
            // filled music gains Shazam id "123" is cached under "123", so a later lookup by "X"
            // misses.
            var caching_id = !string.IsNullOrEmpty(music.ShazamId) ? music.ShazamId : music.AppleId;
            if (string.IsNullOrEmpty(caching_id))
                caching_id = id;

            if (!string.IsNullOrEmpty(caching_id))
                Pairs[caching_id] = music;

            return music;
        }

        public static NewMusic ToMusic(this BackupData.MusicBackup? musicBackup, bool FillInformation)
        {
            if (musicBackup is null)
                return null!;

            var id = musicBackup.GetShazamId();

            if (string.IsNullOrEmpty(id))
                id = musicBackup.AppleId;

            if (string.IsNullOrEmpty(id))
                id = musicBackup.ISRC;

            if (string.IsNullOrEmpty(id))
                return null!;


            if (GetFromPair(id, out var cachedMusic) && cachedMusic is not null) 
                return cachedMusic;

            var music = musicBackup.GetMusic(false);

            if (FillInformation)
                music.FillInformation(true);

            // Keyed like the async version: Shazam id, then Apple id, then the lookup id.
            var caching_id = !string.IsNullOrEmpty(music.ShazamId) ? music.ShazamId : music.AppleId;
            if (string.IsNullOrEmpty(caching_id))
                caching_id = id;

            // The fallback id was already checked to be non-empty, so the key here is never empty.
            Pairs[caching_id] = music;

            return music;
        }

        public static async Task<IEnumerable<NewMusic>> GetMusics(IEnumerable<BackupData.MusicBackup> musicBackups, bool forceGetDetails = false)
        {
            if (!musicBackups.Any())
                return [];

            var musics = new List<NewMusic>();

            // At most five conversions start, all of them are awaited, and then the next batch
            // begins. For example, 12 backups run as 5, 5 and 2.
            var workers = MaxConcurrentGet;

            var tasks = new Task<NewMusic>[workers];

            var arrayIndex = 0;

            foreach (var item in musicBackups)
            {
                // Null items are skipped without taking a slot in the batch.
                if (item is null) continue;

                // Details are always filled here. If any task throws, Task.WhenAll rethrows and
                // the whole call fails.
                tasks[arrayIndex] = Task.Run(() => item.ToMusicAsync(true));

                if (++arrayIndex == workers)
                {
                    arrayIndex = 0;
                    var gotMusics = await Task.WhenAll(tasks);

                    if (gotMusics != null)
                    {
                        foreach (var musicNullable in gotMusics)
                        {
                            // Results without a title or id are dropped, so the output can be
                            // shorter than the input. The order follows the input.
                            if (musicNullable is null || string.IsNullOrEmpty(musicNullable.Title) || string.IsNullOrEmpty(musicNullable.Id))
                                continue;

                            musics.Add(musicNullable);
                        }
                    }
                }

            }

            if (arrayIndex > 0)
            {
                // The array is reused, so only the first arrayIndex entries belong to the last
                // partial batch. Older tasks after them are ignored.
                var remaining = await Task.WhenAll(tasks.Take(arrayIndex));

                foreach (var musicNullable in remaining)
                {
                    if (musicNullable is null || string.IsNullOrEmpty(musicNullable.Title) || string.IsNullOrEmpty(musicNullable.Id))
                        continue;

                    musics.Add(musicNullable);
                }
            }

            return musics;
        }
    }
}
