/*
 * Gives the playlist row a hover tint and supplies a thumbnail converter. The constructor hooks
 * the grid's mouse enter and leave events. Both call one method that parses a translucent white
 * color and writes it into two brushes, so the overlay and background always change together.
 * ThumbnailFallbackConverter picks an image for a multi-binding: the first value if it is an
 * image, otherwise the second, otherwise null.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Bindings;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.New_2026.MRA_Playlists;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using SystemColors = System.Windows.SystemColors;
using UserControl = System.Windows.Controls.UserControl;

namespace ELRIBEX.Views.CustomControls
{
    /// <summary>
    /// Interaction logic for PlaylistItem.xaml
    /// </summary>
    public partial class PlaylistItem : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// The hovered state uses alpha 15 hex and the idle state 08 hex, both on white, so the row
        /// brightens slightly under the pointer. The string is parsed once, and the second brush
        /// takes the same Color value.
        /// </summary>
        private void ChangeBorderBackgroundColor(bool isOver)
        {
            string colorCode = isOver ? "#15FFFFFF" : "#08FFFFFF";

            overlay_brush.Color = (Color)ColorConverter.ConvertFromString(colorCode);
            background_brush1.Color = overlay_brush.Color;

            // Asks WPF to re-evaluate the Color property on each brush after the direct
            // assignment.
            overlay_brush.InvalidateProperty(SolidColorBrush.ColorProperty);
            background_brush1.InvalidateProperty(SolidColorBrush.ColorProperty);
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangeBorderBackgroundColor(false);
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ChangeBorderBackgroundColor(true);
        }

        public PlaylistItem()
        {
            InitializeComponent();
            // The handlers are attached here, after InitializeComponent, because the named grid
            // field is only assigned inside that call.
            grid.MouseEnter += Grid_MouseEnter;
            grid.MouseLeave += Grid_MouseLeave;
        }

        ~PlaylistItem()
        {
        }


        public ImageSource? BackgroundImageSource { get => null; set { } }

        private async void edit_buttonClick(object sender, RoutedEventArgs e)
        {
        }

        private async void publicprivateItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void deleteItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ContextMenuOpener(object sender, RoutedEventArgs e)
        {
        }

        private async void delete_button_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void share_button_Click(object sender, RoutedEventArgs e)
        {
        }
    }

    public class ThumbnailFallbackConverter : IMultiValueConverter
    {
        public object? Convert(object?[]? values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or empty values array yields null, the same result as having no usable image.
            if (values == null || values.Length < 1) return null;

            // First item: playlist thumbnail (may be null if failed)
            if (values[0] is ImageSource playlistImage)
            {
                return playlistImage;
            }

            // Second item (optional): music thumbnail fallback
            if (values.Length >= 2 && values[1] is ImageSource musicImage)
            {
                // Example: values [null, musicImage] returns musicImage, while [playlistImage,
                // musicImage] already returned playlistImage above. A single-item array whose item
                // is not an image never reaches this return.
                return musicImage;
            }

            return null; // No thumbnail available
        }

        /// <summary>
        /// Only one-way binding is supported, and any attempt to convert back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
