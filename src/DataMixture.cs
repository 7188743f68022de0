using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

using static Cyvivex.Types;

namespace Cyvivex
{
    /// Multi-source data mixing: configurable weighting across diverse sources.
    /// Pure functions for weight calculation and batch mixing. Curriculum/static
    /// modes shape the pretraining distribution without hand-managed data prep.
    public static partial class DataMixture
    {
        /// Tokens loaded for a single data source.
        public sealed record SourceData(string Domain, int[] Tokens, long TokenCount);

        private static FSharpResult<T, CyvivexError> invalid<T>(string message) =>
            FSharpResult<T, CyvivexError>.NewError(CyvivexError.NewMixtureWeightsInvalid(message));

        /// Build a cumulative distribution function (CDF) from a list of weights.
        /// Returns a float32 array of cumulative sums. The last element is always 1.0.
        internal static float[] buildCdf(FSharpList<float> weights)
        {
            // Expects weights that already sum to 1. For [0.2, 0.3, 0.5] this yields [0.2, 0.5,
            // 1.0]. An empty list gives an empty array.
            var arr = new float[weights.Length];
            var acc = 0f;
            for (var i = 0; i < weights.Length; i++)
            {
                acc = acc + weights[i];
                arr[i] = acc;
            }
            // Ensure exact 1.0 at the end for floating-point safety
            if (arr.Length > 0) arr[arr.Length - 1] = 1f;
            return arr;
        }

