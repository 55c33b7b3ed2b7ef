/*
 * While a listen runs, the taskbar shows indeterminate progress and its thumb icons are disabled.
 * Both are restored when listening ends. The handlers run only after Initialize subscribes them to
 * the listener's events.
 */
using System.ComponentModel;
using JadShazamAPI.Components.New;
using Wpf.Ui.TaskBar;
using ELRIBEX.New;

namespace ELRIBEX.Components.Listener;

public static class TaskbarListenerHandler
{
    public static void Initialize()
    {
        ListenerNew.OnBeforeListening += OnBeforeListening;
        ListenerNew.OnListeningEnd += OnListeningEnd;
    }

    private static void OnBeforeListening(object sender, CancelEventArgs e)
    {
        TaskbarNotification.DisableThumbIcons = true;
        MainWindow.Instance.SetTaskbarState(TaskBarProgressState.Indeterminate);
    }
    
    private static void OnListeningEnd(object sender, ListenerNew.MusicSearchResultEventArgs e)
    {
        TaskbarNotification.DisableThumbIcons = false;
        MainWindow.Instance.SetTaskbarState(TaskBarProgressState.None);
    }
}
