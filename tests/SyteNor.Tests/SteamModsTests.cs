using Xunit;

namespace SyteNor.Tests;

public class SteamModsTests
{
    [Fact]
    public void InitFailsWhileSteamIsNotRunning()
    {
        TestEnv.Game();
        Environment.SetEnvironmentVariable("STEAM_STUB", Path.Combine(Path.GetTempPath(), "sytenor-tests", "no-steam"));

        Assert.False(SteamMods.Init());
        Assert.False(SteamMods.Ready);
        Assert.StartsWith("A Steam não está aberta", SteamMods.Error);
    }

    [Fact]
    public async Task EnsureDownloadedGetsTheServersMods()
    {
        var g = TestEnv.Game();
        g.Publish("1001", "a.pbo", "a");
        g.Publish("1002", "b.pbo", "b");
        Assert.True(SteamMods.Init());
        var reports = new List<(string, double)>();

        await SteamMods.EnsureDownloaded(new List<ModRef> { new("1001", "A"), new("1002", "B") },
                                         (t, p) => reports.Add((t, p)), CancellationToken.None);

        Assert.Equal(("Mods prontos!", 1.0), reports.Last());
        Assert.Equal(Path.Combine(g.WorkshopDir, "1002"), SteamMods.InstallFolder("1002"));
        Assert.Equal("b", File.ReadAllText(Path.Combine(g.WorkshopDir, "1002", "b.pbo")));

        // checking for updates asks Steam for every mod first
        reports.Clear();
        await SteamMods.EnsureDownloaded(new List<ModRef> { new("1001", "A"), new("1002", "B") },
                                         (t, p) => reports.Add((t, p)), CancellationToken.None, forceCheck: true);
        Assert.Equal(new[] { ("Pedindo para a Steam conferir 2 mods...", 0.0), ("Mods prontos!", 1.0) }, reports);
        SteamMods.Shutdown();
    }

    [Fact]
    public async Task RepairDeletesTheModAndGetsItAgain()
    {
        var g = TestEnv.Game();
        g.Publish("1003", "mod.pbo", "bom");
        Assert.True(SteamMods.Init());
        await SteamMods.EnsureDownloaded(new List<ModRef> { new("1003", "C") }, (_, _) => { }, CancellationToken.None);
        var folder = Path.Combine(g.WorkshopDir, "1003");
        File.WriteAllText(Path.Combine(folder, "mod.pbo"), "estragado");
        File.WriteAllText(Path.Combine(folder, "lixo.tmp"), "");

        await SteamMods.Repair(new ModRef("1003", "C"), (_, _) => { }, CancellationToken.None);

        Assert.Equal("bom", File.ReadAllText(Path.Combine(folder, "mod.pbo")));
        Assert.False(File.Exists(Path.Combine(folder, "lixo.tmp")));
        SteamMods.Shutdown();
    }

    [Fact]
    public void InstallFolderFallsBackToTheWorkshopFolder()
    {
        var g = TestEnv.Game();
        Directory.CreateDirectory(Path.Combine(g.WorkshopDir, "1004"));

        Assert.Equal(Path.Combine(g.WorkshopDir, "1004"), SteamMods.InstallFolder("1004"));
        Assert.Null(SteamMods.InstallFolder("1005"));
    }
}
