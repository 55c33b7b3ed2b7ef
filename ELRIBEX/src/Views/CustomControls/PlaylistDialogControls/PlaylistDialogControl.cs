using ELRIBEX.Components;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.Views.CustomControls.PlaylistDialogControls;
using GarmeTo;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.CustomControls
{
    /// <summary>
    /// The create and edit dialogs of user playlists: a CreatePlaylistControl in a content dialog;
    /// on accept the playlist is created or edited through MraPlaylistControl. An empty name is
    /// refused (the dialog then does nothing). The supporter check is the caller's.
    /// </summary>
    public static class PlaylistDialogControl
    {
        public static Task<bool> CreateEmpty() => Create(null);

        /// <summary>Creates a playlist holding <paramref name="songs"/> (e.g. a list page's selection).</summary>
        public static async Task<bool> Create(IEnumerable<NewMusic>? songs)
        {
            var input = await AskAsync(new CreatePlaylistControl(), "playlist.create.title", "playlist.create.button");
            if (input is not { } texts) return false;
            var created = await MraPlaylistControl.Instance.CreatePlaylistAsync(texts.title, texts.description, songs);
            Debugg.WriteLine($"Playlist '{texts.title}' created: {created}");
            return created;
        }

        public static async Task<bool> EditPlaylist(string id, string title, string description)
        {
            var input = await AskAsync(new CreatePlaylistControl(title, description), "playlist.edit.title", "playlist.edit.button");
            return input is { } texts && MraPlaylistControl.Instance.EditPlaylist(id, texts.title, texts.description);
        }

        private static async Task<(string title, string description)?> AskAsync(CreatePlaylistControl control, string titleKey, string acceptKey)
        {
            bool accepted = false;
            await Components.Dialog.ContentDialog.ShowAsync(DialogParameters.CreateCancel(control, Translator.String(acceptKey), () => accepted = true, Translator.String(titleKey)));
            if (!accepted) return null;
            var title = control.GetTitle()?.Trim();
            if (string.IsNullOrEmpty(title)) return null;
            return (title, control.GetDescription()?.Trim() ?? string.Empty);
        }
    }

    /// <summary>The check boxes of the playlist menus (one per playlist).</summary>
    public static class PlaylistContextMenu
    {
        public static CheckBox CreateCheckBox(string text) => new()
        {
            Content = text,
            Margin = new Thickness(4, 2, 4, 2),
        };
    }
}
