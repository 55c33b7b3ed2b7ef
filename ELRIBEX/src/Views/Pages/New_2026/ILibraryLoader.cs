/*
 * LoadInitialAsync returns the initial playlist categories; page callbacks are added and removed
 * through the register pair, removal going by the same delegate instance.
 */
using ELRIBEX.New_2026.PlaylistSystem.Loaders;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELRIBEX.Views.Pages.New_2026
{
    public interface ILibraryLoader
    {
        Task<IEnumerable<PlaylistCategory>> LoadInitialAsync();

        void RegisterPageUpdate(Action<IEnumerable<PlaylistCategory>> onPageUpdate);
        void UnRegisterPageUpdate(Action<IEnumerable<PlaylistCategory>> onPageUpdate);
    }
}
