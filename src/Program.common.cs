/*
 * Parses command-line arguments for the train, agent and export-package subcommands, and formats
 * generation confidence and verification results for console output. Each run method passes the
 * argument list through a chain of tryExtractArg and tryExtractFlag calls, each call taking the
 * remainder left by the one before. It then checks the required values and returns the exit code
 * of the matching run…Command method. The format methods come in pairs: a one-line bracketed
 * summary and a YAML-style block fenced by "---" lines. All numbers in both are written with
 * invariant culture. printWithThinking prints optional reasoning text dimmed, before the answer.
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
        /// Returns 0 when help is requested, 1 when --corpus or --tokenizer is absent, and
        /// otherwise whatever runTrainCommand returns.
        /// </summary>
        internal static int runTrain(FSharpList<string> args)
        {
            if (hasHelp(args)) { printTrainHelp(); return 0; }
            // Each extraction receives the list returned by the previous one (c0, c1, …), so a new
            // option must be threaded into this chain rather than read from args.
            var (rcorpus, c0) = tryExtractArg("--corpus", args);
            var (rtokenizer, c1) = tryExtractArg("--tokenizer", c0);
            var (rconfig, c2) = tryExtractArg("--config", c1);
            var (rmodelConfig, c3) = tryExtractArg("--model-config", c2);
            var (rcheckpointDir, c4) = tryExtractArg("--checkpoint-dir", c3);
            var (resume, c5) = tryExtractFlag("--resume", c4);
            var (roffload, c6) = tryExtractArg("--offload", c5);
            var (rgpuLayers, c7) = tryExtractArg("--gpu-layers", c6);
            var (roptimizer, c8) = tryExtractArg("--optimizer", c7);
            var (rswaStart, c9) = tryExtractArg("--swa-start", c8);
            var (rswaLr, c10) = tryExtractArg("--swa-lr", c9);
            var (rswaAnneal, c11) = tryExtractArg("--swa-anneal-epochs", c10);
            var (rlookaheadK, c12) = tryExtractArg("--lookahead-k", c11);
            var (rlookaheadA, c13) = tryExtractArg("--lookahead-alpha", c12);
            var (rsamRho, c14) = tryExtractArg("--sam-rho", c13);
            var (rsamAdaptive, c15) = tryExtractArg("--sam-adaptive", c14);
            var (rmomentQuant, c16) = tryExtractArg("--moment-quant", c15);
            var (rste, c17) = tryExtractFlag("--ste", c16);
            var (rgradOffload, c18) = tryExtractFlag("--grad-offload", c17);
            var (rflushEach, c19) = tryExtractFlag("--flush-each-param", c18);
            // The remainder after the last extraction is discarded with _, so leftover tokens are
            // not reported as errors here.
            var (rvramGuard, _) = tryExtractArg("--vram-guard-gb", c19);
            // F# represents None of FSharpOption as null, so this tests for an absent option;
            // corpus is checked first, so when both are missing only the corpus error is printed.
            if (rcorpus == null) { Console.WriteLine("Error: --corpus is required"); printTrainHelp(); return 1; }
            if (rtokenizer == null) { Console.WriteLine("Error: --tokenizer is required"); printTrainHelp(); return 1; }
            string tokenizerDir = rtokenizer.Value;
            string corpusPath = rcorpus.Value;
            return runTrainCommand(
                rconfig, rmodelConfig, rcheckpointDir, resume, roffload, rgpuLayers,
                roptimizer, rswaStart, rswaLr, rswaAnneal, rlookaheadK, rlookaheadA, rsamRho, rsamAdaptive, rmomentQuant, rste, rgradOffload, rflushEach, rvramGuard, tokenizerDir, corpusPath, null);
        }

        /// <summary>
        /// Produces a one-line summary, e.g. MeanTokenEntropy 1.236 and RepetitionRate 0.1 give
        /// "entropy=1.24 (mean)" and "repetition=0.10"; any stop tag other than the three listed,
        /// such as max tokens, is shown as "MaxTokens".
        /// </summary>
        internal static string formatConfidenceLine(Types.ConfidenceSignals confidence, Types.StopReason stopReason)
        {
            string stopText = stopReason.Tag switch
            {
                Types.StopReason.Tags.EndOfTextToken => "EndOfText",
                Types.StopReason.Tags.StopSequenceMatched => $"StopSeq({((Types.StopReason.StopSequenceMatched)stopReason).Item})",
                Types.StopReason.Tags.ToolCallRequested => "ToolCall",
                _ => "MaxTokens",
            };
            // Invariant formatting keeps the decimal separator a period, e.g. "1.24" rather than
            // "1,24" under a culture that uses commas.
            return FormattableString.Invariant($"[Confidence] entropy={confidence.MeanTokenEntropy:F2} (mean), hedging={confidence.HedgingTokenCount}, repetition={confidence.RepetitionRate:F2}, stop={stopText}");
        }

        /// <summary>
        /// Emits every confidence field at four decimals in a fixed order between "---" lines; the
        /// counts HedgingTokenCount and ResponseLength are written without a format specifier.
        /// </summary>
        internal static string formatConfidenceYaml(Types.ConfidenceSignals confidence, Types.StopReason stopReason)
        {
            // For a matched stop sequence, the sequence text is appended as is after
            // "StopSequenceMatched: ".
            string stopText = stopReason.Tag switch
            {
                Types.StopReason.Tags.EndOfTextToken => "EndOfTextToken",
                Types.StopReason.Tags.StopSequenceMatched => "StopSequenceMatched: " + ((Types.StopReason.StopSequenceMatched)stopReason).Item,
                Types.StopReason.Tags.ToolCallRequested => "ToolCallRequested",
                _ => "MaxTokensReached",
            };
            // Lines are joined with Environment.NewLine, so the separator depends on the platform,
            // and no newline follows the closing "---".
            return string.Join(Environment.NewLine, new[]
            {
                "---",
                FormattableString.Invariant($"mean_entropy: {confidence.MeanTokenEntropy:F4}"),
                FormattableString.Invariant($"max_entropy: {confidence.MaxTokenEntropy:F4}"),
                FormattableString.Invariant($"entropy_variance: {confidence.EntropyVariance:F4}"),
                FormattableString.Invariant($"mean_varentropy: {confidence.MeanVarentropy:F4}"),
                FormattableString.Invariant($"top_token_prob_mean: {confidence.TopTokenProbMean:F4}"),
                FormattableString.Invariant($"energy_spill_score: {confidence.EnergySpillScore:F4}"),
                FormattableString.Invariant($"repetition_rate: {confidence.RepetitionRate:F4}"),
                FormattableString.Invariant($"unique_token_ratio: {confidence.UniqueTokenRatio:F4}"),
                FormattableString.Invariant($"hedging_token_count: {confidence.HedgingTokenCount}"),
                FormattableString.Invariant($"response_length: {confidence.ResponseLength}"),
                "stop_reason: " + stopText,
                "---",
            });
        }

        /// <summary>
        /// Shows scores to three decimals; an evidence score that is ValueNone prints as "n/a", and
        /// Passed prints with .NET bool formatting as "True" or "False".
        /// </summary>
        internal static string formatVerificationLine(Verifier.VerificationDecision decision)
        {
            string formatScore(FSharpValueOption<float> score) =>
                score.IsSome ? FormattableString.Invariant($"{score.Item:F3}") : "n/a";
            string verifierText = formatScore(decision.Evidence.VerifierScore);
            string confidenceText = formatScore(decision.Evidence.ConfidenceScore);
            return FormattableString.Invariant($"[Verification] score={decision.Score:F3}, passed={decision.Passed}, verifier={verifierText}, confidence={confidenceText}");
        }

        /// <summary>
        /// The YAML variant uses four decimals, writes an absent score as "null" and lowercases
        /// Passed to "true" or "false", which matches YAML literals.
        /// </summary>
        internal static string formatVerificationYaml(Verifier.VerificationDecision decision)
        {
            string formatScore(FSharpValueOption<float> score) =>
                score.IsSome ? FormattableString.Invariant($"{score.Item:F4}") : "null";
            string verifierText = formatScore(decision.Evidence.VerifierScore);
            string confidenceText = formatScore(decision.Evidence.ConfidenceScore);
            return string.Join(Environment.NewLine, new[]
            {
                "---",
                FormattableString.Invariant($"verification_score: {decision.Score:F4}"),
                "verification_passed: " + decision.Passed.ToString().ToLowerInvariant(),
                "verifier_score: " + verifierText,
                "verification_confidence_score: " + confidenceText,
                "---",
            });
        }

        /// <summary>
        /// The ANSI sequence ESC[2m dims the thinking text and ESC[0m resets it, so the answer that
        /// follows prints at normal intensity; nothing extra is printed when ThinkingText is None.
        /// </summary>
        internal static void printWithThinking(Types.GenerationResult result)
        {
            FSharpOption<string> thinking = result.ThinkingText;
            if (thinking != null)
            {
                string thinkText = thinking.Value;
                Console.WriteLine("\u001B[2m[thinking] " + thinkText + "\u001B[0m");
            }
            Console.WriteLine(result.Text);
        }

        /// <summary>
        /// Returns 0 for help, 1 when no task text remains after the options are extracted, and
        /// otherwise runAgentCommand's result.
        /// </summary>
        internal static int runAgent(FSharpList<string> args)
        {
            if (hasHelp(args)) { printAgentHelp(); return 0; }
            var (rcheckpoint, c0) = tryExtractArg("--checkpoint", args);
            var (rtokenizer, c1) = tryExtractArg("--tokenizer", c0);
            var (rmaxSearches, c2) = tryExtractArg("--max-searches", c1);
            var (rendpoint, c3) = tryExtractArg("--endpoint", c2);
            var (rapiKey, c4) = tryExtractArg("--api-key", c3);
            var (rmodel, c5) = tryExtractArg("--model", c4);
            var (rmcpConfig, c6) = tryExtractArg("--mcp-config", c5);
            var (rstateDir, c7) = tryExtractArg("--state-dir", c6);
            var (resume, c8) = tryExtractFlag("--resume", c7);
            // Leftover tokens are joined with spaces to form the task, e.g. a remainder of
            // ["what", "is", "x"] becomes "what is x", so a question need not be quoted as one
            // argument.
            string remaining = string.Join(" ", c8).Trim();
            if (string.IsNullOrWhiteSpace(remaining)) { Console.WriteLine("Error: a task or question is required"); printAgentHelp(); return 1; }
            return runAgentCommand(rcheckpoint, rtokenizer, rmaxSearches, rendpoint, rapiKey, rmodel, rmcpConfig, rstateDir, resume, remaining, null);
        }

        /// <summary>
        /// Exit codes: 0 for help, 1 for a missing required option, 2 for a missing checkpoint or
        /// tokenizer directory; the output directory is not checked for existence here.
        /// </summary>
        internal static int runExportPackage(FSharpList<string> args)
        {
            if (hasHelp(args)) { printExportPackageHelp(); return 0; }
            var (rcheckpointArg, c0) = tryExtractArg("--checkpoint", args);
            var (rtokenizer, c1) = tryExtractArg("--tokenizer", c0);
            var (routputArg, c2) = tryExtractArg("--output", c1);
            var (rincludeOpt, c3) = tryExtractFlag("--include-optimizer", c2);
            var (ronnxArg, _) = tryExtractArg("--onnx", c3);
            if (rcheckpointArg == null) { Console.WriteLine("Error: --checkpoint is required"); printExportPackageHelp(); return 1; }
            if (rtokenizer == null) { Console.WriteLine("Error: --tokenizer is required"); printExportPackageHelp(); return 1; }
            if (routputArg == null) { Console.WriteLine("Error: --output is required"); printExportPackageHelp(); return 1; }
            string rtokenizer2 = rtokenizer.Value;
            string routputDir = routputArg.Value;
            string rcheckpointDir = rcheckpointArg.Value;
            // Directory checks run only after all three required options are present, so a missing
            // option reports 1 before any filesystem access.
            if (!Directory.Exists(rcheckpointDir))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {rcheckpointDir}"); return 2;
            }
            if (!Directory.Exists(rtokenizer2))
            {
                Console.WriteLine($"Error: tokenizer directory not found: {rtokenizer2}"); return 2;
            }
            return runExportPackageCommand(rincludeOpt, ronnxArg, rtokenizer2, routputDir, rcheckpointDir, null);
        }
    }
}
