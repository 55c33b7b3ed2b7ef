/*
 * Shows a waiting page while a song is being listened to, cycling the given text through one, two
 * and three dots every 500 ms. It can also show the listened device's peak level every 50 ms. Both
 * timers start only when the listening task finishes with true; a false result navigates back.
 * Listener progress events, registered in the constructor and unregistered in Clear, fade the
 * device name into the second label and pick the audio device by id. UpdateListenTask swaps in a
 * new task with the same handling, and Clear, also run by the finalizer, stops the timers and
 * detaches.
 */
using System.Windows;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.New;
using NAudio.CoreAudioApi;

namespace ELRIBEX.Views.Pages;

public partial class Loading1 : ILoadingPage
{
    /// <summary>
    /// Points to the most recently constructed page.
    /// </summary>
    public static Loading1 Instance;

    /// <summary>
    /// Loading Screen for Recognizing (Play Music)
    /// </summary>
    /// <param name="text">Text</param>
    /// <param name="startedListening">Is Listening Started?</param>
    public Loading1(string text, Task<bool> startedListening, bool showProgressbar = true)
    {
        InitializeComponent();
        Instance = this;

        this.startedListening = startedListening;
        _currentdevice = null;
        label2.Visibility = Visibility.Collapsed;
        // The level bar is shown only when asked for; it follows the listened device's peak meter.
        progressBar.Visibility = showProgressbar ? Visibility.Visible : Visibility.Collapsed;
        VolumeAnim = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        VolumeAnim.Tick += VolumeAnimation;
        // Paired with UnregisterShazamEvent in Clear, which must run to stop callbacks to this
        // page.
        ListenerNew.RegisterShazamEvent(ShazamEvent);

        TextAnim = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };
        TextAnim.Tick += (o , e) =>
        {
            if (messages == null || messages.Length == 0)
            {
                return;
            }

            // The index advances and wraps: with three messages it goes 0, 1, 2, 0.
            label1.Text = messages[turn++];
            turn %= messages.Length;
        };


        // The continuation may run off the UI thread, so timer start and navigation are marshalled
        // through the Dispatcher.
        _ = this.startedListening.ContinueWith(async task =>
        {
            var result = await task;
            if (!result)
            {
                Dispatcher.Invoke(() => MainWindow.Instance.NavigateBack());
                return;
            }

            Dispatcher.Invoke(() =>
            {
                VolumeAnim?.Start();
                TextAnim?.Start();
            });
        });

