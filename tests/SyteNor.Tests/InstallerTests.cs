using Xunit;

namespace SyteNor.Tests;

public class InstallerTests
{
    [Fact]
    public void UninstallRemovesTheSettingsAndTheLinks()
    {
        var g = TestEnv.Game();
        Settings.Current.Save();
        Assert.True(File.Exists(Path.Combine(Settings.Dir, "settings.json")));
        var mod = TestEnv.Temp("mod");
        GameLauncher.LinkMods(g.DayzDir, new() { ("7", mod) });

        Installer.Uninstall();

        Assert.False(Directory.Exists(Settings.Dir));
        Assert.False(Directory.Exists(Path.Combine(g.DayzDir, "@7")));
        Assert.True(Directory.Exists(mod));
    }
}
