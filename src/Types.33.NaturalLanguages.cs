/*
 * Defines the catalogue of natural-language entries. NaturalLanguageEntry is an immutable record
 * of Code, Name, TokenId, TokenTag and StopWords, ordered, hashed and compared on those five
 * fields in that order. KnownNaturalLanguages exposes read-only lists, dictionaries and sets that
 * forward to static members of Types, plus small function objects that map an entry to one of its
 * keys or to a (key, entry) pair. Two interfaces follow: a store that indexes text chunks paired
 * with float vectors and returns retrieved chunks for a query vector and topK count, and a
 * verifier that scores a candidate string against a prompt.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace Cyvivex
{
    public static partial class Types
    {
        /// <summary>
        /// Module of lookup views over the language catalogue; every property getter forwards to a
        /// Types member and adds no caching, filtering or copying of its own, so all callers see
        /// whatever that member holds.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class KnownNaturalLanguages
        {
            /// <summary>
            /// The full catalogue as an F# list, in the order Types.Languages supplies it.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static FSharpList<NaturalLanguageEntry> languages
            {
                get
                {
                    return Types.Languages;
                }
            }

            /// <summary>
            /// Entries keyed by a string; through IDictionary an absent key makes the indexer throw
            /// KeyNotFoundException, so callers unsure of a key should use TryGetValue.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static IDictionary<string, NaturalLanguageEntry> byCode
            {
                get
                {
                    return Types.ByCode;
                }
            }

            /// <summary>
            /// (key, entry) pairs with a string key, the same shape CodeKeySelector produces;
            /// assembly-internal only.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<Tuple<string, NaturalLanguageEntry>> codeEntryPairs
            {
                get
                {
                    return Types.CodeEntryPairs;
                }
            }

            /// <summary>
            /// Same element type as codeEntryPairs, read from a separate Types member; the two are
            /// not checked against each other here.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<Tuple<string, NaturalLanguageEntry>> codeEntryList
            {
                get
                {
                    return Types.CodeEntryList;
                }
            }

            /// <summary>
            /// Entries keyed by integer token id; same KeyNotFoundException rule on a missing key
            /// as byCode.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static IDictionary<int, NaturalLanguageEntry> byTokenId
            {
                get
                {
                    return Types.ByTokenId;
                }
            }

            /// <summary>
            /// (int, entry) pairs, the shape TokenIdKeySelector produces.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<Tuple<int, NaturalLanguageEntry>> tokenIdEntryPairs
            {
                get
                {
                    return Types.TokenIdEntryPairs;
                }
            }

            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<Tuple<int, NaturalLanguageEntry>> tokenIdEntryList
            {
                get
                {
                    return Types.TokenIdEntryList;
                }
            }

            /// <summary>
            /// Entries keyed by a token-tag string; lookups are on exact string keys as given by
            /// the dictionary's own comparer.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static IDictionary<string, NaturalLanguageEntry> byTokenTag
            {
                get
                {
                    return Types.ByTokenTag;
                }
            }

            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<Tuple<string, NaturalLanguageEntry>> tokenTagEntryPairs
            {
                get
                {
                    return Types.TokenTagEntryPairs;
                }
            }

            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<Tuple<string, NaturalLanguageEntry>> tokenTagEntryList
            {
                get
                {
                    return Types.TokenTagEntryList;
                }
            }

            /// <summary>
            /// Token ids as an F# set, which holds each value once in sorted order, so its count
            /// can be below the length of tokenIdValues if ids repeat there.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static FSharpSet<int> allTokenIds
            {
                get
                {
                    return Types.AllTokenIds;
                }
            }

            /// <summary>
            /// Token ids as a list, the element type TokenIdSelector produces.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<int> tokenIdValues
            {
                get
                {
                    return Types.TokenIdValues;
                }
            }

            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<int> tokenIdList
            {
                get
                {
                    return Types.TokenIdList;
                }
            }

            /// <summary>
            /// Token tags as an F# set, each tag once and sorted ordinally.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static FSharpSet<string> allTokenTags
            {
                get
                {
                    return Types.AllTokenTags;
                }
            }

            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<string> tokenTagValues
            {
                get
                {
                    return Types.TokenTagValues;
                }
            }

            [CompilationMapping(SourceConstructFlags.Value)]
            internal static FSharpList<string> tokenTagList
            {
                get
                {
                    return Types.TokenTagList;
                }
            }

            /// <summary>
            /// Total order used by CompareTo: Code first, then Name, TokenId, TokenTag and finally
            /// StopWords, each decided by the first field that differs; the Unit argument carries
            /// no data.
            /// </summary>
            internal static int CompareEntries(NaturalLanguageEntry @this, NaturalLanguageEntry obj, Unit unitVar)
            {
                // Ordinal comparison ignores culture and compares UTF-16 code units, so "Zh" sorts
                // before "en" because 'Z' (90) is below 'e' (101); null sorts before any non-null
                // string.
                int num = string.CompareOrdinal(@this.Code, obj.Code);
                if (num < 0)
                {
                    return num;
                }
                else if (num > 0)
                {
                    return num;
                }
                int num2 = string.CompareOrdinal(@this.Name, obj.Name);
                if (num2 < 0)
                {
                    return num2;
                }
                else if (num2 > 0)
                {
                    return num2;
                }
                int tokenId = @this.TokenId;
                int tokenId2 = obj.TokenId;
                // Yields exactly -1, 0 or 1 without subtracting, which could overflow: for 5 vs 3
                // it is 1 - 0 = 1, whereas int.MinValue - 1 would wrap to a positive number.
                int num3 = ((tokenId > tokenId2) ? 1 : 0) - ((tokenId < tokenId2) ? 1 : 0);
                if (num3 < 0)
                {
                    return num3;
                }
                else if (num3 > 0)
                {
                    return num3;
                }
                tokenId = string.CompareOrdinal(@this.TokenTag, obj.TokenTag);
                if (tokenId < 0)
                {
                    return tokenId;
                }
                else if (tokenId > 0)
                {
                    return tokenId;
                }
                // Only reached when all four scalar fields match; the stop-word sets are then
                // compared structurally with the default generic comparer.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpSet<string>>(LanguagePrimitives.GenericComparer, @this.StopWords, obj.StopWords);
            }

            /// <summary>
            /// Same five-step chain as CompareEntries, but the supplied comparer is applied to the
            /// stop-word sets; the string fields stay ordinal whatever comparer is passed, so any
            /// change to one method's field order must be made in both.
            /// </summary>
            internal static int CompareEntriesWith(System.Collections.IComparer comp, NaturalLanguageEntry @this, NaturalLanguageEntry objTemp, Unit unitVar)
            {
                int num = string.CompareOrdinal(@this.Code, objTemp.Code);
                if (num < 0)
                {
                    return num;
                }
                else if (num > 0)
                {
                    return num;
                }
                int num2 = string.CompareOrdinal(@this.Name, objTemp.Name);
                if (num2 < 0)
                {
                    return num2;
                }
                else if (num2 > 0)
                {
                    return num2;
                }
                int tokenId = @this.TokenId;
                int tokenId2 = objTemp.TokenId;
                int num3 = ((tokenId > tokenId2) ? 1 : 0) - ((tokenId < tokenId2) ? 1 : 0);
                if (num3 < 0)
                {
                    return num3;
                }
                else if (num3 > 0)
                {
                    return num3;
                }
                tokenId = string.CompareOrdinal(@this.TokenTag, objTemp.TokenTag);
                if (tokenId < 0)
                {
                    return tokenId;
                }
                else if (tokenId > 0)
                {
                    return tokenId;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpSet<string>>(comp, @this.StopWords, objTemp.StopWords);
            }

            /// <summary>
            /// Immutable record of one language; structural equality, hashing and ordering all
            /// cover the same five fields, keeping Equals, GetHashCode and CompareTo consistent
            /// with each other.
            /// </summary>
            [Serializable]
            [CompilationMapping(SourceConstructFlags.RecordType)]
            public sealed class NaturalLanguageEntry : IEquatable<NaturalLanguageEntry>, System.Collections.IStructuralEquatable, IComparable<NaturalLanguageEntry>, IComparable, System.Collections.IStructuralComparable
            {
                /// <summary>
                /// Backing fields are written only in the constructor; the public properties below
                /// are read-only.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal string code;

                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal string name;

                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal int tokenId;

                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal string tokenTag;

                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal FSharpSet<string> stopWords;

                [CompilationMapping(SourceConstructFlags.Field, 0)]
                public string Code
                {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return code;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 1)]
                public string Name
                {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return name;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 2)]
                public int TokenId
                {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return tokenId;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 3)]
                public string TokenTag
                {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return tokenTag;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 4)]
                public FSharpSet<string> StopWords
                {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return stopWords;
                    }
                }

                /// <summary>
                /// DynamicDependency keeps all fields and properties of this type from being
                /// trimmed, so reflection-based formatting such as %+A still finds them.
                /// </summary>
                [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(NaturalLanguageEntry))]
                public NaturalLanguageEntry(string code, string name, int tokenId, string tokenTag, FSharpSet<string> stopWords)
                {
                    // Arguments are stored unchecked; null strings or a null set are accepted, and
                    // comparison and equality then treat null as a value.
                    this.code = code;
                    this.name = name;
                    this.tokenId = tokenId;
                    this.tokenTag = tokenTag;
                    this.stopWords = stopWords;
                }

                public override string ToString()
                {
                    // Formats with %+A, which prints the record structurally with each field name
                    // and value.
                    return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<NaturalLanguageEntry, string>, Unit, string, string, NaturalLanguageEntry>("%+A")).Invoke(this);
                }

                public int CompareTo(NaturalLanguageEntry obj)
                {
                    // A null argument sorts before any entry: a non-null this against null returns
                    // 1.
                    return this != null ? ((obj != null) ? KnownNaturalLanguages.CompareEntries(this, obj, null) : 1) : ((obj != null) ? -1 : 0);
                }

                public int CompareTo(object obj)
                {
                    // The cast throws InvalidCastException when obj is not a NaturalLanguageEntry;
                    // a null obj passes the cast and yields 1.
                    return CompareTo((NaturalLanguageEntry)obj);
                }

                public int CompareTo(object obj, System.Collections.IComparer comp)
                {
                    NaturalLanguageEntry naturalLanguageEntry = (NaturalLanguageEntry)obj;
                    // Structural-comparison path; forwards comp to CompareEntriesWith, which uses
                    // it only for the stop-word sets.
                    return this != null ? ((naturalLanguageEntry != null) ? KnownNaturalLanguages.CompareEntriesWith(comp, this, naturalLanguageEntry, null) : 1) : ((naturalLanguageEntry != null) ? -1 : 0);
                }

                /// <summary>
                /// Folds the five fields into one int, starting from 0 and taking them in reverse
                /// order (StopWords, TokenTag, TokenId, Name, Code); each step adds a fixed
                /// constant, the field's hash, and the running value shifted left 6 plus shifted
                /// right 2.
                /// </summary>
                public int GetHashCode(System.Collections.IEqualityComparer comp)
                {
                    if (this != null)
                    {
                        int num = 0;
                        // Worked step: from num = 4 the mix term is (4 << 6) + (4 >> 2) = 256 + 1
                        // = 257; on this first step num is 0, so only the constant and the set's
                        // hash count.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpSet<string>>(comp, stopWords) + ((num << 6) + (num >> 2)));
                        // Null strings contribute 0. String hashes can differ between processes on
                        // .NET Core, so this value should not be stored or sent elsewhere.
                        num = -1640531527 + (((tokenTag != null) ? ((object)tokenTag).GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (tokenId + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (((name != null) ? ((object)name).GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                        num = -1640531527 + (((code != null) ? ((object)code).GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    return 0;
                }

                public sealed override int GetHashCode()
                {
                    // Default hash uses the generic equality comparer for the stop-word set,
                    // matching the comparer-free Equals below.
                    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                }

                public bool Equals(NaturalLanguageEntry obj, System.Collections.IEqualityComparer comp)
                {
                    // True only when all five fields match; strings use ordinal equality and the
                    // stop-word sets use the supplied comparer.
                    return this != null ? (obj != null) && (string.Equals(code, obj.code) && (string.Equals(name, obj.name) && (tokenId == obj.tokenId && (string.Equals(tokenTag, obj.tokenTag) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpSet<string>>(comp, stopWords, obj.stopWords))))) : obj == null;
                }

                public bool Equals(object obj, System.Collections.IEqualityComparer comp)
                {
                    // The as-cast gives null for a value of any other type, so such a value is
                    // never equal.
                    NaturalLanguageEntry naturalLanguageEntry = obj as NaturalLanguageEntry;
                    return naturalLanguageEntry != null && Equals(naturalLanguageEntry, comp);
                }

                public bool Equals(NaturalLanguageEntry obj)
                {
                    // Same field checks as the comparer overload, but the stop-word sets use the
                    // library's ER equality, the mode used by default Equals.
                    return this != null ? (obj != null) && (string.Equals(code, obj.code) && (string.Equals(name, obj.name) && (tokenId == obj.tokenId && (string.Equals(tokenTag, obj.tokenTag) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpSet<string>>(stopWords, obj.stopWords))))) : obj == null;
                }

                public sealed override bool Equals(object obj)
                {
                    NaturalLanguageEntry naturalLanguageEntry = obj as NaturalLanguageEntry;
                    // Unequal for null or any object that is not a NaturalLanguageEntry,
                    // consistent with GetHashCode above.
                    return naturalLanguageEntry != null && Equals(naturalLanguageEntry);
                }
            }

            /// <summary>
            /// Function object mapping an entry to (Code, entry); stateless, so the single Instance
            /// can be shared.
            /// </summary>
            [Serializable]
            internal sealed class CodeKeySelector : FSharpFunc<NaturalLanguageEntry, Tuple<string, NaturalLanguageEntry>>
            {
                [System.Diagnostics.DebuggerNonUserCode]
                internal CodeKeySelector()
                {
                }

                public override Tuple<string, NaturalLanguageEntry> Invoke(NaturalLanguageEntry e)
                {
                    return new Tuple<string, NaturalLanguageEntry>(e.Code, e);
                }

                /// <summary>
                /// Shared instance; callers use this rather than constructing new selectors.
                /// </summary>
                internal static readonly CodeKeySelector Instance = new CodeKeySelector();
            }

            /// <summary>
            /// Function object mapping an entry to (TokenId, entry), the element shape of
            /// tokenIdEntryPairs.
            /// </summary>
            [Serializable]
            internal sealed class TokenIdKeySelector : FSharpFunc<NaturalLanguageEntry, Tuple<int, NaturalLanguageEntry>>
            {
                [System.Diagnostics.DebuggerNonUserCode]
                internal TokenIdKeySelector()
                {
                }

                public override Tuple<int, NaturalLanguageEntry> Invoke(NaturalLanguageEntry e)
                {
                    return new Tuple<int, NaturalLanguageEntry>(e.TokenId, e);
                }

                internal static readonly TokenIdKeySelector Instance = new TokenIdKeySelector();
            }

            /// <summary>
            /// Function object mapping an entry to (TokenTag, entry), the element shape of
            /// tokenTagEntryPairs.
            /// </summary>
            [Serializable]
            internal sealed class TokenTagKeySelector : FSharpFunc<NaturalLanguageEntry, Tuple<string, NaturalLanguageEntry>>
            {
                [System.Diagnostics.DebuggerNonUserCode]
                internal TokenTagKeySelector()
                {
                }

                public override Tuple<string, NaturalLanguageEntry> Invoke(NaturalLanguageEntry e)
                {
                    return new Tuple<string, NaturalLanguageEntry>(e.TokenTag, e);
                }

                internal static readonly TokenTagKeySelector Instance = new TokenTagKeySelector();
            }

            /// <summary>
            /// Function object projecting an entry to its TokenId, the element type of
            /// tokenIdValues and allTokenIds.
            /// </summary>
            [Serializable]
            internal sealed class TokenIdSelector : FSharpFunc<NaturalLanguageEntry, int>
            {
                [System.Diagnostics.DebuggerNonUserCode]
                internal TokenIdSelector()
                {
                }

                public override int Invoke(NaturalLanguageEntry e)
                {
                    return e.TokenId;
                }

                internal static readonly TokenIdSelector Instance = new TokenIdSelector();
            }

            /// <summary>
            /// Function object projecting an entry to its TokenTag, the element type of
            /// tokenTagValues and allTokenTags.
            /// </summary>
            [Serializable]
            internal sealed class TokenTagSelector : FSharpFunc<NaturalLanguageEntry, string>
            {
                [System.Diagnostics.DebuggerNonUserCode]
                internal TokenTagSelector()
                {
                }

                public override string Invoke(NaturalLanguageEntry e)
                {
                    return e.TokenTag;
                }

                internal static readonly TokenTagSelector Instance = new TokenTagSelector();
            }
        }

        /// <summary>
        /// Contract for a vector store: chunks go in through Index as (text, vector) pairs, and
        /// Retrieve returns an F# list of RetrievedChunk for a query vector.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public interface IRetrievalStore
        {
            /// <summary>
            /// The argument counts mark Retrieve as taking query and topK as two separate curried
            /// arguments when called from F#.
            /// </summary>
            [CompilationArgumentCounts(new int[] { 1, 1 })]
            FSharpList<RetrievedChunk> Retrieve(float[] query, int topK);

            /// <summary>
            /// Takes chunks as an array of (string, float[]) tuples; the interface places no rule
            /// on vector length or duplicate strings.
            /// </summary>
            void Index(Tuple<string, float[]>[] chunks);
        }

        /// <summary>
        /// Contract for scoring a candidate string against a prompt.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public interface IVerifier
        {
            /// <summary>
            /// Returns a float score for the pair; the interface fixes no range or meaning, so
            /// implementations define it.
            /// </summary>
            [CompilationArgumentCounts(new int[] { 1, 1 })]
            float Score(string prompt, string candidate);
        }
    }
}
