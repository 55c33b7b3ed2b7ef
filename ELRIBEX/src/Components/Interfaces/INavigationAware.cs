/*
 * Two hooks an implementer receives when navigated to and from.
 */
namespace ELRIBEX.Components.Interfaces
{
    public interface INavigationAware
    {
        public void OnNavigatedTo();
        public void OnNavigatedFrom();
    }
}
