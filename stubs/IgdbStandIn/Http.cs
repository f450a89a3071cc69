// Part of the IGDB stand-in (see Program.cs): just enough HTTP/1.1 for the proxy and its tunnels.
using System.Text;

namespace IgdbStandIn;

/// <summary>
/// Reads one HTTP/1.1 request byte by byte up to the blank line, takes the body by Content-Length
/// or chunked encoding, and splits the target into path and query; writes each response with a
/// fixed Content-Length and flushes it.
/// </summary>
internal static class Http
{
    public sealed record Request(string Method, string Target, string Path, string Query,
        Dictionary<string, string> Headers, byte[] Body);

    /// <summary>Reads one request; null when the peer closed the connection first.</summary>
    public static async Task<Request?> ReadRequestAsync(Stream stream)
    {
        var head = await ReadHeadAsync(stream);
        if (head == null) return null;
        var lines = head.Split("\r\n");
        var start = lines[0].Split(' ');
        if (start.Length < 3) throw new IOException($"Bad request line '{lines[0]}'");
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in lines.Skip(1))
        {
            var colon = line.IndexOf(':');
            if (colon > 0) headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
        }

        byte[] body;
        if (headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Contains("chunked", StringComparison.OrdinalIgnoreCase))
        {
            using var collected = new MemoryStream();
            while (true)
            {
                var size = Convert.ToInt32((await ReadLineAsync(stream)).Split(';')[0].Trim(), 16);
                if (size > 0) collected.Write(await ReadExactlyAsync(stream, size));
                await ReadLineAsync(stream);
                if (size == 0) break;
            }
            body = collected.ToArray();
        }
        else
        {
            body = await ReadExactlyAsync(stream, headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0);
        }

        var target = start[1];
        var question = target.IndexOf('?');
        return new Request(start[0].ToUpperInvariant(), target,
            question < 0 ? target : target[..question], question < 0 ? "" : target[(question + 1)..], headers, body);
    }

    public static async Task WriteResponseAsync(Stream stream, int status, string contentType, byte[] body)
    {
        // Any status not listed here, such as 500, is sent with the reason phrase Not Found,
        // unlike the standard HTTP phrases.
        var reason = status switch { 200 => "OK", 400 => "Bad Request", 401 => "Unauthorized", 403 => "Forbidden", _ => "Not Found" };
        var head = $"HTTP/1.1 {status} {reason}\r\nContent-Type: {contentType}\r\nContent-Length: {body.Length}\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
        await stream.WriteAsync(body);
        await stream.FlushAsync();
    }

    private static async Task<string?> ReadHeadAsync(Stream stream)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (bytes.Count < 4 || bytes[^4] != '\r' || bytes[^3] != '\n' || bytes[^2] != '\r' || bytes[^1] != '\n')
        {
            if (await stream.ReadAsync(one) == 0) return bytes.Count == 0 ? null : throw new IOException("Connection closed mid-request");
            bytes.Add(one[0]);
        }
        return Encoding.ASCII.GetString(bytes.ToArray(), 0, bytes.Count - 4);
    }

    private static async Task<string> ReadLineAsync(Stream stream)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (bytes.Count < 2 || bytes[^2] != '\r' || bytes[^1] != '\n')
        {
            if (await stream.ReadAsync(one) == 0) throw new IOException("Connection closed mid-body");
            bytes.Add(one[0]);
        }
        return Encoding.ASCII.GetString(bytes.ToArray(), 0, bytes.Count - 2);
    }

    private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count)
    {
        var buffer = new byte[count];
        await stream.ReadExactlyAsync(buffer);
        return buffer;
    }
}
