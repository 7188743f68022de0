/*
 * Keeps a model KvCache that lives across forward passes, together with its capacity and a mark of
 * how many leading positions hold valid data. incrementalPopulate copies from the paged blocks
 * only the positions between that mark and the sequence's token count. grow moves the valid prefix
 * into a larger cache, and reset zeros the cache and clears the mark. Each function returns a new
 * ScratchBuffer record while the tensors are shared or handed over, so only the latest record
 * should be kept.
 */
using System;
using Microsoft.FSharp.Core;
using static Cyvivex.Types;
using TorchSharp;
using torch = TorchSharp.torch;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// Reusable pre-allocated KV cache with incremental population support.
    /// Eliminates per-token allocation of scratch cache in the adapter.
    /// </summary>
    [Serializable]
    public sealed class ScratchBuffer : IEquatable<ScratchBuffer>, System.Collections.IStructuralEquatable, IDisposable
    {
        public ScratchBuffer(Model.KvCache cache, int capacity, int populatedUpTo)
        {
            Cache = cache;
            Capacity = capacity;
            PopulatedUpTo = populatedUpTo;
        }

        /// <summary>Underlying per-layer K/V tensors.</summary>
        public Model.KvCache Cache { get; }

        /// <summary>Maximum positions the buffer can hold.</summary>
        public int Capacity { get; }

        /// <summary>How many positions [0, PopulatedUpTo) are validly populated.</summary>
        public int PopulatedUpTo { get; }

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScratchBuffer, string>>(new PrintfFormat<FSharpFunc<ScratchBuffer, string>, Unit, string, string, ScratchBuffer>("%+A")).Invoke(this);
        public int GetHashCode(System.Collections.IEqualityComparer comp) { unchecked { if ((object?)this is null) { return 0; } int hashCode = 0; hashCode = -1640531527 + (PopulatedUpTo + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (Capacity + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (Cache.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2))); return hashCode; } }
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        public bool Equals(ScratchBuffer? obj, System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (Cache.Equals(obj.Cache, comp) && (Capacity == obj.Capacity) && (PopulatedUpTo == obj.PopulatedUpTo)); } }
        public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is ScratchBuffer other && Equals(other, comp); }
        /// <summary>
        /// Disposes the shared cache through KvCacheModule.dispose, so every ScratchBuffer record
        /// wrapping that cache becomes unusable.
        /// </summary>
        void IDisposable.Dispose() { Model.KvCacheModule.dispose(Cache); }
        public bool Equals(ScratchBuffer? obj) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (Cache.Equals(obj.Cache) && (Capacity == obj.Capacity) && (PopulatedUpTo == obj.PopulatedUpTo)); } }
        public override bool Equals(object? obj) { return obj is ScratchBuffer other && Equals(other); }
    }

    /// <summary>
    /// Module-level functions for ScratchBuffer. Callable from both C# and F#.
    /// </summary>
    public static partial class ScratchBufferModule
    {
        /// <summary>
        /// Resets a scratch buffer's populated range to zero.
        /// </summary>
        public static ScratchBuffer reset(ScratchBuffer scratch)
        {
            var entries = Model.KvCacheModule.entries(scratch.Cache);
            // Zeros each layer's whole key and value tensors in place, not only the populated
            // prefix.
            for (var li = 0; li < entries.Length; li++)
            {
                var e = entries[li];
                var zeroedK = e.Key.zero_();
                var zeroedV = e.Value.zero_();
            }
            // The returned record wraps the same cache, now marked empty.
            return new ScratchBuffer(scratch.Cache, scratch.Capacity, 0);
        }

        /// <summary>
        /// Incrementally populates the scratch buffer with only NEW blocks
        /// since PopulatedUpTo. Blocks already in the buffer are skipped.
        /// </summary>
        public static ScratchBuffer incrementalPopulate(ScratchBuffer scratch, PagedKvCache pagedCache, int seqId)
        {
            if (pagedCache.Sequences.TryGetValue(seqId, out var seqState))
            {
            }
            else
            {
                // An unknown sequence leaves the buffer unchanged rather than failing. In
                // forwardPagedOptimized, appendTokens then reports the missing registration.
                return scratch;
            }
            var currentTokens = seqState.TokenCount;
            // Positions below PopulatedUpTo are taken as already correct, so nothing is copied
            // when the mark already covers the stored tokens.
            if (currentTokens <= scratch.PopulatedUpTo)
            {
                return scratch;
            }
            var cfg = pagedCache.ModelConfig;
            var numLayers = cfg.NumLayers;
            var physBlockSize = pagedCache.Config.BlockSize;
            var startPos = scratch.PopulatedUpTo;
            var entries = Model.KvCacheModule.entries(scratch.Cache);
            for (var layer = 0; layer <= numLayers - 1; layer++)
            {
                var logicalToPhysical = seqState.BlockTable.LogicalToPhysical;
                // Covers the blocks from the one holding the first missing position to the one
                // holding the last stored token. Example with BlockSize 16, PopulatedUpTo 20 and
                // 40 tokens: blocks 1 and 2. Block 1 copies slots 4..15 into positions 20..31, and
                // block 2 copies slots 0..7 into positions 32..39.
                var lb_start = startPos / physBlockSize;
                var lb_end = (currentTokens - 1) / physBlockSize;
                for (var lb = lb_start; lb <= lb_end; lb++)
                {
                    var physId = logicalToPhysical[lb];
                    var kvBlock = pagedCache.BlockPool[layer][physId];
                    var blockFillFrom = lb * physBlockSize;
                    // A negative start means the block lies wholly after the mark, so copying
                    // begins at its first slot.
                    var copyStart = startPos - blockFillFrom;
                    if (copyStart < 0)
                    {
                        copyStart = 0;
                    }
                    int copyEnd;
                    if (lb < lb_end)
                    {
                        copyEnd = physBlockSize;
                    }
                    else
                    {
                        // The last block is copied only up to the sequence's token count.
                        copyEnd = currentTokens - blockFillFrom;
                    }
                    if (copyEnd > copyStart)
                    {
                        var keySlice = kvBlock.Key.index(TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(copyStart, copyEnd), TorchSharp.torch.TensorIndex.Slice());
                        var valSlice = kvBlock.Value.index(TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(copyStart, copyEnd), TorchSharp.torch.TensorIndex.Slice());
                        var pos = blockFillFrom + copyStart;
                        var endPos = blockFillFrom + copyEnd;
                        // unsqueeze adds the batch axis so the block's [heads, slots, headDim]
                        // slice fits the [1, heads, positions, headDim] layout of the scratch
                        // entries.
                        var keyBatch = keySlice.unsqueeze(0L);
                        var valBatch = valSlice.unsqueeze(0L);
                        var modKey = entries[layer].Key.index_put_(keyBatch, TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(pos, endPos), TorchSharp.torch.TensorIndex.Slice());
                        var modVal = entries[layer].Value.index_put_(valBatch, TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(pos, endPos), TorchSharp.torch.TensorIndex.Slice());
                        // index_put_ has already copied the data, so all four temporaries can be
                        // disposed.
                        keySlice.Dispose();
                        valSlice.Dispose();
                        keyBatch.Dispose();
                        valBatch.Dispose();
                    }
                }
            }
            // The mark moves to the sequence's token count. The cache must already hold that many
            // positions; forwardPagedOptimized calls ensureCapacity before this.
            return new ScratchBuffer(scratch.Cache, scratch.Capacity, currentTokens);
        }
        internal static ScratchBuffer grow(int needed, Types.ModelConfig config, TorchSharp.torch.Device device, ScratchBuffer scratch, Unit unitVar)
        {
            // Capacity at least doubles: 64 with 70 needed becomes 128, while 64 with 200 needed
            // becomes 200. unitVar is not read.
            var newCapacity = (scratch.Capacity * 2 < needed) ? needed : scratch.Capacity * 2;
            var newScratch = create(config, newCapacity, device);
            // Only the valid prefix [0, PopulatedUpTo) is carried over; positions beyond it stay
            // as create produced them.
            if (scratch.PopulatedUpTo > 0)
            {
                var oldEntries = Model.KvCacheModule.entries(scratch.Cache);
                var newEntries = Model.KvCacheModule.entries(newScratch.Cache);
                for (var li = 0; li < oldEntries.Length; li++)
                {
                    var copyIdx = new TorchSharp.torch.TensorIndex[]
                    {
                        TorchSharp.torch.TensorIndex.Slice(),
                        TorchSharp.torch.TensorIndex.Slice(),
                        TorchSharp.torch.TensorIndex.Slice(0, scratch.PopulatedUpTo),
                        TorchSharp.torch.TensorIndex.Slice()
                    };
                    // Reads the old prefix as [1, heads, PopulatedUpTo, headDim] and writes it
                    // into the same range of the new cache.
                    var oldK = oldEntries[li].Key.index(copyIdx);
                    var oldV = oldEntries[li].Value.index(copyIdx);
                    var modKey = newEntries[li].Key.index_put_(oldK, copyIdx);
                    var modValue = newEntries[li].Value.index_put_(oldV, copyIdx);
                    oldK.Dispose();
                    oldV.Dispose();
                }
            }
            ((IDisposable)scratch).Dispose();
            // The old buffer's cache is disposed just before this, after the copy. The new record
            // takes over newScratch's cache and keeps the old populated mark.
            return new ScratchBuffer(newScratch.Cache, newScratch.Capacity, scratch.PopulatedUpTo);
        }
    }
}
