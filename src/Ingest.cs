/*
 * Turns a directory of mixed files into a list of Document values, and opens token corpus files
 * that start with a 16-byte binary header. discoverDocuments enumerates files and routes each one
 * by extension to a reader. Markdown goes through renderBlock, renderInline and renderProse, which
 * flatten the syntax tree to text, tag prose with a detected language and wrap code in code
 * markers. Most prose paths then run TextCleanup followed by RagCleanup. writeHeader and
 * openCorpusReader share one header layout, readTokens reads 32-bit tokens after it, and
 * applyFimTransform reorders text into prefix, suffix and middle segments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using Markdig;
using Markdig.Helpers;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using VersOne.Epub;

namespace Cyvivex;

public static partial class Ingest
{
    /// <summary>
    /// Sum of the header fields that openCorpusReader reads: 4 magic bytes, a 2-byte version at
    /// offset 4, endianness at 6, token width at 7, and an 8-byte token count at 8.
    /// </summary>
    internal const int HeaderSize = 16;
    internal const ushort FormatVersion = 1;
    internal const byte Endianness = 1;
    /// <summary>
    /// Bytes per token, matching the int elements readTokens fills; it is also the multiplier for
    /// token byte offsets.
    /// </summary>
    internal const byte TokenWidth = 4;
    internal const int MinWordsForDetection = 4;
    /// <summary>
    /// Smallest share of stop words that the best language must reach. With 10 words, 2 stop words
    /// score 0.2 and pass, while 1 scores 0.1 and gives None.
    /// </summary>
    internal const double LangDetectionThreshold = 0.12;

    internal static partial ILogger log { get; }

    internal static partial byte[] FugeMagic { get; }

    internal static partial MarkdownPipeline markdigPipeline { get; }

    internal static partial char[] langDetectSeparators { get; }

    internal static partial IDictionary<string, string> extToLanguage { get; }

    internal static partial FSharpSet<string> supportedExtensions { get; }

    internal static partial FSharpSet<string> markupExtensions { get; }

    /// <summary>
    /// tryParseJsonlLine hands each non-blank line to this; a null (None) result means the line
    /// yields no document.
    /// </summary>
    private static partial FSharpOption<string> parseJsonlText(string line);

    /// <summary>
    /// Returns the best matching natural language when its share of known words reaches the threshold.
    /// </summary>
    public static FSharpOption<string> detectTextLanguage(string text)
    {
        // Null, empty or whitespace-only text gives None, which is null at runtime for
        // FSharpOption.
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Words are lowercased before matching, so "The" and "the" count the same against each
        // stop word set.
        var words = text.Split(langDetectSeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(word => word.ToLowerInvariant())
            .ToArray();
        // Fewer than four non-empty words give None without any scoring.
        if (words.Length < MinWordsForDetection)
        {
            return null;
        }

        double total = words.Length;
        // Each language scores the fraction of all words found in its stop word set. For example,
        // 3 hits among 10 words gives 0.3. A word repeated in the text counts once per occurrence.
        var scores = Types.KnownNaturalLanguages.languages
            .Select(entry => (Name: entry.TokenTag, Score: words.Count(word => entry.StopWords.Contains(word)) / total))
            .ToList();
        // An empty language table throws ArgumentException with the F# empty-input message,
        // instead of returning None.
        if (scores.Count == 0)
        {
            throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputSequenceEmptyString, "list");
        }

        var best = scores[0];
        // The strict greater-than keeps the earlier language on a tie, so table order breaks ties.
        foreach (var score in scores.Skip(1))
        {
            if (score.Score > best.Score)
            {
                best = score;
            }
        }

        if (best.Score < LangDetectionThreshold)
        {
            return null;
        }

        return FSharpOption<string>.Some(best.Name);
    }

    /// <summary>
    /// Flattens an inline tree to plain text. Images are dropped along with their alt text, links
    /// keep only their visible child text and not the URL, and code spans keep their content
    /// without backticks. Case order matters because LinkInline is a ContainerInline and would
    /// otherwise be handled by the generic branch. Inline kinds that match no case add nothing.
    /// </summary>
    internal static void renderInline(Inline inline, StringBuilder sb)
    {
        switch (inline)
        {
            case null:
                return;
            case LiteralInline literal:
                sb.Append(literal.Content.ToString());
                return;
            case LinkInline link:
                if (link.IsImage)
                {
                    return;
                }

                for (var child = link.FirstChild; child != null; child = child.NextSibling)
                {
                    renderInline(child, sb);
                }

                return;
            case LineBreakInline:
                sb.Append('\n');
                return;
            case CodeInline code:
                sb.Append(code.Content);
                return;
            case ContainerInline container:
                for (var child = container.FirstChild; child != null; child = child.NextSibling)
                {
                    renderInline(child, sb);
                }

                return;
        }
    }

    /// <summary>
    /// FencedCodeBlock must come before CodeBlock because it derives from it. Indented code is
    /// wrapped without a language marker. Lists, quotes and other containers recurse in order, and
    /// leaf blocks such as thematic breaks add nothing.
    /// </summary>
    internal static void renderBlock(Block block, StringBuilder sb)
    {
        switch (block)
        {
            case FencedCodeBlock fenced:
                renderFencedCode(fenced, sb);
                return;
            case CodeBlock code:
                var lines = code.Lines;
                // A code block whose lines are all blank produces no markers at all.
                if (lineTexts(lines).Any(line => !string.IsNullOrWhiteSpace(line)))
                {
                    sb.Append("<|code_start|>\n");
                    appendLines(lines, sb);
                    sb.Append('\n');
                    sb.Append("<|code_end|>\n");
                }

                return;
            case ParagraphBlock paragraph:
                renderProse(paragraph, sb);
                return;
            case HeadingBlock heading:
                renderProse(heading, sb);
                return;
            case ContainerBlock container:
                for (var i = 0; i < container.Count; i++)
                {
                    renderBlock(container[i], sb);
                }

                return;
        }
    }

    /// <summary>
    /// Inlines go into a separate builder so language detection sees the whole paragraph or heading
    /// before anything is written. The language tag is put directly in front of the text with no
    /// separator. A newline is appended even when the block has no inlines.
    /// </summary>
    private static void renderProse(LeafBlock leaf, StringBuilder sb)
    {
        if (leaf.Inline != null)
        {
            var text = new StringBuilder();
            for (var inline = leaf.Inline.FirstChild; inline != null; inline = inline.NextSibling)
            {
                renderInline(inline, text);
            }

            var content = text.ToString();
            var language = detectTextLanguage(content);
            if (language != null)
            {
                sb.Append(language.Value);
            }

            sb.Append(content);
        }

        sb.Append('\n');
    }

    /// <summary>
    /// Output has the form
    /// "&lt;|code_start|&gt;&lt;|code_lang|&gt;python\nprint(1)\n&lt;|code_end|&gt;\n". The lang
    /// marker is left out when the info string is blank, and blocks with only blank lines produce
    /// nothing.
    /// </summary>
    private static void renderFencedCode(FencedCodeBlock fenced, StringBuilder sb)
    {
        var lines = fenced.Lines;
        if (!lineTexts(lines).Any(line => !string.IsNullOrWhiteSpace(line)))
        {
            return;
        }

        sb.Append("<|code_start|>");
        if (!string.IsNullOrWhiteSpace(fenced.Info))
        {
            sb.Append("<|code_lang|>");
            sb.Append(fenced.Info.Trim());
        }

        sb.Append('\n');
        appendLines(lines, sb);
        sb.Append('\n');
        sb.Append("<|code_end|>");
        sb.Append('\n');
    }

    /// <summary>
    /// Yields lines lazily; it is bounded by Count and not by the length of the Lines array.
    /// </summary>
    private static IEnumerable<string> lineTexts(StringLineGroup lines)
    {
        for (var i = 0; i < lines.Count; i++)
        {
            yield return lines.Lines[i].Slice.ToString();
        }
    }

    /// <summary>
    /// Joins lines with '\n' and adds no trailing newline, so callers add the one before the end
    /// marker.
    /// </summary>
    private static void appendLines(StringLineGroup lines, StringBuilder sb)
    {
        for (var i = 0; i < lines.Count; i++)
        {
            sb.Append(lines.Lines[i].Slice.ToString());
            if (i < lines.Count - 1)
            {
                sb.Append('\n');
            }
        }
    }

    /// <summary>
    /// Drops everything from '&lt;' through the next '&gt;', brackets included. An unclosed '&lt;'
    /// therefore removes the rest of the input. Entities such as "&amp;amp;" are left as they are.
    /// Each match of Config.regExSpattern then becomes one space and the result is trimmed.
    /// </summary>
    internal static string stripHtml(string html)
    {
        var sb = new StringBuilder(html.Length);
        var insideTag = false;
        foreach (var ch in html)
        {
            if (ch == '<')
            {
                insideTag = true;
            }
            else if (ch == '>')
            {
                insideTag = false;
            }
            else if (!insideTag)
            {
                sb.Append(ch);
            }
        }

        return Config.regExSpattern.Replace(sb.ToString(), " ").Trim();
    }

    /// <summary>
    /// Produces one document per reading-order content file, and all of them carry the EPUB path as
    /// their source. Entries that are blank after cleanup are skipped.
    /// </summary>
    public static FSharpList<Types.Document> readEpub(string epubPath)
    {
        var book = EpubReader.ReadBook(epubPath);
        var documents = new List<Types.Document>();
        foreach (var contentFile in book.ReadingOrder)
        {
            var text = RagCleanup.cleanText(TextCleanup.cleanText(stripHtml(contentFile.Content)));
            if (!string.IsNullOrWhiteSpace(text))
            {
                documents.Add(new Types.Document(epubPath, text));
            }
        }

        return ListModule.OfSeq(documents);
    }

    public static Types.Document readMarkdown(string markdown, string source)
    {
        // Only top-level blocks are iterated here; nested ones are reached through renderBlock's
        // container recursion.
        var document = Markdown.Parse(markdown, markdigPipeline);
        var sb = new StringBuilder(markdown.Length);
        for (var i = 0; i < document.Count; i++)
        {
            renderBlock(document[i], sb);
        }

        // Cleanup runs on the whole rendered string, code markers included, always TextCleanup
        // first and RagCleanup second.
        return new Types.Document(source, RagCleanup.cleanText(TextCleanup.cleanText(sb.ToString())));
    }

    public static Types.Document readPlainText(string content, string source)
    {
        return new Types.Document(source, RagCleanup.cleanText(TextCleanup.cleanText(content)));
    }

    public static Types.Document readSourceCode(string language, string content, string source)
    {
        // Source code gets no cleanup, so its whitespace and content are kept as they are inside
        // the markers.
        return new Types.Document(source, $"<|code_start|><|code_lang|>{language}\n{content}\n<|code_end|>");
    }

    public static Types.Document readFsharpSource(string content, string source)
    {
        return readSourceCode("fsharp", content, source);
    }

    internal static FSharpOption<string> tryParseJsonlLine(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }

        return parseJsonlText(line);
    }

    /// <summary>
    /// Splitting on both CR and LF with empty entries removed means CRLF endings yield no blank
    /// items. Each line is parsed on its own, unparseable lines are dropped, and every result
    /// shares the same source path.
    /// </summary>
    public static FSharpList<Types.Document> readJsonlAsDocuments(string content, string source)
    {
        var documents = new List<Types.Document>();
        foreach (var line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var text = tryParseJsonlLine(line);
            if (text != null)
            {
                documents.Add(new Types.Document(source, text.Value));
            }
        }

        return ListModule.OfSeq(documents);
    }

    /// <summary>
    /// For example, 3725 seconds gives "1h 02m 05s", 125 seconds gives "2m 05s", and 42 seconds
    /// gives "42.0s".
    /// </summary>
    internal static string formatElapsed(TimeSpan elapsed)
    {
        if (elapsed.TotalHours >= 1.0)
        {
            return $"{(int)elapsed.TotalHours}h {elapsed.Minutes:D2}m {elapsed.Seconds:D2}s";
        }

        if (elapsed.TotalMinutes >= 1.0)
        {
            return $"{(int)elapsed.TotalMinutes}m {elapsed.Seconds:D2}s";
        }

        return $"{elapsed.TotalSeconds:F1}s";
    }

    /// <summary>
    /// Inspects at most the first 8192 characters. Any NUL marks the text as binary. Otherwise,
    /// control characters other than tab, LF and CR must exceed 10% of the sample: 101 in 1000
    /// gives true, while exactly 100 gives false. Empty or null text returns false.
    /// </summary>
    public static bool looksLikeBinary(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        var sampleLength = Math.Min(text.Length, 8192);
        var nullCount = 0;
        var controlCount = 0;
        for (var i = 0; i < sampleLength; i++)
        {
            var ch = text[i];
            if (ch == '\0')
            {
                nullCount++;
            }
            else if (ch < ' ' && ch != '\t' && ch != '\n' && ch != '\r')
            {
                controlCount++;
            }
        }

        if (nullCount > 0)
        {
            return true;
        }

        return (double)controlCount / sampleLength > 0.1;
    }

    public static bool defaultContentFilter(Types.Document doc)
    {
        return !looksLikeBinary(doc.Text);
    }

    /// <summary>
    /// Throws if the directory is missing, and a None filter accepts every document. Files are
    /// enumerated recursively and kept only when their lowercased extension is in
    /// supportedExtensions. The branch order below decides the reader: .md and .jsonl are checked
    /// before markupExtensions, and extToLanguage is checked last. A supported extension that
    /// matches no branch yields no documents.
    /// </summary>
    public static FSharpList<Types.Document> discoverDocuments(string inputDir, FSharpOption<FSharpFunc<Types.Document, bool>> contentFilter)
    {
        if (!Directory.Exists(inputDir))
        {
            throw new Exception("Input directory not found: " + inputDir);
        }

        // An FSharpOption None is null, so the null test selects the accept-all lambda.
        Func<Types.Document, bool> accept = contentFilter != null ? contentFilter.Value.Invoke : _ => true;
        var stopwatch = Stopwatch.StartNew();
        log.LogInformation("Discovering documents in {InputDir}", inputDir);
        var files = Directory.EnumerateFiles(inputDir, "*", SearchOption.AllDirectories)
            .Where(path => supportedExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
            .ToArray();
        log.LogInformation("Found {FileCount} supported files to process", files.Length);

        // Progress is logged about every 1% of files. For example, 250 files gives a step of 2,
        // and lists under 100 files log after each file.
        var reportEvery = Math.Max(1, files.Length / 100);
        var documents = new List<Types.Document>(files.Length);
        long bytesRead = 0L;
        var filteredTotal = 0;
        for (var i = 0; i < files.Length; i++)
        {
            var path = files[i];
            var ext = Path.GetExtension(path).ToLowerInvariant();
            IEnumerable<Types.Document> fileDocs;
            if (ext == ".md")
            {
                var text = File.ReadAllText(path, Encoding.UTF8);
                // Text files add their character count, while EPUB and Parquet add their byte
                // length, so the MB figure is only approximate for non-ASCII text.
                bytesRead += text.Length;
                fileDocs = new[] { readMarkdown(text, path) };
            }
            else if (ext == ".jsonl")
            {
                var text = File.ReadAllText(path, Encoding.UTF8);
                bytesRead += text.Length;
                var jsonlDocs = readJsonlAsDocuments(text, path);
                if (jsonlDocs.IsEmpty)
                {
                    log.LogWarning("JSONL file produced no documents (no parseable chat examples): {Path}", path);
                }

                fileDocs = jsonlDocs;
            }
            else if (markupExtensions.Contains(ext))
            {
                var text = File.ReadAllText(path, Encoding.UTF8);
                bytesRead += text.Length;
                fileDocs = new[] { new Types.Document(path, RagCleanup.cleanText(TextCleanup.cleanText(text))) };
            }
            else if (ext == ".epub")
            {
                bytesRead += new FileInfo(path).Length;
                fileDocs = readEpub(path);
            }
            else if (ext == ".parquet")
            {
                bytesRead += new FileInfo(path).Length;
                // The asynchronous Parquet read is blocked on, so discovery stays sequential.
                fileDocs = ParquetIO.readDocumentsAsync(path).GetAwaiter().GetResult();
            }
            else if (extToLanguage.TryGetValue(ext, out var language))
            {
                var text = File.ReadAllText(path, Encoding.UTF8);
                bytesRead += text.Length;
                fileDocs = new[] { readSourceCode(language, text, path) };
            }
            else
            {
                fileDocs = Array.Empty<Types.Document>();
            }

            var kept = new List<Types.Document>();
            var excluded = 0;
            foreach (var doc in fileDocs)
            {
                if (accept(doc))
                {
                    kept.Add(doc);
                }
                else
                {
                    excluded++;
                }
            }

            if (excluded > 0)
            {
                filteredTotal += excluded;
                log.LogWarning("Content filter excluded {Count} document(s) from {Path} (binary or corrupted content)", excluded, path);
            }

            documents.AddRange(kept);

            if ((i + 1) % reportEvery == 0 || i == files.Length - 1)
            {
                var elapsed = stopwatch.Elapsed;
                var fraction = (double)(i + 1) / files.Length;
                // ETA is the projected total minus the time elapsed. For example, 30 s at 25%
                // projects 120 s and shows "1m 30s". Until more than 1% is done it shows
                // "estimating...".
                var eta = fraction > 0.01
                    ? formatElapsed(TimeSpan.FromTicks((long)(elapsed.Ticks / fraction)) - elapsed)
                    : "estimating...";
                var megabytes = bytesRead / 1048576.0;
                log.LogInformation(
                    "Document discovery: {Done}/{Total} files ({Pct:F1}%), {Docs} docs, {MB:F1} MB read | elapsed {Elapsed} | ETA {Eta}",
                    i + 1, files.Length, fraction * 100.0, documents.Count, megabytes, formatElapsed(elapsed), eta);
            }
        }

        stopwatch.Stop();
        if (filteredTotal > 0)
        {
            log.LogWarning("Content filter excluded {Filtered} document(s) across all files", filteredTotal);
        }

        log.LogInformation(
            "Document discovery complete: {DocCount} documents from {FileCount} files ({MB:F1} MB) in {Elapsed}",
            documents.Count, files.Length, bytesRead / 1048576.0, formatElapsed(stopwatch.Elapsed));
        return ListModule.OfSeq(documents);
    }

    /// <summary>
    /// Writes fields in the order openCorpusReader reads them. BinaryWriter writes little-endian,
    /// and the token count lands at offset 8 only when FugeMagic is 4 bytes.
    /// </summary>
    internal static void writeHeader(BinaryWriter writer, long tokenCount)
    {
        writer.Write(FugeMagic);
        writer.Write(FormatVersion);
        writer.Write(Endianness);
        writer.Write(TokenWidth);
        writer.Write(tokenCount);
    }

    /// <summary>
    /// A missing file gives CorpusFileMissing. Otherwise the whole file is mapped read-only, since
    /// size 0 means the full length. Magic, version, endianness and width are checked in order, and
    /// the first mismatch disposes the mapping and returns CheckpointIncompatible. On success the
    /// CorpusReader owns both handles and the caller must dispose it. The token count is taken from
    /// the header.
    /// </summary>
    public static FSharpResult<CorpusReader, Types.CyvivexError> openCorpusReader(string corpusPath)
    {
        if (!File.Exists(corpusPath))
        {
            return FSharpResult<CorpusReader, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusFileMissing(corpusPath));
        }

        var mappedFile = MemoryMappedFile.CreateFromFile(corpusPath, FileMode.Open, null, 0L, MemoryMappedFileAccess.Read);
        var accessor = mappedFile.CreateViewAccessor(0L, 0L, MemoryMappedFileAccess.Read);

        var magic = new byte[4];
        accessor.ReadArray(0L, magic, 0, 4);
        if (!Enumerable.SequenceEqual(magic, FugeMagic))
        {
            return rejectCorpus(mappedFile, accessor, "Invalid FUGE magic bytes");
        }

        var version = accessor.ReadUInt16(4L);
        if (version != FormatVersion)
        {
            return rejectCorpus(mappedFile, accessor, $"Incompatible FUGE format version: expected {FormatVersion}, got {version}");
        }

        var endianness = accessor.ReadByte(6L);
        if (endianness != Endianness)
        {
            return rejectCorpus(mappedFile, accessor, $"Incompatible endianness: expected {Endianness}, got {endianness}");
        }

        var tokenWidth = accessor.ReadByte(7L);
        if (tokenWidth != TokenWidth)
        {
            return rejectCorpus(mappedFile, accessor, $"Incompatible token width: expected {TokenWidth}, got {tokenWidth}");
        }

        var tokenCount = accessor.ReadInt64(8L);
        return FSharpResult<CorpusReader, Types.CyvivexError>.NewOk(new CorpusReader(mappedFile, accessor, tokenCount));
    }

    private static FSharpResult<CorpusReader, Types.CyvivexError> rejectCorpus(MemoryMappedFile mappedFile, MemoryMappedViewAccessor accessor, string reason)
    {
        // The view accessor is released before the mapping it was created from.
        accessor.Dispose();
        mappedFile.Dispose();
        return FSharpResult<CorpusReader, Types.CyvivexError>.NewError(Types.CyvivexError.NewCheckpointIncompatible(reason));
    }

    /// <summary>
    /// Byte position is 16 plus offset times 4, so token offset 10 starts at byte 56. Count tokens
    /// are copied into a new array.
    /// </summary>
    public static int[] readTokens(CorpusReader reader, long offset, int count)
    {
        var position = HeaderSize + offset * TokenWidth;
        var tokens = new int[count];
        reader.Accessor.ReadArray(position, tokens, 0, count);
        return tokens;
    }

    /// <summary>
    /// Texts shorter than 3 characters come back unchanged. The seeded Random makes the same text
    /// and seed always produce the same split.
    /// </summary>
    public static string applyFimTransform(string text, int seed)
    {
        if (text.Length < 3)
        {
            return text;
        }

        return splitForFim(text, seed);
    }

    /// <summary>
    /// For length n, middleStart falls in [1, n-1] and middleEnd in [middleStart, n-1]. The prefix
    /// and suffix therefore each keep at least one character, while the middle may be empty. For
    /// example, "abcdef" split at 2 and 4 gives
    /// "&lt;|fim_prefix|&gt;ab&lt;|fim_suffix|&gt;ef&lt;|fim_middle|&gt;cd".
    /// </summary>
    private static string splitForFim(string text, int seed)
    {
        var random = new Random(seed);
        var middleStart = random.Next(1, Math.Max(2, text.Length));
        var middleEnd = random.Next(middleStart, Math.Max(middleStart + 1, text.Length));
        var prefix = text.Substring(0, middleStart);
        var middle = text.Substring(middleStart, middleEnd - middleStart);
        var suffix = text.Substring(middleEnd);
        return $"<|fim_prefix|>{prefix}<|fim_suffix|>{suffix}<|fim_middle|>{middle}";
    }

    [Serializable]
    public sealed record IngestConfig(string InputDir, string OutputCorpusPath, double FimTransformRatio)
        : IComparable<IngestConfig>, IComparable
    {
        /// <summary>
        /// Orders by InputDir, then OutputCorpusPath, both ordinal, then FimTransformRatio; any
        /// instance sorts after null.
        /// </summary>
        public int CompareTo(IngestConfig obj)
        {
            if (obj is null)
            {
                return 1;
            }

            var byInput = string.CompareOrdinal(InputDir, obj.InputDir);
            if (byInput != 0)
            {
                return byInput;
            }

            var byOutput = string.CompareOrdinal(OutputCorpusPath, obj.OutputCorpusPath);
            if (byOutput != 0)
            {
                return byOutput;
            }

            return FimTransformRatio.CompareTo(obj.FimTransformRatio);
        }

        /// <summary>
        /// A non-null argument of another type throws InvalidCastException from the cast, while
        /// null reaches the typed overload and gives 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((IngestConfig)obj);
        }
    }

    [Serializable]
    public sealed record CorpusReader(MemoryMappedFile MappedFile, MemoryMappedViewAccessor Accessor, long TokenCount)
        : IDisposable
    {
        /// <summary>
        /// This is an explicit interface implementation, so disposal works through a using block or
        /// an IDisposable reference. The accessor is disposed before the mapped file, as in
        /// rejectCorpus.
        /// </summary>
        void IDisposable.Dispose()
        {
            Accessor.Dispose();
            MappedFile.Dispose();
        }
    }
}
