/*
 * Data types for artist pages and the colours they are drawn with. ArtistCard is the short form of
 * an artist. Artist is the full record with links, albums, songs, similar artists and next-page
 * URLs, and it derives from Errorable so it can carry an error message and report itself invalid.
 * ResolvedMusicColors wraps MusicColors so each colour switches to a fixed monotone pair when the
 * user setting or a constructor flag asks for it. When the app theme changes, it tells whichever
 * IUpdateColors is attached.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using Wpf.Ui.Appearance;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Helpers;
using System.Collections.Generic;

namespace ELRIBEX.Components.MRA_Backend.Types
{
    public class ArtistCard
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Biography { get; set; } = "";
        public string BornOrFormed { get; set; } = "";
        public string Origin { get; set; } = "";
        public string[] Genres { get; set; }
        /// <summary>
        /// Empty string when Genres is null. Otherwise the genres are joined with a comma and
        /// space, so {"Pop","Rock"} gives "Pop, Rock".
        /// </summary>
        public string GenreStr => Genres == null ? "" : string.Join(", ", Genres);
        public string ImageUrl { get; set; }
        public MusicColors Colors { get; set; }
        public string Url { get; set; }
        
        /// <summary>
        /// Joins origin and born/formed with a middle dot when both are set, so Origin "X" and
        /// BornOrFormed "Y" give "X · Y". Otherwise it returns whichever is set, or an empty string
        /// if BornOrFormed is null.
        /// </summary>
        public string LocationInfo 
        { 
            get 
            {
                if (!string.IsNullOrEmpty(Origin) && !string.IsNullOrEmpty(BornOrFormed))
                    return $"{Origin} · {BornOrFormed}";
                return !string.IsNullOrEmpty(Origin) ? Origin : BornOrFormed ?? "";
            }
        }
    }

    public class ArtistLinks
    {
        public string appleMusic { get; set; }
        public string spotify { get; set; }
        public string youtube { get; set; }
        public string instagram { get; set; }
        public string tiktok { get; set; }
        public string twitter { get; set; }
        public string facebook { get; set; }
        public string website { get; set; }
        public string shazamUrl { get; set; }
    }

    public class Artist : Errorable
    {
        public ArtistLinks Links;
        public string Id { get; set; }
        public string Name { get; set; }
        public string Biography { get; set; }
        public string BornOrFormed { get; set; }
        public string Origin { get; set; }
        public string[] Genres { get; set; }
        public string GenreStr => Genres == null ? "" : string.Join(", ", Genres);
        public string Url { get; set; }
        public ResolvedMusicColors Colors { get; set; }
        public string ImageUrl { get; set; }

        public List<string> AlbumIds { get; set; }
        public List<AlbumCard> AlbumCards { get; set; }
        public List<AlbumCard> LatestRelease { get; set; }
        public List<AlbumCard> FeaturedAlbums { get; set; }
        public List<NewMusic> Songs { get; set; }
        public List<ArtistCard> Artists { get; set; }

        public MRAErrorCodes ErrorCode { get; set; }
        public string NextSongsUrl { get; set; }
        public string NextAlbumsUrl { get; set; }
        public string NextSimilarArtistsUrl { get; set; }

        public override bool IsValid() => !string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(Name);
        
        /// <summary>
        /// Valid only with both a non-empty Id and Name. An artist built here has neither, so
        /// IsError is true for it and GetError returns the message.
        /// </summary>
        public static Artist GetErrorData(string error)
        {
            var a = new Artist();
            a.SetError(error);
            return a;
        }
    }


    /// <summary>
    /// Base for results that may fail. Each subclass decides validity, and the error message is
    /// stored on its own and can stay null even while IsError is true.
    /// </summary>
    public abstract class Errorable
    {
        private string _errorMessage;
        public abstract bool IsValid();
        public bool IsError() => !IsValid();

        public string GetError() => _errorMessage;
        public void SetError(string message) => _errorMessage = message;
    }

    public sealed class ResolvedMusicColors : MusicColors
    {
        public static readonly Color Dark_MonotoneTextColor = Color.FromArgb(255, 254, 254, 254);
        public static readonly Color Dark_MonotoneBackgroundColor = Color.FromArgb(255, 31, 31, 31);

        private IUpdateColors updateColorsObject;
        private readonly bool overridePreferMonotoneValue;
        // Held weakly behind one static theme handler, so the static event does not keep every
        // instance alive.
        private static readonly List<System.WeakReference<ResolvedMusicColors>> liveInstances = new List<System.WeakReference<ResolvedMusicColors>>();
        /// <summary>
        /// Set once the shared handler is subscribed, so ApplicationThemeManager.Changed gets a
        /// single subscription however many instances are built. It is read and written only under
        /// the liveInstances lock.
        /// </summary>
        private static bool themeHandlerAttached;

        public IUpdateColors UpdateColorsObject
        {
            get => updateColorsObject;
            set => updateColorsObject = value;
        }

        public ResolvedMusicColors(bool overridePreferMonotoneValue = false)
        {
            // Each construction first prunes references whose targets were collected and then
            // registers this instance, so the list does not grow with dead entries.
            lock (liveInstances)
            {
                liveInstances.RemoveAll(r => !r.TryGetTarget(out _));
                liveInstances.Add(new System.WeakReference<ResolvedMusicColors>(this));
                if (!themeHandlerAttached)
                {
                    ApplicationThemeManager.Changed += OnApplicationThemeChanged;
                    themeHandlerAttached = true;
                }
            }
            this.overridePreferMonotoneValue = overridePreferMonotoneValue;
        }

        /// <summary>
        /// Live targets are copied out under the lock and called after it is released, so an
        /// UpdateColors call that builds new instances cannot change the list while it is being
        /// walked.
        /// </summary>
        private static void OnApplicationThemeChanged(ApplicationTheme currentApplicationTheme, System.Windows.Media.Color systemAccent)
        {
            var targets = new List<ResolvedMusicColors>();
            lock (liveInstances)
            {
                liveInstances.RemoveAll(r => !r.TryGetTarget(out _));
                foreach (var r in liveInstances)
                    if (r.TryGetTarget(out var t)) targets.Add(t);
            }
            foreach (var t in targets)
                t.ApplicationThemeManager_Changed(currentApplicationTheme, systemAccent);
        }

        /// <summary>
        /// Theme changes reach the colours only through UpdateColorsObject. With none attached,
        /// nothing happens.
        /// </summary>
        private void ApplicationThemeManager_Changed(ApplicationTheme currentApplicationTheme, System.Windows.Media.Color systemAccent)
        {
            UpdateColorsObject?.UpdateColors();
        }

        private static bool PreferMonotone => Data.Settings.Instance.PreferMonotoneColors;
        private static bool IsDarkMode => Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme() == Wpf.Ui.Appearance.ApplicationTheme.Dark;
        /// <summary>
        /// In dark mode the monotone text uses the light constant and the background uses the dark
        /// one. In light mode the two are swapped.
        /// </summary>
        private static Color MonotoneTextColor => IsDarkMode ? Dark_MonotoneTextColor : Dark_MonotoneBackgroundColor;
        private static Color MonotoneBackgroundColor => IsDarkMode ? Dark_MonotoneBackgroundColor : Dark_MonotoneTextColor;

        /// <summary>
        /// The constructor flag forces monotone colours regardless of the PreferMonotoneColors
        /// setting.
        /// </summary>
        private bool IsMonotonePreferd => overridePreferMonotoneValue || PreferMonotone;

        /// <summary>
        /// These properties hide the base ones with new, so code holding the object as MusicColors
        /// still gets the base colours. Only a ResolvedMusicColors reference sees the monotone
        /// switch.
        /// </summary>
        new public Color Background
        {
            get => IsMonotonePreferd ? MonotoneBackgroundColor : BackgroundColorNonMonotone;
        }

        /// <summary>
        /// The monotone main text colour is mixed slightly toward black with a factor of 0.12
        /// instead of being used as is.
        /// </summary>
        new public Color TextColor1
        {
            get => IsMonotonePreferd 
                ? ColorValueLerper.LerpDrawing(MonotoneTextColor, Color.Black, 0.12f) 
                : TextColor1NonMonotone;
        }

        new public Color TextColor2
        {
            get => IsMonotonePreferd ? MonotoneTextColor : TextColor2NonMonotone;
        }

        new public Color TextColor3
        {
            get => IsMonotonePreferd ? MonotoneTextColor : TextColor3NonMonotone;
        }

        /// <summary>
        /// Private aliases for the base colours, used by the properties above when monotone is off.
        /// </summary>
        private new Color BackgroundColorNonMonotone => base.Background;
        private new Color TextColor1NonMonotone => base.TextColor1;
        private new Color TextColor2NonMonotone => base.TextColor2;
        private new Color TextColor3NonMonotone => base.TextColor3;

        private static Color AdjustForTheme(Color primary, Color secondary)
        {
            bool isPrimaryDark = primary.GetLuminance() < 0.5;
            bool isSecondaryDark = secondary.GetLuminance() < 0.5;

            if (IsDarkMode)
            {
                if (!isPrimaryDark) primary = Swap(primary, secondary);
                if (!isSecondaryDark) secondary = Swap(secondary, primary);
            }
            else
            {
                if (isPrimaryDark) primary = Swap(primary, secondary);
                if (isSecondaryDark) secondary = Swap(secondary, primary);
            }
            return primary;
        }

        private static Color Swap(Color a, Color b) => b;
    }

    /// <summary>
    /// Holds the same two values as the dark monotone constants in ResolvedMusicColors, with no
    /// theme switching.
    /// </summary>
    public static class MonotonePalette
    {
        public static readonly System.Drawing.Color Background = System.Drawing.Color.FromArgb(255, 31, 31, 31);
        public static readonly System.Drawing.Color Text = System.Drawing.Color.FromArgb(255, 254, 254, 254);
    }
}