        InitText(text);
    }

    /// <summary>
    /// The listener's progress: the device name goes to the second label, the device id selects
    /// the device whose level the bar shows.
    /// </summary>
    private void ShazamEvent(JadShazamAPI.MusicFinderNew.ShazamProgressEvent @event)
    {
        if (@event is JadShazamAPI.MusicFinderNew.DeviceNameChangedEvent nameChanged)
            HandleDeviceNameChanged(this, nameChanged.DeviceName);
        else if (@event is JadShazamAPI.MusicFinderNew.DeviceIdChangedEvent idChanged)
        {
            try
            {
                using var enumerator = new MMDeviceEnumerator();
                // A lookup that throws leaves the device null, and VolumeAnimation then skips
                // every tick.
                _currentdevice = enumerator.GetDevice(idChanged.DeviceId);
            }
            catch (Exception)
            {
                _currentdevice = null;
            }
        }
    }

    private System.Windows.Threading.DispatcherTimer TextAnim;
    private System.Windows.Threading.DispatcherTimer VolumeAnim;

    private void VolumeAnimation(object sender, EventArgs e)
    {
        try
        {
            if (_currentdevice == null)
            {
                return;
            }

            // MasterPeakValue lies between 0 and 1 and is scaled to 0–100; 0.42 becomes 42.
            progressBar.Value = _currentdevice.AudioMeterInformation.MasterPeakValue * 100;
        }
        catch (OperationCanceledException)
        {
            GarmeTo.Debugg.WriteLine("Operation cancelled!");
        }
        catch (Exception)
        {
        }
    }

    private void HandleDeviceNameChanged(object sender, string e)
    {
        if (this is null) return;
        if (Dispatcher is null) return;

        // Invoke blocks the listener's thread until the label has been set.
        Dispatcher.Invoke(() => { SetLabel2(e); });
    }

    ~Loading1() => Clear();

    public void SetLabel2(string text)
    {
        if (!Dispatcher.CheckAccess())
        {
            // Re-enters this method on the UI thread with the same text, through the delegate
            // declared at the end of the class.
            Dispatcher.Invoke(new ParametrizedMethodInvoker(SetLabel2), text);
            return;
        }

        // Call it directly if we're on UI thread
        try
        {
            // Refreshes the level bar once whenever the label changes.
            VolumeAnimation(this, EventArgs.Empty);

            // Empty text blanks the label with no animation and leaves isSetBefore as it was.
            if (string.IsNullOrEmpty(text))
            {
                label2.Text = "";
                return;
            }

            // Later texts fade out over 150 ms, swap, then fade in; the first text only fades in
            // over 200 ms.
            if (isSetBefore)
                FadeAnimation.FadeOut(label2, 150, 1f, Visibility.Collapsed, () =>
                {
                    label2.Text = text;
                    FadeAnimation.FadeIn(label2, 150, 1f, null, null);
                }, null);
            else
            {
                label2.Text = text;
                isSetBefore = true;
                FadeAnimation.FadeIn(label2, 200, 1f, null, null);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The null checks let this run again after an earlier call, which happens when the finalizer
    /// follows an explicit Clear.
    /// </summary>
    public void Clear()
    {
        if (VolumeAnim is not null)
        {
            VolumeAnim.Stop();
            VolumeAnim.Tick -= VolumeAnimation;
        }

        if (TextAnim is not null) TextAnim.Stop();

        VolumeAnim = null;
        TextAnim = null;
        _currentdevice = null;
        ListenerNew.UnregisterShazamEvent(ShazamEvent);
    }


    private Task<bool> startedListening;
    private MMDevice _currentdevice;
    private bool isSetBefore = false;

    /// <summary>
    /// Restarts the cycle at one dot; "Listening" shows "Listening." first.
    /// </summary>
    public void InitText(string text)
    {
        messages =
        [
            text + ".",
            text + "..",
            text + "...",
        ];
        turn = 0;
        label1.Text = messages[turn];
    }

    private string[] messages;

    private int turn = 0;

    private void CancelClick(object sender, RoutedEventArgs e)
    {
        ListenerNew.Cancel();
    }

    public void OnNavigatedTo()
    {
    }

    public void OnNavigatedFrom()
    {
    }

    public void UpdateText(string text)
    {
        if (!Dispatcher.CheckAccess())
        {
            // BeginInvoke at Background priority queues the update without blocking the caller.
            Dispatcher.BeginInvoke(() => { UpdateText(text); }, System.Windows.Threading.DispatcherPriority.Background);
            return;
        }

        InitText(text);
    }

    public void UpdateListenTask(Task<bool> newTask)
    {
        startedListening?.IsCompleted.Equals(null);
        startedListening = newTask;
        // The new task gets the same handling as the constructor's task, except that timers start
        // at Background priority.
        startedListening.ContinueWith(async task =>
        {
            var result = await task;
            if (!result)
            {
                Dispatcher.Invoke(() => MainWindow.Instance.NavigateBack());
                return;
            }

            Dispatcher.BeginInvoke(() =>
            {
                VolumeAnim?.Start();
                TextAnim?.Start();
            }, System.Windows.Threading.DispatcherPriority.Background);
        });
    }

    /// <summary>
    /// Gives Dispatcher.Invoke a typed delegate for SetLabel2's string argument.
    /// </summary>
    private delegate void ParametrizedMethodInvoker(string text);
}
