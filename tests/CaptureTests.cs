/*
 * Exercises the libpcap-backed capture service against the live loopback adapter. The UDP test
 * registers a PacketCaptured handler, starts capture and sends its own datagrams. It waits on an
 * event that the handler sets, then stops capture and inspects the packet it saw.
 */
using System.Net.Sockets;
using ValmeRia.App;
using ValmeRia.Capture;
using ValmeRia.Core;

namespace ValmeRia.Tests;

/// <summary>Runs the real capture library on the loopback adapter; needs libpcap and root.</summary>
public class CaptureTests
{
    private static NetworkAdapter Loopback(NpcapCaptureService service) =>
        service.GetAdapters().Single(a => a.Name == "lo");

    [Fact]
    public void GetAdapters_ListsLoopback()
    {
        using var service = new NpcapCaptureService();
        var adapters = service.GetAdapters();
        Assert.Contains(adapters, a => a.Name == "lo");
        Assert.Equal(adapters.Count, adapters.Select(a => a.Id).Distinct().Count());
    }

    [Fact]
    public void StartStop_CapturesUdpSentToLoopbackInLocalTime()
    {
        using var service = new NpcapCaptureService();
        // A random high port makes it unlikely that unrelated loopback traffic matches the
        // handler's filter.
        var port = Random.Shared.Next(40000, 60000);
        using var arrived = new ManualResetEventSlim();
        CapturedPacket? seen = null;
        service.PacketCaptured += (_, p) =>
        {
            var decoded = PacketDecoder.Decode(p.Data);
            if (decoded.Protocol == "UDP" && decoded.DestinationPort == port.ToString()) { seen = p; arrived.Set(); }
        };
        service.Start(Loopback(service));
        Assert.True(service.IsCapturing);
        // Sends up to 20 datagrams with a 250 ms wait after each, so the test gives up after about
        // five seconds.
        using (var udp = new UdpClient())
            for (var i = 0; i < 20 && !arrived.IsSet; i++)
            {
                udp.Send([1, 2, 3], 3, "127.0.0.1", port);
                arrived.Wait(250);
            }
        service.Stop();

        Assert.False(service.IsCapturing);
        Assert.NotNull(seen);
        // Equal lengths show the whole frame was kept, and the timestamp must be local and within
        // the last minute.
        Assert.Equal(seen.Data.Length, seen.Length);
        Assert.Equal(DateTimeKind.Local, seen.Timestamp.Kind);
        Assert.InRange(seen.Timestamp, DateTime.Now.AddMinutes(-1), DateTime.Now);
    }

    [Fact]
    public void Start_AdapterNoLongerListed_Throws()
    {
        using var service = new NpcapCaptureService();
        // The copy keeps the loopback name but takes an Id equal to the adapter count, and Start
        // must reject it without leaving capture running.
        var gone = Loopback(service) with { Id = service.GetAdapters().Count.ToString() };
        Assert.Throws<InvalidOperationException>(() => service.Start(gone));
        Assert.False(service.IsCapturing);
    }
}
