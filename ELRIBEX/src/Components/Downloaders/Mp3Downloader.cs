using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Downloaders.Base;
using ELRIBEX.Components.Downloaders.SoundCloud;
using ELRIBEX.Components.Downloaders.Spotify;
using ELRIBEX.Components.Downloaders.Youtube;
using ELRIBEX.Views.Pages.New_2026.MusicActionPages;
using static ELRIBEX.Components.Downloaders.Spotify.SpotifyDownloaderClient;
using DownloadResult = ELRIBEX.Components.Downloaders.Base.DownloadClient.DownloadResult;

namespace ELRIBEX.Components.Downloaders;

public static class Mp3Downloader
{
    public static async Task Test()
    {
    }

    // Method to download music files (.mp3)
    public static async Task<DownloadResult> DownloadMp3(
        NewMusic music,
        IProgress<double>? progress = null,
        IProgress<int>? stateReporter = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // One HttpClient is shared by all sources and disposed when the method returns, so the
            // sources must not use it after the download finishes.
            using var http = new HttpClient();
            // Define the sequence of clients to try
            var clientAttempts = new List<MusicDownloaderClient>
            {
                new SoundCloudDownloadClient(music, http),
                new YoutubeMp3DownloaderClient(music, http),
                new SpotifyMp3DownloaderClient(music, DownloadUrlGetType.SpotifyExplode, http)
            };

            // Try each client in order until one succeeds
            MusicDownloadResult lastResult = MusicDownloadResult.Fail("No download attempted");

            // Sources are tried in list order and the first success wins.
            foreach (var client in clientAttempts)
            {
                lastResult = await client.Download(progress, stateReporter, cancellationToken);

                if (lastResult.Success)
                {
                    // Successfully downloaded, return it
                    return lastResult;
                }

                // A source that reports "cancel" ends the whole download; trying the next source
                // would ignore the user's cancellation. Any other failure falls through to the
                // next source.
                // No folder chosen: the next source would only ask again.
                if (lastResult.ErrorMessage == "Please select a path")
                    return lastResult;

                if (lastResult.ErrorMessage == "cancel" || cancellationToken.IsCancellationRequested)
                {
                    // If cancelled, stop trying other clients
                    lastResult.IsCancelled = true;
                    return lastResult;
                }
            }

            // If we've tried all clients and none succeeded, return the last error
            return lastResult;
        }
        catch (Exception ex)
        {
            // Exceptions thrown by a source end the whole attempt; later sources are not tried.
            return DownloadResult.Fail(ex.Message);
        }
    }

    public static async Task<DownloadResult> DownloadSynced(
        NewMusic music,
        SyncedLyricsPage.SyncedLyricProvider? provider = null,
        IProgress<double>? progress = null,
        IProgress<int>? stateReporter = null,
        Action<int>? onSongDuration = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var http = new HttpClient();
            // Define the sequence of clients to try
            var clientAttempts = new List<MusicDownloaderClient>
            {
                new SoundCloudDownloadClientCache(music, http),
                new YoutubeDownloaderClient(music, http),
                new SpotifyDownloaderClient(music, DownloadUrlGetType.SpotifyExplode, http)
            };
            
            
            foreach (var client in clientAttempts)
            {
                // Exceptions from one source are caught here so the loop can still try the
                // remaining sources.
                try
                {
                    // Each source gets the duration callback so whichever one runs can report the
                    // track length; a null callback adds nothing.
                    client.OnMusicDuration += onSongDuration;
                    var result = await client.Download(progress, stateReporter, cancellationToken);

                    // Cancellation is checked before success so a cancelled attempt never moves on
                    // to another source.
                    if (result.ErrorMessage == "cancel")
                    {
                        return result;
                    }
                    
                    if (result.Success)
                    {
                        // Successfully downloaded, return it
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    GarmeTo.Debugg.WriteLine("Error while downloading with client: " + ex.Message);
                }
            }
            
            // Per-source errors are only logged here, so when every source fails the caller gets
            // this general message rather than the last source's error, unlike DownloadMp3.
            return MusicDownloadResult.Fail("Failed to stream");
        }
        catch (Exception ex)
        {
            return DownloadResult.Fail(ex.Message);
        }
    }
    
    
}
