/*
 * Runs the train command end to end: configuration from files and presets is merged with
 * command-line overrides, the tokenizer and token corpus are opened, and a model is built or
 * restored from a checkpoint before an epoch loop trains it. The corpus is cut into fixed-length
 * sequences whose indices are shuffled per epoch with a seeded generator, turned into input/target
 * batches by buildTrainingBatches and handed to the training epoch routine. That routine reports
 * each step through a TrainLogCallback that logs, records metrics and traces. Validation loss
 * comes from evaluateLoss after every epoch, hashFiles fingerprints the tokenizer files and corpus
 * for the checkpoint metadata, and BpeTokenizerHolder derives the smallest vocabulary a model may
 * have.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;

namespace Cyvivex
{
    public static partial class Program
    {
        /// Hex SHA-256 of the given files, read in order (a missing file adds nothing).
        internal static string hashFiles(IEnumerable<string> paths)
        {
            // The hash state spans all files, so the result covers their bytes concatenated in the
            // order given; the caller sorts the tokenizer files so that order is stable.
            using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
            {
                // Paths that do not exist are skipped without error, so an empty or wholly missing
                // list still yields a digest, that of no input at all.
                foreach (var path in paths.Where(File.Exists))
                {
                    using (var stream = File.OpenRead(path))
                    {
                        // A 1 MiB buffer is reused for every read of this file, so large corpus
                        // files are hashed without loading them whole.
                        var buffer = new byte[1 << 20];
                        int read;
                        // Read may return fewer bytes than asked, so only the first read bytes are
                        // appended; a return of 0 marks the end of the stream.
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            sha.AppendData(buffer, 0, read);
                    }
                }
                // GetHashAndReset leaves the hash object reusable; the 32 digest bytes become 64
                // lowercase hex characters, stored in checkpoint metadata.
                return Convert.ToHexString(sha.GetHashAndReset()).ToLowerInvariant();
            }
        }

        /// The model config with its Auto choices (norm, activation, attention pattern) resolved by AutoConfig.
        internal static Types.ModelConfig resolveAutoModelConfig(Types.ModelConfig c) =>
            new Types.ModelConfig(c.VocabSize, c.ContextLength, c.EmbDim, c.NumHeads, c.NumKvHeads, c.NumLayers, c.DropRate, c.QkvBias,
                c.RopeBase, c.WeightTying, c.FfnHiddenDim, AutoConfig.resolveNormType(c, c.NormType), AutoConfig.resolveActivationType(c, c.ActivationType),
                c.MoeConfig, c.AdaptiveComputeConfig, c.QuantizationConfig, c.EvictionConfig, AutoConfig.resolveAttentionPattern(c, c.AttentionPattern),
                c.RopeScaling, c.AttentionType, c.MtpConfig, c.MultiResolutionConfig);

        /// Training batches of the given sequences: each row holds seqLen tokens and, as targets, the next seqLen tokens.
        internal static Types.TrainingBatch[] buildTrainingBatches(Ingest.CorpusReader reader, int[] sequenceIndices, int seqLen, int batchSize)
        {
            var batches = new List<Types.TrainingBatch>();
            // Walks the given sequence indices in strides of batchSize, which must be at least 1
            // (the caller clamps it). The last batch may be short: 10 sequences with batch size 4
            // give batches of 4, 4 and 2 rows.
            for (int b = 0; b < sequenceIndices.Length; b += batchSize)
            {
                // The row count of this batch, smaller than batchSize only for the final partial
                // batch.
                int rows = Math.Min(batchSize, sequenceIndices.Length - b);
                var inputs = new long[rows * seqLen];
                var targets = new long[rows * seqLen];
                for (int r = 0; r < rows; r++)
                {
                    // Sequence i starts at token i × seqLen and reads seqLen + 1 tokens, so
                    // neighbouring sequences share one token. With seqLen 4, index 2 reads tokens
                    // 8 to 12: inputs are 8 to 11 and targets 9 to 12. The offset is computed in
                    // long so large indices do not overflow int.
                    int[] tokens = Ingest.readTokens(reader, (long)sequenceIndices[b + r] * seqLen, seqLen + 1);
                    for (int t = 0; t < seqLen; t++)
                    {
                        inputs[r * seqLen + t] = tokens[t];
                        // The target at position t is the token right after the input at t, which
                        // gives next-token prediction.
                        targets[r * seqLen + t] = tokens[t + 1];
                    }
                }
                // Rows are laid out one after another in the flat arrays, so reshaping to rows ×
                // seqLen restores one sequence per row. The tensors belong to the caller, which
                // disposes them.
                batches.Add(new Types.TrainingBatch(
                    torch.tensor(inputs, torch.int64).reshape(rows, seqLen),
                    torch.tensor(targets, torch.int64).reshape(rows, seqLen)));
            }
            return batches.ToArray();
        }

        /// Mean loss of the model over the batches, without gradients.
        internal static float evaluateLoss(Model.CyvivexModel model, Types.TrainingBatch[] batches, torch.Device device, int vocabSize)
        {
            // Eval mode switches off dropout for a deterministic loss. Train mode is set again
            // afterwards whatever the mode was on entry.
            model.eval();
            double sum = 0.0;
            using (torch.no_grad())
            {
                foreach (var batch in batches)
                {
                    // The dispose scope frees the logits and the device copies of each batch once
                    // its loss is read, so memory does not grow with the number of batches.
                    using (var scope = torch.NewDisposeScope())
                    {
                        var logits = model.forward(batch.InputIds.to(device));
                        // Each batch adds its own mean loss, so the result is a mean over batches:
                        // a short final batch weighs as much as a full one.
                        sum += Training.computeLoss(logits, batch.Targets.to(device), vocabSize).item<float>();
                    }
                }
            }
            model.train();
            // With no batches there is nothing to average, and the result is NaN instead of a
            // division by zero.
            return batches.Length > 0 ? (float)(sum / batches.Length) : float.NaN;
        }

        /// <summary>
        /// The train command: loads the training config (--config, else the dev preset) and the
        /// model config (--model-config, else the small preset), applies the command-line optimizer,
        /// moment, STE, offload and memory options to the training config, cuts the FUGE corpus into
        /// sequences of the context length, builds the model (or, with --resume, loads it, its
        /// optimizer state and its step from --checkpoint-dir) and trains it for the configured
        /// epochs or MaxSteps, saving at the checkpoint interval and at the end.
        /// </summary>
        internal static int runTrainCommand(
            FSharpOption<string> configOpt, FSharpOption<string> modelConfigOpt, FSharpOption<string> checkpointDirOpt, bool resume,
            FSharpOption<string> offloadOpt, FSharpOption<string> gpuLayersOpt, FSharpOption<string> optimizerOpt,
            FSharpOption<string> swaStartOpt, FSharpOption<string> swaLrOpt, FSharpOption<string> swaAnnealOpt,
            FSharpOption<string> lookaheadKOpt, FSharpOption<string> lookaheadAlphaOpt, FSharpOption<string> samRhoOpt,
            FSharpOption<string> samAdaptiveOpt, FSharpOption<string> momentQuantOpt, bool ste, bool gradOffload, bool flushEachParam,
            FSharpOption<string> vramGuardGbOpt, string tokenizerDir, string corpusPath, Unit unitVar)
        {
            // Exit codes here: 1 for invalid configuration, options or a vocabulary mismatch, and
            // 2 when a checkpoint, tokenizer or corpus cannot be used or the corpus is too small.
            var trainingResult = Config.loadTrainingConfig(configOpt);
            if (trainingResult.IsError)
            {
                Console.WriteLine($"Error: {trainingResult.ErrorValue}");
                return 1;
            }
            var modelResult = Config.loadModelConfig(modelConfigOpt);
            if (modelResult.IsError)
            {
                Console.WriteLine($"Error: {modelResult.ErrorValue}");
                return 1;
            }
            // Without --checkpoint-dir, checkpoints are read from and written to "checkpoints"
            // under the working directory.
            string checkpointDir = checkpointDirOpt != null ? checkpointDirOpt.Value : "checkpoints";
            string checkpointJson = Path.Combine(checkpointDir, "checkpoint.json");
            // A resume needs checkpoint.json, and this is checked before the tokenizer, corpus or
            // model are loaded.
            if (resume && !File.Exists(checkpointJson))
            {
                Console.WriteLine($"Error: --resume: checkpoint.json not found in {checkpointDir}");
                return 2;
            }

            // Command-line options override the training config.
            var baseConfig = trainingResult.ResultValue;
            Types.OptimizerConfig optimizerConfig;
            Types.MomentQuantization momentQuantization;
            FSharpOption<Types.OffloadConfig> offloadConfig;
            try
            {
                // These AdamW settings are the base that the optimizer options wrap: the
                // configured AdamW parameters when the config already picks AdamW, otherwise
                // parameters built from the config's top-level learning rate, betas and weight
                // decay.
                var baseAdamW = baseConfig.Optimizer is Types.OptimizerConfig.AdamW adamW
                    ? adamW.Item
                    : new Types.AdamWParams(baseConfig.LearningRate, baseConfig.Beta1, baseConfig.Beta2, baseConfig.WeightDecay);
                // Any single optimizer flag rebuilds the whole optimizer choice from the flags;
                // with none, the config's optimizer is kept as it is.
                bool anyOptimizerOption = optimizerOpt != null || swaStartOpt != null || swaLrOpt != null || swaAnnealOpt != null
                    || lookaheadKOpt != null || lookaheadAlphaOpt != null || samRhoOpt != null || samAdaptiveOpt != null;
                optimizerConfig = anyOptimizerOption
                    ? Optimizer.Dispatcher.parseOptimizerArgs(optimizerOpt, swaStartOpt, swaLrOpt, swaAnnealOpt, lookaheadKOpt, lookaheadAlphaOpt, samRhoOpt, samAdaptiveOpt, baseAdamW)
                    : baseConfig.Optimizer;
            }
            catch (FormatException ex)
            {
                // Malformed numbers in the optimizer flags surface here as a FormatException and
                // end the command with exit code 1.
                Console.WriteLine($"Error: invalid optimizer option: {ex.Message}");
                return 1;
            }
            if (momentQuantOpt == null)
                momentQuantization = baseConfig.MomentQuantization;
            else
            {
                // Matching ignores case; "none", "fp32" and "full" all select full-precision
                // moments. An unknown value only warns and keeps the config's setting.
                switch (momentQuantOpt.Value.ToLowerInvariant())
                {
                    case "int8":
                        momentQuantization = Types.MomentQuantization.NewInt8Moments(Types.Int8MomentConfigModule.defaults);
                        break;
                    case "none":
                    case "fp32":
                    case "full":
                        momentQuantization = Types.MomentQuantization.FullPrecisionMoments;
                        break;
                    default:
                        Console.WriteLine($"Warning: unknown --moment-quant value '{momentQuantOpt.Value}' (int8, none), ignoring");
                        momentQuantization = baseConfig.MomentQuantization;
                        break;
                }
            }
            // --gpu-layers is read only together with --offload; on its own it is ignored and the
            // config's offload setting stays.
            offloadConfig = offloadOpt != null ? GpuOffloading.parseOffloadArgs(offloadOpt, gpuLayersOpt) : baseConfig.Offload;
            // The memory strategy is rebuilt from the flags if any of the three is given;
            // otherwise the config's strategy is kept unchanged.
            var memoryStrategy = (gradOffload || flushEachParam || vramGuardGbOpt != null)
                ? parseMemoryStrategy(gradOffload, flushEachParam, vramGuardGbOpt)
                : baseConfig.MemoryStrategy;
            // The --ste flag can only switch the estimator on; without it the config decides.
            var steConfig = ste ? new Types.SteConfig(true) : baseConfig.Ste;
            // A copy of the loaded config in which only offload, optimizer, moment quantization,
            // STE and memory strategy may differ; every other field is carried over.
            var config = new Types.TrainingConfig(baseConfig.BatchSize, baseConfig.LearningRate, baseConfig.MinLearningRate, baseConfig.WeightDecay,
                baseConfig.Beta1, baseConfig.Beta2, baseConfig.GradClip, baseConfig.WarmupRatio, baseConfig.Epochs, baseConfig.GradientAccumulationSteps,
                baseConfig.MixedPrecision, baseConfig.ValidationSplit, baseConfig.Seed, baseConfig.LogInterval, baseConfig.CheckpointInterval,
                baseConfig.EvalInterval, baseConfig.ResumeFrom, baseConfig.GradientCheckpointing, baseConfig.MaxSteps, offloadConfig, baseConfig.Mtp,
                baseConfig.Parallelism, optimizerConfig, momentQuantization, steConfig, memoryStrategy);

            BpeTokenizerHolder tokenizer;
            try
            {
                // Any failure while loading the tokenizer is reported and ends the command with
                // exit code 2.
                tokenizer = new BpeTokenizerHolder(Tokenizer.load(tokenizerDir));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: cannot load tokenizer from {tokenizerDir}: {ex.Message}");
                return 2;
            }

            var readerResult = Ingest.openCorpusReader(corpusPath);
            if (readerResult.IsError)
            {
                Console.WriteLine($"Error: cannot open corpus: {readerResult.ErrorValue}");
                return 2;
            }
            // The corpus reader stays open for the whole run, because every batch reads its tokens
            // from it; the using block closes it on each return path.
            using (var reader = readerResult.ResultValue)
            {
                var device = torch.cuda.is_available() ? torch.CUDA : torch.CPU;
                // The seed is set before a fresh model is built, so the same seed gives the same
                // initial weights.
                torch.manual_seed(config.Seed);

                Model.CyvivexModel model;
                Types.ModelConfig modelConfig;
                int startStep = 0;
                if (resume)
                {
                    // On resume, the model, its config and the step count come from the
                    // checkpoint; --model-config cannot change the architecture of a resumed
                    // model.
                    var loaded = Checkpoint.load(checkpointDir, device);
                    model = loaded.Item1;
                    modelConfig = loaded.Item2.ModelConfig;
                    startStep = loaded.Item2.TrainingStep;
                    // The warning appears only when --model-config was given. The given config is
                    // resolved the same way a fresh model's config is before the comparison.
                    if (modelConfigOpt != null && !modelConfig.Equals(resolveAutoModelConfig(modelResult.ResultValue)))
                        Console.WriteLine("Warning: --model-config differs from the checkpoint's model; the checkpoint's is used");
                }
                else
                {
                    modelConfig = resolveAutoModelConfig(modelResult.ResultValue);
                    model = new Model.CyvivexModel("cyvivex", modelConfig);
                    model.to(device);
                }

                int vocabSize = modelConfig.VocabSize;
                // Every tokenizer id must index the embedding table. A model vocabulary larger
                // than the tokenizer's is accepted.
                if (tokenizer.VocabSize > vocabSize)
                {
                    Console.WriteLine($"Error: the model's vocabulary ({vocabSize}) is smaller than the tokenizer's ({tokenizer.VocabSize})");
                    return 1;
                }
                // One training pair needs at least one input token and the token that follows it.
                if (reader.TokenCount < 2L)
                {
                    Console.WriteLine($"Error: corpus {corpusPath} holds {reader.TokenCount} tokens; at least 2 are needed");
                    return 2;
                }

                if (config.Parallelism.IsSome)
                    Training.checkParallelismConfig(modelConfig, config.Parallelism);
                // The returned precision is the one actually in effect, and it is what checkpoints
                // record.
                var effectivePrecision = Training.applyMixedPrecision(model, config.MixedPrecision);

                // Sequences of the context length (shorter when the corpus is), the last
                // ValidationSplit of them held out for the validation loss.
                int seqLen = (int)Math.Min(modelConfig.ContextLength, reader.TokenCount - 1L);
                // The count is (N − 1) / seqLen, rounded down and capped at int.MaxValue. Since
                // seqLen ≤ N − 1 and N ≥ 2, there is at least one sequence. For 1000 tokens and
                // context 256: seqLen 256 and 999 / 256 = 3 sequences; tokens after index 768 are
                // unused.
                int sequenceCount = (int)Math.Min(int.MaxValue, (reader.TokenCount - 1L) / seqLen);
                var allSequences = Enumerable.Range(0, sequenceCount).ToArray();
                int[] trainSequences = allSequences;
                int[] evalSequences = Array.Empty<int>();
                // A single sequence is never split, so it always remains for training.
                if (config.ValidationSplit > 0.0f && sequenceCount > 1)
                {
                    var split = Training.splitEvalBatches(config.ValidationSplit, allSequences);
                    trainSequences = split.Item1;
                    evalSequences = split.Item2;
                }
                int batchSize = Math.Max(1, config.BatchSize);
                int accumulation = Math.Max(1, config.GradientAccumulationSteps);
                // Ceiling divisions turn sequences into batches and batches into optimizer steps.
                // With 1000 training sequences, batch 8 and accumulation 4: 125 batches and 32
                // steps per epoch, so 3 epochs give 96 steps.
                int batchesPerEpoch = (trainSequences.Length + batchSize - 1) / batchSize;
                int stepsPerEpoch = Math.Max(1, (batchesPerEpoch + accumulation - 1) / accumulation);
                // When MaxSteps is set it replaces the epoch count entirely, whether it is shorter
                // or longer than the configured epochs.
                int totalSteps = config.MaxSteps.IsSome ? config.MaxSteps.Value : stepsPerEpoch * Math.Max(1, config.Epochs);
                // Validation batches are built once and reused after every epoch. With no held-out
                // sequences the array is empty and no validation loss is computed.
                var evalBatches = buildTrainingBatches(reader, evalSequences, seqLen, batchSize);

                var optimizer = Training.createOptimizer(model, config);
                // On resume, the optimizer state is loaded when the checkpoint holds it; otherwise
                // the optimizer starts fresh but the step count still comes from the checkpoint.
                if (resume && Checkpoint.loadOptimizerState(checkpointDir, optimizer))
                    Console.WriteLine($"Resuming from step {startStep} (model and optimizer state from {checkpointDir})");
                else if (resume)
                    Console.WriteLine($"Resuming from step {startStep} (model from {checkpointDir}; no optimizer state)");

                // Gradient offload (or the OptimizerOffload strategy) runs the AdamW update on the
                // CPU with the moments kept there.
                var offload = Training.noOffload;
                // A CPU-side optimizer is used for gradient offload or the OptimizerOffload
                // strategy. Its AdamW settings come from the config's top-level learning rate,
                // betas and weight decay, with epsilon 1e-8, and its moment dictionary starts
                // empty.
                bool cpuOptimizer = config.MemoryStrategy.GradientOffload
                    || (config.Offload != null && config.Offload.Value.Strategy.Equals(Types.OffloadStrategy.OptimizerOffload));
                if (config.Offload != null || cpuOptimizer)
                {
                    // Layer placement changes only with an offload config; gradient offload alone
                    // leaves the model where it is.
                    if (config.Offload != null)
                        GpuOffloading.setupOffloading(model, config.Offload.Value);
                    offload = new Training.OffloadState(
                        config.Offload,
                        cpuOptimizer ? FSharpOption<Dictionary<string, Tuple<torch.Tensor, torch.Tensor>>>.Some(new Dictionary<string, Tuple<torch.Tensor, torch.Tensor>>()) : null,
                        cpuOptimizer ? FSharpOption<OptimizerOffload.CpuAdamConfig>.Some(new OptimizerOffload.CpuAdamConfig(config.LearningRate, config.Beta1, config.Beta2, 1e-8f, config.WeightDecay)) : null,
                        null, null);
                }

                // Counts the elements of every parameter tensor the model reports.
                long parameterCount = model.parameters().Sum(p => p.numel());
                Console.WriteLine($"Model: {modelConfig.NumLayers} layers, emb {modelConfig.EmbDim}, {modelConfig.NumHeads} heads, vocab {vocabSize}, context {seqLen}; {parameterCount:N0} parameters");
                Console.WriteLine($"Corpus: {reader.TokenCount:N0} tokens, {trainSequences.Length} training and {evalSequences.Length} validation sequences");
                Console.WriteLine($"Training: {totalSteps} steps ({stepsPerEpoch} per epoch), batch {batchSize} x {accumulation}, optimizer {describeOptimizer(config.Optimizer)}, device {device.type}");
                if (config.MomentQuantization.IsInt8Moments) Console.WriteLine("Optimizer moments: INT8");
                if (config.Ste.Estimator) Console.WriteLine("Straight-through estimator: on");
                if (config.MemoryStrategy.GradientOffload || config.MemoryStrategy.AggressiveFlush || config.MemoryStrategy.VramGuard != null)
                    Console.WriteLine($"Memory strategy: gradient offload {config.MemoryStrategy.GradientOffload}, flush each param {config.MemoryStrategy.AggressiveFlush}, VRAM guard {(config.MemoryStrategy.VramGuard != null ? config.MemoryStrategy.VramGuard.Value.ThresholdBytes / 1073741824.0 + " GB" : "off")}");
                if (config.MemoryStrategy.VramGuard != null && device.type != DeviceType.CUDA)
                    Console.WriteLine("Note: the VRAM guard watches CUDA memory; it has no effect on a CPU run");

                // A resumed run that already reached the step total exits with 0, without training
                // or saving again.
                if (startStep >= totalSteps)
                {
                    Console.WriteLine($"Nothing to do: the checkpoint is at step {startStep} of {totalSteps}");
                    return 0;
                }

                // The tokenizer hash covers every file in the directory, sorted ordinally so the
                // order does not depend on the file system. A missing directory hashes nothing.
                string tokenizerHash = hashFiles(Directory.Exists(tokenizerDir) ? Directory.GetFiles(tokenizerDir).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>());
                string corpusHash = hashFiles(new[] { corpusPath });
                string runtimeVersion = Training.computeRuntimeVersion();
                // The callback saves on the checkpoint interval during training; the hashes, step
                // total and effective precision are passed in for the metadata it writes.
                var onCheckpoint = Training.createCheckpointCallback(checkpointDir, config.CheckpointInterval, modelConfig, tokenizerHash, runtimeVersion,
                    totalSteps, config, corpusHash, effectivePrecision);

                // Under observation (--observe or FUGUE_OBSERVE) the run is a span, each step's
                // metrics go to the gauges and the metrics file, and with FUGUE_TRACE_STEPS each
                // step is a span too.
                var observability = Observability.activeConfig;
                // A metrics file is opened only when observation is on and a path is set; the
                // using declaration closes it when the method returns.
                using var metricsWriter = observability.enabled && observability.metricsFilePath != null
                    ? Observability.createMetricsWriter(observability.metricsFilePath.Value)
                    : null;
                // StartActivity may return null, as the null-conditional calls allow for, and then
                // the run span and its tags are skipped.
                using var runActivity = Logging.trainingTracer.StartActivity("train");
                runActivity?.SetTag("train.total_steps", totalSteps);
                // Tokens per optimizer step with full batches: batch 8, accumulation 4 and seqLen
                // 256 give 8,192. Steps with a short last batch are counted as full.
                long stepTokens = (long)batchSize * accumulation * seqLen;

                var runStopwatch = Stopwatch.StartNew();
                var lastLog = DateTimeOffset.UtcNow;
                var lastStepEnd = DateTimeOffset.UtcNow;
                var stepLosses = new List<float>();
                // Runs once per completed optimizer step with the step number counted from 1 and
                // its loss. The closure updates lastStepEnd and lastLog between calls.
                var onStep = new TrainLogCallback((step, loss) =>
                {
                    stepLosses.Add(loss);
                    var stepEnd = DateTimeOffset.UtcNow;
                    // Step time runs from the previous callback, so the first step also counts
                    // setup since the timer started, and the first step of each epoch counts that
                    // epoch's batch building.
                    double stepMs = (stepEnd - lastStepEnd).TotalMilliseconds;
                    double tokensSec = stepMs > 0.0 ? stepTokens * 1000.0 / stepMs : 0.0;
                    // The step number minus one is passed to the schedule, the same index used for
                    // the printed rate and the metadata.
                    float stepLr = Training.computeLearningRate(step - 1, totalSteps, config);
                    // The gradient norm is read from the shared observability value, which the
                    // training step sets before this callback runs.
                    double gradNorm = Observability.trainingGradNormValue;
                    Observability.setTrainingMetrics(loss, stepLr, tokensSec, gradNorm);
                    if (metricsWriter != null)
                        Observability.writeTrainingMetric(metricsWriter,
                            new Observability.TrainingMetricEntry(step, (step - 1) / stepsPerEpoch, loss, stepLr, gradNorm, stepMs, tokensSec, 0.0, stepEnd));
                    if (observability.traceSteps)
                        Logging.trainingTracer.StartActivity("train.step", ActivityKind.Internal, default(ActivityContext), null, null, lastStepEnd)
                            ?.SetTag("train.step", step).SetTag("train.loss", loss).Dispose();
                    lastStepEnd = stepEnd;
                    // ByStep prints every step when n ≤ 1 and otherwise on multiples of n; ByTime
                    // prints once the interval has passed since the last print. Both always print
                    // the final step, and any other interval prints every step.
                    bool print = config.LogInterval switch
                    {
                        Types.TrainInterval.ByStep byStep => byStep.n <= 1 || step % byStep.n == 0 || step == totalSteps,
                        Types.TrainInterval.ByTime byTime => DateTimeOffset.UtcNow - lastLog >= byTime.t || step == totalSteps,
                        _ => true,
                    };
                    if (print)
                    {
                        lastLog = DateTimeOffset.UtcNow;
                        float lr = Training.computeLearningRate(step - 1, totalSteps, config);
                        // The ETA fraction counts only steps of this run: with a resume at 50 of
                        // 150, step 75 gives 25 / 100 = 0.25, so a resumed run estimates from its
                        // own pace.
                        Console.WriteLine(FormattableString.Invariant(
                            $"step {step}/{totalSteps}  loss {loss:F4}  lr {lr:E2}  elapsed {Training.formatElapsed(runStopwatch.Elapsed)}  eta {Training.formatEta(runStopwatch.Elapsed, (double)(step - startStep) / Math.Max(1, totalSteps - startStep))}"));
                    }
                });

                int step = startStep;
                float lastLoss = float.NaN;
                var epochLosses = new List<float>();
                FSharpValueOption<float> validLoss = FSharpValueOption<float>.ValueNone;
                // A resume starts in the epoch holding its step: step 40 with 32 steps per epoch
                // is in epoch 1.
                int firstEpoch = step / stepsPerEpoch;
                for (int epoch = firstEpoch; step < totalSteps; epoch++)
                {
                    // The same seed gives the same order per epoch, so a resumed run skips exactly
                    // the batches the saved steps used.
                    var rng = new Random(config.Seed + epoch);
                    // Sorting by random keys from a generator seeded with seed + epoch gives the
                    // same shuffle for an epoch on every run, which the skip below relies on.
                    var order = trainSequences.OrderBy(_ => rng.Next()).ToArray();
                    // Only the first epoch skips: (40 − 32) × 4 = 32 batches already used, that is
                    // 32 × batchSize sequences of the shuffled order.
                    int skipBatches = epoch == firstEpoch ? (step - epoch * stepsPerEpoch) * accumulation : 0;
                    var epochSequences = order.Skip(Math.Min(order.Length, skipBatches * batchSize)).ToArray();
                    // If the skip consumes the whole epoch, the next epoch starts, and the loop
                    // increments the epoch number.
                    if (epochSequences.Length == 0)
                        continue;
                    var batches = buildTrainingBatches(reader, epochSequences, seqLen, batchSize);
                    var metrics = Training.trainEpochWithCallbacks(model, optimizer, batches, config, device, vocabSize, step, totalSteps, onStep, offload, onCheckpoint);
                    // Batch tensors are freed after each epoch, since a new set is built for every
                    // epoch.
                    foreach (var batch in batches) { batch.InputIds.Dispose(); batch.Targets.Dispose(); }
                    // An epoch that completes no steps ends the loop; otherwise the step would
                    // never reach the total.
                    if (metrics.StepsCompleted == 0)
                        break;
                    step += metrics.StepsCompleted;
                    // The final loss is the last per-step loss when one was logged, and the epoch
                    // average otherwise.
                    lastLoss = stepLosses.Count > 0 ? stepLosses[stepLosses.Count - 1] : metrics.AverageLoss;
                    epochLosses.Add(metrics.AverageLoss);
                    string validText = "";
                    if (evalBatches.Length > 0)
                    {
                        float v = evaluateLoss(model, evalBatches, device, vocabSize);
                        validLoss = FSharpValueOption<float>.NewValueSome(v);
                        validText = FormattableString.Invariant($", validation loss {v:F4}");
                    }
                    Console.WriteLine(FormattableString.Invariant(
                        $"epoch {epoch + 1}: average loss {metrics.AverageLoss:F4}{validText}, {metrics.StepsCompleted} steps, {metrics.TokensPerSecond:F0} tokens/s"));
                }

                // When SWA averaging replaced the weights, the validation loss is measured again
                // so the saved value matches the weights that are saved.
                if (Training.applySwaAverage(model))
                {
                    Console.WriteLine("SWA: the averaged weights replace the final weights");
                    if (evalBatches.Length > 0)
                        validLoss = FSharpValueOption<float>.NewValueSome(evaluateLoss(model, evalBatches, device, vocabSize));
                }
                // Offloading is undone before the final save, so the model is saved with its
                // layers restored.
                if (config.Offload != null)
                    GpuOffloading.restoreOffloading(model, config.Offload.Value);
                // The CPU optimizer moments are reported and then released, since nothing uses
                // them after training.
                if (offload.CpuOptimizerState != null)
                {
                    OptimizerOffload.reportMemory(offload.CpuOptimizerState.Value);
                    OptimizerOffload.disposeState(offload.CpuOptimizerState.Value);
                }

                // The epoch is (step − 1) / stepsPerEpoch, not below 0. Tokens seen are step ×
                // batch × accumulation × seqLen capped at the corpus size: 96 × 8 × 4 × 256 =
                // 786,432, so a 500,000-token corpus records 500,000.
                var metadata = new Types.CheckpointMetadata(
                    modelConfig, step, Math.Max(0, (step - 1) / stepsPerEpoch), Training.computeLearningRate(Math.Max(0, step - 1), totalSteps, config),
                    lastLoss, validLoss, corpusHash, Math.Min(reader.TokenCount, (long)step * batchSize * accumulation * seqLen), tokenizerHash, runtimeVersion,
                    DateTimeOffset.UtcNow, "0.1.0", Types.FineTuningStage.Pretrained,
                    null, FSharpList<Types.BenchmarkResult>.Empty, effectivePrecision);
                // This end-of-run save comes on top of the interval saves made by the checkpoint
                // callback.
                Checkpoint.saveCheckpoint(checkpointDir, model, optimizer, metadata);
                if (epochLosses.Count > 0)
                    Training.analyzeTrainingLossCurve(epochLosses.ToArray(), stepLosses.ToArray(), validLoss.IsSome ? validLoss.Value : float.NaN, validLoss);
                Console.WriteLine(FormattableString.Invariant($"Training complete: step {step}, final loss {lastLoss:F4}, checkpoint written to {checkpointDir} ({Training.formatElapsed(runStopwatch.Elapsed)})"));
                return 0;
            }
        }

        /// One-line description of an optimizer choice.
        internal static string describeOptimizer(Types.OptimizerConfig optimizer) => optimizer switch
        {
            Types.OptimizerConfig.SAM sam => FormattableString.Invariant($"SAM (rho {sam.Item.Rho}, adaptive {sam.Item.Adaptive})"),
            Types.OptimizerConfig.SWA swa => FormattableString.Invariant($"SWA (start {swa.Item.SwaStart}, lr {swa.Item.SwaLR}, anneal epochs {swa.Item.AnnealEpochs})"),
            Types.OptimizerConfig.Lookahead la => FormattableString.Invariant($"Lookahead (k {la.Item.K}, alpha {la.Item.Alpha})"),
            _ => "AdamW",
        };

        /// A loaded tokenizer and the vocabulary size a model needs for it.
        internal sealed class BpeTokenizerHolder
        {
            internal BpeTokenizerHolder(Microsoft.ML.Tokenizers.BpeTokenizer tokenizer)
            {
                Tokenizer = tokenizer;
                // The highest regular id is taken, 0 for an empty vocabulary; special tokens may
                // carry higher ids and are included when present.
                int maxId = tokenizer.Vocabulary.Values.DefaultIfEmpty(0).Max();
                if (tokenizer.SpecialTokens != null && tokenizer.SpecialTokens.Count > 0)
                    maxId = Math.Max(maxId, tokenizer.SpecialTokens.Values.Max());
                // Ids run from 0 to the highest id, so the size is one more: with special tokens
                // up to id 50,003 the model needs 50,004 entries.
                VocabSize = maxId + 1;
            }

            internal Microsoft.ML.Tokenizers.BpeTokenizer Tokenizer { get; }
            internal int VocabSize { get; }
        }

        /// The training loop's step callback, for logging (step, loss).
        private sealed class TrainLogCallback : OptimizedClosures.FSharpFunc<int, float, Model.CyvivexModel, OptimizerHelper, Unit>
        {
            /// <summary>
            /// The logging action this callback forwards to, receiving the step number and its
            /// loss.
            /// </summary>
            private readonly Action<int, float> action;

            internal TrainLogCallback(Action<int, float> action)
            {
                this.action = action;
            }

            /// <summary>
            /// Adapts a two-argument action to the four-argument F# function the training loop
            /// calls; the model and optimizer arguments are ignored.
            /// </summary>
            public override Unit Invoke(int step, float loss, Model.CyvivexModel model, OptimizerHelper optimizer)
            {
                action(step, loss);
                // F# represents the unit value as null, so returning null is the unit result the
                // loop expects.
                return null;
            }
        }
    }
}
