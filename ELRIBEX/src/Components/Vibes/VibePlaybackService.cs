/*
 * Wraps a Windows MediaPlayer that plays one URL at a time. Play with the current URL toggles
 * pause instead of reloading, Stop forgets the URL, and IsPlaying mirrors the session's reported
 * state through an event rather than the calls made here. Volume is kept on a 0 to 1 scale and
 * pushed into the player on each change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace ELRIBEX.Components.Vibes;

public class VibePlaybackService : INotifyPropertyChanged
{
    private readonly MediaPlayer _player;
    private bool _isPlaying;
    private string _currentSourceUrl;
    public event PropertyChangedEventHandler PropertyChanged;

    public VibePlaybackService()
    {
        _player = new MediaPlayer();
        // The field initializer has already run, so the player starts at 0.5.
        _player.Volume = _volume;

        _player.PlaybackSession.PlaybackStateChanged += (s, e) =>
        {
            // IsPlaying changes only here, once the session reports its new state, so it can trail
            // a Play or Pause call.
            IsPlaying = s.PlaybackState == MediaPlaybackState.Playing;
        };
    }

    public bool IsPlaying
    {
        get => _isPlaying;
        private set
        {
            if (_isPlaying == value) return;
            _isPlaying = value;
            OnPropertyChanged();
        }
    }
    double _volume = .5;
    public double Volume
    {
        get => _volume;
        set
        {
            //max value 1
            var n = Math.Clamp(value, 0, 1);
            // The clamped value is compared, so setting 1.7 while already at 1, or 0.5004 while at
            // 0.5, changes nothing and raises no notification.
            if (Math.Abs(_volume - n) < 0.001)
                return;
            _volume = n;
            _player.Volume = _volume;
            OnPropertyChanged();
        }
    }

    public void Play(string url)
    {
        if (string.IsNullOrEmpty(url))
            return;

        // A second Play of the same URL pauses it, and a third resumes it.
        if (_currentSourceUrl == url)
        {
            TogglePause();
            return;
        }

        _currentSourceUrl = url;
        _player.Source = MediaSource.CreateFromUri(new Uri(url));
        _player.Play();
    }

    public void TogglePause()
    {
        if (_player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
            _player.Pause();
        else
            _player.Play();
    }

    public void Stop()
    {
        _player.Pause();
        // With the URL forgotten, the next Play of the same URL loads it again instead of
        // toggling.
        _currentSourceUrl = null;
        _player.Source = null;

    }

    protected void OnPropertyChanged([CallerMemberName] string name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
