/*
 * Wraps a track as a node in a doubly linked list with an index and owning batch, and lazily
 * builds one cached VibeUI card for it. The card is created on the UI thread, and its height is
 * bound one-way to VibeScroller.Instance's ActualHeight, so each card matches the scroller's
 * height.
 */
using JadShazamAPI.Components.New;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Application = System.Windows.Application;

namespace ELRIBEX.Components.Vibes;

[DebuggerDisplay("{Music}")]
public class VibeScrollItem
{
    private VibeUI _vibeUI;
    public int Index { get; set; } = -1;
    public VibeScrollItem(NewMusic music, VibeScrollItem previous = null, VibeScrollItem next = null)
    {
        Next = next;
        Previous = previous;
        Music = music;
    }
    public NewMusic Music { get; set; }
    public VibeScrollItem Previous { get; set; }
    public VibeScrollItem Next { get; set; }
    public Batch ParentBatch { get; set; }
    /// <summary>
    /// Re-enters itself through the dispatcher when called off the UI thread, because WPF elements
    /// may only be created and touched on their owning thread. The first call creates and returns
    /// the card. Later calls with detach true remove the cached card from its parent Panel, so the
    /// caller can add it to another panel; a card whose parent is not a Panel stays attached.
    /// </summary>
    public VibeUI GetUIItem(bool detach = true)
    {
        if (!Application.Current.Dispatcher.CheckAccess())
            return Application.Current.Dispatcher.Invoke(()=>GetUIItem(detach));
        if (_vibeUI is null)
        {
            _vibeUI = new VibeUI(Music?.Id);
            _vibeUI.SetBinding(VibeUI.HeightProperty, new Binding
            {
                Source = VibeScroller.Instance,
                Path = new PropertyPath(nameof(FrameworkElement.ActualHeight)),
                Mode = BindingMode.OneWay
            });
            return _vibeUI;
        }
        else if (detach is true)
        {
            if (_vibeUI.Parent is Panel panel)
            {
                panel.Children.Remove(_vibeUI);
            }
        }
        return _vibeUI;
    }
    /// <summary>
    /// Only drops the cached reference, so the next GetUIItem builds a new card; the old card is
    /// not removed from any panel here.
    /// </summary>
    internal void UnloadUIItem()
    {
        _vibeUI = null;
    }
}
