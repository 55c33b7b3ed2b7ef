/*
 * Hosts one supplied element as the icon's single visual and logical child. It measures the
 * element in the space offered and stretches it over the whole final size.
 */
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.CustomControls.Icons
{
    /// <summary>
    /// An icon that shows any element, such as a Viewbox drawing, in the icon's place.
    /// </summary>
    public class ContentIcon : IconElement
    {
        public FrameworkElement Content { get; }

        public ContentIcon(FrameworkElement content)
        {
            Content = content;
            // Adding the content as both a visual and a logical child lets rendering and resource
            // lookups reach it. The child count and GetVisualChild overrides below must report it
            // to match.
            AddVisualChild(content);
            AddLogicalChild(content);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Content;

        protected override Size MeasureOverride(Size availableSize)
        {
            Content.Measure(availableSize);
            return Content.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Content.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
