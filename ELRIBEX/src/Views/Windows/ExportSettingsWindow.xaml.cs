/*
 * Writes songs from up to three sources to a JSON or CSV file, using only the fields the user
 * ticks: a list handed in by the caller, the recognition history and the liked list.
 * ExportButton_Click first checks that at least one source and one field are chosen and asks for a
 * path. ExportDataAsync then gathers the songs, removes duplicates by id and passes them to the
 * JSON or CSV writer. Both writers take each value from GetFieldValue. The sources come from state
 * set before the click: AddSource supplies the manual list, and the checkbox handlers keep the
 * history and liked flags in step with their boxes.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JadShazamAPI.Components.New;
using ELRIBEX.New_2026.MRA_Playlists;
using Newtonsoft.Json;
using Wpf.Ui.Controls;
using MessageBox = ELRIBEX.Components.Dialog.MessageBox;

namespace ELRIBEX.Views.Windows;

public partial class ExportSettingsWindow : FluentWindow
{
    public ExportSettingsWindow()
    {
        InitializeComponent();
        
        // Обработка клавиш Enter и Escape
        KeyDown += (s, e) =>
        {
            // Escape cancels. Enter exports only when no modifier key is held. Marking the event
            // handled stops the key from reaching other handlers.
            if (e.Key == Key.Escape)
            {
                CancelButton_Click(s, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                // ExportButton_Click is async void, so it returns to this handler at its first
                // await, and the key is marked handled right away.
                ExportButton_Click(s, e);
                e.Handled = true;
            }
        };
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private async void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Получаем выбранные источники данных
            var selectedSources = GetSelectedDataSources();
            // Each early return leaves the window open, so the user can change the selection and
            // try again.
            if (!selectedSources.Any())
            {
                await MessageBox.ShowOkAsync(
                    "Please select at least one data source to export.",
                    "No Data Selected",
                    this
                );
                return;
            }

            // Получаем выбранные поля
            var selectedFields = GetSelectedFields();
            if (!selectedFields.Any())
            {
                await MessageBox.ShowOkAsync(
                    "Please select at least one field to export.",
                    "No Fields Selected",
                    this
                );
                return;
            }

            // Определяем формат экспорта
            ExportFormat format = JsonFormatRadio.IsChecked == true
                ? ExportFormat.JSON
                : ExportFormat.CSV;

            // Получаем путь для сохранения
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = format == ExportFormat.JSON
                    ? "JSON files (*.json)|*.json|All files (*.*)|*.*"
                    : "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                FileName = $"MRA_Export_{DateTime.Now:yyyyMMdd_HHmmss}.{(format == ExportFormat.JSON ? "json" : "csv")}"
            };

            // ShowDialog returns a nullable bool, and only true (the user confirmed a path)
            // continues. Cancelling the file dialog writes nothing and keeps this window open. The
            // suggested name carries a local timestamp down to the second, with the extension
            // matching the chosen format.
            if (saveFileDialog.ShowDialog() == true)
            {
                await ExportDataAsync(selectedSources, selectedFields, format, saveFileDialog.FileName);
                await MessageBox.ShowOkAsync(
                    "Export completed successfully!",
                    "Export Complete",
                    this
                );
                // The result is set only after the file is written. Any exception skips this and
                // goes to the catch, so the window stays open.
                DialogResult = true;
                Close();
            }
        }
        catch (Exception ex)
        {
            // Failures from gathering, serializing or writing, such as a locked or read-only file,
            // are all reported here with the exception's message.
            await MessageBox.ShowOkAsync(
                $"An error occurred during export: {ex.Message}",
                "Export Error",
                this
            );
        }
    }

    /// <summary>
    /// Null until AddSource is called. The caller's sequence is stored as given and enumerated only
    /// when the export runs.
    /// </summary>
    private ExportDataSource manualSource;
    private bool historySelected, likedSelected;
    /// <summary>
    /// A second call replaces the earlier list instead of adding to it.
    /// </summary>
    public void AddSource(IEnumerable<NewMusic> task)
    {
        manualSource = new ExportDataSource
        {
            Type = ExportDataSourceType.Manual,
            List = task
        };
    }

    /// <summary>
    /// Sources are listed as manual, then history, then liked. This order decides which copy of a
    /// duplicate song survives the dedup step.
    /// </summary>
    private List<ExportDataSource> GetSelectedDataSources()
    {
        var sources = new List<ExportDataSource>();

        if (manualSource != null)
        {
            sources.Add(manualSource);
        }
        if (historySelected) sources.Add(ExportDataSource.History);
        if (likedSelected) sources.Add(ExportDataSource.Liked);

        return sources;
    }

    /// <summary>
    /// Column order is fixed by these checks, not by the order the boxes were ticked. For example,
    /// ticking Album and then Title still gives a file that starts Title, then Album.
    /// </summary>
    private List<string> GetSelectedFields()
    {
        var fields = new List<string>();

        if (TitleField.IsChecked == true) fields.Add("Title");
        if (ArtistField.IsChecked == true) fields.Add("Artist");
        if (AlbumField.IsChecked == true) fields.Add("Album");
        if (GenresField.IsChecked == true) fields.Add("Genres");
        if (ReleaseYearField.IsChecked == true) fields.Add("ReleaseYear");
        if (SpotifyLinkField.IsChecked == true) fields.Add("SpotifyLink");
        if (YoutubeLinkField.IsChecked == true) fields.Add("YoutubeLink");
        if (AppleMusicLinkField.IsChecked == true) fields.Add("AppleMusicLink");
        if (SoundCloudLinkField.IsChecked == true) fields.Add("SoundCloudLink");
        if (DeezerLinkField.IsChecked == true) fields.Add("DeezerLink");
        if (ImageUrlField.IsChecked == true) fields.Add("ImageUrl");
        if (PreviewAudioField.IsChecked == true) fields.Add("PreviewAudio");

        return fields;
    }

    #region Событий не существует

    private void HistoryCheckBox_Checked(object sender, RoutedEventArgs e) => historySelected = true;
    private void HistoryCheckBox_Unchecked(object sender, RoutedEventArgs e) => historySelected = false;
    private void LikedCheckBox_Checked(object sender, RoutedEventArgs e) => likedSelected = true;
    private void LikedCheckBox_Unchecked(object sender, RoutedEventArgs e) => likedSelected = false;
    private void PlaylistsCheckBox_Checked(object sender, RoutedEventArgs e) { }
    private void PlaylistsCheckBox_Unchecked(object sender, RoutedEventArgs e) { }

    #endregion

    /// <summary>
    /// Songs from all sources are joined in list order and then deduplicated with MusicComparer.
    /// Distinct keeps the first occurrence, so a song found both in the manual list and in history
    /// is written once, where it appears in the manual list.
    /// </summary>
    private async Task ExportDataAsync(List<ExportDataSource> sources, List<string> fields, ExportFormat format, string filePath)
    {
        var allMusic = new List<NewMusic>();

        // Собираем данные из выбранных источников
        foreach (var source in sources)
        {
            switch (source.Type)
            {
                case ExportDataSourceType.History:
                    allMusic.AddRange(JadShazamAPI.History.Instance.MusicHistory.GetMusicList());
                    break;
                case ExportDataSourceType.Liked:
                    allMusic.AddRange(JadShazamAPI.History.Instance.LikedHistory.GetMusicList());
                    break;
                case ExportDataSourceType.Playlists:
                    await MraPlaylistControl.Instance.GetPlaylistsAsync();
                    break;
                case ExportDataSourceType.Playlist:
                    if (!string.IsNullOrEmpty(source.PlaylistName))
                    {
                        await MraPlaylistControl.Instance.GetPlaylistsAsync();
                    }
                    break;
                case ExportDataSourceType.Manual:
                    // A manual source with a null list adds nothing.
                    if (source.List != null)
                        allMusic.AddRange(source.List);
                    break;
            }
        }

        // Убираем дубликаты
        allMusic = allMusic.Distinct(new MusicComparer()).ToList();

        // Экспортируем данные
        if (format == ExportFormat.JSON)
        {
            await ExportToJsonAsync(allMusic, fields, filePath);
        }
        else
        {
            await ExportToCsvAsync(allMusic, fields, filePath);
        }
    }

    private async Task ExportToJsonAsync(List<NewMusic> music, List<string> fields, string filePath)
    {
        // Each song becomes one JSON object with one string entry per selected field, for example
        // {"Title": "...", "Artist": "..."}, inside an indented array.
        var exportData = music.Select(m => CreateExportObject(m, fields)).ToList();
        var json = JsonConvert.SerializeObject(exportData, Formatting.Indented);

        // WriteAllTextAsync replaces any existing file. Encoding.UTF8 writes a byte order mark at
        // the start.
        await File.WriteAllTextAsync(filePath, json, Encoding.UTF8);
    }

    private async Task ExportToCsvAsync(List<NewMusic> music, List<string> fields, string filePath)
    {
        var csvBuilder = new StringBuilder();

        // Заголовки
        var headers = fields.Select(f => $"\"{f}\"").ToList();
        // The header row holds the field names, each quoted, separated by commas.
        csvBuilder.AppendLine(string.Join(",", headers));

        // Данные
        foreach (var m in music)
        {
            // Every cell is quoted, and embedded quotes are doubled, so a title He said "hi" is
            // written as "He said ""hi""". Commas and line breaks inside a value then stay within
            // its cell.
            var lineFields = fields.Select(f => $"\"{GetFieldValue(m, f).Replace("\"", "\"\"")}\"").ToList();
            csvBuilder.AppendLine(string.Join(",", lineFields));
        }

        await File.WriteAllTextAsync(filePath, csvBuilder.ToString(), Encoding.UTF8);
    }

    private Dictionary<string, object> CreateExportObject(NewMusic music, List<string> fields)
    {
        var result = new Dictionary<string, object>();

        foreach (var field in fields)
        {
            result[field] = GetFieldValue(music, field);
        }

        return result;
    }

    /// <summary>
    /// The result is never null: a missing value gives "", and an unknown field name also gives "".
    /// Genres are joined with "; ", so ["Pop", "Rock"] becomes "Pop; Rock".
    /// </summary>
    private string GetFieldValue(NewMusic music, string field)
    {
        return field switch
        {
            "Title" => music.Title ?? "",
            "Artist" => music.ArtistText ?? "",
            "Album" => music.Album?.Name ?? "",
            "Genres" => string.Join("; ", music.Genres ?? Array.Empty<string>()),
            "ReleaseYear" => music.ReleaseYear ?? "",
            "IsExplicit" => music.IsExplicit?.ToString() ?? "",
            "ShazamId" => music.ShazamId ?? "",
            "AppleId" => music.AppleId ?? "",
            "ISRC" => music.ISRC ?? "",
            "SpotifyLink" => music.Links?.Spotify ?? "",
            "YoutubeLink" => music.Links?.Youtube ?? "",
            "AppleMusicLink" => music.Links?.AppleMusic ?? "",
            "SoundCloudLink" => music.Links?.SoundCloud ?? "",
            "DeezerLink" => music.Links?.Deezer ?? "",
            "ImageUrl" => music.ImageUrl ?? "",
            "PreviewAudio" => music.PreviewAudio ?? "",
            _ => ""
        };
    }

    #region Внутренние классы

    private enum ExportFormat
    {
        JSON,
        CSV
    }

    private enum ExportDataSourceType
    {
        History,
        Liked,
        Playlists,
        Playlist,
        Manual
    }

    private class ExportDataSource
    {
        public ExportDataSourceType Type { get; set; }
        public string? PlaylistName { get; set; } // Для грейнулярного режима
        
        public IEnumerable<NewMusic>? List { get; set; } // Для ручного режима

        /// <summary>
        /// Each access builds a new instance, so callers never share or change a common one.
        /// </summary>
        public static ExportDataSource History => new ExportDataSource { Type = ExportDataSourceType.History };
        public static ExportDataSource Liked => new ExportDataSource { Type = ExportDataSourceType.Liked };
        public static ExportDataSource Playlists => new ExportDataSource { Type = ExportDataSourceType.Playlists };
    }

    private class MusicComparer : IEqualityComparer<NewMusic>
    {
        /// <summary>
        /// If either side is null the two are unequal, even when both are null. Otherwise equality
        /// depends only on MatchesId.
        /// </summary>
        public bool Equals(NewMusic? x, NewMusic? y)
        {
            if (x == null || y == null) return false;
            return x.MatchesId(y);
        }

        /// <summary>
        /// With every song in one hash bucket, each lookup falls back to Equals, so Distinct
        /// compares each song against every song it has already kept.
        /// </summary>
        public int GetHashCode(NewMusic obj)
        {
            // Equals compares ids, which an object's own hash cannot follow: one hash for all.
            return 0;
        }
    }

    #endregion
}
