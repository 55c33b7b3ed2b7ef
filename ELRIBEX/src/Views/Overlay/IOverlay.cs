/*
 * Declares the contract every overlay meets and the static factories that build them. Each factory
 * routes construction through the application dispatcher, so overlays can be requested from any
 * thread while their WPF controls are still created on the UI thread.
 */
using static ELRIBEX.Views.Pages.New_2026.MusicActionPages.SyncedLyricsPage;
using System.Windows;
using System.Windows.Threading;

namespace ELRIBEX.Views.Overlay;

public interface IOverlay
{
    UIElement Content { get; }

    event Action? OnOverlayProcessFinished;

    bool IsCancellable { get; }

    void RequestClose();


    /// <summary>
    /// Dispatcher.Invoke blocks the calling thread until the constructor has run on the UI thread.
    /// When it is called from the UI thread, the constructor runs directly.
    /// </summary>
    public static IOverlay Create(Func<IOverlay> elementConstructor)
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
          return elementConstructor();
        });
    }

    /// <summary>
    /// Same as the non-generic Create, but keeps the typed result interface so callers can await a
    /// value.
    /// </summary>
    public static IOverlay<T> Create<T>(Func<IOverlay<T>> elementConstructor)
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
            return elementConstructor();
        });
    }

    #region static shortcuts overlays

    public static IOverlay Loading(string text)
    {
        return Create(() => new LoadingOverlay(text));
    }

    public static IOverlay Loading(string text, string subtext)
    {
        return Create(() => new LoadingOverlay(text, subtext));
    }

    public static IOverlay<SyncedLyricProvider> SyncedLyricProviderChoice()
    {
        return Create<SyncedLyricProvider>(() => new SyncedLyricChoiceOverlay());
    }

    public static IOverlay<CreatePlaylistOverlay.CreatePlaylistEnum> CreatePlaylistChoice()
    {
        return Create<CreatePlaylistOverlay.CreatePlaylistEnum>(() => new CreatePlaylistOverlay());
    }

    /// <summary>
    /// If secondaryText is null or blank, the prompt shows only the primary button and cannot be
    /// cancelled.
    /// </summary>
    public static IOverlay<bool> Prompt(string title, string body, string primaryText = "OK", string? secondaryText = null)
    {
        return Create<bool>(() => new PromptOverlay(title, body, primaryText, secondaryText));
    }

    public static IOverlay SupporterFeatureLocked()
    {
        return Create(() => new SupporterOverlay());
    }

    #endregion
}
