/*
 * Lets the read-only VerticalOffset of a ScrollViewer be driven through an attached property, so a
 * binding or an animation can scroll it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.CustomControls.SyncedLyric
{
    public static class ScrollViewerBehavior
    {
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached(
                "VerticalOffset",
                typeof(double),
                typeof(ScrollViewerBehavior),
                new PropertyMetadata(0.0, OnVerticalOffsetChanged));

        public static double GetVerticalOffset(DependencyObject obj)
        {
            // On a ScrollViewer this returns the live scroll position rather than the stored
            // value, which can differ after the user scrolls.
            return obj is ScrollViewer sv ? sv.VerticalOffset : (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            if (obj is ScrollViewer sv)
            {
                sv.ScrollToVerticalOffset(value);
            }
            else
            {
                obj.SetValue(VerticalOffsetProperty, value);
            }
        }

        /// <summary>
        /// Values set through the property system, as animations and bindings set them, skip
        /// SetVerticalOffset and reach the ScrollViewer here.
        /// </summary>
        private static void OnVerticalOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is ScrollViewer sv)
            {
                double newValue = (double)e.NewValue;
                sv.ScrollToVerticalOffset(newValue);
            }
        }
    }
}
