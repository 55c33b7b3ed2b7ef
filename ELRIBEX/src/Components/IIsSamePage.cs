/*
 * Lets a page answer whether a given content object counts as the same page.
 */
namespace ELRIBEX.Components
{
    public interface IIsSamePage
    {
        bool IsSamePage(object content);
    }
}
