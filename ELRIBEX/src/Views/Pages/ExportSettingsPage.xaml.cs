/*
 * Lets the user choose which fields of a song list to export and in which format, shows a live
 * preview of the first five songs, and writes the whole list to a chosen file. The constructor
 * copies the songs, fills the formatter list, and creates one selectable item per resolver map
 * entry. It wires every item's change event to the preview refresh and groups the same items by
 * category for the tree. The preview is rebuilt whenever a field is ticked, the template text
 * changes or another format is picked. Export checks supporter status, asks for a path, formats
 * off the UI thread, writes UTF-8 text and navigates back, or shows the error and stays.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using Microsoft.Win32;
using ELRIBEX.Components;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.ExportData;
using Button = Wpf.Ui.Controls.Button;

namespace ELRIBEX.Views.Pages;

public partial class ExportSettingsPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Materialized once, so the preview, the export and the count text all see the same fixed
    /// list.
    /// </summary>
    private readonly List<NewMusic> _music;
    private string _previewText;
    /// <summary>
    /// Initial text handed to a new TemplateExportFormatter whenever the template format is the
    /// current one.
    /// </summary>
    private string _customTemplate = "{Title} - {Artist}";
    private bool _isCustomVisible;

    public ObservableCollection<ExportFieldItem> ExportFields { get; set; }

    public ObservableCollection<ExportFieldCategory> GroupedFields { get; set; }
    public ObservableCollection<ExportFormatter> AvailableFormatters { get; set; }
    /// <summary>
    /// Raises no change notification; the list never changes after construction, so the value stays
    /// correct.
    /// </summary>
    public string SelectedSongCountText => Translator.Prepare("export.selectedItems", _music.Count);

    public string ExportPreviewText
    {
        get => _previewText;
        set
        {
            _previewText = value;
            OnPropertyChanged(nameof(ExportPreviewText));
        }
    }

    public string CustomTemplate
    {
        get => _customTemplate;
        set
        {
            _customTemplate = value;
            // The preview is rebuilt on every set, because GetCurrentFormatter builds its template
            // formatter from this value.
            UpdatePreview();
            OnPropertyChanged(nameof(CustomTemplate));
        }
    }

    public bool IsCustomTemplateVisible
    {
        get => _isCustomVisible;
        set
        {
            _isCustomVisible = value;
            OnPropertyChanged(nameof(IsCustomTemplateVisible));
        }
    }

    public string AvailableKeysTooltip =>
        string.Join(", ", ExportFieldResolver.Map.Keys);

    public ExportSettingsPage(IEnumerable<NewMusic> music)
    {
        // Must run first, because the UpdatePreview call below reads FormatComboBox.
        InitializeComponent();
        _music = music.ToList();
        DataContext = this;

        AvailableFormatters = new ObservableCollection<ExportFormatter>
        {
            new JsonExportFormatter(),
            new CsvExportFormatter(),
            new MarkdownExportFormatter(),
            new YamlExportFormatter(),
            new TomlExportFormatter(),
            new XmlExportFormatter(),
            new M3uExportFormatter(),
            new HtmlExportFormatter(),
            new TemplateExportFormatter("")
        };
        // Assigned after DataContext was set, so the combo box is told explicitly.
        OnPropertyChanged(nameof(AvailableFormatters));

        // Matched against map keys; an ID that is not a key simply selects nothing.
        string[] defaultSelected = ["Title", "Artist", "ISRC"];

        ExportFields = [];
        foreach (var item in ExportFieldResolver.Map)
        {
            var uiItem = new ExportFieldItem(item.Key, item.Value.DisplayName, item.Value.Category);
            if (defaultSelected.Contains(uiItem.ID)) uiItem.IsSelected = true;
            ExportFields.Add(uiItem);
        }

        foreach (var field in ExportFields)
        {
            // Every change raised by an item, whatever the property, re-renders the preview.
            field.PropertyChanged += (s, e) => UpdatePreview();
        }

        // If the combo box has no selection yet, GetCurrentFormatter falls back to the first
        // formatter, JSON.
        UpdatePreview();

        // Groups hold the same ExportFieldItem instances, so ticking a box in the tree changes
        // ExportFields too; categories keep their first-seen order.
        GroupedFields = new ObservableCollection<ExportFieldCategory>(
            ExportFields
                .GroupBy(f => f.Category)
                .Select(g => new ExportFieldCategory
                {
                    Name = g.Key,
                    Fields = new ObservableCollection<ExportFieldItem>(g)
                })
        );

        OnPropertyChanged(nameof(GroupedFields));
    }

    private void FormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (FormatComboBox.SelectedItem is ExportFormatter formatter)
        {
            IsCustomTemplateVisible = formatter is TemplateExportFormatter;
            UpdatePreview();
        }
    }

    private void UpdatePreview()
    {
        var formatter = GetCurrentFormatter();
        var selectedIds = GetSelectedFieldIds();
        // Only the first five songs are formatted here, so preview cost does not grow with the
        // list; export formats all of them.
        ExportPreviewText = formatter.Format(_music.Take(5), selectedIds);
    }

    private List<string> GetSelectedFieldIds()
    {
        // IDs follow ExportFields order, which is the map's order, not the order they were ticked.
        return ExportFields.Where(f => f.IsSelected).Select(f => f.ID).ToList();
    }

    private ExportFormatter GetCurrentFormatter()
    {
        // A null selection falls back to the first formatter in the list.
        var baseFormatter = (ExportFormatter)FormatComboBox.SelectedItem ?? AvailableFormatters[0];
        if (baseFormatter is TemplateExportFormatter)
        {
            // The empty-template instance in the list only marks the choice; a fresh one carries
            // the current CustomTemplate text.
            return new TemplateExportFormatter(CustomTemplate);
        }

        return baseFormatter;
    }

    private async void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is exported when the supporter check fails.
        if (!await SupporterManager.EnsureIsSupporter())
            return;

        var formatter = GetCurrentFormatter();

        var dlg = new SaveFileDialog
        {
            FileName = $"MRA_Export_{DateTime.Now:yyyyMMdd_HHmm}",
            Filter = $"{formatter.Name} (*.{formatter.DefaultExtension})|*.{formatter.DefaultExtension}"
        };

        // ShowDialog returns a nullable bool, so a cancelled or closed dialog is anything but
        // true.
        if (dlg.ShowDialog() != true) return;

        try
        {
            // The full list is formatted on a pool thread, and the selected IDs are read inside
            // that task.
            var content = await Task.Run(() => formatter.Format(_music, GetSelectedFieldIds()));
            await File.WriteAllTextAsync(dlg.FileName, content, System.Text.Encoding.UTF8);
        }
        catch (Exception ex)
        {
            // On any failure the message is shown and the return keeps the page open instead of
            // navigating back.
            await Components.Dialog.MessageBox.ShowOkAsync(ex.Message, Translator.String("general.error"));
            return;
        }

        MainWindowNew.Instance?.NavigateBack();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e) => MainWindowNew.Instance?.NavigateBack();

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string n = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

    private void GroupHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // A header whose DataContext is itself a TreeViewItem is toggled directly; otherwise the
        // nearest TreeViewItem ancestor is found.
        if (sender is FrameworkElement element && 
            element.DataContext is System.Windows.Controls.TreeViewItem treeViewItem)
        {
            treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
            // Marking the click handled keeps the tree from processing the same click again.
            e.Handled = true;
            return;
        }

        if (sender is FrameworkElement hoa && hoa.DataContext != null)
        {
            var currentHeadlessTreeViewItem = FindParent<System.Windows.Controls.TreeViewItem>(hoa);
            if (currentHeadlessTreeViewItem != null)
            {
                currentHeadlessTreeViewItem.IsExpanded = !currentHeadlessTreeViewItem.IsExpanded;
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Walks visual parents until the first ancestor of type T and returns null at the root; the
    /// starting element itself is never tested.
    /// </summary>
    private T FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        DependencyObject parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);
        while (parentObject != null && !(parentObject is T))
        {
            parentObject = System.Windows.Media.VisualTreeHelper.GetParent(parentObject);
        }
        return parentObject as T;
    }
}

public class ExportFieldCategory
{
    public string Name { get; set; }
    public ObservableCollection<ExportFieldItem> Fields { get; set; }
}

/// <summary>
/// One checkbox row; the IsSelected setter raises a change on every set, even if the value is the
/// same, and the page refreshes its preview on each one.
/// </summary>
public class ExportFieldItem(string id, string name, string category) : INotifyPropertyChanged
{
    public string ID { get; set; } = id;
    public string DisplayName { get; set; } = name;
    public string Category { get; set; } = category;
    
    private bool _sel;
    public bool IsSelected
    {
        get => _sel;
        set
        {
            _sel = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string n = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
