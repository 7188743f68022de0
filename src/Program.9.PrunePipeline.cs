/*
 * Validates the prune command's arguments, runs the compression pipeline on an already-loaded
 * model, and prints a table of benchmark sub-scores. pruneCheckTargets parses the target spec,
 * checks that the checkpoint directory exists and picks the pruning criterion, then hands off to
 * pruneParseRecovery. pruneParseRecovery fills numeric options with defaults, builds an optional
 * recovery fine-tune config and calls pruneLoadAndRun. pruneRunPipeline prints the settings, runs
 * the pipeline with a timed progress printer and reports the result. The exit codes are 1 for bad
 * arguments, 2 for a missing checkpoint directory, 3 for a pipeline failure and 0 for success.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex;

public static partial class Program
{
    /// <summary>
    /// The epochs, lr and quantizeFlag arguments are used here only for the printed summary. What
    /// the pipeline actually does comes from pipelineConfig, so changing only these arguments does
    /// not change the run.
    /// </summary>
    internal static int pruneRunPipeline(bool quantizeFlag, string targetsSpec, Pruning.PruningCriterion criterion, int epochs, float lr, CompressionPipeline.CompressionPipelineConfig pipelineConfig, TorchSharp.torch.Device device, Model.CyvivexModel model, Microsoft.FSharp.Core.Unit unitVar)
    {
        Console.WriteLine("Running compression pipeline...");
        Console.WriteLine($"  Targets: {targetsSpec}");
        Console.WriteLine($"  Criterion: {criterion}");
        if (epochs > 0) {
            Console.WriteLine($"  Recovery fine-tuning: {epochs} epochs @ LR={lr}");
        }
        if (quantizeFlag) {
            Console.WriteLine("  Quantization: enabled");
        }
        var sw = Stopwatch.StartNew();
        // The printer is a curried F# function taking two ints and a string. It is given the
        // stopwatch started just above, so its timing covers the whole pipeline call.
        FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> progressCallback = new Program.CompressionProgressPrinter(sw);
        FSharpResult<CompressionPipeline.CompressionResult, string> compressionResult = CompressionPipeline.runPipelineWithCallback(model, pipelineConfig, device, progressCallback);
        if (compressionResult.IsOk) {
            var result = compressionResult.ResultValue;
            Console.WriteLine("");
            Console.WriteLine("Compression pipeline completed successfully!");
            // N0 adds group separators with no decimals, e.g. 1234567 prints as 1,234,567 in an
            // en-US culture. F2 below prints a ratio of 3.456 as 3.46x.
            Console.WriteLine($"  Original params:  {result.CompressionReport.OriginalParams:N0}");
            Console.WriteLine($"  Pruned params:    {result.CompressionReport.PrunedParams:N0}");
            Console.WriteLine($"  Compression ratio: {result.CompressionReport.CompressionRatio:F2}x");
            Console.WriteLine($"  Quantized: {result.CompressionReport.IsQuantized}");
            Console.WriteLine($"  Wall clock: {result.CompressionReport.WallClockSeconds:F1}s");
            Console.WriteLine($"  Output: {result.OutputDir}");
            return 0;
        } else {
            var err = compressionResult.ErrorValue;
            Console.WriteLine($"Error: Pipeline failed — {err}");
            // Code 3 keeps a pipeline failure apart from argument errors (1) and a missing
            // checkpoint directory (2).
            return 3;
        }
    }

    internal static int pruneParseRecovery(Microsoft.FSharp.Core.FSharpOption<string> epochsOpt, Microsoft.FSharp.Core.FSharpOption<string> lrOpt, Microsoft.FSharp.Core.FSharpOption<string> dataOpt, Microsoft.FSharp.Core.FSharpOption<string> tokenizerOpt, Microsoft.FSharp.Core.FSharpOption<string> batchSizeOpt, Microsoft.FSharp.Core.FSharpOption<string> maxSeqLenOpt, bool loraFlag, Microsoft.FSharp.Core.FSharpOption<string> loraRankOpt, bool quantizeFlag, Microsoft.FSharp.Core.FSharpOption<string> quantTypeOpt, Microsoft.FSharp.Core.FSharpOption<string> blockSizeOpt, bool doubleQuantFlag, Microsoft.FSharp.Core.FSharpOption<string> modelConfigOpt, bool benchmarkFlag, string targetsSpec, string outputDir, string checkpointDir, Microsoft.FSharp.Collections.FSharpList<Pruning.PruningTarget> targets, Microsoft.FSharp.Core.FSharpResult<Pruning.PruningCriterion, string> criterionResult, Microsoft.FSharp.Core.Unit unitVar)
    {
        // Reading ResultValue assumes the caller has already rejected an Error result. pruneCheckTargets returns
        // before calling here in that case.
        Pruning.PruningCriterion criterion = criterionResult.ResultValue;
        // An F# None option is represented as null, so the null checks select the default. A
        // malformed number makes the parse throw instead of returning an exit code.
        int epochs = epochsOpt is not null ? (Microsoft.FSharp.Core.LanguagePrimitives.ParseInt32(epochsOpt.Value)) : 0;
        // Underscores are removed first, so 2_0e-6 parses as 2e-5. The invariant culture makes "."
        // the decimal separator whatever the machine locale. The default is 1e-5.
        float lr = lrOpt is not null ? (float.Parse(lrOpt.Value?.Replace("_", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture)) : 1e-05f;
        int batchSize = batchSizeOpt is not null ? (Microsoft.FSharp.Core.LanguagePrimitives.ParseInt32(batchSizeOpt.Value)) : 4;
        int maxSeqLen = maxSeqLenOpt is not null ? (Microsoft.FSharp.Core.LanguagePrimitives.ParseInt32(maxSeqLenOpt.Value)) : 512;
        int loraRank = loraRankOpt is not null ? (Microsoft.FSharp.Core.LanguagePrimitives.ParseInt32(loraRankOpt.Value)) : 8;
        FSharpOption<CompressionPipeline.RecoveryFineTuneConfig> recoveryConfig;
        // Recovery is considered only for a positive epoch count, so 0 or a negative value skips
        // it. Both --data and --tokenizer are required, and --data is checked first, so when both
        // are missing only the --data error is printed.
        if (epochs > 0) {
            if (dataOpt is not null) {
                if (tokenizerOpt is not null) {
                    string tokenizerPath = tokenizerOpt.Value;
                    string data = dataOpt.Value;
                    recoveryConfig = FSharpOption<CompressionPipeline.RecoveryFineTuneConfig>.Some(new CompressionPipeline.RecoveryFineTuneConfig(lr, epochs, batchSize, maxSeqLen, data, tokenizerPath, loraFlag, loraRank));
                } else {
                    Console.WriteLine("Error: --tokenizer is required when --epochs > 0");
                    printPruneHelp();
                    recoveryConfig = null;
                }
            } else {
                Console.WriteLine("Error: --data is required when --epochs > 0");
                printPruneHelp();
                recoveryConfig = null;
            }
        } else {
            recoveryConfig = null;
        }
        // A null config means None. With epochs > 0 that can only come from one of the error
        // branches above, which have already printed help, so the code returns 1. With epochs 0,
        // None is the normal no-recovery case.
        if (epochs > 0 && recoveryConfig is null) {
            return 1;
        }
        // The trailing null is the F# unit argument.
        return pruneLoadAndRun(quantizeFlag, quantTypeOpt, blockSizeOpt, doubleQuantFlag, modelConfigOpt, benchmarkFlag, targetsSpec, outputDir, checkpointDir, targets, criterion, epochs, lr, recoveryConfig, null);
    }

    /// <summary>
    /// First step of the prune argument chain. Each check prints its own error and returns early,
    /// so later steps can assume the earlier inputs are valid.
    /// </summary>
    internal static int pruneCheckTargets(Microsoft.FSharp.Core.FSharpOption<string> criterionOpt, Microsoft.FSharp.Core.FSharpOption<string> fisherOpt, Microsoft.FSharp.Core.FSharpOption<string> epochsOpt, Microsoft.FSharp.Core.FSharpOption<string> lrOpt, Microsoft.FSharp.Core.FSharpOption<string> dataOpt, Microsoft.FSharp.Core.FSharpOption<string> tokenizerOpt, Microsoft.FSharp.Core.FSharpOption<string> batchSizeOpt, Microsoft.FSharp.Core.FSharpOption<string> maxSeqLenOpt, bool loraFlag, Microsoft.FSharp.Core.FSharpOption<string> loraRankOpt, bool quantizeFlag, Microsoft.FSharp.Core.FSharpOption<string> quantTypeOpt, Microsoft.FSharp.Core.FSharpOption<string> blockSizeOpt, bool doubleQuantFlag, Microsoft.FSharp.Core.FSharpOption<string> modelConfigOpt, bool benchmarkFlag, string targetsSpec, string outputDir, string checkpointDir, Microsoft.FSharp.Core.Unit unitVar)
    {
        FSharpResult<FSharpList<Pruning.PruningTarget>, string> targetsResult = parsePruningTargets(targetsSpec);
        if (targetsResult.IsError) {
            var err = targetsResult.ErrorValue;
            Console.WriteLine($"Error: Invalid target specification — {err}");
            printPruneHelp();
            return 1;
        }
        var targets = targetsResult.ResultValue;

        // Targets are parsed before the directory check, so a bad spec reports exit code 1 even
        // when the directory is also missing.
        if (!Directory.Exists(checkpointDir)) {
            Console.WriteLine($"Error: Checkpoint directory not found: {checkpointDir}");
            return 2;
        }

        FSharpResult<Pruning.PruningCriterion, string> criterionResult;
        // Only the exact string "fisher" selects Fisher importance. Any other value, including an
        // unknown name, silently falls back to magnitude pruning.
        if (criterionOpt is not null && criterionOpt.Value == "fisher") {
            if (fisherOpt is not null) {
                criterionResult = FSharpResult<Pruning.PruningCriterion, string>.NewOk(Pruning.PruningCriterion.NewFisherImportance(fisherOpt.Value));
            } else {
                criterionResult = FSharpResult<Pruning.PruningCriterion, string>.NewError("--fisher <path> is required when --criterion fisher");
            }
        } else {
            criterionResult = FSharpResult<Pruning.PruningCriterion, string>.NewOk(Pruning.PruningCriterion.Magnitude);
        }

        if (criterionResult.IsError) {
            var err = criterionResult.ErrorValue;
            Console.WriteLine($"Error: {err}");
            printPruneHelp();
            return 1;
        }

        return pruneParseRecovery(epochsOpt, lrOpt, dataOpt, tokenizerOpt, batchSizeOpt, maxSeqLenOpt, loraFlag, loraRankOpt, quantizeFlag, quantTypeOpt, blockSizeOpt, doubleQuantFlag, modelConfigOpt, benchmarkFlag, targetsSpec, outputDir, checkpointDir, targets, criterionResult, null);
    }

    /// <summary>
    /// Each tuple supplies a set of sub-score categories through BenchmarkSubScoreCategories. These
    /// are merged, deduplicated and sorted to form the table rows, and each result becomes one
    /// column.
    /// </summary>
    internal static void printSubScoreBreakdown(FSharpList<Tuple<string, int, Types.BenchmarkResult>> results, Microsoft.FSharp.Core.Unit unitVar)
    {
        var categoryOrder = ListModule.Sort(ListModule.Distinct(ListModule.Collect(BenchmarkSubScoreCategories.Instance, results)));
        Console.WriteLine("\n  Sub-score breakdown:");
        {
            int categoryWidth;
            {
                int maxLen;
                // This loop computes the longest category name. If there are no categories it
                // throws ArgumentException, and by then the "Sub-score breakdown" heading has
                // already been printed.
                for (var source = ListModule.Map(CategoryLength.Instance, categoryOrder);;) {
                    if (source.IsEmpty) {
                        throw new System.ArgumentException(LanguagePrimitives.ErrorStrings.InputSequenceEmptyString, "list");
                    } else {
                        var x = source.HeadOrDefault;
                        var t = source.TailOrNull;
                        maxLen = x;
                        for (var source2 = t; !source2.IsEmpty;) {
                            int acc = source2.HeadOrDefault;
                            maxLen = acc > maxLen ? (acc) : (maxLen);
                            source2 = source2.TailOrNull;
                        }
                        // The category column is at least 10 wide. Name lengths 4 and 13 give a
                        // width of 13, while 4 and 7 give 10.
                        categoryWidth = maxLen > 10 ? (maxLen) : (10);
                    }
                    break;
                }
            }
            // Header cells are built from each result and its index, in the same order as the row
            // cells built below, so every column lines up with one result.
            var header = StringModule.Concat("", ListModule.MapIndexed(SubScoreColumnHeader.Instance, results));
            Console.WriteLine($"  {"Category".PadRight(categoryWidth)}{header}");
            for (var e = categoryOrder; !e.IsEmpty; e = e.TailOrNull) {
                string cat = e.HeadOrDefault;
                // Each row passes its category to SubScoreCell, which produces one cell per
                // result, and the cells are concatenated after the padded category name.
                var scoreStr = StringModule.Concat("", ListModule.Map(new SubScoreCell(cat), results));
                Console.WriteLine($"  {cat.PadRight(categoryWidth)}{scoreStr}");
            }
        }
    }
}
