/*
 * Wraps one INewPlaylist for binding. Text and count properties pass straight through, and every
 * capability flag calls the playlist's query again on each read, so RefreshAsync only has to raise
 * PropertyChanged for bindings to pick up new values. Commands run async operations that re-check
 * the needed capability, act and then call RefreshAsync. Thumbnail loading is guarded by
 * IsDownloading, so overlapping calls do not start a second load.
 */
using JadShazamAPI.Components.New;
using Lepo.i18n;
using ELRIBEX.Components;
using ELRIBEX.Components.Bindings;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.Dialog;
using ELRIBEX.New_2026.MRA_Playlists;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Input;

namespace ELRIBEX.Views.CustomControls
{
    /// <summary>
    /// ViewModel for PlaylistItemV2 UserControl
    /// </summary>
    public class PlaylistItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Public so that PlaylistItemV2 can reach the playlist's sharing and ownership interfaces
        /// directly.
        /// </summary>
        public readonly INewPlaylist _playlist;

        private ImageSource? _thumbnail;
        private bool _isDownloading;
        private bool _isDownloadComplete;

        public event PropertyChangedEventHandler? PropertyChanged;

        public PlaylistItemViewModel(INewPlaylist playlist)
        {
            // A null playlist throws here, so every member below can use _playlist without null
            // checks.
            _playlist = playlist ?? throw new ArgumentNullException(nameof(playlist));

            // Initialize commands
            ClickCommand = new RelayCommand<object>(_ => _playlist.OnClick());
            EditCommand = new AsyncRelayCommand(EditPlaylistAsync);
            DeleteCommand = new AsyncRelayCommand(DeletePlaylistAsync);
            ShareCommand = new AsyncRelayCommand(SharePlaylistAsync);
            ToggleSaveCommand = new AsyncRelayCommand(ToggleSaveAsync);

            // Starts the thumbnail load without awaiting it; load failures are caught inside
            // LoadThumbnailAsync.
            LoadThumbnailAsync();
        }

        #region Properties

        public string Id => _playlist.Id;
        public string Title => _playlist.Title;
        public string Description => _playlist.Description;
        public int MusicAmount => _playlist.MusicAmount;

        public bool IsEditable
        {
            get
            {
                // Only the boolean result is used, and the out value is discarded.
                return _playlist.IsEditable(out IEditable? editable);
            }
        }

        public bool IsDeleteable
        {
            get
            {
                return _playlist.IsDeleteable(out IDeleteable? deleteable);
            }
        }

        public bool IsSaveBookmarkable
        {
            get
            {
                return _playlist.IsSaveBookmarkable(out ISaveableBookmark? saveable);
            }
        }

        public bool IsShareable
        {
            get
            {
                return _playlist.IsShareable(out IShareable? shareable);
            }
        }

        public bool IsShared
        {
            get
            {
                // False when the playlist is not shareable; otherwise the shareable's own current
                // IsShared.
                return _playlist.IsShareable(out IShareable? shareable) && shareable!.IsShared;
            }
        }

        public bool IsOwner
        {
            get
            {
                return _playlist.IsOwnable(out IOwnable? ownable) && ownable!.IsOwner;
            }
        }
        public string OwnerName
        {
            get
            {
                // Returns an empty string both for playlists that are not ownable and for an owner
                // with a null or empty name, so callers can test either case with
                // string.IsNullOrEmpty.
                if (!_playlist.IsOwnable(out IOwnable? ownable) || string.IsNullOrEmpty(ownable?.OwnerName))
                    return string.Empty;
                return ownable!.OwnerName!;
            }
        }

        public ImageSource? Thumbnail
        {
            get => _thumbnail;
            private set
            {
                // The notification fires only when the value actually changes, compared by
                // reference for the image.
                if (_thumbnail != value)
                {
                    _thumbnail = value;
                    NotifyPropertyChanged(nameof(Thumbnail));
                }
            }
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            private set
            {
                if (_isDownloading != value)
                {
                    _isDownloading = value;
                    NotifyPropertyChanged(nameof(IsDownloading));
                }
            }
        }

