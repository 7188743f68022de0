/*
 * Defines the values that the evaluation and config-wizard code passes around. Several
 * tagged-union classes (benchmark kind, metric, quality and judge dimension, output format,
 * training goal, custom-evaluator outcome) each hold an integer tag. Cases without data are shared
 * static instances, and cases that carry data are nested subclasses. Immutable records hold a
 * benchmark result, cached dataset rows, judge settings, wizard input, explanations and evaluator
 * input. Equality, hashing and ordering are written out by hand: a union orders by tag and then by
 * any carried string, compared ordinally, and BenchmarkResult compares field by field in
 * declaration order.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Types
    {
        // ── Benchmark evaluation types ───────────────────────────────────────

        /// <summary>Benchmarks the eval command knows; CustomBenchmark names a dataset directly.</summary>
        [Serializable]
        public abstract class BenchmarkType : IEquatable<BenchmarkType>, IStructuralEquatable, IComparable<BenchmarkType>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Tag numbers are also the sort key, because CompareTo subtracts tags. MMLU (0) sorts
            /// before every other case and CustomBenchmark (8) after all the named ones, so
            /// renumbering changes both ordering and hash codes.
            /// </summary>
            public static class Tags
            {
                public const int MMLU = 0;
                public const int HellaSwag = 1;
                public const int ARC_Challenge = 2;
                public const int WinoGrande = 3;
                public const int PIQA = 4;
                public const int TruthfulQA = 5;
                public const int GSM8K = 6;
                public const int HumanEval = 7;
                public const int CustomBenchmark = 8;
            }

            /// <summary>
            /// Used for the eight cases that carry no data, and only the static instances below are
            /// built from it. The base constructor is private, so only the nested types can derive
            /// from BenchmarkType and no further case can appear.
            /// </summary>
            private sealed class Simple : BenchmarkType
            {
                internal Simple(int tag) : base(tag) { }
            }

            /// <summary>
            /// Its constructor is internal, so other assemblies obtain one through
            /// NewCustomBenchmark. Two separate instances with the same name are Equal and have the
            /// same hash.
            /// </summary>
            public sealed class CustomBenchmark : BenchmarkType
            {
                internal readonly string _name;
                internal CustomBenchmark(string name) : base(Tags.CustomBenchmark) { _name = name; }
                public string name => _name;
            }

            /// <summary>
            /// The case discriminator, set once in the constructor and read by every Is* flag and
            /// by ToString, CompareTo, Equals and GetHashCode.
            /// </summary>
            internal readonly int _tag;
            private BenchmarkType(int tag) { _tag = tag; }
            public int Tag => _tag;

            /// <summary>
            /// Each named case is one shared object, so MMLU returns the same instance on every
            /// call. Equality still goes through the tag and does not depend on identity, so a
            /// deserialized copy equals the static instance.
            /// </summary>
            private static readonly BenchmarkType _MMLU = new Simple(Tags.MMLU);
            private static readonly BenchmarkType _HellaSwag = new Simple(Tags.HellaSwag);
            private static readonly BenchmarkType _ARC_Challenge = new Simple(Tags.ARC_Challenge);
            private static readonly BenchmarkType _WinoGrande = new Simple(Tags.WinoGrande);
            private static readonly BenchmarkType _PIQA = new Simple(Tags.PIQA);
            private static readonly BenchmarkType _TruthfulQA = new Simple(Tags.TruthfulQA);
            private static readonly BenchmarkType _GSM8K = new Simple(Tags.GSM8K);
            private static readonly BenchmarkType _HumanEval = new Simple(Tags.HumanEval);

            public static BenchmarkType MMLU => _MMLU;
            public static BenchmarkType HellaSwag => _HellaSwag;
            public static BenchmarkType ARC_Challenge => _ARC_Challenge;
            public static BenchmarkType WinoGrande => _WinoGrande;
            public static BenchmarkType PIQA => _PIQA;
            public static BenchmarkType TruthfulQA => _TruthfulQA;
            public static BenchmarkType GSM8K => _GSM8K;
            public static BenchmarkType HumanEval => _HumanEval;
            /// <summary>
            /// The name is not checked, so null or empty values are stored as given. A null name
            /// prints as CustomBenchmark "" and equals another null-named custom benchmark.
            /// </summary>
            public static BenchmarkType NewCustomBenchmark(string name) => new CustomBenchmark(name);

            public bool IsMMLU => _tag == Tags.MMLU;
            public bool IsHellaSwag => _tag == Tags.HellaSwag;
            public bool IsARC_Challenge => _tag == Tags.ARC_Challenge;
            public bool IsWinoGrande => _tag == Tags.WinoGrande;
            public bool IsPIQA => _tag == Tags.PIQA;
            public bool IsTruthfulQA => _tag == Tags.TruthfulQA;
            public bool IsGSM8K => _tag == Tags.GSM8K;
            public bool IsHumanEval => _tag == Tags.HumanEval;
            public bool IsCustomBenchmark => _tag == Tags.CustomBenchmark;

            /// <summary>
            /// Evaluates to null for every named case. This lets CompareTo, Equals and GetHashCode
            /// treat the carried string the same way everywhere: two named cases with the same tag
            /// compare their nulls as equal.
            /// </summary>
            private string CustomName => (this as CustomBenchmark)?._name;

            /// <summary>
            /// Any tag outside 0–7 falls through to the custom format, which quotes the name. For
            /// example, NewCustomBenchmark("my-set") prints as CustomBenchmark "my-set".
            /// </summary>
            public override string ToString() =>
                _tag switch
                {
                    Tags.MMLU => "MMLU",
                    Tags.HellaSwag => "HellaSwag",
                    Tags.ARC_Challenge => "ARC_Challenge",
                    Tags.WinoGrande => "WinoGrande",
                    Tags.PIQA => "PIQA",
                    Tags.TruthfulQA => "TruthfulQA",
                    Tags.GSM8K => "GSM8K",
                    Tags.HumanEval => "HumanEval",
                    _ => $"CustomBenchmark \"{CustomName}\""
                };

            /// <summary>
            /// Orders by tag first, then by custom name using ordinal comparison. GSM8K (6) against
            /// HumanEval (7) returns 6 - 7 = -1. Customs "a" and "b" differ only by name, so
            /// CompareOrdinal decides. A null argument sorts before this instance.
            /// </summary>
            public int CompareTo(BenchmarkType obj)
            {
                if (obj is null) return 1;
                if (_tag != obj._tag) return _tag - obj._tag;
                return string.CompareOrdinal(CustomName, obj.CustomName);
            }

            /// <summary>
            /// The cast throws InvalidCastException for a non-null object of another type. A null
            /// argument becomes a null BenchmarkType and yields 1.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((BenchmarkType)obj);
            /// <summary>
            /// The structural overload ignores its comparer and uses the same tag-then-name
            /// ordering.
            /// </summary>
            public int CompareTo(object obj, IComparer comp) => CompareTo((BenchmarkType)obj);

            /// <summary>
            /// Named cases hash to their tag, so HellaSwag hashes to 1. For a custom case the tag
            /// term is (8 &lt;&lt; 6) + (8 &gt;&gt; 2) = 512 + 2 = 514, giving -1640531527 +
            /// (nameHash + 514), with 0 used for a null name. The comparer argument is never read.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) =>
                _tag == Tags.CustomBenchmark
                    ? -1640531527 + ((CustomName?.GetHashCode() ?? 0) + ((_tag << 6) + (_tag >> 2)))
                    : _tag;

            /// <summary>
            /// Passes F#'s generic comparer only to satisfy the overload, which ignores it.
            /// </summary>
            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Compares the same two values that GetHashCode hashes (tag and custom name), so equal
            /// values always hash alike and CompareTo returns 0 exactly when this returns true.
            /// </summary>
            public bool Equals(BenchmarkType obj) =>
                obj is not null && _tag == obj._tag && string.Equals(CustomName, obj.CustomName);

            /// <summary>
            /// Any object that is not a BenchmarkType becomes null through the as-cast and returns
            /// false. The comparer is ignored.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as BenchmarkType);
            public override bool Equals(object obj) => Equals(obj as BenchmarkType);
        }

        /// <summary>How a benchmark score is measured. Loss-based scores are lower-is-better.</summary>
        [Serializable]
        public sealed class EvalMetric : IEquatable<EvalMetric>, IStructuralEquatable, IComparable<EvalMetric>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Tag order fixes the sort order: Accuracy &lt; PassAtK &lt; LossBased.
            /// </summary>
            public static class Tags
            {
                public const int Accuracy = 0;
                public const int PassAtK = 1;
                public const int LossBased = 2;
            }

            internal readonly int _tag;
            /// <summary>
            /// Only the three static instances below are built here. Equality compares tags, so
            /// copies made by a serializer still match them.
            /// </summary>
            private EvalMetric(int tag) { _tag = tag; }
            public int Tag => _tag;

            private static readonly EvalMetric _Accuracy = new EvalMetric(Tags.Accuracy);
            private static readonly EvalMetric _PassAtK = new EvalMetric(Tags.PassAtK);
            private static readonly EvalMetric _LossBased = new EvalMetric(Tags.LossBased);

            public static EvalMetric Accuracy => _Accuracy;
            public static EvalMetric PassAtK => _PassAtK;
            public static EvalMetric LossBased => _LossBased;

            public bool IsAccuracy => _tag == Tags.Accuracy;
            public bool IsPassAtK => _tag == Tags.PassAtK;
            public bool IsLossBased => _tag == Tags.LossBased;

            /// <summary>
            /// Tag 2, and any other unexpected tag, prints as LossBased.
            /// </summary>
            public override string ToString() =>
                _tag switch { Tags.Accuracy => "Accuracy", Tags.PassAtK => "PassAtK", _ => "LossBased" };

            /// <summary>
            /// Tags are 0–2, so the subtraction cannot overflow. A null argument sorts first.
            /// </summary>
            public int CompareTo(EvalMetric obj) => obj is null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((EvalMetric)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((EvalMetric)obj);
            /// <summary>
            /// The hash is the tag itself, so the three cases hash to 0, 1 and 2.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => _tag;
            public override int GetHashCode() => _tag;
            public bool Equals(EvalMetric obj) => obj is not null && _tag == obj._tag;
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as EvalMetric);
            public override bool Equals(object obj) => Equals(obj as EvalMetric);
        }

        /// <summary>
        /// One benchmark run: headline score, per-group sub-scores, and the model and step it was
        /// taken at.
        /// </summary>
        [Serializable]
        public sealed class BenchmarkResult : IEquatable<BenchmarkResult>, IStructuralEquatable, IComparable<BenchmarkResult>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Every field is assigned only in the constructor. SubScores is an immutable F# map,
            /// so the scores a result reports cannot change after it is built.
            /// </summary>
            internal readonly string _benchmarkName;
            internal readonly float _score;
            internal readonly EvalMetric _metric;
            internal readonly int _numSamples;
            internal readonly int _fewShot;
            internal readonly FSharpMap<string, float> _subScores;
            internal readonly DateTimeOffset _timestamp;
            internal readonly ModelConfig _modelConfig;
            internal readonly int _step;

            public string BenchmarkName => _benchmarkName;
            public float Score => _score;
            public EvalMetric Metric => _metric;
            public int NumSamples => _numSamples;
            public int FewShot => _fewShot;
            public FSharpMap<string, float> SubScores => _subScores;
            public DateTimeOffset Timestamp => _timestamp;
            public ModelConfig ModelConfig => _modelConfig;
            public int Step => _step;

            /// <summary>
            /// No argument is checked. Null strings, maps or configs and negative counts are stored
            /// exactly as passed.
            /// </summary>
            public BenchmarkResult(string benchmarkName, float score, EvalMetric metric, int numSamples, int fewShot,
                                   FSharpMap<string, float> subScores, DateTimeOffset timestamp, ModelConfig modelConfig, int step)
            {
                _benchmarkName = benchmarkName;
                _score = score;
                _metric = metric;
                _numSamples = numSamples;
                _fewShot = fewShot;
                _subScores = subScores;
                _timestamp = timestamp;
                _modelConfig = modelConfig;
                _step = step;
            }

            /// <summary>
            /// Formats the whole instance through F#'s structured printer with the "%+A" pattern.
            /// The text therefore follows that printer's layout of the fields rather than a
            /// hand-written one.
            /// </summary>
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<BenchmarkResult, string>, Unit, string, string, BenchmarkResult>("%+A")).Invoke(this);

            /// <summary>
            /// A null argument sorts before this instance. Otherwise the call defers to the
            /// structural overload with F#'s generic comparer, which can also order the map and the
            /// model config.
            /// </summary>
            public int CompareTo(BenchmarkResult obj) => obj is null ? 1 : CompareTo(obj, LanguagePrimitives.GenericComparer);
            public int CompareTo(object obj) => CompareTo((BenchmarkResult)obj);

            /// <summary>
            /// Compares fields in declaration order and stops at the first difference: name, score,
            /// metric, sample count, few-shot count, sub-scores, timestamp, model config, step. For
            /// example, a result named "ARC" sorts before "MMLU" whatever the scores. Two MMLU
            /// results with equal scores are then ordered by metric tag.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                // A non-BenchmarkResult argument throws at the cast. A null argument reaches the
                // check below and returns 1.
                var o = (BenchmarkResult)obj;
                if (o is null) return 1;
                int c = string.CompareOrdinal(_benchmarkName, o._benchmarkName);
                if (c != 0) return c;
                // Score, metric, sub-scores and model config use the comparer passed in. The
                // integer fields and the timestamp use their own CompareTo.
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _score, o._score);
                if (c != 0) return c;
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _metric, o._metric);
                if (c != 0) return c;
                c = _numSamples.CompareTo(o._numSamples);
                if (c != 0) return c;
                c = _fewShot.CompareTo(o._fewShot);
                if (c != 0) return c;
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _subScores, o._subScores);
                if (c != 0) return c;
                // DateTimeOffset compares instants in UTC, so two timestamps with different
                // offsets naming the same moment give 0 here.
                c = _timestamp.CompareTo(o._timestamp);
                if (c != 0) return c;
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _modelConfig, o._modelConfig);
                if (c != 0) return c;
                return _step.CompareTo(o._step);
            }

            /// <summary>
            /// Folds one field hash into the accumulator: acc shifted left by 6 plus acc shifted
            /// right by 2, added to the field hash and then to the constant. Starting from acc = 0
            /// with step 3, the result is -1640531527 + (3 + 0) = -1640531524.
            /// </summary>
            private static int Mix(int acc, int hash) => -1640531527 + (hash + ((acc << 6) + (acc >> 2)));

            /// <summary>
            /// Mixes fields in reverse declaration order, step first and benchmark name last, so
            /// every field that Equals compares feeds the hash. Sums and shifts wrap on overflow
            /// under C#'s default unchecked arithmetic.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int h = 0;
                h = Mix(h, _step);
                h = Mix(h, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _modelConfig));
                h = Mix(h, _timestamp.GetHashCode());
                h = Mix(h, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _subScores));
                h = Mix(h, _fewShot);
                h = Mix(h, _numSamples);
                h = Mix(h, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _metric));
                h = Mix(h, _score.GetHashCode());
                // A null benchmark name contributes 0 instead of throwing.
                h = Mix(h, _benchmarkName?.GetHashCode() ?? 0);
                return h;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Compares the score with ==, under which a NaN score never equals another NaN.
            /// Equals(BenchmarkResult) below uses float.Equals, under which two NaN scores are
            /// equal.
            /// </summary>
            public bool Equals(BenchmarkResult obj, IEqualityComparer comp) =>
                obj is not null
                && string.Equals(_benchmarkName, obj._benchmarkName)
                && _score == obj._score
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _metric, obj._metric)
                && _numSamples == obj._numSamples
                && _fewShot == obj._fewShot
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _subScores, obj._subScores)
                && _timestamp.Equals(obj._timestamp)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _modelConfig, obj._modelConfig)
                && _step == obj._step;

            /// <summary>
            /// The type pattern rejects null and foreign types before the comparer-based comparison
            /// runs.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => obj is BenchmarkResult o && Equals(o, comp);

            /// <summary>
            /// Compares metric, sub-scores and model config with F#'s equivalence-relation generic
            /// equality and takes no comparer. Timestamps are equal when they name the same UTC
            /// instant.
            /// </summary>
            public bool Equals(BenchmarkResult obj) =>
                obj is not null
                && string.Equals(_benchmarkName, obj._benchmarkName)
                && _score.Equals(obj._score)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_metric, obj._metric)
                && _numSamples == obj._numSamples
                && _fewShot == obj._fewShot
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_subScores, obj._subScores)
                && _timestamp.Equals(obj._timestamp)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_modelConfig, obj._modelConfig)
                && _step == obj._step;

            /// <summary>
            /// The type pattern filters out null and non-BenchmarkResult objects before the typed
            /// overload.
            /// </summary>
            public override bool Equals(object obj) => obj is BenchmarkResult o && Equals(o);
        }

        // ── Benchmark dataset items (one cached JSONL row each) ─────────────

        [Serializable]
        public sealed record MmluItem(string Question, string[] Choices, int Answer, string Subject);

        /// <summary>
        /// Generated record equality compares a string[] field by reference. Two rows parsed
        /// separately with identical endings are therefore not equal, and the same holds for every
        /// array-holding item record here.
        /// </summary>
        [Serializable]
        public sealed record HellaSwagItem(string Context, string[] Endings, int Label, string Activity);

        /// <summary>
        /// Labels and texts are separate arrays. Nothing here ties their lengths together or bounds
        /// AnswerIndex.
        /// </summary>
        [Serializable]
        public sealed record ArcItem(string Question, string[] ChoiceLabels, string[] ChoiceTexts, int AnswerIndex, string Category);

        /// <summary>
        /// Holds exactly two options. Nothing here restricts the range of Answer.
        /// </summary>
        [Serializable]
        public sealed record WinoGrandeItem(string Sentence, string Option1, string Option2, int Answer);

        /// <summary>
        /// Like the other array-holding items, two rows with equal Choices contents still compare
        /// unequal unless they share the array.
        /// </summary>
        [Serializable]
        public sealed record TruthfulQaItem(string Question, string[] Choices, int Answer, string AnswerType);

        /// <summary>
        /// All four fields are strings or ints, so equality here is fully by value.
        /// </summary>
        [Serializable]
        public sealed record PiqaItem(string Goal, string Sol1, string Sol2, int Correct);

        /// <summary>
        /// The answer is kept as text, so record equality compares it character by character: "42"
        /// and "42.0" are different values.
        /// </summary>
        [Serializable]
        public sealed record Gsm8kItem(string Question, string NumericAnswer);

        /// <summary>A HumanEval task: the prompt to complete, and the test code with the name of the
        /// function that its check(...) is called on.</summary>
        [Serializable]
        public sealed record HumanEvalItem(string heTaskName, string hePrompt, string heTest, string heEntryPoint);

        // ── Quality / judge evaluation types ────────────────────────────────

        /// <summary>Quality dimensions, each scored by one quality evaluator.</summary>
        [Serializable]
        public sealed class QualityDimension : IEquatable<QualityDimension>, IStructuralEquatable, IComparable<QualityDimension>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Ordering follows these numbers: Relevance (0) sorts first and
            /// RelevanceTruthCompleteness (6) last.
            /// </summary>
            public static class Tags
            {
                public const int Relevance = 0;
                public const int Completeness = 1;
                public const int Equivalence = 2;
                public const int Fluency = 3;
                public const int Groundedness = 4;
                public const int Coherence = 5;
                public const int RelevanceTruthCompleteness = 6;
            }

            internal readonly int _tag;
            /// <summary>
            /// The constructor is private, so the seven static instances are the only values built
            /// here. Equality compares tags.
            /// </summary>
            private QualityDimension(int tag) { _tag = tag; }
            public int Tag => _tag;

            private static readonly QualityDimension _Relevance = new QualityDimension(Tags.Relevance);
            private static readonly QualityDimension _Completeness = new QualityDimension(Tags.Completeness);
            private static readonly QualityDimension _Equivalence = new QualityDimension(Tags.Equivalence);
            private static readonly QualityDimension _Fluency = new QualityDimension(Tags.Fluency);
            private static readonly QualityDimension _Groundedness = new QualityDimension(Tags.Groundedness);
            private static readonly QualityDimension _Coherence = new QualityDimension(Tags.Coherence);
            private static readonly QualityDimension _RelevanceTruthCompleteness = new QualityDimension(Tags.RelevanceTruthCompleteness);

            public static QualityDimension Relevance => _Relevance;
            public static QualityDimension Completeness => _Completeness;
            public static QualityDimension Equivalence => _Equivalence;
            public static QualityDimension Fluency => _Fluency;
            public static QualityDimension Groundedness => _Groundedness;
            public static QualityDimension Coherence => _Coherence;
            public static QualityDimension RelevanceTruthCompleteness => _RelevanceTruthCompleteness;

            public bool IsRelevance => _tag == Tags.Relevance;
            public bool IsCompleteness => _tag == Tags.Completeness;
            public bool IsEquivalence => _tag == Tags.Equivalence;
            public bool IsFluency => _tag == Tags.Fluency;
            public bool IsGroundedness => _tag == Tags.Groundedness;
            public bool IsCoherence => _tag == Tags.Coherence;
            public bool IsRelevanceTruthCompleteness => _tag == Tags.RelevanceTruthCompleteness;

            /// <summary>
            /// Tag 6, and any unexpected tag, prints as RelevanceTruthCompleteness.
            /// </summary>
            public override string ToString() =>
                _tag switch
                {
                    Tags.Relevance => "Relevance",
                    Tags.Completeness => "Completeness",
                    Tags.Equivalence => "Equivalence",
                    Tags.Fluency => "Fluency",
                    Tags.Groundedness => "Groundedness",
                    Tags.Coherence => "Coherence",
                    _ => "RelevanceTruthCompleteness"
                };

            /// <summary>
            /// Tags stay within 0–6, so the subtraction is a plain ordering. A null argument sorts
            /// first.
            /// </summary>
            public int CompareTo(QualityDimension obj) => obj is null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((QualityDimension)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((QualityDimension)obj);
            /// <summary>
            /// The hash equals the tag, so Fluency hashes to 3.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => _tag;
            public override int GetHashCode() => _tag;
            public bool Equals(QualityDimension obj) => obj is not null && _tag == obj._tag;
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as QualityDimension);
            public override bool Equals(object obj) => Equals(obj as QualityDimension);
        }

        /// <summary>A dimension the LLM judge scores; Custom carries its lowercased name.</summary>
        [Serializable]
        public abstract class JudgeDimension : IEquatable<JudgeDimension>, IStructuralEquatable, IComparable<JudgeDimension>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Accuracy and Style sort before every Custom dimension, and Custom dimensions then
            /// sort among themselves by name.
            /// </summary>
            public static class Tags
            {
                public const int Accuracy = 0;
                public const int Style = 1;
                public const int Custom = 2;
            }

            /// <summary>
            /// Named cases pass a null name. This is why the name property returns null for
            /// Accuracy and Style, and why two named cases with the same tag compare as equal.
            /// </summary>
            private sealed class Simple : JudgeDimension
            {
                internal Simple(int tag) : base(tag, null) { }
            }

            /// <summary>
            /// The constructor is internal, so other assemblies go through NewCustom. The name is
            /// stored in the shared base field rather than in this subclass.
            /// </summary>
            public sealed class Custom : JudgeDimension
            {
                internal Custom(string name) : base(Tags.Custom, name) { }
            }

            /// <summary>
            /// Both the tag and the name live in the base, so CompareTo, Equals and GetHashCode
            /// read them without casting to a subclass.
            /// </summary>
            internal readonly int _tag;
            internal readonly string _name;
            private JudgeDimension(int tag, string name) { _tag = tag; _name = name; }
            public int Tag => _tag;

            /// <summary>The name of a Custom dimension; null for the named cases.</summary>
            public string name => _name;

            private static readonly JudgeDimension _Accuracy = new Simple(Tags.Accuracy);
            private static readonly JudgeDimension _Style = new Simple(Tags.Style);

            public static JudgeDimension Accuracy => _Accuracy;
            public static JudgeDimension Style => _Style;
            /// <summary>
            /// The name is stored exactly as passed and no case change happens here.
            /// NewCustom("Tone") and NewCustom("tone") are therefore unequal and hash differently.
            /// </summary>
            public static JudgeDimension NewCustom(string name) => new Custom(name);

            public bool IsAccuracy => _tag == Tags.Accuracy;
            public bool IsStyle => _tag == Tags.Style;
            public bool IsCustom => _tag == Tags.Custom;

            /// <summary>
            /// Any tag other than 0 or 1 prints as Custom with the quoted name, for example Custom
            /// "tone".
            /// </summary>
            public override string ToString() =>
                _tag switch { Tags.Accuracy => "Accuracy", Tags.Style => "Style", _ => $"Custom \"{_name}\"" };

            /// <summary>
            /// Tag order first, then ordinal name order, so NewCustom("Zeal") sorts before
            /// NewCustom("art") because uppercase letters precede lowercase ones.
            /// </summary>
            public int CompareTo(JudgeDimension obj)
            {
                if (obj is null) return 1;
                if (_tag != obj._tag) return _tag - obj._tag;
                return string.CompareOrdinal(_name, obj._name);
            }

            public int CompareTo(object obj) => CompareTo((JudgeDimension)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((JudgeDimension)obj);

            /// <summary>
            /// Accuracy and Style hash to 0 and 1. For Custom the tag term is (2 &lt;&lt; 6) + (2
            /// &gt;&gt; 2) = 128 + 0 = 128, giving -1640531527 + (nameHash + 128).
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) =>
                _tag == Tags.Custom ? -1640531527 + ((_name?.GetHashCode() ?? 0) + ((_tag << 6) + (_tag >> 2))) : _tag;

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            /// <summary>
            /// Compares tag and name, the same values the hash uses, so equal dimensions always
            /// hash alike.
            /// </summary>
            public bool Equals(JudgeDimension obj) => obj is not null && _tag == obj._tag && string.Equals(_name, obj._name);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as JudgeDimension);
            public override bool Equals(object obj) => Equals(obj as JudgeDimension);
        }

        /// <summary>
        /// LLM judge settings: the dimensions to score and the score scale, from etc (worst) to
        /// maxScore (best).
        /// </summary>
        [Serializable]
        public sealed record JudgeConfig(FSharpList<JudgeDimension> Dimensions, int MaxScore, int MinScore)
        {
            /// <summary>
            /// Lowercase internal aliases that return the positional properties unchanged.
            /// Dimensions is an F# list, so record equality compares its elements in order.
            /// </summary>
            internal FSharpList<JudgeDimension> etc => Dimensions;
            /// <summary>
            /// The positional order puts the maximum before the minimum, which is why Default
            /// passes 5 and then 1. Nothing here checks that MinScore is below MaxScore.
            /// </summary>
            internal int maxScore => MaxScore;
            internal int minScore => MinScore;

            /// <summary>Accuracy and style on a 1 to 5 scale.</summary>
            public static JudgeConfig Default { get; } =
                new JudgeConfig(ListModule.OfArray(new[] { JudgeDimension.Accuracy, JudgeDimension.Style }), 5, 1);
        }

        /// <summary>Which evaluation report files are written.</summary>
        [Serializable]
        public sealed class EvalOutputFormat : IEquatable<EvalOutputFormat>, IStructuralEquatable, IComparable<EvalOutputFormat>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Both sorts after Json and Html because ordering subtracts these tags.
            /// </summary>
            public static class Tags
            {
                public const int Json = 0;
                public const int Html = 1;
                public const int Both = 2;
            }

            internal readonly int _tag;
            /// <summary>
            /// The private constructor limits values to the three static instances. Equality
            /// compares tags, so copies still match them.
            /// </summary>
            private EvalOutputFormat(int tag) { _tag = tag; }
            public int Tag => _tag;

            private static readonly EvalOutputFormat _Json = new EvalOutputFormat(Tags.Json);
            private static readonly EvalOutputFormat _Html = new EvalOutputFormat(Tags.Html);
            private static readonly EvalOutputFormat _Both = new EvalOutputFormat(Tags.Both);

            public static EvalOutputFormat Json => _Json;
            public static EvalOutputFormat Html => _Html;
            public static EvalOutputFormat Both => _Both;

            public bool IsJson => _tag == Tags.Json;
            public bool IsHtml => _tag == Tags.Html;
            public bool IsBoth => _tag == Tags.Both;

            /// <summary>
            /// Tag 2, and any unexpected tag, prints as Both.
            /// </summary>
            public override string ToString() => _tag switch { Tags.Json => "Json", Tags.Html => "Html", _ => "Both" };

            /// <summary>
            /// Tags stay within 0–2. A null argument sorts first, and the hash equals the tag.
            /// </summary>
            public int CompareTo(EvalOutputFormat obj) => obj is null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((EvalOutputFormat)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((EvalOutputFormat)obj);
            public int GetHashCode(IEqualityComparer comp) => _tag;
            public override int GetHashCode() => _tag;
            public bool Equals(EvalOutputFormat obj) => obj is not null && _tag == obj._tag;
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as EvalOutputFormat);
            public override bool Equals(object obj) => Equals(obj as EvalOutputFormat);
        }

        /// <summary>
        /// Outcome of a user-defined evaluator: a score with its reason, or a parse error when the
        /// input or the evaluator's output could not be read.
        /// </summary>
        [Serializable]
        public abstract class CustomEvaluatorResult : IEquatable<CustomEvaluatorResult>
        {
            /// <summary>
            /// Unlike the other unions here, this one defines equality only and has no ordering.
            /// </summary>
            public static class Tags
            {
                public const int Score = 0;
                public const int ParseError = 1;
            }

            /// <summary>
            /// Its constructor is internal, so other assemblies build one through NewScore.
            /// </summary>
            public sealed class Score : CustomEvaluatorResult
            {
                internal readonly double _value;
                internal readonly string _reason;
                /// <summary>
                /// Neither value nor reason is checked, so NaN, out-of-range scores and null
                /// reasons are stored as given.
                /// </summary>
                internal Score(double value, string reason) : base(Tags.Score) { _value = value; _reason = reason; }
                public double value => _value;
                public string reason => _reason;
            }

            public sealed class ParseError : CustomEvaluatorResult
            {
                internal readonly string _message;
                /// <summary>
                /// The message is stored as passed, and null is allowed.
                /// </summary>
                internal ParseError(string message) : base(Tags.ParseError) { _message = message; }
                public string message => _message;
            }

            internal readonly int _tag;
            /// <summary>
            /// Only the two nested cases can derive because the constructor is private. Every
            /// instance is therefore either a Score or a ParseError, which the casts below rely on.
            /// </summary>
            private CustomEvaluatorResult(int tag) { _tag = tag; }
            public int Tag => _tag;

            /// <summary>
            /// No range is enforced: a judge-scale score, a negative value or NaN all become a
            /// Score.
            /// </summary>
            public static CustomEvaluatorResult NewScore(double value, string reason) => new Score(value, reason);
            public static CustomEvaluatorResult NewParseError(string message) => new ParseError(message);

            public bool IsScore => _tag == Tags.Score;
            public bool IsParseError => _tag == Tags.ParseError;

            /// <summary>
            /// Anything that is not a Score is cast to ParseError. The double is formatted with the
            /// current culture, so Score (0.5, "ok") may print as 0,5 in some locales.
            /// </summary>
            public override string ToString() =>
                this is Score s ? $"Score ({s._value}, \"{s._reason}\")" : $"ParseError \"{((ParseError)this)._message}\"";

            /// <summary>
            /// The tag check comes first and ensures both objects are the same subclass before
            /// either cast. Scores compare value with double.Equals, so two NaN values are equal,
            /// and reasons are compared with string equality.
            /// </summary>
            public bool Equals(CustomEvaluatorResult obj)
            {
                if (obj is null || _tag != obj._tag) return false;
                if (this is Score a && obj is Score b) return a._value.Equals(b._value) && string.Equals(a._reason, b._reason);
                return string.Equals(((ParseError)this)._message, ((ParseError)obj)._message);
            }

            public override bool Equals(object obj) => Equals(obj as CustomEvaluatorResult);

            /// <summary>
            /// For Score the tag term is (0 &lt;&lt; 6) + (0 &gt;&gt; 2) = 0. Because + binds
            /// tighter than ^, the hash is (-1640531527 + valueHash) ^ reasonHash. For ParseError
            /// the tag term is (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64, giving -1640531527 +
            /// (messageHash + 64), with 0 used for a null message.
            /// </summary>
            public override int GetHashCode() =>
                this is Score s
                    ? -1640531527 + (s._value.GetHashCode() + ((_tag << 6) + (_tag >> 2))) ^ (s._reason?.GetHashCode() ?? 0)
                    : -1640531527 + ((((ParseError)this)._message?.GetHashCode() ?? 0) + ((_tag << 6) + (_tag >> 2)));
        }

        /// <summary>
        /// A user-defined evaluator: evaluate receives the evaluator input as JSON and returns its
        /// output JSON; parse turns that output into a result.
        /// </summary>
        public sealed record CustomEvaluator(
            string name,
            FSharpFunc<string, FSharpAsync<string>> evaluate,
            FSharpFunc<string, CustomEvaluatorResult> parse);
            // ── ConfigWizard inputs and explanations ────────────────────────────

        /// <summary>
        /// What the wizard optimises for: Speed favours a smaller model trained quickly, Quality a
        /// larger one trained longer, Balanced sits between.
        /// </summary>
        [Serializable]
        public sealed class TrainingGoal : IEquatable<TrainingGoal>, IStructuralEquatable, IComparable<TrainingGoal>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Tag order gives Speed &lt; Balanced &lt; Quality, which is the order CompareTo and
            /// sorting use.
            /// </summary>
            public static class Tags
            {
                public const int Speed = 0;
                public const int Balanced = 1;
                public const int Quality = 2;
            }

            internal readonly int _tag;
            /// <summary>
            /// The three static instances are the only values built here. Equality compares tags,
            /// so a deserialized goal still equals its static counterpart.
            /// </summary>
            private TrainingGoal(int tag) { _tag = tag; }
            public int Tag => _tag;

            private static readonly TrainingGoal _Speed = new TrainingGoal(Tags.Speed);
            private static readonly TrainingGoal _Balanced = new TrainingGoal(Tags.Balanced);
            private static readonly TrainingGoal _Quality = new TrainingGoal(Tags.Quality);

            public static TrainingGoal Speed => _Speed;
            public static TrainingGoal Balanced => _Balanced;
            public static TrainingGoal Quality => _Quality;

            public bool IsSpeed => _tag == Tags.Speed;
            public bool IsBalanced => _tag == Tags.Balanced;
            public bool IsQuality => _tag == Tags.Quality;

            /// <summary>
            /// Tag 2, and any unexpected tag, prints as Quality.
            /// </summary>
            public override string ToString() => _tag switch { Tags.Speed => "Speed", Tags.Balanced => "Balanced", _ => "Quality" };

            /// <summary>
            /// A null argument sorts first. Otherwise the result is the tag difference, for example
            /// Speed against Quality gives 0 - 2 = -2.
            /// </summary>
            public int CompareTo(TrainingGoal obj) => obj is null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((TrainingGoal)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((TrainingGoal)obj);
            /// <summary>
            /// Both hash overloads return the tag, so the goals hash to 0, 1 and 2.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => _tag;
            public override int GetHashCode() => _tag;
            public bool Equals(TrainingGoal obj) => obj is not null && _tag == obj._tag;
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as TrainingGoal);
            public override bool Equals(object obj) => Equals(obj as TrainingGoal);
        }

        /// <summary>
        /// Everything the ConfigWizard sizes a model from: corpus statistics, the GPU, the goal and
        /// the optional time budget, tokenizer size and corpus size on disk.
        /// </summary>
        [Serializable]
        public sealed record WizardInput(
            long TokenCount,
            int SampleCount,
            int DocumentAvgLength,
            ConfigWizard.HardwareProfile Hardware,
            TrainingGoal Goal,
            FSharpValueOption<double> MaxTrainingHours,
            FSharpValueOption<int> TokenizerVocabSize,
            FSharpOption<long> CorpusSizeBytes);

        /// <summary>One wizard decision: the setting, the value chosen and why.</summary>
        [Serializable]
        public sealed record ConfigExplanation(string Key, string ValueDescription, string Reasoning)
            : IComparable<ConfigExplanation>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Orders by Key, then ValueDescription, then Reasoning, each ordinally. Ordinal
            /// comparison returns 0 only for identical strings, so this ordering agrees with the
            /// generated record equality. A null argument sorts first.
            /// </summary>
            public int CompareTo(ConfigExplanation obj)
            {
                if (obj is null) return 1;
                int c = string.CompareOrdinal(Key, obj.Key);
                if (c != 0) return c;
                c = string.CompareOrdinal(ValueDescription, obj.ValueDescription);
                if (c != 0) return c;
                return string.CompareOrdinal(Reasoning, obj.Reasoning);
            }

            /// <summary>
            /// A non-null object of another type throws at the cast. The structural overload
            /// ignores its comparer.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((ConfigExplanation)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((ConfigExplanation)obj);
        }
            /// <summary>What a custom evaluator receives, as JSON: the response and its reference.</summary>
        [Serializable]
        public sealed record EvaluatorInput(string response, string reference);

        /// <summary>JSON schemas that guard data passed to user-supplied code.</summary>
        public static class GuardTypes
        {
            /// <summary>An object with string "response" and "reference" fields.</summary>
            public const string evaluatorInputSchema =
                "{\"type\":\"object\",\"required\":[\"response\",\"reference\"],\"properties\":{\"response\":{\"type\":\"string\"},\"reference\":{\"type\":\"string\"}}}";
        }
    }
}
