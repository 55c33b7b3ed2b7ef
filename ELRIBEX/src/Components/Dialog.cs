/*
 * Describes a two-button dialog and runs its button handlers. DialogButton pairs a caption with a
 * handler that yields a Task<bool>, and its factories wrap an Action, a Func<bool> or a
 * Func<Task<bool>> into that one shape, translating the standard captions. DialogParameters
 * bundles the content, title, left and right buttons, which side is primary and an owner window.
 * GetButton maps a shown dialog's Primary or Secondary result back to one of the two buttons, and
 * InvokeAsync or Invoke then runs that button's handler on the UI dispatcher. IDialogShower
 * implementations supply Show and ShowAsync, and its default methods build the parameters for
 * yes/no, cancel and OK dialogs.
 */
using Lepo.i18n;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace ELRIBEX.Components
{
    /// <summary>
    /// A button caption plus an async handler. In all the factories, the handler returns true when
    /// no callback is given.
    /// </summary>
    public class DialogButton
    {
        /// <summary>
        /// The caption shown on the button, used as given. The named factories fill it from
        /// translation keys, and String takes the text unchanged.
        /// </summary>
        public string ButtonText = string.Empty;
        
        /// <summary>
        /// Every factory shape ends up as this delegate. The bool it yields is what InvokeAsync
        /// returns for the click.
        /// </summary>
        public delegate Task<bool> ButtonClickHandler();
        public ButtonClickHandler? OnButtonClick;
        /// <summary>
        /// No factory here sets an icon, so it stays null unless a caller assigns one.
        /// </summary>
        public IconElement? Icon = null;

        /// <summary>
        /// A button with an empty caption. CreateOk uses it for the unused left side.
        /// </summary>
        public static DialogButton Empty => String(string.Empty, (Func<bool>?)null);

        /// <summary>
        /// The Action overloads always return true after running the callback.
        /// </summary>
        public static DialogButton Yes(Action? onClick) => new DialogButton()
        { ButtonText = Translator.String("general.yes"), OnButtonClick = () => { onClick?.Invoke(); return Task.FromResult(true); } };

        /// <summary>
        /// The cast picks the Action overload. A bare null would match the Action, Func&lt;bool&gt;
        /// and Func&lt;Task&lt;bool&gt;&gt; overloads alike and not compile.
        /// </summary>
        public static DialogButton Yes() => Yes((Action?)null); 
        
        public static DialogButton No(Action? onClick) => new DialogButton()
        { ButtonText = Translator.String("general.no"), OnButtonClick = () => { onClick?.Invoke(); return Task.FromResult(true); } };
        /// <summary>
        /// As with Yes(), the cast chooses the Action overload, so the click runs nothing and
        /// reports true.
        /// </summary>
        public static DialogButton No() => No((Action?)null); 
        
        public static DialogButton Cancel(Action? onClick) => new DialogButton()
        { ButtonText = Translator.String("general.cancel"), OnButtonClick = () => { onClick?.Invoke(); return Task.FromResult(true); } };
        public static DialogButton Cancel() => Cancel((Action?)null); 
        
        public static DialogButton Ok(Action? onClick) => new DialogButton()
        { ButtonText = Translator.String("general.ok"), OnButtonClick = () => { onClick?.Invoke(); return Task.FromResult(true); } };
        public static DialogButton Ok() => Ok((Action?)null); 

        /// <summary>
        /// Unlike Yes, No, Cancel and Ok, the caption is not looked up in the translations.
        /// </summary>
        public static DialogButton String(string text, Action? onClick) => new DialogButton()
        { ButtonText = text, OnButtonClick = () => { onClick?.Invoke(); return Task.FromResult(true); } };
        /// <summary>
        /// Same cast reasoning as Yes(): the caption is kept and the click reports true.
        /// </summary>
        public static DialogButton String(string text) => String(text, (Action?)null);


        // Function<bool> versions (return bool)
        public static DialogButton Yes(Func<bool>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.yes"),
                OnButtonClick = () => Task.FromResult(onClick?.Invoke() ?? true)
            };

        /// <summary>
        /// A null callback reports true, and otherwise the callback's own result is reported. For
        /// example, a callback returning false makes InvokeAsync return false.
        /// </summary>
        public static DialogButton No(Func<bool>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.no"),
                OnButtonClick = () => Task.FromResult(onClick?.Invoke() ?? true)
            };

        public static DialogButton Cancel(Func<bool>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.cancel"),
                OnButtonClick = () => Task.FromResult(onClick?.Invoke() ?? true)
            };

        public static DialogButton Ok(Func<bool>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.ok"),
                OnButtonClick = () => Task.FromResult(onClick?.Invoke() ?? true)
            };

        public static DialogButton String(string text, Func<bool>? onClick)
            => new DialogButton()
            {
                ButtonText = text,
                OnButtonClick = () => Task.FromResult(onClick?.Invoke() ?? true)
            };

        /// <summary>
        /// The caption comes from the tray section's translation key. There is no callback, so the
        /// click always reports true.
        /// </summary>
        public static DialogButton Close()
            => new DialogButton()
            {
                ButtonText = Translator.String("tray.close"),
                OnButtonClick = () => Task.FromResult(true)
            };


        // Func<Task<bool>> versions (return bool from Task; the task starts at each click)
        public static DialogButton Yes(Func<Task<bool>>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.yes"),
                OnButtonClick = () => onClick?.Invoke() ?? Task.FromResult(true)
            };

        /// <summary>
        /// The callback is called anew at each click, so each click starts its own task. A null
        /// callback, or a callback that returns a null task, falls back to a completed true.
        /// </summary>
        public static DialogButton No(Func<Task<bool>>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.no"),
                OnButtonClick = () => onClick?.Invoke() ?? Task.FromResult(true)
            };

        public static DialogButton Cancel(Func<Task<bool>>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.cancel"),
                OnButtonClick = () => onClick?.Invoke() ?? Task.FromResult(true)
            };

        public static DialogButton Ok(Func<Task<bool>>? onClick)
            => new DialogButton()
            {
                ButtonText = Translator.String("general.ok"),
                OnButtonClick = () => onClick?.Invoke() ?? Task.FromResult(true)
            };

        /// <summary>
        /// Custom caption with an async handler. It has the same null fallbacks as the
        /// Func&lt;Task&lt;bool&gt;&gt; Yes above.
        /// </summary>
        public static DialogButton String(string text, Func<Task<bool>>? onClick)
            => new DialogButton()
            {
                ButtonText = text,
                OnButtonClick = () => onClick?.Invoke() ?? Task.FromResult(true)
            };
    }

    /// <summary>
    /// A dialog's content, title, left and right buttons, primary side and owner. The constructor
    /// is private, so instances come only from the static factories below.
    /// </summary>
    public class DialogParameters
    {
        public static DialogParameters Create(object content, DialogButton left, DialogButton right, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => new DialogParameters(content, title, left, right, IsLeftPrimary, owner);
        /// <summary>
        /// String here is the System.String type, not DialogButton's String factory. Both buttons
        /// run their action and then report true.
        /// </summary>
        public static DialogParameters Create(object content, string LeftButtonText, Action OnLeftButtonClick, String RightButtonText, Action OnRightButtonClick, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => new DialogParameters(content, title, DialogButton.String(LeftButtonText, OnLeftButtonClick), DialogButton.String(RightButtonText, OnRightButtonClick), IsLeftPrimary, owner);
        /// <summary>
        /// Yes is the left button and No the right one. With the default IsLeftPrimary, Yes is the
        /// primary button.
        /// </summary>
        public static DialogParameters CreateYesNo(object content, Action OnYesClicked, Action OnNoClicked, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => new DialogParameters(content, title, DialogButton.Yes(OnYesClicked), DialogButton.No(OnNoClicked), IsLeftPrimary, owner);
        /// <summary>
        /// The accept button goes on the left and Cancel on the right. Cancel has no callback, so
        /// clicking it only reports true.
        /// </summary>
        public static DialogParameters CreateCancel(object content, string AcceptText, Action OnAccepted, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => new DialogParameters(content, title, DialogButton.String(AcceptText, OnAccepted), DialogButton.Cancel(), IsLeftPrimary, owner);
        public static DialogParameters Create(object content, string LeftButtonText, Func<bool> OnLeftButtonClick, String RightButtonText, Func<bool> OnRightButtonClick, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => new DialogParameters(content, title, DialogButton.String(LeftButtonText, OnLeftButtonClick), DialogButton.String(RightButtonText, OnRightButtonClick), IsLeftPrimary, owner);
        public static DialogParameters CreateYesNo(object content, Func<bool> OnYesClicked, Func<bool> OnNoClicked, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => new DialogParameters(content, title, DialogButton.Yes(OnYesClicked), DialogButton.No(OnNoClicked), IsLeftPrimary, owner);
        public static DialogParameters CreateCancel(object content, string AcceptText, Func<bool> OnAccepted, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => new DialogParameters(content, title, DialogButton.String(AcceptText, OnAccepted), DialogButton.Cancel(), IsLeftPrimary, owner);

        /// <summary>
        /// Both handlers start their tasks only when their button is clicked, through
        /// DialogButton.String.
        /// </summary>
        public static DialogParameters Create(object content, string LeftButtonText, Func<Task<bool>> OnLeftButtonClick, String RightButtonText, Func<Task<bool>> OnRightButtonClick, string? title = null, bool IsLeftPrimary = true, Window? owner = null)
            => new DialogParameters(content, title, DialogButton.String(LeftButtonText, OnLeftButtonClick),
                DialogButton.String(RightButtonText, OnRightButtonClick), IsLeftPrimary, owner);

        public static DialogParameters CreateYesNo(object content, Func<Task<bool>> OnYesClicked, Func<Task<bool>> OnNoClicked, string? title = null, bool IsLeftPrimary = true, Window? owner = null)
            => new DialogParameters(content, title, DialogButton.Yes(OnYesClicked), DialogButton.No(OnNoClicked), IsLeftPrimary, owner);

        public static DialogParameters CreateCancel(object content, string AcceptText, Func<Task<bool>> OnAccepted, string? title = null, bool IsLeftPrimary = true, Window? owner = null)
            => new DialogParameters(content, title, DialogButton.String(AcceptText, OnAccepted), DialogButton.Cancel(), IsLeftPrimary, owner);


        /// <summary>
        /// An OK dialog has only the right-hand Close button, which is the primary one because
        /// LeftPrimary is false.
        /// </summary>
        public static DialogParameters CreateOk(object content, string? title = null, Window? owner = null) => new DialogParameters(content, title, DialogButton.Empty, DialogButton.Close(), false, owner);

        /// <summary>
        /// The title may be null from the factories, since their title parameter defaults to null.
        /// </summary>
        private DialogParameters(object content, string title, DialogButton left, DialogButton right, bool IsLeftPrimary, Window? owner = null)
        {
            this.Content = content;
            this.Title = title;
            this.Left = left;
            this.Right = right;
            this.LeftPrimary = IsLeftPrimary;
            this.Owner = owner;

        }

        public object Content { get; protected set; }
        public string Title { get; protected set; }
        public DialogButton Left { get; protected set; }
        public DialogButton Right { get; protected set; }
        public bool LeftPrimary { get; protected set; }
        /// <summary>
        /// Unlike the other properties, Owner can still be set from outside after creation, for
        /// example before the dialog is shown.
        /// </summary>
        public Window? Owner { get; set; }

        /// <summary>
        /// Reuses the button delegate type, but InvokeClosed awaits it and ignores its bool.
        /// </summary>
        public DialogButton.ButtonClickHandler? OnClosed;
        /// <summary>
        /// Does nothing if no OnClosed handler is set.
        /// </summary>
        public async Task InvokeClosed()
        {
            if (this.OnClosed == null)
                return;
            // Only the handler's completion matters here; the true or false it yields is dropped.
            await this.OnClosed.Invoke();
        }

        /// <summary>
        /// A null button or null handler counts as true. The handler runs on the UI dispatcher, and
        /// this waits for its inner task so that result is assigned before it is returned.
        /// </summary>
        public static async Task<bool> InvokeAsync(DialogButton dialogButton)
        {
            // A missing button counts as a confirmed click, so callers see true and go on.
            if (dialogButton == null)
                return true;
            if (dialogButton.OnButtonClick == null)
                return true;

            // The result is written inside the dispatcher callback, so it only holds the handler's
            // answer after both awaits below.
            bool result = false;
            var operation = Application.Current.Dispatcher.BeginInvoke(async () => result = await dialogButton.OnButtonClick());
            await operation;
            // BeginInvoke on an async lambda finishes at the first await. The returned Task has to
            // be awaited as well, or result would still be false.
            if (operation.Result is Task pending)
                await pending;
            return result;

        }

        /// <summary>
        /// Runs the handler synchronously on the dispatcher and blocks on .Result. The returned
        /// value is discarded.
        /// </summary>
        public static void Invoke(DialogButton dialogButton)
        {
            // With a null button or handler nothing runs, matching InvokeAsync's early exits but
            // without a result.
            if (dialogButton == null)
                return;
            if (dialogButton.OnButtonClick == null)
                return;

            bool result = false;
            Application.Current.Dispatcher.Invoke(() => result = dialogButton.OnButtonClick().Result);
        }

        /// <summary>
        /// Maps Primary and Secondary to Left or Right depending on LeftPrimary. None and any other
        /// result give null.
        /// </summary>
        internal static DialogButton? GetButton(DialogParameters parameters, Wpf.Ui.Controls.MessageBoxResult result)
        {
            switch (result)
            {
                // None means no button's result, so no handler is chosen.
                case Wpf.Ui.Controls.MessageBoxResult.None:
                    return null;
                case Wpf.Ui.Controls.MessageBoxResult.Primary:
                    // For example, CreateYesNo with the default LeftPrimary true maps Primary to
                    // Left (Yes). CreateOk sets LeftPrimary false, so Primary maps to Right
                    // (Close).
                    return parameters.LeftPrimary ? parameters.Left : parameters.Right;

                case Wpf.Ui.Controls.MessageBoxResult.Secondary:
                    // The opposite side: for CreateOk, Secondary gives Left, the empty-caption
                    // button whose click reports true.
                    return parameters.LeftPrimary ? parameters.Right : parameters.Left;
            }

            return null;
        }

        /// <summary>
        /// Applies the same Left and Right mapping to ContentDialog results.
        /// </summary>
        internal static DialogButton? GetButton(DialogParameters parameters, ContentDialogResult button) =>
            button switch
            {
                ContentDialogResult.Primary => parameters.LeftPrimary ? parameters.Left : parameters.Right,
                ContentDialogResult.Secondary => !parameters.LeftPrimary ? parameters.Left : parameters.Right,
                _ => null
            };
    }

    /// <summary>
    /// Implementers provide only Show and ShowAsync. Every convenience method below builds its
    /// DialogParameters and hands it to one of them.
    /// </summary>
    public interface IDialogShower
    {
        public Task ShowAsync(DialogParameters parameters);

        public void Show(DialogParameters parameters);

        /// <summary>
        /// Each helper forwards to Show or ShowAsync with prebuilt parameters.
        /// </summary>
        public void ShowYesNo(object content, Action? OnYesClicked = null, Action? OnNoClicked = null, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => Show(DialogParameters.CreateYesNo(content, OnYesClicked, OnNoClicked, title, IsLeftPrimary, owner));
        /// <summary>
        /// Action callbacks: each button reports true after running its callback, and a null
        /// callback just reports true.
        /// </summary>
        public Task ShowYesNoAsync(object content, Action? OnYesClicked = null, Action? OnNoClicked = null, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => ShowAsync(DialogParameters.CreateYesNo(content, OnYesClicked, OnNoClicked, title, IsLeftPrimary, owner));
        /// <summary>
        /// Gets its own name because with both callbacks defaulting to null, a same-named overload
        /// would make a call passing only content ambiguous.
        /// </summary>
        public Task ShowYesNoAsyncTask(object content, Func<Task<bool>>? OnYesClicked = null, Func<Task<bool>>? OnNoClicked = null, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => ShowAsync(DialogParameters.CreateYesNo(content, OnYesClicked, OnNoClicked, title, IsLeftPrimary, owner));
        /// <summary>
        /// The accept button is on the left and Cancel on the right. With the default
        /// IsLeftPrimary, accept is the primary button.
        /// </summary>
        public Task ShowCancelAsync(object content, string AcceptText, Action? OnAccepted, string? title = null, bool IsLeftPrimary = true, Window? owner = null) => ShowAsync(DialogParameters.CreateCancel(content, AcceptText, OnAccepted, title, IsLeftPrimary, owner));

        /// <summary>
        /// Passing null for title and owner binds to the object overload below, so the text becomes
        /// the dialog content.
        /// </summary>
        public Task ShowOkAsync(string text) => ShowOkAsync(text, null, null);
        /// <summary>
        /// Shows a single Close button through CreateOk, with the left side left empty.
        /// </summary>
        public Task ShowOkAsync(object content, string? title = null, Window? owner = null) => ShowAsync(DialogParameters.CreateOk(content, title, owner));
    }
}
