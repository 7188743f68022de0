/*
 * Declares immutable settings records and tagged unions for training, fine-tuning, quantization,
 * reasoning and agent features, along with ordering, equality, hashing, debugger views, alias
 * properties and case factories for several more types. Most records order lexicographically in
 * declaration order, hash by folding their fields from last to first with a shift-and-add mix, and
 * offer two equality paths: one driven by the caller's IEqualityComparer and one through F#'s ER
 * intrinsics, under which NaN equals NaN. Unions test the tag before any payload; field-less cases
 * are either cached shared instances or plain struct tags. Preset modules and the extension and
 * language tables only read values prepared by the start-up class. The static Compare*, Equals*
 * and Hash* helpers near the end supply the later steps of field-by-field orderings, picking up
 * once the earlier fields have tied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Types
    {
        /// <summary>
        /// Per-token adaptive depth: whether it is on, how the compute budget is chosen, the fewest layers any token runs,
        /// the layer step between exit points, and an optional trained classifier file.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class AdaptiveComputeConfig : IEquatable<AdaptiveComputeConfig>, IStructuralEquatable, IComparable<AdaptiveComputeConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Backs Enabled and is the first ordering key. F# generic comparison puts false before
            /// true, so a disabled config sorts ahead of every enabled one whatever its other four
            /// fields hold.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _enabled;

            /// <summary>
            /// Second ordering key. ComputeClassifier has a single case, so its order comes down to
            /// the ComputeBudget it wraps: FixedBudget(Standard), tag 0, sorts before
            /// FixedBudget(Adaptive), tag 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ComputeClassifier _classifier;

            /// <summary>
            /// Third ordering key, compared as a plain int, so MinLayers 4 sorts before 6 once
            /// Enabled and Classifier tie. Nothing in this record checks it against LayerStride or
            /// against a model's layer count.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _minLayers;

            /// <summary>
            /// Fourth ordering key, read only when the first three tie. The constructor stores it
            /// unchecked, so zero or negative strides reach whatever code consumes them.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _layerStride;

            /// <summary>
            /// Last ordering key and the first value folded into the hash. F# represents None as
            /// null, so reading .Value without testing for None throws; under generic comparison
            /// None sorts before any Some path, and two Some paths compare as ordinal strings.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string> _classifierPath;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public bool Enabled
            {
                [DebuggerNonUserCode]
                get { return _enabled; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public ComputeClassifier Classifier
            {
                [DebuggerNonUserCode]
                get { return _classifier; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int MinLayers
            {
                [DebuggerNonUserCode]
                get { return _minLayers; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public int LayerStride
            {
                [DebuggerNonUserCode]
                get { return _layerStride; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpOption<string> ClassifierPath
            {
                [DebuggerNonUserCode]
                get { return _classifierPath; }
            }

            /// <summary>
            /// Stores the five values exactly as passed with no checks. Every field is readonly, so
            /// changing a setting means building a new instance.
            /// </summary>
            public AdaptiveComputeConfig(bool enabled, ComputeClassifier classifier, int minLayers, int layerStride, FSharpOption<string> classifierPath)
            {
                _enabled = enabled;
                _classifier = classifier;
                _minLayers = minLayers;
                _layerStride = layerStride;
                _classifierPath = classifierPath;
            }

            /// <summary>
            /// Renders through F# structured printing (%+A), which names each field, so the text
            /// changes whenever a field is renamed; callers that need a value should read the
            /// property, not parse this string.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AdaptiveComputeConfig, string>, Unit, string, string, AdaptiveComputeConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hands off to the comparer overload with LanguagePrimitives.GenericComparer, so typed
            /// and untyped comparisons share one ordering; a null argument yields 1 there.
            /// </summary>
            public int CompareTo(AdaptiveComputeConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException for an object of another type. Null survives
            /// the cast and reaches the comparer overload, where this instance sorts after it with
            /// result 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((AdaptiveComputeConfig)obj);
            }

            /// <summary>
            /// Compares field by field and returns the first nonzero result. Example: both enabled,
            /// same classifier, MinLayers 4 against 6 gives a negative result at the third step,
            /// and LayerStride and ClassifierPath are never read.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                AdaptiveComputeConfig other = (AdaptiveComputeConfig)obj;
                // The same reference is equal without touching any field, which also makes
                // comparing an instance with itself cheap.
                if (ReferenceEquals(this, other)) return 0;
                // Any instance sorts after null, so nulls gather at the front of an ascending
                // sort.
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _enabled, other._enabled)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<ComputeClassifier>(comp, _classifier, other._classifier)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _minLayers, other._minLayers)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _layerStride, other._layerStride)) != 0) return num;
                // Reached only when the first four fields tie; two Some paths then compare
                // ordinally, so an uppercase path such as "B" sorts before a lowercase "a".
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, _classifierPath, other._classifierPath);
            }

            /// <summary>
            /// Folds the fields from the last declared (ClassifierPath) to the first (Enabled),
            /// each step computing num = -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num
            /// &gt;&gt; 2)). Enabled therefore enters last and unshifted, while the earlier
            /// contributions are shifted again at every later step.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                // num is still 0 here, so this step leaves the constant plus the path's hash; a
                // path hashing to 10 gives -1640531527 + 10 = -1640531517.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, _classifierPath) + ((num << 6) + (num >> 2)));
                // From this step on the running value is shifted: num << 6 multiplies by 64 and
                // wraps on overflow in C#'s default unchecked context, and num >> 2 is an
                // arithmetic shift that keeps the sign of a negative num.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _layerStride) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _minLayers) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ComputeClassifier>(comp, _classifier) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _enabled) + ((num << 6) + (num >> 2)));
                return num;
            }

            /// <summary>
            /// Uses GenericEqualityComparer so the hash reads the same five fields that both Equals
            /// overloads compare; equal configs therefore land in the same hash bucket.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality in declaration order. The &amp;&amp; chain stops at the
            /// first unequal field, so when Enabled already differs the classifier, counts and path
            /// are never compared.
            /// </summary>
            public bool Equals(AdaptiveComputeConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _enabled, obj._enabled) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ComputeClassifier>(comp, _classifier, obj._classifier) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _minLayers, obj._minLayers) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _layerStride, obj._layerStride) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, _classifierPath, obj._classifierPath);
            }

            /// <summary>
            /// False for null and for any object that is not an AdaptiveComputeConfig, before any
            /// field is read.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is AdaptiveComputeConfig other && Equals(other, comp);
            }

            /// <summary>
            /// Same field order as the comparer overload but through the ER intrinsics; none of the
            /// fields is a float, so both equality paths give the same answers for this record.
            /// </summary>
            public bool Equals(AdaptiveComputeConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_enabled, obj._enabled) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ComputeClassifier>(_classifier, obj._classifier) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_minLayers, obj._minLayers) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_layerStride, obj._layerStride) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(_classifierPath, obj._classifierPath);
            }

            /// <summary>
            /// Entry point for object-typed callers such as collections; null or another type gives
            /// false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is AdaptiveComputeConfig other && Equals(other);
            }
        }

        /// <summary>
        /// Which workspace convention file an agent context entry was read from.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class AgentContextSource : IEquatable<AgentContextSource>, IStructuralEquatable, IComparable<AgentContextSource>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case numbers shared by the cached instances, the Is* tests and CompareTo. Ordering
            /// goes by tag, so AgentsMd sorts first and GeminiConfig last.
            /// </summary>
            public static class Tags
            {
                public const int AgentsMd = 0;
                public const int ClaudeMd = 1;
                public const int CursorRules = 2;
                public const int GeminiConfig = 3;
            }

            /// <summary>
            /// The only state of a value; two instances with the same tag are interchangeable,
            /// which is why ordering, equality and hashing read nothing else.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// One instance per case, built once when the class initializes. The case properties
            /// hand out these objects, so equal values are normally the same reference and hit the
            /// ReferenceEquals shortcut in the comparisons.
            /// </summary>
            internal static readonly AgentContextSource _unique_AgentsMd = new AgentContextSource(0);
            internal static readonly AgentContextSource _unique_ClaudeMd = new AgentContextSource(1);
            internal static readonly AgentContextSource _unique_CursorRules = new AgentContextSource(2);
            internal static readonly AgentContextSource _unique_GeminiConfig = new AgentContextSource(3);

            /// <summary>
            /// Internal, so code outside the assembly can only reach the four cached cases; an
            /// extra instance built inside the assembly with an existing tag still compares and
            /// hashes as that case.
            /// </summary>
            internal AgentContextSource(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Matches one of the Tags constants, which lets callers switch on the case number.
            /// </summary>
            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// Returns the shared tag-0 instance, never a new object.
            /// </summary>
            public static AgentContextSource AgentsMd
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_AgentsMd; }
            }

            /// <summary>
            /// Tests the tag rather than the reference, so it also holds for any separately built
            /// tag-0 instance.
            /// </summary>
            public bool IsAgentsMd
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            public static AgentContextSource ClaudeMd
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_ClaudeMd; }
            }

            public bool IsClaudeMd
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            public static AgentContextSource CursorRules
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                get { return _unique_CursorRules; }
            }

            public bool IsCursorRules
            {
                [DebuggerNonUserCode]
                get { return _tag == 2; }
            }

            public static AgentContextSource GeminiConfig
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                get { return _unique_GeminiConfig; }
            }

            public bool IsGeminiConfig
            {
                [DebuggerNonUserCode]
                get { return _tag == 3; }
            }

            /// <summary>
            /// Prints the case name through F# structured formatting.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AgentContextSource, string>, Unit, string, string, AgentContextSource>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hands off to the comparer overload; the comparer itself is never consulted because
            /// no case carries data.
            /// </summary>
            public int CompareTo(AgentContextSource obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((AgentContextSource)obj);
            }

            /// <summary>
            /// Tags decide: ClaudeMd (1) against CursorRules (2) returns -1 at the tag test. With
            /// equal tags the switch falls to its default branch and returns 0, as there is no
            /// payload to compare.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                AgentContextSource other = (AgentContextSource)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// The hash is the tag itself, so AgentsMd hashes to 0 and GeminiConfig to 3; four
            /// small distinct values need no mixing.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Null or a different tag is unequal; a matching tag is enough for equality.
            /// </summary>
            public bool Equals(AgentContextSource obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Same logic without a comparer, because no case holds a field a comparer could
            /// affect.
            /// </summary>
            public bool Equals(AgentContextSource obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Returns false for null or another type, otherwise defers to the comparer overload.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is AgentContextSource other && Equals(other, comp);
            }

            /// <summary>
            /// Object entry point; forwards a typed instance to Equals(AgentContextSource).
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is AgentContextSource other && Equals(other);
            }
        }

        /// <summary>
        /// A named output a sub-agent task hands back beside its text output.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class Artifact : IEquatable<Artifact>, IStructuralEquatable, IComparable<Artifact>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Name of the artifact; first ordering key and the last value folded into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _name;

            /// <summary>
            /// MIME type label, second ordering key; stored verbatim, nothing here checks its
            /// format.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _mimeType;

            /// <summary>
            /// The payload as a string, third ordering key. It is compared and hashed in full, so
            /// long contents make equality, ordering and hashing slower in proportion.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _content;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Name
            {
                [DebuggerNonUserCode]
                get { return _name; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string MimeType
            {
                [DebuggerNonUserCode]
                get { return _mimeType; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string Content
            {
                [DebuggerNonUserCode]
                get { return _content; }
            }

            /// <summary>
            /// Stores the three strings as given; null is not rejected.
            /// </summary>
            public Artifact(string name, string mimeType, string content)
            {
                _name = name;
                _mimeType = mimeType;
                _content = content;
            }

            /// <summary>
            /// Prints all three fields, including the whole Content, which can make log lines long
            /// for big artifacts.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Artifact, string>, Unit, string, string, Artifact>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Uses GenericComparer, under which strings compare ordinally by UTF-16 code, so
            /// "Report" sorts before "report" (R is 82, r is 114).
            /// </summary>
            public int CompareTo(Artifact obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException for another type; null passes and then sorts
            /// before this instance.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((Artifact)obj);
            }

            /// <summary>
            /// Name, then MimeType, then Content: two artifacts both named "a" sort by MIME type,
            /// and Content decides only when both earlier strings match.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Artifact other = (Artifact)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, _name, other._name)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, _mimeType, other._mimeType)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, _content, other._content);
            }

            /// <summary>
            /// Folds Content, MimeType, Name in that order, so Name goes in last and unshifted
            /// while Content has been shifted twice.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                // With num still 0 this step is just the constant plus Content's hash.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, _content) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, _mimeType) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, _name) + ((num << 6) + (num >> 2)));
                return num;
            }

            /// <summary>
            /// Strings have no NaN-like values, so this hash agrees with both equality overloads.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality; stops at the first differing string.
            /// </summary>
            public bool Equals(Artifact obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, _name, obj._name) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, _mimeType, obj._mimeType) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, _content, obj._content);
            }

            /// <summary>
            /// Null or a non-Artifact is unequal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Artifact other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; for string fields it answers the same as the comparer path.
            /// </summary>
            public bool Equals(Artifact obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(_name, obj._name) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(_mimeType, obj._mimeType) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(_content, obj._content);
            }

            /// <summary>
            /// Object entry point for collections and untyped callers.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is Artifact other && Equals(other);
            }
        }

        /// <summary>
        /// A confidence score before and after calibration. Verifier.confidenceScore prefers CalibratedScore over the raw signals.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class CalibratedConfidence : IEquatable<CalibratedConfidence>, IStructuralEquatable, IComparable<CalibratedConfidence>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Score before calibration; first ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _rawScore;

            /// <summary>
            /// Score after calibration; compared only when raw scores tie, and folded into the hash
            /// first.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _calibratedScore;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public float RawScore
            {
                [DebuggerNonUserCode]
                get { return _rawScore; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float CalibratedScore
            {
                [DebuggerNonUserCode]
                get { return _calibratedScore; }
            }

            /// <summary>
            /// No range check: scores outside 0..1, infinities or NaN are stored unchanged.
            /// </summary>
            public CalibratedConfidence(float rawScore, float calibratedScore)
            {
                _rawScore = rawScore;
                _calibratedScore = calibratedScore;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CalibratedConfidence, string>, Unit, string, string, CalibratedConfidence>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hands off to the comparer overload with GenericComparer; (0.7, 0.6) sorts before
            /// (0.7, 0.8).
            /// </summary>
            public int CompareTo(CalibratedConfidence obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException for another type; null sorts first.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((CalibratedConfidence)obj);
            }

            /// <summary>
            /// Two steps only, so RawScore dominates: (0.5, 0.9) sorts before (0.6, 0.1) even
            /// though its calibrated score is higher.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                CalibratedConfidence other = (CalibratedConfidence)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _rawScore, other._rawScore)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _calibratedScore, other._calibratedScore);
            }

            /// <summary>
            /// Folds CalibratedScore first and RawScore second, so RawScore enters last and
            /// unshifted.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _calibratedScore) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _rawScore) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                // Hash with GenericEqualityComparer over the same two floats that Equals reads.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Follows the comparer's float rule: with GenericEqualityComparer a NaN score never
            /// equals NaN, so two separately built instances holding NaN are unequal; the
            /// ReferenceEquals check still makes an instance equal to itself.
            /// </summary>
            public bool Equals(CalibratedConfidence obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _rawScore, obj._rawScore) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _calibratedScore, obj._calibratedScore);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or another type is unequal.
                return obj is CalibratedConfidence other && Equals(other, comp);
            }

            /// <summary>
            /// ER path: NaN equals NaN here, so two instances that both hold NaN scores are equal,
            /// unlike on the comparer path with GenericEqualityComparer.
            /// </summary>
            public bool Equals(CalibratedConfidence obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_rawScore, obj._rawScore) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_calibratedScore, obj._calibratedScore);
            }

            /// <summary>
            /// Object entry point; uses the ER path.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is CalibratedConfidence other && Equals(other);
            }
        }

        /// <summary>
        /// Sampling knobs that replace the generation ones while the output is inside a Markdown code fence.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class CodeSamplingConfig : IEquatable<CodeSamplingConfig>, IStructuralEquatable, IComparable<CodeSamplingConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Sampling temperature for code spans; first ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _temperature;

            /// <summary>
            /// Top-k cutoff; second ordering key, compared and hashed as an int.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _topK;

            /// <summary>
            /// Nucleus threshold; third ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _topP;

            /// <summary>
            /// Repetition penalty; last ordering key and the first field folded into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _repetitionPenalty;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public float Temperature
            {
                [DebuggerNonUserCode]
                get { return _temperature; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int TopK
            {
                [DebuggerNonUserCode]
                get { return _topK; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float TopP
            {
                [DebuggerNonUserCode]
                get { return _topP; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public float RepetitionPenalty
            {
                [DebuggerNonUserCode]
                get { return _repetitionPenalty; }
            }

            /// <summary>
            /// Stores the four knobs without checks; zero or negative values pass through to the
            /// sampler that reads them.
            /// </summary>
            public CodeSamplingConfig(float temperature, int topK, float topP, float repetitionPenalty)
            {
                _temperature = temperature;
                _topK = topK;
                _topP = topP;
                _repetitionPenalty = repetitionPenalty;
            }

            /// <summary>
            /// Prints all four knobs by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CodeSamplingConfig, string>, Unit, string, string, CodeSamplingConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hands off to the comparer overload with GenericComparer.
            /// </summary>
            public int CompareTo(CodeSamplingConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException for another type.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((CodeSamplingConfig)obj);
            }

            /// <summary>
            /// Example: temperature 0.2 on both sides and TopK 40 against 50 returns negative at
            /// the second step; TopP and RepetitionPenalty are not read.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                CodeSamplingConfig other = (CodeSamplingConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _temperature, other._temperature)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _topK, other._topK)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _topP, other._topP)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _repetitionPenalty, other._repetitionPenalty);
            }

            /// <summary>
            /// Folds RepetitionPenalty, TopP, TopK, Temperature; an int TopK hashes to its own
            /// value, so 40 contributes 40 at the third step before the running value is shifted
            /// once more.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _repetitionPenalty) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _topP) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _topK) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _temperature) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer path: float fields follow the comparer's NaN rule, so with
            /// GenericEqualityComparer a NaN temperature makes two instances unequal.
            /// </summary>
            public bool Equals(CodeSamplingConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _temperature, obj._temperature) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _topK, obj._topK) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _topP, obj._topP) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _repetitionPenalty, obj._repetitionPenalty);
            }

            /// <summary>
            /// Null or another type is unequal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is CodeSamplingConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path: NaN temperatures and penalties count as equal.
            /// </summary>
            public bool Equals(CodeSamplingConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_temperature, obj._temperature) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_topK, obj._topK) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_topP, obj._topP) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_repetitionPenalty, obj._repetitionPenalty);
            }

            /// <summary>
            /// Object entry point; uses the ER path.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is CodeSamplingConfig other && Equals(other);
            }
        }

        /// <summary>
        /// LoRA adapter shape: rank, scaling alpha (the update is scaled by Alpha / Rank), dropout on the adapter input, and the projections that get adapters.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class LoraConfig : IEquatable<LoraConfig>, IStructuralEquatable, IComparable<LoraConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Adapter rank; first ordering key. With the Alpha / Rank scaling, Rank 8 and Alpha 16
            /// give an update factor of 2.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _rank;

            /// <summary>
            /// Scaling numerator; second ordering key, compared as a float.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _alpha;

            /// <summary>
            /// Dropout probability on the adapter input; third ordering key and not range-checked
            /// here.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _dropout;

            /// <summary>
            /// Projections that receive adapters, as an F# list. Lists compare element by element
            /// using LoraTarget tags, and a list that is a prefix of another sorts first, so [Q; K]
            /// sorts before [Q; K; V].
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<LoraTarget> _targetModules;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int Rank
            {
                [DebuggerNonUserCode]
                get { return _rank; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float Alpha
            {
                [DebuggerNonUserCode]
                get { return _alpha; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float Dropout
            {
                [DebuggerNonUserCode]
                get { return _dropout; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public FSharpList<LoraTarget> TargetModules
            {
                [DebuggerNonUserCode]
                get { return _targetModules; }
            }

            /// <summary>
            /// Stores the values as given; an empty target list is accepted, and F#'s empty list is
            /// an object, not null.
            /// </summary>
            public LoraConfig(int rank, float alpha, float dropout, FSharpList<LoraTarget> targetModules)
            {
                _rank = rank;
                _alpha = alpha;
                _dropout = dropout;
                _targetModules = targetModules;
            }

            /// <summary>
            /// Prints the list of targets along with the numbers.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LoraConfig, string>, Unit, string, string, LoraConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hands off to the comparer overload with GenericComparer.
            /// </summary>
            public int CompareTo(LoraConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException for another type.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((LoraConfig)obj);
            }

            /// <summary>
            /// Rank, Alpha, Dropout, then TargetModules: rank 8 sorts before rank 16 whatever the
            /// targets; with equal numbers [QueryProjection] sorts before [KeyProjection] because
            /// tag 0 is below tag 1.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                LoraConfig other = (LoraConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _rank, other._rank)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _alpha, other._alpha)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _dropout, other._dropout)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<LoraTarget>>(comp, _targetModules, other._targetModules);
            }

            /// <summary>
            /// Folds TargetModules first and Rank last; the list's hash is built from its elements
            /// in order.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpList<LoraTarget>>(comp, _targetModules) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _dropout) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _alpha) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _rank) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer path; list equality is positional, so [Q; V] and [V; Q] are unequal even
            /// though they name the same projections.
            /// </summary>
            public bool Equals(LoraConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _rank, obj._rank) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _alpha, obj._alpha) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _dropout, obj._dropout) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpList<LoraTarget>>(comp, _targetModules, obj._targetModules);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is LoraConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; NaN alpha or dropout values count as equal here.
            /// </summary>
            public bool Equals(LoraConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_rank, obj._rank) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_alpha, obj._alpha) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_dropout, obj._dropout) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<LoraTarget>>(_targetModules, obj._targetModules);
            }

            /// <summary>
            /// Object entry point; uses the ER path.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is LoraConfig other && Equals(other);
            }
        }

        /// <summary>
        /// Multi-head latent attention: the compressed key/value width, the compressed query width (0 keeps full queries),
        /// the per-head width of the decoupled rotary part, and whether the up-projections are folded into attention at inference.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class MlaConfig : IEquatable<MlaConfig>, IStructuralEquatable, IComparable<MlaConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Compressed key/value width; first ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _kvLoraRank;

            /// <summary>
            /// Compressed query width; second ordering key, where 0 is a meaningful setting rather
            /// than a missing one.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _qLoraRank;

            /// <summary>
            /// Per-head width of the rotary part; third ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _ropeHeadDim;

            /// <summary>
            /// Whether projections are absorbed; last ordering key, false before true.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _absorbProjections;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int KvLoraRank
            {
                [DebuggerNonUserCode]
                get { return _kvLoraRank; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int QLoraRank
            {
                [DebuggerNonUserCode]
                get { return _qLoraRank; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int RopeHeadDim
            {
                [DebuggerNonUserCode]
                get { return _ropeHeadDim; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public bool AbsorbProjections
            {
                [DebuggerNonUserCode]
                get { return _absorbProjections; }
            }

            /// <summary>
            /// Stores the four settings unchecked.
            /// </summary>
            public MlaConfig(int kvLoraRank, int qLoraRank, int ropeHeadDim, bool absorbProjections)
            {
                _kvLoraRank = kvLoraRank;
                _qLoraRank = qLoraRank;
                _ropeHeadDim = ropeHeadDim;
                _absorbProjections = absorbProjections;
            }

            /// <summary>
            /// Prints all four settings by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MlaConfig, string>, Unit, string, string, MlaConfig>("%+A")).Invoke(this);
            }

            public int CompareTo(MlaConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((MlaConfig)obj);
            }

            /// <summary>
            /// Example: KvLoraRank 512 on both sides, QLoraRank 0 against 1536 returns negative at
            /// step two, so the full-query config sorts before the compressed one with the same KV
            /// width.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MlaConfig other = (MlaConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _kvLoraRank, other._kvLoraRank)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _qLoraRank, other._qLoraRank)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _ropeHeadDim, other._ropeHeadDim)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _absorbProjections, other._absorbProjections);
            }

            /// <summary>
            /// Folds AbsorbProjections first and KvLoraRank last; KvLoraRank therefore enters
            /// unshifted.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _absorbProjections) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _ropeHeadDim) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _qLoraRank) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _kvLoraRank) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality over four non-float fields, stopping at the first mismatch.
            /// </summary>
            public bool Equals(MlaConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _kvLoraRank, obj._kvLoraRank) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _qLoraRank, obj._qLoraRank) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _ropeHeadDim, obj._ropeHeadDim) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _absorbProjections, obj._absorbProjections);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is MlaConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; with no float fields it agrees with the comparer path.
            /// </summary>
            public bool Equals(MlaConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_kvLoraRank, obj._kvLoraRank) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_qLoraRank, obj._qLoraRank) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_ropeHeadDim, obj._ropeHeadDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_absorbProjections, obj._absorbProjections);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is MlaConfig other && Equals(other);
            }
        }

        /// <summary>
        /// Mixture-of-experts feed-forward: routed experts, how many each token uses, always-on shared experts, and the weight of the load-balancing loss.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class MoeConfig : IEquatable<MoeConfig>, IStructuralEquatable, IComparable<MoeConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Count of routed experts; first ordering key, and Validate requires at least 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _numExperts;

            /// <summary>
            /// Experts used per token; Validate requires 1 up to NumExperts.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _topK;

            /// <summary>
            /// Always-on experts beside the routed ones; Validate rejects negatives and accepts 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _numSharedExperts;

            /// <summary>
            /// Weight of the balancing loss; Validate rejects values below zero.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _loadBalanceWeight;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int NumExperts
            {
                [DebuggerNonUserCode]
                get { return _numExperts; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int TopK
            {
                [DebuggerNonUserCode]
                get { return _topK; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int NumSharedExperts
            {
                [DebuggerNonUserCode]
                get { return _numSharedExperts; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public float LoadBalanceWeight
            {
                [DebuggerNonUserCode]
                get { return _loadBalanceWeight; }
            }

            /// <summary>
            /// The constructor checks nothing; call Validate to enforce the expert-count rules.
            /// </summary>
            public MoeConfig(int numExperts, int topK, int numSharedExperts, float loadBalanceWeight)
            {
                _numExperts = numExperts;
                _topK = topK;
                _numSharedExperts = numSharedExperts;
                _loadBalanceWeight = loadBalanceWeight;
            }

            /// <summary>
            /// Prints all four fields by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MoeConfig, string>, Unit, string, string, MoeConfig>("%+A")).Invoke(this);
            }

            public int CompareTo(MoeConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((MoeConfig)obj);
            }

            /// <summary>
            /// NumExperts, TopK, NumSharedExperts, LoadBalanceWeight: a config with 8 experts sorts
            /// before one with 16 whatever its TopK.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MoeConfig other = (MoeConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _numExperts, other._numExperts)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _topK, other._topK)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _numSharedExperts, other._numSharedExperts)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _loadBalanceWeight, other._loadBalanceWeight);
            }

            /// <summary>
            /// Folds LoadBalanceWeight first and NumExperts last.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _loadBalanceWeight) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _numSharedExperts) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _topK) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _numExperts) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality; a NaN weight is unequal under GenericEqualityComparer.
            /// </summary>
            public bool Equals(MoeConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _numExperts, obj._numExperts) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _topK, obj._topK) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _numSharedExperts, obj._numSharedExperts) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _loadBalanceWeight, obj._loadBalanceWeight);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is MoeConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; NaN weights count as equal.
            /// </summary>
            public bool Equals(MoeConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_numExperts, obj._numExperts) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_topK, obj._topK) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_numSharedExperts, obj._numSharedExperts) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_loadBalanceWeight, obj._loadBalanceWeight);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is MoeConfig other && Equals(other);
            }


            /// <summary>
            /// Throws when the expert counts cannot work: at least one expert, TopK between 1 and NumExperts, no negative
            /// shared experts or loss weight. Returns the config itself so it can be chained.
            /// </summary>
            public MoeConfig Validate()
            {
                // Checks run in this order and the first failure throws, so a config with
                // NumExperts 0 and TopK 5 reports the expert count, not TopK.
                if (_numExperts < 1)
                    throw new Exception($"MoE NumExperts must be at least 1, got {_numExperts}");
                // Example: NumExperts 8 with TopK 9 throws with a message naming 8 and 9; TopK 8
                // passes, and TopK 0 fails the lower bound.
                if (_topK < 1 || _topK > _numExperts)
                    throw new Exception($"MoE TopK must be between 1 and NumExperts ({_numExperts}), got {_topK}");
                // Zero shared experts is valid; only negative counts fail.
                if (_numSharedExperts < 0)
                    throw new Exception($"MoE NumSharedExperts must not be negative, got {_numSharedExperts}");
                // Compares with 0f, so a weight of exactly 0 passes.
                if (_loadBalanceWeight < 0f)
                    throw new Exception($"MoE LoadBalanceWeight must not be negative, got {_loadBalanceWeight}");
                // Returning the same instance lets callers write new MoeConfig(...).Validate() and
                // keep the checked config in one expression.
                return this;
            }
        }

        /// <summary>
        /// One stage of vision-language training: which stage, its rate, batch and epochs, which towers stay frozen, an optional
        /// projector checkpoint to start from, the gradient clip and the warmup share.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class MultimodalTrainingConfig : IEquatable<MultimodalTrainingConfig>, IStructuralEquatable, IComparable<MultimodalTrainingConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Training stage; first ordering key, Alignment (tag 0) before InstructionTuning (tag
            /// 1).
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly MultimodalStage _stage;

            /// <summary>
            /// Stage learning rate; second ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _learningRate;

            /// <summary>
            /// Batch size; third ordering key, stored unchecked.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _batchSize;

            /// <summary>
            /// Number of epochs; fourth ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _epochs;

            /// <summary>
            /// Freeze flag for the vision tower; fifth ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _freezeVisionEncoder;

            /// <summary>
            /// Freeze flag for the language model; sixth ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _freezeLanguageModel;

            /// <summary>
            /// Stored independently of FreezeVisionEncoder; this record does not relate the two
            /// flags.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _trainVisionEncoder;

            /// <summary>
            /// Optional projector checkpoint path; None is null and sorts before any Some.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string> _projectorCheckpoint;

            /// <summary>
            /// Gradient clip value; ninth ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _gradClip;

            /// <summary>
            /// Warmup share; last ordering key and the first field folded into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _warmupRatio;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public MultimodalStage Stage
            {
                [DebuggerNonUserCode]
                get { return _stage; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float LearningRate
            {
                [DebuggerNonUserCode]
                get { return _learningRate; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int BatchSize
            {
                [DebuggerNonUserCode]
                get { return _batchSize; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public int Epochs
            {
                [DebuggerNonUserCode]
                get { return _epochs; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public bool FreezeVisionEncoder
            {
                [DebuggerNonUserCode]
                get { return _freezeVisionEncoder; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public bool FreezeLanguageModel
            {
                [DebuggerNonUserCode]
                get { return _freezeLanguageModel; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public bool TrainVisionEncoder
            {
                [DebuggerNonUserCode]
                get { return _trainVisionEncoder; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public FSharpOption<string> ProjectorCheckpoint
            {
                [DebuggerNonUserCode]
                get { return _projectorCheckpoint; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public float GradClip
            {
                [DebuggerNonUserCode]
                get { return _gradClip; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public float WarmupRatio
            {
                [DebuggerNonUserCode]
                get { return _warmupRatio; }
            }

            /// <summary>
            /// Stores all ten settings unchecked.
            /// </summary>
            public MultimodalTrainingConfig(MultimodalStage stage, float learningRate, int batchSize, int epochs, bool freezeVisionEncoder, bool freezeLanguageModel, bool trainVisionEncoder, FSharpOption<string> projectorCheckpoint, float gradClip, float warmupRatio)
            {
                _stage = stage;
                _learningRate = learningRate;
                _batchSize = batchSize;
                _epochs = epochs;
                _freezeVisionEncoder = freezeVisionEncoder;
                _freezeLanguageModel = freezeLanguageModel;
                _trainVisionEncoder = trainVisionEncoder;
                _projectorCheckpoint = projectorCheckpoint;
                _gradClip = gradClip;
                _warmupRatio = warmupRatio;
            }

            /// <summary>
            /// Prints all ten fields by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MultimodalTrainingConfig, string>, Unit, string, string, MultimodalTrainingConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hands off to the comparer overload with GenericComparer.
            /// </summary>
            public int CompareTo(MultimodalTrainingConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException for another type.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((MultimodalTrainingConfig)obj);
            }

            /// <summary>
            /// Ten-step lexicographic compare: any Alignment config sorts before any
            /// InstructionTuning config; within a stage a learning rate of 1e-4 sorts before 2e-4,
            /// and the later fields matter only after every earlier one ties.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MultimodalTrainingConfig other = (MultimodalTrainingConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<MultimodalStage>(comp, _stage, other._stage)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _learningRate, other._learningRate)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _batchSize, other._batchSize)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _epochs, other._epochs)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _freezeVisionEncoder, other._freezeVisionEncoder)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _freezeLanguageModel, other._freezeLanguageModel)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _trainVisionEncoder, other._trainVisionEncoder)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, _projectorCheckpoint, other._projectorCheckpoint)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _gradClip, other._gradClip)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _warmupRatio, other._warmupRatio);
            }

            /// <summary>
            /// Folds WarmupRatio first and Stage last; the stage contributes its tag through
            /// MultimodalStage's hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _warmupRatio) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _gradClip) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, _projectorCheckpoint) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _trainVisionEncoder) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _freezeLanguageModel) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _freezeVisionEncoder) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _epochs) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _batchSize) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _learningRate) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<MultimodalStage>(comp, _stage) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality in declaration order; float fields follow the comparer's
            /// NaN rule.
            /// </summary>
            public bool Equals(MultimodalTrainingConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<MultimodalStage>(comp, _stage, obj._stage) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _learningRate, obj._learningRate) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _batchSize, obj._batchSize) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _epochs, obj._epochs) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _freezeVisionEncoder, obj._freezeVisionEncoder) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _freezeLanguageModel, obj._freezeLanguageModel) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _trainVisionEncoder, obj._trainVisionEncoder) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, _projectorCheckpoint, obj._projectorCheckpoint) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _gradClip, obj._gradClip) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _warmupRatio, obj._warmupRatio);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is MultimodalTrainingConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path over the same ten fields; NaN floats count as equal.
            /// </summary>
            public bool Equals(MultimodalTrainingConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<MultimodalStage>(_stage, obj._stage) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_learningRate, obj._learningRate) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_batchSize, obj._batchSize) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_epochs, obj._epochs) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_freezeVisionEncoder, obj._freezeVisionEncoder) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_freezeLanguageModel, obj._freezeLanguageModel) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_trainVisionEncoder, obj._trainVisionEncoder) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(_projectorCheckpoint, obj._projectorCheckpoint) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_gradClip, obj._gradClip) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_warmupRatio, obj._warmupRatio);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is MultimodalTrainingConfig other && Equals(other);
            }
        }

        /// <summary>
        /// KV-cache quantization: on or off, the bit width, and how keys and values are grouped. INT4 needs PerGroup for both
        /// (Model.validateQuantizationConfig).
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class QuantizationConfig : IEquatable<QuantizationConfig>, IStructuralEquatable, IComparable<QuantizationConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Quantization switch; first ordering key, false before true.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _enabled;

            /// <summary>
            /// Bit width; second ordering key, INT8 (tag 0) before INT4 (tag 1).
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly QuantBitWidth _keyBits;

            /// <summary>
            /// Key grouping; QuantStrategy orders by tag and then by group size.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly QuantStrategy _keyStrategy;

            /// <summary>
            /// Value grouping; last ordering key and the first field folded into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly QuantStrategy _valueStrategy;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public bool Enabled
            {
                [DebuggerNonUserCode]
                get { return _enabled; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public QuantBitWidth KeyBits
            {
                [DebuggerNonUserCode]
                get { return _keyBits; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public QuantStrategy KeyStrategy
            {
                [DebuggerNonUserCode]
                get { return _keyStrategy; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public QuantStrategy ValueStrategy
            {
                [DebuggerNonUserCode]
                get { return _valueStrategy; }
            }

            /// <summary>
            /// Stores the four values as given; the constructor does not check the INT4 grouping
            /// rule.
            /// </summary>
            public QuantizationConfig(bool enabled, QuantBitWidth keyBits, QuantStrategy keyStrategy, QuantStrategy valueStrategy)
            {
                _enabled = enabled;
                _keyBits = keyBits;
                _keyStrategy = keyStrategy;
                _valueStrategy = valueStrategy;
            }

            /// <summary>
            /// Prints the nested unions by case name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<QuantizationConfig, string>, Unit, string, string, QuantizationConfig>("%+A")).Invoke(this);
            }

            public int CompareTo(QuantizationConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((QuantizationConfig)obj);
            }

            /// <summary>
            /// Example: both enabled and INT4, key strategy PerGroup 32 against PerGroup 64 returns
            /// negative at step three, because PerGroup payloads compare by group size.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                QuantizationConfig other = (QuantizationConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _enabled, other._enabled)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<QuantBitWidth>(comp, _keyBits, other._keyBits)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<QuantStrategy>(comp, _keyStrategy, other._keyStrategy)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<QuantStrategy>(comp, _valueStrategy, other._valueStrategy);
            }

            /// <summary>
            /// Folds ValueStrategy, KeyStrategy, KeyBits, Enabled; a PerGroup strategy brings its
            /// size into the hash, the other strategies only their tag.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<QuantStrategy>(comp, _valueStrategy) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<QuantStrategy>(comp, _keyStrategy) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<QuantBitWidth>(comp, _keyBits) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _enabled) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality; PerGroup strategies are equal only with equal group sizes.
            /// </summary>
            public bool Equals(QuantizationConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _enabled, obj._enabled) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<QuantBitWidth>(comp, _keyBits, obj._keyBits) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<QuantStrategy>(comp, _keyStrategy, obj._keyStrategy) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<QuantStrategy>(comp, _valueStrategy, obj._valueStrategy);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is QuantizationConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; no floats, so it agrees with the comparer path.
            /// </summary>
            public bool Equals(QuantizationConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_enabled, obj._enabled) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<QuantBitWidth>(_keyBits, obj._keyBits) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<QuantStrategy>(_keyStrategy, obj._keyStrategy) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<QuantStrategy>(_valueStrategy, obj._valueStrategy);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is QuantizationConfig other && Equals(other);
            }
        }

        /// <summary>
        /// Policy-gradient variant for RL fine-tuning: group-relative advantages, or REINFORCE++ with a baseline.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class RlAlgorithm : IEquatable<RlAlgorithm>, IStructuralEquatable, IComparable<RlAlgorithm>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// GRPO is tag 0 and sorts before ReinforcePlusPlusBaseline, tag 1.
            /// </summary>
            public static class Tags
            {
                public const int GRPO = 0;
                public const int ReinforcePlusPlusBaseline = 1;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Cached cases; the two static properties return these same objects.
            /// </summary>
            internal static readonly RlAlgorithm _unique_GRPO = new RlAlgorithm(0);
            internal static readonly RlAlgorithm _unique_ReinforcePlusPlusBaseline = new RlAlgorithm(1);

            /// <summary>
            /// Internal, so outside code reaches only the two cached cases.
            /// </summary>
            internal RlAlgorithm(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public static RlAlgorithm GRPO
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_GRPO; }
            }

            public bool IsGRPO
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            public static RlAlgorithm ReinforcePlusPlusBaseline
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_ReinforcePlusPlusBaseline; }
            }

            public bool IsReinforcePlusPlusBaseline
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RlAlgorithm, string>, Unit, string, string, RlAlgorithm>("%+A")).Invoke(this);
            }

            public int CompareTo(RlAlgorithm obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((RlAlgorithm)obj);
            }

            /// <summary>
            /// The tag decides; equal tags return 0 since neither case carries data.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                RlAlgorithm other = (RlAlgorithm)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// GRPO hashes to 0 and ReinforcePlusPlusBaseline to 1.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(RlAlgorithm obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Same as the comparer overload; the comparer has nothing to act on.
            /// </summary>
            public bool Equals(RlAlgorithm obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is RlAlgorithm other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is RlAlgorithm other && Equals(other);
            }
        }

        /// <summary>
        /// How rotary position embeddings are stretched past the trained context. NTKAware scales the RoPE base by the factor.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed partial class RopeScalingType : IEquatable<RopeScalingType>, IStructuralEquatable, IComparable<RopeScalingType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Scaling factor of the single NTKAware case; order, equality and hash read only this
            /// value.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float item;

            /// <summary>
            /// Internal; NewNTKAware is the public way in.
            /// </summary>
            internal RopeScalingType(float item)
            {
                this.item = item;
            }

            /// <summary>
            /// Always 0, as NTKAware is the only case.
            /// </summary>
            public int Tag
            {
                [DebuggerNonUserCode]
                get { return 0; }
            }

            /// <summary>
            /// Allocates a new instance per call; two calls with the same factor give distinct
            /// objects that still compare equal.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static RopeScalingType NewNTKAware(float item)
            {
                return new RopeScalingType(item);
            }

            /// <summary>
            /// Always true, since every value is the NTKAware case.
            /// </summary>
            public bool IsNTKAware
            {
                [DebuggerNonUserCode]
                get { return true; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public float Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<RopeScalingType, string>, Unit, string, string, RopeScalingType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Goes through object to the comparer overload; the outcome is the same single float
            /// comparison.
            /// </summary>
            public int CompareTo(RopeScalingType obj)
            {
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// No tag test because every instance is the same case; factor 2.0 against 4.0 gives a
            /// negative result.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                RopeScalingType other = (RopeScalingType)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, item, other.item);
            }

            /// <summary>
            /// No running fold: the constant plus the factor's hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, item);
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer path; with GenericEqualityComparer a NaN factor does not equal NaN.
            /// </summary>
            public bool Equals(RopeScalingType obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                return obj != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, item, obj.item);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is RopeScalingType other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; NaN factors count as equal.
            /// </summary>
            public bool Equals(RopeScalingType obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                return obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(item, obj.item);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is RopeScalingType other && Equals(other);
            }
        }

        /// <summary>
        /// Supervised fine-tuning: adapter shape, training loop settings, the longest tokenized example, and whether the loss skips prompt tokens.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class SftConfig : IEquatable<SftConfig>, IStructuralEquatable, IComparable<SftConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Adapter shape; first ordering key, compared through LoraConfig's own field order.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly LoraConfig _loraConfig;

            /// <summary>
            /// Nested training settings; second ordering key, compared through TrainingConfig's
            /// comparer overload.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TrainingConfig _trainingConfig;

            /// <summary>
            /// Longest tokenized example; third ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _maxSequenceLength;

            /// <summary>
            /// Prompt masking flag; last ordering key, false before true.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _maskPromptTokens;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public LoraConfig LoraConfig
            {
                [DebuggerNonUserCode]
                get { return _loraConfig; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public TrainingConfig TrainingConfig
            {
                [DebuggerNonUserCode]
                get { return _trainingConfig; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int MaxSequenceLength
            {
                [DebuggerNonUserCode]
                get { return _maxSequenceLength; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public bool MaskPromptTokens
            {
                [DebuggerNonUserCode]
                get { return _maskPromptTokens; }
            }

            /// <summary>
            /// Stores both nested configs and the two scalars as given.
            /// </summary>
            public SftConfig(LoraConfig loraConfig, TrainingConfig trainingConfig, int maxSequenceLength, bool maskPromptTokens)
            {
                _loraConfig = loraConfig;
                _trainingConfig = trainingConfig;
                _maxSequenceLength = maxSequenceLength;
                _maskPromptTokens = maskPromptTokens;
            }

            /// <summary>
            /// Prints the nested records in full, which makes the text long.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SftConfig, string>, Unit, string, string, SftConfig>("%+A")).Invoke(this);
            }

            public int CompareTo(SftConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((SftConfig)obj);
            }

            /// <summary>
            /// The nested configs are compared in full before the scalars, so two configs differing
            /// only in MaxSequenceLength 1024 against 2048 walk every LoraConfig and TrainingConfig
            /// field before the lengths decide.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                SftConfig other = (SftConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<LoraConfig>(comp, _loraConfig, other._loraConfig)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<TrainingConfig>(comp, _trainingConfig, other._trainingConfig)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _maxSequenceLength, other._maxSequenceLength)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _maskPromptTokens, other._maskPromptTokens);
            }

            /// <summary>
            /// Folds MaskPromptTokens first and LoraConfig last; the nested records contribute
            /// their own structural hashes.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _maskPromptTokens) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _maxSequenceLength) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TrainingConfig>(comp, _trainingConfig) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<LoraConfig>(comp, _loraConfig) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality; the nested configs are compared with the same comparer.
            /// </summary>
            public bool Equals(SftConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<LoraConfig>(comp, _loraConfig, obj._loraConfig) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TrainingConfig>(comp, _trainingConfig, obj._trainingConfig) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _maxSequenceLength, obj._maxSequenceLength) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _maskPromptTokens, obj._maskPromptTokens);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is SftConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path through the nested configs as well.
            /// </summary>
            public bool Equals(SftConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<LoraConfig>(_loraConfig, obj._loraConfig) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TrainingConfig>(_trainingConfig, obj._trainingConfig) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_maxSequenceLength, obj._maxSequenceLength) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_maskPromptTokens, obj._maskPromptTokens);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is SftConfig other && Equals(other);
            }
        }

        /// <summary>
        /// Straight-through estimator for quantization-aware training: when Estimator is true, gradients pass through the rounding step unchanged.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class SteConfig : IEquatable<SteConfig>, IStructuralEquatable, IComparable<SteConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The only field; order, equality and hash depend on it alone.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _estimator;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public bool Estimator
            {
                [DebuggerNonUserCode]
                get { return _estimator; }
            }

            /// <summary>
            /// Stores the single flag.
            /// </summary>
            public SteConfig(bool estimator)
            {
                _estimator = estimator;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SteConfig, string>, Unit, string, string, SteConfig>("%+A")).Invoke(this);
            }

            public int CompareTo(SteConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((SteConfig)obj);
            }

            /// <summary>
            /// One comparison: an estimator that is off (false) sorts before one that is on.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                SteConfig other = (SteConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<bool>(comp, _estimator, other._estimator);
            }

            /// <summary>
            /// A single fold from zero, so the result is the constant plus the bool's hash and the
            /// two possible values give two fixed hashes.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool>(comp, _estimator) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal exactly when the flags match.
            /// </summary>
            public bool Equals(SteConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool>(comp, _estimator, obj._estimator);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is SteConfig other && Equals(other, comp);
            }

            public bool Equals(SteConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(_estimator, obj._estimator);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is SteConfig other && Equals(other);
            }
        }

        /// <summary>
        /// Draft-and-refine settings: the reasoning pipeline, the most passes, the score a draft must reach to stop refining,
        /// and the critique prompt template (its {draft} placeholder is replaced by the draft).
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class VerificationConfig : IEquatable<VerificationConfig>, IStructuralEquatable, IComparable<VerificationConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Reasoning pipeline; first ordering key, ordered by pipeline tag and then its pass or
            /// sample count.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ReasoningPipeline _pipeline;

            /// <summary>
            /// Pass limit of this config, kept apart from the pass count a DraftAndRefine pipeline
            /// carries; both take part in ordering and equality.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _maxPasses;

            /// <summary>
            /// Score a draft must reach; third ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _refinementThreshold;

            /// <summary>
            /// Critique template; last ordering key, compared ordinally, and the first field folded
            /// into the hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _critiquePrompt;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public ReasoningPipeline Pipeline
            {
                [DebuggerNonUserCode]
                get { return _pipeline; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int MaxPasses
            {
                [DebuggerNonUserCode]
                get { return _maxPasses; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float RefinementThreshold
            {
                [DebuggerNonUserCode]
                get { return _refinementThreshold; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public string CritiquePrompt
            {
                [DebuggerNonUserCode]
                get { return _critiquePrompt; }
            }

            /// <summary>
            /// Stores the four settings unchecked; the template is not searched for its placeholder
            /// here.
            /// </summary>
            public VerificationConfig(ReasoningPipeline pipeline, int maxPasses, float refinementThreshold, string critiquePrompt)
            {
                _pipeline = pipeline;
                _maxPasses = maxPasses;
                _refinementThreshold = refinementThreshold;
                _critiquePrompt = critiquePrompt;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VerificationConfig, string>, Unit, string, string, VerificationConfig>("%+A")).Invoke(this);
            }

            public int CompareTo(VerificationConfig obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((VerificationConfig)obj);
            }

            /// <summary>
            /// Example: a Direct pipeline (tag 0) sorts before any DraftAndRefine (tag 2); two
            /// DraftAndRefine pipelines with 3 and 5 passes sort by those counts before MaxPasses
            /// is read.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                VerificationConfig other = (VerificationConfig)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<ReasoningPipeline>(comp, _pipeline, other._pipeline)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, _maxPasses, other._maxPasses)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, _refinementThreshold, other._refinementThreshold)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, _critiquePrompt, other._critiquePrompt);
            }

            /// <summary>
            /// Folds CritiquePrompt first and Pipeline last; the pipeline contributes its tag or
            /// its mixed payload hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, _critiquePrompt) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _refinementThreshold) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, _maxPasses) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ReasoningPipeline>(comp, _pipeline) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality; the threshold follows the comparer's NaN rule.
            /// </summary>
            public bool Equals(VerificationConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ReasoningPipeline>(comp, _pipeline, obj._pipeline) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, _maxPasses, obj._maxPasses) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _refinementThreshold, obj._refinementThreshold) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, _critiquePrompt, obj._critiquePrompt);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is VerificationConfig other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; a NaN threshold counts as equal.
            /// </summary>
            public bool Equals(VerificationConfig obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ReasoningPipeline>(_pipeline, obj._pipeline) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(_maxPasses, obj._maxPasses) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_refinementThreshold, obj._refinementThreshold) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(_critiquePrompt, obj._critiquePrompt);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is VerificationConfig other && Equals(other);
            }
        }

        public partial class CyvivexError
        {
            /// <summary>Case 26: loading or running the teacher for distillation failed.</summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(DistillationFailedDebugTypeProxy))]
            public class DistillationFailed : CyvivexError
            {
                /// <summary>
                /// Failure text for case 26, read through reason.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _reason;

                /// <summary>
                /// Passes 26 to the base so Tag and the Is* tests report DistillationFailed.
                /// </summary>
                internal DistillationFailed(string _reason) : base(26)
                {
                    this._reason = _reason;
                }

                [CompilationMapping(SourceConstructFlags.Field, 26, 0)]
                public string reason
                {
                    [DebuggerNonUserCode]
                    get { return _reason; }
                }
            }

            /// <summary>Case 27: compressing or decompressing the corpus at path failed.</summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(CorpusCompressionFailedDebugTypeProxy))]
            public class CorpusCompressionFailed : CyvivexError
            {
                /// <summary>
                /// Path of the corpus that failed, field 0 of case 27.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _path;

                /// <summary>
                /// Failure text, field 1 of case 27.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _reason;

                /// <summary>
                /// Passes 27 to the base; path is stored before reason, matching their field
                /// indices.
                /// </summary>
                internal CorpusCompressionFailed(string _path, string _reason) : base(27)
                {
                    this._path = _path;
                    this._reason = _reason;
                }

                [CompilationMapping(SourceConstructFlags.Field, 27, 0)]
                public string path
                {
                    [DebuggerNonUserCode]
                    get { return _path; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 27, 1)]
                public string reason
                {
                    [DebuggerNonUserCode]
                    get { return _reason; }
                }
            }

            /// <summary>Case 28: a guardrail of the given category refused the request.</summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(GuardrailViolationDebugTypeProxy))]
            public class GuardrailViolation : CyvivexError
            {
                /// <summary>
                /// Guardrail category, field 0 of case 28.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _category;

                /// <summary>
                /// Human-readable description, field 1 of case 28.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _description;

                /// <summary>
                /// Passes 28 to the base so IsGuardrailViolation holds.
                /// </summary>
                internal GuardrailViolation(string _category, string _description) : base(28)
                {
                    this._category = _category;
                    this._description = _description;
                }

                [CompilationMapping(SourceConstructFlags.Field, 28, 0)]
                public string category
                {
                    [DebuggerNonUserCode]
                    get { return _category; }
                }

                [CompilationMapping(SourceConstructFlags.Field, 28, 1)]
                public string description
                {
                    [DebuggerNonUserCode]
                    get { return _description; }
                }
            }

            /// <summary>
            /// Routes the typed compare to the comparer overload with GenericComparer.
            /// </summary>
            public int CompareTo(CyvivexError obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// The cast throws InvalidCastException for an object of another type before any
            /// comparison.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((CyvivexError)obj, LanguagePrimitives.GenericComparer);
            }

            // Debugger views of the cases declared in Types.16.ErrorEquality.cs.
            internal class CorpusFileMissingDebugTypeProxy
            {
                /// <summary>
                /// Holds the inspected case; the debugger shows the proxy's public members instead
                /// of the case's hidden fields.
                /// </summary>
                internal CorpusFileMissing _obj;
                public CorpusFileMissingDebugTypeProxy(CorpusFileMissing obj) { _obj = obj; }
                /// <summary>
                /// Shows the stored path under its field name.
                /// </summary>
                public string path => _obj._path;
            }

            internal class CheckpointNotFoundDebugTypeProxy
            {
                internal CheckpointNotFound _obj;
                public CheckpointNotFoundDebugTypeProxy(CheckpointNotFound obj) { _obj = obj; }
                /// <summary>
                /// Shows the path that was looked up.
                /// </summary>
                public string path => _obj._path;
            }

            internal class CheckpointIncompatibleDebugTypeProxy
            {
                internal CheckpointIncompatible _obj;
                public CheckpointIncompatibleDebugTypeProxy(CheckpointIncompatible obj) { _obj = obj; }
                /// <summary>
                /// Shows the stored reason text.
                /// </summary>
                public string reason => _obj._reason;
            }

            internal class InsufficientVRAMDebugTypeProxy
            {
                internal InsufficientVRAM _obj;
                public InsufficientVRAMDebugTypeProxy(InsufficientVRAM obj) { _obj = obj; }
                /// <summary>
                /// Shows the first of the two long values the case stores.
                /// </summary>
                public long required => _obj._required;
                /// <summary>
                /// Shows the second long value.
                /// </summary>
                public long available => _obj._available;
            }

            internal class InvalidConfigDebugTypeProxy
            {
                internal InvalidConfig _obj;
                public InvalidConfigDebugTypeProxy(InvalidConfig obj) { _obj = obj; }
                /// <summary>
                /// The @ prefix lets the member use the name field.
                /// </summary>
                public string @field => _obj._field;
                public string reason => _obj._reason;
            }

            internal class FineTuningStageInvalidDebugTypeProxy
            {
                internal FineTuningStageInvalid _obj;
                public FineTuningStageInvalidDebugTypeProxy(FineTuningStageInvalid obj) { _obj = obj; }
                /// <summary>
                /// Shows the stage the case expected.
                /// </summary>
                public FineTuningStage expected => _obj._expected;
                /// <summary>
                /// Shows the stage that was found.
                /// </summary>
                public FineTuningStage actual => _obj._actual;
            }
        }

        public partial class PromptInit
        {
            // Debugger views of the cases declared in Types.30.Nf4PromptInit.cs.
            internal class RandomNormalDebugTypeProxy
            {
                /// <summary>
                /// Proxy for the field-less RandomNormal case; it exposes no members.
                /// </summary>
                internal _RandomNormal _obj;
                public RandomNormalDebugTypeProxy(_RandomNormal obj) { _obj = obj; }
            }

            internal class FromVocabDebugTypeProxy
            {
                internal FromVocab _obj;
                public FromVocabDebugTypeProxy(FromVocab obj) { _obj = obj; }
                /// <summary>
                /// Shows the stored token id array itself.
                /// </summary>
                public int[] tokenIds => _obj._tokenIds;
            }

            internal class FromTextDebugTypeProxy
            {
                internal FromText _obj;
                public FromTextDebugTypeProxy(FromText obj) { _obj = obj; }
                /// <summary>
                /// Shows the initialization text.
                /// </summary>
                public string text => _obj._text;
            }
        }

        /// <summary>
        /// How much reasoning compute a request gets: a fixed standard amount, or chosen per request.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class ComputeBudget : IEquatable<ComputeBudget>, IStructuralEquatable, IComparable<ComputeBudget>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Standard (0) sorts before Adaptive (1).
            /// </summary>
            public static class Tags
            {
                public const int Standard = 0;
                public const int Adaptive = 1;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Cached cases; the static properties hand out these objects.
            /// </summary>
            internal static readonly ComputeBudget _unique_Standard = new ComputeBudget(0);
            internal static readonly ComputeBudget _unique_Adaptive = new ComputeBudget(1);

            /// <summary>
            /// Internal, so outside code reaches only the two cached cases.
            /// </summary>
            internal ComputeBudget(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public static ComputeBudget Standard
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_Standard; }
            }

            public bool IsStandard
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            public static ComputeBudget Adaptive
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_Adaptive; }
            }

            public bool IsAdaptive
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ComputeBudget, string>, Unit, string, string, ComputeBudget>("%+A")).Invoke(this);
            }

            public int CompareTo(ComputeBudget obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((ComputeBudget)obj);
            }

            /// <summary>
            /// The tag decides; equal tags return 0 as neither case carries data.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                ComputeBudget other = (ComputeBudget)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Standard hashes to 0 and Adaptive to 1, values the ComputeClassifier hash builds on.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(ComputeBudget obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            public bool Equals(ComputeBudget obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is ComputeBudget other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is ComputeBudget other && Equals(other);
            }
        }

        /// <summary>
        /// How adaptive compute picks a budget for each token: FixedBudget always uses the given one.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed partial class ComputeClassifier : IEquatable<ComputeClassifier>, IStructuralEquatable, IComparable<ComputeClassifier>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The wrapped budget and the only field of the single case.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ComputeBudget item;

            internal ComputeClassifier(ComputeBudget item)
            {
                this.item = item;
            }

            /// <summary>
            /// Always 0, as FixedBudget is the only case.
            /// </summary>
            public int Tag
            {
                [DebuggerNonUserCode]
                get { return 0; }
            }

            /// <summary>
            /// Allocates per call; FixedBudget(Standard) built twice gives two distinct but equal
            /// objects.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static ComputeClassifier NewFixedBudget(ComputeBudget item)
            {
                return new ComputeClassifier(item);
            }

            /// <summary>
            /// Always true.
            /// </summary>
            public bool IsFixedBudget
            {
                [DebuggerNonUserCode]
                get { return true; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public ComputeBudget Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ComputeClassifier, string>, Unit, string, string, ComputeClassifier>("%+A")).Invoke(this);
            }

            public int CompareTo(ComputeClassifier obj)
            {
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// No tag test; orders by the wrapped budget, so FixedBudget(Standard) sorts before
            /// FixedBudget(Adaptive).
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                ComputeClassifier other = (ComputeClassifier)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<ComputeBudget>(comp, item, other.item);
            }

            /// <summary>
            /// The constant plus the budget's hash: FixedBudget(Adaptive) gives -1640531527 + 1 =
            /// -1640531526, since Adaptive hashes to its tag.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ComputeBudget>(comp, item);
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal when the wrapped budgets are equal.
            /// </summary>
            public bool Equals(ComputeClassifier obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                return obj != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ComputeBudget>(comp, item, obj.item);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is ComputeClassifier other && Equals(other, comp);
            }

            /// <summary>
            /// Same test without a comparer.
            /// </summary>
            public bool Equals(ComputeClassifier obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                return obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ComputeBudget>(item, obj.item);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is ComputeClassifier other && Equals(other);
            }
        }

        /// <summary>
        /// Vision-language training stage: projector alignment on captions, then instruction tuning.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class MultimodalStage : IEquatable<MultimodalStage>, IStructuralEquatable, IComparable<MultimodalStage>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Alignment (0) sorts before InstructionTuning (1).
            /// </summary>
            public static class Tags
            {
                public const int Alignment = 0;
                public const int InstructionTuning = 1;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Cached cases handed out by the static properties.
            /// </summary>
            internal static readonly MultimodalStage _unique_Alignment = new MultimodalStage(0);
            internal static readonly MultimodalStage _unique_InstructionTuning = new MultimodalStage(1);

            internal MultimodalStage(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public static MultimodalStage Alignment
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_Alignment; }
            }

            public bool IsAlignment
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            public static MultimodalStage InstructionTuning
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_InstructionTuning; }
            }

            public bool IsInstructionTuning
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MultimodalStage, string>, Unit, string, string, MultimodalStage>("%+A")).Invoke(this);
            }

            public int CompareTo(MultimodalStage obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((MultimodalStage)obj);
            }

            /// <summary>
            /// The tag decides; equal tags return 0.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MultimodalStage other = (MultimodalStage)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Alignment hashes to 0 and InstructionTuning to 1.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(MultimodalStage obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            public bool Equals(MultimodalStage obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is MultimodalStage other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is MultimodalStage other && Equals(other);
            }
        }

        /// <summary>
        /// Bit width of quantized KV-cache entries. Tag 0 is INT8, tag 1 INT4.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class QuantBitWidth : IEquatable<QuantBitWidth>, IStructuralEquatable, IComparable<QuantBitWidth>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// INT8 sorts before INT4 because ordering follows the tag, not the bit count.
            /// </summary>
            public static class Tags
            {
                public const int INT8 = 0;
                public const int INT4 = 1;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Cached cases handed out by the static properties.
            /// </summary>
            internal static readonly QuantBitWidth _unique_INT8 = new QuantBitWidth(0);
            internal static readonly QuantBitWidth _unique_INT4 = new QuantBitWidth(1);

            internal QuantBitWidth(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public static QuantBitWidth INT8
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_INT8; }
            }

            public bool IsINT8
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            public static QuantBitWidth INT4
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_INT4; }
            }

            public bool IsINT4
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<QuantBitWidth, string>, Unit, string, string, QuantBitWidth>("%+A")).Invoke(this);
            }

            public int CompareTo(QuantBitWidth obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((QuantBitWidth)obj);
            }

            /// <summary>
            /// The tag decides; equal tags return 0.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                QuantBitWidth other = (QuantBitWidth)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// INT8 hashes to 0 and INT4 to 1.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(QuantBitWidth obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            public bool Equals(QuantBitWidth obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    default:
                        return true;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is QuantBitWidth other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is QuantBitWidth other && Equals(other);
            }
        }

        /// <summary>
        /// How quantization scales are grouped. Tag 2 (PerGroup, with its group size) is the one INT4 needs.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class QuantStrategy : IEquatable<QuantStrategy>, IStructuralEquatable, IComparable<QuantStrategy>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// PerChannel and PerToken are cached field-less cases; PerGroup is a subclass carrying
            /// a group size.
            /// </summary>
            public static class Tags
            {
                public const int PerChannel = 0;
                public const int PerToken = 1;
                public const int PerGroup = 2;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Only the two field-less cases are cached; PerGroup values come from NewPerGroup.
            /// </summary>
            internal static readonly QuantStrategy _unique_PerChannel = new QuantStrategy(0);
            internal static readonly QuantStrategy _unique_PerToken = new QuantStrategy(1);

            /// <summary>
            /// Internal; PerGroup calls it with tag 2.
            /// </summary>
            internal QuantStrategy(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public static QuantStrategy PerChannel
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_PerChannel; }
            }

            public bool IsPerChannel
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            public static QuantStrategy PerToken
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_PerToken; }
            }

            public bool IsPerToken
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            /// <summary>
            /// Allocates on each call; equality goes by group size, so NewPerGroup(64) twice gives
            /// two equal, distinct objects.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static QuantStrategy NewPerGroup(int item)
            {
                return new PerGroup(item);
            }

            /// <summary>
            /// Tag 2 always belongs to a PerGroup object, which the casts in the comparison methods
            /// rely on.
            /// </summary>
            public bool IsPerGroup
            {
                [DebuggerNonUserCode]
                get { return _tag == 2; }
            }

            [Serializable]
            public class PerGroup : QuantStrategy
            {
                /// <summary>
                /// Group size; read only when both sides are PerGroup.
                /// </summary>
                internal readonly int _item;

                /// <summary>
                /// Passes tag 2 to the base.
                /// </summary>
                internal PerGroup(int item) : base(2)
                {
                    _item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public int Item
                {
                    [DebuggerNonUserCode]
                    get { return _item; }
                }

            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<QuantStrategy, string>, Unit, string, string, QuantStrategy>("%+A")).Invoke(this);
            }

            public int CompareTo(QuantStrategy obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((QuantStrategy)obj);
            }

            /// <summary>
            /// Tags decide first, so any PerChannel sorts before any PerGroup; two PerGroup values
            /// then compare sizes, 32 before 64.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                QuantStrategy other = (QuantStrategy)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    case 2:
                    {
                        // Equal tags of 2 mean both objects are PerGroup, so these casts succeed.
                        PerGroup x = (PerGroup)this;
                        PerGroup y = (PerGroup)other;
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, x._item, y._item);
                    }
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// The field-less cases hash to their tag, 0 or 1; PerGroup mixes its size and then its
            /// tag.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    case 2:
                    {
                        PerGroup x = (PerGroup)this;
                        // A group size of 64 hashes to 64, giving num = -1640531527 + 64 =
                        // -1640531463 before the tag step.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, x._item) + ((num << 6) + (num >> 2)));
                        // Mixes tag 2 into the shifted size hash so PerGroup values spread away
                        // from the bare tags 0 and 1.
                        return -1640531527 + (2 + ((num << 6) + (num >> 2)));
                    }
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Null or a different tag is unequal; PerGroup values also need equal sizes.
            /// </summary>
            public bool Equals(QuantStrategy obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    case 2:
                    {
                        PerGroup x = (PerGroup)this;
                        PerGroup y = (PerGroup)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, x._item, y._item);
                    }
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Same rules without a comparer.
            /// </summary>
            public bool Equals(QuantStrategy obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    case 2:
                    {
                        PerGroup x = (PerGroup)this;
                        PerGroup y = (PerGroup)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(x._item, y._item);
                    }
                    default:
                        return true;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is QuantStrategy other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is QuantStrategy other && Equals(other);
            }
        }

        /// <summary>
        /// How an answer is produced: one direct call, chain of thought, draft and refine over up to maxPasses passes,
        /// majority vote over samples, or a single pass with no verification rounds.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class ReasoningPipeline : IEquatable<ReasoningPipeline>, IStructuralEquatable, IComparable<ReasoningPipeline>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The tag order is the sort order: Direct, ChainOfThought, DraftAndRefine,
            /// ConsensusVoting, SinglePass.
            /// </summary>
            public static class Tags
            {
                public const int Direct = 0;
                public const int ChainOfThought = 1;
                public const int DraftAndRefine = 2;
                public const int ConsensusVoting = 3;
                public const int SinglePass = 4;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Only the three field-less cases are cached; SinglePass uses tag 4, with tags 2 and 3
            /// left to the payload cases.
            /// </summary>
            internal static readonly ReasoningPipeline _unique_Direct = new ReasoningPipeline(0);
            internal static readonly ReasoningPipeline _unique_ChainOfThought = new ReasoningPipeline(1);
            internal static readonly ReasoningPipeline _unique_SinglePass = new ReasoningPipeline(4);

            internal ReasoningPipeline(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public static ReasoningPipeline Direct
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_Direct; }
            }

            public bool IsDirect
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            public static ReasoningPipeline ChainOfThought
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_ChainOfThought; }
            }

            public bool IsChainOfThought
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            /// <summary>
            /// Allocates on each call; equality compares maxPasses.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static ReasoningPipeline NewDraftAndRefine(int maxPasses)
            {
                return new DraftAndRefine(maxPasses);
            }

            public bool IsDraftAndRefine
            {
                [DebuggerNonUserCode]
                get { return _tag == 2; }
            }

            /// <summary>
            /// Allocates on each call; equality compares the sample count.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static ReasoningPipeline NewConsensusVoting(int samples)
            {
                return new ConsensusVoting(samples);
            }

            public bool IsConsensusVoting
            {
                [DebuggerNonUserCode]
                get { return _tag == 3; }
            }

            public static ReasoningPipeline SinglePass
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
                get { return _unique_SinglePass; }
            }

            public bool IsSinglePass
            {
                [DebuggerNonUserCode]
                get { return _tag == 4; }
            }

            /// <summary>
            /// Carries the pass limit; passes tag 2 to the base.
            /// </summary>
            [Serializable]
            public class DraftAndRefine : ReasoningPipeline
            {
                internal readonly int _maxPasses;

                internal DraftAndRefine(int maxPasses) : base(2)
                {
                    _maxPasses = maxPasses;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public int maxPasses
                {
                    [DebuggerNonUserCode]
                    get { return _maxPasses; }
                }

            }

            /// <summary>
            /// Carries the sample count; passes tag 3 to the base.
            /// </summary>
            [Serializable]
            public class ConsensusVoting : ReasoningPipeline
            {
                internal readonly int _samples;

                internal ConsensusVoting(int samples) : base(3)
                {
                    _samples = samples;
                }

                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public int samples
                {
                    [DebuggerNonUserCode]
                    get { return _samples; }
                }

            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ReasoningPipeline, string>, Unit, string, string, ReasoningPipeline>("%+A")).Invoke(this);
            }

            public int CompareTo(ReasoningPipeline obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((ReasoningPipeline)obj);
            }

            /// <summary>
            /// Example: ConsensusVoting(5) against SinglePass returns -1 from the tags (3 &lt; 4);
            /// DraftAndRefine(3) against DraftAndRefine(5) reaches case 2 and returns negative.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                ReasoningPipeline other = (ReasoningPipeline)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    case 2:
                    {
                        // Equal tags of 2 mean both are DraftAndRefine, so the casts succeed.
                        DraftAndRefine x = (DraftAndRefine)this;
                        DraftAndRefine y = (DraftAndRefine)other;
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, x._maxPasses, y._maxPasses);
                    }
                    case 3:
                    {
                        ConsensusVoting x = (ConsensusVoting)this;
                        ConsensusVoting y = (ConsensusVoting)other;
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, x._samples, y._samples);
                    }
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Payload cases mix their count and then the tag; field-less cases hash to their tag,
            /// so SinglePass hashes to 4.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    case 2:
                    {
                        DraftAndRefine x = (DraftAndRefine)this;
                        // maxPasses 3 gives num = -1640531527 + 3 = -1640531524 before the tag
                        // step.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, x._maxPasses) + ((num << 6) + (num >> 2)));
                        return -1640531527 + (2 + ((num << 6) + (num >> 2)));
                    }
                    case 3:
                    {
                        ConsensusVoting x = (ConsensusVoting)this;
                        // samples 5 gives num = -1640531522 before tag 3 is mixed in.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, x._samples) + ((num << 6) + (num >> 2)));
                        return -1640531527 + (3 + ((num << 6) + (num >> 2)));
                    }
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tags must match; payload cases also need equal counts.
            /// </summary>
            public bool Equals(ReasoningPipeline obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    case 2:
                    {
                        DraftAndRefine x = (DraftAndRefine)this;
                        DraftAndRefine y = (DraftAndRefine)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, x._maxPasses, y._maxPasses);
                    }
                    case 3:
                    {
                        ConsensusVoting x = (ConsensusVoting)this;
                        ConsensusVoting y = (ConsensusVoting)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(comp, x._samples, y._samples);
                    }
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Same rules without a comparer.
            /// </summary>
            public bool Equals(ReasoningPipeline obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    case 2:
                    {
                        DraftAndRefine x = (DraftAndRefine)this;
                        DraftAndRefine y = (DraftAndRefine)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(x._maxPasses, y._maxPasses);
                    }
                    case 3:
                    {
                        ConsensusVoting x = (ConsensusVoting)this;
                        ConsensusVoting y = (ConsensusVoting)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(x._samples, y._samples);
                    }
                    default:
                        return true;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is ReasoningPipeline other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is ReasoningPipeline other && Equals(other);
            }
        }

        /// <summary>
        /// Tag, ordering, equality and hashing of NormType (cases in Types.2.ComparisonHelpers.cs).
        /// </summary>
        public partial struct NormType
        {
            /// <summary>
            /// Sets the tag; as a value type, default(NormType) has tag 0.
            /// </summary>
            internal NormType(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// Prints the case name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<NormType, string>, Unit, string, string, NormType>("%+A")).Invoke(this);
            }

            /// <summary>Cases order by tag, in declaration order.</summary>
            public int CompareTo(NormType obj)
            {
                return _tag < obj._tag ? -1 : (_tag > obj._tag ? 1 : 0);
            }

            /// <summary>
            /// Unboxes obj; anything other than a boxed NormType makes the cast throw.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((NormType)obj);
            }

            /// <summary>
            /// Ignores the comparer; tags alone decide.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((NormType)obj);
            }

            /// <summary>
            /// Hash is the tag whatever the comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return _tag;
            }

            public override int GetHashCode()
            {
                return _tag;
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(NormType obj, IEqualityComparer comp)
            {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is NormType other && Equals(other, comp);
            }

            public bool Equals(NormType obj)
            {
                return _tag == obj._tag;
            }

            /// <summary>
            /// Only a boxed NormType can be equal; other objects and null give false.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is NormType other && Equals(other);
            }
        }

        /// <summary>
        /// Tag, the Float16 case, ordering, equality and hashing of MixedPrecisionMode (Types.4.ModelConfigEquality.cs).
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial struct MixedPrecisionMode
        {
            /// <summary>
            /// Off (0) sorts first and Float16 (2) last.
            /// </summary>
            public static class Tags
            {
                public const int Off = 0;
                public const int BFloat16 = 1;
                public const int Float16 = 2;
            }

            /// <summary>
            /// default(MixedPrecisionMode) has tag 0, the Off case.
            /// </summary>
            internal MixedPrecisionMode(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// True only for tag 1; supportsBFloat16Compute is the probe for whether a device can
            /// run bfloat16 matmuls.
            /// </summary>
            public bool IsBFloat16
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            /// <summary>
            /// Builds a fresh value on each read; as the struct holds only a tag, every Float16
            /// equals every other.
            /// </summary>
            public static MixedPrecisionMode Float16
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                get { return new MixedPrecisionMode(2); }
            }

            public bool IsFloat16
            {
                [DebuggerNonUserCode]
                get { return _tag == 2; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MixedPrecisionMode, string>, Unit, string, string, MixedPrecisionMode>("%+A")).Invoke(this);
            }

            /// <summary>Cases order by tag, in declaration order.</summary>
            public int CompareTo(MixedPrecisionMode obj)
            {
                // Example: BFloat16 (1) against Float16 (2) returns -1.
                return _tag < obj._tag ? -1 : (_tag > obj._tag ? 1 : 0);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((MixedPrecisionMode)obj);
            }

            /// <summary>
            /// Ignores the comparer; tags alone decide.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((MixedPrecisionMode)obj);
            }

            /// <summary>
            /// Hash is the tag, 0 to 2.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return _tag;
            }

            public override int GetHashCode()
            {
                return _tag;
            }

            public bool Equals(MixedPrecisionMode obj, IEqualityComparer comp)
            {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is MixedPrecisionMode other && Equals(other, comp);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(MixedPrecisionMode obj)
            {
                return _tag == obj._tag;
            }

            public override bool Equals(object obj)
            {
                return obj is MixedPrecisionMode other && Equals(other);
            }
        }

        /// <summary>
        /// Tag, the remaining projection cases, ordering, equality and hashing of LoraTarget (Types.25.AgentLoop.cs).
        /// </summary>
        public partial struct LoraTarget
        {
            /// <summary>
            /// Attention projections take tags 0 to 3 and feed-forward ones 4 to 6, so a sorted
            /// target list puts the attention targets first.
            /// </summary>
            public static class Tags
            {
                public const int QueryProjection = 0;
                public const int KeyProjection = 1;
                public const int ValueProjection = 2;
                public const int OutputProjection = 3;
                public const int FfnGate = 4;
                public const int FfnUp = 5;
                public const int FfnDown = 6;
            }

            /// <summary>
            /// default(LoraTarget) is QueryProjection, tag 0.
            /// </summary>
            internal LoraTarget(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public bool IsQueryProjection
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            /// <summary>
            /// A new value on each read; equality is by tag, so separate reads compare equal.
            /// </summary>
            public static LoraTarget KeyProjection
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return new LoraTarget(1); }
            }

            public bool IsKeyProjection
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            public static LoraTarget ValueProjection
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                get { return new LoraTarget(2); }
            }

            public bool IsValueProjection
            {
                [DebuggerNonUserCode]
                get { return _tag == 2; }
            }

            public static LoraTarget OutputProjection
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                get { return new LoraTarget(3); }
            }

            public bool IsOutputProjection
            {
                [DebuggerNonUserCode]
                get { return _tag == 3; }
            }

            public static LoraTarget FfnGate
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
                get { return new LoraTarget(4); }
            }

            public bool IsFfnGate
            {
                [DebuggerNonUserCode]
                get { return _tag == 4; }
            }

            public static LoraTarget FfnUp
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
                get { return new LoraTarget(5); }
            }

            public bool IsFfnUp
            {
                [DebuggerNonUserCode]
                get { return _tag == 5; }
            }

            public static LoraTarget FfnDown
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
                get { return new LoraTarget(6); }
            }

            public bool IsFfnDown
            {
                [DebuggerNonUserCode]
                get { return _tag == 6; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LoraTarget, string>, Unit, string, string, LoraTarget>("%+A")).Invoke(this);
            }

            /// <summary>Cases order by tag, in declaration order.</summary>
            public int CompareTo(LoraTarget obj)
            {
                // Example: FfnDown (6) against QueryProjection (0) returns 1.
                return _tag < obj._tag ? -1 : (_tag > obj._tag ? 1 : 0);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((LoraTarget)obj);
            }

            /// <summary>
            /// Ignores the comparer; unboxing throws for another type.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((LoraTarget)obj);
            }

            /// <summary>
            /// Hash is the tag, 0 to 6.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return _tag;
            }

            public override int GetHashCode()
            {
                return _tag;
            }

            public bool Equals(LoraTarget obj, IEqualityComparer comp)
            {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is LoraTarget other && Equals(other, comp);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(LoraTarget obj)
            {
                return _tag == obj._tag;
            }

            public override bool Equals(object obj)
            {
                return obj is LoraTarget other && Equals(other);
            }
        }

        /// <summary>
        /// Tag, ordering, equality and hashing of TaskCategory (Types.22.AgentCard.cs).
        /// </summary>
        public partial struct TaskCategory
        {
            /// <summary>
            /// Correctness sorts first and Conversation last.
            /// </summary>
            public static class Tags
            {
                public const int Correctness = 0;
                public const int Creativity = 1;
                public const int Speed = 2;
                public const int CodeGeneration = 3;
                public const int Translation = 4;
                public const int Analysis = 5;
                public const int Conversation = 6;
            }

            /// <summary>
            /// Matches one of the Tags constants.
            /// </summary>
            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TaskCategory, string>, Unit, string, string, TaskCategory>("%+A")).Invoke(this);
            }

            /// <summary>Cases order by tag, in declaration order.</summary>
            public int CompareTo(TaskCategory obj)
            {
                // Example: Speed (2) against Analysis (5) returns -1.
                return _tag < obj._tag ? -1 : (_tag > obj._tag ? 1 : 0);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((TaskCategory)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((TaskCategory)obj);
            }

            /// <summary>
            /// Hash is the tag, 0 to 6.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return _tag;
            }

            public override int GetHashCode()
            {
                return _tag;
            }

            public bool Equals(TaskCategory obj, IEqualityComparer comp)
            {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is TaskCategory other && Equals(other, comp);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(TaskCategory obj)
            {
                return _tag == obj._tag;
            }

            public override bool Equals(object obj)
            {
                return obj is TaskCategory other && Equals(other);
            }
        }

        /// <summary>
        /// Tag, the Abandoned case, ordering, equality and hashing of SessionPhase (Types.32.ExperienceEntry.cs).
        /// </summary>
        public partial struct SessionPhase
        {
            /// <summary>
            /// Tags follow the declared phase order, so Planning sorts first and Abandoned last.
            /// </summary>
            public static class Tags
            {
                public const int Planning = 0;
                public const int Executing = 1;
                public const int Reflecting = 2;
                public const int Complete = 3;
                public const int Abandoned = 4;
            }

            /// <summary>
            /// default(SessionPhase) has tag 0, Planning.
            /// </summary>
            internal SessionPhase(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// True only for tag 3; an Abandoned session is not Complete.
            /// </summary>
            public bool IsComplete
            {
                [DebuggerNonUserCode]
                get { return _tag == 3; }
            }

            /// <summary>
            /// A new value on each read; equal to every other Abandoned by tag.
            /// </summary>
            public static SessionPhase Abandoned
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
                get { return new SessionPhase(4); }
            }

            public bool IsAbandoned
            {
                [DebuggerNonUserCode]
                get { return _tag == 4; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SessionPhase, string>, Unit, string, string, SessionPhase>("%+A")).Invoke(this);
            }

            /// <summary>Cases order by tag, in declaration order.</summary>
            public int CompareTo(SessionPhase obj)
            {
                // Example: Executing (1) against Reflecting (2) returns -1.
                return _tag < obj._tag ? -1 : (_tag > obj._tag ? 1 : 0);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((SessionPhase)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((SessionPhase)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // Hash is the tag, 0 to 4.
                return _tag;
            }

            public override int GetHashCode()
            {
                return _tag;
            }

            public bool Equals(SessionPhase obj, IEqualityComparer comp)
            {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is SessionPhase other && Equals(other, comp);
            }

            public bool Equals(SessionPhase obj)
            {
                return _tag == obj._tag;
            }

            public override bool Equals(object obj)
            {
                return obj is SessionPhase other && Equals(other);
            }
        }

        /// <summary>
        /// Tag, ordering, equality and hashing of FineTuningStage (Types.9.TrainingConfigEquality.cs).
        /// </summary>
        public partial struct FineTuningStage
        {
            /// <summary>
            /// Tags follow declaration order, so Sft (1) sorts before Dpo (2) and PromptTuned last.
            /// </summary>
            public static class Tags
            {
                public const int Pretrained = 0;
                public const int Sft = 1;
                public const int Dpo = 2;
                public const int Rl = 3;
                public const int PromptTuned = 4;
            }

            /// <summary>
            /// default(FineTuningStage) is Pretrained, tag 0.
            /// </summary>
            internal FineTuningStage(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FineTuningStage, string>, Unit, string, string, FineTuningStage>("%+A")).Invoke(this);
            }

            /// <summary>Cases order by tag, in declaration order.</summary>
            public int CompareTo(FineTuningStage obj)
            {
                // Example: Rl (3) against Sft (1) returns 1.
                return _tag < obj._tag ? -1 : (_tag > obj._tag ? 1 : 0);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((FineTuningStage)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((FineTuningStage)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // Hash is the tag, 0 to 4.
                return _tag;
            }

            public override int GetHashCode()
            {
                return _tag;
            }

            public bool Equals(FineTuningStage obj, IEqualityComparer comp)
            {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is FineTuningStage other && Equals(other, comp);
            }

            public bool Equals(FineTuningStage obj)
            {
                // Equal exactly when the tags match.
                return _tag == obj._tag;
            }

            public override bool Equals(object obj)
            {
                return obj is FineTuningStage other && Equals(other);
            }
        }

        /// <summary>
        /// Equality of CurriculumStage over StartStep, EndStep and SourceWeights (Types.5.DataMixConfigs.cs).
        /// </summary>
        public sealed partial class CurriculumStage
        {
            /// <summary>
            /// Step bounds compare with ==, then the weight maps through the comparer; two maps are
            /// equal when they hold the same source names with equal weights.
            /// </summary>
            public bool Equals(CurriculumStage obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                // The int tests come first, so a step mismatch returns before the map is walked.
                return _startStep == obj._startStep && _endStep == obj._endStep && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, float>>(comp, _sourceWeights, obj._sourceWeights);
            }

            public bool Equals(CurriculumStage? obj)
            {
                // The typed path passes the ER comparer, under which NaN weights count as equal.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or another type is unequal.
                return obj is CurriculumStage other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is CurriculumStage other && Equals(other);
            }
        }

        /// <summary>
        /// Equality of Document over Source and Text (Types.12.CheckpointMetadata.cs).
        /// </summary>
        public sealed partial class Document
        {
            public bool Equals(Document obj)
            {
                // Routes to the comparer overload with the ER comparer.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or another type is unequal.
                return obj is Document other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is Document other && Equals(other);
            }
        }

        /// <summary>
        /// Equality of SemanticCoverageStats (Types.28.WordNetDb.cs).
        /// </summary>
        public sealed partial class SemanticCoverageStats
        {
            public bool Equals(SemanticCoverageStats obj)
            {
                // Routes to the comparer overload with the ER comparer.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or another type is unequal.
                return obj is SemanticCoverageStats other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is SemanticCoverageStats other && Equals(other);
            }
        }

        /// <summary>
        /// Hashing and equality of DonorSpec over its four fields (Types.7.DonorSpec.cs).
        /// </summary>
        public sealed partial class DonorSpec
        {
            /// <summary>
            /// Folds LayerFilter, Weight, BaseLine, Model, so Model goes in last and unshifted;
            /// equality reads them in the opposite order.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<LayerFilter>(comp, _layerFilter) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _weight) + ((num << 6) + (num >> 2)));
                // The optional baseline hashes as None or as its wrapped model reference.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ModelRef>>(comp, _baseLine) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ModelRef>(comp, _model) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Model first, then the optional baseline (None equals only None), weight, layer
            /// filter; stops at the first mismatch.
            /// </summary>
            public bool Equals(DonorSpec obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ModelRef>(comp, _model, obj._model) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ModelRef>>(comp, _baseLine, obj._baseLine) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(comp, _weight, obj._weight) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<LayerFilter>(comp, _layerFilter, obj._layerFilter);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is DonorSpec other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; a NaN weight equals NaN here.
            /// </summary>
            public bool Equals(DonorSpec obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ModelRef>(_model, obj._model) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<ModelRef>>(_baseLine, obj._baseLine) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(_weight, obj._weight) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<LayerFilter>(_layerFilter, obj._layerFilter);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is DonorSpec other && Equals(other);
            }
        }

        /// <summary>
        /// Equality of GenerationResult over all its fields (Types.20.GenerationResult.cs).
        /// </summary>
        public sealed partial class GenerationResult
        {
            /// <summary>
            /// Ten fields in order, stopping at the first mismatch. tokenIds is an array, which F#
            /// generic equality compares element by element, so two results with the same ids in
            /// separate arrays are equal.
            /// </summary>
            public bool Equals(GenerationResult obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, text, obj.text) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, thinkingText, obj.thinkingText) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, tokenIds, obj.tokenIds) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ConfidenceSignals>(comp, confidence, obj.confidence) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<StopReason>(comp, stopReason, obj.stopReason) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpValueOption<CalibratedConfidence>>(comp, calibratedConfidence, obj.calibratedConfidence) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpList<ToolCallInfo>>(comp, toolCalls, obj.toolCalls) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<UserSentimentSignals>>(comp, userSentiment, obj.userSentiment) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpValueOption<SpeculationMetrics>>(comp, speculationMetrics, obj.speculationMetrics) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpList<CitedSource>>(comp, citations, obj.citations);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or another type is unequal.
                return obj is GenerationResult other && Equals(other, comp);
            }

            /// <summary>
            /// ER path over the same ten fields.
            /// </summary>
            public bool Equals(GenerationResult obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(text, obj.text) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(thinkingText, obj.thinkingText) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(tokenIds, obj.tokenIds) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ConfidenceSignals>(confidence, obj.confidence) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<StopReason>(stopReason, obj.stopReason) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<CalibratedConfidence>>(calibratedConfidence, obj.calibratedConfidence) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<ToolCallInfo>>(toolCalls, obj.toolCalls) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<UserSentimentSignals>>(userSentiment, obj.userSentiment) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<SpeculationMetrics>>(speculationMetrics, obj.speculationMetrics) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<CitedSource>>(citations, obj.citations);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is GenerationResult other && Equals(other);
            }
        }

        /// <summary>
        /// Hashing and equality of NlpEvalResult over its scores and texts (Types.10.QualityEval.cs).
        /// </summary>
        public sealed partial class NlpEvalResult
        {
            /// <summary>
            /// Folds Candidate, Reference, TokenF1Score, GleuScore, BleuScore in that order, the
            /// reverse of the equality order, so BleuScore enters last and unshifted.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                // num is 0 here, so this step is the constant plus the candidate text's hash.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, Candidate) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, Reference) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, TokenF1Score) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, GleuScore) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, BleuScore) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Scores first: a BLEU mismatch returns false before the texts are compared.
            /// </summary>
            public bool Equals(NlpEvalResult obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<double>(comp, BleuScore, obj.BleuScore) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<double>(comp, GleuScore, obj.GleuScore) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<double>(comp, TokenF1Score, obj.TokenF1Score) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, Reference, obj.Reference) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, Candidate, obj.Candidate);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is NlpEvalResult other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; NaN scores count as equal.
            /// </summary>
            public bool Equals(NlpEvalResult obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(BleuScore, obj.BleuScore) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(GleuScore, obj.GleuScore) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(TokenF1Score, obj.TokenF1Score) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(Reference, obj.Reference) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(Candidate, obj.Candidate);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is NlpEvalResult other && Equals(other);
            }
        }

        /// <summary>
        /// Constructor, ordering, hashing and equality of DpoExample over System, User, Chosen and Rejected (Types.26.SftDpoExamples.cs).
        /// </summary>
        public sealed partial class DpoExample
        {
            /// <summary>
            /// Goes through object to the comparer overload with GenericComparer.
            /// </summary>
            public int CompareTo(DpoExample obj)
            {
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// System prompt first: None sorts before Some, so an example without a system prompt
            /// sorts before one with it whatever the other fields; then user, chosen and rejected
            /// compare ordinally.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                DpoExample other = (DpoExample)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, system, other.system)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, user, other.user)) != 0) return num;
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, chosen, other.chosen)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, rejected, other.rejected);
            }

            /// <summary>
            /// Folds rejected, chosen, user, system, so the optional system prompt enters last.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, rejected) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, chosen) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, user) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, system) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-driven equality over the four fields in declaration order.
            /// </summary>
            public bool Equals(DpoExample obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, system, obj.system) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, user, obj.user) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, chosen, obj.chosen) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, rejected, obj.rejected);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is DpoExample other && Equals(other, comp);
            }

            /// <summary>
            /// ER path; strings and options behave as on the comparer path.
            /// </summary>
            public bool Equals(DpoExample obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null) return false;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(system, obj.system) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(user, obj.user) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(chosen, obj.chosen) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string>(rejected, obj.rejected);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is DpoExample other && Equals(other);
            }
        }

        public sealed partial class DpoExample
        {
            /// <summary>
            /// Stores the four fields; system may be None, the others are stored as given.
            /// </summary>
            public DpoExample(FSharpOption<string> system, string user, string chosen, string rejected)
            {
                this.system = system;
                this.user = user;
                this.chosen = chosen;
                this.rejected = rejected;
            }

            /// <summary>
            /// Prints all four texts by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DpoExample, string>, Unit, string, string, DpoExample>("%+A")).Invoke(this);
            }
        }

        /// <summary>
        /// Ordering of MixStrategy through its comparer overload (Types.6.DataMixture.cs).
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class MixStrategy
        {
            public int CompareTo(MixStrategy obj)
            {
                // Goes through object to the comparer overload, so both entry points share one
                // order.
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                // Hands obj on without casting it here.
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }
        }

        /// <summary>
        /// Ordering of TrainingConfig through its comparer overload (Types.9.TrainingConfigEquality.cs).
        /// </summary>
        public sealed partial class TrainingConfig
        {
            public int CompareTo(TrainingConfig obj)
            {
                // Goes through object to the comparer overload with GenericComparer.
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                // Hands obj on without casting it here.
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }
        }

        /// <summary>
        /// Equality of LookaheadParams through its comparer overload (Types.8.OptimizerParams.cs).
        /// </summary>
        public partial struct LookaheadParams
        {
            public bool Equals(LookaheadParams obj)
            {
                // Routes to the comparer overload with the ER comparer.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }
        }

        /// <summary>
        /// One search hit: title, address, snippet and relevance score. Ordering goes through CompareSearchResults/CompareSearchResultsWith (Types.2.ComparisonHelpers.cs).
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class SearchResult
        {
            /// <summary>
            /// Not readonly, unlike the records above; if assembly code changes a field after the
            /// result is in a hash set or dictionary, its stored hash no longer matches.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string _title;

            /// <summary>
            /// Result address; compared ordinally in Equals.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string _url;

            /// <summary>
            /// Result snippet text.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string _snippet;

            /// <summary>
            /// Relevance score; Equals compares it with ==.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _score;

            /// <summary>
            /// Expression-bodied getters return the backing fields.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Title => _title;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Url => _url;

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string Snippet => _snippet;

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public float Score => _score;

            /// <summary>
            /// Stores the four values as given.
            /// </summary>
            public SearchResult(string title, string url, string snippet, float score)
            {
                _title = title;
                _url = url;
                _snippet = snippet;
                _score = score;
            }

            /// <summary>
            /// Prints all four fields by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SearchResult, string>, Unit, string, string, SearchResult>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Null is handled here before the ordering helper runs, and sorts first.
            /// </summary>
            public int CompareTo(SearchResult obj)
            {
                if (obj == null) return 1;
                return CompareSearchResults(this, obj, null);
            }

            /// <summary>
            /// The cast throws InvalidCastException for another type; null reaches the typed check
            /// and returns 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((SearchResult)obj);
            }

            /// <summary>
            /// No ReferenceEquals shortcut; a null other gives 1, otherwise the comparer-aware
            /// helper decides.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                SearchResult other = (SearchResult)obj;
                if (other == null) return 1;
                return CompareSearchResultsWith(comp, this, other, null);
            }

            /// <summary>
            /// Folds Score, Snippet, Url, Title; strings use their own GetHashCode with 0 for null.
            /// .NET randomizes string hashes per process, so these values must not be stored or
            /// compared across runs.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _score) + ((num << 6) + (num >> 2)));
                // A null snippet contributes 0.
                num = -1640531527 + ((_snippet?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((_url?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                // Title is folded last and the result returned directly.
                return -1640531527 + ((_title?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            }

            /// <summary>
            /// Passes GenericEqualityComparer, which only the score step uses.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Ignores comp: strings compare ordinally and Score with ==, so a NaN score makes two
            /// otherwise equal results unequal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is SearchResult other && string.Equals(_title, other._title) && string.Equals(_url, other._url) && string.Equals(_snippet, other._snippet) && _score == other._score;
            }
        }

        /// <summary>
        /// Outcome of the quality gate: whether it passed, the check counts, and the score against its threshold.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class QualityGateResult
        {
            /// <summary>
            /// Whether the gate passed; first ordering key.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool _passed;

            /// <summary>
            /// Total number of checks run.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int _totalChecks;

            /// <summary>
            /// Checks that passed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int _passedChecks;

            /// <summary>
            /// Checks that failed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int _failedChecks;

            /// <summary>
            /// Gate score; compared through the comparer.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double _score;

            /// <summary>
            /// Threshold the score was judged against.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double _threshold;

            /// <summary>
            /// Expression-bodied getters return the backing fields.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public bool Passed => _passed;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int TotalChecks => _totalChecks;

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int PassedChecks => _passedChecks;

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public int FailedChecks => _failedChecks;

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public double Score => _score;

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public double Threshold => _threshold;

            /// <summary>
            /// Stores the six values as given; the counts are not checked to add up.
            /// </summary>
            public QualityGateResult(bool passed, int totalChecks, int passedChecks, int failedChecks, double score, double threshold)
            {
                _passed = passed;
                _totalChecks = totalChecks;
                _passedChecks = passedChecks;
                _failedChecks = failedChecks;
                _score = score;
                _threshold = threshold;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<QualityGateResult, string>, Unit, string, string, QualityGateResult>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Goes through object to the comparer overload with GenericComparer.
            /// </summary>
            public int CompareTo(QualityGateResult obj)
            {
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// Passed first: bool.CompareTo puts false before true, so failed gates sort first; the
            /// counts then compare as ints and Score and Threshold through the comparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                QualityGateResult other = (QualityGateResult)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                int num;
                // Example: a failed gate with 10 checks sorts before a passed gate with 3, since
                // Passed decides before TotalChecks is read.
                if ((num = _passed.CompareTo(other._passed)) != 0) return num;
                if ((num = _totalChecks.CompareTo(other._totalChecks)) != 0) return num;
                if ((num = _passedChecks.CompareTo(other._passedChecks)) != 0) return num;
                if ((num = _failedChecks.CompareTo(other._failedChecks)) != 0) return num;
                // Score 0.7 against 0.9 returns negative before Threshold is read.
                if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, _score, other._score)) != 0) return num;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, _threshold, other._threshold);
            }
        }

        /// <summary>
        /// The cases, tag, ordering, equality and hashing of StopReason (Types.18.ConfidenceSignals.cs): tags 0 MaxTokensReached,
        /// 1 EndOfTextToken, 2 StopSequenceMatched with the matched text, 3 ToolCallRequested.
        /// </summary>
        public partial class StopReason
        {
            /// <summary>
            /// Case numbers; ordering goes by these, so MaxTokensReached sorts first and
            /// ToolCallRequested last.
            /// </summary>
            public static class Tags
            {
                public const int MaxTokensReached = 0;
                public const int EndOfTextToken = 1;
                public const int StopSequenceMatched = 2;
                public const int ToolCallRequested = 3;
            }

            /// <summary>
            /// Matches one of the Tags constants.
            /// </summary>
            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// Returns the shared tag-1 instance.
            /// </summary>
            public static StopReason EndOfTextToken
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return _unique_EndOfTextToken; }
            }

            /// <summary>
            /// Tests the tag, not the reference.
            /// </summary>
            public bool IsEndOfTextToken => Tag == 1;

            /// <summary>
            /// Allocates on each call; equality compares the matched text.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static StopReason NewStopSequenceMatched(string item)
            {
                return new StopSequenceMatched(item);
            }

            public bool IsStopSequenceMatched => Tag == 2;

            /// <summary>
            /// Returns the shared tag-3 instance.
            /// </summary>
            public static StopReason ToolCallRequested
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                get { return _unique_ToolCallRequested; }
            }

            public bool IsToolCallRequested => Tag == 3;

            /// <summary>
            /// The only case carrying data: the stop text that matched.
            /// </summary>
            [Serializable]
            public class StopSequenceMatched : StopReason
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string item;

                /// <summary>
                /// Passes tag 2 to the base.
                /// </summary>
                internal StopSequenceMatched(string item) : base(2)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public string Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<StopReason, string>, Unit, string, string, StopReason>("%+A")).Invoke(this);
            }

            public int CompareTo(StopReason obj)
            {
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// Tag first, then for two StopSequenceMatched values an ordinal compare of the text,
            /// so "END" sorts before "end".
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                StopReason other = (StopReason)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                // Equal tags of 2 mean other is also StopSequenceMatched, so the cast succeeds;
                // CompareOrdinal puts a null text before any string.
                if (this is StopSequenceMatched x) return string.CompareOrdinal(x.item, ((StopSequenceMatched)other).item);
                return 0;
            }

            /// <summary>
            /// For StopSequenceMatched the tag term is (2 &lt;&lt; 6) + (2 &gt;&gt; 2) = 128 + 0 =
            /// 128, so a text hashing to h gives -1640531527 + h + 128 = -1640531399 + h, with null
            /// counting as 0. Other cases hash to their tag.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this is StopSequenceMatched x) return -1640531527 + ((x.item?.GetHashCode() ?? 0) + ((2 << 6) + (2 >> 2)));
                return _tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tag, then ordinal text equality; the comparer is not used.
            /// </summary>
            public bool Equals(StopReason obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                if (this is StopSequenceMatched x) return string.Equals(x.item, ((StopSequenceMatched)obj).item);
                return true;
            }

            public bool Equals(StopReason obj)
            {
                // Routes to the comparer overload with the ER comparer.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or another type is unequal.
                return obj is StopReason other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is StopReason other && Equals(other);
            }
        }

        /// <summary>
        /// The cases, equality and hashing of McpToolResult (Types.24.McpServerTools.cs): ToolSuccess carries the tool's content, ToolError its message.
        /// </summary>
        public abstract partial class McpToolResult
        {
            /// <summary>
            /// Tag first, then the one string the case holds: content for ToolSuccess, message for
            /// ToolError.
            /// </summary>
            public bool Equals(McpToolResult obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || Tag != obj.Tag) return false;
                if (this is ToolSuccess xToolSuccess) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, xToolSuccess._content, ((ToolSuccess)obj)._content);
                if (this is ToolError xToolError) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string>(comp, xToolError._message, ((ToolError)obj)._message);
                return true;
            }

            /// <summary>
            /// Each case mixes its string hash with (Tag &lt;&lt; 6) + (Tag &gt;&gt; 2); a tag of 1
            /// adds 64 + 0. An instance of neither case keeps num at 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                if (this is ToolSuccess xToolSuccess) return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, xToolSuccess._content) + ((Tag << 6) + (Tag >> 2)));
                if (this is ToolError xToolError) return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string>(comp, xToolError._message) + ((Tag << 6) + (Tag >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(McpToolResult obj)
            {
                // Routes to the comparer overload with the ER comparer.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is McpToolResult other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is McpToolResult other && Equals(other);
            }

            /// <summary>
            /// Holds the tool's output string.
            /// </summary>
            [Serializable]
            public class ToolSuccess : McpToolResult
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _content;

                /// <summary>
                /// Stores the content as given.
                /// </summary>
                internal ToolSuccess(string _content)
                {
                    this._content = _content;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public string content
                {
                    [DebuggerNonUserCode]
                    get { return _content; }
                }
            }

            /// <summary>
            /// Holds the error message string.
            /// </summary>
            [Serializable]
            public class ToolError : McpToolResult
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _message;

                /// <summary>
                /// Stores the message as given.
                /// </summary>
                internal ToolError(string _message)
                {
                    this._message = _message;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string message
                {
                    [DebuggerNonUserCode]
                    get { return _message; }
                }
            }
        }

        /// <summary>
        /// The cases and equality of VisionBridgeConfig (Types.29.VisionBridgeConfig.cs): each case carries its bridge settings.
        /// </summary>
        public abstract partial class VisionBridgeConfig
        {
            /// <summary>
            /// Tags must match, then the wrapped config of that case is compared through comp, so a
            /// LinearBridge never equals a QFormerBridge.
            /// </summary>
            public bool Equals(VisionBridgeConfig obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || Tag != obj.Tag) return false;
                if (this is LinearBridge xLinearBridge) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<VisionProjectionConfig>(comp, xLinearBridge.item, ((LinearBridge)obj).item);
                if (this is QFormerBridge xQFormerBridge) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<QFormerConfig>(comp, xQFormerBridge.item, ((QFormerBridge)obj).item);
                if (this is PerceiverBridge xPerceiverBridge) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<PerceiverConfig>(comp, xPerceiverBridge.item, ((PerceiverBridge)obj).item);
                return true;
            }

            public bool Equals(VisionBridgeConfig obj)
            {
                // Routes to the comparer overload with the ER comparer.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Null or another type is unequal.
                return obj is VisionBridgeConfig other && Equals(other, comp);
            }

            /// <summary>
            /// Wraps a linear projection config.
            /// </summary>
            [Serializable]
            public class LinearBridge : VisionBridgeConfig
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly VisionProjectionConfig item;

                internal LinearBridge(VisionProjectionConfig item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public VisionProjectionConfig Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }

            /// <summary>
            /// Wraps a QFormerConfig.
            /// </summary>
            [Serializable]
            public class QFormerBridge : VisionBridgeConfig
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly QFormerConfig item;

                internal QFormerBridge(QFormerConfig item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public QFormerConfig Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }

            /// <summary>
            /// Wraps a PerceiverConfig.
            /// </summary>
            [Serializable]
            public class PerceiverBridge : VisionBridgeConfig
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PerceiverConfig item;

                internal PerceiverBridge(PerceiverConfig item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public PerceiverConfig Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }
        }

        /// <summary>
        /// The cases, ordering, equality and hashing of PeftMethod (Types.31.PeftConfigs.cs): tags 0 Lora, 1 PromptTuning, 2 PrefixTuning.
        /// </summary>
        public abstract partial class PeftMethod
        {

            public int CompareTo(PeftMethod obj)
            {
                // Goes through object to the comparer overload with GenericComparer.
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// Tag first, so every Lora sorts before every PromptTuning; within Lora the LoraConfig
            /// order (rank, alpha, dropout, targets) decides.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                PeftMethod other = (PeftMethod)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (Tag != other.Tag) return Tag < other.Tag ? -1 : 1;
                // Equal tags guarantee the cast on other matches this case.
                if (this is Lora xLora) return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<LoraConfig>(comp, xLora.item, ((Lora)other).item);
                if (this is PromptTuning xPromptTuning) return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<PromptTuningConfig>(comp, xPromptTuning.item, ((PromptTuning)other).item);
                if (this is PrefixTuning xPrefixTuning) return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<PrefixTuningConfig>(comp, xPrefixTuning.item, ((PrefixTuning)other).item);
                return 0;
            }

            /// <summary>
            /// Mixes the wrapped config's hash with (Tag &lt;&lt; 6) + (Tag &gt;&gt; 2): with the
            /// tags 0, 1, 2 that adds 0 for Lora, 64 for PromptTuning and 128 for PrefixTuning.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this is Lora xLora) return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<LoraConfig>(comp, xLora.item) + ((Tag << 6) + (Tag >> 2)));
                if (this is PromptTuning xPromptTuning) return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<PromptTuningConfig>(comp, xPromptTuning.item) + ((Tag << 6) + (Tag >> 2)));
                if (this is PrefixTuning xPrefixTuning) return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<PrefixTuningConfig>(comp, xPrefixTuning.item) + ((Tag << 6) + (Tag >> 2)));
                return Tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tag, then the wrapped config through comp.
            /// </summary>
            public bool Equals(PeftMethod obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || Tag != obj.Tag) return false;
                if (this is Lora xLora) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<LoraConfig>(comp, xLora.item, ((Lora)obj).item);
                if (this is PromptTuning xPromptTuning) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<PromptTuningConfig>(comp, xPromptTuning.item, ((PromptTuning)obj).item);
                if (this is PrefixTuning xPrefixTuning) return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<PrefixTuningConfig>(comp, xPrefixTuning.item, ((PrefixTuning)obj).item);
                return true;
            }

            public bool Equals(PeftMethod obj)
            {
                // Routes to the comparer overload with the ER comparer.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is PeftMethod other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is PeftMethod other && Equals(other);
            }

            /// <summary>
            /// Wraps a LoraConfig.
            /// </summary>
            [Serializable]
            public class Lora : PeftMethod
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly LoraConfig item;

                internal Lora(LoraConfig item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public LoraConfig Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }

            /// <summary>
            /// Wraps a PromptTuningConfig.
            /// </summary>
            [Serializable]
            public class PromptTuning : PeftMethod
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PromptTuningConfig item;

                internal PromptTuning(PromptTuningConfig item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public PromptTuningConfig Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }

            /// <summary>
            /// Wraps a PrefixTuningConfig.
            /// </summary>
            [Serializable]
            public class PrefixTuning : PeftMethod
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PrefixTuningConfig item;

                internal PrefixTuning(PrefixTuningConfig item)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public PrefixTuningConfig Item
                {
                    [DebuggerNonUserCode]
                    get { return item; }
                }
            }
        }

        /// <summary>
        /// The cases, tag, ordering and hashing of AttentionType (Types.3.ModelConfig.cs): tag 0 GQA, tag 1 MLA with its MlaConfig.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial struct AttentionType
        {
            /// <summary>
            /// Case tag; default(AttentionType) has tag 0, GQA, with a null config.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int _tag;

            /// <summary>
            /// Set only for MLA and null for GQA, so reading config on a GQA value returns null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal MlaConfig _config;

            /// <summary>
            /// Internal; GQA and NewMLA are the ways in.
            /// </summary>
            internal AttentionType(int _tag, MlaConfig _config)
            {
                this._tag = _tag;
                this._config = _config;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// A new value on each read, always with a null config.
            /// </summary>
            public static AttentionType GQA
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return new AttentionType(0, null); }
            }

            public bool IsGQA => _tag == 0;

            /// <summary>
            /// Stores config as given; a null config is accepted.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static AttentionType NewMLA(MlaConfig config)
            {
                return new AttentionType(1, config);
            }

            public bool IsMLA => _tag == 1;

            /// <summary>
            /// Returns the stored config; null for GQA.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public MlaConfig config => _config;

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AttentionType, string>, Unit, string, string, AttentionType>("%+A")).Invoke(this);
            }

            public int CompareTo(AttentionType obj)
            {
                // Boxes the struct and goes to the comparer overload.
                return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            /// <summary>
            /// Unboxes obj, so a non-AttentionType or null throws. Tags decide first; two MLA
            /// values then compare their MlaConfig fields, starting with KvLoraRank.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                AttentionType other = (AttentionType)obj;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                if (_tag == 1) return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<MlaConfig>(comp, _config, other._config);
                return 0;
            }

            /// <summary>
            /// For MLA the result is the config hash plus -1640531527 plus (1 &lt;&lt; 6) + (1
            /// &gt;&gt; 2) = 64; GQA hashes to 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (_tag == 1) return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<MlaConfig>(comp, _config) + ((1 << 6) + (1 >> 2)));
                return _tag;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// GQA values are equal on tag alone; MLA values also compare configs through comp.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (!(obj is AttentionType other) || _tag != other._tag) return false;
                return _tag != 1 || LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<MlaConfig>(comp, _config, other._config);
            }
        }

        /// <summary>
        /// Tag and cases of Nf4DataType (Types.30.Nf4PromptInit.cs): tag 0 NF4 (normal-float 4-bit), tag 1 FP4.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial struct Nf4DataType
        {
            /// <summary>
            /// Case tag; default(Nf4DataType) is NF4.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int _tag;

            internal Nf4DataType(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// A new value on each read with tag 0.
            /// </summary>
            public static Nf4DataType NF4
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return new Nf4DataType(0); }
            }

            public bool IsNF4 => _tag == 0;

            /// <summary>
            /// A new value on each read with tag 1.
            /// </summary>
            public static Nf4DataType FP4
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return new Nf4DataType(1); }
            }

            public bool IsFP4 => _tag == 1;

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Nf4DataType, string>, Unit, string, string, Nf4DataType>("%+A")).Invoke(this);
            }
        }

        /// <summary>
        /// How optimizer moment states are stored: full precision, or INT8 per-row blocks with the given settings.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class MomentQuantization : IEquatable<MomentQuantization>, IStructuralEquatable, IComparable<MomentQuantization>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// FullPrecisionMoments (0) sorts before Int8Moments (1).
            /// </summary>
            public static class Tags
            {
                public const int FullPrecisionMoments = 0;
                public const int Int8Moments = 1;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Only the field-less case is cached; Int8Moments values come from NewInt8Moments.
            /// </summary>
            internal static readonly MomentQuantization _unique_FullPrecisionMoments = new MomentQuantization(0);

            internal MomentQuantization(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            public static MomentQuantization FullPrecisionMoments
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_FullPrecisionMoments; }
            }

            public bool IsFullPrecisionMoments
            {
                [DebuggerNonUserCode]
                get { return _tag == 0; }
            }

            /// <summary>
            /// Allocates on each call; equality compares the wrapped config.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static MomentQuantization NewInt8Moments(Int8MomentConfig item)
            {
                return new Int8Moments(item);
            }

            public bool IsInt8Moments
            {
                [DebuggerNonUserCode]
                get { return _tag == 1; }
            }

            /// <summary>
            /// Carries the INT8 settings; passes tag 1 to the base.
            /// </summary>
            [Serializable]
            public class Int8Moments : MomentQuantization
            {
                internal readonly Int8MomentConfig _item;

                internal Int8Moments(Int8MomentConfig item) : base(1)
                {
                    _item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public Int8MomentConfig Item
                {
                    [DebuggerNonUserCode]
                    get { return _item; }
                }

            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MomentQuantization, string>, Unit, string, string, MomentQuantization>("%+A")).Invoke(this);
            }

            public int CompareTo(MomentQuantization obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((MomentQuantization)obj);
            }

            /// <summary>
            /// Tag first, then for two Int8Moments their config order.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MomentQuantization other = (MomentQuantization)obj;
                if (ReferenceEquals(this, other)) return 0;
                if (other == null) return 1;
                if (_tag != other._tag) return _tag < other._tag ? -1 : 1;
                int num;
                switch (_tag)
                {
                    case 1:
                    {
                        // Equal tags of 1 mean both are Int8Moments, so the casts succeed.
                        Int8Moments x = (Int8Moments)this;
                        Int8Moments y = (Int8Moments)other;
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Int8MomentConfig>(comp, x._item, y._item);
                    }
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Full precision hashes to 0; Int8Moments folds its config hash and then mixes in tag
            /// 1.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (_tag)
                {
                    case 1:
                    {
                        Int8Moments x = (Int8Moments)this;
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Int8MomentConfig>(comp, x._item) + ((num << 6) + (num >> 2)));
                        // Adds tag 1 to the shifted config hash.
                        return -1640531527 + (1 + ((num << 6) + (num >> 2)));
                    }
                    default:
                        return _tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tags must match; Int8Moments values also need equal configs.
            /// </summary>
            public bool Equals(MomentQuantization obj, IEqualityComparer comp)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    case 1:
                    {
                        Int8Moments x = (Int8Moments)this;
                        Int8Moments y = (Int8Moments)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Int8MomentConfig>(comp, x._item, y._item);
                    }
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Same rules without a comparer.
            /// </summary>
            public bool Equals(MomentQuantization obj)
            {
                if (ReferenceEquals(this, obj)) return true;
                if (obj == null || _tag != obj._tag) return false;
                switch (_tag)
                {
                    case 1:
                    {
                        Int8Moments x = (Int8Moments)this;
                        Int8Moments y = (Int8Moments)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Int8MomentConfig>(x._item, y._item);
                    }
                    default:
                        return true;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is MomentQuantization other && Equals(other, comp);
            }

            public sealed override bool Equals(object obj)
            {
                return obj is MomentQuantization other && Equals(other);
            }
        }

        /// <summary>
        /// Training presets: the pretraining default and a short development run.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class TrainingConfigs
        {
            /// <summary>
            /// Reads the pretraining preset from the start-up class; TrainingConfig is immutable,
            /// so a variant means building a new instance.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static TrainingConfig defaultPretrain
            {
                get { return global::Cyvivex.StartupCode.Types.trainingDefaultPretrain; }
            }

            /// <summary>
            /// Reads the short development preset from the start-up class.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static TrainingConfig devPretrain
            {
                get { return global::Cyvivex.StartupCode.Types.trainingDevPretrain; }
            }
        }

        /// <summary>
        /// LoRA presets: default (rank 8 on Q, K, V), full (rank 16 on attention and FFN projections) and dev (rank 4 on Q, V).
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class LoraConfigs
        {
            /// <summary>
            /// Rank 8 preset on the Q, K and V projections.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static LoraConfig defaultLora
            {
                get { return global::Cyvivex.StartupCode.Types.loraDefault; }
            }

            /// <summary>
            /// Rank 16 preset on the attention and FFN projections.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static LoraConfig fullLora
            {
                get { return global::Cyvivex.StartupCode.Types.loraFull; }
            }

            /// <summary>
            /// Rank 4 preset on Q and V.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static LoraConfig devLora
            {
                get { return global::Cyvivex.StartupCode.Types.loraDev; }
            }
        }

        /// <summary>
        /// Straight-through estimator presets.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class SteConfigModule
        {
            /// <summary>
            /// Preset with the estimator off.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static SteConfig disabled
            {
                get { return global::Cyvivex.StartupCode.Types.steDisabled; }
            }

            /// <summary>
            /// Preset with the estimator on.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static SteConfig enabled
            {
                get { return global::Cyvivex.StartupCode.Types.steEnabled; }
            }
        }

        /// <summary>
        /// Verification presets: draft-and-refine with three passes, and none.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class VerificationConfigs
        {
            /// <summary>
            /// Draft-and-refine preset with three passes.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static VerificationConfig defaultDraftAndRefine
            {
                get { return global::Cyvivex.StartupCode.Types.verificationDraftAndRefine; }
            }

            /// <summary>
            /// Preset with no verification.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static VerificationConfig none
            {
                get { return global::Cyvivex.StartupCode.Types.verificationNone; }
            }
        }

        /// <summary>
        /// File extensions the ingest readers know: extension-to-language pairs, the code and markup sets, and every
        /// extension ingest accepts.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class KnownExtensions
        {
            /// <summary>
            /// Extension and language pairs as an F# list, in the start-up class's order.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static FSharpList<Tuple<string, string>> languages
            {
                get { return global::Cyvivex.StartupCode.Types.extensionLanguages; }
            }

            /// <summary>
            /// Dictionary form of the pairs for lookup by extension.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static IDictionary<string, string> languageMap
            {
                get { return global::Cyvivex.StartupCode.Types.extensionLanguageMap; }
            }

            /// <summary>
            /// Internal building block of the code extension set.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<string> codeExtensionList
            {
                get { return global::Cyvivex.StartupCode.Types.codeExtensionList; }
            }

            /// <summary>
            /// Internal source list for the code extension set.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<string> codeExtensionSource
            {
                get { return global::Cyvivex.StartupCode.Types.codeExtensionSource; }
            }

            /// <summary>
            /// F# sets order strings ordinally, so membership tests are case-sensitive.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static FSharpSet<string> codeExtensions
            {
                get { return global::Cyvivex.StartupCode.Types.codeExtensions; }
            }

            /// <summary>
            /// Markup extension set; same case-sensitive lookup.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static FSharpSet<string> markupExtensions
            {
                get { return global::Cyvivex.StartupCode.Types.markupExtensions; }
            }

            /// <summary>
            /// Every extension the ingest accepts; same case-sensitive lookup.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static FSharpSet<string> supportedExtensions
            {
                get { return global::Cyvivex.StartupCode.Types.supportedExtensions; }
            }

            /// <summary>
            /// Languages of markup and data files. Every other language in the list counts as code.
            /// </summary>
            internal static readonly FSharpSet<string> markupLanguages =
                new FSharpSet<string>(new[] { "xml", "xsl", "rss", "svg", "html", "yaml", "json", "toml", "map", "csv" });

            /// <summary>
            /// Predicate over (extension, language) pairs: true when the language is not in
            /// markupLanguages. A pair whose language is "json" gives false and "python" true; the
            /// test is exact, so "JSON" would count as code.
            /// </summary>
            [Serializable]
            internal sealed class IsCodeLanguage : FSharpFunc<Tuple<string, string>, bool>
            {
                /// <summary>
                /// One shared instance, as the function holds no state.
                /// </summary>
                internal static readonly IsCodeLanguage Instance = new IsCodeLanguage();

                [DebuggerNonUserCode]
                internal IsCodeLanguage()
                {
                }

                /// <summary>
                /// Reads only Item2, the language name.
                /// </summary>
                public override bool Invoke(Tuple<string, string> entry)
                {
                    return !markupLanguages.Contains(entry.Item2);
                }
            }

            /// <summary>
            /// Maps a pair to its extension, Item1.
            /// </summary>
            [Serializable]
            internal sealed class ExtensionOf : FSharpFunc<Tuple<string, string>, string>
            {
                /// <summary>
                /// One shared instance, as the function holds no state.
                /// </summary>
                internal static readonly ExtensionOf Instance = new ExtensionOf();

                [DebuggerNonUserCode]
                internal ExtensionOf()
                {
                }

                /// <summary>
                /// Returns the extension string unchanged.
                /// </summary>
                public override string Invoke(Tuple<string, string> entry)
                {
                    return entry.Item1;
                }
            }
        }

        // Values of KnownNaturalLanguages (Types.33.NaturalLanguages.cs), held by the start-up class.
        internal static FSharpList<KnownNaturalLanguages.NaturalLanguageEntry> Languages => global::Cyvivex.StartupCode.Types.languages;
        /// <summary>
        /// Code-to-entry pairs read from the start-up class.
        /// </summary>
        internal static FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> CodeEntryPairs => global::Cyvivex.StartupCode.Types.byCodePairs;
        /// <summary>
        /// List source of the code pairs.
        /// </summary>
        internal static FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> CodeEntryList => global::Cyvivex.StartupCode.Types.byCodeSource;
        /// <summary>
        /// Lookup of a language entry by its code.
        /// </summary>
        internal static IDictionary<string, KnownNaturalLanguages.NaturalLanguageEntry> ByCode => global::Cyvivex.StartupCode.Types.byCode;
        /// <summary>
        /// Token-id-to-entry pairs.
        /// </summary>
        internal static FSharpList<Tuple<int, KnownNaturalLanguages.NaturalLanguageEntry>> TokenIdEntryPairs => global::Cyvivex.StartupCode.Types.byLangIdPairs;
        internal static FSharpList<Tuple<int, KnownNaturalLanguages.NaturalLanguageEntry>> TokenIdEntryList => global::Cyvivex.StartupCode.Types.byLangIdSource;
        /// <summary>
        /// Lookup of a language entry by token id.
        /// </summary>
        internal static IDictionary<int, KnownNaturalLanguages.NaturalLanguageEntry> ByTokenId => global::Cyvivex.StartupCode.Types.byLangId;
        /// <summary>
        /// Token-tag-to-entry pairs.
        /// </summary>
        internal static FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> TokenTagEntryPairs => global::Cyvivex.StartupCode.Types.byTokenPairs;
        internal static FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> TokenTagEntryList => global::Cyvivex.StartupCode.Types.byTokenSource;
        /// <summary>
        /// Lookup of a language entry by token tag.
        /// </summary>
        internal static IDictionary<string, KnownNaturalLanguages.NaturalLanguageEntry> ByTokenTag => global::Cyvivex.StartupCode.Types.byToken;
        /// <summary>
        /// Token ids as a list.
        /// </summary>
        internal static FSharpList<int> TokenIdValues => global::Cyvivex.StartupCode.Types.langIdList;
        internal static FSharpList<int> TokenIdList => global::Cyvivex.StartupCode.Types.langIdSource;
        /// <summary>
        /// Token ids as a set for membership tests.
        /// </summary>
        internal static FSharpSet<int> AllTokenIds => global::Cyvivex.StartupCode.Types.langIds;
        /// <summary>
        /// Token tags as a list.
        /// </summary>
        internal static FSharpList<string> TokenTagValues => global::Cyvivex.StartupCode.Types.codeList;
        internal static FSharpList<string> TokenTagList => global::Cyvivex.StartupCode.Types.codeSource;
        /// <summary>
        /// Token tags as a set; string membership is case-sensitive.
        /// </summary>
        internal static FSharpSet<string> AllTokenTags => global::Cyvivex.StartupCode.Types.codes;

        /// <summary>
        /// Fields, constructor and printing of TrainingConfig (its ordering and equality are in Types.9.TrainingConfigEquality.cs). The second
        /// group of properties gives the names some callers read the same fields under.
        /// </summary>
        public sealed partial class TrainingConfig
        {
            /// <summary>
            /// Examples per batch; stored unchecked.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _batchSize;

            /// <summary>
            /// Peak rate for computeLearningRate: warmup climbs to it and cosine decay starts from
            /// it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _learningRate;

            /// <summary>
            /// Floor of the cosine decay; computeLearningRate returns exactly this at and after
            /// totalSteps, since progress is clamped to 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _minLearningRate;

            /// <summary>
            /// Weight decay coefficient.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _weightDecay;

            /// <summary>
            /// First moment coefficient.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _beta1;

            /// <summary>
            /// Second moment coefficient.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _beta2;

            /// <summary>
            /// Gradient clip value.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _gradClip;

            /// <summary>
            /// Share of total steps used for linear warmup, truncated to whole steps by
            /// computeLearningRate. Example: 1000 steps at 0.1 gives 100 warmup steps, step 0 runs
            /// at LearningRate / 100 and step 99 at the full rate; at step 550 progress is 0.5, so
            /// the rate sits halfway between LearningRate and MinLearningRate.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _warmupRatio;

            /// <summary>
            /// Number of epochs, also read as NumEpochs.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _epochs;

            /// <summary>
            /// Steps of gradient accumulation.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _gradientAccumulationSteps;

            /// <summary>
            /// Mixed-precision mode; whether a device can run bfloat16 is what
            /// supportsBFloat16Compute probes with a small matmul.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly MixedPrecisionMode _mixedPrecision;

            /// <summary>
            /// Validation split share.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _validationSplit;

            /// <summary>
            /// Random seed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _seed;

            /// <summary>
            /// Logging interval, also read as LoggingInterval and Validation.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TrainInterval _logInterval;

            /// <summary>
            /// Checkpoint interval, also read as SaveInterval and Checkpoint.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TrainInterval _checkpointInterval;

            /// <summary>
            /// Evaluation interval, also read as MemorySnapshot.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TrainInterval _evalInterval;

            /// <summary>
            /// Optional checkpoint to resume from; None is null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string> _resumeFrom;

            /// <summary>
            /// Gradient checkpointing switch.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _gradientCheckpointing;

            /// <summary>
            /// A value option: ValueNone is a struct value, not null, so test it with IsNone or
            /// IsSome rather than a null check.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpValueOption<int> _maxSteps;

            /// <summary>
            /// Optional offload settings; None is null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<OffloadConfig> _offload;

            /// <summary>
            /// Optional multi-token settings as a value option.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpValueOption<MtpConfig> _mtp;

            /// <summary>
            /// Optional parallelism settings as a value option.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpValueOption<ParallelismConfig> _parallelism;

            /// <summary>
            /// Optimizer settings.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly OptimizerConfig _optimizer;

            /// <summary>
            /// How optimizer moments are stored.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly MomentQuantization _momentQuantization;

            /// <summary>
            /// Straight-through estimator settings.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly SteConfig _ste;

            /// <summary>
            /// Memory strategy settings.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly MemoryStrategyConfig _memoryStrategy;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int BatchSize
            {
                [DebuggerNonUserCode]
                get { return _batchSize; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float LearningRate
            {
                [DebuggerNonUserCode]
                get { return _learningRate; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float MinLearningRate
            {
                [DebuggerNonUserCode]
                get { return _minLearningRate; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public float WeightDecay
            {
                [DebuggerNonUserCode]
                get { return _weightDecay; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public float Beta1
            {
                [DebuggerNonUserCode]
                get { return _beta1; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public float Beta2
            {
                [DebuggerNonUserCode]
                get { return _beta2; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public float GradClip
            {
                [DebuggerNonUserCode]
                get { return _gradClip; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public float WarmupRatio
            {
                [DebuggerNonUserCode]
                get { return _warmupRatio; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public int Epochs
            {
                [DebuggerNonUserCode]
                get { return _epochs; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public int GradientAccumulationSteps
            {
                [DebuggerNonUserCode]
                get { return _gradientAccumulationSteps; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 10)]
            public MixedPrecisionMode MixedPrecision
            {
                [DebuggerNonUserCode]
                get { return _mixedPrecision; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 11)]
            public float ValidationSplit
            {
                [DebuggerNonUserCode]
                get { return _validationSplit; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 12)]
            public int Seed
            {
                [DebuggerNonUserCode]
                get { return _seed; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 13)]
            public TrainInterval LogInterval
            {
                [DebuggerNonUserCode]
                get { return _logInterval; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 14)]
            public TrainInterval CheckpointInterval
            {
                [DebuggerNonUserCode]
                get { return _checkpointInterval; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 15)]
            public TrainInterval EvalInterval
            {
                [DebuggerNonUserCode]
                get { return _evalInterval; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 16)]
            public FSharpOption<string> ResumeFrom
            {
                [DebuggerNonUserCode]
                get { return _resumeFrom; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 17)]
            public bool GradientCheckpointing
            {
                [DebuggerNonUserCode]
                get { return _gradientCheckpointing; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 18)]
            public FSharpValueOption<int> MaxSteps
            {
                [DebuggerNonUserCode]
                get { return _maxSteps; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 19)]
            public FSharpOption<OffloadConfig> Offload
            {
                [DebuggerNonUserCode]
                get { return _offload; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 20)]
            public FSharpValueOption<MtpConfig> Mtp
            {
                [DebuggerNonUserCode]
                get { return _mtp; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 21)]
            public FSharpValueOption<ParallelismConfig> Parallelism
            {
                [DebuggerNonUserCode]
                get { return _parallelism; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 22)]
            public OptimizerConfig Optimizer
            {
                [DebuggerNonUserCode]
                get { return _optimizer; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 23)]
            public MomentQuantization MomentQuantization
            {
                [DebuggerNonUserCode]
                get { return _momentQuantization; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 24)]
            public SteConfig Ste
            {
                [DebuggerNonUserCode]
                get { return _ste; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 25)]
            public MemoryStrategyConfig MemoryStrategy
            {
                [DebuggerNonUserCode]
                get { return _memoryStrategy; }
            }

            /// <summary>
            /// Takes all 26 settings positionally; several arguments share a type (many floats,
            /// three TrainIntervals), so swapped arguments compile, and named arguments at call
            /// sites guard against that.
            /// </summary>
            public TrainingConfig(int batchSize, float learningRate, float minLearningRate, float weightDecay, float beta1, float beta2, float gradClip, float warmupRatio, int epochs, int gradientAccumulationSteps, MixedPrecisionMode mixedPrecision, float validationSplit, int seed, TrainInterval logInterval, TrainInterval checkpointInterval, TrainInterval evalInterval, FSharpOption<string> resumeFrom, bool gradientCheckpointing, FSharpValueOption<int> maxSteps, FSharpOption<OffloadConfig> offload, FSharpValueOption<MtpConfig> mtp, FSharpValueOption<ParallelismConfig> parallelism, OptimizerConfig optimizer, MomentQuantization momentQuantization, SteConfig ste, MemoryStrategyConfig memoryStrategy)
            {
                _batchSize = batchSize;
                _learningRate = learningRate;
                _minLearningRate = minLearningRate;
                _weightDecay = weightDecay;
                _beta1 = beta1;
                _beta2 = beta2;
                _gradClip = gradClip;
                _warmupRatio = warmupRatio;
                _epochs = epochs;
                _gradientAccumulationSteps = gradientAccumulationSteps;
                _mixedPrecision = mixedPrecision;
                _validationSplit = validationSplit;
                _seed = seed;
                _logInterval = logInterval;
                _checkpointInterval = checkpointInterval;
                _evalInterval = evalInterval;
                _resumeFrom = resumeFrom;
                _gradientCheckpointing = gradientCheckpointing;
                _maxSteps = maxSteps;
                _offload = offload;
                _mtp = mtp;
                _parallelism = parallelism;
                _optimizer = optimizer;
                _momentQuantization = momentQuantization;
                _ste = ste;
                _memoryStrategy = memoryStrategy;
            }

            /// <summary>
            /// Prints all 26 fields by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TrainingConfig, string>, Unit, string, string, TrainingConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Each alias only reads a backing field, so an alias always agrees with the primary
            /// property that reads the same field.
            /// </summary>
            public int NumEpochs => _epochs;
            /// <summary>
            /// Same field as LogInterval.
            /// </summary>
            public TrainInterval LoggingInterval => _logInterval;
            /// <summary>
            /// Same field as CheckpointInterval.
            /// </summary>
            public TrainInterval SaveInterval => _checkpointInterval;
            public TrainInterval Validation => _logInterval;
            /// <summary>
            /// Same field as CheckpointInterval and SaveInterval.
            /// </summary>
            public TrainInterval Checkpoint => _checkpointInterval;
            public TrainInterval MemorySnapshot => _evalInterval;
            public FSharpOption<string> Compile => _resumeFrom;
            /// <summary>
            /// Same field as MaxSteps.
            /// </summary>
            public FSharpValueOption<int> MaxTrainingSteps => _maxSteps;
            /// <summary>
            /// Same field as Offload.
            /// </summary>
            public FSharpOption<OffloadConfig> OffloadConfig => _offload;
            /// <summary>
            /// Same field as Mtp.
            /// </summary>
            public FSharpValueOption<MtpConfig> MtpLossConfig => _mtp;
            /// <summary>
            /// Same field as Parallelism.
            /// </summary>
            public FSharpValueOption<ParallelismConfig> ParallelismConfig => _parallelism;
            /// <summary>
            /// Same field as Optimizer.
            /// </summary>
            public OptimizerConfig OptimizerConfig => _optimizer;
            /// <summary>
            /// Same field as MemoryStrategy.
            /// </summary>
            public MemoryStrategyConfig MemoryStrategyConfig => _memoryStrategy;
        }

        // Comparison and equality helpers the record halves call.

        /// <summary>
        /// Orders QualityEvalResult by Scores, OverallScore, Timestamp, ModelId, then TotalDuration.
        /// </summary>
        internal static int CompareQualityEvalResult(QualityEvalResult @this, QualityEvalResult obj, Unit unitVar)
        {
            // Scores list first, element by element; then OverallScore, where ValueNone sorts
            // before ValueSome; then Timestamp, ModelId ordinally, and TotalDuration.
            int num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<QualityScore>>(LanguagePrimitives.GenericComparer, @this.Scores, obj.Scores)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpValueOption<double>>(LanguagePrimitives.GenericComparer, @this.OverallScore, obj.OverallScore)) != 0) return num;
            // DateTimeOffset compares by instant, so the same moment written with different
            // offsets ties and ModelId decides.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTimeOffset>(LanguagePrimitives.GenericComparer, @this.Timestamp, obj.Timestamp)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(LanguagePrimitives.GenericComparer, @this.ModelId, obj.ModelId)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<TimeSpan>(LanguagePrimitives.GenericComparer, @this.TotalDuration, obj.TotalDuration);
        }

        /// <summary>
        /// Same order as CompareQualityEvalResult with the caller's comparer.
        /// </summary>
        internal static int CompareQualityEvalResultWithComparer(IComparer comp, QualityEvalResult @this, QualityEvalResult obj, Unit unitVar)
        {
            // Same five steps, each through the caller's comparer.
            int num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<QualityScore>>(comp, @this.Scores, obj.Scores)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpValueOption<double>>(comp, @this.OverallScore, obj.OverallScore)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTimeOffset>(comp, @this.Timestamp, obj.Timestamp)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, @this.ModelId, obj.ModelId)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<TimeSpan>(comp, @this.TotalDuration, obj.TotalDuration);
        }

        /// <summary>
        /// Orders NlpEvalResult after its BLEU tie: GleuScore, TokenF1Score, Reference, Candidate.
        /// </summary>
        internal static int CompareNlpEvalResultRest(NlpEvalResult @this, NlpEvalResult obj, Unit unitVar)
        {
            int num;
            // Runs once BLEU scores tie; GLEU 0.4 against 0.5 returns negative without reading the
            // texts.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, @this.GleuScore, obj.GleuScore)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, @this.TokenF1Score, obj.TokenF1Score)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(LanguagePrimitives.GenericComparer, @this.Reference, obj.Reference)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(LanguagePrimitives.GenericComparer, @this.Candidate, obj.Candidate);
        }

        /// <summary>
        /// Same order as CompareNlpEvalResultRest with the caller's comparer.
        /// </summary>
        internal static int CompareNlpEvalResultRestWithComparer(IComparer comp, NlpEvalResult @this, NlpEvalResult obj, Unit unitVar)
        {
            int num;
            // Same four steps through the caller's comparer.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, @this.GleuScore, obj.GleuScore)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, @this.TokenF1Score, obj.TokenF1Score)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, @this.Reference, obj.Reference)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<string>(comp, @this.Candidate, obj.Candidate);
        }

        /// <summary>
        /// Field equality of QualityGateResult; a null obj is unequal.
        /// </summary>
        internal static bool EqualsQualityGateResult(QualityGateResult @this, QualityGateResult obj, Unit unitVar)
        {
            // A null obj gives false; @this is not checked, so it must be an instance.
            if (obj == null) return false;
            // ER equality on all six fields, so a NaN Score equals NaN.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool>(@this._passed, obj._passed) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._totalChecks, obj._totalChecks) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._passedChecks, obj._passedChecks) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._failedChecks, obj._failedChecks) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(@this._score, obj._score) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(@this._threshold, obj._threshold);
        }

        /// <summary>
        /// After the quality results: a positive n is returned as is, otherwise NLP results, judge verdicts, gate result, then duration decide.
        /// </summary>
        internal static int CompareEvalPipelineResultTail(EvalQualityPipelineResult @this, EvalQualityPipelineResult obj, int n, Unit unitVar)
        {
            if (n > 0) return n;
            int num;
            // NLP results compare as lists: element by element, a shorter prefix first.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<NlpEvalResult>>(LanguagePrimitives.GenericComparer, @this.nlpResults, obj.nlpResults)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<JudgeVerdict>>(LanguagePrimitives.GenericComparer, @this.judgeVerdicts, obj.judgeVerdicts)) != 0) return num;
            // A ValueNone gate result sorts before ValueSome.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpValueOption<QualityGateResult>>(LanguagePrimitives.GenericComparer, @this.gateResult, obj.gateResult)) != 0) return num;
            // Duration decides last.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<TimeSpan>(LanguagePrimitives.GenericComparer, @this.totalDuration, obj.totalDuration);
        }

        /// <summary>
        /// Same order as CompareEvalPipelineResultTail with the caller's comparer.
        /// </summary>
        internal static int CompareEvalPipelineResultTailWithComparer(IComparer comp, EvalQualityPipelineResult @this, EvalQualityPipelineResult obj, int n, Unit unitVar)
        {
            if (n > 0) return n;
            int num;
            // Same steps as the non-comparer version, through the caller's comparer.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<NlpEvalResult>>(comp, @this.nlpResults, obj.nlpResults)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<JudgeVerdict>>(comp, @this.judgeVerdicts, obj.judgeVerdicts)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpValueOption<QualityGateResult>>(comp, @this.gateResult, obj.gateResult)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<TimeSpan>(comp, @this.totalDuration, obj.totalDuration);
        }

        /// <summary>
        /// Orders UserSentimentSignals once capsRatio ties, field by field in declaration order.
        /// </summary>
        internal static int CompareSentimentRest(UserSentimentSignals @this, UserSentimentSignals obj, Unit unitVar)
        {
            int num;
            // capsRatio is settled before this helper; punctuationDensity is the first field here.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.punctuationDensity, obj.punctuationDensity)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.hedgingTokenCount, obj.hedgingTokenCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.negativeTokenCount, obj.negativeTokenCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.questionCount, obj.questionCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.averageMessageLength, obj.averageMessageLength)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.repetitionScore, obj.repetitionScore)) != 0) return num;
            // Turn count decides last.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.turnCount, obj.turnCount);
        }

        /// <summary>
        /// Same order as CompareSentimentRest with the caller's comparer.
        /// </summary>
        internal static int CompareSentimentRestWithComparer(IComparer comp, UserSentimentSignals @this, UserSentimentSignals obj, Unit unitVar)
        {
            int num;
            // Same steps through the caller's comparer.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.punctuationDensity, obj.punctuationDensity)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.hedgingTokenCount, obj.hedgingTokenCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.negativeTokenCount, obj.negativeTokenCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.questionCount, obj.questionCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.averageMessageLength, obj.averageMessageLength)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.repetitionScore, obj.repetitionScore)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.turnCount, obj.turnCount);
        }

        /// <summary>
        /// Hash of UserSentimentSignals over all fields, folded last to first.
        /// </summary>
        internal static int HashSentimentSignals(IEqualityComparer comp, UserSentimentSignals @this, Unit unitVar)
        {
            int num = 0;
            // turnCount is folded first and capsRatio last, the reverse of declaration order.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, @this.turnCount) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.repetitionScore) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.averageMessageLength) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, @this.questionCount) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, @this.negativeTokenCount) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, @this.hedgingTokenCount) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.punctuationDensity) + ((num << 6) + (num >> 2)));
            // capsRatio enters last and unshifted.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.capsRatio) + ((num << 6) + (num >> 2)));
            return num;
        }

        /// <summary>
        /// Equality of UserSentimentSignals once capsRatio matches.
        /// </summary>
        internal static bool EqualsSentimentRest(UserSentimentSignals @this, UserSentimentSignals obj, Unit unitVar)
        {
            // A null obj is unequal.
            if (obj == null) return false;
            // ER equality, so NaN densities and scores count as equal.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this.punctuationDensity, obj.punctuationDensity) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.hedgingTokenCount, obj.hedgingTokenCount) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.negativeTokenCount, obj.negativeTokenCount) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.questionCount, obj.questionCount) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this.averageMessageLength, obj.averageMessageLength) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this.repetitionScore, obj.repetitionScore) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.turnCount, obj.turnCount);
        }

        /// <summary>
        /// Orders ConversationContext field by field in declaration order.
        /// </summary>
        internal static int CompareConversationContext(ConversationContext @this, ConversationContext obj, Unit unitVar)
        {
            int num;
            // Turn count first: a context with 3 turns sorts before one with 10 whatever its
            // history.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.turnCount, obj.turnCount)) != 0) return num;
            // Sentiment history compares as a list of UserSentimentSignals, each by that type's
            // own order.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<UserSentimentSignals>>(LanguagePrimitives.GenericComparer, @this.userSentimentHistory, obj.userSentimentHistory)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.sentimentTrend, obj.sentimentTrend)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.topicShiftCount, obj.topicShiftCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.lastUserMessageLength, obj.lastUserMessageLength)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.estimatedUserExpertise, obj.estimatedUserExpertise);
        }

        /// <summary>
        /// Orders ConversationContext once turn count and history tie, with the caller's comparer.
        /// </summary>
        internal static int CompareConversationContextRest(IComparer comp, ConversationContext @this, ConversationContext obj, Unit unitVar)
        {
            int num;
            // Begins at sentimentTrend; turnCount and history are settled before this helper runs.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.sentimentTrend, obj.sentimentTrend)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.topicShiftCount, obj.topicShiftCount)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.lastUserMessageLength, obj.lastUserMessageLength)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.estimatedUserExpertise, obj.estimatedUserExpertise);
        }

        /// <summary>
        /// Field equality of ConversationContext; a null obj is unequal.
        /// </summary>
        internal static bool EqualsConversationContext(ConversationContext @this, ConversationContext obj, Unit unitVar)
        {
            // A null obj is unequal.
            if (obj == null) return false;
            // ER equality over all six fields, including the sentiment history list.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.turnCount, obj.turnCount) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<UserSentimentSignals>>(@this.userSentimentHistory, obj.userSentimentHistory) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this.sentimentTrend, obj.sentimentTrend) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.topicShiftCount, obj.topicShiftCount) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.lastUserMessageLength, obj.lastUserMessageLength) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this.estimatedUserExpertise, obj.estimatedUserExpertise);
        }

        /// <summary>
        /// After the calibrated confidence: a positive k is returned as is, otherwise tool calls, sentiment, speculation metrics, then citations decide.
        /// </summary>
        internal static int CompareGenerationResultTail(GenerationResult @this, GenerationResult obj, int n, Unit unitVar)
        {
            if (n > 0) return n;
            int num;
            // Tool calls compare as a list, element by element.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<ToolCallInfo>>(LanguagePrimitives.GenericComparer, @this.toolCalls, obj.toolCalls)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<UserSentimentSignals>>(LanguagePrimitives.GenericComparer, @this.userSentiment, obj.userSentiment)) != 0) return num;
            // ValueNone speculation metrics sort before ValueSome.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpValueOption<SpeculationMetrics>>(LanguagePrimitives.GenericComparer, @this.speculationMetrics, obj.speculationMetrics)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<CitedSource>>(LanguagePrimitives.GenericComparer, @this.citations, obj.citations);
        }

        /// <summary>
        /// Same order as CompareGenerationResultTail with the caller's comparer.
        /// </summary>
        internal static int CompareGenerationResultTailWith(IComparer comp, GenerationResult @this, GenerationResult obj, int n, Unit unitVar)
        {
            if (n > 0) return n;
            int num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<ToolCallInfo>>(comp, @this.toolCalls, obj.toolCalls)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<UserSentimentSignals>>(comp, @this.userSentiment, obj.userSentiment)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpValueOption<SpeculationMetrics>>(comp, @this.speculationMetrics, obj.speculationMetrics)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpList<CitedSource>>(comp, @this.citations, obj.citations);
        }

        /// <summary>
        /// After parallelism and completion rates: a positive n is returned as is, otherwise critical path, serial collapses, then spurious spawns decide.
        /// </summary>
        internal static int CompareOrchestrationMetricsTail(OrchestrationMetrics @this, OrchestrationMetrics obj, int n, Unit unitVar)
        {
            if (n > 0) return n;
            int num;
            // Critical path in milliseconds compares as doubles: 120.0 before 250.0.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, @this._criticalPathMs, obj._criticalPathMs)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._serialCollapseCount, obj._serialCollapseCount)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._spuriousSpawnCount, obj._spuriousSpawnCount);
        }

        /// <summary>
        /// Orders OrchestrationMetrics once the parallelism rate ties, with the caller's comparer.
        /// </summary>
        internal static int CompareOrchestrationMetricsRestWithComparer(IComparer comp, OrchestrationMetrics @this, OrchestrationMetrics obj, Unit unitVar)
        {
            int num;
            // Begins at completion rate; the parallelism rate is settled before this helper runs.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, @this._completionRate, obj._completionRate)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, @this._criticalPathMs, obj._criticalPathMs)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._serialCollapseCount, obj._serialCollapseCount)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._spuriousSpawnCount, obj._spuriousSpawnCount);
        }

        /// <summary>
        /// Field equality of OrchestrationMetrics.
        /// </summary>
        internal static bool EqualsOrchestrationMetrics(OrchestrationMetrics @this, OrchestrationMetrics obj, Unit unitVar)
        {
            // A null obj is unequal.
            if (obj == null) return false;
            // ER equality over all five fields, so NaN rates count as equal.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(@this._parallelismRate, obj._parallelismRate) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(@this._completionRate, obj._completionRate) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<double>(@this._criticalPathMs, obj._criticalPathMs) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._serialCollapseCount, obj._serialCollapseCount) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._spuriousSpawnCount, obj._spuriousSpawnCount);
        }

        /// <summary>
        /// Orders DpoConfig after its LoRA and training configs: beta, max length, reference model, label smoothing.
        /// </summary>
        internal static int CompareDpoConfigRest(DpoConfig @this, DpoConfig obj, Unit unitVar)
        {
            int num;
            // Beta first: 0.1 sorts before 0.5 before the length is read.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.beta, obj.beta)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.maxSequenceLength, obj.maxSequenceLength)) != 0) return num;
            // Reference model path: None sorts before Some.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, @this.referenceModelPath, obj.referenceModelPath)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.labelSmoothing, obj.labelSmoothing);
        }

        /// <summary>
        /// Same order as CompareDpoConfigRest with the caller's comparer.
        /// </summary>
        internal static int CompareDpoConfigRestWithComparer(IComparer comp, DpoConfig @this, DpoConfig obj, Unit unitVar)
        {
            int num;
            // Same steps through the caller's comparer.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.beta, obj.beta)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.maxSequenceLength, obj.maxSequenceLength)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, @this.referenceModelPath, obj.referenceModelPath)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.labelSmoothing, obj.labelSmoothing);
        }

        /// <summary>
        /// Orders QFormerConfig once the query count ties, field by field.
        /// </summary>
        internal static int CompareQFormerConfigRest(QFormerConfig @this, QFormerConfig obj, Unit unitVar)
        {
            int num;
            // Begins at _queryDim; _numQueries is settled before this helper runs.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._queryDim, obj._queryDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._numLayers, obj._numLayers)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._numHeads, obj._numHeads)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._feedForwardDim, obj._feedForwardDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._visionInputDim, obj._visionInputDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._outputDim, obj._outputDim)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._dropout, obj._dropout);
        }

        /// <summary>
        /// Orders QFormerConfig field by field with the caller's comparer.
        /// </summary>
        internal static int CompareQFormerConfigWithComparer(IComparer comp, QFormerConfig @this, QFormerConfig obj, Unit unitVar)
        {
            int num;
            // Full order starting at _numQueries.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._numQueries, obj._numQueries)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._queryDim, obj._queryDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._numLayers, obj._numLayers)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._numHeads, obj._numHeads)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._feedForwardDim, obj._feedForwardDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._visionInputDim, obj._visionInputDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._outputDim, obj._outputDim)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._dropout, obj._dropout);
        }

        /// <summary>
        /// Field equality of QFormerConfig.
        /// </summary>
        internal static bool EqualsQFormerConfig(QFormerConfig @this, QFormerConfig obj, Unit unitVar)
        {
            // A null obj is unequal.
            if (obj == null) return false;
            // ER equality over all eight fields; a NaN dropout counts as equal.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._numQueries, obj._numQueries) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._queryDim, obj._queryDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._numLayers, obj._numLayers) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._numHeads, obj._numHeads) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._feedForwardDim, obj._feedForwardDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._visionInputDim, obj._visionInputDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._outputDim, obj._outputDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._dropout, obj._dropout);
        }

        /// <summary>
        /// Orders PerceiverConfig once the latent count ties, field by field.
        /// </summary>
        internal static int ComparePerceiverConfigRest(PerceiverConfig @this, PerceiverConfig obj, Unit unitVar)
        {
            int num;
            // Begins at latentDim; numLatents is settled before this helper runs.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.latentDim, obj.latentDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.numCrossAttentionLayers, obj.numCrossAttentionLayers)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.numSelfAttentionLayers, obj.numSelfAttentionLayers)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.numHeads, obj.numHeads)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.visionInputDim, obj.visionInputDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this.outputDim, obj.outputDim)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this.dropout, obj.dropout);
        }

        /// <summary>
        /// Orders PerceiverConfig field by field with the caller's comparer.
        /// </summary>
        internal static int ComparePerceiverConfigWithComparer(IComparer comp, PerceiverConfig @this, PerceiverConfig obj, Unit unitVar)
        {
            int num;
            // Full order starting at numLatents.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.numLatents, obj.numLatents)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.latentDim, obj.latentDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.numCrossAttentionLayers, obj.numCrossAttentionLayers)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.numSelfAttentionLayers, obj.numSelfAttentionLayers)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.numHeads, obj.numHeads)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.visionInputDim, obj.visionInputDim)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.outputDim, obj.outputDim)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this.dropout, obj.dropout);
        }

        /// <summary>
        /// Field equality of PerceiverConfig.
        /// </summary>
        internal static bool EqualsPerceiverConfig(PerceiverConfig @this, PerceiverConfig obj, Unit unitVar)
        {
            // A null obj is unequal.
            if (obj == null) return false;
            // ER equality over all eight fields.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.numLatents, obj.numLatents) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.latentDim, obj.latentDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.numCrossAttentionLayers, obj.numCrossAttentionLayers) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.numSelfAttentionLayers, obj.numSelfAttentionLayers) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.numHeads, obj.numHeads) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.visionInputDim, obj.visionInputDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this.outputDim, obj.outputDim) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this.dropout, obj.dropout);
        }

        /// <summary>
        /// Orders SelfPacedConfig by threshold, growth rate, then update interval.
        /// </summary>
        internal static int CompareSelfPacedConfig(SelfPacedConfig @this, SelfPacedConfig obj, Unit unitVar)
        {
            int num;
            // Initial threshold, growth rate, update interval: (0.5, 1.1, 100) sorts before (0.5,
            // 1.2, 50).
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._initialThreshold, obj._initialThreshold)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._growthRate, obj._growthRate)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._updateInterval, obj._updateInterval);
        }

        /// <summary>
        /// Same order as CompareSelfPacedConfig with the caller's comparer.
        /// </summary>
        internal static int CompareSelfPacedConfigWithComparer(IComparer comp, SelfPacedConfig @this, SelfPacedConfig obj, Unit unitVar)
        {
            int num;
            // Same three steps through the caller's comparer.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._initialThreshold, obj._initialThreshold)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._growthRate, obj._growthRate)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._updateInterval, obj._updateInterval);
        }

        /// <summary>
        /// Fields of QFormerConfig (its constructor and the other properties are in Types.29.VisionBridgeConfig.cs).
        /// </summary>
        public sealed partial class QFormerConfig
        {
            /// <summary>
            /// Number of queries; the first key in the full QFormer order.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _numQueries;

            /// <summary>
            /// Query width; the first key of CompareQFormerConfigRest.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _queryDim;

            /// <summary>
            /// Number of layers.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _numLayers;

            /// <summary>
            /// Number of heads.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _numHeads;

            /// <summary>
            /// Feed-forward width.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _feedForwardDim;

            /// <summary>
            /// Vision input width.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _visionInputDim;

            /// <summary>
            /// Output width.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _outputDim;

            /// <summary>
            /// Dropout; compared last.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _dropout;

            /// <summary>
            /// Returns _numQueries.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int NumQueries
            {
                [DebuggerNonUserCode]
                get { return _numQueries; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int QueryDim
            {
                [DebuggerNonUserCode]
                get { return _queryDim; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int NumLayers
            {
                [DebuggerNonUserCode]
                get { return _numLayers; }
            }
        }

        /// <summary>
        /// Storage of CheckpointMetadata, named after its properties; the constructor (Types.12.CheckpointMetadata.cs) sets them and the
        /// properties (Types.11.EvalPipeline.cs, Types.12.CheckpointMetadata.cs) read them.
        /// </summary>
        public sealed partial class CheckpointMetadata
        {
            /// <summary>
            /// Model configuration stored with the checkpoint.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ModelConfig _modelConfig;

            /// <summary>
            /// Training step at save time.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _trainingStep;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _epoch;

            /// <summary>
            /// Learning rate at save time.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _learningRate;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _trainLoss;

            /// <summary>
            /// Validation loss as a value option; ValueNone when absent, never null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpValueOption<float> _validLoss;

            /// <summary>
            /// Corpus hash string.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _corpusHash;

            /// <summary>
            /// Position in the corpus as a 64-bit count.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly long _corpusPosition;

            /// <summary>
            /// Tokenizer hash string.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _tokenizerHash;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _runtimeVersion;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly DateTimeOffset _timestamp;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _cyvivexVersion;

            /// <summary>
            /// Fine-tuning stage of the checkpoint.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FineTuningStage _fineTuningStage;

            /// <summary>
            /// Optional base checkpoint path; None is null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<string> _baseCheckpointPath;

            /// <summary>
            /// Benchmark results list; empty is an object, not null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<BenchmarkResult> _benchmarkResults;

            /// <summary>
            /// Mixed-precision mode in effect.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly MixedPrecisionMode _effectiveMixedPrecision;
        }

        /// <summary>
        /// Fields and properties of DataSource (constructor in Types.5.DataMixConfigs.cs): path, domain, mixture weight, format and optional token budget.
        /// </summary>
        public sealed partial class DataSource
        {
            /// <summary>
            /// Source path.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _path;

            /// <summary>
            /// Domain label.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _domain;

            /// <summary>
            /// Mixture weight; stored unchecked.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float _weight;

            /// <summary>
            /// Data format.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly DataFormat _format;

            /// <summary>
            /// Optional token budget as a value option; ValueNone is a struct value, not null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpValueOption<long> _tokenBudget;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Path
            {
                [DebuggerNonUserCode]
                get { return _path; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Domain
            {
                [DebuggerNonUserCode]
                get { return _domain; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float Weight
            {
                [DebuggerNonUserCode]
                get { return _weight; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public DataFormat Format
            {
                [DebuggerNonUserCode]
                get { return _format; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpValueOption<long> TokenBudget
            {
                [DebuggerNonUserCode]
                get { return _tokenBudget; }
            }

        }

        /// <summary>
        /// Fields and properties of AgentTaskResult (constructor in Types.21.AuthRequirement.cs).
        /// </summary>
        public sealed partial class AgentTaskResult
        {
            /// <summary>
            /// Task identifier.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _taskId;

            /// <summary>
            /// Agent identifier.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _agentId;

            /// <summary>
            /// Task status.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly AgentTaskStatus _status;

            /// <summary>
            /// Text output of the task.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _output;

            /// <summary>
            /// Artifacts beside the output; an empty F# list is an object, not null.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<Artifact> _artifacts;

            /// <summary>
            /// Time the task took.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TimeSpan _duration;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string TaskId
            {
                [DebuggerNonUserCode]
                get { return _taskId; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string AgentId
            {
                [DebuggerNonUserCode]
                get { return _agentId; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public AgentTaskStatus Status
            {
                [DebuggerNonUserCode]
                get { return _status; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public string Output
            {
                [DebuggerNonUserCode]
                get { return _output; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpList<Artifact> Artifacts
            {
                [DebuggerNonUserCode]
                get { return _artifacts; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public TimeSpan Duration
            {
                [DebuggerNonUserCode]
                get { return _duration; }
            }

        }

        /// <summary>
        /// Storage of ToolCallInfo: the tool name and its JSON arguments (constructor and properties in Types.19.ConversationSignals.cs).
        /// </summary>
        public sealed partial class ToolCallInfo
        {
            /// <summary>
            /// Tool name.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _name;

            /// <summary>
            /// JSON arguments as a raw string; not parsed here.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _arguments;
        }

        /// <summary>
        /// Fields, properties and constructor of OrchestrationPlan: the goal, its sub-instances and how their results are combined.
        /// </summary>
        public sealed partial class OrchestrationPlan
        {
            /// <summary>
            /// Goal text.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _goal;

            /// <summary>
            /// Sub-instances of the plan.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<SubInstance> _subInstances;

            /// <summary>
            /// How sub-instance results are combined.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly AggregationStrategy _aggregation;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Goal
            {
                [DebuggerNonUserCode]
                get { return _goal; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpList<SubInstance> SubInstances
            {
                [DebuggerNonUserCode]
                get { return _subInstances; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public AggregationStrategy Aggregation
            {
                [DebuggerNonUserCode]
                get { return _aggregation; }
            }

            /// <summary>
            /// Stores the three values as given.
            /// </summary>
            public OrchestrationPlan(string goal, FSharpList<SubInstance> subInstances, AggregationStrategy aggregation)
            {
                _goal = goal;
                _subInstances = subInstances;
                _aggregation = aggregation;
            }
        }

        /// <summary>
        /// Fields, properties and constructor of MultiLingualLemma: a lemma in one language and the synset it belongs to.
        /// </summary>
        public sealed partial class MultiLingualLemma
        {
            /// <summary>
            /// Lemma text.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _lemma;

            /// <summary>
            /// Language of the lemma.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _language;

            /// <summary>
            /// Synset the lemma belongs to.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly SynsetId _synset;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Lemma
            {
                [DebuggerNonUserCode]
                get { return _lemma; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Language
            {
                [DebuggerNonUserCode]
                get { return _language; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public SynsetId Synset
            {
                [DebuggerNonUserCode]
                get { return _synset; }
            }

            /// <summary>
            /// Stores the three values as given.
            /// </summary>
            public MultiLingualLemma(string lemma, string language, SynsetId synset)
            {
                _lemma = lemma;
                _language = language;
                _synset = synset;
            }
        }

        /// <summary>
        /// Fields, properties and constructor of QualityEvalConfig: the dimensions judged, an optional sample cap and the per-sample time limit.
        /// </summary>
        public sealed partial class QualityEvalConfig
        {
            /// <summary>
            /// Dimensions to judge.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<QualityDimension> _dimensions;

            /// <summary>
            /// Optional sample cap as a value option.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpValueOption<int> _maxSamples;

            /// <summary>
            /// Per-sample time limit.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly TimeSpan _timeout;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpList<QualityDimension> Dimensions
            {
                [DebuggerNonUserCode]
                get { return _dimensions; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpValueOption<int> MaxSamples
            {
                [DebuggerNonUserCode]
                get { return _maxSamples; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public TimeSpan Timeout
            {
                [DebuggerNonUserCode]
                get { return _timeout; }
            }

            /// <summary>
            /// Stores the three values as given.
            /// </summary>
            public QualityEvalConfig(FSharpList<QualityDimension> dimensions, FSharpValueOption<int> maxSamples, TimeSpan timeout)
            {
                _dimensions = dimensions;
                _maxSamples = maxSamples;
                _timeout = timeout;
            }
        }

        /// <summary>
        /// After the mean and max entropy: a positive n is returned as is, otherwise the remaining signals decide in declaration order.
        /// </summary>
        internal static int CompareConfidenceSignalsTail(ConfidenceSignals @this, ConfidenceSignals obj, int n, Unit unitVar)
        {
            if (n > 0) return n;
            int num;
            // Begins at entropy variance; mean and max entropy are settled before this helper
            // runs.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._entropyVariance, obj._entropyVariance)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._meanVarentropy, obj._meanVarentropy)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._topTokenProbMean, obj._topTokenProbMean)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._energySpillScore, obj._energySpillScore)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._repetitionRate, obj._repetitionRate)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._uniqueTokenRatio, obj._uniqueTokenRatio)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._hedgingTokenCount, obj._hedgingTokenCount)) != 0) return num;
            // Response length decides last.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._responseLength, obj._responseLength);
        }

        /// <summary>
        /// Orders ConfidenceSignals once the mean entropy ties, with the caller's comparer.
        /// </summary>
        internal static int CompareConfidenceSignalsRestWithComparer(IComparer comp, ConfidenceSignals @this, ConfidenceSignals obj, Unit unitVar)
        {
            int num;
            // Begins at max token entropy; the mean entropy is settled before this helper runs.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._maxTokenEntropy, obj._maxTokenEntropy)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._entropyVariance, obj._entropyVariance)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._meanVarentropy, obj._meanVarentropy)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._topTokenProbMean, obj._topTokenProbMean)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._energySpillScore, obj._energySpillScore)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._repetitionRate, obj._repetitionRate)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._uniqueTokenRatio, obj._uniqueTokenRatio)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._hedgingTokenCount, obj._hedgingTokenCount)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._responseLength, obj._responseLength);
        }

        /// <summary>
        /// Hash of ConfidenceSignals over all fields, folded last to first.
        /// </summary>
        internal static int HashConfidenceSignals(IEqualityComparer comp, ConfidenceSignals @this, Unit unitVar)
        {
            int num = 0;
            // responseLength is folded first and meanTokenEntropy last, the reverse of declaration
            // order.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, @this._responseLength) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int>(comp, @this._hedgingTokenCount) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._uniqueTokenRatio) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._repetitionRate) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._energySpillScore) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._topTokenProbMean) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._meanVarentropy) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._entropyVariance) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._maxTokenEntropy) + ((num << 6) + (num >> 2)));
            // meanTokenEntropy enters last and unshifted.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._meanTokenEntropy) + ((num << 6) + (num >> 2)));
            return num;
        }

        /// <summary>
        /// Equality of ConfidenceSignals once the mean entropy matches (plain float equality).
        /// </summary>
        internal static bool EqualsConfidenceSignalsRest(ConfidenceSignals @this, ConfidenceSignals obj, Unit unitVar)
        {
            // A null obj is unequal.
            if (obj == null) return false;
            // With GenericEqualityComparer, a NaN maxTokenEntropy on both sides makes this false,
            // while the ER version returns true.
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(LanguagePrimitives.GenericEqualityComparer, @this._maxTokenEntropy, obj._maxTokenEntropy) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(LanguagePrimitives.GenericEqualityComparer, @this._entropyVariance, obj._entropyVariance) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(LanguagePrimitives.GenericEqualityComparer, @this._meanVarentropy, obj._meanVarentropy) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(LanguagePrimitives.GenericEqualityComparer, @this._topTokenProbMean, obj._topTokenProbMean) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(LanguagePrimitives.GenericEqualityComparer, @this._energySpillScore, obj._energySpillScore) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(LanguagePrimitives.GenericEqualityComparer, @this._repetitionRate, obj._repetitionRate) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float>(LanguagePrimitives.GenericEqualityComparer, @this._uniqueTokenRatio, obj._uniqueTokenRatio) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(LanguagePrimitives.GenericEqualityComparer, @this._hedgingTokenCount, obj._hedgingTokenCount) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int>(LanguagePrimitives.GenericEqualityComparer, @this._responseLength, obj._responseLength);
        }

        /// <summary>
        /// Equality of ConfidenceSignals once the mean entropy matches, NaN equal to NaN.
        /// </summary>
        internal static bool EqualsConfidenceSignalsRestER(ConfidenceSignals @this, ConfidenceSignals obj, Unit unitVar)
        {
            // A null obj is unequal.
            if (obj == null) return false;
            // ER equality over the same nine fields.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._maxTokenEntropy, obj._maxTokenEntropy) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._entropyVariance, obj._entropyVariance) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._meanVarentropy, obj._meanVarentropy) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._topTokenProbMean, obj._topTokenProbMean) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._energySpillScore, obj._energySpillScore) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._repetitionRate, obj._repetitionRate) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float>(@this._uniqueTokenRatio, obj._uniqueTokenRatio) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._hedgingTokenCount, obj._hedgingTokenCount) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int>(@this._responseLength, obj._responseLength);
        }

        /// <summary>
        /// Orders StrategyLesson once strategy and category tie: successes, failures, success rate, last update.
        /// </summary>
        internal static int CompareStrategyLessonRest(StrategyLesson @this, StrategyLesson obj, Unit unitVar)
        {
            int num;
            // Successes first: 3 successes sort before 5 before failures are read.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._successes, obj._successes)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(LanguagePrimitives.GenericComparer, @this._failures, obj._failures)) != 0) return num;
            // Success rate compares as a float.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, @this._successRate, obj._successRate)) != 0) return num;
            // Last update compares by instant.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTimeOffset>(LanguagePrimitives.GenericComparer, @this._lastUpdated, obj._lastUpdated);
        }

        /// <summary>
        /// Same order as CompareStrategyLessonRest with the caller's comparer.
        /// </summary>
        internal static int CompareStrategyLessonRestWithComparer(IComparer comp, StrategyLesson @this, StrategyLesson obj, Unit unitVar)
        {
            int num;
            // Same four steps through the caller's comparer.
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._successes, obj._successes)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this._failures, obj._failures)) != 0) return num;
            if ((num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, @this._successRate, obj._successRate)) != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTimeOffset>(comp, @this._lastUpdated, obj._lastUpdated);
        }

        /// <summary>
        /// Tag, the factories and tests of cases 17 to 28, and printing of CyvivexError.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class CyvivexError
        {
            /// <summary>
            /// Case numbers 0 to 28; the case classes pass these to the base.
            /// </summary>
            public static class Tags
            {
                public const int CorpusEmpty = 0;
                public const int CorpusFileMissing = 1;
                public const int TokenizerNotTrained = 2;
                public const int CheckpointNotFound = 3;
                public const int CheckpointIncompatible = 4;
                public const int InsufficientVRAM = 5;
                public const int InvalidConfig = 6;
                public const int SftDataEmpty = 7;
                public const int DpoDataEmpty = 8;
                public const int RlDataEmpty = 9;
                public const int FineTuningStageInvalid = 10;
                public const int LoraTargetMismatch = 11;
                public const int DonorDimensionMismatch = 12;
                public const int DonorKeyNotFound = 13;
                public const int DonorShapeMismatch = 14;
                public const int DonorLoadFailed = 15;
                public const int FastTextLoadFailed = 16;
                public const int WechselAlignmentFailed = 17;
                public const int FisherMatrixNotFound = 18;
                public const int FisherComputationFailed = 19;
                public const int MergeValidationFailed = 20;
                public const int MergeIncompatible = 21;
                public const int MergeFailed = 22;
                public const int DataSourceEmpty = 23;
                public const int MixtureWeightsInvalid = 24;
                public const int MmapLoadFailed = 25;
                public const int DistillationFailed = 26;
                public const int CorpusCompressionFailed = 27;
                public const int GuardrailViolation = 28;
            }

            /// <summary>
            /// Matches one of the Tags constants.
            /// </summary>
            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// Builds a new case each call with tag 17.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 17)]
            public static CyvivexError NewWechselAlignmentFailed(string _reason) => new CyvivexError.WechselAlignmentFailed(_reason);
            /// <summary>
            /// Tests the tag, not the type.
            /// </summary>
            public bool IsWechselAlignmentFailed => Tag == 17;

            [CompilationMapping(SourceConstructFlags.UnionCase, 18)]
            public static CyvivexError NewFisherMatrixNotFound(string _path) => new CyvivexError.FisherMatrixNotFound(_path);
            public bool IsFisherMatrixNotFound => Tag == 18;

            [CompilationMapping(SourceConstructFlags.UnionCase, 19)]
            public static CyvivexError NewFisherComputationFailed(string _reason) => new CyvivexError.FisherComputationFailed(_reason);
            public bool IsFisherComputationFailed => Tag == 19;

            [CompilationMapping(SourceConstructFlags.UnionCase, 20)]
            public static CyvivexError NewMergeValidationFailed(string _reason) => new CyvivexError.MergeValidationFailed(_reason);
            public bool IsMergeValidationFailed => Tag == 20;

            [CompilationMapping(SourceConstructFlags.UnionCase, 21)]
            public static CyvivexError NewMergeIncompatible(string _reason) => new CyvivexError.MergeIncompatible(_reason);
            public bool IsMergeIncompatible => Tag == 21;

            [CompilationMapping(SourceConstructFlags.UnionCase, 22)]
            public static CyvivexError NewMergeFailed(string _reason) => new CyvivexError.MergeFailed(_reason);
            public bool IsMergeFailed => Tag == 22;

            /// <summary>
            /// Builds a DataSourceEmpty case carrying the domain.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 23)]
            public static CyvivexError NewDataSourceEmpty(string _domain) => new CyvivexError.DataSourceEmpty(_domain);
            public bool IsDataSourceEmpty => Tag == 23;

            [CompilationMapping(SourceConstructFlags.UnionCase, 24)]
            public static CyvivexError NewMixtureWeightsInvalid(string _reason) => new CyvivexError.MixtureWeightsInvalid(_reason);
            public bool IsMixtureWeightsInvalid => Tag == 24;

            /// <summary>
            /// Builds an MmapLoadFailed case with path then reason.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 25)]
            public static CyvivexError NewMmapLoadFailed(string _path, string _reason) => new CyvivexError.MmapLoadFailed(_path, _reason);
            public bool IsMmapLoadFailed => Tag == 25;

            [CompilationMapping(SourceConstructFlags.UnionCase, 26)]
            public static CyvivexError NewDistillationFailed(string _reason) => new CyvivexError.DistillationFailed(_reason);
            public bool IsDistillationFailed => Tag == 26;

            [CompilationMapping(SourceConstructFlags.UnionCase, 27)]
            public static CyvivexError NewCorpusCompressionFailed(string _path, string _reason) => new CyvivexError.CorpusCompressionFailed(_path, _reason);
            public bool IsCorpusCompressionFailed => Tag == 27;

            /// <summary>
            /// Builds a GuardrailViolation case with category then description.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 28)]
            public static CyvivexError NewGuardrailViolation(string _category, string _description) => new CyvivexError.GuardrailViolation(_category, _description);
            public bool IsGuardrailViolation => Tag == 28;

            /// <summary>
            /// Prints the case and its fields by name.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CyvivexError, string>, Unit, string, string, CyvivexError>("%+A")).Invoke(this);
            }

            public partial class MmapLoadFailed
            {
                /// <summary>
                /// Path field 0 of case 25.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 25, 0)]
                public string path
                {
                    [DebuggerNonUserCode]
                    get { return _path; }
                }

                /// <summary>
                /// Reason field 1 of case 25.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 25, 1)]
                public string reason
                {
                    [DebuggerNonUserCode]
                    get { return _reason; }
                }
            }

            internal partial class FisherMatrixNotFoundDebugTypeProxy
            {
                /// <summary>
                /// The inspected case; hidden from the debugger view itself.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal CyvivexError.FisherMatrixNotFound _obj;

                /// <summary>
                /// Stores the case to inspect.
                /// </summary>
                public FisherMatrixNotFoundDebugTypeProxy(CyvivexError.FisherMatrixNotFound obj)
                {
                    _obj = obj;
                }
            }
        }

        /// <summary>
        /// Tag, the Static case and the factories of MixStrategy (the data cases are in Types.6.DataMixture.cs): tag 0 Static,
        /// 1 DoReMi, 2 Curriculum, 3 SelfPaced.
        /// </summary>
        public partial class MixStrategy
        {
            /// <summary>
            /// Static (0) sorts first, SelfPaced (3) last.
            /// </summary>
            public static class Tags
            {
                public const int Static = 0;
                public const int DoReMi = 1;
                public const int Curriculum = 2;
                public const int SelfPaced = 3;
            }

            /// <summary>
            /// Case tag.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// The shared Static instance.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly MixStrategy _unique_Static = new MixStrategy(0);

            /// <summary>
            /// Internal; the factories pass the tag.
            /// </summary>
            internal MixStrategy(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag
            {
                [DebuggerNonUserCode]
                get { return _tag; }
            }

            /// <summary>
            /// Returns the shared Static instance.
            /// </summary>
            public static MixStrategy Static
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return _unique_Static; }
            }

            public bool IsStatic => Tag == 0;

            /// <summary>
            /// Allocates a DoReMi case with its proxy config.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static MixStrategy NewDoReMi(DoReMiConfig proxyConfig) => new DoReMi(proxyConfig);

            public bool IsDoReMi => Tag == 1;

            /// <summary>
            /// Allocates a Curriculum case with its schedule.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static MixStrategy NewCurriculum(CurriculumSchedule schedule) => new Curriculum(schedule);

            public bool IsCurriculum => Tag == 2;

            /// <summary>
            /// Allocates a SelfPaced case with its config.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static MixStrategy NewSelfPaced(SelfPacedConfig config) => new SelfPaced(config);

            public bool IsSelfPaced => Tag == 3;

            /// <summary>
            /// Prints the case and its payload.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<MixStrategy, string>, Unit, string, string, MixStrategy>("%+A")).Invoke(this);
            }
        }

        /// <summary>
        /// The DPO prompt under the name the tokenizer step reads (stored as the user turn).
        /// </summary>
        public sealed partial class DpoExample
        {
            /// <summary>
            /// Returns the user turn; the two names read the same stored value.
            /// </summary>
            internal string prompt => user;
        }

        /// <summary>
        /// The generated text and its token ids under the names the reasoning strategies read.
        /// </summary>
        public sealed partial class GenerationResult
        {
            /// <summary>
            /// Returns text.
            /// </summary>
            public string Answer => text;
            /// <summary>
            /// Returns the same array as tokenIds, not a copy.
            /// </summary>
            public int[] Tokens => tokenIds;
        }
    }
}
