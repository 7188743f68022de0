/*
 * Manages the physical blocks of a PagedKvCache by reference counting. allocateBlock pops an id
 * from the free-list stack. freeBlock lowers the count, and at zero it zeroes the block and
 * returns it. forkSequence and copyOnWrite let several sequences point at one block until one of
 * them writes to it. appendTokens is the write path: it walks the sequence's token count block by
 * block, allocates a fresh block at each block boundary, and copies a shared, partly filled block
 * before writing into it. Every method changes the cache's collections in place, so all holders of
 * one PagedKvCache see each change at once.
 */
using Microsoft.FSharp.Core;
using static Cyvivex.Types;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// Free-list paged KV cache allocator with atomic append, prefix sharing,
    /// copy-on-write eviction, and memory reporting.
    /// </summary>
    public static class BlockAllocator
    {
        /// <summary>
        /// Ids come back in last-freed-first order because FreeList is a stack. The new block
        /// starts with a count of one, owned by the caller that adds it to a block table.
        /// </summary>
        public static FSharpResult<int, CyvivexError> allocateBlock(PagedKvCache cache)
        {
            // An empty free list is reported as an InsufficientVRAM error value rather than an
            // exception, so appendTokens and copyOnWrite can stop and pass it on.
            if (cache.FreeList.Count == 0)
            {
                return FSharpResult<int, CyvivexError>.NewError(CyvivexError.NewInsufficientVRAM(1L, 0L));
            }
            var blockId = cache.FreeList.Pop();
            cache.RefCounts[blockId] = 1;
            return FSharpResult<int, CyvivexError>.NewOk(blockId);
        }

        /// <summary>
        /// Decrements ref count. If reaches 0, zeros block and returns to free list.
        /// </summary>
        public static void freeBlock(int blockId, PagedKvCache cache)
        {
            // The decrement is clamped at zero, so a count never goes negative.
            cache.RefCounts[blockId] = (((cache.RefCounts[blockId] - 1) > 0) ? (cache.RefCounts[blockId] - 1) : 0);
            if (cache.RefCounts[blockId] == 0)
            {
                var numLayers = cache.ModelConfig.NumLayers;
                // Every layer's copy of the block is zeroed, because the pool holds one KvBlock
                // per layer for each id. A reused block then carries no earlier sequence's keys or
                // values. FilledSlots is left as it was.
                for (var li = 0; li <= numLayers - 1; li++)
                {
                    var zeroedK = cache.BlockPool[li][blockId].Key.zero_();
                    var zeroedV = cache.BlockPool[li][blockId].Value.zero_();
                }
                cache.FreeList.Push(blockId);
                return;
            }
        }

        /// <summary>
        /// Registers a new sequence with an empty block table.
        /// </summary>
        public static void registerSequence(int seqId, PagedKvCache cache)
        {
            cache.Sequences[seqId] = new SequenceState(new BlockTable([]), 0);
        }

        /// <summary>
        /// Frees all blocks for a sequence and removes it.
        /// </summary>
        public static void removeSequence(int seqId, PagedKvCache cache)
        {
            // An unknown seqId returns at once, so a second removal of the same id touches no
            // count.
            if (cache.Sequences.TryGetValue(seqId, out var state))
            {
            }
            else
            {
                return;
            }
            // Each table entry releases one reference. A block shared with a forked sequence only
            // loses a count and stays allocated until its last holder is removed.
            foreach (var blockId in state.BlockTable.LogicalToPhysical)
            {
                freeBlock(blockId, cache);
            }
            var _ = cache.Sequences.Remove(seqId);
        }

        /// <summary>
        /// If a block has ref count &gt; 1, allocates a new block, copies contents,
        /// decrements old ref count, and returns the new block ID.
        /// If ref count is 1, returns the block ID unchanged.
        /// </summary>
        internal static FSharpResult<int, CyvivexError> copyOnWrite(int physBlockId, PagedKvCache cache)
        {
            // A count of one means this sequence is the only holder and may write in place.
            if (cache.RefCounts[physBlockId] <= 1)
            {
                return FSharpResult<int, CyvivexError>.NewOk(physBlockId);
            }
            // On allocation failure the old block keeps its count, so the caller's table still
            // points at its data.
            var allocResult = allocateBlock(cache);
            if (allocResult.IsError)
            {
                return FSharpResult<int, CyvivexError>.NewError(allocResult.ErrorValue);
            }
            var newPhysId = allocResult.ResultValue;
            var numLayers = cache.ModelConfig.NumLayers;
            for (var li = 0; li <= numLayers - 1; li++)
            {
                var oldBlock = cache.BlockPool[li][physBlockId];
                var newBlock = cache.BlockPool[li][newPhysId];
                // copy_ writes into the new block's existing tensors in place. The block is then
                // stored again with the old FilledSlots, so the copy reports the same fill level.
                var copiedK = newBlock.Key.copy_(oldBlock.Key, false);
                var copiedV = newBlock.Value.copy_(oldBlock.Value, false);
                cache.BlockPool[li][newPhysId] = new KvBlock(newBlock.Key, newBlock.Value, oldBlock.FilledSlots);
            }
            // Only the old count drops here. The caller must replace its table entry with
            // newPhysId, as appendTokens does; otherwise the new block's reference is lost.
            cache.RefCounts[physBlockId] = cache.RefCounts[physBlockId] - 1;
            return FSharpResult<int, CyvivexError>.NewOk(newPhysId);
        }

        /// <summary>
        /// Appends new KV tokens to a sequence's paged blocks.
        /// If the last allocated block is full (FilledSlots &gt;= BlockSize), allocates a new one.
        /// Uses copy-on-write if the target block has ref count &gt; 1.
        /// </summary>
        public static FSharpResult<PagedKvCache, CyvivexError> appendTokens(int seqId, TorchSharp.torch.Tensor[] keyTokens, TorchSharp.torch.Tensor[] valueTokens, PagedKvCache cache)
        {
            var physBlockSize = cache.Config.BlockSize;
            var numLayers = cache.ModelConfig.NumLayers;
            // Dimension 1 of each per-layer tensor is the token axis, so layer 0 gives the number
            // of new tokens, and every layer is sliced with this count.
            var seqLen = (int)keyTokens[0].shape[1];
            if (cache.Sequences.TryGetValue(seqId, out var state))
            {
            }
            else
            {
                return FSharpResult<PagedKvCache, CyvivexError>.NewError(CyvivexError.NewInvalidConfig("seqId", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>("Sequence %P() not registered", new object[] { seqId }, null))));
            }
            // This is the same List held by the stored BlockTable, so the additions and
            // replacements below change the sequence's table directly.
            var logicalToPhysical = state.BlockTable.LogicalToPhysical;
            var currentTokens = state.TokenCount;
            CyvivexError? appendErr = null;
            var tokensWritten = 0;
            var initialBlockCount = logicalToPhysical.Count;
            // Each pass fills at most the rest of one block. Example with BlockSize 16, TokenCount
            // 10 and 20 new tokens: the first pass writes 6 tokens into slots 10..15. The second
            // pass sees 16 % 16 == 0, allocates a block and writes the remaining 14 into slots
            // 0..13, leaving TokenCount 30.
            while (tokensWritten < seqLen && appendErr is null)
            {
                // A zero offset within the block means the previous block is full or the sequence
                // is empty, so a new block is needed before writing.
                var logicalBlockIdx = currentTokens % physBlockSize;
                if (logicalBlockIdx == 0)
                {
                    var allocResult = allocateBlock(cache);
                    if (allocResult.IsError)
                    {
                        appendErr = allocResult.ErrorValue;
                        // Setting appendErr ends the loop through its condition; continue skips
                        // the write for this pass.
                        continue;
                    }
                    logicalToPhysical.Add(allocResult.ResultValue);
                }
                else
                {
                    var physIdx = currentTokens / physBlockSize;
                    var physBlockId = logicalToPhysical[physIdx];
                    // Writing into a block another sequence still references would change that
                    // sequence's cached keys. So the block is copied first and the table entry
                    // replaced.
                    if (cache.RefCounts[physBlockId] > 1)
                    {
                        var cowResult = copyOnWrite(physBlockId, cache);
                        if (cowResult.IsError)
                        {
                            appendErr = cowResult.ErrorValue;
                            continue;
                        }
                        logicalToPhysical[physIdx] = cowResult.ResultValue;
                    }
                    else
                    {
                    }
                }
                // The id is read again after the branches because allocation or copy-on-write may
                // have changed the table entry.
                var physIdx_1 = currentTokens / physBlockSize;
                var physBlockId_1 = logicalToPhysical[physIdx_1];
                var slotStart = currentTokens % physBlockSize;
                var slotRemaining = physBlockSize - slotStart;
                var tokensInBatch = seqLen - tokensWritten;
                // Takes the smaller of the free slots left in the block and the tokens still to
                // write.
                var tokensToAppend = (slotRemaining < tokensInBatch) ? slotRemaining : tokensInBatch;
                for (var li = 0; li <= numLayers - 1; li++)
                {
                    var block = cache.BlockPool[li][physBlockId_1];
                    var sliceK = TorchSharp.torch.TensorIndex.Slice();
                    var sliceV = TorchSharp.torch.TensorIndex.Slice();
                    // The source range [tokensWritten, tokensWritten + tokensToAppend) on the
                    // token axis is written in place into slots [slotStart, slotStart +
                    // tokensToAppend) of the block.
                    var updatedK = block.Key.index_put_(keyTokens[li].index(sliceK, TorchSharp.torch.TensorIndex.Slice(tokensWritten, tokensWritten + tokensToAppend), TorchSharp.torch.TensorIndex.Slice()), TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(slotStart, slotStart + tokensToAppend), TorchSharp.torch.TensorIndex.Slice());
                    var updatedV = block.Value.index_put_(valueTokens[li].index(sliceV, TorchSharp.torch.TensorIndex.Slice(tokensWritten, tokensWritten + tokensToAppend), TorchSharp.torch.TensorIndex.Slice()), TorchSharp.torch.TensorIndex.Slice(), TorchSharp.torch.TensorIndex.Slice(slotStart, slotStart + tokensToAppend), TorchSharp.torch.TensorIndex.Slice());
                    // FilledSlots becomes the end of the written range. The tensors are the same
                    // objects after the in-place write.
                    cache.BlockPool[li][physBlockId_1] = new KvBlock(block.Key, block.Value, slotStart + tokensToAppend);
                }
                currentTokens = currentTokens + tokensToAppend;
                tokensWritten = tokensWritten + tokensToAppend;
            }
            if (appendErr is not null)
            {
                // Blocks added by this call are released so a failed append leaves the table as it was.
                for (var bi = logicalToPhysical.Count - 1; bi >= initialBlockCount; bi--)
                {
                    freeBlock(logicalToPhysical[bi], cache);
                    logicalToPhysical.RemoveAt(bi);
                }
                return FSharpResult<PagedKvCache, CyvivexError>.NewError(appendErr);
            }
            // The token count is stored only on success; on failure the sequence keeps its earlier
            // count.
            var updatedState = new SequenceState(new BlockTable(logicalToPhysical), currentTokens);
            cache.Sequences[seqId] = updatedState;
            // The returned cache is the same instance that was passed in.
            return FSharpResult<PagedKvCache, CyvivexError>.NewOk(cache);
        }

        /// <summary>
        /// Registers a new sequence as a copy of an existing one (prefix sharing).
        /// All shared blocks have their ref counts incremented.
        /// </summary>
        public static FSharpResult<Unit, CyvivexError> forkSequence(int sourceSeqId, int targetSeqId, PagedKvCache cache)
        {
            if (cache.Sequences.TryGetValue(sourceSeqId, out var sourceState))
            {
            }
            else
            {
                return FSharpResult<Unit, CyvivexError>.NewError(CyvivexError.NewInvalidConfig("seqId", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>("Source sequence %P() not registered", new object[] { sourceSeqId }, null))));
            }
            // Each shared block gains one count for the new holder, so removing either sequence
            // later leaves the other's blocks allocated.
            var blocksToIncrement = sourceState.BlockTable.LogicalToPhysical;
            foreach (var physBlockId in blocksToIncrement)
            {
                cache.RefCounts[physBlockId] = cache.RefCounts[physBlockId] + 1;
            }
            // The list is copied so that appends to the target do not alter the source's table.
            // The tensors stay shared until copyOnWrite separates them.
            var newState = new SequenceState(new BlockTable([.. sourceState.BlockTable.LogicalToPhysical]), sourceState.TokenCount);
            cache.Sequences[targetSeqId] = newState;
            return FSharpResult<Unit, CyvivexError>.NewOk(null!);
        }
    }
}
