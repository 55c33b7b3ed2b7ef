/*
 * When listening starts, shows the main window's loading view with the text from the event, once
 * Initialize has subscribed it.
 */
using ELRIBEX.New;

namespace ELRIBEX.Components.Listener;

public static class ListeningResultHandler
{
    public static void Initialize()
    {
        ListenerNew.OnStartListening += OnStartListening;
    }
    
    private static void OnStartListening(object sender, ListenerNew.MusicSearchEventArgs e)
    {
        MainWindow.Instance.Navigate.Loading(e.GetListeningText(), true, null);
    }
}
