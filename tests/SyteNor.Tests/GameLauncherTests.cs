using Xunit;

namespace SyteNor.Tests;

public class GameLauncherTests
{
    [Fact]
    public void LinkModsThenRemoveLinksForOneAndForAll()
    {
        var g = TestEnv.Game();
        var m1 = TestEnv.Temp("mod1");
        var m2 = TestEnv.Temp("mod2");
        File.WriteAllText(Path.Combine(m1, "x.pbo"), "1");
        File.WriteAllText(Path.Combine(m2, "x.pbo"), "2");
        var link1 = Path.Combine(g.DayzDir, "@1");
        var link2 = Path.Combine(g.DayzDir, "@2");

        GameLauncher.LinkMods(g.DayzDir, new() { ("1", m2), ("2", m2) });
        GameLauncher.LinkMods(g.DayzDir, new() { ("1", m1) });
        Assert.Equal("1", File.ReadAllText(Path.Combine(link1, "x.pbo")));
        Assert.Equal("2", File.ReadAllText(Path.Combine(link2, "x.pbo")));

        GameLauncher.RemoveLinks(g.DayzDir, "1");
        Assert.False(Directory.Exists(link1));
        Assert.True(Directory.Exists(link2));

        GameLauncher.RemoveLinks(g.DayzDir, null);
        GameLauncher.RemoveLinks(null, null);
        Assert.False(Directory.Exists(link2));
        Assert.True(File.Exists(Path.Combine(m1, "x.pbo")));
        Assert.True(File.Exists(Path.Combine(m2, "x.pbo")));
        Assert.True(File.Exists(Path.Combine(g.DayzDir, "DayZ_x64.exe")));
    }

    /// <summary>A stand-in game exe: writes the name it was started by and its arguments, a line each.</summary>
    static string FakeExe(string dir, string name)
    {
        var exe = Path.Combine(dir, name);
        File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$(basename \"$0\")\" \"$@\" > \"$(dirname \"$0\")/args.tmp\"\nmv \"$(dirname \"$0\")/args.tmp\" \"$(dirname \"$0\")/args.txt\"\n");
        File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return exe;
    }

    static string[] StartAndRead(Game g, ServerInfo s, List<string> mods, string? pw)
    {
        var file = Path.Combine(g.DayzDir, "args.txt");
        File.Delete(file);
        GameLauncher.Start(g.DayzDir, s, mods, pw);
        for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(50);
        return File.ReadAllLines(file);
    }

    [Fact]
    public void StartRunsTheModesExeWithTheServersArguments()
    {
        var g = TestEnv.Game();
        FakeExe(g.DayzDir, "DayZ_BE.exe");
        FakeExe(g.DayzDir, "DayZ_x64.exe");
        var s = Settings.Current;
        s.PlayerName = "Zé Silva";
        s.ExtraParams = "-nosplash -world=empty";
        var server = new ServerInfo { Ip = "127.0.0.1", Qport = 27016, Gport = 2302 };

        s.LaunchMode = "be";
        Assert.Equal(new[] { "DayZ_BE.exe", "-connect=127.0.0.1", "-port=2302", "-name=Zé Silva", "-password=segredo", "-mod=@11;@22", "-nosplash", "-world=empty" },
                     StartAndRead(g, server, new() { "11", "22" }, "segredo"));

        s.LaunchMode = "nobe";
        s.ExtraParams = "";
        Assert.Equal(new[] { "DayZ_x64.exe", "-connect=127.0.0.1", "-port=2302", "-name=Zé Silva" },
                     StartAndRead(g, server, new(), null));

        s.LaunchMode = "be";
        File.Delete(Path.Combine(g.DayzDir, "DayZ_BE.exe"));
        Assert.Throws<LauncherException>(() => GameLauncher.Start(g.DayzDir, server, new(), null));
    }
}
