/*
 * Helpers for opening links and ordering streaming-platform link lists. Web URLs can be tagged
 * with referral query parameters before opening. Opening tries a plain process start, then shell
 * execution, then platform-specific launchers, and logs if all fail. App URIs go through the
 * Windows launcher instead. Link dictionaries are sorted by a fixed platform rank and can be
 * compared by content.
 */
using GarmeTo;
using Newtonsoft.Json;
using JadShazamAPI.Components;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using Windows.Management.Deployment;
using Windows.System;
using Debugg = GarmeTo.Debugg;

namespace ELRIBEX.Components.Scripts
{
    public class Misc
    {
        /// <summary>
        /// Keys are case-sensitive, so "shazam" and "Shazam" rank separately. A key missing from
        /// this table makes OrderList give up sorting.
        /// </summary>
        static readonly Dictionary<string, int> platformOrder = new()
        {
            { "spotify", 0 },
            { "youtube", 1 },
            { "appleMusic", 2 },
            { "soundcloud", 3 },
            { "shazam", 4 },
            { "Shazam", 5 },
            { "deezer", 6 },
            { "youtubeMusic", 7 },
            { "other", 8 },
        };

        public static void OpenUrlAttachRef(string url) {
            if (string.IsNullOrEmpty(url))
                return;

            // Only strings starting with "http" get the tracking parameters. Other schemes and
            // file paths pass through unchanged.
            if (url.StartsWith("http")) {
                url = url?.AppendQueryParam(
                    ("ref", "MRA"),
                    ("utm_source", "mra.example"),
                    ("utm_medium", "desktop_app")
                );
            }

            OpenUrl(url);
        }

        public static void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            Debugg.WriteLine("Opening URL : " + url);

            try
            {
                // First attempt; any failure falls through to shell execution, then to the per-OS
                // fallbacks below.
                Process.Start(url);
            }
            catch
            {
                try
                {
                    Process.Start(new ProcessStartInfo(url)
                    {
                        UseShellExecute = true
                    });
                }
                catch (Exception)
                {
                    try
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // Carets escape ampersands for the Windows command shell before the
                            // URL is passed to shell execution again.
                            if(url.StartsWith("http"))
                                url = url.Replace("&", "^&");

                            Process.Start(new ProcessStartInfo(url)
                            {
                                UseShellExecute = true
                            });
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            Process.Start("xdg-open", url);
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                        {
                            Process.Start("open", url);
                        }
                        else
                        {
                            // Rethrows the shell-execution error on unknown platforms, so the
                            // catch below logs it.
                            throw;
                        }
                    }
                    catch
                    {
                        Debugg.WriteLine("There has been an error while opening url or file.");
                    }
                }
            }
        }

        public static async Task<bool> OpenApp(string appUrl, LauncherOptions? options = null)
        {
            Debugg.WriteLine("Opening url in app:  " + appUrl);

            try
            {
                options ??= new LauncherOptions();
                // A malformed URI throws in the Uri constructor and is reported as false, as is
                // any launcher failure.
                return await Launcher.LaunchUriAsync(new Uri(appUrl), options);
            }
            catch(Exception e)
            {
                Debugg.WriteLine("Error opening app:  " + e.Message);
                return false;
            }
        }

        // Parse the link test and order it then give it back
        public static Dictionary<string, string> OrderList(Dictionary<string, string> list)
        {
            // A key absent from platformOrder throws. The input is then returned unsorted.
            Dictionary<string, string> _links = list;

            try
            {
                return _links.OrderBy(link => platformOrder[link.Key]).ToDictionary(pair => pair.Key, pair => pair.Value);
            }
            catch (Exception ex)
            {
                Debugg.WriteLine("Error while ordering list : " + ex.Message);
            }

            return list;
        }

        internal static bool AreDictionriesSame(Dictionary<string, string> currentLinks, Dictionary<string, string> links)
        {
            // Two nulls also count as different.
            if (links == null || currentLinks == null)
                return false;

            if (links.Count != currentLinks.Count)
                return false;

            foreach (var kvp in links)
            {
                // Same count plus every key matching with an ordinal value comparison means equal,
                // regardless of order.
                if (!currentLinks.TryGetValue(kvp.Key, out var value) || value != kvp.Value)
                    return false;
            }

            return true;
        }
    }
}
