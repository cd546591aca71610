/*
 * Scans both reassembled byte streams of each TCP conversation for HTTP/1.x response messages and
 * turns each message body into a file object. Extract calls ParseDirection once per direction.
 * ParseDirection finds a start line and splits the headers. It takes the body by chunked decoding,
 * by Content-Length, or up to the next start line, then resumes scanning after that body. FileName
 * picks a name from Content-Disposition or from the content type, and the byte-search helpers
 * drive every lookup.
 */
using ValmeRia.Core;
using System.Text;
using System.Globalization;

namespace ValmeRia.App;

/// <summary>
/// Id joins the conversation key, the direction text and the start line's byte offset, so messages
/// in one stream get distinct ids; Size always equals the Data length.
/// </summary>
internal sealed record HttpFileObject(
    string Id,
    string Conversation,
    string Direction,
    int StatusCode,
    string ContentType,
    string FileName,
    int Size,
    bool Complete,
    byte[] Data,
    string Headers)
{
    public string Status => Complete ? "Complete" : "Partial";
}

internal static class HttpFileExtractor
{
    public static List<HttpFileObject> Extract(IEnumerable<TcpConversation> conversations)
    {
        var result = new List<HttpFileObject>();
        foreach (var conversation in conversations)
        {
            ParseDirection(conversation, conversation.DirectionAtoB(),
                $"{conversation.EndpointA} → {conversation.EndpointB}", result);
            ParseDirection(conversation, conversation.DirectionBtoA(),
                $"{conversation.EndpointB} → {conversation.EndpointA}", result);
        }
        return result;
    }

