/*
 * Builds and saves the modules that bridge vision features into a language model, and declares the
 * fields of their attention layers. createBridgeModule chooses a module class from the
 * VisionBridgeConfig case, and the three save helpers create the target directory when needed and
 * then write the module's weights as safetensors. The attention helpers here split the model width
 * into heads, run scaled dot-product attention per head, and merge the heads back before an output
 * projection. The Perceiver sublayers normalize first and add their result back onto the input.
 */
using System;
using System.IO;
using TorchSharp;
using TorchSharp.Modules;
using TorchSharp.PyBridge;
using static TorchSharp.torch;
using static Cyvivex.Types;
using static Cyvivex.Vision;

namespace Cyvivex;

public static partial class VisionBridge
{
    /// <summary>Create the appropriate bridge module for the config type</summary>
    public static nn.Module<Tensor, Tensor> createBridgeModule(string name, VisionBridgeConfig config)
    {
        // Type patterns never match null, so a null config falls through to the default branch.
        switch (config)
        {
            case VisionBridgeConfig.QFormerBridge cfg:
                return new QFormerBridgeModule(name, cfg.Item);
            case VisionBridgeConfig.PerceiverBridge cfg:
                return new PerceiverBridgeModule(name, cfg.Item);
            default:
                // Any case other than QFormerBridge or PerceiverBridge is cast to LinearBridge, so
                // an unlisted case throws InvalidCastException here, and a null config casts to
                // null and then fails on .Item.
                return new VisionProjection(name, ((VisionBridgeConfig.LinearBridge)config).Item);
        }
    }

    /// <summary>Save QFormerBridgeModule weights as safetensors</summary>
    public static void saveQFormerWeights(QFormerBridgeModule bridge, string filePath)
    {
        // For a bare file name such as "w.safetensors" this yields an empty string, so nothing is
        // created and the file is written relative to the working directory; for
        // "out/w.safetensors" the folder "out" is created if absent.
        var dir = Path.GetDirectoryName(filePath);
        if (!(string.IsNullOrEmpty(dir) || Directory.Exists(dir)))
            Directory.CreateDirectory(dir);
        // Writes the module's registered parameters and buffers in the safetensors format through
        // TorchSharp.PyBridge.
        bridge.save_safetensors(filePath);
    }

    /// <summary>Save PerceiverBridgeModule weights as safetensors</summary>
    public static void savePerceiverWeights(PerceiverBridgeModule bridge, string filePath)
    {
        // Uses the same directory rule as saveQFormerWeights.
        var dir = Path.GetDirectoryName(filePath);
        if (!(string.IsNullOrEmpty(dir) || Directory.Exists(dir)))
            Directory.CreateDirectory(dir);
        bridge.save_safetensors(filePath);
    }

    /// <summary>Save bridge weights for any bridge module</summary>
    public static void saveBridgeWeights(nn.Module<Tensor, Tensor> bridgeModule, string filePath)
    {
        var dir = Path.GetDirectoryName(filePath);
        if (!(string.IsNullOrEmpty(dir) || Directory.Exists(dir)))
            Directory.CreateDirectory(dir);
        // Accepts any of the three bridge types, because each is an nn.Module<Tensor, Tensor>.
        bridgeModule.save_safetensors(filePath);
    }

    /// <summary>
    /// Cross-modal attention: queries attend to keys/values
    /// with separate Q, K, V projections.
    /// </summary>
    [Serializable]
    public partial class CrossModalAttention : nn.Module<Tensor, Tensor, Tensor>
    {
        private long queryDim;
        private long numHeads;
        private long headDim;

        private Linear wq;
        private Linear wk;
        private Linear wv;
        private Linear wo;
    }

    /// <summary>
    /// QFormer layer: cross-attn to vision features + self-attn (own Q/K/V projections) + FFN
    /// </summary>
    [Serializable]
    public partial class QFormerLayer : nn.Module<Tensor, Tensor, Tensor>
    {
        private long queryDim;

        private CrossModalAttention crossAttn;
        private LayerNorm crossNorm;
        private Linear selfWq;
        private Linear selfWk;
        private Linear selfWv;
        private Linear selfWo;
        private LayerNorm selfNorm;
        private Linear ffnUp;
        private Linear ffnDown;
        private LayerNorm ffnNorm;

        /// <summary>
        /// numHeads times headDim must equal queryDim, because selfAttention reshapes the
        /// projections to that many heads and merges them back to width queryDim; for example,
        /// queryDim 768 with 12 heads needs headDim 64.
        /// </summary>
        private long numHeads;
        private long headDim;

