/*
 * Shows the announcement with the "crown" resource icon drawn as an outline only. Its fill is
 * transparent and its path is stroked 8 units thick in the theme's secondary text brush, or in
 * gray when that brush cannot be found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ELRIBEX.Views.CustomControls.Icons;
using Wpf.Ui;
using Wpf.Ui.Controls;
namespace ELRIBEX.Views.CustomControls.SupporterControls
{
    public class FeaturePremiumOnly1 : PathIconAnouncement
    {
        public FeaturePremiumOnly1() : base("crown")
        {
            var r = this.Icon as ResourceIcon;
            r.Foreground = Brushes.Transparent;
            r.Path.Stroke = Application.Current.TryFindResource("TextFillColorSecondaryBrush") as Brush ?? Brushes.Gray;
            r.Path.StrokeThickness = 8;

            this.IconWidth = 150;

            this.MinWidth = 400;

            this.ControlIcon.Margin = new Thickness(0, 0, 0, 12);
        }
    }
}
