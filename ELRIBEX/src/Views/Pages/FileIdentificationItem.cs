/*
 * Defines one row of a batch file identification list and three converters that style a row from
 * its status. Status holds a raw English key: StatusLabel translates it, the converters map it to
 * an icon name and brushes, and the two commands check it before running. Each Status change
 * notifies both Status and StatusLabel and asks WPF to re-check command states. Buttons bound to
 * OpenFileCommand and AddToHistoryCommand therefore enable once the row reaches Success with a
 * Music set.
 */
using JadShazamAPI;
using JadShazamAPI.Components.New;
using Lepo.i18n;
using ELRIBEX.Components.Helpers;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Controls;
using Wpf.Ui.Input;

namespace ELRIBEX.Views.Pages;

public class FileIdentificationItem : INotifyPropertyChanged
{
    /// <summary>
    /// Raw status key. StatusLabel and the converters match the six known values, and the commands
    /// match "Success", so the spellings must agree exactly.
    /// </summary>
    private string _status = "Pending";
    /// <summary>
    /// Artist and title show an em dash placeholder until the file is identified.
    /// </summary>
    private string _artist = "—";
    private string _title = "—";

    public string FilePath { get; set; } = "";
    /// <summary>
    /// Falls back to the whole FilePath when GetDirectoryName returns null, as it does for a root
    /// path. Neither this nor FilePath raises a change notice.
    /// </summary>
    public string FolderPath => Path.GetDirectoryName(FilePath) ?? FilePath;
    public string FileName { get; set; } = "";

    public string Status
    {
        get => _status;
        set
        {
            _status = value;
            OnPropertyChanged(nameof(Status));
            // StatusLabel is computed from _status, so bindings need a notice for it too before
            // they refresh it.
            OnPropertyChanged(nameof(StatusLabel));
            // Let the command bindings re-evaluate their CanExecute (Open /
            // Add-to-History are only meaningful once a file identified).
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Translated display text for <see cref="Status"/> (kept as the raw key for logic).</summary>
    public string StatusLabel => _status switch
    {
        "Pending"        => Translator.String("batch.item.status.pending"),
        "Processing..."  => Translator.String("batch.item.status.processing"),
        "Success"        => Translator.String("batch.item.status.success"),
        "Failed"         => Translator.String("batch.item.status.failed"),
        "Error"          => Translator.String("batch.item.status.error"),
        "Cancelled"      => Translator.String("batch.item.status.cancelled"),
        _                => _status
    };

    public string Artist
    {
        get => _artist;
        set { _artist = value; OnPropertyChanged(nameof(Artist)); }
    }

    public string Title
    {
        get => _title;
        set { _title = value; OnPropertyChanged(nameof(Title)); }
    }

    /// <summary>
    /// Raises no change notice. Setting it before Status turns Success lets the re-query triggered
    /// by that change see it.
    /// </summary>
    public NewMusic? Music { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling member when no name is passed; the setters here pass
    /// their names explicitly.
    /// </summary>
    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public FileIdentificationItem()
    {
        // Bind the per-row buttons to commands rather than code-behind
        // Button.Click handlers. A RelayCommand whose CanExecute reads "has an
        // identified Music" makes the buttons visibly disable until the file is
        // identified (Success), and re-raises as the Status changes.
        OpenFileCommand = new RelayCommand<object>(OpenMusic, _ => Status == "Success" && Music is not null);
        // Both commands share one condition, a Success row holding a Music, so neither handler
        // runs with a null Music through its command.
        AddToHistoryCommand = new RelayCommand<object>(AddToHistory, _ => Status == "Success" && Music is not null);
    }

    public ICommand OpenFileCommand { get; }
    public ICommand AddToHistoryCommand { get; }

    /// <summary>
    /// Only reachable through the command, whose CanExecute needs a non-null Music. It writes
    /// straight to the MusicHistory list without any AllowSaving handling, once per song.
    /// </summary>
    private void AddToHistory(object obj)
    {
        History.Instance.AddIfNotExists(Music);
    }

    private void OpenMusic(object t)
    {
        // Does nothing when no main window exists.
        MainWindowNew.Instance?.Navigate.MusicDetails(Music);
    }
}

// Value converters for status display (MVVM - no logic in code-behind)
public class StatusToIconConverter : IValueConverter
{
    /// <summary>
    /// Returns the symbol's name as a string, not a symbol value; an unknown status or a non-string
    /// value gives Circle16.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is string status)
        {
            return status switch
            {
                "Pending" => "Clock16",
                "Processing..." => "ArrowSync16",
                "Success" => "Checkmark16",
                "Failed" => "DismissCircle16",
                "Error" => "Warning16",
                "Cancelled" => "Stop16",
                _ => "Circle16"
            };
        }
        return "Circle16";
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

public class StatusToBackgroundConverter : IValueConverter
{
    /// <summary>
    /// Each call builds a new brush. Failed and Error share the same translucent red, Cancelled and
    /// unknown statuses share a fainter gray with alpha 25, and a non-string value gives
    /// Transparent.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is string status)
        {
            return status switch
            {
                "Pending" => new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 150, 150, 150)), // Translucent gray
                "Processing..." => new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 0, 120, 215)), // Translucent blue
                "Success" => new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 22, 163, 74)), // Translucent green
                "Failed" => new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 220, 38, 38)), // Translucent red
                "Error" => new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 220, 38, 38)), // Translucent red
                "Cancelled" => new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 120, 120, 120)), // Translucent dark gray
                _ => new SolidColorBrush(System.Windows.Media.Color.FromArgb(25, 120, 120, 120))
            };
        }
        return new SolidColorBrush(System.Windows.Media.Colors.Transparent);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

public class StatusToForegroundConverter : IValueConverter
{
    /// <summary>
    /// Uses opaque versions of the background hues, except that Pending is a darker gray. Unknown
    /// statuses get the Cancelled gray, and non-string values get Colors.Gray.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is string status)
        {
            return status switch
            {
                "Pending" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(130, 130, 130)),
                "Processing..." => new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 120, 215)),
                "Success" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 163, 74)),
                "Failed" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38)),
                "Error" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38)),
                "Cancelled" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 120, 120)),
                _ => new SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 120, 120))
            };
        }
        return new SolidColorBrush(Colors.Gray);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
