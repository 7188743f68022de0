using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;

namespace Cyvivex
{
    public static partial class Vision
    {
        /// Patch embedding: conv2d that splits image into patches
        public partial class PatchEmbedding : torch.nn.Module<torch.Tensor, torch.Tensor>
        {
            /// <summary>
            /// Kernel and stride set to the patch size turn each patch into one embedding vector.
            /// </summary>
            internal Conv2d conv;
        }

        /// Single ViT encoder block (self-attention + MLP)
        public partial class ViTEncoderBlock : torch.nn.Module<torch.Tensor, torch.Tensor>
        {
            internal long hiddenDim;
            internal long numHeads;
            /// <summary>
            /// Expected to equal hiddenDim / numHeads so the heads together span the hidden width.
            /// </summary>
            internal long headDim;
            /// <summary>
            /// Two norms, one before attention and one before the MLP.
            /// </summary>
            internal LayerNorm ln1;
            internal LayerNorm ln2;
            internal Linear wq;
            internal Linear wk;
            internal Linear wv;
            internal Linear wo;
            internal Linear mlpUp;
            internal Linear mlpDown;
        }

        /// Full Vision Encoder: patch embed + CLS + positional encoding + ViT blocks + final norm
        public partial class VisionEncoder : torch.nn.Module<torch.Tensor, torch.Tensor>
        {
            internal PatchEmbedding patchEmbed;
            /// <summary>
            /// Learned token prepended to the patch sequence; posEmbed therefore needs one more
            /// position than the patch count.
            /// </summary>
            internal Parameter clsToken;
            internal Parameter posEmbed;
            internal ViTEncoderBlock[] blocks;
            internal LayerNorm finalNorm;
        }

        /// Vision Projection: maps ViT output to LM hidden dim
        public partial class VisionProjection : torch.nn.Module<torch.Tensor, torch.Tensor>
        {
            internal Types.VisionProjectionConfig config;
            /// <summary>
            /// Either linearLayer alone or mlpUp with mlpDown is expected to be set, depending on
            /// config.
            /// </summary>
            internal FSharpOption<Linear> linearLayer;
            internal FSharpOption<Linear> mlpUp;
            internal FSharpOption<Linear> mlpDown;
        }
    }
}
