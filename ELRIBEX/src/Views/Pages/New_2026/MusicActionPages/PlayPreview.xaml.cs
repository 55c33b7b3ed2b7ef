/*
 * Downloads the current song's preview on a background task, shows progress in a bar, then opens
 * the file in a fresh MP3 player, starts it and hands it to the controller. Each call to SetMusic
 * cancels the previous token and starts a new load. Leaving the page pauses playback and remembers
 * whether it was playing so that returning resumes it. Unloading disposes the player and cancels
 * any download.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.Scripts;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NAudio.Wave;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

public partial class PlayPreview : Page, IMusicActionPage, INavigationAware
{
    public bool UseMusicImageAsBackground()
    {
        return true;
    }

    private MusicDataContext _musicDataContext;
    private MP3Player _musicPlayer;
    private CancellationTokenSource _cancellationTokenSource;
    private bool _previewLoaded;

    public PlayPreview()
    {
        InitializeComponent();

        // Handlers run in the order they were added, so StopAndClear cancels the token before the
        // next handler disposes it.
        Unloaded += (s, e) => StopAndClear();
        Unloaded += (s, e) =>
        {
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        };
    }

    public void SetMusic(MusicDataContext musicDataContext)
    {
        _musicDataContext = musicDataContext;
        DataContext = musicDataContext;

        _previewLoaded = false;
        playerPanel.IsEnabled = false;
        progressBar.Visibility = Visibility.Visible;

        // Cancel any in-flight preview download before starting a new one
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();

        controller.SetSelfUpdate(true);

        LoadPreview();
    }

    private async void LoadPreview()
    {
        var music = _musicDataContext?.Music;
        if (music == null)
        {
            progressBar.Visibility = Visibility.Hidden;
            return;
        }

        try
        {
            var pathResult = await Task.Run(() => 
                MusicDataDownloader.DownloadPreview(music, new Progress<double>(value =>
                {
                    if (_cancellationTokenSource is { Token.IsCancellationRequested: false })
                        Dispatcher.Invoke(() => progressBar.Value = value);
                }), _cancellationTokenSource?.Token ?? CancellationToken.None));
            
            OnPreviewDownloaded(pathResult);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // Other failures go through the null path, which hides the bar and keeps the panel
            // disabled.
            OnPreviewDownloaded(null);
        }
    }

    private void OnPreviewDownloaded(string filePath)
    {
        // Marshals to the UI thread by calling itself again there.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => OnPreviewDownloaded(filePath));
            return;
        }

        progressBar.Visibility = Visibility.Hidden;

        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            return;
        }

        try
        {
            _musicPlayer?.Pause();
            _musicPlayer?.Dispose();
            _musicPlayer = new MP3Player();
            var result = _musicPlayer.Init(filePath, ELRIBEX.Components.Data.Settings.Instance.PreviewVolume);
            if (result)
            {
                _previewLoaded = true;
                playerPanel.IsEnabled = true;

                _musicPlayer.PlayNoCatch();
            }

            // The controller gets a getter, so it always reads the current field; this runs even
            // when Init fails.
            controller.Set(() => _musicPlayer);
        }
        catch (Exception)
        {
        }
    }

    public void StopAndClear()
    {
        _musicPlayer?.Pause();
        _musicPlayer?.Dispose();
        _musicPlayer = null;

        _cancellationTokenSource?.Cancel();
        
        controller?.SaveVolume();
    }

    private bool isAutoPaused = false;

    public void OnNavigatedTo()
    {
        if (isAutoPaused)
            _musicPlayer?.Unpause();
    }

    public void OnNavigatedFrom()
    {
        // Records the state before pausing, so OnNavigatedTo resumes only a preview that was
        // playing.
        isAutoPaused = _musicPlayer?.PlaybackState == PlaybackState.Playing;
        _musicPlayer?.Pause();
        if (_musicPlayer != null) controller.UpdateUI(_musicPlayer.GetCurrentTime().TotalSeconds);
    }
}
