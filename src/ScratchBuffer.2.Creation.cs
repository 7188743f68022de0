using System;
using TorchSharp;

namespace Cyvivex;

public static partial class PagedAttention
{
    public static partial class ScratchBufferModule
    {
        /// A zeroed scratch buffer of the given capacity, nothing populated.
        public static ScratchBuffer create(Types.ModelConfig config, int capacity, TorchSharp.torch.Device device)
        {
            return new ScratchBuffer(InferenceAdapter.createScratchCache(config, capacity, device), capacity, 0);
        }

        /// Returns the same buffer when it already holds needed positions, otherwise a grown one
        /// (the old buffer is disposed by grow).
        public static ScratchBuffer ensureCapacity(int needed, Types.ModelConfig config, TorchSharp.torch.Device device, ScratchBuffer scratch)
        {
            if (needed <= scratch.Capacity)
                return scratch;
            return grow(needed, config, device, scratch, null);
        }
    }

    public static partial class InferenceAdapter
    {
        /// A standard KV cache with one zeroed [1, kvHeads, capacity, headDim] key and value per
        /// layer, positioned at 0.
        internal static Model.KvCache createScratchCache(Types.ModelConfig config, int capacity, TorchSharp.torch.Device device)
        {
            long headDim = config.EmbDim / config.NumHeads;
            var entries = new Model.KvCacheEntry[config.NumLayers];
            for (var i = 0; i < entries.Length; i++)
            {
                var key = TorchSharp.torch.zeros(new long[] { 1L, config.NumKvHeads, capacity, headDim }, null, device);
                var value = TorchSharp.torch.zeros(new long[] { 1L, config.NumKvHeads, capacity, headDim }, null, device);
                entries[i] = new Model.KvCacheEntry(key, value, null, null);
            }
            return Model.KvCache.NewStandardCache(entries, 0);
        }
    }
}
