/*
 * Turns a raw Ethernet frame into a DecodedPacket. Decode reads the Ethernet header and dispatches
 * on EtherType to the IPv4, IPv6 or ARP parser, and the IP parsers hand off to Transport for TCP,
 * UDP or ICMP. Decode creates one list of detail groups, and each layer appends its own group to
 * it, so the result lists layers in wire order. A failure at any layer returns Unknown, which
 * carries only its own message group. Hex separately renders raw bytes as a hex dump.
 */
using System.Net;
using System.Text;
using ValmeRia.Core;

namespace ValmeRia.App;

internal static class PacketDecoder
{
    /// <summary>
    /// Any exception thrown while parsing, such as an out-of-range index, becomes an Unknown result
    /// instead of reaching the caller.
    /// </summary>
    public static DecodedPacket Decode(byte[] data)
    {
        try
        {
            // The Ethernet header is 14 bytes: two 6-byte MAC addresses, then the 2-byte
            // EtherType.
            if (data.Length < 14) return Unknown("Truncated Ethernet frame");
            var destinationMac = Mac(data, 0); var sourceMac = Mac(data, 6);
            var type = U16(data, 12);
            var details = new List<DetailGroup>
            {
                new("Ethernet II", new[]{$"Source: {sourceMac}", $"Destination: {destinationMac}", $"Type: 0x{type:X4}"})
            };

            // Unrecognized types, including 802.1Q VLAN tags (0x8100), get a row labelled with the
            // raw EtherType and with the MAC addresses as endpoints.
            return type switch
            {
                0x0800 => IPv4(data, 14, details),
                0x86DD => IPv6(data, 14, details),
                0x0806 => Arp(data, 14, details),
                _ => new DecodedPacket($"0x{type:X4}", sourceMac, destinationMac, "", "", $"EtherType 0x{type:X4}", details)
            };
        }
        catch (Exception ex)
        {
            return Unknown("Decode error: " + ex.Message);
        }
    }

    private static DecodedPacket IPv4(byte[] d, int o, List<DetailGroup> g)
    {
        if (d.Length < o + 20) return Unknown("Truncated IPv4");
        // The low nibble counts 32-bit words, so a first byte of 0x45 gives 20 bytes and 0x46
        // gives 24.
        int ihl = (d[o] & 0x0F) * 4;
        // A value below 20 means a malformed header, and the whole header, options included, must
        // lie inside the frame.
        if (ihl < 20 || d.Length < o + ihl) return Unknown("Invalid IPv4 header");
        string src = new IPAddress(d.AsSpan(o + 12, 4)).ToString();
        string dst = new IPAddress(d.AsSpan(o + 16, 4)).ToString();
        byte protocol = d[o + 9];
        g.Add(new DetailGroup("Internet Protocol Version 4", new[]
        {
            $"Source: {src}", $"Destination: {dst}", $"Header length: {ihl} bytes", $"TTL: {d[o + 8]}", $"Protocol: {protocol}"
        }));
        // Options are skipped by starting the transport layer at o + ihl rather than o + 20. A
        // later fragment (nonzero offset) holds no transport header, so it gets the generic row.
        bool laterFragment = (U16(d, o + 6) & 0x1FFF) != 0;
        // For ICMP, the name is still reported, but no type/code group is added, because fewer
        // than two bytes remain past d.Length.
        return Transport(d, laterFragment ? d.Length : o + ihl, protocol, src, dst, g);
    }

    private static DecodedPacket IPv6(byte[] d, int o, List<DetailGroup> g)
    {
        if (d.Length < o + 40) return Unknown("Truncated IPv6");
        string src = new IPAddress(d.AsSpan(o + 8, 16)).ToString();
        string dst = new IPAddress(d.AsSpan(o + 24, 16)).ToString();
        // Extension headers are not walked, so a packet whose fixed header names one is reported
        // by that number in the generic row.
        byte next = d[o + 6];
        g.Add(new DetailGroup("Internet Protocol Version 6", new[]
        {
            $"Source: {src}", $"Destination: {dst}", $"Hop limit: {d[o + 7]}", $"Next header: {next}"
        }));
        return Transport(d, o + 40, next, src, dst, g);
    }

    /// <summary>
    /// p is the IP protocol number, and s and t are the formatted addresses. Each branch checks its
    /// minimum header length before reading, so a short TCP or UDP header falls through to the
    /// generic row.
    /// </summary>
    private static DecodedPacket Transport(byte[] d, int o, byte p, string s, string t, List<DetailGroup> g)
    {
        if (p == 6 && d.Length >= o + 20) // TCP
        {
            int source = U16(d, o), destination = U16(d, o + 2);
            // The result is empty when neither port is listed, which leaves Info blank.
            string service = Service(source, destination);
            g.Add(new DetailGroup("Transmission Control Protocol", new[]
            {
                $"Source port: {source}", $"Destination port: {destination}", $"Sequence: {U32(d, o + 4)}",
                $"Acknowledgment: {U32(d, o + 8)}", $"Flags: 0x{d[o + 13]:X2}"
            }));
            return new DecodedPacket("TCP", s, t, source.ToString(), destination.ToString(), service, g);
        }
        if (p == 17 && d.Length >= o + 8) // UDP
        {
            int source = U16(d, o), destination = U16(d, o + 2);
            string service = Service(source, destination);
            g.Add(new DetailGroup("User Datagram Protocol", new[]
            {
                $"Source port: {source}", $"Destination port: {destination}", $"Length: {U16(d, o + 4)}"
            }));
            return new DecodedPacket("UDP", s, t, source.ToString(), destination.ToString(), service, g);
        }
        if (p is 1 or 58) // ICMP / ICMPv6
        {
            string name = p == 1 ? "ICMP" : "ICMPv6";
            // The ICMP name is returned even when fewer than two bytes remain; only the detail
            // group is skipped.
            if (d.Length >= o + 2) g.Add(new DetailGroup(name, new[]{$"Type: {d[o]}", $"Code: {d[o + 1]}"}));
            return new DecodedPacket(name, s, t, "", "", name + " packet", g);
        }
        return new DecodedPacket(p.ToString(), s, t, "", "", $"IP protocol {p}", g);
    }

