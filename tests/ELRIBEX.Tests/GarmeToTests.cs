/*
 * Tests the DorrolixHttp request builder, DorrolixHttpClient, the Resolver retry helper and the
 * query-string extensions. The network tests each set up their own loopback endpoint: an
 * HttpListener that echoes what it received, a port that refuses connections, or a TcpListener
 * that accepts and never answers.
 */
using System.Net;
using System.Net.Sockets;
using GarmeTo;
using Xunit;

// The tests share process-wide state (history, service address), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELRIBEX.Tests;

public class GarmeToTests
{
    /// <summary>
    /// Binds port 0 so the OS picks an unused port, reads that port and releases it. The port is
    /// only likely to stay free until a test binds it.
    /// </summary>
    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public async Task GetSendsQueryParametersAndReadsTheBody()
    {
        int port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var serve = Task.Run(async () =>
        {
            var ctx = await listener.GetContextAsync();
            // Echoes the decoded q parameter and the Authorization header. The expected text
            // therefore shows that "a b&c" survives encoding and that WithBearerToken produces
            // "Bearer tok".
            var body = System.Text.Encoding.UTF8.GetBytes("q=" + ctx.Request.QueryString["q"] + ";auth=" + ctx.Request.Headers["Authorization"]);
            await ctx.Response.OutputStream.WriteAsync(body);
            ctx.Response.Close();
        });

        string text = await DorrolixHttp.GET($"http://127.0.0.1:{port}/search")
            .AddSearchParameter("q", "a b&c")
            .WithBearerToken("tok")
            .SendAndReadAsync();
        await serve;

        Assert.Equal("q=a b&c;auth=Bearer tok", text);
    }

    [Fact]
    public async Task FailedSendsNeverThrow()
    {
        using var client = new DorrolixHttpClient();
        var refused = await client.GET($"http://127.0.0.1:{FreePort()}/").SendAsync();
        Assert.False(refused.IsSuccessStatusCode);
        Assert.NotNull(refused.exception);
        Assert.False(refused.IsInternetError);

        // The .invalid top-level domain is reserved and never resolves. The name-lookup failure
        // counts as an internet error, unlike the refused connection above.
        var unknownHost = await client.GET("http://no-such-host.invalid/").SendAsync();
        Assert.True(unknownHost.IsInternetError);

        // A timeout holds for its own request, also on a client that has already sent one.
        using var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // The listener accepts the TCP connection, but nothing reads or replies, so only the
        // timeout of 300 given here can end the request.
        var timedOut = await client.GET($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/").WithTimeout(300).SendAsync();
        Assert.IsAssignableFrom<OperationCanceledException>(timedOut.exception);
    }

    [Fact]
    public async Task ResolverRetriesUntilTheActionSucceeds()
    {
        int calls = 0;
        await Resolver.ResolveAsync(() => Task.FromResult(++calls == 3), 0.01f, "test");
        Assert.Equal(3, calls);

        // A throwing action also waits the interval before the next try.
        calls = 0;
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Two throwing tries, each followed by a 0.1 wait, add up to about 200 ms before the third
        // try succeeds. The 150 ms bound leaves slack for timer resolution.
        await Resolver.ResolveAsync(() => ++calls == 3 ? Task.FromResult(true) : throw new HttpRequestException(), 0.1f, "test");
        Assert.True(watch.ElapsedMilliseconds >= 150);

        // A task handed in runs once, so the resolver ends when it has finished, even with false.
        await Resolver.ResolveBG(Task.FromResult(false), 0.01f).WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void QueryParametersAreAppendedAndRemoved()
    {
        string url = "http://x/y?a=1".AppendQueryParam(("b", "2 3"));
        Assert.Contains("b=2", url);
        Assert.Equal("http://x/y?a=1", url.RemoveQueryParam("b"));
    }
}
