/*
 * Assembles byte-exact test frames layer by layer. Each builder writes a zeroed header, fills the
 * fields the decoder and tracker read in network byte order, and appends the inner layer's bytes.
 * Segment nests Tcp inside IPv4 inside Ethernet.
 */
using System.Buffers.Binary;
using System.Text;

namespace ValmeRia.Tests;

/// <summary>Builds Ethernet frames for the tests; checksums are left zero.</summary>
internal static class Frames
{
    public static readonly byte[] Client = [127, 0, 0, 1], Server = [127, 0, 0, 2];

    public static byte[] Ethernet(ushort type, byte[] body)
    {
        // Both MAC addresses stay zero, and only the EtherType at offset 12 is set.
        var header = new byte[14];
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(12), type);
        return [.. header, .. body];
    }

    public static byte[] IPv4(byte protocol, byte[] source, byte[] destination, byte[] body)
    {
        var header = new byte[20];
        // 0x45 is IPv4 with a five-word, 20-byte header and no options. The total length covers
        // the header plus the body, and 64 is the TTL.
        header[0] = 0x45;
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(20 + body.Length));
        header[8] = 64;
        header[9] = protocol;
        source.CopyTo(header, 12);
        destination.CopyTo(header, 16);
        return [.. header, .. body];
    }

    public static byte[] Tcp(int sourcePort, int destinationPort, uint seq, byte flags, string payload = "")
    {
        var header = new byte[20];
        BinaryPrimitives.WriteUInt16BigEndian(header, (ushort)sourcePort);
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)destinationPort);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), seq);
        // A data offset of five words gives a 20-byte header, and Latin-1 turns each payload
        // character into exactly one byte.
        header[12] = 0x50;
        header[13] = flags;
        return [.. header, .. Encoding.Latin1.GetBytes(payload)];
    }

    public static byte[] Udp(int sourcePort, int destinationPort)
    {
        var header = new byte[8];
        BinaryPrimitives.WriteUInt16BigEndian(header, (ushort)sourcePort);
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)destinationPort);
        // A UDP length of 8 makes the datagram header-only, with no payload.
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(4), 8);
        return header;
    }

    /// <summary>An IPv4 TCP segment from Client to Server, or back when <paramref name="reply"/> is set.</summary>
    public static byte[] Segment(bool reply, uint seq, string payload, byte flags = 0x18) => reply
        ? Ethernet(0x0800, IPv4(6, Server, Client, Tcp(80, 50000, seq, flags, payload)))
        : Ethernet(0x0800, IPv4(6, Client, Server, Tcp(50000, 80, seq, flags, payload)));
}
