/*
 * Connects the listener to WPF. The static constructor installs a file dialog as the picker and a
 * dispatcher hop as RunOnUI, so listens started from any thread raise their events on the UI
 * thread. ListenOnOpen turns the settings' open action into a device listen.
 */
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Enums;
using ELRIBEX.Views.Pages;
using JadShazamAPI.Components.Enums;
using Lepo.i18n;
using Microsoft.Win32;

namespace ELRIBEX.New
{
    /// <summary>
    /// The WPF side of the listener: the file picker of Listen(DeviceType.File) and the listening text.
    /// </summary>
    public static partial class ListenerNew
    {
        /// <summary>
        /// Runs before any static member of ListenerNew is first used, so both hooks are in place
        /// before the first Listen.
        /// </summary>
        static ListenerNew()
        {
            FilePicker = PickAudioFile;
            RunOnUI = action =>
            {
                var dispatcher = System.Windows.Application.Current?.Dispatcher;
                // With no application or when already on the UI thread, the action runs at once;
                // otherwise BeginInvoke queues it and returns without waiting.
                if (dispatcher == null || dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.BeginInvoke(action);
            };
        }

        public partial class MusicSearchEventArgs
        {
            public string GetListeningText() => LoadingNew.GetListeningText(DeviceType);
        }

        /// <summary>The settings' "search when the app opens" choice; the start calls it once the main window is up.</summary>
        public static void ListenOnOpen()
        {
            // Any other choice starts nothing.
            switch (Settings.Instance.OnOpenAction)
            {
                case SearchOnOpenType.SearchDesktop:
                    Listen(DeviceType.Desktop);
                    break;
                case SearchOnOpenType.SearchMicrophone:
                    Listen(DeviceType.Microphone);
                    break;
            }
        }

        private static string? PickAudioFile()
        {
            // For extensions mp3 and wav this gives "*.mp3;*.wav", used both as the label and as
            // the pattern.
            string patterns = string.Join(";", supportedExtensions.Select(x => "*." + x));
            var dialog = new OpenFileDialog
            {
                Title = Translator.String("listening.file"),
                Filter = $"Audio ({patterns})|{patterns}",
                Multiselect = false,
            };
            // Cancelling or closing the dialog returns null, which Listen reports as Cancelled
            // when no listen is running.
            return dialog.ShowDialog(MainWindow.Instance) == true ? dialog.FileName : null;
        }
    }
}
