using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using JadShazamAPI.Components.New;
using JadShazamAPI.Shazam.SearchClient;
using Lepo.i18n;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRIBEX.Views.Pages
{
    /// <summary>
    /// Song search of the catalog (Searcher: 300 ms debounce) for the main window's search box; a
    /// result opens the song's details page.
    /// </summary>
    public partial class SearchPage : Page, INavigationAware
    {
        private readonly Searcher searcher;

        public SearchPage(string term)
        {
            InitializeComponent();
            searcher = new Searcher(OnSearchResult, 30);
            searchBox.Text = term ?? string.Empty;
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => searcher.OnTextChanged(searchBox.Text);

        /// <summary>Arrives on a pool thread; an answer to older text than the box shows is dropped.</summary>
        private void OnSearchResult(SearchResult result) => Dispatcher.Invoke(() =>
        {
            if (result.Query != searchBox.Text)
                return;
            results.ItemsSource = result.Musics;
            string status = result.IsError ? Translator.String("message.checkInternetConnection")
                : result.Musics.Count == 0 ? Translator.String("finder.failed.title") : string.Empty;
            statusText.Text = status;
            statusText.Visibility = status.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        });

        private void Results_Open(object sender, MouseButtonEventArgs e) => OpenSelected();

        private void Results_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                OpenSelected();
        }

        private void OpenSelected()
        {
            if (results.SelectedItem is NewMusic music)
                App.Navigate.MusicDetails(music);
        }

        public void OnNavigatedTo() => searchBox.Focus();

        public void OnNavigatedFrom() => searcher.Cancel();
    }
}
