using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    /// <summary>
    /// A paged source: GetItems returns up to take items after the first skip ones. A page shorter
    /// than take means the source is exhausted; reading a page again gives the same items.
    /// </summary>
    public interface IBatchedLoader<T>
    {
        Task<IEnumerable<T>> GetItems(int skip, int take, CancellationToken token = default);
    }
}
