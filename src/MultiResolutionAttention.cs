using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;
using static TorchSharp.torch;

namespace Cyvivex
{
    /// Multi-resolution attention helpers.
    /// Provides chunk pooling strategies for coarse-resolution sequences:
    ///   MeanPooling: average within each chunk
    ///   StrideSelection: keep every stride-th token
    ///   AttentivePooling: delegated to an AttentivePoolingLayer
    public static partial class MultiResolutionAttention
    {
        /// Named constant for attention parameter initialization scale.
        internal const float InitScale = 0.02f;

        /// Stride selection: keep every stride-th token.
        /// Input: [batch, seqLen, dModel], Output: [batch, ceil(seqLen/stride), dModel].
        public static Tensor strideSelectChunks(int stride, Tensor input)
        {
            // Slices the sequence axis from 0 with step stride, so seqLen 10 with stride 4 keeps
            // positions 0, 4 and 8. Stride must be at least 1, and validation checks this only for
            // StrideSelection.
            return input.index(new TensorIndex[]
            {
                TensorIndex.Slice(),
                TensorIndex.Slice(0L, null, stride),
                TensorIndex.Slice()
            });
        }

        /// Mean pooling: average each run of chunkSize tokens.
        /// Input: [batch, seqLen, dModel], Output: [batch, ceil(seqLen/chunkSize), dModel]; a
        /// shorter last chunk is averaged over its own length.
        public static Tensor meanPoolChunks(int chunkSize, Tensor input)
        {
            long batch = input.shape[0], seqLen = input.shape[1], dModel = input.shape[2];
            long fullChunks = seqLen / chunkSize;
            long fullLen = fullChunks * chunkSize;
            var parts = new List<Tensor>();
            if (fullChunks > 0)
                parts.Add(input.index(TensorIndex.Slice(), TensorIndex.Slice(0L, fullLen), TensorIndex.Slice())
                    .reshape(batch, fullChunks, chunkSize, dModel).mean(new long[] { 2L }));
            if (fullLen < seqLen)
                parts.Add(input.index(TensorIndex.Slice(), TensorIndex.Slice(fullLen, null), TensorIndex.Slice())
                    .mean(new long[] { 1L }, true));
            return parts.Count == 1 ? parts[0] : cat(parts.ToArray(), 1);
        }

        /// Apply the appropriate pooling strategy to reduce sequence length.
        /// MeanPooling and StrideSelection are parameter-free; AttentivePooling requires a layer.
        public static Tensor applyChunkPooling(Types.ChunkPooling strategy, FSharpOption<AttentivePoolingLayer> attentiveLayer, int chunkSize, Tensor input)
        {
            // Any strategy other than MeanPooling or StrideSelection falls through to the
            // attentive layer, so these two checks must stay first.
            if (strategy.IsMeanPooling)
                return meanPoolChunks(chunkSize, input);
            // Uses the stride carried by the strategy; chunkSize plays no part here.
            if (strategy.IsStrideSelection)
                return strideSelectChunks(strategy.stride, input);
            // An F# None option is null at runtime, so this tests for Some.
            if (attentiveLayer != null)
                return attentiveLayer.Value.forward(input, chunkSize);
            throw new Exception("AttentivePooling strategy requires an AttentivePoolingLayer");
        }

        /// Validate multi-resolution configuration against context length.
        public static FSharpList<string> validateMultiResolutionConfig(Types.MultiResolutionConfig config, int contextLength)
        {
            // A disabled config yields no errors whatever its other values.
            if (!config.Enabled)
                return FSharpList<string>.Empty;

            var errors = new List<string>();
            if (config.ChunkSize <= 0)
                errors.Add($"ChunkSize must be > 0, got {config.ChunkSize}");
            if (config.ChunkSize > contextLength)
                errors.Add($"ChunkSize ({config.ChunkSize}) must be <= contextLength ({contextLength})");
            // The positive guards avoid modulo by zero. With contextLength 2048, ChunkSize 64
            // passes (32 chunks) and 100 fails.
            if (contextLength > 0 && config.ChunkSize > 0 && contextLength % config.ChunkSize != 0)
                errors.Add($"contextLength ({contextLength}) must be divisible by ChunkSize ({config.ChunkSize})");
            if (config.NumGlobalTokens < 0)
                errors.Add($"NumGlobalTokens must be >= 0, got {config.NumGlobalTokens}");
            var pooling = config.Pooling;
            if (pooling.IsStrideSelection && pooling.stride <= 0)
                errors.Add($"StrideSelection stride must be > 0, got {pooling.stride}");
            // All problems are collected rather than stopping at the first; an empty list means
            // the config is valid.
            return ListModule.OfSeq(errors);
        }

        /// AttentivePooling layer: holds a learned query parameter.
        /// Input: [batch, seqLen, dModel]; use the forward(input, chunkSize) overload.
        public partial class AttentivePoolingLayer : nn.Module<Tensor, Tensor>
        {
            internal int dModel;
            internal Parameter query;

            public AttentivePoolingLayer(int dModel) : base("AttentivePoolingLayer")
            {
                this.dModel = dModel;
                query = nn.Parameter(randn(dModel) * InitScale);
                register_parameter("query", query);
            }

            /// <summary>
            /// Pools each run of chunkSize tokens into one: softmax over the chunk of the scaled
            /// dot products with the learned query, then the weighted sum of the tokens.
            /// [batch, seqLen, dModel] becomes [batch, ceil(seqLen/chunkSize), dModel].
            /// </summary>
            public Tensor forward(Tensor input, int chunkSize)
            {
                long batch = input.shape[0], seqLen = input.shape[1];
                long numChunks = (seqLen + chunkSize - 1) / chunkSize;
                var pooled = new List<Tensor>();
                for (long c = 0; c < numChunks; c++)
                {
                    long start = c * chunkSize;
                    long stop = Math.Min(seqLen, start + chunkSize);
                    Tensor chunk = input.index(TensorIndex.Slice(), TensorIndex.Slice(start, stop), TensorIndex.Slice());
                    Tensor scores = matmul(chunk, query) / (float)Math.Sqrt(dModel);
                    Tensor weights = nn.functional.softmax(scores, -1).unsqueeze(-1);
                    pooled.Add((chunk * weights).sum(1, true));
                }
                return cat(pooled.ToArray(), 1);
            }

            /// <summary>
            /// Pooling needs chunkSize, so the single-argument form always throws.
            /// </summary>
            public override Tensor forward(Tensor input)
            {
                throw new Exception("AttentivePoolingLayer: use forward(input, chunkSize) overload");
            }
        }

        /// GlobalTokens: learnable embeddings for the coarse branch.
        public partial class GlobalTokens : nn.Module<long, Tensor>
        {
            internal int numGlobalTokens;
            internal int dModel;
            internal Parameter embedding;

            public GlobalTokens(int numGlobalTokens, int dModel) : base("GlobalTokens")
            {
                this.numGlobalTokens = numGlobalTokens;
                this.dModel = dModel;
                embedding = nn.Parameter(randn(numGlobalTokens, dModel) * InitScale);
                register_parameter("embedding", embedding);
            }

            /// <summary>
            /// Repeats the global token embeddings over the batch: [numGlobalTokens, dModel] becomes
            /// [batchSize, numGlobalTokens, dModel], sharing the parameter's storage.
            /// </summary>
            public override Tensor forward(long batchSize)
            {
                return embedding.unsqueeze(0).expand(batchSize, numGlobalTokens, dModel);
            }
        }
    }
}
