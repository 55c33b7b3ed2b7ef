/*
 * Shows one playlist row and forwards its user actions to a PlaylistItemViewModel. Assigning
 * PlaylistSource, or calling Set directly, builds a new view model, makes it the DataContext,
 * starts a thumbnail load and sets button and info visibility from the playlist's capability
 * checks. Button handlers run the view model's commands. The public/private toggle calls the
 * playlist's sharing interface directly and then refreshes. The delete menu entry is recomputed
 * each time the context menu opens.
 */
using ELRIBEX.Components;
using ELRIBEX.Components.Animations;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.Components.Scripts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace ELRIBEX.Views.CustomControls
{
    public partial class PlaylistItemV2 : UserControl
    {
        public static readonly DependencyProperty PlaylistSourceProperty =
            DependencyProperty.Register(
                nameof(PlaylistSource),
                typeof(INewPlaylist),
                typeof(PlaylistItemV2),
                new PropertyMetadata(null, OnPlaylistSourceChanged));

        public INewPlaylist? PlaylistSource
        {
            get => (INewPlaylist?)GetValue(PlaylistSourceProperty);
            set => SetValue(PlaylistSourceProperty, value);
        }

        /// <summary>
        /// Only a non-null INewPlaylist triggers Set, so clearing the property to null leaves the
        /// current view model and DataContext in place.
        /// </summary>
        private static void OnPlaylistSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PlaylistItemV2 item && e.NewValue is INewPlaylist playlist)
            {
                item.Set(playlist);
            }
        }

        private PlaylistItemViewModel? _viewModel;

        public PlaylistItemV2()
        {
#nullable disable
            InitializeComponent();
        }

        /// <summary>
        /// Each call replaces the view model, and the bindings switch to the new one. It returns
        /// this so that creation and setup can be chained.
        /// </summary>
        public PlaylistItemV2 Set(INewPlaylist playlist)
        {
            // Create view model
            _viewModel = new PlaylistItemViewModel(playlist);
            DataContext = _viewModel;

            // Load thumbnail asynchronously
            _ = _viewModel.LoadThumbnailAsync();

            Update(playlist);
            return this;
        }

        private void Update(INewPlaylist playlist)
        {
            edit_button.Visibility = (_viewModel?.IsEditable).VisibleIfTrue(Visibility.Collapsed);
            bookmark_button.Visibility = (_viewModel?.IsSaveBookmarkable).VisibleIfTrue(Visibility.Collapsed);
            share_button.Visibility = (_viewModel?.IsShareable).VisibleIfTrue(Visibility.Collapsed);
            // Falls back to -1 when there is no view model, so the count area collapses. A
            // playlist with 0 songs still shows the count, because 0 >= 0.
            var musicAmount = _viewModel?.MusicAmount ?? -1;
            musicAmountParent.Visibility = (musicAmount >= 0).VisibleIfTrue(Visibility.Collapsed);

            bool isShared = _viewModel?.IsShared ?? false;
            bool isOwner = _viewModel?.IsOwner ?? false;
            ownerName.Text = _viewModel?.OwnerName ?? string.Empty;
            // Public info appears when the playlist is shared or has a non-empty owner name.
            publicInfo.Visibility = (isShared || !string.IsNullOrEmpty(_viewModel?.OwnerName)).VisibleIfTrue(Visibility.Collapsed);
            ownerInfo.Visibility = isOwner.VisibleIfTrue(Visibility.Collapsed);

            UpdateContextMenu();
        }

        #region Event Handlers

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button runs ClickCommand and stops the event; clicks with other
            // buttons bubble on unchanged.
            if (e.ChangedButton == MouseButton.Left)
            {
                _viewModel?.ClickCommand.Execute(null);
                e.Handled = true;
            }
        }

        private void edit_buttonClick(object sender, RoutedEventArgs e)
        {
            _viewModel?.EditCommand.Execute(null);
        }

        private void deleteItem_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.DeleteCommand.Execute(null);
        }

        private void share_button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.ShareCommand.Execute(null);
        }

        private void bookmark_button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.ToggleSaveCommand.Execute(null);
        }

        public void SetLoading(bool loading)
        {
            loadingBar.Fade(loading, 200);
        }

        /// <summary>
        /// Flips sharing to the opposite of the playlist's current IsShared state. The loading bar
        /// covers the whole operation, and the finally block hides it again on every exit,
        /// including the early return and exceptions.
        /// </summary>
        private async void publicprivateItem_Click(object sender, RoutedEventArgs e)
        {
            SetLoading(true);
            try
            {
                if (_viewModel == null)
                    return;
                // Toggle sharing
                if (_viewModel._playlist.IsShareable(out var shareable))
                {
                    await shareable.ShareAsync(!shareable.IsShared);
                }

                // Runs even when the playlist is not shareable, re-raising the view model's
                // property notifications and reloading the thumbnail.
                await _viewModel.RefreshAsync();
            }
            finally
            {
                SetLoading(false);
            }
        }

        /// <summary>
        /// Starts from IsDeleteable, but for an ownable playlist, ownership alone decides. A
        /// playlist the user owns shows the item even when it is not deleteable, while
        /// DeletePlaylistAsync itself requires both flags.
        /// </summary>
        private void UpdateContextMenu()
        {
            if (_viewModel == null)
                return;
            var deleteable = _viewModel.IsDeleteable;

            if (_viewModel._playlist.IsOwnable(out var ownable))
            {
                var isOwner = ownable.IsOwner;
                deleteable = isOwner;
            }

            deleteItem.Visibility = deleteable.VisibleIfTrue(Visibility.Collapsed);
        }

        /// <summary>
        /// Ignores senders that are not a Wpf.Ui button. The delete item is updated first, then the
        /// button's own menu opens below it and the click is marked handled.
        /// </summary>
        public void ContextMenuOpener(object sender, RoutedEventArgs e)
        {
            if (sender is not Wpf.Ui.Controls.Button fluentButton)
                return;

            UpdateContextMenu();

            var menu = fluentButton.ContextMenu;
            menu.PlacementTarget = fluentButton;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
            e.Handled = true;
        }
        #endregion
    }
}
