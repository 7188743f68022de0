/*
 * Rebuilds one layer of a sequence's keys and values as contiguous tensors. It copies, in logical
 * order, the filled prefix of each physical block listed in the sequence's block table.
 * populateScratchCache calls it once per layer to prime a model's scratch cache.
 */
using System;
using Microsoft.FSharp.Core;
using static Cyvivex.Types;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// CPU reference implementation of paged attention for parity testing.
    /// gatherKV gathers blocks into contiguous tensors per sequence.
    /// </summary>
    public static class PagedAttentionKernel
    {
        /// <summary>
        /// Gathers KV blocks for a sequence into contiguous [numKVHeads, seqLen, headDim] tensors.
        /// Copies block-by-block from BlockPool instead of rebuilding all layers.
        /// </summary>
        public static FSharpResult<Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>, CyvivexError> gatherKv(PagedKvCache cache, int seqId, int layer)
        {
            if (cache.Sequences.TryGetValue(seqId, out var state))
            {
            }
            else
            {
                return FSharpResult<Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>, CyvivexError>.NewError(CyvivexError.NewInvalidConfig("seqId", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>("Sequence %P() not registered", new object[] { seqId }, null))));
            }
            var logicalLen = state.TokenCount;
            // A sequence with no tokens gets empty [1, heads, 0, headDim] tensors, so callers can
            // still dispose them and read a zero length from dimension 2.
            if (logicalLen == 0)
            {
                var numKVHeads = cache.ModelConfig.NumKvHeads;
                // Head size uses integer division, for example 512 / 8 = 64.
                var headDim = cache.ModelConfig.EmbDim / cache.ModelConfig.NumHeads;
                // The device comes from block 0 of layer 0, since an empty sequence has no block
                // of its own to read it from.
                var device = cache.BlockPool[0][0].Key.device;
                var emptyKey = TorchSharp.torch.zeros(new long[] { 1L, numKVHeads, 0L, headDim }, null, device);
                var emptyVal = TorchSharp.torch.zeros(new long[] { 1L, numKVHeads, 0L, headDim }, null, device);
                return FSharpResult<Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>, CyvivexError>.NewOk(new Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>(emptyKey, emptyVal));
            }
            var physBlockSize = cache.Config.BlockSize;
            var logicalToPhysical = state.BlockTable.LogicalToPhysical;
            var numLogicalBlocks = logicalToPhysical.Count;
            var logicalHeadDim = cache.ModelConfig.EmbDim / cache.ModelConfig.NumHeads;
            var blockDevice = cache.BlockPool[layer][logicalToPhysical[0]].Key.device;
            var headsPerKvBlock = cache.ModelConfig.NumKvHeads;
            // The output has a leading batch axis of 1, unlike the per-block [heads, slots,
            // headDim] tensors, to match the scratch cache layout it is copied into.
            var gatheredK = TorchSharp.torch.zeros(new long[] { 1L, headsPerKvBlock, logicalLen, logicalHeadDim }, null, blockDevice);
            var gatheredV = TorchSharp.torch.zeros(new long[] { 1L, headsPerKvBlock, logicalLen, logicalHeadDim }, null, blockDevice);
            var writePos = 0;
            for (var lb = 0; lb < numLogicalBlocks; lb++)
            {
                var physId = logicalToPhysical[lb];
                var kvBlock = cache.BlockPool[layer][physId];
                int takeLen;
                // Every block but the last is full, and the last gives the remainder. Example with
                // BlockSize 16 and 40 tokens: three blocks give 16, 16 and 40 - 2 * 16 = 8 slots,
                // written at positions 0, 16 and 32.
                if (lb < numLogicalBlocks - 1)
                {
                    takeLen = physBlockSize;
                }
                else
                {
                    takeLen = logicalLen - lb * physBlockSize;
                }
                var keySlice = kvBlock.Key.index(TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(0, takeLen), TorchSharp.torch.TensorIndex.Slice());
                var valSlice = kvBlock.Value.index(TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(0, takeLen), TorchSharp.torch.TensorIndex.Slice());
                // The indexer assignment copies the slice into the gathered tensor, so the result
                // does not alias the block pool.
                gatheredK[TorchSharp.torch.TensorIndex.Single(0), TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(writePos, writePos + takeLen), TorchSharp.torch.TensorIndex.Slice()] = keySlice;
                gatheredV[TorchSharp.torch.TensorIndex.Single(0), TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(writePos, writePos + takeLen), TorchSharp.torch.TensorIndex.Slice()] = valSlice;
                writePos = writePos + takeLen;
            }
            return FSharpResult<Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>, CyvivexError>.NewOk(new Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>(gatheredK, gatheredV));
        }
    }
}
