/*
 * Shows listener activity in the Discord status: searching before listening starts and idle when
 * it ends. Each call to Initialize subscribes the handlers again, so call it once.
 */
using System.ComponentModel;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New;

namespace ELRIBEX.Components.Listener;

public static class DiscordListenerHandler
{
    public static void Initialize()
    {
        ListenerNew.OnBeforeListening += OnBeforeListening;
        ListenerNew.OnListeningEnd += OnListeningEnd;
    }

    private static void OnBeforeListening(object sender, CancelEventArgs e)
    {
        Discord.SetStatus_Searching();
    }
    
    private static void OnListeningEnd(object sender, ListenerNew.MusicSearchResultEventArgs e)
    {
        Discord.SetStatus_Idle();
    }
}
