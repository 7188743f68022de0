using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using TorchSharp;
using nn = TorchSharp.torch.nn;

namespace Cyvivex
{
  public static partial class Model
  {
    /// <summary>
    /// Common base of the attention variants (MultiHeadAttention, MultiHeadLatentAttention), so a
    /// transformer block can hold either one.
    /// </summary>
    [Serializable]
    public abstract partial class AttentionModule : nn.Module<torch.Tensor, torch.Tensor>
    {
      protected AttentionModule(string name) : base(name)
      {
      }
    }

    public partial class Int4KvQuantizer
    {
      /// <summary>
      /// Keys are quantized over their whole sequence; DequantizeKeys reads them back with the
      /// same group size.
      /// </summary>
      global::Cyvivex.Model.QuantizedTensor Model.IKvQuantizer.QuantizeKeys(torch.Tensor keys)
      {
        return QuantizeAlongDim(keys, this.groupSize);
      }
    }

    public partial class RMSNorm
    {
      /// <summary>
      /// Root-mean-square norm over the last dimension with a learnable scale (initialised to 1)
      /// and no bias. epsilon defaults to 1e-6 when None.
      /// </summary>
      public RMSNorm(string name, int dim, FSharpOption<float> epsilon) : base(name)
      {
        this.epsilon = epsilon == null ? 1e-6f : epsilon.Value;
        this.weight = nn.Parameter(torch.ones(dim));
        register_parameter("weight", this.weight);
        this.initCount = 1;
      }

      public override torch.Tensor forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor meanSquare = x.pow(2).mean(new long[] { -1L }, true);
        return x * torch.rsqrt(meanSquare + this.epsilon) * this.weight;
      }
    }

    public partial class FeedForward
    {
      /// <summary>
      /// SwiGLU uses three bias-free projections (swigluGate, swigluUp: embDim → hiddenDim;
      /// swigluDown: hiddenDim → embDim). GELU (and an unresolved Auto) uses geluUp/geluDown with bias.
      /// </summary>
      public FeedForward(string name, int embDim, int hiddenDim, Types.ActivationType activationType, float dropRate) : base(name)
      {
        this.@this = new FSharpRef<FeedForward>(this);
        this.activationType = activationType;
        this.layers = new Dictionary<string, nn.Module<torch.Tensor, torch.Tensor>>();
        if (activationType.IsSwiGLU)
        {
          this.layers["swigluGate"] = nn.Linear(embDim, hiddenDim, false);
          this.layers["swigluUp"] = nn.Linear(embDim, hiddenDim, false);
          this.layers["swigluDown"] = nn.Linear(hiddenDim, embDim, false);
        }
        else
        {
          this.layers["geluUp"] = nn.Linear(embDim, hiddenDim, true);
          this.layers["geluDown"] = nn.Linear(hiddenDim, embDim, true);
        }
        this.dropout = nn.Dropout(dropRate);
        foreach (KeyValuePair<string, nn.Module<torch.Tensor, torch.Tensor>> kvp in this.layers)
        {
          register_module(kvp.Key, kvp.Value);
        }
        register_module("dropout", this.dropout);
        this.initCount = 1;
      }

      public override torch.Tensor forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor output;
        if (this.activationType.IsSwiGLU)
        {
          torch.Tensor gated = nn.functional.silu(this.layers["swigluGate"].forward(x)) * this.layers["swigluUp"].forward(x);
          output = this.layers["swigluDown"].forward(gated);
        }
        else
        {
          output = this.layers["geluDown"].forward(nn.functional.gelu(this.layers["geluUp"].forward(x)));
        }
        return this.dropout.forward(output);
      }
    }

    public partial class MoeRouter
    {
      /// <summary>A bias-free linear gate from embDim to numExperts.</summary>
      public MoeRouter(string name, int embDim, int numExperts, int activeExperts) : base(name)
      {
        this.numExperts = numExperts;
        this.activeExperts = activeExperts;
        this.gate = nn.Linear(embDim, numExperts, false);
        register_module("gate", this.gate);
        this.initCount = 1;
      }

      /// <summary>
      /// Returns (weights, indices, probs): the top activeExperts routing weights renormalised to
      /// sum to 1 per token, the chosen expert indices, and the full softmax over experts (for the
      /// load-balancing loss). Shapes: [..., activeExperts] twice and [..., numExperts].
      /// </summary>
      public override Tuple<torch.Tensor, torch.Tensor, torch.Tensor> forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor logits = this.gate.forward(x);
        torch.Tensor probs = torch.nn.functional.softmax(logits, -1);
        var (topValues, topIndices) = probs.topk(this.activeExperts, -1, true, true);
        torch.Tensor weights = topValues / topValues.sum(-1, true);
        return Tuple.Create(weights, topIndices, probs);
      }
    }


    /// <summary>
    /// Boolean [seqLen, seqLen] mask, true where a query may attend: lower-triangular for
    /// FullCausal (and an unresolved Auto), the sliding window with global tokens otherwise.
    /// </summary>
    public static torch.Tensor createAttentionMask(int seqLen, Types.AttentionPattern pattern)
    {
      if (pattern.IsSlidingWindowWithGlobal)
      {
        return buildSlidingGlobalMask(pattern, seqLen, null);
      }
      return torch.ones(new long[] { seqLen, seqLen }, torch.ScalarType.Bool).tril(0);
    }

    public partial class TransformerBlock
    {
      /// <summary>
      /// Children: norm1, attn (latent attention when the config asks for MLA, else multi-head
      /// attention), norm2 and ffn.
      /// </summary>
      public TransformerBlock(string name, Types.ModelConfig config) : base(name)
      {
        this.norm1 = createNorm("norm1", config.EmbDim, config.NormType);
        this.attn = config.AttentionType.IsMLA
          ? (AttentionModule)new MultiHeadLatentAttention("attn", config)
          : new MultiHeadAttention("attn", config);
        this.norm2 = createNorm("norm2", config.EmbDim, config.NormType);
        this.ffn = new FeedForward("ffn", config.EmbDim, config.FfnHiddenDim, config.ActivationType, config.DropRate);
        register_module("norm1", this.norm1);
        register_module("attn", this.attn);
        register_module("norm2", this.norm2);
        register_module("ffn", this.ffn);
        this.initCount = 1;
      }
      /// <summary>Pre-norm residual block: x + attn(norm1(x)), then + ffn(norm2(·)).</summary>
      public override torch.Tensor forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor afterAttn = x + this.attn.forward(this.norm1.forward(x));
        return afterAttn + this.ffn.forward(this.norm2.forward(afterAttn));
      }
    }
  }
}
