/*
 * Extends the player with a timer, started by AfterInit once setup succeeds, that repeatedly
 * pushes the current position in milliseconds to OnCurrentTimeChanged. Disposal stops and drops
 * the timer before the base class releases the audio objects.
 */
using Action = System.Action;
using Debugg = GarmeTo.Debugg;

namespace ELRIBEX.Components.Scripts;

public class MP3PlayerWithTimer : MP3Player
{
    public Action<int>? OnCurrentTimeChanged;

    protected FPSLimiter? timer;

    public void StartThread()
    {
        // Only one timer is ever created per player.
        if (timer is not null)
            return;

        timer = new(10, InvokeTimeChanged);
        timer.Start();
    }

    void InvokeTimeChanged()
    {
        try
        {
            // Listener exceptions are logged so they never reach the timer.
            OnCurrentTimeChanged?.Invoke(GetCurrentTimeMS());
        }
        catch (Exception ex)
        {
            Debugg.WriteLine("Error invoking time changed event: " + ex.Message);
        }
    }

    protected override void AfterInit()
    {
        StartThread();
    }

    protected override void DisposePlayer()
    {
        timer?.Stop();
        timer = null;

        base.DisposePlayer();
    }
}
