// Temporary bodies for missing methods whose real code is a job's own work (a to-do list, see README.md).
// Each prints or throws "<name>: not available yet"; each job's issue replaces its entries with real code.
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using TorchSharp;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ML.Tokenizers;
using ModelContextProtocol.Client;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;
using TorchSharp.Modules;
using StepCallbackFn = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Core.FSharpFunc<Cyvivex.Model.CyvivexModel, Microsoft.FSharp.Core.FSharpFunc<TorchSharp.Modules.OptimizerHelper, Microsoft.FSharp.Core.Unit>>>>;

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

namespace Cyvivex
{
    public static partial class Inference
    {
        internal static Types.GenerationResult generateCore(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            int contextLength, torch.Device device, FSharpOption<FSharpFunc<int, Unit>> onToken)
            => throw new NotImplementedException("generateCore: not available yet");

        internal static Types.GenerationResult generateCoreWithKvCache(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            torch.Device device, FSharpOption<FSharpFunc<int, Unit>> onToken)
            => throw new NotImplementedException("generateCoreWithKvCache: not available yet");

        internal static int[] generateMtpDraftChainCore(
            Model.CyvivexModel model, torch.Tensor initialHidden, int firstToken, int maxDraftTokens, torch.Device device)
            => throw new NotImplementedException("generateMtpDraftChainCore: not available yet");

        internal static Types.GenerationResult generateCoreSpeculative(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            torch.Device device, int skipLayers, FSharpOption<FSharpFunc<int, Unit>> onToken)
            => throw new NotImplementedException("generateCoreSpeculative: not available yet");

        public static Task<Types.GenerationResult> generateWithToolsUsingPolicy(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, Types.InferenceInput input,
            torch.Device device, FSharpList<McpClientTool> clientTools, ToolPolicy.ToolUsePolicy policy,
            FSharpOption<Types.IVerifier> verifier, int timeoutSeconds, CancellationToken ct)
            => throw new NotImplementedException("generateWithToolsUsingPolicy: not available yet");
    }
}

namespace Cyvivex
{
    public static partial class WeightTransfer
    {
        // job 13 `transfer` (WECHSEL): initialize target embeddings from the aligned donor embeddings.
        internal static FSharpResult<torch.Tensor, Types.CyvivexError> cou(
            WechselConfig config,
            torch.Tensor donorEmbeddings,
            string[] cyvivexVocab,
            torch.Device device,
            FastTextModel targetFt,
            FastTextModel sourceFt,
            FSharpResult<torch.Tensor, Types.CyvivexError> alignment,
            Unit unitVar) =>
            throw new NotImplementedException("WeightTransfer.cou: not available yet");

        // job 14 `distill`: build the teacher model from its loaded weights.
        internal static FSharpResult<Model.CyvivexModel, Types.CyvivexError> coy(
            DistillationConfig config,
            FSharpResult<TensorMap, Types.CyvivexError> donor,
            Unit unitVar) =>
            throw new NotImplementedException("WeightTransfer.coy: not available yet");
    }

    public static partial class CompressionPipeline
    {
        // job 24 `prune`
        public static FSharpResult<CompressionResult, string> runPipelineWithCallback(
            Model.CyvivexModel model,
            CompressionPipelineConfig config,
            torch.Device device,
            FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> progressCallback) =>
            throw new NotImplementedException("CompressionPipeline.runPipelineWithCallback: not available yet");
    }

    public static partial class ModelMerge
    {
        // job 15 `merge-models`
        public static FSharpResult<Unit, Types.CyvivexError> mergeModelsWithCallback(
            Types.MergeConfig config,
            torch.Device device,
            FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> onProgress) =>
            throw new NotImplementedException("ModelMerge.mergeModelsWithCallback: not available yet");
    }

    public static partial class DistributedTraining
    {
        // job 19 `distributed generate-script`
        public static void generateTrainingScript(Types.ModelConfig modelConfig, Types.TrainingConfig trainingConfig, string outputPath) =>
            throw new NotImplementedException("DistributedTraining.generateTrainingScript: not available yet");

        // job 20 `distributed validate`
        public static FSharpResult<Unit, Types.CyvivexError> validateWeightCompatibility(string exportDir, Types.ModelConfig modelConfig, torch.Device device) =>
            throw new NotImplementedException("DistributedTraining.validateWeightCompatibility: not available yet");
    }

    static partial class OnnxExport
    {
        // job 27 `export-package --onnx`
        internal static void exportToOnnx(Model.CyvivexModel model, string outputPath, OnnxExportConfig config) =>
            throw new NotImplementedException("OnnxExport.exportToOnnx: not available yet");

        // job 27 `export-package --onnx` (quantized)
        internal static void exportQuantized(Model.CyvivexModel model, string outputPath, OnnxQuantization quantization) =>
            throw new NotImplementedException("OnnxExport.exportQuantized: not available yet");
    }
}

