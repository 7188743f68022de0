using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
  /// <summary>
  /// Distributed training support: the export layout shared by `distributed export`, the
  /// generated torchrun script, `distributed import` and `distributed validate`, the script
  /// generator and the weight check.
  /// An export folder holds model.safetensors (the model's state_dict under its TorchSharp
  /// names), model_config.json (the ModelConfig, readable with --model-config) and
  /// training_config.json (the TrainingConfig the script trains with). The script writes the
  /// trained weights as model.safetensors into its output folder, which import reads back.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class DistributedTraining
  {
    internal const string WeightsFileName = "model.safetensors";
    internal const string ModelConfigFileName = "model_config.json";
    internal const string TrainingConfigFileName = "training_config.json";

    /// <summary>Tensor names with their shapes, read from the JSON header of a safetensors file.</summary>
    internal static SortedDictionary<string, long[]> readSafetensorsShapes(string path)
    {
      var shapes = new SortedDictionary<string, long[]>(StringComparer.Ordinal);
      using (var stream = File.OpenRead(path))
      using (var reader = new BinaryReader(stream))
      {
        long headerLength = reader.ReadInt64();
        byte[] header = reader.ReadBytes((int)headerLength);
        using (JsonDocument doc = JsonDocument.Parse(header))
        {
          foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
          {
            if (entry.Name == "__metadata__")
            {
              continue;
            }
            shapes[entry.Name] = entry.Value.GetProperty("shape").EnumerateArray().Select(d => d.GetInt64()).ToArray();
          }
        }
      }
      return shapes;
    }

    internal static string formatShape(long[] shape) => "[" + string.Join(", ", shape) + "]";

    /// <summary>
    /// Checks exportDir/model.safetensors against the tensors a model built from modelConfig
    /// holds: every missing tensor, every unexpected tensor and every shape mismatch is listed in
    /// the CheckpointIncompatible reason. A folder without model.safetensors gives
    /// CheckpointNotFound.
    /// </summary>
    public static FSharpResult<Unit, Types.CyvivexError> validateWeightCompatibility(string exportDir, Types.ModelConfig modelConfig, torch.Device device)
    {
      string weightsPath = Path.Combine(exportDir, WeightsFileName);
      if (!File.Exists(weightsPath))
      {
        return FSharpResult<Unit, Types.CyvivexError>.NewError(Types.CyvivexError.NewCheckpointNotFound(weightsPath));
      }
      SortedDictionary<string, long[]> actual = readSafetensorsShapes(weightsPath);
      var expected = new SortedDictionary<string, long[]>(StringComparer.Ordinal);
      using (var reference = new Model.CyvivexModel("cyvivex", modelConfig))
      {
        foreach (var entry in reference.state_dict())
        {
          expected[entry.Key] = entry.Value.shape;
        }
      }
      var mismatches = new List<string>();
      foreach (var entry in expected)
      {
        if (!actual.TryGetValue(entry.Key, out long[] shape))
        {
          mismatches.Add($"missing tensor {entry.Key} (expected {formatShape(entry.Value)})");
        }
        else if (!shape.SequenceEqual(entry.Value))
        {
          mismatches.Add($"{entry.Key}: shape {formatShape(shape)} in export, expected {formatShape(entry.Value)}");
        }
      }
      foreach (var entry in actual)
      {
        if (!expected.ContainsKey(entry.Key))
        {
          mismatches.Add($"unexpected tensor {entry.Key} {formatShape(entry.Value)}");
        }
      }
      if (mismatches.Count > 0)
      {
        return FSharpResult<Unit, Types.CyvivexError>.NewError(Types.CyvivexError.NewCheckpointIncompatible(
          $"{mismatches.Count} mismatch(es): " + string.Join("; ", mismatches)));
      }
      return FSharpResult<Unit, Types.CyvivexError>.NewOk(null);
    }

    private static string py(float value) => value.ToString("R", CultureInfo.InvariantCulture);

    private static string py(bool value) => value ? "True" : "False";

    /// <summary>
    /// Writes the torchrun training script for modelConfig and trainingConfig to outputPath. The
    /// script rebuilds the dense model under the TorchSharp parameter names, loads
    /// export_dir/model.safetensors, trains it with DistributedDataParallel on the FUGE token
    /// corpora of data_dir and writes output_dir/model.safetensors (default export_dir/trained)
    /// for `distributed import`. Mixture-of-experts and latent-attention models have no script.
    /// </summary>
    public static void generateTrainingScript(Types.ModelConfig modelConfig, Types.TrainingConfig trainingConfig, string outputPath)
    {
      if (modelConfig.MoeConfig.IsSome || modelConfig.AttentionType.IsMLA)
      {
        throw new NotSupportedException("the training script covers dense models with multi-head attention only");
      }
      int headDim = modelConfig.EmbDim / modelConfig.NumHeads;
      // The rotary base as buildRopeTables scales it.
      double ropeBase = modelConfig.RopeBase;
      if (modelConfig.RopeScaling.IsSome && modelConfig.RopeScaling.Value.IsNTKAware && headDim > 2)
      {
        ropeBase = modelConfig.RopeBase * Math.Pow(modelConfig.RopeScaling.Value.Item, headDim / (double)(headDim - 2));
      }
      bool sliding = modelConfig.AttentionPattern.IsSlidingWindowWithGlobal;
      string window = sliding ? modelConfig.AttentionPattern._windowSize.ToString(CultureInfo.InvariantCulture) : "None";
      string stride = sliding ? modelConfig.AttentionPattern._globalStride.ToString(CultureInfo.InvariantCulture) : "None";
      string maxSteps = trainingConfig.MaxSteps.IsSome ? trainingConfig.MaxSteps.Value.ToString(CultureInfo.InvariantCulture) : "None";
      var sb = new StringBuilder();
      sb.Append(@"#!/usr/bin/env python3
# Distributed training script written by `cyvivex distributed generate-script`.
#
#   torchrun --nproc_per_node=<num_gpus> " + Path.GetFileName(outputPath) + @" --export_dir <path> --data_dir <path> [--output_dir <path>]
#
# export_dir: a folder written by `cyvivex distributed export` (" + WeightsFileName + ", " + ModelConfigFileName + ", " + TrainingConfigFileName + @").
# data_dir:   FUGE token corpora (the files `cyvivex ingest` writes).
# The trained weights go to <output_dir>/" + WeightsFileName + @" (default <export_dir>/trained); bring them back with
#   cyvivex distributed import --trained-dir <output_dir> --checkpoint <checkpoint>
# Needs: torch, numpy, safetensors.
import argparse
import contextlib
import glob
import math
import os
import shutil

import numpy as np
import torch
import torch.distributed as dist
import torch.nn as nn
import torch.nn.functional as F
from safetensors.torch import load_file, save_file
from torch.nn.parallel import DistributedDataParallel as DDP

MODEL = dict(
    vocab_size=" + modelConfig.VocabSize + @",
    context_length=" + modelConfig.ContextLength + @",
    emb_dim=" + modelConfig.EmbDim + @",
    num_heads=" + modelConfig.NumHeads + @",
    num_kv_heads=" + modelConfig.NumKvHeads + @",
    num_layers=" + modelConfig.NumLayers + @",
    drop_rate=" + py(modelConfig.DropRate) + @",
    qkv_bias=" + py(modelConfig.QkvBias) + @",
    rope_base=" + ropeBase.ToString("R", CultureInfo.InvariantCulture) + @",
    weight_tying=" + py(modelConfig.WeightTying) + @",
    ffn_hidden_dim=" + modelConfig.FfnHiddenDim + @",
    rms_norm=" + py(modelConfig.NormType.Tag == 1 || modelConfig.NormType.Tag == 2) + @",
    swiglu=" + py(modelConfig.ActivationType.IsSwiGLU) + @",
    window_size=" + window + @",
    global_stride=" + stride + @",
)
TRAIN = dict(
    batch_size=" + trainingConfig.BatchSize + @",
    learning_rate=" + py(trainingConfig.LearningRate) + @",
    min_learning_rate=" + py(trainingConfig.MinLearningRate) + @",
    weight_decay=" + py(trainingConfig.WeightDecay) + @",
    beta1=" + py(trainingConfig.Beta1) + @",
    beta2=" + py(trainingConfig.Beta2) + @",
    grad_clip=" + py(trainingConfig.GradClip) + @",
    warmup_ratio=" + py(trainingConfig.WarmupRatio) + @",
    epochs=" + trainingConfig.Epochs + @",
    grad_accum=" + trainingConfig.GradientAccumulationSteps + @",
    seed=" + trainingConfig.Seed + @",
    max_steps=" + maxSteps + @",
    bf16=" + py(trainingConfig.MixedPrecision.Tag == 1) + @",
)


class RMSNorm(nn.Module):
    def __init__(self, dim):
        super().__init__()
        self.weight = nn.Parameter(torch.ones(dim))

    def forward(self, x):
        return x * torch.rsqrt(x.pow(2).mean(-1, keepdim=True) + 1e-6) * self.weight


def make_norm(dim):
    return RMSNorm(dim) if MODEL[""rms_norm""] else nn.LayerNorm(dim, eps=1e-5)


def rope_tables(head_dim, length):
    half = head_dim // 2
    inv_freq = torch.exp(torch.arange(half, dtype=torch.float64) * (2.0 / head_dim) * -math.log(MODEL[""rope_base""]))
    angles = torch.outer(torch.arange(length, dtype=torch.float64), inv_freq)
    return angles.cos().float(), angles.sin().float()


def apply_rope(x, cos, sin):
    half = x.shape[-1] // 2
    x1, x2 = x[..., :half], x[..., half:]
    return torch.cat([x1 * cos - x2 * sin, x2 * cos + x1 * sin], -1)


def attention_mask(n, device):
    if MODEL[""window_size""] is None:
        return None
    q = torch.arange(n, device=device)[:, None]
    k = torch.arange(n, device=device)[None, :]
    band = (q - k) < MODEL[""window_size""]
    global_key = (k % MODEL[""global_stride""]) == 0
    global_query = (q % MODEL[""global_stride""]) == 0
    return (k <= q) & (band | global_key | global_query)


class Attention(nn.Module):
    def __init__(self):
        super().__init__()
        e = MODEL[""emb_dim""]
        self.heads = MODEL[""num_heads""]
        self.kv_heads = MODEL[""num_kv_heads""]
        self.head_dim = e // self.heads
        self.wQ = nn.Linear(e, self.heads * self.head_dim, bias=MODEL[""qkv_bias""])
        self.wK = nn.Linear(e, self.kv_heads * self.head_dim, bias=MODEL[""qkv_bias""])
        self.wV = nn.Linear(e, self.kv_heads * self.head_dim, bias=MODEL[""qkv_bias""])
        self.wO = nn.Linear(self.heads * self.head_dim, e, bias=False)
        self.dropout = nn.Dropout(MODEL[""drop_rate""])
        cos, sin = rope_tables(self.head_dim, MODEL[""context_length""])
        self.register_buffer(""ropeCos"", cos, persistent=False)
        self.register_buffer(""ropeSin"", sin, persistent=False)

    def forward(self, x):
        b, n, _ = x.shape
        q = self.wQ(x).view(b, n, self.heads, self.head_dim).transpose(1, 2)
        k = self.wK(x).view(b, n, self.kv_heads, self.head_dim).transpose(1, 2)
        v = self.wV(x).view(b, n, self.kv_heads, self.head_dim).transpose(1, 2)
        cos = self.ropeCos[:n].to(q.dtype)
        sin = self.ropeSin[:n].to(q.dtype)
        q, k = apply_rope(q, cos, sin), apply_rope(k, cos, sin)
        if self.kv_heads < self.heads:
            k = k.repeat_interleave(self.heads // self.kv_heads, dim=1)
            v = v.repeat_interleave(self.heads // self.kv_heads, dim=1)
        mask = attention_mask(n, x.device)
        out = F.scaled_dot_product_attention(q, k, v, attn_mask=mask, is_causal=mask is None)
        return self.dropout(self.wO(out.transpose(1, 2).reshape(b, n, self.heads * self.head_dim)))


class FeedForward(nn.Module):
    def __init__(self):
        super().__init__()
        e, h = MODEL[""emb_dim""], MODEL[""ffn_hidden_dim""]
        if MODEL[""swiglu""]:
            self.swigluGate = nn.Linear(e, h, bias=False)
            self.swigluUp = nn.Linear(e, h, bias=False)
            self.swigluDown = nn.Linear(h, e, bias=False)
        else:
            self.geluUp = nn.Linear(e, h)
            self.geluDown = nn.Linear(h, e)
        self.dropout = nn.Dropout(MODEL[""drop_rate""])

    def forward(self, x):
        if MODEL[""swiglu""]:
            out = self.swigluDown(F.silu(self.swigluGate(x)) * self.swigluUp(x))
        else:
            out = self.geluDown(F.gelu(self.geluUp(x)))
        return self.dropout(out)


class Block(nn.Module):
    def __init__(self):
        super().__init__()
        self.norm1 = make_norm(MODEL[""emb_dim""])
        self.attn = Attention()
        self.norm2 = make_norm(MODEL[""emb_dim""])
        self.ffn = FeedForward()

    def forward(self, x):
        x = x + self.attn(self.norm1(x))
        return x + self.ffn(self.norm2(x))


class CyvivexModel(nn.Module):
    def __init__(self):
        super().__init__()
        self.tokenEmbedding = nn.Embedding(MODEL[""vocab_size""], MODEL[""emb_dim""])
        self.dropout = nn.Dropout(MODEL[""drop_rate""])
        for i in range(MODEL[""num_layers""]):
            setattr(self, f""block{i}"", Block())
        self.finalNorm = make_norm(MODEL[""emb_dim""])
        if not MODEL[""weight_tying""]:
            self.lmHead = nn.Linear(MODEL[""emb_dim""], MODEL[""vocab_size""], bias=False)

    def forward(self, ids):
        x = self.dropout(self.tokenEmbedding(ids))
        for i in range(MODEL[""num_layers""]):
            x = getattr(self, f""block{i}"")(x)
        x = self.finalNorm(x)
        return self.lmHead(x) if not MODEL[""weight_tying""] else F.linear(x, self.tokenEmbedding.weight)


def load_tokens(data_dir):
    parts = []
    for path in sorted(glob.glob(os.path.join(data_dir, ""**"", ""*""), recursive=True)):
        if not os.path.isfile(path):
            continue
        with open(path, ""rb"") as f:
            header = f.read(16)
        if len(header) < 16 or header[:4] != b""FUGE"":
            continue
        count = int.from_bytes(header[8:16], ""little"")
        parts.append(np.memmap(path, dtype=""<i4"", mode=""r"", offset=16, shape=(count,)))
    if not parts:
        raise SystemExit(f""no FUGE corpus found in {data_dir}"")
    return np.concatenate(parts)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument(""--export_dir"", required=True)
    parser.add_argument(""--data_dir"", required=True)
    parser.add_argument(""--output_dir"", default=None)
    args = parser.parse_args()
    output_dir = args.output_dir or os.path.join(args.export_dir, ""trained"")

    use_cuda = torch.cuda.is_available()
    dist.init_process_group(backend=""nccl"" if use_cuda else ""gloo"")
    rank, world = dist.get_rank(), dist.get_world_size()
    local_rank = int(os.environ.get(""LOCAL_RANK"", ""0""))
    device = torch.device(""cuda"", local_rank) if use_cuda else torch.device(""cpu"")
    if use_cuda:
        torch.cuda.set_device(device)
    torch.manual_seed(TRAIN[""seed""] + rank)

    model = CyvivexModel()
    model.load_state_dict(load_file(os.path.join(args.export_dir, """ + WeightsFileName + @""")), strict=True)
    model.to(device)
    ddp = DDP(model, device_ids=[local_rank] if use_cuda else None)

    tokens = load_tokens(args.data_dir)
    ctx = MODEL[""context_length""]
    per_step = TRAIN[""batch_size""] * ctx * world * TRAIN[""grad_accum""]
    total_steps = max(1, TRAIN[""epochs""] * (len(tokens) - 1) // per_step)
    if TRAIN[""max_steps""] is not None:
        total_steps = min(total_steps, TRAIN[""max_steps""])
    warmup = int(total_steps * TRAIN[""warmup_ratio""])

    def lr_at(step):
        if step < warmup:
            return TRAIN[""learning_rate""] * (step + 1) / warmup
        progress = (step - warmup) / max(1, total_steps - warmup)
        return TRAIN[""min_learning_rate""] + 0.5 * (TRAIN[""learning_rate""] - TRAIN[""min_learning_rate""]) * (1 + math.cos(math.pi * progress))

    optimizer = torch.optim.AdamW(ddp.parameters(), lr=TRAIN[""learning_rate""], betas=(TRAIN[""beta1""], TRAIN[""beta2""]), weight_decay=TRAIN[""weight_decay""])
    generator = np.random.default_rng(TRAIN[""seed""] + rank)
    use_bf16 = TRAIN[""bf16""] and use_cuda
    model.train()
    for step in range(total_steps):
        for group in optimizer.param_groups:
            group[""lr""] = lr_at(step)
        optimizer.zero_grad(set_to_none=True)
        for micro in range(TRAIN[""grad_accum""]):
            starts = generator.integers(0, len(tokens) - ctx - 1, size=TRAIN[""batch_size""])
            batch = torch.from_numpy(np.stack([np.asarray(tokens[s:s + ctx + 1], dtype=np.int64) for s in starts])).to(device)
            inputs, targets = batch[:, :-1], batch[:, 1:]
            # Gradients are all-reduced only on the last micro-batch of a step.
            sync = micro == TRAIN[""grad_accum""] - 1
            with (contextlib.nullcontext() if sync else ddp.no_sync()):
                with torch.autocast(device_type=device.type, dtype=torch.bfloat16, enabled=use_bf16):
                    logits = ddp(inputs)
                    loss = F.cross_entropy(logits.float().reshape(-1, logits.shape[-1]), targets.reshape(-1)) / TRAIN[""grad_accum""]
                loss.backward()
        torch.nn.utils.clip_grad_norm_(ddp.parameters(), TRAIN[""grad_clip""])
        optimizer.step()
        if rank == 0 and (step % 10 == 0 or step == total_steps - 1):
            print(f""step {step + 1}/{total_steps} loss {loss.item() * TRAIN['grad_accum']:.4f} lr {lr_at(step):.2e}"", flush=True)

    if rank == 0:
        os.makedirs(output_dir, exist_ok=True)
        state = {name: tensor.detach().cpu().contiguous() for name, tensor in model.state_dict().items()}
        save_file(state, os.path.join(output_dir, """ + WeightsFileName + @"""))
        config_path = os.path.join(args.export_dir, """ + ModelConfigFileName + @""")
        if os.path.exists(config_path):
            shutil.copy(config_path, os.path.join(output_dir, """ + ModelConfigFileName + @"""))
        print(f""trained weights written to {output_dir}"", flush=True)
    dist.barrier()
    dist.destroy_process_group()


if __name__ == ""__main__"":
    main()
");
      File.WriteAllText(outputPath, sb.ToString().Replace("\r\n", "\n"));
    }
  }
}
