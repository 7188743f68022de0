/*
 * Defines immutable value-like types for quality and NLP evaluation results, with structural
 * equality, hashing and ordering built on FSharp.Core LanguagePrimitives. QualityEvalConfig
 * supplies a ready-made default, QualityScore holds one dimension's outcome, and QualityEvalResult
 * groups a list of scores with an overall score, timestamp, model id and total duration. Ordering
 * compares fields in declaration order and returns the first nonzero result, and some comparisons
 * hand the remaining fields to helpers on Types. A null on the other side is never equal and sorts
 * below the instance, because CompareTo returns 1.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Types
    {
        // ── Quality Evaluation Types ─────────────────────────────────────────

        /// <summary>Quality evaluation configuration</summary>
        public sealed partial class QualityEvalConfig : IEquatable<QualityEvalConfig>
        {
            /// <summary>
            /// Each read builds a fresh instance. It passes the four-dimension list, ValueSome 50
            /// and a 30-second TimeSpan to the constructor in that order, so callers should compare
            /// defaults with Equals, not by reference.
            /// </summary>
            public static QualityEvalConfig Default =>
                new QualityEvalConfig(
                    ListModule.OfArray(new[]
                    {
                        QualityDimension.Coherence,
                        QualityDimension.Fluency,
                        QualityDimension.Relevance,
                        QualityDimension.Groundedness
                    }),
                    FSharpValueOption<int>.NewValueSome(50),
                    TimeSpan.FromSeconds(30.0));

            public bool Equals(QualityEvalConfig obj)
            {
                // A null argument is never equal. Without this guard, reading obj's fields below
                // would throw.
                if (obj is null)
                {
                    return false;
                }

                // List equality runs element by element, so the same dimensions in a different
                // order make two configurations unequal. The && chain stops at the first field
                // that differs.
                return LanguagePrimitives.GenericEqualityER(_dimensions, obj._dimensions)
                    && LanguagePrimitives.GenericEqualityER(_maxSamples, obj._maxSamples)
                    && LanguagePrimitives.GenericEqualityER(_timeout, obj._timeout);
            }

            public override bool Equals(object obj)
            {
                // The pattern match rejects null and other types before the typed overload runs.
                return obj is QualityEvalConfig other && Equals(other);
            }
        }

        /// <summary>Score for a single quality dimension</summary>
        [Serializable]
        public sealed class QualityScore : IEquatable<QualityScore>, IStructuralEquatable, IComparable<QualityScore>, IComparable, IStructuralComparable
        {
            public QualityDimension Dimension { get; }

            public FSharpValueOption<double> Score { get; }

            public FSharpValueOption<string> Reason { get; }

            public TimeSpan EvaluationDuration { get; }

            /// <summary>The dimension's name, as metric name.</summary>
            internal string dimensionName => Eval.qualityDimensionToString(Dimension);

            /// <summary>The score as a number; NaN when no score was produced.</summary>
            internal double scoreOrNaN => Score.IsSome ? Score.Item : double.NaN;

            /// <summary>
            /// Tells the trimmer to keep the public constructors, fields and properties, so code
            /// that reaches this type by reflection, such as the %A formatter, still finds them.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties, typeof(QualityScore))]
            public QualityScore(QualityDimension dimension, FSharpValueOption<double> score, FSharpValueOption<string> reason, TimeSpan evaluationDuration)
            {
                Dimension = dimension;
                Score = score;
                Reason = reason;
                EvaluationDuration = evaluationDuration;
            }

            /// <summary>
            /// "%+A" prints the record structurally and names every field, so the text follows the
            /// property values rather than the type's identity.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<QualityScore, string>>(
                    new PrintfFormat<FSharpFunc<QualityScore, string>, Unit, string, string, QualityScore>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Fields are compared in the order Dimension, Score, Reason, EvaluationDuration. A
            /// later field only matters when all earlier ones tie, so two scores for the same
            /// dimension are ordered by Score first.
            /// </summary>
            private int CompareFields(QualityScore obj, IComparer comp)
            {
                // A null argument sorts below this instance.
                if (obj is null)
                {
                    return 1;
                }

                int result = LanguagePrimitives.GenericComparisonWithComparer(comp, Dimension, obj.Dimension);
                if (result != 0)
                {
                    return result;
                }

                result = LanguagePrimitives.GenericComparisonWithComparer(comp, Score, obj.Score);
                if (result != 0)
                {
                    return result;
                }

                result = LanguagePrimitives.GenericComparisonWithComparer(comp, Reason, obj.Reason);
                if (result != 0)
                {
                    return result;
                }

                return LanguagePrimitives.GenericComparisonWithComparer(comp, EvaluationDuration, obj.EvaluationDuration);
            }

            public int CompareTo(QualityScore obj)
            {
                // GenericComparer is the default structural comparer used when no comparer is
                // supplied.
                return CompareFields(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for any other type. A null argument passes
                // the cast and ends up in the null branch of CompareFields, returning 1.
                return CompareTo((QualityScore)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The caller's comparer is passed to every field comparison, so it can change how
                // Score and Reason are ordered.
                return CompareFields((QualityScore)obj, comp);
            }

            /// <summary>
            /// Folds the fields in reverse declaration order. Each step adds a constant, the field
            /// hash and a shifted copy of the running hash, so reordering fields gives a different
            /// result. On the first step hash is 0 and the shift term is 0, so the result is the
            /// constant plus the EvaluationDuration hash. Overflow wraps silently in C#'s default
            /// unchecked context.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, EvaluationDuration) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, Reason) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, Score) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, Dimension) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                // Uses the same generic equality comparer as Equals, so objects that are equal
                // under Equals also hash alike.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The comparer-driven overload lets a caller pick the NaN semantics. For example, a
            /// comparer that treats NaN as unequal makes two ValueSome NaN scores compare unequal
            /// here.
            /// </summary>
            public bool Equals(QualityScore obj, IEqualityComparer comp)
            {
                if (obj is null)
                {
                    return false;
                }

                return LanguagePrimitives.GenericEqualityWithComparer(comp, Dimension, obj.Dimension)
                    && LanguagePrimitives.GenericEqualityWithComparer(comp, Score, obj.Score)
                    && LanguagePrimitives.GenericEqualityWithComparer(comp, Reason, obj.Reason)
                    && LanguagePrimitives.GenericEqualityWithComparer(comp, EvaluationDuration, obj.EvaluationDuration);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is QualityScore other && Equals(other, comp);
            }

            public bool Equals(QualityScore obj)
            {
                if (obj is null)
                {
                    return false;
                }

                // ER (equivalence-relation) equality treats NaN as equal to itself, so two scores
                // holding ValueSome NaN are equal and can be found in hash-based collections.
                return LanguagePrimitives.GenericEqualityER(Dimension, obj.Dimension)
                    && LanguagePrimitives.GenericEqualityER(Score, obj.Score)
                    && LanguagePrimitives.GenericEqualityER(Reason, obj.Reason)
                    && LanguagePrimitives.GenericEqualityER(EvaluationDuration, obj.EvaluationDuration);
            }

            public override bool Equals(object obj)
            {
                return obj is QualityScore other && Equals(other);
            }
        }

        /// <summary>Result of a quality evaluation</summary>
        [Serializable]
        public sealed class QualityEvalResult : IEquatable<QualityEvalResult>, IStructuralEquatable, IComparable<QualityEvalResult>, IComparable, IStructuralComparable
        {
            public FSharpList<QualityScore> Scores { get; }

            public FSharpValueOption<double> OverallScore { get; }

            public DateTimeOffset Timestamp { get; }

            public string ModelId { get; }

            public TimeSpan TotalDuration { get; }

            /// <summary>
            /// Internal aliases expose the same values as Scores and OverallScore without copying.
            /// </summary>
            internal FSharpList<QualityScore> scoreList => Scores;

            internal FSharpValueOption<double> overallScoreOption => OverallScore;

            /// <summary>
            /// Preserves public members against trimming, for the same reflective formatting as
            /// QualityScore.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties, typeof(QualityEvalResult))]
            public QualityEvalResult(FSharpList<QualityScore> scores, FSharpValueOption<double> overallScore, DateTimeOffset timestamp, string modelId, TimeSpan totalDuration)
            {
                Scores = scores;
                OverallScore = overallScore;
                Timestamp = timestamp;
                ModelId = modelId;
                TotalDuration = totalDuration;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<QualityEvalResult, string>>(
                    new PrintfFormat<FSharpFunc<QualityEvalResult, string>, Unit, string, string, QualityEvalResult>("%+A")).Invoke(this);
            }

            public int CompareTo(QualityEvalResult obj)
            {
                if (obj is null)
                {
                    return 1;
                }

                // The null third argument is forwarded unchanged to the shared comparison helper.
                return Types.CompareQualityEvalResult(this, obj, null);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((QualityEvalResult)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // A non-matching type throws at the cast. A null argument survives it and is
                // caught by the check below.
                var other = (QualityEvalResult)obj;
                if (other is null)
                {
                    return 1;
                }

                return Types.CompareQualityEvalResultWithComparer(comp, this, other, null);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // Same fold as QualityScore, in reverse declaration order: TotalDuration first,
                // Scores last.
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, TotalDuration) + ((hash << 6) + (hash >> 2)));
                // ModelId is hashed with string.GetHashCode rather than the supplied comparer, and
                // a null id contributes 0. String hashes in .NET are randomized per process, so
                // stored hash values are not stable across runs.
                int modelIdHash = ModelId == null ? 0 : ModelId.GetHashCode();
                hash = -1640531527 + (modelIdHash + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, Timestamp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, OverallScore) + ((hash << 6) + (hash >> 2)));
                // Scores is dereferenced directly, so hashing needs a non-null list. The list
                // hashes its elements through comp, which reaches each QualityScore's own
                // GetHashCode(comp).
                hash = -1640531527 + (Scores.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(QualityEvalResult obj, IEqualityComparer comp)
            {
                if (obj is null)
                {
                    return false;
                }

                // ModelId uses ordinal, case-sensitive string.Equals, which treats two null ids as
                // equal. The other fields honour the supplied comparer.
                return Scores.Equals(obj.Scores, comp)
                    && LanguagePrimitives.GenericEqualityWithComparer(comp, OverallScore, obj.OverallScore)
                    && LanguagePrimitives.GenericEqualityWithComparer(comp, Timestamp, obj.Timestamp)
                    && string.Equals(ModelId, obj.ModelId)
                    && LanguagePrimitives.GenericEqualityWithComparer(comp, TotalDuration, obj.TotalDuration);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is QualityEvalResult other && Equals(other, comp);
            }

            public bool Equals(QualityEvalResult obj)
            {
                if (obj is null)
                {
                    return false;
                }

                // ER equality here matches the ER-based hash from GetHashCode(), which keeps
                // results with NaN overall scores usable as dictionary keys.
                return LanguagePrimitives.GenericEqualityER(Scores, obj.Scores)
                    && LanguagePrimitives.GenericEqualityER(OverallScore, obj.OverallScore)
                    && LanguagePrimitives.GenericEqualityER(Timestamp, obj.Timestamp)
                    && string.Equals(ModelId, obj.ModelId)
                    && LanguagePrimitives.GenericEqualityER(TotalDuration, obj.TotalDuration);
            }

            public override bool Equals(object obj)
            {
                return obj is QualityEvalResult other && Equals(other);
            }
        }

        // ── NLP Evaluation Types ─────────────────────────────────────────────

        /// <summary>Result of NLP evaluation</summary>
        [Serializable]
        public sealed partial class NlpEvalResult : IEquatable<NlpEvalResult>, IStructuralEquatable, IComparable<NlpEvalResult>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The three metric scores are plain doubles, not options, so a missing metric has to
            /// be encoded as a value such as NaN.
            /// </summary>
            public double BleuScore { get; }

            public double GleuScore { get; }

            public double TokenF1Score { get; }

            public string Reference { get; }

            public string Candidate { get; }

            /// <summary>
            /// Keeps public members for reflective access and for the %A formatter in ToString.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties, typeof(NlpEvalResult))]
            public NlpEvalResult(double bleuScore, double gleuScore, double tokenF1Score, string reference, string candidate)
            {
                BleuScore = bleuScore;
                GleuScore = gleuScore;
                TokenF1Score = tokenF1Score;
                Reference = reference;
                Candidate = candidate;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<NlpEvalResult, string>>(
                    new PrintfFormat<FSharpFunc<NlpEvalResult, string>, Unit, string, string, NlpEvalResult>("%+A")).Invoke(this);
            }

            /// <summary>
            /// The fast path settles every case where both values are ordered. For example, 0.4
            /// against 0.7 returns -1 and 0.7 against 0.7 returns 0. All three tests fail only when
            /// at least one value is NaN, and then the comparer decides where NaN sorts.
            /// </summary>
            private static int CompareScores(double x, double y, IComparer comp)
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

                return LanguagePrimitives.GenericComparisonWithComparer(comp, x, y);
            }

            public int CompareTo(NlpEvalResult obj)
            {
                if (obj is null)
                {
                    return 1;
                }

                // BLEU is the primary sort key. Only a tie moves on to the remaining fields.
                int result = CompareScores(BleuScore, obj.BleuScore, LanguagePrimitives.GenericComparer);
                if (result != 0)
                {
                    return result;
                }

                // Every field after BleuScore is compared by the shared helper, with a null third
                // argument.
                return Types.CompareNlpEvalResultRest(this, obj, null);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((NlpEvalResult)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The cast throws for another type. A null survives it and returns 1 below, like
                // the typed overload.
                var other = (NlpEvalResult)obj;
                if (other is null)
                {
                    return 1;
                }

                // The caller's comparer is applied both to the NaN case of the BLEU comparison and
                // to the rest of the fields.
                int result = CompareScores(BleuScore, other.BleuScore, comp);
                if (result != 0)
                {
                    return result;
                }

                return Types.CompareNlpEvalResultRestWithComparer(comp, this, other, null);
            }
        }
    }
}
