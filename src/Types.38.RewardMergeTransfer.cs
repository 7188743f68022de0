/*
 * Holds the data types used by reward scoring, DPO fine-tuning data, model merging and weight
 * transfer. These are plain records for settings and results, plus tagged unions laid out with
 * FSharp.Core's CompilationMapping attributes. In each union an integer tag names the case. Cases
 * without data are single shared instances. Cases with data are either subclasses built by New*
 * factories or, for ExecutionTarget, a struct field kept beside the tag. Where a union defines
 * hashing, the tag is part of it. Where it defines ordering, tags decide first, so the numeric
 * order of each Tags class is also the sort order. The RewardStats helper comparers test floats
 * directly and pass only NaN cases on to the supplied IComparer.
 */
namespace Cyvivex;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class Types
{
    // =========================================================================
    // Reward functions (RL)
    // =========================================================================

    /// <summary>
    /// Language of a code completion, chosen by detectLanguage and run by executeInSandbox.
    /// Field-less union: each case is one shared instance, identified by its tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class CodeLanguage : IEquatable<CodeLanguage>, IStructuralEquatable, IComparable<CodeLanguage>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Tag numbers follow case order. CompareTo sorts by them, so renumbering changes the
        /// order. ToString treats every tag other than 0 to 3 as Rust.
        /// </summary>
        public static class Tags
        {
            public const int FSharp = 0;
            public const int CSharp = 1;
            public const int JavaScript = 2;
            public const int Python = 3;
            public const int Rust = 4;
        }

        /// <summary>
        /// The tag is the only state. Equality, hashing and ordering all read this field and
        /// nothing else.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// Outside the assembly, instances come only from the five shared statics below. Equality
        /// goes by tag, not by reference, so any second instance built inside the assembly with the
        /// same tag still counts as equal.
        /// </summary>
        internal CodeLanguage(int tag) { _tag = tag; }

        /// <summary>
        /// One instance per case, created once when the type is initialised. The static properties
        /// below return these same objects on every access.
        /// </summary>
        internal static readonly CodeLanguage _unique_FSharp = new CodeLanguage(Tags.FSharp);
        internal static readonly CodeLanguage _unique_CSharp = new CodeLanguage(Tags.CSharp);
        internal static readonly CodeLanguage _unique_JavaScript = new CodeLanguage(Tags.JavaScript);
        internal static readonly CodeLanguage _unique_Python = new CodeLanguage(Tags.Python);
        internal static readonly CodeLanguage _unique_Rust = new CodeLanguage(Tags.Rust);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static CodeLanguage FSharp => _unique_FSharp;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static CodeLanguage CSharp => _unique_CSharp;
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static CodeLanguage JavaScript => _unique_JavaScript;
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static CodeLanguage Python => _unique_Python;
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static CodeLanguage Rust => _unique_Rust;

        public bool IsFSharp => _tag == Tags.FSharp;
        public bool IsCSharp => _tag == Tags.CSharp;
        public bool IsJavaScript => _tag == Tags.JavaScript;
        public bool IsPython => _tag == Tags.Python;
        public bool IsRust => _tag == Tags.Rust;

        /// <summary>
        /// The default branch catches Rust and also any tag outside the table, so an unexpected tag
        /// prints as "Rust".
        /// </summary>
        public override string ToString() => _tag switch
        {
            Tags.FSharp => "FSharp",
            Tags.CSharp => "CSharp",
            Tags.JavaScript => "JavaScript",
            Tags.Python => "Python",
            _ => "Rust"
        };

