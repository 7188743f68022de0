using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;
using TensorMapResult = Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>, Cyvivex.Types.CyvivexError>;
using DonorEntry = System.Tuple<float, TorchSharp.torch.Tensor, Microsoft.FSharp.Core.FSharpOption<TorchSharp.torch.Tensor>>;

namespace Cyvivex
{
    public static partial class ModelMerge
    {
        private static TensorMap MapTensors(TensorMap map, Func<string, torch.Tensor, torch.Tensor> mapping) =>
            MapModule.OfSeq(map.Select(kv => Tuple.Create(kv.Key, mapping(kv.Key, kv.Value))));

        private static FSharpList<TResult> Map2<T1, T2, TResult>(FSharpList<T1> first, FSharpList<T2> second, Func<T1, T2, TResult> mapping)
        {
            // Zip would silently truncate the longer list, so the lengths must match.
            if (first.Length != second.Length)
                throw new ArgumentException("The lists had different lengths.");
            return ListModule.OfSeq(first.Zip(second, mapping));
        }

        /// Normalize a Fisher map: min-max scaled to [0, 1]; values at or above threshold saturate to 1.
        public static TensorMap normalizeFisher(TensorMap fisher, float threshold) =>
            MapTensors(fisher, (_, f) =>
            {
                var max_val = f.max().item<float>();
                var min_val = f.min().item<float>();
                var range = max_val - min_val;
                // A constant tensor has no range to scale by. It is treated as fully important
                // rather than divided by zero.
                if (range < 1e-12f)
                    return torch.ones_like(f);
                // Example: values 2, 4, 6 scale to 0, 0.5, 1; with threshold 0.4 they become 0, 1,
                // 1.
                var normalized = f.sub(min_val.ToScalar()).div(range.ToScalar());
                // 1.0 where Fisher >= threshold (high importance), the scaled value elsewhere.
                var mask = normalized.ge(threshold.ToScalar());
                var result = torch.where(mask, torch.ones_like(normalized), normalized);
                // where allocates a new tensor, so the scaled intermediate can be released.
                normalized.Dispose();
                return result;
            });

        /// Create an EWC protection mask for a parameter.
        /// High Fisher values → ew close to 0 (protected).
        /// Low Fisher values → ew close to 1 (free to merge).
        public static FSharpOption<torch.Tensor> createEwcMask(TensorMap fisherMap, float threshold, string paramName)
        {
            var found = MapModule.TryFind(paramName, fisherMap);
            // An F# None arrives here as null.
            if (found == null)
                return null;
            var f = found.Value;
            var fMax = f.max();
            // Values are scaled by the maximum only when it is positive; otherwise the raw values
            // go straight to the clamp.
            var f_norm = fMax.item<float>() > 0.0f ? f / fMax : f;
            var clipped = f_norm.clamp(0.0f.ToScalar(), threshold.ToScalar());
            // Example with threshold 0.5: a scaled Fisher of 0.25 gives 1 - 0.25/0.5 = 0.5, and
            // anything at or above 0.5 gives 0. Negative values clamp to 0 and give 1.
            return FSharpOption<torch.Tensor>.Some(torch.ones_like(f) - clipped.div(threshold.ToScalar()));
        }

        /// Compute delta = newWeights - oldWeights (per-parameter).
        public static TensorMapResult computeDelta(TensorMap newWeights, TensorMap oldWeights)
        {
            // Keys are compared in both directions so the error names every key that is present on
            // only one side.
            var missingInOld = newWeights.Select(kv => kv.Key).Where(k => !oldWeights.ContainsKey(k)).ToList();
            var extraInOld = oldWeights.Select(kv => kv.Key).Where(k => !newWeights.ContainsKey(k)).ToList();
            if (missingInOld.Count > 0 || extraInOld.Count > 0)
            {
                var parts = new List<string>();
                if (missingInOld.Count > 0) parts.Add($"missing in old: {string.Join(", ", missingInOld)}");
                if (extraInOld.Count > 0) parts.Add($"extra in old: {string.Join(", ", extraInOld)}");
                return TensorMapResult.NewError(Types.CyvivexError.NewMergeIncompatible($"Parameter sets don't match: {string.Join("; ", parts)}"));
            }
            foreach (var kv in newWeights)
            {
                var key = kv.Key;
                var newShape = kv.Value.shape;
                var oldShape = oldWeights[key].shape;
                // Shapes are checked before subtracting because tensor broadcasting could let some
                // mismatched shapes subtract without an error.
                if (!newShape.SequenceEqual(oldShape))
                    return TensorMapResult.NewError(Types.CyvivexError.NewMergeIncompatible(
                        $"shape mismatch for '{key}': new=[{string.Join(", ", newShape)}] vs old=[{string.Join(", ", oldShape)}]"));
            }
            return TensorMapResult.NewOk(MapTensors(newWeights, (key, newT) => newT - oldWeights[key]));
        }

