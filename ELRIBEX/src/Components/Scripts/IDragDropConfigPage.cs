/*
 * A page supplies its own DragManagerConfig through GetDragManagerConfig.
 */
namespace ELRIBEX.Components.Scripts
{
    public interface IDragDropConfigPage
    {
        DragManagerConfig GetDragManagerConfig();
    }
}
