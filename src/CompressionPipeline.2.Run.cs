/*
 * Compresses a loaded model in stages and saves the result as a checkpoint.
 * runPipelineWithCallback drives the stages: it prunes a CPU copy of the state dict, rebuilds a
 * smaller model with buildModel, optionally retrains it with recoverFineTune and re-zeroes the
 * pruned heads, optionally replaces 2-D weights by their NF4 round trip, then saves and reports
 * parameter counts. buildModel bridges the tensor maps that pruning works on and live models, and
 * benchmarkForward times one forward pass before and after. When a rebuilt model replaces current,
 * the old one is disposed; the caller's model is not disposed here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;

namespace Cyvivex;

public static partial class CompressionPipeline
{
    /// <summary>Number of parameters of a model.</summary>
    internal static long countParameters(Model.CyvivexModel model) => model.parameters().Sum(p => p.numel());

    /// <summary>Builds a model of the given config holding the tensors of a state dict (by name).</summary>
    internal static Model.CyvivexModel buildModel(Types.ModelConfig config, TensorMap stateDict, torch.Device device)
    {
        // Tensors with a matching name and shape are copied in; any other parameter keeps the
        // value it got at construction.
        var model = new Model.CyvivexModel("cyvivex", config);
        using (torch.no_grad())
        {
            foreach (var (name, target) in model.state_dict())
            {
                var source = MapModule.TryFind(name, stateDict);
                // The source is converted to the target's dtype and device first, so a CPU float32
                // map can fill a model of another precision or device.
                if (source != null && source.Value.shape.SequenceEqual(target.shape))
                    target.copy_(source.Value.to(target.dtype).to(target.device));
            }
        }
        model.to(device);
        return model;
    }

    /// <summary>
    /// Recovery fine-tuning: the text of DataPath is encoded with the tokenizer, cut into rows of
    /// MaxSeqLen tokens (plus the next token as target) and trained on for Epochs epochs in
    /// batches of BatchSize, either on all parameters or on LoRA adapters that are merged into
    /// the weights at the end. Returns the model to keep using (a new one after LoRA).
    /// </summary>
    internal static Model.CyvivexModel recoverFineTune(Model.CyvivexModel model, RecoveryFineTuneConfig recovery, torch.Device device)
    {
        var tokenizer = Tokenizer.load(recovery.TokenizerPath);
        int[] ids = Tokenizer.encode(tokenizer, File.ReadAllText(recovery.DataPath));
        // The row length is clamped between 1 token and the model's context length, so a MaxSeqLen
        // of 0 or above the context still gives valid rows.
        int seqLen = Math.Max(1, Math.Min(recovery.MaxSeqLen, model.Config.ContextLength));
        // Row i takes inputs ids[i*seqLen .. i*seqLen+seqLen-1] and targets shifted by one, so
        // consecutive rows share a boundary token. Example: 1001 tokens with seqLen 100 give 10
        // rows, the last target being ids[1000]; tokens left over that cannot fill a row are not
        // used.
        int rows = (ids.Length - 1) / seqLen;
        if (rows == 0)
            throw new InvalidOperationException($"recovery data {recovery.DataPath} holds fewer than {seqLen + 1} tokens");
        int vocabSize = model.Config.VocabSize;
        // Cloned before LoRA is applied so that the merge later starts from the pruned weights;
        // detach alone would share storage with the live tensors.
        var stateBefore = MapModule.OfSeq(model.state_dict().Select(kv => Tuple.Create(kv.Key, kv.Value.detach().clone())));
        if (recovery.UseLora)
        {
            var preset = global::Cyvivex.StartupCode.Types.sftDefault;
            // Alpha is twice the rank, so rank 8 gives 16; dropout and target modules come from
            // the SFT default preset.
            Lora.applyLora(model, new Types.LoraConfig(recovery.LoraRank, 2f * recovery.LoraRank, preset.LoraConfig.Dropout, preset.LoraConfig.TargetModules));
        }
        var parameters = recovery.UseLora ? Lora.trainableParameters(model) : model.parameters().ToArray();
        using var optimizer = torch.optim.AdamW(parameters, recovery.LearningRate);
        model.train();
        for (int epoch = 0; epoch < recovery.Epochs; epoch++)
        {
            double sum = 0;
            int batches = 0;
            // Example: 10 rows in batches of 4 give batches of 4, 4 and 2.
            for (int start = 0; start < rows; start += recovery.BatchSize)
            {
                int count = Math.Min(recovery.BatchSize, rows - start);
                var inputs = new long[count * seqLen];
                var targets = new long[count * seqLen];
                for (int r = 0; r < count; r++)
                    for (int t = 0; t < seqLen; t++)
                    {
                        inputs[r * seqLen + t] = ids[(start + r) * seqLen + t];
                        targets[r * seqLen + t] = ids[(start + r) * seqLen + t + 1];
                    }
                // The scope frees this batch's tensors at the end of each iteration; the loss
                // value is read with item before that happens.
                using var scope = torch.NewDisposeScope();
                optimizer.zero_grad();
                var logits = model.forward(torch.tensor(inputs, torch.int64).reshape(count, seqLen).to(device));
                var loss = Training.computeLoss(logits, torch.tensor(targets, torch.int64).reshape(count, seqLen).to(device), vocabSize);
                loss.backward();
                optimizer.step();
                sum += loss.item<float>();
                batches++;
            }
            // The printed loss is the mean of the batch losses, each batch weighted equally
            // whatever its size.
            Console.WriteLine(FormattableString.Invariant($"  recovery epoch {epoch + 1}/{recovery.Epochs}: loss {sum / batches:F4}"));
        }
        model.eval();
        if (!recovery.UseLora)
            return model;
        // LoRA: fold the adapters into a plain copy of the weights (the output holds no adapters
        // file, so it is not taken for a fine-tuned checkpoint).
        string adaptersPath = Path.Combine(Path.GetTempPath(), $"cyvivex-recovery-{Guid.NewGuid():N}.safetensors");
        try
        {
            // The adapters round-trip through a uniquely named temp file because mergeAdapters
            // reads them from a path.
            Lora.saveAdapters(model, adaptersPath);
            var plain = buildModel(model.Config, stateBefore, device);
            Lora.mergeAdapters(plain, adaptersPath);
            // The LoRA model is disposed only after the merge succeeds; the finally block removes
            // the temp file either way.
            model.Dispose();
            return plain;
        }
        finally
        {
            File.Delete(adaptersPath);
        }
    }

    /// <summary>Milliseconds of one forward pass over a single context-length row (after a warm-up pass).</summary>
    internal static double benchmarkForward(Model.CyvivexModel model, torch.Device device)
    {
        model.eval();
        using (torch.no_grad())
        using (var input = torch.zeros(new long[] { 1, model.Config.ContextLength }, torch.int64, device))
        {
            // The first pass is a warm-up excluded from the timing; only one pass over an all-zero
            // token row is timed.
            model.forward(input).Dispose();
            var sw = Stopwatch.StartNew();
            model.forward(input).Dispose();
            return sw.Elapsed.TotalMilliseconds;
        }
    }

    /// <summary>
    /// Runs the pipeline on a loaded model: prune (config.Pruning) → optional recovery
    /// fine-tuning → optional NF4 quantization (the 2-D weight matrices are quantized, their
    /// packed form written to model.nf4.safetensors and their dequantized values kept in the
    /// model) → write the model as a checkpoint to config.OutputDir. progressCallback gets
    /// (stage number, stage count, stage name) as each stage starts.
    /// </summary>
    public static FSharpResult<CompressionResult, string> runPipelineWithCallback(
        Model.CyvivexModel model,
        CompressionPipelineConfig config,
        torch.Device device,
        FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> progressCallback)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            // The stage list is built first so every progress call knows the total. Example:
            // recovery without quantization gives prune 1/3, recovery fine-tuning 2/3, save 3/3.
            var stages = new List<string> { "prune" };
            if (config.Recovery != null) stages.Add("recovery fine-tuning");
            if (config.Quantization != null) stages.Add("NF4 quantization");
            stages.Add("save");
            int stage = 0;
            void progress(string name) => FSharpFunc<int, int>.InvokeFast(progressCallback, ++stage, stages.Count, name);

            // Measured on the unpruned input model, before any stage runs.
            double before = config.Benchmark ? benchmarkForward(model, device) : 0;
            progress("prune");
            long originalParams = countParameters(model);
            // Pruning works on detached CPU tensors, not on the live parameters.
            var stateDict = MapModule.OfSeq(model.state_dict().Select(kv => Tuple.Create(kv.Key, kv.Value.detach().cpu())));
            var pruned = Pruning.pruneStateDict(config.Pruning, model.Config, stateDict);
            if (pruned.IsError)
                return FSharpResult<CompressionResult, string>.NewError(pruned.ErrorValue.ToString());
            // zeroed counts the parameters of removed heads that stay in the tensors as zeros; it
            // is subtracted from the final parameter count.
            var (result, zeroed) = pruned.ResultValue;
            Console.WriteLine($"  Removed heads: {string.Join(", ", result.RemovedHeads.Select(h => $"{h.Item1}.{h.Item2}"))}");
            Console.WriteLine($"  Removed layers: {string.Join(", ", result.RemovedLayers)}");
            var current = buildModel(result.PrunedConfig, result.PrunedStateDict, device);
            current.eval();

            if (config.Recovery != null)
            {
                progress("recovery fine-tuning");
                current = recoverFineTune(current, config.Recovery.Value, device);
                // Training may have moved the zeroed heads; they stay pruned.
                var trained = MapModule.OfSeq(current.state_dict().Select(kv => Tuple.Create(kv.Key, kv.Value.detach().cpu())));
                // The trained tensors are zeroed again for the removed heads under the pruned
                // config before the model is rebuilt from them.
                var rezeroed = Pruning.zeroHeads(trained, result.PrunedConfig, result.RemovedHeads).Item1;
                current.Dispose();
                current = buildModel(result.PrunedConfig, rezeroed, device);
            }

            bool quantized = false;
            if (config.Quantization != null)
            {
                progress("NF4 quantization");
                var q = config.Quantization.Value;
                var packed = new Dictionary<string, torch.Tensor>();
                long bytes = 0;
                using (torch.no_grad())
                {
                    foreach (var (name, parameter) in current.named_parameters())
                    {
                        // Only 2-D tensors are quantized; 1-D and other shapes keep their full
                        // precision.
                        if (parameter.dim() != 2)
                            continue;
                        var qt = Nf4Quantizer.quantize(parameter, q);
                        bytes += Nf4Quantizer.storageBytes(qt);
                        // Each matrix adds codes and scales under its parameter name plus a
                        // suffix, and with double quantization also the scale offsets and scale
                        // scales.
                        packed[name + ".nf4_codes"] = qt.PackedCodes;
                        packed[name + ".nf4_scales"] = qt.Scales;
                        if (qt.ScaleOffsets is not null)
                        {
                            packed[name + ".nf4_scale_offsets"] = qt.ScaleOffsets;
                            packed[name + ".nf4_scale_scales"] = qt.ScaleScales;
                        }
                        // The dequantized values are written back, so the saved model and the
                        // later benchmark carry the quantization error.
                        using var restored = Nf4Quantizer.dequantize(qt);
                        parameter.copy_(restored.to(parameter.dtype).to(parameter.device));
                    }
                }
                Directory.CreateDirectory(config.OutputDir);
                Safetensors.SaveStateDict(Path.Combine(config.OutputDir, "model.nf4.safetensors"), packed);
                Console.WriteLine($"  NF4 ({q.DataType}, block {q.BlockSize}{(q.DoubleQuantization ? ", double quantization" : "")}): {packed.Count(kv => kv.Key.EndsWith(".nf4_codes"))} matrices, {bytes / 1048576.0:F2} MB packed");
                quantized = true;
            }

            progress("save");
            // Epoch, step and losses are zero, the stage is Pretrained and mixed precision Off;
            // the learning rate is the recovery one when recovery ran.
            var metadata = new Types.CheckpointMetadata(
                result.PrunedConfig, 0, 0, config.Recovery != null ? config.Recovery.Value.LearningRate : 0f, 0f,
                FSharpValueOption<float>.ValueNone, "", 0L, "", Training.computeRuntimeVersion(), DateTimeOffset.UtcNow, "0.1.0",
                Types.FineTuningStage.Pretrained, null, FSharpList<Types.BenchmarkResult>.Empty, Types.MixedPrecisionMode.Off);
            // Passing no optimizer means no optimizer.pt is written.
            Checkpoint.saveCheckpoint(config.OutputDir, current, null, metadata);

            if (config.Benchmark)
            {
                double after = benchmarkForward(current, device);
                Console.WriteLine(FormattableString.Invariant($"  Benchmark: forward pass {before:F1} ms before, {after:F1} ms after"));
            }

            // Example: 1,000,000 original parameters and 900,000 left in the tensors with 100,000
            // zeroed give 800,000 and a ratio of 1.25.
            long prunedParams = countParameters(current) - zeroed;
            current.Dispose();
            var report = new CompressionReport(originalParams, prunedParams,
                prunedParams > 0 ? (float)originalParams / prunedParams : 0f, quantized, sw.Elapsed.TotalSeconds);
            return FSharpResult<CompressionResult, string>.NewOk(new CompressionResult(report, config.OutputDir));
        }
        catch (Exception ex)
        {
            // An exception from any stage becomes an Error carrying its message, so the caller
            // gets a Result rather than a throw.
            return FSharpResult<CompressionResult, string>.NewError(ex.Message);
        }
    }
}
