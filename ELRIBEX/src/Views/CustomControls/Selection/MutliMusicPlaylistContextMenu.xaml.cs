/*
 * Shows one three-state check box for likes and one per playlist, each showing whether all, some
 * or none of the given musics belong to it, and applies a check or uncheck to every one of those
 * musics. Playlists are fetched on a background task and the boxes are built back on the UI thread
 * through the dispatcher. Playlist changes go through MraPlaylistControl, while like changes go
 * through History, are saved once per click, and refresh the details view if one is open.
 */
using JadShazamAPI;
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.Views.CustomControls.PlaylistDialogControls;
using ELRIBEX.Views.Pages;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELRIBEX.Views.CustomControls.Selection;

public partial class MutliMusicPlaylistContextMenu : UserControl
{
    private readonly IEnumerable<NewMusic> musics;

    public MutliMusicPlaylistContextMenu(IEnumerable<NewMusic> musics)
    {
        this.InitializeComponent();
        this.UpdatePlaylists();
        this.musics = musics;
    }

    private void UpdatePlaylists()
    {
        // Only the fetch runs off the UI thread, and building the check boxes is marshalled back
        // because UI elements must be touched on their own thread.
        Task.Run(async () =>
        {
            List<MraPlaylist> playlists = await MraPlaylistControl.Instance.GetPlaylistsAsync();
            this.Dispatcher.Invoke(() =>
            {
                this.Create(playlists);
            });
        });
    }

    private bool? GetState(MraPlaylist client)
    {
        // All gives checked, some gives null for the indeterminate state, and none gives
        // unchecked. With an empty collection All is true, so the box starts checked.
        if (musics.All(x => client.ContainsMusicId(x.Id)))
        {
            return true;
        }
        else if (musics.Any(x => client.ContainsMusicId(x.Id)))
        {
            return null;
        }
        return false;
    }

    private bool? GetLikeState()
    {
        if (musics.All(x => x.IsLiked))
        {
            return true;
        }
        else if (musics.Any(x => x.IsLiked))
        {
            return null;
        }
        return false;
    }

    private void Create(List<MraPlaylist> playlists)
    {
        // Clearing first lets a rebuild replace the boxes rather than duplicate them, and keeps
        // the like box first.
        this.playlist_holder.Children.Clear();
        this.playlist_holder.Children.Add(this.CreateLikeCheckBox());

        foreach (MraPlaylist item in playlists)
        {
            CheckBox checkBox = PlaylistContextMenu.CreateCheckBox(item.Title);
            checkBox.IsThreeState = true;
            checkBox.IsChecked = GetState(item);

            checkBox.Checked += async (s, e) =>
            {
                foreach (NewMusic newMusic in this.musics)
                {
                    // Each music is fetched in full, one after another, before it is added,
                    // whereas removal below needs only the id.
                    MraPlaylistControl.Instance.AddToPlaylist(item.Id, await MusicSearch.GetMusicAsync(newMusic.Id));
                }
            };
            checkBox.Unchecked += (s, e) =>
            {
                foreach (NewMusic newMusic in this.musics)
                {
                    MraPlaylistControl.Instance.RemoveFromPlaylist(item.Id, newMusic.Id);
                }
            };

            this.playlist_holder.Children.Add(checkBox);
        }
    }

    private UIElement CreateLikeCheckBox()
    {
        CheckBox checkBox = PlaylistContextMenu.CreateCheckBox(Lepo.i18n.Translator.String("pages.likedMusics"));

        checkBox.IsThreeState = true;
        checkBox.IsChecked = this.GetLikeState();
        checkBox.Checked += (s, e) =>
        {
            foreach (NewMusic newMusic in this.musics)
            {
                // All like states are changed before a single Save call.
                JadShazamAPI.History.Instance.ChangeLikeState(newMusic.Id, true);
            }
            JadShazamAPI.History.Instance.Save();
            NewMusicDetails.Instance?.UpdateLikeState();
        };
        checkBox.Unchecked += (s, e) =>
        {
            foreach (NewMusic newMusic in this.musics)
            {
                JadShazamAPI.History.Instance.ChangeLikeState(newMusic.Id, false);
            }
            JadShazamAPI.History.Instance.Save();
            NewMusicDetails.Instance?.UpdateLikeState();
        };
        return checkBox;
    }
}
