/*
 * Bridges the paged cache and a model whose forwardCached works on a contiguous per-layer KvCache.
 * Each step copies the sequence's stored keys and values into a scratch cache and runs the model
 * from the sequence's current token count. It then cuts the newly written positions out as
 * independent clones and hands them to BlockAllocator.appendTokens, which stores them in paged
 * blocks. forwardPaged builds and disposes a scratch cache on every call. forwardPagedOptimized
 * keeps a ScratchBuffer across calls and copies only positions it has not yet seen. The KV clones
 * are disposed once appendTokens has copied them; the returned logits belong to the caller.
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
    /// Module-level public functions callable from both C# and F#.
    /// </summary>
    public static partial class InferenceAdapter
    {
        /// <summary>
        /// Fills scratch cache with paged blocks for [0, capacity).
        /// Returns Ok(()) on success, Error(CyvivexError) on failure.
        /// </summary>
        internal static FSharpResult<Unit, CyvivexError> populateScratchCache(Model.KvCache scratchCache, PagedKvCache pagedCache, int seqId)
        {
            // Once a layer fails, the remaining layers are skipped and the first error is
            // returned.
            var numLayers = pagedCache.ModelConfig.NumLayers;
            CyvivexError? err = null;
            for (var layer = 0; layer <= numLayers - 1; layer++)
            {
                if (err is not null)
                {
                    continue;
                }
                var gatherResult = PagedAttentionKernel.gatherKv(pagedCache, seqId, layer);
                if (gatherResult.IsError)
                {
                    err = gatherResult.ErrorValue;
                    continue;
                }
                var gathered = gatherResult.ResultValue;
                var gatheredV = gathered.Item2;
                var gatheredK = gathered.Item1;
                // Dimension 2 of the gathered [1, heads, tokens, headDim] tensor is the stored
                // token count, so the copy covers scratch positions [0, tokenCount). A new
                // sequence gives 0 and nothing is copied.
                var capacity = (int)gatheredK.shape[2];
                if (capacity > 0)
                {
                    var indexSpec = new TorchSharp.torch.TensorIndex[]
                    {
                        TorchSharp.torch.TensorIndex.Slice(),
                        TorchSharp.torch.TensorIndex.Slice(),
                        TorchSharp.torch.TensorIndex.Slice(0, capacity),
                        TorchSharp.torch.TensorIndex.Slice()
                    };
                    // index_put_ writes into the scratch tensors in place; the returned tensor is
                    // not needed.
                    var modKey = Model.KvCacheModule.entries(scratchCache)[layer].Key.index_put_(gatheredK, indexSpec);
                    var modVal = Model.KvCacheModule.entries(scratchCache)[layer].Value.index_put_(gatheredV, indexSpec);
                }
                // The gathered tensors are fresh allocations from gatherKv, so they are released
                // once copied, including the empty ones.
                gatheredK.Dispose();
                gatheredV.Dispose();
            }
            if (err is not null)
            {
                return FSharpResult<Unit, CyvivexError>.NewError(err);
            }
            return FSharpResult<Unit, CyvivexError>.NewOk(null!);
        }

        /// <summary>
        /// Extracts new per-layer KV slices from scratch cache at [startPos, startPos+seqLen), cloned.
        /// </summary>
        internal static Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>[] extractNewKv(Model.KvCache scratchCache, int startPos, int seqLen)
        {
            var entries = Model.KvCacheModule.entries(scratchCache);
            if (entries is null)
            {
                throw new ArgumentNullException(nameof(entries));
            }
            var result = new Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>[entries.Length];
            for (var i = 0; i < result.Length; i++)
            {
                var e = entries[i];
                // Single(0) drops the batch axis, giving [heads, seqLen, headDim], the layout
                // appendTokens slices along dimension 1.
                var kSlice = e.Key.index(
                    TorchSharp.torch.TensorIndex.Single(0),
                    TorchSharp.torch.TensorIndex.Slice(),
                    TorchSharp.torch.TensorIndex.Slice(startPos, startPos + seqLen),
                    TorchSharp.torch.TensorIndex.Slice());
                // Cloning detaches the result from the scratch storage, which forwardPaged
                // disposes and forwardPagedOptimized reuses. The slice view itself is disposed at
                // once.
                var clonedK = kSlice.clone();
                kSlice.Dispose();
                var vSlice = e.Value.index(
                    TorchSharp.torch.TensorIndex.Single(0),
                    TorchSharp.torch.TensorIndex.Slice(),
                    TorchSharp.torch.TensorIndex.Slice(startPos, startPos + seqLen),
                    TorchSharp.torch.TensorIndex.Slice());
                var clonedV = vSlice.clone();
                vSlice.Dispose();
                result[i] = new Tuple<TorchSharp.torch.Tensor, TorchSharp.torch.Tensor>(clonedK, clonedV);
            }
            return result;
        }

        /// <summary>
        /// Resets scratch cache, gathers paged KV into it, runs cached forward pass,
        /// extracts new KV, scatters back to paged blocks, returns logits and updated cache.
        /// This is the key integration point between PagedAttention and Model.fs.
        /// </summary>
        public static FSharpResult<Tuple<TorchSharp.torch.Tensor, PagedKvCache>, CyvivexError> forwardPaged(Model.CyvivexModel model, TorchSharp.torch.Tensor input, int seqId, PagedKvCache pagedCache, TorchSharp.torch.Device device)
        {
            var cfg = pagedCache.ModelConfig;
            var seqLen = (int)input.shape[1];
            // An unregistered sequence starts at 0 here, but populateScratchCache then gets an
            // error from gatherKv, so the sequence must be registered first.
            var startPos = pagedCache.Sequences.TryGetValue(seqId, out var state) ? state.TokenCount : 0;
            var newTotal = startPos + seqLen;

            // createScratchCache is given newTotal: the stored tokens plus the new input, the
            // positions this pass covers.
            var scratchCache = createScratchCache(cfg, newTotal, device);

            try
            {
                var populateResult = populateScratchCache(scratchCache, pagedCache, seqId);
                if (populateResult.IsError)
                {
                    // Disposed here because the catch runs only for exceptions, not for returned
                    // errors.
                    Model.KvCacheModule.dispose(scratchCache);
                    return FSharpResult<Tuple<TorchSharp.torch.Tensor, PagedKvCache>, CyvivexError>.NewError(populateResult.ErrorValue);
                }
                // withSeqPos starts the pass at startPos. extractNewKv then reads [startPos,
                // startPos + seqLen) of the scratch cache, so the model's new keys and values must
                // land there.
                var forwardResult = model.forwardCached(input, Model.KvCacheModule.withSeqPos(startPos, scratchCache));
                var logits = forwardResult.Item1;
                var newKv = extractNewKv(scratchCache, startPos, seqLen);
                if (newKv is null)
                {
                    throw new ArgumentNullException(nameof(newKv));
                }
                var keyTokens = new TorchSharp.torch.Tensor[newKv.Length];
                for (var i = 0; i < keyTokens.Length; i++)
                {
                    keyTokens[i] = newKv[i].Item1;
                }
                var valueTokens = new TorchSharp.torch.Tensor[newKv.Length];
                for (var i = 0; i < valueTokens.Length; i++)
                {
                    valueTokens[i] = newKv[i].Item2;
                }
                // appendTokens copies the data into blocks with index_put_, so the clones are
                // disposed straight after, whether it succeeded or not.
                var appendResult = BlockAllocator.appendTokens(seqId, keyTokens, valueTokens, pagedCache);
                for (var i = 0; i < newKv.Length; i++)
                {
                    var pair = newKv[i];
                    var vClone = pair.Item2;
                    var kClone = pair.Item1;
                    kClone.Dispose();
                    vClone.Dispose();
                }
                Model.KvCacheModule.dispose(scratchCache);
                if (appendResult.IsError)
                {
                    // On failure the logits are disposed, so the error path returns no tensor.
                    logits.Dispose();
                    return FSharpResult<Tuple<TorchSharp.torch.Tensor, PagedKvCache>, CyvivexError>.NewError(appendResult.ErrorValue);
                }
                var updatedPaged = appendResult.ResultValue;
                return FSharpResult<Tuple<TorchSharp.torch.Tensor, PagedKvCache>, CyvivexError>.NewOk(new Tuple<TorchSharp.torch.Tensor, PagedKvCache>(logits, updatedPaged));
            }
            catch (Exception)
            {
                // Disposes the scratch cache on any exception, then rethrows it unchanged.
                Model.KvCacheModule.dispose(scratchCache);
                throw;
            }
        }

        /// <summary>
        /// Scratch-buffer-reusing variant of forwardPaged. Uses incremental population
        /// (only fills the new tail since last forward) instead of allocating a new
        /// scratch cache every call. Returns (logits, updatedPagedCache, updatedScratch).
        /// </summary>
        public static FSharpResult<Tuple<TorchSharp.torch.Tensor, PagedKvCache, ScratchBuffer>, CyvivexError> forwardPagedOptimized(Model.CyvivexModel model, TorchSharp.torch.Tensor input, int seqId, PagedKvCache pagedCache, ScratchBuffer scratch, TorchSharp.torch.Device device)
        {
            var cfg = pagedCache.ModelConfig;
            var seqLen = (int)input.shape[1];
            // Example of reuse: a 5-token prompt gives startPos 0 and newTotal 5, and the returned
            // buffer records 5 populated positions. The next 1-token step then has startPos 5,
            // incrementalPopulate finds 5 <= 5, and it copies nothing.
            var startPos = pagedCache.Sequences.TryGetValue(seqId, out var state) ? state.TokenCount : 0;
            var newTotal = startPos + seqLen;

            // ensureCapacity and incrementalPopulate run before the try, so an exception from them
            // passes straight to the caller.
            var cur1 = ScratchBufferModule.ensureCapacity(newTotal, cfg, device, scratch);
            var cur = ScratchBufferModule.incrementalPopulate(cur1, pagedCache, seqId);

            try
            {
                var forwardResult = model.forwardCached(input, Model.KvCacheModule.withSeqPos(startPos, cur.Cache));
                var logits = forwardResult.Item1;
                var newKv = extractNewKv(cur.Cache, startPos, seqLen);
                if (newKv is null)
                {
                    throw new ArgumentNullException(nameof(newKv));
                }
                var keyTokens = new TorchSharp.torch.Tensor[newKv.Length];
                for (var i = 0; i < keyTokens.Length; i++)
                {
                    keyTokens[i] = newKv[i].Item1;
                }
                var valueTokens = new TorchSharp.torch.Tensor[newKv.Length];
                for (var i = 0; i < valueTokens.Length; i++)
                {
                    valueTokens[i] = newKv[i].Item2;
                }
                var appendResult = BlockAllocator.appendTokens(seqId, keyTokens, valueTokens, pagedCache);
                for (var i = 0; i < newKv.Length; i++)
                {
                    var pair = newKv[i];
                    var vClone = pair.Item2;
                    var kClone = pair.Item1;
                    kClone.Dispose();
                    vClone.Dispose();
                }
                if (appendResult.IsError)
                {
                    logits.Dispose();
                    return FSharpResult<Tuple<TorchSharp.torch.Tensor, PagedKvCache, ScratchBuffer>, CyvivexError>.NewError(appendResult.ErrorValue);
                }
                var updatedPaged = appendResult.ResultValue;
                // PopulatedUpTo becomes newTotal because the forward pass itself wrote positions
                // [startPos, newTotal) into the scratch cache.
                var updatedScratch = new ScratchBuffer(cur.Cache, cur.Capacity, newTotal);
                return FSharpResult<Tuple<TorchSharp.torch.Tensor, PagedKvCache, ScratchBuffer>, CyvivexError>.NewOk(new Tuple<TorchSharp.torch.Tensor, PagedKvCache, ScratchBuffer>(logits, updatedPaged, updatedScratch));
            }
            catch (Exception)
            {
                // Rethrows without disposing anything; the scratch buffer stays with the caller.
                throw;
            }
        }
    }
}
