/*
 * Turns a corpus description, a training goal and a hardware profile into a ModelConfig, a
 * TrainingConfig and a ConfigExplanation for each choice, appended in the order the choices are
 * made. The architecture is sized from a target parameter count. The built ModelConfig is then
 * re-estimated, and that actual count drives the offload, learning-rate, optimizer and memory
 * choices. The training side is assembled over several intermediate TrainingConfig records: one
 * decides gradient checkpointing, one fits the batch size, one counts total steps, and a final one
 * carries every choice. Validator results, time-budget warnings and corpus-ratio warnings are
 * joined in that order, and a rough memory estimate in MB is added when VRAM is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using static Cyvivex.Types;
using static Cyvivex.Validation;

namespace Cyvivex;

/// <summary>
/// Automatic configuration generation from corpus size, training goal, and GPU capabilities.
/// Uses Chinchilla-inspired scaling laws and measured GPU parameters to recommend
/// ModelConfig and TrainingConfig records, with step-by-step explainability.
/// </summary>
public static partial class ConfigWizard
{
    /// <summary>
    /// Runs the whole wizard in one pass with no shared state. Each later choice reads values fixed
    /// earlier, so reordering steps changes which figures feed which decision.
    /// </summary>
    public static WizardResult generateConfigs(WizardInput input)
    {
        // Two collectors keep the time-budget warnings and the corpus-ratio warnings apart, so the
        // result lists them before and after the validator's own findings respectively.
        var warnings = new ListCollector<ValidationResult>();
        var ratioWarnings = new ListCollector<ValidationResult>();
        var explanations = new List<ConfigExplanation>();

        // targetParams drives only the early architecture choices, the epoch count and the
        // explanations; later memory and optimizer decisions use the estimated actual count
        // instead.
        long targetParams = targetParamCount(input.TokenCount, input.Goal);
        // Math.Max(1, targetParams) keeps the tokens/param ratio from dividing by zero if the
        // target comes out as 0.
        explanations.Add(new ConfigExplanation(
            "TargetParams",
            $"{targetParams / 1_000_000}M",
            $"From {input.TokenCount} total tokens with {input.Goal} goal (tokens/param ratio: {(double)input.TokenCount / Math.Max(1, targetParams):F1})"
        ));

        // A given tokenizer size is used unchanged for both values. Otherwise the tokenizer size
        // is recommended from four times the token count and then mapped to the model's embedding
        // vocabulary on the next line. The two values can therefore differ only in that case.
        int rawVocab = input.TokenizerVocabSize.IsSome ? input.TokenizerVocabSize.Value : recommendTokenizerVocabSize(input.TokenCount * 4);
        int vocabSize = input.TokenizerVocabSize.IsSome ? input.TokenizerVocabSize.Value : modelVocabSizeFromTokenizer(rawVocab);
        explanations.Add(new ConfigExplanation(
            "VocabSize",
            $"{vocabSize} (tokenizer: {rawVocab} merges)",
            $"Model VocabSize = embeddingVocabSize(tokenizer), not TokenizerConfig.VocabSize"
        ));

        // Weight tying, GELU and LayerNorm are chosen below 1,000,000,000 target params. At or
        // above that threshold, tying is off and SwiGLU and RMSNorm are used, so all three switch
        // together.
        bool weightTying = targetParams < 1_000_000_000L;
        int embDim = chooseEmbDim(targetParams, vocabSize);
        int numHeads = chooseNumHeads(embDim);
        // Integer division: with embDim 768 and 12 heads this gives 64. Any remainder from a
        // non-multiple would be dropped.
        int headDim = embDim / numHeads;
        // The layer count is solved after embDim and vocabulary are fixed, because tying changes
        // how many parameters the embedding tables consume.
        int numLayers = chooseNumLayers(targetParams, embDim, vocabSize, weightTying);
        var activation = targetParams >= 1_000_000_000L ? ActivationType.SwiGLU : ActivationType.GELU;
        int ffnDim = chooseFfnDim(embDim, activation);
        var normType = targetParams >= 1_000_000_000L ? NormType.RMSNorm : NormType.LayerNorm;

        explanations.Add(new ConfigExplanation("EmbDim", $"{embDim}", $"Sized for ~{(targetParams / 1_000_000)}M target params; HeadDim = {headDim}"));
        explanations.Add(new ConfigExplanation("NumHeads", $"{numHeads} (HeadDim={headDim})", $"EmbDim {embDim} / HeadDim {headDim} = {numHeads} heads; RoPE requires even HeadDim"));
        explanations.Add(new ConfigExplanation("NumLayers", $"{numLayers}", $"Sized to reach ~{(targetParams / 1_000_000)}M params with EmbDim={embDim}"));
        // The ratio is printed to two decimals. For example, ffnDim 3072 over embDim 768 reads
        // "4.00 × EmbDim".
        explanations.Add(new ConfigExplanation("FfnHiddenDim", $"{ffnDim}", $"{(double)ffnDim / embDim:F2} × EmbDim (standard for {activation} activation)"));
        explanations.Add(new ConfigExplanation("Activation", $"{activation}", targetParams >= 1_000_000_000L ? "SwiGLU for 1B+ models (better quality)" : "GELU for smaller models (simpler, well-proven)"));

        // Context length depends on the already chosen dimensions, heads, layers and vocabulary,
        // so it must come after them.
        var contextLength = chooseContextLength(
            input.DocumentAvgLength,
            input.Hardware.VramMB,
            embDim,
            numHeads,
            numLayers,
            vocabSize);
        // Past 4096 tokens, both the attention pattern and NTK-aware RoPE scaling switch on
        // together. At 4096 or below, attention is full causal with no scaling.
        var attn = contextLength > 4096
            ? AttentionPattern.NewSlidingWindowWithGlobal(2048, 256)
            : AttentionPattern.FullCausal;
        // The NTK factor is the base returned by Scaling.autoRopeBase divided by 10,000, the same
        // base passed into that call. A returned base of 40,000 would give a factor of 4.
        var ropeScaling = contextLength > 4096
            ? FSharpValueOption<RopeScalingType>.NewValueSome(RopeScalingType.NewNTKAware((float)(Scaling.autoRopeBase(contextLength, headDim, 10_000.0, 4096) / 10_000.0)))
            : FSharpValueOption<RopeScalingType>.ValueNone;
        explanations.Add(new ConfigExplanation("ContextLength", $"{contextLength}", $"Covers avg doc length {input.DocumentAvgLength} with VRAM headroom; pattern={attn}"));
        explanations.Add(new ConfigExplanation("WeightTying", weightTying.ToString().ToLowerInvariant(), weightTying ? "Saves VocabSize × EmbDim params (significant for small models)" : "Disabled for 1B+ models (marginal relative savings)"));

        // In the explanation below, the GQA ratio uses integer division. For example, 16 heads
        // with 4 KV heads reads "GQA 4:1".
        int numKvHeads = chooseNumKvHeads(targetParams, numHeads, input.Hardware);
        if (numKvHeads < numHeads)
        {
            explanations.Add(new ConfigExplanation($"NumKvHeads", $"{numKvHeads} (GQA {numHeads / numKvHeads}:1)", $"Grouped Query Attention: {targetParams / 1_000_000}M params with constrained VRAM → {numHeads / numKvHeads}:1 KV head ratio"));
        }
        else
        {
            explanations.Add(new ConfigExplanation($"NumKvHeads", $"{numKvHeads} (MHA)", "Full Multi-Head Attention: sufficient VRAM or small model"));
        }

        // A null result means no KV-cache quantization and no explanation entry. Otherwise the bit
        // width shown is 8 when the KeyBits case tag is 0 and 4 for any other case.
        var quantConfig = chooseQuantizationConfig(targetParams, input.Hardware);
        if (quantConfig != null)
        {
            explanations.Add(new ConfigExplanation(
                "QuantizationConfig",
                $"{quantConfig.Value.KeyStrategy} {(quantConfig.Value.KeyBits.Tag == 0 ? 8 : 4)}bit",
                $"KV cache quantization enabled: model weights consume significant VRAM fraction"));
        }

        // MoE, multi-token prediction and multi-resolution options are always left unset here, and
        // the attention type is fixed to GQA whatever numKvHeads turned out to be.
        var modelConfig = new ModelConfig(
            vocabSize,
            contextLength,
            embDim,
            numHeads,
            numKvHeads,
            numLayers,
            0f,
            false,
            10000f,
            weightTying,
            ffnDim,
            normType,
            activation,
            FSharpValueOption<MoeConfig>.ValueNone,
            null,
            quantConfig,
            null,
            attn,
            ropeScaling,
            AttentionType.GQA,
            FSharpValueOption<MtpConfig>.ValueNone,
            FSharpValueOption<MultiResolutionConfig>.ValueNone);

        // The wizard re-estimates parameters from the finished architecture, because the rounded
        // dimension and layer choices rarely land exactly on targetParams.
        long actualParams = Validation.estimateModelParams(modelConfig);
        explanations.Add(new ConfigExplanation("ActualParams", $"{actualParams / 1_000_000}M", $"Estimated from architecture: {actualParams}"));

        // The corpus byte size is passed alongside the parameter and layer counts. A null result
        // is reported as "None (AllGpu)".
        var offloadConfig = chooseOffloadConfig(
            actualParams,
            numLayers,
            input.Hardware,
            input.CorpusSizeBytes);
        if (offloadConfig != null)
        {
            var off = offloadConfig.Value;
            // The union case is read by tag in declaration order. LayerOffload is cast to read its
            // GPU layer count, and any unrecognised tag is labelled "AllGpu".
            string strategy = off.Strategy.Tag switch
            {
                0 => "AllGpu",
                1 => $"LayerOffload({((OffloadStrategy.LayerOffload)off.Strategy).gpuLayers} on GPU)",
                2 => "FullOffload",
                3 => "OptimizerOffload",
                4 => "AutoOffload",
                _ => "AllGpu"
            };
            // A null NvmeSwapPath means no NVMe paging, leaving the suffix empty.
            string nvme = off.NvmeSwapPath != null ? $" + NVMe paging ({off.NvmeSwapPath.Value})" : "";
            explanations.Add(new ConfigExplanation("Offload", $"{strategy}{nvme}",
                $"{actualParams / 1_000_000}M params: {strategy}; PinMemory={off.PinMemory.ToString().ToLowerInvariant()}, Prefetch={off.Prefetch.ToString().ToLowerInvariant()}"));
        }
        else
        {
            explanations.Add(new ConfigExplanation("Offload", "None (AllGpu)", "Model fits entirely in GPU VRAM"));
        }

        var precision = choosePrecision(input.Hardware);
        int epochs = chooseEpochs(input.TokenCount, targetParams, input.Goal);
        float lr = chooseLearningRate(actualParams);
        // The warmup value is capped at 0.1. For example, lr 3e-4 gives min(0.1, 0.03) = 0.03,
        // while lr 2e-3 would hit the cap.
        float warmupSteps = Math.Min(0.1f, lr * 100f);

        // This config holds batch size 1 and gradient accumulation 1 only so the checkpointing
        // check can run before a batch size exists. Its intervals and other fields are reused by
        // the later configs.
        var trainingConfig = new TrainingConfig(
            1, lr, lr / 10f, warmupSteps, 0.9f, 0.95f, 1f, 0.1f, epochs, 1, precision, 0.05f, 42,
            TrainInterval.NewEveryNSteps(10),
            TrainInterval.NewEveryNSteps(100),
            TrainInterval.NewEveryNSteps(50),
            null,
            false,
            FSharpValueOption<int>.ValueNone,
            null,
            FSharpValueOption<MtpConfig>.ValueNone,
            FSharpValueOption<ParallelismConfig>.ValueNone,
            OptimizerConfig.NewAdamW(new AdamWParams(lr, 0.9f, 0.95f, warmupSteps)),
            MomentQuantization.FullPrecisionMoments,
            SteConfigModule.disabled,
            MemoryStrategyConfigs.none);

        // Checkpointing stays off whenever VRAM is unknown, because the check needs a VRAM figure.
        bool gc = input.Hardware.VramMB.IsSome && Scaling.shouldEnableGradientCheckpointing(modelConfig, trainingConfig, 1, input.Hardware.VramMB.Value);

        // Rebuilt with the gc flag so batch fitting accounts for the memory that checkpointing
        // saves or does not save.
        var trainingConfig2 = new TrainingConfig(
            1, lr, trainingConfig.MinLearningRate, warmupSteps, 0.9f, 0.95f, 1f, 0.1f, epochs, 1, precision, 0.05f, 42,
            trainingConfig.Validation, trainingConfig.Checkpoint, trainingConfig.MemorySnapshot, trainingConfig.Compile, gc,
            trainingConfig.MaxTrainingSteps, trainingConfig.Offload, trainingConfig.MtpLossConfig, trainingConfig.ParallelismConfig,
            trainingConfig.OptimizerConfig, trainingConfig.MomentQuantization, SteConfigModule.disabled, MemoryStrategyConfigs.none);

        int fittedBatch = fitBatchSize(modelConfig, trainingConfig2, input.Hardware);

        // Re-checked at the fitted batch size, since a larger batch raises activation memory and
        // may now need checkpointing.
        bool gcRecheck = input.Hardware.VramMB.IsSome && Scaling.shouldEnableGradientCheckpointing(modelConfig, trainingConfig2, fittedBatch, input.Hardware.VramMB.Value);
        // The batch is refitted with checkpointing forced on only when the re-check newly turns it
        // on. In every other case the first fitted size is kept.
        var finalBatch = gcRecheck && !gc
            ? fitBatchSize(modelConfig,
                new TrainingConfig(1, lr, trainingConfig.MinLearningRate, warmupSteps, 0.9f, 0.95f, 1f, 0.1f, epochs, 1, precision, 0.05f, 42,
                    trainingConfig.Validation, trainingConfig.Checkpoint, trainingConfig.MemorySnapshot, trainingConfig.Compile, true,
                    trainingConfig.MaxTrainingSteps, trainingConfig.Offload, trainingConfig.MtpLossConfig, trainingConfig.ParallelismConfig,
                    trainingConfig.OptimizerConfig, trainingConfig.MomentQuantization, SteConfigModule.disabled, MemoryStrategyConfigs.none),
                input.Hardware)
            : fittedBatch;

        // When SampleCount is zero or negative the batch is not capped; otherwise a batch never
        // exceeds the number of samples.
        if (input.SampleCount > 0)
            finalBatch = Math.Min(finalBatch, input.SampleCount);

        int gradAccum = chooseGradAccum(finalBatch, contextLength, input.SampleCount);
        explanations.Add(new ConfigExplanation("BatchSize", $"{finalBatch}", $"Fitted to {input.Hardware.GpuName} VRAM; effective batch = {finalBatch} × {gradAccum} = {finalBatch * gradAccum} samples"));
        explanations.Add(new ConfigExplanation("GradientCheckpointing", gcRecheck.ToString().ToLowerInvariant(), gcRecheck ? "Activation memory exceeds 60% of remaining VRAM" : "Sufficient VRAM for full activation storage"));
        // Each explanation is chosen by the precision case tag. An unrecognised tag falls back to
        // the BFloat16 text.
        explanations.Add(new ConfigExplanation($"MixedPrecision", $"{precision}", precision.Tag switch
        {
            0 => "Off: CPU training or debugging",
            1 => "BFloat16: Ampere+ GPU detected; no loss scaling needed",
            2 => "Float16: older CUDA GPU; requires loss scaling",
            3 => "Auto",
            _ => "BFloat16: Ampere+ GPU detected; no loss scaling needed"
        }));

        int effectiveBatch = finalBatch * gradAccum;
        var trainingConfig3 = new TrainingConfig(finalBatch, lr, trainingConfig.MinLearningRate, warmupSteps, 0.9f, 0.95f, 1f, 0.1f, epochs, gradAccum, precision, 0.05f, 42,
            trainingConfig.Validation, trainingConfig.Checkpoint, trainingConfig.MemorySnapshot, trainingConfig.Compile, gcRecheck,
            trainingConfig.MaxTrainingSteps, trainingConfig.Offload, trainingConfig.MtpLossConfig, trainingConfig.ParallelismConfig,
            trainingConfig.OptimizerConfig, trainingConfig.MomentQuantization, SteConfigModule.disabled, MemoryStrategyConfigs.none);

        // Integer division drops the remainder. For example, 10,000 samples with batch 8 ×
        // accumulation 4 = 32 gives 312 steps per epoch. A zero effective batch yields 0 instead
        // of throwing.
        int stepsPerEpoch = effectiveBatch > 0 ? input.SampleCount / effectiveBatch : 0;
        double sPerStep = estimateSecondsPerStep(actualParams, finalBatch, contextLength, gcRecheck, input.Hardware);
        // The value returned here, named maxSteps, fills the epoch slot of every later
        // TrainingConfig and is the figure reported as epochs.
        int maxSteps = applyMaxTrainingHours(input.MaxTrainingHours, epochs, stepsPerEpoch, sPerStep);

        // This config exists only to feed Validation.computeTotalSteps with the budget-adjusted
        // value in the epoch slot.
        var interleaved = new TrainingConfig(finalBatch, lr, trainingConfig3.MinLearningRate, warmupSteps, 0.9f, 0.95f, 1f, 0.1f, maxSteps, gradAccum, precision, 0.05f, 42,
            trainingConfig3.Validation, trainingConfig3.Checkpoint, trainingConfig3.MemorySnapshot, trainingConfig3.Compile, gcRecheck,
            trainingConfig3.MaxTrainingSteps, trainingConfig3.Offload, trainingConfig3.MtpLossConfig, trainingConfig3.ParallelismConfig,
            trainingConfig3.OptimizerConfig, trainingConfig3.MomentQuantization, SteConfigModule.disabled, MemoryStrategyConfigs.none);

        int totalSteps = Validation.computeTotalSteps(input.SampleCount, interleaved);
        // Tuple order differs from slot order. Item1 becomes the validation interval, Item3 the
        // checkpoint interval and Item2 the memory-snapshot interval in the final config.
        var intervals = chooseIntervals(totalSteps);

        if (input.MaxTrainingHours.IsSome)
        {
            double budgetHours = input.MaxTrainingHours.Value;
            // Converts the estimated total run time from seconds to hours for the explanation. For
            // example, 1,000 steps at 1.8 s/step gives 0.5 hours.
            double estimatedHours = totalSteps * sPerStep / 3600.0;
            explanations.Add(new ConfigExplanation(
                "MaxTrainingHours",
                $"{budgetHours:F1} hours budget → {maxSteps} epochs (est. {estimatedHours:F1} hours)",
                $"{sPerStep:F2} sec/step × {totalSteps} steps = {estimatedHours:F1} hours (budget: {budgetHours:F1} hours)"));
        }

        if (input.MaxTrainingHours.IsSome)
        {
            double budgetHours = input.MaxTrainingHours.Value;
            double budgetSecs = budgetHours * 3600.0;
            double oneEpochSecs = stepsPerEpoch * sPerStep;
            double fullTrainingSecs = totalSteps * sPerStep;

            // W1 fires when a single epoch takes longer than the whole budget; the stepsPerEpoch
            // guard skips it when no full step fits in an epoch.
            if (oneEpochSecs > budgetSecs && stepsPerEpoch > 0)
            {
                warnings.Add(new ValidationResult(
                    "W1", ValidationSeverity.Warning, "MaxTrainingHours",
                    $"Time budget ({budgetHours:F1} hrs) is shorter than 1 epoch (est. {oneEpochSecs / 3600.0:F1} hrs for {stepsPerEpoch} steps at {sPerStep:F1}s/step). Training will be cut short mid-epoch — the model will not see all training data even once.",
                    $"Increase MaxTrainingHours to at least {oneEpochSecs / 3600.0:F1}, reduce model size (try Speed goal), or reduce the corpus."));
            }

            // Called here without a time budget on maxSteps. The resulting count, times steps per
            // epoch and seconds per step, is the time W2 compares against.
            int fittedEpochs = applyMaxTrainingHours(FSharpValueOption<double>.ValueNone, maxSteps, stepsPerEpoch, sPerStep);
            double actualSecs = fittedEpochs * stepsPerEpoch * sPerStep;

            // W2 fires when the estimated time for totalSteps is under half of actualSecs. The
            // actualSecs guard avoids dividing by zero.
            if (actualSecs > 0 && fullTrainingSecs / actualSecs < 0.5)
            {
                double coverage = fullTrainingSecs / actualSecs * 100.0;
                warnings.Add(new ValidationResult(
                    "W2", ValidationSeverity.Warning, "MaxTrainingHours",
                    $"Time budget allows only {maxSteps} of {fittedEpochs} planned epochs ({coverage:F0}% of intended training). Model quality will be significantly degraded.",
                    $"For adequate quality, increase MaxTrainingHours to {actualSecs / 3600.0:F1} or use a smaller model (Speed goal)."));
            }
        }

        // Close turns the collected budget warnings into an F# list for appending after the
        // validator's results.
        var budgetResults = warnings.Close();

        explanations.Add(new ConfigExplanation("TotalSteps", $"{totalSteps}", $"{input.SampleCount} samples × {maxSteps} epochs / (BS={finalBatch} × GA={gradAccum}) = {totalSteps} steps"));
        explanations.Add(new ConfigExplanation("LearningRate", $"{(double)lr:e2}", $"Sized for {(actualParams / 1_000_000)}M param model (peak LR; decays to {(double)(lr / 10f):e2})"));
        explanations.Add(new ConfigExplanation("Epochs", $"{maxSteps}", $"{input.Goal} goal with {(double)input.TokenCount / Math.Max(1L, actualParams):F1} tokens/param ratio"));

        MomentQuantization momentQuant;
        // Int8 moments are chosen for 500M or more actual params, or whenever any offload config
        // was produced, even for a small model.
        if (actualParams >= 500_000_000L || offloadConfig != null)
        {
            explanations.Add(new ConfigExplanation(
                "MomentQuantization",
                "Int8Moments (4× compression)",
                $"{actualParams / 1_000_000}M params: INT8 per-row quantized M/V states reduce optimizer memory ~4× (512-row chunks)"));
            momentQuant = MomentQuantization.NewInt8Moments(Int8MomentConfigModule.defaults);
        }
        else
        {
            explanations.Add(new ConfigExplanation(
                "MomentQuantization",
                "FullPrecision",
                $"{actualParams / 1_000_000}M params: model fits comfortably; full-precision moments for maximum numerical stability"));
            momentQuant = MomentQuantization.FullPrecisionMoments;
        }

        MemoryStrategyConfig memoryConfig;
        // Memory strategies apply only to a CUDA device with known VRAM. Every other case gets
        // MemoryStrategyConfigs.none.
        if (input.Hardware.VramMB.IsSome && input.Hardware.IsCuda)
        {
            long vram = input.Hardware.VramMB.Value;
            // weightBytes counts two bytes per parameter. weightFraction is that byte count over
            // the VramMB value, tested against 0.8 and then 0.6.
            long weightBytes = actualParams * 2L;
            double weightFraction = (double)weightBytes / vram;
            if (weightFraction > 0.8)
            {
                explanations.Add(new ConfigExplanation(
                    "MemoryStrategy",
                    "Full (grad-offload + flush + VRAM guard)",
                    $"Model weights use {weightFraction * 100.0:F0}% of VRAM ({actualParams / 1_000_000}M params): enable gradient CPU offloading, aggressive flush, and VRAM guard at 95% to prevent OOM"));
                // Above 0.8, the constrained preset's gradient-offload and flush settings are
                // kept, and a VRAM guard is added from VramGuardConfigs.skipAt95Pct. That guard
                // receives the VramMB value divided by 1024 × 1024.
                memoryConfig = new MemoryStrategyConfig(
                    MemoryStrategyConfigs.constrained.GradientOffload,
                    MemoryStrategyConfigs.constrained.AggressiveFlush,
                    FSharpOption<VramGuardConfig>.Some(VramGuardConfigs.skipAt95Pct(vram / (1024L * 1024L))));
            }
            else if (weightFraction > 0.6)
            {
                explanations.Add(new ConfigExplanation(
                    "MemoryStrategy",
                    "Constrained (grad-offload + flush)",
                    $"Model weights use {weightFraction * 100.0:F0}% of VRAM ({actualParams / 1_000_000}M params): enable gradient CPU offloading and aggressive flush to reclaim optimizer temporaries"));
                memoryConfig = MemoryStrategyConfigs.constrained;
            }
            else
            {
                explanations.Add(new ConfigExplanation(
                    "MemoryStrategy",
                    "None (default)",
                    $"Model weights use {weightFraction * 100.0:F0}% of VRAM ({actualParams / 1_000_000}M params): fits comfortably, no memory strategy needed"));
                memoryConfig = MemoryStrategyConfigs.none;
            }
        }
        else
        {
            explanations.Add(new ConfigExplanation("MemoryStrategy", "None (CPU-only)", "No CUDA GPU detected; memory strategy features are GPU-only"));
            memoryConfig = MemoryStrategyConfigs.none;
        }

        FSharpValueOption<ParallelismConfig> parallelism;
        // Two or more GPUs enable the data-parallel preset. A single GPU leaves parallelism unset
        // and adds no explanation.
        if (input.Hardware.GpuCount >= 2)
        {
            explanations.Add(new ConfigExplanation(
                $"Parallelism",
                $"DataParallel ({input.Hardware.GpuCount} GPUs)",
                $"{input.Hardware.GpuCount} identical GPUs detected: DataParallel replicates the model on each GPU and shards data across them for ~{input.Hardware.GpuCount}x throughput"));
            parallelism = FSharpValueOption<ParallelismConfig>.NewValueSome(ParallelismConfigs.dataParallel);
        }
        else
        {
            parallelism = FSharpValueOption<ParallelismConfig>.ValueNone;
        }

        // This is the config returned. The minimum learning rate is lr / 10, and it is the only
        // one carrying the offload, parallelism, moment-quantization and memory-strategy choices.
        var finalTrainingConfig = new TrainingConfig(
            finalBatch, lr, lr / 10f, warmupSteps, 0.9f, 0.95f, 1f, 0.1f, maxSteps, gradAccum, precision, 0.05f, 42,
            TrainInterval.NewEveryNSteps(intervals.Item1),
            TrainInterval.NewEveryNSteps(intervals.Item3),
            TrainInterval.NewEveryNSteps(intervals.Item2),
            null,
            gcRecheck,
            FSharpValueOption<int>.ValueNone,
            offloadConfig,
            FSharpValueOption<MtpConfig>.ValueNone,
            parallelism,
            OptimizerConfig.NewAdamW(new AdamWParams(lr, 0.9f, 0.95f, warmupSteps)),
            momentQuant,
            SteConfigModule.disabled,
            memoryConfig);

        // The validator runs on the final pair so its checks see the real batch, steps and memory
        // settings. Budget warnings follow its results.
        var validationResults = Operators.op_Append(
            Validation.validateConfigWithSamples(modelConfig, finalTrainingConfig, input.SampleCount),
            budgetResults);

        // Math.Max(1L, actualParams) prevents division by zero when the estimate is 0.
        double tokensPerParam = (double)input.TokenCount / Math.Max(1L, actualParams);
        if (tokensPerParam < 5.0)
        {
            ratioWarnings.Add(new ValidationResult(
                "R1", ValidationSeverity.Warning, "CorpusSize",
                $"Corpus is very small relative to model size ({tokensPerParam:F1} tokens/param; Chinchilla-optimal is ≥ 20). The model will likely memorize the training data rather than generalize.",
                $"Collect more training data (aim for at least {(long)(actualParams * 20.0)} tokens for a {(int)(actualParams / 1_000_000)}M-param model), or reduce target model size by switching to the Speed goal."));
        }

        // R2 is informational. It needs both fewer than 10 tokens per param and a budget-adjusted
        // epoch value of at most 1.
        if (tokensPerParam < 10.0 && maxSteps <= 1)
        {
            ratioWarnings.Add(new ValidationResult(
                "R2", ValidationSeverity.Info, "Epochs",
                $"Only {maxSteps} training epoch(s) with {tokensPerParam:F1} tokens/param. The model sees each token just once, which is insufficient for good generalization at this data-to-parameter ratio.",
                "Increase corpus size (recommended) or train for more epochs (2–5) to let the model learn from the data multiple times. Note: small corpora + many epochs risk overfitting."));
        }

        if (totalSteps < 500)
        {
            ratioWarnings.Add(new ValidationResult(
                "R3", ValidationSeverity.Warning, "TotalSteps",
                $"Only {totalSteps} total training steps. This is too few for the model to converge — loss will remain high and outputs will be incoherent.",
                "Increase corpus size substantially (at least 10× current data), or use a much smaller model. A minimum of ~1,000 steps is recommended for any meaningful training."));
        }

        var ratioResults = ratioWarnings.Close();

        // The estimate stays 0 when VRAM is unknown.
        int mbEstimate = 0;
        if (input.Hardware.VramMB.IsSome)
        {
            bool fullPrecision = precision.Equals(MixedPrecisionMode.Off);
            long bytesPerParam = fullPrecision ? 4L : 2L;
            long weightBytes = actualParams * bytesPerParam;
            long optimizerBytes = actualParams * 2L * 4L;
            long gradientBytes = actualParams * bytesPerParam;
            long activationFactor = fullPrecision ? 2L : 1L;
            long perLayerActivations = 34L * contextLength * embDim * activationFactor
                + 2L * numHeads * contextLength * contextLength * bytesPerParam;
            // With checkpointing on, only ceil(√numLayers) layers of activations are counted. For
            // example, 24 layers gives ceil(4.9) = 5.
            long storedLayers = gcRecheck ? (long)Math.Ceiling(Math.Sqrt(numLayers)) : numLayers;
            long activationBytes = perLayerActivations * storedLayers * finalBatch;
            long logitBytes = (long)finalBatch * contextLength * vocabSize * 4L;
            // Adds weights, two 4-byte optimizer states per parameter, gradients, activations,
            // 4-byte logits and a fixed 512 MiB overhead, then divides by 1 MiB. For example, 100M
            // params in mixed precision contribute 200 MB weights, 800 MB optimizer and 200 MB
            // gradients before activations.
            mbEstimate = (int)((weightBytes + optimizerBytes + gradientBytes + activationBytes + logitBytes + 536_870_912L) / 1_048_576L);
        }

        // rawVocab is returned separately because it is the tokenizer's size, which can differ
        // from the model's vocabSize. Validation and budget results come before the ratio
        // warnings.
        return new WizardResult(
            modelConfig,
            finalTrainingConfig,
            rawVocab,
            SeqModule.ToList(explanations),
            Operators.op_Append(validationResults, ratioResults),
            actualParams,
            totalSteps,
            mbEstimate);
    }
}
