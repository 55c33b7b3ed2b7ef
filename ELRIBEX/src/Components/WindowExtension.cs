using System.Windows;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using Wpf.Ui.Win32;

namespace ELRIBEX.Components;

public static class WindowExtension
{
    public static bool IsDwmCompositionEnabled()
    {
        try
        {
            // Any failure reading the DWM state is treated as "no composition", which turns the
            // backdrop off.
            return Utilities.IsCompositionEnabled;
        }
        catch
        {
            return false;
        }
    }

    public static void ApplyBackground(this Window window)
    {
        try
        {
            if (window is null)
            {
                return;
            }

            // Invoke on dispatcher so visual changes happen on the UI thread
            window.Dispatcher.Invoke(() =>
            {
                try
                {
                    WindowBackdropType type = MainWindow.GetBackgroundType();

                    // Apply window-level backdrop if it's a FluentWindow
                    if (window is FluentWindow fluentWindow)
                    {
                        fluentWindow.WindowBackdropType = type;
                    }
                }
                catch (Exception ex)
                {
                    // Non-fatal
                }
            });
        }
        catch (Exception ex)
        {
        }
    }

    public static void ApplyNewTheme(this Window window)
    => window.ApplyNewTheme(ApplicationThemeManager.GetAppTheme());

    public static void ApplyNewTheme(this Window window, ApplicationTheme applicationTheme)
    {
        if (window is null) return;

        try
        {
            window.Dispatcher.Invoke(() =>
            {
                // decide backdrop (may be None when DWM not available)
                WindowBackdropType type = MainWindow.GetBackgroundType();

                // CRITICAL: DO NOT manipulate visual properties (AllowsTransparency, Background) 
                // after the window is shown. WPF refuses this after first Show() call.
                // This was previously causing: "Based on layout considerations, it is not valid 
                // to change the Background property for the 'System.Windows.Window' after the 
                // first call to the 'Window.Show()' method."

                try
                {
                    // Safely disable incompatible backdrop if DWM not available
                    if (type != WindowBackdropType.None && !IsDwmCompositionEnabled())
                    {
                        type = WindowBackdropType.None;
                    }

                    // Apply theme only - do NOT touch visual properties
                    // Wpf.Ui handles all necessary visual updates based on the theme
                    try
                    {
                        ApplicationThemeManager.Apply(
                            applicationTheme,
                            type,
                            updateAccent: true
                        );
                    }
                    catch (NotImplementedException)
                    {
                        // Ignore known Wpf.Ui bug — try to apply without background
                        ApplicationThemeManager.Apply(
                            applicationTheme,
                            WindowBackdropType.None,
                            updateAccent: false
                        );
                    }
                    catch (System.Security.SecurityException)
                    {
                        // Retry without updating the accent
                        ApplicationThemeManager.Apply(
                            applicationTheme,
                            type,
                            updateAccent: false
                        );
                    }
                    catch (Exception ex)
                    {
                        // Window stays in same state, no manipulation
                    }

                    // Apply the window backdrop when one is set.
                    if (type != WindowBackdropType.None)
                    {
                        try
                        {
                            window.ApplyBackground();
                        } 
                        catch (NotImplementedException)
                        {
                            //Known bug in Wpf.Ui, can be safely ignored.
                        }
                        catch
                        {
                        }
                    }
                }
                catch (NotImplementedException)
                {
                    // Try to fallback to None without Accent
                    try
                    {
                        ApplicationThemeManager.Apply(
                            applicationTheme,
                            WindowBackdropType.None,
                            updateAccent: false
                        );
                    }
                    catch
                    {
                        // Give up silently; leave UI as is
                    }
                }
                catch
                {
                    // Generic safety net
                }

                // Window-level update
                try
                {
                    // The FluentWindow always gets the final backdrop type, including None, even
                    // if the theme steps above failed.
                    if (window is FluentWindow fw)
                    {
                        fw.WindowBackdropType = type;
                    }
                }
                catch (Exception ex)
                {
                    // Non-fatal
                }
            });
        }
        catch
        {
            // swallow
        }
    }
}
