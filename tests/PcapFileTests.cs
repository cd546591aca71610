/*
 * Round-trips packets through PcapFile.Save and Load. Reads hand-built captures in both byte
 * orders and both timestamp resolutions, and checks that cut or altered files throw
 * InvalidDataException.
 */
using System.Buffers.Binary;
using ValmeRia.App;
using ValmeRia.Core;

namespace ValmeRia.Tests;

public class PcapFileTests : IDisposable
{
    private readonly string path = Path.GetTempFileName();

    public void Dispose() => File.Delete(path);

    [Fact]
    public void SaveThenLoad_GivesBackPackets()
    {
        // 1,234,560 ticks is exactly 123,456 microseconds, so the time survives even at
        // microsecond resolution. The first packet's stated length of 60 exceeds its 56-byte
        // frame, and the loaded Length is expected to match the saved data.
        var time = new DateTime(2026, 12, 14, 10, 30, 15, DateTimeKind.Local).AddTicks(1_234_560);
        CapturedPacket[] packets = [new(time, 60, Frames.Segment(false, 1, "Hi")), new(time.AddSeconds(2), 42, new byte[42])];

        PcapFile.Save(path, packets);
        var loaded = PcapFile.Load(path);

        Assert.Equal(packets.Select(p => (p.Timestamp, p.Data.Length)), loaded.Select(p => (p.Timestamp, p.Length)));
        Assert.Equal(packets[0].Data, loaded[0].Data);
        Assert.Equal("TCP", PacketDecoder.Decode(loaded[0].Data).Protocol);
    }

    [Theory]
    [InlineData(false, 0xa1b2c3d4u, 250_000u)]
    [InlineData(true, 0xa1b23c4du, 250_000_000u)]
    public void Load_ReadsBigEndianAndNanosecondFiles(bool littleEndian, uint magic, uint fraction)
    {
        // A 24-byte global header with snapshot length 65535 and link type 1, then one record at
        // second 1,000,000,000 with captured and original lengths of 3. A fraction of 250,000
        // microseconds or 250,000,000 nanoseconds is 250 ms.
        uint[] words = [magic, 0x00020004, 0, 0, 65535, 1, 1_000_000_000, fraction, 3, 3];
        // 24 + 16 + 3 = 43 bytes, and the two zero bytes after the 7 complete the packet data.
        var bytes = new byte[43];
        for (var i = 0; i < words.Length; i++)
            if (littleEndian) BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(i * 4), words[i]);
            else BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(i * 4), words[i]);
        bytes[40] = 7;
        File.WriteAllBytes(path, bytes);

        var packet = Assert.Single(PcapFile.Load(path));

        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1_000_000_000).UtcDateTime.AddMilliseconds(250), packet.Timestamp.ToUniversalTime());
        Assert.Equal([7, 0, 0], packet.Data);
    }

    [Theory]
    [InlineData("short")]
    [InlineData("magic")]
    [InlineData("record")]
    [InlineData("link")]
    public void Load_RejectsDamagedFiles(string damage)
    {
        PcapFile.Save(path, [new(DateTime.Now, 10, new byte[10])]);
        var bytes = File.ReadAllBytes(path);
        // "short" keeps 20 of the 24 header bytes, "magic" zeroes the first magic byte, and
        // "record" cuts one byte of packet data. The default case overwrites byte 20, the start of
        // the link-type field, with 101.
        File.WriteAllBytes(path, damage switch
        {
            "short" => bytes[..20],
            "magic" => [0, .. bytes[1..]],
            "record" => bytes[..^1],
            _ => [.. bytes[..20], 101, .. bytes[21..]],
        });

        Assert.Throws<InvalidDataException>(() => PcapFile.Load(path));
    }
}
