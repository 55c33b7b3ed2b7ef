/*
 * Displays one song as a list item bound to a MusicDataContext and keeps its look in step with two
 * sources: the context's IsSelected property, through PropertyChanged, and the parent page's
 * selection mode, through ItemSelectionChanged. Each change ends in UpdateIcon, and a change of
 * IsSelected also sets the visual state. Subscriptions are made when the context is assigned, in
 * OnLoaded and in SetInfo, and are dropped in OnUnloaded. SetInfo supplies the page and index that
 * a left click passes to the music details navigation. The delete button raises
 * OnDeleteButtonClick, and neither it nor the click does anything while the page is in selection
 * mode.
 */
using CleanSelectionSystem;
using HugeIconsWPF;
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.MusicBoxInterface;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.PlaylistSystem;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UI = Wpf.Ui.Controls;

namespace ELRIBEX.Views.Pages.MusicListPage
{
	public partial class MusicBox2026_1 : UserControl, ISelectableParent, INewMusicBox
	{
		/// <summary>
		/// Every change of this property goes to OnMusicDataContextChanged, which moves the
		/// PropertyChanged subscription from the old context to the new one and applies the new
		/// context's selection at once.
		/// </summary>
		public static readonly DependencyProperty MusicDataContextProperty =
			DependencyProperty.Register(
				nameof(MusicDataContext),
				typeof(MusicDataContext),
				typeof(MusicBox2026_1),
				new PropertyMetadata(null, OnMusicDataContextChanged)
			);

		public MusicDataContext? MusicDataContext
		{
			get => (MusicDataContext?)GetValue(MusicDataContextProperty);
			set => SetValue(MusicDataContextProperty, value);
		}
		static readonly HugeIconSymbol IdleIcon = HugeIconSymbol.Tick01Icon;
		static readonly HugeIconSymbol SelectedIcon = HugeIconSymbol.CheckmarkCircle01Icon;
		static readonly HugeIconSymbol UnselectedIcon = HugeIconSymbol.CircleIcon;
		public HugeIconSymbol Icon
		{
			get => ActionIcon.Symbol;
			set => ActionIcon.Symbol = value;
		}
		private static void OnMusicDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A null new value returns here, before the old context is unsubscribed, so only a
			// non-null replacement moves the handler.
			if (e.NewValue is not MusicDataContext newContext ||
				d is not MusicBox2026_1 musicBox)
				return;

			// Unsubscribe from old context if needed
			if (e.OldValue is MusicDataContext oldContext)
			{
				oldContext.PropertyChanged -= musicBox.SelectionChanged;
			}

			// Subscribe to new context
			newContext.PropertyChanged += musicBox.SelectionChanged;

			// Initial sync
			musicBox.SelectionChanged(newContext, new PropertyChangedEventArgs(nameof(Components.MusicDataContext.IsSelected)));
		}
		/// <summary>
		/// Ignores every property but IsSelected. When the event is raised off the UI thread, it
		/// re-enters itself through a synchronous Dispatcher.Invoke, because the visual state and
		/// icon may only be changed on the control's dispatcher thread.
		/// </summary>
		private void SelectionChanged(object? sender, PropertyChangedEventArgs e)
		{
			// Only react to IsSelected changes
			if (e.PropertyName != nameof(Components.MusicDataContext.IsSelected))
				return;

			if (sender is not Components.MusicDataContext mdc)
				return;

			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(() => SelectionChanged(sender, e));
				return;
			}

