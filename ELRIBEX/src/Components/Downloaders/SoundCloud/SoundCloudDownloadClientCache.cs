/*
 * Variant of the SoundCloud download client that always saves into the SoundCloud cache folder
 * instead of the MP3 download folder, so no folder has to be chosen first.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Helpers;
using System.IO;
using System.Net.Http;

namespace ELRIBEX.Components.Downloaders.SoundCloud
{
    internal class SoundCloudDownloadClientCache : SoundCloudDownloadClient
    {
        public override bool WriteMetadata => true;
        public SoundCloudDownloadClientCache(NewMusic Music, HttpClient http = null) : base(Music, http) { }

        protected override DirectoryInfo GetDownloadDirectory()
        {
            return new DirectoryInfo(Files.MusicSoundcloudCachePath);
        }
    }
}
