/*
 * Plays one song at a time with its time-synced lyrics. SetMusic clears the previous song and
 * starts LoadAsync, which asks LyricsGetter for LrcLib synced lyrics and fetches the audio file
 * side by side. It then builds one LyricTextBlock per line and starts an MP3Player. A 150 ms timer
 * polls the player's position and restyles the lines, and JumpToTime seeks the player and restyles
 * at once. The CancellationTokenSource that SetMusic creates and StopAndClear cancels keeps a
 * superseded load from touching the page, and navigating away pauses playback and navigating back
 * resumes it.
 */
using System.IO;
using GarmeTo;
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.Downloaders;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.Components.MRA_Backend;
using ELRIBEX.Components.MRA_Backend.Lyrics;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Views.CustomControls.SyncedLyric;
using Lepo.i18n;
using ELRIBEX.Components.MRA_Backend;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages;

/// <summary>
/// Plays the song with its time-synced lyrics: fetches the synced lyrics, gets the song's audio (a
/// downloaded file, or a download from the chosen provider), and marks the line being sung. A click
/// on a line jumps there (<see cref="JumpToTime"/>).
/// </summary>
public partial class SyncedLyricsPage : Page, IMusicActionPage, INavigationAware
{
    protected MusicDataContext? musicContext;
    protected MP3Player? player;
    private CancellationTokenSource? cancellation;
    /// <summary>
    /// Polls the playback position; it starts only once a player is playing and stops in
    /// StopAndClear.
    /// </summary>
    private readonly DispatcherTimer timer = new() { Interval = TimeSpan.FromMilliseconds(150) };
    private readonly List<LyricTextBlock> lineBlocks = [];
    /// <summary>
    /// Index-aligned with lineBlocks, which UpdateCurrentLine relies on; entries may be null.
    /// </summary>
    private List<LyricsData.LyricsLine?> lines = [];
    /// <summary>
    /// -1 until a line is marked; each tick compares against it so lines are restyled only when the
    /// line changes.
    /// </summary>
    private int currentLine = -1;
    /// <summary>
    /// True when leaving the page paused a song that was playing, so coming back resumes only that
    /// case.
    /// </summary>
    private bool isAutoPaused;

    /// <summary>The audio source asked for; None tries every source in turn.</summary>
    public SyncedLyricProvider Provider { get; set; } = SyncedLyricProvider.None;

    public SyncedLyricsPage()
    {
        InitializeComponent();
        timer.Tick += (_, _) => UpdateCurrentLine();
        Unloaded += (_, _) => StopAndClear();
    }

    public bool UseMusicImageAsBackground() => true;

    /// <summary>
    /// Clears any earlier song first, so its load is cancelled and its player disposed; with no
    /// Music the page stays empty.
    /// </summary>
    public void SetMusic(MusicDataContext musicDataContext)
    {
        StopAndClear();
        musicContext = musicDataContext;
        DataContext = musicDataContext;
        Instance = this;
        var music = musicDataContext.Music;
        if (music == null)
            return;
        cancellation = new CancellationTokenSource();
        statusText.Text = Translator.String("lyricviewer.gettinglyrics");
        progressBar.Visibility = Visibility.Visible;
        controller.SetSelfUpdate(true);
        _ = LoadAsync(music, cancellation.Token);
    }

    private async Task LoadAsync(NewMusic music, CancellationToken token)
    {
        // An unknown duration is passed as -1; a 3:30 song gives 210000.
        int durationMs = (int)(music.Duration?.TotalMilliseconds ?? -1);
        var lyricsTask = LyricsGetter.GetLyricsSynced(SyncedLyricsAPI.LrcLib, music, durationMs);
        // Both tasks start before either is awaited, so the download runs while the lyrics are
        // fetched.
        var audioTask = GetAudioAsync(music, token);

        LyricsData? lyrics = null;
        try
        {
            lyrics = await lyricsTask;
        }
        catch (Exception e)
        {
            Debugg.WriteLine($"[SyncedLyricsPage] lyrics failed: {e.Message}");
        }
        // A newer SetMusic or a StopAndClear has cancelled this load, and its results must not
        // reach the page.
        if (token.IsCancellationRequested)
            return;
        if (lyrics == null || !lyrics.IsSynced)
        {
            Dispatcher.Invoke(() => statusText.Text = Translator.String("lyrics.notAvailable.message"));
            return;
        }
        // The lines are shown before the audio is awaited, so they appear while the download is
        // still running.
        Dispatcher.Invoke(() => ShowLines(lyrics));

        string? path = await audioTask;
        if (token.IsCancellationRequested)
            return;
        Dispatcher.Invoke(() => StartPlayer(path));
    }

