// STAND-IN: replaces the program's web API (https://launcher.example/api), which can't be had here.
// A small HTTP server on 127.0.0.1 that serves from a data folder:
//   /servers        servers.json as it is
//   /live?ip=&port= the server with that ip and query or game port, with its mods' ids and names; 404 when absent
//   /version        version.json when the folder has one, else 404
//   /files/<name>   a file of the folder, for the update's download
// Usage: dotnet run --project stubs/LauncherApi -- <port> <data folder>
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

if (args.Length < 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("uso: LauncherApi <porta> <pasta de dados>");
    return 2;
}
var data = Path.GetFullPath(args[1]);
var http = new HttpListener();
http.Prefixes.Add("http://127.0.0.1:" + port + "/");
http.Start();
Console.WriteLine("LauncherApi em http://127.0.0.1:" + port + "/ com os dados de " + data);

while (true)
{
    var ctx = await http.GetContextAsync();
    try { Handle(ctx); }
    catch (Exception ex) { ctx.Response.StatusCode = 500; Console.Error.WriteLine(ex.Message); }
    finally { ctx.Response.Close(); }
}

void Handle(HttpListenerContext ctx)
{
    var path = ctx.Request.Url!.AbsolutePath.TrimEnd('/');
    var q = ctx.Request.QueryString;
    byte[]? body = path switch
    {
        "/servers" => File.ReadAllBytes(Path.Combine(data, "servers.json")),
        "/version" => Read("version.json"),
        "/live" => int.TryParse(q["port"], out var p) ? Live(q["ip"] ?? "", p) : null,
        _ when path.StartsWith("/files/") => Read(Path.GetFileName(Uri.UnescapeDataString(path["/files/".Length..]))),
        _ => null,
    };
    if (body == null) { ctx.Response.StatusCode = 404; return; }
    ctx.Response.ContentType = path.StartsWith("/files/") ? "application/octet-stream" : "application/json; charset=utf-8";
    ctx.Response.ContentLength64 = body.Length;
    ctx.Response.OutputStream.Write(body);
}

byte[]? Read(string name)
{
    var f = Path.Combine(data, name);
    return name.Length > 0 && File.Exists(f) ? File.ReadAllBytes(f) : null;
}

byte[]? Live(string ip, int port)
{
    var doc = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "servers.json")))!;
    var server = doc["servers"]!.AsArray().FirstOrDefault(s =>
        (string?)s!["ip"] == ip && ((int?)s["qport"] == port || (int?)s["gport"] == port));
    if (server == null) return null;
    var names = doc["mods"]?.AsArray().ToDictionary(m => (string)m!["id"]!, m => (string?)m!["name"]) ?? new();
    var ids = doc["serverMods"]?[server["id"]!.ToString()]?.AsArray().Select(i => (string)i!) ?? [];
    var mods = new JsonArray(ids.Select(id => (JsonNode)new JsonObject { ["id"] = id, ["name"] = names.GetValueOrDefault(id) ?? "Mod " + id }).ToArray());
    return Encoding.UTF8.GetBytes(new JsonObject { ["server"] = server.DeepClone(), ["mods"] = mods }.ToJsonString());
}
