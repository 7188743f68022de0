/*
 * Implements a small ViT-style image encoder and a projection of its features into ModelDim.
 * PatchEmbedding turns each image into a sequence of patch vectors. VisionEncoder puts a learned
 * CLS token in front, adds learned position embeddings, runs the ViTEncoderBlock stack and ends
 * with a LayerNorm. VisionProjection maps the features with either one linear layer or a two-layer
 * GELU MLP. copyClipWeights fills the encoder from a safetensors file by mapping CLIP key names
 * onto the parameter names these constructors register, so module names such as "patchEmbed",
 * "blocks_i", "ln1" and "wq" must stay in step with that mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;
using TorchSharp.PyBridge;

namespace Cyvivex
{
    public static partial class Vision
    {
        public partial class PatchEmbedding
        {
            /// Bias-free, like the CLIP patch embedding whose weights loadClipWeights copies in.
            public PatchEmbedding(string name, long numChannels, long patchSize, long hiddenDim) : base(name)
            {
                // Kernel and stride are both patchSize, so the patches do not overlap: a 224-pixel
                // image with 16-pixel patches gives a 14×14 grid, and the output is [batch,
                // hiddenDim, 14, 14].
                conv = torch.nn.Conv2d(numChannels, hiddenDim, patchSize, stride: patchSize, bias: false);
                // Registers conv as a submodule, which gives its weight the name
                // "patchEmbed.conv.weight" that copyClipWeights targets.
                RegisterComponents();
            }

            /// [batch, channels, H, W] -> [batch, numPatches, hiddenDim]
            public override torch.Tensor forward(torch.Tensor images)
            {
                using var patches = conv.forward(images);
                // flatten(2) merges the two grid axes, so [b, hidden, 14, 14] becomes [b, hidden,
                // 196]; the transpose then puts patches before channels.
                using var flat = patches.flatten(2L);
                return flat.transpose(1L, 2L);
            }
        }

        public partial class ViTEncoderBlock
        {
            public ViTEncoderBlock(string name, long hiddenDim, long numHeads, long mlpDim) : base(name)
            {
                this.hiddenDim = hiddenDim;
                this.numHeads = numHeads;
                // Integer division: with 768 and 12 heads, headDim is 64. If numHeads does not
                // divide hiddenDim, the view calls in forward fail, because numHeads × headDim
                // falls short of hiddenDim.
                this.headDim = hiddenDim / numHeads;
                ln1 = torch.nn.LayerNorm(hiddenDim);
                ln2 = torch.nn.LayerNorm(hiddenDim);
                wq = torch.nn.Linear(hiddenDim, hiddenDim);
                wk = torch.nn.Linear(hiddenDim, hiddenDim);
                wv = torch.nn.Linear(hiddenDim, hiddenDim);
                wo = torch.nn.Linear(hiddenDim, hiddenDim);
                mlpUp = torch.nn.Linear(hiddenDim, mlpDim);
                mlpDown = torch.nn.Linear(mlpDim, hiddenDim);
                RegisterComponents();
            }

            /// Pre-norm block: x + attn(ln1 x), then + mlp(ln2 x). Attention is bidirectional (no mask).
            public override torch.Tensor forward(torch.Tensor x)
            {
                long batch = x.shape[0];
                long seq = x.shape[1];
                var normed = ln1.forward(x);
                // Splits the last axis into heads and moves heads ahead of the sequence, [b, seq,
                // H, d] to [b, H, seq, d], so each matmul below runs per head.
                var q = wq.forward(normed).view(batch, seq, numHeads, headDim).transpose(1L, 2L);
                var k = wk.forward(normed).view(batch, seq, numHeads, headDim).transpose(1L, 2L);
                var v = wv.forward(normed).view(batch, seq, numHeads, headDim).transpose(1L, 2L);
                // Gives scores of shape [b, H, seq, seq], scaled by the square root of headDim (8
                // for a headDim of 64).
                var scores = torch.matmul(q, k.transpose(-2L, -1L)) / (float)Math.Sqrt((double)headDim);
                var attn = torch.nn.functional.softmax(scores, -1L);
                // The transpose leaves a layout that view cannot reshape, so contiguous is needed
                // before the heads are merged back into hiddenDim.
                var context = torch.matmul(attn, v).transpose(1L, 2L).contiguous().view(batch, seq, hiddenDim);
                var h = x + wo.forward(context);
                var mlp = mlpDown.forward(torch.nn.functional.gelu(mlpUp.forward(ln2.forward(h))));
                return h + mlp;
            }
        }

        public partial class VisionEncoder
        {
            public VisionEncoder(string name, Types.VisionConfig config) : base(name)
            {
                // Integer division drops leftover pixels: 224/16 gives 14, so there are 196
                // patches. 230/16 also gives 14, which matches the 14 positions the stride-16
                // convolution yields for 230 pixels.
                long numPatches = (long)(config.ImageSize / config.PatchSize) * (config.ImageSize / config.PatchSize);
                patchEmbed = new PatchEmbedding("patchEmbed", config.NumChannels, config.PatchSize, config.HiddenDim);
                clsToken = new Parameter(torch.randn(1L, 1L, config.HiddenDim) * 0.02f);
                // One row more than numPatches, for the CLS token at position 0 (197 rows for 196
                // patches).
                posEmbed = new Parameter(torch.randn(1L, numPatches + 1L, config.HiddenDim) * 0.02f);
                blocks = Enumerable.Range(0, config.NumLayers)
                    .Select(i => new ViTEncoderBlock("blocks_" + i, config.HiddenDim, config.NumHeads, config.MlpDim))
                    .ToArray();
                finalNorm = torch.nn.LayerNorm(config.HiddenDim);
                RegisterComponents();
                // Each block is registered by hand as "blocks_i", so its parameters carry the
                // "blocks_i." prefix that copyClipWeights builds.
                for (int i = 0; i < blocks.Length; i++)
                    register_module("blocks_" + i, blocks[i]);
            }

            /// [batch, channels, H, W] -> [batch, 1 + numPatches, hiddenDim] (CLS first).
            public override torch.Tensor forward(torch.Tensor images)
            {
                var patches = patchEmbed.forward(images);
                long batch = patches.shape[0];
                // expand gives a view of the one CLS parameter for each sample without copying it,
                // so gradients from the whole batch gather in it.
                var cls = clsToken.expand(batch, -1L, -1L);
                // Concatenating on axis 1 puts CLS first. posEmbed [1, N+1, hidden] broadcasts
                // over the batch, which holds only when the image yields exactly the numPatches
                // worked out in the constructor.
                var x = torch.cat(new[] { cls, patches }, 1L) + posEmbed;
                foreach (var block in blocks)
                    x = block.forward(x);
                return finalNorm.forward(x);
            }
        }

        public partial class VisionProjection
        {
            public VisionProjection(string name, Types.VisionProjectionConfig config) : base(name)
            {
                this.config = config;
                // The MLP path is VisionDim to ModelDim, GELU, then ModelDim to ModelDim; the
                // other path is one VisionDim to ModelDim linear layer.
                if (config.UseMlp)
                {
                    var up = torch.nn.Linear(config.VisionDim, config.ModelDim);
                    var down = torch.nn.Linear(config.ModelDim, config.ModelDim);
                    // The unused path is left as None; forward relies on this to pick the mode.
                    linearLayer = FSharpOption<Linear>.None;
                    mlpUp = FSharpOption<Linear>.Some(up);
                    mlpDown = FSharpOption<Linear>.Some(down);
                    // The layers sit inside F# options, so they are registered here by name.
                    register_module("mlpUp", up);
                    register_module("mlpDown", down);
                }
                else
                {
                    var linear = torch.nn.Linear(config.VisionDim, config.ModelDim);
                    linearLayer = FSharpOption<Linear>.Some(linear);
                    mlpUp = FSharpOption<Linear>.None;
                    mlpDown = FSharpOption<Linear>.None;
                    register_module("linearLayer", linear);
                }
            }

            /// [batch, tokens, visionDim] -> [batch, tokens, modelDim]
            public override torch.Tensor forward(torch.Tensor visionFeatures)
            {
                // A non-null linearLayer means the linear mode. Otherwise the constructor has set
                // both MLP options to Some.
                if (linearLayer != null)
                    return linearLayer.Value.forward(visionFeatures);
                return mlpDown.Value.forward(torch.nn.functional.gelu(mlpUp.Value.forward(visionFeatures)));
            }
        }

        /// Copies the CLIP vision-tower tensors (Hugging Face key layout) into the encoder's
        /// parameters. Counts the copied tensors; an Error only when nothing could be copied.
        internal static FSharpResult<int, string> copyClipWeights(VisionEncoder encoder, string safetensorsPath, Types.VisionConfig config, Unit unitVar)
        {
            Dictionary<string, torch.Tensor> stateDict;
            try
            {
                // A file that cannot be read becomes an Error result carrying the path and the
                // exception message, and nothing is thrown.
                stateDict = Safetensors.LoadStateDict(safetensorsPath);
            }
            catch (Exception ex)
            {
                return FSharpResult<int, string>.NewError("Failed to read safetensors file " + safetensorsPath + ": " + ex.Message);
            }

            // Maps each dotted parameter name, as produced by the registrations above, to its
            // tensor.
            var paramsByName = MapModule.OfSeq(encoder.named_parameters().Select(p => Tuple.Create(p.name, p.parameter)));
            // Mutable ref cells, shared by every CopyToParam call, that hold the running count and
            // the list of names not copied.
            var loaded = new FSharpRef<int>(0);
            var missing = new FSharpRef<FSharpList<string>>(FSharpList<string>.Empty);
            const string prefix = "vision_model.";

            // Runs the copies into the parameters under no_grad, so autograd does not record them.
            using (torch.no_grad())
            {
                // The patch convolution has no bias, so only its weight is mapped.
                CopyToParam(stateDict, paramsByName, loaded, missing, prefix + "embeddings.patch_embedding.weight", "patchEmbed.conv.weight");
                CopyToParam(stateDict, paramsByName, loaded, missing, prefix + "embeddings.class_embedding", "clsToken");
                CopyToParam(stateDict, paramsByName, loaded, missing, prefix + "embeddings.position_embedding.weight", "posEmbed");
                // Each layer tries 16 keys (8 sublayers, weight and bias). For example,
                // "vision_model.encoder.layers.0.self_attn.q_proj.weight" goes to
                // "blocks_0.wq.weight". With 12 layers, 3 + 192 + 2 = 197 copies are tried.
                for (int i = 0; i < config.NumLayers; i++)
                {
                    string clipLayer = prefix + "encoder.layers." + i + ".";
                    string block = "blocks_" + i + ".";
                    foreach (var (clipName, ourName) in new[]
                             {
                                 ("layer_norm1", "ln1"), ("layer_norm2", "ln2"),
                                 ("self_attn.q_proj", "wq"), ("self_attn.k_proj", "wk"),
                                 ("self_attn.v_proj", "wv"), ("self_attn.out_proj", "wo"),
                                 ("mlp.fc1", "mlpUp"), ("mlp.fc2", "mlpDown")
                             })
                    {
                        CopyToParam(stateDict, paramsByName, loaded, missing, clipLayer + clipName + ".weight", block + ourName + ".weight");
                        CopyToParam(stateDict, paramsByName, loaded, missing, clipLayer + clipName + ".bias", block + ourName + ".bias");
                    }
                }
                CopyToParam(stateDict, paramsByName, loaded, missing, prefix + "post_layernorm.weight", "finalNorm.weight");
                CopyToParam(stateDict, paramsByName, loaded, missing, prefix + "post_layernorm.bias", "finalNorm.bias");
            }

            // The tensors read from the file are disposed once copying ends, whether or not any
            // were used.
            foreach (var t in stateDict.Values)
                t.Dispose();

            // A partial load still returns Ok with its count; only zero copies returns an Error
            // that lists the names not found.
            if (loaded.Value == 0)
                return FSharpResult<int, string>.NewError("No CLIP weights loaded: " + string.Join("; ", ListModule.Reverse(missing.Value)));
            return FSharpResult<int, string>.NewOk(loaded.Value);
        }
    }
}
