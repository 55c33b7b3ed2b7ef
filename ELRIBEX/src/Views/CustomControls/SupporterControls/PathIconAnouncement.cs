/*
 * Adds an IconWidth property to the InfoWithIcon announcement, and each constructor passes its
 * argument straight to the base.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.CustomControls.SupporterControls;

public class PathIconAnouncement : InfoWithIcon
{
    public PathIconAnouncement()
    {
    }

    public PathIconAnouncement(string iconResourceName) : base(iconResourceName)
    {
    }

    public PathIconAnouncement(FrameworkElement element) : base(element)
    {
    }

    public double IconWidth
    {
        get => ControlIcon.Width;
        set
        {
            ContentPresenter? iconPresenter = ControlIcon;
            // When there is no icon presenter, the width is dropped rather than kept for later.
            if (iconPresenter is not null)
            {
                iconPresenter.Width = value;
            }
        }
    }
}
