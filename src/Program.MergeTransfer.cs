using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;

namespace Cyvivex
{
    /// Workers of merge, transfer, fisher and prune (the parsers are runMerge, runTransfer,
    /// runFisher and runPrune → pruneCheckTargets → pruneParseRecovery).
    public static partial class Program
    {
        /// merge: folds the LoRA adapters of a fine-tuned checkpoint (checkpoint.json,
        /// model.safetensors with the base weights, lora_adapters.safetensors) into its weights and
        /// writes a plain checkpoint (same metadata, no adapters) to outputDir.
        internal static int mergeCheckpoint(string outputDir, string checkpointDir, torch.Device device, string checkpointJsonPath)
        {
            string adaptersPath = Path.Combine(checkpointDir, "lora_adapters.safetensors");
            if (!File.Exists(adaptersPath))
            {
                Console.WriteLine($"Error: lora_adapters.safetensors not found in {checkpointDir}"); return 2;
            }
            Console.WriteLine($"Loading checkpoint: {checkpointDir}");
            var (model, metadata) = Checkpoint.load(checkpointDir, device);
            using (model)
            {
                int merged = Lora.mergeAdapters(model, adaptersPath);
                Console.WriteLine($"Merged {merged} LoRA adapter(s) into the base weights");
                Checkpoint.saveCheckpoint(outputDir, model, null, metadata);
            }
            Console.WriteLine($"Merged checkpoint written to {outputDir}");
            return 0;
        }

        /// Loads the model of checkpointDir: from its checkpoint.json when there is one, else
        /// built from modelConfig with the weights of checkpointDir/model.safetensors when that
        /// exists (freshly initialised otherwise). The metadata is None without checkpoint.json.
        internal static Tuple<Model.CyvivexModel, FSharpOption<Types.CheckpointMetadata>> loadOrBuildModel(string checkpointDir, Types.ModelConfig modelConfig, torch.Device device)
        {
            if (File.Exists(Path.Combine(checkpointDir, "checkpoint.json")))
            {
                var (model, metadata) = Checkpoint.load(checkpointDir, device);
                return Tuple.Create(model, FSharpOption<Types.CheckpointMetadata>.Some(metadata));
            }
            var built = new Model.CyvivexModel("cyvivex", modelConfig);
            string weights = Path.Combine(checkpointDir, "model.safetensors");
            if (File.Exists(weights))
                built.load_safetensors(weights);
            built.to(device);
            return Tuple.Create(built, (FSharpOption<Types.CheckpointMetadata>)null);
        }

        /// Metadata of a checkpoint that no training run wrote (step 0, pretrained stage).
        internal static Types.CheckpointMetadata freshMetadata(Types.ModelConfig modelConfig) =>
            new Types.CheckpointMetadata(modelConfig, 0, 0, 0f, 0f, FSharpValueOption<float>.ValueNone, "", 0L, "",
                Training.computeRuntimeVersion(), DateTimeOffset.UtcNow, "0.1.0", Types.FineTuningStage.Pretrained, null,
                FSharpList<Types.BenchmarkResult>.Empty, Types.MixedPrecisionMode.Off);

        /// transfer: copies the donor tensors (one safetensors file or a sharded folder), renamed
        /// by the key map of --mapping (llama3, the default; phi3; deepseek-v3) and kept to the keys
        /// starting with one of the comma-separated --filter prefixes, into the checkpoint's model
        /// (a larger donor tensor is cut to the target shape), and saves the checkpoint. A folder
        /// without checkpoint.json receives a new checkpoint of the model config. Tensors that
        /// cannot be fitted are listed and give exit code 3, and then nothing is saved.
        internal static int runTransfer(FSharpOption<string> mappingPath, FSharpOption<string> filterModel, string donorPath, string checkpointDir, FSharpResult<Types.ModelConfig, Types.CyvivexError> modelConfig, Unit unitVar)
        {
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            var mapping = parseDonorKeyMapping(mappingPath);
            var filter = filterModel != null
                ? Types.LayerFilter.NewCustom(ListModule.OfSeq(filterModel.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)))
                : Types.LayerFilter.AllLayers;

            var (model, metadata) = loadOrBuildModel(checkpointDir, modelConfig.ResultValue, device);
            using (model)
            {
                Console.WriteLine($"Transferring {donorPath} → {checkpointDir} (mapping: {mapping}, filter: {filter})");
                var sw = Stopwatch.StartNew();
                FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> progress = new TransferProgress(sw);
                var result = WeightTransfer.transferWeightsCore(
                    new WeightTransfer.WeightTransferConfig(donorPath, mapping, filter, null), model, device,
                    FSharpOption<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>>.Some(progress));
                if (result.IsError)
                {
                    Console.WriteLine($"Error: transfer failed: {result.ErrorValue}");
                    return 3;
                }
                var stats = result.ResultValue;
                Console.WriteLine($"Transferred: {stats.transferred}, skipped: {stats.skipped}, shape mismatches: {stats.shapeMismatches.Length}");
                if (!stats.shapeMismatches.IsEmpty)
                    return reportShapeMismatches(result);
                var meta = metadata != null ? metadata.Value : freshMetadata(model.Config);
                Checkpoint.saveCheckpoint(checkpointDir, model, null, meta);
                Console.WriteLine($"Checkpoint written to {checkpointDir}");
                return 0;
            }
        }