        public bool IsDownloadComplete
        {
            get => _isDownloadComplete;
            private set
            {
                if (_isDownloadComplete != value)
                {
                    _isDownloadComplete = value;
                    NotifyPropertyChanged(nameof(IsDownloadComplete));
                }
            }
        }

        #endregion

        #region Commands

        public ICommand ClickCommand { get; }

        public ICommand EditCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand ShareCommand { get; }

        public ICommand ToggleSaveCommand { get; }

        #endregion

        #region Methods

        public async Task LoadThumbnailAsync()
        {
            // A call made while a load is running returns immediately, without waiting for that
            // load to finish.
            if (IsDownloading)
                return;

            IsDownloading = true;

            try
            {
                Thumbnail = await _playlist.LoadImageAsync();
            }
            catch (Exception)
            {
                // Any exception from the load leaves the thumbnail null instead of propagating to
                // the caller.
                Thumbnail = null;
            }
            finally
            {
                IsDownloading = false;
                // Set after every attempt, successful or not, and never reset to false, so it
                // marks that a load has finished at least once.
                IsDownloadComplete = true;
            }
        }

        public async Task<IEnumerable<NewMusic>> LoadMusicListAsync()
        {
            return await _playlist.GetAllMusicListAsync();
        }

        private async Task EditPlaylistAsync()
        {
            if (!IsEditable)
                return;

            // The dialog's result decides whether anything changed, and the refresh runs only when
            // it reports an edit.
            var edited = await PlaylistDialogControl.EditPlaylist(this.Id, this.Title, this.Description);
            if (edited)
                await RefreshAsync();
        }

        private async Task DeletePlaylistAsync()
        {
            // Deletion requires both the capability and ownership.
            if (!IsDeleteable || !IsOwner)
                return;

            bool confirmed = false;
            // The confirmation text differs between bookmarkable and local playlists.
            var message = IsSaveBookmarkable
                ? Translator.String("menu.playlist.delete.question.publicPlaylist")
                : Translator.String("menu.playlist.delete.question.local");
            // The callback runs only when the user answers yes, setting the captured confirmed
            // flag that is checked below.
            await ContentDialog.ShowYesNoAsync(
                message,
                 () => confirmed = true
            );

            if (!confirmed)
                return;

            // Bookmarkable playlists are not deleted through the playlist control; they delete
            // themselves. The refresh runs for both.
            if (!IsSaveBookmarkable)
                await MraPlaylistControl.Instance.DeletePlaylistAsync(this.Id);
            else if (_playlist.IsDeleteable(out IDeleteable? deleteable))
                await deleteable!.DeleteAsync();
            await RefreshAsync();
        }

        private async Task SharePlaylistAsync()
        {
            if (!IsShareable)
                return;
        }

        private async Task ToggleSaveAsync()
        {
            if (!IsSaveBookmarkable)
                return;

            await RefreshAsync();
        }

        public async Task RefreshAsync()
        {
            // Raising these names makes bindings read the properties again, which re-runs the
            // playlist queries behind them.
            NotifyPropertyChanged(nameof(Title));
            NotifyPropertyChanged(nameof(Description));
            NotifyPropertyChanged(nameof(MusicAmount));
            NotifyPropertyChanged(nameof(IsEditable));
            NotifyPropertyChanged(nameof(IsDeleteable));
            NotifyPropertyChanged(nameof(IsSaveBookmarkable));
            NotifyPropertyChanged(nameof(IsShareable));
            NotifyPropertyChanged(nameof(IsShared));
            NotifyPropertyChanged(nameof(IsOwner));

            // If a thumbnail load is already running, this returns at once, so the awaited refresh
            // may complete before that image arrives.
            await LoadThumbnailAsync();
        }

        /// <summary>
        /// Public so that code outside the view model can force a binding update for a single
        /// property.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
