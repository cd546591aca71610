/*
 * Reads and writes classic libpcap capture files holding Ethernet frames. Save writes a
 * little-endian global header and one record per packet with microsecond timestamps. Load accepts
 * either byte order and either microsecond or nanosecond resolution, rejects other link types, and
 * rebuilds the packets with local-time timestamps.
 */
using System.Buffers.Binary;
using System.IO;
using ValmeRia.Core;

namespace ValmeRia.App;

internal static class PcapFile
{
    public static void Save(string path, IEnumerable<CapturedPacket> packets)
    {
        using var output = File.Create(path);
        using var writer = new BinaryWriter(output);
        // BinaryWriter writes little-endian, so the magic lands on disk as d4 c3 b2 a1, which Load
        // reads back as little-endian.
        writer.Write(0xa1b2c3d4);
        // Version 2.4, then zero time zone and accuracy, a 65535-byte snap length and the link
        // type.
        writer.Write((ushort)2);
        writer.Write((ushort)4);
        writer.Write(0);
        writer.Write(0);
        writer.Write(65535u);
        writer.Write(1u); // LINKTYPE_ETHERNET
        foreach (var packet in packets)
        {
            var timestamp = packet.Timestamp.ToUniversalTime();
            long seconds = new DateTimeOffset(timestamp).ToUnixTimeSeconds();
            // Divides the sub-second ticks by 10 ticks per microsecond: a remainder of 1,234,567
            // ticks gives 123,456.
            long microseconds = (timestamp.Ticks % TimeSpan.TicksPerSecond) / TimeSpan.TicksPerMicrosecond;
            writer.Write((uint)seconds);
            writer.Write((uint)microseconds);
            // Captured and original lengths are both the full data length; nothing is cut to the
            // snap length.
            writer.Write((uint)packet.Data.Length);
            writer.Write((uint)packet.Data.Length);
            writer.Write(packet.Data);
        }
    }

    public static List<CapturedPacket> Load(string path)
    {
        var data = File.ReadAllBytes(path);
        bool little;
        if (data.Length < 24) throw new InvalidDataException("The file is too small to be a PCAP capture.");
        // The magic is read as little-endian first, so the byte-swapped values mean the file was
        // written big-endian.
        uint magic = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(0, 4));
        if (magic is 0xa1b2c3d4 or 0xa1b23c4d) little = true;
        else if (magic is 0xd4c3b2a1 or 0x4d3cb2a1) little = false;
        else throw new InvalidDataException("Unsupported capture format. Open a classic .pcap file.");
        bool nanoseconds = magic is 0xa1b23c4d or 0x4d3cb2a1;
        uint Read32(int o) => little
            ? BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(o, 4))
            : BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(o, 4));
        uint linkType = Read32(20);
        if (linkType != 1) throw new InvalidDataException($"This build currently opens Ethernet PCAP files only (link type 1). File link type: {linkType}.");
        var result = new List<CapturedPacket>();
        int offset = 24;
        // Each record starts with a 16-byte header, and trailing bytes shorter than that are
        // ignored.
        while (offset + 16 <= data.Length)
        {
            // The original-length field at offset + 12 is not read.
            uint seconds = Read32(offset), fraction = Read32(offset + 4), captured = Read32(offset + 8);
            offset += 16;
            // Adding an int to a uint yields a long, so a huge captured length cannot wrap this
            // sum.
            if (captured > int.MaxValue || offset + captured > data.Length)
                throw new InvalidDataException("The PCAP file contains a truncated packet record.");
            var packet = data.AsSpan(offset, (int)captured).ToArray();
            offset += (int)captured;
            // Nanosecond fractions are divided by 100 to get ticks, so 500,000,000 gives half a
            // second; microsecond fractions are multiplied by 10.
            var time = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime
                .AddTicks(nanoseconds ? fraction / TimeSpan.NanosecondsPerTick : fraction * TimeSpan.TicksPerMicrosecond).ToLocalTime();
            result.Add(new CapturedPacket(time, packet.Length, packet));
        }
        return result;
    }
}
