/*
 * Provides the info panel of the music list page. Its working members set or hide the note text
 * and empty the actions content host. SearchState and UpdateAll move calls made from other threads
 * onto the UI thread.
 */
using ELRIBEX.Components.Scripts;
using System.Windows;
using System.Windows.Controls;
using UI_Icons = Wpf.Ui.Controls;

namespace ELRIBEX.Views.Pages.MusicListPage
{
	/// <summary>
	/// Interaction logic for MusicListPageInfo.xaml
	/// </summary>
	public partial class MusicListPageInfo : UserControl
	{
		public MusicListPageInfo()
		{
			InitializeComponent();
		}
		public void NavigatedTo()
		{
		}

		public UIElement? GetOverlayElement()
		{
			return null;
		}

		/// <summary>
		/// The note's visibility follows whether the text is null or empty, through VisibleIfFalse.
		/// </summary>
		public void SetNoteText(string text)
		{
			noteText.Text = text;
			noteText.Visibility = (string.IsNullOrEmpty(text)).VisibleIfFalse();
		}
		/// <summary>
		/// Emptying the content host removes any hosted action controls but leaves the panel in
		/// place.
		/// </summary>
		internal void ClearOverlay()
		{
			actionsContent.Content = null;
		}

		internal void SetToStatic()
		{
		}
		internal void SearchState(string searchText)
		{
			// Calls from other threads are re-run synchronously on the control's dispatcher.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(() => SearchState(searchText));
				return;
			}
		}
		internal void UpdateAmount()
		{
		}

		internal void ResetSearch()
		{
		}

		internal void SetIsSelectionState(ELRIBEX.Components.ISelectionPage<ELRIBEX.Components.MusicBoxInterface.IMusicBox> selectionPage, bool isInSelection, int amount)
		{
		}

		internal void Update()
		{
		}
		internal void UpdateAll()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(() => UpdateAll());
				return;
			}
		}

		internal void SetSelectedAmount(int v)
		{
		}
	}
}
