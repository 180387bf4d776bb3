using Xunit;

namespace SyteNor.Tests;

public class UpdaterTests
{
    [Fact]
    public async Task CheckOffersOnlyANewerVersion()
    {
        var version = "";
        using var api = new LocalHttp(p => p == "/version" ? (200, "{\"version\":\"" + version + "\",\"notes\":\"Correções\",\"url\":\"x\"}") : (404, ""));
        Environment.SetEnvironmentVariable("SYTENOR_API", api.Url);

        version = "1.0.10";
        var info = await Updater.Check();
        Assert.Equal("1.0.10", info?.Version);
        Assert.Equal("Correções", info?.Notes);

        version = Updater.CurrentText;
        Assert.Equal("1.0.3", version);
        Assert.Null(await Updater.Check());

        Environment.SetEnvironmentVariable("SYTENOR_API", TestEnv.Unreachable());
        Assert.Null(await Updater.Check());
    }
}
