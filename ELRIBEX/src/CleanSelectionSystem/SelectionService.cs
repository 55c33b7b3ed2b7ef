using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CleanSelectionSystem
{
    /// <summary>
    /// Selection over the items of one ItemsControl. The selection mode starts with the first
    /// selected item and ends when none is left; each change raises SelectionChanged.
    /// </summary>
    public class SelectionService
    {
        public delegate void SelectionChangedEventHandler(ItemsControl itemsControl, bool isInSelection, int selectedCount);

        private readonly ItemsControl itemsControl;
        private bool forcedSelectionMode;

        public event SelectionChangedEventHandler? SelectionChanged;

        public SelectionService(ItemsControl itemsControl)
        {
            this.itemsControl = itemsControl;
        }

        /// <summary>The selectable items: the ItemsControl's items themselves, or what their parents expose.</summary>
        public IEnumerable<ISelectable> Items =>
            itemsControl.Items.Cast<object>()
                .Select(i => i as ISelectable ?? (i as ISelectableParent)?.GetSelectable())
                .Where(i => i != null)!;

        public List<ISelectable> SelectedItems => Items.Where(i => i.IsSelected).ToList();

        public int SelectedCount => Items.Count(i => i.IsSelected);

        public bool IsInSelection => forcedSelectionMode || SelectedCount > 0;

        /// <summary>Enters the selection mode with nothing selected yet (false leaves it when nothing is selected).</summary>
        public void SetSelectionMode(bool on)
        {
            forcedSelectionMode = on;
            Raise();
        }

        public void Toggle(ISelectable item)
        {
            if (item == null) return;
            item.IsSelected = !item.IsSelected;
            Raise();
        }

        public void Select(ISelectable item, bool selected)
        {
            if (item == null || item.IsSelected == selected) return;
            item.IsSelected = selected;
            Raise();
        }

        public void SelectAll() => SetAll(true);

        /// <summary>Unselects every item and leaves the selection mode.</summary>
        public void ClearSelection()
        {
            forcedSelectionMode = false;
            SetAll(false);
        }

        private void SetAll(bool selected)
        {
            foreach (var item in Items)
                item.IsSelected = selected;
            Raise();
        }

        public void Raise() => SelectionChanged?.Invoke(itemsControl, IsInSelection, SelectedCount);
    }
}
