using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using TorchSharp;

// Temporary entries: command workers the Program files call whose bodies are not in src yet.
// Each one says so on stderr and returns 3, or throws where it returns no exit code.

namespace Cyvivex
{
    public static partial class Program
    {
        private static int notAvailable(string name)
        {
            Console.Error.WriteLine($"{name}: not available yet");
            return 3;
        }

        // job: train
        internal static int runTrainCommand(
            FSharpOption<string> configOpt, FSharpOption<string> modelConfigOpt, FSharpOption<string> checkpointDirOpt, bool resume,
            FSharpOption<string> offloadOpt, FSharpOption<string> gpuLayersOpt, FSharpOption<string> optimizerOpt,
            FSharpOption<string> swaStartOpt, FSharpOption<string> swaLrOpt, FSharpOption<string> swaAnnealOpt,
            FSharpOption<string> lookaheadKOpt, FSharpOption<string> lookaheadAlphaOpt, FSharpOption<string> samRhoOpt,
            FSharpOption<string> samAdaptiveOpt, FSharpOption<string> momentQuantOpt, bool ste, bool gradOffload, bool flushEachParam,
            FSharpOption<string> vramGuardGbOpt, string tokenizerDir, string corpusPath, Unit unitVar)
            => notAvailable("runTrainCommand");

        // job: ingest
        internal static int ingestDataset(bool compress, string outputPath, string inputDir, string tokenizerDir, Unit unitVar)
            => notAvailable("ingestDataset");

        // job: sft
        internal static int runSftImpl(
            FSharpOption<string> loraRankArg, FSharpOption<string> loraAlphaArg, FSharpOption<string> lrArg, FSharpOption<string> batchSizeArg,
            FSharpOption<string> epochsArg, FSharpOption<string> maxSeqLenArg, bool noBuiltin, bool augment, FSharpOption<string> momentQuantArg,
            bool ste, bool gradOffload, bool flushEachParam, FSharpOption<string> vramGuardGb, string outPath, string dataPath, string ckptPath,
            FSharpList<Types.LoraTarget> targets)
            => notAvailable("runSftImpl");

        // job: dpo
        internal static int runDpoImpl(
            FSharpOption<string> beta, FSharpOption<string> loraRankArg, FSharpOption<string> lrArg, FSharpOption<string> batchSizeArg,
            FSharpOption<string> epochsArg, FSharpOption<string> maxSeqLenArg, bool noBuiltin, bool augment, FSharpOption<string> momentQuantArg,
            bool ste, bool gradOffload, bool flushEachParam, FSharpOption<string> vramGuardGb, string outPath, string dataPath, string ckptPath)
            => notAvailable("runDpoImpl");

        // job: rl
        internal static int runRlTraining(
            FSharpOption<string> algorithmStr, FSharpOption<string> groupSizeStr, FSharpOption<string> clipEpsilonStr, FSharpOption<string> klCoeffStr,
            FSharpOption<string> loraRankStr, FSharpOption<string> lrStr, FSharpOption<string> epochsStr, FSharpOption<string> maxSeqLenStr,
            FSharpOption<string> maxTokensStr, FSharpOption<string> temperatureStr, FSharpOption<string> tokenizerPath, bool noBuiltin,
            FSharpOption<string> momentQuant, bool useSte, bool gradOffload, bool flushEach, FSharpOption<string> vramGuardStr,
            string outputDir, string dataPath, string cpPath)
            => notAvailable("runRlTraining");

        // job: merge
        internal static int mergeCheckpoint(string outputDir, string checkpointDir, torch.Device device, string checkpointJsonPath)
            => notAvailable("mergeCheckpoint");

        // job: wordnet stats
        internal static int printWordnetStats(FSharpOption<string> fiPath, FSharpOption<string> tokenizerPath, FSharpFunc<string, FSharpList<string>> readLines, FSharpResult<Types.WordNetDb, string> db)
            => notAvailable("printWordnetStats");

        // job: transfer
        internal static int runTransfer(FSharpOption<string> mappingPath, FSharpOption<string> filterModel, string donorPath, string checkpointDir, FSharpResult<Types.ModelConfig, Types.CyvivexError> modelConfig, Unit unitVar)
            => notAvailable("runTransfer");

        // job: fisher
        internal static int runFisher(FSharpOption<string> samples, string outputPath, string dataPath, string checkpointDir, FSharpResult<Types.ModelConfig, Types.CyvivexError> modelConfig, Unit unitVar)
            => notAvailable("runFisher");

        // job: distributed import
        internal static int ExportWithModelConfig(string trainedDir, string checkpointDir, FSharpResult<Types.ModelConfig, Types.CyvivexError> configResult)
            => notAvailable("ExportWithModelConfig");

