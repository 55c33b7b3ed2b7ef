/*
 * Keeps per-install counts of successful and failed song identifications in an encrypted local
 * file, along with in-memory counts for the current run. The stored record loads lazily on the
 * first read of Data; if loading fails, a fresh record with a new identifier replaces it and is
 * saved at once. Every identification result bumps both counters, saves the file and, when the
 * "use_session" dynamic value is on, posts a "session_stats" analytics event in the background
 * with up to three attempts.
 */
using System;
using System.Text.Json;
using JadShazamAPI.Components.New;
using GarmeTo;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.firebase;
using Newtonsoft.Json;
using ELRIBEX.New_2026.Supporters;
using ELRIBEX.Support;
namespace ELRIBEX.Components
{
    public class MRA
    {
        /// <summary>
        /// The save file is created with the class, before the lazily loaded data it reads and
        /// writes.
        /// </summary>
        static MRALocalSaveFile saveFile = new MRALocalSaveFile();

        static MRALocalData? _data;

        static MRALocalData Init()
        {
            try
            {
                // The loaded or newly created record is written back right away, so a fresh
                // identifier is persisted on the very first access.
                var d = _init();
                saveFile.Save(d);
                return d;
            }
            catch (Exception ex)
            {
                // Any exception while loading or saving replaces the stored record with a new one,
                // which resets both totals and the identifier.
                var d = MRALocalData.Create();
                saveFile.Save(d);
                return d;
            }
        }

        
        static MRALocalData _init()
        {
            var load = saveFile.Load();
            if (load == null)
            {
                return MRALocalData.Create();
            }
            return load;
        }

        public static MRALocalData Data
        {
            get
            {
                // Loading happens on the first read of Data, not at startup.
                if (_data == null)
                    _data = Init();
                
                return _data;
            }
        }
        public class MRALocalData
        {
            public static MRALocalData Create() {
                
                // Each new record gets a random GUID in its standard 36-character text form as its
                // identifier.
                return new MRALocalData() { IdentifierGuid = Guid.NewGuid().ToString() };
            }
            public string IdentifierGuid { get; set; }
            public int TotalMusicIdentified { get; set; } = 0;
            public int TotalMusicIdentifyFailed { get; set; } = 0;
        }
        public class MRALocalSaveFile : EncryptedFile<MRALocalData>
        {
            protected override string GetEncrptionKey()
            {
                return "YOUR_ENCRYPTION_KEY";
            }

            protected override MRALocalData GetSaveData()
            {
                // Supplying the save data through Data means a save triggers loading first if
                // nothing has been read yet.
                return MRA.Data;
            }

            protected override string GetSaveFilePath()
            {
                return Files.MRA_DATA_FILE;
            }
        }

        /// <summary>
        /// Session counters live only in memory and start at zero on every launch of the process.
        /// </summary>
        public static int CurrentSessionIdentifiedMusicAmount = 0;
        public static int CurrentSessionIdentifyMusicFailedAmount = 0;

        static bool GetUseSession() {
            var dv = Components.Data.DynamicValues.Instance;
            // When the dynamic value is missing, sessions count as enabled.
            return dv.Get<bool>("use_session", true);
        }

        public static void IdentifiedMusic(NewMusic music, int amount = 1)
        {
            try
            {
                // The amount is added to both the session and the stored totals; with amount 2,
                // each rises by 2.
                CurrentSessionIdentifiedMusicAmount += amount;
                Data.TotalMusicIdentified += amount;
                saveFile.Save(Data);

                // A found song is a "value moment": non-supporters may see the support prompt (its policy
                // decides: 5-day cooldown, snoozed after "support", never for supporters).
                if (!SupporterSystem.IsSupporterCached())
                    App.RunOnUIAction(() => _ = SupportOverlays.ShowValueMomentAsync(SupportMoment.SongIdentified, MainWindow.Instance));

                if(GetUseSession())
                {
                    // Filling in the song's details and posting run on a pool thread with the task
                    // discarded, so the caller does not wait on the network.
                    _ = Task.Run(async ()=>
                    {
                        //fill basic informations about music (once, not on every retry).
                        await music.FillInformationAsync();
                        await PostWithRetries(() => Analytics.PostAsync(Analytics.EventData.New("session_stats",
                        ("result", "identified"),
                        ("AppleId", music.GetAppleId()),
                        ("ShazamId", music.GetShazamId()),
                        ("ISRC", music.ISRC)
                        )));
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends an analytics post, trying again 5 s later up to 3 times in all (Resolver would retry forever while
        /// the server is down, and with one already-finished task never succeed).
        /// </summary>
        private static async Task PostWithRetries(Func<Task<bool>> post)
        {
            // The delay follows every failed attempt, the third included, so three failures take
            // about 15 seconds plus request time before the log line.
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                if (await post())
                    return;
                await Task.Delay(5000);
            }
            Debugg.WriteLine("[MRA] session_stats not sent");
        }

        internal static void Save()
        {
            // Writes the current record, loading it first if it has not been read yet.
            saveFile.Save(Data);
        }

        public static void IdentifyMusicFailed()
        {
            try
            {
                CurrentSessionIdentifyMusicFailedAmount++;
                Data.TotalMusicIdentifyFailed++;
                saveFile.Save(Data);

                if (GetUseSession())
                {
                    // No song details are needed here, so the post starts directly; it runs
                    // synchronously until its first await, and the caller does not wait for it.
                    _ = PostWithRetries(() => Analytics.PostAsync(Analytics.EventData.New("session_stats",
                        ("result", "identify_failed")
                        )));
                }
            }
            catch(Exception ex) { }

        }

    }
}
