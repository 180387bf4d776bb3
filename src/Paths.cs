using System.IO;
using System.Text.RegularExpressions;
namespace SyteNor;

/// <summary>
/// Finds the game folder and the Workshop folder of its Steam library; each method returns null
/// when there is nothing to find.
/// </summary>
public static class Paths
{
    const string Exe = "DayZ_x64.exe";

    /// <summary>
    /// The game folder found without the user's help: the first Steam library (Steam's own folder,
    /// then each one in steamapps/libraryfolders.vdf) whose steamapps/common/DayZ holds the exe.
    /// </summary>
    public static string? Detect()
    {
        if (!OperatingSystem.IsWindows()) return null;
        var steam = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string;
        if (string.IsNullOrWhiteSpace(steam)) return null;
        var libraries = new List<string> { steam };
        try
        {
            var vdf = File.ReadAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"));
            foreach (Match m in Regex.Matches(vdf, "\"path\"\\s+\"([^\"]+)\""))
                libraries.Add(m.Groups[1].Value.Replace("\\\\", "\\"));
        }
        catch { }
        return libraries.Select(l => Path.Combine(l, "steamapps", "common", "DayZ"))
                        .FirstOrDefault(d => File.Exists(Path.Combine(d, Exe)));
    }

    /// <summary>
    /// The folder chosen in the settings when it holds the exe, else the detected one.
    /// </summary>
    public static string? DayzDir()
    {
        var p = Settings.Current.DayzPath;
        return p.Length > 0 && File.Exists(Path.Combine(p, Exe)) ? p : Detect();
    }

    /// <summary>
    /// &lt;library&gt;/steamapps/workshop/content/221100 beside the game folder, even when it doesn't
    /// exist yet.
    /// </summary>
    public static string? WorkshopDir()
    {
        var dayz = DayzDir();
        if (dayz == null) return null;
        var steamapps = Path.GetDirectoryName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(dayz))));
        return steamapps == null ? null : Path.Combine(steamapps, "workshop", "content", SteamMods.DayzAppId.ToString());
    }
}
