/*
 * Each filter holds an integer; All is zero, so it is the default.
 */
namespace ELRIBEX.Views.Pages
{
    public enum TopTrackFilter
    {
        Today = 1,
        Week = 7,
        Month = 30,
        Year = 365,
        All = 0
    }
}
