/*
 * Gives CyvivexError an ordering and a hash that look at both its case and the data inside that
 * case. CompareTo first orders two errors by their stored tag, then compares the fields of
 * matching cases one by one, in declared order. GetHashCode(IEqualityComparer) starts from the
 * case number and folds in each field's hash through Mix. The parameterless GetHashCode routes
 * through that same path, so both entry points agree. For every case with a branch, the fields
 * that decide order are the same fields that feed the hash, so two errors that compare equal also
 * hash equal.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Types
    {
        public partial class CyvivexError : IEquatable<CyvivexError>, IStructuralEquatable, IComparable<CyvivexError>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Folds one more hash into a running value, acc. Both shifts of acc and a fixed offset
            /// are added, so a field's position in the chain affects the result. For example,
            /// Mix(1, h) works out to h + 64 - 1640531527, which is h - 1640531463. Calling it
            /// again on that result mixes in the next field.
            /// </summary>
            private static int Mix(int acc, int hash) => -1640531527 + (hash + ((acc << 6) + (acc >> 2)));

            /// <summary>
            /// A null string hashes to 0 rather than throwing. string.GetHashCode is randomized per
            /// process on current .NET, so these hashes are only stable within one run and should
            /// not be stored.
            /// </summary>
            private static int HashOf(string value) => value == null ? 0 : value.GetHashCode();

            /// <summary>
            /// XORs the low and high 32-bit halves so that both halves of a long count. For
            /// example, 4294967301 (2^32 + 5) has low half 5 and high half 1, giving 4. The value
            /// -1 has both halves equal to -1, giving 0.
            /// </summary>
            private static int HashOf(long value) => (int)value ^ (int)(value >> 32);

            /// <summary>
            /// Returns exactly -1, 0 or 1 without subtracting the values, so large values cannot
            /// overflow the result. For example, Order(3, 7) is 0 - 1 = -1.
            /// </summary>
            private static int Order(long x, long y) => (x > y ? 1 : 0) - (x < y ? 1 : 0);

            /// <summary>
            /// Orders errors first by case and then field by field within a case, so the first
            /// unequal field decides. The comparer comp is forwarded only to fields that take part
            /// in structural comparison themselves, namely the nested values in case 10 and the
            /// arrays in case 14.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                // An explicit cast, so an obj of an unrelated type throws InvalidCastException
                // instead of comparing.
                var other = (CyvivexError)obj;
                // A null obj casts to null here, so any error sorts after null.
                if (other == null)
                {
                    // Returning 1 places this instance after the null.
                    return 1;
                }
                // Different cases never look at fields, so an error's case number alone decides
                // its order against other cases.
                if (_tag != other._tag)
                {
                    // Only the sign matters. With tags 3 and 5, the result is -2, so the tag-3
                    // error sorts first.
                    return _tag - other._tag;
                }

                int result;
                switch (Tag)
                {
                    case 1:
                    {
                        var x = (CorpusFileMissing)this;
                        var y = (CorpusFileMissing)other;
                        // Ordinal comparison uses UTF-16 code units and ignores culture, so the
                        // order is the same on every machine. A null string sorts before any
                        // non-null one.
                        return string.CompareOrdinal(x._path, y._path);
                    }
                    case 3:
                    {
                        var x = (CheckpointNotFound)this;
                        var y = (CheckpointNotFound)other;
                        return string.CompareOrdinal(x._path, y._path);
                    }
                    case 4:
                    {
                        var x = (CheckpointIncompatible)this;
                        var y = (CheckpointIncompatible)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 5:
                    {
                        var x = (InsufficientVRAM)this;
                        var y = (InsufficientVRAM)other;
                        // Compares the required amount first and the available amount only on a
                        // tie. So errors with required 8 and 4 sort by the 4 and 8 before their
                        // available values are ever seen.
                        result = Order(x._required, y._required);
                        if (result != 0) return result;
                        return Order(x._available, y._available);
                    }
                    case 6:
                    {
                        var x = (InvalidConfig)this;
                        var y = (InvalidConfig)other;
                        result = string.CompareOrdinal(x._field, y._field);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 10:
                    {
                        var x = (FineTuningStageInvalid)this;
                        var y = (FineTuningStageInvalid)other;
                        // These nested values are compared through their own structural CompareTo,
                        // with the same comparer passed down.
                        result = x._expected.CompareTo((object)y._expected, comp);
                        if (result != 0) return result;
                        return x._actual.CompareTo((object)y._actual, comp);
                    }
                    case 11:
                    {
                        var x = (LoraTargetMismatch)this;
                        var y = (LoraTargetMismatch)other;
                        result = string.CompareOrdinal(x._target, y._target);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 12:
                    {
                        var x = (DonorDimensionMismatch)this;
                        var y = (DonorDimensionMismatch)other;
                        result = string.CompareOrdinal(x._donor, y._donor);
                        if (result != 0) return result;
                        result = Order(x._expected, y._expected);
                        if (result != 0) return result;
                        return Order(x._actual, y._actual);
                    }
                    case 13:
                    {
                        var x = (DonorKeyNotFound)this;
                        var y = (DonorKeyNotFound)other;
                        result = string.CompareOrdinal(x._donor, y._donor);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._key, y._key);
                    }
                    case 14:
                    {
                        var x = (DonorShapeMismatch)this;
                        var y = (DonorShapeMismatch)other;
                        result = string.CompareOrdinal(x._parameterName, y._parameterName);
                        if (result != 0) return result;
                        // F# structural comparison orders the two shape arrays by their elements,
                        // not by reference. The actual shapes are compared only when the parameter
                        // names and expected shapes both tie.
                        result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<long[]>(comp, x._expectedShape, y._expectedShape);
                        if (result != 0) return result;
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<long[]>(comp, x._actualShape, y._actualShape);
                    }
                    case 15:
                    {
                        var x = (DonorLoadFailed)this;
                        var y = (DonorLoadFailed)other;
                        result = string.CompareOrdinal(x._path, y._path);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 16:
                    {
                        var x = (FastTextLoadFailed)this;
                        var y = (FastTextLoadFailed)other;
                        result = string.CompareOrdinal(x._language, y._language);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 17:
                    {
                        var x = (WechselAlignmentFailed)this;
                        var y = (WechselAlignmentFailed)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 18:
                    {
                        var x = (FisherMatrixNotFound)this;
                        var y = (FisherMatrixNotFound)other;
                        return string.CompareOrdinal(x._path, y._path);
                    }
                    case 19:
                    {
                        var x = (FisherComputationFailed)this;
                        var y = (FisherComputationFailed)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 20:
                    {
                        var x = (MergeValidationFailed)this;
                        var y = (MergeValidationFailed)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 21:
                    {
                        var x = (MergeIncompatible)this;
                        var y = (MergeIncompatible)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 22:
                    {
                        var x = (MergeFailed)this;
                        var y = (MergeFailed)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 23:
                    {
                        var x = (DataSourceEmpty)this;
                        var y = (DataSourceEmpty)other;
                        return string.CompareOrdinal(x._domain, y._domain);
                    }
                    case 24:
                    {
                        var x = (MixtureWeightsInvalid)this;
                        var y = (MixtureWeightsInvalid)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 25:
                    {
                        var x = (MmapLoadFailed)this;
                        var y = (MmapLoadFailed)other;
                        result = string.CompareOrdinal(x._path, y._path);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 26:
                    {
                        var x = (DistillationFailed)this;
                        var y = (DistillationFailed)other;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 27:
                    {
                        var x = (CorpusCompressionFailed)this;
                        var y = (CorpusCompressionFailed)other;
                        result = string.CompareOrdinal(x._path, y._path);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._reason, y._reason);
                    }
                    case 28:
                    {
                        var x = (GuardrailViolation)this;
                        var y = (GuardrailViolation)other;
                        result = string.CompareOrdinal(x._category, y._category);
                        if (result != 0) return result;
                        return string.CompareOrdinal(x._description, y._description);
                    }
                    // Tags that have no branch here compare as equal once their tags match, since
                    // no field is looked at.
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Seeds the hash with the case number, then mixes in each field. Fields are mixed in
            /// the reverse of the order CompareTo checks them, which is harmless because only the
            /// set of fields has to match for equal values to hash equal. String fields ignore comp
            /// and use HashOf. Only cases 10 and 14 pass comp on.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash;
                switch (Tag)
                {
                    case 1:
                    {
                        var x = (CorpusFileMissing)this;
                        // Starting from the tag keeps errors of different cases with the same path
                        // apart. CheckpointNotFound begins from 3 instead of 1, so the two hashes
                        // differ even for the same path.
                        return Mix(1, HashOf(x._path));
                    }
                    case 3:
                    {
                        var x = (CheckpointNotFound)this;
                        return Mix(3, HashOf(x._path));
                    }
                    case 4:
                    {
                        var x = (CheckpointIncompatible)this;
                        return Mix(4, HashOf(x._reason));
                    }
                    case 5:
                    {
                        var x = (InsufficientVRAM)this;
                        // Both longs are reduced to 32 bits through HashOf before mixing. Large
                        // values that differ only by matching changes in both halves can therefore
                        // collide.
                        hash = Mix(5, HashOf(x._available));
                        return Mix(hash, HashOf(x._required));
                    }
                    case 6:
                    {
                        var x = (InvalidConfig)this;
                        hash = Mix(6, HashOf(x._reason));
                        return Mix(hash, HashOf(x._field));
                    }
                    case 10:
                    {
                        var x = (FineTuningStageInvalid)this;
                        hash = Mix(10, x._actual.GetHashCode(comp));
                        return Mix(hash, x._expected.GetHashCode(comp));
                    }
                    case 11:
                    {
                        var x = (LoraTargetMismatch)this;
                        hash = Mix(11, HashOf(x._reason));
                        return Mix(hash, HashOf(x._target));
                    }
                    case 12:
                    {
                        var x = (DonorDimensionMismatch)this;
                        // The two counts go into Mix directly as their own hash values, with no
                        // HashOf step.
                        hash = Mix(12, x._actual);
                        hash = Mix(hash, x._expected);
                        return Mix(hash, HashOf(x._donor));
                    }
                    case 13:
                    {
                        var x = (DonorKeyNotFound)this;
                        hash = Mix(13, HashOf(x._key));
                        return Mix(hash, HashOf(x._donor));
                    }
                    case 14:
                    {
                        var x = (DonorShapeMismatch)this;
                        // F# structural hashing of the arrays follows their contents, so two
                        // separate arrays holding the same dimensions give the same hash. This
                        // matches the element-wise comparison in CompareTo.
                        hash = Mix(14, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<long[]>(comp, x._actualShape));
                        hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<long[]>(comp, x._expectedShape));
                        return Mix(hash, HashOf(x._parameterName));
                    }
                    case 15:
                    {
                        var x = (DonorLoadFailed)this;
                        hash = Mix(15, HashOf(x._reason));
                        return Mix(hash, HashOf(x._path));
                    }
                    case 16:
                    {
                        var x = (FastTextLoadFailed)this;
                        hash = Mix(16, HashOf(x._reason));
                        return Mix(hash, HashOf(x._language));
                    }
                    case 17:
                    {
                        var x = (WechselAlignmentFailed)this;
                        return Mix(17, HashOf(x._reason));
                    }
                    case 18:
                    {
                        var x = (FisherMatrixNotFound)this;
                        return Mix(18, HashOf(x._path));
                    }
                    case 19:
                    {
                        var x = (FisherComputationFailed)this;
                        return Mix(19, HashOf(x._reason));
                    }
                    case 20:
                    {
                        var x = (MergeValidationFailed)this;
                        return Mix(20, HashOf(x._reason));
                    }
                    case 21:
                    {
                        var x = (MergeIncompatible)this;
                        return Mix(21, HashOf(x._reason));
                    }
                    case 22:
                    {
                        var x = (MergeFailed)this;
                        return Mix(22, HashOf(x._reason));
                    }
                    case 23:
                    {
                        var x = (DataSourceEmpty)this;
                        return Mix(23, HashOf(x._domain));
                    }
                    case 24:
                    {
                        var x = (MixtureWeightsInvalid)this;
                        return Mix(24, HashOf(x._reason));
                    }
                    case 25:
                    {
                        var x = (MmapLoadFailed)this;
                        hash = Mix(25, HashOf(x._reason));
                        return Mix(hash, HashOf(x._path));
                    }
                    case 26:
                    {
                        var x = (DistillationFailed)this;
                        return Mix(26, HashOf(x._reason));
                    }
                    case 27:
                    {
                        var x = (CorpusCompressionFailed)this;
                        hash = Mix(27, HashOf(x._reason));
                        return Mix(hash, HashOf(x._path));
                    }
                    case 28:
                    {
                        var x = (GuardrailViolation)this;
                        hash = Mix(28, HashOf(x._description));
                        return Mix(hash, HashOf(x._category));
                    }
                    default:
                        // Tags with no branch hash to the bare tag value, consistent with
                        // CompareTo treating same-tag instances of those cases as equal.
                        return _tag;
                }
            }

            /// <summary>
            /// Sealed so that derived case classes cannot replace it. This keeps object.GetHashCode
            /// consistent with the structural hash above.
            /// </summary>
            public sealed override int GetHashCode()
            {
                // Passes F#'s generic equality comparer, so the result matches what F# structural
                // equality uses for this type.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }
    }
}
