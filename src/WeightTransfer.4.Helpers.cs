using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorchSharp;

namespace Cyvivex
{
    public static partial class WeightTransfer
    {
        /// <summary>
        /// Classification of parameters into learning rate groups.
        /// </summary>
        public sealed partial class LRGroup : IEquatable<LRGroup>, IStructuralEquatable
        {
            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is LRGroup other && Equals(other, comp);

            /// <summary>
            /// Identity rests on _tag alone.
            /// </summary>
            public bool Equals(LRGroup obj) =>
                obj is not null && _tag == obj._tag;

            public sealed override bool Equals(object obj) =>
                obj is LRGroup other && Equals(other);
        }

        /// <summary>
        /// FastText pretrained embeddings.
        /// </summary>
        [Serializable]
        public sealed class FastTextModel : IEquatable<FastTextModel>, IStructuralEquatable
        {
            /// <summary>
            /// The arrays, tensors and dictionary are stored as given. Later changes by the caller
            /// show up in equality and hashing.
            /// </summary>
            public FastTextModel(string[] words, torch.Tensor vectors, torch.Tensor normalizedVectors, int dim, Dictionary<string, int> wordIndex)
            {
                Words = words;
                Vectors = vectors;
                NormalizedVectors = normalizedVectors;
                Dim = dim;
                WordIndex = wordIndex;
            }

            public string[] Words { get; }

            public torch.Tensor Vectors { get; }

            public torch.Tensor NormalizedVectors { get; }

            public int Dim { get; }

            public Dictionary<string, int> WordIndex { get; }

            internal torch.Tensor vectorTensor => Vectors;

            internal torch.Tensor normalizedVectorTensor => NormalizedVectors;

            public override string ToString() =>
                "{ Words = [|" + string.Join("; ", Words ?? Array.Empty<string>()) + "|]" + Environment.NewLine +
                "  Vectors = " + Vectors + Environment.NewLine +
                "  NormalizedVectors = " + NormalizedVectors + Environment.NewLine +
                "  Dim = " + Dim + Environment.NewLine +
                "  WordIndex = " + WordIndex + " }";

            /// <summary>
            /// Mixes one value into a running hash. The result depends on order, so reordering the
            /// Combine calls below changes every hash. Arithmetic wraps on overflow, for example
            /// Combine(0, 5) = -1640531522.
            /// </summary>
            private static int Combine(int hash, int value) =>
                -1640531527 + (value + ((hash << 6) + (hash >> 2)));

            private static int WordsHash(string[] words, IEqualityComparer comp)
            {
                // A null array and an empty array both hash to 0, but WordsEqual still tells them
                // apart.
                if (words == null)
                {
                    return 0;
                }

                int hash = 0;
                foreach (var word in words)
                {
                    // Null words add 0, so the positions of nulls still affect the hash through
                    // the shifts.
                    hash = Combine(hash, word == null ? 0 : comp.GetHashCode(word));
                }
                return hash;
            }

            /// <summary>
            /// ReferenceEquals covers two nulls. With one null the result is false. Words are
            /// compared pairwise only after the lengths match.
            /// </summary>
            private static bool WordsEqual(string[] a, string[] b, IEqualityComparer comp) =>
                ReferenceEquals(a, b)
                || (a != null && b != null && a.Length == b.Length && a.Zip(b).All(p => comp.Equals(p.First, p.Second)));

            /// <summary>
            /// Fields are mixed in a fixed order. Keep it stable if hashes are ever compared across
            /// runs. The tensors and the word index are hashed through comp, so the hash agrees
            /// with Equals only for a matching comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = Combine(hash, WordIndex == null ? 0 : comp.GetHashCode(WordIndex));
                hash = Combine(hash, Dim);
                hash = Combine(hash, NormalizedVectors is null ? 0 : comp.GetHashCode(NormalizedVectors));
                hash = Combine(hash, Vectors is null ? 0 : comp.GetHashCode(Vectors));
                hash = Combine(hash, WordsHash(Words, comp));
                return hash;
            }

