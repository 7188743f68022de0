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
        }
    }
}
