/*
 * These are command handlers for a command-line tool. They turn already-split arguments into calls
 * on inference, agent-session, MCP config, WordNet and distillation code. F# options arrive as
 * FSharpOption values, where null means None, so each handler tests for null before reading Value.
 * Exit codes follow one scheme: 0 for success or help, 1 for a missing required argument (printed
 * with the usage text), 2 for a missing directory, and 3 for load, save or runtime errors.
 * runInfer peels its flags off the argument list and hands them to inferCommand, which validates
 * them and then passes them on to inferParseSettings.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex {
    public static partial class Program {
        /// <summary>
        /// Help wins over everything else: if it is present, no other argument is parsed and the
        /// exit code is 0.
        /// </summary>
        internal static int runInfer(FSharpList<string> args)
        {
            if (hasHelp(args)) { printInferHelp(); return 0; }
            // Each extraction returns the value it found and the remaining list, and the next call
            // gets only that remainder. Because of this, the order of these lines decides which
            // option claims a token. The remainder after --max-searches is discarded, so unknown
            // arguments are ignored.
            var (rcheckpoint, c0) = tryExtractArg("--checkpoint", args);
            var (rtokenizer, c1) = tryExtractArg("--tokenizer", c0);
            var (rprompt, c2) = tryExtractArg("--prompt", c1);
            var (rmaxTokens, c3) = tryExtractArg("--max-tokens", c2);
            var (rtemperature, c4) = tryExtractArg("--temperature", c3);
            var (rtopK, c5) = tryExtractArg("--top-k", c4);
            var (rtopP, c6) = tryExtractArg("--top-p", c5);
            var (rmode, c7) = tryExtractArg("--mode", c6);
            var (rprefix, c8) = tryExtractArg("--prefix", c7);
            var (rsuffix, c9) = tryExtractArg("--suffix", c8);
            var (routput, c10) = tryExtractArg("--output", c9);
            var (rconfidence, c11) = tryExtractFlag("--confidence", c10);
            var (rsentiment, c12) = tryExtractFlag("--sentiment", c11);
            var (rinteractive, c13) = tryExtractFlag("--interactive", c12);
            var (rthinking, c14) = tryExtractFlag("--thinking", c13);
            var (rverify, c15) = tryExtractFlag("--verify", c14);
            var (rverifyPasses, c16) = tryExtractArg("--verify-passes", c15);
            var (rverifyThreshold, c17) = tryExtractArg("--verify-threshold", c16);
            var (roffload, c18) = tryExtractArg("--offload", c17);
            var (rgpuLayers, c19) = tryExtractArg("--gpu-layers", c18);
            var (rbackend, c20) = tryExtractArg("--backend", c19);
            var (ronnxModel, c21) = tryExtractArg("--onnx-model", c20);
            var (rbenchmark, c22) = tryExtractFlag("--benchmark", c21);
            var (rsearch, c23) = tryExtractFlag("--search", c22);
            var (rmmap, c24) = tryExtractFlag("--mmap", c23);
            var (rmaxSearches, _) = tryExtractArg("--max-searches", c24);
            return inferCommand(rcheckpoint, rtokenizer, rprompt, rmaxTokens, rtemperature, rtopK, rtopP, rmode, rprefix, rsuffix, routput, rconfidence, rsentiment, rinteractive, rthinking, rverify, rverifyPasses, rverifyThreshold, roffload, rgpuLayers, rbackend, ronnxModel, rbenchmark, rsearch, rmmap, rmaxSearches);
        }

        /// <summary>
        /// Validation runs in a fixed order: checkpoint and tokenizer presence first (code 1 with
        /// usage), then directory existence (code 2, no usage), then the prompt. A run with both
        /// paths missing therefore reports only the checkpoint.
        /// </summary>
        internal static int inferCommand(FSharpOption<string> checkpointOpt, FSharpOption<string> tokenizerOpt, FSharpOption<string> promptOpt, FSharpOption<string> maxTokensOpt, FSharpOption<string> temperatureOpt, FSharpOption<string> topKOpt, FSharpOption<string> topPOpt, FSharpOption<string> modeOpt, FSharpOption<string> prefixOpt, FSharpOption<string> suffixOpt, FSharpOption<string> outputOpt, bool showConfidence, bool showSentiment, bool interactive, bool thinking, bool verifyFlag, FSharpOption<string> verifyPassesOpt, FSharpOption<string> verifyThresholdOpt, FSharpOption<string> offloadOpt, FSharpOption<string> gpuLayersOpt, FSharpOption<string> backendOpt, FSharpOption<string> onnxModelOpt, bool benchmarkFlag, bool searchFlag, bool mmapFlag, FSharpOption<string> maxSearchesOpt) {
            if (checkpointOpt == null) {
                Console.Out.WriteLine("Error: --checkpoint is required");
                printInferHelp();
                return 1;
            }

            if (tokenizerOpt == null) {
                Console.Out.WriteLine("Error: --tokenizer is required");
                printInferHelp();
                return 1;
            }

            var tokenizerPath = tokenizerOpt.Value;
            var checkpointDir = checkpointOpt.Value;

            // Both paths must be existing directories. A tokenizer given as a single file fails
            // here with code 2.
            if (!Directory.Exists(checkpointDir)) {
                Console.Out.WriteLine(string.Format("Error: checkpoint directory not found: {0}", checkpointDir));
                return 2;
            }

            if (!Directory.Exists(tokenizerPath)) {
                Console.Out.WriteLine(string.Format("Error: tokenizer directory not found: {0}", tokenizerPath));
                return 2;
            }

            // The prompt is optional only in interactive mode. Every other combination of flags
            // needs --prompt.
            if (!interactive && promptOpt == null) {
                Console.Out.WriteLine("Error: --prompt is required (or use --interactive)");
                printInferHelp();
                return 1;
            }

            return inferParseSettings(promptOpt, maxTokensOpt, temperatureOpt, topKOpt, topPOpt, modeOpt, prefixOpt, suffixOpt, outputOpt, showConfidence, showSentiment, interactive, thinking, verifyFlag, verifyPassesOpt, verifyThresholdOpt, offloadOpt, gpuLayersOpt, backendOpt, onnxModelOpt, benchmarkFlag, searchFlag, mmapFlag, maxSearchesOpt, tokenizerPath, checkpointDir, null);
        }

        /// <summary>
        /// A stored session is resumed unless its phase is Complete or Abandoned. When it is
        /// resumed, taskText and maxIterations are ignored and the saved session's own task and
        /// steps are kept.
        /// </summary>
        internal static Types.AgentSessionState loadOrCreateAgentSession(string taskText, string sessionPath, int maxIterations) {
            var sessionState = AgentSession.load(sessionPath);
            if (sessionState != null) {
                var session = sessionState.Value;
                if (!session.phase.Equals(Types.SessionPhase.Complete) && !session.phase.Equals(Types.SessionPhase.Abandoned)) {
                    Console.Out.WriteLine(string.Format("[agent] Resuming session {0} (phase: {1}, {2} steps done)", session.sessionId, session.phase, session.steps.Length));
                    return session;
                }

                Console.Out.WriteLine(string.Format("[agent] Previous session {0} already {1}; starting fresh", session.sessionId, session.phase));
            }
            else {
                Console.Out.WriteLine("[agent] No previous session found; starting fresh");
            }

            // The "N" format gives 32 hex digits with no hyphens, and the id keeps the first 8,
            // for example "3f9a1c0b".
            var sessionId = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The new session starts with the single entry "search-and-answer", and its limit is
            // three times maxIterations, so maxIterations = 10 gives 30.
            return AgentSession.create(sessionId, taskText, FSharpList<string>.Cons("search-and-answer", FSharpList<string>.Empty), maxIterations * 3);
        }

        /// <summary>
        /// transport must be Some, because its Value is read before any other check.
        /// </summary>
        internal static int mcpAddCommand(FSharpOption<string> timeoutOpt, FSharpOption<string> configPathOpt, string name, FSharpOption<Types.McpTransport> transport) {
            var transportValue = transport.Value;

            // A missing or non-integer --timeout falls back silently to 30. For example, "abc"
            // gives 30 and "45" gives 45.
            var timeout = 30;
            if (timeoutOpt != null && int.TryParse(timeoutOpt.Value, out var parsedTimeout)) {
                timeout = parsedTimeout;
            }

            // Without --config, the file is mcp.json resolved against the current working
            // directory.
            var configPath = configPathOpt != null ? configPathOpt.Value : "mcp.json";

            var serverConfig = new Types.McpServerConfig(name, transportValue, timeout);

            // The existing servers are loaded first, so a read error returns 3 before anything is
            // written. The new entry is merged into that list and the whole list is saved back.
            var loadResult = Config.loadMcpServers(configPath);
            if (loadResult.IsError) {
                Console.Out.WriteLine(string.Format("Error: {0}", loadResult.ErrorValue));
                return 3;
            }

            var servers = Config.addMcpServer(serverConfig, loadResult.ResultValue);
            var saveResult = Config.saveMcpServers(configPath, servers);
            if (saveResult.IsError) {
                Console.Out.WriteLine(string.Format("Error: {0}", saveResult.ErrorValue));
                return 3;
            }

            Console.Out.WriteLine(string.Format("MCP server '{0}' saved to {1}", name, configPath));
            return 0;
        }

        internal static int wordNetCommand(FSharpOption<string> fiOpt, string word, string dataPath) {
            // Any exception from loading or lookup is caught and reported as exit code 3, the same
            // code used for a WordNet load error.
            try {
                var wordnetResult = SemanticKnowledge.loadWordNetDb(ListFileExists.Instance, ReadListFileLines.Instance, dataPath);
                if (wordnetResult.IsError) {
                    Console.Out.WriteLine(string.Format("Error loading WordNet: {0}", wordnetResult.ErrorValue));
                    return 3;
                }

                var baseDb = wordnetResult.ResultValue;
                // Finnish lemmas are merged only when --fi names an existing file. A path that
                // does not exist is skipped without a message, and the lookup uses the base
                // database alone.
                var db = fiOpt != null && File.Exists(fiOpt.Value)
                    ? SemanticKnowledge.loadMultiLingualLemmas(ReadListFileLines.Instance, "fi", fiOpt.Value, baseDb)
                    : baseDb;

                var synsets = SemanticKnowledge.lookupWord(db, word);
                // Finding no synsets is not an error: the message is printed and the exit code is
                // still 0.
                if (synsets.IsEmpty) {
                    Console.Out.WriteLine(string.Format("No synsets found for '{0}'", word));
                }
                else {
                    Console.Out.WriteLine(string.Format("Found {0} synset(s) for '{1}':", synsets.Length, word));
                    foreach (var synset in synsets) {
                        Console.Out.WriteLine(string.Format("  {0}", SemanticKnowledge.formatSynset(synset)));
                    }
                }

                return 0;
            }
            catch (Exception ex) {
                Console.Out.WriteLine(string.Format("Error: {0}", ex.Message));
                return 3;
            }
        }

        /// <summary>
        /// The result must be Ok, because ResultValue is read unconditionally. The method prints
        /// every mismatch and always returns 3.
        /// </summary>
        internal static int reportShapeMismatches(FSharpResult<WeightTransfer.TransferStatistics, Types.CyvivexError> matchValue) {
            var stats = matchValue.ResultValue;
            Console.Out.WriteLine(string.Format("Error: {0} shape mismatch(es) detected:", stats.shapeMismatches.Length));

            foreach (var error in stats.shapeMismatches) {
                // DonorShapeMismatch entries have their shapes formatted with invariant digits
                // joined by "x", so [4096; 512] prints as "[4096x512]". Any other error kind is
                // printed through its own ToString.
                if (error is Types.CyvivexError.DonorShapeMismatch mismatch) {
                    var expected = string.Join("x", mismatch.expectedShape.Select(dim => dim.ToString(null, CultureInfo.InvariantCulture)));
                    var actual = string.Join("x", mismatch.actualShape.Select(dim => dim.ToString(null, CultureInfo.InvariantCulture)));
                    Console.Out.WriteLine(string.Format("  {0}: expected [{1}], got [{2}]", mismatch.parameterName, expected, actual));
                }
                else {
                    Console.Out.WriteLine(string.Format("  {0}", error));
                }
            }

            return 3;
        }

        internal static int distillCommand(FSharpOption<string> tempOpt, FSharpOption<string> alphaOpt, FSharpOption<string> modeOpt, FSharpOption<string> mappingOpt, string teacherPath, string checkpointDir) {
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;

            // Underscores are removed before parsing, so "1_000" becomes 1000. Parsing uses the
            // invariant culture, which means a decimal point, not a comma. Text that cannot be
            // parsed throws FormatException, which this method does not catch. The defaults are T
            // = 4.0 and α = 0.5.
            var temperature = tempOpt != null
                ? float.Parse(tempOpt.Value?.Replace("_", ""), NumberStyles.Float, CultureInfo.InvariantCulture)
                : 4.0f;
            var alpha = alphaOpt != null
                ? float.Parse(alphaOpt.Value?.Replace("_", ""), NumberStyles.Float, CultureInfo.InvariantCulture)
                : 0.5f;

            // The mode name is lowercased, so "Token" and "TOKEN" both select TokenLevel.
            // "reverse" and "reverse-kld" are synonyms. Any other value, or no --mode at all,
            // selects SequenceLevel.
            var modeName = modeOpt != null ? modeOpt.Value.ToLowerInvariant() : null;
            WeightTransfer.DistillationMode mode;
            switch (modeName) {
                case "token":
                    mode = WeightTransfer.DistillationMode.TokenLevel;
                    break;
                case "reverse-kld":
                case "reverse":
                    mode = WeightTransfer.DistillationMode.ReverseKLD;
                    break;
                default:
                    mode = WeightTransfer.DistillationMode.SequenceLevel;
                    break;
            }

            var mapping = parseDonorKeyMapping(mappingOpt);

            // The printed mode is the raw --mode text, or "sequence" when the option is absent. It
            // is not the resolved enum value.
            Console.Out.WriteLine(string.Format("Distillation config: T={0}, α={1}, mode={2}", temperature, alpha, modeOpt != null ? modeOpt.Value : "sequence"));
            Console.Out.WriteLine(string.Format("Teacher: {0}", teacherPath));
            Console.Out.WriteLine(string.Format("Student: {0}", checkpointDir));
            Console.Out.WriteLine("Note: Full distillation training loop integration is available via the training pipeline.");
            Console.Out.WriteLine("Distillation configuration validated successfully.");

            return 0;
        }

        /// The donor key mapping named by --mapping: phi3 (or phi), deepseek-v3 (or deepseek), and
        /// LLaMA3 for anything else or none.
        internal static WeightTransfer.DonorKeyMapping parseDonorKeyMapping(FSharpOption<string> mappingOpt) {
            // Matching ignores case because the name is lowercased first. A missing option becomes
            // null, and the switch sends null to the default case.
            var mappingName = mappingOpt != null ? mappingOpt.Value.ToLowerInvariant() : null;
            WeightTransfer.DonorKeyMapping mapping;
            switch (mappingName) {
                case "phi3":
                case "phi":
                    mapping = WeightTransfer.DonorKeyMapping.Phi3Mapping;
                    break;
                case "deepseek":
                case "deepseek-v3":
                    mapping = WeightTransfer.DonorKeyMapping.DeepSeekV3DenseMapping;
                    break;
                default:
                    mapping = WeightTransfer.DonorKeyMapping.LLaMA3Mapping;
                    break;
            }
            return mapping;
        }
    }
}
