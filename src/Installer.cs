using System.Diagnostics;
using System.IO;
namespace SyteNor;

/// <summary>
/// Uninstall: through the setup's own uninstaller when a setup installed the program, else by hand.
/// </summary>
public static class Installer
{
    static string ExeDir => Path.GetDirectoryName(System.Environment.ProcessPath) ?? System.AppContext.BaseDirectory;

    /// <summary>
    /// The uninstaller that Inno Setup left beside the exe, or null.
    /// </summary>
    public static string? SetupUninstaller
    {
        get { var p = Path.Combine(ExeDir, "unins000.exe"); return File.Exists(p) ? p : null; }
    }

    /// <summary>
    /// Removes the mod links, the settings folder, the shortcuts and, once this process has ended,
    /// the exe.
    /// </summary>
    public static void Uninstall()
    {
        GameLauncher.RemoveLinks(Paths.DayzDir(), null);
        try { Directory.Delete(Settings.Dir, true); } catch { }
        var shortcut = Path.GetFileName(Settings.Dir) + ".lnk";
        foreach (var f in new[] { System.Environment.SpecialFolder.DesktopDirectory, System.Environment.SpecialFolder.Programs })
            try { File.Delete(Path.Combine(System.Environment.GetFolderPath(f), shortcut)); } catch { }
        // A running exe can't delete itself on Windows: a hidden shell waits for this process to end.
        if (OperatingSystem.IsWindows() && System.Environment.ProcessPath is { } exe)
            Process.Start(new ProcessStartInfo("powershell.exe",
                "-NoProfile -WindowStyle Hidden -Command \"Wait-Process -Id " + System.Environment.ProcessId +
                " -ErrorAction SilentlyContinue; Remove-Item -LiteralPath '" + exe.Replace("'", "''") + "' -Force\"")
                { CreateNoWindow = true, UseShellExecute = false })?.Dispose();
    }
}
