using System.Windows;
using System.Windows.Media;

namespace ELRIBEX.Components.Scripts
{
    public static class VisualTreeExtensions
    {
        /// <summary>Invalidates the element and every element below it in the visual tree, so all of them redraw.</summary>
        public static void InvalidateVisualRecursively(this UIElement element)
        {
            if (element == null) return;
            element.InvalidateVisual();
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
                if (VisualTreeHelper.GetChild(element, i) is UIElement child)
                    child.InvalidateVisualRecursively();
        }
    }
}
