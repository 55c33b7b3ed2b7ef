/*
 * Registers the running executable as the handler of a custom URL scheme for the current user,
 * writing keys under HKEY_CURRENT_USER\Software\Classes so no administrator rights are needed; all
 * errors are swallowed.
 */
using Microsoft.Win32;
using System.Windows;

namespace ELRIBEX.Components;

public static class URLScheme
{
    public static void Init()
    {
        try
        {
            // Get the full path of the executable
            string appPath = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(appPath))
            {
                RegistUrlScheme("mra", appPath);
            }
        }
        catch (Exception ex)
        {

        }

    }

    private static void RegistUrlScheme(string uriScheme, string applicationPath)
    {
        try
        {
            // register URI scheme
            RegistryKey urlKey = Registry.CurrentUser.CreateSubKey($"Software\\Classes\\{uriScheme}");
            urlKey.SetValue("", $"URL:MRA - Music Identifier - Music Discovery");
            // The empty "URL Protocol" value is what marks this key as a URL scheme to Windows.
            urlKey.SetValue("URL Protocol", "");

            // register default Icon
            RegistryKey icon = urlKey.CreateSubKey("DefaultIcon");
            icon.SetValue("", Application.Current.StartupUri.ToString());
            icon.SetValue("", $"\"{applicationPath}\"");

            // register shell open command
            RegistryKey command = urlKey.CreateSubKey("shell").CreateSubKey("open").CreateSubKey("command");
            // Windows replaces %1 with the full launched URI, so the app receives it as its first
            // command-line argument.
            command.SetValue("", $"\"{applicationPath}\" \"%1\"");
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (Exception ex)
        {
        }
    }
}