    private static DecodedPacket Arp(byte[] d, int o, List<DetailGroup> g)
    {
        // 28 bytes is the ARP body for Ethernet and IPv4. The hardware and protocol size fields
        // are not read, so the fixed offsets assume 6-byte MACs and 4-byte addresses.
        if (d.Length < o + 28) return Unknown("Truncated ARP");
        int op = U16(d, o + 6);
        string senderMac = Mac(d, o + 8), senderIp = new IPAddress(d.AsSpan(o + 14, 4)).ToString();
        string targetMac = Mac(d, o + 18), targetIp = new IPAddress(d.AsSpan(o + 24, 4)).ToString();
        g.Add(new DetailGroup("Address Resolution Protocol", new[]
        {
            $"Operation: {(op == 1 ? "Request" : op == 2 ? "Reply" : op.ToString())}",
            $"Sender MAC: {senderMac}", $"Sender IP: {senderIp}", $"Target MAC: {targetMac}", $"Target IP: {targetIp}"
        }));
        // Any operation other than 1, not only 2, gets the "is at" text.
        return new DecodedPacket("ARP", senderIp, targetIp, "", "", op == 1 ? $"Who has {targetIp}? Tell {senderIp}" : $"{senderIp} is at {senderMac}", g);
    }

    private static string Service(int a, int b)
    {
        // The source port is tried first only if it is below 1024, then the other port, so
        // 51000 to 443 and 443 to 51000 give HTTPS, and 3306 to 50000 gives MySQL.
        string name = Name(a < 1024 ? a : b);
        return name.Length > 0 ? name : Name(a < 1024 ? b : a);
    }

    /// <summary>
    /// An unlisted port gives an empty string, which Service treats as no match.
    /// </summary>
    private static string Name(int port)
    {
        return port switch
        {
            20 => "FTP data", 21 => "FTP", 22 => "SSH", 23 => "Telnet", 25 => "SMTP", 53 => "DNS",
            67 or 68 => "DHCP", 80 => "HTTP", 110 => "POP3", 123 => "NTP", 143 => "IMAP", 161 => "SNMP",
            389 => "LDAP", 443 => "HTTPS", 445 => "SMB", 993 => "IMAPS", 995 => "POP3S", 1433 => "MSSQL",
            1521 => "Oracle", 1723 => "PPTP", 1883 => "MQTT", 2049 => "NFS", 3306 => "MySQL", 3389 => "RDP",
            5060 => "SIP", 5432 => "PostgreSQL", 5900 => "VNC", 6379 => "Redis", 8080 => "HTTP-alt",
            8443 => "HTTPS-alt", _ => ""
        };
    }

    /// <summary>
    /// Unknown starts a fresh group list, so groups added by earlier layers are not included.
    /// </summary>
    private static DecodedPacket Unknown(string info) => new("Unknown", "", "", "", "", info, new[]{new DetailGroup("Packet", new[]{info})});
    /// <summary>
    /// Reads in big-endian network order: bytes 0x08 0x00 give 0x0800.
    /// </summary>
    private static ushort U16(byte[] d, int o) => (ushort)((d[o] << 8) | d[o + 1]);
    private static uint U32(byte[] d, int o) => (uint)((d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]);
    /// <summary>
    /// Formats six bytes as uppercase hex joined by colons, such as 00:1A:2B:3C:4D:5E.
    /// </summary>
    private static string Mac(byte[] d, int o) => string.Join(":", d.Skip(o).Take(6).Select(x => x.ToString("X2")));

    /// <summary>
    /// Each row shows 16 bytes: a four-digit hex offset, the hex column, then printable characters.
    /// An empty array yields an empty string.
    /// </summary>
    public static string Hex(byte[] data)
    {
        var b = new StringBuilder();
        for (int line = 0; line < data.Length; line += 16)
        {
            b.Append($"{line:X4}  ");
            int count = Math.Min(16, data.Length - line);
            // Missing bytes in the last row are padded with three spaces each so the text column
            // lines up. For 20 bytes, the second row, at 0010, has 4 values and 12 blanks.
            for (int i = 0; i < 16; i++) b.Append(i < count ? $"{data[line + i]:X2} " : "   ");
            b.Append(" ");
            for (int i = 0; i < count; i++)
            {
                byte c = data[line + i];
                // Only bytes 32 through 126 print as themselves; every other byte shows as '.'.
                b.Append(c is >= 32 and <= 126 ? (char)c : '.');
            }
            b.AppendLine();
        }
        return b.ToString();
    }
}
