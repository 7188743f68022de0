// STAND-IN: an OpenAI-compatible chat backend for local runs and tests. No model is behind it:
// each reply is computed from the request, so that every caller's own reply parser runs its normal path.
//   GET  [/v1]/models            -> {"data":[{"id":"stand-in"}]}
//   POST [/v1]/chat/completions  -> choices[0].message.content and usage (word counts), 400 for a malformed body
// Start: dotnet run --project stubs/OpenAiBackend -- [--port N]   (127.0.0.1; port 0 or none picks a free one)
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace OpenAiBackend;

public static class Server
{
    public const string ModelId = "stand-in";

    public static int Main(string[] args)
    {
        int port = 0;
        int at = Array.IndexOf(args, "--port");
        if (at >= 0 && at + 1 < args.Length) port = int.Parse(args[at + 1]);
        using var listener = Start(port, out var url);
        Console.WriteLine($"listening on {url}");
        Console.Out.Flush();
        new ManualResetEvent(false).WaitOne();
        return 0;
    }

    /// Starts serving on 127.0.0.1 (a free port when port is 0) and returns the running listener.
    public static HttpListener Start(int port, out string url)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        url = $"http://127.0.0.1:{port}/v1";
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { break; }
                _ = Task.Run(() => Handle(context));
            }
        });
        return listener;
    }

    private static void Handle(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.TrimEnd('/');
        if (path.StartsWith("/v1")) path = path.Substring(3);
        int status = 200;
        string body;
        if (context.Request.HttpMethod == "GET" && path == "/models")
        {
            // Each model entry carries only id and object, whereas the OpenAI model list also
            // gives created and owned_by.
            body = JsonSerializer.Serialize(new { @object = "list", data = new[] { new { id = ModelId, @object = "model" } } });
        }
        else if (context.Request.HttpMethod == "POST" && path == "/chat/completions")
        {
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            (status, body) = ChatCompletion(reader.ReadToEnd());
        }
        else
        {
            status = 404;
            body = Error("no such route: " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
        }
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// Errors carry only a message, whereas the OpenAI error object also has type, param and code.
    /// </summary>
    private static string Error(string message) => JsonSerializer.Serialize(new { error = new { message } });

    internal static (int, string) ChatCompletion(string requestBody)
    {
        var messages = new List<string>();
        // With no max_tokens, the reply is capped at 256 words, and the cap counts words rather
        // than tokens; the OpenAI API applies no such default.
        int maxTokens = 256;
        string model = ModelId;
        try
        {
            using var doc = JsonDocument.Parse(requestBody);
            var root = doc.RootElement;
            if (!root.TryGetProperty("messages", out var list) || list.ValueKind != JsonValueKind.Array || list.GetArrayLength() == 0)
                return (400, Error("'messages' must be a non-empty array"));
            foreach (var message in list.EnumerateArray())
                messages.Add(ContentText(message));
            // Only messages, max_tokens and model are read. Any other option, such as stream or
            // temperature, is ignored, so a streaming request still gets one plain JSON body
            // rather than server-sent events.
            if (root.TryGetProperty("max_tokens", out var max) && max.ValueKind == JsonValueKind.Number) maxTokens = max.GetInt32();
            if (root.TryGetProperty("model", out var m) && m.ValueKind == JsonValueKind.String) model = m.GetString();
        }
        catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is FormatException)
        {
            return (400, Error("malformed request body: " + ex.Message));
        }

        string prompt = messages[^1];
        string reply = Cap(Reply(prompt, string.Join("\n", messages)), maxTokens);
        int promptTokens = messages.Sum(CountWords);
        int completionTokens = CountWords(reply);
        // finish_reason is always "stop", even when Cap has cut the reply, where OpenAI reports
        // "length". The id is a hash of the request body, so identical requests get identical ids,
        // there is no created timestamp, and the requested model name is echoed back unchanged.
        var response = new
        {
            id = "chatcmpl-" + ((uint)StableHash(requestBody)).ToString("x8"),
            @object = "chat.completion",
            model,
            choices = new[] { new { index = 0, message = new { role = "assistant", content = reply }, finish_reason = "stop" } },
            usage = new { prompt_tokens = promptTokens, completion_tokens = completionTokens, total_tokens = promptTokens + completionTokens },
        };
        return (200, JsonSerializer.Serialize(response));
    }

    private static string ContentText(JsonElement message)
    {
        if (!message.TryGetProperty("content", out var content)) throw new FormatException("a message has no content");
        if (content.ValueKind == JsonValueKind.String) return content.GetString();
        if (content.ValueKind == JsonValueKind.Array)
            return string.Join("\n", content.EnumerateArray()
                .Where(p => p.TryGetProperty("text", out _)).Select(p => p.GetProperty("text").GetString()));
        // A null content, which OpenAI accepts on assistant messages that carry tool calls, ends
        // up here and turns the whole request into a 400.
        throw new FormatException("message content must be a string or an array of parts");
    }

    // ---- replies -------------------------------------------------------------------------

    private static readonly Regex JudgeDims = new(@"on these dimensions: (?<dims>[^\r\n]*?)\.\r?\n");
    private static readonly Regex JudgeRange = new(@"score from (?<lo>-?\d+(\.\d+)?) \(worst\) to (?<hi>-?\d+(\.\d+)?) \(best\)");
    private static readonly Regex ScaleRange = new(@"on a scale from (?<lo>\d+) \(worst\) to (?<hi>\d+) \(best\)");
    private static readonly Regex CriterionForm = new(@"'(?<name>[A-Z][a-z]+): <n>'");

    internal static string Reply(string prompt, string conversation)
    {
        // LLM-judge prompt: raw JSON with one scored entry per dimension, in the stated range.
        var dims = JudgeDims.Match(prompt);
        var range = JudgeRange.Match(prompt);
        if (dims.Success && range.Success)
        {
            double lo = double.Parse(range.Groups["lo"].Value, System.Globalization.CultureInfo.InvariantCulture);
            double hi = double.Parse(range.Groups["hi"].Value, System.Globalization.CultureInfo.InvariantCulture);
            string instruction = Section(prompt, "## Instruction", "## Response");
            string response = Section(prompt, "## Response", null);
            double overlap = Overlap(instruction, response);
            var result = new Dictionary<string, object>();
            foreach (var dim in dims.Groups["dims"].Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                result[dim] = new { analysis = $"{Math.Round(overlap * 100)}% of the instruction's words are answered in the response", score = Math.Round(lo + overlap * (hi - lo)) };
            return JsonSerializer.Serialize(result);
        }

        // Answer-verifier prompt: a single number in [0,1].
        if (prompt.StartsWith("You are a strict answer verifier."))
        {
            string question = Section(prompt, "Question:", "Candidate answer:");
            string candidate = Section(prompt, "Candidate answer:", "Score the candidate");
            return Overlap(question, candidate).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        // Rubric prompts of the quality evaluators (stubs/EvaluationQuality): "on a scale from 1 (worst) to
        // 5 (best)", with the request and the response under "## Request" and "## Response". A prompt that
        // asks for "<S2>" tags gets the score inside them; one that names criteria as 'Name: <n>' gets a line
        // for each; otherwise the score stands alone on the first line.
        var scale = ScaleRange.Match(prompt);
        if (scale.Success)
        {
            int lo = int.Parse(scale.Groups["lo"].Value), hi = int.Parse(scale.Groups["hi"].Value);
            double overlap = Overlap(Section(prompt, "## Request", "## "), Section(prompt, "## Response", null));
            int score = (int)Math.Round(lo + overlap * (hi - lo));
            string reason = $"{Math.Round(overlap * 100)}% of the request's words are taken up in the response.";
            if (prompt.Contains("<S2>")) return $"<S0>{reason}</S0><S1>Scored by overlap.</S1><S2>{score}</S2>";
            var criteria = CriterionForm.Matches(prompt).Select(m => m.Groups["name"].Value).Distinct().ToList();
            if (criteria.Count > 0) return string.Join("\n", criteria.Select(c => $"{c}: {score}")) + "\n" + reason;
            return score + "\n" + reason;
        }

        // Anything else: a short answer made of the prompt's own most frequent words.
        var words = Words(prompt).GroupBy(w => w).OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal)
            .Select(g => g.Key).Take(12).ToList();
        return words.Count == 0 ? "I have nothing to answer." : "Answer: " + string.Join(" ", words) + ".";
    }

    private static string Section(string text, string start, string end)
    {
        int s = text.IndexOf(start, StringComparison.Ordinal);
        if (s < 0) return "";
        s += start.Length;
        int e = end == null ? -1 : text.IndexOf(end, s, StringComparison.Ordinal);
        return (e < 0 ? text.Substring(s) : text.Substring(s, e - s)).Trim();
    }

    private static readonly HashSet<string> Stop = new(StringComparer.Ordinal)
    {
        "the", "a", "an", "and", "or", "of", "to", "in", "on", "for", "is", "are", "was", "be", "it", "this", "that", "with", "as", "at", "by", "what", "does", "do", "you", "your", "i",
    };

    private static IEnumerable<string> Words(string text) =>
        Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}]+").Select(m => m.Value).Where(w => !Stop.Contains(w));

    /// Share of the distinct words of `reference` that also stand in `candidate`.
    internal static double Overlap(string reference, string candidate)
    {
        var wanted = Words(reference).ToHashSet();
        if (wanted.Count == 0) return 0.0;
        var have = Words(candidate).ToHashSet();
        return (double)wanted.Count(have.Contains) / wanted.Count;
    }

    private static int CountWords(string text) => text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;

    private static string Cap(string reply, int maxTokens)
    {
        var words = reply.Split(' ');
        return words.Length <= maxTokens ? reply : string.Join(" ", words.Take(Math.Max(1, maxTokens)));
    }

    private static int StableHash(string text)
    {
        unchecked
        {
            int h = 17;
            foreach (char c in text) h = h * 31 + c;
            return h;
        }
    }
}
