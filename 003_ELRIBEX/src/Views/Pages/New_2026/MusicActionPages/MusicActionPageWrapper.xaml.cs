using HugeIconsWPF;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Interfaces;
using JadShazamAPI;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Net;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Properties;
using NAudio.CoreAudioApi;
using System.Windows;
using System.Windows.Controls;
using NAudio.Wave;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Enums;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Properties;
using System.Windows.Controls;
using MusicAnalysis;
using ELRIBEX.Views.CustomControls.SyncedLyric;
using ELRIBEX.Views.Elements.MusicActionElement;
using NAudio.Wave;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

public partial class MusicActionPageWrapper : Page, INavigationAware
{
    public MusicActionPageWrapper()
    {
        InitializeComponent();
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
