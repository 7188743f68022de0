using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;

namespace Cyvivex
{
    public static partial class WeightTransfer
    {
        public abstract partial class LayerMappingStrategy
        {
            /// <summary>
            /// Drop the listed donor layers and renumber the rest densely (see buildLayerMapFn).
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class SkipTransfer : LayerMappingStrategy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpSet<int> _skip;

                [DebuggerNonUserCode]
                internal SkipTransfer(FSharpSet<int> _skip) : base()
                {
                    this._skip = _skip;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public FSharpSet<int> skip => _skip;
            }
        }

        // =========================================================================
        // KEY MAPS
        // =========================================================================

        /// Build the Gemma-3-to-Cyvivex donor key mapping for a model with the given layer count.
        ///
        /// Gemma 3 keeps separate q/k/v/o and gate/up/down projections like LLaMA; its
        /// pre-attention norm maps to norm1 and its pre-feed-forward norm to norm2. The LM head
        /// is tied to the embedding, so there is no lm_head entry.
        internal static FSharpMap<string, string> buildGemma3KeyMap(int numLayers)
        {
            var m = MapModule.Empty<string, string>();

            for (int n = 0; n < numLayers; n++)
            {
                m = m.Add($"model.layers.{n}.self_attn.q_proj.weight", $"block{n}.attn.wQ.weight");
                m = m.Add($"model.layers.{n}.self_attn.k_proj.weight", $"block{n}.attn.wK.weight");
                m = m.Add($"model.layers.{n}.self_attn.v_proj.weight", $"block{n}.attn.wV.weight");
                m = m.Add($"model.layers.{n}.self_attn.o_proj.weight", $"block{n}.attn.wO.weight");

                m = m.Add($"model.layers.{n}.mlp.gate_proj.weight", $"block{n}.ffn.swigluGate.weight");
                m = m.Add($"model.layers.{n}.mlp.up_proj.weight",   $"block{n}.ffn.swigluUp.weight");
                m = m.Add($"model.layers.{n}.mlp.down_proj.weight", $"block{n}.ffn.swigluDown.weight");

                m = m.Add($"model.layers.{n}.input_layernorm.weight",          $"block{n}.norm1.weight");
                m = m.Add($"model.layers.{n}.pre_feedforward_layernorm.weight", $"block{n}.norm2.weight");
            }

            m = m.Add("model.norm.weight", "finalNorm.weight");
            m = m.Add("model.embed_tokens.weight", "tokenEmbedding.weight");

            return m;
        }

        /// Build the DeepSeek V3 MoE-to-Cyvivex donor key mapping: per layer the norms and the
        /// selected routed experts (extractRoutedExpertKeys), plus the final norm, embedding
        /// and head. Layers beyond the smaller of the two counts are not mapped.
        internal static FSharpMap<string, string> buildDeepSeekV3MoEKeyMap(MoETransferConfig config, int donorLayers, int targetLayers)
        {
            var m = MapModule.Empty<string, string>();
            int layers = Math.Min(donorLayers, targetLayers);

            for (int n = 0; n < layers; n++)
            {
                m = m.Add($"model.layers.{n}.input_layernorm.weight",          $"block{n}.norm1.weight");
                m = m.Add($"model.layers.{n}.post_attention_layernorm.weight", $"block{n}.norm2.weight");

                var experts = config.SelectedExperts
                    .Where(eid => !IsInvalidDonorExpert(config.NumDonorExperts, eid))
                    .ToArray();
                foreach (var kv in extractRoutedExpertKeys(n, n, experts))
                    m = m.Add(kv.Key, kv.Value);
            }

            m = m.Add("model.norm.weight", "finalNorm.weight");
            m = m.Add("model.embed_tokens.weight", "tokenEmbedding.weight")
                 .Add("lm_head.weight", "lmHead.weight");

            return m;
        }

        /// Resolve a layer mapping strategy to a donor→target layer index function.
        ///
        /// StridedSampling spreads the target layers evenly over the donor's (first and last
        /// donor layers always kept); PrefixTransfer keeps the first targetLayers donor layers;
        /// SkipTransfer drops the listed layers (buildLayerMapFn).
        internal static FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError> computeLayerMapping(
            LayerMappingStrategy strategy,
            int donorLayers,
            int targetLayers)
        {
            if (strategy.IsSkipTransfer)
                return buildLayerMapFn(strategy, donorLayers, targetLayers, null);

            if (donorLayers <= 0 || targetLayers <= 0)
            {
                return FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewInvalidConfig("LayerMapping", $"Layer counts must be positive (donor {donorLayers}, target {targetLayers})"));
            }