        // job: prune
        internal static int bgi(bool quantizeFlag, FSharpOption<string> quantTypeOpt, FSharpOption<string> blockSizeOpt, bool doubleQuantFlag,
            FSharpOption<string> modelConfigOpt, bool benchmarkFlag, string targetsSpec, string outputDir, string checkpointDir,
            FSharpList<Pruning.PruningTarget> targets, Pruning.PruningCriterion criterion, int epochs, float lr,
            FSharpOption<CompressionPipeline.RecoveryFineTuneConfig> recoveryConfig, Unit unitVar)
            => notAvailable("bgi");

        // job: eval
        internal static int RunBenchmarkCore(FSharpOption<string> outputOpt, bool perplexityFlag, FSharpOption<string> reportOpt, string tokenizerDir,
            string checkpointDir, Types.BenchmarkType benchmark, int fewShot, FSharpOption<int> samples, string cacheDir, string split,
            string benchName, FSharpList<string> compareDirs)
            => notAvailable("RunBenchmarkCore");

        // job: eval-quality
        internal static int RunEvalQualityCore(bool nlpFlag, FSharpOption<string> judgeOpt, FSharpOption<string> qualityOpt, FSharpOption<string> endpointOpt,
            FSharpOption<string> apiKeyOpt, FSharpOption<string> modelOpt, FSharpOption<string> reportOpt, FSharpOption<string> gateOpt,
            FSharpList<Types.EvalSample> samples)
            => notAvailable("RunEvalQualityCore");

        // job: agent
        internal static int runAgentCommand(FSharpOption<string> checkpointOpt, FSharpOption<string> tokenizerOpt, FSharpOption<string> maxSearchesOpt,
            FSharpOption<string> endpointOpt, FSharpOption<string> apiKeyOpt, FSharpOption<string> modelOpt, FSharpOption<string> mcpConfigOpt,
            FSharpOption<string> stateDirOpt, bool resume, string task, Unit unitVar)
            => notAvailable("runAgentCommand");

        // job: agent
        private static FSharpAsync<FSharpOption<Tuple<FSharpList<Tuple<Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>>, ModelContextProtocol.Client.McpClient>>> startMcpServerCore(Types.McpServerConfig server)
            => throw new NotImplementedException("startMcpServerCore: not available yet");

        // job: export-package
        internal static int runExportPackageCommand(bool includeOptimizer, FSharpOption<string> onnxArg, string tokenizerDir, string outputDir, string checkpointDir, Unit unitVar)
            => notAvailable("runExportPackageCommand");

        // job: infer (ONNX backend)
        internal static int ber(FSharpOption<string> promptOpt, bool benchmarkFlag, string tokenizerDir, string checkpointDir, int maxTokens, string onnxPath, Unit unitVar)
            => notAvailable("ber");

        // job: infer (TorchSharp backend: load the checkpoint and model, then beu or the interactive loop)
        internal static int bev(FSharpOption<string> promptOpt, FSharpOption<string> prefixOpt, FSharpOption<string> suffixOpt, FSharpOption<string> outputOpt,
            bool showConfidence, bool showSentiment, bool interactive, bool benchmarkFlag, bool searchFlag, bool mmapFlag, string tokenizerDir,
            string checkpointDir, FSharpOption<VerificationOptions> verificationOptions, Types.GenerationConfig genConfig,
            FSharpOption<Types.AgentLoopConfig> searchConfig, torch.Device device, string checkpointPath, Unit unitVar)
            => notAvailable("bev");

        // job: infer
        internal static Tuple<Types.GenerationResult, FSharpOption<Verifier.VerificationDecision>> generateWithOptionalVerification(
            FSharpOption<VerifierRuntime.LearnedVerifierResources> learnedVerifierResources, Model.CyvivexModel model,
            Microsoft.ML.Tokenizers.BpeTokenizer tokenizer, Types.GenerationConfig genConfig, torch.Device device,
            FSharpOption<VerificationOptions> verificationOptions, Types.InferenceInput inferenceInput)
            => throw new NotImplementedException("generateWithOptionalVerification: not available yet");
    }

    public static partial class Distributed
    {
        // job: distributed export
        internal static int runExport(FSharpOption<string> configOpt, string outputDir, string checkpointDir, string checkpointPath)
        {
            Console.Error.WriteLine("Distributed.runExport: not available yet");
            return 3;
        }
    }

    public static partial class FineTuning
    {
        // jobs: sft, dpo, rl
        public static void saveLoraAdapters(Model.CyvivexModel model, string path)
            => throw new NotImplementedException("FineTuning.saveLoraAdapters: not available yet");
    }

    public static partial class Orchestrator
    {
        // job: orchestrate
        internal static int runOrchestrate(FSharpOption<string> checkpointOpt, FSharpOption<string> endpointOpt, FSharpOption<string> apiKeyOpt,
            FSharpOption<string> modelOpt, FSharpOption<string> maxTokensOpt, bool dryRun, FSharpOption<string> stateDirOpt, bool resume,
            string task, FSharpResult<Types.AggregationStrategy, string> strategy)
        {
            Console.Error.WriteLine("Orchestrator.runOrchestrate: not available yet");
            return 3;
        }
    }
}
