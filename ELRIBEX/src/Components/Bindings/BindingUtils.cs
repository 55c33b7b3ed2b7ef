/*
 * Provides three small UI helpers. The first builds a WPF binding from a property path, a source
 * object and a mode, which is one-way unless a mode is given. The second is a parameterless async
 * command that adapts Func<Task> delegates to the generic AsyncRelayCommand. The third is a static
 * store for the window width and height that raises an event when either one changes by at least
 * 0.1.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Data;

namespace ELRIBEX.Components.Bindings
{
    internal class BindingBuilder
    {
        /// <summary>
        /// Create a new binding
        /// </summary>
        /// <param name="propertyName">Binding name</param>
        /// <param name="sourceOfTheProperty">The object where the binding belongs to</param>
        internal static Binding Create(string propertyName, object sourceOfTheProperty, BindingMode mode = BindingMode.OneWay)
        {
            return new Binding(propertyName)
            {
                Source = sourceOfTheProperty,
                Mode = mode
            };
        }
    }

    public class AsyncRelayCommand: AsyncRelayCommand<object>
    {
        /// <summary>
        /// The command parameter is discarded; the lambda only forwards the call to the
        /// parameterless delegate.
        /// </summary>
        public AsyncRelayCommand(Func<Task> executeAsync): base(_ => executeAsync()) { }
        /// <summary>
        /// Both delegates are wrapped so they ignore the command parameter, and CanExecute simply
        /// returns the result of canExecute().
        /// </summary>
        public AsyncRelayCommand(Func<Task> executeAsync, Func<bool> canExecute) : base(_ => executeAsync(), _ => canExecute()) { }
    }

    /// <summary>
    /// Layout state.
    /// </summary>
    public static class LayoutStateService
    {
        #region Widths
        /// <summary>
        /// Starts at 0, so the first real width that is set always differs by at least 0.1 and
        /// raises WidthChanged.
        /// </summary>
        private static double _windowWidth = 0;
        public static event Action<double>? WidthChanged;

        public static double WindowWidth
        {
            get => _windowWidth;
            set
            {
                // Changes under 0.1 are dropped. For example, 800 to 800.05 keeps 800 and raises
                // nothing, while 800 to 800.2 stores the new value and raises the event.
                if (Math.Abs(_windowWidth - value) < 0.1) return;
                _windowWidth = value;
                WidthChanged?.Invoke(value);
            }
        }
        #endregion

        #region Heights

        private static double _windowHeight = 0;
        public static event Action<double>? HeightChanged;

        public static double WindowHeight
        {
            get => _windowHeight;
            set
            {
                // The same 0.1 tolerance as the width applies, so tiny height jitter neither
                // updates the stored value nor raises HeightChanged.
                if (Math.Abs(_windowHeight - value) < 0.1) return;
                _windowHeight = value;
                HeightChanged?.Invoke(value);
            }
        }
        #endregion
    }
}
