using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ELRIBEX.Components.Vibes
{
    /// <summary>
    /// A run of vibe items of the old feed (from First along Next, as linked when the batch is
    /// made), shown as one card-high scroller whose cards are stacked vertically. The batch keeps
    /// the item it was last scrolled to.
    /// </summary>
    public class Batch
    {
        /// <summary>The scroller of a batch, so the feed can find a batch among its panel's children.</summary>
        public class BatchScrollViewer : ScrollViewer
        {
            public Batch Batch { get; }

            public BatchScrollViewer(Batch batch)
            {
                Batch = batch;
                CanContentScroll = false;
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                Focusable = false;
            }
        }

        private BatchScrollViewer _scroller;
        private StackPanel _panel;
        private VibeScrollItem _current;

        public VibeScrollItem First { get; }
        public VibeScrollItem Last { get; private set; }
        public Batch Previous { get; set; }
        public Batch Next { get; set; }

        public Batch(VibeScrollItem first)
        {
            First = first;
            _current = first;
            for (var item = first; item != null; item = item.Next)
            {
                item.ParentBatch = this;
                Last = item;
            }
        }

        public IEnumerable<VibeScrollItem> Items
        {
            get
            {
                for (var item = First; item != null; item = item.Next)
                {
                    yield return item;
                    if (item == Last) yield break;
                }
            }
        }

        /// <summary>The batch's scroller filled with its cards; detach takes it out of its current panel first.</summary>
        public UIElement GetScrollerElement(bool detach)
        {
            if (_scroller == null)
            {
                _panel = new StackPanel { Orientation = Orientation.Vertical };
                _scroller = new BatchScrollViewer(this) { Content = _panel };
                // one card high: the height of the feed's scroller
                _scroller.SetBinding(FrameworkElement.HeightProperty, new Binding
                {
                    Source = VibeScroller.Instance,
                    Path = new PropertyPath(nameof(FrameworkElement.ActualHeight)),
                    Mode = BindingMode.OneWay
                });
            }
            if (detach && _scroller.Parent is Panel parent)
                parent.Children.Remove(_scroller);

            _panel.Children.Clear();
            foreach (var item in Items)
                _panel.Children.Add(item.GetUIItem(true));
            return _scroller;
        }

        private double OffsetOf(VibeScrollItem target)
        {
            double offset = 0;
            foreach (var item in Items)
            {
                if (item == target) return offset;
                offset += item.GetUIItem(false).ActualHeight;
            }
            return 0;
        }

        public void ScrollToCurrent() => ScrollToCurrent(_current);

        public void ScrollToCurrent(VibeScrollItem item)
        {
            if (item?.ParentBatch != this) return;
            _current = item;
            _scroller?.ScrollToVerticalOffset(OffsetOf(item));
        }

        public Task ScrollToAsync(VibeScrollItem item)
        {
            if (item?.ParentBatch != this) return Task.CompletedTask;
            _current = item;
            return _scroller == null ? Task.CompletedTask : VibeScroller.ScrollToAnimAsync(_scroller, OffsetOf(item));
        }

        /// <summary>Drops the cards and the scroller; they are built again when shown.</summary>
        public void Unload()
        {
            foreach (var item in Items)
                item.UnloadUIItem();
            _panel?.Children.Clear();
            if (_scroller?.Parent is Panel parent)
                parent.Children.Remove(_scroller);
            _scroller = null;
            _panel = null;
        }
    }
}