            if (targetLayers > donorLayers)
            {
                return FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewInvalidConfig("LayerMapping", $"Target has {targetLayers} layers but donor only {donorLayers}"));
            }

            var table = new FSharpValueOption<int>[donorLayers];
            Array.Fill(table, FSharpValueOption<int>.ValueNone);

            if (strategy.IsPrefixTransfer)
            {
                for (int t = 0; t < targetLayers; t++)
                    table[t] = FSharpValueOption<int>.NewValueSome(t);
            }
            else
            {
                // Example: 32 donor layers onto 8 target layers take donor 0, 4, 9, 13, 18, 22, 27, 31.
                for (int t = 0; t < targetLayers; t++)
                {
                    int d = targetLayers == 1
                        ? 0
                        : (int)Math.Round((double)t * (donorLayers - 1) / (targetLayers - 1), MidpointRounding.AwayFromZero);
                    table[d] = FSharpValueOption<int>.NewValueSome(t);
                }
            }

            return FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError>.NewOk(
                FuncConvert.FromFunc<int, FSharpValueOption<int>>(
                    i => i >= 0 && i < donorLayers ? table[i] : FSharpValueOption<int>.ValueNone));
        }

        /// The donor layer index of a key ("model.layers.7.mlp..." → Some 7), None otherwise.
        internal static FSharpOption<int> getSectionIndex(string key)
        {
            var idx = GetLayerIndex(key);
            return idx.HasValue ? FSharpOption<int>.Some(idx.Value) : null;
        }

        // =========================================================================
        // DONOR LOADING HELPERS
        // =========================================================================

        /// Dispose every tensor of a map.
        internal static void disposeAllTensors(TensorMap tensors)
        {
            foreach (var kv in tensors)
                kv.Value.Dispose();
        }

        /// Load the requested keys of each shard file (shard name → keys) and move them to the device.
        /// Tensors of a shard that were not requested are disposed at once.
        internal static FSharpResult<TensorMap, Types.CyvivexError> loadRequestedShardTensors(
            string dirPath,
            torch.Device device,
            FSharpMap<string, FSharpList<string>> shardToKeys,
            Unit unitVar)
        {
            var result = MapModule.Empty<string, torch.Tensor>();

            foreach (var shard in shardToKeys)
            {
                var wanted = new HashSet<string>(shard.Value);
                var stateDict = Safetensors.LoadStateDict(Path.Combine(dirPath, shard.Key));

                foreach (var kvp in stateDict)
                {
                    if (wanted.Contains(kvp.Key))
                        result = result.Add(kvp.Key, moveToDevice(device, kvp.Value));
                    else
                        kvp.Value.Dispose();
                }
            }

            return FSharpResult<TensorMap, Types.CyvivexError>.NewOk(result);
        }

        /// Load donor weights from a file or a directory. A directory with
        /// model.safetensors.index.json is loaded shard by shard; otherwise every .safetensors
        /// file in it is loaded (a key repeated in a later file replaces the earlier one).
        internal static FSharpResult<TensorMap, Types.CyvivexError> loadDonorPath(string donorPath, torch.Device device, Unit unitVar)
        {
            try
            {
                if (File.Exists(donorPath))
                    return FSharpResult<TensorMap, Types.CyvivexError>.NewOk(loadSingleSafetensorsFile(donorPath, device));

                var indexPath = Path.Combine(donorPath, "model.safetensors.index.json");
                if (File.Exists(indexPath))
                {
                    var index = parseShardedIndex(File.ReadAllText(indexPath));
                    return loadShardedDonorWeights(donorPath, index, SetModule.Empty<string>(), device);
                }

                var files = Directory.GetFiles(donorPath, "*.safetensors").OrderBy(f => f, StringComparer.Ordinal).ToArray();
                if (files.Length == 0)
                {
                    return FSharpResult<TensorMap, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewDonorLoadFailed(donorPath, "No .safetensors files found"));
                }

                var result = MapModule.Empty<string, torch.Tensor>();
                foreach (var file in files)
                {
                    foreach (var kv in loadSingleSafetensorsFile(file, device))
                        result = result.Add(kv.Key, kv.Value);
                }

                return FSharpResult<TensorMap, Types.CyvivexError>.NewOk(result);
            }
            catch (Exception ex)
            {
                return FSharpResult<TensorMap, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewDonorLoadFailed(donorPath, ex.Message));
            }
        }

        /// Parse model.safetensors.index.json: { "metadata": {…}, "weight_map": { tensor: shard } }.
        /// Metadata values that are not strings are kept in their JSON text form.
        public static ShardedIndex parseShardedIndex(string json)
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            var metadata = MapModule.Empty<string, string>();
            if (root.TryGetProperty("metadata", out var meta) && meta.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in meta.EnumerateObject())
                    metadata = metadata.Add(p.Name, p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
            }

            var weightMap = MapModule.Empty<string, string>();
            if (root.TryGetProperty("weight_map", out var wm) && wm.ValueKind == JsonValueKind.Object)
            {
                foreach (var p in wm.EnumerateObject())
                    weightMap = weightMap.Add(p.Name, p.Value.GetString());
            }

            return new ShardedIndex(metadata, weightMap);
        }

        /// Value of each of the 256 FP8 E4M3 (fn) bit patterns: 1 sign, 4 exponent (bias 7),
        /// 3 mantissa bits; subnormals at exponent 0; S.1111.111 is NaN; no infinities.
        internal static float[] fp8E4M3Table { get; } = Enumerable.Range(0, 256).Select(b =>
        {
            int sign = (b >> 7) & 1;
            int exp = (b >> 3) & 0xF;
            int man = b & 0x7;
            float v;
            if (exp == 0xF && man == 0x7)
                v = float.NaN;
            else if (exp == 0)
                v = (float)(man / 8.0 * Math.Pow(2, -6));
            else
                v = (float)((1.0 + man / 8.0) * Math.Pow(2, exp - 7));
            return sign == 1 ? -v : v;
        }).ToArray();

        /// Dequantize block-wise FP8 weights (DeepSeek V3 style): a weight "X.weight" stored as
        /// raw FP8 bytes with a companion "X.weight_scale_inv" (one scale per 128×128 block)
        /// becomes a float32 tensor of value × scale. The scale tensors are dropped.
        /// A map without scale tensors is returned unchanged.
        internal static TensorMap autoDequantizeFp8(TensorMap weights)
        {
            const string scaleSuffix = "_scale_inv";
            const long blockSize = 128;

            if (!weights.Any(kv => kv.Key.EndsWith(scaleSuffix, StringComparison.Ordinal)))
                return weights;

            var result = MapModule.Empty<string, torch.Tensor>();
            var table = fp8E4M3Table;

            foreach (var kv in weights)
            {
                if (kv.Key.EndsWith(scaleSuffix, StringComparison.Ordinal))
                    continue;

                var scale = MapModule.TryFind(kv.Key + scaleSuffix, weights);
                var w = kv.Value;
                if (scale == null || w.dtype != torch.ScalarType.Byte || w.dim() != 2)
                {
                    result = result.Add(kv.Key, w);
                    continue;
                }

                using (torch.NewDisposeScope())
                {
                    var lut = torch.tensor(table, device: w.device);
                    var values = lut.index(new[] { torch.TensorIndex.Tensor(w.to(torch.ScalarType.Int64)) });
                    long rows = w.shape[0], cols = w.shape[1];
                    var s = scale.Value.to(torch.ScalarType.Float32)
                        .repeat_interleave(blockSize, 0).repeat_interleave(blockSize, 1)
                        .slice(0, 0, rows, 1).slice(1, 0, cols, 1);
                    result = result.Add(kv.Key, values.mul(s).contiguous().MoveToOuterDisposeScope());
                }
                w.Dispose();
            }

            foreach (var kv in weights)
            {
                if (kv.Key.EndsWith(scaleSuffix, StringComparison.Ordinal))
                    kv.Value.Dispose();
            }

            return result;
        }

        // =========================================================================
        // FASTTEXT / WECHSEL HELPERS
        // =========================================================================

        /// Parse a FastText .vec file: a header line "count dim", then "word v1 … vdim" per line.
        /// Lines of the wrong width are skipped; a repeated word keeps its first vector.
        internal static FSharpResult<FastTextModel, Types.CyvivexError> parseFastTextFile(string path, Unit unitVar)
        {
            try
            {
                using var reader = new StreamReader(path);
                var header = reader.ReadLine();
                var headerParts = (header ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (headerParts.Length < 2 || !int.TryParse(headerParts[1], out var dim) || dim <= 0)
                {
                    return FSharpResult<FastTextModel, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewFastTextLoadFailed(Path.GetFileName(path), "Invalid header: " + header));
                }

                var words = new List<string>();
                var values = new List<float>();
                var wordIndex = new Dictionary<string, int>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.TrimEnd().Split(' ');
                    if (parts.Length != dim + 1 || wordIndex.ContainsKey(parts[0]))
                        continue;

                    var vec = new float[dim];
                    bool ok = true;
                    for (int i = 0; i < dim && ok; i++)
                        ok = float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out vec[i]);
                    if (!ok)
                        continue;

                    wordIndex[parts[0]] = words.Count;
                    words.Add(parts[0]);
                    values.AddRange(vec);
                }

                if (words.Count == 0)
                {
                    return FSharpResult<FastTextModel, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewFastTextLoadFailed(Path.GetFileName(path), "No vectors found"));
                }

                var vectors = torch.tensor(values.ToArray(), new long[] { words.Count, dim });
                var normalized = torch.nn.functional.normalize(vectors, 2.0, 1L);
                return FSharpResult<FastTextModel, Types.CyvivexError>.NewOk(
                    new FastTextModel(words.ToArray(), vectors, normalized, dim, wordIndex));
            }
            catch (Exception ex)
            {
                return FSharpResult<FastTextModel, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewFastTextLoadFailed(Path.GetFileName(path), ex.Message));
            }
        }

        /// Orthogonal Procrustes: the rotation W minimizing ‖X W − Y‖ for the source (X) and
        /// target (Y) vectors of the dictionary pairs present in both vocabularies; W = U Vᵀ from
        /// the SVD of Xᵀ Y. Returns a dim×dim matrix mapping source vectors into target space.
        public static FSharpResult<torch.Tensor, Types.CyvivexError> computeProcrustesAlignment(
            FastTextModel sourceFT,
            FastTextModel targetFT,
            FSharpList<Tuple<string, string>> dictionary)
        {
            var pairs = dictionary
                .Select(p => TryMapWordPair(sourceFT, targetFT, p.Item1, p.Item2))
                .Where(p => p.HasValue)
                .Select(p => p.Value)
                .ToArray();

            if (pairs.Length == 0)
            {
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("No dictionary pair found in both vocabularies"));
            }

            if (sourceFT.Dim != targetFT.Dim)
            {
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed($"Dimension mismatch: source {sourceFT.Dim}, target {targetFT.Dim}"));
            }

            using (torch.NewDisposeScope())
            {
                var srcIdx = torch.tensor(pairs.Select(p => (long)p.SourceIndex).ToArray());
                var tgtIdx = torch.tensor(pairs.Select(p => (long)p.TargetIndex).ToArray());
                var x = sourceFT.NormalizedVectors.index_select(0, srcIdx);
                var y = targetFT.NormalizedVectors.index_select(0, tgtIdx);
                var (u, _, vh) = torch.linalg.svd(x.t().matmul(y), false);
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewOk(u.matmul(vh).MoveToOuterDisposeScope());
            }
        }
    }
}

