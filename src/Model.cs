/*
 * Holds the building blocks of a transformer language model on TorchSharp: helpers that widen
 * key/value heads, apply rotary position rotations and build attention masks, factories for norms
 * and blocks, per-layer key/value cache types, INT4 quantization with nibble packing, and parts of
 * the attention, feed-forward, prompt-tuning and top-level model modules. In a cached run,
 * CyvivexModel embeds the tokens and walks its blocks in order, handing block i the cache entry at
 * index i. Int4KvQuantizer turns key/value tensors into a QuantizedTensor of packed bytes and
 * per-group scales, using Int4BitPacking for the byte layout, and reverses this on the way back.
 * Most module members first check initCount and fail when it is below 1. Cache records hold tensor
 * references rather than copies, so any cache that shares an entries array also shares ownership
 * of its tensors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static TorchSharp.torch;
using static TorchSharp.ScalarExtensionMethods;
using static TorchSharp.TensorExtensionMethods;
using torch = TorchSharp.torch;
using nn = TorchSharp.torch.nn;
using F = TorchSharp.torch.nn.functional;
using Modules = TorchSharp.Modules;
using Functional = TorchSharp.torch.nn.functional;

namespace Cyvivex
{
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class Model
  {
    /// <summary>
    /// Repeats each of the numKvHeads key/value heads so that x lines up with numHeads query heads,
    /// for input shaped [batch, kvHeads, seq, headDim]. With numHeads 8 and numKvHeads 2, repeat is
    /// 4: x [B,2,T,D] becomes [B,2,1,T,D], is expanded to [B,2,4,T,D] and reshaped to [B,8,T,D].
    /// Output heads 0 to 3 are then copies of kv head 0 and heads 4 to 7 are copies of kv head 1,
    /// so each group of consecutive query heads shares one kv head.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1, 1})]
    public static global::TorchSharp.torch.Tensor expandKvHeads(int numHeads, int numKvHeads, global::TorchSharp.torch.Tensor x)
    {
      // Covers plain multi-head attention, where the counts are equal. The same tensor object is
      // returned, not a copy.
      if (numKvHeads >= numHeads)
      {
        return x;
      } else
      {
        long batch = x.shape[0];
        long seqLen = x.shape[2];
        long headDim = x.shape[3];
        // This is integer division, so numHeads has to be a multiple of numKvHeads. With 6 and 4,
        // repeat is 1 and the final reshape to 6 heads cannot match the 4 heads' worth of
        // elements, so it throws. A numKvHeads of 0 with a positive numHeads fails here with a
        // division by zero.
        int repeat = numHeads / numKvHeads;
        global::TorchSharp.torch.Tensor reshaped = x.unsqueeze(2);
        // expand adds no memory and gives the repeat axis a stride of zero. The reshape after it
        // cannot merge that axis into a view, so it copies the data whenever repeat is above 1.
        global::TorchSharp.torch.Tensor expanded = reshaped.expand(new long[] {batch, numKvHeads, repeat, seqLen, headDim});
        return expanded.reshape(batch, numHeads, seqLen, headDim);
      }
    }

    /// <summary>
    /// Maps the norm type's union tag to a module. Tag 0 and any unknown tag give a LayerNorm over
    /// the last dim elements. Tags 1 and 2 both give the RMSNorm defined in this module. Only the
    /// RMSNorm branches use the name argument.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1, 1})]
    public static global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> createNorm(string name, int dim, global::Cyvivex.Types.NormType normType)
    {
      // A null dtype leaves the choice of parameter type to the LayerNorm default.
      global::System.Nullable<ScalarType> dtype = null;
      switch (normType.Tag)
      {
        case 0:
        {
          // The arguments are epsilon 1e-5 with a learnable elementwise weight and bias enabled,
          // and no explicit device.
          return global::TorchSharp.torch.nn.LayerNorm((long)dim, 1e-05, true, true, null, dtype);
        }
        case 1:
        {
          return new global::Cyvivex.Model.RMSNorm(name, dim, null);
        }
        case 2:
        {
          return new global::Cyvivex.Model.RMSNorm(name, dim, null);
        }
        default:
        {
          return global::TorchSharp.torch.nn.LayerNorm((long)dim, 1e-05, true, true, null, dtype);
        }
      }
    }

    /// <summary>
    /// Checks the quantization settings only when _quantizationConfig is Some and its _enabled flag is set; otherwise
    /// any combination passes. When _keyBits has tag 1, both _keyStrategy and _valueStrategy must have tag 2. When _keyBits has
    /// tag 0, neither may have tag 2. The messages call these INT4, INT8 and PerGroup. Other _keyBits
    /// tags are not checked, and the first violation throws.
    /// </summary>
    public static void validateQuantizationConfig(global::Cyvivex.Types.ModelConfig config)
    {
      global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.QuantizationConfig> quantOption = config._quantizationConfig;
      // A None option is null, so the null test has to come first. A config that is present but
      // has _enabled set to false skips every check below.
      if (quantOption != null && quantOption.Value._enabled)
      {
        global::Cyvivex.Types.QuantizationConfig quantCfg = quantOption.Value;
        if (quantCfg._keyBits.Tag == 1)
        {
          if (quantCfg._keyStrategy.Tag != 2)
          {
            string error = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new global::Microsoft.FSharp.Core.PrintfFormat<string, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.QuantStrategy>("INT4 quantization requires PerGroup key strategy, got %P()", new object[] {quantCfg._keyStrategy}, null));
            throw new global::System.Exception(error);
          }
          if (quantCfg._valueStrategy.Tag != 2)
          {
            string error = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new global::Microsoft.FSharp.Core.PrintfFormat<string, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.QuantStrategy>("INT4 quantization requires PerGroup value strategy, got %P()", new object[] {quantCfg._valueStrategy}, null));
            throw new global::System.Exception(error);
          }
        }
        // These INT8 checks run after the INT4 block. When _keyBits has tag 1 they cannot fire, so
        // the INT4 rules and the INT8 rules never both apply to one config.
        if (quantCfg._keyBits.Tag == 0 && quantCfg._keyStrategy.Tag == 2)
        {
          throw new global::System.Exception("PerGroup key quantization strategy is only supported with INT4. Use PerChannel or PerToken for INT8.");
        }
        if (quantCfg._keyBits.Tag == 0 && quantCfg._valueStrategy.Tag == 2)
        {
          throw new global::System.Exception("PerGroup value quantization strategy is only supported with INT4. Use PerToken for INT8.");
        }
      }
    }

    /// <summary>
    /// Unwraps either case of the block union to its base module type, so callers can walk dense
    /// and MoE blocks in one list without matching on the case.
    /// </summary>
    internal static global::TorchSharp.torch.nn.Module blockAsModule(global::Cyvivex.Model.TransformerBlockChoice block)
    {
      if (block.IsDenseBlock)
      {
        global::Cyvivex.Model.TransformerBlockChoice.DenseBlock denseBlock = (Model.TransformerBlockChoice.DenseBlock) block;
        return denseBlock.item;
      } else
      {
        global::Cyvivex.Model.TransformerBlockChoice.MoeBlock moeBlock = (Model.TransformerBlockChoice.MoeBlock) block;
        return moeBlock.item;
      }
    }

    /// <summary>
    /// _moeConfig tag 1 selects a MoE block, and every other tag gives a dense block.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
    public static global::Cyvivex.Model.TransformerBlockChoice createTransformerBlock(string name, global::Cyvivex.Types.ModelConfig config)
    {
      if (config._moeConfig.Tag != 1)
      {
        return TransformerBlockChoice.NewDenseBlock(new TransformerBlock(name, config));
      }
      return TransformerBlockChoice.NewMoeBlock(new MoeTransformerBlock(name, config));
    }

    /// <summary>
    /// Applies the rotate-half rotary rotation to the last axis of a rank-4 tensor, taking cos and
    /// sin tables that the caller has already sliced to match. Unlike applyRope, the caller
    /// supplies halfDim instead of having it read from x, and cosSlice and sinSlice must broadcast
    /// against a [.., .., .., halfDim] half.
    /// </summary>
    internal static global::TorchSharp.torch.Tensor rotateWithSlices(long halfDim, global::TorchSharp.torch.Tensor cosSlice, global::TorchSharp.torch.Tensor sinSlice, global::TorchSharp.torch.Tensor x)
    {
      global::TorchSharp.torch.Tensor x1 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: halfDim, step: (long?)null)});
      global::TorchSharp.torch.Tensor x2 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: halfDim, stop: (long?)null, step: (long?)null)});
      // With halfDim 2 and a row [a, b, c, d], the output is [a·cos0 − c·sin0, b·cos1 − d·sin1,
      // c·cos0 + a·sin0, d·cos1 + b·sin1]. Element k of the first half is paired with element k of
      // the second half, and the two halves are joined on the last axis again.
      return global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {(x1 * cosSlice) - (x2 * sinSlice), (x2 * cosSlice) + (x1 * sinSlice)}, -1);
    }

    /// <summary>
    /// Builds an n×n boolean attention mask in which true means query row i may look at key column
    /// j. The mask combines a causal sliding window of windowSize positions with global positions
    /// every globalStride tokens. The unit argument is not read.
    /// </summary>
    internal static global::TorchSharp.torch.Tensor buildSlidingGlobalMask(global::Cyvivex.Types.AttentionPattern pattern, long n, global::Microsoft.FSharp.Core.Unit unitVar)
    {
      int windowSize = pattern._windowSize;
      int globalStride = pattern._globalStride;
      global::TorchSharp.torch.Tensor mask = global::TorchSharp.torch.ones(new long[] {n, n}, ScalarType.Bool);
      // tril with 0 keeps only j ≤ i, which makes the mask causal. The triu call on the next line
      // then keeps j ≥ i − (windowSize − 1). Each row therefore sees itself and the windowSize − 1
      // tokens before it. A windowSize of 1 leaves only the diagonal.
      mask.tril_(0);
      mask.triu_(-(windowSize - 1));
      // The global positions are 0, stride, 2·stride and so on, all below n. torch.arange rejects
      // a step of zero, so globalStride must be positive. With n 6 and stride 3 the positions are
      // 0 and 3.
      global::TorchSharp.torch.Tensor globalPositions = global::TorchSharp.torch.arange((global::TorchSharp.Scalar)0L, (global::TorchSharp.Scalar)n, (global::TorchSharp.Scalar)(long)globalStride);
      int numGlobal = (int)globalPositions.shape[0];
      // For each global position p, sets column p from row p downward, so every later token can
      // attend to the global token. Rows above p stay false, which keeps the mask causal.
      for (int i = 0; i <= numGlobal - 1; ++i)
      {
        int posIdx = (int)global::TorchSharp.TensorExtensionMethods.ToInt64(globalPositions[i]);
        long onesLen = n - posIdx;
        global::TorchSharp.torch.Tensor ones = global::TorchSharp.torch.ones(new long[] {onesLen}, ScalarType.Bool);
        mask.index_put_(ones, new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: posIdx, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Single(posIdx)});
      }
      // For each global position p, sets row p from column 0 through p, so the global token
      // attends to every earlier token. With n 6, window 2 and stride 3, row 5 ends up with
      // columns 0, 3, 4 and 5, and row 3 ends up with columns 0 to 3.
      for (int i = 0; i <= numGlobal - 1; ++i)
      {
        int posIdx = (int)global::TorchSharp.TensorExtensionMethods.ToInt64(globalPositions[i]);
        long onesLen = posIdx + 1L;
        global::TorchSharp.torch.Tensor ones = global::TorchSharp.torch.ones(new long[] {onesLen}, ScalarType.Bool);
        mask.index_put_(ones, new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Single(posIdx), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: posIdx + 1L, step: (long?)null)});
      }
      // Moves the mask out of any active dispose scope, so it outlives the caller's scope instead
      // of being freed when that scope closes.
      return mask.MoveToOuterDisposeScope();
    }

    /// <summary>
    /// Applies the rotate-half rotary rotation using cos and sin tensors that must already
    /// broadcast against half of x's last axis. halfDim is x's last dimension divided by 2, so the
    /// rotation expects an even head size.
    /// </summary>
    internal static global::TorchSharp.torch.Tensor applyRope(global::TorchSharp.torch.Tensor x, global::TorchSharp.torch.Tensor cos, global::TorchSharp.torch.Tensor sin)
    {
      long halfDim = x.shape[3] / 2;
      global::TorchSharp.torch.Tensor x1 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: halfDim, step: (long?)null)});
      global::TorchSharp.torch.Tensor x2 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: halfDim, stop: (long?)null, step: (long?)null)});
      return global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {(x1 * cos) - (x2 * sin), (x2 * cos) + (x1 * sin)}, -1);
    }

    /// <summary>
    /// Has the same body as applyRope. It is kept under a separate name for the cached code path,
    /// and its inputs must meet the same broadcasting and even-size rules.
    /// </summary>
    internal static global::TorchSharp.torch.Tensor applyRopeCached(global::TorchSharp.torch.Tensor x, global::TorchSharp.torch.Tensor cos, global::TorchSharp.torch.Tensor sin)
    {
      long halfDim = x.shape[3] / 2;
      global::TorchSharp.torch.Tensor x1 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: halfDim, step: (long?)null)});
      global::TorchSharp.torch.Tensor x2 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: halfDim, stop: (long?)null, step: (long?)null)});
      return global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {(x1 * cos) - (x2 * sin), (x2 * cos) + (x1 * sin)}, -1);
    }

    /// <summary>
    /// One layer's slot in a standard key/value cache. It holds the key and value tensors plus
    /// optional scale tensors. The record only stores references, and freeing the tensors is left
    /// to KvCacheModule.dispose.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class KvCacheEntry : global::System.IEquatable<KvCacheEntry>, global::System.Collections.IStructuralEquatable
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor key;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor value;

      /// <summary>
      /// The optional scale tensors default to None. dispose frees a scale tensor only when it is
      /// Some.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor> keyScales;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor> valueScales;

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public global::TorchSharp.torch.Tensor Key { [global::System.Diagnostics.DebuggerNonUserCode] get { return key; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public global::TorchSharp.torch.Tensor Value { [global::System.Diagnostics.DebuggerNonUserCode] get { return value; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor> KeyScales { [global::System.Diagnostics.DebuggerNonUserCode] get { return keyScales; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor> ValueScales { [global::System.Diagnostics.DebuggerNonUserCode] get { return valueScales; } }

      /// <summary>
      /// Stores the given tensor references as they are. The caller passes ownership to whichever
      /// cache later disposes this entry.
      /// </summary>
      public KvCacheEntry(global::TorchSharp.torch.Tensor key, global::TorchSharp.torch.Tensor value, global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor> keyScales, global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor> valueScales)
      {
        this.key = key;
        this.value = value;
        this.keyScales = keyScales;
        this.valueScales = valueScales;
      }

      public override string ToString()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<KvCacheEntry, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<KvCacheEntry, string>, global::Microsoft.FSharp.Core.Unit, string, string, KvCacheEntry>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Hashes the fields in reverse order of declaration. Each step adds a fixed constant to the
      /// field hash plus the accumulator shifted left by 6 and right by 2. The result therefore
      /// depends on which field holds which tensor, not only on the set of tensors.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        int hashAcc = 0;
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor>>(comp, valueScales) + ((hashAcc << 6) + (hashAcc >> 2)));
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor>>(comp, keyScales) + ((hashAcc << 6) + (hashAcc >> 2)));
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, value) + ((hashAcc << 6) + (hashAcc >> 2)));
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, key) + ((hashAcc << 6) + (hashAcc >> 2)));
        return hashAcc;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Two entries are equal only when all four fields compare equal under the given comparer,
      /// checked in declared order and stopping at the first mismatch. A null argument is never
      /// equal.
      /// </summary>
      public bool Equals(KvCacheEntry obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, key, obj.key)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, value, obj.value)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor>>(comp, keyScales, obj.keyScales)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor>>(comp, valueScales, obj.valueScales);
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is KvCacheEntry other)
        {
          return this.Equals(other, comp);
        } else
        {
          return false;
        }
      }

      public bool Equals(KvCacheEntry obj)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(key, obj.key)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(value, obj.value)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor>>(keyScales, obj.keyScales)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.torch.Tensor>>(valueScales, obj.valueScales);
      }

      public sealed override bool Equals(object obj)
      {
        if (obj is KvCacheEntry other)
        {
          return this.Equals(other);
        } else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// One layer's slot in a latent-attention cache. It holds compressedKv, which capacity reads
    /// along dimension 1, and ropeKey. KvCacheModule.dispose frees both.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class MlaCacheEntry : global::System.IEquatable<MlaCacheEntry>, global::System.Collections.IStructuralEquatable
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor compressedKv;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor ropeKey;

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public global::TorchSharp.torch.Tensor CompressedKv { [global::System.Diagnostics.DebuggerNonUserCode] get { return compressedKv; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public global::TorchSharp.torch.Tensor RopeKey { [global::System.Diagnostics.DebuggerNonUserCode] get { return ropeKey; } }

      public MlaCacheEntry(global::TorchSharp.torch.Tensor compressedKv, global::TorchSharp.torch.Tensor ropeKey)
      {
        this.compressedKv = compressedKv;
        this.ropeKey = ropeKey;
      }

      public override string ToString()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<MlaCacheEntry, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<MlaCacheEntry, string>, global::Microsoft.FSharp.Core.Unit, string, string, MlaCacheEntry>("%+A")).Invoke(this);
      }

      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        int hashAcc = 0;
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, ropeKey) + ((hashAcc << 6) + (hashAcc >> 2)));
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, compressedKv) + ((hashAcc << 6) + (hashAcc >> 2)));
        return hashAcc;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(MlaCacheEntry obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, compressedKv, obj.compressedKv)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, ropeKey, obj.ropeKey);
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is MlaCacheEntry other)
        {
          return this.Equals(other, comp);
        } else
        {
          return false;
        }
      }

      public bool Equals(MlaCacheEntry obj)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(compressedKv, obj.compressedKv)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(ropeKey, obj.ropeKey);
      }

      public sealed override bool Equals(object obj)
      {
        if (obj is MlaCacheEntry other)
        {
          return this.Equals(other);
        } else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// A cache for the whole model, in one of two cases. StandardCache holds a KvCacheEntry per
    /// layer and MlaCache holds an MlaCacheEntry per layer. Both cases carry _seqPos, the current
    /// position, which callers read as the start offset of the next chunk.
    /// </summary>
    [global::System.Serializable]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class KvCache : global::System.IEquatable<KvCache>, global::System.Collections.IStructuralEquatable
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal KvCache()
      {
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public static global::Cyvivex.Model.KvCache NewStandardCache(global::Cyvivex.Model.KvCacheEntry[] _entries, int _seqPos)
      {
        return new global::Cyvivex.Model.KvCache.StandardCache(_entries, _seqPos);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public bool IsStandardCache { [global::System.Diagnostics.DebuggerNonUserCode] get { return this is global::Cyvivex.Model.KvCache.StandardCache; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public static global::Cyvivex.Model.KvCache NewMlaCache(global::Cyvivex.Model.MlaCacheEntry[] _entries, int _seqPos)
      {
        return new global::Cyvivex.Model.KvCache.MlaCache(_entries, _seqPos);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public bool IsMlaCache { [global::System.Diagnostics.DebuggerNonUserCode] get { return this is global::Cyvivex.Model.KvCache.MlaCache; } }

      /// <summary>
      /// Tag is 0 for StandardCache and 1 for MlaCache. Equality compares tags before casting to a
      /// case, so caches of different kinds are never equal.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public int Tag { [global::System.Diagnostics.DebuggerNonUserCode] get { return this is MlaCache ? 1 : 0; } }

      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<KvCache, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<KvCache, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<KvCache, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<KvCache, string>, global::Microsoft.FSharp.Core.Unit, string, string, KvCache>("%+A")).Invoke(this);
      }

      /// <summary>
      /// The accumulator starts at the case tag, 0 or 1, so a standard cache and an MLA cache with
      /// identical fields still hash differently. Position is mixed in first and the entries array
      /// second.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        int hashAcc = 0;
        if (this is KvCache.StandardCache standardCache)
        {
          hashAcc = 0;
          hashAcc = -1640531527 + (standardCache._seqPos + ((hashAcc << 6) + (hashAcc >> 2)));
          hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Cyvivex.Model.KvCacheEntry[]>(comp, standardCache._entries) + ((hashAcc << 6) + (hashAcc >> 2)));
          return hashAcc;
        } else
        {
          global::Cyvivex.Model.KvCache.MlaCache mlaCache = (global::Cyvivex.Model.KvCache.MlaCache) this;
          hashAcc = 1;
          hashAcc = -1640531527 + (mlaCache._seqPos + ((hashAcc << 6) + (hashAcc >> 2)));
          hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Cyvivex.Model.MlaCacheEntry[]>(comp, mlaCache._entries) + ((hashAcc << 6) + (hashAcc >> 2)));
          return hashAcc;
        }
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares the cases first, then the entries arrays element by element under the comparer,
      /// then seqPos. Two caches at different positions are unequal even when they share the same
      /// entries array.
      /// </summary>
      public bool Equals(KvCache obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is null)
        {
          return false;
        }
        if (this.Tag != obj.Tag)
        {
          return false;
        }
        if (this is KvCache.StandardCache thisStandard)
        {
          global::Cyvivex.Model.KvCache.StandardCache objStandard = (global::Cyvivex.Model.KvCache.StandardCache) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Cyvivex.Model.KvCacheEntry[]>(comp, thisStandard._entries, objStandard._entries)
            && thisStandard._seqPos == objStandard._seqPos;
        } else
        {
          global::Cyvivex.Model.KvCache.MlaCache thisMla = (global::Cyvivex.Model.KvCache.MlaCache) this;
          global::Cyvivex.Model.KvCache.MlaCache objMla = (global::Cyvivex.Model.KvCache.MlaCache) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Cyvivex.Model.MlaCacheEntry[]>(comp, thisMla._entries, objMla._entries)
            && thisMla._seqPos == objMla._seqPos;
        }
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is KvCache other)
        {
          return this.Equals(other, comp);
        } else
        {
          return false;
        }
      }

      public bool Equals(KvCache obj)
      {
        if (obj is null)
        {
          return false;
        }
        if (this.Tag != obj.Tag)
        {
          return false;
        }
        if (this is KvCache.StandardCache thisStandard)
        {
          global::Cyvivex.Model.KvCache.StandardCache objStandard = (global::Cyvivex.Model.KvCache.StandardCache) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Cyvivex.Model.KvCacheEntry[]>(thisStandard._entries, objStandard._entries)
            && thisStandard._seqPos == objStandard._seqPos;
        } else
        {
          global::Cyvivex.Model.KvCache.MlaCache thisMla = (global::Cyvivex.Model.KvCache.MlaCache) this;
          global::Cyvivex.Model.KvCache.MlaCache objMla = (global::Cyvivex.Model.KvCache.MlaCache) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Cyvivex.Model.MlaCacheEntry[]>(thisMla._entries, objMla._entries)
            && thisMla._seqPos == objMla._seqPos;
        }
      }

      public sealed override bool Equals(object obj)
      {
        if (obj is KvCache other)
        {
          return this.Equals(other);
        } else
        {
          return false;
        }
      }

      /// <summary>
      /// Frees every tensor in every layer entry. Caches made by withSeqPos share this entries
      /// array, so this also frees the tensors they point to.
      /// </summary>
      public void Dispose()
      {
        global::Cyvivex.Model.KvCacheModule.dispose(this);
      }

      [global::System.Serializable]
      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Cyvivex.Model.KvCache.StandardCacheDebugView))]
      public class StandardCache : KvCache
      {
        /// <summary>
        /// One entry per transformer block, indexed by the block's position in CyvivexModel.blocks.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Cyvivex.Model.KvCacheEntry[] _entries;

        /// <summary>
        /// The number of positions already written. runBlocksCached reads it as the start position
        /// of the incoming chunk.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int _seqPos;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal StandardCache(global::Cyvivex.Model.KvCacheEntry[] _entries, int _seqPos)
        {
          this._entries = _entries;
          this._seqPos = _seqPos;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.KvCacheEntry[] entries { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._entries; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int seqPos { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._seqPos; } }
      }

      [global::System.Serializable]
      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Cyvivex.Model.KvCache.MlaCacheDebugView))]
      public class MlaCache : KvCache
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Cyvivex.Model.MlaCacheEntry[] _entries;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int _seqPos;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal MlaCache(global::Cyvivex.Model.MlaCacheEntry[] _entries, int _seqPos)
        {
          this._entries = _entries;
          this._seqPos = _seqPos;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.MlaCacheEntry[] entries { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._entries; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int seqPos { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._seqPos; } }
      }

      /// <summary>
      /// Debugger proxy that exposes the case's fields, which are hidden from the debugger on the
      /// case itself.
      /// </summary>
      [global::System.Runtime.CompilerServices.SpecialName]
      internal class StandardCacheDebugView
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal KvCache.StandardCache _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public StandardCacheDebugView(global::Cyvivex.Model.KvCache.StandardCache obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.KvCacheEntry[] entries { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._obj._entries; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int seqPos { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._obj._seqPos; } }
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      internal class MlaCacheDebugView
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal KvCache.MlaCache _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public MlaCacheDebugView(global::Cyvivex.Model.KvCache.MlaCache obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.MlaCacheEntry[] entries { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._obj._entries; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public int seqPos { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._obj._seqPos; } }
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class KvCacheModule
    {
      /// <summary>
      /// Reads the position from either case. Anything that is not an MlaCache is cast to
      /// StandardCache.
      /// </summary>
      public static int seqPos(global::Cyvivex.Model.KvCache _arg1)
      {
        if (_arg1 is KvCache.MlaCache mlaCache)
        {
          return mlaCache._seqPos;
        } else
        {
          return ((KvCache.StandardCache) _arg1)._seqPos;
        }
      }

      /// <summary>
      /// Positions the cache tensors hold along their sequence axis (dimension 2 of a standard
      /// key, dimension 1 of an MLA latent), read from the first layer.
      /// </summary>
      public static long capacity(global::Cyvivex.Model.KvCache cache)
      {
        if (cache is KvCache.MlaCache mlaCache)
        {
          // Only entry 0 is read, so a cache with an empty entries array throws an index error
          // here instead of reporting zero.
          return mlaCache._entries[0].compressedKv.shape[1];
        }
        return ((KvCache.StandardCache) cache)._entries[0].key.shape[2];
      }

      /// <summary>
      /// Returns a new cache of the same case at position sp that reuses the same entries array
      /// without copying. The old and new caches then share tensors, so disposing one frees the
      /// other's tensors as well.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
      public static global::Cyvivex.Model.KvCache withSeqPos(int sp, global::Cyvivex.Model.KvCache _arg1)
      {
        if (_arg1 is KvCache.MlaCache mlaCache)
        {
          return KvCache.NewMlaCache(mlaCache._entries, sp);
        } else
        {
          global::Cyvivex.Model.KvCache.StandardCache standardCache = (global::Cyvivex.Model.KvCache.StandardCache) _arg1;
          return global::Cyvivex.Model.KvCache.NewStandardCache(standardCache._entries, sp);
        }
      }

      /// <summary>
      /// Gives the standard entries and throws on an MlaCache, so code written for standard
      /// attention fails clearly when handed a latent cache.
      /// </summary>
      public static global::Cyvivex.Model.KvCacheEntry[] entries(global::Cyvivex.Model.KvCache _arg1)
      {
        if (_arg1 is KvCache.MlaCache)
        {
          throw new global::System.Exception("Cannot access KvCacheEntry on MlaCache; use MlaCacheEntry");
        } else
        {
          return ((KvCache.StandardCache) _arg1)._entries;
        }
      }

      /// <summary>
      /// The mirror of entries: it throws on a StandardCache and returns the latent entries
      /// otherwise.
      /// </summary>
      public static global::Cyvivex.Model.MlaCacheEntry[] mlaEntries(global::Cyvivex.Model.KvCache _arg1)
      {
        if (_arg1 is KvCache.StandardCache)
        {
          throw new global::System.Exception("Cannot access MlaCacheEntry on StandardCache; use KvCacheEntry");
        } else
        {
          return ((KvCache.MlaCache) _arg1)._entries;
        }
      }

      /// <summary>
      /// Disposes every tensor in every layer entry of either case. It does not clear the array or
      /// reset seqPos, so the cache must not be used afterwards.
      /// </summary>
      public static void dispose(global::Cyvivex.Model.KvCache cache)
      {
        if (cache is KvCache.MlaCache mlaCache)
        {
          global::Cyvivex.Model.MlaCacheEntry[] mlaCacheEntries = mlaCache._entries;
          for (int i = 0; i <= mlaCacheEntries.Length - 1; ++i)
          {
            global::Cyvivex.Model.MlaCacheEntry cacheEntry = mlaCacheEntries[i];
            cacheEntry.compressedKv.Dispose();
            cacheEntry.ropeKey.Dispose();
          }
        } else
        {
          global::Cyvivex.Model.KvCache.StandardCache standardCache = (global::Cyvivex.Model.KvCache.StandardCache) cache;
          global::Cyvivex.Model.KvCacheEntry[] standardEntries = standardCache._entries;
          for (int i = 0; i <= standardEntries.Length - 1; ++i)
          {
            global::Cyvivex.Model.KvCacheEntry cacheEntry = standardEntries[i];
            cacheEntry.key.Dispose();
            cacheEntry.value.Dispose();
            // A None option is null. Entries without scales skip these calls, and only scales that
            // are present get disposed.
            if (cacheEntry.keyScales != null)
            {
              cacheEntry.keyScales.Value.Dispose();
            }
            if (cacheEntry.valueScales != null)
            {
              cacheEntry.valueScales.Value.Dispose();
            }
          }
        }
      }
    }

    /// <summary>
    /// The operations a key/value quantizer provides. Each Quantize method turns a full-precision
    /// tensor into a QuantizedTensor, and the matching Dequantize method turns it back into a float
    /// tensor.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IKvQuantizer
    {
      global::Cyvivex.Model.QuantizedTensor QuantizeKeys(global::TorchSharp.torch.Tensor keys);

      global::Cyvivex.Model.QuantizedTensor QuantizeValues(global::TorchSharp.torch.Tensor values);

      global::TorchSharp.torch.Tensor DequantizeKeys(global::Cyvivex.Model.QuantizedTensor quantized);

      global::TorchSharp.torch.Tensor DequantizeValues(global::Cyvivex.Model.QuantizedTensor quantized);
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class Int4KvQuantizer : global::Cyvivex.Model.IKvQuantizer
    {
      /// <summary>
      /// Number of head-dimension elements that share one scale. The last group of a row is
      /// zero-padded when the head size does not divide evenly by it.
      /// </summary>
      internal int groupSize;

      /// <summary>
      /// Number of most recent tokens that QuantizeValues leaves unquantized. DequantizeValues
      /// relies on the same value to find where the raw tail starts, so it must not change between
      /// the two calls.
      /// </summary>
      internal int valueResidualLength;

      /// <summary>
      /// Quantizes a [batch, heads, seq, headDim] tensor to 4-bit values with one scale per group
      /// of groupSize elements along headDim. Every (batch, head, token) row is treated separately.
      /// The result holds packed bytes [B,H,T,ceil(headDim/2)] and scales [B,H,T,numGroups].
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
      internal static global::Cyvivex.Model.QuantizedTensor QuantizeAlongDim(global::TorchSharp.torch.Tensor tensor, int groupSize)
      {
        long[] shape = tensor.shape;
        long batchSize = shape[0];
        long numHeads = shape[1];
        long seqLen = shape[2];
        long headDim = shape[3];
        long groupLen = groupSize;
        // Ceiling division. headDim 6 with groupSize 4 gives 2 groups and 2 padding zeros, while
        // headDim 8 gives 2 groups and no padding.
        long numGroups = (headDim + groupLen - 1) / groupLen;
        long totalHeads = (batchSize * numHeads) * seqLen;
        global::TorchSharp.torch.Tensor reshaped = tensor.reshape(new long[] {totalHeads, headDim});
        // The zero padding affects nothing: zeros cannot raise a group's absolute maximum, and the
        // padded columns are trimmed off again before packing.
        long padAmount = (numGroups * groupLen) - headDim;
        global::TorchSharp.torch.Tensor padded;
        if (padAmount == 0)
        {
          padded = reshaped;
        } else
        {
          padded = global::TorchSharp.torch.nn.functional.pad(reshaped, new long[] {0L, padAmount});
        }
        global::TorchSharp.torch.Tensor reshapedGroups = padded.reshape(new long[] {totalHeads, numGroups, groupLen});
        global::TorchSharp.torch.Tensor absMax = reshapedGroups.abs().amax(new long[] {2L}, true);
        // Each scale is the group's largest absolute value divided by 7, so that value maps to ±7.
        // The 1e-8 floor avoids dividing by zero when a group is all zeros, and such a group
        // quantizes to zeros.
        global::TorchSharp.torch.Tensor scales = absMax.clamp_min(1e-08f.ToScalar()) / 7.0f.ToScalar();
        // Divides by the scale, rounds, clamps to −7..7 and stores the result as int8. For the
        // group [1.4, −0.6, 0.2, 0], the scale is 0.2 and the quantized values are [7, −3, 1, 0].
        // −8 never occurs, so the symmetric range fits a signed nibble.
        global::TorchSharp.torch.Tensor clamped = (reshapedGroups / scales).round(0).clamp((-7.0f).ToScalar(), 7.0f.ToScalar()).to_type(int8);
        global::TorchSharp.torch.Tensor flattened = clamped.reshape(totalHeads, -1);
        // Drops the padding columns again so that only headDim values per row are packed.
        global::TorchSharp.torch.Tensor trimmed = flattened.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)headDim, step: (long?)null)});
        global::TorchSharp.torch.Tensor flatScales = scales.reshape(totalHeads, numGroups);
        // Two signed 4-bit values fit in a byte, so a row of headDim values takes ceil(headDim/2)
        // bytes. headDim 6 needs 3 bytes and headDim 7 needs 4, the last byte carrying a zero high
        // nibble.
        long packedPerRow = (headDim + 1) / 2;
        List<global::TorchSharp.torch.Tensor> rowPackedList = new List<global::TorchSharp.torch.Tensor>();
        // Packs one row at a time and stacks the rows again, so the work grows with batch × heads
        // × tokens. torch.cat also fails on an empty list, so at least one row is required.
        for (long idx = 0; idx < totalHeads; ++idx)
        {
          global::TorchSharp.torch.Tensor row = trimmed[global::TorchSharp.torch.TensorIndex.Single(idx)];
          global::TorchSharp.torch.Tensor packed = global::Cyvivex.Model.Int4BitPacking.pack(row);
          rowPackedList.Add(packed.unsqueeze(0));
        }
        global::TorchSharp.torch.Tensor packedFlat = global::TorchSharp.torch.cat(rowPackedList.ToArray(), 0).reshape(new long[] {batchSize, numHeads, seqLen, packedPerRow});
        return new global::Cyvivex.Model.QuantizedTensor(packedFlat, flatScales.reshape(new long[] {batchSize, numHeads, seqLen, numGroups}));
      }

      /// <summary>
      /// Reverses QuantizeAlongDim. It unpacks each row to originalHeadDim signed values, pads each
      /// row back to whole groups, multiplies each group by its scale and trims to originalHeadDim.
      /// The result is float32 [B,H,T,originalHeadDim] whatever dtype was quantized.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1, 1})]
      internal static global::TorchSharp.torch.Tensor DequantizeAlongDim(global::Cyvivex.Model.QuantizedTensor quantized, int groupSize, long originalHeadDim)
      {
        long[] shape = quantized.data.shape;
        long batchSize = shape[0];
        long numHeads = shape[1];
        long seqLen = shape[2];
        long packedHeadDim = shape[3];
        long numGroups = quantized.scales.shape[3];
        long totalHeads = (batchSize * numHeads) * seqLen;
        long groupLen = groupSize;
        global::TorchSharp.torch.Tensor reshaped = quantized.data.reshape(new long[] {totalHeads, packedHeadDim});
        global::TorchSharp.torch.Tensor scales = quantized.scales.reshape(new long[] {totalHeads, numGroups});
        List<global::TorchSharp.torch.Tensor> unpackedRows = new List<global::TorchSharp.torch.Tensor>();
        for (long idx = 0; idx < totalHeads; ++idx)
        {
          global::TorchSharp.torch.Tensor packedRow = reshaped[global::TorchSharp.torch.TensorIndex.Single(idx)];
          // Unpacking yields two values per byte and then cuts to originalHeadDim, which drops the
          // padding nibble of odd-sized rows.
          global::TorchSharp.torch.Tensor unpacked = global::Cyvivex.Model.Int4BitPacking.unpack(packedRow, originalHeadDim);
          unpackedRows.Add(unpacked.unsqueeze(0));
        }
        global::TorchSharp.torch.Tensor allRows = global::TorchSharp.torch.cat(unpackedRows.ToArray(), 0);
        long padAmount = (numGroups * groupLen) - originalHeadDim;
        global::TorchSharp.torch.Tensor padded;
        if (padAmount == 0)
        {
          padded = allRows;
        } else
        {
          // The padding is done on an int16 copy and cast back to int8 afterwards. Padded elements
          // are zero, so they come back as zero after scaling and are then trimmed.
          padded = global::TorchSharp.torch.nn.functional.pad(allRows.to_type(int16), new long[] {0L, padAmount}).to_type(int8);
        }
        // Casting to float32 before the multiply keeps the product of a quantized value and its
        // scale out of integer arithmetic.
        global::TorchSharp.torch.Tensor reshapedGroups = padded.reshape(new long[] {totalHeads, numGroups, groupLen}).to_type(float32);
        global::TorchSharp.torch.Tensor expandedScales = scales.reshape(new long[] {totalHeads, numGroups, 1L});
        global::TorchSharp.torch.Tensor dequantized = (reshapedGroups * expandedScales).reshape(new long[] {totalHeads, -1});
        // Cuts off the group padding so that the last dimension equals originalHeadDim again.
        global::TorchSharp.torch.Tensor dequantizedTrimmed = dequantized.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)originalHeadDim, step: (long?)null)});
        return dequantizedTrimmed.reshape(new long[] {batchSize, numHeads, seqLen, originalHeadDim});
      }

      /// <summary>
      /// Quantizes all but the last valueResidualLength tokens and keeps those last tokens in full
      /// precision. Both parts go into one QuantizedTensor whose seq axis still has every token, so
      /// the cache can treat it as one tensor. The raw tail is stored in the scales field beside
      /// the real scales.
      /// </summary>
      global::Cyvivex.Model.QuantizedTensor Model.IKvQuantizer.QuantizeValues(global::TorchSharp.torch.Tensor values)
      {
        long seqLen = values.shape[2];
        long headDim = values.shape[3];
        long available = seqLen - this.valueResidualLength;
        long quantCount;
        if (0 < available)
        {
          quantCount = available;
        } else
        {
          quantCount = 0;
        }
        // There are no tokens to quantize, because seqLen ≤ valueResidualLength. data becomes an
        // empty int8 [B,H,0,0] and scales holds a clone of all values. DequantizeValues recognizes
        // this case by the zero seq size of data.
        if (quantCount == 0)
        {
          return new global::Cyvivex.Model.QuantizedTensor(global::TorchSharp.torch.empty(new long[] {values.shape[0], values.shape[1], 0L, 0L}, int8), values.clone());
        }
        // With valueResidualLength 0 (or below), every token is quantized and the result has the
        // plain QuantizeAlongDim layout.
        if (quantCount == seqLen)
        {
          return QuantizeAlongDim(values, this.groupSize);
        }
        global::TorchSharp.torch.Tensor quantVals = values.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)quantCount, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null)});
        global::TorchSharp.torch.Tensor restVals = values.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)quantCount, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null)});
        global::Cyvivex.Model.QuantizedTensor quantized = QuantizeAlongDim(quantVals, this.groupSize);
        long numGroups = quantized.scales.shape[3];
        long restCount = seqLen - quantCount;
        long packedHeadDim = quantized.data.shape[3];
        // The residual tokens get all-zero packed rows, so data keeps seqLen rows on axis 2. Those
        // rows are never unpacked, because DequantizeValues only reads data up to quantCount.
        global::TorchSharp.torch.Tensor zerosPadded = global::TorchSharp.torch.zeros(new long[] {values.shape[0], values.shape[1], restCount, packedHeadDim}, int8);
        global::TorchSharp.torch.Tensor data = global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {quantized.data, zerosPadded}, 2);
        // maxD is the larger of numGroups and headDim, the common width needed to concatenate the
        // scale rows and the raw value rows along the seq axis. With headDim 8 and groupSize 4,
        // numGroups is 2 and maxD is 8.
        long maxD;
        if (numGroups < headDim)
        {
          maxD = headDim;
        } else
        {
          maxD = numGroups;
        }
        global::TorchSharp.torch.Tensor paddedScales;
        if (numGroups < maxD)
        {
          paddedScales = global::TorchSharp.torch.nn.functional.pad(quantized.scales, new long[] {0L, maxD - numGroups});
        } else
        {
          paddedScales = quantized.scales;
        }
        global::TorchSharp.torch.Tensor paddedRestVals;
        if (headDim < maxD)
        {
          paddedRestVals = global::TorchSharp.torch.nn.functional.pad(restVals, new long[] {0L, maxD - headDim});
        } else
        {
          paddedRestVals = restVals;
        }
        // Worked case with seqLen 10, valueResidualLength 4, headDim 8 and groupSize 4: quantCount
        // is 6, data is [B,H,10,4] with rows 6 to 9 zero, and scales is [B,H,10,8]. In that scales
        // field, rows 0 to 5 hold 2 real scales followed by 6 zeros, and rows 6 to 9 hold the raw
        // values.
        return new global::Cyvivex.Model.QuantizedTensor(data, global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {paddedScales, paddedRestVals}, 2));
      }

      /// <summary>
      /// Recovers the head size as twice the packed width. That matches the original for even head
      /// sizes, and the group count comes from the scales tensor itself.
      /// </summary>
      global::TorchSharp.torch.Tensor Model.IKvQuantizer.DequantizeKeys(global::Cyvivex.Model.QuantizedTensor quantized)
      {
        long headDim = quantized.data.shape[3];
        return DequantizeAlongDim(quantized, this.groupSize, headDim * 2L);
      }

      /// <summary>
      /// Reverses QuantizeValues. It must run with the same valueResidualLength used when
      /// quantizing, because that number decides where the quantized rows end and the raw rows in
      /// the scales field begin.
      /// </summary>
      global::TorchSharp.torch.Tensor Model.IKvQuantizer.DequantizeValues(global::Cyvivex.Model.QuantizedTensor quantized)
      {
        long totalSeq = quantized.scales.shape[2];
        // Residual-only layout: no token was quantized and the scales field holds every raw value,
        // so a copy of it is returned as is.
        if (quantized.data.shape[2] == 0)
        {
          return quantized.scales.clone();
        }
        // Everything was quantized. This branch also catches a residual length that covers every
        // token while data is not empty, and then decodes the tensor as fully quantized.
        if (this.valueResidualLength == 0 || totalSeq <= this.valueResidualLength)
        {
          long packedHeadDim = quantized.data.shape[3];
          return DequantizeAlongDim(quantized, this.groupSize, packedHeadDim * 2L);
        }
        // Continuing the worked case, totalSeq 10 and residual 4 give quantCount 6. A packed width
        // of 4 gives originalHeadDim 8, and groupSize 4 gives numGroups 2. Only the first 6 rows
        // and the first 2 columns of the scales field are treated as scales.
        long quantCount = totalSeq - this.valueResidualLength;
        global::TorchSharp.torch.Tensor quantData = quantized.data.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)quantCount, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null)});
        long originalHeadDim = quantData.shape[3] * 2L;
        long numGroups = (originalHeadDim + this.groupSize - 1L) / this.groupSize;
        global::TorchSharp.torch.Tensor quantScales = quantized.scales.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)quantCount, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)numGroups, step: (long?)null)});
        global::TorchSharp.torch.Tensor dequantizedPart = DequantizeAlongDim(new global::Cyvivex.Model.QuantizedTensor(quantData, quantScales), this.groupSize, originalHeadDim);
        // The raw tail is rows quantCount onward of the scales field, cut to originalHeadDim
        // columns to remove the maxD padding, and then appended after the dequantized part along
        // the seq axis.
        global::TorchSharp.torch.Tensor residualPart = quantized.scales.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)quantCount, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)originalHeadDim, step: (long?)null)});
        return global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {dequantizedPart, residualPart}, 2);
      }
    }

    /// <summary>
    /// Group quantization over a tensor's flattened elements, not per row. Groups can therefore
    /// span row boundaries, and the original shape is not kept: both directions work on 1-D tensors
    /// and the caller must reshape.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class GroupedQuantization
    {
      /// <summary>
      /// Uses the same ±7 symmetric scale rule as QuantizeAlongDim but leaves the values unpacked,
      /// one int8 per element. With 10 elements and groupSize 4 there are 3 groups and 2 padding
      /// zeros. The result holds 10 int8 values and 3 scales.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
      public static global::Cyvivex.Model.QuantizedTensor quantize(global::TorchSharp.torch.Tensor tensor, int groupSize)
      {
        long totalElements = tensor.NumberOfElements;
        long groupLen = groupSize;
        long numGroups = (totalElements + groupLen - 1) / groupLen;
        long padAmount = (numGroups * groupLen) - totalElements;
        global::TorchSharp.torch.Tensor padded;
        if (padAmount == 0)
        {
          padded = tensor.reshape(new long[] {-1});
        } else
        {
          padded = global::TorchSharp.torch.nn.functional.pad(tensor.reshape(new long[] {-1}), new long[] {0L, padAmount});
        }
        global::TorchSharp.torch.Tensor reshaped = padded.reshape(new long[] {numGroups, groupLen});
        global::TorchSharp.torch.Tensor absMax = reshaped.abs().amax(new long[] {1L}, true);
        global::TorchSharp.torch.Tensor scales = absMax.clamp_min(1e-08f.ToScalar()) / 7.0f.ToScalar();
        global::TorchSharp.torch.Tensor clamped = (reshaped / scales).round(0).clamp((-7.0f).ToScalar(), 7.0f.ToScalar()).to_type(int8);
        global::TorchSharp.torch.Tensor flattened = clamped.reshape(new long[] {-1});
        // Drops the padding so that data holds exactly as many values as the input. dequantize
        // relies on this count to rebuild the padding.
        global::TorchSharp.torch.Tensor trimmed = flattened.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)totalElements, step: (long?)null)});
        return new global::Cyvivex.Model.QuantizedTensor(trimmed, scales.reshape(new long[] {-1}));
      }

      /// <summary>
      /// The number of groups is taken from the length of the scales and the element count from
      /// data. The padding needed is numGroups × groupSize minus that count, so groupSize must be
      /// the one used when quantizing. The output is a flat float32 tensor of the original element
      /// count.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
      public static global::TorchSharp.torch.Tensor dequantize(global::Cyvivex.Model.QuantizedTensor quantized, int groupSize)
      {
        long totalElements = quantized.data.NumberOfElements;
        long groupLen = groupSize;
        long numGroups = quantized.scales.NumberOfElements;
        long paddedElements = numGroups * groupLen;
        long padAmount = paddedElements - totalElements;
        global::TorchSharp.torch.Tensor padded;
        if (padAmount == 0)
        {
          padded = quantized.data.reshape(new long[] {-1});
        } else
        {
          // Pads an int16 copy with zeros and casts it back to int8, the same approach as
          // DequantizeAlongDim.
          padded = global::TorchSharp.torch.nn.functional.pad(quantized.data.to_type(int16).reshape(new long[] {-1}), new long[] {0L, padAmount}).to_type(int8);
        }
        global::TorchSharp.torch.Tensor reshaped = padded.reshape(new long[] {numGroups, groupLen}).to_type(float32);
        global::TorchSharp.torch.Tensor expandedScales = quantized.scales.reshape(new long[] {numGroups, 1L});
        global::TorchSharp.torch.Tensor dequantized = (reshaped * expandedScales).reshape(new long[] {-1});
        return dequantized.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)totalElements, step: (long?)null)});
      }
    }

    /// <summary>
    /// Stores two signed 4-bit values per int8 byte and reads them back. Values are expected in
    /// −8..7, and the quantizers here only produce −7..7.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class Int4BitPacking
    {
      /// <summary>
      /// Flattens the input and pairs element 2k, placed in the low nibble, with element 2k+1,
      /// placed in the high nibble. The output has ceil(n/2) bytes.
      /// </summary>
      public static global::TorchSharp.torch.Tensor pack(global::TorchSharp.torch.Tensor values)
      {
        long n = values.NumberOfElements;
        global::TorchSharp.torch.Tensor flattened = values.reshape(new long[] {n}).to_type(int8);
        global::TorchSharp.torch.Tensor padded;
        if (n % 2 == 0)
        {
          padded = flattened;
        } else
        {
          // An odd count gets one zero appended, so the last byte's high nibble is 0. unpack drops
          // that nibble again through its originalCount cut.
          padded = global::TorchSharp.torch.nn.functional.pad(flattened.to_type(int16), new long[] {0L, 1L}).to_type(int8);
        }
        global::TorchSharp.torch.Tensor evenVals = padded.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: 2L)});
        global::TorchSharp.torch.Tensor oddVals = padded.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: 1L, stop: (long?)null, step: 2L)});
        global::TorchSharp.torch.Tensor lowMask = global::TorchSharp.torch.tensor((global::System.Numerics.Complex)15, int8, null, false);
        global::TorchSharp.torch.Tensor shift = global::TorchSharp.torch.tensor((global::System.Numerics.Complex)4, int8, null, false);
        // Masking with 15 keeps each value's low four two's-complement bits. Packing [3, −2] gives
        // a low nibble of 0011 and a high nibble of 1110, so the byte's bits are 1110 0011.
        // Shifting by 4 within int8 wraps into the sign bit, which changes the byte's signed value
        // but not its bits.
        return evenVals.bitwise_and(lowMask).bitwise_or(oddVals.bitwise_and(lowMask).bitwise_left_shift(shift));
      }

      /// <summary>
      /// Splits each byte back into its two nibbles, restores their signs and returns the first
      /// originalCount values as int8 in the order pack read them.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
      public static global::TorchSharp.torch.Tensor unpack(global::TorchSharp.torch.Tensor packed, long originalCount)
      {
        global::TorchSharp.torch.Tensor lowMask = global::TorchSharp.torch.tensor((global::System.Numerics.Complex)15, int8, null, false);
        global::TorchSharp.torch.Tensor shift = global::TorchSharp.torch.tensor((global::System.Numerics.Complex)4, int8, null, false);
        global::TorchSharp.torch.Tensor lower = packed.bitwise_and(lowMask);
        // Right shift on int8 sign-extends, so a byte with bits 1110 0011 shifts to 1111 1110. The
        // mask of 15 that follows keeps only 1110, which is 14.
        global::TorchSharp.torch.Tensor upper = packed.bitwise_right_shift(shift).bitwise_and(lowMask);
        // Stacking on dimension 1 and flattening interleaves the values as low, high, low, high,
        // restoring pack's order of even elements first in each byte.
        global::TorchSharp.torch.Tensor interleaved = global::TorchSharp.torch.stack(new global::TorchSharp.torch.Tensor[] {lower, upper}, 1).reshape(new long[] {-1});
        // A nibble of 8 or more had its sign bit set, so 16 is subtracted. 14 becomes −2 and 3
        // stays 3, giving [3, −2] for the byte above.
        global::TorchSharp.torch.Tensor signed = global::TorchSharp.torch.where(interleaved.ge(((sbyte) 8).ToScalar()), interleaved - ((sbyte) 16).ToScalar(), interleaved);
        // The cut removes the padding nibble when the original count was odd. A count above twice
        // the packed length simply returns every value.
        return signed.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)originalCount, step: (long?)null)}).to_type(int8);
      }
    }

    /// <summary>
    /// Pairs a data tensor with a scales tensor. The layout depends on which method produced it.
    /// QuantizeAlongDim gives packed [B,H,T,ceil(D/2)] data with [B,H,T,groups] scales.
    /// GroupedQuantization gives flat unpacked data. QuantizeValues may store raw full-precision
    /// values in the scales field.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class QuantizedTensor : global::System.IEquatable<QuantizedTensor>, global::System.Collections.IStructuralEquatable
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor data;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor scales;

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public global::TorchSharp.torch.Tensor Data { [global::System.Diagnostics.DebuggerNonUserCode] get { return data; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public global::TorchSharp.torch.Tensor Scales { [global::System.Diagnostics.DebuggerNonUserCode] get { return scales; } }

      public QuantizedTensor(global::TorchSharp.torch.Tensor data, global::TorchSharp.torch.Tensor scales)
      {
        this.data = data;
        this.scales = scales;
      }

      public override string ToString()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<QuantizedTensor, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<QuantizedTensor, string>, global::Microsoft.FSharp.Core.Unit, string, string, QuantizedTensor>("%+A")).Invoke(this);
      }

      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        int hashAcc = 0;
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, scales) + ((hashAcc << 6) + (hashAcc >> 2)));
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, data) + ((hashAcc << 6) + (hashAcc >> 2)));
        return hashAcc;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(QuantizedTensor obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, data, obj.data)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, scales, obj.scales);
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is QuantizedTensor other)
        {
          return this.Equals(other, comp);
        } else
        {
          return false;
        }
      }

      public bool Equals(QuantizedTensor obj)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(data, obj.data)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(scales, obj.scales);
      }

      public sealed override bool Equals(object obj)
      {
        if (obj is QuantizedTensor other)
        {
          return this.Equals(other);
        } else
        {
          return false;
        }
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class MultiHeadAttention : global::Cyvivex.Model.AttentionModule
    {
      /// <summary>
      /// Configuration the layer was built with. It supplies head counts, dimensions and the
      /// attention pattern settings.
      /// </summary>
      internal global::Cyvivex.Types.ModelConfig config;

      /// <summary>
      /// Reference to this instance that becomes usable once construction has finished.
      /// ReplaceProjection uses it to reach the module registry.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpRef<global::Cyvivex.Model.MultiHeadAttention> @this;

      internal int numHeads;

      internal int numKvHeads;

      internal int embDim;

      internal int headDim;

      /// <summary>
      /// When Some, this quantizer is the one to use for converting cached keys and values. None
      /// means no quantizer was configured.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.IKvQuantizer> kvQuantizer;

      /// <summary>
      /// Projection layers looked up by name. ReplaceProjection keeps this dictionary and the
      /// registered child modules pointing at the same objects.
      /// </summary>
      internal global::System.Collections.Generic.Dictionary<string, global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>> projections;

      internal global::TorchSharp.Modules.Dropout dropout;

      internal global::TorchSharp.torch.Tensor ropeSin;

      internal global::TorchSharp.torch.Tensor ropeCos;

      /// <summary>
      /// Largest sequence length for which a pattern mask is served. tryGetAttentionMask returns
      /// ValueNone above it.
      /// </summary>
      internal int maxMaskSeqLen;

      /// <summary>
      /// A precomputed mask that, when not null, is sliced for any shorter sequence instead of
      /// being rebuilt.
      /// </summary>
      internal global::TorchSharp.torch.Tensor cachedAttentionMask;

      /// <summary>
      /// Construction progress marker. Members test it and fail when it is below 1, so nothing runs
      /// on a half-built layer.
      /// </summary>
      internal int initCount;

      /// <summary>
      /// Returns a seqLen×seqLen mask for a non-causal pattern. It slices the top-left corner of
      /// the precomputed mask when that mask exists and is large enough, returns ValueNone when
      /// seqLen exceeds maxMaskSeqLen, and otherwise builds a new mask on the requested device.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1, 1})]
      internal global::Microsoft.FSharp.Core.FSharpValueOption<global::TorchSharp.torch.Tensor> tryGetAttentionMask(int seqLen, global::Cyvivex.Types.AttentionPattern pattern, global::TorchSharp.torch.Device device)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // Pattern tag 0, named FullCausal in the message, is rejected. Callers must handle that
        // pattern without asking for a mask.
        if (pattern.Tag == 0)
        {
          throw new global::System.Exception("tryGetAttentionMask should not be called for FullCausal");
        }
        global::TorchSharp.torch.Tensor cached = cachedAttentionMask;
        // A mask for a longer sequence also serves shorter ones, because its top-left
        // seqLen×seqLen block is the same pattern. Only the freshly built mask is moved to the
        // device, so the precomputed mask is returned on whatever device it already sits on.
        if (cached is not null && seqLen <= maxMaskSeqLen)
        {
          global::TorchSharp.torch.Tensor sliced = cached.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)seqLen, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)seqLen, step: (long?)null)});
          return global::Microsoft.FSharp.Core.FSharpValueOption<global::TorchSharp.torch.Tensor>.NewValueSome(sliced);
        }
        // Sequences longer than the cap get ValueNone, and the caller then has to work without a
        // pattern mask.
        if (seqLen > maxMaskSeqLen)
        {
          return global::Microsoft.FSharp.Core.FSharpValueOption<global::TorchSharp.torch.Tensor>.ValueNone;
        }
        // This mask is built on every call and is not stored in cachedAttentionMask.
        return global::Microsoft.FSharp.Core.FSharpValueOption<global::TorchSharp.torch.Tensor>.NewValueSome(global::Cyvivex.Model.createAttentionMask(seqLen, pattern).to(device));
      }

      /// <summary>
      /// Swaps the projection registered under childName, for example for a quantized or adapted
      /// layer, and updates both the lookup dictionary and the module registry. The replaced module
      /// is not disposed here.
      /// </summary>
      public void ReplaceProjection(string childName, global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> newModule)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        // The indexer adds the name if it is missing and overwrites it otherwise.
        projections[childName] = newModule;
        global::TorchSharp.torch.nn.Module rawModule = global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<global::Cyvivex.Model.MultiHeadAttention>(this.@this.contents);
        // The name is registered again in two steps, first with null and then with the new module.
        // This leaves the registered child, which parameter listing and saving walk, pointing at
        // the same module as the dictionary.
        rawModule.register_module(childName, (global::TorchSharp.torch.nn.Module) null);
        rawModule.register_module(childName, newModule);
      }
    }

    /// <summary>
    /// Pair of precomputed weight tensors for the latent attention path. enableAbsorption creates
    /// them and they are disposed whenever replaced or cleared.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class AbsorbedWeights : global::System.IEquatable<AbsorbedWeights>, global::System.Collections.IStructuralEquatable
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor wqkAbsorbed;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::TorchSharp.torch.Tensor wvoAbsorbed;

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public global::TorchSharp.torch.Tensor WqkAbsorbed { [global::System.Diagnostics.DebuggerNonUserCode] get { return wqkAbsorbed; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public global::TorchSharp.torch.Tensor WvoAbsorbed { [global::System.Diagnostics.DebuggerNonUserCode] get { return wvoAbsorbed; } }

      public AbsorbedWeights(global::TorchSharp.torch.Tensor wqkAbsorbed, global::TorchSharp.torch.Tensor wvoAbsorbed)
      {
        this.wqkAbsorbed = wqkAbsorbed;
        this.wvoAbsorbed = wvoAbsorbed;
      }

      public override string ToString()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<AbsorbedWeights, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<AbsorbedWeights, string>, global::Microsoft.FSharp.Core.Unit, string, string, AbsorbedWeights>("%+A")).Invoke(this);
      }

      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        int hashAcc = 0;
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, wvoAbsorbed) + ((hashAcc << 6) + (hashAcc >> 2)));
        hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, wqkAbsorbed) + ((hashAcc << 6) + (hashAcc >> 2)));
        return hashAcc;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(AbsorbedWeights obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, wqkAbsorbed, obj.wqkAbsorbed)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::TorchSharp.torch.Tensor>(comp, wvoAbsorbed, obj.wvoAbsorbed);
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is AbsorbedWeights other)
        {
          return this.Equals(other, comp);
        } else
        {
          return false;
        }
      }

      public bool Equals(AbsorbedWeights obj)
      {
        if (obj is null)
        {
          return false;
        }
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(wqkAbsorbed, obj.wqkAbsorbed)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::TorchSharp.torch.Tensor>(wvoAbsorbed, obj.wvoAbsorbed);
      }

      public sealed override bool Equals(object obj)
      {
        if (obj is AbsorbedWeights other)
        {
          return this.Equals(other);
        } else
        {
          return false;
        }
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class MultiHeadLatentAttention : global::Cyvivex.Model.AttentionModule
    {
      internal global::Cyvivex.Types.ModelConfig config;

      internal global::Microsoft.FSharp.Core.FSharpRef<global::Cyvivex.Model.MultiHeadLatentAttention> @this;

      internal int numHeads;

      internal int embDim;

      internal int headDim;

      internal int dc;

      internal int dcPrime;

      internal int dhR;

      internal global::System.Collections.Generic.Dictionary<string, global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>> projections;

      internal global::TorchSharp.Modules.Dropout dropout;

      /// <summary>
      /// Sine and cosine tables indexed by position along dimension 0. applyRopeMla slices their
      /// leading rows and applyRopeMlaWithPositions gathers arbitrary rows.
      /// </summary>
      internal global::TorchSharp.torch.Tensor ropeSinMla;

      internal global::TorchSharp.torch.Tensor ropeCosMla;

      /// <summary>
      /// None until enableAbsorption is called. It is set back to None by disableAbsorption and by
      /// Dispose.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.AbsorbedWeights> absorbedWeights;

      internal int initCount;

      /// <summary>
      /// Applies the rotary rotation for positions 0 to seqLen−1, taking the first seqLen rows of
      /// the tables. The two unsqueezes turn [seq, half] into [1, 1, seq, half], which broadcasts
      /// over batch and heads. This is only right when the chunk starts at position 0.
      /// </summary>
      internal global::TorchSharp.torch.Tensor applyRopeMla(global::TorchSharp.torch.Tensor x)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long seqLen = x.shape[2];
        long halfDim = x.shape[3] / 2;
        global::TorchSharp.torch.Tensor cosSlice = ropeCosMla.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)seqLen, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null)}).unsqueeze(0).unsqueeze(0);
        global::TorchSharp.torch.Tensor sinSlice = ropeSinMla.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)seqLen, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null)}).unsqueeze(0).unsqueeze(0);
        global::TorchSharp.torch.Tensor x1 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: halfDim, step: (long?)null)});
        global::TorchSharp.torch.Tensor x2 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: halfDim, stop: (long?)null, step: (long?)null)});
        return global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {(x1 * cosSlice) - (x2 * sinSlice), (x2 * cosSlice) + (x1 * sinSlice)}, -1);
      }

      /// <summary>
      /// Same swap as MultiHeadAttention.ReplaceProjection, done for this layer's projections
      /// dictionary and module registry.
      /// </summary>
      public void ReplaceProjection(string childName, global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> newModule)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        projections[childName] = newModule;
        global::TorchSharp.torch.nn.Module rawModule = global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<global::Cyvivex.Model.MultiHeadLatentAttention>(this.@this.contents);
        rawModule.register_module(childName, (global::TorchSharp.torch.nn.Module) null);
        rawModule.register_module(childName, newModule);
      }

      /// <summary>
      /// Recomputes the absorbed weights. Any previous pair is disposed first, so repeated calls do
      /// not keep old tensors alive. Calling it again after the projections change refreshes the
      /// pair.
      /// </summary>
      public void enableAbsorption()
      {
        global::Cyvivex.Model.MultiHeadLatentAttention x = this;
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.AbsorbedWeights> existing = absorbedWeights;
        if (existing != null)
        {
          existing.Value.wqkAbsorbed.Dispose();
          existing.Value.wvoAbsorbed.Dispose();
        }
        absorbedWeights = global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.AbsorbedWeights>.Some(x.computeAbsorbedWeights());
      }

      /// <summary>
      /// Disposes any absorbed weights and sets the option to None. Calling it again when already
      /// None does nothing.
      /// </summary>
      public void disableAbsorption()
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.AbsorbedWeights> existing = absorbedWeights;
        if (existing != null)
        {
          existing.Value.wqkAbsorbed.Dispose();
          existing.Value.wvoAbsorbed.Dispose();
        }
        absorbedWeights = null;
      }

      /// <summary>
      /// Like applyRopeMla, but the table rows are chosen by index, so a chunk can start anywhere.
      /// With ropePositions [5, 6], rows 5 and 6 rotate the two tokens. The indices must be within
      /// the tables' row count.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] {1, 1})]
      internal global::TorchSharp.torch.Tensor applyRopeMlaWithPositions(global::TorchSharp.torch.Tensor x, global::TorchSharp.torch.Tensor ropePositions)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        long halfDim = x.shape[3] / 2;
        global::TorchSharp.torch.Tensor cosSlice = ropeCosMla.index_select(0, ropePositions).unsqueeze(0).unsqueeze(0);
        global::TorchSharp.torch.Tensor sinSlice = ropeSinMla.index_select(0, ropePositions).unsqueeze(0).unsqueeze(0);
        global::TorchSharp.torch.Tensor x1 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: halfDim, step: (long?)null)});
        global::TorchSharp.torch.Tensor x2 = x.index(new global::TorchSharp.torch.TensorIndex[] {global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: (long?)null, stop: (long?)null, step: (long?)null), global::TorchSharp.torch.TensorIndex.Slice(start: halfDim, stop: (long?)null, step: (long?)null)});
        return global::TorchSharp.torch.cat(new global::TorchSharp.torch.Tensor[] {(x1 * cosSlice) - (x2 * sinSlice), (x2 * cosSlice) + (x1 * sinSlice)}, -1);
      }

      /// <summary>
      /// When disposing, frees every projection, the dropout module, both rope tables and any
      /// absorbed weights, and clears the option so that a later disable or enable does not free
      /// them again. The base class then finishes its own disposal.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        if (disposing)
        {
          foreach (global::System.Collections.Generic.KeyValuePair<string, global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>> kvp in projections)
          {
            kvp.Value.Dispose();
          }
          dropout.Dispose();
          ropeCosMla.Dispose();
          ropeSinMla.Dispose();
          global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.AbsorbedWeights> existing = absorbedWeights;
          if (existing != null)
          {
            existing.Value.wqkAbsorbed.Dispose();
            existing.Value.wvoAbsorbed.Dispose();
            absorbedWeights = null;
          }
        }
        base.Dispose(disposing);
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class FeedForward : global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>
    {
      /// <summary>
      /// Self reference used by ReplaceLayer to reach the module registry once construction has
      /// finished.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpRef<global::Cyvivex.Model.FeedForward> @this;

      internal global::Cyvivex.Types.ActivationType activationType;

      /// <summary>
      /// Feed-forward sub-layers by name. ReplaceLayer keeps this dictionary and the registered
      /// children in step.
      /// </summary>
      internal global::System.Collections.Generic.Dictionary<string, global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>> layers;

      internal global::TorchSharp.Modules.Dropout dropout;

      internal int initCount;

      /// <summary>
      /// Swaps a named sub-layer in both the dictionary and the module registry, using the same
      /// null-then-new registration as the attention layers. The old module is not disposed.
      /// </summary>
      public void ReplaceLayer(string childName, global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> newModule)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        layers[childName] = newModule;
        global::TorchSharp.torch.nn.Module rawModule = global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.CheckThis<global::Cyvivex.Model.FeedForward>(this.@this.contents);
        rawModule.register_module(childName, (global::TorchSharp.torch.nn.Module) null);
        rawModule.register_module(childName, newModule);
      }
    }

    /// <summary>
    /// Either a dense TransformerBlock or a MoeTransformerBlock. Disposing the choice disposes the
    /// wrapped block. Equality and hashing start from the case, so a dense and a MoE block are
    /// never equal.
    /// </summary>
    [global::System.Serializable]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class TransformerBlockChoice : global::System.IEquatable<TransformerBlockChoice>, global::System.Collections.IStructuralEquatable, global::System.IDisposable
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal TransformerBlockChoice()
      {
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public static global::Cyvivex.Model.TransformerBlockChoice NewDenseBlock(global::Cyvivex.Model.TransformerBlock item)
      {
        return new global::Cyvivex.Model.TransformerBlockChoice.DenseBlock(item);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public bool IsDenseBlock { [global::System.Diagnostics.DebuggerNonUserCode] get { return this is global::Cyvivex.Model.TransformerBlockChoice.DenseBlock; } }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      [global::System.Diagnostics.DebuggerNonUserCode]
      public static global::Cyvivex.Model.TransformerBlockChoice NewMoeBlock(global::Cyvivex.Model.MoeTransformerBlock item)
      {
        return new global::Cyvivex.Model.TransformerBlockChoice.MoeBlock(item);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public bool IsMoeBlock { [global::System.Diagnostics.DebuggerNonUserCode] get { return this is global::Cyvivex.Model.TransformerBlockChoice.MoeBlock; } }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public int Tag { [global::System.Diagnostics.DebuggerNonUserCode] get { return this is MoeBlock ? 1 : 0; } }

      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<TransformerBlockChoice, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<TransformerBlockChoice, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<TransformerBlockChoice, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<TransformerBlockChoice, string>, global::Microsoft.FSharp.Core.Unit, string, string, TransformerBlockChoice>("%+A")).Invoke(this);
      }

      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        int hashAcc = 0;
        if (this is TransformerBlockChoice.DenseBlock denseBlock)
        {
          hashAcc = 0;
          hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Cyvivex.Model.TransformerBlock>(comp, denseBlock.item) + ((hashAcc << 6) + (hashAcc >> 2)));
          return hashAcc;
        } else
        {
          global::Cyvivex.Model.TransformerBlockChoice.MoeBlock moeBlock = (global::Cyvivex.Model.TransformerBlockChoice.MoeBlock) this;
          hashAcc = 1;
          hashAcc = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Cyvivex.Model.MoeTransformerBlock>(comp, moeBlock.item) + ((hashAcc << 6) + (hashAcc >> 2)));
          return hashAcc;
        }
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(TransformerBlockChoice obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is null)
        {
          return false;
        }
        if (this.Tag != obj.Tag)
        {
          return false;
        }
        if (this is TransformerBlockChoice.DenseBlock thisDense)
        {
          global::Cyvivex.Model.TransformerBlockChoice.DenseBlock objDense = (global::Cyvivex.Model.TransformerBlockChoice.DenseBlock) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Cyvivex.Model.TransformerBlock>(comp, thisDense.item, objDense.item);
        } else
        {
          global::Cyvivex.Model.TransformerBlockChoice.MoeBlock thisMoe = (global::Cyvivex.Model.TransformerBlockChoice.MoeBlock) this;
          global::Cyvivex.Model.TransformerBlockChoice.MoeBlock objMoe = (global::Cyvivex.Model.TransformerBlockChoice.MoeBlock) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Cyvivex.Model.MoeTransformerBlock>(comp, thisMoe.item, objMoe.item);
        }
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is TransformerBlockChoice other)
        {
          return this.Equals(other, comp);
        } else
        {
          return false;
        }
      }

      /// <summary>
      /// Forwards disposal to the wrapped block. A dense block is disposed through its base module
      /// type.
      /// </summary>
      void System.IDisposable.Dispose()
      {
        if (this is TransformerBlockChoice.MoeBlock moeBlock)
        {
          moeBlock.item.Dispose();
        } else
        {
          global::Cyvivex.Model.TransformerBlockChoice.DenseBlock denseBlock = (global::Cyvivex.Model.TransformerBlockChoice.DenseBlock) this;
          ((global::TorchSharp.torch.nn.Module) denseBlock.item).Dispose();
        }
      }

      public bool Equals(TransformerBlockChoice obj)
      {
        if (obj is null)
        {
          return false;
        }
        if (this.Tag != obj.Tag)
        {
          return false;
        }
        if (this is TransformerBlockChoice.DenseBlock thisDense)
        {
          global::Cyvivex.Model.TransformerBlockChoice.DenseBlock objDense = (global::Cyvivex.Model.TransformerBlockChoice.DenseBlock) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Cyvivex.Model.TransformerBlock>(thisDense.item, objDense.item);
        } else
        {
          global::Cyvivex.Model.TransformerBlockChoice.MoeBlock thisMoe = (global::Cyvivex.Model.TransformerBlockChoice.MoeBlock) this;
          global::Cyvivex.Model.TransformerBlockChoice.MoeBlock objMoe = (global::Cyvivex.Model.TransformerBlockChoice.MoeBlock) obj;
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Cyvivex.Model.MoeTransformerBlock>(thisMoe.item, objMoe.item);
        }
      }

      public sealed override bool Equals(object obj)
      {
        if (obj is TransformerBlockChoice other)
        {
          return this.Equals(other);
        } else
        {
          return false;
        }
      }

      [global::System.Serializable]
      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Cyvivex.Model.TransformerBlockChoice.DenseBlockDebugView))]
      public class DenseBlock : TransformerBlockChoice
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Cyvivex.Model.TransformerBlock item;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal DenseBlock(global::Cyvivex.Model.TransformerBlock item)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.TransformerBlock Item { [global::System.Diagnostics.DebuggerNonUserCode] get { return this.item; } }
      }

      [global::System.Serializable]
      [global::System.Runtime.CompilerServices.SpecialName]
      [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
      [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Cyvivex.Model.TransformerBlockChoice.MoeBlockDebugView))]
      public class MoeBlock : TransformerBlockChoice
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly global::Cyvivex.Model.MoeTransformerBlock item;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal MoeBlock(global::Cyvivex.Model.MoeTransformerBlock item)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.MoeTransformerBlock Item { [global::System.Diagnostics.DebuggerNonUserCode] get { return this.item; } }
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      internal class DenseBlockDebugView
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal TransformerBlockChoice.DenseBlock _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public DenseBlockDebugView(global::Cyvivex.Model.TransformerBlockChoice.DenseBlock obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.TransformerBlock Item { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._obj.item; } }
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      internal class MoeBlockDebugView
      {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal TransformerBlockChoice.MoeBlock _obj;

        [global::System.Diagnostics.DebuggerNonUserCode]
        public MoeBlockDebugView(global::Cyvivex.Model.TransformerBlockChoice.MoeBlock obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Cyvivex.Model.MoeTransformerBlock Item { [global::System.Diagnostics.DebuggerNonUserCode] get { return this._obj.item; } }
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class SoftPrompt : global::TorchSharp.torch.nn.Module<long, global::TorchSharp.torch.Tensor>
    {
      /// <summary>
      /// Number of learned virtual tokens. Together with embDim it sets the weight's shape as
      /// [numVirtualTokens, embDim].
      /// </summary>
      internal int numVirtualTokens;

      internal int embDim;

      internal global::TorchSharp.Modules.Parameter weight;

      internal int initCount;

      public global::TorchSharp.Modules.Parameter Weight
      {
        get
        {
          if (this.initCount < 1)
          {
            global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
          }
          return this.weight;
        }
      }

      /// <summary>
      /// Returns the learned prompt embeddings for batchSize rows. expand does not copy, so every
      /// batch row views the same weight, and gradients from all rows add into that one parameter.
      /// </summary>
      public override global::TorchSharp.torch.Tensor forward(long batchSize)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        global::TorchSharp.torch.Tensor unsqueezed = ((global::TorchSharp.torch.Tensor) weight).unsqueeze(0);
        return unsqueezed.expand(new long[] {batchSize, (long) this.numVirtualTokens, (long) this.embDim});
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class PrefixModule : global::TorchSharp.torch.nn.Module
    {
      /// <summary>
      /// Number of prefix positions per layer. Each layer's key and value parameter must hold
      /// prefixLength × numKvHeads × headDim elements.
      /// </summary>
      internal int prefixLength;

      internal int numLayers;

      internal int numKvHeads;

      internal int headDim;

      internal global::TorchSharp.Modules.Parameter[] prefixKeys;

      internal global::TorchSharp.Modules.Parameter[] prefixValues;

      /// <summary>
      /// Per-layer optional networks that map the raw prefix parameters to the keys and values
      /// actually used. A None entry means that layer uses its parameter as is.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.Modules.Sequential>[] reparamMlpK;

      internal global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.Modules.Sequential>[] reparamMlpV;

      /// <summary>
      /// Once true, the networks are bypassed for every layer and the raw parameters are used
      /// directly.
      /// </summary>
      internal bool reparamCollapsed;

      internal int initCount;

      /// <summary>
      /// Produces the prefix keys and values for one layer as [batchSize, numKvHeads, prefixLength,
      /// headDim], ready to be joined with a layer's own keys and values. A layerIdx outside the
      /// arrays throws.
      /// </summary>
      public System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> forward(int layerIdx, int batchSize)
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
        global::TorchSharp.Modules.Parameter keyParam = this.prefixKeys[layerIdx];
        global::TorchSharp.Modules.Parameter valParam = this.prefixValues[layerIdx];
        // The network runs only when the module is not collapsed and the layer has one. Otherwise
        // the parameter itself is passed through.
        global::TorchSharp.torch.Tensor keys = this.reparamCollapsed || this.reparamMlpK[layerIdx] == null ? (global::TorchSharp.torch.Tensor) keyParam : this.reparamMlpK[layerIdx].Value.forward(keyParam);
        global::TorchSharp.torch.Tensor vals = this.reparamCollapsed || this.reparamMlpV[layerIdx] == null ? (global::TorchSharp.torch.Tensor) valParam : this.reparamMlpV[layerIdx].Value.forward(valParam);
        // view needs a contiguous tensor with exactly the right element count. With prefixLength
        // 4, numKvHeads 2 and headDim 8, the tensor must hold 64 elements. It becomes [4, 2, 8]
        // and is then permuted to heads-first [2, 4, 8].
        global::TorchSharp.torch.Tensor reshapedKeys = keys.view(new long[] {this.prefixLength, this.numKvHeads, this.headDim}).permute(new long[] {1L, 0L, 2L});
        global::TorchSharp.torch.Tensor reshapedVals = vals.view(new long[] {this.prefixLength, this.numKvHeads, this.headDim}).permute(new long[] {1L, 0L, 2L});
        // Adds a batch axis and expands it without copying, so every batch row shares the same
        // prefix tensors.
        global::TorchSharp.torch.Tensor batchedKeys = reshapedKeys.unsqueeze(0).expand(new long[] {batchSize, this.numKvHeads, this.prefixLength, this.headDim});
        global::TorchSharp.torch.Tensor batchedVals = reshapedVals.unsqueeze(0).expand(new long[] {batchSize, this.numKvHeads, this.prefixLength, this.headDim});
        return new System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>(batchedKeys, batchedVals);
      }

      public int NumLayers
      {
        get
        {
          if (this.initCount < 1)
          {
            global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
          }
          return this.numLayers;
        }
      }

      public int PrefixLength
      {
        get
        {
          if (this.initCount < 1)
          {
            global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
          }
          return this.prefixLength;
        }
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class CyvivexModel : global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>
    {
      /// <summary>
      /// Name given to the model when it was constructed, exposed through the Name property.
      /// </summary>
      internal string name;

      internal global::Cyvivex.Types.ModelConfig config;

      internal global::Microsoft.FSharp.Core.FSharpRef<global::Cyvivex.Model.CyvivexModel> @this;

      internal global::TorchSharp.Modules.Embedding tokenEmbedding;

      internal global::TorchSharp.Modules.Dropout dropout;

      /// <summary>
      /// The model's blocks in execution order. In the cached runs, block i is paired with cache
      /// entry i.
      /// </summary>
      internal global::Cyvivex.Model.TransformerBlockChoice[] blocks;

      internal global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> finalNorm;

      /// <summary>
      /// None means no separate output projection, and LmHeadWeight then falls back to the token
      /// embedding weight.
      /// </summary>
      internal global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.Modules.Linear> lmHead;

      internal global::Microsoft.FSharp.Core.FSharpValueOption<global::TorchSharp.Modules.Linear> mtpProjection;

      internal global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Model.TransformerBlock> mtpBlock;

      internal global::Microsoft.FSharp.Core.FSharpValueOption<global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>> mtpNorm;

      internal global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.SoftPrompt> softPromptModule;

      internal global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.PrefixModule> prefixModule;

      internal global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.MultiResolutionAttention.GlobalTokens> multiResGlobalTokens;

      internal global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.MultiResolutionAttention.AttentivePoolingLayer> multiResAttentivePooling;

      internal int initCount;

      /// <summary>
      /// Shared guard for the public members: it throws while initCount is below 1, so no property
      /// can be read before construction has finished.
      /// </summary>
      private void checkInit()
      {
        if (this.initCount < 1)
        {
          global::Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailInit();
        }
      }

      public global::Cyvivex.Types.ModelConfig Config { get { checkInit(); return this.config; } }

      public global::Cyvivex.Model.TransformerBlockChoice[] Blocks { get { checkInit(); return this.blocks; } }

      public string Name { get { checkInit(); return this.name; } }

      public int EmbDim { get { checkInit(); return this.config._embDim; } }

      public int NumHeads { get { checkInit(); return this.config._numHeads; } }

      public int NumKvHeads { get { checkInit(); return this.config._numKvHeads; } }

      public int NumLayers { get { checkInit(); return this.config._numLayers; } }

      public global::TorchSharp.Modules.Parameter TokenEmbeddingWeight { get { checkInit(); return this.tokenEmbedding.weight; } }

      public global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> TokenEmbedding { get { checkInit(); return this.tokenEmbedding; } }

      public global::TorchSharp.Modules.Embedding RawTokenEmbedding { get { checkInit(); return this.tokenEmbedding; } }

      public global::TorchSharp.Modules.Embedding GetTokenEmbedding()
      {
        checkInit();
        return this.tokenEmbedding;
      }

      /// <summary>
      /// Installs or replaces the soft prompt. The previous module, if any, is neither disposed nor
      /// registered as a child here.
      /// </summary>
      public void SetSoftPrompt(global::Cyvivex.Model.SoftPrompt sp)
      {
        checkInit();
        this.softPromptModule = global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.SoftPrompt>.Some(sp);
      }

      /// <summary>
      /// Installs or replaces the prefix module on the same terms as SetSoftPrompt.
      /// </summary>
      public void SetPrefixModule(global::Cyvivex.Model.PrefixModule pm)
      {
        checkInit();
        this.prefixModule = global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Model.PrefixModule>.Some(pm);
      }

      public bool HasSoftPrompt { get { checkInit(); return this.softPromptModule != null; } }

      public bool HasPrefixModule { get { checkInit(); return this.prefixModule != null; } }

      public global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> Dropout { get { checkInit(); return this.dropout; } }

      public global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> FinalNorm { get { checkInit(); return this.finalNorm; } }

      public global::Microsoft.FSharp.Core.FSharpOption<global::TorchSharp.Modules.Linear> LmHead { get { checkInit(); return this.lmHead; } }

      /// <summary>
      /// Returns the weight that produces logits: the output head's own weight when there is one,
      /// and otherwise the token embedding weight shared with the input side.
      /// </summary>
      public global::TorchSharp.Modules.Parameter LmHeadWeight { get { checkInit(); if (this.lmHead == null) { return this.tokenEmbedding.weight; } else { return this.lmHead.Value.weight; } } }

      /// <summary>
      /// Runs the full pass and keeps only the logits. The hidden state is disposed at once, so
      /// callers that need it must call forwardWithHidden themselves.
      /// </summary>
      public override global::TorchSharp.torch.Tensor forward(global::TorchSharp.torch.Tensor input)
      {
        global::Cyvivex.Model.CyvivexModel x = this;
        checkInit();
        System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> result = x.forwardWithHidden(input);
        global::TorchSharp.torch.Tensor hiddenState = result.Item2;
        global::TorchSharp.torch.Tensor logits = result.Item1;
        hiddenState.Dispose();
        return logits;
      }

      /// <summary>
      /// Embeds the input tokens and passes them through every block for one chunk at the cache's
      /// current position. Both startPos and newSeqPos are the cache's seqPos, and this method
      /// leaves the cache's position unchanged. It returns the final hidden state, the start
      /// position and the chunk length; no final norm or output head is applied here.
      /// </summary>
      internal System.Tuple<global::TorchSharp.torch.Tensor, int, int> runBlocksCached(global::TorchSharp.torch.Tensor input, global::Cyvivex.Model.KvCache cache)
      {
        checkInit();
        int startPos = global::Cyvivex.Model.KvCacheModule.seqPos(cache);
        int newSeqPos = global::Cyvivex.Model.KvCacheModule.seqPos(cache);
        int seqLen = (int) input.shape[1];
        global::TorchSharp.torch.Tensor hidden = ((global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>) this.tokenEmbedding).forward(input);
        // Takes the standard branch for anything that is not an MlaCache. Each dense block gets
        // the entry with its own index, so the entries array must be at least as long as blocks.
        if (!(cache is global::Cyvivex.Model.KvCache.MlaCache))
        {
          global::Cyvivex.Model.KvCacheEntry[] entries = ((global::Cyvivex.Model.KvCache.StandardCache) cache)._entries;
          for (int i = 0; i < this.blocks.Length; ++i)
          {
            global::Cyvivex.Model.TransformerBlockChoice block = this.blocks[i];
            // MoE blocks run their plain forward with no cache entry. Their second output is
            // disposed right away and only the hidden state goes on to the next block.
            if (block is global::Cyvivex.Model.TransformerBlockChoice.MoeBlock moeBlock)
            {
              System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> moeResult = moeBlock.item.forward(hidden);
              moeResult.Item2.Dispose();
              hidden = moeResult.Item1;
            } else
            {
              global::Cyvivex.Model.TransformerBlockChoice.DenseBlock denseBlock = (global::Cyvivex.Model.TransformerBlockChoice.DenseBlock) block;
              // Keeps only the first item of the cached forward's result as the new hidden state.
              hidden = denseBlock.item.forwardCached(hidden, entries[i], startPos, newSeqPos).Item1;
            }
          }
        } else
        {
          global::Cyvivex.Model.MlaCacheEntry[] mlaEntries = ((global::Cyvivex.Model.KvCache.MlaCache) cache)._entries;
          for (int i = 0; i < this.blocks.Length; ++i)
          {
            global::Cyvivex.Model.TransformerBlockChoice block = this.blocks[i];
            if (block is global::Cyvivex.Model.TransformerBlockChoice.MoeBlock moeBlock)
            {
              System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> moeResult = moeBlock.item.forward(hidden);
              moeResult.Item2.Dispose();
              hidden = moeResult.Item1;
            } else
            {
              global::Cyvivex.Model.TransformerBlockChoice.DenseBlock denseBlock = (global::Cyvivex.Model.TransformerBlockChoice.DenseBlock) block;
              hidden = denseBlock.item.forwardCached(hidden, mlaEntries[i], startPos, newSeqPos).Item1;
            }
          }
        }
        return new System.Tuple<global::TorchSharp.torch.Tensor, int, int>(hidden, startPos, seqLen);
      }

      /// <summary>
      /// Same walk as runBlocksCached, but every dense block also receives explicit rope positions
      /// and an attention mask. This lets a caller set non-consecutive positions or a custom
      /// visibility pattern for the chunk. MoE blocks still run without cache, positions or mask.
      /// </summary>
      internal System.Tuple<global::TorchSharp.torch.Tensor, int, int> runBlocksCachedWithMask(global::TorchSharp.torch.Tensor input, global::Cyvivex.Model.KvCache cache, global::TorchSharp.torch.Tensor ropePositions, global::TorchSharp.torch.Tensor attnMask)
      {
        checkInit();
        int startPos = global::Cyvivex.Model.KvCacheModule.seqPos(cache);
        int seqLen = (int) input.shape[1];
        global::TorchSharp.torch.Tensor hidden = ((global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>) this.tokenEmbedding).forward(input);
        if (!(cache is global::Cyvivex.Model.KvCache.MlaCache))
        {
          global::Cyvivex.Model.KvCacheEntry[] entries = ((global::Cyvivex.Model.KvCache.StandardCache) cache)._entries;
          for (int i = 0; i < this.blocks.Length; ++i)
          {
            global::Cyvivex.Model.TransformerBlockChoice block = this.blocks[i];
            if (block is global::Cyvivex.Model.TransformerBlockChoice.MoeBlock moeBlock)
            {
              System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> moeResult = moeBlock.item.forward(hidden);
              moeResult.Item2.Dispose();
              hidden = moeResult.Item1;
            } else
            {
              global::Cyvivex.Model.TransformerBlockChoice.DenseBlock denseBlock = (global::Cyvivex.Model.TransformerBlockChoice.DenseBlock) block;
              hidden = denseBlock.item.forwardCachedWithMask(hidden, entries[i], startPos, ropePositions, attnMask).Item1;
            }
          }
        } else
        {
          global::Cyvivex.Model.MlaCacheEntry[] mlaEntries = ((global::Cyvivex.Model.KvCache.MlaCache) cache)._entries;
          for (int i = 0; i < this.blocks.Length; ++i)
          {
            global::Cyvivex.Model.TransformerBlockChoice block = this.blocks[i];
            if (block is global::Cyvivex.Model.TransformerBlockChoice.MoeBlock moeBlock)
            {
              System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> moeResult = moeBlock.item.forward(hidden);
              moeResult.Item2.Dispose();
              hidden = moeResult.Item1;
            } else
            {
              global::Cyvivex.Model.TransformerBlockChoice.DenseBlock denseBlock = (global::Cyvivex.Model.TransformerBlockChoice.DenseBlock) block;
              hidden = denseBlock.item.forwardCachedWithMask(hidden, mlaEntries[i], startPos, ropePositions, attnMask).Item1;
            }
          }
        }
        return new System.Tuple<global::TorchSharp.torch.Tensor, int, int>(hidden, startPos, seqLen);
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class MoeLayer : global::TorchSharp.torch.nn.Module
    {
      /// <summary>
      /// Expert counts, capacity factor, router and expert feed-forward layers of a
      /// mixture-of-experts layer. experts holds one FeedForward per expert.
      /// </summary>
      internal int numExperts;

      internal int activeExperts;

      internal float capacityFactor;

      internal global::Cyvivex.Model.MoeRouter router;

      internal global::Cyvivex.Model.FeedForward[] experts;

      internal int initCount;
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class MoeRouter : global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, System.Tuple<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>>
    {
      /// <summary>
      /// Router settings. gate is a linear layer, and the forward returns three tensors.
      /// </summary>
      internal int numExperts;

      internal int activeExperts;

      internal global::TorchSharp.Modules.Linear gate;

      internal int initCount;
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class MoeTransformerBlock : global::TorchSharp.torch.nn.Module
    {
      /// <summary>
      /// MoE block parts: two norms, multi-head attention and a MoE layer in place of a
      /// feed-forward layer. Its attention is always the standard MultiHeadAttention type.
      /// </summary>
      internal global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> norm1;

      internal global::Cyvivex.Model.MultiHeadAttention attn;

      internal global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> norm2;

      internal global::Cyvivex.Model.MoeLayer moe;

      internal int initCount;
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class RMSNorm : global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>
    {
      /// <summary>
      /// epsilon and a learnable weight for the RMS normalization that createNorm returns for norm
      /// tags 1 and 2.
      /// </summary>
      internal float epsilon;

      internal global::TorchSharp.Modules.Parameter weight;

      internal int initCount;
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class TransformerBlock : global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor>
    {
      /// <summary>
      /// Dense block parts. attn is typed as the AttentionModule base, so either MultiHeadAttention
      /// or MultiHeadLatentAttention can fill it, and ffn is a FeedForward.
      /// </summary>
      internal global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> norm1;

      internal global::Cyvivex.Model.AttentionModule attn;

      internal global::TorchSharp.torch.nn.Module<global::TorchSharp.torch.Tensor, global::TorchSharp.torch.Tensor> norm2;

      internal global::Cyvivex.Model.FeedForward ffn;

      internal int initCount;
    }
  }
}