namespace Cyvivex
{
    public static partial class Tokenizer
    {
        // job 1 (tokenize)
        public static void trainBpe(TokenizerConfig config, FSharpList<string> samples)
        {
            throw new NotImplementedException("Tokenizer.trainBpe: not available yet");
        }

        // jobs 5-7, 28 (sft, dpo, rl, infer)
        public static int[] encode(BpeTokenizer tokenizer, string text)
        {
            throw new NotImplementedException("Tokenizer.encode: not available yet");
        }

        // job 28 (infer)
        public static string decode(BpeTokenizer tokenizer, int[] ids)
        {
            throw new NotImplementedException("Tokenizer.decode: not available yet");
        }
    }
}

namespace Cyvivex
{
    public static partial class AgentSession
    {
        // job 26 (agent)
        public static FSharpOption<Types.AgentSessionState> load(string path)
        {
            throw new NotImplementedException("AgentSession.load: not available yet");
        }

        // job 26 (agent)
        public static Types.AgentSessionState create(string sessionId, string goal, FSharpList<string> plan, int maxSteps)
        {
            throw new NotImplementedException("AgentSession.create: not available yet");
        }

        // job 23 (orchestrate, --resume)
        public static FSharpOption<Types.OrchestrationCheckpoint> loadOrchestrationCheckpoint(string path)
        {
            throw new NotImplementedException("AgentSession.loadOrchestrationCheckpoint: not available yet");
        }

        // job 23 (orchestrate, --resume)
        public static void saveOrchestrationCheckpoint(string path, Types.OrchestrationCheckpoint checkpoint)
        {
            throw new NotImplementedException("AgentSession.saveOrchestrationCheckpoint: not available yet");
        }
    }


    public static partial class DraftAndRefine
    {
        // reasoning engine (AdvancedReasoning.executeStrategy)
        public static DraftAndRefineResult executeDraftAndRefine(Types.VerificationConfig config, float threshold, FSharpFunc<string, Types.GenerationResult> generateFn, string prompt)
        {
            throw new NotImplementedException("DraftAndRefine.executeDraftAndRefine: not available yet");
        }

        // reasoning engine (AdvancedReasoning.executeStrategyWithVerifier)
        public static VerifiedDraftAndRefineResult executeDraftAndRefineWithVerifier(Types.VerificationConfig config, Verifier.VerificationPolicy policy, Types.IVerifier verifier, FSharpFunc<string, Types.GenerationResult> generateFn, string prompt)
        {
            throw new NotImplementedException("DraftAndRefine.executeDraftAndRefineWithVerifier: not available yet");
        }
    }
}

namespace Cyvivex
{
    public static partial class Checkpoint
    {
        // job 3 (train)
        public static void saveCheckpoint(string checkpointDir, Model.CyvivexModel model, OptimizerHelper optimizer, Types.CheckpointMetadata metadata)
        {
            throw new NotImplementedException("Checkpoint.saveCheckpoint: not available yet");
        }

        // job 4 (info)
        public static void printCheckpointInfo(string checkpointDir)
        {
            throw new NotImplementedException("Checkpoint.printCheckpointInfo: not available yet");
        }
    }

    public static partial class Training
    {
        // job 3 (train)
        public static TrainingMetrics trainEpochWithCallbacks(Model.CyvivexModel model, AdamW optimizer, Types.TrainingBatch[] batches, Types.TrainingConfig config, torch.Device device, int vocabSize, int startStep, int totalSteps, StepCallbackFn onStep, OffloadState offload, StepCallbackFn onCheckpoint)
        {
            throw new NotImplementedException("Training.trainEpochWithCallbacks: not available yet");
        }
    }

    public static partial class GpuOffloading
    {
        // job 3 (train, --offload)
        public static torch.Tensor forwardWithOffloadingForTraining(Model.CyvivexModel model, Types.OffloadConfig config, torch.Device computeDevice, torch.Tensor input)
        {
            throw new NotImplementedException("GpuOffloading.forwardWithOffloadingForTraining: not available yet");
        }
    }

    public static partial class GradientCheckpointing
    {
        // job 3 (train, gradient checkpointing)
        public static torch.Tensor forwardWithCheckpointing(Model.CyvivexModel model, FSharpValueOption<int> segmentSize, torch.Tensor input)
        {
            throw new NotImplementedException("GradientCheckpointing.forwardWithCheckpointing: not available yet");
        }
    }

    static partial class ModelParallelism
    {
        // job 3 (train, multi-token prediction)
        internal static torch.Tensor computeMultiTokenPredictionLoss(Model.CyvivexModel model, torch.Tensor targets, int vocabSize, torch.Tensor lastHidden, FSharpOption<torch.Tensor> lossMask)
        {
            throw new NotImplementedException("ModelParallelism.computeMultiTokenPredictionLoss: not available yet");
        }
    }
}
