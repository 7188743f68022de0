/*
 * Provides helpers around the model's training loop: progress-time formatting, per-group learning
 * rates, AdamW construction, multi-token-prediction loss weighting, mixed-precision casting,
 * post-run loss diagnostics, a checkpoint callback and batch builders for image/text data.
 * Parameter names go through classifyModelParameters into a group map. createDifferentialOptimizer
 * turns that map into AdamW param groups plus a parallel array of (ratio, decay) pairs, and
 * setDifferentialLearningRates, buildGroupLabels and getCurrentLRs read that array index by index
 * alongside the optimizer's groups. Each checkpoint callback keeps its own last-save time and
 * duration in captured locals, so its save throttle is per instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;
using StepCallbackFn = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Core.FSharpFunc<Cyvivex.Model.CyvivexModel, Microsoft.FSharp.Core.FSharpFunc<TorchSharp.Modules.OptimizerHelper, Microsoft.FSharp.Core.Unit>>>>;

namespace Cyvivex
{
    public static partial class Training
    {
        // Taken from the installed factory at each use, so a run started after initializeLogging logs through it.
        internal static ILogger log => Logging.getLogger("Training");

        // ═══════════════════════════════════════════════════════════════════════
        // Section 1: Pure Training Utilities
        // ═══════════════════════════════════════════════════════════════════════

        /// Format elapsed TimeSpan as "1h 02m 03s", "2m 03s" or "4.5s".
        public static string formatElapsed(TimeSpan elapsed)
        {
            // TotalHours is truncated, not rounded, and hours are not capped at 24: 3723 seconds
            // gives "1h 02m 03s" and 26 hours 5 minutes gives "26h 05m 00s".
            if (elapsed.TotalHours >= 1.0)
                return $"{(int)elapsed.TotalHours}h {elapsed.Minutes:D2}m {elapsed.Seconds:D2}s";
            // Spans from one minute up to one hour show whole minutes and two-digit seconds, so
            // 125 seconds gives "2m 05s".
            if (elapsed.TotalMinutes >= 1.0)
                return $"{(int)elapsed.TotalMinutes}m {elapsed.Seconds:D2}s";
            // Anything under a minute shows one decimal. A negative span also falls through to
            // here, so -2 seconds prints "-2.0s".
            return $"{elapsed.TotalSeconds:F1}s";
        }

        /// Estimate remaining time from elapsed and fraction complete.
        public static string formatEta(TimeSpan elapsed, double fractionDone)
        {
            // At or below 0.1% done the estimate would swing wildly, and a zero fraction would
            // divide by zero below, so a placeholder is returned instead.
            if (fractionDone <= 0.001)
                return "estimating...";
            // Projects the total run length by scaling elapsed time by the fraction done. With 10
            // minutes elapsed at 0.25 done, total is 40 minutes, so 30 minutes remain and
            // formatElapsed prints "30m 00s".
            var total = TimeSpan.FromTicks((long)(elapsed.Ticks / fractionDone));
            var remaining = total - elapsed;
            return formatElapsed(remaining);
        }

        /// Compute differential learning rate for a parameter group.
        public static float computeDifferentialLR(
            int step,
            int totalSteps,
            Types.TrainingConfig config,
            Types.ParameterGroup group,
            FSharpOption<Types.DifferentialLRConfig> diffConfig)
        {
            // The schedule's rate for this step is computed first and then scaled by the group's
            // ratio, so warmup and decay apply to every group the same way.
            float baseLR = computeLearningRate(step, totalSteps, config);
            // An F# None option is null at runtime, so a null check is how the disabled case is
            // detected.
            if (diffConfig == null)
            {
                // Differential LR disabled — all groups get base LR
                return baseLR;
            }
            var d = diffConfig.Value;
            // Any tag other than the three transferred or embedding kinds, including NewLayer,
            // uses NewLayerRatio.
            float ratio = group.Tag switch
            {
                Types.ParameterGroup.Tags.Transferred => d.EmbeddingProjectionRatio,
                Types.ParameterGroup.Tags.TransferredNorm => d.NormRatio,
                Types.ParameterGroup.Tags.WechselInitialized => d.EmbeddingRatio,
                _ => d.NewLayerRatio,
            };
            // Example: a base rate of 0.001 with a ratio of 0.1 gives 0.0001 for that group.
            return baseLR * ratio;
        }

        /// Classify a parameter name into a ParameterGroup.
        /// Parameters in `transferredParams` set are classified as Transferred.
        /// Parameters starting with "tokenEmbedding" (WECHSEL-initialized) are classified as WechselInitialized.
        /// All other parameters are classified as NewLayer.
        public static FSharpMap<string, Types.ParameterGroup> classifyModelParameters(
            FSharpList<string> paramNames,
            FSharpSet<string> transferredParams)
        {
            // The result is an F# map keyed by parameter name. If a name appears twice in the
            // list, the later entry replaces the earlier one, although both entries get the same
            // group.
            return MapModule.OfSeq(paramNames.Select(name =>
            {
                Types.ParameterGroup group;
                // With an empty transferred set, every name is NewLayer. This includes names
                // starting with "tokenEmbedding", because the prefix check is only reached when
                // the set is non-empty.
                if (transferredParams.IsEmpty)
                    group = Types.ParameterGroup.NewLayer;
                else if (transferredParams.Contains(name))
                    group = name.Contains("norm", StringComparison.OrdinalIgnoreCase)
                        ? Types.ParameterGroup.TransferredNorm
                        : Types.ParameterGroup.Transferred;
                else if (name.StartsWith("tokenEmbedding"))
                    group = Types.ParameterGroup.WechselInitialized;
                else
                    group = Types.ParameterGroup.NewLayer;
                // Each name becomes a (name, group) tuple, which MapModule.OfSeq reads as a
                // key/value pair.
                return Tuple.Create(name, group);
            }));
        }

        // ═══════════════════════════════════════════════════════════════════════
        // Optimizer helpers
        // ═══════════════════════════════════════════════════════════════════════

        /// Create AdamW optimizer from model parameters.
        public static AdamW createOptimizer(Model.CyvivexModel model, Types.TrainingConfig config)
        {
            // Separate params into decay and no_decay groups
            var namedParams = ((torch.nn.Module)model).named_parameters(true).ToArray();

            // Any name containing "bias" or "norm", in any letter case, is kept out of the decay
            // list. The filter below is the exact complement, so every parameter lands in exactly
            // one of the two lists.
            var decayParams = namedParams
                .Where(entry =>
                    !entry.Item1.Contains("bias", StringComparison.OrdinalIgnoreCase)
                    && !entry.Item1.Contains("norm", StringComparison.OrdinalIgnoreCase))
                .Select(entry => entry.Item2)
                .ToArray();

            // Parameters whose names contain "bias" or "norm" go into this list and later get zero
            // weight decay.
            var noDecayParams = namedParams
                .Where(entry =>
                    entry.Item1.Contains("bias", StringComparison.OrdinalIgnoreCase)
                    || entry.Item1.Contains("norm", StringComparison.OrdinalIgnoreCase))
                .Select(entry => entry.Item2)
                .ToArray();

            // The decay group comes first and the no-decay group second.
            // createDifferentialOptimizer and buildGroupLabels rely on index 0 being the decay
            // group when no differential config is given.
            return torch.optim.AdamW(
                new[]
                {
                    new AdamW.ParamGroup(
                        decayParams,
                        new AdamW.Options
                        {
                            LearningRate = config.LearningRate,
                            weight_decay = config.WeightDecay,
                            beta1 = config.Beta1,
                            beta2 = config.Beta2
                        }),
                    new AdamW.ParamGroup(
                        noDecayParams,
                        new AdamW.Options
                        {
                            LearningRate = config.LearningRate,
                            weight_decay = 0.0,
                            beta1 = config.Beta1,
                            beta2 = config.Beta2
                        })
                },
                0.001);
        }

        /// Create AdamW optimizer with differential learning rates.
        /// Parameters are grouped by classification, each with its own LR multiplier.
        /// When diffConfig is None, all groups get the same base LR (backward compatible).
        public static Tuple<AdamW, Tuple<float, bool>[]> createDifferentialOptimizer(
            Model.CyvivexModel model,
            Types.TrainingConfig config,
            FSharpMap<string, Types.ParameterGroup> paramGroupMap,
            FSharpOption<Types.DifferentialLRConfig> diffConfig)
        {
            // Without a differential config this falls back to the plain two-group optimizer and
            // makes matching group info, so callers can handle both cases the same way.
            if (diffConfig == null)
            {
                // Backward compatible: two param groups, no weight decay on bias/norm
                var baseOptimizer = createOptimizer(model, config);
                // Every base group gets ratio 1.0. Only index 0, the decay group, is marked
                // decay-eligible, matching the order createOptimizer builds.
                var baseGroupInfo = baseOptimizer.ParamGroups
                    .Select((_, i) => Tuple.Create(1.0f, i == 0))
                    .ToArray();
                return Tuple.Create(baseOptimizer, baseGroupInfo);
            }

            // From here on, each distinct (group, decay-eligible) pair becomes its own AdamW param
            // group.
            var cfg = diffConfig.Value;
            // Names come from named_parameters with recursion on, so they are the dotted paths
            // that the group map must be keyed by.
            var namedParams = ((torch.nn.Module)model).named_parameters(true).ToArray();

            // Group parameters by (ParameterGroup, decayEligible)
            var grouped = namedParams.GroupBy(entry =>
            {
                string name = entry.Item1;
                // A name missing from the group map is treated as NewLayer rather than rejected.
                var found = paramGroupMap.TryFind(name);
                var group = found != null ? found.Value : Types.ParameterGroup.NewLayer;
                // This uses the same name test as createOptimizer, so bias and norm parameters
                // never get weight decay here either.
                bool isBiasOrNorm =
                    name.Contains("bias", StringComparison.OrdinalIgnoreCase)
                    || name.Contains("norm", StringComparison.OrdinalIgnoreCase);
                // The tuple key groups parameters by both classification and decay eligibility.
                // One classification can therefore yield two param groups, for example Transferred
                // with decay and Transferred without.
                return (group, !isBiasOrNorm);
            });

            // GroupBy emits groups in the order their first parameter appears, so param-group
            // order follows the model's parameter order, not a fixed list.
            var paramGroups = grouped
                .Select(entries =>
                {
                    var (group, decayEligible) = entries.Key;
                    var parms = entries.Select(entry => entry.Item2).ToArray();
                    if (parms.Length == 0)
                        return null;
                    // This uses the same ratio mapping as computeDifferentialLR, so a group's
                    // initial rate matches what that function would give at the schedule's full
                    // base rate.
                    float ratio = group.Tag switch
                    {
                        Types.ParameterGroup.Tags.Transferred => cfg.EmbeddingProjectionRatio,
                        Types.ParameterGroup.Tags.TransferredNorm => cfg.NormRatio,
                        Types.ParameterGroup.Tags.WechselInitialized => cfg.EmbeddingRatio,
                        _ => cfg.NewLayerRatio,
                    };
                    // The initial rate is the configured peak rate times the ratio.
                    // setDifferentialLearningRates overwrites it per step from the schedule.
                    double lr = (double)config.LearningRate * ratio;
                    // Only decay-eligible groups get the configured weight decay. The others get
                    // 0.
                    double weightDecay = decayEligible ? (double)config.WeightDecay : 0.0;
                    var grpOptions = new AdamW.Options
                    {
                        LearningRate = lr,
                        weight_decay = weightDecay,
                        beta1 = config.Beta1,
                        beta2 = config.Beta2
                    };
                    var pg = new AdamW.ParamGroup(parms, grpOptions);
                    // The ratio and decay flag are returned beside each param group, so the two
                    // arrays below stay aligned by index.
                    return Tuple.Create(pg, Tuple.Create(ratio, decayEligible));
                })
                .Where(entry => entry != null)
                .ToArray();

            // The arrays are split from the same sequence, so groupInfo[i] always describes the
            // optimizer's param group i.
            var pgParams = paramGroups.Select(entry => entry.Item1).ToArray();
            var groupInfo = paramGroups.Select(entry => entry.Item2).ToArray();
            var optimizer = torch.optim.AdamW(pgParams, 0.001);
            return Tuple.Create(optimizer, groupInfo);
        }

        /// Update learning rates for a differential optimizer based on current step.
        public static void setDifferentialLearningRates(
            OptimizerHelper optimizer,
            Tuple<float, bool>[] groupInfo,
            double baseLR)
        {
            var groups = optimizer.ParamGroups.ToArray();
            // Only indices present in both arrays are updated. Any optimizer groups beyond
            // groupInfo's length keep their current rate.
            int n = Math.Min(groups.Length, groupInfo.Length) - 1;
            for (int i = 0; i <= n; i++)
            {
                float ratio = groupInfo[i].Item1;
                // Example: a base rate of 3e-4 with ratio 0.1 sets that group to 3e-5. With the
                // non-differential optimizer every ratio is 1.0, so each group gets the base rate.
                groups[i].LearningRate = baseLR * ratio;
            }
        }

        /// Build string labels for each optimizer param group.
        /// Without diffConfig (single group): returns [ "decay", "no_decay" ]
        /// With diffConfig: returns labels like
        ///   [ "Transferred_decay", "Transferred_no_decay",
        ///     "TransferredNorm_decay", "TransferredNorm_no_decay",
        ///     "NewLayer_decay", "NewLayer_no_decay" ]
        public static string[] buildGroupLabels(
            OptimizerHelper optimizer,
            Tuple<float, bool>[] groupInfo,
            FSharpOption<Types.DifferentialLRConfig> diffConfig)
        {
            // Without a config, labels depend only on position, because createOptimizer puts the
            // decay group first.
            if (diffConfig == null)
            {
                return optimizer.ParamGroups
                    .Select((_, i) => i == 0 ? "decay" : "no_decay")
                    .ToArray();
            }
            var cfg = diffConfig.Value;
            // Labels are derived from each group's ratio and decay flag, in the same order as the
            // optimizer's groups.
            return groupInfo
                .Select((info, i) => groupLabel(cfg, info.Item1, info.Item2, i))
                .ToArray();
        }

        /// <summary>
        /// Recovers a label by comparing the ratio against the config's ratios with exact float
        /// equality. Checks run in the order Transferred, TransferredNorm, Embedding, NewLayer, and
        /// the first match wins. If NormRatio equals NewLayerRatio, a NewLayer group is therefore
        /// labelled "TransferredNorm...". A ratio matching none of the four falls back to
        /// "group_&lt;index&gt;".
        /// </summary>
        private static string groupLabel(Types.DifferentialLRConfig cfg, float ratio, bool isDecay, int index)
        {
            string decaySuffix = isDecay ? "_decay" : "_no_decay";
            if (ratio == cfg.EmbeddingProjectionRatio) return "Transferred" + decaySuffix;
            if (ratio == cfg.NormRatio) return "TransferredNorm" + decaySuffix;
            if (ratio == cfg.EmbeddingRatio) return "Embedding" + decaySuffix;
            if (ratio == cfg.NewLayerRatio) return "NewLayer" + decaySuffix;
            return $"group_{index}";
        }

        /// Read back the current learning rates from each optimizer param group.
        public static FSharpMap<string, float> getCurrentLRs(OptimizerHelper optimizer, string[] groupLabels)
        {
            // Groups are read in optimizer order and paired with labels by index. Any group past
            // the end of the label array gets "group_<index>".
            var entries = optimizer.ParamGroups
                .ToArray()
                .Select((pg, i) =>
                {
                    string label = i < groupLabels.Length ? groupLabels[i] : $"group_{i}";
                    return Tuple.Create(label, (float)pg.LearningRate);
                })
                .ToArray();
            // Building an F# map from an array keeps the last entry for a repeated key. If two
            // groups share a label, such as two groups with equal ratios, only the later group's
            // rate is reported.
            return MapModule.OfArray(entries);
        }

        /// Get MTP lambda for the current training progress.
        public static float getMtpLambda(Types.MtpConfig mtpConfig, long tokensProcessed, long totalTokens)
        {
            // Without a known token total, the decay point cannot be placed, so the full weight is
            // used for the whole run.
            if (totalTokens <= 0L)
                return mtpConfig.LossWeight;
            // The decay point is a fraction of total tokens. Example: 1,000,000 total tokens and a
            // fraction of 0.8 give 800,000.
            long warmupTokens = (long)Math.Round((double)totalTokens * (double)mtpConfig.DecayAfterTokens);
            // The switch is strict: at exactly 800,000 processed tokens the full weight still
            // applies, and from 800,001 the decay weight applies.
            if (tokensProcessed > warmupTokens)
                return mtpConfig.LossWeightDecay;
            return mtpConfig.LossWeight;
        }

        /// Compute MTP auxiliary loss from the hidden state of a forward pass.
        public static torch.Tensor computeMtpLoss(
            Model.CyvivexModel model,
            torch.Tensor inputIds,
            torch.Tensor targets,
            int vocabSize)
        {
            // The logits from this forward pass are not used, so they are disposed right away, and
            // only the hidden state goes on to the auxiliary loss.
            var forward = model.forwardWithHidden(inputIds);
            var logits = forward.Item1;
            var lastHidden = forward.Item2;
            logits.Dispose();
            long seqLen = targets.shape[1];
            // With fewer than two target positions there is nothing further ahead to predict. A
            // zero scalar that requires grad is returned so callers can still add it to a loss and
            // call backward.
            if (seqLen < 2L)
            {
                lastHidden.Dispose();
                return torch.tensor(0.0f, requires_grad: true);
            }
            // Passing the current grad mode keeps this call under whatever grad setting the caller
            // has, so it works in both training and evaluation.
            using (torch.enable_grad(torch.is_grad_enabled()))
            {
                return ModelParallelism.computeMultiTokenPredictionLoss(model, targets, vocabSize, lastHidden, null);
            }
        }

        /// Compute combined loss: standard LM loss + optional MTP auxiliary loss.
        /// MTP loss uses the hidden state from the main forward pass (no extra forward pass).
        public static torch.Tensor computeCombinedMtpLoss(
            Model.CyvivexModel model,
            torch.Tensor inputIds,
            torch.Tensor targets,
            int vocabSize,
            Types.MtpConfig mtpConfig,
            long tokensProcessed,
            long totalTokens)
        {
            // A single forward pass supplies both the logits for the main loss and the hidden
            // state for the auxiliary loss.
            var forward = model.forwardWithHidden(inputIds);
            var logits = forward.Item1;
            var lastHidden = forward.Item2;
            // The main loss must be computed before the logits are disposed on the next line.
            var mainLoss = computeLoss(logits, targets, vocabSize);
            logits.Dispose();
            long seqLen = targets.shape[1];
            // With fewer than two target positions only the main loss is returned, and the unused
            // hidden state is freed.
            if (seqLen < 2L)
            {
                lastHidden.Dispose();
                return mainLoss;
            }
            // The weight depends on progress through the token budget. See getMtpLambda for the
            // switch point.
            float lambda = getMtpLambda(mtpConfig, tokensProcessed, totalTokens);
            using (torch.enable_grad(torch.is_grad_enabled()))
            {
                var mtpLoss = ModelParallelism.computeMultiTokenPredictionLoss(model, targets, vocabSize, lastHidden, null);
                var weightedMtp = lambda * mtpLoss;
                var combined = mainLoss + weightedMtp;
                // The weighted sum is a new tensor, so the auxiliary loss tensor itself can be
                // disposed before returning.
                mtpLoss.Dispose();
                return combined;
            }
        }

        // ═══════════════════════════════════════════════════════════════════════
        // Mixed precision
        // ═══════════════════════════════════════════════════════════════════════

        /// Apply mixed precision mode to the model by casting parameters.
        /// Returns the effective mode (may differ from requested if BF16 is unsupported).
        public static Types.MixedPrecisionMode applyMixedPrecision(Model.CyvivexModel model, Types.MixedPrecisionMode mode)
        {
            // The requested mode is resolved first, so an automatic choice is turned into a
            // concrete mode before casting.
            var resolved = AutoConfig.resolveMixedPrecision(mode);
            switch (resolved.Tag)
            {
                case Types.MixedPrecisionMode.Tags.BFloat16:
                    // BFloat16 is only used when the runtime check passes. Otherwise the model is
                    // cast to Float16, and the returned mode tells the caller which one was
                    // applied.
                    if (supportsBFloat16Compute())
                    {
                        ((torch.nn.Module)model).to(torch.bfloat16);
                        return Types.MixedPrecisionMode.BFloat16;
                    }
                    // This warning goes to the console directly rather than through the class
                    // logger.
                    Console.WriteLine("[WRN] BFloat16 not supported by runtime — falling back to Float16");
                    ((torch.nn.Module)model).to(torch.float16);
                    return Types.MixedPrecisionMode.Float16;
                // Float16 is applied without a support check.
                case Types.MixedPrecisionMode.Tags.Float16:
                    ((torch.nn.Module)model).to(torch.float16);
                    return Types.MixedPrecisionMode.Float16;
                // Any other resolved mode leaves the parameters in their current dtype and reports
                // Off.
                default:
                    return Types.MixedPrecisionMode.Off;
            }
        }

        /// Validate the loss curve after training completes. Logs diagnostic warnings
        /// for common problems: no decrease, epoch-to-epoch increases, plateau, loss spikes,
        /// high final loss and overfitting.
        public static void analyzeTrainingLossCurve(
            float[] epochLosses,
            float[] stepLosses,
            float bestValLoss,
            FSharpValueOption<float> finalValLoss)
        {
            // Fewer than two epochs means nothing can be compared, so only an informational line
            // is logged and no analysis runs.
            if (epochLosses != null && (epochLosses.Length == 0 || epochLosses.Length == 1))
            {
                log.LogInformation("Post-training analysis: only {EpochCount} epoch(s) completed — loss curve analysis requires at least 2 epochs.", epochLosses.Length);
                return;
            }

            // ── 1. First vs last epoch loss ──
            float avgFirst = epochLosses[0];
            // The comparison is between single epoch values, not averages across several epochs.
            float avgLast = epochLosses[epochLosses.Length - 1];
            int epochCount = epochLosses.Length;
            int stepCount = stepLosses.Length;

            // Equal first and last losses also count as no decrease.
            if (avgLast >= avgFirst)
            {
                log.LogWarning(
                    "Post-training analysis: loss did NOT decrease (first epoch: {First:F4}, last epoch: {Last:F4}). " +
                    "Training may have failed. Suggestions: lower the learning rate, increase warmup ratio, " +
                    "or check for data quality issues.", avgFirst, avgLast);
            }
            else
            {
                // Example: a first loss of 4.0 and a last loss of 2.0 give a 50.0% reduction. A
                // non-positive first loss reports 0 to avoid dividing by zero or getting a
                // meaningless sign.
                float reduction = avgFirst > 0.0f ? (avgFirst - avgLast) / avgFirst * 100.0f : 0.0f;
                log.LogInformation(
                    "Post-training analysis: loss decreased from {First:F4} to {Last:F4} ({Reduction:F1}% reduction). " +
                    "The overall training trend looks healthy.", avgFirst, avgLast, reduction);

                // Trend check on the last 2 epochs
                int tailCount = Math.Max(0, epochCount - 2);
                // Skipping all but the last two epochs leaves two values whenever there are at
                // least two epochs. The length check below therefore passes for any input that
                // reaches here.
                float[] tail = epochLosses.Skip(tailCount).ToArray();
                if (tail.Length >= 2)
                {
                    float first = tail[0];
                    float last = tail[tail.Length - 1];
                    // Example: last two epochs of 2.0 then 1.9 give a delta of 0.05. That exceeds
                    // the 1% threshold, so the log reports 5.0%.
                    float tailDelta = first > 0.0f ? (first - last) / first : 0.0f;
                    if (tailDelta > 0.01f)
                    {
                        log.LogInformation(
                            "Post-training analysis: loss was still decreasing at end of training ({TailDelta:F1}% in last epochs). " +
                            "The model may benefit from additional training. Use addExtraEpoch to continue from the last checkpoint.", tailDelta * 100.0f);
                    }
                }
            }

            // ── 2. Epoch loss monotonic trend ──
            var increases = epochLosses
                .Zip(epochLosses.Skip(1), (prev, curr) => (prev, curr))
                .Select((pair, i) => (epoch: i + 2, pair.prev, pair.curr))
                .Where(entry => entry.curr > entry.prev)
                .ToArray();

            // Increases are found by pairing each epoch with the one after it. The reported epoch
            // number is 1-based for the later epoch, so a rise from the first to the second epoch
            // reads "epoch 2".
            if (increases.Length == 0)
            {
                log.LogInformation("Post-training analysis: loss decreased monotonically across all epochs.");
            }
            else
            {
                // All increases are joined into one log field rather than logged one per line.
                string details = string.Join("; ", increases.Select(entry => $"epoch {entry.epoch} ({entry.prev:F4} -> {entry.curr:F4})"));
                log.LogWarning(
                    "Post-training analysis: loss increased in {Count} epoch(s): [{EpochDetails}]. " +
                    "Suggestions: reduce learning rate, enable gradient clipping, or increase dataset size.",
                    increases.Length, details);
            }

            // ── 3. Plateau detection: last 30% of epochs ──
            int lookback = Math.Max(2, epochCount * 30 / 100);
            // The lookback is 30% of epochs, rounded down, with a floor of 2. For example, 10
            // epochs look at the last 3 and 5 epochs look at the last 2.
            float[] tailEpochLosses = epochLosses.Skip(epochCount - lookback).ToArray();
            float tailFirst = tailEpochLosses[0];
            float tailLast = tailEpochLosses[tailEpochLosses.Length - 1];
            // The change is measured between the window's end values only. Swings inside the
            // window do not count.
            float relativeChange = tailFirst > 0.0f ? Math.Abs(tailLast - tailFirst) / tailFirst : 0.0f;
            // A plateau needs a relative change under 1% and at least three epochs, so a two-epoch
            // run never reports one.
            if (relativeChange < 0.01f && epochCount >= 3)
            {
                log.LogInformation(
                    "Post-training analysis: loss has plateaued in the last {TailCount} epochs " +
                    "(relative change: {RelChange:F3}%). Training appears to have converged. " +
                    "Further epochs are unlikely to help without adjusting the learning rate or data.",
                    lookback, relativeChange * 100.0f);
            }

            // ── 4. Step-level spike detection ──
            if (stepCount >= 20)
            {
                // The window is 10% of steps with a minimum of 10. With 200 steps, each step from
                // index 20 on is compared with the mean of the 20 steps just before it.
                int windowSize = Math.Max(10, stepCount / 10);
                int spikeCount = 0;
                float worstRatio = 0.0f;
                int worstStep = 0;
                // Steps before the first full window are never checked, since they have no
                // complete history.
                for (int i = windowSize; i <= stepCount - 1; i++)
                {
                    float windowSum = 0.0f;
                    for (int j = i - windowSize; j <= i - 1; j++)
                        windowSum += stepLosses[j];
                    // The sum is divided by windowSize, which equals the number of steps summed.
                    float windowMean = windowSum / windowSize;
                    // A zero or negative window mean is skipped, so no ratio is formed from it.
                    if (windowMean > 0.0f)
                    {
                        // Only ratios above 3x count. worstStep is the index into stepLosses, not
                        // a global step number.
                        float ratio = stepLosses[i] / windowMean;
                        if (ratio > 3.0f)
                        {
                            spikeCount++;
                            if (ratio > worstRatio)
                            {
                                worstRatio = ratio;
                                worstStep = i;
                            }
                        }
                    }
                }

                // Spike results are logged only when there are at least 20 step losses.
                if (spikeCount > 0)
                {
                    log.LogWarning(
                        "Post-training analysis: detected {SpikeCount} loss spike(s) exceeding {Threshold}x the running mean " +
                        "(worst: {WorstRatio:F1}x at step ~{WorstStep}). " +
                        "Suggestions: lower the learning rate, enable gradient clipping (MaxGradNorm), " +
                        "or check for corrupt/outlier training samples.",
                        spikeCount, 3.0f, worstRatio, worstStep);
                }
                else
                {
                    log.LogInformation("Post-training analysis: no significant loss spikes detected across {StepCount} steps.", stepCount);
                }
            }

            // ── 5. Final epoch loss ──
            if (avgLast > 10.0f)
            {
                // This check uses a fixed absolute threshold of 10 on the last epoch's loss,
                // independent of the other checks.
                log.LogWarning(
                    "Post-training analysis: final epoch loss is high ({FinalLoss:F4}). " +
                    "The model may not have learned meaningful patterns. " +
                    "Suggestions: use addExtraEpoch to continue training from the last checkpoint, " +
                    "increase model capacity, or verify the training data.", avgLast);
            }

            // ── 6. Over/under-fitting signal from validation loss ──
            if (finalValLoss.IsSome && finalValLoss.Value > 0.0f && avgLast > 0.0f)
            {
                // Only a known, positive validation loss and a positive final training loss are
                // compared, which keeps the ratio below well defined.
                float valLoss = finalValLoss.Value;
                // Example: a validation loss of 2.8 against a training loss of 2.0 gives 1.4x,
                // above 1.3, so overfitting is reported. Ratios from 0.95 to 1.3 are treated as
                // close.
                float ratio = valLoss / avgLast;
                if (ratio > 1.3f)
                {
                    log.LogWarning(
                        "Post-training analysis: validation loss ({ValLoss:F4}) is significantly higher than " +
                        "training loss ({TrainLoss:F4}) (ratio: {Ratio:F2}x). This suggests overfitting. " +
                        "Suggestions: increase dropout, add more training data, use data augmentation, or reduce model capacity.",
                        valLoss, avgLast, ratio);
                }
                else if (ratio < 0.95f)
                {
                    log.LogInformation(
                        "Post-training analysis: validation loss ({ValLoss:F4}) is lower than training loss ({TrainLoss:F4}). " +
                        "This is unusual but can happen with dropout or data augmentation. No action needed.", valLoss, avgLast);
                }
                else
                {
                    // This log lists the training loss first and the validation loss second, the
                    // reverse of the two branches above.
                    log.LogInformation(
                        "Post-training analysis: training loss ({TrainLoss:F4}) and validation loss ({ValLoss:F4}) are close. " +
                        "No signs of significant overfitting.", avgLast, valLoss);
                }
            }

            // Best validation loss summary
            log.LogInformation(
                "Post-training summary: {Epochs} epochs, final loss {FinalLoss:F4}, best validation loss {BestValLoss:F4}, " +
                "{StepCount} total steps recorded.", epochCount, avgLast, bestValLoss, stepCount);
        }

        /// Offload state with nothing offloaded.
        public static OffloadState noOffload { get; } =
            new OffloadState(
                FSharpOption<Types.OffloadConfig>.None,
                FSharpOption<Dictionary<string, Tuple<torch.Tensor, torch.Tensor>>>.None,
                FSharpOption<OptimizerOffload.CpuAdamConfig>.None,
                FSharpOption<NvmePaging.ThreeTierMemoryManager>.None,
                FSharpOption<NvmePaging.NvmeSwapFile>.None);

        /// True when the configured layer offload strategy moves layers off the GPU.
        internal static bool hasLayerOffloading(OffloadState offload)
        {
            // A missing offload config means no layers are offloaded.
            if (offload.LayerOffload == null)
                return false;
            // Only layer-moving strategies count. AllGpu keeps everything on the GPU, and
            // OptimizerOffload moves optimizer state rather than layers.
            var strategy = offload.LayerOffload.Value.Strategy;
            return !strategy.Equals(Types.OffloadStrategy.AllGpu)
                && !strategy.Equals(Types.OffloadStrategy.OptimizerOffload);
        }

        // ═══════════════════════════════════════════════════════════════════════
        // Section 2: Single Training Step
        // ═══════════════════════════════════════════════════════════════════════

        /// Compute forward pass with mode selection (MTP, offloading, checkpointing, standard).
        /// Returns hidden state when MTP is enabled, for efficient auxiliary loss computation.
        internal static Tuple<torch.Tensor, FSharpOption<torch.Tensor>> computeForwardPass(
            Model.CyvivexModel model,
            Types.TrainingConfig config,
            torch.Device device,
            OffloadState offload,
            bool useLayerOffloading,
            Types.TrainingBatch batch,
            FSharpRef<bool> oomFallbackActive)
        {
            // When MTP is enabled, this branch is taken before any other. It runs the model's
            // plain forward-with-hidden call, so offloading and checkpointing are not applied on
            // that path.
            if (config.Mtp.IsSome)
            {
                // The hidden state is returned to the caller, so the MTP loss can reuse it without
                // a second forward pass.
                var forward = model.forwardWithHidden(batch.InputIds);
                return Tuple.Create(forward.Item1, FSharpOption<torch.Tensor>.Some(forward.Item2));
            }
            // The branches below are checked in a fixed order: layer offloading first, then
            // checkpointing, then the plain forward.
            torch.Tensor logits;
            // Callers must pass true only when LayerOffload is set, since this branch reads its
            // Value.
            if (useLayerOffloading)
                logits = GpuOffloading.forwardWithOffloadingForTraining(model, offload.LayerOffload.Value, device, batch.InputIds);
            else if (config.GradientCheckpointing || oomFallbackActive.Value)
                logits = GradientCheckpointing.forwardWithCheckpointing(model, FSharpValueOption<int>.ValueNone, batch.InputIds);
            else
                logits = model.forward(batch.InputIds);
            return Tuple.Create(logits, FSharpOption<torch.Tensor>.None);
        }

        // ═══════════════════════════════════════════════════════════════════════
        // Batch train loop
        // ═══════════════════════════════════════════════════════════════════════

        /// Train a single epoch over pre-built batches without callbacks or offloading.
        public static TrainingMetrics trainEpoch(
            Model.CyvivexModel model,
            AdamW optimizer,
            Types.TrainingBatch[] batches,
            Types.TrainingConfig config,
            torch.Device device,
            int vocabSize,
            int startStep,
            int totalSteps)
        {
            // Two no-op callbacks and the empty offload state are passed, so this runs the shared
            // epoch loop with nothing extra hooked in.
            return trainEpochWithCallbacks(model, optimizer, batches, config, device, vocabSize, startStep, totalSteps,
                new StepCallback((_, _, _, _) => { }), noOffload, new StepCallback((_, _, _, _) => { }));
        }

        /// Create a checkpoint callback that saves a checkpoint at the configured interval.
        /// Time-based saves also wait at least twice as long as the previous save took.
        public static StepCallbackFn createCheckpointCallback(
            string checkpointDir,
            Types.TrainInterval saveInterval,
            Types.ModelConfig modelConfig,
            string tokenizerHash,
            string runtimeVersion,
            int totalSteps,
            Types.TrainingConfig trainingConfig,
            string corpusHash,
            Types.MixedPrecisionMode effectivePrecision)
        {
            // These locals are captured by the lambda and persist across calls. The first
            // time-based save therefore waits a full interval from when the callback was created.
            var lastSaveTime = DateTimeOffset.UtcNow;
            var lastSaveDuration = TimeSpan.Zero;
            return new StepCallback((step, loss, model, optimizer) =>
            {
                // Save guard: time-based saves also wait at least twice the last save duration
                bool shouldSave;
                switch (saveInterval)
                {
                    case Types.TrainInterval.ByTime byTime:
                        // A time-based save needs both the configured interval and twice the last
                        // save's duration to have passed. Example: with a 1-minute interval and a
                        // 45-second last save, the next save waits at least 90 seconds.
                        var sinceLastSave = DateTimeOffset.UtcNow - lastSaveTime;
                        shouldSave = sinceLastSave >= byTime.t
                            && sinceLastSave >= TimeSpan.FromTicks(lastSaveDuration.Ticks * 2L);
                        break;
                    case Types.TrainInterval.ByStep byStep:
                        // Step-based saves happen on exact multiples of n. An n of zero or less
                        // never saves, which also avoids a modulo by zero.
                        shouldSave = byStep.n > 0 && step % byStep.n == 0;
                        break;
                    // Any other interval kind never triggers a save from this callback.
                    default:
                        shouldSave = false;
                        break;
                }
                if (shouldSave)
                {
                    var saveStopwatch = Stopwatch.StartNew();
                    // The metadata records the scheduled learning rate for this step rather than
                    // reading it from the optimizer. Epoch and token count are stored as zero, and
                    // no validation loss is included.
                    var metadata = new Types.CheckpointMetadata(
                        modelConfig, step, 0, computeLearningRate(step, totalSteps, trainingConfig),
                        loss, FSharpValueOption<float>.ValueNone, corpusHash, 0L, tokenizerHash, runtimeVersion,
                        DateTimeOffset.UtcNow, "0.1.0", Types.FineTuningStage.Pretrained,
                        null, FSharpList<Types.BenchmarkResult>.Empty, effectivePrecision);
                    Checkpoint.saveCheckpoint(checkpointDir, model, optimizer, metadata);
                    saveStopwatch.Stop();
                    // The time and duration are updated only after the save finishes, so the next
                    // guard counts from the end of this save.
                    lastSaveTime = DateTimeOffset.UtcNow;
                    lastSaveDuration = saveStopwatch.Elapsed;
                    // Only saves longer than 10 seconds are logged. The logged guard value is
                    // twice this save's duration.
                    if (saveStopwatch.Elapsed.TotalSeconds > 10.0)
                    {
                        log.LogInformation(
                            "Checkpoint save at step {Step} took {SaveDuration:F1}s (next save guard: {Guard:F1}s minimum gap)",
                            step,
                            saveStopwatch.Elapsed.TotalSeconds,
                            saveStopwatch.Elapsed.TotalSeconds * 2.0);
                    }
                }
            });
        }

        /// Split batches into a training part and an evaluation part taken from the end.
        /// At least one batch is held out when there is more than one batch.
        internal static Tuple<T[], T[]> splitEvalBatches<T>(float evalRatio, T[] batches)
        {
            // The eval count is the ratio's share rounded down, at least 1, and at most one less
            // than the batch count. Example: 10 batches at 0.1 give 1 eval batch. A single batch
            // gives 0, so everything trains. An empty array yields two empty arrays.
            int evalCount = Math.Min(batches.Length - 1, Math.Max(1, (int)(batches.Length * evalRatio)));
            int trainCount = batches.Length - evalCount;
            var trainPart = batches.Take(trainCount).ToArray();
            // The eval part is taken from the end, so batch order decides which batches are held
            // out.
            var evalPart = batches.Skip(trainCount).ToArray();
            return Tuple.Create(trainPart, evalPart);
        }

        /// Validate the parallelism config against the model and log the resolved strategy and backend.
        internal static void checkParallelismConfig(Types.ModelConfig modelConfig, FSharpValueOption<Types.ParallelismConfig> parallelism)
        {
            // Reading Value requires the caller to pass ValueSome.
            var parallelismConfig = parallelism.Value;
            var result = ModelParallelism.validateParallelismConfig(modelConfig, parallelismConfig);
            // A validation error stops training by throwing. InvalidConfig errors name the
            // offending field, and any other error is printed as is.
            if (result.IsError)
            {
                if (result.ErrorValue is Types.CyvivexError.InvalidConfig invalid)
                    throw new Exception("Training aborted: parallelism config validation error [" + invalid.field + "]: " + invalid.reason);
                throw new Exception($"Training aborted: parallelism config validation error: {result.ErrorValue}");
            }

            string strategyName;
            var strategy = parallelismConfig.Strategy;
            if (strategy is Types.ParallelismStrategy.TensorParallel tensorParallel)
                strategyName = $"TensorParallel (gpuCount={tensorParallel.gpuCount})";
            else if (strategy is Types.ParallelismStrategy.PipelineParallel pipelineParallel)
                strategyName = $"PipelineParallel (stages={pipelineParallel.stages})";
            else if (strategy is Types.ParallelismStrategy.Hybrid hybrid)
                strategyName = $"Hybrid (tensor={hybrid.tensor}, pipeline={hybrid.pipeline})";
            else if (strategy.IsAutoParallel)
                strategyName = "AutoParallel (unresolved)";
            else
                strategyName = "DataParallel";

            // Any backend that is neither Gloo nor AutoComm is logged as NCCL.
            var backend = parallelismConfig.Backend;
            string backendName =
                backend.IsGloo ? "Gloo"
                : backend.IsAutoComm ? "AutoComm (unresolved)"
                : "NCCL";

            log.LogInformation(
                "Parallelism config validated: strategy={Strategy}, backend={Backend}, microBatchCount={MicroBatchCount}",
                strategyName, backendName, parallelismConfig.MicroBatchCount);
        }

        // ═══════════════════════════════════════════════════════════════════════
        // Section 5: Runtime Version
        // ═══════════════════════════════════════════════════════════════════════

        /// Compute the runtime version string from the loaded TorchSharp assembly.
        public static string computeRuntimeVersion()
        {
            // The version comes from whichever assembly defines the tensor type at run time, not
            // from a fixed value.
            var version = typeof(torch.Tensor).Assembly.GetName().Version;
            if (version != null)
                return $"TorchSharp/{version}";
            return "TorchSharp/unknown";
        }

        // ═══════════════════════════════════════════════════════════════════════
        // Multimodal batches
        // ═══════════════════════════════════════════════════════════════════════

        private const long imageStartTokenId = 577L;
        private const long imageEndTokenId = 578L;

        /// Build a batch from image/text pairs. Each row holds an image-start token, the image
        /// placeholder tokens, an image-end token and the text; targets are the next text token.
        public static Types.MultimodalBatch createMultimodalBatch(Tuple<torch.Tensor, int[]>[] pairs, int numImageTokens, int padTokenId)
        {
            int batchSize = pairs.Length;
            // Each row begins with a fixed prefix: one start token, numImageTokens placeholders
            // and one end token. Example: 3 image tokens give a prefix of 5.
            int prefixLength = 1 + numImageTokens + 1;
            // The sequence length is the prefix plus the longest text, so shorter texts are padded
            // at the end. Max throws on an empty pairs array.
            int maxTextLength = pairs.Select(pair => pair.Item2.Length).Max();
            int seqLen = prefixLength + maxTextLength;

            // All positions start as padding. Targets all start at -100, and only positions with a
            // following text token are overwritten.
            long[] inputIds = Enumerable.Repeat((long)padTokenId, batchSize * seqLen).ToArray();
            long[] targets = Enumerable.Repeat(-100L, batchSize * seqLen).ToArray();
            // Only the placeholder positions are set to true in this mask.
            bool[] imageMask = new bool[batchSize * seqLen];

            for (int i = 0; i < batchSize; i++)
            {
                int[] textTokens = pairs[i].Item2;
                int rowStart = i * seqLen;
                inputIds[rowStart] = imageStartTokenId;
                for (int p = 1; p <= numImageTokens; p++)
                {
                    // Placeholder positions hold id 0. The mask, not the id, marks them as image
                    // positions.
                    inputIds[rowStart + p] = 0L;
                    imageMask[rowStart + p] = true;
                }
                inputIds[rowStart + 1 + numImageTokens] = imageEndTokenId;
                // Example: 3 image tokens and texts of 4 and 2 tokens give rows of 9. Row one
                // holds start, three zeros, end, then text at positions 5 to 8. Targets are set at
                // positions 5 to 7.
                for (int n = 0; n < textTokens.Length; n++)
                {
                    int pos = rowStart + prefixLength + n;
                    inputIds[pos] = textTokens[n];
                    // The last text token gets no target, because there is no next token to
                    // predict.
                    if (n < textTokens.Length - 1)
                        targets[pos] = textTokens[n + 1];
                }
            }

            // A leading size-1 dimension is removed so that stacking gives one image per row along
            // dimension 0. All images must then share the same shape.
            var images = torch.stack(
                pairs.Select(pair => pair.Item1.shape[0] == 1L ? pair.Item1.squeeze(0) : pair.Item1).ToArray(),
                0);

            return new Types.MultimodalBatch(
                torch.tensor(inputIds, torch.int64).reshape(batchSize, seqLen),
                torch.tensor(targets, torch.int64).reshape(batchSize, seqLen),
                FSharpOption<torch.Tensor>.Some(images),
                FSharpOption<torch.Tensor>.Some(torch.tensor(imageMask, torch.@bool).reshape(batchSize, seqLen)));
        }

        /// Build a batch from instruction samples. Each row holds the prompt tokens, the image
        /// block (start token, placeholders, end token) and the response; only response tokens get targets.
        public static Types.MultimodalBatch createInstructBatch(Types.InstructSample[] samples, int numImageTokens, int padTokenId)
        {
            int batchSize = samples.Length;
            // The image block is the same start, placeholders and end layout as in
            // createMultimodalBatch, placed after the prompt instead of at the row start.
            int imageBlockLength = 1 + numImageTokens + 1;
            // Rows are as long as the longest prompt plus image block plus response. Example: a
            // 2-token prompt, 2 image tokens and a 3-token response need 9 positions. Max throws
            // on an empty samples array.
            int seqLen = samples
                .Select(sample => sample.PromptTokens.Length + imageBlockLength + sample.ResponseTokens.Length)
                .Max();

            long[] inputIds = Enumerable.Repeat((long)padTokenId, batchSize * seqLen).ToArray();
            long[] targets = Enumerable.Repeat(-100L, batchSize * seqLen).ToArray();
            bool[] imageMask = new bool[batchSize * seqLen];

            for (int k = 0; k < batchSize; k++)
            {
                var sample = samples[k];
                int rowStart = k * seqLen;
                // pos advances through prompt, image block and response in that order, so the
                // response always follows directly after the image-end token.
                int pos = 0;
                // Prompt positions get no targets, so the prompt itself adds nothing to the loss
                // targets.
                foreach (var token in sample.PromptTokens)
                {
                    inputIds[rowStart + pos] = token;
                    pos++;
                }
                inputIds[rowStart + pos] = imageStartTokenId;
                pos++;
                for (int p = 1; p <= numImageTokens; p++)
                {
                    inputIds[rowStart + pos] = 0L;
                    imageMask[rowStart + pos] = true;
                    pos++;
                }
                inputIds[rowStart + pos] = imageEndTokenId;
                pos++;
                var response = sample.ResponseTokens;
                for (int n = 0; n < response.Length; n++)
                {
                    inputIds[rowStart + pos] = response[n];
                    // Only response positions get targets, each pointing at the next response
                    // token. The last response token is left at -100.
                    if (n < response.Length - 1)
                        targets[rowStart + pos] = response[n + 1];
                    pos++;
                }
            }

            // Images are stacked the same way as in createMultimodalBatch, so all sample images
            // must share a shape once any leading size-1 dimension is removed.
            var images = torch.stack(
                samples.Select(sample => sample.Image.shape[0] == 1L ? sample.Image.squeeze(0) : sample.Image).ToArray(),
                0);

            return new Types.MultimodalBatch(
                torch.tensor(inputIds, torch.int64).reshape(batchSize, seqLen),
                torch.tensor(targets, torch.int64).reshape(batchSize, seqLen),
                FSharpOption<torch.Tensor>.Some(images),
                FSharpOption<torch.Tensor>.Some(torch.tensor(imageMask, torch.@bool).reshape(batchSize, seqLen)));
        }

        // ═══════════════════════════════════════════════════════════════════════
        // Types
        // ═══════════════════════════════════════════════════════════════════════

        /// Settings for loading a tokenized training corpus.
        public sealed record DataLoaderConfig
        {
            public DataLoaderConfig(string corpusPath, int contextLength, int batchSize, int shuffleSeed, long corpusOffset)
            {
                CorpusPath = corpusPath;
                ContextLength = contextLength;
                BatchSize = batchSize;
                ShuffleSeed = shuffleSeed;
                CorpusOffset = corpusOffset;
            }

            public string CorpusPath { get; }
            public int ContextLength { get; }
            public int BatchSize { get; }
            public int ShuffleSeed { get; }
            public long CorpusOffset { get; }
        }

        /// Summary of a training epoch.
        public sealed record TrainingMetrics
        {
            public TrainingMetrics(float averageLoss, int stepsCompleted, float tokensPerSecond, float wallClockSeconds)
            {
                AverageLoss = averageLoss;
                StepsCompleted = stepsCompleted;
                TokensPerSecond = tokensPerSecond;
                WallClockSeconds = wallClockSeconds;
            }

            public float AverageLoss { get; }
            public int StepsCompleted { get; }
            public float TokensPerSecond { get; }
            public float WallClockSeconds { get; }
        }

        /// Offloading state for the training loop: layer offload config, CPU optimizer state and NVMe paging.
        public sealed class OffloadState
        {
            public OffloadState(
                FSharpOption<Types.OffloadConfig> layerOffload,
                FSharpOption<Dictionary<string, Tuple<torch.Tensor, torch.Tensor>>> cpuOptimizerState,
                FSharpOption<OptimizerOffload.CpuAdamConfig> cpuAdamConfig,
                FSharpOption<NvmePaging.ThreeTierMemoryManager> nvmeManager,
                FSharpOption<NvmePaging.NvmeSwapFile> nvmeSwapFile)
            {
                LayerOffload = layerOffload;
                CpuOptimizerState = cpuOptimizerState;
                CpuAdamConfig = cpuAdamConfig;
                NvmeManager = nvmeManager;
                NvmeSwapFile = nvmeSwapFile;
            }

            /// <summary>
            /// None means no layer offload config is set. hasLayerOffloading reads this field to
            /// decide whether the offloading forward path is used.
            /// </summary>
            public FSharpOption<Types.OffloadConfig> LayerOffload { get; }
            public FSharpOption<Dictionary<string, Tuple<torch.Tensor, torch.Tensor>>> CpuOptimizerState { get; }
            public FSharpOption<OptimizerOffload.CpuAdamConfig> CpuAdamConfig { get; }
            public FSharpOption<NvmePaging.ThreeTierMemoryManager> NvmeManager { get; }
            public FSharpOption<NvmePaging.NvmeSwapFile> NvmeSwapFile { get; }
        }

        /// Adapts an action to the curried step callback type used by the training loop.
        private sealed class StepCallback : OptimizedClosures.FSharpFunc<int, float, Model.CyvivexModel, OptimizerHelper, Unit>
        {
            /// <summary>
            /// The wrapped action runs on every invocation. A thrown exception propagates to the
            /// caller.
            /// </summary>
            private readonly Action<int, float, Model.CyvivexModel, OptimizerHelper> action;

            internal StepCallback(Action<int, float, Model.CyvivexModel, OptimizerHelper> action)
            {
                this.action = action;
            }

            /// <summary>
            /// Subclassing the optimized closure type lets F# callers pass all four arguments in
            /// one call instead of invoking a chain of curried functions.
            /// </summary>
            public override Unit Invoke(int step, float loss, Model.CyvivexModel model, OptimizerHelper optimizer)
            {
                action(step, loss, model, optimizer);
                // F#'s unit value is null at runtime, so returning null is the normal unit result.
                return null;
            }
        }

        // ═══════════════════════════════════════════════════════════════════════
        // CUDA OOM detection and memory budget logging
        // ═══════════════════════════════════════════════════════════════════════

        /// Detect CUDA out-of-memory errors by inspecting the exception message.
        internal static class CudaMemory
        {
            internal static bool isCudaOom(Exception ex)
            {
                // For an ExternalException only its own message is checked. Its inner exception is
                // not examined.
                if (ex is ExternalException ee)
                    return ee.Message.Contains("CUDA out of memory", StringComparison.OrdinalIgnoreCase);

                // Also check wrapped inner exception
                var inner = ex.InnerException;
                // For other exceptions, only one level of inner exception is checked, so an OOM
                // wrapped twice is not detected.
                if (inner != null && inner.Message != null)
                    return inner.Message.Contains("CUDA out of memory", StringComparison.OrdinalIgnoreCase);
                return false;
            }
        }
    }
}