            /// <summary>
            /// Pairs with Equals(FastTextModel), which compares the tensors and the word index with
            /// object.Equals.
            /// </summary>
            public sealed override int GetHashCode() =>
                GetHashCode(EqualityComparer<object>.Default);

            public bool Equals(FastTextModel obj, IEqualityComparer comp) =>
                obj is not null
                && WordsEqual(Words, obj.Words, comp)
                && comp.Equals(Vectors, obj.Vectors)
                && comp.Equals(NormalizedVectors, obj.NormalizedVectors)
                && Dim == obj.Dim
                && comp.Equals(WordIndex, obj.WordIndex);

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is FastTextModel other && Equals(other, comp);

            public bool Equals(FastTextModel obj) =>
                obj is not null
                && WordsEqual(Words, obj.Words, EqualityComparer<string>.Default)
                && object.Equals(Vectors, obj.Vectors)
                && object.Equals(NormalizedVectors, obj.NormalizedVectors)
                && Dim == obj.Dim
                && object.Equals(WordIndex, obj.WordIndex);

            public sealed override bool Equals(object obj) =>
                obj is FastTextModel other && Equals(other);
        }

        /// <summary>
        /// Keep every donor layer that exists in the donor model at the same index.
        /// </summary>
        private static Func<int, int?> IdentityLayerMapping(int donorLayers) =>
            d => d >= 0 && d < donorLayers ? d : (int?)null;

        /// <summary>
        /// Map donor layers to target layers through a lookup table.
        /// </summary>
        private static Func<int, int?> TableLayerMapping(int donorLayers, int?[] donorToTarget) =>
            d => d >= 0 && d < donorLayers ? donorToTarget[d] : null;

        /// <summary>
        /// Keep only the donor layers that fit into the target model; drop the rest.
        /// </summary>
        private static Func<int, int?> TruncatingLayerMapping(int donorLayers, int targetLayers) =>
            d => d >= 0 && d < targetLayers ? d : (int?)null;

        /// <summary>
        /// Valid indices lie in [0, donorLayers).
        /// </summary>
        private static bool IsInvalidDonorLayer(int donorLayers, int i) =>
            i < 0 || i >= donorLayers;

        private static bool IsInvalidDonorExpert(int numDonorExperts, int i) =>
            i < 0 || i >= numDonorExperts;

        /// <summary>
        /// Add a donor key to the key map, moving its block prefix to the mapped target layer.
        /// Layers that map to nothing are left out.
        /// </summary>
        private static Dictionary<string, string> AddRemappedKey(Dictionary<string, string> acc, Func<int, int?> layerMapping, string donorKey, string cyvivexValue)
        {
            // The "model.layers." prefix leaves at least three segments after the split, so index
            // 2 exists. Short-circuiting keeps the split away from other keys. Keys that are
            // non-layer or non-numeric pass through unchanged.
            if (!donorKey.StartsWith("model.layers.") || !int.TryParse(donorKey.Split('.')[2], out var donorLayer))
            {
                acc[donorKey] = cyvivexValue;
                return acc;
            }

            var targetLayer = layerMapping(donorLayer);
            // A layer with no target drops the key from the map entirely.
            if (targetLayer is null)
            {
                return acc;
            }

            // The trailing dot keeps "block1." from matching "block10.". For example, donor layer
            // 3 mapped to 1 turns "block3.mlp.weight" into "block1.mlp.weight". A value without
            // this prefix is kept as is.
            var prefix = $"block{donorLayer}.";
            acc[donorKey] = cyvivexValue.StartsWith(prefix)
                ? $"block{targetLayer.Value}." + cyvivexValue.Substring(prefix.Length)
                : cyvivexValue;
            // The same dictionary is mutated and returned, so callers can chain it as an
            // accumulator.
            return acc;
        }

        private static Func<string, bool> StartsWithPrefix(string cyvivexKey) =>
            prefix => cyvivexKey.StartsWith(prefix);

