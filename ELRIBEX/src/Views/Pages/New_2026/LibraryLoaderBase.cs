/*
 * Wraps a subclass's category loading so that each completed initial load is also broadcast to
 * registered page-update callbacks. Subclasses supply Inner_LoadInitialAsync. Callers use
 * LoadInitialAsync, which awaits it, raises the result on the event bus, then returns the same
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELRIBEX.Components.Scripts;
using ELRIBEX.New_2026.PlaylistSystem.Loaders;
using ELRIBEX.Components.Data.Playlist.New_2026;
using ELRIBEX.New_2026.MRA_Playlists;

namespace ELRIBEX.Views.Pages.New_2026
{
    public abstract class LibraryLoaderBase : ILibraryLoader
    {
        private EventBus<IEnumerable<PlaylistCategory>> eventBus { get; } = new();
        /// <summary>
        /// Calling this directly returns the categories without raising them on the event bus.
        /// </summary>
        public abstract Task<IEnumerable<PlaylistCategory>> Inner_LoadInitialAsync();
        public async Task<IEnumerable<PlaylistCategory>> LoadInitialAsync()
        {
            var result = await Inner_LoadInitialAsync();
            eventBus.Raise(result);
            return result;
        }
        private void RaiseEvent(IEnumerable<PlaylistCategory> playlistCategories)
        {
            eventBus.Raise(playlistCategories);
        }
        public void RegisterPageUpdate(Action<IEnumerable<PlaylistCategory>> onPageUpdate)
        {
            eventBus.Register(onPageUpdate);
        }
        public void UnRegisterPageUpdate(Action<IEnumerable<PlaylistCategory>> onPageUpdate)
        {
            eventBus.Unregister(onPageUpdate);
        }
    }
}
