using ELRIBEX.Components.Interfaces;
using JadShazamAPI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELRIBEX.Views.Pages;

/// <summary>The old artist page's content: the artist's name and genre. It has no image, so it sets no background.</summary>
public class ArtistPageContent : UserControl, IBackground
{
    public Artist Artist { get; }

    public ArtistPageContent(Artist artist)
    {
        Artist = artist;
        Content = new StackPanel
        {
            Margin = new Thickness(16),
            Children =
            {
                new TextBlock { Text = artist.Name, FontSize = 28, FontWeight = FontWeights.SemiBold },
                new TextBlock { Text = artist.Genre ?? "", Opacity = 0.7 },
            },
        };
    }

    public void OnBackgroundImageLoaded(Action<ImageSource> setBGImage) { }
}
