/*
 * Reads a file of experience entries, one per line, and turns those entries into per-category,
 * per-strategy lessons that can be queried for the best or the weakest strategy. loadExperiences
 * passes each non-blank line to tryParseExperience and keeps only the lines that yield an entry.
 * distill groups the entries and computes a smoothed success rate for each group, which
 * bestStrategy and exhaustedStrategies then filter by category. ManagedExperienceStore only
 * carries three file paths, with equality and ordering over those strings. addBackendStats is a
 * fold step that adds one parsed JSON element to an accumulated map of backend statistics.
 */
using System;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
#nullable enable
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static partial class ExperienceStore
{
  /// <summary>
  /// Shared serializer settings that write compact JSON with no indentation; the field is not
  /// readonly, so it can be reassigned.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
  internal static System.Text.Json.JsonSerializerOptions baseJsonOptions = new System.Text.Json.JsonSerializerOptions { WriteIndented = false };

  /// <summary>
  /// Holds the same instance that baseJsonOptions held at type initialization, so changes to that
  /// object's settings show here. A later reassignment of baseJsonOptions does not.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
  internal static readonly System.Text.Json.JsonSerializerOptions jsonOptions = baseJsonOptions;

  /// <summary>
  /// Immutable record of three paths whose equality, hash and ordering all depend only on those
  /// strings.
  /// </summary>
  [System.Serializable]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class ManagedExperienceStore : System.IEquatable<Cyvivex.ExperienceStore.ManagedExperienceStore>, System.Collections.IStructuralEquatable, System.IComparable<Cyvivex.ExperienceStore.ManagedExperienceStore>, System.IComparable, System.Collections.IStructuralComparable
  {
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Cyvivex.ExperienceStore.ManagedExperienceStore))]
    public ManagedExperienceStore(string outcomesPath, string experiencesPath, string lessonsPath)
    {
      this.outcomesPath = outcomesPath;
      this.experiencesPath = experiencesPath;
      this.lessonsPath = lessonsPath;
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string outcomesPath;
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string OutcomesPath
    {
      [System.Diagnostics.DebuggerNonUserCode()]
      get
      {
        return this.outcomesPath;
      }
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string experiencesPath;
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string ExperiencesPath
    {
      [System.Diagnostics.DebuggerNonUserCode()]
      get
      {
        return this.experiencesPath;
      }
    }
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string lessonsPath;
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string LessonsPath
    {
      [System.Diagnostics.DebuggerNonUserCode()]
      get
      {
        return this.lessonsPath;
      }
    }
    
    public override string ToString()
    {
      return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<Cyvivex.ExperienceStore.ManagedExperienceStore, string>>(
        new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Cyvivex.ExperienceStore.ManagedExperienceStore, string>, Microsoft.FSharp.Core.Unit, string, string, Cyvivex.ExperienceStore.ManagedExperienceStore>("%+A")
      ).Invoke(this);
    }
    
    /// <summary>
    /// Any instance sorts after null. Otherwise the paths are compared ordinally in field order,
    /// and the first difference decides. For example, ("a","z","z") against ("b","a","a") is
    /// negative from outcomesPath alone.
    /// </summary>
    public int CompareTo(Cyvivex.ExperienceStore.ManagedExperienceStore obj)
    {
      if ((object)obj == null)
      {
        return 1;
      }
      int result = string.CompareOrdinal(this.outcomesPath, obj.outcomesPath);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(this.experiencesPath, obj.experiencesPath);
      if (result != 0)
      {
        return result;
      }
      return string.CompareOrdinal(this.lessonsPath, obj.lessonsPath);
    }
    
    /// <summary>
    /// A non-null argument of another type fails the cast with InvalidCastException. A null
    /// argument casts to null and yields 1.
    /// </summary>
    public int CompareTo(object obj)
    {
      return this.CompareTo((Cyvivex.ExperienceStore.ManagedExperienceStore)obj);
    }
    
    /// <summary>
    /// The comparer is ignored, so this gives the same ordinal ordering as the typed overload.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
      Cyvivex.ExperienceStore.ManagedExperienceStore obj2 = (Cyvivex.ExperienceStore.ManagedExperienceStore)obj;
      return this.CompareTo(obj2);
    }
    
    /// <summary>
    /// Folds the three paths in reverse field order, lessonsPath first, and a null path contributes
    /// 0. The comparer argument is unused. On .NET Core string hash codes differ between processes,
    /// so this value must not be stored.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      int hash = 0;
      hash = -1640531527 + ((object)this.lessonsPath == null ? 0 : ((object)this.lessonsPath).GetHashCode()) + (hash << 6) + (hash >> 2);
      hash = -1640531527 + ((object)this.experiencesPath == null ? 0 : ((object)this.experiencesPath).GetHashCode()) + (hash << 6) + (hash >> 2);
      hash = -1640531527 + ((object)this.outcomesPath == null ? 0 : ((object)this.outcomesPath).GetHashCode()) + (hash << 6) + (hash >> 2);
      return hash;
    }
    
    public override int GetHashCode()
    {
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }
    
    /// <summary>
    /// The comparer is ignored, and equality stays ordinal over the three paths.
    /// </summary>
    public bool Equals(Cyvivex.ExperienceStore.ManagedExperienceStore obj, System.Collections.IEqualityComparer comp)
    {
      return this.Equals(obj);
    }
    
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      Cyvivex.ExperienceStore.ManagedExperienceStore? y;
      Cyvivex.ExperienceStore.ManagedExperienceStore x = this;
      y = obj as Cyvivex.ExperienceStore.ManagedExperienceStore;
      if (object.ReferenceEquals(y, null)) return false;
      return x.Equals(y, comp);
    }
    
    /// <summary>
    /// True only when all three paths match ordinally. Static string.Equals treats two null paths
    /// as equal.
    /// </summary>
    public bool Equals(Cyvivex.ExperienceStore.ManagedExperienceStore obj)
    {
      if ((object)obj != null) {
        if (string.Equals(this.outcomesPath, obj.outcomesPath)) {
          if (string.Equals(this.experiencesPath, obj.experiencesPath)) {
            return string.Equals(this.lessonsPath, obj.lessonsPath);
          }
          
          return false;
        }
        
        return false;
      }
      
      return false;
    }
    
    /// <summary>
    /// Any argument that is not a ManagedExperienceStore, including null, gives false before the
    /// field comparison.
    /// </summary>
    public override bool Equals(object? obj)
    {
      Cyvivex.ExperienceStore.ManagedExperienceStore? y;
      y = obj as Cyvivex.ExperienceStore.ManagedExperienceStore;
      if (object.ReferenceEquals(y, null)) return false;
      return this.Equals(y);
    }
  }

  [Microsoft.FSharp.Core.RequireQualifiedAccess]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class OutcomePersistence
  {
    /// <summary>
    /// Intended as the folder for a JSON array of stats objects. GetProperty throws when a property
    /// is missing, and GetInt32 throws when a count is not an integer within Int32 range. The
    /// latency is read as a double and narrowed to float. FSharpMap.Add replaces an existing key,
    /// so when backend ids repeat, the last element wins.
    /// </summary>
    internal static FSharpMap<string, Cyvivex.Orchestrator.BackendOutcomeStats> addBackendStats(
      FSharpMap<string, Cyvivex.Orchestrator.BackendOutcomeStats> acc,
      JsonElement elem
    ) {
      string backendId = elem.GetProperty("BackendId").GetString()!;
      int successCount = elem.GetProperty("SuccessCount").GetInt32();
      int failureCount = elem.GetProperty("FailureCount").GetInt32();
      float averageLatencyMs = (float)elem.GetProperty("AverageLatencyMs").GetDouble();
      Cyvivex.Orchestrator.BackendOutcomeStats stats = new Cyvivex.Orchestrator.BackendOutcomeStats(successCount, failureCount, averageLatencyMs);
      return acc.Add(backendId, stats);
    }
  }

  [Microsoft.FSharp.Core.RequireQualifiedAccess]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class StrategyLessons
  {
    public static FSharpList<Cyvivex.Types.StrategyLesson> distill(FSharpList<Cyvivex.Types.ExperienceEntry> entries)
    {
      // Entries group only when Category and Strategy match exactly, and each group holds at least
      // one entry.
      FSharpList<Tuple<Tuple<string, string>, FSharpList<Cyvivex.Types.ExperienceEntry>>> groups = ListModule.GroupBy(
        FSharpFunc<Cyvivex.Types.ExperienceEntry, Tuple<string, string>>.FromConverter(e => new Tuple<string, string>(e.Category, e.Strategy)),
        entries);
      return ListModule.Map(
        FSharpFunc<Tuple<Tuple<string, string>, FSharpList<Cyvivex.Types.ExperienceEntry>>, Cyvivex.Types.StrategyLesson>.FromConverter(group =>
        {
          string category = group.Item1.Item1;
          string strategy = group.Item1.Item2;
          FSharpList<Cyvivex.Types.ExperienceEntry> members = group.Item2;
          // Success and PartialSuccess count as successes, and Failure and Exhausted count as
          // failures. Any other outcome adds to neither count.
          int successes = ListModule.Filter(
            FSharpFunc<Cyvivex.Types.ExperienceEntry, bool>.FromConverter(e =>
              e.Outcome.Equals(Cyvivex.Types.AttemptOutcome.Success) || e.Outcome.Equals(Cyvivex.Types.AttemptOutcome.PartialSuccess)),
            members).Length;
          int failures = ListModule.Filter(
            FSharpFunc<Cyvivex.Types.ExperienceEntry, bool>.FromConverter(e =>
              e.Outcome.Equals(Cyvivex.Types.AttemptOutcome.Failure) || e.Outcome.Equals(Cyvivex.Types.AttemptOutcome.Exhausted)),
            members).Length;
          // Adds one to the successes and two to the total, so the rate is never exactly 0 or 1.
          // For example, 3 successes and 1 failure give 4/6 ≈ 0.667. A group with no counted
          // outcomes gets 1/2 = 0.5.
          float successRate = (float)(successes + 1) / (float)(successes + failures + 2);
          // MaxBy cannot see an empty list here, because every group came from at least one entry.
          Cyvivex.Types.ExperienceEntry latest = ListModule.MaxBy(
            FSharpFunc<Cyvivex.Types.ExperienceEntry, DateTimeOffset>.FromConverter(e => e.Timestamp),
            members);
          return new Cyvivex.Types.StrategyLesson(category, strategy, successes, failures, successRate, latest.Timestamp);
        }),
        groups);
    }

    /// <summary>
    /// Keeps lessons whose category matches ordinally and sorts them by descending success rate.
    /// SortWith is stable, so equal rates keep their input order and the earliest one wins. The
    /// result is None when no lesson matches.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpOption<Cyvivex.Types.StrategyLesson> bestStrategy(string category, FSharpList<Cyvivex.Types.StrategyLesson> lessons)
    {
      FSharpList<Cyvivex.Types.StrategyLesson> matching = ListModule.Filter(
        FSharpFunc<Cyvivex.Types.StrategyLesson, bool>.FromConverter(l => string.Equals(l.Category, category)),
        lessons);
      FSharpList<Cyvivex.Types.StrategyLesson> sorted = ListModule.SortWith(
        FuncConvert.FromFunc<Cyvivex.Types.StrategyLesson, Cyvivex.Types.StrategyLesson, int>((a, b) => b.SuccessRate.CompareTo(a.SuccessRate)),
        matching);
      return ListModule.TryHead(sorted);
    }

    /// <summary>
    /// Keeps the lessons in the category whose rate is strictly below the threshold, in input
    /// order. A lesson exactly at the threshold is kept out, so with threshold 0.5 a group with no
    /// counted outcomes (rate 0.5) is not returned.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    public static FSharpList<Cyvivex.Types.StrategyLesson> exhaustedStrategies(float threshold, string category, FSharpList<Cyvivex.Types.StrategyLesson> lessons)
    {
      return ListModule.Filter(
        FSharpFunc<Cyvivex.Types.StrategyLesson, bool>.FromConverter(l => string.Equals(l.Category, category) && l.SuccessRate < threshold),
        lessons);
    }
  }

  /// <summary>
  /// A missing file gives an empty list. Blank or whitespace-only lines are skipped, and lines the
  /// parser returns no entry for are dropped.
  /// </summary>
  public static  Microsoft.FSharp.Collections.FSharpList<Cyvivex.Types.ExperienceEntry> loadExperiences(
    string path
  ) {
    if (!System.IO.File.Exists(path))
    {
      return Microsoft.FSharp.Collections.FSharpList<Cyvivex.Types.ExperienceEntry>.Empty;
    }
    // Any exception thrown while reading or parsing turns the whole result into an empty list, so
    // entries already parsed are lost as well.
    try
    {
      return Microsoft.FSharp.Collections.ArrayModule.ToList<Cyvivex.Types.ExperienceEntry>(Microsoft.FSharp.Collections.ArrayModule.Choose<string, Cyvivex.Types.ExperienceEntry>(Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpOption<Cyvivex.Types.ExperienceEntry>>.FromConverter(line => string.IsNullOrWhiteSpace(line) ? (Microsoft.FSharp.Core.FSharpOption<Cyvivex.Types.ExperienceEntry>)null! : Cyvivex.ExperienceStore.tryParseExperience(line, null)), System.IO.File.ReadAllLines(path)));
    }
    catch (System.Exception)
    {
      return Microsoft.FSharp.Collections.FSharpList<Cyvivex.Types.ExperienceEntry>.Empty;
    }
  }
}
}
