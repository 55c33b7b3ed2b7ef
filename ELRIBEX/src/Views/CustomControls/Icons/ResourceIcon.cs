/*
 * Resolves a resource key to a Path geometry and hosts that Path as the icon's only visual child.
 * UpdateGeometry runs when IconResourceName changes and again on Loaded, because a key set before
 * the icon joins the tree may resolve only afterwards. The lookup tries the icon's own resource
 * scope first, then the application's. Measuring ignores the geometry's natural size and always
 * reports a square of IconSize.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.CustomControls.Icons
{
    /// <summary>
    /// An icon drawn from a named resource: a Geometry, or path markup text, filled with the
    /// icon's Foreground and scaled into IconSize. An unknown name draws nothing.
    /// </summary>
    public class ResourceIcon : IconElement
    {
        public static readonly DependencyProperty IconResourceNameProperty = DependencyProperty.Register(
            nameof(IconResourceName), typeof(string), typeof(ResourceIcon),
            new PropertyMetadata(null, (d, _) => ((ResourceIcon)d).UpdateGeometry()));

        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register(
            nameof(IconSize), typeof(double), typeof(ResourceIcon),
            new FrameworkPropertyMetadata(16.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Path Path { get; } = new() { Stretch = Stretch.Uniform };

        public ResourceIcon()
        {
            // The fill follows this icon's Foreground, so a foreground change recolours the
            // drawing without rebuilding it.
            Path.SetBinding(Shape.FillProperty, new Binding(nameof(Foreground)) { Source = this });
            AddVisualChild(Path);
            Loaded += (_, _) => UpdateGeometry();
        }

        public ResourceIcon(string iconResourceName) : this()
        {
            IconResourceName = iconResourceName;
        }

        public string? IconResourceName
        {
            get => (string?)GetValue(IconResourceNameProperty);
            set => SetValue(IconResourceNameProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        private void UpdateGeometry()
        {
            var name = IconResourceName;
            // A null or empty name skips the lookup and clears the drawing.
            object? resource = string.IsNullOrEmpty(name) ? null : TryFindResource(name) ?? Application.Current?.TryFindResource(name);
            Path.Data = resource switch
            {
                Geometry g => g,
                string markup => TryParse(markup),
                _ => null,
            };
        }

        private static Geometry? TryParse(string markup)
        {
            // Text that is not valid path markup gives null, so the icon draws nothing instead of
            // throwing from the property callback.
            try { return Geometry.Parse(markup); }
            catch (System.FormatException) { return null; }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Path;

        protected override Size MeasureOverride(Size availableSize)
        {
            // With IconSize 24 the Path is measured in 24 by 24 and 24 by 24 is requested,
            // whatever space is offered; Stretch.Uniform fits the geometry inside.
            var size = new Size(IconSize, IconSize);
            Path.Measure(size);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Path.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
