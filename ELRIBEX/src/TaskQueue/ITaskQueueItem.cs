/*
 * Implementers must supply GetTask as a static member, as the interface declares it static
 * abstract.
 */
using System.Threading.Tasks;

namespace TaskQueue
{
    public interface ITaskQueueItem
    {
        public static abstract Task GetTask();
    }
}
