using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELRIBEX.Views.Pages;

/// <summary>
/// A page whose content sits in MainContent, with a loading overlay and an empty-state text shown
/// over it. Subclasses put their content into MainContent.Content.
/// </summary>
public class LoadablePage : Page
{
    public ContentControl MainContent { get; } = new();

    private readonly Grid loadingPanel = new() { Visibility = Visibility.Collapsed };
    private readonly StackPanel emptyPanel = new()
    {
        Visibility = Visibility.Collapsed,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
    };
    private readonly TextBlock emptyTitle = new() { FontSize = 20, FontWeight = FontWeights.SemiBold, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock emptyText = new() { TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, Opacity = 0.8 };

    public bool IsLoading { get; private set; }

    public LoadablePage()
    {
        loadingPanel.Children.Add(new ProgressBar
        {
            IsIndeterminate = true,
            Width = 160,
            Height = 4,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        });
        emptyPanel.Children.Add(emptyTitle);
        emptyPanel.Children.Add(emptyText);
        var root = new Grid();
        root.Children.Add(MainContent);
        root.Children.Add(emptyPanel);
        root.Children.Add(loadingPanel);
        Content = root;
    }

    /// <summary>
    /// Shows or hides the loading overlay; while loading the content is hidden. With
    /// <paramref name="animate"/> the change fades in 200 ms.
    /// </summary>
    public void SetLoadingState(bool loading, bool animate = false)
    {
        IsLoading = loading;
        loadingPanel.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        var target = loading ? 0.0 : 1.0;
        MainContent.IsHitTestVisible = !loading;
        if (animate)
        {
            MainContent.BeginAnimation(OpacityProperty, new DoubleAnimation(target, TimeSpan.FromMilliseconds(200)));
        }
        else
        {
            MainContent.BeginAnimation(OpacityProperty, null);
            MainContent.Opacity = target;
        }
    }

    /// <summary>Shows the empty-state texts over the content; both empty hides them.</summary>
    public void SetEmptyText(string title, string text)
    {
        emptyTitle.Text = title ?? string.Empty;
        emptyText.Text = text ?? string.Empty;
        emptyTitle.Visibility = string.IsNullOrEmpty(emptyTitle.Text) ? Visibility.Collapsed : Visibility.Visible;
        emptyText.Visibility = string.IsNullOrEmpty(emptyText.Text) ? Visibility.Collapsed : Visibility.Visible;
        emptyPanel.Visibility = string.IsNullOrEmpty(emptyTitle.Text) && string.IsNullOrEmpty(emptyText.Text)
            ? Visibility.Collapsed : Visibility.Visible;
    }
}
