using JadShazamAPI.Components.New;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Interfaces
{
    /// <summary>
    /// Ermöglicht eine Playlist anzuzeigen oder zu speichern. 
    /// Occurance: In PlaylistPage zusätzliches MenuItem zum manuell Erstellen einer Playlist in der Cloud.
    /// Occurance: In der Shazam-Favourites Page, einen Button für das Erstellen einer Playlist implementieren.
    /// </summary>
    public interface IPlaylistable
    {
        /// <summary>
        /// Tracks that can be turned into a playlist. PlaylistCreateable reports whether creation
        /// is currently possible, and the title and description getters provide its metadata.
        /// </summary>
        Task<IEnumerable<NewMusic>> GetMusicsForIPlaylistable();

        Task<bool> PlaylistCreateable();

        bool GetIsLoaded();
        bool GetIsCreatePlaylistEnabled();

        string GetPlaylistTitle();
        string GetPlaylistDescription();
    }
}
