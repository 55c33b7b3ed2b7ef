// Stand-in for WPF-UI (Wpf.Ui.Controls.FluentWindow, Wpf.Ui.Win32): a window with a DWM system backdrop.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Wpf.Ui.Controls
{
    /// <summary>System backdrop material of a window.</summary>
    public enum WindowBackdropType
    {
        None,
        Auto,
        Mica,
        Acrylic,
        Tabbed,
    }

    /// <summary>A window that draws a Mica/Acrylic/Tabbed backdrop behind its content when the system supports it.</summary>
    public class FluentWindow : Window
    {
        public static readonly DependencyProperty WindowBackdropTypeProperty = DependencyProperty.Register(
            nameof(WindowBackdropType), typeof(WindowBackdropType), typeof(FluentWindow),
            new PropertyMetadata(WindowBackdropType.None, (d, _) => ((FluentWindow)d).ApplyBackdrop()));

        private bool _cleared;
        private object _background;

        public FluentWindow()
        {
            SetResourceReference(BackgroundProperty, "ApplicationBackgroundBrush");
            SetResourceReference(ForegroundProperty, "TextFillColorPrimaryBrush");
            SourceInitialized += (_, _) => ApplyBackdrop();
        }

        public WindowBackdropType WindowBackdropType
        {
            get => (WindowBackdropType)GetValue(WindowBackdropTypeProperty);
            set => SetValue(WindowBackdropTypeProperty, value);
        }

        /// <summary>Sets the dark title bar and the backdrop on the window handle; without a backdrop the theme background shows.</summary>
        internal void ApplyBackdrop()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero) return;
            var dark = Appearance.ApplicationThemeManager.GetAppTheme() == Appearance.ApplicationTheme.Dark ? 1 : 0;
            var on = WindowBackdropType != WindowBackdropType.None && Win32.Utilities.IsBackdropSupported;
            try
            {
                Win32.Utilities.DwmSetWindowAttribute(hwnd, 20, ref dark, sizeof(int));
                if (!Win32.Utilities.IsBackdropSupported) return;
                var kind = WindowBackdropType switch { WindowBackdropType.Auto => 0, WindowBackdropType.None => 1, WindowBackdropType.Mica => 2, WindowBackdropType.Acrylic => 3, _ => 4 };
                var margins = new Win32.Utilities.Margins { Left = on ? -1 : 0, Right = on ? -1 : 0, Top = on ? -1 : 0, Bottom = on ? -1 : 0 };
                Win32.Utilities.DwmExtendFrameIntoClientArea(hwnd, ref margins);
                Win32.Utilities.DwmSetWindowAttribute(hwnd, 38, ref kind, sizeof(int));
                if (HwndSource.FromHwnd(hwnd)?.CompositionTarget is { } target)
                    target.BackgroundColor = on ? Colors.Transparent : SystemColors.WindowColor;
                // Only the background this method cleared is given back; one the app set stays.
                if (on && !_cleared) (_cleared, _background) = (true, ReadLocalValue(BackgroundProperty));
                else if (!on && _cleared)
                {
                    _cleared = false;
                    if (_background == DependencyProperty.UnsetValue) ClearValue(BackgroundProperty);
                    else if (_background is Expression) SetResourceReference(BackgroundProperty, "ApplicationBackgroundBrush");
                    else SetValue(BackgroundProperty, _background);
                }
                if (on) Background = Brushes.Transparent;
            }
            catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
            {
            }
        }
    }
}

namespace Wpf.Ui.Win32
{
    /// <summary>Desktop Window Manager queries.</summary>
    public static class Utilities
    {
        /// <summary>Whether desktop composition is on (always on since Windows 8; false off Windows).</summary>
        public static bool IsCompositionEnabled
        {
            get
            {
                if (!OperatingSystem.IsWindows()) return false;
                try
                {
                    return DwmIsCompositionEnabled(out var on) == 0 && on;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
            }
        }

        /// <summary>System backdrops need Windows 11 (build 22000) or later.</summary>
        internal static bool IsBackdropSupported => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000) && IsCompositionEnabled;

        [StructLayout(LayoutKind.Sequential)]
        internal struct Margins
        {
            public int Left, Right, Top, Bottom;
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);

        [DllImport("dwmapi.dll")]
        internal static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        [DllImport("dwmapi.dll")]
        internal static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref Margins margins);
    }
}
