/*
 * Runs the real PortalClient against an in-process PortalServer, which reads portal.json and media
 * files from the test's base directory. xUnit builds a new instance for each test, so each test
 * starts its own server on a fresh loopback port and disposes it afterwards.
 */
using System.Net;
using System.Net.Sockets;
using belreren.Portal;
using PortalStandIn;
using Xunit;

namespace belreren.Tests;

public sealed class PortalTests : IDisposable
{
    private readonly PortalServer _server;
    private readonly string _url;

    public PortalTests()
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped so that
        // PortalServer can then listen on that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = new PortalServer(port, AppContext.BaseDirectory);
        _url = $"http://127.0.0.1:{port}/";
    }

    private PortalClient Client => new(_url, "demo", "secret");

    public void Dispose() => _server.Dispose();

    private string Show(IEnumerable<ListEntry> list) => string.Join("; ", list.Select(e => $"{e.Kind} {e.Id} {e.Name}{e.Url.Replace(_url, " /")}"));

    /// <summary>
    /// Task.WhenAll keeps the order of its input tasks, so live categories come first, then vod,
    /// then series.
    /// </summary>
    [Fact]
    public async Task Categories() => Assert.Equal(
        "Category 1 News; Category 2 Sports; Category 3 Action; Category 4 Comedy; Category 5 Drama; Category 6 Kids",
        Show((await Task.WhenAll(new[] { "live", "vod", "series" }.Select(Client.GetCategoriesAsync))).SelectMany(c => c)));

    [Fact]
    public async Task Streams() => Assert.Equal(
        "Movie 201 Heat /movie/demo/secret/201.mkv; Movie 202 Ronin /movie/demo/secret/202.mp4", Show(await Client.GetStreamsAsync("vod", "3")));

    [Fact]
    public async Task Episodes() => Assert.Equal(
        "Episode 401 Arrival /series/demo/secret/401.mp4; Episode 402 Return /series/demo/secret/402.mkv", Show(await Client.GetEpisodesAsync("301")));

    [Fact]
    public async Task Guide() => Assert.Equal("08:00-09:00 Headlines; 09:00-10:30 Café Talk",
        string.Join("; ", (await Client.GetShortEpgAsync("101")).Select(g => $"{g.Start:HH:mm}-{g.End:HH:mm} {g.Title}")));

    [Fact]
    public async Task Account() => Assert.Equal(
        new UserInfo("demo", "Active", DateTimeOffset.FromUnixTimeSeconds(1893456000).LocalDateTime, "1"), await Client.GetUserInfoAsync());

    [Fact]
    public Task WrongPassword() => Assert.ThrowsAsync<UnauthorizedAccessException>(() => new PortalClient(_url, "demo", "wrong").GetUserInfoAsync());
}
