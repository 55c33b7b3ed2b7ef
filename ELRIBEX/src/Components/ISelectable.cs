using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRIBEX.Components
{
    /// <summary>
    /// Notified when the selection state changes, together with an amount.
    /// </summary>
    public interface ISelectableBase
    {
        void OnStateChanged(SelectionState state, int amount);
    }
    public interface ISelectionPage : ISelectableBase
    {
        bool IsInSelection { get; set; }
    }

    public enum SelectionState
    {
        Idle,
        InSelection,
    }

    /// <summary>
    /// A control inside a selection page. IsSelectionState lets the page decide whether selection
    /// mode is active.
    /// </summary>
    public interface ISelectableControl : ISelectableBase
    {
        // 1) Sichtbarer/Logischer Selektions‑State (Checkbox, Hintergrund, etc.)
        bool IsSelected { get; set; }

        // 2) Wie entscheidet der Control, ob er „im Selektionsmodus“ ist?
        Func<bool> IsSelectionState { get; set; }

        // 3) Events, die wir brauchen (werden von der Page abonniert)
        public event EventHandler<MouseButtonEventArgs>? OnMouseDown;
        public event EventHandler<MouseEventArgs>? OnMouseOver;

        // 4) Internes Flag: damit wir OnIsSelectableChanged nicht mehrfach registrieren
        internal bool isHandlerRegistered { get; set; }
    }
}
