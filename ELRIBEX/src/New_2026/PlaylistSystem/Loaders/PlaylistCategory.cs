/*
 * Groups playlists under a title, with an optional icon, for display. The Playlists collection is
 * observable, so adding or removing items notifies bindings. IsLoading is the only property that
 * raises PropertyChanged, so changing Title, Icon, IsExpanded, HasViewMore or AllowCreate after
 * construction is not announced to bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using HugeIconsWPF;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Views.Pages.New_2026;

namespace ELRIBEX.New_2026.PlaylistSystem.Loaders
{
    public class PlaylistCategory : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public string Title { get; set; } = string.Empty;
        public ObservableCollection<INewPlaylist> Playlists { get; set; } = [];

        public HugeIconSymbol? Icon { get; set; } = null;

        public bool IsExpanded { get; set; } = true;

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; PropertyChanged?.Invoke(this, new(nameof(IsLoading))); }
        }

        /// <summary>The category offers a "view more" (it may hold more than it shows).</summary>
        public bool HasViewMore { get; set; }

        public bool AllowCreate { get; set; }

        public PlaylistCategory(string title, IEnumerable<INewPlaylist> playlists, bool isExpanded = true, HugeIconSymbol? icon = null, bool isLoading = false, bool hasViewMore = false)
        {
            Title = title;
            // Copies the given sequence into a new collection, so later changes to the caller's
            // sequence do not reach this category.
            Playlists = new(playlists);
            IsExpanded = isExpanded;
            Icon = icon;
            IsLoading = isLoading;
            HasViewMore = hasViewMore;
        }

        public void AddPlaylist(INewPlaylist playlist)
        {
            // Contains uses the playlist's equality, so an item already present is skipped and
            // each playlist appears at most once.
            if (Playlists.Contains(playlist))
                return;

            Playlists.Add(playlist);
        }

        public void RemovePlaylist(INewPlaylist playlist)
        {
            var indexOf = Playlists.IndexOf(playlist);

            // IndexOf returns -1 for an item that is not present, so removing it does nothing.
            if (indexOf < 0)
            {
                return;
            }

            Playlists.RemoveAt(indexOf);
        }
    }
}
