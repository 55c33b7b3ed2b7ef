/*
 * Lets the user choose where synced lyrics come from. Static flags decide which source cards
 * appear, and each card handler stores a SyncedLyricProvider and raises the close event for
 * WaitForClose to return.
 */
using static ELRIBEX.Views.Pages.New_2026.MusicActionPages.SyncedLyricsPage;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.Overlay;

/// <summary>
/// Interaction logic for SyncedLyricChoiceOverlay.xaml
/// </summary>
public partial class SyncedLyricChoiceOverlay : UserControl, IOverlay<SyncedLyricProvider>
{
    /// <summary>
    /// Starts as None, so a close not caused by a card click returns None.
    /// </summary>
    private SyncedLyricProvider Result = SyncedLyricProvider.None;

    /// <summary>
    /// These flags are static and shared by every instance. They are read only in the constructor,
    /// so they must be set before the overlay is created.
    /// </summary>
    public static bool HasSpotify { get; set; }
    public static bool HasYoutube { get; set; }

    public SyncedLyricChoiceOverlay()
    {
        InitializeComponent();

        SpotifyCard.Visibility = HasSpotify ? Visibility.Visible : Visibility.Collapsed;
        YoutubeCard.Visibility = HasYoutube ? Visibility.Visible : Visibility.Collapsed;
        // The hint appears only when both flags are false. For example, HasSpotify false and
        // HasYoutube true shows only the YouTube card.
        NoOnlineHint.Visibility = (!HasSpotify && !HasYoutube) ? Visibility.Visible : Visibility.Collapsed;
    }
    public bool IsCancellable => true;
    UIElement IOverlay.Content => this;
    public event Action? OnOverlayProcessFinished;
    public SyncedLyricProvider GetResult() => Result;
    public void RequestClose() => OnOverlayProcessFinished?.Invoke();
    /// <summary>
    /// Stores the choice before closing, so the awaiting caller sees it through GetResult.
    /// </summary>
    private void SetResult(SyncedLyricProvider result)
    {
        Result = result;
        RequestClose();
    }
    private void Synced_Spotify(object sender, RoutedEventArgs e)
    {
        SetResult(SyncedLyricProvider.Spotify);
    }
    private void Synced_Youtube(object sender, RoutedEventArgs e)
    {
        SetResult(SyncedLyricProvider.Youtube);
    }
    private void Synced_LocalFile(object sender, RoutedEventArgs e)
    {
        SetResult(SyncedLyricProvider.LocalFile);
    }
    private void Synced_Cancel(object sender, RoutedEventArgs e)
    {
        SetResult(SyncedLyricProvider.None);
    }
}
