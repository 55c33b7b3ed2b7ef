/*
 * Lets the user pick how a new playlist is made and reports that pick as a CreatePlaylistEnum.
 * Each button handler stores its choice and then raises OnOverlayProcessFinished, so a caller
 * awaiting WaitForClose reads the stored value through GetResult.
 */
using System.Windows;
using System.Windows.Controls;
using static ELRIBEX.Views.Overlay.CreatePlaylistOverlay;

namespace ELRIBEX.Views.Overlay;

/// <summary>
/// Interaction logic for CreatePlaylistOverlay.xaml
/// </summary>
public partial class CreatePlaylistOverlay : UserControl, IOverlay<CreatePlaylistOverlay.CreatePlaylistEnum>
{
    public enum CreatePlaylistEnum
    {
        None,
        Create,
        ImportFromSpotify,
    }

    public CreatePlaylistOverlay()
    {
        InitializeComponent();
    }
    public bool IsCancellable => true;
    UIElement IOverlay.Content => this;
    public event Action? OnOverlayProcessFinished;
    /// <summary>
    /// Starts as None, so closing the overlay any other way than a choice button still yields None.
    /// </summary>
    private CreatePlaylistEnum Result = CreatePlaylistEnum.None;
    public CreatePlaylistEnum GetResult() => Result;
    public void RequestClose() => OnOverlayProcessFinished?.Invoke();
    /// <summary>
    /// The value must be stored before RequestClose, because WaitForClose reads GetResult right
    /// after the close event fires.
    /// </summary>
    private void SetResult(CreatePlaylistEnum result)
    {
        Result = result;
        RequestClose();
    }
    /// <summary>
    /// This handler yields Create, not a value tied to its name.
    /// </summary>
    private void Synced_Youtube(object sender, RoutedEventArgs e)
    {
        SetResult(CreatePlaylistEnum.Create);
    }
    private void Synced_Spotify(object sender, RoutedEventArgs e)
    {
        SetResult(CreatePlaylistEnum.ImportFromSpotify);
    }
    private void Synced_Cancel(object sender, RoutedEventArgs e)
    {
        SetResult(CreatePlaylistEnum.None);
    }
}
