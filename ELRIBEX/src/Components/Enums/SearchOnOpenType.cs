/*
 * Three choices; DontSearch is zero, so an unset value equals it.
 */
namespace ELRIBEX.Components.Enums
{
    public enum SearchOnOpenType
    {
        DontSearch,
        SearchDesktop,
        SearchMicrophone
    }
}
