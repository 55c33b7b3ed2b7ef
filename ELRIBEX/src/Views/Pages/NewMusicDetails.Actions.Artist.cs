using ELRIBEX.Views.Pages.New_2026.MusicActionPages;

namespace ELRIBEX.Views.Pages
{
    public partial class NewMusicDetails
    {
        /// <summary>Shows the artist (of this id) of the song below the header.</summary>
        partial void ShowArtist(string? artistId)
        {
            if (string.IsNullOrEmpty(artistId))
                return;
            var page = new ArtistDetails();
            page.SetSelectedArtistId(artistId);
            ShowAction(page);
        }
    }
}
