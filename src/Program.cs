/*
 * Holds the command-line plumbing for the Cyvivex tool: option parsing over F# string lists,
 * environment lookups, building a memory-strategy config, ranking MCP tools as search tools and
 * building their call arguments, setting up observability, and the tokenize and ingest commands.
 * Each command peels its options off the argument list one at a time, and each extraction receives
 * the list left over by the one before it. Missing or bad input becomes one of the exit-code
 * constants instead of an exception. Null stands for F# None throughout, so an absent option or
 * environment value shows up as a null check.
 */
namespace Cyvivex
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    // ------------------------------------------------------------
    // Cyvivex — OpenAI-consumer CLI entry point
    // ------------------------------------------------------------

    public static partial class Program
    {
        /// Exit code for successful run
        public const int ExitSuccess = 0;
        /// Exit code for invalid command-line arguments
        public const int ExitInvalidArgs = 1;
        /// Exit code for file-not-found errors
        public const int ExitFileNotFound = 2;

        /// Exit code for tokenizer training errors
        public const int ExitTrainingError = 3;

        // ============================================================
        // CLI Parsing helpers
        // ============================================================

        internal static Tuple<FSharpOption<string>, FSharpList<string>> tryExtractArg(
            string name,
            FSharpList<string> args)
        {
            // Base case of the recursion: returns None (null) with an empty remainder when the
            // name is never found.
            if (args.IsEmpty) return Tuple.Create<FSharpOption<string>, FSharpList<string>>(null, FSharpList<string>.Empty);
            var head = args.Head;
            // A match needs a following value, so a name in last position is not consumed and
            // stays in the remainder. For example, extracting "--input" from ["--input","a","--x"]
            // gives Some "a" and ["--x"], but from ["--input"] it gives None and ["--input"].
            if (string.Equals(head, name) && !args.Tail.IsEmpty)
            {
                var value = args.Tail.Head;
                var rest = args.Tail.Tail;
                return Tuple.Create(FSharpOption<string>.Some(value), rest);
            }
            // A head that does not match is consed back onto the recursive remainder, so the
            // original order is kept. Only the first occurrence is removed, and later duplicates
            // survive. The recursion is not tail-recursive, so stack depth grows with the position
            // of the match.
            var currentArg = args.Head;
            var tail = args.Tail;
            var rec = tryExtractArg(name, tail);
            return Tuple.Create(rec.Item1, FSharpList<string>.Cons(currentArg, rec.Item2));
        }

        internal static Tuple<bool, FSharpList<string>> tryExtractFlag(
            string name,
            FSharpList<string> args)
        {
            // Same walk as tryExtractArg, but a flag takes no value. The first exact match yields
            // true and is dropped from the list.
            if (args.IsEmpty) return Tuple.Create<bool, FSharpList<string>>(false, FSharpList<string>.Empty);
            var head = args.Head;
            if (string.Equals(head, name))
            {
                var tail = args.Tail;
                return Tuple.Create(true, tail);
            }
            var currentArg = args.Head;
            var rec = tryExtractFlag(name, args.Tail);
            return Tuple.Create(rec.Item1, FSharpList<string>.Cons(currentArg, rec.Item2));
        }

        internal static bool hasHelp(FSharpList<string> args)
        {
            // Scans every element, so "-h" or "--help" anywhere triggers help, even when it is
            // meant as an option's value.
            return ListModule.Exists(
                FuncConvert.FromFunc<string, bool>(a => a == "--help" || a == "-h"),
                args);
        }

        internal static FSharpOption<string> tryGetEnv(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            if (value == null)
                return null;
            // The value is trimmed before it is returned, and a variable that is only whitespace
            // counts as unset.
            value = value.Trim();
            if (string.IsNullOrWhiteSpace(value))
                return null;
            else
                return FSharpOption<string>.Some(value);
        }

        internal static string resolveBackendEndpoint(FSharpOption<string> endpointOpt)
        {
            var defaultEndpoint = "http://127.0.0.1:8080/v1";
            // An explicit option takes precedence over CYVIVEX_OPENAI_ENDPOINT, which takes
            // precedence over the local default.
            var endpoint = endpointOpt ?? tryGetEnv("CYVIVEX_OPENAI_ENDPOINT");
            return endpoint == null ? defaultEndpoint : endpoint.Value;
        }

        internal static Types.MemoryStrategyConfig parseMemoryStrategy(
            bool gradOffload,
            bool flushEachParam,
            FSharpOption<string> vramGuardGbOpt)
        {
            // The guard stays None unless the text parses as a positive invariant-culture number.
            FSharpOption<Types.VramGuardConfig> vramGuardCfg = null;
            if (vramGuardGbOpt != null)
            {
                var gb = vramGuardGbOpt.Value;
                // Parsing uses the invariant culture, so "1.5" works in any locale. Gigabytes
                // become bytes by multiplying by 1024³: 1.5 gives 1610612736. Zero, negative
                // values and "NaN" fail the > 0.0 test.
                if (double.TryParse(gb, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsedGb) && parsedGb > 0.0)
                    vramGuardCfg = FSharpOption<Types.VramGuardConfig>.Some(
                        new Types.VramGuardConfig(
                            (long)(parsedGb * 1024.0 * 1024.0 * 1024.0),
                            TimeSpan.FromMilliseconds(500.0),
                            1,
                            Types.VramGuardAction.SkipBatch));
                else
                    Console.WriteLine($"Warning: invalid --vram-guard-gb value '{gb}', ignoring");
            }

            // The offload and flush flags are passed through unchanged.
            return new Types.MemoryStrategyConfig(
                gradOffload,
                flushEachParam,
                vramGuardCfg);
        }

        // ============================================================
        // Command: chat
        // ============================================================

        /// Default confidence signals (delegates to Types.defaultConfidenceSignals)
        internal static Types.ConfidenceSignals defaultConfidenceSignals => Types.defaultConfidenceSignals;

        internal static int searchToolScore(Types.McpToolDefinition tool)
        {
            // Name and description are lowercased together, so matching ignores case.
            var text = string.Concat(tool.Name, " ", tool.Description).ToLowerInvariant();
            var keywords = new[] { "search", "web", "google", "bing", "duckduckgo", "brave", "tavily", "serp" };
            var score = 0;
            // The score counts how many distinct keywords occur as substrings, not how often they
            // occur. For example, "WebSearch" contains "web" and "search" and scores 2. The
            // maximum is 8.
            foreach (var keyword in keywords)
            {
                if (text.Contains(keyword))
                    score = checked(score + 1);
            }
            return score;
        }

        internal static string buildSearchToolArguments(string schemaJson, string query)
        {
            var queryKeys = ListModule.OfArray(new[] { "query", "q", "search_query", "searchQuery", "input", "keywords", "term", "question" });
            var limitKeys = ListModule.OfArray(new[] { "limit", "count", "num_results", "numResults", "max_results", "maxResults" });

            var queryKeyOpt = tryFindSchemaProperty(schemaJson, queryKeys);
            // Falls back to "query" when the schema offers none of the candidate query keys.
            var queryKey = queryKeyOpt == null ? "query" : queryKeyOpt.Value;
            var limitKeyOpt = tryFindSchemaProperty(schemaJson, limitKeys);

            var arguments = new Dictionary<string, object> { [queryKey] = query };
            // A limit of 5 is added only when the schema has one of the limit keys. For example,
            // with keys "q" and "count" and query "cats", the result is {"q":"cats","count":5}.
            if (limitKeyOpt != null)
                arguments[limitKeyOpt.Value] = 5;

            return JsonSerializer.Serialize<IDictionary<string, object>>(arguments, (JsonSerializerOptions)null);
        }

        // ------------------------------------------------------------
        // --observe CLI flag support: re-initialize observability from a parsed
        // config (the CLI flag wins over whatever parseFromEnv installed).
        // ------------------------------------------------------------

        /// Re-reads env vars and overlays an optional CLI flag. Returns an IDisposable
        /// to be disposed when the long-lived host shuts down.
        public static IDisposable initializeLogging(bool observeFlag)
        {
            // Environment values go through tryGetEnv, so blank variables count as unset. The CLI
            // flag is overlaid after the environment has been parsed, so the flag takes effect
            // over the environment setting.
            return Observability.initializeObservability(
                Observability.withObserveFlag(
                    observeFlag,
                    Observability.parseFromEnv(FuncConvert.FromFunc<string, string>(name => { var value = tryGetEnv(name); return value == null ? null : value.Value; }))));
        }

        internal static int runTokenize(FSharpList<string> args)
        {
            // Help is checked before any validation, so "--help" succeeds even when required
            // options are missing.
            if (hasHelp(args)) {
                printTokenizeHelp();
                return ExitSuccess; }
            // Each extraction consumes from the previous remainder, and any arguments left over at
            // the end are ignored.
            var inputResult = tryExtractArg("--input", args);
            var outputResult = tryExtractArg("--output", inputResult.Item2);
            var vocabSizeResult = tryExtractArg("--vocab-size", outputResult.Item2);

            var input = inputResult.Item1;
            var output = outputResult.Item1;
            var vocabSize = vocabSizeResult.Item1;

            // Required options are checked in order (input, output, vocab size), and only the
            // first missing one is reported.
            if (input == null) {
                Console.WriteLine("Error: --input is required");
                printTokenizeHelp();
                return ExitInvalidArgs;
            }
            if (output == null) {
                Console.WriteLine("Error: --output is required");
                printTokenizeHelp();
                return ExitInvalidArgs;
            }
            if (vocabSize == null) {
                Console.WriteLine("Error: --vocab-size is required");
                printTokenizeHelp();
                return ExitInvalidArgs;
            }

            // The vocab size is handed on as the raw string, with no parsing here.
            return runTokenize(vocabSize.Value, output.Value, input.Value, null);
        }

        // ============================================================
        // Command: ingest
        // ============================================================

        internal static int runIngest(FSharpList<string> args)
        {
            if (hasHelp(args)) {
                printIngestHelp();
                return ExitSuccess; }
            var configResult = tryExtractArg("--config", args);
            var inputResult = tryExtractArg("--input", configResult.Item2);
            var outputResult = tryExtractArg("--output", inputResult.Item2);
            var tokenizerResult = tryExtractArg("--tokenizer", outputResult.Item2);
            var compressResult = tryExtractFlag("--compress", tokenizerResult.Item2);

            var config = configResult.Item1;
            var input = inputResult.Item1;
            var output = outputResult.Item1;
            var tokenizer = tokenizerResult.Item1;
            var compress = compressResult.Item1;

            // When --config is given, the command only parses and prints the mix config, then
            // returns. In that case --input, --output, --tokenizer and --compress are ignored.
            if (config != null) {
                var result = DataMixture.parseMixConfig(config.Value);

                // A config parse failure exits with ExitTrainingError, not ExitInvalidArgs.
                if (result.IsError) {
                    Console.WriteLine($"Error: {result.ErrorValue}");
                    return ExitTrainingError;
                }

                var mixConfig = result.ResultValue;
                Console.WriteLine($"Loaded mix config: {mixConfig.Sources.Length} sources, strategy={mixConfig.Strategy}, seed={mixConfig.Seed}");

                foreach (var s in mixConfig.Sources)
                    Console.WriteLine($"  [{s.Domain}] weight={s.Weight:F3} format={s.Format} path={s.Path}");

                return ExitSuccess;
            }

            if (input == null) {
                Console.WriteLine("Error: --input is required");
                printIngestHelp();
                return ExitInvalidArgs;
            }
            if (output == null) {
                Console.WriteLine("Error: --output is required");
                printIngestHelp();
                return ExitInvalidArgs;
            }

            var inputDir = input.Value;
            // Paths that are missing on disk return ExitFileNotFound, which keeps them apart from
            // argument errors.
            if (!Directory.Exists(inputDir)) {
                Console.WriteLine($"Error: input directory not found: {inputDir}");
                return ExitFileNotFound;
            }

            // Without --tokenizer, a "tokenizer" directory relative to the current working
            // directory is used.
            var tokenizerDir = tokenizer == null ? "tokenizer" : tokenizer.Value;
            if (!Directory.Exists(tokenizerDir)) {
                Console.WriteLine($"Error: tokenizer directory not found: {tokenizerDir}");
                return ExitFileNotFound;
            }

            // The compress flag defaults to false when --compress is absent.
            return ingestDataset(compress, output.Value, inputDir, tokenizerDir, null);
        }
    }
}