        /// fisher: estimates the diagonal Fisher information of every trainable parameter as the
        /// mean squared gradient of the language-model loss over --samples (default 100)
        /// context-length sequences of the FUGE corpus --data, and writes it to --output as a
        /// safetensors file holding, under each parameter's name, a float32 tensor of its shape
        /// (the form prune --criterion fisher and merge-models' EWC read). Prints the mean Fisher
        /// value of each parameter group.
        internal static int runFisher(FSharpOption<string> samples, string outputPath, string dataPath, string checkpointDir, FSharpResult<Types.ModelConfig, Types.CyvivexError> modelConfig, Unit unitVar)
        {
            int requested = samples != null ? LanguagePrimitives.ParseInt32(samples.Value) : 100;
            if (requested <= 0)
            {
                Console.WriteLine("Error: --samples must be positive"); return 1;
            }
            if (!File.Exists(Path.Combine(checkpointDir, "checkpoint.json")) && !File.Exists(Path.Combine(checkpointDir, "model.safetensors")))
            {
                Console.WriteLine($"Error: neither checkpoint.json nor model.safetensors found in {checkpointDir}"); return 2;
            }
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            var readerResult = Ingest.openCorpusReader(dataPath);
            if (readerResult.IsError)
            {
                Console.WriteLine($"Error: cannot read corpus {dataPath}: {readerResult.ErrorValue}"); return 3;
            }
            using var reader = readerResult.ResultValue;
            var (model, _) = loadOrBuildModel(checkpointDir, modelConfig.ResultValue, device);
            using (model)
            {
                int seqLen = model.Config.ContextLength;
                long available = (reader.TokenCount - 1) / seqLen;
                if (available <= 0)
                {
                    seqLen = (int)Math.Max(1, reader.TokenCount - 1);
                    available = reader.TokenCount > 1 ? 1 : 0;
                }
                if (available == 0)
                {
                    Console.WriteLine($"Error: corpus {dataPath} holds too few tokens"); return 3;
                }
                int count = (int)Math.Min(requested, available);
                Console.WriteLine($"Estimating Fisher information over {count} sample(s) of {seqLen} tokens");
                var parameters = model.named_parameters().Where(p => p.parameter.requires_grad).ToArray();
                var sums = parameters.ToDictionary(p => p.name, p => torch.zeros_like(p.parameter, dtype: torch.float32));
                var progress = new SampleProgress(Stopwatch.StartNew());
                model.eval();
                for (int i = 0; i < count; i++)
                {
                    using var scope = torch.NewDisposeScope();
                    model.zero_grad();
                    int[] tokens = Ingest.readTokens(reader, (long)i * seqLen, seqLen + 1);
                    var input = torch.tensor(tokens.Take(seqLen).Select(t => (long)t).ToArray(), torch.int64).reshape(1, seqLen).to(device);
                    var target = torch.tensor(tokens.Skip(1).Select(t => (long)t).ToArray(), torch.int64).reshape(1, seqLen).to(device);
                    var loss = Training.computeLoss(model.forward(input), target, model.Config.VocabSize);
                    loss.backward();
                    using (torch.no_grad())
                    {
                        foreach (var (name, parameter) in parameters)
                        {
                            if (parameter.grad is not null)
                                sums[name].add_(parameter.grad.to(torch.float32).square());
                        }
                    }
                    FSharpFunc<int, int>.InvokeFast(progress, i + 1, count);
                }
                var fisher = sums.ToDictionary(kv => kv.Key, kv => kv.Value.div(count).cpu());
                string outDir = Path.GetDirectoryName(Path.GetFullPath(outputPath));
                Directory.CreateDirectory(outDir);
                Safetensors.SaveStateDict(outputPath, fisher);
                Console.WriteLine($"Fisher information of {fisher.Count} parameters written to {outputPath}");
                var entries = fisher.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToArray();
                foreach (var group in entries.GroupBy(e => ParameterGroupKey.Instance.Invoke(e)))
                {
                    float mean = group.Average(e => ParameterMean.Instance.Invoke(e));
                    Console.WriteLine(FormattableString.Invariant($"  {group.Key}: {mean:G4}"));
                }
                return 0;
            }
        }

