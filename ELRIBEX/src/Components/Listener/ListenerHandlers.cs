/*
 * Subscribes the taskbar, Discord and result handlers to the listener's events in one call.
 */
namespace ELRIBEX.Components.Listener;

public static class ListenerHandlers
{
    public static void Initialize()
    {
        TaskbarListenerHandler.Initialize();
        DiscordListenerHandler.Initialize();
        ListeningResultHandler.Initialize();
    }
}