namespace Cyvivex
{
    public static partial class WeightTransfer
    {
        /// Copy the mapped donor tensors into the model's parameters. Keys rejected by the
        /// layer filter are left out; a donor key with no donor tensor or no target parameter
        /// is counted as skipped; a tensor that cannot be adapted to its target shape is
        /// recorded as a shape mismatch under the Cyvivex parameter name. The progress callback
        /// gets (done, total, Cyvivex key). The donor tensors are disposed on every path.
        internal static FSharpResult<TransferStatistics, Types.CyvivexError> com(
            WeightTransferConfig config,
            Model.CyvivexModel model,
            FSharpOption<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>> progressCallback,
            TensorMap donorWeights,
            FSharpResult<FSharpMap<string, string>, Types.CyvivexError> keyMapResult,
            Unit unitVar)
        {
            try
            {
                var targets = new Dictionary<string, torch.Tensor>();
                foreach (var (name, parameter) in model.named_parameters())
                    targets[name] = parameter;

                var entries = keyMapResult.ResultValue
                    .Where(kv => passesFilter(config._filter, kv.Value))
                    .ToArray();

                int transferred = 0;
                int skipped = 0;
                var mismatches = new List<Types.CyvivexError>();

                using (torch.no_grad())
                {
                    for (int i = 0; i < entries.Length; i++)
                    {
                        var donorKey = entries[i].Key;
                        var cyvivexKey = entries[i].Value;

                        var donor = MapModule.TryFind(donorKey, donorWeights);
                        if (donor == null || !targets.TryGetValue(cyvivexKey, out var target))
                        {
                            skipped++;
                        }
                        else
                        {
                            var adapted = adaptDonorTensor(donor.Value, target.shape);
                            if (adapted.IsError)
                            {
                                mismatches.Add(adapted.ErrorValue is Types.CyvivexError.DonorShapeMismatch m
                                    ? Types.CyvivexError.NewDonorShapeMismatch(cyvivexKey, m.expectedShape, m.actualShape)
                                    : adapted.ErrorValue);
                            }
                            else
                            {
                                using var source = adapted.ResultValue;
                                using var converted = source.to(target.dtype, target.device);
                                target.copy_(converted);
                                transferred++;
                            }
                        }

                        if (progressCallback != null)
                            FSharpFunc<int, int>.InvokeFast(progressCallback.Value, i + 1, entries.Length, cyvivexKey);
                    }
                }

                return FSharpResult<TransferStatistics, Types.CyvivexError>.NewOk(
                    new TransferStatistics(transferred, skipped, ListModule.OfSeq(mismatches)));
            }
            finally
            {
                disposeAllTensors(donorWeights);
            }
        }

