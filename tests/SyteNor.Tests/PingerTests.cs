using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SyteNor.Tests;

public class PingerTests
{
    [Fact]
    public async Task MeasureAllPingsEachServersQueryPort()
    {
        using var answering = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var r = await answering.ReceiveAsync();
                if (r.Buffer.Length > 4 && r.Buffer[4] == 0x54) await answering.SendAsync(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x49 }, r.RemoteEndPoint);
            }
        });
        int silentPort;
        using (var s = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) silentPort = ((IPEndPoint)s.Client.LocalEndPoint!).Port;
        var up = new ServerInfo { Ip = "127.0.0.1", Qport = ((IPEndPoint)answering.Client.LocalEndPoint!).Port, Gport = 1 };
        var down = new ServerInfo { Ip = "127.0.0.1", Qport = silentPort, Gport = 1 };
        var got = new Dictionary<ServerInfo, int>();

        await Pinger.MeasureAll(new[] { up, down }, (s, ms) => { lock (got) got[s] = ms; }, CancellationToken.None);

        Assert.InRange(got[up], 0, 1500);
        Assert.Equal(-1, got[down]);
    }
}
