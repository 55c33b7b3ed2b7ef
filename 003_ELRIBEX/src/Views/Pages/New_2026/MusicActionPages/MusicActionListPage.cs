using CleanSelectionSystem;
using ELRIBEX.Components;
using ELRIBEX.Components.Data.Lyrics;
using ELRIBEX.Components.Data.New;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.MusicBoxInterface;
using ELRIBEX.Components.MusicDetails;
using ELRIBEX.Components.PlaylistManager;
using ELRIBEX.Components.Scripts;
using ELRIBEX.IOManager;
using ELRIBEX.Source.Apis;
using ELRIBEX.Views.AppPages.PlaylistImporter;
using ELRIBEX.Views.Pages.MusicListPage;
using CurrentPlaylist = ELRIBEX.Components.Data.Playlist.New_2026.Playlists.CurrentPlaylist;
using JadShazamAPI.Components.New;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CurrentAlbumTab = ELRIBEX.Components.Pages.NotMusicListPages.CurrentAlbum.Tabs.CurrentAlbumTabLoader;
using MusicDataContext = ELRIBEX.Components.MusicDataContext;
using LocalLyrics = ELRIBEX.Components.Data.Lyrics.offline.LocalLyrics;
using LyricsLine = ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine;
using ELRIBEX.Components.AppSettings;
using ELRIBEX.SpotifyAPI;
using ELRIBEX.New_2026.PlaylistSystem;
using ELRIBEX.Components.MusicBoxInterface.Extentions;
using ELRIBEX.Components.Helpers;


namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages
{
	/// <summary>
	/// Fixed layout values for a spacer row in the synced-lyrics view; nothing here changes after
	/// construction, so it raises no change events.
	/// </summary>
	public sealed class SyncedLyricSpacerRow(Visibility spacerVisibility, Thickness spacerMargin)
	{
		public Visibility SpacerVisibility { get; } = spacerVisibility;
		public Thickness SpacerMargin { get; } = spacerMargin;
	}
	/// <summary>
	/// Only FontSize and SyncState can change after construction, and only those two raise
	/// PropertyChanged; Line and LineMargin stay fixed.
	/// </summary>
	public sealed class SyncedLyricLineRow(LyricsLine line, double fontSize, Thickness lineMargin) : INotifyPropertyChanged
	{
		public LyricsLine Line { get; } = line;
		public Thickness LineMargin { get; } = lineMargin;
		private double _fontSize = fontSize;
		public double FontSize
		{
			get => _fontSize;
			set
			{
				// Changes smaller than 0.01 count as equal and raise no event. For example, 14.995
				// to 15.0 is ignored, which avoids redraws from rounding noise.
				if (Math.Abs(_fontSize - value) < 0.01) return;
				_fontSize = value;
				PropertyChanged?.Invoke(this, new(nameof(FontSize)));
			}
		}
		/// <summary>
		/// A new row starts in the Next state until the view assigns one.
		/// </summary>
		private ELRIBEX.Views.CustomControls.SyncedLyric.LyricTextBlock.State _syncState
			= ELRIBEX.Views.CustomControls.SyncedLyric.LyricTextBlock.State.Next;
		public ELRIBEX.Views.CustomControls.SyncedLyric.LyricTextBlock.State SyncState
		{
			get => _syncState;
			set
			{
				// Assigning the same state again raises no event.
				if (_syncState == value) return;
				_syncState = value;
				PropertyChanged?.Invoke(this, new(nameof(SyncState)));
			}
		}
		public event PropertyChangedEventHandler? PropertyChanged;

	}
	public sealed class SyncedLyricFooterRow(string text, Visibility separatorVisibility, Thickness separatorMargin, Thickness textMargin)
	{
		public string Text { get; } = text;
		public Visibility SeparatorVisibility { get; } = separatorVisibility;
		public Thickness SeparatorMargin { get; } = separatorMargin;
		public Thickness TextMargin { get; } = textMargin;
		/// <summary>
		/// A null or empty Text collapses the text. Separator visibility is set separately and does
		/// not depend on it.
		/// </summary>
		public Visibility TextVisibility => string.IsNullOrEmpty(Text) ? Visibility.Collapsed : Visibility.Visible;
	}
}
