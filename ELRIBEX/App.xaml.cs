using ELRIBEX.Components.Scripts.UpdateSc;
using System.Diagnostics;
using System.Windows;

namespace ELRIBEX
{
    public partial class App : System.Windows.Application
    {
        public static ELRIBEX.Components.Scripts.UpdateSc.Version Version { get; } = new("1.0.0", VersionStage.Release);

        /// <summary>
        /// Set when an update was asked for: the exit downloads and starts the updater.
        /// </summary>
        public static bool StartUpdater { get; set; }

        /// <summary>
        /// Runs the action on the UI thread and returns when it is done.
        /// </summary>
        public static void RunOnUIAction(Action action)
        {
            var dispatcher = Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Closes the app and starts it again; with admin, the new process asks for elevation.
        /// </summary>
        public static void Restart(bool admin)
        {
            // The new process must not meet this one's single-instance lock.
            singleInstance?.ReleaseMutex();
            singleInstance?.Dispose();
            singleInstance = null;
            Process.Start(new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = true, Verb = admin ? "runas" : "" });
            Current.Shutdown();
        }
    }
}
