/*
 * Serves as the binding source for a playlist page header, exposing title, description, song count
 * text and cover image. Each value comes from an INewPlaylist when one is set and otherwise from
 * the page. Set stores both, drops the cached image when the playlist object changes, runs the
 * OnSetPage callbacks and raises a change for every property. The image loads lazily: the first
 * read starts a background load and returns a fallback, and OnImageGet later stores the result and
 * raises Image again. All notifications go through the application dispatcher.
 */
using ELRIBEX.Components;
using JadShazamAPI.Components.New;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.Interfaces;
using ELRIBEX.New_2026.PlaylistSystem;
using ELRIBEX.Components.Data.Playlist.New_2026;

namespace ELRIBEX.Views.Pages.MusicListPage
{
	public class MusicListPageDataContextBase<T> : INotifyPropertyChanged where T : IPlaylistable
	{

		public event PropertyChangedEventHandler? PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged synchronously on the application dispatcher. If a handler throws
		/// there, it raises the event once more on the calling thread. Exceptions from that second
		/// attempt or from Invoke itself are swallowed. A null name tells WPF bindings that every
		/// property changed.
		/// </summary>
		protected void NotifyPropertyChanged(string? propertyName = null)
		{
			bool res;
			try
			{
				res = true;
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					try
					{
						PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
					}
					catch(Exception e)
					{
						res = false;
					}
				});
				if(!res) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			catch(Exception e) { }
		}
		internal void Set(T page, INewPlaylist playlist)
		{
			this.page = page;
			// A reference comparison: setting the same playlist again keeps the cached image and
			// any running load.
			if (this.playlist != playlist)
			{
				_image = null;
				imageGetTask = null;
			}
			this.playlist = playlist;
			OnSetPage?.Invoke();
			NotifyPropertyChanged();
		}
		public T page { get; private set; }
		public INewPlaylist playlist { get; private set; }

		public string Title
		{
			get
			{
				if (playlist != null) return playlist.Title;
				else
				if (page != null) return page.GetPlaylistTitle();
				return String.Empty;
			}
		}
		public string Description
		{
			get
			{
				if (playlist != null) return playlist.Description;
				if (page != null) return page.GetPlaylistDescription();
				return String.Empty;
			}
		}
		public string MusicAmountText => Lepo.i18n.Translator.MusicCount(MusicAmount);
		/// <summary>
		/// Negative counts from the playlist, and the no-playlist case, both show as 0; for
		/// example, MusicAmount -1 gives 0.
		/// </summary>
		public int MusicAmount
		{
			get
			{
				if(playlist != null)
				{
					var i = playlist.MusicAmount;
					if (i >= 0) return i;
				}
				return 0;
			}
		}
		private ImageSource? _image = null;
		private Task? imageGetTask;
		public ImageSource Image
		{
			get
			{
				// Starts a load only when no image is cached and no load is pending. Until
				// OnImageGet runs, reads return the explore fallback image.
				if (playlist != null && _image == null && imageGetTask == null)
				{
					imageGetTask = Task.Run(() => playlist.LoadImageAsync(OnImageGet));
				}
				return _image ?? DefaultImage1.GetExplore();
			}
		}
		/// <summary>
		/// May run off the UI thread; NotifyPropertyChanged marshals the notification. Once _image
		/// is set, the getter starts no other load until Set changes the playlist.
		/// </summary>
		private void OnImageGet(ImageSource source)
		{
			_image = source;
			NotifyPropertyChanged(nameof(Image));
			imageGetTask = null;
		}
		/// <summary>
		/// Re-raises Image only when nothing is cached and no load is running. Bindings then
		/// re-read Image, and the getter starts a fresh load.
		/// </summary>
		public void CheckImage()
		{
			if(_image == null)
			{
				if (imageGetTask == null || imageGetTask.IsCompleted)
				NotifyPropertyChanged(nameof(Image));
			}
		}
		public event Action? OnSetPage;

		internal void UpdateAmount()
		{
			NotifyPropertyChanged(nameof(MusicAmountText));
		}

		internal void Update()
		{
			UpdateAmount();
			NotifyPropertyChanged();
		}

		/// <summary>
		/// Runs the action right away when a page is already set, and also registers it for every
		/// later Set and UpdateAll.
		/// </summary>
		internal void FireOnPageSet(Action action)
		{
			if (page != null) 
			{
				action();
			}
			OnSetPage += action;
		}

		/// <summary>
		/// Re-runs the OnSetPage callbacks only once a page exists, then refreshes the count text
		/// and all bindings.
		/// </summary>
		internal void UpdateAll()
		{
			if (page != null)
			{
				OnSetPage?.Invoke();
			}
			UpdateAmount();
			NotifyPropertyChanged();
		}
	}
}
