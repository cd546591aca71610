/*
 * Rebuilds each direction's TCP payload from captured packets. Add stores segments in one of two
 * sequence-keyed maps, one per direction. DirectionAtoB and DirectionBtoA concatenate a map in
 * ascending sequence order, and Preview turns the resulting bytes into printable text.
 */
namespace ValmeRia.App;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// A bidirectional TCP connection reconstructed from captured packets.
/// Payload slices are reassembled in sequence order per direction. This is packet-based stream
/// reassembly for debugging captures; it is not a full evasion-resistant TCP stack.
/// </summary>
internal sealed class TcpConversation
{
    /// <summary>
    /// Keyed by segment starting sequence number; the sorted map gives Join its ascending order.
    /// </summary>
    private readonly SortedDictionary<uint, byte[]> ab = new();
    private readonly SortedDictionary<uint, byte[]> ba = new();

    public string Key { get; }
    public string EndpointA { get; }
    public string EndpointB { get; }
    public DateTime FirstSeen { get; }
    public DateTime LastSeen { get; private set; }
    public int Packets { get; private set; }
    public long PayloadBytes { get; private set; }
    public string State { get; private set; } = "Open";

    public string Display => EndpointA + "  ↔  " + EndpointB;

    public TcpConversation(string key, string a, string b, DateTime first)
    {
        Key = key; EndpointA = a; EndpointB = b; FirstSeen = LastSeen = first;
    }

    public void Add(bool forward, uint seq, byte[] payload, DateTime ts, byte flags)
    {
        Packets++;
        LastSeen = ts;
        // Standard TCP flag bits: 0x04 is RST and 0x01 is FIN. RST is checked first, so a packet
        // carrying both sets Reset.
        if ((flags & 0x04) != 0) State = "Reset";
        else if ((flags & 0x01) != 0) State = "Closing";
        // Packets without payload, such as bare ACKs, still count and update state but store
        // nothing.
        if (payload.Length == 0) return;

        var dict = forward ? ab : ba;
        // A retransmitted segment with a seen sequence number keeps the first payload and adds no
        // bytes.
        if (!dict.ContainsKey(seq))
        {
            dict[seq] = payload;
            PayloadBytes += payload.Length;
        }
    }

    public byte[] DirectionAtoB() => Join(ab);
    public byte[] DirectionBtoA() => Join(ba);

    private static byte[] Join(SortedDictionary<uint, byte[]> map)
    {
        using var ms = new MemoryStream();
        // Segments are written back to back with no check for gaps or overlaps.
        foreach (var part in map.Values) ms.Write(part);
        return ms.ToArray();
    }

    /// <summary>Printable preview of a stream side.</summary>
    public static string Preview(byte[] data)
    {
        if (data.Length == 0) return "(No TCP payload data reconstructed in this direction.)";
        var sb = new StringBuilder();
        // Only the first 256 KiB is rendered; a truncation marker follows when the data is longer.
        const int max = 256 * 1024;
        foreach (var b in data.Take(max))
        {
            // Tab, LF, CR and printable ASCII pass through; any other byte, such as 0x00, becomes
            // '.'.
            if (b == 9 || b == 10 || b == 13 || (b >= 32 && b <= 126)) sb.Append((char)b);
            else sb.Append('.');
        }
        if (data.Length > max) sb.Append("\r\n\r\n[Preview truncated]");
        return sb.ToString();
    }
}
