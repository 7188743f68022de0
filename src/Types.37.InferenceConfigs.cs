/*
 * Defines the configuration and input values that inference code passes around: positional records
 * for input, KV-cache eviction, chain-of-thought protection, tree speculation, memory and vision
 * settings, plus three hand-written tagged unions. In each union an integer Tag selects the case,
 * cases are exposed as static singletons or factory methods, and Is* properties test the tag. Most
 * records define an ordering by comparing their fields in declaration order, and they use F#
 * generic comparison for fields that are unions or options. Each non-generic CompareTo casts its
 * argument, so passing an object of another type throws InvalidCastException.
 */
using System;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Types
    {
        /// One inference request: the user message, plus the prefix/suffix channels used by channel (FIM) mode.
        public sealed record InferenceInput(string UserMessage, FSharpOption<string> PrefixChannel, FSharpOption<string> SuffixChannel);

        /// KV-cache eviction settings: sink tokens kept at the start, a recent window, the strategy,
        /// and the heavy-hitter settings the H2O and hybrid strategies need.
        public sealed record EvictionConfig(bool Enabled, int SinkTokenCount, int WindowSize, EvictionStrategy Strategy, FSharpOption<H2OConfig> H2O)
            : IComparable<EvictionConfig>, IComparable
        {
            /// <summary>
            /// Lexicographic order: Enabled first (false before true), then SinkTokenCount,
            /// WindowSize, Strategy and H2O, and the first nonzero result decides. For example, two
            /// configs that differ only in WindowSize, 512 against 1024, compare as negative.
            /// </summary>
            public int CompareTo(EvictionConfig obj)
            {
                // A null argument sorts before any instance, following the IComparable convention.
                if (obj == null) return 1;
                int c = Enabled.CompareTo(obj.Enabled);
                if (c != 0) return c;
                c = SinkTokenCount.CompareTo(obj.SinkTokenCount);
                if (c != 0) return c;
                c = WindowSize.CompareTo(obj.WindowSize);
                if (c != 0) return c;
                // EvictionStrategy's own CompareTo orders by Tag, giving StreamingLLM < H2O <
                // Hybrid < Auto.
                c = LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(Strategy, obj.Strategy);
                if (c != 0) return c;
                // H2O is an F# option whose None is null, and F# comparison puts None before any
                // Some.
                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(H2O, obj.H2O);
            }

            /// <summary>
            /// A null argument casts to null and reaches the null check, which returns 1.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((EvictionConfig)obj);
        }

        /// Chain-of-thought protection during H2O eviction: positions inside reasoning spans are kept,
        /// and eviction may be deferred while the overflow stays within MaxProtectedTokens.
        public sealed record CoTEvictionConfig(bool Enabled, int MaxProtectedTokens) : IComparable<CoTEvictionConfig>, IComparable
        {
            public int CompareTo(CoTEvictionConfig obj)
            {
                if (obj == null) return 1;
                int c = Enabled.CompareTo(obj.Enabled);
                // The limit is compared only when both configs agree on Enabled.
                return c != 0 ? c : MaxProtectedTokens.CompareTo(obj.MaxProtectedTokens);
            }

            public int CompareTo(object obj) => CompareTo((CoTEvictionConfig)obj);
        }

        /// Draft tree shape for tree speculation: candidates per node, maximum depth, node budget.
        public sealed record TreeConfig(int BranchingFactor, int MaxDepth, int MaxNodes) : IComparable<TreeConfig>, IComparable
        {
            /// <summary>
            /// These lowercase accessors return the positional properties unchanged and hold no
            /// state of their own.
            /// </summary>
            internal int branchingFactor => BranchingFactor;
            internal int maxDepth => MaxDepth;
            internal int maxNodes => MaxNodes;

            /// <summary>
            /// Configs are compared by BranchingFactor, then MaxDepth, then MaxNodes. For example,
            /// (4,3,64) sorts before (4,5,16) because depth decides before the node budget is
            /// checked.
            /// </summary>
            public int CompareTo(TreeConfig obj)
            {
                if (obj == null) return 1;
                int c = BranchingFactor.CompareTo(obj.BranchingFactor);
                if (c != 0) return c;
                c = MaxDepth.CompareTo(obj.MaxDepth);
                return c != 0 ? c : MaxNodes.CompareTo(obj.MaxNodes);
            }

            public int CompareTo(object obj) => CompareTo((TreeConfig)obj);
        }

        /// Calibrated confidence bucket of a generation (EarlyExit.bucketLabel).
        public enum ConfidenceBucket
        {
            /// <summary>
            /// The values are given explicitly and rise as confidence falls, so comparing bucket
            /// numbers ranks them from High to VeryLow.
            /// </summary>
            High = 0,
            Medium = 1,
            Low = 2,
            VeryLow = 3
        }

        /// How a group of old KV pairs is folded into one compressed entry (MemoryHierarchy.compressKvPairs).
        [Serializable]
        public sealed class CompressionStrategy : IEquatable<CompressionStrategy>, IComparable<CompressionStrategy>, IComparable
        {
            /// <summary>
            /// These constants are the same integers passed to the constructor, so code can switch
            /// on Tag against them.
            /// </summary>
            public static class Tags
            {
                public const int MeanPool = 0;
                public const int AttentionWeightedPool = 1;
            }

            /// <summary>
            /// The constructor is internal, so code outside the assembly can only use the two
            /// singleton cases below.
            /// </summary>
            internal CompressionStrategy(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            public static CompressionStrategy MeanPool { get; } = new CompressionStrategy(0);

            public static CompressionStrategy AttentionWeightedPool { get; } = new CompressionStrategy(1);

            public bool IsMeanPool => Tag == 0;

            public bool IsAttentionWeightedPool => Tag == 1;

            /// <summary>
            /// Any tag other than 0 prints as AttentionWeightedPool.
            /// </summary>
            public override string ToString() => Tag == 0 ? "MeanPool" : "AttentionWeightedPool";

            /// <summary>
            /// Equality depends on Tag alone, so an instance built separately with the same tag
            /// equals the singleton.
            /// </summary>
            public bool Equals(CompressionStrategy obj) => obj != null && Tag == obj.Tag;

            public override bool Equals(object obj) => obj is CompressionStrategy other && Equals(other);

            public override int GetHashCode() => Tag;

            /// <summary>
            /// This follows Tag order, so MeanPool sorts before AttentionWeightedPool, and null
            /// sorts first.
            /// </summary>
            public int CompareTo(CompressionStrategy obj) => obj == null ? 1 : Tag.CompareTo(obj.Tag);

            public int CompareTo(object obj) => CompareTo((CompressionStrategy)obj);
        }

        /// Memory beyond the attention context: the optional primary (secondary-memory) layer and an
        /// optional cap on KV-cache tokens.
        public sealed record MemoryConfig(FSharpValueOption<MemoryLayer> PrimaryLayer, FSharpValueOption<int> MaxKvCacheTokens);

        /// Vision encoder (ViT) settings and the optional bridge into the language model.
        public sealed record VisionConfig(int ImageSize, int PatchSize, int HiddenDim, int NumHeads, int NumLayers, int MlpDim, int NumChannels, bool UseClsToken, FSharpOption<VisionBridgeConfig> Bridge)
            : IComparable<VisionConfig>, IComparable
        {
            internal int imageSize => ImageSize;
            internal int patchSize => PatchSize;
            internal int hiddenDim => HiddenDim;
            internal int numHeads => NumHeads;
            internal int numLayers => NumLayers;
            internal int mlpDim => MlpDim;
            internal int numChannels => NumChannels;
            internal bool useClsToken => UseClsToken;
            internal FSharpOption<VisionBridgeConfig> bridge => Bridge;

            /// <summary>
            /// The fields are compared in declaration order, from ImageSize through UseClsToken.
            /// Bridge is compared last with F# option comparison, so a config without a bridge
            /// sorts before an otherwise equal config that has one.
            /// </summary>
            public int CompareTo(VisionConfig obj)
            {
                if (obj == null) return 1;
                int c = ImageSize.CompareTo(obj.ImageSize);
                if (c != 0) return c;
                c = PatchSize.CompareTo(obj.PatchSize);
                if (c != 0) return c;
                c = HiddenDim.CompareTo(obj.HiddenDim);
                if (c != 0) return c;
                c = NumHeads.CompareTo(obj.NumHeads);
                if (c != 0) return c;
                c = NumLayers.CompareTo(obj.NumLayers);
                if (c != 0) return c;
                c = MlpDim.CompareTo(obj.MlpDim);
                if (c != 0) return c;
                c = NumChannels.CompareTo(obj.NumChannels);
                if (c != 0) return c;
                c = UseClsToken.CompareTo(obj.UseClsToken);
                if (c != 0) return c;
                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(Bridge, obj.Bridge);
            }

            public int CompareTo(object obj) => CompareTo((VisionConfig)obj);
        }

        /// Linear (or two-layer MLP) projection of vision features into the LM hidden size.
        public sealed record VisionProjectionConfig(int VisionDim, int ModelDim, bool UseMlp) : IComparable<VisionProjectionConfig>, IComparable
        {
            /// <summary>
            /// The ordering is VisionDim, then ModelDim, then UseMlp, where false sorts before
            /// true.
            /// </summary>
            public int CompareTo(VisionProjectionConfig obj)
            {
                if (obj == null) return 1;
                int c = VisionDim.CompareTo(obj.VisionDim);
                if (c != 0) return c;
                c = ModelDim.CompareTo(obj.ModelDim);
                return c != 0 ? c : UseMlp.CompareTo(obj.UseMlp);
            }

            public int CompareTo(object obj) => CompareTo((VisionProjectionConfig)obj);
        }

        /// Heavy-hitter (H2O) eviction settings: how many high-score positions to keep, and the
        /// per-step decay applied to accumulated attention scores.
        public sealed record H2OConfig(int HeavyHitterCount, float DecayFactor) : IComparable<H2OConfig>, IComparable
        {
            /// <summary>
            /// The ordering is HeavyHitterCount, then DecayFactor. float.CompareTo places NaN
            /// before every number, so a NaN decay still produces a consistent order.
            /// </summary>
            public int CompareTo(H2OConfig obj)
            {
                if (obj == null) return 1;
                int c = HeavyHitterCount.CompareTo(obj.HeavyHitterCount);
                return c != 0 ? c : DecayFactor.CompareTo(obj.DecayFactor);
            }

            public int CompareTo(object obj) => CompareTo((H2OConfig)obj);
        }

        /// <summary>
        /// This holds the shared default H2O settings, which are created once and returned on every
        /// access.
        /// </summary>
        public static class H2OConfigModule
        {
            /// 64 heavy hitters, no score decay.
            public static H2OConfig defaultConfig { get; } = new H2OConfig(64, 0f);
        }

        /// KV-cache eviction strategy. Auto is resolved by AutoConfig.resolveEvictionStrategy.
        [Serializable]
        public sealed class EvictionStrategy : IEquatable<EvictionStrategy>, IComparable<EvictionStrategy>, IComparable
        {
            public static class Tags
            {
                public const int StreamingLLM = 0;
                public const int H2O = 1;
                public const int Hybrid = 2;
                public const int Auto = 3;
            }

            /// <summary>
            /// As with CompressionStrategy, the internal constructor limits outside code to the
            /// four singleton cases.
            /// </summary>
            internal EvictionStrategy(int tag)
            {
                Tag = tag;
            }

            public int Tag { get; }

            public static EvictionStrategy StreamingLLM { get; } = new EvictionStrategy(0);

            public static EvictionStrategy H2O { get; } = new EvictionStrategy(1);

            public static EvictionStrategy Hybrid { get; } = new EvictionStrategy(2);

            public static EvictionStrategy Auto { get; } = new EvictionStrategy(3);

            public bool IsStreamingLLM => Tag == 0;

            public bool IsH2O => Tag == 1;

            public bool IsHybrid => Tag == 2;

            public bool IsAuto => Tag == 3;

            /// <summary>
            /// Any tag outside 0 to 2 prints as Auto.
            /// </summary>
            public override string ToString() => Tag switch { 0 => "StreamingLLM", 1 => "H2O", 2 => "Hybrid", _ => "Auto" };

            /// <summary>
            /// Equality is by Tag alone, which keeps it consistent with GetHashCode returning Tag.
            /// </summary>
            public bool Equals(EvictionStrategy obj) => obj != null && Tag == obj.Tag;

            public override bool Equals(object obj) => obj is EvictionStrategy other && Equals(other);

            public override int GetHashCode() => Tag;

            public int CompareTo(EvictionStrategy obj) => obj == null ? 1 : Tag.CompareTo(obj.Tag);

            public int CompareTo(object obj) => CompareTo((EvictionStrategy)obj);
        }

        /// A layer of the memory hierarchy: the attention context itself, the full KV cache, a
        /// compressed KV cache (old pairs pooled at a ratio), or retrieval from an external store.
        [Serializable]
        public sealed class MemoryLayer : IEquatable<MemoryLayer>
        {
            /// <summary>
            /// Unlike the other two unions, MemoryLayer carries payloads and implements no
            /// ordering, only equality.
            /// </summary>
            public static class Tags
            {
                public const int AttentionContext = 0;
                public const int KvCache = 1;
                public const int CompressedKvCache = 2;
                public const int Retrieval = 3;
            }

            /// <summary>
            /// This payload is meaningful only for CompressedKvCache; every other case stores 0.
            /// </summary>
            internal readonly int _compressionRatio;

            /// <summary>
            /// This payload is meaningful only for Retrieval; every other case stores null.
            /// </summary>
            internal readonly RetrievalConfig _retrievalConfig;

            internal MemoryLayer(int tag, int compressionRatio, RetrievalConfig retrievalConfig)
            {
                Tag = tag;
                _compressionRatio = compressionRatio;
                _retrievalConfig = retrievalConfig;
            }

            public int Tag { get; }

            public static MemoryLayer AttentionContext { get; } = new MemoryLayer(0, 0, null);

            public static MemoryLayer KvCache { get; } = new MemoryLayer(1, 0, null);

            /// <summary>
            /// The ratio is stored without validation, so zero or negative values are accepted
            /// here.
            /// </summary>
            public static MemoryLayer NewCompressedKvCache(int compressionRatio) => new MemoryLayer(2, compressionRatio, null);

            /// <summary>
            /// The config is stored as given, and a null argument is not rejected.
            /// </summary>
            public static MemoryLayer NewRetrieval(RetrievalConfig retrievalConfig) => new MemoryLayer(3, 0, retrievalConfig);

            public bool IsAttentionContext => Tag == 0;

            public bool IsKvCache => Tag == 1;

            public bool IsCompressedKvCache => Tag == 2;

            public bool IsRetrieval => Tag == 3;

            /// <summary>
            /// Reading this on a case other than CompressedKvCache returns 0 rather than throwing,
            /// so callers should check IsCompressedKvCache first.
            /// </summary>
            public int CompressionRatio => _compressionRatio;

            /// <summary>
            /// Reading this on a case other than Retrieval returns null, so callers should check
            /// IsRetrieval first.
            /// </summary>
            public RetrievalConfig RetrievalConfig => _retrievalConfig;

            /// <summary>
            /// The payload cases include their data in the text. A null retrieval config
            /// interpolates as an empty string, giving "Retrieval ".
            /// </summary>
            public override string ToString() => Tag switch
            {
                0 => "AttentionContext",
                1 => "KvCache",
                2 => $"CompressedKvCache {_compressionRatio}",
                _ => $"Retrieval {_retrievalConfig}"
            };

            /// <summary>
            /// Tag and both payloads must match. The two-argument Equals here is the static
            /// object.Equals, so two null configs are equal, one null is unequal, and otherwise
            /// RetrievalConfig's own Equals decides.
            /// </summary>
            public bool Equals(MemoryLayer obj) =>
                obj != null && Tag == obj.Tag && _compressionRatio == obj._compressionRatio && Equals(_retrievalConfig, obj._retrievalConfig);

            public override bool Equals(object obj) => obj is MemoryLayer other && Equals(other);

            /// <summary>
            /// The hash combines the same three values that Equals compares. HashCode.Combine is
            /// seeded per process, so these hashes should not be stored or compared across runs.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(Tag, _compressionRatio, _retrievalConfig);
        }
    }
}
