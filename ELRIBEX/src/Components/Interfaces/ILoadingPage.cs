/*
 * A loading page contract with one parameterless Clear method.
 */
namespace ELRIBEX.Components.Interfaces
{
    public interface ILoadingPage
    {
        void Clear();
    }
}
