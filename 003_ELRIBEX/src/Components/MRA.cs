using System;
using System.Text.Json;
using JadShazamAPI.Components.New;
using GarmeTo;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.firebase;
using ELRIBEX.Monitoring.MonitoringCloud;
using Newtonsoft.Json;
using Wpf.Ui.Controls;
namespace ELRIBEX.Components
{
    public class MRA
    {
        static MRALocalSaveFile saveFile = new MRALocalSaveFile();

        static MRALocalData? _data;

        static MRALocalData Init()
        {
            try
            {
                var d = _init();
                saveFile.Save(d);
                return d;
            }
            catch (Exception ex)
            {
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
                if (_data == null)
                    _data = Init();
                
                return _data;
            }
        }
        public class MRALocalData
        {
            public static MRALocalData Create() {
                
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
                return MRA.Data;
            }

            protected override string GetSaveFilePath()
            {
                return Files.MRA_DATA_FILE;
            }
        }

        public static int CurrentSessionIdentifiedMusicAmount = 0;
        public static int CurrentSessionIdentifyMusicFailedAmount = 0;

        static bool GetUseSession() {
            var dv = Components.Data.DynamicValues.Instance;
            return dv.Get<bool>("use_session", true);
        }

        public static void IdentifiedMusic(NewMusic music, int amount = 1)
        {
            try
            {
                CurrentSessionIdentifiedMusicAmount += amount;
                Data.TotalMusicIdentified += amount;
                saveFile.Save(Data);

                if(GetUseSession())
                {
                    Resolver.ResolveBG(async ()=>
                    {
                        //fill basic informations about music.
                        await music.FillInformationAsync();
                        return await Analytics.PostAsync(Analytics.EventData.New("session_stats",
                        ("result", "identified"),
                        ("AppleId", music.GetAppleId()),
                        ("ShazamId", music.GetShazamId()),
                        ("ISRC", music.ISRC)
                        ));
                    },5);   
                }
            }
            catch (Exception ex)
            {
            }
        }

        internal static void Save()
        {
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
                    Resolver.ResolveBG(Analytics.PostAsync(Analytics.EventData.New("session_stats",
                        ("result", "identify_failed")
                        )),5);
                }
            }
            catch(Exception ex) { }

        }

    }
}
