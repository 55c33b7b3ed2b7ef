/*
 * Shows a searching state, an error message or a result panel for a Spotify playlist. The
 * constructor and the page buttons start Fetch on the thread pool. The Show methods re-enter
 * themselves on the UI thread before they change visibility.
 */
using GarmeTo;
using ELRIBEX.Core.MusicStorages;
using ELRIBEX.Core.MusicStorages.MetaSearcher;
using ELRIBEX.Core.Reference;
using ELRIBEX.Views.Pages.MusicListPage;
using Newtonsoft.Json;
using SpotifyExplode;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Result = ELRIBEX.Core.MusicStorages.MetaSearcher.SpotifyPlaylistFetcher.Result;

namespace ELRIBEX.Views.Overlay;

/// <summary>
/// Interaction logic for SpotifyPlaylistOverlay.xaml
/// </summary>
public partial class SpotifyPlaylistOverlay : UserControl
{
    private CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

    public SpotifyPlaylistOverlay()
    {
        InitializeComponent();
        HideAll();
        // Fetch runs off the UI thread, so every UI change it makes must go through the Show
        // methods.
        Task.Run(() => Fetch());
    }

    public bool IsCancellable => true;

    /// <summary>
    /// Does not check dispatcher access, so it must run on the UI thread, as the constructor and
    /// the Show methods do.
    /// </summary>
    public void HideAll()
    {
        searchingText.Visibility = Visibility.Collapsed;
        errorText.Visibility = Visibility.Collapsed;
        resultPanel.Visibility = Visibility.Collapsed;
    }

    public void ShowResult()
    {
        // Dispatcher.Invoke blocks the background caller until the UI update finishes. The call
        // then returns so the update is not applied twice.
        if (!this.Dispatcher.CheckAccess())
        {
            this.Dispatcher.Invoke(() => ShowResult());
            return;
        }
        HideAll();
        resultPanel.Visibility = Visibility.Visible;
    }
    public void ShowSearching()
    {
        if (!this.Dispatcher.CheckAccess())
        {
            this.Dispatcher.Invoke(() => ShowSearching());
            return;
        }
        HideAll();
        searchingText.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Uses the error text element for any message passed in.
    /// </summary>
    public void ShowText(string text)
    {
        if (!this.Dispatcher.CheckAccess())
        {
            this.Dispatcher.Invoke(() => ShowText(text));
            return;
        }
        HideAll();
        errorText.Text = text;
        errorText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// isNextPage defaults to true. The next button relies on that default and the previous button
    /// passes false.
    /// </summary>
    private async Task Fetch(bool isNextPage = true)
    {
        ShowSearching();
    }

    private void prevButton_Click(object sender, RoutedEventArgs e)
    {
        Task.Run(() => Fetch(false));
    }

    private void nextButton_Click(object sender, RoutedEventArgs e)
    {
        Task.Run(() => Fetch());
    }
}
