/*
 * Shows the announcement with the icon from the BuyMeACoffeeIcon Viewbox resource, placed in a
 * fixed 100 by 200 icon area with a small gap below it.
 */
using ELRIBEX.Views.CustomControls.Icons;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui;
namespace ELRIBEX.Views.CustomControls.SupporterControls
{
    public class BMACDialog : PathIconAnouncement
    {
        public BMACDialog()
        {
            var viewBox = (Viewbox)TryFindResource("BuyMeACoffeeIcon");
            // Fill stretches the Viewbox to the fixed size set below instead of keeping its own
            // aspect ratio.
            viewBox.Stretch = System.Windows.Media.Stretch.Fill;
            Icon = new ContentIcon(viewBox);
            this.ControlIcon.Width = 100;
            this.ControlIcon.Height = 200;

            this.ControlIcon.Margin = new Thickness(0,0,0,3);
        }
    }
}
