// Stand-in for WPF-UI dialogs: MessageBox (own window), ContentDialog (shown in a host presenter) and the dialog service.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Controls
{
    /// <summary>Button of a <see cref="MessageBox"/> that was pressed; None when it was closed otherwise.</summary>
    public enum MessageBoxResult
    {
        None,
        Primary,
        Secondary,
    }

    /// <summary>Button of a <see cref="ContentDialog"/> that was pressed; None for the close button or Esc.</summary>
    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary,
    }

    /// <summary>The primary, secondary and close buttons of a dialog: each one shows only while enabled and labelled.</summary>
    internal sealed class DialogButtons : IMultiValueConverter
    {
        private static readonly DialogButtons Shown = new();
        private static readonly string[] Names = ["Primary", "Secondary", "Close"];

        /// <summary>Builds the bar bound to the dialog's *Button* properties; <paramref name="pressed"/> gets 1, 2 or 0 (close).</summary>
        internal static UniformGrid Create(FrameworkElement dialog, Action<int> pressed)
        {
            var bar = new UniformGrid { Rows = 1 };
            for (var i = 0; i < 3; i++)
            {
                var name = Names[i];
                var result = (i + 1) % 3;
                var button = new Button { Margin = new Thickness(4, 0, 4, 0), HorizontalAlignment = HorizontalAlignment.Stretch, IsCancel = i == 2 };
                button.SetBinding(ContentControl.ContentProperty, new Binding(name + "ButtonText") { Source = dialog });
                button.SetBinding(Button.AppearanceProperty, new Binding(name + "ButtonAppearance") { Source = dialog });
                if (i < 2) button.SetBinding(Button.IconProperty, new Binding(name + "ButtonIcon") { Source = dialog });
                var shown = new MultiBinding { Converter = Shown };
                shown.Bindings.Add(new Binding("Is" + name + "ButtonEnabled") { Source = dialog });
                shown.Bindings.Add(new Binding(name + "ButtonText") { Source = dialog });
                button.SetBinding(UIElement.VisibilityProperty, shown);
                button.Click += (_, _) => pressed(result);
                bar.Children.Add(button);
            }
            return bar;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values[0] is true && values[1] is string { Length: > 0 } ? Visibility.Visible : Visibility.Collapsed;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A dialog shown inside a host presenter (usually over the main window's content).</summary>
    public class ContentDialog : ContentControl
    {
        private static DependencyProperty Register<T>(string name, T value) =>
            DependencyProperty.Register(name, typeof(T), typeof(ContentDialog), new PropertyMetadata(value));

        public static readonly DependencyProperty TitleProperty = Register<object>(nameof(Title), null);
        public static readonly DependencyProperty PrimaryButtonTextProperty = Register(nameof(PrimaryButtonText), string.Empty);
        public static readonly DependencyProperty SecondaryButtonTextProperty = Register(nameof(SecondaryButtonText), string.Empty);
        public static readonly DependencyProperty CloseButtonTextProperty = Register(nameof(CloseButtonText), "Close");
        public static readonly DependencyProperty PrimaryButtonIconProperty = Register<IconElement>(nameof(PrimaryButtonIcon), null);
        public static readonly DependencyProperty SecondaryButtonIconProperty = Register<IconElement>(nameof(SecondaryButtonIcon), null);
        public static readonly DependencyProperty PrimaryButtonAppearanceProperty = Register(nameof(PrimaryButtonAppearance), ControlAppearance.Primary);
        public static readonly DependencyProperty SecondaryButtonAppearanceProperty = Register(nameof(SecondaryButtonAppearance), ControlAppearance.Secondary);
        public static readonly DependencyProperty CloseButtonAppearanceProperty = Register(nameof(CloseButtonAppearance), ControlAppearance.Secondary);
        public static readonly DependencyProperty IsPrimaryButtonEnabledProperty = Register(nameof(IsPrimaryButtonEnabled), true);
        public static readonly DependencyProperty IsSecondaryButtonEnabledProperty = Register(nameof(IsSecondaryButtonEnabled), true);
        public static readonly DependencyProperty IsCloseButtonEnabledProperty = Register(nameof(IsCloseButtonEnabled), true);
        public static readonly DependencyProperty DialogWidthProperty = Register(nameof(DialogWidth), 420.0);
        public static readonly DependencyProperty DialogHeightProperty = Register(nameof(DialogHeight), 0.0);

        private TaskCompletionSource<ContentDialogResult> _shown;

        static ContentDialog() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));

        /// <summary>The presenter the dialog is put into while shown.</summary>
        public ContentPresenter DialogHost { get; set; }

        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string PrimaryButtonText { get => (string)GetValue(PrimaryButtonTextProperty); set => SetValue(PrimaryButtonTextProperty, value); }
        public string SecondaryButtonText { get => (string)GetValue(SecondaryButtonTextProperty); set => SetValue(SecondaryButtonTextProperty, value); }
        public string CloseButtonText { get => (string)GetValue(CloseButtonTextProperty); set => SetValue(CloseButtonTextProperty, value); }
        public IconElement PrimaryButtonIcon { get => (IconElement)GetValue(PrimaryButtonIconProperty); set => SetValue(PrimaryButtonIconProperty, value); }
        public IconElement SecondaryButtonIcon { get => (IconElement)GetValue(SecondaryButtonIconProperty); set => SetValue(SecondaryButtonIconProperty, value); }
        public ControlAppearance PrimaryButtonAppearance { get => (ControlAppearance)GetValue(PrimaryButtonAppearanceProperty); set => SetValue(PrimaryButtonAppearanceProperty, value); }
        public ControlAppearance SecondaryButtonAppearance { get => (ControlAppearance)GetValue(SecondaryButtonAppearanceProperty); set => SetValue(SecondaryButtonAppearanceProperty, value); }
        public ControlAppearance CloseButtonAppearance { get => (ControlAppearance)GetValue(CloseButtonAppearanceProperty); set => SetValue(CloseButtonAppearanceProperty, value); }
        public bool IsPrimaryButtonEnabled { get => (bool)GetValue(IsPrimaryButtonEnabledProperty); set => SetValue(IsPrimaryButtonEnabledProperty, value); }
        public bool IsSecondaryButtonEnabled { get => (bool)GetValue(IsSecondaryButtonEnabledProperty); set => SetValue(IsSecondaryButtonEnabledProperty, value); }
        public bool IsCloseButtonEnabled { get => (bool)GetValue(IsCloseButtonEnabledProperty); set => SetValue(IsCloseButtonEnabledProperty, value); }

        /// <summary>Least width of the dialog box; it grows with its content.</summary>
        public double DialogWidth { get => (double)GetValue(DialogWidthProperty); set => SetValue(DialogWidthProperty, value); }

        /// <summary>Least height of the dialog box; it grows with its content.</summary>
        public double DialogHeight { get => (double)GetValue(DialogHeightProperty); set => SetValue(DialogHeightProperty, value); }

        /// <summary>Puts the dialog into <see cref="DialogHost"/> until a button (or Esc) closes it, and returns that button.</summary>
        public async Task<ContentDialogResult> ShowAsync(CancellationToken cancellationToken = default)
        {
            var host = DialogHost ?? throw new InvalidOperationException("The content dialog has no host.");
            _shown = new TaskCompletionSource<ContentDialogResult>();
            using var registration = cancellationToken.Register(() => _shown.TrySetCanceled(cancellationToken));
            host.Content = this;
            _ = Dispatcher.BeginInvoke(() => MoveFocus(new TraversalRequest(FocusNavigationDirection.First)));
            try
            {
                return await _shown.Task;
            }
            finally
            {
                if (host.Content == this) host.Content = null;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Footer") is Decorator footer)
                footer.Child = DialogButtons.Create(this, r => _shown?.TrySetResult((ContentDialogResult)r));
        }
    }

    /// <summary>A message window with up to three buttons.</summary>
    public class MessageBox : Window
    {
        public static readonly DependencyProperty PrimaryButtonTextProperty = ContentDialog.PrimaryButtonTextProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty SecondaryButtonTextProperty = ContentDialog.SecondaryButtonTextProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty CloseButtonTextProperty = ContentDialog.CloseButtonTextProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty PrimaryButtonIconProperty = ContentDialog.PrimaryButtonIconProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty SecondaryButtonIconProperty = ContentDialog.SecondaryButtonIconProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty PrimaryButtonAppearanceProperty = ContentDialog.PrimaryButtonAppearanceProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty SecondaryButtonAppearanceProperty = ContentDialog.SecondaryButtonAppearanceProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty CloseButtonAppearanceProperty = ContentDialog.CloseButtonAppearanceProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty IsPrimaryButtonEnabledProperty = ContentDialog.IsPrimaryButtonEnabledProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty IsSecondaryButtonEnabledProperty = ContentDialog.IsSecondaryButtonEnabledProperty.AddOwner(typeof(MessageBox));
        public static readonly DependencyProperty IsCloseButtonEnabledProperty = ContentDialog.IsCloseButtonEnabledProperty.AddOwner(typeof(MessageBox));

        private TaskCompletionSource<MessageBoxResult> _shown;

        static MessageBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageBox), new FrameworkPropertyMetadata(typeof(MessageBox)));

        public MessageBox()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
        }

        public string PrimaryButtonText { get => (string)GetValue(PrimaryButtonTextProperty); set => SetValue(PrimaryButtonTextProperty, value); }
        public string SecondaryButtonText { get => (string)GetValue(SecondaryButtonTextProperty); set => SetValue(SecondaryButtonTextProperty, value); }
        public string CloseButtonText { get => (string)GetValue(CloseButtonTextProperty); set => SetValue(CloseButtonTextProperty, value); }
        public IconElement PrimaryButtonIcon { get => (IconElement)GetValue(PrimaryButtonIconProperty); set => SetValue(PrimaryButtonIconProperty, value); }
        public IconElement SecondaryButtonIcon { get => (IconElement)GetValue(SecondaryButtonIconProperty); set => SetValue(SecondaryButtonIconProperty, value); }
        public ControlAppearance PrimaryButtonAppearance { get => (ControlAppearance)GetValue(PrimaryButtonAppearanceProperty); set => SetValue(PrimaryButtonAppearanceProperty, value); }
        public ControlAppearance SecondaryButtonAppearance { get => (ControlAppearance)GetValue(SecondaryButtonAppearanceProperty); set => SetValue(SecondaryButtonAppearanceProperty, value); }
        public ControlAppearance CloseButtonAppearance { get => (ControlAppearance)GetValue(CloseButtonAppearanceProperty); set => SetValue(CloseButtonAppearanceProperty, value); }
        public bool IsPrimaryButtonEnabled { get => (bool)GetValue(IsPrimaryButtonEnabledProperty); set => SetValue(IsPrimaryButtonEnabledProperty, value); }
        public bool IsSecondaryButtonEnabled { get => (bool)GetValue(IsSecondaryButtonEnabledProperty); set => SetValue(IsSecondaryButtonEnabledProperty, value); }
        public bool IsCloseButtonEnabled { get => (bool)GetValue(IsCloseButtonEnabledProperty); set => SetValue(IsCloseButtonEnabledProperty, value); }

        /// <summary>Shows the window (modal by default) and returns the button that closed it; None when closed otherwise.</summary>
        public async Task<MessageBoxResult> ShowDialogAsync(bool showAsDialog = true, CancellationToken cancellationToken = default)
        {
            _shown = new TaskCompletionSource<MessageBoxResult>();
            using var registration = cancellationToken.Register(() =>
            {
                _shown.TrySetCanceled(cancellationToken);
                Dispatcher.BeginInvoke(Close);
            });
            if (showAsDialog) ShowDialog();
            else Show();
            return await _shown.Task;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Footer") is Decorator footer)
                footer.Child = DialogButtons.Create(this, r =>
                {
                    _shown?.TrySetResult((MessageBoxResult)r);
                    Close();
                });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _shown?.TrySetResult(MessageBoxResult.None);
        }
    }
}

namespace Wpf.Ui
{
    /// <summary>Shows content dialogs in the application's dialog host.</summary>
    public interface IContentDialogService
    {
        Task<ContentDialogResult> ShowAsync(ContentDialog dialog, CancellationToken cancellationToken);
    }

    /// <summary>Shows each dialog in the presenter given to <see cref="SetDialogHost"/> unless the dialog has its own host.</summary>
    public class ContentDialogService : IContentDialogService
    {
        private ContentPresenter _host;

        public void SetDialogHost(ContentPresenter contentPresenter) => _host = contentPresenter;

        public Task<ContentDialogResult> ShowAsync(ContentDialog dialog, CancellationToken cancellationToken)
        {
            dialog.DialogHost ??= _host ?? throw new InvalidOperationException("SetDialogHost was not called.");
            return dialog.ShowAsync(cancellationToken);
        }
    }
}