			ApplySelectionState(mdc);
		}
		/// <summary>
		/// Switches the element named musicBox to the "Selected" or "Unselected" visual state with
		/// transitions, then recomputes the icon for the same context.
		/// </summary>
		private void ApplySelectionState(Components.MusicDataContext mdc)
		{
			VisualStateManager.GoToState(
				musicBox,
				mdc.IsSelected ? "Selected" : "Unselected",
				useTransitions: true
			);
			UpdateIcon(mdc);
		}

		private void UpdateIcon(Components.MusicDataContext mdc)
		{
			var icon = IdleIcon;
			// Outside selection mode the icon is always the idle tick. Inside it, the icon is a
			// checkmark circle for a selected item and an empty circle otherwise.
			if (IsInSelectionState)
			{
				icon = mdc.IsSelected ? SelectedIcon : UnselectedIcon;
			}
			Icon = icon;
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this reads as (page attached and in selection) or
		/// (delete area collapsed). The second half still reports selection mode after the
		/// page-event overload below has collapsed that area.
		/// </summary>
		private bool IsInSelectionState => parent != null && parent.IsInSelection || deleteButtonParent.Visibility == Visibility.Collapsed;

		/// <summary>
		/// Handler for the page's ItemSelectionChanged. It feeds isInSelection to VisibleIfFalse
		/// with Collapsed to set the delete area's visibility, which IsInSelectionState then reads
		/// back when the icon is recomputed.
		/// </summary>
		private void SelectionChanged(ItemsControl itemsControl, bool isInSelection, int selectedCount)
		{
			deleteButtonParent.Visibility = (isInSelection).VisibleIfFalse(Visibility.Collapsed);
			UpdateIcon(MusicDataContext);
		}
		public CleanSelectionSystem.ISelectable GetSelectable()
		{
			return MusicDataContext;
		}
		/// <summary>
		/// The icon starts as the idle tick before any context or page is attached.
		/// </summary>
		public MusicBox2026_1()
		{
			InitializeComponent();

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			Icon = IdleIcon;
		}
		/// <summary>
		/// Each handler is removed before it is added again, so OnMusicDataContextChanged or
		/// SetInfo having already subscribed, or a reload after an unload, still leaves exactly one
		/// subscription.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Sync initial state
			if (MusicDataContext != null)
			{
				MusicDataContext.PropertyChanged -= SelectionChanged;
				MusicDataContext.PropertyChanged += SelectionChanged;
				ApplySelectionState(MusicDataContext);
			}

			// Subscribe to parent's selection changes (if available)
			if (parent != null)
			{
				parent.ItemSelectionChanged -= SelectionChanged;
				parent.ItemSelectionChanged += SelectionChanged;
			}
		}

		/// <summary>
		/// Detaches from both the context and the page, so neither calls into this control while it
		/// is out of the visual tree. OnLoaded restores both subscriptions.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (MusicDataContext != null)
			{
				MusicDataContext.PropertyChanged -= SelectionChanged;
			}
			if (parent != null)
			{
				parent.ItemSelectionChanged -= SelectionChanged;
			}
		}

		/// <summary>
		/// Marks the click handled before the selection-mode check, so ancestors see it as consumed
		/// even when no event is raised.
		/// </summary>
		private void deleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (e.Handled) return;
			e.Handled = true;
			if (parent != null && parent.IsInSelection)
			{
				return;
			}
			OnDeleteButtonClick?.Invoke(this, e);
		}

		/// <summary>
		/// Acts only on an unhandled left-button release outside selection mode. It passes the page
		/// wrapped in MusicListPageParent together with the index from SetInfo, or null when no
		/// page is attached.
		/// </summary>
		private void musicBox_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (e.Handled) return;
			if (e.ChangedButton != MouseButton.Left) return;
			if (parent != null && parent.IsInSelection)
			{
				return;
			}
			App.Navigate.MusicDetails(CurrentMusic, parent == null ? null : new MusicListPageParent(parent), index);
		}

		public NewMusic CurrentMusic => MusicDataContext.Music;

		IMusicListPage? parent;
		int index;


		public bool AllowDeleteButton
		{
			get => deleteButton.Visibility == Visibility.Visible;
			set => deleteButton.Visibility = value.VisibleIfTrue();
		}
		public event EventHandler OnDeleteButtonClick;

		public bool MatchesId(NewMusic music) => MusicDataContext?.Music?.MatchesId(music) ?? false;

		public bool MatchesId(string musicId) => MusicDataContext?.Music?.MatchesId(musicId) ?? false;

		/// <summary>
		/// The first call creates the context through Get, which triggers the subscription logic.
		/// Later calls update the same context in place, so the existing subscription stays valid.
		/// </summary>
		public void SetMusic(string id)
		{
			if (MusicDataContext == null)
				MusicDataContext = Components.MusicDataContext.Get(id);
			else
				MusicDataContext.SetMusic(id);
		}

		/// <summary>
		/// Unhooks from the previous page before storing the new one, so moving this box to another
		/// page does not leave it receiving the old page's selection events.
		/// </summary>
		public void SetInfo(IMusicListPage parent, int index)
		{
			if (this.parent != null)
				this.parent.ItemSelectionChanged -= SelectionChanged;

			this.parent = parent;
			this.index = index;

			if (parent != null)
				parent.ItemSelectionChanged += SelectionChanged;
		}

	}
}
