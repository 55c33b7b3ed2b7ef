/*
 * Six optional capability interfaces, each extending IPlaylistExtension, so a playlist can be
 * type-tested for sharing, ownership, saving, editing, duplicate removal or deletion; the
 * Task<bool> members return a bool result, while RemoveDuplicates returns a plain Task.
 */
using System.Threading.Tasks;

namespace ELRIBEX.Components.Data.Playlist.New_2026
{
    public interface IShareable : IPlaylistExtension
    {
        Task<bool> ShareAsync(bool makePublic);
        bool IsShared { get; }
    }

    public interface IOwnable : IPlaylistExtension
    {
        bool IsOwner { get; }

        string OwnerName { get; }
    }

    public interface ISaveableBookmark : IPlaylistExtension
    {
        Task<bool> SaveAsync();
    }

    public interface IEditable : IPlaylistExtension
    {
        Task<bool> EditAsync(string newTitle, string newDescription);
    }

    public interface IMayHaveDuplicates : IPlaylistExtension
    {
        Task RemoveDuplicates();
    }

    public interface IDeleteable : IPlaylistExtension
    {
        Task<bool> DeleteAsync();
    }
}
