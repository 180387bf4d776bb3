using Xunit;

namespace SyteNor.Tests;

public class ApiTests
{
    [Fact]
    public async Task LiveAndFindGiveNullWhenTheServerDoesNotAnswer()
    {
        using var api = new LocalHttp(_ => (404, ""));
        Environment.SetEnvironmentVariable("SYTENOR_API", api.Url + "/api/");

        Assert.Null(await Api.Live("127.0.0.1", 27016));
        Assert.Null(await Api.Find("127.0.0.1", 2302));
        Assert.Equal(new[] { "/api/live?ip=127.0.0.1&port=27016", "/api/live?ip=127.0.0.1&port=2302" }, api.Requests);

        Environment.SetEnvironmentVariable("SYTENOR_API", TestEnv.Unreachable());
        Assert.Null(await Api.Live("127.0.0.1", 27016));
        Assert.Null(await Api.Find("127.0.0.1", 2302));
        await Assert.ThrowsAnyAsync<HttpRequestException>(Api.LoadAll);
    }
}