    private static void ParseDirection(
        TcpConversation conversation,
        byte[] stream,
        string direction,
        List<HttpFileObject> result)
    {
        // off is where the next search begins; ordinal counts the messages found in this direction
        // and numbers the fallback file names.
        var off = 0;
        var ordinal = 0;
        while (off < stream.Length)
        {
            // A request line such as "GET / HTTP/1.1" also contains this marker; its first header
            // line is then just "HTTP/1.1", TryStatus rejects it, and scanning skips past that
            // header block.
            var begin = IndexOfAscii(stream, "HTTP/1.", off);
            if (begin < 0) break;
            // Without the blank line that closes the header block, the message is cut off and
            // scanning of this direction stops.
            var headerEnd = IndexOf(stream, [13, 10, 13, 10], begin);
            if (headerEnd < 0) break;
            var bodyStart = headerEnd + 4;
            // Latin1 maps every byte to one character, so no header byte is lost or replaced.
            var headerText = Encoding.Latin1.GetString(stream, begin, headerEnd - begin);
            var lines = headerText.Split(["\r\n"], StringSplitOptions.None);
            if (lines.Length == 0 || !TryStatus(lines[0], out var status))
            {
                off = bodyStart;
                continue;
            }

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in lines.Skip(1))
            {
                var colon = raw.IndexOf(':');
                // Lines with no colon, or starting with one, are ignored; a repeated header keeps
                // its last value.
                if (colon <= 0) continue;
                headers[raw[..colon].Trim()] = raw[(colon + 1)..].Trim();
            }

            headers.TryGetValue("Content-Type", out var contentType);
            contentType ??= "application/octet-stream";
            headers.TryGetValue("Content-Disposition", out var disposition);
            // When both are present, chunked framing is used ahead of Content-Length, as the
            // branch order shows.
            var chunked = headers.TryGetValue("Transfer-Encoding", out var te)
                && te.Contains("chunked", StringComparison.OrdinalIgnoreCase);
            int? declaredLength = null;
            // A negative or non-numeric Content-Length counts as absent.
            if (headers.TryGetValue("Content-Length", out var cl)
                && int.TryParse(cl, out var parsed)
                && parsed >= 0)
                declaredLength = parsed;

            byte[] body;
            bool complete;
            int next;
            if (chunked)
            {
                DecodeChunked(stream, bodyStart, out body, out complete, out next);
            }
            else if (declaredLength is int length)
            {
                // For example, Content-Length 500 with only 300 bytes after the header gives a
                // 300-byte partial body, and scanning resumes at bodyStart + 300.
                var available = Math.Max(0, stream.Length - bodyStart);
                var take = Math.Min(length, available);
                body = stream.AsSpan(bodyStart, take).ToArray();
                complete = take == length;
                next = bodyStart + take;
            }
            else
            {
                // With neither framing, the body runs to the next marker or the stream end and is
                // always partial, since its true end is unknown.
                var nextHttp = IndexOfAscii(stream, "HTTP/1.", bodyStart);
                var end = nextHttp >= 0 ? nextHttp : stream.Length;
                body = stream.AsSpan(bodyStart, Math.Max(0, end - bodyStart)).ToArray();
                complete = false;
                next = end;
            }

            // The ordinal also advances when Content-Disposition supplies the name.
            var fileName = FileName(disposition, contentType, ordinal++);
            result.Add(new HttpFileObject(
                $"{conversation.Key}|{direction}|{begin}",
                conversation.Display,
                direction,
                status,
                contentType,
                fileName,
                body.Length,
                complete,
                body,
                headerText));
            // The resume point is never before the body start, so each pass moves past the header
            // just parsed.
            off = Math.Max(next, bodyStart);
        }
    }

    /// <summary>
    /// The code is the second space-separated token, so "HTTP/1.1 404 Not Found" gives 404.
    /// </summary>
    private static bool TryStatus(string line, out int status)
    {
        status = 0;
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length >= 2 && parts[0].StartsWith("HTTP/1.")
            && int.TryParse(parts[1], out status);
    }

    /// <summary>
    /// Only the parameters after the first semicolon are checked, skipping the disposition type.
    /// "attachment; filename=\"a.pdf\"" gives a.pdf. A filename* parameter does not match the
    /// prefix and is not used.
    /// </summary>
    private static string FileName(string? disposition, string contentType, int ordinal)
    {
        if (!string.IsNullOrWhiteSpace(disposition))
        {
            foreach (var raw in disposition.Split(';').Skip(1))
            {
                var part = raw.Trim();
                if (part.StartsWith("filename=", StringComparison.OrdinalIgnoreCase))
                {
                    var value = part[9..].Trim().Trim('"');
                    if (value.Length > 0) return Safe(value);
                }
            }
        }
        // Only the media type before any parameters counts. For the third message, "text/html;
        // charset=utf-8" gives "http-object-3.html", and unknown types get ".bin".
        var ext = contentType.Split(';')[0].Trim().ToLowerInvariant() switch
        {
            "text/html" => ".html",
            "text/plain" => ".txt",
            "application/json" => ".json",
            "image/jpeg" => ".jpg",
            "image/png" => ".png",
            "image/gif" => ".gif",
            "image/webp" => ".webp",
            "application/pdf" => ".pdf",
            "application/zip" => ".zip",
            "audio/mpeg" => ".mp3",
            "video/mp4" => ".mp4",
            _ => ".bin"
        };
        return $"http-object-{ordinal + 1}{ext}";
    }

    private static string Safe(string s)
    {
        // The invalid set covers directory separators, so a supplied name cannot point into a
        // subfolder.
        foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
        return s;
    }
    /// <summary>
    /// Reads hex size lines and appends each whole chunk. Complete becomes true only at a zero-size
    /// chunk. Next ends up after the last whole chunk's CRLF, or past the CRLF that follows the
    /// final chunk.
    /// </summary>
    private static void DecodeChunked(
        byte[] d,
        int start,
        out byte[] body,
        out bool complete,
        out int next)
    {
        using var stream = new MemoryStream();
        var off = start;
        complete = false;
        next = start;
        while (off < d.Length)
        {
            var lineEnd = IndexOf(d, [13, 10], off);
            if (lineEnd < 0) break;
            var sizeText = Encoding.ASCII.GetString(d, off, lineEnd - off);
            var semi = sizeText.IndexOf(';');
            if (semi >= 0) sizeText = sizeText[..semi];
            // Chunk extensions after a semicolon are dropped, so "1a;x=y" gives 26; a size line
            // that is not hex stops decoding with what was collected.
            if (!int.TryParse(sizeText.Trim(), NumberStyles.HexNumber, null, out var size) || size < 0)
                break;
            off = lineEnd + 2;
            if (size == 0)
            {
                complete = true;
                // This skips the CRLF after the zero-size chunk, clamped to the stream length.
                next = Math.Min(d.Length, off + 2);
                break;
            }
            // A chunk cut off by the capture ends decoding. The body holds only the whole chunks
            // so far and stays incomplete. Comparing with the bytes left keeps a huge size from
            // overflowing the sum.
            if (size > d.Length - off - 2) break;
            stream.Write(d, off, size);
            off += size;
            // The size check above guarantees that both bytes after the chunk exist; if they are
            // not CRLF, decoding stops incomplete.
            if (d[off] != 13 || d[off + 1] != 10) break;
            off += 2;
            next = off;
        }
        body = stream.ToArray();
    }

    private static int IndexOfAscii(byte[] d, string text, int start)
        => IndexOf(d, Encoding.ASCII.GetBytes(text), start);

    /// <summary>
    /// A plain forward scan returns the first match at or after start, or -1. A negative start is
    /// treated as 0, and a start too close to the end finds nothing.
    /// </summary>
    private static int IndexOf(byte[] d, byte[] needle, int start)
    {
        for (var i = Math.Max(0, start); i <= d.Length - needle.Length; i++)
        {
            var match = true;
            for (var j = 0; j < needle.Length; j++)
                if (d[i + j] != needle[j]) { match = false; break; }
            if (match) return i;
        }
        return -1;
    }
}
