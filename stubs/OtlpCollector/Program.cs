// STAND-IN: an OTLP collector for local runs and tests. It accepts the three OTLP/gRPC Export calls
// (logs, traces, metrics) over HTTP/2 without TLS on 127.0.0.1, counts the log records, spans and
// metrics in each request by walking the protobuf wire format, answers with an empty export response,
// and prints a running count per signal. It stores nothing else.
// Start: dotnet run --project stubs/OtlpCollector -- [--port N]   (default 4317; it prints its endpoint)
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace OtlpCollector;

public static class Program
{
    // gRPC method path -> the signal it carries. The three requests share one shape:
    // field 1 = Resource{Logs,Spans,Metrics}, its field 2 = Scope{...}, whose field 2 = the items.
    private static readonly Dictionary<string, string> Services = new()
    {
        ["/opentelemetry.proto.collector.logs.v1.LogsService/Export"] = "logs",
        ["/opentelemetry.proto.collector.trace.v1.TraceService/Export"] = "spans",
        ["/opentelemetry.proto.collector.metrics.v1.MetricsService/Export"] = "metrics",
    };

    private static readonly ConcurrentDictionary<string, long> Received = new();

    public static void Main(string[] args)
    {
        int port = 4317;
        int at = Array.IndexOf(args, "--port");
        if (at >= 0 && at + 1 < args.Length) port = int.Parse(args[at + 1]);

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, port, o => o.Protocols = HttpProtocols.Http2));
        var app = builder.Build();
        foreach (var (path, signal) in Services)
            app.MapPost(path, context => Export(context, signal));
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"OTLP collector listening on http://127.0.0.1:{port}"));
        app.Run();
    }

    private static async Task Export(HttpContext context, string signal)
    {
        using var body = new MemoryStream();
        await context.Request.Body.CopyToAsync(body);
        var frame = body.ToArray();
        long items = 0;
        // gRPC framing: 1 byte compressed flag, 4 bytes big-endian length, then the message.
        if (frame.Length >= 5 && frame[0] == 0)
            items = CountItems(new ArraySegment<byte>(frame, 5, frame.Length - 5));
        long total = Received.AddOrUpdate(signal, items, (_, n) => n + items);
        Console.WriteLine($"received {items} {signal} (total: {string.Join(", ", Services.Values.Select(s => $"{s}={Received.GetValueOrDefault(s)}"))})");

        context.Response.ContentType = "application/grpc";
        context.Response.AppendTrailer("grpc-status", "0");
        await context.Response.Body.WriteAsync(new byte[] { 0, 0, 0, 0, 0 });
    }

    private static long CountItems(ArraySegment<byte> request)
    {
        long count = 0;
        foreach (var resource in Fields(request, 1))
            foreach (var scope in Fields(resource, 2))
                count += Fields(scope, 2).Count();
        return count;
    }

    /// The length-delimited values of one field number in a protobuf message; other fields are skipped.
    private static IEnumerable<ArraySegment<byte>> Fields(ArraySegment<byte> message, int wanted)
    {
        int pos = 0;
        var result = new List<ArraySegment<byte>>();
        while (pos < message.Count)
        {
            ulong key = Varint(message, ref pos);
            int field = (int)(key >> 3), wire = (int)(key & 7);
            switch (wire)
            {
                case 0: Varint(message, ref pos); break;
                case 1: pos += 8; break;
                case 5: pos += 4; break;
                case 2:
                    int length = (int)Varint(message, ref pos);
                    if (field == wanted) result.Add(message.Slice(pos, length));
                    pos += length;
                    break;
                default: return result;
            }
        }
        return result;
    }

    private static ulong Varint(ArraySegment<byte> data, ref int pos)
    {
        ulong value = 0;
        for (int shift = 0; pos < data.Count; shift += 7)
        {
            byte b = data[pos++];
            value |= (ulong)(b & 0x7F) << shift;
            if ((b & 0x80) == 0) break;
        }
        return value;
    }
}
