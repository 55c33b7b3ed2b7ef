/*
 * Two card styles; Primary is zero and thus the default value.
 */
using ELRIBEX.Views.CustomControls;

namespace ELRIBEX.Views.CustomControls
{
    public enum MainMenuCardStyle
    {
        Primary,
        Secondary
    }
}
