/*
 * Replaces the share link format with the "mra.share" dynamic value lookup.
 */
using ELRIBEX.Components.Data;

namespace ELRIBEX.Views.Pages
{
    public partial class NewMusicDetails
    {
        static partial void GetShareFormat(ref string format) => format = DynamicValues.Instance.Get("mra.share", format);
    }
}