        /// Apply trim: zero out delta values below the (1-trimRatio) quantile.
        /// Uses a deterministic approach: find the k-th largest absolute value,
        /// where k = (1 - trimRatio) * N, then mask out smaller values.
        public static torch.Tensor trimDelta(torch.Tensor delta, float trimRatio)
        {
            var flat = delta.abs().flatten();
            var n = flat.shape[0];
            // The (int) cast truncates, and at least one element is always kept, even with
            // trimRatio 1. Example: 10 elements with trimRatio 0.75 give 2.5, so 2 are kept.
            var numKeep = Math.Max(1, (int)(n * (1f - trimRatio)));
            // topk returns the k largest values and their indices.
            var (topVals, _) = flat.topk(numKeep);
            // The threshold is the smallest value among the top-k.
            var threshold = topVals[-1L];  // minimum of the kept top-k
            // Keep elements >= threshold, zero out the rest.
            var mask = delta.abs().ge(threshold);
            return delta * mask.to_type(delta.dtype);
        }

        /// Elect the majority sign across deltas: sum of sign(...) then take sign.
        /// Result: +1 if majority agree, -1 if majority disagree, 0 on ties.
        public static torch.Tensor electSign(FSharpList<torch.Tensor> deltas)
        {
            // Each element gets the sum of signs, e.g. +, +, - gives 1. Zero deltas add nothing.
            // Aggregate throws on an empty list.
            var sum = deltas.Select(d => d.sign()).Aggregate((x, y) => x + y);
            return sum.sign();
        }

        // ── TIES-Merging ──

        /// TIES-Merging for a single parameter tensor.
        /// 1. Trim: zero out small deltas (noise reduction)
        /// 2. Elect: majority sign across donors
        /// 3. Conflict-aware average: average only values agreeing with the elected sign
        public static torch.Tensor tiesMerge(FSharpList<torch.Tensor> deltas, float trimRatio)
        {
            if (deltas.IsEmpty) throw new Exception("tiesMerge requires at least one delta");
            var trimmed = ListModule.OfSeq(deltas.Select(d => trimDelta(d, trimRatio)));
            var majoritySign = electSign(trimmed);
            var aligned = trimmed.Select(d =>
            {
                // ge(0) keeps elements whose sign matches the elected one, and also elements where
                // either sign is zero. So on a tie, where the elected sign is 0, every donor's
                // value survives.
                var m = (d.sign() * majoritySign).ge(0.0f.ToScalar());
                return d * m.to_type(d.dtype);
            }).ToArray();
            // Stack and compute conflict-aware average: only include non-zero contributions.
            var stacked = torch.stack(aligned, 0L);
            // Counts the non-zero contributions at each element. clamp_min(1) makes positions
            // where every donor is zero come out as 0/1 = 0 instead of NaN. Example: aligned
            // values 0.4, 0 and 0.2 average to 0.6 / 2 = 0.3, not 0.6 / 3.
            var count = stacked.ne(0.0f.ToScalar()).to_type(torch.float32).sum(0L).clamp_min(1.0f);
            return stacked.sum(0L) / count;
        }

        // ── DARE Drop ──

        /// DARE: randomly drop each delta element with probability (dropRate).
        /// Surviving elements are scaled by 1/(1-dropRate) to maintain expected
        /// magnitude.  The mask is sampled with bernoulli, through the optional
        /// generator when one is given.
        public static torch.Tensor dareDrop(torch.Tensor delta, float dropRate, Random rng, FSharpOption<torch.Generator> generator)
        {
            var keepRate = 1.0f - dropRate;
            var probTensor = torch.full_like(delta, keepRate);
            // Without a generator, bernoulli draws from one seeded by rng.
            using var seeded = generator == null ? new torch.Generator(unchecked((ulong)rng.NextInt64()), delta.device) : null;
            var mask = torch.bernoulli(probTensor, generator != null ? generator.Value : seeded);
            // A drop rate of 1 leaves nothing to rescale, so zeros are returned instead of
            // dividing by zero. Example: dropRate 0.9 keeps about a tenth of the elements and
            // multiplies them by 10.
            if (keepRate > 0.0f)
            {
                var scale = 1.0f / keepRate;
                return (delta * mask).mul(scale.ToScalar());
            }
            return torch.zeros_like(delta);
        }

