/*
 * Base downloader that pairs one music item with the HTTP client handed to DownloadClient, and
 * keeps the item in a read-only field for subclasses.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Downloaders.Base;
using ELRIBEX.Components.Helpers;
using System.Net.Http;

namespace ELRIBEX.Components.Downloaders
{
    public class MusicDownloaderBase : DownloadClient
    {
        /// <summary>
        /// Set once in the constructor. Subclasses read it to build file names, find URLs and write
        /// tags.
        /// </summary>
        protected readonly NewMusic Music;

        /// <summary>
        /// Without an explicit client, the one from DorrolixHttp.NewHttpClient is used.
        /// </summary>
        public MusicDownloaderBase(NewMusic Music) : this(Music, GarmeTo.DorrolixHttp.NewHttpClient())
        {
        }

        public MusicDownloaderBase(NewMusic Music, HttpClient client) : base(client)
        {
            this.Music = Music;
        }
    }
}
