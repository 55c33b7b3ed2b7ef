/*
 * Debounces search input. Each text change longer than one character stores the text and restarts
 * a one-shot 300 ms timer. When the timer fires, only the last stored text is sent to
 * SearchClient.Search along with the result handler. The timer's Elapsed event runs on a
 * thread-pool thread, so the handler may be called off the UI thread.
 */
using JadShazamAPI.Shazam;
using JadShazamAPI.Shazam.SearchClient;
using GarmeTo;
using System.Timers;

namespace ELRIBEX.Components.Scripts
{
    public class Searcher
    {
        private Action<SearchResult> handleSearchResult;

        public SearchClient searchClient;

        private System.Timers.Timer searchTimer;
        private string lastSearchedText = "";
        public Searcher(Action<SearchResult> handleSearchResult, int limit)
        {
            this.handleSearchResult = handleSearchResult;
            searchClient = new SearchClient();
            searchClient.Limit = limit;
            searchTimer = new System.Timers.Timer(300); // 300ms debounce
            // With AutoReset off, each Start fires at most once, so a burst of keystrokes produces
            // a single search.
            searchTimer.AutoReset = false;
            searchTimer.Elapsed += OnSearchTimerElapsed;
        }

        public void OnTextChanged(string text)
        {
            // Short text neither stores itself nor stops the timer; typing "ab" and then deleting
            // down to "a" still searches "ab" 300 ms later.
            if (text.Length <= 1)
            {
                return;
            }
            lastSearchedText = text;
            // Reset the timer
            searchTimer.Stop();
            searchTimer.Start();
        }
        private void OnSearchTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Debugg.WriteLine("Searching: " + lastSearchedText);
            searchClient.Search(lastSearchedText, handleSearchResult);
        }
        public void Cancel()
        {
            searchClient.Cancel();
        }
    }
}
