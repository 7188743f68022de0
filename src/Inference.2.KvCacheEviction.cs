using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Inference
    {
        // Word arrays the Cyvivex.StartupCode.Inference start-up holder turns into sets (same words as its lists).
        internal static readonly string[] hedgeWordArray =
            { "perhaps", "might", "possibly", "think", "unclear", "sure", "approximately", "likely", "probably", "maybe" };

        internal static readonly string[] uncertaintyWordArray =
            { "maybe", "perhaps", "think", "sure", "possibly", "might", "could", "not sure", "probably", "likely" };

        internal static readonly string[] frustrationWordArray =
            { "broken", "wrong", "stuck", "hate", "fail", "error", "bug", "crash", "terrible", "awful" };

        internal static readonly string[] technicalTermArray =
        {
            "api", "http", "tcp", "dns", "ssl", "tls", "oauth", "token", "endpoint", "header", "payload", "json", "xml",
            "database", "query", "index", "cache", "proxy", "server", "deployment", "container", "kubernetes", "docker",
            "pipeline", "latency", "throughput", "timeout", "retry", "circuit", "mutex", "deadlock", "thread", "async",
            "await", "regex", "hash", "encryption", "certificate", "cors", "load balancer", "microservice", "webhook",
            "socket", "503", "404", "500", "401", "403", "429"
        };

        /// Divides positive logits of already-seen tokens by the penalty and multiplies negative
        /// ones, so a penalty above 1 always makes a repeat less likely. Each distinct token is
        /// penalized once. Returns a new tensor; logits is left untouched.
        internal static torch.Tensor penalizePreviousTokens(float penalty, IEnumerable<int> previousTokens, torch.Tensor logits)
        {
            torch.Tensor result = logits.clone();
            long[] ids = previousTokens.Distinct().Select(t => (long)t).ToArray();
            using (torch.Tensor index = torch.tensor(ids, torch.ScalarType.Int64, logits.device))
            using (torch.Tensor selected = result.index_select(0L, index))
            using (torch.Tensor positive = selected.gt(0.0f))
            using (torch.Tensor divided = selected / penalty)
            using (torch.Tensor multiplied = selected * penalty)
            using (torch.Tensor penalized = torch.where(positive, divided, multiplied))
            {
                result.index_copy_(0L, index, penalized);
            }
            return result;
        }

        /// Scales logits by 1 / temperature. Returns a new tensor.
        internal static torch.Tensor applyTemperature(float temperature, torch.Tensor logits)
        {
            if (temperature == 1.0f)
                return logits.clone();
            return logits / temperature;
        }

        /// Keeps the k largest logits and sets the rest to -inf. k of 0 or less, or at least the
        /// vocabulary size, keeps everything. Returns a new tensor.
        internal static torch.Tensor applyTopK(int k, torch.Tensor logits)
        {
            long vocab = logits.shape[0];
            if (k <= 0 || k >= vocab)
                return logits.clone();

            var (values, _) = logits.topk(k, -1, true, true);
            using (values)
            using (torch.Tensor threshold = values[k - 1])
            using (torch.Tensor below = logits.lt(threshold))
            {
                return logits.masked_fill(below, float.NegativeInfinity);
            }
        }

        /// Nucleus filtering: keeps the smallest set of most likely tokens whose probabilities
        /// reach p (the most likely token is always kept) and sets the rest to -inf. p of 1 or
        /// more keeps everything. Returns a new tensor.
        internal static torch.Tensor applyTopP(float p, torch.Tensor logits)
        {
            if (p >= 1.0f)
                return logits.clone();

            var (sorted, sortedIndices) = logits.sort(-1L, true);
            using (sorted)
            using (sortedIndices)
            using (torch.Tensor probs = torch.nn.functional.softmax(sorted, -1L))
            using (torch.Tensor cumulative = probs.cumsum(-1L))
            using (torch.Tensor before = cumulative - probs)
            using (torch.Tensor removeSorted = before.gt(p))
            using (torch.Tensor remove = torch.zeros_like(removeSorted).scatter(-1L, sortedIndices, removeSorted))
            {
                return logits.masked_fill(remove, float.NegativeInfinity);
            }
        }

        /// Sequence axis of the cache tensors: 2 for standard entries [1, heads, positions, headDim],
        /// 1 for MLA entries [1, positions, dim].
        internal static long cacheSeqDim(Model.KvCache cache) => cache is Model.KvCache.MlaCache ? 1L : 2L;

        /// The cache tensors of every layer, keys and values (or latent and rope key) alike.
        internal static torch.Tensor[] cacheTensors(Model.KvCache cache)
        {
            if (cache is Model.KvCache.MlaCache)
                return Model.KvCacheModule.mlaEntries(cache).SelectMany(e => new[] { e.CompressedKv, e.RopeKey }).ToArray();
            return Model.KvCacheModule.entries(cache).SelectMany(e => new[] { e.Key, e.Value }).ToArray();
        }

        /// Moves the given positions (in order) to the front of every cache tensor, in place, and
        /// sets the cache position to their count.
        internal static Model.KvCache compactCache(Model.KvCache cache, long[] keepPositions)
        {
            long dim = cacheSeqDim(cache);
            using (torch.no_grad())
            {
                foreach (torch.Tensor t in cacheTensors(cache))
                {
                    using torch.Tensor index = torch.tensor(keepPositions, torch.ScalarType.Int64, t.device);
                    using torch.Tensor kept = t.index_select(dim, index);
                    using torch.Tensor target = t.narrow(dim, 0L, keepPositions.Length);
                    target.copy_(kept);
                }
            }
            return Model.KvCacheModule.withSeqPos(keepPositions.Length, cache);
        }

        /// StreamingLLM eviction: keeps the first SinkTokenCount positions and the last WindowSize
        /// positions before currentSeqPos; the cache continues at totalBudget.
        internal static Model.KvCache evictToBudget(Types.EvictionConfig evictionCfg, Model.KvCache cache, int totalBudget, int currentSeqPos)
        {
            int sinkCount = evictionCfg.SinkTokenCount;
            int windowSize = evictionCfg.WindowSize;
            long[] keep = Enumerable.Range(0, sinkCount)
                .Concat(Enumerable.Range(currentSeqPos - windowSize, windowSize))
                .Select(i => (long)i)
                .ToArray();
            return compactCache(cache, keep);
        }

        /// Kept positions for H2O-style eviction: sinks, heavy hitters in position order, then the
        /// recent window.
        internal static long[] keptPositions(torch.Tensor scores, int sinkCount, int windowSize, int hhCount, int seqLen)
        {
            IEnumerable<int> heavy = H2OEviction.identifyHeavyHitters(scores, sinkCount, windowSize, seqLen, hhCount).OrderBy(i => i);
            return Enumerable.Range(0, sinkCount)
                .Concat(heavy)
                .Concat(Enumerable.Range(seqLen - windowSize, windowSize))
                .Select(i => (long)i)
                .ToArray();
        }

        /// Compacts the cache to sinks + heavy hitters + window and gathers the score columns of
        /// the kept positions, so scores stay aligned with the compacted cache.
        internal static Tuple<Model.KvCache, torch.Tensor> compactH2O(Model.KvCache cache, torch.Tensor scores, int sinkCount, int windowSize, int hhCount, int seqLen)
        {
            long[] keep = keptPositions(scores, sinkCount, windowSize, hhCount, seqLen);
            Model.KvCache compacted = compactCache(cache, keep);
            using torch.Tensor index = torch.tensor(keep, torch.ScalarType.Int64, scores.device);
            torch.Tensor keptScores = scores.index_select(-1L, index);
            return Tuple.Create(compacted, keptScores);
        }

        /// Hybrid layout: [sinks] ++ [heavy hitters] ++ [recent window].
        internal static Tuple<Model.KvCache, torch.Tensor> compactHybrid(Model.KvCache cache, torch.Tensor scores, int sinkCount, int windowSize, int hhCount, int seqLen)
        {
            return compactH2O(cache, scores, sinkCount, windowSize, hhCount, seqLen);
        }

        public static partial class H2OEviction
        {
            /// Raises the scores of protected (chain-of-thought) positions above every other score,
            /// so heavy-hitter selection keeps them. Returns a new tensor; scores is left untouched.
            internal static torch.Tensor applyCoTProtection(torch.Tensor scores, FSharpSet<int> protectedPositions)
            {
                torch.Tensor result = scores.clone();
                if (protectedPositions.IsEmpty)
                    return result;

                long positions = scores.shape[scores.dim() - 1];
                long[] cols = protectedPositions.Where(p => p >= 0 && p < positions).Select(p => (long)p).ToArray();
                if (cols.Length == 0)
                    return result;

                using torch.Tensor maxScore = scores.max();
                using torch.Tensor boost = maxScore.abs() + 1.0f;
                using torch.Tensor index = torch.tensor(cols, torch.ScalarType.Int64, scores.device);
                using torch.Tensor selected = result.index_select(-1L, index);
                using torch.Tensor raised = selected + boost;
                result.index_copy_(result.dim() - 1, index, raised);
                return result;
            }
        }
    }
}