        /// <summary>Self-attention: Q from queries, K/V from queries (not vision)</summary>
        private Tensor selfAttention(Tensor queries)
        {
            var batch = queries.shape[0];
            var v = queries.shape[1];

            // The view splits the last dimension into [numHeads, headDim], and the transpose gives
            // [batch, heads, seq, headDim] so that matmul runs separately for each head.
            var q = selfWq.forward(queries).view(new[] { batch, v, numHeads, headDim }).transpose(1L, 2L);
            var k = selfWk.forward(queries).view(new[] { batch, v, numHeads, headDim }).transpose(1L, 2L);
            var values = selfWv.forward(queries).view(new[] { batch, v, numHeads, headDim }).transpose(1L, 2L);

            // Dividing by the square root of headDim keeps the dot products from growing with
            // width; with headDim 64 the divisor is 8.
            var scale = (float)Math.Sqrt((double)headDim);
            // Scores have shape [batch, heads, v, v], one row for each query token.
            var scores = matmul(q, k.transpose(-2L, -1L)) / scale;
            // The softmax over the last dimension makes each query's weights over all tokens sum
            // to 1.
            var attn = nn.functional.softmax(scores, dim: -1L);
            var context = matmul(attn, values);

            // Transposing back produces a non-contiguous tensor, and view needs contiguous memory,
            // so contiguous() has to come first.
            var output = context.transpose(1L, 2L).contiguous().view(new[] { batch, v, queryDim });
            return selfWo.forward(output);
        }
    }

    /// <summary>QFormer Bridge: learnable queries cross-attend to vision features</summary>
    [Serializable]
    public partial class QFormerBridgeModule : nn.Module<Tensor, Tensor>
    {
        private long queryDim;
        private long numQueries;

        private Parameter queryTokens;
        private QFormerLayer[] layers;
        private Linear outputProj;
    }

    /// <summary>
    /// Perceiver bridge: learnable latents cross-attend, then self-attention refinements,
    /// then project to the target model dim.
    /// </summary>
    [Serializable]
    public partial class PerceiverBridgeModule : nn.Module<Tensor, Tensor>
    {
        private PerceiverConfig config;
        private long latentDim;
        private long numLatents;

        private Parameter latentTokens;
        private PerceiverCrossAttention[] crossAttns;
        private PerceiverSelfAttentionBlock[] selfBlocks;
        private Linear outputProj;
    }

    /// <summary>Cross-attention over vision kv</summary>
    [Serializable]
    public partial class PerceiverCrossAttention : nn.Module<Tensor, Tensor, Tensor>
    {
        private long latentDim;
        private long numHeads;
        private long headDim;

        private Linear wq;
        private Linear wk;
        private Linear wv;
        private Linear wo;
        private LayerNorm norm;
        private Dropout attnDropout;
    }

    /// <summary>Self-refinement block operating on latent vectors (no vision context)</summary>
    [Serializable]
    public partial class PerceiverSelfAttentionBlock : nn.Module<Tensor, Tensor>
    {
        private PerceiverConfig config;
        private long latentDim;
        private long numHeads;
        private long headDim;

        // per-layer holders for direct indexing in forward
        private LayerNorm[] selfAttnNorms;
        private Linear[] selfWqs;
        private Linear[] selfWks;
        private Linear[] selfWvs;
        private Linear[] selfWos;
        private LayerNorm[] ffnNorms;
        private Linear[] ffnUps;
        private Linear[] ffnDowns;
        private Dropout attnDropout;
        private Dropout ffnDropout;

        /// <summary>
        /// This is a pre-norm sublayer: attention runs on the normalized latents, but the residual
        /// is added to the raw latents. layerIdx must be a valid index into every per-layer array.
        /// </summary>
        private Tensor selfAttentionLayer(int layerIdx, Tensor latents)
        {
            var batch = latents.shape[0];
            var v = latents.shape[1];

            var normalized = selfAttnNorms[layerIdx].forward(latents);
            var wq = selfWqs[layerIdx];
            var wk = selfWks[layerIdx];
            var wv = selfWvs[layerIdx];
            var selfWoLayer = selfWos[layerIdx];

            var q = wq.forward(normalized).view(new[] { batch, v, numHeads, headDim }).transpose(1L, 2L);
            var k = wk.forward(normalized).view(new[] { batch, v, numHeads, headDim }).transpose(1L, 2L);
            var values = wv.forward(normalized).view(new[] { batch, v, numHeads, headDim }).transpose(1L, 2L);

            var scale = (float)Math.Sqrt((double)headDim);
            var scores = matmul(q, k.transpose(-2L, -1L)) / scale;
            // Dropout is applied to the attention weights, so it only has an effect while the
            // module is in training mode.
            var attn = attnDropout.forward(nn.functional.softmax(scores, dim: -1L));
            var context = matmul(attn, values);
            var output = context.transpose(1L, 2L).contiguous().view(new[] { batch, v, latentDim });
            // The residual sum keeps the shape [batch, v, latentDim].
            return latents + selfWoLayer.forward(output);
        }

        private Tensor ffnLayer(int layerIdx, Tensor latents)
        {
            var normalized = ffnNorms[layerIdx].forward(latents);
            var up = ffnUps[layerIdx];
            var down = ffnDowns[layerIdx];
            // The input is widened by ffnUps, passed through GELU, narrowed back by ffnDowns, and
            // then dropout is applied before the residual.
            var dropped = ffnDropout.forward(down.forward(nn.functional.gelu(up.forward(normalized))));
            return latents + dropped;
        }
    }
}
