/*
 * Collects a new playlist's title and description, optionally prefilled, and returns them cut to
 * 20 and 100 characters, and the same limits are shown in the translated field labels.
 */
using ELRIBEX.Components.Helpers;
using System.Windows.Controls;

namespace ELRIBEX.Views.CustomControls.PlaylistDialogControls;

public partial class CreatePlaylistControl : UserControl
{
    public CreatePlaylistControl()
    {
        InitializeComponent();
    }

    public CreatePlaylistControl(string name, string description)
    {
        InitializeComponent();

        // A null, empty or whitespace name keeps whatever text the markup gives the box.
        if (!string.IsNullOrWhiteSpace(name))
        {
            this.playlist_name.Text = name;
        }

        if (!string.IsNullOrWhiteSpace(description))
        {
            // Clearing first makes the description the editor's only paragraph, instead of adding
            // it after existing blocks.
            this.playlist_description.Document.Blocks.Clear();
            this.playlist_description.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(description)));
        }
    }
    private readonly int max_title_chr = 20;
    private readonly int max_description_chr = 100;
    private string GetMax(int v) => Lepo.i18n.Translator.Prepare("playlist.maxchar", v);
    public string playlistTitleText => $"{Lepo.i18n.Translator.String("menu.playlist.create.name")} ({GetMax(this.max_title_chr)})";
    public string playlistDescriptionText => $"{Lepo.i18n.Translator.String("menu.playlist.create.description")} ({GetMax(this.max_description_chr)})";

    public string GetTitle() => this.LimitStr(this.playlist_name.Text, this.max_title_chr);
    public string GetDescription() => this.LimitStr(this.playlist_description.GetAllText(), this.max_description_chr);

    private string LimitStr(string text, int limit)
    {
        // A 25-character title comes back as its first 20 characters, and text at or under the
        // limit is returned unchanged.
        if (text.Length > limit)
        {
            return text.Substring(0, limit);
        }
        return text;
    }
}
