using System.Windows.Controls;

namespace ELRIBEX.Views.Pages.New_2026;

/// <summary>
/// Interaction logic for AiSongDetectionFlyout.xaml
/// </summary>
public partial class AiSongDetectionFlyout : UserControl
{
    /// <summary>
    /// All content comes from the XAML, which declares none.
    /// </summary>
    public AiSongDetectionFlyout()
    {
        InitializeComponent();
    }

}
