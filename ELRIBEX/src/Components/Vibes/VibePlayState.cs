using System.ComponentModel;
using System.Runtime.CompilerServices;
using ELRIBEX.Components.Data;

namespace ELRIBEX.Components.Vibes;

public class VibePlayState : INotifyPropertyChanged
{
    private static readonly VibePlayState _instance = new VibePlayState();
    public static VibePlayState Instance { get => _instance; }
    /// <summary>
    /// Starts as playing, at the saved preview volume on a 0 to 100 scale.
    /// </summary>
    private bool _isPlaying = true;
    private double _volume;

    // The feeds copy this volume into their controller, which saves it: starting at a fixed 50
    // overwrote the saved preview volume each time Vibes opened.
    private VibePlayState() { _volume = Math.Clamp(Settings.Instance?.PreviewVolume ?? 50, 0, 100); }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public bool IsPlaying
    {
        get => _isPlaying;
        set
        {
            if (_isPlaying != value)
            {
                _isPlaying = value;
                OnPropertyChanged();
            }
        }
    }

    public double Volume
    {
        get => _volume;
        set
        {
            // The comparison uses the unclamped value, so a value of 150 while already at 100
            // still raises a notification.
            if (_volume != value)
            {

                _volume = Math.Clamp(value, 0, 100);
                OnPropertyChanged();
            }
        }
    }

    public void TogglePlayPause()
    {
        IsPlaying = !IsPlaying;
    }
}