        /// <summary>
        /// A null argument gives 1, so non-null values sort after null. Otherwise tags decide:
        /// Python (3) against CSharp (1) gives 3.CompareTo(1) = 1.
        /// </summary>
        public int CompareTo(CodeLanguage obj) => obj == null ? 1 : _tag.CompareTo(obj._tag);
        /// <summary>
        /// The cast throws InvalidCastException for a non-CodeLanguage argument. A null argument
        /// casts to null and gives 1 through the overload above.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((CodeLanguage)obj);
        /// <summary>
        /// The comparer is ignored, because a tag is a plain int with no NaN-like cases to
        /// delegate.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => CompareTo((CodeLanguage)obj);
        /// <summary>
        /// The hash is the tag itself, e.g. CSharp hashes to 1. This matches Equals, which also
        /// compares only tags.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => _tag;
        public override int GetHashCode() => _tag;
        /// <summary>
        /// Returns false for null. Two instances are equal exactly when their tags match.
        /// </summary>
        public bool Equals(CodeLanguage obj) => obj != null && _tag == obj._tag;
        public bool Equals(object obj, IEqualityComparer comp) => obj is CodeLanguage other && Equals(other);
        public override bool Equals(object obj) => obj is CodeLanguage other && Equals(other);
    }

    /// <summary>
    /// Where a code completion is checked: run in a sandbox for its language (case 0, the only
    /// case with data), or checked symbolically as a regex, a boolean or an arithmetic expression.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial struct ExecutionTarget
    {
        /// <summary>
        /// Only SandboxLanguage (0) carries data. The other three tags are complete on their own.
        /// </summary>
        public static class Tags
        {
            public const int SandboxLanguage = 0;
            public const int SymbolicRegex = 1;
            public const int SymbolicBoolean = 2;
            public const int SymbolicArithmetic = 3;
        }

        /// <summary>
        /// Set only by NewSandboxLanguage. The symbolic cases leave it null, and Item returns that
        /// null for them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CodeLanguage item;

        /// <summary>
        /// Being a struct, default(ExecutionTarget) has tag 0 and a null item. It therefore reads
        /// as SandboxLanguage with no language, and IsSandboxLanguage is true for it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int _tag;

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public CodeLanguage Item => item;

        /// <summary>
        /// The language is stored as given, with no null check. A null here flows into ToString,
        /// hashing and CompareTo, which each handle it explicitly.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ExecutionTarget NewSandboxLanguage(CodeLanguage item) => new ExecutionTarget { _tag = Tags.SandboxLanguage, item = item };

        /// <summary>
        /// Each access builds a fresh struct value with only the tag set. Equality of these values
        /// therefore cannot rest on reference identity.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ExecutionTarget SymbolicRegex => new ExecutionTarget { _tag = Tags.SymbolicRegex };

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static ExecutionTarget SymbolicBoolean => new ExecutionTarget { _tag = Tags.SymbolicBoolean };

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static ExecutionTarget SymbolicArithmetic => new ExecutionTarget { _tag = Tags.SymbolicArithmetic };

        public bool IsSandboxLanguage => _tag == Tags.SandboxLanguage;
        public bool IsSymbolicRegex => _tag == Tags.SymbolicRegex;
        public bool IsSymbolicBoolean => _tag == Tags.SymbolicBoolean;
        public bool IsSymbolicArithmetic => _tag == Tags.SymbolicArithmetic;

        /// <summary>
        /// String concatenation turns a null item into an empty string, giving "SandboxLanguage "
        /// with a trailing space. A non-null item adds its case name, e.g. "SandboxLanguage Rust".
        /// </summary>
        public override string ToString() => _tag switch
        {
            Tags.SandboxLanguage => "SandboxLanguage " + item,
            Tags.SymbolicRegex => "SymbolicRegex",
            Tags.SymbolicBoolean => "SymbolicBoolean",
            _ => "SymbolicArithmetic"
        };

        /// <summary>
        /// Ignores the comparer and defers to the one-argument Equals overload.
        /// </summary>
        public bool Equals(ExecutionTarget obj, IEqualityComparer comp) => Equals(obj);

        /// <summary>
        /// Symbolic cases hash to their tag (1, 2 or 3). For SandboxLanguage the tag is 0, so both
        /// shifts add nothing and the result is -1640531527 plus the language hash. With CSharp
        /// (hash 1) that gives -1640531526, and with a null item it gives -1640531527. None of
        /// these collide with 1 to 3.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) =>
            _tag == Tags.SandboxLanguage ? -1640531527 + ((item?.GetHashCode(comp) ?? 0) + ((_tag << 6) + (_tag >> 2))) : _tag;

        /// <summary>
        /// Routes through the comparer overload, whose language hash ignores the comparer anyway.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int CompareTo(ExecutionTarget obj)
        {
            // Different cases order by tag alone. For example, SymbolicRegex (1) is before
            // SymbolicArithmetic (3), whatever the items hold.
            if (_tag != obj._tag)
                return _tag < obj._tag ? -1 : 1;
            // Within SandboxLanguage, a null item sorts before a non-null one, and two nulls are
            // equal. A non-null item against a null one reaches CodeLanguage.CompareTo(null),
            // which returns 1. Two symbolic values with the same tag always compare as 0.
            return _tag == Tags.SandboxLanguage ? (item == null ? (obj.item == null ? 0 : -1) : item.CompareTo(obj.item)) : 0;
        }

        /// <summary>
        /// Unboxing a null object to this struct throws NullReferenceException, and any other type
        /// throws InvalidCastException. There is no null-sorts-first rule here, unlike the
        /// class-based unions.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((ExecutionTarget)obj);

        /// <summary>
        /// The comparer is not used. Ordering is fully decided by tags and CodeLanguage tags.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => CompareTo((ExecutionTarget)obj);
    }

    /// <summary>One named reward function and its weight in a composite reward.</summary>
    [Serializable]
    public sealed record WeightedReward(
        string Name,
        float Weight,
        FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, float>>> Function);

    /// <summary>Summary statistics of one reward over a batch of completions.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RewardStats : IEquatable<RewardStats>, IStructuralEquatable, IComparable<RewardStats>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Fields are internal so that the static compare helpers further down can read them
        /// directly without going through the properties.
        /// </summary>
        internal string _name;
        internal int _count;
        internal float _mean;
        internal float _stdDev;
        internal float _min;
        internal float _max;

        /// <summary>
        /// Values are stored as given. Nothing checks count against zero or that min ≤ mean ≤ max,
        /// so a caller computing statistics over an empty batch decides what lands here.
        /// </summary>
        public RewardStats(string name, int count, float mean, float stdDev, float min, float max)
        {
            _name = name;
            _count = count;
            _mean = mean;
            _stdDev = stdDev;
            _min = min;
            _max = max;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name => _name;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int Count => _count;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public float Mean => _mean;
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public float StdDev => _stdDev;
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public float Min => _min;
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public float Max => _max;

        /// <summary>
        /// Formats with the F# "%+A" structured printer. The output lists every field by name, not
        /// a hand-written summary.
        /// </summary>
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RewardStats, string>, Unit, string, string, RewardStats>("%+A")).Invoke(this);

        /// <summary>
        /// A null argument gives 1. Otherwise the work goes to CompareRewardStats with the generic
        /// comparer's behaviour, which hands the remaining fields to CompareRewardStatsRest.
        /// </summary>
        public int CompareTo(RewardStats obj) => obj == null ? 1 : CompareRewardStats(this, obj, null);
        public int CompareTo(object obj) => CompareTo((RewardStats)obj);
        /// <summary>
        /// Uses the caller's comparer variant, so NaN fields are ordered by that comparer. A
        /// non-RewardStats argument throws InvalidCastException at the cast.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) => obj == null ? 1 : CompareRewardStatsWith(comp, this, (RewardStats)obj, null);

        /// <summary>
        /// Folds the fields in reverse order: max first, then min, stdDev, mean and count, with
        /// name last. Each step computes num = -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num
        /// &gt;&gt; 2)). Starting from 0, the first step is just -1640531527 + _max.GetHashCode().
        /// A null name adds 0, and the comparer argument is not consulted.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (_max.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_min.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_stdDev.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_mean.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_count + ((num << 6) + (num >> 2)));
            return -1640531527 + ((_name?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        /// <summary>
        /// Same value as the comparer overload, since that overload never uses its comparer.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Compares floats with float.Equals, under which NaN equals NaN. Two stats whose mean is
        /// NaN are therefore equal here. The name uses ordinal string equality, and null equals
        /// null.
        /// </summary>
        public bool Equals(RewardStats obj) =>
            obj != null && string.Equals(_name, obj._name) && _count == obj._count
            && _mean.Equals(obj._mean) && _stdDev.Equals(obj._stdDev) && _min.Equals(obj._min) && _max.Equals(obj._max);

        /// <summary>
        /// Compares floats with ==, under which NaN never equals NaN. Two stats with a NaN field
        /// are equal through the overload above but not through this one. The comparer is ignored.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is RewardStats other && string.Equals(_name, other._name) && _count == other._count
            && _mean == other._mean && _stdDev == other._stdDev && _min == other._min && _max == other._max;

        /// <summary>
        /// Reaches the float.Equals variant, so NaN fields match under object equality and hashing
        /// stays consistent with it.
        /// </summary>
        public override bool Equals(object obj) => obj is RewardStats other && Equals(other);
    }

    /// <summary>
    /// Ordinary floats settle on one of the first three tests, e.g. (1.5, 2.0) gives -1. Control
    /// falls through only when x or y is NaN, and only then is the supplied comparer asked to order
    /// the pair.
    /// </summary>
    private static int compareFloat(IComparer comp, float x, float y)
    {
        if (x < y) return -1;
        if (x > y) return 1;
        if (x == y) return 0;
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
    }

    /// <summary>
    /// Orders RewardStats on the fields CompareRewardStats leaves: _stdDev, _min, then _max.
    /// </summary>
    internal static int CompareRewardStatsRest(RewardStats @this, RewardStats obj, Unit unitVar) =>
        CompareRewardStatsRestWith(LanguagePrimitives.GenericComparer, @this, obj, unitVar);

    /// <summary>
    /// Same as CompareRewardStatsRest, with the caller's comparer for NaN.
    /// </summary>
    internal static int CompareRewardStatsRestWith(IComparer comp, RewardStats @this, RewardStats objTemp, Unit unitVar)
    {
        // The first nonzero result wins. For example, with both stdDevs 0.2, a min of 0.1 against
        // 0.3 returns -1, and max is never examined.
        int num = compareFloat(comp, @this._stdDev, objTemp._stdDev);
        if (num != 0) return num;
        num = compareFloat(comp, @this._min, objTemp._min);
        if (num != 0) return num;
        // Reached only when stdDev and min both tie, so max breaks the final tie or the records
        // compare as 0 on these fields.
        return compareFloat(comp, @this._max, objTemp._max);
    }

    // =========================================================================
    // Fine-tuning data
    // =========================================================================

    /// <summary>A tokenized DPO pair: shared prompt ids, then chosen and rejected response ids.</summary>
    [Serializable]
    public sealed record TokenizedDpoExample(
        int[] PromptIds,
        int[] ChosenIds,
        int[] RejectedIds,
        int PromptLength,
        int ChosenLength,
        int RejectedLength);

    // =========================================================================
    // Model merging
    // =========================================================================

    /// <summary>How donor weights are combined with the base.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class MergeMethod : IEquatable<MergeMethod>
    {
        /// <summary>
        /// Only Ties, DareTies and Dare carry parameters. The other four cases are shared fieldless
        /// instances.
        /// </summary>
        public static class Tags
        {
            public const int TaskArithmetic = 0;
            public const int Ties = 1;
            public const int DareTies = 2;
            public const int Dare = 3;
            public const int Karcher = 4;
            public const int ModelSoups = 5;
            public const int ModelStock = 6;
        }

        /// <summary>
        /// Set once by the constructor. Pattern matching in ToString, Equals and GetHashCode tests
        /// the subclass type, and the tag is compared separately.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// The class is abstract and the constructor internal, so every value is either a
        /// _Fieldless instance or one of the three payload subclasses below.
        /// </summary>
        internal MergeMethod(int tag) { _tag = tag; }

        public int Tag => _tag;

        /// <summary>
        /// Stands for all four parameterless cases. The tag is its only distinguishing state.
        /// </summary>
        internal sealed class _Fieldless : MergeMethod
        {
            internal _Fieldless(int tag) : base(tag) { }
        }

        /// <summary>
        /// Exactly one object exists per parameterless case. The static properties return it, so
        /// reference equality also holds for these four cases.
        /// </summary>
        internal static readonly MergeMethod _unique_TaskArithmetic = new _Fieldless(Tags.TaskArithmetic);
        internal static readonly MergeMethod _unique_Karcher = new _Fieldless(Tags.Karcher);
        internal static readonly MergeMethod _unique_ModelSoups = new _Fieldless(Tags.ModelSoups);
        internal static readonly MergeMethod _unique_ModelStock = new _Fieldless(Tags.ModelStock);

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static MergeMethod TaskArithmetic => _unique_TaskArithmetic;

        /// <summary>
        /// Builds a new object on each call. The ratio is stored without a range check.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static MergeMethod NewTies(float trimRatio) => new Ties(trimRatio);

        /// <summary>
        /// Drop rate comes first and trim ratio second, matching the field order used by ToString,
        /// Equals and GetHashCode.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static MergeMethod NewDareTies(float dropRate, float trimRatio) => new DareTies(dropRate, trimRatio);

        /// <summary>
        /// Builds a new object on each call. The drop rate is stored without a range check.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static MergeMethod NewDare(float dropRate) => new Dare(dropRate);

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static MergeMethod Karcher => _unique_Karcher;

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static MergeMethod ModelSoups => _unique_ModelSoups;

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static MergeMethod ModelStock => _unique_ModelStock;

        public bool IsTaskArithmetic => _tag == Tags.TaskArithmetic;
        public bool IsTies => _tag == Tags.Ties;
        public bool IsDareTies => _tag == Tags.DareTies;
        public bool IsDare => _tag == Tags.Dare;
        public bool IsKarcher => _tag == Tags.Karcher;
        public bool IsModelSoups => _tag == Tags.ModelSoups;
        public bool IsModelStock => _tag == Tags.ModelStock;

        /// <summary>
        /// Payload case for TIES merging. It holds only the trim ratio.
        /// </summary>
        public sealed class Ties : MergeMethod
        {
            internal readonly float trimRatio;
            internal Ties(float trimRatio) : base(Tags.Ties) { this.trimRatio = trimRatio; }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public float TrimRatio => trimRatio;
        }

        /// <summary>
        /// Carries both DARE's drop rate and TIES's trim ratio, and compares on both.
        /// </summary>
        public sealed class DareTies : MergeMethod
        {
            internal readonly float dropRate;
            internal readonly float trimRatio;
            internal DareTies(float dropRate, float trimRatio) : base(Tags.DareTies) { this.dropRate = dropRate; this.trimRatio = trimRatio; }
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public float DropRate => dropRate;
            [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
            public float TrimRatio => trimRatio;
        }

        /// <summary>
        /// Payload case for DARE merging. It holds only the drop rate.
        /// </summary>
        public sealed class Dare : MergeMethod
        {
            internal readonly float dropRate;
            internal Dare(float dropRate) : base(Tags.Dare) { this.dropRate = dropRate; }
            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public float DropRate => dropRate;
        }

        /// <summary>
        /// Payload subclasses are matched first. Every other instance falls to the tag switch,
        /// where any unlisted tag prints as "ModelStock". Interpolation formats floats with the
        /// current culture, so Ties 0.5 may print as "Ties 0,5".
        /// </summary>
        public override string ToString() => this switch
        {
            Ties t => $"Ties {t.trimRatio}",
            DareTies d => $"DareTies ({d.dropRate}, {d.trimRatio})",
            Dare d => $"Dare {d.dropRate}",
            _ => _tag switch
            {
                Tags.TaskArithmetic => "TaskArithmetic",
                Tags.Karcher => "Karcher",
                Tags.ModelSoups => "ModelSoups",
                _ => "ModelStock"
            }
        };

        /// <summary>
        /// Tags must match first, then payloads are compared field by field with float.Equals.
        /// NewTies(0.5f) therefore equals another NewTies(0.5f) even though they are separate
        /// objects. Fieldless cases with equal tags are always equal.
        /// </summary>
        public bool Equals(MergeMethod obj) =>
            obj != null && _tag == obj._tag && (this, obj) switch
            {
                (Ties a, Ties b) => a.trimRatio.Equals(b.trimRatio),
                (DareTies a, DareTies b) => a.dropRate.Equals(b.dropRate) && a.trimRatio.Equals(b.trimRatio),
                (Dare a, Dare b) => a.dropRate.Equals(b.dropRate),
                _ => true
            };

        public override bool Equals(object obj) => obj is MergeMethod other && Equals(other);

        /// <summary>
        /// Payload cases hash through HashCode.Combine, which is seeded per process, so their
        /// hashes change between runs. Fieldless cases hash to their tag.
        /// </summary>
        public override int GetHashCode() => this switch
        {
            Ties t => HashCode.Combine(_tag, t.trimRatio),
            DareTies d => HashCode.Combine(_tag, d.dropRate, d.trimRatio),
            Dare d => HashCode.Combine(_tag, d.dropRate),
            _ => _tag
        };
    }

    /// <summary>A checkpoint taking part in a merge: display name and path.</summary>
    [Serializable]
    public sealed record MergeModelRef(string Name, string Path)
    {
        /// <summary>
        /// Lowercase aliases return the same values as the public record properties. Internal code
        /// may use either.
        /// </summary>
        internal string name => Name;
        internal string path => Path;
    }

    /// <summary>One donor of a merge: its checkpoint, weight, layer filter and optional baseline
    /// (the checkpoint it was fine-tuned from, needed to compute its delta).</summary>
    [Serializable]
    public sealed record MergeDonor(MergeModelRef Model, float Weight, LayerFilter Filter, FSharpOption<MergeModelRef> Baseline)
    {
        /// <summary>
        /// Aliases over the positional properties. Baseline is an F# option, so an absent baseline
        /// means no delta checkpoint was given.
        /// </summary>
        internal MergeModelRef model => Model;
        internal float weight => Weight;
        internal LayerFilter filter => Filter;
        internal FSharpOption<MergeModelRef> baseline => Baseline;
    }

    /// <summary>Elastic weight consolidation settings: Fisher matrix file, strength and the
    /// normalized-Fisher saturation threshold.</summary>
    [Serializable]
    public sealed record MergeEwcConfig(string FisherPath, float Lambda, float FisherThreshold)
    {
        /// <summary>
        /// Aliases over the positional properties. Their values are stored as read, without range
        /// checks.
        /// </summary>
        internal string fisherPath => FisherPath;
        internal float lambda => Lambda;
        internal float fisherThreshold => FisherThreshold;
    }

    /// <summary>merge.json: base checkpoint, donors, method, optional EWC and output path.</summary>
    [Serializable]
    public sealed record MergeConfig(MergeModelRef Base, FSharpList<MergeDonor> Donors, MergeMethod Method, FSharpOption<MergeEwcConfig> Ewc, string OutputPath)
    {
        /// <summary>
        /// Aliases cover base, donors, method and output path. Ewc is reached only through its
        /// public property.
        /// </summary>
        internal MergeModelRef baseModel => Base;
        internal FSharpList<MergeDonor> donors => Donors;
        internal MergeMethod method => Method;
        internal string outputPath => OutputPath;
    }

    /// <summary>Settings of a single-donor merge: delta cleaning method and delta scale.</summary>
    [Serializable]
    public sealed record MergePipelineConfig(MergeMethod Method, float Alpha)
    {
        /// <summary>
        /// Aliases over Method and Alpha, the delta-cleaning method and the scale factor.
        /// </summary>
        internal MergeMethod method => Method;
        internal float alpha => Alpha;
    }
}

public static partial class WeightTransfer
{
    // =========================================================================
    // Transfer configuration and results
    // =========================================================================

    /// <summary>Settings of one weight transfer: donor path, key mapping, layer filter, and an
    /// optional layer mapping strategy (null = keep donor layer indices).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class WeightTransferConfig
    {
        /// <summary>
        /// Fields are assigned only by the constructor, and none are validated here.
        /// </summary>
        internal string _donorPath;
        internal DonorKeyMapping _mapping;
        internal Types.LayerFilter _filter;
        /// <summary>
        /// The F# option's None is represented as null at runtime, which is how the no-remapping
        /// case appears to C# callers.
        /// </summary>
        internal FSharpOption<LayerMappingStrategy> _layerMapping;

        /// <summary>
        /// Stores all four arguments as given. The donor path is not checked for existence here.
        /// </summary>
        public WeightTransferConfig(string donorPath, DonorKeyMapping mapping, Types.LayerFilter filter, FSharpOption<LayerMappingStrategy> layerMapping)
        {
            _donorPath = donorPath;
            _mapping = mapping;
            _filter = filter;
            _layerMapping = layerMapping;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string DonorPath => _donorPath;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DonorKeyMapping Mapping => _mapping;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public Types.LayerFilter Filter => _filter;
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<LayerMappingStrategy> LayerMapping => _layerMapping;
    }

    /// <summary>Counts of one transfer, and the shape mismatches it met.</summary>
    [Serializable]
    public sealed record TransferStatistics(int transferred, int skipped, FSharpList<Types.CyvivexError> shapeMismatches);

    /// <summary>model.safetensors.index.json: metadata and the tensor-name → shard-file map.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ShardedIndex
    {
        /// <summary>
        /// Both maps are immutable F# maps, so holding them does not expose the index to later
        /// changes.
        /// </summary>
        internal FSharpMap<string, string> _metadata;
        internal FSharpMap<string, string> _weightMap;

        /// <summary>
        /// Stores both maps as given. Nothing checks that weight-map values refer to shard files
        /// that exist.
        /// </summary>
        public ShardedIndex(FSharpMap<string, string> metadata, FSharpMap<string, string> weightMap)
        {
            _metadata = metadata;
            _weightMap = weightMap;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpMap<string, string> Metadata => _metadata;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpMap<string, string> WeightMap => _weightMap;
    }

    /// <summary>WECHSEL embedding initialization: source and target FastText vectors, the number
    /// of nearest source words per target token, the softmax temperature, and the alignment.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class WechselConfig
    {
        internal string _sourceFastTextPath;
        internal string _targetFastTextPath;
        /// <summary>
        /// How many nearest source words are averaged per target token. It is stored without a
        /// check that it is positive.
        /// </summary>
        internal int _topK;
        internal float _temperature;
        internal AlignmentMethod _alignment;

        /// <summary>
        /// All five settings are stored as given. TopK and temperature are not range-checked at
        /// this point.
        /// </summary>
        public WechselConfig(string sourceFastTextPath, string targetFastTextPath, int topK, float temperature, AlignmentMethod alignment)
        {
            _sourceFastTextPath = sourceFastTextPath;
            _targetFastTextPath = targetFastTextPath;
            _topK = topK;
            _temperature = temperature;
            _alignment = alignment;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string SourceFastTextPath => _sourceFastTextPath;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string TargetFastTextPath => _targetFastTextPath;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int TopK => _topK;
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public float Temperature => _temperature;
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public AlignmentMethod Alignment => _alignment;
    }

    /// <summary>Knowledge distillation: teacher weights, temperature, loss weight, mode, the key
    /// mapping of the teacher's weights and the teacher's model config.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DistillationConfig
    {
        /// <summary>
        /// Fields are written once by the constructor and exposed read-only through the properties
        /// below.
        /// </summary>
        internal string _teacherPath;
        internal float _temperature;
        internal float _alpha;
        internal DistillationMode _mode;
        internal DonorKeyMapping _mapping;
        internal Types.ModelConfig _teacherConfig;

        /// <summary>
        /// Stores the six settings unchanged. Temperature and alpha are not range-checked here.
        /// </summary>
        public DistillationConfig(string teacherPath, float temperature, float alpha, DistillationMode mode, DonorKeyMapping mapping, Types.ModelConfig teacherConfig)
        {
            _teacherPath = teacherPath;
            _temperature = temperature;
            _alpha = alpha;
            _mode = mode;
            _mapping = mapping;
            _teacherConfig = teacherConfig;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string TeacherPath => _teacherPath;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public float Temperature => _temperature;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public float Alpha => _alpha;
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public DistillationMode Mode => _mode;
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public DonorKeyMapping Mapping => _mapping;
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public Types.ModelConfig TeacherConfig => _teacherConfig;
    }

    /// <summary>Which routed experts of a DeepSeek V3 MoE donor fill the Cyvivex expert slots.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MoETransferConfig : IEquatable<MoETransferConfig>, IStructuralEquatable, IComparable<MoETransferConfig>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Donor expert count and the chosen donor expert indices. Equality, hashing and ordering
        /// all cover both fields.
        /// </summary>
        internal int _numDonorExperts;
        internal int[] _selectedExperts;

        public MoETransferConfig(int numDonorExperts, int[] selectedExperts)
        {
            _numDonorExperts = numDonorExperts;
            // Keeps the caller's array reference rather than a copy. Later writes to that array
            // change this object's equality, hash and sort position.
            _selectedExperts = selectedExperts;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int NumDonorExperts => _numDonorExperts;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int[] SelectedExperts => _selectedExperts;

        /// <summary>
        /// Uses the F# "%+A" structured printer, which lists both fields and the array contents.
        /// </summary>
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MoETransferConfig, string>, Unit, string, string, MoETransferConfig>("%+A")).Invoke(this);

        /// <summary>
        /// Delegates to the comparer overload with the generic comparer.
        /// </summary>
        public int CompareTo(MoETransferConfig obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);
        public int CompareTo(object obj) => CompareTo((MoETransferConfig)obj);
        /// <summary>
        /// A null argument gives 1. Expert counts are compared first, so (8, [1,2]) sorts before
        /// (16, [0]) on the count alone. Only equal counts fall through to a structural comparison
        /// of the index arrays.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (MoETransferConfig)obj;
            if (other == null) return 1;
            int num = _numDonorExperts.CompareTo(other._numDonorExperts);
            if (num != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _selectedExperts, other._selectedExperts);
        }

        /// <summary>
        /// Hashes the array by content first, then folds in the expert count with the same
        /// shift-and-add step used elsewhere in this file. Equal contents in separate arrays
        /// therefore hash alike.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _selectedExperts) + ((num << 6) + (num >> 2)));
            return -1640531527 + (_numDonorExperts + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Arrays are compared element by element, so two configs built from different arrays with
        /// the same indices are equal.
        /// </summary>
        public bool Equals(MoETransferConfig obj, IEqualityComparer comp) =>
            obj != null && _numDonorExperts == obj._numDonorExperts
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _selectedExperts, obj._selectedExperts);

        public bool Equals(object obj, IEqualityComparer comp) => obj is MoETransferConfig other && Equals(other, comp);

        /// <summary>
        /// Also compares the arrays by contents, but with F#'s equivalence-relation equality
        /// instead of a supplied comparer. For int arrays both overloads agree.
        /// </summary>
        public bool Equals(MoETransferConfig obj) =>
            obj != null && _numDonorExperts == obj._numDonorExperts
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_selectedExperts, obj._selectedExperts);

        public override bool Equals(object obj) => obj is MoETransferConfig other && Equals(other);
    }

    // =========================================================================
    // Unions
    // =========================================================================

    /// <summary>Donor naming scheme. Tags: Phi3 0, LLaMA3 1, Gemma3 2, DeepSeekV3Dense 3,
    /// DeepSeekV3MoEMapping 4 (carries a MoETransferConfig), CustomMapping 5 (carries a map).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial class DonorKeyMapping
    {
        /// <summary>
        /// Tags 4 and 5 carry payloads and are created per call. Tags 0 to 3 are shared instances.
        /// </summary>
        public static class Tags
        {
            public const int Phi3 = 0;
            public const int LLaMA3 = 1;
            public const int Gemma3 = 2;
            public const int DeepSeekV3Dense = 3;
            public const int DeepSeekV3MoEMapping = 4;
            public const int CustomMapping = 5;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// The class is not sealed, so the payload cases are subclasses that pass their own tag to
        /// this constructor.
        /// </summary>
        internal DonorKeyMapping(int _tag) { this._tag = _tag; }

        /// <summary>
        /// One shared object for each of the four payload-free cases.
        /// </summary>
        internal static readonly DonorKeyMapping _unique_Phi3Mapping = new DonorKeyMapping(Tags.Phi3);
        internal static readonly DonorKeyMapping _unique_LLaMA3Mapping = new DonorKeyMapping(Tags.LLaMA3);
        internal static readonly DonorKeyMapping _unique_Gemma3Mapping = new DonorKeyMapping(Tags.Gemma3);
        internal static readonly DonorKeyMapping _unique_DeepSeekV3DenseMapping = new DonorKeyMapping(Tags.DeepSeekV3Dense);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static DonorKeyMapping Phi3Mapping => _unique_Phi3Mapping;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static DonorKeyMapping LLaMA3Mapping => _unique_LLaMA3Mapping;
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static DonorKeyMapping Gemma3Mapping => _unique_Gemma3Mapping;
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static DonorKeyMapping DeepSeekV3DenseMapping => _unique_DeepSeekV3DenseMapping;
        /// <summary>
        /// Each call makes a new DeepSeekV3MoEMapping around the given config. The config is not
        /// checked here.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static DonorKeyMapping NewDeepSeekV3MoEMapping(MoETransferConfig item) => new DeepSeekV3MoEMapping(item);
        /// <summary>
        /// Each call makes a new CustomMapping around the given F# map. Its keys and values are not
        /// checked here.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static DonorKeyMapping NewCustomMapping(FSharpMap<string, string> map) => new CustomMapping(map);

        public bool IsPhi3Mapping => _tag == Tags.Phi3;
        public bool IsLLaMA3Mapping => _tag == Tags.LLaMA3;
        public bool IsGemma3Mapping => _tag == Tags.Gemma3;
        public bool IsDeepSeekV3DenseMapping => _tag == Tags.DeepSeekV3Dense;
        public bool IsDeepSeekV3MoEMapping => _tag == Tags.DeepSeekV3MoEMapping;
        public bool IsCustomMapping => _tag == Tags.CustomMapping;

        /// <summary>
        /// The payload cases cast `this` to their subclass to reach the stored config or map. Each
        /// is printed with its own ToString.
        /// </summary>
        public override string ToString() => _tag switch
        {
            Tags.Phi3 => "Phi3Mapping",
            Tags.LLaMA3 => "LLaMA3Mapping",
            Tags.Gemma3 => "Gemma3Mapping",
            Tags.DeepSeekV3Dense => "DeepSeekV3DenseMapping",
            Tags.DeepSeekV3MoEMapping => "DeepSeekV3MoEMapping " + ((DeepSeekV3MoEMapping)this).item,
            _ => "CustomMapping " + ((CustomMapping)this)._map
        };

        /// <summary>Cases order by tag; within a case only the payload cases compare further.</summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // A null argument gives 1. The cast throws InvalidCastException for other types.
            var other = (DonorKeyMapping)obj;
            if (other == null) return 1;
            // Returns the raw tag difference rather than -1 or 1. Gemma3 (2) against Phi3 (0)
            // gives 2, so callers should test only the sign.
            if (_tag != other._tag) return _tag - other._tag;
            // For MoE mappings the configs compare by expert count and then indices. Custom maps
            // compare structurally with the given comparer. The four payload-free cases with equal
            // tags give 0.
            return _tag switch
            {
                Tags.DeepSeekV3MoEMapping => ((DeepSeekV3MoEMapping)this).item.CompareTo(((DeepSeekV3MoEMapping)other).item, comp),
                Tags.CustomMapping => LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ((CustomMapping)this)._map, ((CustomMapping)other)._map),
                _ => 0
            };
        }

        /// <summary>
        /// Supplies the generic comparer, so NaN-free structural ordering applies to the payloads.
        /// </summary>
        public int CompareTo(DonorKeyMapping obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        /// <summary>
        /// A null argument reaches the overload above and gives 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((DonorKeyMapping)obj);
    }

    /// <summary>Learning-rate group of a parameter after transfer.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed partial class LRGroup
    {
        /// <summary>
        /// All three groups are parameterless and each exists as one shared instance.
        /// </summary>
        public static class Tags
        {
            public const int TransferredLR = 0;
            public const int AdditionalLR = 1;
            public const int VisualLR = 2;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Outside the assembly, the three statics below are the only instances.
        /// </summary>
        internal LRGroup(int _tag) { this._tag = _tag; }

        internal static readonly LRGroup _unique_TransferredLR = new LRGroup(Tags.TransferredLR);
        internal static readonly LRGroup _unique_AdditionalLR = new LRGroup(Tags.AdditionalLR);
        internal static readonly LRGroup _unique_VisualLR = new LRGroup(Tags.VisualLR);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static LRGroup TransferredLR => _unique_TransferredLR;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static LRGroup AdditionalLR => _unique_AdditionalLR;
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static LRGroup VisualLR => _unique_VisualLR;

        public bool IsTransferredLR => _tag == Tags.TransferredLR;
        public bool IsAdditionalLR => _tag == Tags.AdditionalLR;
        public bool IsVisualLR => _tag == Tags.VisualLR;

        public override string ToString() => _tag switch
        {
            Tags.TransferredLR => "TransferredLR",
            Tags.AdditionalLR => "AdditionalLR",
            _ => "VisualLR"
        };

        /// <summary>
        /// Ignores the comparer and defers to the one-argument Equals overload.
        /// </summary>
        public bool Equals(LRGroup obj, IEqualityComparer comp) => Equals(obj);

        /// <summary>
        /// The hash is the tag, e.g. VisualLR hashes to 2, whichever comparer is passed.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;
    }

    /// <summary>Distillation loss: token-level KL, sequence-level, or reverse KL.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class DistillationMode : IEquatable<DistillationMode>
    {
        public static class Tags
        {
            public const int TokenLevel = 0;
            public const int SequenceLevel = 1;
            public const int ReverseKLD = 2;
        }

        /// <summary>
        /// The tag is the only state, and equality and hashing below read nothing else.
        /// </summary>
        internal readonly int _tag;

        internal DistillationMode(int _tag) { this._tag = _tag; }

        internal static readonly DistillationMode _unique_TokenLevel = new DistillationMode(Tags.TokenLevel);
        internal static readonly DistillationMode _unique_SequenceLevel = new DistillationMode(Tags.SequenceLevel);
        internal static readonly DistillationMode _unique_ReverseKLD = new DistillationMode(Tags.ReverseKLD);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static DistillationMode TokenLevel => _unique_TokenLevel;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static DistillationMode SequenceLevel => _unique_SequenceLevel;
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static DistillationMode ReverseKLD => _unique_ReverseKLD;

        public bool IsTokenLevel => _tag == Tags.TokenLevel;
        public bool IsSequenceLevel => _tag == Tags.SequenceLevel;
        public bool IsReverseKLD => _tag == Tags.ReverseKLD;

        public override string ToString() => _tag switch
        {
            Tags.TokenLevel => "TokenLevel",
            Tags.SequenceLevel => "SequenceLevel",
            _ => "ReverseKLD"
        };

        /// <summary>
        /// Null gives false. Equal tags mean equal modes, whether or not the objects are the shared
        /// instances.
        /// </summary>
        public bool Equals(DistillationMode obj) => obj != null && _tag == obj._tag;
        public override bool Equals(object obj) => obj is DistillationMode other && Equals(other);
        /// <summary>
        /// Hashing by tag keeps the hash consistent with the tag-only Equals.
        /// </summary>
        public override int GetHashCode() => _tag;
    }

    /// <summary>How the source→target embedding alignment of WECHSEL is obtained.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class AlignmentMethod
    {
        /// <summary>
        /// Only ProcrustesUnsupervised has no data. The other two cases each carry a file path.
        /// </summary>
        public static class Tags
        {
            public const int ProcrustesUnsupervised = 0;
            public const int ProcrustesSupervised = 1;
            public const int PrecomputedMatrix = 2;
        }

        /// <summary>
        /// The constructor is internal, so every case is one of the three nested subclasses.
        /// </summary>
        internal AlignmentMethod() { }

        /// <summary>
        /// Unlike the other unions here, the tag is not a stored field. Each subclass returns a
        /// constant.
        /// </summary>
        public abstract int Tag { get; }

        internal sealed class _ProcrustesUnsupervised : AlignmentMethod
        {
            public override int Tag => Tags.ProcrustesUnsupervised;
        }

        /// <summary>
        /// Shared single instance returned by the ProcrustesUnsupervised property.
        /// </summary>
        internal static readonly AlignmentMethod _unique_ProcrustesUnsupervised = new _ProcrustesUnsupervised();

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static AlignmentMethod ProcrustesUnsupervised => _unique_ProcrustesUnsupervised;
        /// <summary>
        /// Builds a new case per call. The dictionary path is stored without checking that the file
        /// exists.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static AlignmentMethod NewProcrustesSupervised(string dictionaryPath) => new ProcrustesSupervised(dictionaryPath);
        /// <summary>
        /// Builds a new case per call. The matrix path is stored as given.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static AlignmentMethod NewPrecomputedMatrix(string matrixPath) => new PrecomputedMatrix(matrixPath);

        public bool IsProcrustesUnsupervised => Tag == Tags.ProcrustesUnsupervised;
        public bool IsProcrustesSupervised => Tag == Tags.ProcrustesSupervised;
        public bool IsPrecomputedMatrix => Tag == Tags.PrecomputedMatrix;

        /// <summary>Supervised Procrustes from a bilingual dictionary (TSV word pairs).</summary>
        public sealed class ProcrustesSupervised : AlignmentMethod
        {
            /// <summary>
            /// Path of the word-pair dictionary used to fit the supervised alignment.
            /// </summary>
            internal readonly string dictionaryPath;
            internal ProcrustesSupervised(string dictionaryPath) { this.dictionaryPath = dictionaryPath; }
            public override int Tag => Tags.ProcrustesSupervised;
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public string DictionaryPath => dictionaryPath;
        }

        /// <summary>An alignment matrix stored under "alignment_matrix" in a safetensors file.</summary>
        public sealed class PrecomputedMatrix : AlignmentMethod
        {
            /// <summary>
            /// Path of the safetensors file holding the alignment matrix.
            /// </summary>
            internal readonly string matrixPath;
            internal PrecomputedMatrix(string matrixPath) { this.matrixPath = matrixPath; }
            public override int Tag => Tags.PrecomputedMatrix;
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public string MatrixPath => matrixPath;
        }

        /// <summary>
        /// A null path concatenates as empty, giving "ProcrustesSupervised " or "PrecomputedMatrix
        /// " with a trailing space. Any other instance prints as "ProcrustesUnsupervised".
        /// </summary>
        public override string ToString() => this switch
        {
            ProcrustesSupervised s => "ProcrustesSupervised " + s.dictionaryPath,
            PrecomputedMatrix p => "PrecomputedMatrix " + p.matrixPath,
            _ => "ProcrustesUnsupervised"
        };
    }

    public abstract partial class LayerMappingStrategy
    {
        /// <summary>Debugger view of the field-less StridedSampling case: nothing to show.</summary>
        [SpecialName]
        internal class _StridedSamplingDebugTypeProxy
        {
            /// <summary>
            /// Hidden from the debugger, so the proxy view lists no members for this case.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal _StridedSampling _obj;

            /// <summary>
            /// Marked as non-user code, so Just My Code stepping passes over this constructor.
            /// </summary>
            [DebuggerNonUserCode]
            public _StridedSamplingDebugTypeProxy(_StridedSampling obj) { _obj = obj; }
        }

        /// <summary>Debugger view of the field-less PrefixTransfer case: nothing to show.</summary>
        [SpecialName]
        internal class _PrefixTransferDebugTypeProxy
        {
            /// <summary>
            /// Hidden from the debugger, so the view of this case shows no members.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal _PrefixTransfer _obj;

            /// <summary>
            /// Only stores the case instance. It is marked non-user code so the debugger steps past
            /// it.
            /// </summary>
            [DebuggerNonUserCode]
            public _PrefixTransferDebugTypeProxy(_PrefixTransfer obj) { _obj = obj; }
        }
    }
}
