/*
 * Gives a clickable tile a translucent background that switches between a hover tint and a rest
 * tint, picked for the current light or dark app theme. While loaded, it subscribes to theme
 * changes so the tint follows theme switches. A click creates an empty playlist only after the
 * supporter check passes.
 */
using ELRIBEX.Components;
using Wpf.Ui.Appearance;
using System.Windows.Input;
using System.Windows.Media;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using UserControl = System.Windows.Controls.UserControl;

namespace ELRIBEX.Views.CustomControls
{
    public partial class CreatePlaylist_PItem : UserControl
    {
        public CreatePlaylist_PItem()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                // Removing before adding keeps a repeated Loaded event from attaching a second
                // handler.
                ApplicationThemeManager.Changed -= Theme_Changed;
                ApplicationThemeManager.Changed += Theme_Changed;
                ChangeBorderBackgroundColor(false);
            };
            Unloaded += (s, e) => ApplicationThemeManager.Changed -= Theme_Changed;
            // Sets the tint at construction, before any Loaded event fires.
            ChangeBorderBackgroundColor(false);
        }

        ~CreatePlaylist_PItem()
        {
            ApplicationThemeManager.Changed -= Theme_Changed;
        }

        private void Theme_Changed(ApplicationTheme currentTheme, Color systemAccent)
        {
            // Always resets to the rest tint, even when the pointer is over the tile.
            ChangeBorderBackgroundColor(false);
        }

        private bool isDarkMode => ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark;
        private void ChangeBorderBackgroundColor(bool isOver)
        {
            // Hex strings are ARGB: light mode uses gray at alpha 0x96 (about 59% opacity), while
            // dark mode uses white at 0x08 or 0x15 (about 3% or 8%).
            string lightHex = isOver ? "#96DCDCDC" : "#96C7C7C7";
            string darkHex = isOver ? "#15FFFFFF" : "#08FFFFFF";

            var newColor = isDarkMode ? darkHex : lightHex;
            bg.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(newColor);
            bg.InvalidateProperty(SolidColorBrush.ColorProperty);
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangeBorderBackgroundColor(false);
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ChangeBorderBackgroundColor(true);
        }

        private async void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A false result ends the handler without opening anything.
            if (!await SupporterManager.EnsureIsSupporter())
                return;

            await PlaylistDialogControl.CreateEmpty();
        }
    }
}
