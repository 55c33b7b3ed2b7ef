/*
 * Volume slider that starts at Settings.Instance.PreviewVolume and, on each slider change, raises
 * OnVolumeChanged with the value as a float and an icon chosen by range. SaveVolume, subscribed in
 * the constructor, copies the slider value into PreviewVolume on each event. On Unloaded the
 * control saves Settings and unsubscribes SaveVolume.
 */
using HugeIconsWPF;
using ELRIBEX.Components.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ELRIBEX.Components.Vibes;

public partial class VibeVolumeControl : UserControl
{
    private static readonly Dictionary<SymbolRegular, IconElement> pairs = new() 
    { 
        { SymbolRegular.Speaker320, new HugeIcon(HugeIconSymbol.Speaker01Icon) },
        { SymbolRegular.Speaker220, new HugeIcon(HugeIconSymbol.SpeakerIcon) },
        { SymbolRegular.Speaker120, new HugeIcon(HugeIconSymbol.VolumeMute01Icon) },
        { SymbolRegular.SpeakerMute20, new HugeIcon(HugeIconSymbol.VolumeOffIcon) }
    };
    public event EventHandler<VolumeEventArgs> OnVolumeChanged;
    public VibeVolumeControl()
    {
        InitializeComponent();
        Unloaded += VibeMusicControl_Unloaded;
        volumeSlider.Value = Settings.Instance.PreviewVolume;
        OnVolumeChanged += SaveVolume;
    }
    private void VibeMusicControl_Unloaded(object sender, RoutedEventArgs e)
    {
        Settings.Instance.Save();
        OnVolumeChanged -= SaveVolume;
    }
    public void SaveVolume(object sender, VolumeEventArgs volume)
    {
        // Reads the slider instead of the event args; both hold the same value when the event
        // comes from InvokeVolumeChanged.
        Settings.Instance.PreviewVolume = (float)volumeSlider.Value;
    }
    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        InvokeVolumeChanged();
    }
    internal void InvokeVolumeChanged()
    {
        var volume = (float)volumeSlider.Value;
        // The thresholds are strict: 80 gives Speaker01Icon, 70 and 50 give SpeakerIcon, 30 and 10
        // give VolumeMute01Icon, and 0 or below gives VolumeOffIcon.
        var icon = volume > 70 ? HugeIconSymbol.Speaker01Icon : volume > 30 ? HugeIconSymbol.SpeakerIcon : volume > 0 ? HugeIconSymbol.VolumeMute01Icon : HugeIconSymbol.VolumeOffIcon;

        OnVolumeChanged?.Invoke(this, new VolumeEventArgs { SoundIcon = icon, Volume = volume });
    }
    public class VolumeEventArgs
    {
        public float Volume { get; set; }
        public HugeIconSymbol SoundIcon { get; set; }
    }
}