        /// Unsupervised Procrustes alignment. The seed dictionary is every word spelled the same
        /// in both vocabularies; each round fits a Procrustes rotation to the current dictionary,
        /// then rebuilds the dictionary from each seed source word's k nearest target words under
        /// the rotation (cosine). Stops after maxIterations rounds or when the rotation changes
        /// by less than tolerance (Frobenius norm).
        public static FSharpResult<torch.Tensor, Types.CyvivexError> computeUnsupervisedProcrustesAlignment(
            FastTextModel sourceFT,
            FastTextModel targetFT,
            int maxIterations,
            int k,
            float tolerance)
        {
            var seed = sourceFT.Words
                .Where(w => targetFT.WordIndex.ContainsKey(w))
                .Select(w => Tuple.Create(w, w))
                .ToList();

            if (seed.Count == 0)
            {
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("No shared words to seed unsupervised alignment"));
            }

            var current = computeProcrustesAlignment(sourceFT, targetFT, ListModule.OfSeq(seed));
            if (current.IsError)
                return current;

            var w = current.ResultValue;
            var seedIdx = torch.tensor(seed.Select(p => (long)sourceFT.WordIndex[p.Item1]).ToArray());
            try
            {
                for (int it = 0; it < maxIterations; it++)
                {
                    var dictionary = new List<Tuple<string, string>>();
                    using (torch.NewDisposeScope())
                    {
                        var mapped = sourceFT.NormalizedVectors.index_select(0, seedIdx).matmul(w);
                        var sims = mapped.matmul(targetFT.NormalizedVectors.t());
                        var top = sims.topk(Math.Max(1, k), 1).indexes.cpu();
                        var topArr = top.data<long>().ToArray();
                        int kk = (int)top.shape[1];
                        for (int i = 0; i < seed.Count; i++)
                            for (int j = 0; j < kk; j++)
                                dictionary.Add(Tuple.Create(seed[i].Item1, targetFT.Words[topArr[i * kk + j]]));
                    }

                    var next = computeProcrustesAlignment(sourceFT, targetFT, ListModule.OfSeq(dictionary));
                    if (next.IsError)
                        break;

                    var nw = next.ResultValue;
                    float change;
                    using (var diff = nw - w)
                    using (var norm = diff.norm())
                        change = norm.item<float>();
                    w.Dispose();
                    w = nw;
                    if (change < tolerance)
                        break;
                }
            }
            finally
            {
                seedIdx.Dispose();
            }

            return FSharpResult<torch.Tensor, Types.CyvivexError>.NewOk(w);
        }
    }
}
