/*
 * Fine-tunes a loaded checkpoint with LoRA adapters for the sft, dpo and rl commands, sharing one
 * pipeline. Each worker runs inside runFineTuneGuarded, which turns exceptions into exit codes,
 * and follows the same order. It reads and checks options against its preset, builds the training
 * config, loads the tokenizer, and gathers the data. It then loads the checkpoint, tokenizes
 * within the model's context, attaches adapters, trains while a metrics writer records each step,
 * and saves. DPO and RL load the checkpoint a second time as a frozen reference before adapters go
 * onto the policy.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using static Cyvivex.Optimizer.Dispatcher;

namespace Cyvivex
{
    /// <summary>
    /// Workers of `sft`, `dpo` and `rl`: load the checkpoint and tokenizer, read the JSONL data
    /// (plus the built-in examples under data/*/ unless --no-builtin-data), attach LoRA adapters,
    /// train, and write to --output: lora_adapters.safetensors, metrics.jsonl, and checkpoint.json
    /// with model.safetensors (the base weights) so that `merge --checkpoint` folds the adapters.
    /// </summary>
    public static partial class Program
    {
        /// Folder of the built-in fine-tuning data, resolved against the current directory like
        /// the other data folders (data/eval-cache, data/agent-skills).
        internal const string BuiltinDataDir = "data";

        /// Tokenizer folder of sft and dpo (they take no --tokenizer): "tokenizer" in the current
        /// directory, the same default as ingest.
        internal const string DefaultTokenizerDir = "tokenizer";

        /// Loads the base checkpoint on the fine-tuning device (CUDA when there is one).
        internal static Tuple<Model.CyvivexModel, Types.CheckpointMetadata> loadFineTuneCheckpoint(string ckptPath, out torch.Device device)
        {
            // The chosen device is handed back through the out parameter, so the later reference
            // load and the training call use the same device as the policy.
            device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            Console.WriteLine($"Using device: {device.type}");
            Console.WriteLine($"Loading checkpoint: {ckptPath}");
            // Returns the model and its metadata as a tuple, which the callers deconstruct into
            // model and base metadata.
            return Checkpoint.load(ckptPath, device);
        }

        /// <summary>
        /// An F# None option arrives as null and yields def. Underscores are removed and the
        /// invariant culture is used, so "1_000" gives 1000 and "3e-4" gives 0.0003 on any locale.
        /// Text that does not parse throws FormatException, which runFineTuneGuarded reports with
        /// exit code 1.
        /// </summary>
        internal static float parseFloatArg(FSharpOption<string> s, float def) =>
            s != null ? float.Parse(s.Value.Replace("_", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture) : def;

        /// "int8" quantizes the optimizer moments to int8; "none"/"fp32"/"full" (or no option) keeps
        /// full precision; anything else is reported and ignored.
        internal static Types.MomentQuantization parseMomentQuant(FSharpOption<string> momentQuantArg, Types.MomentQuantization def)
        {
            // A missing option arrives as null and keeps the caller's default, which is the
            // preset's quantization.
            if (momentQuantArg == null)
            {
                return def;
            }
            // Matching is case-insensitive, so "INT8" selects int8 moments.
            switch (momentQuantArg.Value.ToLowerInvariant())
            {
                case "int8": return Types.MomentQuantization.NewInt8Moments(Types.Int8MomentConfigModule.defaults);
                case "none":
                case "fp32":
                case "full": return Types.MomentQuantization.FullPrecisionMoments;
                default:
                    // An unknown value only warns and does not fail the run. Training proceeds
                    // with the preset's quantization.
                    Console.WriteLine($"Warning: invalid --moment-quant value '{momentQuantArg.Value}', ignoring");
                    return def;
            }
        }

        /// The preset's training config with the command line's rate, batch size and epochs (each
        /// the preset's when not given) and memory options (the same parsing as train: parseMemoryStrategy).
        internal static Types.TrainingConfig fineTuneTrainingConfig(
            Types.TrainingConfig c, FSharpOption<string> lrArg, FSharpOption<string> batchSizeArg, FSharpOption<string> epochsArg,
            FSharpOption<string> momentQuantArg, bool ste, bool gradOffload, bool flushEachParam, FSharpOption<string> vramGuardGb)
        {
            // Each of the three values falls back to the preset when its option is absent.
            float lr = parseFloatArg(lrArg, c.LearningRate);
            int batchSize = parseIntOrDefault(batchSizeArg, c.BatchSize);
            int epochs = parseIntOrDefault(epochsArg, c.Epochs);
            // Throwing FormatException here, before any loading, makes a bad value end the command
            // with exit code 1 through runFineTuneGuarded.
            if (lr <= 0f || batchSize < 1 || epochs < 1)
            {
                throw new FormatException("--lr must be positive, --batch-size and --epochs at least 1");
            }
            // The minimum rate is capped at the chosen rate so it never exceeds the peak. For
            // example, a preset minimum of 1e-5 with --lr 5e-6 gives a minimum of 5e-6. The ste
            // flag can only switch STE on; without it the preset's setting stays. Every other
            // field is copied from the preset.
            return new Types.TrainingConfig(batchSize, lr, Math.Min(c.MinLearningRate, lr), c.WeightDecay, c.Beta1, c.Beta2, c.GradClip,
                c.WarmupRatio, epochs, c.GradientAccumulationSteps, c.MixedPrecision, c.ValidationSplit, c.Seed, c.LogInterval,
                c.CheckpointInterval, c.EvalInterval, c.ResumeFrom, c.GradientCheckpointing, c.MaxSteps, c.Offload, c.Mtp,
                c.Parallelism, c.Optimizer, parseMomentQuant(momentQuantArg, c.MomentQuantization),
                ste ? Types.SteConfigModule.enabled : c.Ste, parseMemoryStrategy(gradOffload, flushEachParam, vramGuardGb));
        }

        /// The built-in JSONL files for a prefix (sft, dpo, rl), leaving out the user's own file.
        internal static FSharpList<string> builtinDataFiles(string prefix, string dataPath) =>
            FineTuningData.discoverBuiltinDataFrom(BuiltinDataDir, prefix, FSharpOption<string>.Some(dataPath));

        /// The examples parsed from dataPath, with those of the built-in files of prefix unless
        /// noBuiltin, and then, when augment is given, the extra examples it makes of them.
        internal static FSharpList<T> gatherFineTuneData<T>(FSharpList<T> parsed, string noun, string prefix, string dataPath, bool noBuiltin,
            FSharpFunc<string, FSharpList<T>> loadBuiltin, Func<FSharpList<T>, FSharpList<T>> augment)
        {
            // The count printed here covers only the user's file; built-in and augmented examples
            // are added after it.
            Console.WriteLine($"Loaded {parsed.Length} {noun} from {Path.GetFileName(dataPath)}");
            FSharpList<T> examples = parsed;
            if (!noBuiltin)
            {
                // The user's file is passed so discovery leaves it out, which stops it from being
                // loaded twice when it lies under data/. The user's examples come first, then each
                // built-in file in discovery order.
                foreach (string file in builtinDataFiles(prefix, dataPath))
                {
                    examples = ListModule.Append(examples, loadBuiltin.Invoke(file));
                }
            }
            // A null augment means no augmentation. Otherwise it sees the combined user and
            // built-in set, and its extras are appended while the originals are kept.
            if (augment != null)
            {
                FSharpList<T> extra = augment(examples);
                examples = ListModule.Append(examples, extra);
                Console.WriteLine($"  + {extra.Length} augmented {noun}");
            }
            return examples;
        }

        internal static Microsoft.ML.Tokenizers.BpeTokenizer loadFineTuneTokenizer(string tokenizerDir)
        {
            // The explicit check raises DirectoryNotFoundException, which runFineTuneGuarded maps
            // to exit code 2.
            if (!Directory.Exists(tokenizerDir))
            {
                throw new DirectoryNotFoundException($"tokenizer directory not found: {tokenizerDir}");
            }
            return Tokenizer.load(tokenizerDir);
        }

        /// Attaches the adapters and reports their shape and size.
        internal static void attachLora(Model.CyvivexModel model, Types.LoraConfig loraConfig)
        {
            // applyLora returns how many projections it wrapped. The trainable total on the next
            // line is counted after wrapping, so it covers the parameters that
            // Lora.trainableParameters reports.
            int count = Lora.applyLora(model, loraConfig);
            long trainable = Lora.trainableParameters(model).Sum(p => p.numel());
            string targets = string.Join(", ", loraConfig.TargetModules.Select(t => t.ToString()));
            // Invariant formatting keeps the decimal point in alpha whatever the machine's
            // culture.
            Console.WriteLine(FormattableString.Invariant($"LoRA: rank {loraConfig.Rank}, alpha {loraConfig.Alpha:G4}, {count} projections ({targets}), {trainable} trainable parameters"));
        }

        /// Saves the adapters and makes --output a fine-tuned checkpoint: the base checkpoint's
        /// model.safetensors and a checkpoint.json with the stage and the base checkpoint's path.
        internal static void saveFineTuned(
            string outPath, string ckptPath, Model.CyvivexModel model, Types.CheckpointMetadata baseMeta,
            Types.FineTuningStage stage, int epochs, Types.TrainingConfig config, float loss)
        {
            string adaptersPath = Path.Combine(outPath, "lora_adapters.safetensors");
            FineTuning.saveLoraAdapters(model, adaptersPath);
            // The base weights are copied unchanged, and an existing file is overwritten, so
            // rerunning into the same --output replaces it.
            File.Copy(Path.Combine(ckptPath, "model.safetensors"), Path.Combine(outPath, "model.safetensors"), true);
            // Model config, training step, corpus and tokenizer hashes, version and benchmark
            // results come from the base. Epochs, rate and loss come from this run, and validation
            // loss is left empty. The base path is stored absolute so it still resolves when the
            // working directory changes.
            var metadata = new Types.CheckpointMetadata(
                baseMeta.ModelConfig, baseMeta.TrainingStep, epochs, config.LearningRate, loss, FSharpValueOption<float>.ValueNone,
                baseMeta.CorpusHash, baseMeta.CorpusPosition, baseMeta.TokenizerHash, Training.computeRuntimeVersion(),
                DateTimeOffset.UtcNow, baseMeta.CyvivexVersion, stage, FSharpOption<string>.Some(Path.GetFullPath(ckptPath)),
                baseMeta.BenchmarkResults, baseMeta.EffectiveMixedPrecision);
            // The serializer options are the checkpoint module's, so checkpoint.json has the same
            // format the checkpoint loader reads.
            File.WriteAllText(Path.Combine(outPath, "checkpoint.json"), JsonSerializer.Serialize(metadata, Startup.Checkpoint.jsonSerializerOptions));
            Console.WriteLine(FormattableString.Invariant($"Final loss: {loss:F4}"));
            Console.WriteLine($"Saved LoRA adapters to {adaptersPath}");
        }

        /// Runs a worker body: bad option values are usage errors (1), a missing tokenizer a
        /// missing path (2), anything else a runtime failure (3).
        internal static int runFineTuneGuarded(string command, Func<int> body)
        {
            // Return values of the body, 0 on success or 1 when no usable data remains, pass
            // through unchanged. Only thrown exceptions are remapped.
            try
            {
                return body();
            }
            catch (FormatException ex)
            {
                Console.WriteLine($"Error: invalid option value: {ex.Message}");
                return 1;
            }
            catch (OverflowException ex)
            {
                // Raised when a numeric option is out of range for its type, for example an
                // --epochs value beyond int range. It is treated as a usage error like a malformed
                // value.
                Console.WriteLine($"Error: invalid option value: {ex.Message}");
                return 1;
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                // This code applies to any DirectoryNotFoundException thrown in the body, not only
                // the tokenizer check.
                return 2;
            }
            catch (Exception ex)
            {
                // The command name prefixes the message so the user sees which worker failed.
                Console.WriteLine($"{command} error: {ex.Message}");
                return 3;
            }
        }

        internal static Observability.MetricsWriter openFineTuneMetrics(string outPath)
        {
            // Creating the folder here is what lets saveFineTuned later write the adapters and
            // metadata into outPath. Each worker opens the metrics before saving.
            Directory.CreateDirectory(outPath);
            return Observability.createMetricsWriter(Path.Combine(outPath, "metrics.jsonl"));
        }

        // job: sft
        internal static int runSftImpl(
            FSharpOption<string> loraRankArg, FSharpOption<string> loraAlphaArg, FSharpOption<string> lrArg, FSharpOption<string> batchSizeArg,
            FSharpOption<string> epochsArg, FSharpOption<string> maxSeqLenArg, bool noBuiltin, bool augment, FSharpOption<string> momentQuantArg,
            bool ste, bool gradOffload, bool flushEachParam, FSharpOption<string> vramGuardGb, string outPath, string dataPath, string ckptPath,
            FSharpList<Types.LoraTarget> targets)
        {
            return runFineTuneGuarded("SFT", () =>
            {
                // All option defaults below come from this preset unless the command line supplies
                // them.
                Types.SftConfig preset = global::Cyvivex.StartupCode.Types.sftDefault;
                int rank = parseIntOrDefault(loraRankArg, preset.LoraConfig.Rank);
                // Alpha defaults to twice the chosen rank, not the preset's alpha. For example,
                // --lora-rank 16 gives alpha 32.
                float alpha = parseFloatArg(loraAlphaArg, 2f * rank);
                int maxSeqLen = parseIntOrDefault(maxSeqLenArg, preset.MaxSequenceLength);
                // These checks run before the tokenizer or checkpoint is loaded, so bad values
                // fail without loading the model.
                if (rank < 1 || maxSeqLen < 2)
                {
                    throw new FormatException("--lora-rank must be at least 1 and --max-seq-len at least 2");
                }
                Types.TrainingConfig config = fineTuneTrainingConfig(preset.TrainingConfig, lrArg, batchSizeArg, epochsArg,
                    momentQuantArg, ste, gradOffload, flushEachParam, vramGuardGb);

                // The tokenizer is loaded before the data and the checkpoint, so a missing
                // tokenizer folder fails before the slower loads.
                var tokenizer = loadFineTuneTokenizer(DefaultTokenizerDir);
                // The augmenter's Random is seeded with config.Seed, so the same seed produces the
                // same augmented examples.
                FSharpList<Types.SftExample> examples = gatherFineTuneData(FineTuningData.parseSftJsonl(dataPath), "examples", "sft", dataPath, noBuiltin,
                    LoadBuiltinSftExamples.Instance, augment ? e => DataAugmentation.augmentSftWithParaphrase(new Random(config.Seed), e) : null);

                var (model, baseMeta) = loadFineTuneCheckpoint(ckptPath, out torch.Device device);
                // The sequence length is capped by the model's context. For example, --max-seq-len
                // 4096 on a model with context 2048 gives 2048.
                int seqLen = Math.Min(maxSeqLen, model.Config.ContextLength);
                // An example is kept only if it has tokens and at least one label other than -100,
                // the value used here for masked positions. An example whose prompt fills the
                // whole window under prompt masking is dropped.
                Types.TokenizedSftExample[] tokenized = examples
                    .Select(e => FineTuningData.tokenizeSftExample(tokenizer, seqLen, preset.MaskPromptTokens, e))
                    .Where(t => t.SequenceLength > 0 && t.Labels.Any(l => l != -100))
                    .ToArray();
                // This returns 1 directly instead of throwing, so runFineTuneGuarded passes it
                // through as a usage-style failure.
                if (tokenized.Length == 0)
                {
                    Console.WriteLine($"Error: no usable SFT examples in {dataPath}");
                    return 1;
                }
                Console.WriteLine($"Training on {tokenized.Length} examples, {config.Epochs} epoch(s), batch size {config.BatchSize}");

                // Adapters are attached only after tokenization succeeded. Target modules come
                // from the command line, dropout from the preset.
                attachLora(model, new Types.LoraConfig(rank, alpha, preset.LoraConfig.Dropout, targets));
                // The using block disposes the metrics writer after saving, and also when training
                // throws.
                using (var metricsWriter = openFineTuneMetrics(outPath))
                {
                    // The callback receives the start time and an elapsed accumulator as mutable
                    // refs, which it can update across steps.
                    var onStep = new SftStepCallback(outPath, model, metricsWriter,
                        new FSharpRef<DateTimeOffset>(DateTimeOffset.UtcNow), new FSharpRef<TimeSpan>(TimeSpan.Zero));
                    // The final loss returned by training is what saveFineTuned records in
                    // checkpoint.json.
                    float loss = FineTuning.trainSft(model, tokenized, config, device, onStep);
                    saveFineTuned(outPath, ckptPath, model, baseMeta, Types.FineTuningStage.Sft, config.Epochs, config, loss);
                }
                return 0;
            });
        }

        // job: dpo
        internal static int runDpoImpl(
            FSharpOption<string> beta, FSharpOption<string> loraRankArg, FSharpOption<string> lrArg, FSharpOption<string> batchSizeArg,
            FSharpOption<string> epochsArg, FSharpOption<string> maxSeqLenArg, bool noBuiltin, bool augment, FSharpOption<string> momentQuantArg,
            bool ste, bool gradOffload, bool flushEachParam, FSharpOption<string> vramGuardGb, string outPath, string dataPath, string ckptPath)
        {
            return runFineTuneGuarded("DPO", () =>
            {
                Types.DpoConfig preset = global::Cyvivex.StartupCode.Types.dpoDefault;
                // Beta falls back to the preset's value and must be positive, as checked below.
                float betaValue = parseFloatArg(beta, preset.Beta);
                int rank = parseIntOrDefault(loraRankArg, preset.LoraConfig.Rank);
                int maxSeqLen = parseIntOrDefault(maxSeqLenArg, preset.MaxSequenceLength);
                if (rank < 1 || maxSeqLen < 2 || betaValue <= 0f)
                {
                    throw new FormatException("--lora-rank must be at least 1, --max-seq-len at least 2 and --beta positive");
                }
                Types.TrainingConfig config = fineTuneTrainingConfig(preset.TrainingConfig, lrArg, batchSizeArg, epochsArg,
                    momentQuantArg, ste, gradOffload, flushEachParam, vramGuardGb);

                var tokenizer = loadFineTuneTokenizer(DefaultTokenizerDir);
                FSharpList<Types.DpoExample> examples = gatherFineTuneData(FineTuningData.parseDpoJsonl(dataPath), "pairs", "dpo", dataPath, noBuiltin,
                    LoadBuiltinDpoPairs.Instance, augment ? e => DataAugmentation.augmentDpoWithParaphrase(new Random(config.Seed), e) : null);

                var (policy, baseMeta) = loadFineTuneCheckpoint(ckptPath, out torch.Device device);
                // The same capped length (min of --max-seq-len and context) bounds both the chosen
                // and rejected sides.
                var tokenize = new TokenizeDpoExample(Math.Min(maxSeqLen, policy.Config.ContextLength), tokenizer);
                var tokenized = new System.Collections.Generic.List<Types.TokenizedDpoExample>();
                foreach (Types.DpoExample example in examples)
                {
                    // One pair that fails to tokenize is skipped with a warning instead of
                    // aborting the run. Pairs with an empty chosen or rejected side are dropped
                    // silently.
                    try
                    {
                        Types.TokenizedDpoExample t = tokenize.Invoke(example);
                        if (t.ChosenLength > 0 && t.RejectedLength > 0)
                        {
                            tokenized.Add(t);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Warning: pair skipped: {ex.Message}");
                    }
                }
                if (tokenized.Count == 0)
                {
                    Console.WriteLine($"Error: no usable DPO pairs in {dataPath}");
                    return 1;
                }
                Console.WriteLine(FormattableString.Invariant($"Training on {tokenized.Count} pairs, {config.Epochs} epoch(s), batch size {config.BatchSize}, beta {betaValue:G4}"));

                // The reference is the base checkpoint itself, kept frozen.
                var (reference, _) = Checkpoint.load(ckptPath, device);
                // Freezing the reference stops gradients through it. It is a separate load from
                // the policy, so adapters attached to the policy below do not reach it.
                foreach (var p in reference.parameters())
                {
                    p.requires_grad = false;
                }
                // DPO takes no target list, so the preset's target modules are used, with alpha
                // fixed at twice the rank.
                attachLora(policy, new Types.LoraConfig(rank, 2f * rank, preset.LoraConfig.Dropout, preset.LoraConfig.TargetModules));
                using (var metricsWriter = openFineTuneMetrics(outPath))
                {
                    var onStep = new DpoStepCallback(outPath, policy, metricsWriter,
                        new FSharpRef<DateTimeOffset>(DateTimeOffset.UtcNow), new FSharpRef<TimeSpan>(TimeSpan.Zero));
                    // Label smoothing is not an option here and always comes from the preset.
                    float loss = FineTuning.trainDpo(policy, reference, tokenized.ToArray(), config, betaValue, preset.LabelSmoothing, device, onStep);
                    saveFineTuned(outPath, ckptPath, policy, baseMeta, Types.FineTuningStage.Dpo, config.Epochs, config, loss);
                }
                return 0;
            });
        }

        /// Prints the mean reward of each rollout batch.
        [Serializable]
        internal sealed class RlRewardReporter : OptimizedClosures.FSharpFunc<int, float, Unit>
        {
            /// <summary>
            /// A single shared instance is passed to trainRl, which calls it once per rollout
            /// batch.
            /// </summary>
            internal static readonly RlRewardReporter Instance = new RlRewardReporter();

            public override Unit Invoke(int batch, float meanReward)
            {
                Console.WriteLine(FormattableString.Invariant($"  rollout {batch}: mean reward={meanReward:F4}"));
                // Null is the F# unit value that the FSharpFunc signature requires.
                return null;
            }
        }

        /// "grpo" → GRPO; "reinforce++" (also "reinforce", "reinforce-pp") → REINFORCE++ with a
        /// baseline; no option → the preset's algorithm.
        internal static FSharpOption<Types.RlAlgorithm> parseRlAlgorithm(FSharpOption<string> algorithmStr, Types.RlAlgorithm def)
        {
            // A missing option yields Some(preset algorithm), while an unknown name yields None
            // (null). This lets the caller tell an unknown value apart from an absent one.
            if (algorithmStr == null)
            {
                return FSharpOption<Types.RlAlgorithm>.Some(def);
            }
            // Matching is case-insensitive, so "GRPO" and "Reinforce++" are accepted.
            switch (algorithmStr.Value.ToLowerInvariant())
            {
                case "grpo": return FSharpOption<Types.RlAlgorithm>.Some(Types.RlAlgorithm.GRPO);
                case "reinforce++":
                case "reinforce":
                case "reinforce-pp": return FSharpOption<Types.RlAlgorithm>.Some(Types.RlAlgorithm.ReinforcePlusPlusBaseline);
                default: return null;
            }
        }

        // job: rl
        internal static int runRlTraining(
            FSharpOption<string> algorithmStr, FSharpOption<string> groupSizeStr, FSharpOption<string> clipEpsilonStr, FSharpOption<string> klCoeffStr,
            FSharpOption<string> loraRankStr, FSharpOption<string> lrStr, FSharpOption<string> epochsStr, FSharpOption<string> maxSeqLenStr,
            FSharpOption<string> maxTokensStr, FSharpOption<string> temperatureStr, FSharpOption<string> tokenizerPath, bool noBuiltin,
            FSharpOption<string> momentQuant, bool useSte, bool gradOffload, bool flushEach, FSharpOption<string> vramGuardStr,
            string outputDir, string dataPath, string cpPath)
        {
            return runFineTuneGuarded("RL", () =>
            {
                Types.RlConfig preset = global::Cyvivex.StartupCode.Types.rlDefault;
                FSharpOption<Types.RlAlgorithm> algorithm = parseRlAlgorithm(algorithmStr, preset.Algorithm);
                // algorithmStr is non-null here, because None is returned only for a supplied
                // string. Reading its Value in the message is therefore valid.
                if (algorithm == null)
                {
                    Console.WriteLine($"Error: unknown --algorithm value '{algorithmStr.Value}'. Use grpo or reinforce++");
                    return 1;
                }
                int groupSize = parseIntOrDefault(groupSizeStr, preset.GroupSize);
                float clipEpsilon = parseFloatArg(clipEpsilonStr, preset.ClipEpsilon);
                float klCoeff = parseFloatArg(klCoeffStr, preset.KlCoefficient);
                int rank = parseIntOrDefault(loraRankStr, preset.LoraConfig.Rank);
                int maxSeqLen = parseIntOrDefault(maxSeqLenStr, preset.MaxSequenceLength);
                int maxCompletion = parseIntOrDefault(maxTokensStr, preset.MaxCompletionLength);
                float temperature = parseFloatArg(temperatureStr, preset.Temperature);
                // Clip epsilon, KL coefficient and temperature may be zero, but not negative. The
                // integer options must be at least 1.
                if (groupSize < 1 || rank < 1 || maxSeqLen < 1 || maxCompletion < 1 || clipEpsilon < 0f || klCoeff < 0f || temperature < 0f)
                {
                    throw new FormatException("--group-size, --lora-rank, --max-seq-len and --max-completion must be at least 1; --clip-epsilon, --kl-coeff and --temperature not negative");
                }
                // No batch-size option is passed, so RL always uses the preset's batch size.
                Types.TrainingConfig training = fineTuneTrainingConfig(preset.TrainingConfig, lrStr, null, epochsStr,
                    momentQuant, useSte, gradOffload, flushEach, vramGuardStr);
                var loraConfig = new Types.LoraConfig(rank, 2f * rank, preset.LoraConfig.Dropout, preset.LoraConfig.TargetModules);
                var config = new Types.RlConfig(loraConfig, training, algorithm.Value, groupSize, clipEpsilon, klCoeff, maxCompletion,
                    temperature, preset.MiniBatchIterations, maxSeqLen, preset.ReferenceModelPath, RewardFunctions.defaultMathRewards);

                // Only RL honours --tokenizer. Otherwise the same "tokenizer" folder as sft and
                // dpo is used.
                var tokenizer = loadFineTuneTokenizer(tokenizerPath != null ? tokenizerPath.Value : DefaultTokenizerDir);
                // RL data is never augmented; only the built-in examples are added.
                FSharpList<Types.RlExample> examples = gatherFineTuneData(FineTuningData.parseRlJsonl(dataPath), "examples", "rl", dataPath, noBuiltin,
                    LoadBuiltinRlExamples.Instance, null);

                var (policy, baseMeta) = loadFineTuneCheckpoint(cpPath, out torch.Device device);
                // The prompt leaves room for the completion within the model's context.
                int promptLen = Math.Min(maxSeqLen, policy.Config.ContextLength - maxCompletion);
                // The prompt length is the smaller of --max-seq-len and the context minus the
                // completion budget. With context 2048, --max-completion 512 and --max-seq-len
                // 4096 it is 1536. A budget at or above the context leaves 0 or less and fails
                // with exit 1.
                if (promptLen < 1)
                {
                    throw new FormatException($"--max-completion {maxCompletion} leaves no room for a prompt in the model's context of {policy.Config.ContextLength}");
                }
                var tokenize = new TokenizeRlPrompt(promptLen, tokenizer);
                // Prompts that tokenize to nothing are dropped before the empty-set check.
                Types.TokenizedRlPrompt[] prompts = examples.Select(e => tokenize.Invoke(e)).Where(p => p.PromptLength > 0).ToArray();
                if (prompts.Length == 0)
                {
                    Console.WriteLine($"Error: no usable RL examples in {dataPath}");
                    return 1;
                }
                int[] endIds = Tokenizer.encode(tokenizer, "<|end|>");
                // The end marker is used only if it encodes to exactly one token. Otherwise -1 is
                // passed to trainRl.
                int endToken = endIds.Length == 1 ? endIds[0] : -1;
                Console.WriteLine(FormattableString.Invariant($"Training on {prompts.Length} prompts, {training.Epochs} epoch(s), algorithm {config.Algorithm}, group size {groupSize}, up to {maxCompletion} completion tokens"));

                // The reference is a second, separate load of the same checkpoint, frozen below
                // before adapters are attached to the policy.
                var (reference, _) = Checkpoint.load(cpPath, device);
                foreach (var p in reference.parameters())
                {
                    p.requires_grad = false;
                }
                attachLora(policy, loraConfig);
                using (var metricsWriter = openFineTuneMetrics(outputDir))
                {
                    var onStep = new RlStepCallback(outputDir, policy, metricsWriter,
                        new FSharpRef<DateTimeOffset>(DateTimeOffset.UtcNow), new FSharpRef<TimeSpan>(TimeSpan.Zero));
                    // Rewards come from the config's math reward functions, and RlRewardReporter
                    // prints the mean reward of each rollout batch.
                    float loss = FineTuning.trainRl(policy, reference, tokenizer, prompts, config, config.RewardFunctions, endToken, device,
                        RlRewardReporter.Instance, onStep);
                    // The RL training config, not the RlConfig wrapper, supplies the epochs and
                    // learning rate recorded in checkpoint.json.
                    saveFineTuned(outputDir, cpPath, policy, baseMeta, Types.FineTuningStage.Rl, training.Epochs, training, loss);
                }
                return 0;
            });
        }
    }
}
