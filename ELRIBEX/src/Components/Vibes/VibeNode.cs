/*
 * Keeps one song context as a node of a doubly linked list and makes its visual once, on the UI
 * thread. GetUI builds the VibeUI on first use and binds its Height to the scroller page's
 * ActualHeight. Later calls can take the element out of its panel so it can be added again.
 * ReleaseUI drops the cached element, so the next call builds a new one.
 */
using System.Diagnostics;
using System.Windows;

namespace ELRIBEX.Components.Vibes;

public partial class VibezScrollerNew
{
    [DebuggerDisplay("{Context?.Music?.Title}")]
    private sealed class VibeNode(MusicDataContext context)
    {
        VibeUI? _ui;
        public MusicDataContext Context { get; } = context;
        public VibeNode? Previous { get; set; }
        public VibeNode? Next { get; set; }
        /// <summary>
        /// Set at creation to the list count before adding, so the first node is 0.
        /// </summary>
        public int Index { get; set; }

        public VibeUI GetUI(bool detach = true)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
                return Application.Current.Dispatcher.Invoke(() => GetUI(detach));

            if (_ui == null)
            {
                _ui = new VibeUI(Context.Music?.Id);

                System.Windows.Data.BindingOperations.SetBinding(_ui,
                    System.Windows.FrameworkElement.HeightProperty,
                    new System.Windows.Data.Binding(nameof(System.Windows.FrameworkElement.ActualHeight))
                    {
                        Source = VibezScrollerNew.Instance,
                        Mode = System.Windows.Data.BindingMode.OneWay
                    });
            }
            else if (detach)
            {
                // A WPF element can have only one parent panel, so it is removed here before a
                // caller adds it to a rebuilt panel.
                if (_ui.Parent is System.Windows.Controls.Panel parent)
                    parent.Children.Remove(_ui);
            }

            return _ui;
        }

        public void ReleaseUI()
        {
            _ui = null;
        }
    }
}
