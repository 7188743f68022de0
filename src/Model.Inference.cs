using System;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Model
    {
        public partial class CyvivexModel
        {
            /// <summary>
            /// Cached forward pass: runs the blocks against the cache (which they write at the cache
            /// position), applies the final norm and the LM head (the tied embedding when there is
            /// none), and returns the logits [batch, seq, vocab] with the cache advanced past the
            /// input.
            /// </summary>
            public Tuple<torch.Tensor, KvCache> forwardCached(torch.Tensor input, KvCache cache)
            {
                Tuple<torch.Tensor, int, int> run = runBlocksCached(input, cache);
                torch.Tensor hidden = run.Item1;
                torch.Tensor normed = finalNorm.forward(hidden);
                hidden.Dispose();
                torch.Tensor logits = lmHead != null
                    ? lmHead.Value.forward(normed)
                    : torch.nn.functional.linear(normed, tokenEmbedding.weight);
                normed.Dispose();
                return Tuple.Create(logits, KvCacheModule.withSeqPos(run.Item2 + run.Item3, cache));
            }
        }
    }
}
