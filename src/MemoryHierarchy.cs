/*
 * Compresses runs of key/value embedding vectors into single pooled entries, ranks stored text
 * chunks against a query embedding, and checks memory configuration values. compressKvPairs picks
 * plain averaging or attention-style pooling from the strategy tag. Attention pooling scores each
 * vector, turns the scores into weights with softmax, and sums the weighted vectors.
 * CompressedCacheState keeps compressed entries and recent keys and values in stored-reversed
 * lists, which allKeys and allValues flip back with compressed items first. InMemoryRetrievalStore
 * ranks chunks by cosine similarity under a lock; retrieveWithThreshold filters them and
 * buildAugmentedPrompt formats the survivors ahead of the question. validateMemoryConfig collects
 * error messages into a list instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

namespace Cyvivex
{
    public static partial class MemoryHierarchy
    {
        /// <summary>
        /// Averages the vectors element by element. The dimension comes from the first vector, so
        /// every later vector must be at least that long or indexing throws, and any extra trailing
        /// elements are ignored. Example: [1,2] and [3,6] sum to [4,8], then divide by 2 to give
        /// [2,4].
        /// </summary>
        public static float[] meanPool(Microsoft.FSharp.Collections.FSharpList<float[]> vectors)
        {
            // An empty list yields an empty array rather than throwing on Head.
            if (vectors.IsEmpty)
                return new float[0];
            // A null tail check is not needed here; an empty tail means exactly one vector, which
            // is returned as a fresh copy so the caller never shares the input array.
            if (vectors.TailOrNull.IsEmpty)
                return ArrayModule.Copy<float>(vectors.Head);
            float[] first = vectors.Head;
            int dim = first.Length;
            // Held as float so the division below is floating-point, not integer.
            float count = (float)vectors.Length;
            float[] sums = ArrayModule.ZeroCreate<float>(dim);
            // Walks the F# list node by node until the empty node, accumulating into sums.
            for (FSharpList<float[]> current = vectors; !current.IsEmpty; current = current.TailOrNull)
            {
                float[] vector = current.Head;
                for (int i = 0; i < dim; i++)
                    sums[i] = sums[i] + vector[i];
            }
            // Divides after all sums are complete, so each element is divided exactly once.
            for (int i = 0; i < dim; i++)
                sums[i] = sums[i] / count;
            return sums;
        }

        /// <summary>
        /// Euclidean length: squares are summed in float, then widened to double only for
        /// Math.Sqrt. Example: [3,4] gives 9+16=25, then 5. An empty array gives 0.
        /// </summary>
        internal static float l2Norm(float[] vector)
        {
            if (vector == null)
                throw new System.ArgumentNullException("array");
            float sumSq = 0;
            for (int i = 0; i < vector.Length; i++) sumSq += vector[i] * vector[i];
            float tmp = sumSq;
            return (float)System.Math.Sqrt((double)tmp);
        }

        /// <summary>
        /// Returns a new unit-length copy, e.g. [3,4] / 5 = [0.6,0.8]. The input is never modified.
        /// </summary>
        internal static float[] safeNormalize(float[] vector)
        {
            float n = l2Norm(vector);
            // A zero-length vector cannot be scaled, so an all-zero array of the same length is
            // returned instead of dividing by zero and producing NaN.
            if (n <= 0f)
                return new float[vector.Length];
            float[] result = new float[vector.Length];
            for (int i = 0; i < result.Length; i++) result[i] = vector[i] / n;
            return result;
        }

        /// <summary>
        /// Euclidean distance between two vectors. Example: [0,0] and [3,4] give squared
        /// differences 9 and 16, sum 25, distance 5.
        /// </summary>
        internal static float distanceFrom(float[] anchor, float[] vector)
        {
            // Vectors of different lengths are treated as distance 0 instead of throwing.
            if (anchor.Length != vector.Length)
                return 0.0f;

            float sum = 0.0f;
            // Map2 pairs elements by index and yields each squared difference; Sum then adds them.
            float[] source = ArrayModule.Map2<float, float, float>(FSharpFunc<float, FSharpFunc<float, float>>.FromConverter((x) => FSharpFunc<float, float>.FromConverter((y) =>
            {
                float d = x - y;
                return d * d;
            })), anchor, vector);
            sum = System.Linq.Enumerable.Sum(source);
            float tmp = sum;
            return (float)System.Math.Sqrt((double)tmp);
        }

        /// <summary>
        /// Turns scores into weights that sum to 1. Example: [1,2] becomes exp(-1), exp(0) = 0.368,
        /// 1; the sum is 1.368, giving about [0.269, 0.731].
        /// </summary>
        internal static float[] softmax(float[] scores)
        {
            if (scores.Length == 0)
                return new float[0];

            // The largest score is found first so it can be subtracted below.
            float max = scores[0];
            for (int i = 1; i < scores.Length; i++)
            {
                if (scores[i] > max) max = scores[i];
            }

            float[] exps = new float[scores.Length];
            for (int i = 0; i < exps.Length; i++)
            {
                // Subtracting the maximum makes the largest exponent exp(0)=1 and keeps every
                // other term at 1 or below, so large scores cannot overflow to infinity.
                exps[i] = (float)Math.Exp(scores[i] - max);
            }

            // Only this sum is used as the denominator; the raw scores are not needed again.
            float sum = System.Linq.Enumerable.Sum(exps);
            // If the sum is not positive, equal weights are returned instead of dividing; three
            // scores would each get 1/3.
            if (sum <= 0.0f)
                return ArrayModule.Create<float>(scores.Length, 1.0f / scores.Length);
            float[] result = new float[exps.Length];
            for (int i = 0; i < result.Length; i++) result[i] = exps[i] / sum;
            return result;
        }

        /// <summary>
        /// A single vector is copied unchanged and an empty list yields an empty array. Otherwise
        /// the core routine weights every vector, using the head vector's length as the output
        /// dimension.
        /// </summary>
        public static float[] attentionWeightedPool(Microsoft.FSharp.Collections.FSharpList<float[]> vectors)
        {
            if (!vectors.IsEmpty && vectors.TailOrNull.IsEmpty)
                return ArrayModule.Copy<float>(vectors.Head);
            else
            {
                if (vectors.IsEmpty)
                    return new float[0];
                float[] first = vectors.Head;
                return attentionWeightedPoolCore(vectors, first, null);
            }
        }

        /// <summary>
        /// Tag 1 selects attention pooling and any other tag selects mean pooling. Keys and values
        /// are pooled independently, so value weights are computed from the values themselves, not
        /// from the keys. OriginalCount records how many keys were collapsed into the entry.
        /// </summary>
        public static MemoryHierarchy.CompressedKvEntry compressKvPairs(Types.CompressionStrategy strategy, Microsoft.FSharp.Collections.FSharpList<float[]> keys, Microsoft.FSharp.Collections.FSharpList<float[]> values)
        {
            if (strategy.Tag == 1)
                return new MemoryHierarchy.CompressedKvEntry(attentionWeightedPool(keys), attentionWeightedPool(values), keys.Length);
            return new MemoryHierarchy.CompressedKvEntry(meanPool(keys), meanPool(values), keys.Length);
        }

        /// <summary>
        /// Counts how many original tokens the cache stands for: the OriginalCount of every
        /// compressed entry plus RecentCount. Example: two entries of 4 each and RecentCount 3 give
        /// 11. The addition is checked, so an int overflow raises OverflowException instead of
        /// wrapping.
        /// </summary>
        public static int originalTokenCount(MemoryHierarchy.CompressedCacheState state)
        {
            int num;
            // The empty F# list node is the only one whose TailOrNull is null, so this test means
            // the compressed list is empty.
            if (!(state.CompressedEntriesRev.TailOrNull == null))
            {
                int total = 0;
                Microsoft.FSharp.Collections.FSharpList<MemoryHierarchy.CompressedKvEntry> current = state.CompressedEntriesRev;
                FSharpList<MemoryHierarchy.CompressedKvEntry> e = current.TailOrNull;
                // current is read only while its tail is non-null, meaning current is a real
                // element node. The loop stops when it reaches the empty node, so every entry is
                // counted exactly once.
                while (e != null)
                {
                    MemoryHierarchy.CompressedKvEntry entry = current.Head;
                    total = checked(total + entry.OriginalCount);
                    current = e;
                    e = current.TailOrNull;
                }
                num = total;
            }
            else
            {
                num = 0;
            }

            return num + state.RecentCount;
        }

        /// <summary>
        /// Reverses the stored entry list, takes each entry's Key, then appends the reversed recent
        /// keys. Example: CompressedEntriesRev [c2;c1] and RecentKeysRev [k5;k4] give [c1.Key;
        /// c2.Key; k4; k5].
        /// </summary>
        public static Microsoft.FSharp.Collections.FSharpList<float[]> allKeys(MemoryHierarchy.CompressedCacheState state)
        {
            return Operators.op_Append<float[]>(ListModule.Map<MemoryHierarchy.CompressedKvEntry, float[]>(FSharpFunc<MemoryHierarchy.CompressedKvEntry, float[]>.FromConverter((e) => e.Key), ListModule.Reverse<MemoryHierarchy.CompressedKvEntry>(state.CompressedEntriesRev)), ListModule.Reverse<float[]>(state.RecentKeysRev));
        }

        /// <summary>
        /// Uses the same order as allKeys but takes Value and RecentValuesRev, so positions match
        /// allKeys whenever the recent key and value lists have equal lengths.
        /// </summary>
        public static Microsoft.FSharp.Collections.FSharpList<float[]> allValues(MemoryHierarchy.CompressedCacheState state)
        {
            return Operators.op_Append<float[]>(ListModule.Map<MemoryHierarchy.CompressedKvEntry, float[]>(FSharpFunc<MemoryHierarchy.CompressedKvEntry, float[]>.FromConverter((e) => e.Value), ListModule.Reverse<MemoryHierarchy.CompressedKvEntry>(state.CompressedEntriesRev)), ListModule.Reverse<float[]>(state.RecentValuesRev));
        }

        /// <summary>
        /// Cosine of the angle between a and b: dot / (|a|·|b|), e.g. [1,0] and [1,1] give 1 / (1 ×
        /// 1.414) ≈ 0.707.
        /// </summary>
        public static float cosineSimilarity(float[] a, float[] b)
        {
            // Mismatched or empty vectors score 0 rather than throwing.
            if (a.Length != b.Length || a.Length == 0)
                return 0.0f;

            // Dot product and both squared norms are built up in one pass.
            float dot = 0.0f; float normA = 0.0f; float normB = 0.0f;
            for (int i = 0; i < a.Length; i++)
            {
                dot += a[i] * b[i];
                normA += a[i] * a[i];
                normB += b[i] * b[i];
            }

            float tmp = normA;
            float tmp1 = (float)Math.Sqrt((double)tmp);
            tmp = normB;
            float denom = tmp1 * (float)Math.Sqrt((double)tmp);
            // If either vector is all zeros the denominator is 0, and 0 is returned instead of
            // NaN.
            if (denom == 0.0f)
                return 0.0f;
            return dot / denom;
        }

        /// <summary>
        /// Asks the store for up to TopK chunks, then keeps only those whose score is at least
        /// SimilarityThreshold. The result can therefore be shorter than TopK, or empty. The
        /// comparison is done in double, and the threshold itself counts as a pass.
        /// </summary>
        public static Microsoft.FSharp.Collections.FSharpList<Types.RetrievedChunk> retrieveWithThreshold(Types.IRetrievalStore store, Types.RetrievalConfig config, float[] queryEmbedding)
        {
            Microsoft.FSharp.Collections.FSharpList<Types.RetrievedChunk> results = store.Retrieve(queryEmbedding, config.TopK);
            return ListModule.Filter<Types.RetrievedChunk>(FSharpFunc<Types.RetrievedChunk, bool>.FromConverter((chunk) => (double)chunk.Score >= (double)config.SimilarityThreshold), results);
        }

        /// <summary>
        /// With no chunks the prompt is returned unchanged. Otherwise, for chunks a and b the
        /// result is "Context:\n[Source: a] textA\n[Source: b] textB\n\nQuestion: " followed by the
        /// prompt, with chunks in their given order.
        /// </summary>
        public static string buildAugmentedPrompt(Microsoft.FSharp.Collections.FSharpList<Types.RetrievedChunk> chunks, string originalPrompt)
        {
            if (chunks.IsEmpty)
                return originalPrompt;

            string header = "Context:\n";
            Microsoft.FSharp.Collections.FSharpList<string> formatted = ListModule.Map<Types.RetrievedChunk, string>(FSharpFunc<Types.RetrievedChunk, string>.FromConverter((c) => "[Source: " + c.SourceId + "] " + c.Text), chunks);
            // Joins with single newlines, so no newline follows the last chunk before the blank
            // line.
            string joined = StringModule.Concat("\n", formatted);
            string result = header + joined + "\n\nQuestion: " + originalPrompt;
            return result;
        }

        /// <summary>
        /// Gathers every rule violation instead of stopping at the first one. An empty list means
        /// the configuration is acceptable.
        /// </summary>
        public static Microsoft.FSharp.Collections.FSharpList<string> validateMemoryConfig(Types.MemoryConfig config)
        {
            ListCollector<string> errors = new ListCollector<string>();
            FSharpValueOption<Types.MemoryLayer> primary = config.PrimaryLayer;
            // Tag 1 is ValueSome. With no primary layer, no layer-specific rule is checked.
            if (primary.Tag == 1)
            {
                Types.MemoryLayer match = primary.Item;
                // Layer tags 0 and 1 carry no checked settings; tag 2 checks its compression ratio
                // and tag 3 checks its retrieval settings.
                switch (match.Tag)
                {
                    case 0:
                        break;
                    case 1:
                        break;
                    case 2:
                        if (match._compressionRatio < 2)
                        {
                            int value = match._compressionRatio;
                            // The %P() placeholder is filled from the argument array, so the
                            // message ends with the offending value, e.g. "Compression ratio must
                            // be >= 2, got 1".
                            errors.Add(PrintfModule.PrintFormatToStringThen<string>(new Microsoft.FSharp.Core.PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, int>("Compression ratio must be >= 2, got %P()", new object[] { value }, (Type[])null)));
                            break;
                        }
                        break;
                    case 3:
                        Types.RetrievalConfig retrieval = match._retrievalConfig;
                        // The three retrieval checks are independent, so one config can add up to
                        // three messages here.
                        if (retrieval.TopK < 1)
                            errors.Add(PrintfModule.PrintFormatToStringThen<string>(new Microsoft.FSharp.Core.PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, int>("TopK must be >= 1, got %P()", new object[] { retrieval.TopK }, (Type[])null)));
                        if (retrieval.ChunkTokens < 1)
                            errors.Add(PrintfModule.PrintFormatToStringThen<string>(new Microsoft.FSharp.Core.PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, int>("ChunkSize must be >= 1, got %P()", new object[] { retrieval.ChunkTokens }, (Type[])null)));
                        if (retrieval.SimilarityThreshold < 0.0f || retrieval.SimilarityThreshold > 1.0f)
                            errors.Add(PrintfModule.PrintFormatToStringThen<string>(new Microsoft.FSharp.Core.PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, float>("SimilarityThreshold must be in [0.0, 1.0], got %P()", new object[] { retrieval.SimilarityThreshold }, (Type[])null)));
                        break;
                }
            }

            FSharpValueOption<int> maxKv = config.MaxKvCacheTokens;
            // A missing cap is allowed; only a present value below 1 is reported.
            if (maxKv.Tag == 1 && maxKv.Item < 1)
            {
                int value3 = maxKv.Item;
                errors.Add(PrintfModule.PrintFormatToStringThen<string>(new Microsoft.FSharp.Core.PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, int>("MaxKvCacheTokens must be >= 1, got %P()", new object[] { value3 }, (Type[])null)));
            }

            // Close returns the messages in the order they were added.
            return errors.Close();
        }

        /// <summary>
        /// Has no primary layer and no KV cap, so it validates with no errors and
        /// hasSecondaryMemory returns false for it.
        /// </summary>
        public static Types.MemoryConfig defaultMemoryConfig { get; } = new Types.MemoryConfig(FSharpValueOption<Types.MemoryLayer>.None, FSharpValueOption<int>.None);

        /// <summary>
        /// True for any configured primary layer, whatever its kind.
        /// </summary>
        public static bool hasSecondaryMemory(Types.MemoryConfig config)
        {
            return config.PrimaryLayer.Tag == 1;
        }

        /// <summary>
        /// Immutable record for one compressed run: a pooled key, a pooled value, and the number of
        /// original pairs pooled into them. Equality, hashing and ordering are structural: arrays
        /// compare by content through F# generic comparison, in the order key, value, count.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CompressedKvEntry : IEquatable<CompressedKvEntry>, IStructuralEquatable, IComparable<CompressedKvEntry>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The constructor stores the array reference it is given, so later writes to that
            /// array are visible through Key.
            /// </summary>
            internal float[] key;

            internal float[] value;

            /// <summary>
            /// Number of key/value pairs this entry replaced; originalTokenCount sums it.
            /// </summary>
            internal int originalCount;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public float[] Key
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.key;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float[] Value
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.value;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int OriginalCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.originalCount;
                }
            }

            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
                System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
                System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties |
                        System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
             typeof(MemoryHierarchy.CompressedKvEntry))]
            public CompressedKvEntry(float[] key, float[] value, int originalCount)
            {
                this.key = key;
                this.value = value;
                this.originalCount = originalCount;
            }

            /// <summary>
            /// "%+A" prints the record with its field names.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MemoryHierarchy.CompressedKvEntry, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Cyvivex.MemoryHierarchy.CompressedKvEntry,System.String>, Microsoft.FSharp.Core.Unit, System.String, System.String, Cyvivex.MemoryHierarchy.CompressedKvEntry>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by key array first, then value array, then count, returning at the first
            /// difference. Any non-null entry sorts after null.
            /// </summary>
            public int CompareTo(MemoryHierarchy.CompressedKvEntry obj)
            {
                if (this == null)
                {
                    return obj == null ? 0 : -1;
                }

                if (obj != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float[]>(LanguagePrimitives.GenericComparer, this.key, obj.key);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float[]>(LanguagePrimitives.GenericComparer, this.value, obj.value);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    // (a>b) - (a<b) gives -1, 0 or 1 without subtracting the counts, so it cannot
                    // overflow. Example: 3 vs 5 gives 0 - 1 = -1.
                    return (this.originalCount > obj.originalCount ? 1 : 0) - (this.originalCount < obj.originalCount ? 1 : 0);
                }
                else
                {
                    return 1;
                }
            }

            public int CompareTo(object obj)
            {
                // A non-entry argument makes the cast throw InvalidCastException.
                return CompareTo((Cyvivex.MemoryHierarchy.CompressedKvEntry)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, but the array comparisons use the supplied
            /// comparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MemoryHierarchy.CompressedKvEntry entry = (Cyvivex.MemoryHierarchy.CompressedKvEntry)obj;
                if (this == null)
                {
                    return entry == null ? 0 : -1;
                }

                if (entry != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float[]>(comp, this.key, entry.key);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    int num1 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float[]>(comp, this.value, entry.value);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    return (this.originalCount > entry.originalCount ? 1 : 0) - (this.originalCount < entry.originalCount ? 1 : 0);
                }
                else
                {
                    return 1;
                }
            }

            /// <summary>
            /// Folds count, value and key hashes in reverse field order. Each step adds the
            /// constant -1640531527 and shifted copies of the running value. Array hashes come from
            /// the comparer, so entries that compare equal by content hash alike.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int combined = 0;
                    combined = -1640531527 + (this.originalCount + ((combined << 6) + (combined >> 2)));
                    combined = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float[]>(comp, this.value) + ((combined << 6) + (combined >> 2)));
                    return (-1640531527) + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float[]>(comp, this.key) + ((combined << 6) + (combined >> 2)));
                }
                else
                {
                    return 0;
                }
            }

            public sealed override int GetHashCode()
            {
                // The generic equality comparer makes array fields hash by content, consistent
                // with Equals.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Checks key, then value, then count, stopping at the first mismatch. Two nulls are
            /// equal.
            /// </summary>
            public bool Equals(MemoryHierarchy.CompressedKvEntry obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float[]>(comp, this.key, obj.key))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float[]>(comp, this.value, obj.value))
                                return this.originalCount == obj.originalCount;
                            else
                                return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                MemoryHierarchy.CompressedKvEntry entry = this;
                // Anything that is not a CompressedKvEntry, including null, compares unequal.
                MemoryHierarchy.CompressedKvEntry objTyped = obj as MemoryHierarchy.CompressedKvEntry;
                if (objTyped != null)
                    return entry.Equals(objTyped, comp);
                return false;
            }

            /// <summary>
            /// Same field order as the comparer overload, using F# generic equality on the arrays
            /// so they compare by content.
            /// </summary>
            public bool Equals(MemoryHierarchy.CompressedKvEntry obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float[]>(this.key, obj.key))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<float[]>(this.value, obj.value))
                                return this.originalCount == obj.originalCount;
                            else
                                return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            public sealed override bool Equals(object obj)
            {
                // Anything that is not a CompressedKvEntry, including null, is unequal.
                MemoryHierarchy.CompressedKvEntry objTyped = obj as MemoryHierarchy.CompressedKvEntry;
                if (objTyped != null)
                    return Equals(objTyped);
                return false;
            }
        }

        /// <summary>
        /// Immutable snapshot of a compressed KV cache: pooled entries plus recent uncompressed
        /// keys and values, each stored in a list that allKeys and allValues reverse before use.
        /// The counts, ratio and token limit are stored as given; nothing here derives them from
        /// the lists.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CompressedCacheState : IEquatable<CompressedCacheState>, IStructuralEquatable, IComparable<CompressedCacheState>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Pooled entries in stored-reversed order; allKeys and allValues flip it back.
            /// </summary>
            internal FSharpList<MemoryHierarchy.CompressedKvEntry> compressedEntriesRev;

            /// <summary>
            /// Recent uncompressed keys in stored-reversed order, placed after all compressed keys
            /// by allKeys.
            /// </summary>
            internal FSharpList<float[]> recentKeysRev;

            /// <summary>
            /// Recent uncompressed values, paired by position with recentKeysRev once both are
            /// reversed.
            /// </summary>
            internal FSharpList<float[]> recentValuesRev;

            /// <summary>
            /// Added directly by originalTokenCount, so it must reflect the recent pairs for that
            /// total to be right.
            /// </summary>
            internal int recentCount;

            internal int compressedCount;

            internal int compressionRatio;

            /// <summary>
            /// Stored with the state; this file never reads it for any decision.
            /// </summary>
            internal int maxTokens;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpList<MemoryHierarchy.CompressedKvEntry> CompressedEntriesRev
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.compressedEntriesRev;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpList<float[]> RecentKeysRev
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.recentKeysRev;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpList<float[]> RecentValuesRev
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.recentValuesRev;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public int RecentCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.recentCount;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public int CompressedCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.compressedCount;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public int CompressionRatio
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.compressionRatio;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public int MaxTokens
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.maxTokens;
                }
            }

            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields |
                System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields |
                System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties |
                        System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties,
             typeof(MemoryHierarchy.CompressedCacheState))]
            public CompressedCacheState(FSharpList<MemoryHierarchy.CompressedKvEntry> compressedEntriesRev, FSharpList<float[]> recentKeysRev, FSharpList<float[]> recentValuesRev, int recentCount, int compressedCount, int compressionRatio, int maxTokens)
            {
                this.compressedEntriesRev = compressedEntriesRev;
                this.recentKeysRev = recentKeysRev;
                this.recentValuesRev = recentValuesRev;
                this.recentCount = recentCount;
                this.compressedCount = compressedCount;
                this.compressionRatio = compressionRatio;
                this.maxTokens = maxTokens;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MemoryHierarchy.CompressedCacheState, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Cyvivex.MemoryHierarchy.CompressedCacheState,System.String>, Microsoft.FSharp.Core.Unit, System.String, System.String, Cyvivex.MemoryHierarchy.CompressedCacheState>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Compares the three lists in field order, each through its own structural CompareTo,
            /// and returns at the first difference. Ties on all three are settled by
            /// compareCacheStateRest.
            /// </summary>
            public int CompareTo(MemoryHierarchy.CompressedCacheState obj)
            {
                if (this == null)
                {
                    return obj == null ? 0 : -1;
                }

                if (obj != null)
                {
                    FSharpList<MemoryHierarchy.CompressedKvEntry> tail_cons = this.compressedEntriesRev;
                    FSharpList<MemoryHierarchy.CompressedKvEntry> otherTail = obj.compressedEntriesRev;
                    int num = tail_cons.CompareTo((object)otherTail, LanguagePrimitives.GenericComparer);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    FSharpList<float[]> tail_cons1 = this.recentKeysRev;
                    FSharpList<float[]> otherTail1 = obj.recentKeysRev;
                    int num1 = tail_cons1.CompareTo((object)otherTail1, LanguagePrimitives.GenericComparer);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    FSharpList<float[]> tail_cons2 = this.recentValuesRev;
                    FSharpList<float[]> otherTail2 = obj.recentValuesRev;
                    int num2 = tail_cons2.CompareTo((object)otherTail2, LanguagePrimitives.GenericComparer);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    return MemoryHierarchy.compareCacheStateRest(this, obj, null);
                }
                else
                {
                    return 1;
                }
            }

            public int CompareTo(object obj)
            {
                return CompareTo((Cyvivex.MemoryHierarchy.CompressedCacheState)obj);
            }

            /// <summary>
            /// Same order as the typed CompareTo, with the supplied comparer passed to each list
            /// comparison and to compareCacheStateRestWith.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                MemoryHierarchy.CompressedCacheState state = (Cyvivex.MemoryHierarchy.CompressedCacheState)obj;
                if (this == null)
                {
                    return state == null ? 0 : -1;
                }

                if (state != null)
                {
                    FSharpList<MemoryHierarchy.CompressedKvEntry> tail_cons = this.compressedEntriesRev;
                    FSharpList<MemoryHierarchy.CompressedKvEntry> otherTail = state.compressedEntriesRev;
                    int num = tail_cons.CompareTo((object)otherTail, comp);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    FSharpList<float[]> tail_cons1 = this.recentKeysRev;
                    FSharpList<float[]> otherTail1 = state.recentKeysRev;
                    int num1 = tail_cons1.CompareTo((object)otherTail1, comp);
                    if (num1 < 0)
                        return num1;
                    if (num1 > 0)
                        return num1;
                    FSharpList<float[]> tail_cons2 = this.recentValuesRev;
                    FSharpList<float[]> otherTail2 = state.recentValuesRev;
                    int num2 = tail_cons2.CompareTo((object)otherTail2, comp);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    return MemoryHierarchy.compareCacheStateRestWith(this, state, null);
                }
                else
                {
                    return 1;
                }
            }

            /// <summary>
            /// Mixes all seven fields, from maxTokens back to compressedEntriesRev, with the same
            /// constant and shift pattern as CompressedKvEntry. List hashes use the supplied
            /// comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int combined = 0;
                    combined = -1640531527 + (this.maxTokens + ((combined << 6) + (combined >> 2)));
                    combined = -1640531527 + (this.compressionRatio + ((combined << 6) + (combined >> 2)));
                    combined = -1640531527 + (this.compressedCount + ((combined << 6) + (combined >> 2)));
                    combined = -1640531527 + (this.recentCount + ((combined << 6) + (combined >> 2)));
                    combined = -1640531527 + (this.recentValuesRev.GetHashCode(comp) + ((combined << 6) + (combined >> 2)));
                    combined = -1640531527 + (this.recentKeysRev.GetHashCode(comp) + ((combined << 6) + (combined >> 2)));
                    return (-1640531527) + (this.compressedEntriesRev.GetHashCode(comp) + ((combined << 6) + (combined >> 2)));
                }
                else
                {
                    return 0;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two nulls are equal; otherwise the field-by-field check is done by
            /// equalsCacheStateWith.
            /// </summary>
            public bool Equals(MemoryHierarchy.CompressedCacheState obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return MemoryHierarchy.equalsCacheStateWith(this, obj, comp, null);
                }
                else
                {
                    return obj == null;
                }
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                MemoryHierarchy.CompressedCacheState objSelf = this;
                MemoryHierarchy.CompressedCacheState objLeft = obj as MemoryHierarchy.CompressedCacheState;
                if (objLeft != null)
                    return objSelf.Equals(objLeft, comp);
                return false;
            }

            /// <summary>
            /// Checks all seven fields in declaration order: the lists by structural equality, then
            /// the four ints. It stops at the first mismatch.
            /// </summary>
            public bool Equals(MemoryHierarchy.CompressedCacheState obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<MemoryHierarchy.CompressedKvEntry>>(this.compressedEntriesRev, obj.compressedEntriesRev))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<float[]>>(this.recentKeysRev, obj.recentKeysRev))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<float[]>>(this.recentValuesRev, obj.recentValuesRev))
                                {
                                    if (this.recentCount == obj.recentCount)
                                    {
                                        if (this.compressedCount == obj.compressedCount)
                                        {
                                            if (this.compressionRatio == obj.compressionRatio)
                                                return this.maxTokens == obj.maxTokens;
                                            else
                                                return false;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            public sealed override bool Equals(object obj)
            {
                MemoryHierarchy.CompressedCacheState objTyped = obj as MemoryHierarchy.CompressedCacheState;
                if (objTyped != null)
                    return Equals(objTyped);
                return false;
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class InMemoryRetrievalStore : Types.IRetrievalStore
        {
            /// <summary>
            /// Passed as the last constructor argument of every chunk this store returns.
            /// </summary>
            internal string source;

            /// <summary>
            /// Private lock shared by Retrieve and Index, so a query never runs while the list is
            /// being replaced.
            /// </summary>
            internal object syncRoot;

            /// <summary>
            /// Indexed chunks in insertion order; the second tuple element is the embedding scored
            /// against the query.
            /// </summary>
            internal FSharpList<Tuple<string, float[]>> entries;

            /// <summary>
            /// Starts with no chunks, so Retrieve returns an empty list until Index is called.
            /// </summary>
            public InMemoryRetrievalStore(string source)
            {
                this.source = source;
                this.syncRoot = new object();
                this.entries = FSharpList<Tuple<string, float[]>>.Empty;
            }

            /// Chunks are scored by cosine similarity against the query, best first, at most topK.
            public FSharpList<Types.RetrievedChunk> Retrieve(float[] query, int topK)
            {
                lock (syncRoot)
                {
                    // The LINQ pipeline is lazy, and OfSeq consumes it before the lock is
                    // released. topK is clamped so a negative value yields an empty list.
                    // OrderByDescending is stable, so chunks with equal scores keep their
                    // insertion order. An embedding whose length differs from the query scores 0.
                    return ListModule.OfSeq(System.Linq.Enumerable.Take(
                        System.Linq.Enumerable.OrderByDescending(
                            System.Linq.Enumerable.Select(entries, e => new Types.RetrievedChunk(e.Item1, e.Item2, cosineSimilarity(query, e.Item2), source)),
                            c => c.Score),
                        Math.Max(0, topK)));
                }
            }

            /// Appends the chunks after the ones already indexed.
            public void Index(Tuple<string, float[]>[] chunks)
            {
                lock (syncRoot)
                {
                    // Builds a new list that copies the existing nodes and appends the new chunks.
                    // The field is swapped under the lock, so readers see either the old list or
                    // the new one.
                    entries = ListModule.Append(entries, ListModule.OfArray(chunks));
                }
            }
        }

        /// <summary>
        /// Precondition: at least two vectors, which attentionWeightedPool ensures; Max throws on
        /// an empty sequence. Each vector gets a raw score in [0,1] from four parts. 0.35 weights
        /// its direction match with the centroid, clamped at 0, and 0.35 its norm over the largest
        /// norm. 0.2 weights its distance from the centroid over the largest distance, and 0.1 its
        /// position. Softmax over scores in [0,1] keeps weights within a factor of e ≈ 2.72 of each
        /// other, and the output is their weighted sum.
        /// </summary>
        internal static float[] attentionWeightedPoolCore(Microsoft.FSharp.Collections.FSharpList<float[]> vectors, float[] first, Unit unitVar)
        {
            // first is used only for its length, which sets the output dimension.
            int dim = first.Length;
            float[] centroid = meanPool(vectors);
            float[] normalizedCentroid = safeNormalize(centroid);
            float[] norms = ListModule.ToArray<float>(ListModule.Map<float[], float>(FSharpFunc<float[], float>.FromConverter((vector) => l2Norm(vector)), vectors));
            // The 1e-6 floor keeps the divisions below finite when every vector is all zeros.
            float maxNorm = Math.Max(1E-06f, System.Linq.Enumerable.Max(norms));
            float[] deviations = ListModule.ToArray<float>(ListModule.Map<float[], float>(FSharpFunc<float[], float>.FromConverter((vector) => distanceFrom(centroid, vector)), vectors));
            // The same floor covers identical vectors, whose distances from the centroid are all
            // 0.
            float maxDeviation = Math.Max(1E-06f, System.Linq.Enumerable.Max(deviations));
            float[] scores = softmax(ArrayModule.MapIndexed<float[], float>(FSharpFunc<Int32, FSharpFunc<float[], float>>.FromConverter((index) => FSharpFunc<float[], float>.FromConverter((vector) =>
            {
                float[] normalized = safeNormalize(vector);
                // Clamping at 0 stops vectors pointing away from the centroid from lowering the
                // score below neutral.
                float centroidScore = Math.Max(0.0f, dotProduct(normalized, normalizedCentroid));
                float normScore = norms[index] / maxNorm;
                float deviationScore = deviations[index] / maxDeviation;
                // Later list positions score higher: with 4 vectors the values are 0.25, 0.5, 0.75
                // and 1.0.
                float recencyScore = (float)(index + 1) / (float)vectors.Length;
                // Example: parts 1, 0.5, 0 and 0.25 give 0.35 + 0.175 + 0 + 0.025 = 0.55.
                return 0.35f * centroidScore + 0.35f * normScore + 0.2f * deviationScore + 0.1f * recencyScore;
            })), ListModule.ToArray<float[]>(vectors)));
            // Starts from zeros; each vector adds its weight times its first dim elements, so
            // every vector must be at least dim long.
            float[] result = ArrayModule.ZeroCreate<float>(dim);
            ArrayModule.IterateIndexed<float[]>(FSharpFunc<Int32, FSharpFunc<float[], Unit>>.FromConverter((index) => FSharpFunc<float[], Unit>.FromConverter((vector) =>
            {
                for (int j = 0; j < dim; j++)
                    result[j] = result[j] + scores[index] * vector[j];
                // null is the Unit value the F# iteration callback must return.
                return null;
            })), ListModule.ToArray<float[]>(vectors));
            return result;
        }
    }
}
