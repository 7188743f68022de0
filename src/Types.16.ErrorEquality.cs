/*
 * Decides value equality for CyvivexError cases: two errors are equal when they carry the same tag
 * and every field that case stores matches. Equals(CyvivexError, IEqualityComparer) serves
 * IStructuralEquatable and hands the caller's comparer down to nested values. Equals(CyvivexError)
 * serves IEquatable and uses default equality for those nested values. The two object overloads
 * only test the runtime type and forward to these typed methods. Each case class below sets its
 * readonly backing fields once in an internal constructor that also passes the case's tag number
 * to the base, and that number is what both switches branch on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Cyvivex;

/// <summary>Shared types across all Project Cyvivex components.</summary>
public static partial class Types
{
    /// <summary>System-wide error type for Project Cyvivex.</summary>
    public partial class CyvivexError : global::System.IEquatable<CyvivexError>, global::System.Collections.IStructuralEquatable, global::System.IComparable<CyvivexError>, IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Structural equality path. It checks for null, then the tag, then the fields of the
        /// matching case in declaration order, and stops at the first field that differs. The
        /// comparer is used only where a case holds a value other than a string or a long: the
        /// FineTuningStage values in case 10 and the shape values in case 14. Strings are compared
        /// with string.Equals and longs with ==, so the comparer has no effect on the other cases.
        /// </summary>
        public bool Equals(CyvivexError obj, IEqualityComparer comp)
        {
            // A null argument is unequal to this instance. The is-null pattern tests the reference
            // directly and does not call any overloaded == operator.
            if (obj is null)
            {
                return false;
            }

            // Errors of different cases are never equal, whatever their fields hold. For example,
            // an InsufficientVRAM compared with an InvalidConfig goes straight to the false at the
            // end without reading any field.
            if (_tag == obj._tag)
            {
                // After the tags match, each branch casts both this and obj to one case class
                // without a type check. This relies on each tag number belonging to exactly one
                // case class. A case class whose constructor passed another class's tag to the
                // base would make these casts throw InvalidCastException.
                switch (Tag)
                {
                    // Tags with no case of their own, such as 0, 2, 7, 8 or 9, leave the switch
                    // here and reach the return true below. Two errors with one of those tags are
                    // therefore equal on the tag alone.
                    default:
                        break;
                    // This case holds a single path string. string.Equals is ordinal and
                    // case-sensitive, so "a.txt" and "A.txt" differ. Two null paths are equal, and
                    // a null path against a non-null one is unequal.
                    case 1:
                        {
                            CorpusFileMissing corpusFileMissing = (CorpusFileMissing)this;
                            CorpusFileMissing corpusFileMissing2 = (CorpusFileMissing)obj;
                            return string.Equals(corpusFileMissing._path, corpusFileMissing2._path);
                        }
                    // Same rule as case 1: the two stored path strings must be ordinally equal.
                    case 3:
                        {
                            CheckpointNotFound checkpointNotFound = (CheckpointNotFound)this;
                            CheckpointNotFound checkpointNotFound2 = (CheckpointNotFound)obj;
                            return string.Equals(checkpointNotFound._path, checkpointNotFound2._path);
                        }
                    // Only the reason text decides equality, so two incompatibility errors with
                    // identical wording count as the same error.
                    case 4:
                        {
                            CheckpointIncompatible checkpointIncompatible = (CheckpointIncompatible)this;
                            CheckpointIncompatible checkpointIncompatible2 = (CheckpointIncompatible)obj;
                            return string.Equals(checkpointIncompatible._reason, checkpointIncompatible2._reason);
                        }
                    // Both longs must match, and required is tested first. For (8, 4) against (8,
                    // 6), the required values agree at 8 and the result comes from 4 == 6, which
                    // is false. For (8, 4) against (16, 4), the method returns false before
                    // available is read.
                    case 5:
                        {
                            InsufficientVRAM insufficientVRAM = (InsufficientVRAM)this;
                            InsufficientVRAM insufficientVRAM2 = (InsufficientVRAM)obj;
                            if (insufficientVRAM._required == insufficientVRAM2._required)
                            {
                                return insufficientVRAM._available == insufficientVRAM2._available;
                            }

                            return false;
                        }
                    // Field name first, then reason. ("lr", "negative") against ("lr", "negative")
                    // is true. ("lr", "negative") against ("lr", "too large") passes the field
                    // check and fails on reason.
                    case 6:
                        {
                            InvalidConfig invalidConfig = (InvalidConfig)this;
                            InvalidConfig invalidConfig2 = (InvalidConfig)obj;
                            if (string.Equals(invalidConfig._field, invalidConfig2._field))
                            {
                                return string.Equals(invalidConfig._reason, invalidConfig2._reason);
                            }

                            return false;
                        }
                    // The two stage values are compared through FineTuningStage's own Equals
                    // overload that takes the comparer, so the comparer given to this method
                    // reaches them. Expected is compared before actual.
                    case 10:
                        {
                            FineTuningStageInvalid fineTuningStageInvalid = (FineTuningStageInvalid)this;
                            FineTuningStageInvalid fineTuningStageInvalid2 = (FineTuningStageInvalid)obj;
                            // The locals expected and other first hold the two expected stages and
                            // are then reused for the two actual stages.
                            FineTuningStage expected = fineTuningStageInvalid._expected;
                            FineTuningStage other = fineTuningStageInvalid2._expected;
                            if (expected.Equals(other, comp))
                            {
                                // Reached only when the expected stages matched. The comparison of
                                // the actual stages alone now decides the result.
                                expected = fineTuningStageInvalid._actual;
                                other = fineTuningStageInvalid2._actual;
                                return expected.Equals(other, comp);
                            }

                            return false;
                        }
                    // Target string first, then reason; both use ordinal string comparison.
                    case 11:
                        {
                            LoraTargetMismatch loraTargetMismatch = (LoraTargetMismatch)this;
                            LoraTargetMismatch loraTargetMismatch2 = (LoraTargetMismatch)obj;
                            if (string.Equals(loraTargetMismatch._target, loraTargetMismatch2._target))
                            {
                                return string.Equals(loraTargetMismatch._reason, loraTargetMismatch2._reason);
                            }

                            return false;
                        }
                    // There are three checks in order: donor name by ordinal string comparison,
                    // then expected and then actual with the == operator of their declared type. A
                    // different donor name returns false before either of the other two values is
                    // read.
                    case 12:
                        {
                            DonorDimensionMismatch donorDimensionMismatch = (DonorDimensionMismatch)this;
                            DonorDimensionMismatch donorDimensionMismatch2 = (DonorDimensionMismatch)obj;
                            if (string.Equals(donorDimensionMismatch._donor, donorDimensionMismatch2._donor))
                            {
                                if (donorDimensionMismatch._expected == donorDimensionMismatch2._expected)
                                {
                                    return donorDimensionMismatch._actual == donorDimensionMismatch2._actual;
                                }

                                return false;
                            }

                            return false;
                        }
                    // Donor name first, then key. Two errors for the same donor but different keys
                    // are unequal.
                    case 13:
                        {
                            DonorKeyNotFound donorKeyNotFound = (DonorKeyNotFound)this;
                            DonorKeyNotFound donorKeyNotFound2 = (DonorKeyNotFound)obj;
                            if (string.Equals(donorKeyNotFound._donor, donorKeyNotFound2._donor))
                            {
                                return string.Equals(donorKeyNotFound._key, donorKeyNotFound2._key);
                            }

                            return false;
                        }
                    // Parameter name first, then expected shape, then actual shape. Each later
                    // check runs only if the earlier ones matched.
                    case 14:
                        {
                            DonorShapeMismatch donorShapeMismatch = (DonorShapeMismatch)this;
                            DonorShapeMismatch donorShapeMismatch2 = (DonorShapeMismatch)obj;
                            if (string.Equals(donorShapeMismatch._parameterName, donorShapeMismatch2._parameterName))
                            {
                                // The shapes go through FSharp.Core's
                                // GenericEqualityWithComparerIntrinsic with the caller's comparer.
                                // For arrays, this compares contents element by element rather
                                // than references, so two separately built shapes with equal
                                // elements match.
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, donorShapeMismatch._expectedShape, donorShapeMismatch2._expectedShape))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, donorShapeMismatch._actualShape, donorShapeMismatch2._actualShape);
                                }

                                return false;
                            }

                            return false;
                        }
                    // Path first, then reason, both by ordinal string comparison.
                    case 15:
                        {
                            DonorLoadFailed donorLoadFailed = (DonorLoadFailed)this;
                            DonorLoadFailed donorLoadFailed2 = (DonorLoadFailed)obj;
                            if (string.Equals(donorLoadFailed._path, donorLoadFailed2._path))
                            {
                                return string.Equals(donorLoadFailed._reason, donorLoadFailed2._reason);
                            }

                            return false;
                        }
                    // Language first, then reason. Identical reasons for different languages still
                    // make the errors unequal.
                    case 16:
                        {
                            FastTextLoadFailed fastTextLoadFailed = (FastTextLoadFailed)this;
                            FastTextLoadFailed fastTextLoadFailed2 = (FastTextLoadFailed)obj;
                            if (string.Equals(fastTextLoadFailed._language, fastTextLoadFailed2._language))
                            {
                                return string.Equals(fastTextLoadFailed._reason, fastTextLoadFailed2._reason);
                            }

                            return false;
                        }
                    // A single reason string decides equality.
                    case 17:
                        {
                            WechselAlignmentFailed wechselAlignmentFailed = (WechselAlignmentFailed)this;
                            WechselAlignmentFailed wechselAlignmentFailed2 = (WechselAlignmentFailed)obj;
                            return string.Equals(wechselAlignmentFailed._reason, wechselAlignmentFailed2._reason);
                        }
                    // A single path string decides equality, as in cases 1 and 3.
                    case 18:
                        {
                            FisherMatrixNotFound fisherMatrixNotFound = (FisherMatrixNotFound)this;
                            FisherMatrixNotFound fisherMatrixNotFound2 = (FisherMatrixNotFound)obj;
                            return string.Equals(fisherMatrixNotFound._path, fisherMatrixNotFound2._path);
                        }
                    // Cases 19 through 22, 24 and 26 each hold one reason string. Each is equal
                    // exactly when those strings are ordinally equal, and a null reason matches
                    // only another null reason.
                    case 19:
                        {
                            FisherComputationFailed fisherComputationFailed = (FisherComputationFailed)this;
                            FisherComputationFailed fisherComputationFailed2 = (FisherComputationFailed)obj;
                            return string.Equals(fisherComputationFailed._reason, fisherComputationFailed2._reason);
                        }
                    case 20:
                        {
                            MergeValidationFailed mergeValidationFailed = (MergeValidationFailed)this;
                            MergeValidationFailed mergeValidationFailed2 = (MergeValidationFailed)obj;
                            return string.Equals(mergeValidationFailed._reason, mergeValidationFailed2._reason);
                        }
                    case 21:
                        {
                            MergeIncompatible mergeIncompatible = (MergeIncompatible)this;
                            MergeIncompatible mergeIncompatible2 = (MergeIncompatible)obj;
                            return string.Equals(mergeIncompatible._reason, mergeIncompatible2._reason);
                        }
                    case 22:
                        {
                            MergeFailed mergeFailed = (MergeFailed)this;
                            MergeFailed mergeFailed2 = (MergeFailed)obj;
                            return string.Equals(mergeFailed._reason, mergeFailed2._reason);
                        }
                    // Equality rests only on the domain string.
                    case 23:
                        {
                            DataSourceEmpty dataSourceEmpty = (DataSourceEmpty)this;
                            DataSourceEmpty dataSourceEmpty2 = (DataSourceEmpty)obj;
                            return string.Equals(dataSourceEmpty._domain, dataSourceEmpty2._domain);
                        }
                    case 24:
                        {
                            MixtureWeightsInvalid mixtureWeightsInvalid = (MixtureWeightsInvalid)this;
                            MixtureWeightsInvalid mixtureWeightsInvalid2 = (MixtureWeightsInvalid)obj;
                            return string.Equals(mixtureWeightsInvalid._reason, mixtureWeightsInvalid2._reason);
                        }
                    // Path first, then reason. A different path returns false before the reason is
                    // read.
                    case 25:
                        {
                            MmapLoadFailed mmapLoadFailed = (MmapLoadFailed)this;
                            MmapLoadFailed mmapLoadFailed2 = (MmapLoadFailed)obj;
                            if (string.Equals(mmapLoadFailed._path, mmapLoadFailed2._path))
                            {
                                return string.Equals(mmapLoadFailed._reason, mmapLoadFailed2._reason);
                            }

                            return false;
                        }
                    case 26:
                        {
                            DistillationFailed distillationFailed = (DistillationFailed)this;
                            DistillationFailed distillationFailed2 = (DistillationFailed)obj;
                            return string.Equals(distillationFailed._reason, distillationFailed2._reason);
                        }
                    // Path first, then reason, the same two-step rule as case 25.
                    case 27:
                        {
                            CorpusCompressionFailed corpusCompressionFailed = (CorpusCompressionFailed)this;
                            CorpusCompressionFailed corpusCompressionFailed2 = (CorpusCompressionFailed)obj;
                            if (string.Equals(corpusCompressionFailed._path, corpusCompressionFailed2._path))
                            {
                                return string.Equals(corpusCompressionFailed._reason, corpusCompressionFailed2._reason);
                            }

                            return false;
                        }
                    // Category first, then description. ("x", "y") against ("x", "z") passes the
                    // category check and fails on description.
                    case 28:
                        {
                            GuardrailViolation guardrailViolation = (GuardrailViolation)this;
                            GuardrailViolation guardrailViolation2 = (GuardrailViolation)obj;
                            if (string.Equals(guardrailViolation._category, guardrailViolation2._category))
                            {
                                return string.Equals(guardrailViolation._description, guardrailViolation2._description);
                            }

                            return false;
                        }
                }

                // Reached only by tags that fall to the default branch, because every listed case
                // returns from inside its own block.
                return true;
            }

            // Result when the two tags differ.
            return false;
        }

        /// <summary>
        /// Non-generic IStructuralEquatable entry point. Anything that is not a CyvivexError,
        /// including null, is unequal. Otherwise the typed comparer overload does all the work. The
        /// pattern test also means an object of another class never reaches the casts inside the
        /// switch.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is CyvivexError obj2)
            {
                return Equals(obj2, comp);
            }

            return false;
        }

        /// <summary>
        /// Sealed, so no case class can replace it, and all cases share one definition of equality.
        /// It takes no comparer and forwards to Equals(CyvivexError). Null and objects of other
        /// types give false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is CyvivexError obj2)
            {
                return Equals(obj2);
            }

            return false;
        }

        /// <summary>
        /// IEquatable path, reached directly or through Equals(object). It makes the same
        /// case-by-case field checks in the same order as the comparer overload above, but has no
        /// comparer to pass on. Any change to the fields a case compares must be made in both
        /// methods, or the two kinds of equality will disagree for that case.
        /// </summary>
        public bool Equals(CyvivexError obj)
        {
            if (obj is null)
            {
                return false;
            }

            // Different tags are unequal before any field is read.
            if (_tag == obj._tag)
            {
                switch (Tag)
                {
                    // Tags without their own case, such as 0, 2, 7, 8 or 9, reach the return true
                    // below and compare equal on the tag alone.
                    default:
                        break;
                    // Ordinal path comparison. Null matches only null.
                    case 1:
                        {
                            CorpusFileMissing corpusFileMissing = (CorpusFileMissing)this;
                            CorpusFileMissing corpusFileMissing2 = (CorpusFileMissing)obj;
                            return string.Equals(corpusFileMissing._path, corpusFileMissing2._path);
                        }
                    case 3:
                        {
                            CheckpointNotFound checkpointNotFound = (CheckpointNotFound)this;
                            CheckpointNotFound checkpointNotFound2 = (CheckpointNotFound)obj;
                            return string.Equals(checkpointNotFound._path, checkpointNotFound2._path);
                        }
                    case 4:
                        {
                            CheckpointIncompatible checkpointIncompatible = (CheckpointIncompatible)this;
                            CheckpointIncompatible checkpointIncompatible2 = (CheckpointIncompatible)obj;
                            return string.Equals(checkpointIncompatible._reason, checkpointIncompatible2._reason);
                        }
                    // Required is checked before available. (8, 4) against (8, 6) is false because
                    // 4 differs from 6.
                    case 5:
                        {
                            InsufficientVRAM insufficientVRAM = (InsufficientVRAM)this;
                            InsufficientVRAM insufficientVRAM2 = (InsufficientVRAM)obj;
                            if (insufficientVRAM._required == insufficientVRAM2._required)
                            {
                                return insufficientVRAM._available == insufficientVRAM2._available;
                            }

                            return false;
                        }
                    case 6:
                        {
                            InvalidConfig invalidConfig = (InvalidConfig)this;
                            InvalidConfig invalidConfig2 = (InvalidConfig)obj;
                            if (string.Equals(invalidConfig._field, invalidConfig2._field))
                            {
                                return string.Equals(invalidConfig._reason, invalidConfig2._reason);
                            }

                            return false;
                        }
                    // This path calls FineTuningStage's Equals without a comparer, so its result
                    // never depends on a caller's comparer. Expected is checked first, then
                    // actual.
                    case 10:
                        {
                            FineTuningStageInvalid fineTuningStageInvalid = (FineTuningStageInvalid)this;
                            FineTuningStageInvalid fineTuningStageInvalid2 = (FineTuningStageInvalid)obj;
                            FineTuningStage expected = fineTuningStageInvalid._expected;
                            if (expected.Equals(fineTuningStageInvalid2._expected))
                            {
                                // The local is reused for the actual stage once the expected
                                // stages match.
                                expected = fineTuningStageInvalid._actual;
                                return expected.Equals(fineTuningStageInvalid2._actual);
                            }

                            return false;
                        }
                    case 11:
                        {
                            LoraTargetMismatch loraTargetMismatch = (LoraTargetMismatch)this;
                            LoraTargetMismatch loraTargetMismatch2 = (LoraTargetMismatch)obj;
                            if (string.Equals(loraTargetMismatch._target, loraTargetMismatch2._target))
                            {
                                return string.Equals(loraTargetMismatch._reason, loraTargetMismatch2._reason);
                            }

                            return false;
                        }
                    case 12:
                        {
                            DonorDimensionMismatch donorDimensionMismatch = (DonorDimensionMismatch)this;
                            DonorDimensionMismatch donorDimensionMismatch2 = (DonorDimensionMismatch)obj;
                            if (string.Equals(donorDimensionMismatch._donor, donorDimensionMismatch2._donor))
                            {
                                if (donorDimensionMismatch._expected == donorDimensionMismatch2._expected)
                                {
                                    return donorDimensionMismatch._actual == donorDimensionMismatch2._actual;
                                }

                                return false;
                            }

                            return false;
                        }
                    case 13:
                        {
                            DonorKeyNotFound donorKeyNotFound = (DonorKeyNotFound)this;
                            DonorKeyNotFound donorKeyNotFound2 = (DonorKeyNotFound)obj;
                            if (string.Equals(donorKeyNotFound._donor, donorKeyNotFound2._donor))
                            {
                                return string.Equals(donorKeyNotFound._key, donorKeyNotFound2._key);
                            }

                            return false;
                        }
                    // Parameter name, then expected shape, then actual shape, stopping at the
                    // first mismatch.
                    case 14:
                        {
                            DonorShapeMismatch donorShapeMismatch = (DonorShapeMismatch)this;
                            DonorShapeMismatch donorShapeMismatch2 = (DonorShapeMismatch)obj;
                            if (string.Equals(donorShapeMismatch._parameterName, donorShapeMismatch2._parameterName))
                            {
                                // GenericEqualityERIntrinsic is FSharp.Core's generic equality in
                                // equivalence-relation mode. In that mode a floating-point NaN
                                // equals itself, which keeps Equals reflexive, and arrays are
                                // compared element by element.
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(donorShapeMismatch._expectedShape, donorShapeMismatch2._expectedShape))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(donorShapeMismatch._actualShape, donorShapeMismatch2._actualShape);
                                }

                                return false;
                            }

                            return false;
                        }
                    case 15:
                        {
                            DonorLoadFailed donorLoadFailed = (DonorLoadFailed)this;
                            DonorLoadFailed donorLoadFailed2 = (DonorLoadFailed)obj;
                            if (string.Equals(donorLoadFailed._path, donorLoadFailed2._path))
                            {
                                return string.Equals(donorLoadFailed._reason, donorLoadFailed2._reason);
                            }

                            return false;
                        }
                    case 16:
                        {
                            FastTextLoadFailed fastTextLoadFailed = (FastTextLoadFailed)this;
                            FastTextLoadFailed fastTextLoadFailed2 = (FastTextLoadFailed)obj;
                            if (string.Equals(fastTextLoadFailed._language, fastTextLoadFailed2._language))
                            {
                                return string.Equals(fastTextLoadFailed._reason, fastTextLoadFailed2._reason);
                            }

                            return false;
                        }
                    case 17:
                        {
                            WechselAlignmentFailed wechselAlignmentFailed = (WechselAlignmentFailed)this;
                            WechselAlignmentFailed wechselAlignmentFailed2 = (WechselAlignmentFailed)obj;
                            return string.Equals(wechselAlignmentFailed._reason, wechselAlignmentFailed2._reason);
                        }
                    case 18:
                        {
                            FisherMatrixNotFound fisherMatrixNotFound = (FisherMatrixNotFound)this;
                            FisherMatrixNotFound fisherMatrixNotFound2 = (FisherMatrixNotFound)obj;
                            return string.Equals(fisherMatrixNotFound._path, fisherMatrixNotFound2._path);
                        }
                    case 19:
                        {
                            FisherComputationFailed fisherComputationFailed = (FisherComputationFailed)this;
                            FisherComputationFailed fisherComputationFailed2 = (FisherComputationFailed)obj;
                            return string.Equals(fisherComputationFailed._reason, fisherComputationFailed2._reason);
                        }
                    case 20:
                        {
                            MergeValidationFailed mergeValidationFailed = (MergeValidationFailed)this;
                            MergeValidationFailed mergeValidationFailed2 = (MergeValidationFailed)obj;
                            return string.Equals(mergeValidationFailed._reason, mergeValidationFailed2._reason);
                        }
                    case 21:
                        {
                            MergeIncompatible mergeIncompatible = (MergeIncompatible)this;
                            MergeIncompatible mergeIncompatible2 = (MergeIncompatible)obj;
                            return string.Equals(mergeIncompatible._reason, mergeIncompatible2._reason);
                        }
                    case 22:
                        {
                            MergeFailed mergeFailed = (MergeFailed)this;
                            MergeFailed mergeFailed2 = (MergeFailed)obj;
                            return string.Equals(mergeFailed._reason, mergeFailed2._reason);
                        }
                    case 23:
                        {
                            DataSourceEmpty dataSourceEmpty = (DataSourceEmpty)this;
                            DataSourceEmpty dataSourceEmpty2 = (DataSourceEmpty)obj;
                            return string.Equals(dataSourceEmpty._domain, dataSourceEmpty2._domain);
                        }
                    case 24:
                        {
                            MixtureWeightsInvalid mixtureWeightsInvalid = (MixtureWeightsInvalid)this;
                            MixtureWeightsInvalid mixtureWeightsInvalid2 = (MixtureWeightsInvalid)obj;
                            return string.Equals(mixtureWeightsInvalid._reason, mixtureWeightsInvalid2._reason);
                        }
                    case 25:
                        {
                            MmapLoadFailed mmapLoadFailed = (MmapLoadFailed)this;
                            MmapLoadFailed mmapLoadFailed2 = (MmapLoadFailed)obj;
                            if (string.Equals(mmapLoadFailed._path, mmapLoadFailed2._path))
                            {
                                return string.Equals(mmapLoadFailed._reason, mmapLoadFailed2._reason);
                            }

                            return false;
                        }
                    case 26:
                        {
                            DistillationFailed distillationFailed = (DistillationFailed)this;
                            DistillationFailed distillationFailed2 = (DistillationFailed)obj;
                            return string.Equals(distillationFailed._reason, distillationFailed2._reason);
                        }
                    case 27:
                        {
                            CorpusCompressionFailed corpusCompressionFailed = (CorpusCompressionFailed)this;
                            CorpusCompressionFailed corpusCompressionFailed2 = (CorpusCompressionFailed)obj;
                            if (string.Equals(corpusCompressionFailed._path, corpusCompressionFailed2._path))
                            {
                                return string.Equals(corpusCompressionFailed._reason, corpusCompressionFailed2._reason);
                            }

                            return false;
                        }
                    // Category first, then description, as in the comparer overload.
                    case 28:
                        {
                            GuardrailViolation guardrailViolation = (GuardrailViolation)this;
                            GuardrailViolation guardrailViolation2 = (GuardrailViolation)obj;
                            if (string.Equals(guardrailViolation._category, guardrailViolation2._category))
                            {
                                return string.Equals(guardrailViolation._description, guardrailViolation2._description);
                            }

                            return false;
                        }
                }

                // Only default-branch tags get here, equal on the tag alone.
                return true;
            }

            // Result when the two tags differ.
            return false;
        }

        /// <summary>Corpus file missing</summary>
        [Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(CorpusFileMissingDebugTypeProxy))]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class CorpusFileMissing : CyvivexError
        {
            /// <summary>
            /// Backing store for the path, hidden in the debugger so only the path property shows.
            /// It is readonly and set only by the constructor, so the value that both Equals
            /// methods compare cannot change after creation.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string _path;

            /// <summary>
            /// Internal, so code outside this assembly cannot build this case directly. The tag 1
            /// passed to the base must match case 1 in both Equals switches, which cast to this
            /// class on that tag. DynamicDependency marks all of CyvivexError's fields and
            /// properties as needed by this constructor, so trimming keeps them.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CorpusFileMissing(string _path)
                : base(1)
            {
                // Stores the argument unchanged, so a null path is kept as null and compares equal
                // only to another null path.
                this._path = _path;
            }

            /// <summary>
            /// CompilationMapping records this property as field 0 of case 1. The tag number here
            /// must match the tag the constructor passes to the base.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public string path
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _path;
                }
            }
        }

        /// <summary>Checkpoint not found</summary>
        [Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(CheckpointNotFoundDebugTypeProxy))]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class CheckpointNotFound : CyvivexError
        {
            /// <summary>
            /// Readonly backing store for the checkpoint path, hidden in the debugger in favour of
            /// the path property.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string _path;

            /// <summary>
            /// The tag 3 passed to the base is the value both switches use to cast to
            /// CheckpointNotFound, so the two must stay in step.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CheckpointNotFound(string _path)
                : base(3)
            {
                this._path = _path;
            }

            /// <summary>
            /// Mapped as field 0 of case 3.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public string path
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _path;
                }
            }
        }

        /// <summary>Checkpoint incompatible</summary>
        [Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(CheckpointIncompatibleDebugTypeProxy))]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class CheckpointIncompatible : CyvivexError
        {
            /// <summary>
            /// Readonly reason text, the only value case 4 compares.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string _reason;

            /// <summary>
            /// Tag 4 ties this class to the case 4 branches of both Equals methods.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CheckpointIncompatible(string _reason)
                : base(4)
            {
                this._reason = _reason;
            }

            /// <summary>
            /// Mapped as field 0 of case 4.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public string reason
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _reason;
                }
            }
        }

        /// <summary>InsufficientVRAM</summary>
        [Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(InsufficientVRAMDebugTypeProxy))]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class InsufficientVRAM : CyvivexError
        {
            /// <summary>
            /// First long of the case, compared before available in both Equals methods.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly long _required;

            /// <summary>
            /// Second long, read only after the required values have matched.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly long _available;

            /// <summary>
            /// Tag 5 selects the branches that compare required and then available.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal InsufficientVRAM(long _required, long _available)
                : base(5)
            {
                // Arguments are stored in parameter order, so swapping them at a call site swaps
                // what required and available report, and equality then compares the swapped
                // values.
                this._required = _required;
                this._available = _available;
            }

            /// <summary>
            /// The @ prefix lets required be used as an identifier even though C# also treats it as
            /// a contextual keyword. This property is mapped as field 0 of case 5.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public long @required
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _required;
                }
            }

            /// <summary>
            /// Mapped as field 1 of case 5; the index follows the order of the constructor
            /// parameters.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 1)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public long available
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _available;
                }
            }
        }

        /// <summary>InvalidConfig</summary>
        [Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(InvalidConfigDebugTypeProxy))]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class InvalidConfig : CyvivexError
        {
            /// <summary>
            /// Name of the configuration field, compared before reason.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string _field;

            /// <summary>
            /// Reason text, compared only when the field names match.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string _reason;

            /// <summary>
            /// Tag 6 ties this class to the InvalidConfig branches of both switches.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal InvalidConfig(string _field, string _reason)
                : base(6)
            {
                this._field = _field;
                this._reason = _reason;
            }

            /// <summary>
            /// The @ prefix lets field be used as an identifier even though it is also a contextual
            /// keyword in C#. This property is mapped as field 0 of case 6.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public string @field
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _field;
                }
            }

            /// <summary>
            /// Mapped as field 1 of case 6.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 1)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public string reason
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _reason;
                }
            }
        }

        /// <summary>FineTuningStageInvalid</summary>
        [Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(FineTuningStageInvalidDebugTypeProxy))]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public partial class FineTuningStageInvalid : CyvivexError
        {
            /// <summary>
            /// Expected stage. The comparer overload compares it with Equals(other, comp) and the
            /// IEquatable overload with Equals(other), in both cases before actual.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FineTuningStage _expected;

            /// <summary>
            /// Actual stage, compared only after the expected stages have matched.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FineTuningStage _actual;
        }
    }
}
