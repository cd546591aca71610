/*
 * Groups TCP segments from raw Ethernet frames into conversations keyed by their two endpoints.
 * Add parses a frame with TryTcp, builds a key that ignores direction, creates a TcpConversation
 * the first time a key appears, and passes it the segment along with its direction. Frames that
 * are not TCP return null and change nothing. Clear empties the table.
 */
using System.Collections.Generic;
using System.Net;

namespace ValmeRia.App;

internal sealed class TcpStreamTracker
{
    private readonly Dictionary<string, TcpConversation> streams = new();
    public IReadOnlyCollection<TcpConversation> Streams => streams.Values;
    public void Clear() => streams.Clear();

    public TcpConversation? Add(byte[] frame, DateTime timestamp)
    {
        if (!TryTcp(frame, out string src, out string dst, out int sp, out int dp, out uint seq, out byte flags, out byte[] payload)) return null;
        string a = $"{src}:{sp}", b = $"{dst}:{dp}";
        bool forward = string.CompareOrdinal(a, b) <= 0;
        string key = forward ? a + " <-> " + b : b + " <-> " + a;
        if (!streams.TryGetValue(key, out var stream))
        {
            // The conversation is created with the first-seen frame's timestamp and with its
            // endpoints in key order.
            stream = new TcpConversation(key, forward ? a : b, forward ? b : a, timestamp);
            streams[key] = stream;
        }
        stream.Add(forward, seq, payload, timestamp, flags);
        return stream;
    }

    private static bool TryTcp(byte[] d, out string s, out string t, out int sp, out int dp, out uint seq, out byte flags, out byte[] payload)
    {
        // Every out value is set first, so each false return leaves them all defined.
        s = t = ""; sp = dp = 0; seq = 0; flags = 0; payload = Array.Empty<byte>();
        if (d.Length < 14) return false;
        int offset = 14;
        ushort type = U16(d, 12);
        // A single 802.1Q tag is skipped by reading the inner type and starting the IP header four
        // bytes later.
        if (type == 0x8100 && d.Length >= 18) { type = U16(d, 16); offset = 18; }
        int ipEnd;
        byte protocol;
        if (type == 0x0800)
        {
            if (d.Length < offset + 20) return false;
            int ihl = (d[offset] & 0x0F) * 4;
            if (ihl < 20 || d.Length < offset + ihl) return false;
            // A later fragment (nonzero offset) holds no TCP header.
            if ((U16(d, offset + 6) & 0x1FFF) != 0) return false;
            protocol = d[offset + 9];
            s = new IPAddress(d.AsSpan(offset + 12, 4)).ToString();
            t = new IPAddress(d.AsSpan(offset + 16, 4)).ToString();
            int total = U16(d, offset + 2);
            // Capping at the IP total length drops Ethernet padding: a 60-byte frame with a total
            // length of 40 ends at 54 and leaves no payload.
            ipEnd = Math.Min(d.Length, offset + Math.Max(total, ihl));
            offset += ihl;
        }
        else if (type == 0x86DD)
        {
            if (d.Length < offset + 40) return false;
            // Extension headers are not walked, so only packets whose fixed next header is 6 are
            // accepted.
            protocol = d[offset + 6];
            s = new IPAddress(d.AsSpan(offset + 8, 16)).ToString();
            t = new IPAddress(d.AsSpan(offset + 24, 16)).ToString();
            int payloadLength = U16(d, offset + 4);
            ipEnd = Math.Min(d.Length, offset + 40 + payloadLength);
            offset += 40;
        }
        else return false;
        if (protocol != 6 || d.Length < offset + 20) return false;
        sp = U16(d, offset);
        dp = U16(d, offset + 2);
        seq = U32(d, offset + 4);
        // The high nibble of byte 12 counts 32-bit words: 0x50 gives 20 bytes and 0x80 gives 32.
        int tcpHeader = ((d[offset + 12] >> 4) & 0x0F) * 4;
        if (tcpHeader < 20 || d.Length < offset + tcpHeader) return false;
        flags = d[offset + 13];
        // Clamped at zero when the TCP header reaches past ipEnd, and then payload stays the empty
        // array.
        int tcpPayloadLength = Math.Max(0, ipEnd - (offset + tcpHeader));
        if (tcpPayloadLength > 0)
            payload = d.AsSpan(offset + tcpHeader, tcpPayloadLength).ToArray();
        return true;
    }

    private static ushort U16(byte[] d, int o) => (ushort)((d[o] << 8) | d[o + 1]);
    private static uint U32(byte[] d, int o) => (uint)((d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]);
}
