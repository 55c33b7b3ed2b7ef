/*
 * Checks four script helpers through their public calls: part-wise version ordering and version
 * text, passphrase encryption, and a keyed cache with expiry and shared pending loads. The cache
 * is reached only through static calls, so entries live across tests by key, and these keys must
 * not be reused elsewhere.
 */
using System.Security.Cryptography;
using System.Text;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.Scripts.UpdateSc;
using Xunit;
using Version = ELRIBEX.Components.Scripts.UpdateSc.Version;

namespace ELRIBEX.Tests;

public class ScriptsTests
{
    [Fact]
    public void VersionsCompareByParts()
    {
        // Parts compare as numbers, so 10 beats 9 where a plain string compare would rank "1.9.9"
        // higher; the leading "v" is accepted.
        var v1_10 = new Version("1.10.0", VersionStage.Release);
        var v1_9_9 = new Version("v1.9.9", VersionStage.Release);
        Assert.True(v1_10.IsNewer(v1_9_9));
        Assert.False(v1_9_9.IsNewer(v1_10));
        // GetLatest returns a nullable value, and the Release stage adds no suffix to the text.
        Assert.Equal("1.10.0", new VersionList { v1_9_9, v1_10 }.GetLatest().Value.GetVersionText());
    }

    [Fact]
    public void StageBreaksTiesAndCustomIsAlwaysNewer()
    {
        var release = new Version("2.0", VersionStage.Release);
        var beta = new Version("2.0", VersionStage.Beta);
        // With equal numbers the stage decides: Release outranks Beta.
        Assert.True(release.IsNewer(beta));
        Assert.False(beta.IsNewer(release));
        // Custom wins even with a lower number, here 0.1 against 2.0.
        Assert.True(new Version("0.1", VersionStage.Custom).IsNewer(release));
        Assert.Equal("2.0 Beta", beta.GetVersionText());
        // Spaces and dots both become underscores in the no-space form.
        Assert.Equal("2_0_Beta", beta.GetVersionTextNoSpace());
    }

    [Fact]
    public void EncryptionRoundTripsAndRejectsAWrongKey()
    {
        byte[] data = Encoding.UTF8.GetBytes("history");
        byte[] secret = Encryption.EncryptData(data, "key");
        Assert.Equal(data, Encryption.DecryptData(secret, "key"));
        // A wrong passphrase throws instead of returning altered bytes.
        Assert.Throws<CryptographicException>(() => Encryption.DecryptData(secret, "other"));
    }

    [Fact]
    public async Task CacherComputesOnceAndExpires()
    {
        int calls = 0;
        // The counter shows which loader run produced a value: "v1" is the first run, "v2" the
        // second.
        Func<Task<string>> load = () => Task.FromResult("v" + ++calls);
        Assert.Equal("v1", await Cacher.Cached("fixed-key", load, CachePolicy.Fixed(TimeSpan.FromMilliseconds(100))));
        // Within the 100 ms lifetime the loader is not run again.
        Assert.Equal("v1", await Cacher.Cached("fixed-key", load, CachePolicy.Fixed(TimeSpan.FromMilliseconds(100))));
        // 150 ms is past the 100 ms fixed lifetime.
        await Task.Delay(150);
        Assert.False(Cacher.TryGetCached<string>("fixed-key", out _));
        Assert.Equal("v2", await Cacher.Cached("fixed-key", load, CachePolicy.Fixed(TimeSpan.FromMilliseconds(100))));

        // A first caller that gets null leaves the key to the caller waiting on it, whose value is kept.
        var gate = new TaskCompletionSource<string>();
        // This load stays pending on the gate while the second call with the same key, which gives
        // no policy, starts.
        var first = Cacher.Cached("shared-key", () => gate.Task);
        var second = Cacher.Cached("shared-key", () => Task.FromResult("v"));
        gate.SetResult(null);
        Assert.Null(await first);
        Assert.Equal("v", await second);
        Assert.True(Cacher.TryGetCached<string>("shared-key", out _));
    }
}
