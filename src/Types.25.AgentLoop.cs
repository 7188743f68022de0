/*
 * Defines the value types that describe one agent-loop run: a scored search hit, the loop's
 * configuration, the grading verdict and the final result, plus the first case of a LoRA target
 * union. Each type is shaped as an F# record or union, as its CompilationMapping attributes mark
 * it, and provides its own equality, ordering and hashing over its fields. Ordering compares
 * fields in declaration order, and hashing folds them from the last field back to the first. The
 * two shared helpers, CompareSingle and EqualsSingle, give every float field the same NaN
 * behaviour across the types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;


namespace Cyvivex;

public static partial class Types
{
  /// <summary>
  /// Orders two floats. The three plain comparisons settle every pair of ordinary numbers; only
  /// when at least one side is NaN are all three false, and the decision then goes to the
  /// FSharp.Core comparison intrinsic with the caller's comparer. For example, x = 1 and y = NaN
  /// falls through all three tests to the last line.
  /// </summary>
  private static int CompareSingle(IComparer comp, float x, float y)
  {
    if (x < y)
      return -1;
    if (x > y)
      return 1;
    if (x == y)
      return 0;
    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
  }

  /// <summary>
  /// Two floats count as equal if == holds, or if both are NaN, because x != x is true only for
  /// NaN. So NaN vs NaN gives true, NaN vs 0.5 gives false, and 0.0 vs -0.0 gives true through ==.
  /// </summary>
  private static bool EqualsSingle(float x, float y) => x == y || (x != x && y != y);

  /// <summary>
/// A scored retrieval result.
/// </summary>
public sealed partial class SearchResult : IEquatable<Types.SearchResult>, IStructuralEquatable, IComparable<Types.SearchResult>, IComparable, IStructuralComparable
{
  /// <summary>
  /// Checks title, url and snippet with static string.Equals, which is ordinal and treats two nulls
  /// as equal, then checks the score with EqualsSingle. Evaluation stops at the first field that
  /// differs, and a null argument yields false.
  /// </summary>
  public bool Equals(SearchResult obj)
  {
    if (this != null)
      if (obj != null)
        if (string.Equals(_title, obj._title))
          if (string.Equals(_url, obj._url))
            if (string.Equals(_snippet, obj._snippet))
              return EqualsSingle(_score, obj._score);
            else
              return false;
          else
            return false;
        else
          return false;
      else
        return false;
    else
      return (object)obj == null;
  }
  /// <summary>
  /// The `as` cast turns any object that is not a SearchResult into null, so such comparisons
  /// return false rather than throwing.
  /// </summary>
  public override sealed bool Equals(object obj) => this.Equals(obj as Types.SearchResult);
}
/// <summary>
/// Configuration for the agent loop.
///
/// @field maxIterations — hard cap on retrieval cycles
/// @field relevanceThreshold — minimum cosine similarity every candidate must satisfy
/// @field maxContextChars — character budget for accumulated context (proxy
///   for the token budget; each retrieved chunk grows the context monotonically)
/// @field deduplicationThreshold — cosine threshold above which two chunks are
///   considered duplicates and only the higher-scoring one is kept
/// </summary>
[Serializable]
[Struct]
[CompilationMapping(SourceConstructFlags.RecordType)]
public struct AgentLoopConfig : IEquatable<Types.AgentLoopConfig>, IStructuralEquatable, IComparable<Types.AgentLoopConfig>, IComparable, IStructuralComparable
{
  /// <summary>
  /// Upper bound on retrieval cycles; the struct stores whatever the constructor receives,
  /// including zero or negative values.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal int maxIterations;

  /// <summary>
  /// Minimum cosine similarity a candidate must reach; stored as a float, so NaN can be held here
  /// and is handled by the NaN-aware helpers.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal float relevanceThreshold;

  /// <summary>
  /// Character budget used in place of a token budget for the accumulated context.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal int maxContextChars;

  /// <summary>
  /// Similarity above which two chunks are treated as duplicates.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal float deduplicationThreshold;
  /// <summary>
  /// Internal aliases that read the same four backing fields under other names; they hold no
  /// separate state.
  /// </summary>
  internal readonly int iterationCap => maxIterations;
  internal readonly float minRelevance => relevanceThreshold;
  internal readonly int contextCharBudget => maxContextChars;
  internal readonly float duplicateThreshold => deduplicationThreshold;

  /// <summary>
  /// Field index 0 here matches the first position used by CompareWith and the last step of the
  /// hash fold.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Field, 0)]
  public readonly int MaxIterations
  {
    [DebuggerNonUserCode]
    get => maxIterations;
  }

  [CompilationMapping(SourceConstructFlags.Field, 1)]
  public readonly float RelevanceThreshold
  {
    [DebuggerNonUserCode]
    get => relevanceThreshold;
  }

  [CompilationMapping(SourceConstructFlags.Field, 2)]
  public readonly int MaxContextChars
  {
    [DebuggerNonUserCode]
    get => maxContextChars;
  }

  [CompilationMapping(SourceConstructFlags.Field, 3)]
  public readonly float DeduplicationThreshold
  {
    [DebuggerNonUserCode]
    get => deduplicationThreshold;
  }

  /// <summary>
  /// Assigns all four fields directly with no range checks, so callers are responsible for sensible
  /// values.
  /// </summary>
  public AgentLoopConfig(int maxIterations, float relevanceThreshold, int maxContextChars, float deduplicationThreshold)
  {
    this.maxIterations = maxIterations;
    this.relevanceThreshold = relevanceThreshold;
    this.maxContextChars = maxContextChars;
    this.deduplicationThreshold = deduplicationThreshold;
  }

  /// <summary>
  /// Renders the struct with F#'s "%+A" structured format, which prints each field with its name.
  /// </summary>
  public override string ToString() =>
    ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Types.AgentLoopConfig, string>, Unit, string, string>("%+A")).Invoke(this);

  /// <summary>
  /// Compares lexicographically in field order and returns the first nonzero result. For example,
  /// (5, 0.7, 4000, 0.9) against (5, 0.8, 100, 0.1) ties on iterations, then 0.7 &lt; 0.8 gives -1,
  /// and maxContextChars is never examined.
  /// </summary>
  private int CompareWith(Types.AgentLoopConfig obj, IComparer comp)
  {
    int num = maxIterations.CompareTo(obj.maxIterations);
    if (num != 0)
      return num;
    num = CompareSingle(comp, relevanceThreshold, obj.relevanceThreshold);
    if (num != 0)
      return num;
    num = maxContextChars.CompareTo(obj.maxContextChars);
    if (num != 0)
      return num;
    return CompareSingle(comp, deduplicationThreshold, obj.deduplicationThreshold);
  }

  /// <summary>
  /// The typed overload uses FSharp.Core's generic comparer; the object overloads unbox first. An
  /// argument of another type throws InvalidCastException, and a null argument fails the unboxing.
  /// </summary>
  public int CompareTo(Types.AgentLoopConfig obj) => CompareWith(obj, LanguagePrimitives.GenericComparer);
  public int CompareTo(object obj) => this.CompareTo((Types.AgentLoopConfig)obj);
  public int CompareTo(object obj, IComparer comp) => CompareWith((Types.AgentLoopConfig)obj, comp);

  /// <summary>
  /// Folds the fields from last to first. Each step computes hash = -1640531527 + fieldHash + (hash
  /// &lt;&lt; 6) + (hash &gt;&gt; 2), and the int arithmetic wraps in the default unchecked
  /// context.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp)
  {
    int hash = 0;
    // Because hash is still 0 at this point, the first step is only the constant plus the hash of
    // deduplicationThreshold.
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, deduplicationThreshold) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (maxContextChars + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, relevanceThreshold) + ((hash << 6) + (hash >> 2)));
    hash = -1640531527 + (maxIterations + ((hash << 6) + (hash >> 2)));
    return hash;
  }
  public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

  /// <summary>
  /// This comparer-taking overload ignores comp and uses plain == on the floats. A config holding
  /// NaN therefore is not equal to itself here, whereas the typed Equals below treats it as equal.
  /// </summary>
  public bool Equals(Types.AgentLoopConfig obj, IEqualityComparer comp) =>
    maxIterations == obj.maxIterations
    && relevanceThreshold == obj.relevanceThreshold
    && maxContextChars == obj.maxContextChars
    && deduplicationThreshold == obj.deduplicationThreshold;

  /// <summary>
  /// A boxed value of any other type, or null, fails the pattern and yields false.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) => obj is Types.AgentLoopConfig other && Equals(other, comp);

  /// <summary>
  /// Same field order as the comparer overload, except that the two float fields go through
  /// EqualsSingle so NaN matches NaN.
  /// </summary>
  public bool Equals(Types.AgentLoopConfig obj) =>
    maxIterations == obj.maxIterations
    && EqualsSingle(relevanceThreshold, obj.relevanceThreshold)
    && maxContextChars == obj.maxContextChars
    && EqualsSingle(deduplicationThreshold, obj.deduplicationThreshold);

  public override bool Equals(object obj) => obj is Types.AgentLoopConfig other && Equals(other);
}

/// <summary>
/// Quality verification result produced by the GradingAgent.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class AgentVerification : IEquatable<Types.AgentVerification>, IStructuralEquatable, IComparable<Types.AgentVerification>, IComparable, IStructuralComparable
{
  /// <summary>
  /// Grade produced for the answer; compared through CompareSingle and EqualsSingle.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal float score;

  /// <summary>
  /// Pass flag, which ranks below score in ordering: false sorts before true.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal bool passed;

  [CompilationMapping(SourceConstructFlags.Field, 0)]
  public float Score
  {
    [DebuggerNonUserCode]
    get => score;
  }

  [CompilationMapping(SourceConstructFlags.Field, 1)]
  public bool Passed
  {
    [DebuggerNonUserCode]
    get => passed;
  }

  /// <summary>
  /// Stores both values as given; passed is not derived from score here.
  /// </summary>
  public AgentVerification(float score, bool passed)
  {
    this.score = score;
    this.passed = passed;
  }

  public override string ToString() =>
    ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Types.AgentVerification, string>, Unit, string, string>("%+A")).Invoke(this);

  /// <summary>
  /// A null argument sorts before any instance. Score decides first; on a tie, the bools become 0
  /// or 1 and are subtracted. For example, equal scores with this.passed = true and obj.passed =
  /// false give 1 - 0 = 1.
  /// </summary>
  public int CompareTo(Types.AgentVerification obj)
  {
    if (this != null)
      if (obj != null)
      {
        int num = CompareSingle(LanguagePrimitives.GenericComparer, score, obj.score);
        if (num != 0)
          return num;
        else
          return (passed ? 1 : 0) - (obj.passed ? 1 : 0);
      }
      else
        return 1;
    else
      return obj != null ? -1 : 0;
  }
  public int CompareTo(object obj) => this.CompareTo((Types.AgentVerification)obj);
  /// <summary>
  /// Same ordering as the typed CompareTo, but the float step uses the supplied comparer. The cast
  /// throws InvalidCastException for a non-AgentVerification argument.
  /// </summary>
  public int CompareTo(object obj, global::System.Collections.IComparer comp)
  {
    Types.AgentVerification x = (Types.AgentVerification)obj;
    if (this != null)
      if ((Types.AgentVerification)obj != null)
      {
        int num = CompareSingle(comp, score, x.score);
        if (num != 0)
          return num;
        else
          return (passed ? 1 : 0) - (x.passed ? 1 : 0);
      }
      else
        return 1;
    else
      return x != null ? -1 : 0;
  }

  /// <summary>
  /// Hashes passed first and score second, the reverse of declaration order, using the same fold as
  /// the other types.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp)
  {
    if (this != null)
    {
      int hash = 0;
      hash = -1640531527 + (passed ? 1 : 0) + ((hash << 6) + (hash >> 2));
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, score) + ((hash << 6) + (hash >> 2)));
      return hash;
    }
    else
      return 0;
  }
  public override sealed int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

  /// <summary>
  /// Uses plain == on score, so two NaN scores are unequal under this overload but equal under the
  /// typed Equals.
  /// </summary>
  public bool Equals(Types.AgentVerification obj, IEqualityComparer comp)
  {
    if (this != null)
      if (obj != null)
        if (score == obj.score)
          return passed == obj.passed;
        else
          return false;
      else
        return false;
    else
      return (object)obj == null;
  }
  /// <summary>
  /// The `as` cast makes any non-AgentVerification argument null, which the typed comparer overload
  /// reports as unequal.
  /// </summary>
  public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
  {
    Types.AgentVerification x = this;
    Types.AgentVerification y = obj as Types.AgentVerification;
    return x.Equals(y, comp);
  }

  /// <summary>
  /// Score is checked with EqualsSingle before passed, so NaN scores can still match.
  /// </summary>
  public bool Equals(Types.AgentVerification obj)
  {
    if (this != null)
      if (obj != null)
        if (EqualsSingle(score, obj.score))
          return passed == obj.passed;
        else
          return false;
      else
        return false;
    else
      return (object)obj == null;
  }
  public override sealed bool Equals(object obj) => this.Equals(obj as Types.AgentVerification);
}
/// <summary>
/// Result of an agent loop execution.
///
/// @field answer — final synthesized answer
/// @field citations — cited sources from the retrieved context, ranked by relevance
/// @field iterations — number of loop iterations executed
/// @field totalResultsRetrieved — cumulative raw results across all iterations
/// @field earlyTermination — true if the loop stopped due to threshold or deduplication
/// @field verification — result from the quality-verification GradingAgent (None if verification was not run)
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed partial class AgentLoopResult : IEquatable<Types.AgentLoopResult>, IStructuralEquatable, IComparable<Types.AgentLoopResult>, IComparable, IStructuralComparable
{
  /// <summary>
  /// Final synthesized answer; compared ordinally and hashed with string.GetHashCode, with null
  /// hashing to 0.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal string answer;

  /// <summary>
  /// Immutable F# list of cited sources; it takes part in comparison, equality and hashing as a
  /// whole list.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal FSharpList<Types.CitedSource> citations;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal int iterations;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal int totalResultsRetrieved;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal bool earlyTermination;

  /// <summary>
  /// ValueNone when no grading was run; being a value option, it adds no heap allocation of its
  /// own.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal FSharpValueOption<Types.AgentVerification> verification;

  [CompilationMapping(SourceConstructFlags.Field, 0)]
  public string Answer
  {
    [DebuggerNonUserCode]
    get => answer;
  }

  [CompilationMapping(SourceConstructFlags.Field, 1)]
  public FSharpList<Types.CitedSource> Citations
  {
    [DebuggerNonUserCode]
    get => citations;
  }

  [CompilationMapping(SourceConstructFlags.Field, 2)]
  public int Iterations
  {
    [DebuggerNonUserCode]
    get => iterations;
  }

  [CompilationMapping(SourceConstructFlags.Field, 3)]
  public int TotalResultsRetrieved
  {
    [DebuggerNonUserCode]
    get => totalResultsRetrieved;
  }

  [CompilationMapping(SourceConstructFlags.Field, 4)]
  public bool EarlyTermination
  {
    [DebuggerNonUserCode]
    get => earlyTermination;
  }

  [CompilationMapping(SourceConstructFlags.Field, 5)]
  public FSharpValueOption<Types.AgentVerification> Verification
  {
    [DebuggerNonUserCode]
    get => verification;
  }

  /// <summary>
  /// Keeps the given references without copying or validation; citations may be shared with the
  /// caller, which is harmless because FSharpList is immutable.
  /// </summary>
  public AgentLoopResult(string answer, FSharpList<Types.CitedSource> citations, int iterations, int totalResultsRetrieved, bool earlyTermination, FSharpValueOption<Types.AgentVerification> verification)
  {
    this.answer = answer;
    this.citations = citations;
    this.iterations = iterations;
    this.totalResultsRetrieved = totalResultsRetrieved;
    this.earlyTermination = earlyTermination;
    this.verification = verification;
  }

  public override string ToString() =>
    ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Types.AgentLoopResult, string>, Unit, string, string>("%+A")).Invoke(this);

  /// <summary>
  /// The answer decides first through string.CompareOrdinal, where null sorts before any string.
  /// Next come citations, compared structurally with the generic comparer. Only when both tie are
  /// the remaining fields handed to CompareAgentLoopResultRest.
  /// </summary>
  public int CompareTo(Types.AgentLoopResult obj)
  {
    if (this != null)
      if (obj != null)
      {
        int num = string.CompareOrdinal(answer, obj.answer);
        if (num != 0)
          return num;
        else
        {
          int num2 = citations.CompareTo((object)obj.citations, LanguagePrimitives.GenericComparer);
          if (num2 != 0)
            return num2;
          else
            return Types.CompareAgentLoopResultRest(this, obj, null);
        }
      }
      else
        return 1;
    else
      return obj != null ? -1 : 0;
  }
  public int CompareTo(object obj) => this.CompareTo((Types.AgentLoopResult)obj);
  /// <summary>
  /// Unlike the typed overload, only a negative citations result returns at once. A result of zero
  /// or above is passed, together with its value and the supplied comparer, to
  /// CompareAgentLoopResultRestWith.
  /// </summary>
  public int CompareTo(object obj, global::System.Collections.IComparer comp)
  {
    Types.AgentLoopResult obj2 = (Types.AgentLoopResult)obj;
    if (this != null)
      if ((Types.AgentLoopResult)obj != null)
      {
        int num = string.CompareOrdinal(answer, obj2.answer);
        if (num != 0)
          return num;
        else
        {
          int num2 = citations.CompareTo((object)obj2.citations, comp);
          if (num2 < 0)
            return num2;
          else
            return Types.CompareAgentLoopResultRestWith(comp, this, obj2, num2, null);
        }
      }
      else
        return 1;
    else
      return obj2 != null ? -1 : 0;
  }

  /// <summary>
  /// Folds verification, earlyTermination, totalResultsRetrieved, iterations, citations and answer
  /// in that order. The answer uses string.GetHashCode directly rather than comp.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp)
  {
    if (this != null)
    {
      int hash = 0;
      hash = -1640531527 + (verification.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (earlyTermination ? 1 : 0) + ((hash << 6) + (hash >> 2));
      hash = -1640531527 + (totalResultsRetrieved + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (iterations + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (citations.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (((answer) != null ? (answer).GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
      return hash;
    }
    else
      return 0;
  }
  public override sealed int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

  /// <summary>
  /// Checks the fields in declaration order and stops at the first mismatch; the citations and
  /// verification checks delegate to their own structural Equals with comp.
  /// </summary>
  public bool Equals(Types.AgentLoopResult obj, IEqualityComparer comp)
  {
    if (this != null)
      if (obj != null)
        if (string.Equals(answer, obj.answer))
          if (citations.Equals((object)obj.citations, comp))
            if (iterations == obj.iterations)
              if (totalResultsRetrieved == obj.totalResultsRetrieved)
                if (earlyTermination == obj.earlyTermination)
                  return verification.Equals((object)obj.verification, comp);
                else
                  return false;
              else
                return false;
            else
              return false;
          else
            return false;
        else
          return false;
      else
        return false;
    else
      return (object)obj == null;
  }
  /// <summary>
  /// A non-AgentLoopResult argument becomes null through `as` and so compares unequal.
  /// </summary>
  public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
  {
    Types.AgentLoopResult y = obj as Types.AgentLoopResult;
    return this.Equals(y, comp);
  }

  /// <summary>
  /// The citations and verification checks use FSharp.Core's ER (equivalence-relation) generic
  /// equality, under which NaN values nested inside them compare equal.
  /// </summary>
  public bool Equals(Types.AgentLoopResult obj)
  {
    if (this != null)
      if (obj != null)
        if (string.Equals(answer, obj.answer))
          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Types.CitedSource>>(citations, obj.citations))
            if (iterations == obj.iterations)
              if (totalResultsRetrieved == obj.totalResultsRetrieved)
                if (earlyTermination == obj.earlyTermination)
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<Types.AgentVerification>>(verification, obj.verification))
                    return true;
                  else
                    return false;
                else
                  return false;
              else
                return false;
            else
              return false;
          else
            return false;
        else
          return false;
      else
        return false;
    else
      return (object)obj == null;
  }
  /// <summary>
  /// Routes object equality through the typed overload, keeping it consistent with IEquatable.
  /// </summary>
  public override sealed bool Equals(object obj) => this.Equals(obj as Types.AgentLoopResult);
}
/// <summary>
/// Discriminates how a <see cref="LoraTarget"/> should be interpreted.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
[Struct]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public partial struct LoraTarget : IEquatable<Types.LoraTarget>, IStructuralEquatable, IComparable<Types.LoraTarget>, IComparable, IStructuralComparable
{
  /// <summary>
  /// Union case number; the tag alone identifies which LoraTarget case a value holds.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal int _tag;

  /// <summary>
  /// <para>Targets the query projection.</para>
  /// </summary>
  [DebuggerNonUserCode]
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public static Types.LoraTarget QueryProjection
  {
    // Each read builds a new struct with tag 0, matching UnionCase index 0. Since LoraTarget is a
    // value type, every such value is an independent copy.
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    [DebuggerNonUserCode]
    get => new Types.LoraTarget(0);
  }
}
}
