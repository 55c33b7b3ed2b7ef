using ELRIBEX.Components.Data;
using Wpf.Ui.Controls;

namespace ELRIBEX
{
    /// <summary>
    /// Static facade over the one main window.
    /// </summary>
    public static class MainWindow
    {
        public static MainWindowNew Instance => MainWindowNew.Instance;

        /// <summary>
        /// The backdrop chosen in the settings, or none where the system has no DWM composition.
        /// </summary>
        public static WindowBackdropType GetBackgroundType()
            => Components.WindowExtension.IsDwmCompositionEnabled() ? Settings.Instance.BackdropType : WindowBackdropType.None;
    }
}
