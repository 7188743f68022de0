/*
 * Defines value types for optimizer settings: an AdamW parameter record, a stochastic weight
 * averaging record that carries an AnnealStrategy, and a Lookahead record that wraps a nested
 * OptimizerConfig. It also gives AnnealStrategy its ordering, hashing and equality. Each record
 * exposes read-only properties over internal fields that its constructor sets once, and implements
 * the .NET and F# structural equality and comparison interfaces. Comparison is lexicographic in
 * field order and returns at the first field that differs, while hashing folds the fields in
 * reverse order. SwaParams and LookaheadParams hand their last field to AnnealStrategy and
 * OptimizerConfig, so their results depend on those types' own rules.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types {
  public partial struct AnnealStrategy : IEquatable<AnnealStrategy>, IStructuralEquatable, IComparable<AnnealStrategy>, IComparable, IStructuralComparable {
    /// <summary>
    /// Orders strategies only by _tag and returns the raw difference rather than -1, 0 or 1. For
    /// tags 2 and 0 it returns 2, so callers must test only the sign.
    /// </summary>
    public int CompareTo(AnnealStrategy obj) {
      AnnealStrategy obj2 = this;
      // Equal tags return 0 at once; the subtraction below would give the same value.
      if (obj2._tag == obj._tag) {
        return 0;
      }
      return obj2._tag - obj._tag;
    }
    /// <summary>
    /// Unboxes the argument. An object of another type throws InvalidCastException and null throws
    /// NullReferenceException, whereas the Equals overloads return false in those cases.
    /// </summary>
    public int CompareTo(object obj) {
      return CompareTo((AnnealStrategy)obj);
    }
    /// <summary>
    /// The comparer is never used because the tag is the only state compared. SwaParams reaches
    /// this overload when it orders its last field.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
      AnnealStrategy obj2 = this;
      AnnealStrategy annealStrategy = (AnnealStrategy)obj;
      if (obj2._tag == annealStrategy._tag) {
        return 0;
      }
      return obj2._tag - annealStrategy._tag;
    }
    /// <summary>
    /// The hash is the tag itself, which agrees with the tag-only equality below; the comparer is
    /// unused.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      return _tag;
    }
    public override int GetHashCode() {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Two strategies are equal exactly when their tags match, under both the comparer and the
    /// plain overload.
    /// </summary>
    public bool Equals(AnnealStrategy obj, IEqualityComparer comp) {
      AnnealStrategy obj2 = this;
      return obj2._tag == obj._tag;
    }
    /// <summary>
    /// Returns false, instead of throwing, for null or any other type.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp) {
      if (obj is AnnealStrategy annealStrategy) {
        return Equals(annealStrategy, comp);
      }
      return false;
    }
    public bool Equals(AnnealStrategy obj) {
      AnnealStrategy obj2 = this;
      return obj2._tag == obj._tag;
    }
    public override bool Equals(object obj) {
      if (obj is AnnealStrategy obj2) {
        return Equals(obj2);
      }
      return false;
    }
  }
  /// <summary>
  /// Immutable record of four AdamW hyperparameters. The CompilationMapping indexes 0 to 3 fix the
  /// field order that construction, comparison and formatting follow.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public struct AdamWParams : IEquatable<AdamWParams>, IStructuralEquatable, IComparable<AdamWParams>, IComparable, IStructuralComparable {
    /// <summary>
    /// The backing fields are hidden from the debugger, which shows the read-only properties below
    /// instead.
    /// </summary>
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal float _lr;
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal float _beta1;
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal float _beta2;
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal float _weightDecay;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public readonly float LR {
      [DebuggerNonUserCode]
      get {
        return _lr;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public readonly float Beta1 {
      [DebuggerNonUserCode]
      get {
        return _beta1;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public readonly float Beta2 {
      [DebuggerNonUserCode]
      get {
        return _beta2;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public readonly float WeightDecay {
      [DebuggerNonUserCode]
      get {
        return _weightDecay;
      }
    }
    /// <summary>
    /// DynamicDependency keeps this type's fields and properties when the app is trimmed, because
    /// the structured formatting in ToString reads them by reflection.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AdamWParams))]
    public AdamWParams(float lR, float beta1, float beta2, float weightDecay) {
      _lr = lR;
      _beta1 = beta1;
      _beta2 = beta2;
      _weightDecay = weightDecay;
    }
    /// <summary>
    /// Renders the record and its field values with F# "%+A" structured formatting.
    /// </summary>
    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString(
        (PrintfFormat<FSharpFunc<AdamWParams, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<AdamWParams, string>, Unit, string, string, AdamWParams>("%+A")
      ).Invoke(this);
    }
    /// <summary>
    /// Compares LR first, then Beta1, Beta2 and WeightDecay, and returns at the first unequal
    /// field. For each float, &lt;, &gt; and == settle ordinary values; only when none holds,
    /// meaning a NaN is involved, does the pair go to the F# generic comparer. Example: LR 0.001
    /// against 0.001 ties, then Beta1 0.9 against 0.95 gives -1 and Beta2 is never read.
    /// </summary>
    public int CompareTo(AdamWParams obj) {
      int result;
      IComparer genericComparer = LanguagePrimitives.GenericComparer;
      float num = _lr;
      float num2 = obj._lr;
      result = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num, num2) : 0)));
      if (result != 0) {
        return result;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      num = _beta1;
      num2 = obj._beta1;
      int result2 = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num, num2) : 0)));
      if (result2 != 0) {
        return result2;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      num = _beta2;
      num2 = obj._beta2;
      int result3 = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num, num2) : 0)));
      if (result3 != 0) {
        return result3;
      }
      // The last field uses explicit branches but follows the same rule as the three fields above.
      genericComparer = LanguagePrimitives.GenericComparer;
      num = _weightDecay;
      num2 = obj._weightDecay;
      if (num < num2) {
        return -1;
      }
      if (num > num2) {
        return 1;
      }
      if (num == num2) {
        return 0;
      }
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num, num2);
    }
    /// <summary>
    /// Unboxes, so a null or wrongly typed argument throws instead of giving a result.
    /// </summary>
    public int CompareTo(object obj) {
      return CompareTo((AdamWParams)obj);
    }
    /// <summary>
    /// Uses the same field order as CompareTo(AdamWParams), but the NaN fallback uses the supplied
    /// comparer. A caller's comparer therefore affects only pairs where a NaN appears.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
      AdamWParams obj2 = (AdamWParams)obj;
      int result;
      float num = _lr;
      float num2 = obj2._lr;
      result = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num, num2) : 0)));
      if (result != 0) {
        return result;
      }
      num = _beta1;
      num2 = obj2._beta1;
      int result2 = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num, num2) : 0)));
      if (result2 != 0) {
        return result2;
      }
      num = _beta2;
      num2 = obj2._beta2;
      int result3 = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num, num2) : 0)));
      if (result3 != 0) {
        return result3;
      }
      num = _weightDecay;
      num2 = obj2._weightDecay;
      if (num < num2) {
        return -1;
      }
      if (num > num2) {
        return 1;
      }
      if (num == num2) {
        return 0;
      }
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num, num2);
    }
    /// <summary>
    /// Folds the fields from WeightDecay back to LR. Each step adds the constant, the field's hash,
    /// num shifted left by 6 and num shifted right by 2, so LR is mixed in last. Starting from 0,
    /// the first step yields just the constant plus WeightDecay's hash.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      int num = 0;
      num = ((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _weightDecay)) + ((num << 6) + (num >> 2)));
      num = ((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _beta2)) + ((num << 6) + (num >> 2)));
      num = ((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _beta1)) + ((num << 6) + (num >> 2)));
      return (-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _lr)) + ((num << 6) + (num >> 2));
    }
    /// <summary>
    /// Uses the F# generic equality comparer, so the default hash follows the same path as the
    /// comparer-based overload.
    /// </summary>
    public override int GetHashCode() {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Compares with ==, so a NaN field makes two otherwise identical records unequal here, while
    /// Equals(AdamWParams) treats NaN as equal to NaN. Under both overloads, 0.0 and -0.0 are
    /// equal.
    /// </summary>
    public bool Equals(AdamWParams obj, IEqualityComparer comp) {
      if (_lr == obj._lr && _beta1 == obj._beta1 && _beta2 == obj._beta2) {
        return _weightDecay == obj._weightDecay;
      }
      return false;
    }
    public bool Equals(object obj, IEqualityComparer comp) {
      if (obj is AdamWParams obj2) {
        return Equals(obj2, comp);
      }
      return false;
    }
    /// <summary>
    /// A field matches when == holds or when both values are NaN, since x != x is true only for
    /// NaN. A record holding NaN therefore still equals a copy of itself, which dictionary lookups
    /// rely on.
    /// </summary>
    public bool Equals(AdamWParams obj) {
      float num = _lr;
      float num2 = obj._lr;
      if (num == num2 || (num != num && num2 != num2)) {
        num = _beta1;
        num2 = obj._beta1;
        if (num == num2 || (num != num && num2 != num2)) {
          num = _beta2;
          num2 = obj._beta2;
          if (num == num2 || (num != num && num2 != num2)) {
            num = _weightDecay;
            num2 = obj._weightDecay;
            // For the last field, a mismatch is accepted only when both values are NaN.
            if (num != num2) {
              return num != num && num2 != num2;
            }
            return true;
          }
          return false;
        }
        return false;
      }
      return false;
    }
    /// <summary>
    /// Null or another type gives false; a boxed AdamWParams goes through the NaN-tolerant
    /// overload.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj is AdamWParams obj2) {
        return Equals(obj2);
      }
      return false;
    }
  }
  /// <summary>
  /// Immutable record of stochastic weight averaging settings: start, learning rate, anneal epoch
  /// count and an AnnealStrategy, in CompilationMapping order 0 to 3.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public struct SwaParams : IEquatable<SwaParams>, IStructuralEquatable, IComparable<SwaParams>, IComparable, IStructuralComparable {
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal float _swaStart;
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal float _swaLR;
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal int _annealEpochs;
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal AnnealStrategy _annealStrategy;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public readonly float SwaStart {
      [DebuggerNonUserCode]
      get {
        return _swaStart;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public readonly float SwaLR {
      [DebuggerNonUserCode]
      get {
        return _swaLR;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public readonly int AnnealEpochs {
      [DebuggerNonUserCode]
      get {
        return _annealEpochs;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public readonly AnnealStrategy AnnealStrategy {
      [DebuggerNonUserCode]
      get {
        return _annealStrategy;
      }
    }
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SwaParams))]
    public SwaParams(float swaStart, float swaLR, int annealEpochs, AnnealStrategy annealStrategy) {
      _swaStart = swaStart;
      _swaLR = swaLR;
      _annealEpochs = annealEpochs;
      _annealStrategy = annealStrategy;
    }
    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString(
        (PrintfFormat<FSharpFunc<SwaParams, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<SwaParams, string>, Unit, string, string, SwaParams>("%+A")
      ).Invoke(this);
    }
    /// <summary>
    /// Orders by SwaStart, then SwaLR with the same NaN fallback as AdamWParams, then AnnealEpochs
    /// as -1, 0 or 1, and finally the strategy. The strategy step returns a tag difference, so the
    /// result can be any signed int, not only -1, 0 or 1.
    /// </summary>
    public int CompareTo(SwaParams obj) {
      int result;
      IComparer genericComparer = LanguagePrimitives.GenericComparer;
      float num = _swaStart;
      float num2 = obj._swaStart;
      result = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num, num2) : 0)));
      if (result != 0) {
        return result;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      num = _swaLR;
      num2 = obj._swaLR;
      int result2 = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num, num2) : 0)));
      if (result2 != 0) {
        return result2;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      // The integer field needs no NaN fallback, so the comparer plays no part in this step.
      int num3 = _annealEpochs;
      int num4 = obj._annealEpochs;
      int result3 = ((num3 < num4) ? (-1) : ((num3 > num4) ? 1 : 0));
      if (result3 != 0) {
        return result3;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      AnnealStrategy annealStrategy = _annealStrategy;
      AnnealStrategy obj2 = obj._annealStrategy;
      // Goes through the boxed-object overload of AnnealStrategy.CompareTo, which ignores the
      // comparer and subtracts the tags.
      return annealStrategy.CompareTo(obj2, genericComparer);
    }
    public int CompareTo(object obj) {
      return CompareTo((SwaParams)obj);
    }
    /// <summary>
    /// Follows the same order as above, using the caller's comparer for NaN float pairs and passing
    /// it on to the strategy.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
      SwaParams obj2 = (SwaParams)obj;
      int result;
      float num = _swaStart;
      float num2 = obj2._swaStart;
      result = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num, num2) : 0)));
      if (result != 0) {
        return result;
      }
      num = _swaLR;
      num2 = obj2._swaLR;
      int result2 = ((num < num2) ? (-1) : ((num > num2) ? 1 : ((!(num == num2)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num, num2) : 0)));
      if (result2 != 0) {
        return result2;
      }
      int num3 = _annealEpochs;
      int num4 = obj2._annealEpochs;
      int result3 = ((num3 < num4) ? (-1) : ((num3 > num4) ? 1 : 0));
      if (result3 != 0) {
        return result3;
      }
      AnnealStrategy annealStrategy = _annealStrategy;
      AnnealStrategy obj3 = obj2._annealStrategy;
      return annealStrategy.CompareTo(obj3, comp);
    }
    /// <summary>
    /// Hashes in reverse field order: the strategy tag first, then the raw AnnealEpochs value, then
    /// SwaLR and SwaStart through the comparer, each with the same shift-and-add mix as
    /// AdamWParams. Example: a strategy with tag 1 gives num = constant + 1 after the first step.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      int num = 0;
      int num2 = -1640531527;
      AnnealStrategy annealStrategy = _annealStrategy;
      num = num2 + (annealStrategy.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (_annealEpochs + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _swaLR) + ((num << 6) + (num >> 2)));
      return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _swaStart) + ((num << 6) + (num >> 2)));
    }
    public override int GetHashCode() {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Uses == on the floats, so NaN fields never match here, and then defers to the strategy's tag
    /// equality.
    /// </summary>
    public bool Equals(SwaParams obj, IEqualityComparer comp) {
      if (_swaStart == obj._swaStart && _swaLR == obj._swaLR && _annealEpochs == obj._annealEpochs) {
        AnnealStrategy annealStrategy = _annealStrategy;
        AnnealStrategy obj2 = obj._annealStrategy;
        return annealStrategy.Equals(obj2, comp);
      }
      return false;
    }
    public bool Equals(object obj, IEqualityComparer comp) {
      if (obj is SwaParams obj2) {
        return Equals(obj2, comp);
      }
      return false;
    }
    /// <summary>
    /// SwaStart and SwaLR tolerate NaN as in AdamWParams.Equals(AdamWParams). AnnealEpochs must
    /// match exactly before the strategy tags are compared.
    /// </summary>
    public bool Equals(SwaParams obj) {
      float num = _swaStart;
      float num2 = obj._swaStart;
      if (num == num2 || (num != num && num2 != num2)) {
        num = _swaLR;
        num2 = obj._swaLR;
        if (num == num2 || (num != num && num2 != num2)) {
          if (_annealEpochs == obj._annealEpochs) {
            AnnealStrategy annealStrategy = _annealStrategy;
            return annealStrategy.Equals(obj._annealStrategy);
          }
          return false;
        }
        return false;
      }
      return false;
    }
    public override bool Equals(object obj) {
      if (obj is SwaParams obj2) {
        return Equals(obj2);
      }
      return false;
    }
  }
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public partial struct LookaheadParams : IEquatable<LookaheadParams>, IStructuralEquatable, IComparable<LookaheadParams>, IComparable, IStructuralComparable {
    /// <summary>
    /// K is compared and hashed as a plain int; nothing in this record limits its range.
    /// </summary>
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal int _k;
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal float _alpha;
    /// <summary>
    /// Holds the wrapped optimizer configuration. Equality, ordering and hashing of this record all
    /// recurse into it with the same comparer.
    /// </summary>
    [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
    internal OptimizerConfig _baseOptimizer;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public readonly int K {
      [DebuggerNonUserCode]
      get {
        return _k;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public readonly float Alpha {
      [DebuggerNonUserCode]
      get {
        return _alpha;
      }
    }
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public readonly OptimizerConfig BaseOptimizer {
      [DebuggerNonUserCode]
      get {
        return _baseOptimizer;
      }
    }
    /// <summary>
    /// Stores k, alpha and the nested config exactly as given, with no range checks.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LookaheadParams))]
    public LookaheadParams(int k, float alpha, OptimizerConfig baseOptimizer) {
      _k = k;
      _alpha = alpha;
      _baseOptimizer = baseOptimizer;
    }
    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString(
        (PrintfFormat<FSharpFunc<LookaheadParams, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<LookaheadParams, string>, Unit, string, string, LookaheadParams>("%+A")
      ).Invoke(this);
    }
    /// <summary>
    /// Orders by K, then Alpha, then the nested OptimizerConfig. The K step subtracts two 0-or-1
    /// flags, so K 3 against 5 gives 0 - 1 = -1 and 5 against 3 gives 1 - 0 = 1. A direct
    /// subtraction could overflow at the extremes of int.
    /// </summary>
    public int CompareTo(LookaheadParams obj) {
      int result;
      IComparer genericComparer = LanguagePrimitives.GenericComparer;
      int num = _k;
      int num2 = obj._k;
      result = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
      if (result != 0) {
        return result;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      float num3 = _alpha;
      float num4 = obj._alpha;
      // Alpha uses the same float rule as the other records: ordinary values are settled by <, >
      // and ==, and only a NaN pair reaches the generic comparer.
      int result2 = ((num3 < num4) ? (-1) : ((num3 > num4) ? 1 : ((!(num3 == num4)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num3, num4) : 0)));
      if (result2 != 0) {
        return result2;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      OptimizerConfig optimizerConfig = _baseOptimizer;
      OptimizerConfig obj2 = obj._baseOptimizer;
      // The final result comes from OptimizerConfig's own structural comparison, using the F#
      // generic comparer.
      return optimizerConfig.CompareTo(obj2, genericComparer);
    }
    public int CompareTo(object obj) {
      return CompareTo((LookaheadParams)obj);
    }
    /// <summary>
    /// Uses the same order as CompareTo(LookaheadParams), with the supplied comparer used for a NaN
    /// Alpha and passed on to the nested config.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
      LookaheadParams obj2 = (LookaheadParams)obj;
      int result;
      int num = _k;
      int num2 = obj2._k;
      result = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
      if (result != 0) {
        return result;
      }
      float num3 = _alpha;
      float num4 = obj2._alpha;
      int result2 = ((num3 < num4) ? (-1) : ((num3 > num4) ? 1 : ((!(num3 == num4)) ? LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num3, num4) : 0)));
      if (result2 != 0) {
        return result2;
      }
      OptimizerConfig optimizerConfig = _baseOptimizer;
      OptimizerConfig obj3 = obj2._baseOptimizer;
      return optimizerConfig.CompareTo(obj3, comp);
    }
    /// <summary>
    /// Mixes in the nested config's hash first, then Alpha, and K last, using the same
    /// shift-and-add step as the other records. The nested hash uses the same comparer.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      int num = 0;
      num = -1640531527 + (_baseOptimizer.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _alpha) + ((num << 6) + (num >> 2)));
      return -1640531527 + (_k + ((num << 6) + (num >> 2)));
    }
    public override int GetHashCode() {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Alpha is compared with ==, so a NaN Alpha makes this return false even against an identical
    /// copy. Otherwise the nested config decides, using the same comparer.
    /// </summary>
    public bool Equals(LookaheadParams obj, IEqualityComparer comp) {
      if (_k == obj._k && _alpha == obj._alpha) {
        OptimizerConfig optimizerConfig = _baseOptimizer;
        OptimizerConfig obj2 = obj._baseOptimizer;
        return optimizerConfig.Equals(obj2, comp);
      }
      return false;
    }
    /// <summary>
    /// Returns false for null or any other type instead of throwing.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp) {
      if (obj is LookaheadParams obj2) {
        return Equals(obj2, comp);
      }
      return false;
    }
  }
}
