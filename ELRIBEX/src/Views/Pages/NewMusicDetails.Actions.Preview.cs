using ELRIBEX.Views.Pages.New_2026.MusicActionPages;

namespace ELRIBEX.Views.Pages
{
    public partial class NewMusicDetails
    {
        /// <summary>Downloads and plays the song's preview below the header.</summary>
        partial void ShowPreview() => ShowAction(new PlayPreview());
    }
}
