/*
 * Three layout states; Wide is zero and thus the default value.
 */
namespace ELRIBEX.Components.Bindings
{
    public enum LayoutState
    {
        Wide,
        Medium,
        Narrow
    }
}
