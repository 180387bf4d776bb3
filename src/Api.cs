using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
namespace SyteNor;

/// <summary>
/// The program's web API: the server list with its mods, and a live query of one server.
/// </summary>
public static class Api
{
    /// <summary>
    /// SYTENOR_API points a run at another address, such as the stand-in on this machine.
    /// </summary>
    public static string Base =>
        (System.Environment.GetEnvironmentVariable("SYTENOR_API") is { Length: > 0 } b ? b : "https://launcher.example/api").TrimEnd('/');

    internal static readonly HttpClient Http = new();

    class ListDoc
    {
        [JsonPropertyName("servers")]    public List<ServerInfo> Servers { get; set; } = new();
        [JsonPropertyName("mods")]       public List<ModInfo> Mods { get; set; } = new();
        [JsonPropertyName("serverMods")] public Dictionary<string, List<string>> ServerMods { get; set; } = new();
    }

    class LiveDoc
    {
        [JsonPropertyName("server")] public ServerInfo? Server { get; set; }
        [JsonPropertyName("mods")]   public List<ModRef> Mods { get; set; } = new();
    }

    /// <summary>
    /// Every server, with its ModIds filled from serverMods, and the mods keyed by id. Throws on
    /// failure.
    /// </summary>
    public static async Task<(List<ServerInfo>, Dictionary<string, ModInfo>)> LoadAll()
    {
        var doc = await Http.GetFromJsonAsync<ListDoc>(Base + "/servers") ?? throw new InvalidDataException("Lista vazia.");
        foreach (var s in doc.Servers)
            s.ModIds = doc.ServerMods.TryGetValue(s.Id.ToString(), out var ids) ? ids : new();
        var mods = new Dictionary<string, ModInfo>();
        foreach (var m in doc.Mods) mods[m.Id] = m;
        return (doc.Servers, mods);
    }

    /// <summary>
    /// The server as it answers now, with its mods; null when it didn't answer or the query failed.
    /// </summary>
    public static async Task<(ServerInfo, List<ModRef>)?> Live(string ip, int qport)
    {
        try
        {
            using var resp = await Http.GetAsync(Base + "/live?ip=" + WebUtility.UrlEncode(ip) + "&port=" + qport);
            if (!resp.IsSuccessStatusCode) return null;
            var doc = await resp.Content.ReadFromJsonAsync<LiveDoc>();
            if (doc?.Server == null) return null;
            doc.Server.ModIds = doc.Mods.Select(m => m.Id).ToList();
            return (doc.Server, doc.Mods);
        }
        catch { return null; }
    }

    /// <summary>
    /// A server that is not in the list, by its address; the port is taken as the query port.
    /// </summary>
    public static Task<(ServerInfo, List<ModRef>)?> Find(string ip, int port) => Live(ip, port);
}
