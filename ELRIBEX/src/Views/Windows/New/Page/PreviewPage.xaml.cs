/*
 * Downloads and plays a short preview of a song inside a host window. The constructor binds the
 * song's shared data context, puts the host into a loading state, sets the cover as the background
 * once it loads, and starts LoadPreview. LoadPreview feeds download progress to the host and
 * passes the file path, empty on failure, to OnPreviewDownloaded. That method creates the player
 * and hands it to the controller, then runs InitUI on the UI thread, which shows either the player
 * or the error text and starts playback. Closing the host before the preview has loaded cancels
 * the download; StopAndClear releases the player.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Scripts;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Lepo.i18n;
using ELRIBEX.Views.Pages;
using ELRIBEX.Views.CustomControls.SyncedLyric;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Views.Windows.New;

namespace ELRIBEX.Views.Windows.New.Page;

public partial class PreviewPage : System.Windows.Controls.Page, INotifyPropertyChanged
{
    private readonly NewMusic music;
    private readonly System.Threading.CancellationTokenSource cancellationTokenSource = new();
    private BaseWindow ParentWindow;
    /// <summary>
    /// Set only when the player initialises; it decides both whether InitUI shows the player and
    /// whether closing the host cancels the download.
    /// </summary>
    private bool _previewLoaded = false;
    private bool _previewLoadFailed = false;
    private MP3Player MusicPlayer2;

    public MusicDataContext MusicContext { get; }

    public PreviewPage(BaseWindow parentWindow, NewMusic music)
    {
        this.ParentWindow = parentWindow;
        MusicContext = MusicDataContext.Get(music.Id);
        // The context is shared per song id, so it is reset before this page binds to it.
        MusicContext.Reset();
        DataContext = MusicContext;
        this.InitializeComponent();
        this.music = music;

        this.ParentWindow.SetLoadingTexts(Translator.String("preview.loading"), "");
        this.ParentWindow.SetLoadingState(true, false);
        this.ParentWindow.SetProgressBarVisibility(true);
        this.ParentWindow.SetBackgroundOverlay(MusicContext.BackgroundColorNonMonotone, 0.1f);
        // When the cover image arrives it becomes the host background, and bindings on DataContext
        // are told to refresh.
        MusicContext.UltraImageLoader.OnLoadImage((music, image) =>
        {
            this.ParentWindow.SetBackgroundImage(image, 24, true);
            NotifyPropertyChanged(nameof(DataContext));
        });
        LoadPreview();

        // ParentWindow_Closed uses this to cancel the download, but only while the preview has not
        // yet loaded.
        this.ParentWindow.Closed += ParentWindow_Closed;
    }

    private void ParentWindow_Closed(object? sender, EventArgs e)
    {
        if (!_previewLoaded)
        {
            cancellationTokenSource.Cancel();
        }
    }

    private async void LoadPreview()
    {
        string result = string.Empty;
        try
        {
            // Any failure, cancellation included, leaves result empty, which OnPreviewDownloaded
            // treats as a failed load.
            result = await MusicDataDownloader.DownloadPreview(this.music, new Progress<double>(OnProgress), cancellationTokenSource.Token);
        }
        catch (Exception ex)
        {
        }

        OnPreviewDownloaded(this, result);
    }

    private void OnProgress(double value)
    {
        // Progress can still arrive after the host has closed; such reports are dropped.
        if (ParentWindow == null)
            return;
        if (ParentWindow.IsClosed)
            return;
        ParentWindow.ReportProgress(value);
    }

    private void OnPreviewDownloaded(object sender, string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            _previewLoadFailed = true;
        }

        if (((object)this) is null)
            return;

        if (ParentWindow is null)
            return;
        // A host that is closing or already closed gets no further updates, and no player is
        // created for it.
        if (ParentWindow.IsClosing)
            return;
        if (ParentWindow.IsClosed)
            return;
        ParentWindow?.SetProgressBarVisibility(false);

        // The player goes to the controller even when Init fails; only a successful Init marks the
        // preview as loaded.
        if (File.Exists(filePath))
        {
            this.MusicPlayer2 = new MP3Player();
            if (this.MusicPlayer2.Init(filePath, Settings.Instance.PreviewVolume))
            {
                _previewLoaded = true;
            }

            // The controller gets a getter, so it reads whatever MusicPlayer2 holds at the time,
            // including null after StopAndClear.
            controller.Set(() => MusicPlayer2);
        }

        // InitUI touches controls, so it is run on the application's UI thread.
        Application.Current.Dispatcher.Invoke((Action)(() =>
        {
            this.InitUI();
        }));
    }


    private void InitUI()
    {
        if (_previewLoaded)
        {
            this.ParentWindow?.SetLoadingState(false, true);
            this.playerPanel.Visibility = Visibility.Visible;
            this.playerPanel.IsEnabled = true;
        }
        else
        {
            this.ParentWindow?.SetLoadingTexts(Translator.String("preview.error"), "");
            this.ParentWindow?.SetProgressRing(Visibility.Collapsed);
        }

        // Playback is tried whenever a player exists, even after a failed Init; if it throws, the
        // host window is closed.
        if (this.MusicPlayer2 != null)
        {
            try
            {
                this.MusicPlayer2.PlayNoCatch();
            }
            catch (Exception ex)
            {
                ParentWindow?.Close();
            }
        }
    }

    public bool IgnoreSeconds { get; set; } = false;

    internal void StopAndClear()
    {
        // Pauses before disposing and clears the field, so later calls and the controller's getter
        // see no player.
        this.MusicPlayer2?.Pause();
        this.MusicPlayer2?.Dispose();
        this.MusicPlayer2 = null;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void SaveVolume()
    {
        controller?.SaveVolume();
    }

    private void previewViewer_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        
    }
}
