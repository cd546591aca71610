/*
 * Drives TcpStreamTracker with segments from Frames and checks how it joins both directions into
 * one stream and orders payload by sequence number. It also checks how it handles duplicate
 * segments, how it tracks FIN and RST state, and which frames it ignores. The last test passes the
 * tracked streams to HttpFileExtractor.
 */
using System.Text;
using ValmeRia.App;

namespace ValmeRia.Tests;

public class TcpStreamTests
{
    private static readonly DateTime Time = new(2026, 12, 14, 10, 0, 0, DateTimeKind.Local);

    private static string Text(byte[] data) => Encoding.Latin1.GetString(data);

    [Fact]
    public void Tracker_JoinsBothDirectionsInSequenceOrder()
    {
        var tracker = new TcpStreamTracker();
        // World at 1005 arrives first but must follow Hello, which covers 1000 to 1004. The later
        // XXXXX reuses 1000, and its bytes are expected to be dropped.
        tracker.Add(Frames.Segment(false, 1005, "World"), Time);
        tracker.Add(Frames.Segment(true, 7000, "OK"), Time.AddSeconds(1));
        tracker.Add(Frames.Segment(false, 1000, "Hello"), Time.AddSeconds(2));
        tracker.Add(Frames.Segment(false, 1000, "XXXXX"), Time.AddSeconds(3));

        var stream = Assert.Single(tracker.Streams);
        Assert.Equal(("127.0.0.1:50000", "127.0.0.2:80"), (stream.EndpointA, stream.EndpointB));
        Assert.Equal("HelloWorld", Text(stream.DirectionAtoB()));
        Assert.Equal("OK", Text(stream.DirectionBtoA()));
        // All four packets are counted, but the 12 payload bytes are only 5 + 2 + 5 from World, OK
        // and Hello. LastSeen comes from the duplicate.
        Assert.Equal((4, 12L, "Open"), (stream.Packets, stream.PayloadBytes, stream.State));
        Assert.Equal((Time, Time.AddSeconds(3)), (stream.FirstSeen, stream.LastSeen));
    }

    [Fact]
    public void Tracker_SetsClosingThenReset()
    {
        var tracker = new TcpStreamTracker();
        // 0x11 is FIN with ACK, 0x10 is a plain ACK that must leave Closing in place, and 0x14 is
        // RST with ACK.
        var stream = tracker.Add(Frames.Segment(false, 1, "", 0x11), Time)!;
        Assert.Equal("Closing", stream.State);
        tracker.Add(Frames.Segment(true, 1, "", 0x10), Time);
        Assert.Equal("Closing", stream.State);
        tracker.Add(Frames.Segment(true, 1, "", 0x14), Time);
        Assert.Equal("Reset", stream.State);
    }

    [Fact]
    public void Tracker_SkipsVlanTagAndDropsPaddingButNotOtherFrames()
    {
        var tracker = new TcpStreamTracker();
        var ip = Frames.IPv4(6, Frames.Client, Frames.Server, Frames.Tcp(50000, 80, 1, 0x18, "abc"));
        // The 0x8100 tag is followed by four bytes whose last two give the inner EtherType 0x0800.
        // The four trailing padding bytes lie past the IPv4 total length, so only abc may reach
        // the stream.
        byte[] tagged = [.. Frames.Ethernet(0x8100, [0, 5, 0x08, 0x00, .. ip]), 0, 0, 0, 0];

        var stream = tracker.Add(tagged, Time);

        Assert.Equal("abc", Text(stream!.DirectionAtoB()));
        Assert.Null(tracker.Add(Frames.Ethernet(0x0800, Frames.IPv4(17, Frames.Client, Frames.Server, Frames.Udp(1, 2))), Time));
        Assert.Null(tracker.Add(new byte[30], Time));
    }

    [Fact]
    public void Extractor_FindsResponseBodiesAndSkipsRequests()
    {
        var tracker = new TcpStreamTracker();
        // The client's two requests must yield no objects. The server's four responses cover
        // Content-Length, chunked encoding with a filename, a chunk size far beyond the data, and
        // a 206 with 4 of 10 promised bytes.
        tracker.Add(Frames.Segment(false, 1, "GET /a HTTP/1.1\r\nHost: x\r\n\r\nGET /b HTTP/1.1\r\n\r\n"), Time);
        tracker.Add(Frames.Segment(true, 1,
            "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 5\r\n\r\nhello" +
            "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nContent-Disposition: attachment; filename=\"a/b.pdf\"\r\n\r\n4\r\nWiki\r\n5\r\npedia\r\n0\r\n\r\n" +
            "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n7FFFFFFF\r\nabc\r\n" +
            "HTTP/1.1 206 Partial\r\nContent-Length: 10\r\n\r\n1234"), Time);

        var objects = HttpFileExtractor.Extract(tracker.Streams);

        // Unnamed objects are numbered by their position, with html for the text/html response and
        // bin otherwise, and the slash in a/b.pdf becomes an underscore.
        Assert.Equal(["http-object-1.html", "a_b.pdf", "http-object-3.bin", "http-object-4.bin"], objects.Select(o => o.FileName));
        Assert.Equal(["hello", "Wikipedia", "", "1234"], objects.Select(o => Text(o.Data)));
        Assert.Equal(["Complete", "Complete", "Partial", "Partial"], objects.Select(o => o.Status));
        Assert.Equal([200, 200, 200, 206], objects.Select(o => o.StatusCode));
        Assert.All(objects, o => Assert.Equal("127.0.0.2:80 → 127.0.0.1:50000", o.Direction));
    }
}
