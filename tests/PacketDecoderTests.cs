/*
 * Feeds hand-built frames to PacketDecoder.Decode and checks the summary fields, the per-layer
 * detail groups and the Info text chosen from protocol, port or truncation. It also checks the
 * column layout of the Hex dump.
 */
using ValmeRia.App;

namespace ValmeRia.Tests;

public class PacketDecoderTests
{
    [Fact]
    public void Decode_TcpFrame_GivesRowAndLayers()
    {
        var decoded = PacketDecoder.Decode(Frames.Segment(false, 1, "GET"));

        Assert.Equal(("TCP", "127.0.0.1", "127.0.0.2", "50000", "80", "HTTP"),
            (decoded.Protocol, decoded.Source, decoded.Destination, decoded.SourcePort, decoded.DestinationPort, decoded.Info));
        Assert.Equal(["Ethernet II", "Internet Protocol Version 4", "Transmission Control Protocol"], decoded.Details.Select(g => g.Header));
        Assert.Contains("Sequence: 1", decoded.Details[2].Lines);
    }

    [Fact]
    public void Decode_OtherLayersAndTruncatedFrames()
    {
        var udp = PacketDecoder.Decode(Frames.Ethernet(0x0800, Frames.IPv4(17, Frames.Client, Frames.Server, Frames.Udp(40000, 53))));
        Assert.Equal(("UDP", "DNS"), (udp.Protocol, udp.Info));

        var icmp = PacketDecoder.Decode(Frames.Ethernet(0x0800, Frames.IPv4(1, Frames.Client, Frames.Server, [8, 0, 0, 0])));
        Assert.Equal(("ICMP", "ICMP packet"), (icmp.Protocol, icmp.Info));

        // In order: hardware type 1, protocol 0x0800, address sizes 6 and 4, opcode 1 for a
        // request, the sender MAC and IP, a zero target MAC and the target IP.
        byte[] arpBody = [0, 1, 8, 0, 6, 4, 0, 1, 1, 2, 3, 4, 5, 6, .. Frames.Client, 0, 0, 0, 0, 0, 0, .. Frames.Server];
        var arp = PacketDecoder.Decode(Frames.Ethernet(0x0806, arpBody));
        Assert.Equal(("ARP", "Who has 127.0.0.2? Tell 127.0.0.1"), (arp.Protocol, arp.Info));

        var ipv6Header = new byte[40];
        // Byte 0 sets version 6 and byte 6 makes UDP the next header. Bytes 23 and 39 are the last
        // bytes of the source and destination addresses, so both read as ::1.
        ipv6Header[0] = 0x60; ipv6Header[6] = 17; ipv6Header[23] = 1; ipv6Header[39] = 1;
        var ipv6 = PacketDecoder.Decode(Frames.Ethernet(0x86DD, [.. ipv6Header, .. Frames.Udp(5000, 6000)]));
        Assert.Equal(("UDP", "::1", "6000"), (ipv6.Protocol, ipv6.Source, ipv6.DestinationPort));

        // Ten bytes are shorter than the 14-byte Ethernet header, and the next frame's 10-byte
        // body is shorter than a 20-byte IPv4 header.
        var truncated = PacketDecoder.Decode(new byte[10]);
        Assert.Equal(("Unknown", "Truncated Ethernet frame"), (truncated.Protocol, truncated.Info));
        Assert.Equal("Truncated IPv4", PacketDecoder.Decode(Frames.Ethernet(0x0800, new byte[10])).Info);
    }

    [Theory]
    [InlineData(3306, 50000, "MySQL")]
    [InlineData(50000, 3306, "MySQL")]
    [InlineData(443, 51000, "HTTPS")]
    [InlineData(51000, 443, "HTTPS")]
    public void Decode_NamesServiceInBothDirections(int source, int destination, string service)
    {
        var frame = Frames.Ethernet(0x0800, Frames.IPv4(6, Frames.Client, Frames.Server, Frames.Tcp(source, destination, 0, 0x10)));
        Assert.Equal(service, PacketDecoder.Decode(frame).Info);
    }

    [Fact]
    public void Hex_PadsShortLastLine()
    {
        var lines = PacketDecoder.Hex([.. "ABCDEFGHIJKLMNOP"u8, 0x00]).Split(Environment.NewLine);

        Assert.Equal("0000  41 42 43 44 45 46 47 48 49 4A 4B 4C 4D 4E 4F 50  ABCDEFGHIJKLMNOP", lines[0]);
        // The second line holds the one byte at offset 0x10. Its two hex digits plus 45 spaces
        // fill the 47-character hex column of a full line, two more spaces lead to the text
        // column, and 0x00 prints as a dot.
        Assert.Equal("0010  00" + new string(' ', 47) + ".", lines[1]);
    }
}
