using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
namespace SyteNor;

/// <summary>
/// The program's self-update: the web API names the newest version, and the update replaces the
/// single exe.
/// </summary>
public static class Updater
{
    /// <summary>
    /// What &lt;base&gt;/version answers.
    /// </summary>
    public class Info
    {
        [JsonPropertyName("version")] public string Version { get; set; } = "";
        [JsonPropertyName("notes")]   public string Notes { get; set; } = "";
        [JsonPropertyName("url")]     public string Url { get; set; } = "";
    }

    static Version Current => typeof(Updater).Assembly.GetName().Version ?? new Version(0, 0, 0);

    public static string CurrentText => Current.ToString(3);

    /// <summary>
    /// The newer version on offer, or null when there is none or the request failed.
    /// </summary>
    public static async Task<Info?> Check()
    {
        try
        {
            var info = await Api.Http.GetFromJsonAsync<Info>(Api.Base + "/version");
            return info != null && System.Version.TryParse(info.Version, out var v) && v > System.Version.Parse(CurrentText) ? info : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Downloads the new exe beside the running one (progress 0…1), puts it in the running one's
    /// place, starts it and shuts this process down. A failure throws.
    /// </summary>
    public static async Task Apply(Info info, Action<double> progress)
    {
        var exe = System.Environment.ProcessPath ?? throw new InvalidOperationException("Não sei onde o launcher está.");
        var fresh = exe + ".new";
        using (var resp = await Api.Http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead))
        {
            resp.EnsureSuccessStatusCode();
            long total = resp.Content.Headers.ContentLength ?? 0, got = 0;
            await using var src = await resp.Content.ReadAsStreamAsync();
            await using var dst = File.Create(fresh);
            var buf = new byte[81920];
            for (int n; (n = await src.ReadAsync(buf)) > 0;)
            {
                await dst.WriteAsync(buf.AsMemory(0, n));
                got += n;
                if (total > 0) progress((double)got / total);
            }
        }
        progress(1);
        // A running exe can be renamed but not overwritten.
        var old = exe + ".old";
        File.Delete(old);
        File.Move(exe, old);
        File.Move(fresh, exe);
        App.ReleaseSingleInstance();
        Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false })?.Dispose();
        System.Windows.Application.Current.Shutdown();
    }
}
