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
  /// <summary>
  /// LoRA adapters: a frozen projection W (out × in) gets a trainable low-rank update, so it
  /// computes x·Wᵀ + b + scaling · (dropout(x)·Aᵀ)·Bᵀ with A (rank × in), B (out × rank) and
  /// scaling = alpha / rank. B starts at zero, so a freshly attached adapter leaves the model
  /// unchanged. Adapters are saved as lora_adapters.safetensors with three tensors per adapted
  /// projection, named after the projection's path in the model's state_dict (e.g. block0.attn.wQ):
  /// "{path}.lora_A", "{path}.lora_B" and "{path}.lora_scaling" (one float). Merging folds them into
  /// the base weight: "{path}.weight" += scaling · B·A.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Lora
  {
    /// <summary>
    /// A linear projection with a LoRA adapter. The base weight and bias keep the names "weight"
    /// and "bias", so the wrapped model's state_dict keeps the base checkpoint's keys and adds
    /// "lora_A" and "lora_B" beside them.
    /// </summary>
    public sealed class LoraLinear : torch.nn.Module<torch.Tensor, torch.Tensor>
    {
      internal readonly Parameter weight;
      internal readonly Parameter bias;
      internal readonly Parameter loraA;
      internal readonly Parameter loraB;
      internal readonly Dropout dropout;

      public float Scaling { get; }

      public int Rank { get; }

      public LoraLinear(string name, Linear baseLinear, int rank, float alpha, float dropoutRate) : base(name)
      {
        this.weight = baseLinear.weight;
        this.bias = baseLinear.bias;
        this.weight.requires_grad = false;
        if (this.bias is not null)
        {
          this.bias.requires_grad = false;
        }
        long outFeatures = this.weight.shape[0];
        long inFeatures = this.weight.shape[1];
        this.Rank = rank;
        this.Scaling = alpha / rank;
        var device = this.weight.device;
        var dtype = this.weight.dtype;
        this.loraA = new Parameter(torch.empty(new long[] { rank, inFeatures }, dtype, device), true);
        this.loraB = new Parameter(torch.zeros(new long[] { outFeatures, rank }, dtype, device), true);
        using (torch.no_grad())
        {
          torch.nn.init.kaiming_uniform_(this.loraA, Math.Sqrt(5.0));
        }
        this.dropout = torch.nn.Dropout(dropoutRate);
        register_parameter("weight", this.weight);
        if (this.bias is not null)
        {
          register_parameter("bias", this.bias);
        }
        register_parameter("lora_A", this.loraA);
        register_parameter("lora_B", this.loraB);
        register_module("dropout", this.dropout);
      }

      public override torch.Tensor forward(torch.Tensor x)
      {
        torch.Tensor baseOut = torch.nn.functional.linear(x, this.weight, this.bias);
        torch.Tensor update = torch.nn.functional.linear(torch.nn.functional.linear(this.dropout.forward(x), this.loraA), this.loraB);
        return baseOut + update * (double)this.Scaling;
      }
    }

    /// <summary>
    /// The child names a target stands for: multi-head attention wQ/wK/wV/wO, latent attention
    /// wUQ/wUK/wUV/wO, feed-forward swigluGate/swigluUp/swigluDown (SwiGLU) or geluUp/geluDown
    /// (GELU has no gate).
    /// </summary>
    internal static string[] childNames(Types.LoraTarget target)
    {
      switch (target.Tag)
      {
        case Types.LoraTarget.Tags.QueryProjection: return new[] { "wQ", "wUQ" };
        case Types.LoraTarget.Tags.KeyProjection: return new[] { "wK", "wUK" };
        case Types.LoraTarget.Tags.ValueProjection: return new[] { "wV", "wUV" };
        case Types.LoraTarget.Tags.OutputProjection: return new[] { "wO" };
        case Types.LoraTarget.Tags.FfnGate: return new[] { "swigluGate" };
        case Types.LoraTarget.Tags.FfnUp: return new[] { "swigluUp", "geluUp" };
        default: return new[] { "swigluDown", "geluDown" };
      }
    }

    internal static int wrapProjections(
      Dictionary<string, torch.nn.Module<torch.Tensor, torch.Tensor>> projections,
      Action<string, torch.nn.Module<torch.Tensor, torch.Tensor>> replace,
      string[] wanted,
      Types.LoraConfig config)
    {
      int count = 0;
      foreach (string child in wanted)
      {
        if (projections.TryGetValue(child, out var existing) && existing is Linear linear)
        {
          replace(child, new LoraLinear(child, linear, config.Rank, config.Alpha, config.Dropout));
          count++;
        }
      }
      return count;
    }

    internal static int wrapFeedForward(Model.FeedForward ffn, string[] wanted, Types.LoraConfig config) =>
      wrapProjections(ffn.layers, ffn.ReplaceLayer, wanted, config);

    internal static int wrapAttention(Model.AttentionModule attn, string[] wanted, Types.LoraConfig config)
    {
      switch (attn)
      {
        case Model.MultiHeadAttention mha:
          return wrapProjections(mha.projections, mha.ReplaceProjection, wanted, config);
        case Model.MultiHeadLatentAttention mla:
          return wrapProjections(mla.projections, mla.ReplaceProjection, wanted, config);
        default:
          return 0;
      }
    }

    /// <summary>
    /// Freezes every parameter of the model, then replaces the config's target projections of
    /// every block (dense or MoE; in MoE blocks the feed-forward targets are the experts'
    /// projections) with LoraLinear adapters. Returns the number of adapted projections.
    /// </summary>
    public static int applyLora(Model.CyvivexModel model, Types.LoraConfig config)
    {
      foreach (Parameter p in model.parameters())
      {
        p.requires_grad = false;
      }
      string[] wanted = config.TargetModules.SelectMany(childNames).Distinct().ToArray();
      int count = 0;
      foreach (Model.TransformerBlockChoice block in model.Blocks)
      {
        if (block is Model.TransformerBlockChoice.DenseBlock dense)
        {
          count += wrapAttention(dense.item.attn, wanted, config);
          count += wrapFeedForward(dense.item.ffn, wanted, config);
        }
        else if (block is Model.TransformerBlockChoice.MoeBlock moe)
        {
          count += wrapAttention(moe.item.attn, wanted, config);
          foreach (Model.FeedForward expert in moe.item.moe.experts)
          {
            count += wrapFeedForward(expert, wanted, config);
          }
        }
      }
      if (count == 0)
      {
        string targets = string.Join(", ", config.TargetModules.Select(t => t.ToString()));
        throw new InvalidOperationException($"No projection of the model matches the LoRA targets ({targets})");
      }
      return count;
    }

    /// <summary>The adapters of the model with their state_dict paths, in module order.</summary>
    public static Tuple<string, LoraLinear>[] adapters(Model.CyvivexModel model) =>
      model.named_modules()
        .Where(m => m.module is LoraLinear)
        .Select(m => Tuple.Create(m.name, (LoraLinear)m.module))
        .ToArray();

    /// <summary>The trainable parameters: lora_A and lora_B of every adapter.</summary>
    public static Parameter[] trainableParameters(Model.CyvivexModel model) =>
      adapters(model).SelectMany(a => new[] { a.Item2.loraA, a.Item2.loraB }).ToArray();

    /// <summary>The tensors lora_adapters.safetensors holds (on the CPU, as float32).</summary>
    public static Dictionary<string, torch.Tensor> adapterStateDict(Model.CyvivexModel model)
    {
      var dict = new Dictionary<string, torch.Tensor>();
      foreach (var (path, adapter) in adapters(model))
      {
        dict[path + ".lora_A"] = adapter.loraA.detach().to(torch.float32).cpu();
        dict[path + ".lora_B"] = adapter.loraB.detach().to(torch.float32).cpu();
        dict[path + ".lora_scaling"] = torch.tensor(new float[] { adapter.Scaling });
      }
      return dict;
    }

    /// <summary>Writes the model's adapters to a safetensors file (see the module summary).</summary>
    public static void saveAdapters(Model.CyvivexModel model, string path)
    {
      Safetensors.SaveStateDict(path, adapterStateDict(model));
    }

    /// <summary>
    /// Folds the adapters of a lora_adapters.safetensors file into a plain (unwrapped) model:
    /// for every "{path}.lora_A", the parameter "{path}.weight" becomes weight + scaling · B·A.
    /// Returns the number of merged projections; an adapter whose weight the model lacks, or
    /// whose shapes do not fit, throws.
    /// </summary>
    public static int mergeAdapters(Model.CyvivexModel model, string adaptersPath)
    {
      Dictionary<string, torch.Tensor> adaptersDict = Safetensors.LoadStateDict(adaptersPath);
      var parameters = model.named_parameters().ToDictionary(p => p.name, p => p.parameter);
      int merged = 0;
      using (torch.no_grad())
      {
        foreach (string key in adaptersDict.Keys.Where(k => k.EndsWith(".lora_A", StringComparison.Ordinal)).ToArray())
        {
          string path = key.Substring(0, key.Length - ".lora_A".Length);
          if (!parameters.TryGetValue(path + ".weight", out Parameter weight))
          {
            throw new InvalidOperationException($"LoRA adapter {path} has no base weight {path}.weight in the model");
          }
          torch.Tensor a = adaptersDict[key];
          torch.Tensor b = adaptersDict[path + ".lora_B"];
          double scaling = adaptersDict[path + ".lora_scaling"].to(torch.float32).item<float>();
          torch.Tensor delta = b.matmul(a) * scaling;
          if (!delta.shape.SequenceEqual(weight.shape))
          {
            throw new InvalidOperationException($"LoRA adapter {path}: B·A has shape [{string.Join(", ", delta.shape)}], the weight [{string.Join(", ", weight.shape)}]");
          }
          weight.add_(delta.to(weight.dtype).to(weight.device));
          merged++;
        }
      }
      return merged;
    }
  }
}