        // ── DARE-Ties ──

        /// DARE-Ties: apply DARE drop then TIES merge.
        public static torch.Tensor dareTiesMerge(FSharpList<torch.Tensor> deltas, float dropRate, float trimRatio, Random rng)
        {
            // The drop comes before the trim, so trimming ranks the rescaled survivors.
            var darDeltas = ListModule.OfSeq(deltas.Select(d => dareDrop(d, dropRate, rng, null)));
            return tiesMerge(darDeltas, trimRatio);
        }

        /// Apply DARE to every parameter of a delta map, using a Random seeded with seed.
        public static TensorMap applyDare(TensorMap delta, float dropRate, int seed)
        {
            var rng = new Random(seed);
            return MapModule.OfSeq(delta.Select((kv, i) => Tuple.Create(kv.Key, dareDrop(kv.Value, dropRate, rng, null))));
        }

        /// Apply DARE to a delta map, then TIES merge across multiple models.
        public static TensorMap applyDareTies(
            FSharpList<TensorMap> deltas,
            float dropRate,
            float trimRatio,
            int seed)
        {
            var darDeltas = ListModule.OfSeq(deltas.Select((d, i) => applyDare(d, dropRate, seed)));
            return applyTies(darDeltas, trimRatio);
        }

        // ── EWC protection for merge ──

        /// Add a cleaned delta to the base weights, EWC-masked where Fisher is available,
        /// scaled by weight.  Parameters without a delta are copied from base.
        public static TensorMap mergeWithProtection(
            TensorMap baseWeights,
            TensorMap cleanedDelta,
            TensorMap fisher,
            float lambda,
            float weight) =>
            MapTensors(baseWeights, (paramName, baseTensor) =>
            {
                var deltaTensor = MapModule.TryFind(paramName, cleanedDelta);
                // The base tensor is cloned so the merged map never shares a tensor with the base.
                if (deltaTensor == null)
                    return baseTensor.clone();
                var fisherTensor = MapModule.TryFind(paramName, fisher);
                if (fisherTensor == null)
                    return baseTensor + deltaTensor.Value.mul(weight.ToScalar());
                var protectedDelta = applyEwcMaskedDelta(deltaTensor.Value, fisherTensor.Value, lambda);
                var result = baseTensor + protectedDelta.mul(weight.ToScalar());
                protectedDelta.Dispose();
                return result;
            });

        // ── Full merge pipeline ──

        /// Merge single donor into base: delta cleaning + EWC protection.
        /// If fisher is None, use plain delta addition.
        public static TensorMapResult mergeSingleDonor(
            Types.MergePipelineConfig config,
            TensorMap donorNew,
            TensorMap donorOld,
            TensorMap baseWeights,
            FSharpOption<TensorMap> fisher)
        {
            var deltaResult = computeDelta(donorNew, donorOld);
            if (deltaResult.IsError)
                return TensorMapResult.NewError(deltaResult.ErrorValue);
            var delta = deltaResult.ResultValue;
            TensorMap cleaned;
            // Only delta cleaning is caught. Exceptions from mergeWithProtection below propagate
            // to the caller.
            try
            {
                switch (config.method.Tag)
                {
                    case Types.MergeMethod.Tags.TaskArithmetic:
                        cleaned = MapTensors(delta, (_, d) => d.mul(config.alpha.ToScalar()));
                        break;
                    case Types.MergeMethod.Tags.Ties:
                    {
                        var trimRatio = ((Types.MergeMethod.Ties)config.method).trimRatio;
                        var scaled = MapTensors(delta, (_, d) => d.mul(config.alpha.ToScalar()));
                        // With one donor, the elected sign is that donor's own sign, so only the
                        // trim changes values.
                        cleaned = applyTies(ListModule.Singleton(scaled), trimRatio);
                        break;
                    }
                    case Types.MergeMethod.Tags.DareTies:
                    {
                        var dareTies = (Types.MergeMethod.DareTies)config.method;
                        var scaled = MapTensors(delta, (_, d) => d.mul(config.alpha.ToScalar()));
                        cleaned = applyDareTies(ListModule.Singleton(scaled), dareTies.dropRate, dareTies.trimRatio, 42);
                        break;
                    }
                    case Types.MergeMethod.Tags.Dare:
                    {
                        var dropRate = ((Types.MergeMethod.Dare)config.method).dropRate;
                        cleaned = MapTensors(applyDare(delta, dropRate, 42), (_, d) => d.mul(config.alpha.ToScalar()));
                        break;
                    }
                    default:
                        cleaned = MapTensors(delta, (_, d) => d.mul(config.alpha.ToScalar()));
                        break;
                }
            }
            catch (Exception ex)
            {
                return TensorMapResult.NewError(Types.CyvivexError.NewMergeFailed($"Delta cleaning failed: {ex.Message}"));
            }
            // With no Fisher, the empty map sends every parameter down the plain addition path.
            var fisherMap = fisher != null ? fisher.Value : MapModule.Empty<string, torch.Tensor>();
            return TensorMapResult.NewOk(mergeWithProtection(baseWeights, cleaned, fisherMap, 1.0f, 1.0f));
        }

