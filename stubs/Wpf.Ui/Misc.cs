// Stand-in for WPF-UI helpers: RelayCommand, markup extension, converters, behaviours, taskbar state, designer check.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Input
{
    /// <summary>A command that runs a delegate with the command parameter (default(T) when it is not a T).</summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>Raised whenever WPF re-queries commands (focus, input), so CanExecute is read again.</summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter is T t ? t : default) ?? true;

        public void Execute(object parameter) => _execute(parameter is T t ? t : default);
    }
}

namespace Wpf.Ui.Markup
{
    /// <summary>XAML <c>{ui:SymbolIcon Name}</c>: a new <see cref="SymbolIcon"/> of that symbol.</summary>
    [MarkupExtensionReturnType(typeof(SymbolIcon))]
    public class SymbolIconExtension : MarkupExtension
    {
        public SymbolIconExtension(SymbolRegular symbol) => Symbol = symbol;

        [ConstructorArgument("symbol")]
        public SymbolRegular Symbol { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => new SymbolIcon(Symbol);
    }
}

namespace Wpf.Ui.Converters
{
    /// <summary>Turns an icon value into an icon element.</summary>
    public static class IconSourceElementConverter
    {
        /// <summary>A coerce callback: a <see cref="SymbolRegular"/> becomes a <see cref="SymbolIcon"/>; other values pass.</summary>
        public static object ConvertToIconElement(DependencyObject d, object baseValue) =>
            baseValue is SymbolRegular symbol ? new SymbolIcon(symbol) : baseValue;
    }
}

namespace Wpf.Ui.Designer
{
    /// <summary>Whether code runs inside a XAML designer.</summary>
    public static class DesignerHelper
    {
        public static bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}

namespace Wpf.Ui.TaskBar
{
    /// <summary>Taskbar button progress state (same order as <see cref="System.Windows.Shell.TaskbarItemProgressState"/>).</summary>
    public enum TaskBarProgressState
    {
        None,
        Indeterminate,
        Normal,
        Error,
        Paused,
    }
}

namespace Wpf.Ui.Behaviors
{
    /// <summary>Makes a scroll viewer glide to the wheel's target offset instead of jumping.</summary>
    public static class SmoothScrollBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(SmoothScrollBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

        private static readonly DependencyProperty OffsetProperty = DependencyProperty.RegisterAttached(
            "Offset", typeof(double), typeof(SmoothScrollBehavior),
            new PropertyMetadata(0.0, (d, e) => ((ScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue)));

        private static readonly ConditionalWeakTable<ScrollViewer, Tuple<AnimationClock, double>> Running = new();

        public static void SetIsEnabled(ScrollViewer element, bool value) => element.SetValue(IsEnabledProperty, value);

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (ScrollViewer)d;
            viewer.PreviewMouseWheel -= OnWheel;
            if ((bool)e.NewValue) viewer.PreviewMouseWheel += OnWheel;
        }

        private static void OnWheel(object sender, MouseWheelEventArgs e)
        {
            var viewer = (ScrollViewer)sender;
            if (viewer.ScrollableHeight <= 0) return;
            e.Handled = true;
            // A wheel turn during a glide adds to where the glide was heading.
            var from = viewer.VerticalOffset;
            var start = Running.TryGetValue(viewer, out var run) && run.Item1.CurrentState == ClockState.Active ? run.Item2 : from;
            var to = Math.Clamp(start - e.Delta, 0, viewer.ScrollableHeight);
            var clock = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(250)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } }.CreateClock();
            Running.AddOrUpdate(viewer, Tuple.Create(clock, to));
            viewer.ApplyAnimationClock(OffsetProperty, clock);
        }
    }
}
