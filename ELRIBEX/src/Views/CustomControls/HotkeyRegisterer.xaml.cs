/*
 * Captures a key combination typed into a text box and stores it in the Hotkey dependency
 * property, which binds two-way by default so the value reaches the binding source. Each key press
 * is swallowed and turned into a new HotKey, a cleared value or no change, then HotkeyText is
 * announced through PropertyChanged and the OnHotkeyChanged delegate receives the new value.
 */
using GlobalHotKey;
using ELRIBEX.Components.Scripts;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRIBEX.Views.CustomControls;

public partial class HotkeyRegisterer : UserControl, System.ComponentModel.INotifyPropertyChanged
{
    public HotkeyRegisterer()
    {
        InitializeComponent();
    }

    #region PropertyChanged

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Fields

    public static readonly DependencyProperty HotkeyProperty = DependencyProperty.Register(
        nameof(Hotkey),
        typeof(HotKey),
        typeof(HotkeyRegisterer),
        new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            // A binding sets the value without the CLR setter, so the text is refreshed here too.
            (d, _) => ((HotkeyRegisterer)d).NotifyPropertyChanged(nameof(HotkeyText))));

    public HotKey? Hotkey
    {
        get => (HotKey?)GetValue(HotkeyProperty);
        set
        {
            SetValue(HotkeyProperty, value);
            NotifyPropertyChanged(nameof(HotkeyText));
        }
    }

    public string HotkeyText => Hotkey.ToText();

    /// <summary>
    /// This is a public delegate field, not an event. Only the key handler invokes it, so values
    /// arriving through a binding do not trigger it.
    /// </summary>
    public EventHandler<HotKey?>? OnHotkeyChanged;

    #endregion

    private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Marking the key handled stops the text box from inserting the typed character.
        e.Handled = true;

        // Modifiers are read at the moment of the press, so Ctrl+Shift+F5 gives mods Control|Shift
        // and key F5.
        var mods = Keyboard.Modifiers;
        var key = e.Key;

        // Unwrap system key if applicable
        if (key == Key.System)
            key = e.SystemKey;

        // Clear the hotkey if escape, delete, or backspace (with no modifier keys)
        if (mods == ModifierKeys.None && (key == Key.Escape || key == Key.Delete || key == Key.Back))
        {
            Hotkey = null;
            NotifyPropertyChanged(nameof(HotkeyText));
            OnHotkeyChanged?.Invoke(this, Hotkey);
            return;
        }

        // Skip modifier keys
        if (key == Key.LeftCtrl || key == Key.RightCtrl ||
            key == Key.LeftAlt || key == Key.RightAlt ||
            key == Key.LeftShift || key == Key.RightShift ||
            key == Key.LWin || key == Key.RWin ||
            key == Key.Clear || key == Key.OemClear || key == Key.Apps)
        {
            // A bare modifier press stores nothing, so holding Ctrl alone keeps the previous
            // hotkey until a non-modifier key completes the combination.
            NotifyPropertyChanged(nameof(HotkeyText));
            return;
        }

        // Set and notify
        Hotkey = new HotKey(key, mods);
        NotifyPropertyChanged(nameof(HotkeyText));
        OnHotkeyChanged?.Invoke(this, Hotkey);
    }
}
