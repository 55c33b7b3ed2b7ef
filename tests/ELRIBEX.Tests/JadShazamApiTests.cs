using System.IO.Compression;
using JadShazamAPI;
using JadShazamAPI.Components;
using JadShazamAPI.Components.New;
using Newtonsoft.Json;
using Xunit;

namespace ELRIBEX.Tests;

public class JadShazamApiTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("jadhistory").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private History NewHistory() => new(
        new CompressedSaveFile(Path.Combine(dir, "history.gz"), Path.Combine(dir, "history.json")),
        new CompressedSaveFile(Path.Combine(dir, "liked.gz"), Path.Combine(dir, "liked.json")),
        new MusicSearch());

    private static NewMusic Song(string shazamId, string title) => new() { ShazamId = shazamId, Title = title, Artists = { Identifier.FromName("Artist " + shazamId) } };

    [Fact]
    public async Task HistoryIsSavedCompressedAndLoadedOnTheNextStart()
    {
        var history = NewHistory();
        history.MusicHistory.Add(Song("1", "One"));
        history.MusicHistory.Add(Song("2", "Two"));
        history.MusicHistory.Find("2").Colors = new SubColors { background = System.Drawing.Color.FromArgb(255, 1, 2, 3) };
        Assert.False(history.MusicHistory.AddIfNotExists(new NewMusic { ShazamId = "1" }));
        history.MusicHistory.Add(new NewMusic { ShazamId = "1", ISRC = "ISRC1" });
        await history.ChangeLikeState(history.MusicHistory.Find("2"), true);
        await history.MusicHistory.RemoveDuplicatesAsync();
        history.MusicHistory.Remove(new NewMusic { ShazamId = "2" });

        var bytes = File.ReadAllBytes(Path.Combine(dir, "history.gz"));
        Assert.Equal(new byte[] { 0x1f, 0x8b }, bytes[..2]);

        var loaded = NewHistory();
        var song = Assert.Single(loaded.MusicHistory.GetMusicList());
        Assert.Equal(("One", "ISRC1"), (song.Title, song.ISRC));
        var liked = Assert.Single(loaded.LikedHistory.GetMusicList());
        Assert.True(liked.IsLiked);
        Assert.Equal("Artist 2 - Two", liked.FullName);
        Assert.Equal(System.Drawing.Color.FromArgb(255, 1, 2, 3), liked.Colors.Background);
        Assert.False(loaded.MigrateFromOldMusic);
    }

    private class SubColors : MusicColors
    {
        public object UpdateColorsObject => this;
    }

    [Fact]
    public void OldPlainFileIsMigratedAndUnreadableFileKeptAside()
    {
        File.WriteAllText(Path.Combine(dir, "history.json"), JsonConvert.SerializeObject(new[] { Song("7", "Old") }));
        File.WriteAllText(Path.Combine(dir, "liked.gz"), "not gzip, not json");
        var history = NewHistory();
        Assert.True(history.MigrateFromOldMusic);
        Assert.Equal("Old", Assert.Single(history.MusicHistory.GetMusicList()).Title);
        Assert.Empty(history.LikedHistory.GetMusicList());
        Assert.True(File.Exists(Path.Combine(dir, "liked.gz.unreadable")));
        history.Save();
        Assert.False(NewHistory().MigrateFromOldMusic);
    }

    [Fact]
    public void SongsSharingOneIdMatchAndMerge()
    {
        var fromShazam = new NewMusic { ShazamId = "100", Title = "Song", Links = { Shazam = "https://www.shazam.com/track/100/song" } };
        var fromApple = new NewMusic { AppleId = "555", ShazamId = "101", ISRC = "US1", Album = Identifier.Create("9", "Album") };
        fromApple.Links.Set(Link.SongAppleMusic, "https://music.apple.com/us/album/x/9?i=555");
        Assert.False(fromShazam.MatchesId(fromApple));

        fromShazam.ISRC = "US1";
        Assert.True(fromShazam.MatchesId(fromApple));
        fromShazam.MergeToThis(fromApple);
        Assert.Equal(("101", "555", "Song", "Album"), (fromShazam.ShazamId, fromShazam.AppleId, fromShazam.Title, fromShazam.Album.Name));
        Assert.True(fromShazam.MatchesId("100"));
        Assert.True(fromShazam.Links.TryGet(Link.SongAppleMusic, out _));
        Assert.Equal("555", new NewMusic { Links = fromApple.Links }.GetAppleId());
    }

    [Fact]
    public void MissingValuesDependOnTolerence()
    {
        var song = new NewMusic { Title = "T", Artists = { Identifier.FromName("A") } };
        Assert.False(song.HasMissingValues(NewMusicExtensions.MissingValuesTolerence.Lenient));
        Assert.True(song.HasMissingValues());
        song.ShazamId = "1";
        song.ImageUrl = "img";
        song.PreviewAudio = "prev";
        Assert.False(song.HasMissingValues());
        Assert.True(song.HasMissingValues(NewMusicExtensions.MissingValuesTolerence.Strict));
        Assert.True(new NewMusic { Title = "T" }.HasMissingValues(NewMusicExtensions.MissingValuesTolerence.Lenient));
    }
}
