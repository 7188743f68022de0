/*
 * Declares debugger-view proxies for several CyvivexError cases, the ConfidenceSignals record and
 * the start of the StopReason union. Each proxy wraps one error-case instance in a hidden _obj
 * field and exposes that case's fields as named read-only properties for a debugger view.
 * ConfidenceSignals stores ten measurements passed to its constructor. Its equality, hashing and
 * ordering check the fields in declared order and hand the later fields to helpers such as
 * CompareConfidenceSignalsTail and EqualsConfidenceSignalsRestER. StopReason keeps its fieldless
 * cases as shared singletons told apart by an integer tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Cyvivex{
  public static partial class Types{
    /// <summary>
    /// Structured error taxonomy for the entire pipeline.<br />
    /// Every error that can occur in Cyvivex has a variant here - no stringly-typed errors.
    /// </summary>
    public partial class CyvivexError : IEquatable<CyvivexError>, IStructuralEquatable, IComparable<CyvivexError>, IComparable, IStructuralComparable{
      internal partial class FisherMatrixNotFoundDebugTypeProxy{
        /// <summary>
        /// In the FSharp.Core mapping, the two numbers give the union case index (18) and this
        /// field's position within that case (0). The getter reads _path from the wrapped case held
        /// in _obj.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 18, 0)]
        [DebuggerNonUserCode]
        public string path{
          [DebuggerNonUserCode]
          get{
            return _obj._path;
          }
        }
      }
      /// <summary>
      /// Wraps one FisherComputationFailed case so a debugger view shows its reason as a named
      /// property instead of the raw backing field.
      /// </summary>
      internal class FisherComputationFailedDebugTypeProxy{
        /// <summary>
        /// Hidden so the debugger lists only the mapped properties and does not show the wrapped
        /// case a second time as a child node.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.FisherComputationFailed _obj;
        /// <summary>
        /// Keeps the CyvivexError fields and properties when the app is trimmed, so the proxy's
        /// getters still find the members they read.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public FisherComputationFailedDebugTypeProxy(CyvivexError.FisherComputationFailed obj){
          // Stores a reference to the case, not a copy, so every getter reads that same instance.
          _obj = obj;
        }
        /// <summary>
        /// Maps to case 19, field 0 of CyvivexError.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 19, 0)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Same proxy pattern for the MergeValidationFailed case (index 20), which carries a single
      /// reason string.
      /// </summary>
      internal class MergeValidationFailedDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.MergeValidationFailed _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public MergeValidationFailedDebugTypeProxy(CyvivexError.MergeValidationFailed obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 20, 0)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Proxy for MergeIncompatible (case 21), again exposing only reason.
      /// </summary>
      internal class MergeIncompatibleDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.MergeIncompatible _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public MergeIncompatibleDebugTypeProxy(CyvivexError.MergeIncompatible obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 21, 0)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Proxy for MergeFailed (case 22), with one reason property read through _obj.
      /// </summary>
      internal class MergeFailedDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.MergeFailed _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public MergeFailedDebugTypeProxy(CyvivexError.MergeFailed obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 22, 0)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Proxy for DataSourceEmpty (case 23). Its single field is domain, not reason.
      /// </summary>
      internal class DataSourceEmptyDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.DataSourceEmpty _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public DataSourceEmptyDebugTypeProxy(CyvivexError.DataSourceEmpty obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 23, 0)]
        [DebuggerNonUserCode]
        public string domain{
          [DebuggerNonUserCode]
          get{
            return _obj._domain;
          }
        }
      }
      /// <summary>
      /// Proxy for MixtureWeightsInvalid (case 24), exposing reason.
      /// </summary>
      internal class MixtureWeightsInvalidDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.MixtureWeightsInvalid _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public MixtureWeightsInvalidDebugTypeProxy(CyvivexError.MixtureWeightsInvalid obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 24, 0)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Proxy for MmapLoadFailed (case 25), which carries two fields. The proxy therefore has two
      /// properties, ordered by sequence numbers 0 and 1.
      /// </summary>
      internal class MmapLoadFailedDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.MmapLoadFailed _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public MmapLoadFailedDebugTypeProxy(CyvivexError.MmapLoadFailed obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 25, 0)]
        [DebuggerNonUserCode]
        public string path{
          [DebuggerNonUserCode]
          get{
            return _obj._path;
          }
        }
        /// <summary>
        /// Sequence number 1 marks reason as the case's second field, after path.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 25, 1)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Proxy for DistillationFailed (case 26), exposing reason.
      /// </summary>
      internal class DistillationFailedDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.DistillationFailed _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public DistillationFailedDebugTypeProxy(CyvivexError.DistillationFailed obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 26, 0)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Proxy for CorpusCompressionFailed (case 27), which carries path first and reason second,
      /// like MmapLoadFailed.
      /// </summary>
      internal class CorpusCompressionFailedDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.CorpusCompressionFailed _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public CorpusCompressionFailedDebugTypeProxy(CyvivexError.CorpusCompressionFailed obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 27, 0)]
        [DebuggerNonUserCode]
        public string path{
          [DebuggerNonUserCode]
          get{
            return _obj._path;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 27, 1)]
        [DebuggerNonUserCode]
        public string reason{
          [DebuggerNonUserCode]
          get{
            return _obj._reason;
          }
        }
      }
      /// <summary>
      /// Proxy for GuardrailViolation (case 28), whose two fields are category and description
      /// rather than path and reason.
      /// </summary>
      internal class GuardrailViolationDebugTypeProxy{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CyvivexError.GuardrailViolation _obj;
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
        [DebuggerNonUserCode]
        public GuardrailViolationDebugTypeProxy(CyvivexError.GuardrailViolation obj){
          _obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 28, 0)]
        [DebuggerNonUserCode]
        public string category{
          [DebuggerNonUserCode]
          get{
            return _obj._category;
          }
        }
        /// <summary>
        /// description is field 1 of case 28, after category.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 28, 1)]
        [DebuggerNonUserCode]
        public string description{
          [DebuggerNonUserCode]
          get{
            return _obj._description;
          }
        }
      }
    }
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class ConfidenceSignals : IEquatable<ConfidenceSignals>, IStructuralEquatable, IComparable<ConfidenceSignals>, IComparable, IStructuralComparable{
      /// <summary>
      /// The backing fields are hidden from the debugger so only the public properties appear, and
      /// each value is not listed twice.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _meanTokenEntropy;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _maxTokenEntropy;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _entropyVariance;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _meanVarentropy;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _topTokenProbMean;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _energySpillScore;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _repetitionRate;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _uniqueTokenRatio;
      /// <summary>
      /// The two int fields follow the eight floats. The constructor stores any int as given,
      /// including zero or a negative value.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _hedgingTokenCount;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _responseLength;
      /// <summary>
      /// Field 0 is this value's position in the record's declared order. That order matches the
      /// constructor parameters and the order in which comparison and equality examine fields.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public float MeanTokenEntropy{
        [DebuggerNonUserCode]
        get{
          return _meanTokenEntropy;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public float MaxTokenEntropy{
        [DebuggerNonUserCode]
        get{
          return _maxTokenEntropy;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public float EntropyVariance{
        [DebuggerNonUserCode]
        get{
          return _entropyVariance;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public float MeanVarentropy{
        [DebuggerNonUserCode]
        get{
          return _meanVarentropy;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public float TopTokenProbMean{
        [DebuggerNonUserCode]
        get{
          return _topTokenProbMean;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public float EnergySpillScore{
        [DebuggerNonUserCode]
        get{
          return _energySpillScore;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public float RepetitionRate{
        [DebuggerNonUserCode]
        get{
          return _repetitionRate;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public float UniqueTokenRatio{
        [DebuggerNonUserCode]
        get{
          return _uniqueTokenRatio;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 8)]
      public int HedgingTokenCount{
        [DebuggerNonUserCode]
        get{
          return _hedgingTokenCount;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 9)]
      public int ResponseLength{
        [DebuggerNonUserCode]
        get{
          return _responseLength;
        }
      }
      /// <summary>
      /// DynamicDependency keeps this record's fields and properties when the app is trimmed. The
      /// constructor copies each argument into the field of the same name, with no range check, so
      /// NaN, infinities and negatives pass through unchanged. For example, new
      /// ConfidenceSignals(1.2f, 3.5f, ...) gives MeanTokenEntropy 1.2 and MaxTokenEntropy 3.5.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ConfidenceSignals))]
      public ConfidenceSignals(float meanTokenEntropy, float maxTokenEntropy, float entropyVariance, float meanVarentropy, float topTokenProbMean, float energySpillScore, float repetitionRate, float uniqueTokenRatio, int hedgingTokenCount, int responseLength){
        _meanTokenEntropy = meanTokenEntropy;
        _maxTokenEntropy = maxTokenEntropy;
        _entropyVariance = entropyVariance;
        _meanVarentropy = meanVarentropy;
        _topTokenProbMean = topTokenProbMean;
        _energySpillScore = energySpillScore;
        _repetitionRate = repetitionRate;
        _uniqueTokenRatio = uniqueTokenRatio;
        _hedgingTokenCount = hedgingTokenCount;
        _responseLength = responseLength;
      }
      /// <summary>
      /// Uses FSharp.Core's printf with the "%+A" structured format applied to this instance, so
      /// the text follows that library's record layout rather than a fixed custom format.
      /// </summary>
      public override string ToString(){
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ConfidenceSignals, string>, Unit, string, string>("%+A")).Invoke(this);
      }
      /// <summary>
      /// Orders two records field by field, starting with MeanTokenEntropy, and the first
      /// difference decides. For example, 1.2 against 1.5 gives a negative result at once, and no
      /// later field is examined.
      /// </summary>
      public int CompareTo(ConfidenceSignals obj){
        // A null receiver ranks equal to a null argument and before any non-null one.
        if(this == null)
          return obj == null? 0 : -1;
        if(obj != null){
          int num = LanguagePrimitives.GenericComparer.Compare(_meanTokenEntropy, obj._meanTokenEntropy);
          if(num != 0)
            return num;
          // MaxTokenEntropy is the second key. A negative result returns at once; otherwise the
          // remaining work passes to CompareConfidenceSignalsTail along with num.
          num = LanguagePrimitives.GenericComparer.Compare(_maxTokenEntropy, obj._maxTokenEntropy);
          if(num < 0)
            return num;
          return CompareConfidenceSignalsTail(this, obj, num, null);
        }
        // Any non-null instance ranks after a null argument.
        return 1;
      }
      /// <summary>
      /// The cast throws InvalidCastException when obj is of another type. A null obj casts to
      /// null, so CompareTo(null) returns 1.
      /// </summary>
      public int CompareTo(object obj){
        return CompareTo((ConfidenceSignals)obj);
      }
      /// <summary>
      /// Comparison overload that uses the caller-supplied IComparer for its first step.
      /// </summary>
      public int CompareTo(object obj, IComparer comp){
        // The cast runs before any null check, so an argument of the wrong type throws before
        // anything is compared.
        ConfidenceSignals obj2 = (ConfidenceSignals)obj;
        if(this == null)
          return (ConfidenceSignals)obj == null? 0 : -1;
        if((ConfidenceSignals)obj != null){
          // This overload takes the element comparer from the caller instead of the generic
          // comparer. Equal means go on to CompareConfidenceSignalsRestWithComparer, and any other result returns immediately.
          int num = comp.Compare(_meanTokenEntropy, obj2._meanTokenEntropy);
          // Passing both num >= 0 and num <= 0 means num is exactly zero, a tie on
          // MeanTokenEntropy.
          if(num >= 0){
            if(num <= 0)
              return CompareConfidenceSignalsRestWithComparer(comp, this, obj2, null);
            return num;
          }
          return num;
        }
        return 1;
      }
      /// <summary>
      /// A null receiver hashes to 0. Otherwise the caller's comparer goes to
      /// HashConfidenceSignals, which produces the value.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp){
        if(this == null)
          return 0;
        return HashConfidenceSignals(comp, this, null);
      }
      public sealed override int GetHashCode(){
        // The parameterless hash uses FSharp.Core's GenericEqualityComparer, so it matches
        // GetHashCode(comp) called with that same comparer.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// The first field is tested with plain ==, so a NaN MeanTokenEntropy on both sides makes
      /// this overload return false. Equals(ConfidenceSignals) treats that case as equal.
      /// </summary>
      public bool Equals(ConfidenceSignals obj, IEqualityComparer comp){
        if(this == null)
          return obj == null;
        if(obj != null){
          if(_meanTokenEntropy == obj._meanTokenEntropy)
            return EqualsConfidenceSignalsRest(this, obj, null);
          return false;
        }
        return false;
      }
      /// <summary>
      /// The type pattern fails for null or for any other type, and either gives false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp){
        if(obj is ConfidenceSignals confidenceSignals)
          return Equals(confidenceSignals, comp);
        return false;
      }
      /// <summary>
      /// Equality used by Equals(object) and IEquatable, in which two NaN values in the same field
      /// count as equal.
      /// </summary>
      public bool Equals(ConfidenceSignals obj){
        if(this == null)
          return obj == null;
        if(obj != null){
          float num = _meanTokenEntropy;
          float num2 = obj._meanTokenEntropy;
          // num != num is true only for NaN. For example, with both values NaN the left test is
          // false but the NaN pair is true, so the check moves on to the remaining fields. With
          // 1.0 against NaN, both tests fail and the result is false.
          if((num == num2 || (num != num && num2 != num2)) && EqualsConfidenceSignalsRestER(this, obj, null))
            return true;
          return false;
        }
        return false;
      }
      /// <summary>
      /// Routes object equality through the NaN-tolerant overload rather than the comparer-based
      /// one.
      /// </summary>
      public sealed override bool Equals(object obj){
        if(obj is ConfidenceSignals confidenceSignals)
          return Equals(confidenceSignals);
        return false;
      }
    }
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial class StopReason : IEquatable<StopReason>, IStructuralEquatable, IComparable<StopReason>, IComparable, IStructuralComparable{
      /// <summary>
      /// The case number. The Is... properties test Tag against the number each case was built
      /// with.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      /// <summary>
      /// Fieldless cases are built once at type initialisation and shared, so every read returns
      /// the same instance. MaxTokensReached uses tag 0.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly StopReason _unique_MaxTokensReached = new(0);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly StopReason _unique_EndOfTextToken = new(1);
      /// <summary>
      /// ToolCallRequested is built with tag 3.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly StopReason _unique_ToolCallRequested = new(3);
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes, typeof(StopReason))]
      [DebuggerNonUserCode]
      internal StopReason(int _tag){
        this._tag = _tag;
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public static StopReason MaxTokensReached{
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get{
          return _unique_MaxTokensReached;
        }
      }
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMaxTokensReached{
        [DebuggerNonUserCode]
        get{
          return Tag == 0;
        }
      }
    }
  }
}
