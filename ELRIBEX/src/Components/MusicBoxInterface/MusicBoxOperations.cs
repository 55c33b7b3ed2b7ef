using JadShazamAPI.Components.New;
using System.Collections.Generic;
using System.Linq;

namespace ELRIBEX.Components.MusicBoxInterface;

/// <summary>
/// Stateless set helpers for collections of <see cref="IMusicBox"/> and its implementations.
/// </summary>
public static class MusicBoxOperations
{
    /// <summary>
    /// Returns the first box whose <see cref="INewMusicBox.MatchesId(JadShazamAPI.Components.New.NewMusic)"/> considers
    /// <paramref name="musicId"/> a duplicate, or <c>null</c> if none match or <paramref name="musicId"/> is empty.
    /// </summary>
    public static IMusicBox? FindById(IEnumerable<IMusicBox> musicBoxes, string musicId)
    {
        if (string.IsNullOrEmpty(musicId))
            return null;

        // Every box must also implement INewMusicBox; any other IMusicBox makes the cast throw.
        return musicBoxes.FirstOrDefault(box => ((INewMusicBox)box).MatchesId(musicId));
    }

    /// <summary>
    /// Returns the first box whose <see cref="INewMusicBox.MatchesId(JadShazamAPI.Components.New.NewMusic)"/> matches
    /// <paramref name="music"/>, or <c>null</c> when there's no match.
    /// </summary>
    public static IMusicBox? FindByMusic(IEnumerable<IMusicBox> musicBoxes, NewMusic? music)
    {
        if (music == null)
            return null;

        // Same cast requirement as FindById.
        return musicBoxes.FirstOrDefault(box => ((INewMusicBox)box).MatchesId(music));
    }

    /// <summary>Projects each box to its <see cref="IMusicBox.CurrentMusic"/>, skipping nulls.</summary>
    public static IEnumerable<NewMusic> GetMusics(IEnumerable<IMusicBox> musicBoxes)
        => musicBoxes.Select(box => box.CurrentMusic).Where(music => music != null)!;

    /// <summary>
    /// Same projection for data contexts, skipping those with no Music.
    /// </summary>
    public static IEnumerable<NewMusic> GetMusics(IEnumerable<MusicDataContext> musicBoxes)
        => musicBoxes.Select(box => box.Music).Where(music => music != null)!;

    /// <summary>Tells every box in <paramref name="musicBoxes"/> to recolour itself.</summary>
    public static void UpdateAllColors(IEnumerable<IMusicBox> musicBoxes)
    {
        foreach (var box in musicBoxes)
            box.UpdateColors();
    }

    /// <summary>Queues an image re-fetch for every box in <paramref name="musicBoxes"/>.</summary>
    public static void RefreshAllImages(IEnumerable<IMusicBox> musicBoxes)
    {
        foreach (var box in musicBoxes)
            box.RefreshImage();
    }

    /// <summary>
    /// Toggles <see cref="IMusicBox.AllowDeleteButton"/> for every box in the collection so delete buttons
    /// start or stop being shown without restarting the app.
    /// </summary>
    public static void SetDeleteButtonVisibility(IEnumerable<IMusicBox> musicBoxes, bool allowDelete)
    {
        foreach (var box in musicBoxes)
            box.AllowDeleteButton = allowDelete;
    }

    /// <summary>
    /// Removes the box identified by <paramref name="musicId"/> (see <see cref="INewMusicBox.MatchesId"/>).
    /// Returns <c>true</c> if a box was removed, <c>false</c> if none matched or no box had the requested ID.
    /// </summary>
    public static bool RemoveById(ICollection<IMusicBox> musicBoxes, string musicId)
    {
        if (string.IsNullOrEmpty(musicId))
            return false;

        // Only the first match is removed, so duplicates that share the ID stay in the collection.
        var match = FindById(musicBoxes, musicId);
        return match != null && musicBoxes.Remove(match);
    }
}
