/*
 * Gives four immutable record types structural equality, hashing and ordering: a lemma tied to a
 * language and synset, a WordNet database made of a synset map, two lemma indexes and two counts,
 * a token's synset mapping, and coverage statistics. Equality and comparison check the fields in
 * one fixed order and stop at the first difference, while hashing walks the same fields in reverse
 * and mixes each into a shift-and-add accumulator. Each overload without a comparer either passes
 * the F# generic comparer or uses the fields' own equality, so both paths visit the same fields.
 * Object-typed Equals return false for any other type, whereas object-typed CompareTo casts and
 * throws InvalidCastException on a wrong type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types
{
    public sealed partial class MultiLingualLemma : IEquatable<MultiLingualLemma>, IStructuralEquatable
    {
        /// <summary>
        /// Fields are mixed in reverse order: _synset first, then _language, then _lemma. Each step adds the
        /// field hash to (hash &lt;&lt; 6) + (hash &gt;&gt; 2), plus a fixed constant. For example,
        /// with hash = 4 the shift term is 256 + 1 = 257. Overflow wraps silently.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            Types.SynsetId synsetId = _synset;
            // Starting from hash = 0 the shift term is 0, so after this step hash is just
            // -1640531527 plus the hash of _synset.
            hash = -1640531527 + (synsetId.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((_language == null ? 0 : _language.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((_lemma == null ? 0 : _lemma.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            // Passing the F# generic equality comparer makes this value match GetHashCode(comp)
            // called with that comparer, so both hash paths agree for the same lemma.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(MultiLingualLemma obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }
            // Strings are compared ordinally, and null equals only null. Checking them before _synset
            // changes only where the check stops, not the result.
            if (!string.Equals(_lemma, obj._lemma))
            {
                return false;
            }
            if (!string.Equals(_language, obj._language))
            {
                return false;
            }
            Types.SynsetId synsetId = _synset;
            return synsetId.Equals(obj._synset, comp);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // The as cast gives null both for a null argument and for an object of another type,
            // so either case falls through to false instead of throwing.
            MultiLingualLemma other = obj as MultiLingualLemma;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// The same field checks as the comparer overload, except that _synset uses its own Equals.
        /// </summary>
        public bool Equals(MultiLingualLemma obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!string.Equals(_lemma, obj._lemma))
            {
                return false;
            }
            if (!string.Equals(_language, obj._language))
            {
                return false;
            }
            Types.SynsetId synsetId = _synset;
            return synsetId.Equals(obj._synset);
        }

        public sealed override bool Equals(object obj)
        {
            MultiLingualLemma other = obj as MultiLingualLemma;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Within this class the five fields are assigned only by the constructor, and every one of
    /// them takes part in equality, hashing and ordering, so two databases match only if all three
    /// collections and both counts match.
    /// </summary>
    [Serializable]
    public sealed class WordNetDb : IEquatable<WordNetDb>, IStructuralEquatable, IComparable<WordNetDb>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// F# Map keeps its entries sorted by key, so comparing and hashing two maps walks them in
        /// key order regardless of insertion order.
        /// </summary>
        internal FSharpMap<SynsetId, Synset> synsets;
        /// <summary>
        /// A lemma that appears in several synsets has one entry here whose list holds all of their
        /// ids, and the order of that list affects equality and comparison.
        /// </summary>
        internal FSharpMap<string, FSharpList<SynsetId>> lemmaIndex;
        /// <summary>
        /// The key is a Tuple of two strings that is compared item by item, so an entry is found
        /// only when both strings match exactly.
        /// </summary>
        internal FSharpMap<Tuple<string, string>, FSharpList<SynsetId>> multiLingualIndex;
        /// <summary>
        /// Stored as passed in; nothing here checks it against the size of synsets, and equality
        /// compares it separately from the map.
        /// </summary>
        internal int synsetCount;
        internal int lemmaCount;
        public FSharpMap<SynsetId, Synset> Synsets { get { return synsets; } }
        public FSharpMap<string, FSharpList<SynsetId>> LemmaIndex { get { return lemmaIndex; } }
        public FSharpMap<Tuple<string, string>, FSharpList<SynsetId>> MultiLingualIndex { get { return multiLingualIndex; } }
        public int SynsetCount { get { return synsetCount; } }
        public int LemmaCount { get { return lemmaCount; } }
        public WordNetDb(FSharpMap<SynsetId, Synset> synsets, FSharpMap<string, FSharpList<SynsetId>> lemmaIndex, FSharpMap<Tuple<string, string>, FSharpList<SynsetId>> multiLingualIndex, int synsetCount, int lemmaCount)
        {
            // References are stored without null or consistency checks, so a null map surfaces
            // only later, inside comparison or hashing.
            this.synsets = synsets; this.lemmaIndex = lemmaIndex; this.multiLingualIndex = multiLingualIndex; this.synsetCount = synsetCount; this.lemmaCount = lemmaCount;
        }

        public override string ToString()
        {
            // The F# "%+A" format prints the record structurally with field names, which here
            // includes the contents of all three collections.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WordNetDb, string>>(new PrintfFormat<FSharpFunc<WordNetDb, string>, Unit, string, string, WordNetDb>("%+A")).Invoke(this);
        }

        /// <summary>
        /// A null argument returns 1, so any instance sorts after null.
        /// </summary>
        public int CompareTo(WordNetDb obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return CompareFields(obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            // A null argument casts to null and yields 1 through the typed overload, while an
            // object of another type throws InvalidCastException.
            return CompareTo((WordNetDb)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            WordNetDb other = (WordNetDb)obj;
            if (other == null)
            {
                return 1;
            }
            return CompareFields(other, comp);
        }

        /// <summary>
        /// The maps decide first and the counts act only as tie-breakers. For example, two
        /// databases with equal maps and indexes but synsetCount 10 and 12 give a negative result
        /// from the fourth check.
        /// </summary>
        private int CompareFields(WordNetDb other, IComparer comp)
        {
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpMap<SynsetId, Synset>>(comp, synsets, other.synsets);
            if (result != 0)
            {
                return result;
            }
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpMap<string, FSharpList<SynsetId>>>(comp, lemmaIndex, other.lemmaIndex);
            if (result != 0)
            {
                return result;
            }
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpMap<Tuple<string, string>, FSharpList<SynsetId>>>(comp, multiLingualIndex, other.multiLingualIndex);
            if (result != 0)
            {
                return result;
            }
            result = synsetCount.CompareTo(other.synsetCount);
            if (result != 0)
            {
                return result;
            }
            return lemmaCount.CompareTo(other.lemmaCount);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // The counts are mixed first because hashing runs in reverse field order. For example,
            // lemmaCount = 5 leaves hash at -1640531527 + 5 = -1640531522 before synsetCount is
            // added; any overflow wraps.
            hash = -1640531527 + (lemmaCount + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (synsetCount + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<Tuple<string, string>, FSharpList<SynsetId>>>(comp, multiLingualIndex) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<string, FSharpList<SynsetId>>>(comp, lemmaIndex) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<SynsetId, Synset>>(comp, synsets) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(WordNetDb obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }
            // The && chain short-circuits, so the counts are compared only once all three
            // collections are equal, and comp is handed down for the elements inside each map.
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<SynsetId, Synset>>(comp, synsets, obj.synsets)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<string, FSharpList<SynsetId>>>(comp, lemmaIndex, obj.lemmaIndex)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpMap<Tuple<string, string>, FSharpList<SynsetId>>>(comp, multiLingualIndex, obj.multiLingualIndex)
                && synsetCount == obj.synsetCount
                && lemmaCount == obj.lemmaCount;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            WordNetDb other = obj as WordNetDb;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        public bool Equals(WordNetDb obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Same fields in the same order as the comparer overload, but using F# equality
            // directly on the collections instead of a supplied comparer.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<SynsetId, Synset>>(synsets, obj.synsets)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<string, FSharpList<SynsetId>>>(lemmaIndex, obj.lemmaIndex)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpMap<Tuple<string, string>, FSharpList<SynsetId>>>(multiLingualIndex, obj.multiLingualIndex)
                && synsetCount == obj.synsetCount
                && lemmaCount == obj.lemmaCount;
        }

        public sealed override bool Equals(object obj)
        {
            WordNetDb other = obj as WordNetDb;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Pairs a token's id and word with a list of synset ids. The list is compared element by
    /// element, so the same ids in a different order make two mappings unequal.
    /// </summary>
    [Serializable]
    public sealed class TokenSynsetMapping : IEquatable<TokenSynsetMapping>, IStructuralEquatable, IComparable<TokenSynsetMapping>, IComparable, IStructuralComparable
    {
        internal int tokenId;
        internal string word;
        internal FSharpList<SynsetId> synsetIds;
        public int TokenId { get { return tokenId; } }
        public string Word { get { return word; } }
        public FSharpList<SynsetId> SynsetIds { get { return synsetIds; } }
        public TokenSynsetMapping(int tokenId, string word, FSharpList<SynsetId> synsetIds)
        {
            this.tokenId = tokenId; this.word = word; this.synsetIds = synsetIds;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TokenSynsetMapping, string>>(new PrintfFormat<FSharpFunc<TokenSynsetMapping, string>, Unit, string, string, TokenSynsetMapping>("%+A")).Invoke(this);
        }

        public int CompareTo(TokenSynsetMapping obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return CompareFields(obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((TokenSynsetMapping)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            TokenSynsetMapping other = (TokenSynsetMapping)obj;
            if (other == null)
            {
                return 1;
            }
            return CompareFields(other, comp);
        }

        /// <summary>
        /// The first difference wins. For example, tokenId 2 against 5 is negative before the words
        /// are looked at. With equal ids, "cat" against "Cat" is positive because the ordinal code
        /// of 'c' (99) exceeds that of 'C' (67), and a null word sorts before any non-null word.
        /// </summary>
        private int CompareFields(TokenSynsetMapping other, IComparer comp)
        {
            int result = tokenId.CompareTo(other.tokenId);
            if (result != 0)
            {
                return result;
            }
            result = string.CompareOrdinal(word, other.word);
            if (result != 0)
            {
                return result;
            }
            // F# list comparison goes element by element with comp, and a list that is a prefix of
            // the other sorts first, so [a] comes before [a; b].
            return synsetIds.CompareTo(other.synsetIds, comp);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // synsetIds is dereferenced without a null check, so it must be non-null for hashing,
            // equality and comparison to work; the empty F# list is a real value and hashes
            // normally.
            hash = -1640531527 + (synsetIds.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            // A null word adds 0. Because string hash codes are randomized per process on .NET
            // Core, this hash is not stable across runs and should not be persisted.
            hash = -1640531527 + ((word == null ? 0 : word.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (tokenId + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(TokenSynsetMapping obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }
            // The integer id is checked first, so the string and list comparisons run only for
            // mappings that share a token id.
            return tokenId == obj.tokenId
                && string.Equals(word, obj.word)
                && synsetIds.Equals(obj.synsetIds, comp);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            TokenSynsetMapping other = obj as TokenSynsetMapping;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        public bool Equals(TokenSynsetMapping obj)
        {
            if (obj == null)
            {
                return false;
            }
            return tokenId == obj.tokenId
                && string.Equals(word, obj.word)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<SynsetId>>(synsetIds, obj.synsetIds);
        }

        public sealed override bool Equals(object obj)
        {
            TokenSynsetMapping other = obj as TokenSynsetMapping;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    [Serializable]
    public sealed partial class SemanticCoverageStats : IEquatable<SemanticCoverageStats>, IStructuralEquatable, IComparable<SemanticCoverageStats>, IComparable, IStructuralComparable
    {
        internal int totalTokens;
        internal int mappedTokens;
        /// <summary>
        /// Stored as passed; nothing here derives it from mappedTokens and totalTokens, so it can
        /// disagree with them.
        /// </summary>
        internal double coverageRatio;
        internal int totalSynsets;
        /// <summary>
        /// The order of this list matters: the same languages in a different order make two stats
        /// unequal and change how they compare.
        /// </summary>
        internal FSharpList<string> languages;
        public int TotalTokens { get { return totalTokens; } }
        public int MappedTokens { get { return mappedTokens; } }
        public double CoverageRatio { get { return coverageRatio; } }
        public int TotalSynsets { get { return totalSynsets; } }
        public FSharpList<string> Languages { get { return languages; } }
        public SemanticCoverageStats(int totalTokens, int mappedTokens, double coverageRatio, int totalSynsets, FSharpList<string> languages)
        {
            // Values are stored without range checks, so mappedTokens above totalTokens or a ratio
            // outside 0 to 1 is accepted as given.
            this.totalTokens = totalTokens; this.mappedTokens = mappedTokens; this.coverageRatio = coverageRatio; this.totalSynsets = totalSynsets; this.languages = languages;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SemanticCoverageStats, string>>(new PrintfFormat<FSharpFunc<SemanticCoverageStats, string>, Unit, string, string, SemanticCoverageStats>("%+A")).Invoke(this);
        }

        public int CompareTo(SemanticCoverageStats obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return CompareFields(obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((SemanticCoverageStats)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            SemanticCoverageStats other = (SemanticCoverageStats)obj;
            if (other == null)
            {
                return 1;
            }
            return CompareFields(other, comp);
        }

        private int CompareFields(SemanticCoverageStats other, IComparer comp)
        {
            int result = totalTokens.CompareTo(other.totalTokens);
            if (result != 0)
            {
                return result;
            }
            result = mappedTokens.CompareTo(other.mappedTokens);
            if (result != 0)
            {
                return result;
            }
            // The double goes through the supplied comparer rather than Double.CompareTo, so that
            // comparer decides how NaN and signed zeros order.
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, coverageRatio, other.coverageRatio);
            if (result != 0)
            {
                return result;
            }
            result = totalSynsets.CompareTo(other.totalSynsets);
            if (result != 0)
            {
                return result;
            }
            // languages is dereferenced directly and must be non-null. It is compared last,
            // element by element with comp, only after all four numeric fields are equal.
            return languages.CompareTo(other.languages, comp);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + (languages.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (totalSynsets + ((hash << 6) + (hash >> 2)));
            // The ratio is hashed through comp, while the three int fields are added as their raw
            // values before mixing.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, coverageRatio) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (mappedTokens + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (totalTokens + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(SemanticCoverageStats obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }
            // The ratio is compared with ==, so a NaN ratio is never equal, not even to itself
            // under this overload, while 0.0 and -0.0 count as equal.
            return totalTokens == obj.totalTokens
                && mappedTokens == obj.mappedTokens
                && coverageRatio == obj.coverageRatio
                && totalSynsets == obj.totalSynsets
                && languages.Equals(obj.languages, comp);
        }
    }
}
