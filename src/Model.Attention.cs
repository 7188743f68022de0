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
    /// Rotary tables for positions 0 .. maxSeqLen - 1 over a rotary width of rotaryDim: cos and sin
    /// of position × 1 / base^(2i / rotaryDim) for i below rotaryDim / 2, each [maxSeqLen,
    /// rotaryDim / 2], in the rotate-half pairing applyRope uses. NTKAware scaling raises the base
    /// by factor^(rotaryDim / (rotaryDim - 2)).
    /// </summary>
    internal static Tuple<torch.Tensor, torch.Tensor> buildRopeTables(long rotaryDim, long maxSeqLen, float ropeBase, FSharpValueOption<Types.RopeScalingType> ropeScaling)
    {
      double ropeBaseScaled = ropeBase;
      if (ropeScaling.IsSome && ropeScaling.Value.IsNTKAware && rotaryDim > 2L)
      {
        ropeBaseScaled = ropeBase * Math.Pow(ropeScaling.Value.Item, rotaryDim / (double)(rotaryDim - 2L));
      }
      long halfDim = rotaryDim / 2L;
      using (torch.no_grad())
      {
        torch.Tensor exponents = torch.arange(0L, halfDim, torch.ScalarType.Float64) * (2.0 / rotaryDim);
        torch.Tensor invFreq = (exponents * -Math.Log(ropeBaseScaled)).exp();
        torch.Tensor positions = torch.arange(0L, maxSeqLen, torch.ScalarType.Float64);
        torch.Tensor angles = torch.outer(positions, invFreq);
        torch.Tensor cos = angles.cos().to(torch.ScalarType.Float32);
        torch.Tensor sin = angles.sin().to(torch.ScalarType.Float32);
        exponents.Dispose();
        invFreq.Dispose();
        positions.Dispose();
        angles.Dispose();
        return Tuple.Create(cos, sin);
      }
    }

    /// <summary>
    /// Boolean [queries, keyCount] mask for queries at the given absolute positions against the
    /// keys 0 .. keyCount - 1 of a cache, true where the query may attend. It follows the rules of
    /// createAttentionMask: causal for FullCausal (and Auto), and for SlidingWindowWithGlobal the
    /// window band, every globalStride-th key, and every key for a query at a global position.
    /// </summary>
    internal static torch.Tensor cachedAttentionMaskRows(Types.AttentionPattern pattern, torch.Tensor queryPositions, long keyCount)
    {
      torch.Tensor queryCol = queryPositions.to(torch.ScalarType.Int64).unsqueeze(1);
      torch.Tensor keyRow = torch.arange(0L, keyCount, torch.ScalarType.Int64, queryPositions.device).unsqueeze(0);
      torch.Tensor causal = keyRow.le(queryCol);
      if (!pattern.IsSlidingWindowWithGlobal)
      {
        return causal;
      }
      torch.Tensor band = (queryCol - keyRow).lt(pattern._windowSize);
      torch.Tensor globalKey = keyRow.remainder(pattern._globalStride).eq(0);
      torch.Tensor globalQuery = queryCol.remainder(pattern._globalStride).eq(0);
      return causal.logical_and(band.logical_or(globalKey).logical_or(globalQuery));
    }

    public partial class MultiHeadAttention
    {
      /// <summary>
      /// Grouped-query attention: numHeads query heads of width embDim / numHeads over numKvHeads
      /// key/value heads. Children wQ, wK, wV (with bias when the config asks for QKV bias) and
      /// wO (no bias), and dropout on the output. Rotary tables cover the context length.
      /// </summary>
      public MultiHeadAttention(string name, Types.ModelConfig config) : base(name)
      {
        this.@this = new FSharpRef<MultiHeadAttention>(this);
        this.config = config;
        this.numHeads = config.NumHeads;
        this.numKvHeads = config.NumKvHeads;
        this.embDim = config.EmbDim;
        this.headDim = config.EmbDim / config.NumHeads;
        this.kvQuantizer = null;
        this.projections = new Dictionary<string, nn.Module<torch.Tensor, torch.Tensor>>();
        this.projections["wQ"] = nn.Linear(this.embDim, this.numHeads * this.headDim, config.QkvBias);
        this.projections["wK"] = nn.Linear(this.embDim, this.numKvHeads * this.headDim, config.QkvBias);
        this.projections["wV"] = nn.Linear(this.embDim, this.numKvHeads * this.headDim, config.QkvBias);
        this.projections["wO"] = nn.Linear(this.numHeads * this.headDim, this.embDim, false);
        this.dropout = nn.Dropout(config.DropRate);
        Tuple<torch.Tensor, torch.Tensor> tables = buildRopeTables(this.headDim, config.ContextLength, config.RopeBase, config.RopeScaling);
        this.ropeCos = tables.Item1;
        this.ropeSin = tables.Item2;
        this.maxMaskSeqLen = config.ContextLength;
        // Patterns other than FullCausal keep one mask over the whole context when it is small
        // enough (at most 4096 × 4096); longer contexts build their masks on demand.
        this.cachedAttentionMask = config.AttentionPattern.IsSlidingWindowWithGlobal && config.ContextLength <= 4096
          ? createAttentionMask(config.ContextLength, config.AttentionPattern)
          : null;
        foreach (KeyValuePair<string, nn.Module<torch.Tensor, torch.Tensor>> kvp in this.projections)
        {
          register_module(kvp.Key, kvp.Value);
        }
        register_module("dropout", this.dropout);
        register_buffer("ropeCos", this.ropeCos, false);
        register_buffer("ropeSin", this.ropeSin, false);
        if (this.cachedAttentionMask is not null)
        {
          register_buffer("cachedAttentionMask", this.cachedAttentionMask, false);
        }
        this.initCount = 1;
      }

      public override torch.Tensor forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        return attend(x, null, null);
      }

      /// <summary>
      /// A device move leaves non-persistent buffers where they are, so the rotary tables and the
      /// stored mask are moved here (keeping their dtypes: float tables, boolean mask) and
      /// registered again under the same names.
      /// </summary>
      protected override void _toEpilog(torch.ScalarType? dtype, torch.Device device, bool non_blocking)
      {
        base._toEpilog(dtype, device, non_blocking);
        if (device is not null)
        {
          this.ropeCos = relocateBuffer(this, "ropeCos", device);
          this.ropeSin = relocateBuffer(this, "ropeSin", device);
          if (this.cachedAttentionMask is not null)
          {
            this.cachedAttentionMask = relocateBuffer(this, "cachedAttentionMask", device);
          }
        }
      }

      internal static torch.Tensor relocateBuffer(MultiHeadAttention module, string bufferName, torch.Device device)
      {
        torch.Tensor moved = module.get_buffer(bufferName).to(device);
        module.ConditionallyRegisterBuffer(bufferName, moved, false);
        return moved;
      }

      /// <summary>
      /// The pattern mask for seqLen × seqLen on device: the stored or on-demand mask from
      /// tryGetAttentionMask, or a freshly built one past maxMaskSeqLen.
      /// </summary>
      internal torch.Tensor patternMask(long seqLen, torch.Device device)
      {
        FSharpValueOption<torch.Tensor> stored = tryGetAttentionMask((int)seqLen, this.config.AttentionPattern, device);
        torch.Tensor mask = stored.IsSome ? stored.Value : createAttentionMask((int)seqLen, this.config.AttentionPattern);
        return mask.to(device);
      }

      /// <summary>
      /// Splits a [batch, seq, heads × headDim] projection into [batch, heads, seq, headDim].
      /// </summary>
      internal torch.Tensor splitHeads(torch.Tensor projected, long heads)
      {
        return projected.view(projected.shape[0], projected.shape[1], heads, this.headDim).transpose(1, 2);
      }

      /// <summary>
      /// Uncached attention over x [batch, seq, embDim] from position 0. With prefix keys and
      /// values ([batch, numKvHeads, prefixLength, headDim], no rotary encoding) they are placed
      /// before the sequence's own keys and every query sees all of them.
      /// </summary>
      internal torch.Tensor attend(torch.Tensor x, torch.Tensor prefixKeys, torch.Tensor prefixValues)
      {
        long batch = x.shape[0];
        long seqLen = x.shape[1];
        torch.Tensor q = splitHeads(this.projections["wQ"].forward(x), this.numHeads);
        torch.Tensor k = splitHeads(this.projections["wK"].forward(x), this.numKvHeads);
        torch.Tensor v = splitHeads(this.projections["wV"].forward(x), this.numKvHeads);
        torch.Tensor cos = this.ropeCos.narrow(0, 0, seqLen).unsqueeze(0).unsqueeze(0).to(q.dtype).to(q.device);
        torch.Tensor sin = this.ropeSin.narrow(0, 0, seqLen).unsqueeze(0).unsqueeze(0).to(q.dtype).to(q.device);
        q = applyRope(q, cos, sin);
        k = applyRope(k, cos, sin);
        torch.Tensor mask = null;
        bool isCausal = false;
        if (prefixKeys is null)
        {
          if (this.config.AttentionPattern.IsSlidingWindowWithGlobal)
          {
            mask = patternMask(seqLen, x.device);
          }
          else
          {
            isCausal = true;
          }
        }
        else
        {
          long prefixLength = prefixKeys.shape[2];
          k = torch.cat(new torch.Tensor[] { prefixKeys.to(k.dtype), k }, 2);
          v = torch.cat(new torch.Tensor[] { prefixValues.to(v.dtype), v }, 2);
          torch.Tensor selfMask = this.config.AttentionPattern.IsSlidingWindowWithGlobal
            ? patternMask(seqLen, x.device)
            : torch.ones(new long[] { seqLen, seqLen }, torch.ScalarType.Bool, x.device).tril(0);
          torch.Tensor prefixMask = torch.ones(new long[] { seqLen, prefixLength }, torch.ScalarType.Bool, x.device);
          mask = torch.cat(new torch.Tensor[] { prefixMask, selfMask }, 1);
        }
        k = expandKvHeads(this.numHeads, this.numKvHeads, k);
        v = expandKvHeads(this.numHeads, this.numKvHeads, v);
        torch.Tensor attn = nn.functional.scaled_dot_product_attention(q, k, v, mask, 0.0, isCausal);
        torch.Tensor merged = attn.transpose(1, 2).reshape(batch, seqLen, this.numHeads * this.headDim);
        return this.dropout.forward(this.projections["wO"].forward(merged));
      }

      /// <summary>
      /// Cached attention: x [batch, seq, embDim] holds the new tokens, rotated at ropePositions.
      /// Their keys and values are written into the entry's tensors at writePos (in place), and
      /// the queries attend over cache positions 0 .. writePos + seq - 1. attnMask (boolean, true
      /// where a query may attend, broadcastable to [batch, heads, seq, writePos + seq]) replaces
      /// the mask built from the attention pattern when given.
      /// </summary>
      internal torch.Tensor attendCached(torch.Tensor x, KvCacheEntry entry, int writePos, torch.Tensor ropePositions, torch.Tensor attnMask)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long batch = x.shape[0];
        long seqLen = x.shape[1];
        long total = writePos + seqLen;
        torch.Tensor q = splitHeads(this.projections["wQ"].forward(x), this.numHeads);
        torch.Tensor k = splitHeads(this.projections["wK"].forward(x), this.numKvHeads);
        torch.Tensor v = splitHeads(this.projections["wV"].forward(x), this.numKvHeads);
        torch.Tensor positions = ropePositions.to(torch.ScalarType.Int64).to(this.ropeCos.device);
        torch.Tensor cos = this.ropeCos.index_select(0, positions).unsqueeze(0).unsqueeze(0).to(q.dtype).to(q.device);
        torch.Tensor sin = this.ropeSin.index_select(0, positions).unsqueeze(0).unsqueeze(0).to(q.dtype).to(q.device);
        q = applyRopeCached(q, cos, sin);
        k = applyRopeCached(k, cos, sin);
        using (torch.no_grad())
        {
          entry.key.narrow(2, writePos, seqLen).copy_(k);
          entry.value.narrow(2, writePos, seqLen).copy_(v);
        }
        torch.Tensor keys = entry.key.narrow(2, 0, total).to(q.dtype);
        torch.Tensor values = entry.value.narrow(2, 0, total).to(q.dtype);
        keys = expandKvHeads(this.numHeads, this.numKvHeads, keys);
        values = expandKvHeads(this.numHeads, this.numKvHeads, values);
        torch.Tensor mask = attnMask;
        if (mask is null && (seqLen > 1L || this.config.AttentionPattern.IsSlidingWindowWithGlobal))
        {
          mask = cachedAttentionMaskRows(this.config.AttentionPattern, ropePositions.to(x.device), total);
        }
        torch.Tensor attn = nn.functional.scaled_dot_product_attention(q, keys, values, mask, 0.0, false);
        torch.Tensor merged = attn.transpose(1, 2).reshape(batch, seqLen, this.numHeads * this.headDim);
        return this.dropout.forward(this.projections["wO"].forward(merged));
      }
    }

    public partial class MultiHeadLatentAttention
    {
      /// <summary>
      /// Multi-head latent attention from the config's MlaConfig: keys and values come from a
      /// compressed latent of width dc (wDKV, then wUK / wUV per head), queries from a latent of
      /// width dcPrime (wDQ, then wUQ) or straight from the input when dcPrime is 0 (wUQ), and a
      /// decoupled rotary part of width dhR per head for queries (wQR) with one rotary key shared
      /// by all heads (wKR). wO maps the heads back to embDim. No projection has a bias.
      /// </summary>
      public MultiHeadLatentAttention(string name, Types.ModelConfig config) : base(name)
      {
        this.@this = new FSharpRef<MultiHeadLatentAttention>(this);
        this.config = config;
        Types.MlaConfig mla = config.AttentionType.config;
        this.numHeads = config.NumHeads;
        this.embDim = config.EmbDim;
        this.headDim = config.EmbDim / config.NumHeads;
        this.dc = mla.KvLoraRank;
        this.dcPrime = mla.QLoraRank;
        this.dhR = mla.RopeHeadDim;
        this.projections = new Dictionary<string, nn.Module<torch.Tensor, torch.Tensor>>();
        int queryInput = this.dcPrime > 0 ? this.dcPrime : this.embDim;
        if (this.dcPrime > 0)
        {
          this.projections["wDQ"] = nn.Linear(this.embDim, this.dcPrime, false);
        }
        this.projections["wUQ"] = nn.Linear(queryInput, this.numHeads * this.headDim, false);
        this.projections["wQR"] = nn.Linear(queryInput, this.numHeads * this.dhR, false);
        this.projections["wDKV"] = nn.Linear(this.embDim, this.dc, false);
        this.projections["wUK"] = nn.Linear(this.dc, this.numHeads * this.headDim, false);
        this.projections["wUV"] = nn.Linear(this.dc, this.numHeads * this.headDim, false);
        this.projections["wKR"] = nn.Linear(this.embDim, this.dhR, false);
        this.projections["wO"] = nn.Linear(this.numHeads * this.headDim, this.embDim, false);
        this.dropout = nn.Dropout(config.DropRate);
        Tuple<torch.Tensor, torch.Tensor> tables = buildRopeTables(this.dhR, config.ContextLength, config.RopeBase, config.RopeScaling);
        this.ropeCosMla = tables.Item1;
        this.ropeSinMla = tables.Item2;
        this.absorbedWeights = null;
        foreach (KeyValuePair<string, nn.Module<torch.Tensor, torch.Tensor>> kvp in this.projections)
        {
          register_module(kvp.Key, kvp.Value);
        }
        register_module("dropout", this.dropout);
        register_buffer("ropeCosMla", this.ropeCosMla, false);
        register_buffer("ropeSinMla", this.ropeSinMla, false);
        this.initCount = 1;
      }

      /// <summary>
      /// A device move leaves non-persistent buffers where they are, so the rotary tables are
      /// moved here and registered again under the same names.
      /// </summary>
      protected override void _toEpilog(torch.ScalarType? dtype, torch.Device device, bool non_blocking)
      {
        base._toEpilog(dtype, device, non_blocking);
        if (device is not null)
        {
          this.ropeCosMla = get_buffer("ropeCosMla").to(device);
          this.ropeSinMla = get_buffer("ropeSinMla").to(device);
          ConditionallyRegisterBuffer("ropeCosMla", this.ropeCosMla, false);
          ConditionallyRegisterBuffer("ropeSinMla", this.ropeSinMla, false);
        }
      }

      /// <summary>The query latent: wDQ(x) when queries are compressed, else x itself.</summary>
      internal torch.Tensor queryInput(torch.Tensor x)
      {
        return this.dcPrime > 0 ? this.projections["wDQ"].forward(x) : x;
      }

      internal torch.Tensor splitHeads(torch.Tensor projected, long heads, long width)
      {
        return projected.view(projected.shape[0], projected.shape[1], heads, width).transpose(1, 2);
      }

      /// <summary>
      /// Full attention over x [batch, seq, embDim] from position 0. Each head's query and key are
      /// the concatenation of its content part (headDim) and rotary part (dhR).
      /// </summary>
      public override torch.Tensor forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long batch = x.shape[0];
        long seqLen = x.shape[1];
        torch.Tensor cq = queryInput(x);
        torch.Tensor qContent = splitHeads(this.projections["wUQ"].forward(cq), this.numHeads, this.headDim);
        torch.Tensor qRope = applyRopeMlaTyped(splitHeads(this.projections["wQR"].forward(cq), this.numHeads, this.dhR), null);
        torch.Tensor ckv = this.projections["wDKV"].forward(x);
        torch.Tensor kContent = splitHeads(this.projections["wUK"].forward(ckv), this.numHeads, this.headDim);
        torch.Tensor v = splitHeads(this.projections["wUV"].forward(ckv), this.numHeads, this.headDim);
        torch.Tensor kRope = applyRopeMlaTyped(splitHeads(this.projections["wKR"].forward(x), 1L, this.dhR), null);
        torch.Tensor q = torch.cat(new torch.Tensor[] { qContent, qRope }, -1);
        torch.Tensor k = torch.cat(new torch.Tensor[] { kContent, kRope.expand(batch, this.numHeads, seqLen, this.dhR) }, -1);
        torch.Tensor mask = null;
        bool isCausal = false;
        if (this.config.AttentionPattern.IsSlidingWindowWithGlobal)
        {
          mask = createAttentionMask((int)seqLen, this.config.AttentionPattern).to(x.device);
        }
        else
        {
          isCausal = true;
        }
        torch.Tensor attn = nn.functional.scaled_dot_product_attention(q, k, v, mask, 0.0, isCausal);
        torch.Tensor merged = attn.transpose(1, 2).reshape(batch, seqLen, this.numHeads * this.headDim);
        return this.dropout.forward(this.projections["wO"].forward(merged));
      }

      /// <summary>
      /// Rotary encoding of [batch, heads, seq, dhR] at positions 0 .. seq - 1 (ropePositions
      /// null) or at ropePositions, with the tables cast to x's dtype and device.
      /// </summary>
      internal torch.Tensor applyRopeMlaTyped(torch.Tensor x, torch.Tensor ropePositions)
      {
        torch.Tensor positions = ropePositions is null
          ? torch.arange(0L, x.shape[2], torch.ScalarType.Int64, this.ropeCosMla.device)
          : ropePositions.to(torch.ScalarType.Int64).to(this.ropeCosMla.device);
        torch.Tensor cos = this.ropeCosMla.index_select(0, positions).unsqueeze(0).unsqueeze(0).to(x.dtype).to(x.device);
        torch.Tensor sin = this.ropeSinMla.index_select(0, positions).unsqueeze(0).unsqueeze(0).to(x.dtype).to(x.device);
        return applyRopeCached(x, cos, sin);
      }

      /// <summary>
      /// Folds the per-head up-projections into two products for cached inference. wqkAbsorbed
      /// [numHeads, queryInput, dc] is W_UQ,h^T · W_UK,h, so a query latent scores the cached key
      /// latent directly; wvoAbsorbed [numHeads, dc, embDim] is W_UV,h^T · W_O,h^T, so attention
      /// over the value latent maps straight to the output. Both are detached copies of the
      /// current weights; the up-projections must still be plain Linear layers.
      /// </summary>
      internal AbsorbedWeights computeAbsorbedWeights()
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        using (torch.no_grad())
        {
          torch.Tensor wUQ = ((TorchSharp.Modules.Linear)this.projections["wUQ"]).weight;
          torch.Tensor wUK = ((TorchSharp.Modules.Linear)this.projections["wUK"]).weight;
          torch.Tensor wUV = ((TorchSharp.Modules.Linear)this.projections["wUV"]).weight;
          torch.Tensor wO = ((TorchSharp.Modules.Linear)this.projections["wO"]).weight;
          // Per head: [headDim, in] → [heads, headDim, in].
          torch.Tensor uqHeads = wUQ.view(this.numHeads, this.headDim, wUQ.shape[1]);
          torch.Tensor ukHeads = wUK.view(this.numHeads, this.headDim, this.dc);
          torch.Tensor uvHeads = wUV.view(this.numHeads, this.headDim, this.dc);
          // wO is [embDim, heads × headDim]; its head slices as [heads, headDim, embDim].
          torch.Tensor oHeads = wO.t().reshape(this.numHeads, this.headDim, this.embDim);
          torch.Tensor wqk = torch.matmul(uqHeads.transpose(1, 2), ukHeads).detach();
          torch.Tensor wvo = torch.matmul(uvHeads.transpose(1, 2), oHeads).detach();
          return new AbsorbedWeights(wqk, wvo);
        }
      }

      /// <summary>
      /// Cached latent attention. The new tokens' key latent [batch, seq, dc] and rotary key
      /// [batch, seq, dhR] are written into the entry at writePos (in place); the queries then
      /// attend over cache positions 0 .. writePos + seq - 1, through the absorbed weights when
      /// absorption is enabled, else by expanding the cached latent with wUK / wUV.
      /// </summary>
      internal torch.Tensor attendCached(torch.Tensor x, MlaCacheEntry entry, int writePos, torch.Tensor ropePositions, torch.Tensor attnMask)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long batch = x.shape[0];
        long seqLen = x.shape[1];
        long total = writePos + seqLen;
        torch.Tensor cq = queryInput(x);
        torch.Tensor qRope = applyRopeMlaTyped(splitHeads(this.projections["wQR"].forward(cq), this.numHeads, this.dhR), ropePositions);
        torch.Tensor ckvNew = this.projections["wDKV"].forward(x);
        torch.Tensor kRopeNew = applyRopeMlaTyped(splitHeads(this.projections["wKR"].forward(x), 1L, this.dhR), ropePositions).squeeze(1);
        using (torch.no_grad())
        {
          entry.compressedKv.narrow(1, writePos, seqLen).copy_(ckvNew);
          entry.ropeKey.narrow(1, writePos, seqLen).copy_(kRopeNew);
        }
        torch.Tensor ckv = entry.compressedKv.narrow(1, 0, total).to(x.dtype);
        torch.Tensor kRope = entry.ropeKey.narrow(1, 0, total).to(x.dtype).unsqueeze(1);
        torch.Tensor mask = attnMask;
        if (mask is null && (seqLen > 1L || this.config.AttentionPattern.IsSlidingWindowWithGlobal))
        {
          mask = cachedAttentionMaskRows(this.config.AttentionPattern, ropePositions.to(x.device), total);
        }
        double scale = 1.0 / Math.Sqrt(this.headDim + this.dhR);
        torch.Tensor output;
        if (this.absorbedWeights != null)
        {
          AbsorbedWeights absorbed = this.absorbedWeights.Value;
          // [batch, 1, seq, in] @ [heads, in, dc] → [batch, heads, seq, dc]
          torch.Tensor qLatent = torch.matmul(cq.unsqueeze(1), absorbed.wqkAbsorbed.to(x.dtype));
          torch.Tensor scores = torch.matmul(qLatent, ckv.unsqueeze(1).transpose(-2, -1))
            + torch.matmul(qRope, kRope.transpose(-2, -1));
          scores = scores * scale;
          if (mask is not null)
          {
            scores = mask.dtype == torch.ScalarType.Bool
              ? scores.masked_fill(mask.logical_not(), double.NegativeInfinity)
              : scores + mask;
          }
          torch.Tensor probs = nn.functional.softmax(scores, -1);
          torch.Tensor contextLatent = torch.matmul(probs, ckv.unsqueeze(1));
          // [batch, heads, seq, dc] @ [heads, dc, embDim] summed over heads → [batch, seq, embDim]
          output = torch.matmul(contextLatent, absorbed.wvoAbsorbed.to(x.dtype)).sum(1);
        }
        else
        {
          torch.Tensor qContent = splitHeads(this.projections["wUQ"].forward(cq), this.numHeads, this.headDim);
          torch.Tensor kContent = splitHeads(this.projections["wUK"].forward(ckv), this.numHeads, this.headDim);
          torch.Tensor v = splitHeads(this.projections["wUV"].forward(ckv), this.numHeads, this.headDim);
          torch.Tensor q = torch.cat(new torch.Tensor[] { qContent, qRope }, -1);
          torch.Tensor k = torch.cat(new torch.Tensor[] { kContent, kRope.expand(batch, this.numHeads, total, this.dhR) }, -1);
          torch.Tensor attn = nn.functional.scaled_dot_product_attention(q, k, v, mask, 0.0, false);
          output = this.projections["wO"].forward(attn.transpose(1, 2).reshape(batch, seqLen, this.numHeads * this.headDim));
        }
        return this.dropout.forward(output);
      }
    }

    public partial class TransformerBlock
    {
      /// <summary>
      /// Pre-norm block over x with prefix keys and values handed to multi-head attention.
      /// Latent attention has no per-head key/value layout to prefix, so it refuses.
      /// </summary>
      internal torch.Tensor forwardWithPrefix(torch.Tensor x, torch.Tensor prefixKeys, torch.Tensor prefixValues)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        if (!(this.attn is MultiHeadAttention mha))
        {
          throw new Exception("Prefix tuning needs multi-head attention; this block uses latent attention");
        }
        torch.Tensor afterAttn = x + mha.attend(this.norm1.forward(x), prefixKeys, prefixValues);
        return afterAttn + this.ffn.forward(this.norm2.forward(afterAttn));
      }

      internal MultiHeadAttention standardAttention()
      {
        if (this.attn is MultiHeadAttention mha)
        {
          return mha;
        }
        throw new Exception("This block uses latent attention; use an MLA cache entry");
      }

      internal MultiHeadLatentAttention latentAttention()
      {
        if (this.attn is MultiHeadLatentAttention mla)
        {
          return mla;
        }
        throw new Exception("This block uses multi-head attention; use a standard cache entry");
      }

      /// <summary>
      /// Cached pre-norm block: the new tokens x [batch, seq, embDim] are rotated at positions
      /// startPos .. startPos + seq - 1 and their keys/values written into the entry at newSeqPos.
      /// Returns the block output and the (updated in place) entry.
      /// </summary>
      internal Tuple<torch.Tensor, KvCacheEntry> forwardCached(torch.Tensor x, KvCacheEntry entry, int startPos, int newSeqPos)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor positions = torch.arange((long)startPos, (long)startPos + x.shape[1], torch.ScalarType.Int64, x.device);
        torch.Tensor afterAttn = x + standardAttention().attendCached(this.norm1.forward(x), entry, newSeqPos, positions, null);
        torch.Tensor output = afterAttn + this.ffn.forward(this.norm2.forward(afterAttn));
        return Tuple.Create(output, entry);
      }

      internal Tuple<torch.Tensor, MlaCacheEntry> forwardCached(torch.Tensor x, MlaCacheEntry entry, int startPos, int newSeqPos)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor positions = torch.arange((long)startPos, (long)startPos + x.shape[1], torch.ScalarType.Int64, x.device);
        torch.Tensor afterAttn = x + latentAttention().attendCached(this.norm1.forward(x), entry, newSeqPos, positions, null);
        torch.Tensor output = afterAttn + this.ffn.forward(this.norm2.forward(afterAttn));
        return Tuple.Create(output, entry);
      }

      /// <summary>
      /// Like forwardCached, with the rotary positions of the new tokens and the attention mask
      /// (boolean, true where a query may attend, over cache positions 0 .. startPos + seq - 1)
      /// supplied by the caller, e.g. for tree-shaped drafts. Keys/values are written at startPos.
      /// </summary>
      internal Tuple<torch.Tensor, KvCacheEntry> forwardCachedWithMask(torch.Tensor x, KvCacheEntry entry, int startPos, torch.Tensor ropePositions, torch.Tensor attnMask)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor afterAttn = x + standardAttention().attendCached(this.norm1.forward(x), entry, startPos, ropePositions, attnMask);
        torch.Tensor output = afterAttn + this.ffn.forward(this.norm2.forward(afterAttn));
        return Tuple.Create(output, entry);
      }

      internal Tuple<torch.Tensor, MlaCacheEntry> forwardCachedWithMask(torch.Tensor x, MlaCacheEntry entry, int startPos, torch.Tensor ropePositions, torch.Tensor attnMask)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor afterAttn = x + latentAttention().attendCached(this.norm1.forward(x), entry, startPos, ropePositions, attnMask);
        torch.Tensor output = afterAttn + this.ffn.forward(this.norm2.forward(afterAttn));
        return Tuple.Create(output, entry);
      }
    }

    public partial class MoeLayer
    {
      /// <summary>
      /// Routed experts expert1 .. expertN (numbered from 1, as the weight-transfer key maps use)
      /// and the config's always-on shared experts sharedExpert1 .. sharedExpertM, all FeedForward
      /// layers of the config's hidden width, behind a top-k router. experts holds the routed
      /// experts first, then the shared ones. capacityFactor bounds the tokens one expert takes
      /// per batch in training.
      /// </summary>
      public MoeLayer(string name, Types.ModelConfig config) : base(name)
      {
        Types.MoeConfig moeConfig = config.MoeConfig.Value;
        this.numExperts = moeConfig.NumExperts;
        this.activeExperts = moeConfig.TopK;
        this.capacityFactor = 1.25f;
        this.router = new MoeRouter("router", config.EmbDim, moeConfig.NumExperts, moeConfig.TopK);
        int numShared = Math.Max(0, moeConfig.NumSharedExperts);
        this.experts = new FeedForward[moeConfig.NumExperts + numShared];
        register_module("router", this.router);
        for (int i = 0; i < moeConfig.NumExperts; ++i)
        {
          string expertName = "expert" + (i + 1).ToString();
          this.experts[i] = new FeedForward(expertName, config.EmbDim, config.FfnHiddenDim, config.ActivationType, config.DropRate);
          register_module(expertName, this.experts[i]);
        }
        for (int j = 0; j < numShared; ++j)
        {
          string sharedName = "sharedExpert" + (j + 1).ToString();
          this.experts[moeConfig.NumExperts + j] = new FeedForward(sharedName, config.EmbDim, config.FfnHiddenDim, config.ActivationType, config.DropRate);
          register_module(sharedName, this.experts[moeConfig.NumExperts + j]);
        }
        this.initCount = 1;
      }

      /// <summary>
      /// Routes every token of x [batch, seq, embDim] to its top-k experts and sums their outputs
      /// weighted by the renormalised routing weights, plus the shared experts' outputs. In
      /// training an expert takes at most ceil(capacityFactor × tokens × k / numExperts) tokens
      /// (the rest skip it). Also returns the load-balancing loss numExperts × Σ f_e · P_e, where
      /// f_e is the share of routing slots sent to expert e and P_e its mean router probability
      /// (1 when perfectly balanced); the caller applies the config's weight.
      /// </summary>
      public Tuple<torch.Tensor, torch.Tensor> forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long[] shape = x.shape;
        long embDim = shape[shape.Length - 1];
        torch.Tensor flat = x.reshape(-1, embDim);
        long numTokens = flat.shape[0];
        Tuple<torch.Tensor, torch.Tensor, torch.Tensor> routed = this.router.forward(flat);
        torch.Tensor weights = routed.Item1;
        torch.Tensor indices = routed.Item2;
        torch.Tensor probs = routed.Item3;
        long capacity = (long)Math.Ceiling(this.capacityFactor * numTokens * this.activeExperts / (double)Math.Max(1, this.numExperts));
        torch.Tensor output = torch.zeros_like(flat);
        for (int e = 0; e < this.numExperts; ++e)
        {
          torch.Tensor chosen = indices.eq(e);
          torch.Tensor tokenIdx = chosen.any(-1).nonzero().squeeze(-1);
          long count = tokenIdx.shape[0];
          if (count == 0L)
          {
            continue;
          }
          if (this.training && count > capacity)
          {
            tokenIdx = tokenIdx.narrow(0, 0, capacity);
          }
          // Each token picks an expert at most once, so the masked row sum is its weight.
          torch.Tensor tokenWeights = (weights * chosen.to(weights.dtype)).sum(-1).index_select(0, tokenIdx);
          torch.Tensor expertOut = this.experts[e].forward(flat.index_select(0, tokenIdx)) * tokenWeights.unsqueeze(-1);
          output = output.index_add(0, tokenIdx, expertOut, 1);
        }
        for (int s = this.numExperts; s < this.experts.Length; ++s)
        {
          output = output + this.experts[s].forward(flat);
        }
        torch.Tensor assignment = nn.functional.one_hot(indices, this.numExperts).to(probs.dtype).sum(1);
        torch.Tensor fraction = assignment.mean(new long[] { 0L }) / (double)this.activeExperts;
        torch.Tensor meanProb = probs.mean(new long[] { 0L });
        torch.Tensor loss = (fraction * meanProb).sum() * (double)this.numExperts;
        return Tuple.Create(output.reshape(shape), loss);
      }
    }

    public partial class MoeTransformerBlock
    {
      /// <summary>
      /// Children norm1, attn (always multi-head attention), norm2 and moe.
      /// </summary>
      public MoeTransformerBlock(string name, Types.ModelConfig config) : base(name)
      {
        this.norm1 = createNorm("norm1", config.EmbDim, config.NormType);
        this.attn = new MultiHeadAttention("attn", config);
        this.norm2 = createNorm("norm2", config.EmbDim, config.NormType);
        this.moe = new MoeLayer("moe", config);
        register_module("norm1", this.norm1);
        register_module("attn", this.attn);
        register_module("norm2", this.norm2);
        register_module("moe", this.moe);
        this.initCount = 1;
      }

      /// <summary>
      /// Pre-norm residual block: x + attn(norm1(x)), then + moe(norm2(·)). Returns the output
      /// and the MoE layer's load-balancing loss.
      /// </summary>
      public Tuple<torch.Tensor, torch.Tensor> forward(torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        torch.Tensor afterAttn = x + this.attn.forward(this.norm1.forward(x));
        Tuple<torch.Tensor, torch.Tensor> moeResult = this.moe.forward(this.norm2.forward(afterAttn));
        return Tuple.Create(afterAttn + moeResult.Item1, moeResult.Item2);
      }
    }

    public partial class SoftPrompt
    {
      /// <summary>
      /// numVirtualTokens learnable embeddings of width embDim ("weight"), drawn from N(0, 0.02²)
      /// like the token embedding.
      /// </summary>
      public SoftPrompt(int numVirtualTokens, int embDim) : base("SoftPrompt")
      {
        this.numVirtualTokens = numVirtualTokens;
        this.embDim = embDim;
        this.weight = nn.Parameter(torch.randn(new long[] { numVirtualTokens, embDim }) * 0.02f);
        register_parameter("weight", this.weight);
        this.initCount = 1;
      }
    }

    public partial class PrefixModule
    {
      /// <summary>
      /// Per layer, learnable prefix keys and values ("prefixKey{i}", "prefixValue{i}") of shape
      /// [prefixLength, numKvHeads × headDim], drawn from N(0, 0.02²). They are used directly: no
      /// reparameterisation MLP is built.
      /// </summary>
      public PrefixModule(int prefixLength, int numLayers, int numKvHeads, int headDim) : base("PrefixModule")
      {
        this.prefixLength = prefixLength;
        this.numLayers = numLayers;
        this.numKvHeads = numKvHeads;
        this.headDim = headDim;
        this.prefixKeys = new TorchSharp.Modules.Parameter[numLayers];
        this.prefixValues = new TorchSharp.Modules.Parameter[numLayers];
        this.reparamMlpK = new FSharpOption<TorchSharp.Modules.Sequential>[numLayers];
        this.reparamMlpV = new FSharpOption<TorchSharp.Modules.Sequential>[numLayers];
        for (int i = 0; i < numLayers; ++i)
        {
          this.prefixKeys[i] = nn.Parameter(torch.randn(new long[] { prefixLength, (long)numKvHeads * headDim }) * 0.02f);
          this.prefixValues[i] = nn.Parameter(torch.randn(new long[] { prefixLength, (long)numKvHeads * headDim }) * 0.02f);
          register_parameter("prefixKey" + i.ToString(), this.prefixKeys[i]);
          register_parameter("prefixValue" + i.ToString(), this.prefixValues[i]);
          this.reparamMlpK[i] = null;
          this.reparamMlpV[i] = null;
        }
        this.reparamCollapsed = false;
        this.initCount = 1;
      }
    }

    public partial class CyvivexModel
    {
      /// <summary>
      /// Children in registration order: tokenEmbedding (N(0, 0.02²)), dropout, block0 ..
      /// block{n-1} (dense or MoE per the config), finalNorm, lmHead (only without weight tying;
      /// tied models project with the embedding weight), the multi-token-prediction parts
      /// mtpProjection / mtpBlock / mtpNorm when the config has an MtpConfig, and the
      /// multi-resolution global tokens / attentive pooling when that config is enabled.
      /// </summary>
      public CyvivexModel(string name, Types.ModelConfig config) : base(name)
      {
        this.@this = new FSharpRef<CyvivexModel>(this);
        this.name = name;
        this.config = config;
        validateQuantizationConfig(config);
        this.tokenEmbedding = nn.Embedding(config.VocabSize, config.EmbDim);
        using (torch.no_grad())
        {
          this.tokenEmbedding.weight.normal_(0.0, 0.02);
        }
        this.dropout = nn.Dropout(config.DropRate);
        register_module("tokenEmbedding", this.tokenEmbedding);
        register_module("dropout", this.dropout);
        this.blocks = new TransformerBlockChoice[config.NumLayers];
        for (int i = 0; i < config.NumLayers; ++i)
        {
          string blockName = "block" + i.ToString();
          this.blocks[i] = createTransformerBlock(blockName, config);
          register_module(blockName, blockAsModule(this.blocks[i]));
        }
        this.finalNorm = createNorm("finalNorm", config.EmbDim, config.NormType);
        register_module("finalNorm", this.finalNorm);
        if (config.WeightTying)
        {
          this.lmHead = null;
        }
        else
        {
          TorchSharp.Modules.Linear head = nn.Linear(config.EmbDim, config.VocabSize, false);
          this.lmHead = FSharpOption<TorchSharp.Modules.Linear>.Some(head);
          register_module("lmHead", head);
        }
        if (config.MtpConfig.IsSome)
        {
          TorchSharp.Modules.Linear projection = nn.Linear(2L * config.EmbDim, config.EmbDim, false);
          TransformerBlock block = new TransformerBlock("mtpBlock", config);
          nn.Module<torch.Tensor, torch.Tensor> norm = createNorm("mtpNorm", config.EmbDim, config.NormType);
          this.mtpProjection = FSharpValueOption<TorchSharp.Modules.Linear>.NewValueSome(projection);
          this.mtpBlock = FSharpValueOption<TransformerBlock>.NewValueSome(block);
          this.mtpNorm = FSharpValueOption<nn.Module<torch.Tensor, torch.Tensor>>.NewValueSome(norm);
          register_module("mtpProjection", projection);
          register_module("mtpBlock", block);
          register_module("mtpNorm", norm);
        }
        else
        {
          this.mtpProjection = FSharpValueOption<TorchSharp.Modules.Linear>.ValueNone;
          this.mtpBlock = FSharpValueOption<TransformerBlock>.ValueNone;
          this.mtpNorm = FSharpValueOption<nn.Module<torch.Tensor, torch.Tensor>>.ValueNone;
        }
        this.softPromptModule = null;
        this.prefixModule = null;
        this.multiResGlobalTokens = null;
        this.multiResAttentivePooling = null;
        if (config.MultiResolutionConfig.IsSome && config.MultiResolutionConfig.Value.Enabled)
        {
          Types.MultiResolutionConfig multiRes = config.MultiResolutionConfig.Value;
          MultiResolutionAttention.GlobalTokens globalTokens = new MultiResolutionAttention.GlobalTokens(multiRes.NumGlobalTokens, config.EmbDim);
          this.multiResGlobalTokens = FSharpOption<MultiResolutionAttention.GlobalTokens>.Some(globalTokens);
          register_module("multiResGlobalTokens", globalTokens);
          if (multiRes.Pooling.Tag == Types.ChunkPooling.Tags.AttentivePooling)
          {
            MultiResolutionAttention.AttentivePoolingLayer pooling = new MultiResolutionAttention.AttentivePoolingLayer(config.EmbDim);
            this.multiResAttentivePooling = FSharpOption<MultiResolutionAttention.AttentivePoolingLayer>.Some(pooling);
            register_module("multiResAttentivePooling", pooling);
          }
        }
        this.initCount = 1;
      }

      /// <summary>
      /// Full forward pass over input [batch, seq] token ids. A soft prompt, when set, is placed
      /// before the embedded tokens, and a prefix module's keys/values are handed to every dense
      /// block; MoE blocks' load-balancing losses are dropped. The hidden states of the prepended
      /// positions are removed again, so the result is (logits [batch, seq, vocab], last hidden
      /// state [batch, seq, embDim] before the final norm). Logits come from lmHead, or from the
      /// token embedding weight when the weights are tied.
      /// </summary>
      public Tuple<torch.Tensor, torch.Tensor> forwardWithHidden(torch.Tensor input)
      {
        checkInit();
        long batch = input.shape[0];
        long seqLen = input.shape[1];
        torch.Tensor hidden = ((nn.Module<torch.Tensor, torch.Tensor>)this.tokenEmbedding).forward(input);
        long prepended = 0L;
        if (this.softPromptModule != null)
        {
          torch.Tensor virtualTokens = this.softPromptModule.Value.forward(batch).to(hidden.dtype);
          prepended = virtualTokens.shape[1];
          hidden = torch.cat(new torch.Tensor[] { virtualTokens, hidden }, 1);
        }
        hidden = this.dropout.forward(hidden);
        for (int i = 0; i < this.blocks.Length; ++i)
        {
          TransformerBlockChoice block = this.blocks[i];
          if (block is TransformerBlockChoice.MoeBlock moeBlock)
          {
            Tuple<torch.Tensor, torch.Tensor> moeResult = moeBlock.item.forward(hidden);
            moeResult.Item2.Dispose();
            hidden = moeResult.Item1;
          }
          else
          {
            TransformerBlock dense = ((TransformerBlockChoice.DenseBlock)block).item;
            if (this.prefixModule != null && i < this.prefixModule.Value.NumLayers)
            {
              Tuple<torch.Tensor, torch.Tensor> prefix = this.prefixModule.Value.forward(i, (int)batch);
              hidden = dense.forwardWithPrefix(hidden, prefix.Item1, prefix.Item2);
            }
            else
            {
              hidden = dense.forward(hidden);
            }
          }
        }
        if (prepended > 0L)
        {
          hidden = hidden.narrow(1, prepended, seqLen);
        }
        torch.Tensor normed = this.finalNorm.forward(hidden);
        torch.Tensor logits = this.lmHead != null
          ? this.lmHead.Value.forward(normed)
          : nn.functional.linear(normed, this.tokenEmbedding.weight);
        return Tuple.Create(logits, hidden);
      }
    }
  }
}