        /// prune: loads the checkpoint (its ModelConfig, or --model-config when given), builds the
        /// pipeline settings (NF4 of --quant-type nf4|fp4, --block-size, default 64, and
        /// --double-quant when --quantize) and runs the compression pipeline into outputDir. The
        /// written checkpoint.json keeps the source checkpoint's metadata with the pruned model
        /// config and the source as its base checkpoint.
        internal static int pruneLoadAndRun(bool quantizeFlag, FSharpOption<string> quantTypeOpt, FSharpOption<string> blockSizeOpt, bool doubleQuantFlag,
            FSharpOption<string> modelConfigOpt, bool benchmarkFlag, string targetsSpec, string outputDir, string checkpointDir,
            FSharpList<Pruning.PruningTarget> targets, Pruning.PruningCriterion criterion, int epochs, float lr,
            FSharpOption<CompressionPipeline.RecoveryFineTuneConfig> recoveryConfig, Unit unitVar)
        {
            string metadataPath = Path.Combine(checkpointDir, "checkpoint.json");
            if (!File.Exists(metadataPath))
            {
                Console.WriteLine($"Error: checkpoint.json not found in {checkpointDir}"); return 2;
            }
            FSharpOption<Types.Nf4QuantizationConfig> quantization = null;
            if (quantizeFlag)
            {
                string quantType = quantTypeOpt != null ? quantTypeOpt.Value.ToLowerInvariant() : "nf4";
                if (quantType != "nf4" && quantType != "fp4")
                {
                    Console.WriteLine($"Error: unknown quantization type '{quantTypeOpt.Value}' (nf4 or fp4)"); printPruneHelp(); return 1;
                }
                int blockSize = blockSizeOpt != null ? LanguagePrimitives.ParseInt32(blockSizeOpt.Value) : 64;
                if (blockSize <= 0 || blockSize % 2 != 0)
                {
                    Console.WriteLine($"Error: --block-size must be a positive even number, got {blockSize}"); printPruneHelp(); return 1;
                }
                quantization = FSharpOption<Types.Nf4QuantizationConfig>.Some(new Types.Nf4QuantizationConfig(
                    quantType == "fp4" ? Types.Nf4DataType.FP4 : Types.Nf4DataType.NF4, blockSize, doubleQuantFlag));
            }
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            var metadata = Checkpoint.loadMetadata(metadataPath);
            var modelConfig = metadata.ModelConfig;
            if (modelConfigOpt != null)
            {
                var loaded = Config.loadModelConfig(modelConfigOpt);
                if (loaded.IsError)
                {
                    Console.WriteLine($"Error loading model config: {loaded.ErrorValue}"); return 1;
                }
                modelConfig = loaded.ResultValue;
            }
            var pruningConfig = new Pruning.PruningConfig(criterion, targets, recoveryConfig != null, lr, epochs);
            var valid = Pruning.validatePruningConfig(modelConfig, pruningConfig);
            if (valid.IsError)
            {
                Console.WriteLine($"Error: {valid.ErrorValue}"); printPruneHelp(); return 1;
            }
            if (criterion is Pruning.PruningCriterion.FisherImportance fisher && !File.Exists(fisher._fisherPath))
            {
                Console.WriteLine($"Error: Fisher file not found: {fisher._fisherPath}"); return 2;
            }
            var model = new Model.CyvivexModel("cyvivex", modelConfig);
            model.load_safetensors(Path.Combine(checkpointDir, "model.safetensors"));
            model.to(device);
            int code;
            using (model)
            {
                var pipelineConfig = new CompressionPipeline.CompressionPipelineConfig(pruningConfig, recoveryConfig, quantization, outputDir, benchmarkFlag);
                code = pruneRunPipeline(quantizeFlag, targetsSpec, criterion, epochs, lr, pipelineConfig, device, model, null);
            }
            if (code == 0)
            {
                string outPath = Path.Combine(outputDir, "checkpoint.json");
                var written = Checkpoint.loadMetadata(outPath);
                var kept = new Types.CheckpointMetadata(written.ModelConfig, metadata.TrainingStep, metadata.Epoch, metadata.LearningRate,
                    metadata.TrainLoss, metadata.ValidLoss, metadata.CorpusHash, metadata.CorpusPosition, metadata.TokenizerHash,
                    written.RuntimeVersion, written.Timestamp, metadata.CyvivexVersion, metadata.FineTuningStage,
                    FSharpOption<string>.Some(Path.GetFullPath(checkpointDir)), metadata.BenchmarkResults, metadata.EffectiveMixedPrecision);
                File.WriteAllText(outPath, JsonSerializer.Serialize(kept, Startup.Checkpoint.jsonSerializerOptions));
            }
            return code;
        }
    }
}
