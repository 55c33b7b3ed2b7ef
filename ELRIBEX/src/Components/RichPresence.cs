/*
 * Drives Discord Rich Presence from application state. The Discord class turns app states (idle,
 * listening, browsing, settings, viewing a song) into details and state text. Each of its methods
 * swallows exceptions, and the status setters do nothing while the DiscordEnable setting is off.
 * DicordStatusManager is one shared instance that owns the DiscordRpcClient and keeps the last
 * pushed presence. It ignores updates until the client reports ready, and pushes only when the
 * text changed or the timestamp is reset. DiscordStatus holds the default text, assets and
 * download button, partly read from DynamicValues.
 */
using DiscordRPC;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Data;
using static JadShazamAPI.Civertor;

namespace ELRIBEX.Components
{
    public class DiscordStatuses
    {
        /// <summary>
        /// Viewing and Browsing contain a {0} slot that string.Format fills with the song or
        /// section title.
        /// </summary>
        public static string Idle = "Idle";
        public static string Searching = "Searching for a Song";
        public static string Viewing = "Viewing {0}";
        public static string Browsing = "Browsing {0}";
        public static string InSettings = "Settings";
    }
    public class Discord
    {
        public static void SetStatus_Idle()
        {
            try
            {
                if (!Settings.Instance.DiscordEnable)
                    return;

                // ResetButtons pushes the presence on its own, dropping any song button left by
                // SetStatus_Viewing before the text changes.
                DicordStatusManager.Instance.ResetButtons();
                // Keeps the existing timestamp, so the elapsed time shown continues from the last
                // reset.
                DicordStatusManager.Instance.UpdatePresence("Ready to recognize music", DiscordStatuses.Idle, resetTimestamp: false);
            }
            catch (Exception)
            {
            }
        }
        public static void SetStatus_Searching()
        {
            try
            {
                if (!Settings.Instance.DiscordEnable)
                    return;

                DicordStatusManager.Instance.ResetButtons();
                // Resetting the timestamp restarts the elapsed time for each new listen and forces
                // a push even when the text is unchanged.
                DicordStatusManager.Instance.UpdatePresence("Listening…", DiscordStatuses.Searching, resetTimestamp: true);
            }
            catch (Exception)
            {
            }
        }

        public static void SetStatus_Listening(JadShazamAPI.Components.Enums.DeviceType deviceType)
        {
            try
            {
                if (!Settings.Instance.DiscordEnable)
                    return;

                // Unknown device types fall back to the generic label.
                string modeText = deviceType switch
                {
                    JadShazamAPI.Components.Enums.DeviceType.File => "File",
                    JadShazamAPI.Components.Enums.DeviceType.Microphone => "Microphone",
                    JadShazamAPI.Components.Enums.DeviceType.Desktop => "Desktop",
                    _ => "Device"
                };

                DicordStatusManager.Instance.ResetButtons();
                DicordStatusManager.Instance.UpdatePresence($"Listening ({modeText})…", DiscordStatuses.Searching, resetTimestamp: true);
            }
            catch { }
        }


        public static void SetStatus_Browsing(string sectionTitle)
        {
            try
            {
                if (!Settings.Instance.DiscordEnable)
                    return;

                DicordStatusManager.Instance.ResetButtons();
                // A null title becomes empty, which gives the state "Browsing ".
                DicordStatusManager.Instance.UpdatePresence("Browsing", string.Format(DiscordStatuses.Browsing, sectionTitle ?? ""), resetTimestamp: false);
            }
            catch { }
        }


        public static void SetStatus_Settings(string? section = null)
        {
            try
            {
                if (!Settings.Instance.DiscordEnable)
                    return;

                DicordStatusManager.Instance.ResetButtons();
                // A blank section gives plain "Settings"; otherwise the state reads, for example,
                // "Settings — Audio".
                DicordStatusManager.Instance.UpdatePresence(
                    "Adjusting settings",
                    string.IsNullOrWhiteSpace(section) ? DiscordStatuses.InSettings : $"{DiscordStatuses.InSettings} — {section}",
                    resetTimestamp: false
                );
            }
            catch { }
        }


