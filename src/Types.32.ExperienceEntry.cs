/*
 * Defines three immutable value types with structural equality, hashing and ordering:
 * SessionPhase, a four-case struct union identified only by an integer tag, and two sealed
 * records. ExperienceEntry holds nine values about one attempt, and StrategyLesson holds six
 * values with per-strategy success and failure counts. Each record compares its leading fields
 * ordinally and hands any remaining tie to a separate helper. Its Equals overloads and GetHashCode
 * read the full field set, so equal records hash alike. The plain Equals and the comparer-taking
 * Equals differ only in how they treat NaN in the float field.
 */
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types
{
  [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=1, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  [global::Microsoft.FSharp.Core.StructAttribute]
  public partial struct SessionPhase : global::System.IEquatable<global::Cyvivex.Types.SessionPhase>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.SessionPhase>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Holds the case number that the Is properties test through Tag: 0 Planning, 1 Executing, 2
    /// Reflecting, 3 Complete. A default-initialised SessionPhase carries 0, the same tag the
    /// Planning getter passes, so an unassigned value reads as Planning.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int _tag;

    /// <summary>
    /// Builds a fresh value on every read rather than caching one, which for a struct costs only
    /// copying the tag. The UnionCase index in the getter's attribute equals the number passed to
    /// the constructor, and the two must stay aligned if cases are added or reordered.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Cyvivex.Types.SessionPhase Planning
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      get
      {
        return new global::Cyvivex.Types.SessionPhase(0);
      }
    }

    /// <summary>
    /// Tests the tag by number, so renumbering a case changes which property answers true without
    /// any compile error.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Boolean IsPlanning
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return Tag == 0;
      }
    }

    /// <summary>
    /// Tag 1, built afresh on each read like Planning.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Cyvivex.Types.SessionPhase Executing
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      get
      {
        return new global::Cyvivex.Types.SessionPhase(1);
      }
    }

    /// <summary>
    /// True only for tag 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Boolean IsExecuting
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return Tag == 1;
      }
    }

    /// <summary>
    /// Tag 2, built afresh on each read.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Cyvivex.Types.SessionPhase Reflecting
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
      get
      {
        return new global::Cyvivex.Types.SessionPhase(2);
      }
    }

    /// <summary>
    /// True only for tag 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Boolean IsReflecting
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return Tag == 2;
      }
    }

    /// <summary>
    /// Tag 3, the highest case number in use here.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Cyvivex.Types.SessionPhase Complete
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
      get
      {
        return new global::Cyvivex.Types.SessionPhase(3);
      }
    }
  }

  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed partial class ExperienceEntry : global::System.IEquatable<global::Cyvivex.Types.ExperienceEntry>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.ExperienceEntry>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// The constructor sets these nine fields and this type only reads them afterwards. Equality,
    /// hashing and ordering all depend on them, so writing one from elsewhere in the assembly while
    /// an entry sits in a hash set or sorted collection would misplace it.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _attemptId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _goal;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _strategy;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Cyvivex.Types.AttemptOutcome _outcome;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _failureReason;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _lesson;

    /// <summary>
    /// No range is enforced and any float, NaN included, is stored. The two Equals paths disagree
    /// on NaN, so the value matters for how entries match.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal float _lessonConfidence;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::System.DateTimeOffset _timestamp;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _category;

    /// <summary>
    /// Keeps the fields and properties from being trimmed, so reflection over the type, such as the
    /// %+A printing in ToString, still sees them.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.ExperienceEntry))]
    public ExperienceEntry(string attemptId, string goal, string strategy, global::Cyvivex.Types.AttemptOutcome outcome, string failureReason, string lesson, float lessonConfidence, global::System.DateTimeOffset timestamp, string category)
    {
      // Arguments are stored as passed, with no null or range checks, so null strings reach
      // equality and hashing and must be handled there.
      _attemptId = attemptId;
      _goal = goal;
      _strategy = strategy;
      _outcome = outcome;
      _failureReason = failureReason;
      _lesson = lesson;
      _lessonConfidence = lessonConfidence;
      _timestamp = timestamp;
      _category = category;
    }

    /// <summary>
    /// The Field indexes 0 to 8 on these properties give each value's position in the record and
    /// follow the constructor's parameter order.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string AttemptId
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _attemptId;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string Goal
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _goal;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string Strategy
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _strategy;
      }
    }

    /// <summary>
    /// AttemptOutcome is compared and hashed through its own members, so its ordering settles ties
    /// left after attempt id, goal and strategy.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public global::Cyvivex.Types.AttemptOutcome Outcome
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _outcome;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public string FailureReason
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _failureReason;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public string Lesson
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _lesson;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public float LessonConfidence
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _lessonConfidence;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public global::System.DateTimeOffset Timestamp
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _timestamp;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
    public string Category
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _category;
      }
    }

    /// <summary>
    /// Formats the whole record with F#'s structured %+A printing, so the text follows F# print
    /// rules rather than a layout fixed here.
    /// </summary>
    public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.ExperienceEntry, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.ExperienceEntry, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.ExperienceEntry>(@"%+A")).Invoke(this);

    /// <summary>
    /// Orders by attempt id, goal, strategy, outcome and failure reason, in that order, and returns
    /// at the first difference. When all five tie, the result comes from CompareExperienceEntryRest.
    /// </summary>
    public int CompareTo(global::Cyvivex.Types.ExperienceEntry obj)
    {
      // Nulls sort first: null against null gives 0, null against an entry gives -1, and an entry
      // against null gives 1.
      if (this == null)
      {
        return obj == null ? 0 : -1;
      }
      if (obj == null)
      {
        return 1;
      }
      // Ordinal comparison works on character codes and ignores culture, and a null string sorts
      // before any non-null one. For example, "apple" against "Apple" compares 'a' (97) with 'A'
      // (65) and returns a positive number.
      int result = string.CompareOrdinal(_attemptId, obj._attemptId);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_goal, obj._goal);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_strategy, obj._strategy);
      if (result != 0)
      {
        return result;
      }
      // Uses F#'s GenericComparer for the outcome, whereas the comparer-taking overload below
      // passes its caller's comparer.
      result = _outcome.CompareTo((object)obj._outcome, (global::System.Collections.IComparer)global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_failureReason, obj._failureReason);
      if (result != 0)
      {
        return result;
      }
      return CompareExperienceEntryRest(this, obj, null);
    }

    /// <summary>
    /// The cast throws InvalidCastException when obj is some other type. A null obj casts to null
    /// and the entry sorts after it.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((global::Cyvivex.Types.ExperienceEntry)obj);

    /// <summary>
    /// Follows the same field order as the typed CompareTo, but passes comp both to the outcome
    /// comparison and to the helper that breaks the remaining tie.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      // Throws InvalidCastException for a non-ExperienceEntry argument instead of returning a
      // result.
      global::Cyvivex.Types.ExperienceEntry other = (global::Cyvivex.Types.ExperienceEntry)obj;
      if (this == null)
      {
        return other == null ? 0 : -1;
      }
      if (other == null)
      {
        return 1;
      }
      int result = string.CompareOrdinal(_attemptId, other._attemptId);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_goal, other._goal);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_strategy, other._strategy);
      if (result != 0)
      {
        return result;
      }
      // Routes through the supplied comparer, so a caller-provided IComparer can change how
      // outcomes order.
      result = _outcome.CompareTo((object)other._outcome, comp);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_failureReason, other._failureReason);
      if (result != 0)
      {
        return result;
      }
      // Only reached when all five leading fields tie, and it receives the same comparer.
      return CompareExperienceEntryRestWith(comp, this, other, null);
    }

    /// <summary>
    /// Folds every field into one int, starting from the last field and ending with the attempt id.
    /// Each step adds the constant, the field's hash and (num &lt;&lt; 6) + (num &gt;&gt; 2). With
    /// the default unchecked arithmetic these sums wrap instead of throwing. Strings use their own
    /// GetHashCode and ignore comp, which matches the ordinal object.Equals used for equality.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this == null)
      {
        return 0;
      }
      int num = 0;
      // Worked step: num starts at 0, so with a null category this gives -1640531527 + 0 + (0 + 0)
      // = -1640531527. That value is then shifted and mixed into the timestamp step.
      num = -1640531527 + ((_category == null) ? 0 : _category.GetHashCode()) + ((num << 6) + (num >> 2));
      num = -1640531527 + (((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _timestamp)))) + ((num << 6) + (num >> 2));
      num = -1640531527 + (((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _lessonConfidence)))) + ((num << 6) + (num >> 2));
      num = -1640531527 + ((_lesson == null) ? 0 : _lesson.GetHashCode()) + ((num << 6) + (num >> 2));
      num = -1640531527 + ((_failureReason == null) ? 0 : _failureReason.GetHashCode()) + ((num << 6) + (num >> 2));
      num = -1640531527 + (((global::Cyvivex.Types.AttemptOutcome)_outcome).GetHashCode(comp)) + ((num << 6) + (num >> 2));
      num = -1640531527 + ((_strategy == null) ? 0 : _strategy.GetHashCode()) + ((num << 6) + (num >> 2));
      num = -1640531527 + ((_goal == null) ? 0 : _goal.GetHashCode()) + ((num << 6) + (num >> 2));
      // String hash codes are randomised per process on modern .NET, so these results must not be
      // stored or compared across runs.
      return -1640531527 + ((_attemptId == null) ? 0 : _attemptId.GetHashCode()) + ((num << 6) + (num >> 2));
    }

    /// <summary>
    /// Routes through the comparer overload with F#'s generic equality comparer, so both hash entry
    /// points give the same number for the same entry.
    /// </summary>
    public sealed override int GetHashCode() => this.GetHashCode((global::System.Collections.IEqualityComparer)global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Compares fields in declaration order and stops at the first mismatch. Here the confidence
    /// uses plain ==, so two NaN confidences make the entries unequal even when everything else
    /// matches.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.ExperienceEntry obj, global::System.Collections.IEqualityComparer comp) => this == null ? (object)obj == null : (object)obj != null && (object.Equals(_attemptId, obj._attemptId) && (object.Equals(_goal, obj._goal) && (object.Equals(_strategy, obj._strategy) && (_outcome.Equals(obj._outcome, comp) && (object.Equals(_failureReason, obj._failureReason) && (object.Equals(_lesson, obj._lesson) && (_lessonConfidence == obj._lessonConfidence && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _timestamp, obj._timestamp) && object.Equals(_category, obj._category))))))));

    /// <summary>
    /// A null obj or one of another type fails the is test and returns false, never throwing.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      if (obj is global::Cyvivex.Types.ExperienceEntry)
      {
        return this.Equals((global::Cyvivex.Types.ExperienceEntry)obj, comp);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Unlike the comparer overload, two NaN confidences count as equal here, so an entry equals
    /// itself even when its confidence is NaN. This keeps IEquatable lookups consistent with
    /// hashing.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.ExperienceEntry obj) => this == null ? (object)obj == null : (object)obj != null && (object.Equals(_attemptId, obj._attemptId) && (object.Equals(_goal, obj._goal) && (object.Equals(_strategy, obj._strategy) && (_outcome.Equals(obj._outcome) && (object.Equals(_failureReason, obj._failureReason) && (object.Equals(_lesson, obj._lesson) && ((_lessonConfidence == obj._lessonConfidence || (float.IsNaN(_lessonConfidence) && float.IsNaN(obj._lessonConfidence))) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_timestamp, obj._timestamp) && object.Equals(_category, obj._category))))))));

    /// <summary>
    /// Non-ExperienceEntry arguments, null included, give false.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      if (obj is global::Cyvivex.Types.ExperienceEntry)
      {
        return this.Equals((global::Cyvivex.Types.ExperienceEntry)obj);
      }
      else
      {
        return false;
      }
    }
  }

  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed partial class StrategyLesson : global::System.IEquatable<global::Cyvivex.Types.StrategyLesson>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.StrategyLesson>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// These six fields are likewise set once by the constructor, and equality, hashing and
    /// ordering all read them.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _strategy;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string _category;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int _successes;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int _failures;

    /// <summary>
    /// Stored as passed. Nothing here computes it from the success and failure counts or keeps it
    /// consistent with them.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal float _successRate;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::System.DateTimeOffset _lastUpdated;

    /// <summary>
    /// Keeps fields and properties available to reflection after trimming, as for ExperienceEntry.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.StrategyLesson))]
    public StrategyLesson(string strategy, string category, int successes, int failures, float successRate, global::System.DateTimeOffset lastUpdated)
    {
      // No validation: negative counts, null strings and a NaN rate are all accepted.
      _strategy = strategy;
      _category = category;
      _successes = successes;
      _failures = failures;
      _successRate = successRate;
      _lastUpdated = lastUpdated;
    }

    /// <summary>
    /// Field indexes 0 to 5 follow the constructor's parameter order.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string Strategy
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _strategy;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string Category
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _category;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public int Successes
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _successes;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public int Failures
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _failures;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public float SuccessRate
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _successRate;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public global::System.DateTimeOffset LastUpdated
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return _lastUpdated;
      }
    }

    /// <summary>
    /// Structured %+A printing of all six fields.
    /// </summary>
    public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.StrategyLesson, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.StrategyLesson, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.StrategyLesson>(@"%+A")).Invoke(this);

    /// <summary>
    /// Orders by strategy, then by category, both ordinal. When both tie, the result comes from
    /// CompareStrategyLessonRest.
    /// </summary>
    public int CompareTo(global::Cyvivex.Types.StrategyLesson obj)
    {
      // Nulls sort before any lesson, and two nulls compare equal.
      if (this == null)
      {
        return obj == null ? 0 : -1;
      }
      if (obj == null)
      {
        return 1;
      }
      // For example, ("retry","net") against ("retry","disk") ties on strategy, then 'n' (110)
      // against 'd' (100) gives a positive result, so the net lesson sorts after the disk one.
      int result = string.CompareOrdinal(_strategy, obj._strategy);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_category, obj._category);
      if (result != 0)
      {
        return result;
      }
      return CompareStrategyLessonRest(this, obj, null);
    }

    /// <summary>
    /// Throws InvalidCastException for another type, and a null argument sorts before this lesson.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((global::Cyvivex.Types.StrategyLesson)obj);

    /// <summary>
    /// Same strategy-then-category order as the typed overload; comp is only forwarded to the
    /// tie-breaking helper.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      // The cast throws for a non-StrategyLesson argument.
      global::Cyvivex.Types.StrategyLesson other = (global::Cyvivex.Types.StrategyLesson)obj;
      if (this == null)
      {
        return other == null ? 0 : -1;
      }
      if (other == null)
      {
        return 1;
      }
      int result = string.CompareOrdinal(_strategy, other._strategy);
      if (result != 0)
      {
        return result;
      }
      result = string.CompareOrdinal(_category, other._category);
      if (result != 0)
      {
        return result;
      }
      return CompareStrategyLessonRestWithComparer(comp, this, other, null);
    }

    /// <summary>
    /// Uses the same fold as ExperienceEntry, running from lastUpdated back to strategy, so the
    /// strategy's hash is mixed in last.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this == null)
      {
        return 0;
      }
      int num = 0;
      num = -1640531527 + (((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _lastUpdated)))) + ((num << 6) + (num >> 2));
      num = -1640531527 + (((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _successRate)))) + ((num << 6) + (num >> 2));
      // The int counts are added directly as their own hash, so with everything else equal,
      // lessons whose counts differ by one get nearby inputs to the final mixing.
      num = -1640531527 + (_failures + ((num << 6) + (num >> 2)));
      num = -1640531527 + (_successes + ((num << 6) + (num >> 2)));
      num = -1640531527 + ((_category == null) ? 0 : _category.GetHashCode()) + ((num << 6) + (num >> 2));
      return -1640531527 + ((_strategy == null) ? 0 : _strategy.GetHashCode()) + ((num << 6) + (num >> 2));
    }

    public sealed override int GetHashCode() => this.GetHashCode((global::System.Collections.IEqualityComparer)global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Plain == on the rate makes two NaN rates unequal under this comparer overload.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.StrategyLesson obj, global::System.Collections.IEqualityComparer comp) => this == null ? (object)obj == null : (object)obj != null && (object.Equals(_strategy, obj._strategy) && (object.Equals(_category, obj._category) && (_successes == obj._successes && (_failures == obj._failures && _successRate == obj._successRate && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _lastUpdated, obj._lastUpdated)))));

    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      if (obj is global::Cyvivex.Types.StrategyLesson)
      {
        return this.Equals((global::Cyvivex.Types.StrategyLesson)obj, comp);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Two NaN rates count as equal here, matching the hash, which treats identical NaN inputs
    /// alike.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.StrategyLesson obj) => this == null ? (object)obj == null : (object)obj != null && (object.Equals(_strategy, obj._strategy) && (object.Equals(_category, obj._category) && (_successes == obj._successes && (_failures == obj._failures && (_successRate == obj._successRate || (float.IsNaN(_successRate) && float.IsNaN(obj._successRate))) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_lastUpdated, obj._lastUpdated)))));

    /// <summary>
    /// Non-StrategyLesson arguments, null included, give false.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      if (obj is global::Cyvivex.Types.StrategyLesson)
      {
        return this.Equals((global::Cyvivex.Types.StrategyLesson)obj);
      }
      else
      {
        return false;
      }
    }
  }
}
