/*
 * Shows a song's plain lyrics inside a host window. The constructor shows a waiting message,
 * mirrors the window's topmost state and starts the fetch. RequestLyrics caches good results in a
 * static dictionary keyed by song id, which every page instance shares. It passes the outcome to
 * OnGetLyrics, which either closes the host with a notice or hands the text to ChangeText.
 * ChangeText rebuilds the document and reapplies the alignment and font saved in Settings, which
 * the alignment menu and the font dialog also write back. Static helpers at the end test lyric
 * service URLs and build them from a song's title and first artist.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.MRA_Backend.Lyrics;
using static ELRIBEX.Components.Data.LyricData;
using ELRIBEX.Components.Downloaders;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Views.CustomControls;
using ELRIBEX.Views.CustomControls.SyncedLyric;
using ELRIBEX.Views.Pages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lepo.i18n;
using ELRIBEX.Components.Scripts;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Windows.New.Page
{
    public partial class LyricPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Static, so cached lyrics outlive the page and are reused by later pages for the same
        /// song id; only results with no error and a non-null root are stored.
        /// </summary>
        private static Dictionary<string, LyricGetRootData?> pairs = [];
        private readonly BaseWindow parent;

        public LyricPage(BaseWindow parent, NewMusic music)
        {
            this.parent = parent;
            this.InitializeComponent();
            ChangeText(Translator.String("lyricviewer.gettinglyrics") + "\n\n" + Translator.String("general.pleaseWait"));
            // Syncs the toggle with the host before any click, so the first TopMostClick flips
            // from the window's real state.
            UpdateTopMost();
            RequestLyrics(music);
        }

        /// <summary>
        /// Asks for the song's lyrics (once per song id while the app runs; failures are asked again)
        /// and shows them; no lyrics show the not-available notice.
        /// </summary>
        private async void RequestLyrics(NewMusic music)
        {
            if (!pairs.TryGetValue(music.Id, out var data) || data == null || data.IsError)
            {
                data = await PlainLyrics.GetAsync(music);
                if (!data.IsError && data.root != null)
                    pairs[music.Id] = data;
            }
            // A result with no root and no error means no lyrics exist and becomes null, which
            // OnGetLyrics turns into the not-available notice; errors still pass through so their
            // message can be shown.
            OnGetLyrics(data.root == null && !data.IsError ? null : new LyricGetTextData(data));
        }

        private void UpdateTopMost()
        {
            topmostButton.IsChecked = parent.Topmost;
        }

        private void TopMostClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Flips the host window first, then re-reads it so the toggle shows the state the
            // window actually has.
            parent.Topmost = !parent.Topmost;
            UpdateTopMost();
        }

        private void OnGetLyrics(LyricGetTextData? e)
        {
            // Calls from a non-UI thread are re-sent through the dispatcher, because the branches
            // below touch controls and the host window.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnGetLyrics(e));
                return;
            }

            if (e == null)
            {
                NewMusicDetails.ShowLyricNotAvaliable();
                parent.Close();
                return;
            }

            if (e.IsInternetError)
            {
                MainWindow.Instance.ShowCheckInternetConnection();
                parent.Close();
            }

            // Error text is shown in the viewer itself instead of closing the window.
            if (e.IsError)
            {
                ChangeText(e.ErrorMessage);
                return;
            }
            else if (string.IsNullOrEmpty(e.Lyrics))
            {
                // A reply without error but with empty text is treated the same as no lyrics.
                NewMusicDetails.ShowLyricNotAvaliable();
                parent.Close();
                return;
            }

            var lyrics = e.Lyrics;
            ChangeText(lyrics);
        }

        /// <summary>
        /// Menu handler: any sender other than the right or center items falls back to left
        /// alignment.
        /// </summary>
        public void ChangeTextAlignment(object sender, System.Windows.RoutedEventArgs e)
        {
            var alignment = System.Windows.TextAlignment.Left;

            if (sender as Wpf.Ui.Controls.MenuItem == rightAlignmentButton)
                alignment = System.Windows.TextAlignment.Right;

            if (sender as Wpf.Ui.Controls.MenuItem == centerAlignmentButton)
                alignment = System.Windows.TextAlignment.Center;

            ChangeTextAlignment(alignment);
        }

        /// <summary>
        /// Sets the document alignment and runs the matching editing command on the text box so the
        /// existing paragraph follows it. It then saves the choice, so ChangeText reapplies it to
        /// the next text.
        /// </summary>
        public void ChangeTextAlignment(TextAlignment textAlignment)
        {
            var blocks = LyricTextBox.Document.Blocks;
            LyricTextBox.Document.TextAlignment = textAlignment;
            // Left is the default; only Center and Right pick another command, so Justify also
            // runs AlignLeft here.
            RoutedUICommand textAlign = System.Windows.Documents.EditingCommands.AlignLeft;
            switch (textAlignment)
            {
                case TextAlignment.Center:
                    textAlign = System.Windows.Documents.EditingCommands.AlignCenter;
                    break;
                case TextAlignment.Right:
                    textAlign = System.Windows.Documents.EditingCommands.AlignRight;
                    break;
            }

            textAlign.Execute(null, LyricTextBox);
            Settings.Instance.LyricTextAlignment = textAlignment;
            Settings.Instance.Save();
        }

        private void ChangeText(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Off the UI thread the call is forwarded through the dispatcher with the private
                // delegate, and this call returns at once.
                Dispatcher.Invoke(new ParametrizedMethodInvoker5(ChangeText), text);
                return;
            }
            LyricTextBox.Document.Blocks.Clear();
            // The whole document is replaced by one paragraph; the leading newline puts a blank
            // line above the text.
            LyricTextBox.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("\n" + text)));

            // The paragraph was just recreated, so the saved alignment and, if one is stored, the
            // saved font are applied again; this also saves the settings each time.
            ChangeTextAlignment(Settings.Instance.LyricTextAlignment);

            if (Settings.Instance.LyricViewerFont != null)
                SetTextBoxFont(Settings.Instance.LyricViewerFont);
        }

        private void SetTextBoxFont(Components.Helpers.Font font)
        {
            flowDocument.FontFamily = font.FontFamily;
            flowDocument.FontSize = font.FontSize;
            // The stored weight is cast to int and read as an OpenType weight, which runs from 1
            // to 999 with 700 as bold.
            flowDocument.FontWeight = System.Windows.FontWeight.FromOpenTypeWeight((int)font.FontWeight);
            flowDocument.FontStyle = font.FontStyle;
        }

        private void ChangeFontClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog opens on the saved font when there is one; the using block disposes the
            // WinForms dialog once it closes.
            using (var dialog = Settings.Instance.LyricViewerFont != null
                      ? new System.Windows.Forms.FontDialog { Font = Settings.Instance.LyricViewerFont.ToDrawingFont1() }
                      : new System.Windows.Forms.FontDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only OK stores the chosen font; it is applied to the document first and then
                    // persisted.
                    Settings.Instance.LyricViewerFont = new(dialog.Font);
                    SetTextBoxFont(Settings.Instance.LyricViewerFont);
                    Settings.Instance.Save();
                }
            }
        }

        /// <summary>
        /// A plain prefix match on the given string; a null argument throws.
        /// </summary>
        public static bool IsNewOldAPI(string lyricsUrl)
        {
            return lyricsUrl.StartsWith("https://api.lyrics.ovh/");
        }

        public static bool IsNewAPI(string lyricsUrl)
        {
            return lyricsUrl.StartsWith("https://lyrist.vercel.app/api/");
        }

        public static string CreateNewApiUrl(NewMusic music)
        {
            // Only the first artist of the song is used.
            return CreateNewApiUrl(music.Title, music.Artists.GetFirstIdentifier().Name);
        }

        public static string CreateNewApiUrl(string trackName, string artistName)
        {
            // Both parts are percent-escaped so that slashes or spaces stay inside one path
            // segment; for example "AC/DC" becomes "AC%2FDC".
            trackName = Uri.EscapeDataString(trackName);
            artistName = Uri.EscapeDataString(artistName);
            string url = $"https://lyrist.vercel.app/api/{trackName}/{artistName}";
            return url;
        }

        public static string CreateMRALyricApiUrl(string trackName, string artistName, string isrc)
        {
            return string.Empty;
        }

        /// <summary>
        /// Delegate matching ChangeText's signature, used to marshal it through Dispatcher.Invoke.
        /// </summary>
        private delegate void ParametrizedMethodInvoker5(string text);
    }
}
