/*
 * Runs the infer command from raw option strings through to a printed answer and a process exit
 * code. inferParseSettings turns the strings into numbers, verification options and a mode, then
 * calls inferSelectBackend. inferSelectBackend builds the generation and search configs and routes
 * the request either to the ONNX path or, after a checkpoint check, to the TorchSharp path.
 * inferAnswerPrompt generates one answer under a tracing span and passes it to inferPrintAnswer
 * when no output option is given. The code here returns 0 after printing, 1 for a bad argument, 2
 * for a missing file and 3 for any other caught failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Core;
using TorchSharp;
using Types = global::Cyvivex.Types;
using Model = global::Cyvivex.Model;
using Inference = global::Cyvivex.Inference;
using Verifier = global::Cyvivex.Verifier;

namespace Cyvivex
{
    public static partial class Program
    {
        /// <summary>
        /// Writes the finished answer to standard output and returns 0. Each extra line appears
        /// only when its flag is set or its option holds a value, always in the fixed order
        /// confidence, verification, sentiment, sources, benchmark.
        /// </summary>
        internal static int inferPrintAnswer(bool showConfidence, FSharpOption<Stopwatch> benchSw, FSharpOption<Verifier.VerificationDecision> verificationDecision, Types.GenerationResult result, FSharpOption<Types.UserSentimentSignals> sentimentSignals, Unit unitVar)
        {
            // The answer text, including any thinking section as printWithThinking renders it,
            // comes first so the diagnostic lines follow it.
            printWithThinking(result);
            if (showConfidence)
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s")).Invoke(formatConfidenceLine(result.confidenceSignals, result.reasonStopped));
            if (verificationDecision is not null)
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s")).Invoke(formatVerificationLine(verificationDecision.Value));
            if (sentimentSignals is not null)
            {
                var s = sentimentSignals.Value;
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s")).Invoke(formatSentimentLine(s));
            }
            // An F# list is empty exactly when TailOrNull is null, so the blank line and
            // "[sources]" header print only when at least one source was cited.
            if (result.citedSources.TailOrNull != null)
            {
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>(""));
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("[sources]"));
                var srcs = result.citedSources;
                // Walks the list node by node and stops at the empty terminal node, so each cited
                // source prints once, in list order, as "  [1] Title — url".
                while (srcs.TailOrNull != null)
                {
                    var s = srcs.HeadOrDefault;
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, Unit>>>, TextWriter, Unit, Unit, Tuple<int, string, string>>("  [%d] %s — %s")).Invoke(s.citationNumber).Invoke(s.sourceTitle).Invoke(s.sourceUrl);
                    srcs = srcs.TailOrNull;
                }
            }
            // The caller stops the stopwatch before this point, so the reported time covers
            // generation but not this printing; 1.23456 s prints as 1.235.
            if (benchSw is not null)
            {
                var sw = benchSw.Value;
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, double>("[benchmark] TorchSharp inference: %P(F3)s", new object[] { sw.Elapsed.TotalSeconds }, null));
            }
            return 0;
        }

        /// <summary>
        /// Generates one answer from the prompt plus optional prefix and suffix, times it, and
        /// hands it to the console or file-writing routine chosen by outputOpt. promptOpt must hold
        /// a value, because its Value is read directly.
        /// </summary>
        internal static int inferAnswerPrompt(FSharpOption<string> promptOpt, FSharpOption<string> prefixOpt, FSharpOption<string> suffixOpt, FSharpOption<string> outputOpt, bool showConfidence, bool showSentiment, bool benchmarkFlag, bool searchFlag, FSharpOption<VerificationOptions> verificationOptions, Types.GenerationConfig genConfig, FSharpOption<Types.AgentLoopConfig> searchConfig, torch.Device device, Model.CyvivexModel model, FSharpOption<VerifierRuntime.LearnedVerifierResources> learnedVerifierResources, Microsoft.ML.Tokenizers.BpeTokenizer tokenizer, Microsoft.FSharp.Collections.FSharpList<ModelContextProtocol.Client.McpClientTool> tools, int toolTimeout, Unit unitVar)
        {
            var inferenceInput = new Types.InferenceInput(promptOpt.Value, prefixOpt, suffixOpt);
            // Started before the search notice and generation and stopped right after generation,
            // so the benchmark includes any verification passes but excludes sentiment scoring and
            // output.
            var benchSw = benchmarkFlag ? FSharpOption<Stopwatch>.Some(Stopwatch.StartNew()) : null;
            if (searchFlag)
            {
                // The cap shown comes from searchConfig and falls back to 3 when none was built.
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>("[search] Web search enabled (max %d iterations)")).Invoke(searchConfig is null ? 3 : searchConfig.Value.iterationCap);
            }
            // Under --observe the generation is a span of the inference tracer, and its speed goes
            // to the tokens/s gauge, as train reports its own steps.
            Tuple<Types.GenerationResult, FSharpOption<Verifier.VerificationDecision>> verification;
            // StartActivity returns null when no listener is attached to the tracer, hence the
            // null-conditional SetTag; the end of the using block closes the span.
            using (var activity = Logging.inferenceTracer.StartActivity("infer"))
            {
                // This stopwatch is separate from benchSw, so the gauge is fed even when
                // benchmarking is off.
                var genSw = Stopwatch.StartNew();
                verification = generateWithOptionalVerification(learnedVerifierResources, model, tokenizer, genConfig, device, verificationOptions, inferenceInput, tools, toolTimeout);
                // Item1 is the generation result and Item2 the optional verification decision.
                int generated = verification.Item1.TokenIds.Length;
                // Clamping the elapsed time to at least a microsecond avoids dividing by zero on
                // an instant run; 128 tokens in 2 s records 64 tokens/s.
                Observability.setInferenceTokensSec(generated / Math.Max(genSw.Elapsed.TotalSeconds, 1e-6));
                activity?.SetTag("infer.tokens", generated);
            }
            var verificationDecision = verification.Item2;
            var result = verification.Item1;
            if (benchSw is not null)
                benchSw.Value.Stop();
            // Sentiment is scored from the prompt alone, with the two extra arguments passed as
            // None.
            var sentimentSignals = showSentiment ? FSharpOption<Types.UserSentimentSignals>.Some(Inference.computeUserSentimentSignals(promptOpt.Value, null, null)) : null;
            // With no outputOpt the answer goes to the console; otherwise inferWriteAnswer
            // receives the same values.
            return (outputOpt is null) ? inferPrintAnswer(showConfidence, benchSw, verificationDecision, result, sentimentSignals, null) : inferWriteAnswer(outputOpt, showConfidence, benchSw, verificationDecision, result, sentimentSignals, null);
        }

        /// <summary>
        /// Builds the generation and search settings from already-parsed values, then routes to
        /// ONNX or TorchSharp inference. It returns 1 for a bad backend choice and 2 for a missing
        /// model or checkpoint file.
        /// </summary>
        internal static int inferSelectBackend(
            FSharpOption<string> promptOpt,
            FSharpOption<string> prefixOpt,
            FSharpOption<string> suffixOpt,
            FSharpOption<string> outputOpt,
            bool showConfidence,
            bool showSentiment,
            bool interactive,
            bool thinking,
            FSharpOption<string> offloadOpt,
            FSharpOption<string> gpuLayersOpt,
            FSharpOption<string> backendOpt,
            FSharpOption<string> onnxModelOpt,
            bool benchmarkFlag,
            bool searchFlag,
            bool mmapFlag,
            FSharpOption<string> maxSearchesOpt,
            string tokenizerDir,
            string checkpointDir,
            int maxTokens,
            float temperature,
            int topK,
            float topP,
            FSharpOption<VerificationOptions> verificationOptions,
            Types.InferenceMode mode,
            Unit unitVar)
        {
            // The first GenerationConfig field receives maxTokens through topK_, while topK itself
            // goes in third place through topK__.
            var topK_ = maxTokens;
            var temp_ = temperature;
            var topK__ = topK;
            var topP_ = topP;
            // A fixed value passed in fifth position; no option on this path changes it.
            var repPen_ = 1.1f;
            var condFiles = Microsoft.FSharp.Collections.FSharpList<string>.Empty;
            var inferMode = mode;
            var grammarName = (FSharpOption<string>)null;
            var think = thinking;
            // thinking fills both think-related fields of the config.
            var thinkSet = thinking;
            var search = searchFlag;
            // int.Parse throws FormatException on non-numeric text, which inferParseSettings turns
            // into exit code 1.
            var maxSrch = maxSearchesOpt is null ? null : FSharpOption<int>.Some(int.Parse(maxSearchesOpt.Value));
            // With no max-searches value, genConfig gets 5 searches, while searchConfig below
            // defaults to 3 iterations.
            var maxSearches_ = maxSrch is null ? 5 : maxSrch.Value;
            var offloadConfig = GpuOffloading.parseOffloadArgs(offloadOpt, gpuLayersOpt);
            // The fields after offloadConfig are fixed: two false flags around mmapFlag, then 4,
            // 0.5f, the EarlyExit draft source, and no tree or code sampling config.
            var genConfig = new Types.GenerationConfig(topK_, temp_, topK__, topP_, repPen_, condFiles, inferMode, grammarName, think, thinkSet, search, maxSearches_, offloadConfig, false, mmapFlag, false, 4, 0.5f, Types.DraftSource.EarlyExit, FSharpValueOption<Types.TreeConfig>.ValueNone, FSharpValueOption<Types.CodeSamplingConfig>.ValueNone);
            // Built only when search is on. The iteration cap is re-parsed from maxSearchesOpt,
            // and the other three fields are copied from AgentLoopConfigs.defaultConfig.
            var searchConfig = !searchFlag ? null : FSharpOption<Types.AgentLoopConfig>.Some(
                new Types.AgentLoopConfig(
                    (maxSearchesOpt is null ? null : FSharpOption<int>.Some(int.Parse(maxSearchesOpt.Value))) is null ? 3 : (maxSearchesOpt is null ? null : FSharpOption<int>.Some(int.Parse(maxSearchesOpt.Value))).Value,
                    Types.AgentLoopConfigs.defaultConfig.minRelevance,
                    Types.AgentLoopConfigs.defaultConfig.contextCharBudget,
                    Types.AgentLoopConfigs.defaultConfig.duplicateThreshold));
            // The backend name must match "onnx" exactly, case included; "ONNX" falls through to
            // the unknown-backend error.
            if (backendOpt is not null && string.Equals(backendOpt.Value, "onnx"))
            {
                if (onnxModelOpt is null)
                {
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Error: --onnx-model is required when using --backend onnx"));
                    printInferHelp();
                    return 1;
                }
                var onnxPath = onnxModelOpt.Value;
                if (!File.Exists(onnxPath))
                {
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, string>("Error: ONNX model not found: %P()", new object[] { onnxPath }, null));
                    return 2;
                }
                // The ONNX path receives only the prompt, benchmark flag, directories, maxTokens
                // and model path. The sampling, mode, verification, search and output settings
                // built above are not passed to it.
                return inferOnnx(promptOpt, benchmarkFlag, tokenizerDir, checkpointDir, maxTokens, onnxPath, null);
            }
            // Any backend value other than "onnx" is rejected here, so only an absent backend
            // reaches TorchSharp.
            if (backendOpt is not null)
            {
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, string>("Error: unknown backend '%P()' (use 'onnx' or omit for default TorchSharp)", new object[] { backendOpt.Value }, null));
                return 1;
            }
            // CUDA is chosen whenever TorchSharp reports it available; otherwise inference runs on
            // the CPU.
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            var checkpointPath = Path.Combine(checkpointDir, "checkpoint.json");
            // The checkpoint directory must contain checkpoint.json before the model is loaded.
            // Its absence returns 2, the same code as a missing ONNX file.
            if (!File.Exists(checkpointPath))
            {
                Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, string>("Error: checkpoint.json not found in %P()", new object[] { checkpointDir }, null));
                return 2;
            }
            return inferTorchModel(promptOpt, prefixOpt, suffixOpt, outputOpt, showConfidence, showSentiment, interactive, benchmarkFlag, searchFlag, mmapFlag, tokenizerDir, checkpointDir, verificationOptions, genConfig, searchConfig, device, checkpointPath, null);
        }

        /// <summary>
        /// Parses the numeric and mode strings with defaults, validates verification options and
        /// calls inferSelectBackend. Any exception from parsing or from inference further down is
        /// converted into an exit code instead of escaping.
        /// </summary>
        internal static int inferParseSettings(
            FSharpOption<string> promptOpt,
            FSharpOption<string> maxTokensOpt,
            FSharpOption<string> temperatureOpt,
            FSharpOption<string> topKOpt,
            FSharpOption<string> topPOpt,
            FSharpOption<string> modeOpt,
            FSharpOption<string> prefixOpt,
            FSharpOption<string> suffixOpt,
            FSharpOption<string> outputOpt,
            bool showConfidence,
            bool showSentiment,
            bool interactive,
            bool thinking,
            bool verifyFlag,
            FSharpOption<string> verifyPassesOpt,
            FSharpOption<string> verifyThresholdOpt,
            FSharpOption<string> offloadOpt,
            FSharpOption<string> gpuLayersOpt,
            FSharpOption<string> backendOpt,
            FSharpOption<string> onnxModelOpt,
            bool benchmarkFlag,
            bool searchFlag,
            bool mmapFlag,
            FSharpOption<string> maxSearchesOpt,
            string tokenizerDir,
            string checkpointDir,
            Unit unitVar)
        {
            int code;
            try
            {
                var maxTokens = maxTokensOpt is null ? 256 : int.Parse(maxTokensOpt.Value);
                // InvariantCulture makes "0.7" parse the same under every locale, with '.' as the
                // decimal separator.
                var temperature = temperatureOpt is null ? 0.8f : float.Parse(temperatureOpt.Value, System.Globalization.CultureInfo.InvariantCulture);
                var topK = topKOpt is null ? 50 : int.Parse(topKOpt.Value);
                var topP = topPOpt is null ? 0.95f : float.Parse(topPOpt.Value, System.Globalization.CultureInfo.InvariantCulture);
                FSharpOption<VerificationOptions> verificationOptions = null;
                // Verification values are parsed only when the verify flag is set; otherwise the
                // passes and threshold strings are ignored and verificationOptions stays None.
                if (verifyFlag)
                {
                    var verifyPasses = verifyPassesOpt is null ? 2 : int.Parse(verifyPassesOpt.Value);
                    var verifyThreshold = verifyThresholdOpt is null ? 0.8f : float.Parse(verifyThresholdOpt.Value, System.Globalization.CultureInfo.InvariantCulture);
                    // An ArgumentException thrown here is caught below and yields exit 1, printing
                    // its message, which names the offending option.
                    if (verifyPasses <= 0)
                        throw new ArgumentException("verify passes must be positive", "--verify-passes");
                    // Both bounds are inclusive, so 0.0 and 1.0 are accepted.
                    if (verifyThreshold < 0f || verifyThreshold > 1f)
                        throw new ArgumentException("verify threshold must be between 0.0 and 1.0", "--verify-threshold");
                    verificationOptions = FSharpOption<VerificationOptions>.Some(new VerificationOptions(verifyPasses, verifyThreshold));
                }
                Types.InferenceMode mode;
                // Mode matching is exact. "fim" and "FIM" select fill-in-middle, only lowercase
                // "completion" selects completion, and "Fim" or "Completion" are errors.
                if (modeOpt is null)
                    mode = Types.InferenceMode.Completion;
                else if (string.Equals(modeOpt.Value, "fim") || string.Equals(modeOpt.Value, "FIM"))
                    mode = Types.InferenceMode.FillInMiddle;
                else if (string.Equals(modeOpt.Value, "completion"))
                    mode = Types.InferenceMode.Completion;
                else
                {
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, string>("Error: unknown mode '%P()' (use 'completion' or 'fim')", new object[] { modeOpt.Value }, null));
                    // The error line prints first. The plain Exception thrown here then lands in
                    // the generic catch branch, which prints "Inference error: invalid mode" and
                    // returns 3.
                    throw new Exception("invalid mode");
                }
                // Checked after mode parsing, so verify with fim mode returns 1 without loading a
                // model.
                if (verifyFlag && !mode.Equals(Types.InferenceMode.Completion))
                {
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Error: --verify currently supports only --mode completion"));
                    code = 1;
                }
                else
                {
                    code = inferSelectBackend(promptOpt, prefixOpt, suffixOpt, outputOpt, showConfidence, showSentiment, interactive, thinking, offloadOpt, gpuLayersOpt, backendOpt, onnxModelOpt, benchmarkFlag, searchFlag, mmapFlag, maxSearchesOpt, tokenizerDir, checkpointDir, maxTokens, temperature, topK, topP, verificationOptions, mode, null);
                }
            }
            catch (Exception ex)
            {
                var e = ex;
                // FormatException comes from bad numeric text. An overflowing number, such as a
                // 20-digit max-tokens value, raises OverflowException instead, which matches
                // neither branch and returns 3.
                if (e is FormatException fex)
                {
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, string>("Error: invalid argument value: %P()", new object[] { fex.Message }, null));
                    code = 1;
                }
                else if (e is ArgumentException argEx)
                {
                    // This branch also catches ArgumentException subclasses such as
                    // ArgumentNullException and ArgumentOutOfRangeException, from any depth of the
                    // call chain.
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, string>("Error: %P()", new object[] { argEx.Message }, null));
                    code = 1;
                }
                else
                {
                    // Every other exception, including failures inside inferSelectBackend and
                    // generation, reports its message and returns 3.
                    Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter(Console.Out, new Microsoft.FSharp.Core.PrintfFormat<Unit, TextWriter, Unit, Unit, string>("Inference error: %P()", new object[] { e.Message }, null));
                    code = 3;
                }
            }
            return code;
        }
    }
}
