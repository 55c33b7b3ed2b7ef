/*
 * Pages searched by string, with an enabled flag and a reset.
 */
using JadShazamAPI.Components.New;

namespace ELRIBEX.Views.Pages.New
{
    public interface ISearchablePage
    {
        public void Search(string value);

        public bool SearchEnabled { get; }

        public void ResetSearch();
    }
}
