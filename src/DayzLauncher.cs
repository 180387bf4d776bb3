using System.Security.Cryptography;
namespace SyteNor;

public class LauncherException : Exception { public LauncherException(string msg) : base(msg) { } }

/// <summary>
/// Links a server's mods into the game folder and starts the game.
/// </summary>
public static class GameLauncher
{
    /// <summary>
    /// Makes each mod folder reachable from the game folder as the directory link @&lt;id&gt;,
    /// replacing a stale link: a junction on Windows, which needs no admin right, a symbolic link
    /// elsewhere.
    /// </summary>
    public static void LinkMods(string dayzDir, List<(string id, string folder)> mods)
    {
        foreach (var (id, folder) in mods)
        {
            var link = System.IO.Path.Combine(dayzDir, "@" + id);
            RemoveLink(link);
            if (System.IO.Directory.Exists(link)) continue; // a real folder of the user's: left as it is
            if (!OperatingSystem.IsWindows()) { System.IO.Directory.CreateSymbolicLink(link, folder); continue; }
            using var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cmd.exe")
            {
                ArgumentList = { "/c", "mklink", "/J", link, folder },
                CreateNoWindow = true,
                UseShellExecute = false,
            })!;
            p.WaitForExit();
            if (p.ExitCode != 0) throw new LauncherException("Não consegui ligar o mod " + id + " na pasta do DayZ.");
        }
    }

    /// <summary>
    /// Removes the @&lt;id&gt; link, or every such link when id is null; the linked folders stay as
    /// they are.
    /// </summary>
    public static void RemoveLinks(string? dayzDir, string? id)
    {
        if (dayzDir == null || !System.IO.Directory.Exists(dayzDir)) return;
        if (id != null) RemoveLink(System.IO.Path.Combine(dayzDir, "@" + id));
        else foreach (var link in System.IO.Directory.EnumerateFileSystemEntries(dayzDir, "@*")) RemoveLink(link);
    }

    static void RemoveLink(string link)
    {
        var d = new System.IO.DirectoryInfo(link);
        if (d.LinkTarget != null) d.Delete();
    }

    /// <summary>
    /// Starts DayZ_BE.exe (BattlEye) or, in the "nobe" mode, DayZ_x64.exe, joining the server with
    /// the player's name, the password and the linked mods, then the extra parameters as typed.
    /// </summary>
    public static void Start(string dayzDir, ServerInfo server, List<string> modIds, string? password)
    {
        var s = Settings.Current;
        var exe = System.IO.Path.Combine(dayzDir, s.LaunchMode == "nobe" ? "DayZ_x64.exe" : "DayZ_BE.exe");
        if (!System.IO.File.Exists(exe)) throw new LauncherException("Não achei o " + System.IO.Path.GetFileName(exe) + " na pasta do DayZ.");
        var args = new List<string> { "-connect=" + server.Ip, "-port=" + server.GamePort, "-name=" + s.PlayerName };
        if (!string.IsNullOrEmpty(password)) args.Add("-password=" + password);
        if (modIds.Count > 0) args.Add("-mod=" + string.Join(";", modIds.Select(m => "@" + m)));
        var line = string.Join(" ", args.Select(a => a.Contains(' ') ? "\"" + a + "\"" : a));
        if (!string.IsNullOrWhiteSpace(s.ExtraParams)) line += " " + s.ExtraParams;
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe, line) { WorkingDirectory = dayzDir, UseShellExecute = false })?.Dispose();
    }
}

// cores/helpers compartilhados
public static class Ui
{
    /// <summary>
    /// Frozen brushes can be shared across threads and are cheaper for WPF to render.
    /// </summary>
    static System.Windows.Media.Brush Freeze(System.Windows.Media.SolidColorBrush b) { b.Freeze(); return b; }
    public static readonly System.Windows.Media.Brush Orange = Freeze(new(System.Windows.Media.Color.FromRgb(255,80,0)));  // #FF5000
    public static readonly System.Windows.Media.Brush Green  = Freeze(new(System.Windows.Media.Color.FromRgb(74,222,128)));
    public static readonly System.Windows.Media.Brush Yellow = Freeze(new(System.Windows.Media.Color.FromRgb(250,204,21)));
    public static readonly System.Windows.Media.Brush Red    = Freeze(new(System.Windows.Media.Color.FromRgb(248,113,113)));
    public static readonly System.Windows.Media.Brush Text   = Freeze(new(System.Windows.Media.Color.FromRgb(221,221,221)));
    public static readonly System.Windows.Media.Brush Muted  = Freeze(new(System.Windows.Media.Color.FromRgb(119,119,119)));

    /// <summary>
    /// Formats bytes in 1024 steps up to TB; two decimals only from GB up, e.g. 1610612736 gives
    /// "1.50 GB". Zero or negative prints "0 MB".
    /// </summary>
    public static string Bytes(long b)
    {
        if (b <= 0) return "0 MB";
        double x = b; string[] u = { "B", "KB", "MB", "GB", "TB" }; int i = 0;
        while (x >= 1024 && i < u.Length - 1) { x /= 1024; i++; }
        return (i >= 3 ? x.ToString("0.00") : x.ToString("0")) + " " + u[i];
    }
}
