/*
 * Shows modal dialogs in two styles behind IDialogShower and runs the action of the button the
 * user picks. MessageBoxDialog opens a separate message-box window sized from the main window.
 * ContentDialogShower shows an in-window content dialog through the main window's dialog service
 * and runs one dialog at a time by chaining each call behind those already queued. Both re-enter
 * themselves on the application dispatcher when called from another thread, map the dialog result
 * to the Left or Right button through DialogParameters, run that button's action and then the
 * closed callbacks. Dialog.MessageBox and Dialog.ContentDialog expose each style through static
 * forwarding methods.
 */
using Lepo.i18n;
using ELRIBEX.New;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using static JadShazamAPI.Civertor;
using static ELRIBEX.Components.DialogParameters;

namespace ELRIBEX.Components
{
    public class MessageBoxDialog : IDialogShower
    {
        private static Dispatcher Dispatcher => Application.Current.Dispatcher;
        /// <summary>
        /// Fire-and-forget variant. Off the UI thread, Dispatcher.Invoke blocks only until the
        /// re-entered call reaches its first await, so the caller cannot tell when the dialog
        /// closes or which button ran. Button actions run through the synchronous
        /// DialogParameters.Invoke.
        /// </summary>
        public async void Show(DialogParameters parameters)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Show(parameters));
                return;
            }
            // Left maps to the primary button and Right to the secondary. LeftPrimary decides
            // which of the two gets the accent (Primary) appearance, and the other gets Secondary.
            // A side with null or empty text is disabled.
            var messageBox = new Wpf.Ui.Controls.MessageBox
            {
                PrimaryButtonAppearance = parameters.LeftPrimary ? ControlAppearance.Primary : ControlAppearance.Secondary,
                SecondaryButtonAppearance = !parameters.LeftPrimary ? ControlAppearance.Primary : ControlAppearance.Secondary,
                PrimaryButtonText = parameters.Left.ButtonText,
                SecondaryButtonText = parameters.Right.ButtonText,
                PrimaryButtonIcon = parameters.Left.Icon,
                SecondaryButtonIcon = parameters.Right.Icon,
                IsSecondaryButtonEnabled = !string.IsNullOrEmpty(parameters.Right.ButtonText),
                IsPrimaryButtonEnabled = !string.IsNullOrEmpty(parameters.Left.ButtonText),
                CloseButtonText = "tray.close".String(),
            };
            // The Close button appears only when neither side has text. For example, an info
            // message with both texts empty shows a single Close button, styled as the accent.
            messageBox.IsCloseButtonEnabled = !messageBox.IsSecondaryButtonEnabled && !messageBox.IsPrimaryButtonEnabled;
            if (messageBox.IsCloseButtonEnabled)
                messageBox.CloseButtonAppearance = ControlAppearance.Primary;
            // Plain string content is wrapped in a TextBlock so long text wraps instead of
            // widening the box; any other object is placed as given.
            if (parameters.Content is string text)
                messageBox.Content = new TextBlock
                {
                    Text = text,
                    TextWrapping = TextWrapping.WrapWithOverflow,
                };
            else
                messageBox.Content = parameters.Content;
            // Without an explicit owner the box is parented to the main window.
            // MainWindow.Instance must exist, since the sizing below reads it as well.
            messageBox.Owner = parameters.Owner ?? MainWindow.Instance;
            messageBox.Title = string.IsNullOrEmpty(parameters.Title) ? "MRA" : parameters.Title;
            messageBox.MinHeight = 210;
            messageBox.MinWidth = 400;

            // Size grows with the main window. For an 830x1130 main window this gives 400 +
            // 830/8.3 = 500 wide and 210 + 1130/11.3 = 310 high.
            messageBox.Width = messageBox.MinWidth + MainWindow.Instance.Width / 8.3;
            messageBox.Height = messageBox.MinHeight + MainWindow.Instance.Height / 11.3;

            // The backdrop is applied to the box whenever the main window uses any backdrop type
            // other than None; ShowAsync does this only for Mica.
            if (MainWindow.GetBackgroundType() != Wpf.Ui.Controls.WindowBackdropType.None)
                messageBox.ApplyBackground();

            // Awaits until the user closes the box; the result tells which button was pressed.
            var result = await messageBox.ShowDialogAsync();

            // GetButton maps the result back to the Left or Right button parameters. Its action
            // runs before the closed callbacks, and the main window's background is applied again
            // last.
            var btn = DialogParameters.GetButton(parameters, result);
            DialogParameters.Invoke(btn);
            await parameters.InvokeClosed();
            MainWindow.Instance.ApplyBackground();
        }
        /// <summary>
        /// Awaitable counterpart of Show. From another thread it awaits the Task returned by the
        /// dispatched lambda, so completion covers the whole dialog, including the button action
        /// and the closed callbacks. It differs from Show in a taller minimum height (250), no
        /// localized Close text, a backdrop only for Mica, and an awaited button action through
        /// InvokeAsync.
        /// </summary>
        public async System.Threading.Tasks.Task ShowAsync(DialogParameters parameters)
        {
            if (!Dispatcher.CheckAccess())
            {
                await Dispatcher.Invoke(async () => await ShowAsync(parameters));
                return;
            }
            var messageBox = new Wpf.Ui.Controls.MessageBox
            {
                PrimaryButtonAppearance = parameters.LeftPrimary ? ControlAppearance.Primary : ControlAppearance.Secondary,
                SecondaryButtonAppearance = !parameters.LeftPrimary ? ControlAppearance.Primary : ControlAppearance.Secondary,
                PrimaryButtonText = parameters.Left.ButtonText,
                SecondaryButtonText = parameters.Right.ButtonText,
                PrimaryButtonIcon = parameters.Left.Icon,
                SecondaryButtonIcon = parameters.Right.Icon,
                IsSecondaryButtonEnabled = !string.IsNullOrEmpty(parameters.Right.ButtonText),
                IsPrimaryButtonEnabled = !string.IsNullOrEmpty(parameters.Left.ButtonText),
            };
            messageBox.IsCloseButtonEnabled = !messageBox.IsSecondaryButtonEnabled && !messageBox.IsPrimaryButtonEnabled;
            if (messageBox.IsCloseButtonEnabled)
                messageBox.CloseButtonAppearance = ControlAppearance.Primary;
            if (parameters.Content is string text)
                messageBox.Content = new TextBlock
                {
                    Text = text,
                    TextWrapping = TextWrapping.WrapWithOverflow,
                };
            else
                messageBox.Content = parameters.Content;
            messageBox.Owner = parameters.Owner ?? MainWindow.Instance;
            messageBox.Title = string.IsNullOrEmpty(parameters.Title) ? "MRA" : parameters.Title;
            messageBox.MinHeight = 250;
            messageBox.MinWidth = 400;

            messageBox.Width = messageBox.MinWidth + MainWindow.Instance.Width / 8.3;
            messageBox.Height = messageBox.MinHeight + MainWindow.Instance.Height / 11.3;

            if (MainWindow.GetBackgroundType() == WindowBackdropType.Mica)
                messageBox.ApplyBackground();

            var result = await messageBox.ShowDialogAsync();

            var btn = DialogParameters.GetButton(parameters, result);
            await DialogParameters.InvokeAsync(btn);
            await parameters.InvokeClosed();
            MainWindow.Instance.ApplyBackground();
        }
    }

    /// <summary>
    /// Shows ContentDialog instances inside the main window through its IContentDialogService; only
    /// the async path is implemented.
    /// </summary>
    public class ContentDialogShower : IDialogShower
    {
        /// <summary>
        /// Pending dialogs in arrival order; each entry is completed when its dialog finishes.
        /// Every access happens after ShowAsync has moved onto the dispatcher.
        /// </summary>
        static List<System.Threading.Tasks.TaskCompletionSource> queue = [];
        /// <summary>
        /// Queues a new completion source and returns it only after every source queued before it
        /// has completed. The snapshot is taken before adding, so the caller never waits on itself.
        /// For example, with A already open, B's snapshot is [A], and B resumes when A's
        /// CompleteTask sets A's result.
        /// </summary>
        private static async System.Threading.Tasks.Task<System.Threading.Tasks.TaskCompletionSource> RegisterTask()
        {
            var task = new System.Threading.Tasks.TaskCompletionSource();
            var tasks = new List<System.Threading.Tasks.TaskCompletionSource>(queue);
            queue.Add(task);
            foreach (var item in tasks)
                await item.Task;
            return task;
        }
        /// <summary>
        /// Releases the next waiting dialog, drops the entry and undoes the NotificationAmount
        /// increment made in ShowAsync. TrySetResult does not throw on an already completed source.
        /// Exceptions from the counter or the background refresh are swallowed, so the finally
        /// block calling this does not throw from here.
        /// </summary>
        private static void CompleteTask(System.Threading.Tasks.TaskCompletionSource task)
        {
            task.TrySetResult();
            queue.Remove(task);
            try
            {
                TaskbarNotification.NotificationAmount--;
                MainWindow.Instance.ApplyBackground();
            }
            catch (Exception)
            {
            }
        }

        private static Dispatcher Dispatcher => Application.Current.Dispatcher;
        /// <summary>
        /// Calling this always throws NotImplementedException; callers must use ShowAsync.
        /// </summary>
        [Obsolete("Use ShowAsync instead")]
        public void Show(DialogParameters parameters)
        {
            throw new NotImplementedException("ContentDialogShower.Show Not implemented");
        }
        /// <summary>
        /// Runs on the dispatcher and counts the dialog as a notification. It then waits for the
        /// main window to be visible and for earlier dialogs to finish, and shows the dialog until
        /// a button handler reports it closed.
        /// </summary>
        public async System.Threading.Tasks.Task ShowAsync(DialogParameters parameters)
        {
            if (!Dispatcher.CheckAccess())
            {
                await Dispatcher.Invoke(async () => await ShowAsync(parameters));
                return;
            }

            // The counter is raised before waiting, so a queued dialog already counts. If waiting
            // fails, the catch lowers it again; otherwise CompleteTask lowers it, giving one
            // decrement per increment.
            TaskbarNotification.NotificationAmount++;
            System.Threading.Tasks.TaskCompletionSource task;
            try
            {
                // Visibility is awaited before registering, so a dialog takes its place in the
                // queue only once the window is visible.
                await MainWindow.Instance.WaitForWindowVisibleTask();
                task = await RegisterTask();
            }
            catch
            {
                TaskbarNotification.NotificationAmount--;
                throw;
            }
            try
            {

            IContentDialogService dialog = MainWindow.Instance.GetDialog();

            var contentDialog = new ContentDialog();
            if (parameters.Content is string text)
                contentDialog.Content = new TextBlock
                {
                    Text = text,
                    MinWidth = 350,
                    TextWrapping = TextWrapping.WrapWithOverflow,
                };
            else
                contentDialog.Content = parameters.Content;
            contentDialog.Title = string.IsNullOrEmpty(parameters.Title) ? "MRA" : parameters.Title;
            contentDialog.PrimaryButtonAppearance = parameters.LeftPrimary ? ControlAppearance.Primary : ControlAppearance.Secondary;
            contentDialog.SecondaryButtonAppearance = !parameters.LeftPrimary ? ControlAppearance.Primary : ControlAppearance.Secondary;
            contentDialog.PrimaryButtonText = parameters.Left.ButtonText;
            contentDialog.SecondaryButtonText = parameters.Right.ButtonText;
            contentDialog.PrimaryButtonIcon = parameters.Left.Icon;
            contentDialog.SecondaryButtonIcon = parameters.Right.Icon;
            contentDialog.IsSecondaryButtonEnabled = !string.IsNullOrEmpty(parameters.Right.ButtonText);
            contentDialog.IsPrimaryButtonEnabled = !string.IsNullOrEmpty(parameters.Left.ButtonText);
            contentDialog.IsCloseButtonEnabled = !contentDialog.IsSecondaryButtonEnabled && !contentDialog.IsPrimaryButtonEnabled;
            contentDialog.CloseButtonText = "tray.close".String();
            if (contentDialog.IsCloseButtonEnabled)
                contentDialog.CloseButtonAppearance = ControlAppearance.Primary;
            contentDialog.MinHeight = 200;
            contentDialog.MinWidth = 400;
            // When the content is an element, the dialog size follows its DesiredSize, widened by
            // 20 percent (300 wide gives 360).
            if (contentDialog.Content is FrameworkElement element)
            {
                contentDialog.DialogHeight = element.DesiredSize.Height;
                contentDialog.DialogWidth = element.DesiredSize.Width * 1.2;
            }
            contentDialog.IsCloseButtonEnabled = false;
            bool isClosed = false;
            // The same dialog is shown again as long as InvokeAsync returns false for the chosen
            // button, so a handler can keep it open, for example to reject input. The loop ends
            // once a handler returns true.
            while (!isClosed)
            {
                var result = await dialog.ShowAsync(contentDialog, default);
                isClosed = await DialogParameters.InvokeAsync(DialogParameters.GetButton(parameters, result));
            }

            // Closed callbacks run once, after the loop, not on each reshow.
            await parameters.InvokeClosed();
            }
            finally
            {
                // Runs even when showing or a handler throws, so later queued dialogs are not left
                // waiting.
                CompleteTask(task);
            }
        }

    }
    namespace Dialog
    {
        /// <summary>
        /// Sealed derived classes give each shower kind a static entry point, such as
        /// Dialog.MessageBox.ShowYesNo(...), that reuses the DialogShowerStatics members.
        /// </summary>
        public sealed class MessageBox : DialogShowerStatics<MessageBoxDialog> { }
        public sealed class ContentDialog : DialogShowerStatics<ContentDialogShower> { }
    }

    /// <summary>
    /// The shared shower instance of one kind, reached through static calls such as
    /// Dialog.MessageBox.ShowOkAsync.
    /// </summary>
    public abstract class DialogShowerStatics<TShower> where TShower : IDialogShower, new()
    {
        /// <summary>
        /// Static fields exist per closed generic type, so each TShower gets its own single
        /// instance, created when that type is first used.
        /// </summary>
        private static readonly IDialogShower shower = new TShower();

        /// <summary>
        /// Each member forwards its arguments unchanged to the shared shower.
        /// </summary>
        public static Task ShowAsync(DialogParameters parameters) => shower.ShowAsync(parameters);
        public static void ShowYesNo(object content, Action? OnYesClicked = null, Action? OnNoClicked = null, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => shower.ShowYesNo(content, OnYesClicked, OnNoClicked, title, IsLeftPrimary, owner);
        public static Task ShowYesNoAsync(object content, Action? OnYesClicked = null, Action? OnNoClicked = null, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => shower.ShowYesNoAsync(content, OnYesClicked, OnNoClicked, title, IsLeftPrimary, owner);
        public static Task ShowOkAsync(object content, string? title = null, Window? owner = null) => shower.ShowOkAsync(content, title, owner);
    }
}
