using ELRIBEX.Views.Pages;
using Lepo.i18n;
using Microsoft.Win32;

namespace ELRIBEX.New
{
    /// <summary>
    /// The WPF side of the listener: the file picker of Listen(DeviceType.File) and the listening text.
    /// </summary>
    public static partial class ListenerNew
    {
        static ListenerNew()
        {
            FilePicker = PickAudioFile;
        }

        public partial class MusicSearchEventArgs
        {
            public string GetListeningText() => LoadingNew.GetListeningText(DeviceType);
        }

        private static string? PickAudioFile()
        {
            string patterns = string.Join(";", supportedExtensions.Select(x => "*." + x));
            var dialog = new OpenFileDialog
            {
                Title = Translator.String("listening.file"),
                Filter = $"Audio ({patterns})|{patterns}",
                Multiselect = false,
            };
            return dialog.ShowDialog(MainWindow.Instance) == true ? dialog.FileName : null;
        }
    }
}
