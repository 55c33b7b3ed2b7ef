using GarmeTo;
using HugeIconsWPF;
using ELRIBEX.Components.Scripts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELRIBEX.Views.CustomControls
{
    /// <summary>
    /// A platform tile: an icon above the platform's name; a click runs its <see cref="IClickAsync"/>.
    /// </summary>
    public abstract class MusicPlatformButtonBase : System.Windows.Controls.Button
    {
        private readonly TextBlock label = new() { HorizontalAlignment = HorizontalAlignment.Center, FontSize = 11, Margin = new Thickness(0, 4, 0, 0) };
        private readonly ContentControl iconHost = new() { Width = 28, Height = 28, HorizontalAlignment = HorizontalAlignment.Center };
        private IClickAsync? click;

        protected MusicPlatformButtonBase()
        {
            Margin = new Thickness(0, 0, 8, 8);
            Padding = new Thickness(10, 6, 10, 6);
            MinWidth = 72;
            Content = new StackPanel { Children = { iconHost, label } };
            Click += async (_, _) =>
            {
                if (click == null)
                    return;
                try
                {
                    await click.ClickAsync();
                }
                catch (Exception e)
                {
                    Debugg.WriteLine($"[MusicPlatformButton] {PlatformName}: {e.Message}");
                }
            };
        }

        public string PlatformName
        {
            get => label.Text;
            set => label.Text = value;
        }

        protected object? Icon
        {
            get => iconHost.Content;
            set => iconHost.Content = value;
        }

        public void SetUrl(IClickAsync clickAction) => click = clickAction;
    }

    /// <summary>A platform tile whose icon is an app resource (an image or a geometry) of the given key.</summary>
    public class MusicPlatformButtonResource : MusicPlatformButtonBase
    {
        private string iconResourceName = "";

        public string IconResourceName
        {
            get => iconResourceName;
            set
            {
                iconResourceName = value;
                Icon = TryFindResource(value) switch
                {
                    ImageSource image => new Image { Source = image },
                    Geometry geometry => new Path { Data = geometry, Fill = Foreground, Stretch = Stretch.Uniform },
                    _ => null,
                };
            }
        }
    }

    /// <summary>A platform tile with a HugeIcon, which follows the tile's foreground.</summary>
    public class MusicPlatformButtonHugeIcon : MusicPlatformButtonBase
    {
        public MusicPlatformButtonHugeIcon(HugeIconSymbol symbol)
        {
            Icon = new HugeIcon(symbol, 24);
        }
    }

    /// <summary>Opens a web address.</summary>
    public class OpenUrlClick : IClickAsync
    {
        private readonly string url;

        public OpenUrlClick(string url) => this.url = url;

        public Task ClickAsync()
        {
            Misc.OpenUrl(url);
            return Task.CompletedTask;
        }
    }

    /// <summary>Opens a Spotify link in the Spotify app ("spotify:" address), or on the web when the app is missing.</summary>
    public class OpenSpotifyClick : IClickAsync
    {
        private readonly string url;

        public OpenSpotifyClick(string url) => this.url = url;

        /// <summary>"https://open.spotify.com/artist/ID" → "spotify:artist:ID"; null when not a Spotify web link.</summary>
        public static string? ToAppUri(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.Host.EndsWith("spotify.com", StringComparison.OrdinalIgnoreCase))
                return null;
            var parts = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Where(p => !p.StartsWith("intl-")).ToArray();
            return parts.Length >= 2 ? $"spotify:{parts[0]}:{parts[1]}" : null;
        }

        public async Task ClickAsync()
        {
            string? app = ToAppUri(url);
            if (app != null && await Misc.OpenApp(app))
                return;
            Misc.OpenUrl(url);
        }
    }
}
