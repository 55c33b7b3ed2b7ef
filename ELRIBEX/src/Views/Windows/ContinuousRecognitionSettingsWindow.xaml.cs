using System.Windows;
using Wpf.Ui.Controls;
using ELRIBEX.Components.ContinuousRecognition;
using JadShazamAPI.Components.Enums;

namespace ELRIBEX.Views.Windows;

/// <summary>
/// Окно настроек непрерывного распознавания
/// </summary>
public partial class ContinuousRecognitionSettingsWindow : FluentWindow
{
    public ContinuousRecognitionSettingsWindow()
    {
        InitializeComponent();
        // The dialog edits the shared service's settings: a running session reads the times and the
        // threshold at once, the device is used from the next Start.
        var service = ContinuousRecognitionService.Instance;
        DeviceComboBox.SelectedIndex = service.DeviceType == DeviceType.Microphone ? 1 : 0;
        IntervalSlider.Value = service.MinTimeBetweenAttemptsMs / 1000.0;
        TrackLockSlider.Value = service.TrackLockDurationMs / 1000.0;
        VolumeThresholdSlider.Value = service.VolumeThreshold * 100;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        var service = ContinuousRecognitionService.Instance;
        service.DeviceType = DeviceComboBox.SelectedIndex == 1 ? DeviceType.Microphone : DeviceType.Desktop;
        service.MinTimeBetweenAttemptsMs = (int)(IntervalSlider.Value * 1000);
        service.TrackLockDurationMs = (int)(TrackLockSlider.Value * 1000);
        service.VolumeThreshold = VolumeThresholdSlider.Value / 100;
        // The caller reads DialogResult, where true means save and false means cancel.
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
