/*
 * Lets a page's navigation be cancelled whether or not the page is shown yet. The page must call
 * OnNavigatedTo and OnNavigatedFrom so that, if it arrives after cancellation, it is sent straight
 * back.
 */
namespace ELRIBEX.Components.Interfaces;

public class NavigationCanceller
{
    private readonly Action onCancelled;

    private bool isNavigated;
    private bool isCancelled;
    private bool isCurrentlyInView;

    public NavigationCanceller(Action onCancelled)
    {
        this.onCancelled = onCancelled;
    }

    public void CancelNavigation()
    {
        // Repeat calls return early, so this method navigates back and notifies at most once.
        if (isCancelled)
            return;

        isCancelled = true;
        if (isCurrentlyInView)
            MainWindowNew.Instance?.NavigateBack();
        onCancelled?.Invoke();
    }

    public void OnNavigatedTo()
    {
        isCurrentlyInView = true;
        if (isCancelled)
        {
            MainWindowNew.Instance?.NavigateBack();
            MainWindowNew.Instance?.RootNav.RemoveBackEntry();

            if (!isNavigated)
                onCancelled?.Invoke();
        }

        isNavigated = true;
    }

    public void OnNavigatedFrom()
    {
        isCurrentlyInView = false;
    }
}
