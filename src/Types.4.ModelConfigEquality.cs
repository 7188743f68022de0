/*
 * Defines a two-case tag struct for mixed precision, and the ordering, hashing and equality
 * members of ModelConfig. CompareTo walks the config's fields in one fixed order and returns at
 * the first difference. Its comparer-taking overload passes that comparer down to the float
 * fallback and to the nested option and union fields. GetHashCode folds the fields into one int,
 * and the two typed Equals bodies check them in the CompareTo order. The object-typed overloads
 * only cast or convert and then delegate. The comparer-based and comparer-free Equals paths treat
 * NaN floats differently, so the same pair of configs can be equal through one entry point and
 * unequal through the other.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Cyvivex {
  public static partial class Types
  {
    [Serializable()]
    public partial struct MixedPrecisionMode : IEquatable<MixedPrecisionMode>, IStructuralEquatable, IComparable<MixedPrecisionMode>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Holds the case number; the properties below build values with 0 for Off and 1 for
      /// BFloat16.
      /// </summary>
      internal int _tag;

      /// <summary>
      /// A fresh struct value is built on every read of this property.
      /// </summary>
      public static MixedPrecisionMode Off
      {
        get
        {
          return new MixedPrecisionMode(0);
        }
      }

      /// <summary>
      /// True only when Tag is 0, the number that Off is built with.
      /// </summary>
      public bool IsOff
      {
        get
        {
          return Tag == 0;
        }
      }

      /// <summary>
      /// Built with tag 1, so IsOff is false for this value.
      /// </summary>
      public static MixedPrecisionMode BFloat16
      {
        get
        {
          return new MixedPrecisionMode(1);
        }
      }
    }

    public sealed partial class ModelConfig : IEquatable<ModelConfig>, IStructuralEquatable, IComparable<ModelConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Orders two configs using the default generic comparer for the float fallback and nested
      /// values. For integer fields each step yields exactly -1 or 1 on a difference: vocab sizes
      /// 32000 and 50257 return -1 before any later field is read.
      /// </summary>
      public int CompareTo(ModelConfig obj)
      {
        // The null branches set how nulls order: non-null against null gives 1, null against
        // non-null gives -1, and two nulls give 0.
        if (this != null)
        {
          if (obj != null)
          {
            // Fields are compared in a fixed order, _vocabSize first and _multiResolutionConfig last, and the first
            // difference decides the result. Equals, both CompareTo bodies and the hash all cover
            // the same fields. A field added to one must be added to all of them, and moving a
            // field changes how configs sort.
            int num = _vocabSize;
            int num1 = obj._vocabSize;
            if (num < num1)
            {
              return -1;
            }
            if (num > num1)
            {
              return 1;
            }
            int num2 = _contextLength;
            int num3 = obj._contextLength;
            if (num2 < num3)
            {
              return -1;
            }
            if (num2 > num3)
            {
              return 1;
            }
            int num4 = _embDim;
            int num5 = obj._embDim;
            if (num4 < num5)
            {
              return -1;
            }
            if (num4 > num5)
            {
              return 1;
            }
            int num6 = _numHeads;
            int num7 = obj._numHeads;
            if (num6 < num7)
            {
              return -1;
            }
            if (num6 > num7)
            {
              return 1;
            }
            int num8 = _numKvHeads;
            int num9 = obj._numKvHeads;
            if (num8 < num9)
            {
              return -1;
            }
            if (num8 > num9)
            {
              return 1;
            }
            int num10 = _numLayers;
            int num11 = obj._numLayers;
            if (num10 < num11)
            {
              return -1;
            }
            if (num10 > num11)
            {
              return 1;
            }
            float num12 = _dropRate;
            float num13 = obj._dropRate;
            // The three-way test settles every ordinary pair of floats. Only when none of <, > and
            // == holds, meaning at least one side is NaN, does the generic comparer call decide
            // the step.
            int num14 = num12 < num13 ? -1 : num12 > num13 ? 1 : num12 == num13 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, _dropRate, obj._dropRate);
            if (num14 < 0)
            {
              return -1;
            }
            if (num14 > 0)
            {
              return 1;
            }
            bool flag = _qkvBias;
            // Booleans are mapped to 0 and 1 so that false sorts before true; _qkvBias false
            // against true returns -1.
            int flag1 = flag ? 1 : 0;
            bool flag2 = obj._qkvBias;
            int flag2h;
            if (flag1 < (flag2h = flag2 ? 1 : 0))
            {
              return -1;
            }
            if (flag1 > flag2h)
            {
              return 1;
            }
            float num16 = _ropeBase;
            float num17 = obj._ropeBase;
            int num18 = num16 < num17 ? -1 : num16 > num17 ? 1 : num16 == num17 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, _ropeBase, obj._ropeBase);
            if (num18 < 0)
            {
              return -1;
            }
            if (num18 > 0)
            {
              return 1;
            }
            bool flag3 = _weightTying;
            int num20;
            // Here the sign comes from subtracting the 0/1 values, which can only give -1, 0 or 1.
            // The result therefore matches the explicit branches used for _qkvBias.
            if ((num20 = (flag3 ? 1 : 0) - (obj._weightTying ? 1 : 0)) < 0)
            {
              return num20;
            }
            if (num20 > 0)
            {
              return num20;
            }
            int num22 = _ffnHiddenDim;
            int num23 = obj._ffnHiddenDim;
            int num24;
            if ((num24 = (num22 < num23 ? -1 : num22 > num23 ? 1 : 0)) < 0)
            {
              return num24;
            }
            if (num24 > 0)
            {
              return num24;
            }
            // Nested types come after all scalar fields. Two configs that differ in both
            // _ffnHiddenDim and _normType are therefore ordered by the hidden dimension alone.
            NormType num25 = _normType;
            NormType num26 = obj._normType;
            int num27;
            // Union and value-option fields delegate to their own structural CompareTo with the
            // default generic comparer. Any nonzero value is returned as is, not clamped to -1 or
            // 1.
            if ((num27 = num25.CompareTo((object) num26, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num27;
            }
            if (num27 > 0)
            {
              return num27;
            }
            ActivationType num28 = _activationType;
            ActivationType num29 = obj._activationType;
            int num30;
            if ((num30 = num28.CompareTo((object) num29, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num30;
            }
            if (num30 > 0)
            {
              return num30;
            }
            FSharpValueOption<MoeConfig> num31 = _moeConfig;
            FSharpValueOption<MoeConfig> num32 = obj._moeConfig;
            int num33;
            if ((num33 = num31.CompareTo((object) num32, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num33;
            }
            if (num33 > 0)
            {
              return num33;
            }
            FSharpOption<AdaptiveComputeConfig> num34 = _adaptiveComputeConfig;
            FSharpOption<AdaptiveComputeConfig> num35 = obj._adaptiveComputeConfig;
            int num36;
            // Reference options go through the generic comparison helper, which also handles None,
            // represented as null for FSharpOption.
            if ((num36 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(LanguagePrimitives.GenericComparer, num34, num35)) < 0)
            {
              return num36;
            }
            if (num36 > 0)
            {
              return num36;
            }
            FSharpOption<QuantizationConfig> num37 = _quantizationConfig;
            FSharpOption<QuantizationConfig> num38 = obj._quantizationConfig;
            int num39;
            if ((num39 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(LanguagePrimitives.GenericComparer, num37, num38)) < 0)
            {
              return num39;
            }
            if (num39 > 0)
            {
              return num39;
            }
            FSharpOption<EvictionConfig> num40 = _evictionConfig;
            FSharpOption<EvictionConfig> num41 = obj._evictionConfig;
            int num42;
            if ((num42 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<EvictionConfig>>(LanguagePrimitives.GenericComparer, num40, num41)) < 0)
            {
              return num42;
            }
            if (num42 > 0)
            {
              return num42;
            }
            AttentionPattern num43 = _attentionPattern;
            AttentionPattern num44 = obj._attentionPattern;
            int num45;
            if ((num45 = num43.CompareTo((object) num44, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num45;
            }
            if (num45 > 0)
            {
              return num45;
            }
            FSharpValueOption<RopeScalingType> num46 = _ropeScaling;
            FSharpValueOption<RopeScalingType> num47 = obj._ropeScaling;
            int num48;
            if ((num48 = num46.CompareTo((object) num47, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num48;
            }
            if (num48 > 0)
            {
              return num48;
            }
            AttentionType num49 = _attentionType;
            AttentionType num50 = obj._attentionType;
            int num51;
            if ((num51 = num49.CompareTo((object) num50, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num51;
            }
            if (num51 > 0)
            {
              return num51;
            }
            FSharpValueOption<MtpConfig> num52 = _mtpConfig;
            FSharpValueOption<MtpConfig> num53 = obj._mtpConfig;
            int num54;
            if ((num54 = num52.CompareTo((object) num53, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num54;
            }
            if (num54 > 0)
            {
              return num54;
            }
            FSharpValueOption<MultiResolutionConfig> num55 = _multiResolutionConfig;
            FSharpValueOption<MultiResolutionConfig> num56 = obj._multiResolutionConfig;
            // The last field's comparison is returned directly, so configs equal in every field
            // yield 0 from here.
            return num55.CompareTo((object) num56, LanguagePrimitives.GenericComparer);
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }
      /// <summary>
      /// Casts and delegates. An argument of another type throws InvalidCastException at the cast,
      /// while null reaches the typed overload and yields 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((ModelConfig) obj);
      }
      /// <summary>
      /// Uses the same field order and null rules as the typed overload. The supplied comparer, not
      /// the default one, is handed to the NaN float fallback and to every nested union and option
      /// field.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast throws InvalidCastException for an argument of another type; null passes
        // through to the null branches.
        ModelConfig @this = (ModelConfig) obj;
        if (this != null)
        {
          if (@this != null)
          {
            int num2;
            // Integer fields use nested conditionals giving -1, 0 or 1, and any nonzero result
            // returns at once.
            if ((num2 = (_vocabSize < @this._vocabSize ? -1 : _vocabSize > @this._vocabSize ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (_contextLength < @this._contextLength ? -1 : _contextLength > @this._contextLength ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (_embDim < @this._embDim ? -1 : _embDim > @this._embDim ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (_numHeads < @this._numHeads ? -1 : _numHeads > @this._numHeads ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (_numKvHeads < @this._numKvHeads ? -1 : _numKvHeads > @this._numKvHeads ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (_numLayers < @this._numLayers ? -1 : _numLayers > @this._numLayers ? 1 : 0)) != 0)
            {
              return num2;
            }
            float num3 = _dropRate;
            float num4 = @this._dropRate;
            // The NaN fallback uses comp here, so the caller's comparer decides where a NaN rate
            // sorts.
            int num5 = num3 < num4 ? -1 : num3 > num4 ? 1 : num3 == num4 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _dropRate, @this._dropRate);
            if (num5 != 0)
            {
              return num5;
            }
            // The 0/1 subtraction orders false before true, as in the typed overload.
            if ((num2 = (_qkvBias ? 1 : 0) - (@this._qkvBias ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num5 = (_ropeBase < @this._ropeBase ? -1 : _ropeBase > @this._ropeBase ? 1 : _ropeBase == @this._ropeBase ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _ropeBase, @this._ropeBase))) != 0)
            {
              return num5;
            }
            if ((num2 = (_weightTying ? 1 : 0) - (@this._weightTying ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (_ffnHiddenDim < @this._ffnHiddenDim ? -1 : _ffnHiddenDim > @this._ffnHiddenDim ? 1 : 0)) != 0)
            {
              return num2;
            }
            // Nested unions receive comp, so their ordering follows the caller's comparer rather
            // than the default one.
            if ((num2 = _normType.CompareTo(@this._normType, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = _activationType.CompareTo(@this._activationType, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = _moeConfig.CompareTo(@this._moeConfig, comp)) != 0)
            {
              return num2;
            }
            // FSharpOption fields go through the generic comparison intrinsic with comp, which
            // covers None as null.
            if ((num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(comp, _adaptiveComputeConfig, @this._adaptiveComputeConfig)) != 0)
            {
              return num2;
            }
            if ((num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(comp, _quantizationConfig, @this._quantizationConfig)) != 0)
            {
              return num2;
            }
            if ((num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<EvictionConfig>>(comp, _evictionConfig, @this._evictionConfig)) != 0)
            {
              return num2;
            }
            if ((num2 = _attentionPattern.CompareTo(@this._attentionPattern, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = _ropeScaling.CompareTo(@this._ropeScaling, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = _attentionType.CompareTo(@this._attentionType, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = _mtpConfig.CompareTo(@this._mtpConfig, comp)) != 0)
            {
              return num2;
            }
            // A zero from this final field means every field matched.
            return _multiResolutionConfig.CompareTo(@this._multiResolutionConfig, comp);
          }
          return 1;
        }
        if (@this != null)
        {
          return -1;
        }
        return 0;
      }
      /// <summary>
      /// Every field that Equals checks is mixed in here, which equal hashes for equal configs
      /// depend on. Floats and nested values are hashed through comp, so their hashes come from the
      /// same comparer a caller uses for equality.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          // The hash is a fold that starts at zero and mixes fields from _multiResolutionConfig back to _vocabSize, so _vocabSize
          // goes in last. Each step is -1640531527 + (fieldHash + (num << 6) + (num >> 2)). With
          // num = 0 and a field hash of 5, the first step gives -1640531522. The additions wrap
          // silently on overflow, and >> is an arithmetic shift, so negative intermediate values
          // stay negative. Reordering these lines changes every hash.
          num = -1640531527 + (_multiResolutionConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_mtpConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_attentionType.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_ropeScaling.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_attentionPattern.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<EvictionConfig>>(comp, _evictionConfig) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(comp, _quantizationConfig) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(comp, _adaptiveComputeConfig) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_moeConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_activationType.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_normType.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          // Integer fields enter the mix as their raw value and booleans as 0 or 1. Floats and
          // nested values enter through their comparer-aware hash.
          num = -1640531527 + (_ffnHiddenDim + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((_weightTying ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _ropeBase) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((_qkvBias ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _dropRate) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_numLayers + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_numKvHeads + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_numHeads + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_embDim + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_contextLength + ((num << 6) + (num >> 2)));
          // _vocabSize, the first field in the sort order, is the last one mixed in.
          return -1640531527 + (_vocabSize + ((num << 6) + (num >> 2)));
        }
        // A null config hashes to 0.
        return 0;
      }
      [CompilerGenerated]
      [DebuggerNonUserCode]
      public sealed override int GetHashCode()
      {
        // Reuses the comparer overload with LanguagePrimitives.GenericEqualityComparer, so both
        // produce the same fold. They differ only in the comparer given to the float and nested
        // hashes.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Fields are checked in the same order as CompareTo, stopping at the first mismatch. Floats
      /// use plain ==, so a NaN in _dropRate or _ropeBase makes a config unequal even to a copy of itself. A
      /// null config equals only null.
      /// </summary>
      public bool Equals(ModelConfig obj, IEqualityComparer comp)
      {
        // The checks form one nested chain. Each mismatch returns false at its own level, and only
        // a full match reaches the final return.
        if (this != null)
        {
          if (obj != null)
          {
            if (_vocabSize == obj._vocabSize)
            {
              if (_contextLength == obj._contextLength)
              {
                if (_embDim == obj._embDim)
                {
                  if (_numHeads == obj._numHeads)
                  {
                    if (_numKvHeads == obj._numKvHeads)
                    {
                      if (_numLayers == obj._numLayers)
                      {
                        // Signed zeros pass this test, since 0.0f == -0.0f is true. CompareTo also
                        // gives 0 for that pair, so equality and ordering agree there.
                        if (_dropRate == obj._dropRate)
                        {
                          if (_qkvBias == obj._qkvBias)
                          {
                            if (_ropeBase == obj._ropeBase)
                            {
                              if (_weightTying == obj._weightTying)
                              {
                                if (_ffnHiddenDim == obj._ffnHiddenDim)
                                {
                                  // From here the supplied comparer is passed to every nested
                                  // union and option, so their equality follows that comparer.
                                  if (_normType.Equals(obj._normType, comp))
                                  {
                                    if (_activationType.Equals(obj._activationType, comp))
                                    {
                                      if (_moeConfig.Equals(obj._moeConfig, comp))
                                      {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(comp, _adaptiveComputeConfig, obj._adaptiveComputeConfig))
                                        {
                                          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(comp, _quantizationConfig, obj._quantizationConfig))
                                          {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<EvictionConfig>>(comp, _evictionConfig, obj._evictionConfig))
                                            {
                                              if (_attentionPattern.Equals(obj._attentionPattern, comp))
                                              {
                                                if (_ropeScaling.Equals(obj._ropeScaling, comp))
                                                {
                                                  if (_attentionType.Equals(obj._attentionType, comp))
                                                  {
                                                    if (_mtpConfig.Equals(obj._mtpConfig, comp))
                                                    {
                                                      // The final field's result is returned directly;
                                                      // reaching it means every earlier field matched.
                                                      return _multiResolutionConfig.Equals(obj._multiResolutionConfig, comp);
                                                    }
                                                    return false;
                                                  }
                                                  return false;
                                                }
                                                return false;
                                              }
                                              return false;
                                            }
                                            return false;
                                          }
                                          return false;
                                        }
                                        return false;
                                      }
                                      return false;
                                    }
                                    return false;
                                  }
                                  return false;
                                }
                                return false;
                              }
                              return false;
                            }
                            return false;
                          }
                          return false;
                        }
                        return false;
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        if (obj != null)
        {
          return false;
        }
        return true;
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        // as yields null for a null argument or one of another type, and both cases return false
        // without calling the typed overload.
        ModelConfig y = obj as ModelConfig;
        if (y != null)
        {
          return this.Equals(y, comp);
        }
        return false;
      }
      /// <summary>
      /// Equality used through IEquatable&lt;ModelConfig&gt;, taking no comparer. Nested options
      /// and value options use the ER generic equality intrinsic, and floats are compared so that
      /// two NaN values count as equal.
      /// </summary>
      public bool Equals(ModelConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_vocabSize == obj._vocabSize)
            {
              if (_contextLength == obj._contextLength)
              {
                if (_embDim == obj._embDim)
                {
                  if (_numHeads == obj._numHeads)
                  {
                    if (_numKvHeads == obj._numKvHeads)
                    {
                      if (_numLayers == obj._numLayers)
                      {
                        float num = _dropRate;
                        float num2 = obj._dropRate;
                        // When both rates are NaN, num == num2 is false, num != num is true and
                        // num2 != num2 is true, so the check passes. If only one side is NaN the
                        // result is false. A config with a NaN rate therefore still equals its own
                        // copy through this overload.
                        if (num == num2 || (num != num ? num2 != num2 : false))
                        {
                          if (_qkvBias == obj._qkvBias)
                          {
                            float num3 = _ropeBase;
                            float num4 = obj._ropeBase;
                            // The same NaN rule applies to _ropeBase: both NaN counts as a match,
                            // one NaN does not.
                            if (num3 == num4 || (num3 != num3 ? num4 != num4 : false))
                            {
                              if (_weightTying == obj._weightTying)
                              {
                                if (_ffnHiddenDim == obj._ffnHiddenDim)
                                {
                                  // Nested union fields use their own parameterless Equals here,
                                  // with no comparer passed down.
                                  if (_normType.Equals(obj._normType))
                                  {
                                    if (_activationType.Equals(obj._activationType))
                                    {
                                      // Option and value-option fields use the ER equality
                                      // intrinsic, unlike the comparer overload above.
                                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<MoeConfig>>(_moeConfig, obj._moeConfig))
                                      {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<AdaptiveComputeConfig>>(_adaptiveComputeConfig, obj._adaptiveComputeConfig))
                                        {
                                          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<QuantizationConfig>>(_quantizationConfig, obj._quantizationConfig))
                                          {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<EvictionConfig>>(_evictionConfig, obj._evictionConfig))
                                            {
                                              if (_attentionPattern.Equals(obj._attentionPattern))
                                              {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<RopeScalingType>>(_ropeScaling, obj._ropeScaling))
                                                {
                                                  if (_attentionType.Equals(obj._attentionType))
                                                  {
                                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<MtpConfig>>(_mtpConfig, obj._mtpConfig))
                                                    {
                                                      // The last field's result is returned directly;
                                                      // every earlier field has matched by this point.
                                                      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<MultiResolutionConfig>>(_multiResolutionConfig, obj._multiResolutionConfig);
                                                    }
                                                    return false;
                                                  }
                                                  return false;
                                                }
                                                return false;
                                              }
                                              return false;
                                            }
                                            return false;
                                          }
                                          return false;
                                        }
                                        return false;
                                      }
                                      return false;
                                    }
                                    return false;
                                  }
                                  return false;
                                }
                                return false;
                              }
                              return false;
                            }
                            return false;
                          }
                          return false;
                        }
                        return false;
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        // With a null receiver, only a null argument gives true.
        if (obj != null)
        {
          return false;
        }
        return true;
      }
      [CompilerGenerated]
      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj)
      {
        // as turns any non-ModelConfig into null, which the typed overload treats as unequal to a
        // non-null config.
        return this.Equals(obj as ModelConfig);
      }
    }

  }
}