        // ── Model Soups (weighted average) ──

        /// Merge multiple weight vectors with a weighted average.
        public static torch.Tensor modelSoups(FSharpList<torch.Tensor> tensors, FSharpList<float> weights) =>
            Map2(tensors, weights, (t, w) => t.mul(w.ToScalar())).Aggregate((x, y) => x + y);

        // ── Greedy Model Soups ──

        /// Greedy Model Soups: Wortsman et al. (ICML 2022).
        /// Greedily select checkpoints that improve the average, without separate eval
        /// (uses cosine similarity between weight vectors as proxy for diversity).
        public static torch.Tensor greedyModelSoups(FSharpList<torch.Tensor> tensors, int maxSelect)
        {
            // Flatten for efficient cosine computation
            var flat = tensors.Select(t => t.flatten()).ToArray();

            // Start with index 0
            var selected = new List<int> { 0 };

            // Iteratively add the checkpoint that is most different from the current selection
            for (var round = 1; round <= maxSelect - 1; round++)
            {
                var bestIdx = -1;
                var bestScore = float.MaxValue;
                for (var candidateIdx = 0; candidateIdx < flat.Length; candidateIdx++)
                {
                    if (!selected.Contains(candidateIdx))
                    {
                        // Lowest similarity to any already-selected candidate — lower is better
                        var similarities = selected.Select(selIdx =>
                            torch.nn.functional.cosine_similarity(flat[candidateIdx].unsqueeze(0L), flat[selIdx].unsqueeze(0L), 1L, 1e-8).item<float>()).ToList();
                        var minSim = similarities.Min();
                        // The strict comparison keeps the lowest index on equal scores. Once every
                        // tensor is selected, bestIdx stays -1, so a maxSelect above the count
                        // returns all tensors.
                        if (minSim < bestScore)
                        {
                            bestScore = minSim;
                            bestIdx = candidateIdx;
                        }
                    }
                }
                if (bestIdx >= 0)
                    selected.Add(bestIdx);
            }

            // Average selected tensors
            var selectedTensors = ListModule.OfSeq(selected.Select(i => tensors[i]));
            // Selected tensors get equal weights, e.g. 1/3 each for three. A maxSelect of 1 or
            // less returns tensor 0 alone.
            var w = 1.0f / selectedTensors.Length;
            return modelSoups(selectedTensors, ListModule.Replicate(selectedTensors.Length, w));
        }

        // ── Karcher Mean (Riemannian) ──

