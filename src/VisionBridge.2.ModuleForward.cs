/*
 * Turns a variable number of vision tokens into a fixed number of learned tokens through one of
 * two bridges. QFormerBridgeModule passes learned queries through QFormerLayers (cross-attention,
 * self-attention and feed-forward, each post-norm) and then projects them to OutputDim.
 * PerceiverBridgeModule runs learned latents through paired rounds of PerceiverCrossAttention and
 * PerceiverSelfAttentionBlock before its own projection. multiHeadAttend is the scaled dot-product
 * step that both cross-attention classes share. The output length is set by the number of queries
 * or latents, not by the number of vision tokens.
 */
using System;
using System.Linq;
using TorchSharp;
using TorchSharp.Modules;
using static TorchSharp.torch;
using static Cyvivex.Types;

namespace Cyvivex;

public static partial class VisionBridge
{
    /// Scaled dot-product attention over [batch, heads, len, headDim] tensors, heads merged back
    /// into [batch, queryLen, heads * headDim]. No mask: every query sees every key.
    internal static Tensor multiHeadAttend(Tensor q, Tensor k, Tensor v, long headDim, long outDim, Func<Tensor, Tensor> onWeights)
    {
        // With a headDim of 64 the scale is 8; the scores are divided by it before softmax.
        var scale = (float)Math.Sqrt((double)headDim);
        var scores = matmul(q, k.transpose(-2L, -1L)) / scale;
        var attn = nn.functional.softmax(scores, dim: -1L);
        // The optional hook runs on the softmax probabilities before they weight the values. The
        // Perceiver passes dropout here, and CrossModalAttention passes null to skip it.
        if (onWeights != null)
            attn = onWeights(attn);
        var context = matmul(attn, v);
        // After the transpose, q.shape[2] is the query length. outDim must equal heads × headDim
        // for the view to succeed, and contiguous is needed because the transpose leaves a layout
        // view cannot reshape.
        return context.transpose(1L, 2L).contiguous().view(new[] { q.shape[0], q.shape[2], outDim });
    }

    public partial class CrossModalAttention
    {
        public CrossModalAttention(string name, long queryDim, long kvDim, long numHeads) : base(name)
        {
            this.queryDim = queryDim;
            this.numHeads = numHeads;
            // Keys and values are projected from kvDim into queryDim, so both sides share headDim;
            // numHeads must divide queryDim.
            this.headDim = queryDim / numHeads;
            wq = nn.Linear(queryDim, queryDim);
            wk = nn.Linear(kvDim, queryDim);
            wv = nn.Linear(kvDim, queryDim);
            wo = nn.Linear(queryDim, queryDim);
            RegisterComponents();
        }

        /// queries [batch, numQueries, queryDim] attend to keysValues [batch, tokens, kvDim].
        public override Tensor forward(Tensor queries, Tensor keysValues)
        {
            var batch = queries.shape[0];
            var nq = queries.shape[1];
            var nk = keysValues.shape[1];
            // nq and nk may differ: 32 queries attending to 257 vision tokens give scores of shape
            // [b, H, 32, 257].
            var q = wq.forward(queries).view(new[] { batch, nq, numHeads, headDim }).transpose(1L, 2L);
            var k = wk.forward(keysValues).view(new[] { batch, nk, numHeads, headDim }).transpose(1L, 2L);
            var v = wv.forward(keysValues).view(new[] { batch, nk, numHeads, headDim }).transpose(1L, 2L);
            return wo.forward(multiHeadAttend(q, k, v, headDim, queryDim, null));
        }
    }

    public partial class QFormerLayer
    {
        public QFormerLayer(string name, QFormerConfig config) : base(name)
        {
            queryDim = config.QueryDim;
            numHeads = config.NumHeads;
            headDim = queryDim / numHeads;
            // The cross-attention's key and value width is VisionInputDim, the width of the
            // incoming vision features.
            crossAttn = new CrossModalAttention("crossAttn", queryDim, config.VisionInputDim, numHeads);
            crossNorm = nn.LayerNorm(queryDim);
            selfWq = nn.Linear(queryDim, queryDim);
            selfWk = nn.Linear(queryDim, queryDim);
            selfWv = nn.Linear(queryDim, queryDim);
            selfWo = nn.Linear(queryDim, queryDim);
            selfNorm = nn.LayerNorm(queryDim);
            ffnUp = nn.Linear(queryDim, config.FeedForwardDim);
            ffnDown = nn.Linear(config.FeedForwardDim, queryDim);
            ffnNorm = nn.LayerNorm(queryDim);
            RegisterComponents();
        }

