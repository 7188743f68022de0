/*
 * Holds all state of the paged cache as one record: the per-layer block pool, the stack of free
 * block ids, the per-id reference counts, the map from sequence id to SequenceState, and the two
 * configurations. The properties hand out the mutable collections themselves, which is how
 * BlockAllocator and MemoryReporting read and change the cache in place. The explicit IDisposable
 * releases the block tensors.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// Paged KV cache combining physical block storage with a free-list allocator.
    /// </summary>
    [Serializable]
    public sealed class PagedKvCache : IEquatable<PagedKvCache>, System.Collections.IStructuralEquatable, IDisposable
    {
        /// <summary>
        /// Indexed by layer first and then by physical block id, as in BlockPool[layer][blockId],
        /// so each id has one KvBlock per layer.
        /// </summary>
        internal KvBlock[][] _blockPool;
        /// <summary>
        /// Ids ready for reuse. allocateBlock pops them, and freeBlock pushes one back after
        /// zeroing its tensors once its count reaches zero.
        /// </summary>
        internal Stack<int> _freeList;
        internal Dictionary<int, SequenceState> _sequences;
        /// <summary>
        /// One count per physical block id. BlockAllocator adds one for each block table that gains
        /// the id and removes one for each table that drops it.
        /// </summary>
        internal int[] _refCounts;
        internal PagedAttentionConfig _config;
        /// <summary>
        /// Supplies NumLayers, NumKvHeads, EmbDim and NumHeads to the allocator, kernel and scratch
        /// code.
        /// </summary>
        internal Types.ModelConfig _modelConfig;
        public KvBlock[][] BlockPool => _blockPool;
        public Stack<int> FreeList => _freeList;
        public Dictionary<int, SequenceState> Sequences => _sequences;
        public int[] RefCounts => _refCounts;
        public PagedAttentionConfig Config => _config;
        public Types.ModelConfig ModelConfig => _modelConfig;
        [System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(PagedAttention.PagedKvCache))]
        public PagedKvCache(KvBlock[][] blockPool, Stack<int> freeList, Dictionary<int, SequenceState> sequences, int[] refCounts, PagedAttentionConfig config, Types.ModelConfig modelConfig)
        {
            _blockPool = blockPool;
            _freeList = freeList;
            _sequences = sequences;
            _refCounts = refCounts;
            _config = config;
            _modelConfig = modelConfig;
        }
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PagedKvCache, string>>(new PrintfFormat<FSharpFunc<PagedKvCache, string>, Unit, string, string, PagedKvCache>("%+A")).Invoke(this);
        /// <summary>
        /// Hashes every field in reverse declaration order, leaving the two configurations to their
        /// own comparer-aware hashes.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) { unchecked { if ((object?)this is null) { return 0; } int hashCode = 0; hashCode = -1640531527 + (ModelConfig.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (Config.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, RefCounts) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dictionary<int, SequenceState>>(comp, Sequences) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Stack<int>>(comp, FreeList) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<KvBlock[][]>(comp, BlockPool) + ((hashCode << 6) + (hashCode >> 2))); return hashCode; } }
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        /// <summary>
        /// Compares each collection through comp, then the two configurations.
        /// </summary>
        public bool Equals(PagedKvCache? obj, System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<KvBlock[][]>(comp, BlockPool, obj.BlockPool) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Stack<int>>(comp, FreeList, obj.FreeList) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dictionary<int, SequenceState>>(comp, Sequences, obj.Sequences) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, RefCounts, obj.RefCounts) && (Config.Equals(obj.Config, comp) && ModelConfig.Equals(obj.ModelConfig, comp)))))); } }
        public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is PagedKvCache other && Equals(other, comp); }
        /// <summary>
        /// Walks the pool layer by layer and disposes each block's Key and Value. The free list,
        /// counts and sequence map are left as they are, but their blocks no longer have live
        /// tensors, so the cache must not be used afterwards.
        /// </summary>
        void IDisposable.Dispose() { var blks = BlockPool; for (var bi = 0; bi < blks.Length; bi++) { var allKv = blks[bi]; for (var ki = 0; ki < allKv.Length; ki++) { var bl = allKv[ki]; bl.Key.Dispose(); bl.Value.Dispose(); } } }
        public bool Equals(PagedKvCache? obj) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<KvBlock[][]>(BlockPool, obj.BlockPool) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Stack<int>>(FreeList, obj.FreeList) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Dictionary<int, SequenceState>>(Sequences, obj.Sequences) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(RefCounts, obj.RefCounts) && (Config.Equals(obj.Config) && ModelConfig.Equals(obj.ModelConfig)))))); } }
        public override bool Equals(object? obj) { return obj is PagedKvCache other && Equals(other); }
    }
}
