using Xunit;

namespace SyteNor.Tests;

public class PathsTests
{
    [Fact]
    public void TheGameFolderInSettingsGivesTheWorkshopFolderOfItsLibrary()
    {
        var g = TestEnv.Game();

        Assert.Equal(g.DayzDir, Paths.DayzDir());
        Assert.Equal(g.WorkshopDir, Paths.WorkshopDir());
        Assert.False(Directory.Exists(g.WorkshopDir));
    }

    [Fact]
    public void AFolderWithoutTheGameIsNotTaken()
    {
        var g = TestEnv.Game();
        Settings.Current.DayzPath = g.Root;

        Assert.Null(Paths.DayzDir());
        Assert.Null(Paths.WorkshopDir());
    }
}
