/*
 * Shows the song most recently found by the shared continuous-recognition service in its own
 * window, and lets the user open it, save it to history or mark it liked. The constructor
 * subscribes to the service's recognized, stopped and error events and fills the display from the
 * service's current song. Each handler moves onto the UI thread before touching controls. Closing
 * is linked several ways: closing this window stops a running service, the service stopping closes
 * this window, and a main window close that is not cancelled closes it too. OnClosed removes every
 * subscription, so the long-lived service and main window stop calling into a closed window.
 */
using System.Text.Json;
using System.Windows;
using JadShazamAPI.Components.New;
using Wpf.Ui.Controls;
using ELRIBEX.Components.ContinuousRecognition;
using Wpf.Ui.Appearance;

namespace ELRIBEX.Views.Windows;

/// <summary>
/// Кастомный window для continuous recognition - постоянное окно в Windows режиме
/// </summary>
public partial class ContinuousRecognitionFloatingWindow : FluentWindow
{
    /// <summary>
    /// The song the three action buttons work on. It is null until the first recognition and is
    /// replaced on each one. An error leaves it as it was, so the buttons keep acting on the last
    /// song found.
    /// </summary>
    private NewMusic _currentMusic;
    private ContinuousRecognitionService _service;
    /// <summary>
    /// Kept so that the same main window instance this constructor subscribed to can be
    /// unsubscribed later, even if Application.Current.MainWindow changes.
    /// </summary>
    private Window _mainWindow;

    public ContinuousRecognitionFloatingWindow()
    {
        InitializeComponent();
        // The backdrop is applied only when the main window uses a background type other than
        // None, so both windows look alike.
        if (MainWindow.GetBackgroundType() != WindowBackdropType.None)
            ELRIBEX.Components.WindowExtension.ApplyBackground(this);

        _service = ContinuousRecognitionService.Instance;

        // Подписываемся на события
        _service.OnMusicRecognized += OnMusicRecognized;
        _service.OnStopped += OnStopped;
        _service.OnError += OnError;

        // Устанавливаем начальное состояние (the song already found when the panel opens mid-session)
        _currentMusic = _service.CurrentMusic;
        // With no song yet, UpdateUI shows the listening placeholders and disables the buttons.
        UpdateUI(_currentMusic);

        // Подключаем обработчик для выделения окна при загрузке
        Loaded += OnWindowLoaded;

        // Добавляем обработчик закрытия окна
        Closing += OnWindowClosing;

        // Связываем закрытие этого окна с закрытием MainWindow
        _mainWindow = Application.Current.MainWindow;
        // When the application has no main window, only the service and the user can close this
        // window.
        if (_mainWindow != null)
        {
            _mainWindow.Closing += MainWindow_Closing;
        }
    }

    /// <summary>
    /// Обработчик загрузки окна - выделяем окно
    /// </summary>
    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        // Делаем окно активным для привлечения внимания
        Focus();
    }

    private void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // The handler reacts only when no earlier Closing handler has cancelled. If the main
        // window stays open, this window stays open and subscribed.
        if (!e.Cancel)
        {
            // Отписываемся от события
            if (_mainWindow != null)
            {
                _mainWindow.Closing -= MainWindow_Closing;
            }
            
            // В Windows режиме при закрытии MainWindow, закрываем и это окно тоже
            Close();
        }
    }

    private void OnWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // При закрытии окна останавливаем сервис если он еще работает
        if (_service != null && _service.IsRunning)
        {
            // Any close path (the close button, the main window, or the service's own stop) ends
            // the session here. Stop is skipped when the service no longer reports IsRunning.
            _service.Stop();
        }
    }

    private void OnMusicRecognized(NewMusic music)
    {
        // Dispatcher.Invoke runs the update on the window's UI thread and blocks the raising
        // thread until it finishes. This way controls are touched only from their own thread,
        // whatever thread raises the event.
        Dispatcher.Invoke(() =>
        {
            _currentMusic = music;
            UpdateUI(music);
        });
    }

    private void OnStopped()
    {
        Dispatcher.Invoke(() =>
        {
            // Any exception from Close is swallowed, so a stop that arrives while the window is
            // already closing or closed does not pass back into the service's event call.
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        });
    }

    private void OnError(string error)
    {
        Dispatcher.Invoke(() =>
        {
            // The error replaces only the two texts. The button states and _currentMusic are left
            // unchanged.
            MusicTitleText.Text = Lepo.i18n.Translator.String("general.error");
            MusicArtistText.Text = error;
        });
    }

    private void UpdateUI(NewMusic? music)
    {
        if (music == null)
        {
            MusicTitleText.Text = Lepo.i18n.Translator.String("toolbox.listening");
            MusicArtistText.Text = Lepo.i18n.Translator.String("toolbox.waitingForRecognition");
            OpenButton.IsEnabled = false;
            SaveToHistoryButton.IsEnabled = false;
            SaveToLikedButton.IsEnabled = false;
        }
        else
        {
            // A missing title or artist falls back to fixed English text rather than a translated
            // string.
            MusicTitleText.Text = music.Title ?? "Unknown";
            MusicArtistText.Text = music.ArtistText ?? "Unknown Artist";
            OpenButton.IsEnabled = true;
            SaveToHistoryButton.IsEnabled = true;
            SaveToLikedButton.IsEnabled = true;
        }
    }

    private void OpenButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentMusic != null)
        {
            MainWindow.Instance.Navigate.MusicDetails(_currentMusic, null);
            MainWindow.Instance.BringToFrontView();
        }
    }

    private void SaveToHistoryButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentMusic != null)
        {
            JadShazamAPI.History.Instance.AddIfNotExists(_currentMusic);
        }
    }

    private async void SaveToLikedButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentMusic != null)
        {
            await JadShazamAPI.History.Instance.ChangeLikeState(_currentMusic, true);
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        ContinuousRecognitionService.Instance.Stop();
        Close();
    }

    /// <summary>
    /// Removing the handlers here releases this window from the service and the main window, which
    /// outlive it. Removing a handler that was already removed in MainWindow_Closing has no effect.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        // Отписываемся от событий сервиса
        if (_service != null)
        {
            _service.OnMusicRecognized -= OnMusicRecognized;
            _service.OnStopped -= OnStopped;
            _service.OnError -= OnError;
        }

        // Отписываемся от событий MainWindow
        if (_mainWindow != null)
        {
            _mainWindow.Closing -= MainWindow_Closing;
        }

        base.OnClosed(e);
    }
}
