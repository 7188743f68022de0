/*
 * Gives three records that describe one generation (speculation statistics, cited sources and the
 * generation result) structural equality, ordering and hashing. Each type compares its fields in a
 * fixed order and returns the first nonzero result. Each hashes by folding the same fields in the
 * reverse order through a private HashStep mix. The CitedSource and GenerationResult constructors
 * store their arguments unchanged in readonly fields behind read-only properties. GenerationResult
 * orders its first six fields here and passes the rest of the comparison to
 * Types.CompareGenerationResultTail or CompareGenerationResultTailWith, handing over the
 * calibrated-confidence result.
 */
namespace Cyvivex;

using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class Types {

  // Speculative-drafting statistics attached to a generation. The fields
  // and the DraftSource property are declared with the rest of the type.
  public partial struct SpeculationMetrics : IEquatable<SpeculationMetrics>, IStructuralEquatable, IComparable<SpeculationMetrics>, IComparable, IStructuralComparable {

    /// <summary>
    /// Mixes one value into a running hash by adding the value, the hash shifted left by 6 and the
    /// hash shifted right by 2 (sign kept), then adding -1640531527; for example, hash 0 and value
    /// 5 give -1640531522.
    /// </summary>
    static int HashStep(int hash, int value) =>
      -1640531527 + (value + ((hash << 6) + (hash >> 2)));

    /// <summary>
    /// The three ordinary tests settle every non-NaN pair; only when either side is NaN do all of
    /// them fail, so the supplied comparer alone decides how NaN rates sort.
    /// </summary>
    static int CompareSingle(float x, float y, IComparer comp) {
      if (x < y) return -1;
      if (x > y) return 1;
      if (x == y) return 0;
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x, y);
    }

    /// <summary>
    /// Fields are compared in the order draftSource, totalDrafted, totalAccepted, acceptanceRate, iterations, and the first nonzero result wins.
    /// Only draftSource and acceptanceRate receive the supplied comparer.
    /// </summary>
    int CompareFields(SpeculationMetrics other, IComparer comp) {
      int c = draftSource.CompareTo(other.draftSource, comp);
      if (c != 0) return c;
      c = totalDrafted.CompareTo(other.totalDrafted);
      if (c != 0) return c;
      c = totalAccepted.CompareTo(other.totalAccepted);
      if (c != 0) return c;
      // Goes through CompareSingle so a NaN rate is ordered by comp rather than by the float
      // operators.
      c = CompareSingle(acceptanceRate, other.acceptanceRate, comp);
      if (c != 0) return c;
      return iterations.CompareTo(other.iterations);
    }

    /// <summary>
    /// With no comparer given, F# generic comparison is used for draftSource and the rate.
    /// </summary>
    public int CompareTo(SpeculationMetrics obj) =>
      CompareFields(obj, LanguagePrimitives.GenericComparer);

    /// <summary>
    /// Unboxing a null argument throws NullReferenceException, and a boxed value of another type
    /// throws InvalidCastException.
    /// </summary>
    public int CompareTo(object obj) =>
      CompareTo((SpeculationMetrics)obj);

    public int CompareTo(object obj, IComparer comp) =>
      CompareFields((SpeculationMetrics)obj, comp);

    /// <summary>
    /// Fields fold in reverse of the comparison order, iterations first and draftSource last. Values that Equals
    /// treats as equal must fold to the same hash, so a field added to Equals belongs here too.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      int hash = 0;
      hash = HashStep(hash, iterations);
      // The rate is hashed through comp so the hash follows whatever float equality that comparer
      // applies.
      hash = HashStep(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, acceptanceRate));
      hash = HashStep(hash, totalAccepted);
      hash = HashStep(hash, totalDrafted);
      hash = HashStep(hash, draftSource.GetHashCode(comp));
      return hash;
    }

    public override int GetHashCode() =>
      GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// The rate is tested with ==, so two NaN rates are unequal under this overload even though the
    /// parameterless Equals accepts them.
    /// </summary>
    public bool Equals(SpeculationMetrics obj, IEqualityComparer comp) =>
      draftSource.Equals(obj.draftSource, comp)
      && totalDrafted == obj.totalDrafted
      && totalAccepted == obj.totalAccepted
      && acceptanceRate == obj.acceptanceRate
      && iterations == obj.iterations;

    /// <summary>
    /// The type pattern rejects null and other types, returning false instead of throwing.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp) =>
      obj is SpeculationMetrics other && Equals(other, comp);

    // NaN rates compare equal to each other here, as in structural equality.
    public bool Equals(SpeculationMetrics obj) =>
      draftSource.Equals(obj.draftSource)
      && totalDrafted == obj.totalDrafted
      && totalAccepted == obj.totalAccepted
      && (acceptanceRate == obj.acceptanceRate || (float.IsNaN(acceptanceRate) && float.IsNaN(obj.acceptanceRate)))
      && iterations == obj.iterations;

    public override bool Equals(object obj) =>
      obj is SpeculationMetrics other && Equals(other);
  }

  // A source cited by a generation: its number, title, address and the
  // snippet that was used.
  [Serializable]
  public sealed class CitedSource : IEquatable<CitedSource>, IStructuralEquatable, IComparable<CitedSource>, IComparable, IStructuralComparable {
    /// <summary>
    /// Citation number used as the first sort key; it is not checked for range or uniqueness.
    /// </summary>
    internal readonly int index;
    internal readonly string title;
    internal readonly string url;
    internal readonly string usedSnippet;

    public int Index => index;
    public string Title => title;
    public string Url => url;
    public string UsedSnippet => usedSnippet;
    /// <summary>
    /// Internal aliases that return the same fields as Index, Title and Url.
    /// </summary>
    internal int citationNumber => index;
    internal string sourceTitle => title;
    internal string sourceUrl => url;

    public CitedSource(int index, string title, string url, string usedSnippet) {
      this.index = index;
      this.title = title;
      this.url = url;
      this.usedSnippet = usedSnippet;
    }

    static int HashStep(int hash, int value) =>
      -1640531527 + (value + ((hash << 6) + (hash >> 2)));

    /// <summary>
    /// Renders the object with F# "%+A" structured formatting, listing its field names and values.
    /// </summary>
    public override string ToString() =>
      ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CitedSource, string>>(
        new PrintfFormat<FSharpFunc<CitedSource, string>, Unit, string, string, CitedSource>("%+A")).Invoke(this);

    /// <summary>
    /// A null argument makes this instance sort after it. String fields are compared ordinally by
    /// UTF-16 code units, and a null string sorts before any non-null one.
    /// </summary>
    public int CompareTo(CitedSource obj) {
      if (obj == null) return 1;
      int c = index.CompareTo(obj.index);
      if (c != 0) return c;
      c = string.CompareOrdinal(title, obj.title);
      if (c != 0) return c;
      c = string.CompareOrdinal(url, obj.url);
      if (c != 0) return c;
      return string.CompareOrdinal(usedSnippet, obj.usedSnippet);
    }

    public int CompareTo(object obj) =>
      CompareTo((CitedSource)obj);

    /// <summary>
    /// The comparer is ignored, so this gives the same order as the plain CompareTo.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) =>
      CompareTo((CitedSource)obj);

    /// <summary>
    /// Folds the fields in reverse of the comparison order. A null string contributes 0, and comp
    /// is not consulted, matching the comparer-free Equals below.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      int hash = 0;
      hash = HashStep(hash, usedSnippet?.GetHashCode() ?? 0);
      hash = HashStep(hash, url?.GetHashCode() ?? 0);
      hash = HashStep(hash, title?.GetHashCode() ?? 0);
      hash = HashStep(hash, index);
      return hash;
    }

    public override int GetHashCode() =>
      GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// The comparer is ignored, so structural equality here is the plain field-by-field test.
    /// </summary>
    public bool Equals(CitedSource obj, IEqualityComparer comp) =>
      Equals(obj);

    public bool Equals(object obj, IEqualityComparer comp) =>
      obj is CitedSource other && Equals(other, comp);

    /// <summary>
    /// Static string.Equals compares ordinally and treats two null strings as equal, which agrees
    /// with the 0 that a null string adds to the hash.
    /// </summary>
    public bool Equals(CitedSource obj) =>
      obj != null
      && index == obj.index
      && string.Equals(title, obj.title)
      && string.Equals(url, obj.url)
      && string.Equals(usedSnippet, obj.usedSnippet);

    public override bool Equals(object obj) =>
      obj is CitedSource other && Equals(other);
  }

  // Everything one generation produced, plus the signals gathered along
  // the way. Equality members are declared with the rest of the type.
  [Serializable]
  public sealed partial class GenerationResult : IEquatable<GenerationResult>, IStructuralEquatable, IComparable<GenerationResult>, IComparable, IStructuralComparable {
    internal readonly string text;
    internal readonly FSharpOption<string> thinkingText;
    /// <summary>
    /// The caller's array is stored by reference, and TokenIds returns that same instance, so later
    /// writes to it change this result's comparison and hash.
    /// </summary>
    internal readonly int[] tokenIds;
    internal readonly Types.ConfidenceSignals confidence;
    internal readonly Types.StopReason stopReason;
    /// <summary>
    /// Value options are structs, so an absent calibrated confidence or speculation metric needs no
    /// allocation.
    /// </summary>
    internal readonly FSharpValueOption<Types.CalibratedConfidence> calibratedConfidence;
    internal readonly FSharpList<Types.ToolCallInfo> toolCalls;
    internal readonly FSharpOption<Types.UserSentimentSignals> userSentiment;
    internal readonly FSharpValueOption<Types.SpeculationMetrics> speculationMetrics;
    internal readonly FSharpList<Types.CitedSource> citations;

    public string Text => text;
    public FSharpOption<string> ThinkingText => thinkingText;
    public int[] TokenIds => tokenIds;
    public Types.ConfidenceSignals Confidence => confidence;
    public Types.StopReason StopReason => stopReason;
    public FSharpValueOption<Types.CalibratedConfidence> CalibratedConfidence => calibratedConfidence;
    public FSharpList<Types.ToolCallInfo> ToolCalls => toolCalls;
    public FSharpOption<Types.UserSentimentSignals> UserSentiment => userSentiment;
    public FSharpValueOption<Types.SpeculationMetrics> SpeculationMetrics => speculationMetrics;
    public FSharpList<Types.CitedSource> Citations => citations;

    public GenerationResult(
      string text,
      FSharpOption<string> thinkingText,
      int[] tokenIds,
      Types.ConfidenceSignals confidence,
      Types.StopReason stopReason,
      FSharpValueOption<Types.CalibratedConfidence> calibratedConfidence,
      FSharpList<Types.ToolCallInfo> toolCalls,
      FSharpOption<Types.UserSentimentSignals> userSentiment,
      FSharpValueOption<Types.SpeculationMetrics> speculationMetrics,
      FSharpList<Types.CitedSource> citations) {
      this.text = text;
      this.thinkingText = thinkingText;
      this.tokenIds = tokenIds;
      this.confidence = confidence;
      this.stopReason = stopReason;
      this.calibratedConfidence = calibratedConfidence;
      this.toolCalls = toolCalls;
      this.userSentiment = userSentiment;
      this.speculationMetrics = speculationMetrics;
      this.citations = citations;
    }

    /// <summary>
    /// Same mix as the one in SpeculationMetrics and CitedSource, kept private to each type.
    /// </summary>
    static int HashStep(int hash, int value) =>
      -1640531527 + (value + ((hash << 6) + (hash >> 2)));

    public override string ToString() =>
      ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GenerationResult, string>>(
        new PrintfFormat<FSharpFunc<GenerationResult, string>, Unit, string, string, GenerationResult>("%+A")).Invoke(this);

    // Compares text, reasoning, token ids, confidence and stop reason in order.
    int CompareLeadingFields(GenerationResult other, IComparer comp) {
      int c = string.CompareOrdinal(text, other.text);
      if (c != 0) return c;
      c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, thinkingText, other.thinkingText);
      if (c != 0) return c;
      c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, tokenIds, other.tokenIds);
      if (c != 0) return c;
      c = confidence.CompareTo(other.confidence, comp);
      if (c != 0) return c;
      return stopReason.CompareTo(other.stopReason, comp);
    }

    /// <summary>
    /// A null argument sorts first. The default F# comparer is used for every step, including the
    /// tail helper.
    /// </summary>
    public int CompareTo(GenerationResult obj) {
      if (obj == null) return 1;
      IComparer comp = LanguagePrimitives.GenericComparer;
      int c = CompareLeadingFields(obj, comp);
      if (c != 0) return c;
      // A negative calibrated-confidence result ends the comparison here; zero or a positive k is
      // passed on with both results, and the helper decides what follows.
      int k = calibratedConfidence.CompareTo(obj.calibratedConfidence, comp);
      if (k < 0) return k;
      return Types.CompareGenerationResultTail(this, obj, k, null);
    }

    public int CompareTo(object obj) =>
      CompareTo((GenerationResult)obj);

    /// <summary>
    /// The cast lets null through, which then sorts first, but throws InvalidCastException for
    /// another type. The caller's comparer is threaded into every field comparison and the tail
    /// helper.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
      GenerationResult other = (GenerationResult)obj;
      if (other == null) return 1;
      int c = CompareLeadingFields(other, comp);
      if (c != 0) return c;
      int k = calibratedConfidence.CompareTo(other.calibratedConfidence, comp);
      if (k < 0) return k;
      return Types.CompareGenerationResultTailWith(comp, this, other, k, null);
    }

    /// <summary>
    /// Folds the fields from citations back to text, the reverse of the comparison order. The lists
    /// and value options hash through their own structural GetHashCode(comp), and a null text
    /// contributes 0.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      int hash = 0;
      hash = HashStep(hash, citations.GetHashCode(comp));
      hash = HashStep(hash, speculationMetrics.GetHashCode(comp));
      hash = HashStep(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, userSentiment));
      hash = HashStep(hash, toolCalls.GetHashCode(comp));
      hash = HashStep(hash, calibratedConfidence.GetHashCode(comp));
      hash = HashStep(hash, stopReason.GetHashCode(comp));
      hash = HashStep(hash, confidence.GetHashCode(comp));
      hash = HashStep(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, tokenIds));
      hash = HashStep(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, thinkingText));
      hash = HashStep(hash, text?.GetHashCode() ?? 0);
      return hash;
    }

    /// <summary>
    /// Uses the F# generic equality comparer, so the token array and options hash by content, not
    /// by reference.
    /// </summary>
    public override int GetHashCode() =>
      GetHashCode(LanguagePrimitives.GenericEqualityComparer);
  }
}