        /// Sample a source index from a CDF using a uniform random value u in [0, 1).
        /// Uses binary search for O(log N) lookup.
        internal static int sampleFromCdf(float[] cdf, float u)
        {
            // Finds the first index whose cumulative value is at least u. For [0.2, 0.5, 1.0] and
            // u = 0.35, it returns 1. An empty array returns 0.
            var lo = 0;
            var hi = cdf.Length - 1;
            while (lo < hi)
            {
                var mid = lo + (hi - lo) / 2;
                if (cdf[mid] < u) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// Compute the transition weight for blending between stages.
        /// progress ranges from 0.0 to 1.0 representing position within transition window.
        /// Returns a value between 0.0 and 1.0 indicating how much of the new stage is active.
        public static float computeTransitionWeight(TransitionMode mode, float progress)
        {
            // HardSwitch flips to the next stage at the midpoint of the current stage.
            if (mode.IsHardSwitch) return progress < 0.5f ? 0f : 1f;
            if (mode.IsLinearBlend) return progress;
            // Any mode other than the two above is treated as SigmoidBlend. Its output is 0.5 at
            // mid-stage but never reaches 0 or 1 exactly. With steepness 10 it is about 0.0067 at
            // progress 0.
            var steepness = ((TransitionMode.SigmoidBlend)mode).steepness;
            var x = (progress - 0.5f) * steepness;
            return 1f / (1f + (float)Math.Exp(-x));
        }

        /// Compute weights for all sources based on a curriculum schedule and step.
        public static FSharpMap<string, float> getCurrentWeights(CurriculumSchedule schedule, long currentStep)
        {
            if (schedule.stages.IsEmpty) throw new ArgumentException("CurriculumSchedule must have at least one stage", "schedule");
            // Steps are compared as int against the stage bounds.
            var step = (int)currentStep;

            // Find active stage: first where s.stepStart <= step < s.stepEnd
            var stages = schedule.stages;
            var activeStage = stages.FirstOrDefault(s => step >= s.StartStep && step < s.EndStep);

            if (activeStage == null)
            {
                // No active stage — find last completed, or return last stage weights
                var lastCompleted = stages.Where(s => s.EndStep <= step).OrderByDescending(s => s.EndStep).FirstOrDefault();
                var last = stages.Last();
                return lastCompleted != null ? lastCompleted.SourceWeights : last.SourceWeights;
            }

            var current = activeStage;
            // Picks the first later stage in list order, so this relies on the stages being sorted
            // by start. A gap between stages does not stop the blend toward that stage.
            var next = stages.FirstOrDefault(s => s.StartStep >= current.EndStep);
            if (next == null) return current.SourceWeights;

            // Check transition window for blending
            var transitionSteps = current.EndStep - current.StartStep;
            if (transitionSteps <= 0) return current.SourceWeights;  // Zero-length stage

            // The transition window is the whole current stage. For a stage 0–1000 at step 250
            // under LinearBlend, the factor is 0.25, giving 0.75 of the current weights and 0.25
            // of the next.
            var progress = (float)(step - current.StartStep) / (float)transitionSteps;
            var blendFactor = computeTransitionWeight(schedule.transitionMode, progress);

            if (blendFactor <= 0f) return current.SourceWeights;
            // Past transition window — switch to next stage
            if (blendFactor >= 1f) return next.SourceWeights;

            // Blend between current and next
            var allKeys = new FSharpSet<string>(current.SourceWeights.Keys) + new FSharpSet<string>(next.SourceWeights.Keys);
            var blended = MapModule.Empty<string, float>();
            foreach (var key in allKeys)
            {
                var cw = current.SourceWeights.TryGetValue(key, out var c) ? c : 0f;
                var nw = next.SourceWeights.TryGetValue(key, out var n) ? n : 0f;
                blended = blended.Add(key, cw * (1f - blendFactor) + nw * blendFactor);
            }
            return blended;
        }

        /// Compute source weights for a curriculum timeline at a specific step.
        public static FSharpList<float> computeCurriculumWeights(CurriculumSchedule schedule, FSharpList<string> domains, int step)
        {
            var weights = getCurrentWeights(schedule, step);
            // Output follows the order of domains, and a domain absent from the stage weights gets
            // 0.
            return ListModule.OfSeq(domains.Select(d => weights.TryGetValue(d, out var w) ? w : 0f));
        }

        /// Return the index of the currently active stage based on the step.
        /// Returns ValueNone if no stage covers the given step.
        public static FSharpValueOption<int> getActiveStageIndex(CurriculumSchedule schedule, long currentStep)
        {
            var step = (int)currentStep;
            var index = 0;
            foreach (var s in schedule.stages)
            {
                // The index is the position in the stages list as stored.
                if (step >= s.StartStep && step < s.EndStep) return FSharpValueOption<int>.NewValueSome(index);
                index++;
            }
            return FSharpValueOption<int>.ValueNone;
        }

        // --- Token Loading, Batch Mixing, Weight Sampling ---

        /// Mix tokens from multiple sources according to weights.
        /// Returns None if there aren't enough tokens for a batch.
        internal static FSharpOption<TrainingBatch> createMixedBatch(SourceData[] sources, FSharpList<float> weights,
            int contextLength, int batchSize, Random rng, torch.Device device)
        {
            // Each weight is paired with sources[i] by position, so weights and sources must share
            // order and length.
            var cdf = buildCdf(normalizeWeights(ListModule.OfSeq(weights.Select((w, i) =>
                new DataSource("", sources[i].Domain, w, DataFormat.PlainText, FSharpValueOption<long>.ValueNone)))));
            var contexts = new int[batchSize * contextLength];
            var targets = new int[batchSize * contextLength];
            var added = 0;
            var attempts = 0;
            // Failed draws count toward this cap, so a mixture whose sampled sources are all too
            // short ends instead of looping.
            var maxAttempts = batchSize * 10;  // avoid infinite loop on empty sources

            while (added < batchSize && attempts < maxAttempts)
            {
                attempts = attempts + 1;
                var u = (float)rng.NextDouble();
                var idx = sampleFromCdf(cdf, u);
                var source = sources[idx];

                // A window needs contextLength + 1 tokens because each target is the next token
                // after its context. Draws that land on a shorter source use up an attempt and
                // fill nothing.
                if (source.Tokens.Length > contextLength)
                {
                    // maxStart keeps the shifted target in range: with 10 tokens and contextLength
                    // 4, maxStart is 5 and the last target read is index 5 + 4 = 9. rng.Next
                    // excludes its upper bound, hence maxStart + 1.
                    var maxStart = source.Tokens.Length - contextLength - 1;
                    var start = rng.Next(0, maxStart + 1);
                    var offset = added * contextLength;
                    for (var j = 0; j < contextLength; j++)
                    {
                        contexts[offset + j] = source.Tokens[start + j];
                        targets[offset + j] = source.Tokens[start + j + 1];
                    }
                    added = added + 1;
                }
            }

            // A batch is never partial. If the attempt cap runs out before every row is filled,
            // the whole batch is dropped.
            if (added < batchSize) return FSharpOption<TrainingBatch>.None;

            var contextTensor = torch.tensor(contexts, torch.int64, device).reshape(batchSize, contextLength);
            var targetTensor = torch.tensor(targets, torch.int64, device).reshape(batchSize, contextLength);
            return FSharpOption<TrainingBatch>.Some(new TrainingBatch(contextTensor, targetTensor));
        }

        /// Total available tokens after loading all sources.
        public static FSharpResult<long, CyvivexError> totalAvailableTokens(Types.DataMixture mix)
        {
            // Every source is loaded before errors are checked. The first error in source order is
            // returned, and the total is summed only when all loads succeeded.
            var loadResults = mix.Sources.Select(s => loadSourceTokens(s)).ToList();
            var loadErrors = loadResults.Where(r => r.IsError).Select(r => r.ErrorValue).ToList();
            if (loadErrors.Count > 0) return FSharpResult<long, CyvivexError>.NewError(loadErrors[0]);
            return FSharpResult<long, CyvivexError>.NewOk(loadResults.Where(r => r.IsOk).Sum(r => r.ResultValue.TokenCount));
        }

        // --- Batch Generator ---

        /// Create a static weight sampler that always returns the same distribution.
        /// Pre-computes normalized weights and CDF once at creation time.
        public static FSharpFunc<Unit, DataSource> createStaticSampler(Types.DataMixture mixture, int seed)
        {
            var weights = normalizeWeights(mixture.Sources);
            var cdf = buildCdf(weights);
            var sources = mixture.Sources.ToArray();
            // The closure captures this Random, so a given seed reproduces the same sequence of
            // picks across calls.
            var rng = new Random(seed);
            // Return a closure that samples from the fixed weighted distribution
            return FuncConvert.FromFunc<Unit, DataSource>(_ =>
            {
                var u = (float)rng.NextDouble();
                return sources[sampleFromCdf(cdf, u)];
            });
        }

        /// Create a curriculum weight sampler that recomputes weights per step.
        /// Uses the curriculum schedule for weight interpolation.
        public static FSharpFunc<long, DataSource> createCurriculumSampler(Types.DataMixture mixture, int seed)
        {
            var sources = mixture.Sources.ToArray();
            // Only the Curriculum strategy is accepted; any other strategy throws instead of
            // returning an error.
            var schedule = mixture.Strategy is MixStrategy.Curriculum curriculum
                ? curriculum.schedule
                : throw new Exception("createCurriculumSampler requires Curriculum strategy");
            var rng = new Random(seed);
            // Return a closure that takes the current step
            return FuncConvert.FromFunc<long, DataSource>(currentStep =>
            {
                // The weights and CDF are rebuilt on every call, because the mixture changes with
                // the step.
                var weights = getCurrentWeights(schedule, currentStep);
                // Override source weights for curriculum sampling
                var curriculumSources = ListModule.OfSeq(sources.Select(s =>
                    new DataSource(
                        s.Path,
                        s.Domain,
                        weights.TryGetValue(s.Domain, out var w) ? w : 0f,
                        s.Format,
                        s.TokenBudget)));
                var curriculumWeights = normalizeWeights(curriculumSources);
                var cdf = buildCdf(curriculumWeights);
                var u = (float)rng.NextDouble();
                return sources[sampleFromCdf(cdf, u)];
            });
        }

        /// Yield training batches from the loaded sources, one attempt per batch index.
        /// Each batch is drawn from sources proportional to their weights.
        internal static IEnumerable<TrainingBatch> generateBatches(Types.DataMixture mix, int contextLength, int batchSize,
            int numBatches, torch.Device device, SourceData[] sources, FSharpList<string> domains, Random rng)
        {
            // Compute weights per step based on schedule
            for (var i = 0; i < numBatches; i++)
            {
                FSharpList<float> weights;
                if (mix.Strategy is MixStrategy.Curriculum curriculum)
                {
                    // The curriculum position here is the batch index i, counted from 0 for this
                    // call.
                    var raw = computeCurriculumWeights(curriculum.schedule, domains, i);
                    var total = raw.Sum();
                    // If every domain has zero weight, sampling falls back to uniform across all
                    // domains.
                    if (total <= 0f)
                        weights = ListModule.Replicate(raw.Length, 1f / raw.Length);
                    else
                        weights = ListModule.OfSeq(raw.Select(w => w / total));
                }
                else
                {
                    // A static mixture gives the same weights each iteration.
                    weights = normalizeWeights(mix.Sources);
                }

                var batch = createMixedBatch(sources, weights, contextLength, batchSize, rng, device);
                // FSharpOption None is null, so batches that could not be filled are skipped.
                // Fewer than numBatches may be yielded.
                if (batch != null) yield return batch.Value;
            }
        }

        // --- Config Parsing ---

        /// Parse a TransitionMode from a JSON element that may be either a string or an object.
        private static FSharpResult<TransitionMode, CyvivexError> parseTransitionMode(JsonElement elem)
        {
            switch (elem.ValueKind)
            {
                case JsonValueKind.Object:
                    // The object form must be {"SigmoidBlend": number}. GetSingle throws if the
                    // value is not a number.
                    if (elem.TryGetProperty("SigmoidBlend", out var prop))
                    {
                        var steepness = prop.GetSingle();
                        if (steepness <= 0f)
                            return invalid<TransitionMode>($"SigmoidBlend steepness must be positive (got {steepness})");
                        return FSharpResult<TransitionMode, CyvivexError>.NewOk(TransitionMode.NewSigmoidBlend(steepness));
                    }
                    return invalid<TransitionMode>("Transition mode object must have 'SigmoidBlend' property");
                case JsonValueKind.String:
                    var s = elem.GetString();
                    // Mode names are matched case-sensitively.
                    switch (s)
                    {
                        case "HardSwitch": return FSharpResult<TransitionMode, CyvivexError>.NewOk(TransitionMode.HardSwitch);
                        case "LinearBlend": return FSharpResult<TransitionMode, CyvivexError>.NewOk(TransitionMode.LinearBlend);
                        default: return invalid<TransitionMode>("Unknown transition mode: '" + s + "'");
                    }
                default:
                    return invalid<TransitionMode>("transitionMode must be string or object");
            }
        }

        /// Complete a CurriculumSchedule from its sorted stages and the element's transition mode.
        internal static FSharpResult<CurriculumSchedule, CyvivexError> finishCurriculumSchedule(JsonElement elem, FSharpList<CurriculumStage> sorted)
        {
            // Parse transition mode
            var transitionModeProp = elem.GetProperty("transitionMode");
            // transitionMode is required. GetProperty throws when it is absent rather than
            // producing an error result.
            var mode = parseTransitionMode(transitionModeProp);
            if (mode.IsError) return FSharpResult<CurriculumSchedule, CyvivexError>.NewError(mode.ErrorValue);
            return FSharpResult<CurriculumSchedule, CyvivexError>.NewOk(new CurriculumSchedule(sorted, mode.ResultValue));
        }

        /// Parse a full DataMixture from a parsed JSON element.
        private static FSharpResult<Types.DataMixture, CyvivexError> parseDataMixture(JsonElement root, FSharpList<DataSource> sources)
        {
            // Parse strategy
            var strategyProp = root.GetProperty("strategy");
            // strategy and seed are required and throw if missing. Strategy names are
            // case-sensitive.
            var strategyName = strategyProp.GetString();
            FSharpResult<MixStrategy, CyvivexError> strategyResult;
            switch (strategyName)
            {
                case "Static":
                    strategyResult = FSharpResult<MixStrategy, CyvivexError>.NewOk(MixStrategy.Static);
                    break;
                case "Curriculum":
                    if (root.TryGetProperty("curriculum", out var curriculumProp))
                    {
                        var schedule = parseCurriculumSchedule(curriculumProp);
                        strategyResult = schedule.IsError
                            ? FSharpResult<MixStrategy, CyvivexError>.NewError(schedule.ErrorValue)
                            : FSharpResult<MixStrategy, CyvivexError>.NewOk(MixStrategy.NewCurriculum(schedule.ResultValue));
                    }
                    else
                    {
                        strategyResult = invalid<MixStrategy>("Curriculum strategy requires a 'curriculum' section");
                    }
                    break;
                default:
                    strategyResult = invalid<MixStrategy>("Unsupported strategy: '" + strategyName + "'");
                    break;
            }

            if (strategyResult.IsError) return FSharpResult<Types.DataMixture, CyvivexError>.NewError(strategyResult.ErrorValue);
            var strategy = strategyResult.ResultValue;

            // Parse optional fields
            var totalTokenBudget =
                root.TryGetProperty("totalTokenBudget", out var prop) && prop.ValueKind != JsonValueKind.Null
                    ? FSharpValueOption<long>.NewValueSome(prop.GetInt64())
                    : FSharpValueOption<long>.ValueNone;

            var seedProp = root.GetProperty("seed");
            return FSharpResult<Types.DataMixture, CyvivexError>.NewOk(
                new Types.DataMixture(sources, strategy, totalTokenBudget, seedProp.GetInt32()));
        }

        /// Parse a data mixture definition from a JSON config file.
        /// Top-level parser -- handles strategy dispatch, schedule parsing, transition modes.
        /// Returns a fully validated DataMixture.
        public static FSharpResult<Types.DataMixture, CyvivexError> parseMixConfig(string configPath)
        {
            // Read the file
            if (!System.IO.File.Exists(configPath))
                return invalid<Types.DataMixture>("Config file not found: " + configPath);
            return readMixConfig(configPath);
        }

        /// Parse a DataFormat from a JSON element that may be either a string or an object.
        /// Handles String variant: "Epub", "Markdown", "PlainText", "Jsonl", "TokenizedBin", "Parquet"
        /// Handles Code variant: {"Code": "MyFormat"}
        internal static FSharpResult<DataFormat, string> parseDataFormat(JsonElement elem)
        {
            switch (elem.ValueKind)
            {
                case JsonValueKind.Object:
                    // Object format must be {"Code": "..."}
                    if (elem.TryGetProperty("Code", out var codeProp) && codeProp.ValueKind == JsonValueKind.String)
                        return FSharpResult<DataFormat, string>.NewOk(DataFormat.NewCode(codeProp.GetString()));
                    return FSharpResult<DataFormat, string>.NewError("Object format must have a 'Code' property with a string value");
                case JsonValueKind.String:
                    var s = elem.GetString();
                    // Format names are matched case-sensitively. This parser reports a plain
                    // string error, not a CyvivexError.
                    switch (s)
                    {
                        case "Epub": return FSharpResult<DataFormat, string>.NewOk(DataFormat.Epub);
                        case "Markdown": return FSharpResult<DataFormat, string>.NewOk(DataFormat.Markdown);
                        case "PlainText": return FSharpResult<DataFormat, string>.NewOk(DataFormat.PlainText);
                        case "Jsonl": return FSharpResult<DataFormat, string>.NewOk(DataFormat.Jsonl);
                        case "TokenizedBin": return FSharpResult<DataFormat, string>.NewOk(DataFormat.TokenizedBin);
                        case "Parquet": return FSharpResult<DataFormat, string>.NewOk(DataFormat.Parquet);
                        default: return FSharpResult<DataFormat, string>.NewError("Unknown format: '" + s + "'");
                    }
                default:
                    return FSharpResult<DataFormat, string>.NewError($"Format must be a string or object, got {elem.ValueKind}");
            }
        }

        /// Validates a parsed data mixture.
        /// Checks: domains are unique; for curriculum mixtures, stages exist, don't overlap
        /// and each stage's weights sum to ~1.0.
        internal static FSharpResult<Unit, CyvivexError> validateMixture(Types.DataMixture mix)
        {
            // Check unique domains
            var domains = mix.Sources.Select(s => s.Domain).ToList();
            var uniqueDomains = domains.Distinct().ToList();
            // Domains act as keys into the stage weight maps, so duplicate domains are rejected.
            if (uniqueDomains.Count != domains.Count)
                return invalid<Unit>("Duplicate domain labels found");

            // Check Curriculum stages if present
            if (mix.Strategy is MixStrategy.Curriculum curriculum)
            {
                var schedule = curriculum.schedule;
                if (schedule.stages.IsEmpty)
                    return invalid<Unit>("Curriculum schedule has no stages");

                var sortedStages = schedule.stages.OrderBy(s => s.StartStep).ToList();
                // Check adjacent stages don't overlap
                var overlaps = sortedStages.Zip(sortedStages.Skip(1), (a, b) => a.EndStep > b.StartStep).Any(o => o);
                if (overlaps)
                    return invalid<Unit>("Curriculum stages must not overlap");

                // Check each stage's weights sum to ~1.0 (with some tolerance)
                var invalidStage = schedule.stages.FirstOrDefault(s =>
                {
                    var total = s.SourceWeights.Values.Sum();
                    // With the 0.05 tolerance, a stage summing to 0.96 passes, so the weights are
                    // not exactly normalized here.
                    return Math.Abs(total - 1f) > 0.05f;
                });
                if (invalidStage != null)
                {
                    var total = invalidStage.SourceWeights.Values.Sum();
                    return invalid<Unit>($"Stage weights must sum to ~1.0 (got {total:F4})");
                }
                return FSharpResult<Unit, CyvivexError>.NewOk((Unit)null);
            }
            return FSharpResult<Unit, CyvivexError>.NewOk((Unit)null);
        }
    }
}
