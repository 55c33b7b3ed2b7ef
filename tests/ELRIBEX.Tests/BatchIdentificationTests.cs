using ELRIBEX.Views.Pages;
using JadShazamAPI;
using Xunit;
using static ELRIBEX.Views.Pages.BatchFileIdentification;

namespace ELRIBEX.Tests
{
    /// <summary>The batch identification rules (BatchFileIdentificationPage/Window) and its identification call on WAV files.</summary>
    [Collection("Services")]
    public class BatchIdentificationTests(ServicesFixture services)
    {
        [Fact]
        public void FileFilter_KeepsSupportedExtensionsOnce()
        {
            var added = FilterNewFiles(
                [@"C:\m\a.wav", @"C:\m\B.WAV", @"C:\m\notes.txt", @"C:\m\noext", @"C:\m\a.wav", @"C:\m\old.wav"],
                [@"C:\m\old.wav"], [".wav", "mp3"]);
            Assert.Equal([@"C:\m\a.wav", @"C:\m\B.WAV"], added);
            Assert.Empty(FilterNewFiles(["x.mp3"], [], ["wav"]));
        }

        [Fact]
        public void StatusCounts_RemovalAndProgress()
        {
            string[] statuses = [Pending, Processing, Success, Success, Failed, Error, Cancelled];
            Assert.Equal(new Counts(7, 1, 1, 2, 3), Count(statuses));
            Assert.Equal([Pending, Failed, Error], statuses.Where(IsQueued));

            // a run of 5 with 3 done: removing a pending, a processing and a found file
            Assert.Equal((3, 2), AfterRemoval(5, 3, [Pending, Processing, Success]));
            Assert.Equal((0, 0), AfterRemoval(1, 0, [Success, Failed]));

            Assert.Equal(37.5, Progress(3, 8));
            Assert.Equal(0, Progress(0, 0));
        }

        string Wav(int seed)
        {
            string path = Path.Combine(services.Folder, "batch", Guid.NewGuid() + ".wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ServicesFixture.WriteWav(path, ServicesFixture.Tones(seed, 20, 22050).Skip(5 * 22050).Take(8 * 22050).ToArray(), 22050, 1);
            return path;
        }

        [Fact]
        public async Task Identify_FindsTheSongOfEachFile_WithTheBatchOptions()
        {
            var options = SearchOptions("x.wav");
            Assert.Equal(AsyncBoolType.False, options.FillInformation);
            Assert.True(options.PreferNewMatcher);

            var results = await Task.WhenAll(new[] { 1, 2, 7 }.Select(seed => IdentifyAsync(Wav(seed), default)));
            Assert.Equal(["Song A", "Song B", null], results.Select(r => r.Success ? r.Track.Title : null));
            Assert.True(results[2].IsFailedToFindTheSong);
        }

        [Fact]
        public async Task Identify_StoppedOrUnreadable_IsNoSuccess()
        {
            var stopped = await IdentifyAsync(Wav(1), new CancellationToken(true));
            Assert.Equal(MusicFinderNew.ShazamError.Cancelled, stopped.Error);

            string broken = Path.Combine(services.Folder, "batch-broken.wav");
            File.WriteAllText(broken, "not audio");
            var unreadable = await IdentifyAsync(broken, default);
            Assert.False(unreadable.Success);
            Assert.Equal(MusicFinderNew.ShazamError.UnsupportedFile, unreadable.Error);
        }
    }
}