        /// Karcher mean (Riemannian interpolation on spheres).
        /// For each donor, project paramter to unit sphere, compute Riemannian mean,
        /// and map back. Less disruptive than arithmetic averaging.
        /// Iterative: x = x + α * log_x(x_donor), with α = 1
        public static torch.Tensor karcherMean(FSharpList<torch.Tensor> tensors, FSharpList<float> weights, int maxIter, float tol)
        {
            // Map to unit sphere
            var units = ListModule.OfSeq(tensors.Select(t =>
            {
                var norm = t.norm(2.0f);
                // A zero tensor cannot be normalized and stays zero.
                return norm.item<float>() > 0.0f ? t / norm : t.clone();
            }));

            // Initial estimate: weighted average of unit vectors
            var mean = Map2(units, weights, (t, w) => t.mul(w.ToScalar())).Aggregate((x, y) => x + y);
            // Normalize initial estimate to unit norm (shouldn't be needed but safety)
            var initNorm = mean.norm(2.0f);
            if (initNorm.item<float>() > 0.0f) mean = mean / initNorm;

            // Iterate
            for (var iter = 0; iter < maxIter; iter++)
            {
                // Log map: compute tangent vector from mean to each unit vector
                var logs = Map2(units, weights, (t, w) =>
                {
                    // log_x(y) ≈ (y - x) - (xᵀ(y - x))x  (projection of y - x onto tangent space of x)
                    var diff = t - mean;
                    // (mean * diff).sum() is the dot product. Subtracting mean times it removes
                    // the component along mean, leaving a vector tangent to the sphere at mean.
                    return (diff - mean * (mean * diff).sum()).mul(w.ToScalar());
                });

                // Average tangent vectors
                var avgTangent = logs.Aggregate((x, y) => x + y);
                var step = avgTangent.mul(1.0f.ToScalar());
                // Exp map: move from mean along the tangent and project back to the sphere
                var expmap = mean + step;
                var newNorm = expmap.norm(2.0f);
                if (newNorm.item<float>() > 0.0f)
                    mean = expmap / newNorm;
                // Convergence check
                var delta = step.norm(2.0f).item<float>();
                // Convergence is judged on the step length before renormalization.
                if (delta < tol) break;  // early convergence
            }
            // Re-scale to average norm of original vectors (preserves magnitude statistics)
            var avgNorm = Map2(tensors, weights, (t, w) => t.norm(2.0f).item<float>() * w).Sum();
            return mean.mul(avgNorm.ToScalar());
        }

        // ── Full merge pipeline ──

        /// Run a single-parameter merge application for one parameter across multiple donors.
        internal static torch.Tensor applyParamMerge(
            Types.MergeConfig config,
            float ewcLambda,
            FSharpOption<TensorMap> normalizedFisher,
            Random rng,
            string paramName,
            torch.Tensor baseTensor,
            FSharpList<DonorEntry> applicableDonors)
        {
            // A donor's own old weights serve as its reference when present; otherwise its delta
            // is taken against the base.
            torch.Tensor OldOrBase(DonorEntry donor) => donor.Item3 != null ? donor.Item3.Value : baseTensor;

            FSharpList<torch.Tensor> WeightedDeltas() =>
                ListModule.OfSeq(applicableDonors.Select(d => (d.Item2 - OldOrBase(d)).mul(d.Item1.ToScalar())));

            FSharpList<torch.Tensor> BaseAndDonors() =>
                FSharpList<torch.Tensor>.Cons(baseTensor, ListModule.OfSeq(applicableDonors.Select(d => d.Item2)));

            // Base gets the weight left over by the donors; all weights are then normalized.
            FSharpList<float> NormalizedWeights()
            {
                // Example: donor weights 0.3 and 0.5 leave the base 0.2, and the weights already
                // sum to 1. Donor weights 0.6 and 0.8 leave the base 0 and normalize to about 0.43
                // and 0.57. The uniform fallback is reached only when the weights sum to zero or
                // less.
                var totalW = applicableDonors.Aggregate(0.0f, (acc, d) => acc + d.Item1);
                var ws = FSharpList<float>.Cons(Math.Max(0.0f, 1.0f - totalW), ListModule.OfSeq(applicableDonors.Select(d => d.Item1)));
                var s = ws.Sum();
                return s > 0.0f
                    ? ListModule.OfSeq(ws.Select(wv => wv / s))
                    : ListModule.Replicate(ws.Length, 1.0f / ws.Length);
            }

            torch.Tensor merged;
            var method = config.method;
            switch (method.Tag)
            {
                case Types.MergeMethod.Tags.TaskArithmetic:
                    // Aggregate throws when there are no donors.
                    merged = baseTensor + WeightedDeltas().Aggregate((x, y) => x + y);
                    break;
                case Types.MergeMethod.Tags.Ties:
                    merged = baseTensor + tiesMerge(WeightedDeltas(), ((Types.MergeMethod.Ties)method).trimRatio);
                    break;
                case Types.MergeMethod.Tags.DareTies:
                {
                    var dareTies = (Types.MergeMethod.DareTies)method;
                    merged = baseTensor + dareTiesMerge(WeightedDeltas(), dareTies.dropRate, dareTies.trimRatio, rng);
                    break;
                }
                case Types.MergeMethod.Tags.Dare:
                {
                    // Deltas stay unweighted here, and the donor weights are passed separately.
                    var weights = ListModule.OfSeq(applicableDonors.Select(d => d.Item1));
                    var deltas = ListModule.OfSeq(applicableDonors.Select(d => d.Item2 - OldOrBase(d)));
                    merged = baseTensor + dareLinearMerge(deltas, ((Types.MergeMethod.Dare)method).dropRate, weights, rng);
                    break;
                }
                case Types.MergeMethod.Tags.Karcher:
                    merged = karcherMean(BaseAndDonors(), NormalizedWeights(), 20, 1e-6f);
                    break;
                case Types.MergeMethod.Tags.ModelSoups:
                    merged = modelSoups(BaseAndDonors(), NormalizedWeights());
                    break;
                case Types.MergeMethod.Tags.ModelStock:
                    merged = modelStock(BaseAndDonors(), 3);
                    break;
                default:
                    // Weighted sum of donor deltas taken against the base.
                    merged = baseTensor + applicableDonors
                        .Select(d => (d.Item2 - baseTensor).mul(d.Item1.ToScalar()))
                        .Aggregate((x, y) => x + y);
                    break;
            }

            // Apply EWC protection if Fisher is available.
            if (normalizedFisher == null)
                return merged;
            // Fisher entries are looked up by parameter name. A parameter without one keeps its
            // unprotected merge.
            var fisherTensor = MapModule.TryFind(paramName, normalizedFisher.Value);
            if (fisherTensor == null)
                return merged;
            // EWC protection damps changes to important parameters
            var deltaToMask = merged - baseTensor;
            var protectedDelta = applyEwcMaskedDelta(deltaToMask, fisherTensor.Value, ewcLambda);
            var result = baseTensor + protectedDelta;
            deltaToMask.Dispose();
            protectedDelta.Dispose();
            return result;
        }

