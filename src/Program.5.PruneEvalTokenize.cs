/*
 * Implements the prune, eval and tokenize command-line subcommands, plus the parser for prune
 * target specs. runPrune and runEval return 0 on help, then peel named options and flags off the
 * argument list one at a time; each extraction hands back the remaining list, which feeds the next
 * one. Required options are checked in a fixed order, so only the first missing one is reported,
 * with exit code 1. In the code shown, 2 means a missing directory and 3 means an exception during
 * tokenizer training.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Program
    {
        /// <summary>
        /// Returns a one-element target list on success or an error message. The prefix match
        /// ignores case, so "HEADS:4" is accepted.
        /// </summary>
        internal static FSharpResult<FSharpList<Pruning.PruningTarget>, string> parsePruningTargets(string spec)
        {
            if (spec.StartsWith("heads:", StringComparison.OrdinalIgnoreCase))
            {
                // Substring(6) skips the six characters of "heads:". For example, "heads:8" gives
                // Heads 8, while "heads:0" or "heads:x" falls through to the error.
                if (int.TryParse(spec.Substring(6), out var n) && n > 0)
                    return FSharpResult<FSharpList<Pruning.PruningTarget>, string>.NewOk(
                        FSharpList<Pruning.PruningTarget>.Cons(Pruning.PruningTarget.NewHeads(n), FSharpList<Pruning.PruningTarget>.Empty));
                return FSharpResult<FSharpList<Pruning.PruningTarget>, string>.NewError(
                    $"Invalid target specification: '{spec}'. Expected 'heads:<N>' where N > 0");
            }
            else if (spec.StartsWith("layers:", StringComparison.OrdinalIgnoreCase))
            {
                var layersStr = spec.Substring(7);
                var layerStrs = layersStr.Split(',');
                // Choose keeps only the entries that parse as integers after trimming, so any bad
                // entry makes the parsed array shorter than the split array.
                var parsed = ArrayModule.Choose(
                    FuncConvert.FromFunc<string, FSharpOption<int>>(s =>
                        int.TryParse(s.Trim(), out var n) ? FSharpOption<int>.Some(n) : FSharpOption<int>.None),
                    layerStrs);
                // Comparing the two lengths rejects a spec if any single entry fails. For example,
                // "layers:0, 3,x" splits into 3 strings but parses only 2, so it is an error. A
                // bare "layers:" splits into one empty string that parses to nothing, so the
                // length-zero check rejects it too.
                if (parsed.Length == layerStrs.Length && parsed.Length > 0)
                    return FSharpResult<FSharpList<Pruning.PruningTarget>, string>.NewOk(
                        FSharpList<Pruning.PruningTarget>.Cons(Pruning.PruningTarget.NewLayers(ArrayModule.ToList(parsed)), FSharpList<Pruning.PruningTarget>.Empty));
                else
                    return FSharpResult<FSharpList<Pruning.PruningTarget>, string>.NewError(
                        $"Invalid target specification: '{spec}'. Expected 'layers:<N,N,...>' with valid integers");
            }
            else
            {
                return FSharpResult<FSharpList<Pruning.PruningTarget>, string>.NewError(
                    $"Invalid target format: '{spec}'. Expected 'heads:<N>' or 'layers:<N,N,...>'");
            }
        }

        /// <summary>
        /// Collects every prune option, checks the three required ones, and passes the rest through
        /// unparsed; option strings stay null when absent.
        /// </summary>
        internal static int runPrune(FSharpList<string> args)
        {
            if (hasHelp(args))
            {
                printPruneHelp();
                return 0;
            }
            (var checkpoint, args) = tryExtractArg("--checkpoint", args);
            (var output, args) = tryExtractArg("--output", args);
            (var targets, args) = tryExtractArg("--targets", args);
            (var criterion, args) = tryExtractArg("--criterion", args);
            (var fisher, args) = tryExtractArg("--fisher", args);
            (var epochs, args) = tryExtractArg("--epochs", args);
            (var lr, args) = tryExtractArg("--lr", args);
            (var data, args) = tryExtractArg("--data", args);
            (var tokenizer, args) = tryExtractArg("--tokenizer", args);
            (var batchSize, args) = tryExtractArg("--batch-size", args);
            (var maxSeqLen, args) = tryExtractArg("--max-seq-len", args);
            (var hasLora, args) = tryExtractFlag("--lora", args);
            (var loraRank, args) = tryExtractArg("--lora-rank", args);
            (var hasQuantize, args) = tryExtractFlag("--quantize", args);
            (var quantType, args) = tryExtractArg("--quant-type", args);
            (var blockSize, args) = tryExtractArg("--block-size", args);
            (var hasDoubleQuant, args) = tryExtractFlag("--double-quant", args);
            (var modelConfig, args) = tryExtractArg("--model-config", args);
            // The last extraction discards the leftover list, so unrecognised arguments are
            // silently ignored.
            var (hasBenchmark, _) = tryExtractFlag("--benchmark", args);

            // Case order sets which error wins when several are missing. With both --checkpoint
            // and --targets absent, only the checkpoint error is printed.
            switch ((checkpoint, output, targets))
            {
                case (null, _, _):
                    Console.WriteLine("Error: --checkpoint is required");
                    printPruneHelp();
                    return 1;
                case (_, null, _):
                    Console.WriteLine("Error: --output is required");
                    printPruneHelp();
                    return 1;
                case (_, _, null):
                    Console.WriteLine("Error: --targets is required");
                    printPruneHelp();
                    return 1;
                default:
                    // The default branch is reached only when all three values are non-null, so
                    // the Value reads cannot fail. The targets string is forwarded as given rather
                    // than parsed here.
                    return pruneCheckTargets(
                        criterion, fisher, epochs, lr, data, tokenizer, batchSize, maxSeqLen, hasLora, loraRank,
                        hasQuantize, quantType, blockSize, hasDoubleQuant, modelConfig, hasBenchmark,
                        targets.Value, output.Value, checkpoint.Value, null);
            }
        }

        /// <summary>
        /// Collects the eval options, validates the required ones and the benchmark name, checks
        /// that both directories exist, then runs the benchmark.
        /// </summary>
        internal static int runEval(FSharpList<string> args)
        {
            if (hasHelp(args))
            {
                printEvalHelp();
                return 0;
            }
            (var benchmark, args) = tryExtractArg("--benchmark", args);
            (var checkpoint, args) = tryExtractArg("--checkpoint", args);
            (var tokenizer, args) = tryExtractArg("--tokenizer", args);
            (var fewShot, args) = tryExtractArg("--few-shot", args);
            (var batchSize, args) = tryExtractArg("--batch-size", args);
            (var samples, args) = tryExtractArg("--samples", args);
            (var output, args) = tryExtractArg("--output", args);
            (var cacheDir, args) = tryExtractArg("--cache-dir", args);
            (var split, args) = tryExtractArg("--split", args);
            (var perplexity, args) = tryExtractFlag("--perplexity", args);
            (var compare, args) = tryExtractArg("--compare", args);
            // As in runPrune, the remaining arguments after the final extraction are dropped.
            var (report, _) = tryExtractArg("--report", args);

            // This switch has no default, so when all three are present, execution continues past
            // it to the name and directory checks.
            switch ((benchmark, checkpoint, tokenizer))
            {
                case (null, _, _):
                    Console.WriteLine("Error: --benchmark is required");
                    printEvalHelp();
                    return 1;
                case (_, null, _):
                    Console.WriteLine("Error: --checkpoint is required");
                    printEvalHelp();
                    return 1;
                case (_, _, null):
                    Console.WriteLine("Error: --tokenizer is required");
                    printEvalHelp();
                    return 1;
            }

            var tok = tokenizer.Value;
            var ckpt = checkpoint.Value;
            var bench = benchmark.Value;
            // A null result is the F# None case, meaning the name is not a known benchmark.
            var parsedBenchmark = Eval.parseBenchmarkType(bench);
            if (parsedBenchmark == null)
            {
                Console.WriteLine($"Unknown benchmark: {bench}");
                Console.WriteLine("Available: mmlu, hellaswag, arc-challenge, winogrande, piqa, truthfulqa, gsm8k, humaneval");
                return 1;
            }
            var benchmarkType = parsedBenchmark.Value;
            // The checkpoint directory is checked before the tokenizer directory, so only one
            // missing path is reported per run.
            if (!Directory.Exists(ckpt))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {ckpt}");
                return 2;
            }
            else if (!Directory.Exists(tok))
            {
                Console.WriteLine($"Error: tokenizer directory not found: {tok}");
                return 2;
            }
            else
            {
                // Optional settings are passed through as raw strings, or null when absent,
                // alongside the validated paths and benchmark type.
                return RunBenchmark(
                    fewShot, batchSize, samples, output, cacheDir, split, perplexity, compare, report,
                    tok, ckpt, benchmarkType);
            }
        }

        /// <summary>
        /// Trains a BPE tokenizer on every document with text found under inputDir and writes it to
        /// outputDir. Failures are reported on the console rather than thrown.
        /// </summary>
        internal static int runTokenize(string vocabSizeStr, string outputDir, string inputDir, Unit unitVar)
        {
            // A non-numeric size such as "32k" stops here with code 1, before any file access.
            if (!int.TryParse(vocabSizeStr, out var vocabSize))
            {
                Console.WriteLine($"Error: invalid --vocab-size value: {vocabSizeStr}");
                return 1;
            }
            if (!Directory.Exists(inputDir))
            {
                Console.WriteLine($"Error: input directory not found: {inputDir}");
                return 2;
            }
            try
            {
                Console.WriteLine($"Discovering documents in {inputDir}...");
                // The filter drops documents whose Text is null or empty, so they neither count
                // toward the printed total nor reach training.
                var documents = Ingest.discoverDocuments(
                    inputDir,
                    FSharpOption<FSharpFunc<Types.Document, bool>>.Some(
                        FuncConvert.FromFunc<Types.Document, bool>(d => !string.IsNullOrEmpty(d.Text))));
                Console.WriteLine($"Found {documents.Length} documents");
                // Only the raw text of each document is passed on to training.
                var sampleData = ListModule.Map(FuncConvert.FromFunc<Types.Document, string>(d => d.Text), documents);
                var cfg = new Tokenizer.TokenizerConfig(vocabSize, new Tuple<int, int>(512, 576), outputDir);
                Console.WriteLine($"Training BPE tokenizer (vocab size: {vocabSize})...");
                Tokenizer.trainBpe(cfg, sampleData);
                Console.WriteLine($"Tokenizer saved to {outputDir}");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during tokenization: {ex.Message}");
                return 3;
            }
        }
    }
}
