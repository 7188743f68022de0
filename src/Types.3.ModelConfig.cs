/*
 * Holds immutable configuration records and gives them value equality, ordering, hashing and text
 * output through FSharp.Core helpers. MtpConfig is a four-field struct: its comparisons walk the
 * fields in declaration order, and its hash folds them in reverse order. ModelConfig is a sealed
 * class that stores twenty-two constructor arguments, several of them wrapped in F# option types,
 * and exposes each one through a read-only property. AttentionType's equality checks the case tag
 * before any payload. Neither constructor checks its arguments, so any range rules must be
 * enforced by the code that builds these values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
  public static partial class Types
  {
    // ---------------------------------------------------------------------
    // Nested types and value types
    // ---------------------------------------------------------------------

    public partial struct AttentionType : global::System.IEquatable<global::Cyvivex.Types.AttentionType>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.AttentionType>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      /// <summary>
      /// Equality against a boxed value: only a boxed AttentionType reaches the typed overload, and
      /// null or any other type returns false without throwing.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj is global::Cyvivex.Types.AttentionType)
        {
          return this.Equals((global::Cyvivex.Types.AttentionType)obj);
        }

        return false;
      }

      /// <summary>
      /// Two values are equal only when their case tags match. The payload is looked at only after
      /// that, so values with different tags are never equal, even if their payloads look alike.
      /// </summary>
      public bool Equals(global::Cyvivex.Types.AttentionType obj)
      {
        var thisTag = this._tag;
        var objTag = obj._tag;
        if (thisTag == objTag)
        {
          // For tag 1 the stored _config decides the result through its own Equals, so two tag-1
          // values with different configs compare unequal.
          if (this.Tag == 1)
          {
            var config = this._config;
            return config.Equals(obj._config);
          }
          else
          {
            // For any tag other than 1, matching tags alone make the two values equal.
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Marked as an F# record and a struct, so MtpConfig is a value type: copies are independent,
    /// and default(MtpConfig) has every field set to zero.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [global::Microsoft.FSharp.Core.Struct]
    public struct MtpConfig : global::System.IEquatable<global::Cyvivex.Types.MtpConfig>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.MtpConfig>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      /// <summary>
      /// The backing fields are hidden from the debugger, so a debugger view lists the public
      /// properties below instead of showing each value twice.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _depth;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly float _lossWeight;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly float _lossWeightDecay;

      /// <summary>
      /// This field backs DecayAfterTokens and is filled from decayAfterTokens. Comparison, hashing
      /// and equality all read it under this field name, so a rename must reach each of them.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly float end;

      /// <summary>
      /// The Field index records this property's position (0 to 3) for F# reflection. That order
      /// matches the order in which CompareTo and Equals test the fields.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int Depth
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._depth; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public float LossWeight
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._lossWeight; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public float LossWeightDecay
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._lossWeightDecay; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public float DecayAfterTokens
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this.end; }
      }

      /// <summary>
      /// DynamicDependency keeps all fields and properties of MtpConfig when the app is trimmed, so
      /// reflection-based readers such as the %+A printer can still find them.
      /// </summary>
      [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.MtpConfig))]
      public MtpConfig(int depth, float lossWeight, float lossWeightDecay, float decayAfterTokens)
      {
        // Arguments are stored exactly as passed. Zero, negative or NaN values are all accepted,
        // and any limits must be enforced by callers.
        _depth = depth;
        _lossWeight = lossWeight;
        _lossWeightDecay = lossWeightDecay;
        end = decayAfterTokens;
      }

      public override string ToString()
      {
        // Uses F# structured formatting with "%+A", which prints the record's field names and
        // values; the text is meant for people to read, not for parsing back.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.MtpConfig, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.MtpConfig, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.MtpConfig>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Three-way float comparison returning -1, 0 or 1. The ordered tests cover every pair of
      /// ordinary numbers, including -0.0 against 0.0, which counts as equal.
      /// </summary>
      private static int CompareFloats(global::System.Collections.IComparer comp, float x, float y)
      {
        if (x < y)
        {
          return -1;
        }

        if (x > y)
        {
          return 1;
        }

        if (x == y)
        {
          return 0;
        }

        // Reached only when none of <, > or == holds, which means at least one argument is NaN.
        // The passed comparer then decides the result.
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
      }

      /// <summary>
      /// Lexicographic order: Depth first, then LossWeight, LossWeightDecay and DecayAfterTokens.
      /// The first field that differs decides the result, so later fields matter only when all
      /// earlier ones are equal.
      /// </summary>
      public int CompareTo(global::Cyvivex.Types.MtpConfig obj)
      {
        var num = 0;
        var c = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        var objTemp = this._depth;
        var objTemp2 = obj._depth;
        // Computes the sign from two boolean tests instead of subtracting, so extreme values
        // cannot overflow. Example: depths 3 and 5 give num2 = 0 and a less-than flag of 1, so num
        // = -(1 - 0) = -1; with 5 and 3 the result is 1, and equal depths give 0.
        var num2 = (objTemp > objTemp2) ? 1 : 0;
        num = -(((objTemp < objTemp2) ? 1 : 0) - num2);
        if (num < 0)
        {
          return num;
        }

        if (num > 0)
        {
          return num;
        }

        c = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        var objTemp3 = this._lossWeight;
        var objTemp4 = obj._lossWeight;
        // Reached only when the depths are equal. GenericComparer matters only if a NaN forces
        // CompareFloats into its fallback.
        num = CompareFloats(c, objTemp3, objTemp4);
        if (num < 0)
        {
          return num;
        }

        if (num > 0)
        {
          return num;
        }

        c = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        var objTemp5 = this._lossWeightDecay;
        var objTemp6 = obj._lossWeightDecay;
        num = CompareFloats(c, objTemp5, objTemp6);
        if (num < 0)
        {
          return num;
        }

        if (num > 0)
        {
          return num;
        }

        c = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        var objTemp7 = this.end;
        var objTemp8 = obj.end;
        // Last field: its result is returned directly, so two configs whose four fields all
        // compare equal give 0.
        return CompareFloats(c, objTemp7, objTemp8);
      }

      public int CompareTo(object obj)
      {
        // The argument is unboxed straight to MtpConfig, so a null argument or one of another type
        // throws instead of returning a result.
        return this.CompareTo((global::Cyvivex.Types.MtpConfig)obj);
      }

      /// <summary>
      /// Same field order and sign logic as the typed CompareTo. The difference is that the
      /// caller's comparer is used for the NaN fallback instead of GenericComparer, and the
      /// unboxing cast throws in the same way on null or a foreign type.
      /// </summary>
      public int CompareTo(object obj, global::System.Collections.IComparer comp)
      {
        var structuralComparisonObj = (global::Cyvivex.Types.MtpConfig)obj;
        var num = 0;
        var objTemp = this._depth;
        var objTemp2 = structuralComparisonObj._depth;
        var num2 = (objTemp > objTemp2) ? 1 : 0;
        num = -(((objTemp < objTemp2) ? 1 : 0) - num2);
        if (num < 0)
        {
          return num;
        }

        if (num > 0)
        {
          return num;
        }

        var objTemp3 = this._lossWeight;
        var objTemp4 = structuralComparisonObj._lossWeight;
        num = CompareFloats(comp, objTemp3, objTemp4);
        if (num < 0)
        {
          return num;
        }

        if (num > 0)
        {
          return num;
        }

        var objTemp5 = this._lossWeightDecay;
        var objTemp6 = structuralComparisonObj._lossWeightDecay;
        num = CompareFloats(comp, objTemp5, objTemp6);
        if (num < 0)
        {
          return num;
        }

        if (num > 0)
        {
          return num;
        }

        var objTemp7 = this.end;
        var objTemp8 = structuralComparisonObj.end;
        return CompareFloats(comp, objTemp7, objTemp8);
      }

      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        var num = 0;
        // Folds the fields into num, starting with DecayAfterTokens and moving backwards. Each
        // step adds a fixed constant, the field's hash and the running value shifted left by 6 and
        // right by 2. On the first step num is 0, so the shift terms add nothing and num becomes
        // the constant plus the hash of end. Integer overflow wraps around silently.
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.end) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._lossWeightDecay) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._lossWeight) + ((num << 6) + (num >> 2)));
        var objTemp = this._depth;
        // Depth is folded in last, and its int value is added directly instead of passing through
        // the comparer.
        num = -1640531527 + (objTemp + ((num << 6) + (num >> 2)));
        return num;
      }

      public override int GetHashCode()
      {
        // The parameterless hash uses FSharp.Core's GenericEqualityComparer, so hashing through
        // Dictionary and through F# structural hashing folds the same way.
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares each field with ==, so a NaN in any float field makes the result false even when
      /// both sides hold NaN, while 0.0 and -0.0 count as equal. Fields are checked in order, and
      /// the first mismatch returns false.
      /// </summary>
      public bool Equals(global::Cyvivex.Types.MtpConfig obj, global::System.Collections.IEqualityComparer comp)
      {
        if (this._depth == obj._depth)
        {
          if (this._lossWeight == obj._lossWeight)
          {
            if (this._lossWeightDecay == obj._lossWeightDecay)
            {
              return this.end == obj.end;
            }

            return false;
          }

          return false;
        }

        return false;
      }

      /// <summary>
      /// Null or a value of another type returns false; only a boxed MtpConfig is unboxed and
      /// compared field by field.
      /// </summary>
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        if (obj is global::Cyvivex.Types.MtpConfig)
        {
          var structuralEqualityObj = (global::Cyvivex.Types.MtpConfig)obj;
          return this.Equals(structuralEqualityObj, comp);
        }

        return false;
      }

      public override bool Equals(object obj)
      {
        // Object equality goes through the typed Equals below, which treats NaN differently from
        // the comparer overload above.
        if (obj is global::Cyvivex.Types.MtpConfig)
        {
          return this.Equals((global::Cyvivex.Types.MtpConfig)obj);
        }

        return false;
      }

      /// <summary>
      /// Equality that treats NaN as equal to NaN: a float field matches when both sides are NaN,
      /// or when neither is NaN and == holds. Because of this, a config holding NaN still equals a
      /// copy of itself, which lets it be found again as a dictionary key.
      /// </summary>
      public bool Equals(global::Cyvivex.Types.MtpConfig obj)
      {
        if (this._depth == obj._depth)
        {
          var temp = this._lossWeight;
          var objTemp = obj._lossWeight;
          var flag2 = temp == objTemp;
          // temp != temp is true only when temp is NaN. Example: NaN against NaN gives !(NaN ==
          // NaN), which is true, so the check continues; NaN against 0.5 gives !(0.5 == 0.5),
          // which is false; 0.5 against 0.5 falls back to flag2, which is true.
          if (((temp != temp) ? (!(objTemp == objTemp)) : flag2))
          {
            flag2 = this._lossWeightDecay == obj._lossWeightDecay;
            if (((this._lossWeightDecay != this._lossWeightDecay) ? (!(obj._lossWeightDecay == obj._lossWeightDecay)) : flag2))
            {
              flag2 = this.end == obj.end;
              // Same NaN-aware test applied to DecayAfterTokens, written in inverted form: it
              // returns false on a mismatch and true once all four fields match.
              if (!((this.end != this.end) ? (!(obj.end == obj.end)) : flag2))
              {
                return false;
              }

              return true;
            }

            return false;
          }

          return false;
        }

        return false;
      }
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed partial class ModelConfig : global::System.IEquatable<global::Cyvivex.Types.ModelConfig>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.ModelConfig>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      /// <summary>
      /// Read-only backing fields, each assigned once in the constructor. Like MtpConfig's fields,
      /// they are hidden from the debugger in favour of the matching properties.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _vocabSize;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _contextLength;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _embDim;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _numHeads;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _numKvHeads;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _numLayers;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly float _dropRate;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly bool _qkvBias;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly float _ropeBase;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly bool _weightTying;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _ffnHiddenDim;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Cyvivex.Types.NormType _normType;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Cyvivex.Types.ActivationType _activationType;

      /// <summary>
      /// FSharpValueOption is a struct, so an absent MoE config is a ValueNone value, not a null
      /// reference.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MoeConfig> _moeConfig;

      /// <summary>
      /// FSharpOption is a reference type, and FSharp.Core represents None as null, so C# callers
      /// must check for null before reading .Value from this field and from the quantization and
      /// eviction options below.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.AdaptiveComputeConfig> _adaptiveComputeConfig;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.QuantizationConfig> _quantizationConfig;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.EvictionConfig> _evictionConfig;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Cyvivex.Types.AttentionPattern _attentionPattern;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.RopeScalingType> _ropeScaling;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Cyvivex.Types.AttentionType _attentionType;

      /// <summary>
      /// MtpConfig is held in a value option, so a model config either carries one complete
      /// four-field MtpConfig or none at all.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MtpConfig> _mtpConfig;

      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MultiResolutionConfig> _multiResolutionConfig;

      /// <summary>
      /// Each property returns its backing field unchanged. The Field index (0 to 21) gives the F#
      /// record order that reflection and %+A printing follow.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int VocabSize
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._vocabSize; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public int ContextLength
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._contextLength; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public int EmbDim
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._embDim; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public int NumHeads
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._numHeads; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public int NumKvHeads
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._numKvHeads; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
      public int NumLayers
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._numLayers; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
      public float DropRate
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._dropRate; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
      public bool QkvBias
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._qkvBias; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
      public float RopeBase
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._ropeBase; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
      public bool WeightTying
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._weightTying; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
      public int FfnHiddenDim
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._ffnHiddenDim; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
      public global::Cyvivex.Types.NormType NormType
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._normType; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 12)]
      public global::Cyvivex.Types.ActivationType ActivationType
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._activationType; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13)]
      public global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MoeConfig> MoeConfig
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._moeConfig; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 14)]
      public global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.AdaptiveComputeConfig> AdaptiveComputeConfig
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._adaptiveComputeConfig; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 15)]
      public global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.QuantizationConfig> QuantizationConfig
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._quantizationConfig; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 16)]
      public global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.EvictionConfig> EvictionConfig
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._evictionConfig; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 17)]
      public global::Cyvivex.Types.AttentionPattern AttentionPattern
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._attentionPattern; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 18)]
      public global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.RopeScalingType> RopeScaling
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._ropeScaling; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 19)]
      public global::Cyvivex.Types.AttentionType AttentionType
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._attentionType; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 20)]
      public global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MtpConfig> MtpConfig
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._mtpConfig; }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 21)]
      public global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MultiResolutionConfig> MultiResolutionConfig
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._multiResolutionConfig; }
      }

      /// <summary>
      /// Keeps every field and property of ModelConfig through trimming, so reflection-based code
      /// such as the structured printer can still see all twenty-two of them.
      /// </summary>
      [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.ModelConfig))]
      public ModelConfig(int vocabSize, int contextLength, int embDim, int numHeads, int numKvHeads, int numLayers, float dropRate, bool qkvBias, float ropeBase, bool weightTying, int ffnHiddenDim, global::Cyvivex.Types.NormType normType, global::Cyvivex.Types.ActivationType activationType, global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MoeConfig> moeConfig, global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.AdaptiveComputeConfig> adaptiveComputeConfig, global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.QuantizationConfig> quantizationConfig, global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.EvictionConfig> evictionConfig, global::Cyvivex.Types.AttentionPattern attentionPattern, global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.RopeScalingType> ropeScaling, global::Cyvivex.Types.AttentionType attentionType, global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MtpConfig> mtpConfig, global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.MultiResolutionConfig> multiResolutionConfig)
      {
        // Arguments are copied without validation. For example, nothing here checks that
        // numKvHeads divides numHeads, that dropRate lies between 0 and 1, or that sizes are
        // positive.
        _vocabSize = vocabSize;
        _contextLength = contextLength;
        _embDim = embDim;
        _numHeads = numHeads;
        _numKvHeads = numKvHeads;
        _numLayers = numLayers;
        _dropRate = dropRate;
        _qkvBias = qkvBias;
        _ropeBase = ropeBase;
        _weightTying = weightTying;
        _ffnHiddenDim = ffnHiddenDim;
        _normType = normType;
        _activationType = activationType;
        // The option arguments are stored as given. A null passed for an FSharpOption parameter is
        // kept and later reads as None.
        _moeConfig = moeConfig;
        _adaptiveComputeConfig = adaptiveComputeConfig;
        _quantizationConfig = quantizationConfig;
        _evictionConfig = evictionConfig;
        _attentionPattern = attentionPattern;
        _ropeScaling = ropeScaling;
        _attentionType = attentionType;
        _mtpConfig = mtpConfig;
        _multiResolutionConfig = multiResolutionConfig;
      }

      public override string ToString()
      {
        // Produces F# structured text with field names via "%+A". Nested options and configs are
        // printed recursively, so the output can be long.
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.ModelConfig, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.ModelConfig, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.ModelConfig>("%+A")).Invoke(this);
      }
    }
  }
}
