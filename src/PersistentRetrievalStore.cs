/*
 * Backs a persistent retrieval store. StoredEntry records hold a text, an embedding vector and an
 * optional source, with structural equality, hashing and ordering over all three fields.
 * ToRetrievedChunk scores each entry by cosine similarity against a captured query vector.
 * ScoreDescending orders the resulting chunks from highest to lowest score and puts NaN scores
 * last. Together they let a caller turn stored entries into scored chunks and then rank them.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

#nullable enable annotations

namespace Cyvivex
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class PersistentRetrievalStore
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class StoredEntry : IEquatable<StoredEntry>, IStructuralEquatable, IComparable<StoredEntry>, IComparable, IStructuralComparable
        {
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string? Text { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal float[] Embedding { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal string? Source { get; }

            /// <summary>
            /// The embedding array reference is kept as passed, so later changes to the caller's
            /// array also change this entry's equality and hash.
            /// </summary>
            internal StoredEntry(string text, float[] embedding, string? source)
            {
                Text = text;
                Embedding = embedding;
                Source = source;
            }

            public override string ToString()
            {
                var format = new PrintfFormat<FSharpFunc<StoredEntry, string>, Unit, string, string, StoredEntry>("%+A");
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<StoredEntry, string>>(format).Invoke(this);
            }

            public int CompareTo(StoredEntry obj)
            {
                return CompareTo(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                // A non-StoredEntry argument throws InvalidCastException. A null argument casts to
                // null and yields 1.
                return CompareTo((StoredEntry)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                return CompareTo((StoredEntry)obj, comp);
            }

            /// <summary>
            /// The order is lexicographic: Text by ordinal comparison, then the embedding, then
            /// Source. For example, an entry with Text "a" precedes one with Text "b" whatever
            /// their embeddings are.
            /// </summary>
            private int CompareTo(StoredEntry obj, IComparer comp)
            {
                // Null sorts before any entry.
                if (obj == null)
                    return 1;

                int num = string.CompareOrdinal(Text, obj.Text);
                if (num != 0)
                    return num;

                int num2 = LanguagePrimitives.GenericComparisonWithComparer(comp, Embedding, obj.Embedding);
                if (num2 != 0)
                    return num2;

                return string.CompareOrdinal(Source, obj.Source);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                unchecked
                {
                    int num = 0;
                    // Folds the fields in the order Source, Embedding, Text, adding each field's
                    // hash and the shifted running value to the constant. The unchecked block lets
                    // this wrap around. Any field added to Equals must also be folded in here.
                    num = -1640531527 + ((Source?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, Embedding) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((Text?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                    return num;
                }
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            internal bool Equals(StoredEntry obj, IEqualityComparer comp)
            {
                return obj != null && string.Equals(Text, obj.Text) &&
                     LanguagePrimitives.GenericEqualityWithComparer(comp, Embedding, obj.Embedding) &&
                     string.Equals(Source, obj.Source);
            }

            public bool Equals(object obj, IEqualityComparer comp) => obj is StoredEntry entry && Equals(entry, comp);

            /// <summary>
            /// GenericEqualityER treats NaN elements as equal to themselves, so an entry with NaN
            /// in its embedding still equals itself. The comparer overload above defers to whatever
            /// comp does instead.
            /// </summary>
            public bool Equals(StoredEntry obj) => obj != null &&
                string.Equals(Text, obj.Text) && LanguagePrimitives.GenericEqualityER(Embedding, obj.Embedding) &&
                string.Equals(Source, obj.Source);

            public override bool Equals(object obj) => obj is StoredEntry entry && Equals(entry);
        }

        /// Orders retrieved chunks by descending score.
        [Serializable]
        internal sealed class ScoreDescending : OptimizedClosures.FSharpFunc<Types.RetrievedChunk, Types.RetrievedChunk, int>
        {
            internal static readonly ScoreDescending Instance = new ScoreDescending();

            /// <summary>
            /// The arguments are swapped so that higher scores sort first. For a.Score=0.9 and
            /// b.Score=0.4, first=0.4 &lt; second=0.9 returns -1, putting a ahead.
            /// </summary>
            public override int Invoke(Types.RetrievedChunk a, Types.RetrievedChunk b)
            {
                float first = b.Score;
                float second = a.Score;
                if (first < second)
                    return -1;
                if (first > second)
                    return 1;
                if (first == second)
                    return 0;
                // Execution reaches here only when at least one score is NaN. If a's score is a
                // number, then b's is NaN, so a goes first and NaN sorts last.
                if (second == second)
                    return -1;
                // Here a's score is NaN: it returns 1 when b's score is a number, and 0 when both
                // are NaN.
                return first == first ? 1 : 0;
            }
        }

        /// Turns a stored entry into a retrieved chunk scored against the query.
        [Serializable]
        internal sealed class ToRetrievedChunk : FSharpFunc<StoredEntry, Types.RetrievedChunk>
        {
            /// <summary>
            /// The same query vector is reused for every entry this closure scores.
            /// </summary>
            public float[] query;

            internal ToRetrievedChunk(float[] query)
            {
                this.query = query;
            }

            public override Types.RetrievedChunk Invoke(StoredEntry e)
            {
                return new Types.RetrievedChunk(e.Text, e.Embedding,
                    MemoryHierarchy.cosineSimilarity(query, e.Embedding), e.Source);
            }
        }
    }
}
