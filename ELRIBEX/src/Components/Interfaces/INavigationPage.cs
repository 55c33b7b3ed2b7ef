/*
 * Exposes one bool query, CanNavigateAway, for an implementing page.
 */
namespace ELRIBEX.Components.Interfaces
{
    public interface INavigationPage
    {
        bool CanNavigateAway();
    }
}
