/*
 * One awaitable RemoveDuplicates operation, returning a Task without a result.
 */
using JadShazamAPI.Components.New;
using System.Threading.Tasks;

namespace ELRIBEX.Views.Pages.MusicListPage
{
    public interface IRemoveDuplicates
    {
        Task RemoveDuplicates();
    }
}
