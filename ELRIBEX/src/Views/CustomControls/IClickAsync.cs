/*
 * An awaitable click: ClickAsync returns a Task for callers to await.
 */
using System.Threading.Tasks;

namespace ELRIBEX.Views.CustomControls
{
    public interface IClickAsync
    {
        Task ClickAsync();
    }
}
