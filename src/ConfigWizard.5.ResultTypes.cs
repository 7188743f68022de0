/*
 * Defines two immutable result records for the configuration wizard. WizardResult bundles the
 * chosen model and training configs with a recommended tokenizer vocabulary size, explanations,
 * validation results and three estimates; GpuDetectionResult describes one detected GPU. Each
 * constructor fills read-only properties once. Both types give themselves value semantics field by
 * field: ordering compares fields in declaration order until one differs, hashing folds the same
 * fields in reverse order through CombineHash, and equality requires every field to match. Nested
 * values go through F# generic comparison, hashing and equality helpers, and the plain CompareTo
 * and GetHashCode supply F#'s default comparers to them.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class ConfigWizard
    {
        /// <summary>
        /// Holds the full output of one wizard run. No property can change after construction, so a
        /// hash code or sort position taken once stays valid for the object's lifetime.
        /// </summary>
        [Serializable]
        public sealed class WizardResult : IEquatable<WizardResult>, IStructuralEquatable, IComparable<WizardResult>, IComparable, IStructuralComparable
        {
            public Types.ModelConfig ModelConfig { get; }
            public Types.TrainingConfig TrainingConfig { get; }
            public int RecommendedTokenizerVocabSize { get; }
            public FSharpList<ConfigExplanation> Explanations { get; }
            public FSharpList<Validation.ValidationResult> ValidationResults { get; }
            /// <summary>
            /// Held as long, so parameter counts above int's 2,147,483,647 still fit; the step and
            /// VRAM estimates are kept as int.
            /// </summary>
            public long EstimatedParams { get; }
            public int EstimatedTrainingSteps { get; }
            public int EstimatedVramUsageMB { get; }

            // The names formatResult reads.
            public Types.TrainingConfig TrainConfig => TrainingConfig;
            public int TotalSteps => EstimatedTrainingSteps;
            public int RecommendedVocabSize => RecommendedTokenizerVocabSize;
            public int EstimatedVramMb => EstimatedVramUsageMB;
            public FSharpList<Validation.ValidationResult> Warnings => ValidationResults;

            /// <summary>
            /// Tells the trimmer to keep all public and non-public fields and properties of this
            /// type, which the %+A printer in ToString reaches through reflection.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(WizardResult))]
            public WizardResult(Types.ModelConfig modelConfig, Types.TrainingConfig trainingConfig, int recommendedTokenizerVocabSize, FSharpList<ConfigExplanation> explanations, FSharpList<Validation.ValidationResult> validationResults, long estimatedParams, int estimatedTrainingSteps, int estimatedVramUsageMB)
            {
                // Arguments are stored as given, with no checks and no copies of the config
                // objects or lists.
                ModelConfig = modelConfig;
                TrainingConfig = trainingConfig;
                RecommendedTokenizerVocabSize = recommendedTokenizerVocabSize;
                Explanations = explanations;
                ValidationResults = validationResults;
                EstimatedParams = estimatedParams;
                EstimatedTrainingSteps = estimatedTrainingSteps;
                EstimatedVramUsageMB = estimatedVramUsageMB;
            }

            public override string ToString()
            {
                // Builds the text with F# structured %+A formatting rather than listing fields by
                // hand, so new properties appear in the output without changes here.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WizardResult, string>>(
                    new PrintfFormat<FSharpFunc<WizardResult, string>, Unit, string, string, WizardResult>("%+A")).Invoke(this);
            }

            public int CompareTo(WizardResult obj)
            {
                // A null argument sorts before any instance, so in ascending order nulls come
                // first.
                if (obj == null) return 1;
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                // The direct cast throws InvalidCastException for a non-WizardResult argument,
                // while a null passes the cast and then yields 1.
                return CompareTo((WizardResult)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                var other = (WizardResult)obj;
                if (other == null) return 1;

                // Fields decide the order in declaration order, and the first nonzero result wins.
                // For example, if two results have equal configs and vocab sizes of 32000 and
                // 50000, the result is negative whatever their explanations or estimates hold.
                int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ModelConfig, other.ModelConfig);
                if (c != 0) return c;
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, TrainingConfig, other.TrainingConfig);
                if (c != 0) return c;
                c = RecommendedTokenizerVocabSize.CompareTo(other.RecommendedTokenizerVocabSize);
                if (c != 0) return c;
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, Explanations, other.Explanations);
                if (c != 0) return c;
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ValidationResults, other.ValidationResults);
                if (c != 0) return c;
                c = EstimatedParams.CompareTo(other.EstimatedParams);
                if (c != 0) return c;
                c = EstimatedTrainingSteps.CompareTo(other.EstimatedTrainingSteps);
                if (c != 0) return c;
                return EstimatedVramUsageMB.CompareTo(other.EstimatedVramUsageMB);
            }

            private static int CombineHash(int acc, int hash)
            {
                // Mixes one field hash into the accumulator by adding a fixed constant, the field
                // hash, the accumulator shifted left by 6 and the accumulator shifted right by 2.
                // On the first call acc is 0, so a VRAM estimate of 8000 gives -1640531527 + 8000
                // = -1640523527.
                return -1640531527 + (hash + ((acc << 6) + (acc >> 2)));
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // Starting from 0, fields are folded in the reverse of their comparison order.
                // Every field that Equals checks feeds the hash, so equal objects hash equally.
                int hash = 0;
                hash = CombineHash(hash, EstimatedVramUsageMB);
                hash = CombineHash(hash, EstimatedTrainingSteps);
                hash = CombineHash(hash, EstimatedParams.GetHashCode());
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ValidationResults));
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Explanations));
                hash = CombineHash(hash, RecommendedTokenizerVocabSize);
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, TrainingConfig));
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ModelConfig));
                return hash;
            }

            public override int GetHashCode()
            {
                // Uses the same F# default equality comparer that the structural overloads accept,
                // so this hash agrees with Equals(object).
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(WizardResult obj, IEqualityComparer comp)
            {
                if (obj == null) return false;
                // The && chain stops at the first mismatching field. Nested configs and lists are
                // compared through the given comparer; the three numbers and the vocab size are
                // compared directly.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ModelConfig, obj.ModelConfig)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, TrainingConfig, obj.TrainingConfig)
                    && RecommendedTokenizerVocabSize == obj.RecommendedTokenizerVocabSize
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Explanations, obj.Explanations)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ValidationResults, obj.ValidationResults)
                    && EstimatedParams == obj.EstimatedParams
                    && EstimatedTrainingSteps == obj.EstimatedTrainingSteps
                    && EstimatedVramUsageMB == obj.EstimatedVramUsageMB;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // The as cast turns an object of another type, or null, into false instead of
                // throwing, unlike CompareTo(object).
                var other = obj as WizardResult;
                if (other != null)
                    return Equals(other, comp);
                return false;
            }

            public bool Equals(WizardResult obj)
            {
                if (obj == null) return false;
                // The two configs are compared with their own Equals, and both lists go through F#
                // generic equality, element by element.
                return ModelConfig.Equals(obj.ModelConfig)
                    && TrainingConfig.Equals(obj.TrainingConfig)
                    && RecommendedTokenizerVocabSize == obj.RecommendedTokenizerVocabSize
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Explanations, obj.Explanations)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ValidationResults, obj.ValidationResults)
                    && EstimatedParams == obj.EstimatedParams
                    && EstimatedTrainingSteps == obj.EstimatedTrainingSteps
                    && EstimatedVramUsageMB == obj.EstimatedVramUsageMB;
            }

            public override bool Equals(object obj)
            {
                var other = obj as WizardResult;
                if (other != null)
                    return Equals(other);
                return false;
            }
        }

        /// <summary>
        /// Describes one detected GPU by name, memory, an optional compute capability pair and the
        /// detection method string. It follows the same ordering, hashing and equality pattern as
        /// WizardResult.
        /// </summary>
        [Serializable]
        public sealed class GpuDetectionResult : IEquatable<GpuDetectionResult>, IStructuralEquatable, IComparable<GpuDetectionResult>, IComparable, IStructuralComparable
        {
            public string Name { get; }
            public int VramMB { get; }
            public FSharpOption<Tuple<int, int>> ComputeCapability { get; }
            public string DetectionMethod { get; }

            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(GpuDetectionResult))]
            public GpuDetectionResult(string name, int vramMB, FSharpOption<Tuple<int, int>> computeCapability, string detectionMethod)
            {
                Name = name;
                VramMB = vramMB;
                ComputeCapability = computeCapability;
                DetectionMethod = detectionMethod;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GpuDetectionResult, string>>(
                    new PrintfFormat<FSharpFunc<GpuDetectionResult, string>, Unit, string, string, GpuDetectionResult>("%+A")).Invoke(this);
            }

            public int CompareTo(GpuDetectionResult obj)
            {
                if (obj == null) return 1;
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((GpuDetectionResult)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                var other = (GpuDetectionResult)obj;
                if (other == null) return 1;

                // CompareOrdinal compares by character code, so case and culture don't matter. A
                // null name sorts before any non-null name, and two null names count as equal.
                int c = string.CompareOrdinal(Name, other.Name);
                if (c != 0) return c;
                // Produces exactly -1, 0 or 1 from two comparisons instead of subtracting the
                // values, which could overflow for far-apart ints. For example, 8192 against 24576
                // gives 0 - 1 = -1.
                c = (VramMB > other.VramMB ? 1 : 0) - (VramMB < other.VramMB ? 1 : 0);
                if (c != 0) return c;
                // The optional capability pair is ordered through the given comparer, which
                // handles both the absent case and element-wise tuple comparison.
                c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ComputeCapability, other.ComputeCapability);
                if (c != 0) return c;
                return string.CompareOrdinal(DetectionMethod, other.DetectionMethod);
            }

            private static int CombineHash(int acc, int hash)
            {
                return -1640531527 + (hash + ((acc << 6) + (acc >> 2)));
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // A null string contributes 0. String hash codes on .NET Core vary between process
                // runs, so this value should not be stored or sent elsewhere.
                hash = CombineHash(hash, DetectionMethod == null ? 0 : DetectionMethod.GetHashCode());
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ComputeCapability));
                hash = CombineHash(hash, VramMB);
                hash = CombineHash(hash, Name == null ? 0 : Name.GetHashCode());
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(GpuDetectionResult obj, IEqualityComparer comp)
            {
                if (obj == null) return false;
                // string.Equals is ordinal and accepts nulls, so two null names or methods count
                // as equal. Only the optional capability goes through the comparer.
                return string.Equals(Name, obj.Name)
                    && VramMB == obj.VramMB
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ComputeCapability, obj.ComputeCapability)
                    && string.Equals(DetectionMethod, obj.DetectionMethod);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                var other = obj as GpuDetectionResult;
                if (other != null)
                    return Equals(other, comp);
                return false;
            }

            public bool Equals(GpuDetectionResult obj)
            {
                if (obj == null) return false;
                // Matches the comparer overload except that the capability pair uses F# default
                // equality, which is the same helper family that GetHashCode relies on.
                return string.Equals(Name, obj.Name)
                    && VramMB == obj.VramMB
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(ComputeCapability, obj.ComputeCapability)
                    && string.Equals(DetectionMethod, obj.DetectionMethod);
            }

            public override bool Equals(object obj)
            {
                var other = obj as GpuDetectionResult;
                if (other != null)
                    return Equals(other);
                return false;
            }
        }
    }
}