        /// Validate a merge configuration.
        public static FSharpResult<Unit, Types.CyvivexError> validateMergeConfig(Types.MergeConfig config)
        {
            // Either a file or a directory is accepted as a checkpoint path.
            if (!File.Exists(config.baseModel.path) && !Directory.Exists(config.baseModel.path))
                return FSharpResult<Unit, Types.CyvivexError>.NewError(Types.CyvivexError.NewCheckpointNotFound(config.baseModel.path));

            // Validate each donor's checkpoint path
            var donorError = config.donors.Select(d =>
            {
                // The model path is checked before the baseline. FirstOrDefault stops at the first
                // donor that yields an error.
                if (!File.Exists(d.model.path) && !Directory.Exists(d.model.path))
                    return Types.CyvivexError.NewCheckpointNotFound(d.model.path);
                if (d.baseline != null)
                {
                    var bp = d.baseline.Value.path;
                    if (!File.Exists(bp) && !Directory.Exists(bp))
                        return Types.CyvivexError.NewCheckpointNotFound(bp);
                }
                return null;
            }).FirstOrDefault(e => e != null);
            if (donorError != null)
                return FSharpResult<Unit, Types.CyvivexError>.NewError(donorError);

            // The Fisher path must be a file; a directory fails this check.
            if (config.Ewc != null && !File.Exists(config.Ewc.Value.fisherPath))
                return FSharpResult<Unit, Types.CyvivexError>.NewError(Types.CyvivexError.NewFisherMatrixNotFound(config.Ewc.Value.fisherPath));

            // Verify donor baseline references
            if (config.method.Tag == Types.MergeMethod.Tags.TaskArithmetic)
            {
                // Only TaskArithmetic requires every donor to have a baseline.
                var needsBaseline = config.donors.Any(d => d.baseline == null);
                if (needsBaseline)
                    return FSharpResult<Unit, Types.CyvivexError>.NewError(Types.CyvivexError.NewMergeValidationFailed("TaskArithmetic requires BaseLine for each donor (to compute delta)"));
                // F# Unit is represented as null in this interop.
                return FSharpResult<Unit, Types.CyvivexError>.NewOk(null);
            }
            return FSharpResult<Unit, Types.CyvivexError>.NewOk(null);
        }
    }
}
