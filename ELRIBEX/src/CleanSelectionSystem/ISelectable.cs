/*
 * An ISelectableParent hands out the ISelectable holding its IsSelected flag.
 */
namespace CleanSelectionSystem
{
    public interface ISelectable
    {
        public bool IsSelected { get; set; }
    }

    public interface ISelectableParent
    {
        ISelectable GetSelectable();
    }
}