    /// <summary>The audio file to play: the downloaded song, or a new download.</summary>
    private async Task<string?> GetAudioAsync(NewMusic music, CancellationToken token)
    {
        // Parsed as (None or LocalFile) and downloaded, so a request for Spotify or Youtube always
        // downloads again.
        if (Provider is SyncedLyricProvider.None or SyncedLyricProvider.LocalFile && music.IsMusicDownloaded(out var file) && file != null)
            return file.FullName;
        try
        {
            // None becomes null for the downloader; the download's progress is shown on the page's
            // bar.
            var result = await Mp3Downloader.DownloadSynced(music, Provider == SyncedLyricProvider.None ? null : Provider,
                new Progress<double>(p => Dispatcher.Invoke(() => progressBar.Value = p)), cancellationToken: token);
            if (result.Success)
                return result.FilePath;
            Debugg.WriteLine($"[SyncedLyricsPage] audio failed: {result.ErrorMessage}");
        }
        catch (Exception e)
        {
            Debugg.WriteLine($"[SyncedLyricsPage] audio failed: {e.Message}");
        }
        // Every failure ends here, and StartPlayer then shows the preview error.
        return null;
    }

    private void ShowLines(LyricsData lyrics)
    {
        lines = lyrics.Lines;
        linesPanel.Children.Clear();
        lineBlocks.Clear();
        foreach (var line in lines)
        {
            // A null line still gets an empty block, so block indexes match line indexes.
            var block = new LyricTextBlock(line ?? new LyricsData.LyricsLine());
            lineBlocks.Add(block);
            linesPanel.Children.Add(block);
        }
        statusText.Text = lyrics.FooterText;
    }

    private void StartPlayer(string? path)
    {
        progressBar.Visibility = Visibility.Collapsed;
        // A missing path, a vanished file or a failed Init each show the error and leave the timer
        // off.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            statusText.Text = Translator.String("preview.error");
            return;
        }
        player = new MP3Player();
        if (!player.Init(path, ELRIBEX.Components.Data.Settings.Instance.PreviewVolume))
        {
            statusText.Text = Translator.String("preview.error");
            return;
        }
        controller.IsEnabled = true;
        controller.Set(() => player);
        player.PlayNoCatch();
        timer.Start();
    }

    /// <summary>Marks the line sung now: earlier lines passed, later ones next; scrolls to it.</summary>
    private void UpdateCurrentLine()
    {
        if (player == null || player.IsDisposed)
            return;
        int index = LyricsSync.CurrentLineIndex(lines, player.GetCurrentTimeMS());
        // Restyles only when the line changes. With index 2, blocks 0 and 1 become Passed, 2
        // becomes Current and the rest Next; a negative index marks all Next.
        if (index == currentLine)
            return;
        currentLine = index;
        for (int i = 0; i < lineBlocks.Count; i++)
            lineBlocks[i].SyncState = i < index ? LyricTextBlock.State.Passed : i == index ? LyricTextBlock.State.Current : LyricTextBlock.State.Next;
        if (index >= 0)
            lineBlocks[index].BringIntoView();
    }

    partial void OnJumpToTime(int milliseconds)
    {
        if (player == null || player.IsDisposed)
            return;
        // Negative offsets clamp to 0, and restyling right away moves the mark without waiting for
        // the next tick.
        player.JumpToMs(Math.Max(0, milliseconds));
        UpdateCurrentLine();
    }

    /// <summary>
    /// Runs from SetMusic and on Unloaded. Instance is cleared only when it still names this page,
    /// so a page that registered since keeps it.
    /// </summary>
    public void StopAndClear()
    {
        timer.Stop();
        cancellation?.Cancel();
        cancellation = null;
        player?.Pause();
        player?.Dispose();
        player = null;
        currentLine = -1;
        controller?.SaveVolume();
        if (Instance == this)
            Instance = null;
    }

    public void OnNavigatedTo()
    {
        Instance = this;
        if (isAutoPaused)
            player?.Unpause();
    }

    public void OnNavigatedFrom()
    {
        // Records whether playback was running before pausing, so OnNavigatedTo does not resume a
        // song the user had paused.
        isAutoPaused = player?.PlaybackState == NAudio.Wave.PlaybackState.Playing;
        player?.Pause();
        if (Instance == this)
            Instance = null;
    }
}