        /// Post-norm sublayers, each with a residual: cross-attention to the vision features,
        /// self-attention among the queries, then the GELU feed-forward.
        public override Tensor forward(Tensor queries, Tensor visionFeatures)
        {
            // Post-norm: each LayerNorm is applied to the residual sum. Cross-attention comes
            // first, so the queries take in the image before they mix among themselves.
            var afterCross = crossNorm.forward(queries + crossAttn.forward(queries, visionFeatures));
            var afterSelf = selfNorm.forward(afterCross + selfAttention(afterCross));
            var ffn = ffnDown.forward(nn.functional.gelu(ffnUp.forward(afterSelf)));
            return ffnNorm.forward(afterSelf + ffn);
        }
    }

    public partial class QFormerBridgeModule
    {
        public QFormerBridgeModule(string name, QFormerConfig config) : base(name)
        {
            queryDim = config.QueryDim;
            numQueries = config.NumQueries;
            // One set of query tokens shared by all samples, expanded per batch in forward; the
            // 0.02 factor keeps the random start small.
            queryTokens = new Parameter(randn(1L, numQueries, queryDim) * 0.02f);
            layers = Enumerable.Range(0, config.NumLayers)
                .Select(i => new QFormerLayer("layers_" + i, config))
                .ToArray();
            outputProj = nn.Linear(queryDim, config.OutputDim);
            RegisterComponents();
            // Layers are registered by hand as "layers_i", which sets their parameter names.
            for (int i = 0; i < layers.Length; i++)
                register_module("layers_" + i, layers[i]);
        }

        /// visionFeatures [batch, tokens, visionInputDim] -> [batch, numQueries, outputDim]
        public override Tensor forward(Tensor visionFeatures)
        {
            var batch = visionFeatures.shape[0];
            // expand views the shared queries for each sample without copying, so every sample's
            // gradient reaches the same parameter.
            var queries = queryTokens.expand(batch, -1L, -1L);
            foreach (var layer in layers)
                queries = layer.forward(queries, visionFeatures);
            // The result always has numQueries tokens, whether the image gave 50 or 577 tokens.
            return outputProj.forward(queries);
        }
    }

    public partial class PerceiverBridgeModule
    {
        public PerceiverBridgeModule(string name, PerceiverConfig config) : base(name)
        {
            this.config = config;
            latentDim = config.LatentDim;
            numLatents = config.NumLatents;
            latentTokens = new Parameter(randn(1L, numLatents, latentDim) * 0.02f);
            // Both arrays are sized by NumCrossAttentionLayers, so each cross round has exactly
            // one self-attention block. forward indexes both arrays with the same i, so the two
            // lengths must stay equal.
            crossAttns = Enumerable.Range(0, config.NumCrossAttentionLayers)
                .Select(i => new PerceiverCrossAttention("crossAttns_" + i, latentDim, config.VisionInputDim, config.NumHeads, config.Dropout))
                .ToArray();
            selfBlocks = Enumerable.Range(0, config.NumCrossAttentionLayers)
                .Select(i => new PerceiverSelfAttentionBlock("selfBlocks_" + i, config))
                .ToArray();
            outputProj = nn.Linear(latentDim, config.OutputDim);
            RegisterComponents();
            // Manual registration names the modules "crossAttns_i" and "selfBlocks_i", which sets
            // their parameter names.
            for (int i = 0; i < crossAttns.Length; i++)
                register_module("crossAttns_" + i, crossAttns[i]);
            for (int i = 0; i < selfBlocks.Length; i++)
                register_module("selfBlocks_" + i, selfBlocks[i]);
        }

        /// Each round: latents read the vision tokens, then refine among themselves.
        /// visionFeatures [batch, tokens, visionInputDim] -> [batch, numLatents, outputDim]
        public override Tensor forward(Tensor visionFeatures)
        {
            var batch = visionFeatures.shape[0];
            var latents = latentTokens.expand(batch, -1L, -1L);
            // Alternating the steps lets each round's latents, already refined, read the vision
            // tokens again.
            for (int i = 0; i < crossAttns.Length; i++)
            {
                latents = crossAttns[i].forward(latents, visionFeatures);
                latents = selfBlocks[i].forward(latents);
            }
            return outputProj.forward(latents);
        }
    }

