/*
 * Adds an extension method so a Window can apply a saved WindowSetting; a null window or null
 * setting turns the call into a no-op.
 */
using System.Windows;
using static ELRIBEX.Components.Data.WindowSettings;

namespace ELRIBEX.Components.Data
{
    public static class Ex
    {
        public static void ApplySetting(this Window window, WindowSetting setting, bool rememberLocation, bool rememberSize)
        {
            if (setting == null || window == null)
                return;
            setting.Apply(window, rememberLocation, rememberSize);
        }
    }
}
