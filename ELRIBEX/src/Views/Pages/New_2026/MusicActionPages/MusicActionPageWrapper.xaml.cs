using ELRIBEX.Components;
using ELRIBEX.Components.Interfaces;
using System.Windows.Controls;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

public partial class MusicActionPageWrapper : Page, INavigationAware
{
    public MusicActionPageWrapper()
    {
        InitializeComponent();
        // Navigated tells the newly shown page it was entered. Navigating fires before the content
        // changes, so it tells the outgoing page it was left.
        innerContent.Navigated += InnerContent_Navigated;
        innerContent.Navigating += InnerContent_Navigating;
    }

    private void InnerContent_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
    {
        if (innerContent.Content is INavigationAware current)
            current.OnNavigatedFrom();
    }

    private void InnerContent_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
        if (e.Content is INavigationAware next)
            next.OnNavigatedTo();
    }

    /// <summary>
    /// Loads an action page for the song into the inner frame; the page shown before is told it
    /// was left (through the frame's Navigating event) and the new one that it was entered.
    /// </summary>
    public void ShowPage<T>(T page, MusicDataContext music) where T : Page, IMusicActionPage
    {
        page.SetMusic(music);
        innerContent.Navigate(page);
    }

    /// <summary>
    /// Passes the wrapper's own enter and leave on to whatever page the inner frame holds, so that
    /// page can resume or pause too.
    /// </summary>
    public void OnNavigatedTo()
    {
        if (innerContent.Content is INavigationAware page)
            page.OnNavigatedTo();
    }

    public void OnNavigatedFrom()
    {
        if (innerContent.Content is INavigationAware page)
            page.OnNavigatedFrom();
    }
}