    public partial class PerceiverCrossAttention
    {
        public PerceiverCrossAttention(string name, long latentDim, long kvDim, long numHeads, float dropout) : base(name)
        {
            this.latentDim = latentDim;
            this.numHeads = numHeads;
            this.headDim = latentDim / numHeads;
            wq = nn.Linear(latentDim, latentDim);
            wk = nn.Linear(kvDim, latentDim);
            wv = nn.Linear(kvDim, latentDim);
            wo = nn.Linear(latentDim, latentDim);
            norm = nn.LayerNorm(latentDim);
            // The dropout is applied to attention probabilities through the onWeights hook; as a
            // TorchSharp Dropout it acts only in training mode.
            attnDropout = nn.Dropout(dropout);
            RegisterComponents();
        }

        /// Pre-norm on the latents, residual on the raw latents.
        public override Tensor forward(Tensor latents, Tensor visionFeatures)
        {
            var batch = latents.shape[0];
            var nq = latents.shape[1];
            var nk = visionFeatures.shape[1];
            // Only the latents are normalised. The vision features go into wk and wv as given.
            var normalized = norm.forward(latents);
            var q = wq.forward(normalized).view(new[] { batch, nq, numHeads, headDim }).transpose(1L, 2L);
            var k = wk.forward(visionFeatures).view(new[] { batch, nk, numHeads, headDim }).transpose(1L, 2L);
            var v = wv.forward(visionFeatures).view(new[] { batch, nk, numHeads, headDim }).transpose(1L, 2L);
            // The dropout's forward method is passed as the Func hook.
            var context = multiHeadAttend(q, k, v, headDim, latentDim, attnDropout.forward);
            // This class has no feed-forward step; the self-attention block paired with it in
            // PerceiverBridgeModule supplies one.
            return latents + wo.forward(context);
        }
    }

    public partial class PerceiverSelfAttentionBlock
    {
        public PerceiverSelfAttentionBlock(string name, PerceiverConfig config) : base(name)
        {
            this.config = config;
            latentDim = config.LatentDim;
            numHeads = config.NumHeads;
            headDim = latentDim / numHeads;
            // Each block holds n layers, and the feed-forward widens the latents fourfold, for
            // example 512 to 2048.
            int n = config.NumSelfAttentionLayers;
            long ffnDim = latentDim * 4L;
            // Parallel arrays, all of length n, one entry per layer, indexed by layer number.
            selfAttnNorms = Enumerable.Range(0, n).Select(_ => nn.LayerNorm(latentDim)).ToArray();
            selfWqs = Enumerable.Range(0, n).Select(_ => nn.Linear(latentDim, latentDim)).ToArray();
            selfWks = Enumerable.Range(0, n).Select(_ => nn.Linear(latentDim, latentDim)).ToArray();
            selfWvs = Enumerable.Range(0, n).Select(_ => nn.Linear(latentDim, latentDim)).ToArray();
            selfWos = Enumerable.Range(0, n).Select(_ => nn.Linear(latentDim, latentDim)).ToArray();
            ffnNorms = Enumerable.Range(0, n).Select(_ => nn.LayerNorm(latentDim)).ToArray();
            ffnUps = Enumerable.Range(0, n).Select(_ => nn.Linear(latentDim, ffnDim)).ToArray();
            ffnDowns = Enumerable.Range(0, n).Select(_ => nn.Linear(ffnDim, latentDim)).ToArray();
            attnDropout = nn.Dropout(config.Dropout);
            ffnDropout = nn.Dropout(config.Dropout);
            RegisterComponents();
            // Each layer's modules are registered under names like "ffnUps_0", so the parameters
            // appear as "ffnUps_0.weight".
            for (int i = 0; i < n; i++)
            {
                register_module("selfAttnNorms_" + i, selfAttnNorms[i]);
                register_module("selfWqs_" + i, selfWqs[i]);
                register_module("selfWks_" + i, selfWks[i]);
                register_module("selfWvs_" + i, selfWvs[i]);
                register_module("selfWos_" + i, selfWos[i]);
                register_module("ffnNorms_" + i, ffnNorms[i]);
                register_module("ffnUps_" + i, ffnUps[i]);
                register_module("ffnDowns_" + i, ffnDowns[i]);
            }
        }

        /// Each layer: pre-norm self-attention, then pre-norm feed-forward, both residual.
        public override Tensor forward(Tensor latents)
        {
            var x = latents;
            // selfWqs.Length equals n; layer i uses the i-th entry of every parallel array.
            for (int i = 0; i < selfWqs.Length; i++)
            {
                x = selfAttentionLayer(i, x);
                x = ffnLayer(i, x);
            }
            return x;
        }
    }
}
