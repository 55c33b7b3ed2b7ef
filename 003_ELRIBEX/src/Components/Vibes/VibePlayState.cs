using System.Runtime.CompilerServices;

namespace ELRIBEX.Components.Vibes;

public class VibePlayState : INotifyPropertyChanged
{
    private static readonly VibePlayState _instance = new VibePlayState();
    public static VibePlayState Instance { get => _instance; }
    /// <summary>
    /// Starts as playing, at volume 50 on a 0 to 100 scale.
    /// </summary>
    private bool _isPlaying = true;
    private double _volume = 50;

    private VibePlayState() { }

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
