using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Helpers;

namespace ELRIBEX.Components.Downloads
{
    /// <summary>One row of a download list (the playlist downloader and the downloads overlay).</summary>
    public class DownloadItemViewModel : INotifyPropertyChanged
    {
        private NewMusic _music;
        private string _title, _statusText, _filePath;
        private double _progress;
        private bool _isDownloading, _isPaused, _isCompleted;
        private ImageSource _image;

        public NewMusic Music { get => _music; set { _music = value; Changed(); Changed(nameof(Title)); } }
        public int Index { get; set; }
        public int TotalCount { get; set; }

        /// <summary>The song's full name, or the title given for a download that is no song.</summary>
        public string Title { get => _title ?? Music?.FullName ?? ""; set { _title = value; Changed(); } }
        public string StatusText { get => _statusText; set { _statusText = value; Changed(); } }
        public string FilePath { get => _filePath; set { _filePath = value; Changed(); Changed(nameof(ShowOpenFolder)); } }
        /// <summary>0..100.</summary>
        public double Progress { get => _progress; set { _progress = Math.Clamp(value, 0, 100); Changed(); } }
        public bool IsDownloading { get => _isDownloading; set { _isDownloading = value; Changed(); Changed(nameof(IsIdle)); } }
        public bool IsPaused { get => _isPaused; set { _isPaused = value; Changed(); } }
        public bool IsCompleted { get => _isCompleted; set { _isCompleted = value; Changed(); Changed(nameof(ShowOpenFolder)); } }
        public ImageSource Image { get => _image; private set { _image = value; Changed(); } }

        /// <summary>Finished with a file on disk, so its folder can be opened.</summary>
        public bool ShowOpenFolder => IsCompleted && !string.IsNullOrEmpty(FilePath);
        /// <summary>Not running (waiting, finished, failed or paused): "clear finished" may drop it.</summary>
        public bool IsIdle => !IsDownloading;

        /// <summary>Loads the cover in the background; Image is set when it arrives.</summary>
        public void LoadImage()
        {
            if (!string.IsNullOrEmpty(Music?.ImageUrl))
                BitmapGetter.FromUrl(Music.ImageUrl, image => Image = image);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Changed([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
