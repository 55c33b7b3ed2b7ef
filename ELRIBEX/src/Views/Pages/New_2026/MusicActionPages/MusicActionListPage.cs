/*
 * Defines row models for a synced lyrics list: a spacer row, a lyric line row and a footer row.
 * Their layout values are fixed at construction. Only the line row changes afterwards: its font
 * size and sync state raise PropertyChanged, so a bound view can restyle a single line without
 * rebuilding the rows.
 */
using System;
using System.ComponentModel;
using System.Windows;
using LyricsLine = ELRIBEX.Components.MRA_Backend.LyricsData.LyricsLine;

namespace ELRIBEX.Views.Pages.New_2026.MusicActionPages
{
	public sealed class SyncedLyricSpacerRow(Visibility spacerVisibility, Thickness spacerMargin)
	{
		public Visibility SpacerVisibility { get; } = spacerVisibility;
		public Thickness SpacerMargin { get; } = spacerMargin;
	}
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
				// Changes smaller than 0.01 are ignored; for example, 16.0 to 16.005 keeps the old
				// size and raises nothing.
				if (Math.Abs(_fontSize - value) < 0.01) return;
				_fontSize = value;
				PropertyChanged?.Invoke(this, new(nameof(FontSize)));
			}
		}
		/// <summary>
		/// Each line starts in the Next state until the view assigns another one.
		/// </summary>
		private ELRIBEX.Views.CustomControls.SyncedLyric.LyricTextBlock.State _syncState
			= ELRIBEX.Views.CustomControls.SyncedLyric.LyricTextBlock.State.Next;
		public ELRIBEX.Views.CustomControls.SyncedLyric.LyricTextBlock.State SyncState
		{
			get => _syncState;
			set
			{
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
		/// Computed from Text, which is set once at construction, so it needs no change
		/// notification.
		/// </summary>
		public Visibility TextVisibility => string.IsNullOrEmpty(Text) ? Visibility.Collapsed : Visibility.Visible;
	}
}
