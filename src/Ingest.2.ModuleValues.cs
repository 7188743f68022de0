using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using Markdig;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

// Module values of Ingest (declared in Ingest.cs). The extension sets and the FUGE magic stand
// in the Types start-up holder and in CorpusCompression; these parts point at them.
public static partial class Ingest
{
    private static readonly ILogger ingestLog = Logging.getLogger("Cyvivex.Ingest");

    private static readonly MarkdownPipeline ingestMarkdigPipeline = new MarkdownPipelineBuilder().Build();

    private static readonly char[] ingestLangDetectSeparators =
        { ' ', '\t', '\n', '\r', '.', ',', ';', ':', '!', '?', '"', '\'', '(', ')', '[', ']' };

    internal static partial ILogger log { get => ingestLog; }

    internal static partial byte[] FugeMagic { get => CorpusCompression.FugeMagic; }

    internal static partial MarkdownPipeline markdigPipeline { get => ingestMarkdigPipeline; }

    internal static partial char[] langDetectSeparators { get => ingestLangDetectSeparators; }

    internal static partial IDictionary<string, string> extToLanguage { get => global::Cyvivex.StartupCode.Types.extensionLanguageMap; }

    internal static partial FSharpSet<string> supportedExtensions { get => global::Cyvivex.StartupCode.Types.supportedExtensions; }

    internal static partial FSharpSet<string> markupExtensions { get => global::Cyvivex.StartupCode.Types.markupExtensions; }

    /// A chat example {"messages":[{"role":..,"content":..},..]} becomes the contents of its
    /// messages, one per line. Lines that are not JSON or hold no message content give None.
    private static partial FSharpOption<string> parseJsonlText(string line)
    {
        try
        {
            using var doc = JsonDocument.Parse(line);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("messages", out var messages)
                || messages.ValueKind != JsonValueKind.Array)
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (var message in messages.EnumerateArray())
            {
                if (message.ValueKind == JsonValueKind.Object
                    && message.TryGetProperty("content", out var content)
                    && content.ValueKind == JsonValueKind.String)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('\n');
                    }

                    sb.Append(content.GetString());
                }
            }

            return sb.Length > 0 ? FSharpOption<string>.Some(sb.ToString()) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
