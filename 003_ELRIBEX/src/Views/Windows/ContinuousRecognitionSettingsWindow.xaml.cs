using System.Windows;
using Wpf.Ui.Controls;
using ELRIBEX.Components.ContinuousRecognition;

namespace ELRIBEX.Views.Windows;

/// <summary>
/// Окно настроек непрерывного распознавания
/// </summary>
public partial class ContinuousRecognitionSettingsWindow : FluentWindow
{
    public ContinuousRecognitionSettingsWindow()
    {
        InitializeComponent();
        // Reading Instance makes the singleton get created before the dialog is used; the value
        // itself is discarded.
        _ = ContinuousRecognitionService.Instance;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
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
