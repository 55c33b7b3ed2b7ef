/*
 * Builds and shows support prompts as overlays and snackbars. The two async entry points ask
 * SupportPromptPolicy first, build an overlay lazily through IOverlay.Create, await the display,
 * and only then record the prompt. Value moments use a corner notification, and soft limits use a
 * centered modal. The primary button of both goes through OpenSupport, which snoozes further
 * prompts before it opens the supporter page or falls back to a configured link. Titles and
 * descriptions come from the switch helpers at the end of the file, and any enum value they do not
 * list gets generic text.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ELRIBEX.Views.Overlay;
using ELRIBEX.Support;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Scripts;

namespace ELRIBEX.Support
{
    public static class SupportOverlays
    {
        /// <summary>
        /// Builds a notification-style card anchored to the bottom right, inset 24 on the right and
        /// bottom.
        /// </summary>
        private static SupportOverlay CreateValueMomentOverlay(SupportMoment moment)
        {
            return new SupportOverlay(
                GetTitle(moment),
                GetDescription(moment),
                primaryButton: "Support MRA",
                secondaryButton: "Not now",
                onPrimary: OpenSupport,
                true,
                style: OverlayStyle.Notification,
                horizontalAlignment: HorizontalAlignment.Right,
                verticalAlignment: VerticalAlignment.Bottom,
                margin: new Thickness(0, 0, 24, 24),
                iconText: "❤"
            );
        }

        /// <summary>
        /// Builds a centered modal. Its top margin of 90 is larger than its other sides.
        /// </summary>
        private static SupportOverlay CreateSoftLimitOverlay(SupportLimit limit)
        {
            return new SupportOverlay(
                GetTitle(limit),
                GetDescription(limit),
                primaryButton: "Support MRA",
                secondaryButton: "Cancel",
                onPrimary: OpenSupport,
                true,
                style: OverlayStyle.Modal,
                horizontalAlignment: HorizontalAlignment.Center,
                verticalAlignment: VerticalAlignment.Center,
                margin: new Thickness(24, 90, 24, 24),
                iconText: "⚑"
            );
        }

        public static async Task ShowValueMomentAsync(SupportMoment moment, IOverlayDisplay display)
        {
            // Returns without showing anything when prompts are disabled, snoozed, or inside the
            // cooldown.
            if (!SupportPromptPolicy.CanShow(moment)) return;

            var overlay = IOverlay.Create(() => CreateValueMomentOverlay(moment));

            await display.ShowOverlayAsync(overlay);

            // The prompt is recorded only after the awaited display call returns. If that call
            // throws, no timestamp is saved and the next CanShow check may allow the prompt again.
            SupportPromptPolicy.MarkShown(moment);
        }

        public static async Task ShowSoftLimitAsync(SupportLimit limit, IOverlayDisplay display)
        {
            if (!SupportPromptPolicy.CanShow(limit)) return;

            var overlay = IOverlay.Create(() => CreateSoftLimitOverlay(limit));
            await display.ShowOverlayAsync(overlay);

            SupportPromptPolicy.MarkShown(limit);
        }

        /// <summary>
        /// Checks only the disable flag, not the snooze or the cooldown, and does not record the
        /// prompt, so it can repeat.
        /// </summary>
        public static void ShowGentleReminder()
        {
            if (SupportPromptStateStore.Instance.State.DisablePrompts) return;

            try
            {
                // Any failure while showing the snackbar is swallowed, so the reminder never
                // interrupts the caller.
                MainWindow.Instance.ShowSnackBar(
                    "Enjoying MRA? Support its development and unlock exclusive features!",
                    "MRA",
                    HugeIconsWPF.HugeIconSymbol.HelpCircleIcon,
                    6500,
                    Wpf.Ui.Controls.ControlAppearance.Secondary
                );
            }
            catch
            {
                // ignore
            }
        }

        private static void OpenSupport()
        {
            try
            {
                // Recording the click starts the 30-day snooze, so even a click that fails to open
                // anything silences prompts for that time.
                SupportPromptPolicy.MarkSupportClicked();
            }
            catch
            {
                // ignore persistence errors
            }

            try
            {
                // The first choice is the in-app supporter page. Any exception falls through to
                // the external link.
                ELRIBEX.Views.Pages.New_2026.Settings.SettingsPageNew.Instance.ShowSupporterPage();
            }
            catch
            {
                try
                {
                    // The link comes from DynamicValues under the given key, with the literal as
                    // the default. Errors here are ignored too.
                    Misc.OpenUrl(DynamicValues.Instance.Get("mra.sub.url", "https://support.example/#tiers"));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Titles for value moments. Unlisted moments get the generic title.
        /// </summary>
        private static string GetTitle(SupportMoment moment)
        {
            switch (moment)
            {
                case SupportMoment.SongIdentified:
                    return "Glad that helped";
                case SupportMoment.PlaylistCreated:
                    return "Playlist created";
                case SupportMoment.SyncedLyricsUsed:
                    return "Synced lyrics unlocked";
                default:
                    return "Support MRA";
            }
        }

        private static string GetDescription(SupportMoment moment)
        {
            switch (moment)
            {
                case SupportMoment.SongIdentified:
                    return "If MRA saved you time, consider supporting its development.";
                case SupportMoment.PlaylistCreated:
                    return "If you’re enjoying MRA, supporting helps keep it sustainable.";
                case SupportMoment.SyncedLyricsUsed:
                    return "Support helps fund features like synced lyrics and discovery.";
                default:
                    return "Support helps keep MRA sustainable.";
            }
        }

        /// <summary>
        /// Titles for soft limits, which follow the same fallback pattern as the descriptions
        /// below.
        /// </summary>
        private static string GetTitle(SupportLimit limit)
        {
            switch (limit)
            {
                case SupportLimit.BackupSlots:
                    return "Backup slots reached";
                case SupportLimit.PublicPlaylists:
                    return "Public playlists limit reached";
                case SupportLimit.ExtendedDiscovery:
                    return "Discovery limit reached";
                default:
                    return "Limit reached";
            }
        }

        private static string GetDescription(SupportLimit limit)
        {
            switch (limit)
            {
                case SupportLimit.BackupSlots:
                    return "You’ve reached the free backup slot limit. Supporting unlocks more slots.";
                case SupportLimit.PublicPlaylists:
                    return "You’ve reached the free public playlist limit. Supporting unlocks more.";
                case SupportLimit.ExtendedDiscovery:
                    return "You’ve reached the free discovery depth limit. Supporting unlocks more.";
                default:
                    return "You’ve reached a free limit. Supporting unlocks more.";
            }
        }
    }
}
