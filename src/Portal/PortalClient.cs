/*
 * Client for a player_api.php JSON portal. Every request carries the username and password in its
 * query string and is parsed as JSON. If the reply holds a user_info object with auth "0", the
 * request raises UnauthorizedAccessException. Results are mapped into ListEntry, GuideItem and
 * UserInfo values. The Entry factory leaves Url empty for categories and series, which tells the
 * player page to drill down instead of playing.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace belreren.Portal;

public enum EntryKind { Category, Live, Movie, Series, Episode, File }

public class ListEntry
{
    public string Name { get; set; } = "";
    public string Logo { get; set; } = "";
    public string Id { get; set; } = "";
    public EntryKind Kind { get; set; }
    public string Url { get; set; } = "";
}

public record GuideItem(DateTime Start, DateTime End, string Title);

public record UserInfo(string UserName, string Status, DateTime? ExpiryDate, string MaxConnections);

public class PortalClient(string server, string userName, string password)
{
    private static readonly HttpClient Http = new();

    public async Task<UserInfo> GetUserInfoAsync()
    {
        // An empty query returns the account object, which has a user_info property.
        var u = (await GetAsync("")).GetProperty("user_info");
        return new UserInfo(Text(u, "username"), Text(u, "status"),
            long.TryParse(Text(u, "exp_date"), out var s) ? DateTimeOffset.FromUnixTimeSeconds(s).LocalDateTime : null, Text(u, "max_connections"));
    }

    public async Task<List<ListEntry>> GetCategoriesAsync(string tab) =>
        (await GetAsync($"&action=get_{tab}_categories")).EnumerateArray().Select(Entry(EntryKind.Category, "category_name", "category_id")).ToList();

    /// <summary>
    /// For "vod" the action is get_vod_streams, for "live" it is get_live_streams, and for "series"
    /// it is plain get_series. Series rows get no Url.
    /// </summary>
    public async Task<List<ListEntry>> GetStreamsAsync(string tab, string categoryId) =>
        (await GetAsync($"&action=get_{tab}{(tab == "series" ? "" : "_streams")}&category_id={categoryId}")).EnumerateArray().Select(tab == "series"
            ? Entry(EntryKind.Series, "name", "series_id", "cover")
            : Entry(tab == "live" ? EntryKind.Live : EntryKind.Movie, "name", "stream_id", "stream_icon", tab == "live" ? "live" : "movie")).ToList();

    /// <summary>
    /// Episodes are grouped under season keys that are sorted as numbers, so "10" comes after "2".
    /// The groups are flattened into one list.
    /// </summary>
    public async Task<List<ListEntry>> GetEpisodesAsync(string seriesId) =>
        (await GetAsync("&action=get_series_info&series_id=" + seriesId)).GetProperty("episodes").EnumerateObject().OrderBy(s => int.Parse(s.Name))
            .SelectMany(s => s.Value.EnumerateArray()).Select(Entry(EntryKind.Episode, "title", "id", "", "series")).ToList();

    /// <summary>
    /// The space between date and time is replaced with "T" before parsing. Titles arrive
    /// Base64-encoded and are decoded as UTF-8.
    /// </summary>
    public async Task<List<GuideItem>> GetShortEpgAsync(string streamId) =>
        (await GetAsync("&action=get_short_epg&stream_id=" + streamId)).GetProperty("epg_listings").EnumerateArray().Select(g => new GuideItem(
            DateTime.Parse(Text(g, "start").Replace(' ', 'T')), DateTime.Parse(Text(g, "end").Replace(' ', 'T')),
            Encoding.UTF8.GetString(Convert.FromBase64String(Text(g, "title"))))).ToList();

    private async Task<JsonElement> GetAsync(string query)
    {
        var root = JsonDocument.Parse(await Http.GetStringAsync(
            $"{server.TrimEnd('/')}/player_api.php?username={Uri.EscapeDataString(userName)}&password={Uri.EscapeDataString(password)}{query}")).RootElement;
        // Only object roots are checked for refusal; array replies pass through unchanged.
        return root.ValueKind == JsonValueKind.Object && root.TryGetProperty("user_info", out var u) && Text(u, "auth") == "0"
            ? throw new UnauthorizedAccessException() : root;
    }

    /// <summary>
    /// An empty path gives an empty Url, marking a non-playable row. Path "live" with id 42 gives
    /// "{server}/live/{user}/{pass}/42.ts". Other paths use container_extension instead of "ts".
    /// </summary>
    private Func<JsonElement, ListEntry> Entry(EntryKind kind, string name, string id, string logo = "", string path = "") => e => new()
    {
        Name = Text(e, name), Logo = Text(e, logo), Id = Text(e, id), Kind = kind,
        Url = path == "" ? "" : $"{server.TrimEnd('/')}/{path}/{userName}/{password}/{Text(e, id)}.{(path == "live" ? "ts" : Text(e, "container_extension"))}"
    };

    /// <summary>
    /// A missing property gives an empty string. A number property gives its raw JSON text.
    /// </summary>
    private static string Text(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.ToString() : "";
}