        public static void SetStatus_Viewing(NewMusic music)
        {
            try
            {
                if (!Settings.Instance.DiscordEnable)
                    return;

                // No song, or an empty FullName, falls back to the idle status instead of showing
                // an empty title.
                if (music is null)
                {
                    SetStatus_Idle();
                    return;
                }

                string songTitle = music.FullName ?? "";
                if (string.IsNullOrEmpty(songTitle))
                {
                    SetStatus_Idle();
                    return;
                }

                // The share link template comes from DynamicValues and is formatted with the song
                // Id.
                string? shareUrl = DynamicValues.Instance.Get("mra.share", "https://app.example/?id={0}").Format(music.Id);

                // Unlike the other statuses, buttons are not reset first, so with no link the
                // buttons of the last presence stay in place.
                if (!string.IsNullOrEmpty(shareUrl))
                    DicordStatusManager.Instance.UpdateButtons(new Button
                    {
                        Label = "Open song",
                        Url = shareUrl!
                    });

                DicordStatusManager.Instance.UpdatePresence("Viewing song details", string.Format(DiscordStatuses.Viewing, songTitle), resetTimestamp: false);
            }
            catch (Exception)
            {
            }
        }
        public static void Reset()
        {
            try
            {
                // Pushing the default first resets the cached details and state. The idle update
                // that follows is then compared against the default text, which differs, so it is
                // pushed.
                DicordStatusManager.Instance.SetPresence(DicordStatusManager.DiscordStatus.Default);

                SetStatus_Idle();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turning presence on restores the default and then the idle presence; turning it off
        /// clears the presence on the client without disposing it.
        /// </summary>
        internal static void Set_Enabled(bool discordEnable)
        {
            try
            {
                if (discordEnable)
                {
                    Reset();
                }
                else
                {
                    DicordStatusManager.Instance.GetDiscord().ClearPresence();
                }
            }
            catch (Exception)
            {
            }
        }
    }
    public class DicordStatusManager
    {
        /// <summary>
        /// Set to null only by the finalizer.
        /// </summary>
        DiscordRPC.DiscordRpcClient discord;
        /// <summary>
        /// Set once the client raises OnReady; until then, Check makes the update methods return
        /// without doing anything.
        /// </summary>
        bool initComplete = false;
        public DiscordRPC.DiscordRpcClient GetDiscord()
            => discord;
        /// <summary>
        /// Guards lastPresence and the last_ fields in the update methods.
        /// </summary>
        private readonly object _presenceLock = new object();
        /// <summary>
        /// The presence last pushed, or the default before any push; the update methods edit it and
        /// push it again.
        /// </summary>
        RichPresence lastPresence;
        /// <summary>
        /// Last text pushed, compared ordinally in UpdatePresence to skip pushes that would change
        /// nothing.
        /// </summary>
        string last_state;
        string last_details;
        private DicordStatusManager()
        {
            lastPresence = DiscordStatus.Default.GetRichPresence();
            // Initialize starts the connection; readiness is reported later through OnReady.
            discord = new DiscordRpcClient("YOUR_DISCORD_APP_ID");
            discord.OnReady += Discord_OnReady1;
            discord.Initialize();
        }

        /// <summary>
        /// Pushes the presence held so far (the default at startup) when presence is enabled, then
        /// marks the manager ready.
        /// </summary>
        private void Discord_OnReady1(object sender, DiscordRPC.Message.ReadyMessage args)
        {
            if (Settings.Instance.DiscordEnable)
            {
                SetPresence(lastPresence);
            }

            initComplete = true;
        }

        private bool Check()
        {
            if (discord == null || !initComplete)
                return false;

            return true;
        }
        /// <summary>
        /// Pushes only when details or state differ from the last pushed values, or when a
        /// timestamp reset is asked for. For example, two SetStatus_Browsing calls for the same
        /// section send one update. A null argument is stored as empty text but remembered as null.
        /// </summary>
        public void UpdatePresence(string details, string state, bool resetTimestamp = false)
        {
            if (!Check())
                return;

            lock (_presenceLock)
            {
                bool changed = false;

                if (!string.Equals(details, last_details, StringComparison.Ordinal))
                {
                    lastPresence.Details = details ?? string.Empty;
                    last_details = details;
                    changed = true;
                }

                if (!string.Equals(state, last_state, StringComparison.Ordinal))
                {
                    lastPresence.State = state ?? string.Empty;
                    last_state = state;
                    changed = true;
                }

                if (resetTimestamp)
                {
                    lastPresence.Timestamps = Timestamps.Now;
                    changed = true;
                }

                if (changed)
                {
                    SetPresence(lastPresence);
                }
            }
        }

        public void UpdateButtons(Button button)
        {
            if (!Check())
                return;
            lock (_presenceLock)
            {
                // The download button always comes first, followed by the given one.
                lastPresence.Buttons = new Button[] { DiscordStatus.DownloadButton, button };

                SetPresence(lastPresence);
            }
        }

        public void ResetButtons()
        {
            if (!Check())
                return;
            lock (_presenceLock)
            {
                lastPresence.Buttons = new Button[] { DiscordStatus.DownloadButton };
                SetPresence(lastPresence);
            }
        }
        /// <summary>
        /// Sets a whole status, with its fresh timestamp, then records its text so later
        /// UpdatePresence calls compare against it.
        /// </summary>
        public void SetPresence(DicordStatusManager.DiscordStatus status)
        {
            if (status == null) return;

            SetPresence(status.GetRichPresence());
            last_details = status.Details;
            last_state = status.State;
        }


        public void SetPresence(RichPresence status)
        {
            if (status is null) return;
            // Default assets are applied to every pushed presence, and the result becomes the
            // lastPresence that later updates edit.
            status = status.WithAssets(DicordStatusManager.DiscordStatus.DefaultAssets);
            discord.SetPresence(status);

            // En güncel RichPresence snapshot’ı
            lastPresence = status;
        }

        /// <summary>
        /// Created when the class is first used; creating it also starts the client connection.
        /// </summary>
        public static DicordStatusManager Instance = new DicordStatusManager();
        /// <summary>
        /// Disposes the client when the manager is finalized.
        /// </summary>
        ~DicordStatusManager()
        {
            discord?.Dispose();
            discord = null;
        }

        public class DiscordStatus
        {
            public string? Details, State;
            public Assets assets;
            public Button[] buttons;
            static DiscordStatus @default;
            /// <summary>
            /// Built on first access and cached for the rest of the run, together with the
            /// DynamicValues reads made at that moment.
            /// </summary>
            public static DiscordStatus Default
            {
                get
                {
                    var instance = @default;

                    if (instance is null)
                        instance = new DiscordStatus()
                        {

                            Details = "MRA is a music recognition application for PC.",
                            State = "",

                            assets = new Assets()
                            {
                                LargeImageKey = DynamicValues.Instance.Get("mra.logo", "https://app.example/images/logo.png"),
                                LargeImageText = "MRA",
                                SmallImageKey = "",
                                SmallImageText = ""
                            },
                            buttons = new Button[] {
                                new Button()
                                {
                                    Label = "Download",
                                    Url = DynamicValues.Instance.Get("mra.download", "https://app.example/")
                                }
                            }
                        };
                    @default = instance;
                    return instance;
                }
            }

            static Assets? _defaultAssets;
            public static Assets DefaultAssets
            {
                get
                {
                    var instance = _defaultAssets;

                    if (instance is not null)
                        return instance;
                    else
                    {
                        // Cached only once DynamicValues reports its fetch complete. Before that,
                        // a new instance is built on each access, so values read before then are
                        // not kept.
                        if (DynamicValues.Instance.IsGetComplete)
                        {
                            instance = new Assets()
                            {
                                LargeImageKey = DynamicValues.Instance.Get("mra.logo", "https://app.example/images/logo.png"),
                                LargeImageText = "MRA"
                            };

                            _defaultAssets = instance;
                            return instance;
                        }
                        else
                        {
                            instance = new Assets()
                            {
                                LargeImageKey = DynamicValues.Instance.Get("mra.logo", "https://app.example/images/logo.png"),
                                LargeImageText = "MRA"
                            };
                            return instance;
                        }
                    }
                }
            }

            static Button? _defaultButton;
            public static Button DownloadButton
            {
                get
                {
                    var instance = _defaultButton;
                    if (instance is not null)
                        return instance;
                    else
                    {
                        // Same caching rule as DefaultAssets.
                        if (DynamicValues.Instance.IsGetComplete)
                        {
                            instance = new Button()
                            {
                                Label = "Download",
                                Url = DynamicValues.Instance.Get("mra.download", "https://app.example/")
                            };

                            _defaultButton = instance;

                            return instance;
                        }
                        else
                        {
                            instance = new Button()
                            {
                                Label = "Download",
                                Url = DynamicValues.Instance.Get("mra.download", "https://app.example/")
                            };

                            return instance;
                        }
                    }
                }
            }
            /// <summary>
            /// Each call yields a new presence whose timestamp is the moment of the call; the
            /// assets object and button array are shared with this status.
            /// </summary>
            public RichPresence GetRichPresence()
            {
                var presence = new RichPresence()
                {
                    Details = Details,
                    State = State,
                    Assets = assets,
                    Timestamps = Timestamps.Now,
                    Buttons = this.buttons
                };
                return presence;
            }
        }
    }
}
