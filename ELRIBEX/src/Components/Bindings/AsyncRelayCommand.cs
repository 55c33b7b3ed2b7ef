using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeTo;

namespace ELRIBEX.Components.Bindings
{
    /// <summary>
    /// A command running an async delegate. It cannot execute again while a run is in progress, and
    /// raises CanExecuteChanged when a run starts and ends. Exceptions of the run are logged.
    /// </summary>
    public class AsyncRelayCommand<T> : ICommand
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool>? canExecute;

        public AsyncRelayCommand(Func<T, Task> execute) : this(execute, null) { }

        public AsyncRelayCommand(Func<T, Task> execute, Func<T, bool>? canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool IsRunning { get; private set; }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) =>
            !IsRunning && (canExecute == null || canExecute(Cast(parameter)));

        public async void Execute(object? parameter) => await ExecuteAsync(parameter);

        /// <summary>Runs the delegate unless a run is in progress or CanExecute is false.</summary>
        public async Task ExecuteAsync(object? parameter)
        {
            if (!CanExecute(parameter)) return;
            IsRunning = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute(Cast(parameter));
            }
            catch (Exception ex)
            {
                Debugg.WriteLine($"AsyncRelayCommand failed: {ex.Message}");
            }
            finally
            {
                IsRunning = false;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private static T Cast(object? parameter) => parameter is T t ? t : default!;
    }
}
