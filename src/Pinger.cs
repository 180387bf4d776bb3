using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SyteNor;

/// <summary>Ping A2S real (UDP), em paralelo. Servidor fora do ar => -1</summary>
public static class Pinger
{
    // A2S_INFO: FF FF FF FF 54 "Source Engine Query" 00
    static readonly byte[] Req = BuildReq();

    /// <summary>
    /// Builds the fixed query packet once; it is shared by every send.
    /// </summary>
    static byte[] BuildReq()
    {
        var b = new System.Collections.Generic.List<byte> { 0xFF, 0xFF, 0xFF, 0xFF, 0x54 };
        b.AddRange(Encoding.ASCII.GetBytes("Source Engine Query"));
        b.Add(0);
        return b.ToArray();
    }

    /// <summary>Ping em ms (melhor de 2 tentativas), -1 se o servidor não respondeu</summary>
    public static async Task<int> Measure(string ip, int port, int timeoutMs = 1500)
    {
        // Keeps the lower of two replies, so one lost packet does not mark a live server as down.
        int best = -1;
        for (int i = 0; i < 2; i++)
        {
            var ms = await Once(ip, port, timeoutMs);
            if (ms >= 0 && (best < 0 || ms < best)) best = ms;
        }
        return best;
    }

    static async Task<int> Once(string ip, int port, int timeoutMs)
    {
        // A fresh socket per attempt, so a late reply to an earlier attempt cannot be timed as
        // this one.
        using var u = new UdpClient();
        try
        {
            var sw = Stopwatch.StartNew();
            await u.SendAsync(Req, Req.Length, ip, port);
            var recv = u.ReceiveAsync();
            var done = await Task.WhenAny(recv, Task.Delay(timeoutMs));
            // On timeout the pending receive is abandoned; observing its exception keeps it from
            // being reported as unobserved when the socket is disposed.
            if (done != recv) { recv.ContinueWith(t => { var ignored = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted); return -1; }
            await recv; // já completou
            return (int)sw.ElapsedMilliseconds;
        }
        catch { return -1; }
    }

    /// <summary>mede todos os servidores em paralelo (limitado a 40 de cada vez). onResult é chamado conforme chega (na thread de pool)</summary>
    public static async Task MeasureAll(IList<ServerInfo> servers, Action<ServerInfo, int> onResult, CancellationToken ct)
    {
        // At most 40 queries are in flight, keeping socket count and network burst bounded.
        using var gate = new SemaphoreSlim(40);

        var tasks = servers.Select(async s =>
        {
            await gate.WaitAsync(ct);
            try
            {
                // Queries the Qport, not the game port.
                var ms = await Measure(s.Ip, s.Qport);
                // Results after cancellation are dropped so the caller never gets stale updates.
                if (!ct.IsCancellationRequested) onResult(s, ms);
            }
            finally { gate.Release(); }
        }).ToList();

        // Cancellation while waiting on the gate faults those tasks; it is swallowed so MeasureAll
        // returns normally.
        try { await Task.WhenAll(tasks); } catch { }
    }
}