        /// <summary>
        /// Identify which shard file contains a specific tensor (Safetensors).
        ///
        /// Test: Given a mock index mapping "layer.weight" to "shard-00002.safetensors",
        /// verify findShardForTensor returns the correct shard filename.
        /// </summary>
        private static (string ShardFile, string TensorName)? FindShardForTensor(ShardedIndex index, string tensorName) =>
            index.WeightMap.TryGetValue(tensorName, out var shardFile)
                ? (shardFile, tensorName)
                : null;

        /// <summary>
        /// Check if a safetensors shard file exists in a given directory.
        ///
        /// Test: Given a non-existent directory, verify this always returns true (all missing).
        /// </summary>
        private static bool CheckShardMissing(string dirPath, string shardFilename)
        {
            // If shardFilename is rooted, Path.Combine ignores dirPath. True means the file is
            // absent.
            var fullPath = Path.Combine(dirPath, shardFilename);
            return !File.Exists(fullPath);
        }

        /// <summary>
        /// Extract the donor layer index from a key.
        ///
        /// Test: Verify key "model.layers.10.weight" returns Some 10, and
        /// "lm_head.weight" returns None.
        /// </summary>
        private static int? GetLayerIndex(string k)
        {
            if (k.StartsWith("model.layers."))
            {
                var parts = k.Split('.');
                // Same parsing rule as AddRemappedKey. A non-numeric third segment gives null.
                if (int.TryParse(parts[2], out var idx))
                {
                    return idx;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Pair a group's parameter names with the learning rate configured for that group.
        /// </summary>
        private static (List<string> Names, float LearningRate) GroupLearningRate(Types.DifferentialLRConfig config, LRGroup group, List<string> names)
        {
            float lr;
            // Groups are matched by tag. Every group other than AdditionalLR and VisualLR falls
            // back to TransferredLR.
            if (group.Equals(LRGroup.AdditionalLR))
            {
                lr = config.AdditionalLR;
            }
            else if (group.Equals(LRGroup.VisualLR))
            {
                lr = config.VisualLR;
            }
            else
            {
                lr = config.TransferredLR;
            }
            return (names, lr);
        }

        private static int? TryGetWordIndex(FastTextModel model, string sw) =>
            model.WordIndex.TryGetValue(sw, out var idx) ? idx : (int?)null;

        /// <summary>
        /// Parse a tab-separated line into a word pair; blank or short lines give nothing.
        /// </summary>
        private static (string Source, string Target)? ParseWordPairLine(string line)
        {
            // Trim also strips edge tabs, so "word\t" becomes a single field and yields null.
            var trimmed = line.Trim();
            if (string.IsNullOrWhiteSpace(trimmed))
            {
                return null;
            }

            var parts = trimmed.Split('\t');
            // Columns after the second are ignored.
            if (parts.Length >= 2)
            {
                return (parts[0].Trim(), parts[1].Trim());
            }
            return null;
        }

        private static (int SourceIndex, int TargetIndex)? TryMapWordPair(FastTextModel sourceFT, FastTextModel targetFT, string sourceWord, string targetWord)
        {
            bool hasSource = sourceFT.WordIndex.TryGetValue(sourceWord, out var sourceIndex);
            bool hasTarget = targetFT.WordIndex.TryGetValue(targetWord, out var targetIndex);
            // The pair is kept only when both words exist in their own vocabularies.
            if (hasSource && hasTarget)
            {
                return (sourceIndex, targetIndex);
            }
            return null;
        }

        private static (int Index, float Weight)? TryMapWeightedWord(FastTextModel sourceFT, string word, float weight) =>
            sourceFT.WordIndex.TryGetValue(word, out var idx) ? (idx, weight) : null;

        /// <summary>
        /// Rename a tensor key through the key map, keeping the key when it is not mapped.
        /// </summary>
        private static (string Key, torch.Tensor Tensor) RenameKey(IReadOnlyDictionary<string, string> keyMap, string key, torch.Tensor tensor) =>
            (keyMap.TryGetValue(key, out var mapped) ? mapped : key, tensor);

        /// <summary>
        /// Matched by suffix, so any module path ending this way counts.
        /// </summary>
        private static bool IsTokenEmbeddingKey(string k) =>
            k.EndsWith("tokenEmbedding.weight");
    }
}
