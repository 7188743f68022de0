/*
 * Defines immutable value types for two areas: curriculum data mixing (how stages transition, a
 * schedule pairing stages with a transition mode, and the formats of source data) and WordNet
 * (part of speech, pointer relation, synset identity, pointers and synsets). The sum types keep an
 * integer tag. Cases without data are shared instances, and cases with data are nested subclasses,
 * so every tag test, comparison and equality check reads the tag first and casts to the subclass
 * only when the tag says it carries a value. Records compare field by field in declaration order
 * and hash in reverse order, folding each field hash into a running value with shifts and a fixed
 * constant. A Synset holds SynsetPointer values that each name a SynsetId, so ordering and
 * equality of synsets cascade down through pointers to ids and parts of speech.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types
{
    // ---- Data mixture ----------------------------------------------------------------------

    /// <summary>
    /// How a curriculum moves from one stage to the next: HardSwitch and LinearBlend are shared
    /// instances, SigmoidBlend carries its steepness. Cases order by tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial class TransitionMode : IEquatable<TransitionMode>, IStructuralEquatable, IComparable<TransitionMode>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Each constant matches the integer a case passes to the base constructor (SigmoidBlend
        /// passes 2). CompareTo orders cases by subtracting these numbers, so renumbering changes
        /// the sort order as well as the Tag values callers may switch on.
        /// </summary>
        public static class Tags
        {
            public const int HardSwitch = 0;
            public const int LinearBlend = 1;
            public const int SigmoidBlend = 2;
        }

        /// <summary>
        /// This is the tag of this instance, set once at construction; every Is* property,
        /// comparison and equality check branches on it rather than on the runtime type.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// The payload-free cases are single shared instances handed out by the HardSwitch and
        /// LinearBlend properties; equality still goes by tag, so another instance with the same
        /// tag would also compare equal.
        /// </summary>
        internal static readonly TransitionMode _unique_HardSwitch = new TransitionMode(0);
        internal static readonly TransitionMode _unique_LinearBlend = new TransitionMode(1);

        /// <summary>
        /// The constructor is internal, so code outside the assembly gets values only through the
        /// static properties and NewSigmoidBlend, which keeps each tag paired with the right class.
        /// </summary>
        internal TransitionMode(int tag)
        {
            _tag = tag;
        }

        [Serializable]
        public class SigmoidBlend : TransitionMode
        {
            /// <summary>
            /// The steepness is stored as given; nothing here checks its sign or range.
            /// </summary>
            internal readonly float _steepness;

            /// <summary>
            /// It passes tag 2 so that base-class code can test the tag and then cast this instance
            /// to SigmoidBlend.
            /// </summary>
            internal SigmoidBlend(float steepness) : base(2)
            {
                _steepness = steepness;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public float steepness => _steepness;
        }

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TransitionMode HardSwitch => _unique_HardSwitch;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static TransitionMode LinearBlend => _unique_LinearBlend;

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static TransitionMode NewSigmoidBlend(float steepness) => new SigmoidBlend(steepness);

        public bool IsHardSwitch => _tag == 0;
        public bool IsLinearBlend => _tag == 1;
        public bool IsSigmoidBlend => _tag == 2;

        public override string ToString()
        {
            // It renders through F# structured %+A formatting, so the text shows the case name
            // and, for SigmoidBlend, its steepness.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TransitionMode, string>, Unit, string, string, TransitionMode>("%+A")).Invoke(this);
        }

        /// <summary>
        /// It delegates to the comparer overload with the F# generic comparer, although that
        /// overload does not use the comparer it receives.
        /// </summary>
        public int CompareTo(TransitionMode obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((TransitionMode)obj);

        /// <summary>
        /// It orders by tag difference first, so HardSwitch (0) against SigmoidBlend (2) gives 0 -
        /// 2 = -2 and sorts first. Two blends compare by float steepness, so a steepness of 2 sorts
        /// before 5. A null argument gives 1, and a non-TransitionMode object throws at the cast.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (TransitionMode)obj;
            if (other is null) return 1;
            if (_tag != other._tag) return _tag - other._tag;
            // Only SigmoidBlend carries a value; the shared cases are equal within their tag.
            if (_tag == 2) return ((SigmoidBlend)this)._steepness.CompareTo(((SigmoidBlend)other)._steepness);
            return 0;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // For SigmoidBlend the hash mixes the steepness hash with a term built from tag 2. The
            // shared cases hash to their tag alone, so HardSwitch gives 0 and LinearBlend gives 1.
            // The comparer argument is ignored.
            if (_tag == 2) return -1640531527 + (((SigmoidBlend)this)._steepness.GetHashCode() + ((2 << 6) + (2 >> 2)));
            return _tag;
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// It ignores the comparer and falls back to plain tag-and-steepness equality.
        /// </summary>
        public bool Equals(TransitionMode obj, IEqualityComparer comp) => Equals(obj);

        public bool Equals(object obj, IEqualityComparer comp) => obj is TransitionMode other && Equals(other);

        /// <summary>
        /// A null argument or a different tag is unequal. Within tag 2 the steepness values are
        /// compared with ==, and the shared cases are equal as soon as their tags match.
        /// </summary>
        public bool Equals(TransitionMode obj)
        {
            if (obj is null || _tag != obj._tag) return false;
            if (_tag == 2) return ((SigmoidBlend)this)._steepness == ((SigmoidBlend)obj)._steepness;
            return true;
        }

        public sealed override bool Equals(object obj) => obj is TransitionMode other && Equals(other);
    }

    /// <summary>
    /// A curriculum: stages sorted by start step and the mode used to move between them.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class CurriculumSchedule : IEquatable<CurriculumSchedule>, IStructuralEquatable, IComparable<CurriculumSchedule>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The stage list is kept exactly as passed; this class neither sorts nor checks it.
        /// </summary>
        internal readonly FSharpList<CurriculumStage> _stages;
        /// <summary>
        /// This one mode governs every stage change in the schedule. Comparison, hashing and
        /// equality call methods on it directly, so it must be non-null.
        /// </summary>
        internal readonly TransitionMode _transitionMode;

        /// <summary>
        /// Both arguments are stored as they are; an F# list is immutable, so the caller cannot add
        /// or remove stages afterwards.
        /// </summary>
        public CurriculumSchedule(FSharpList<CurriculumStage> stages, TransitionMode transitionMode)
        {
            _stages = stages;
            _transitionMode = transitionMode;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpList<CurriculumStage> stages => _stages;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public TransitionMode transitionMode => _transitionMode;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CurriculumSchedule, string>, Unit, string, string, CurriculumSchedule>("%+A")).Invoke(this);
        }

        public int CompareTo(CurriculumSchedule obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((CurriculumSchedule)obj);

        /// <summary>
        /// It compares the stage lists structurally with the given comparer first, element by
        /// element as F# lists compare, and only on a tie falls back to the transition mode. Two
        /// schedules with identical stages therefore order by mode tag, so HardSwitch comes before
        /// LinearBlend.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (CurriculumSchedule)obj;
            if (other is null) return 1;
            int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _stages, other._stages);
            if (num != 0) return num;
            return _transitionMode.CompareTo(other._transitionMode, comp);
        }

        /// <summary>
        /// It mixes the transition-mode hash first and the stage-list hash second, each step adding
        /// the new hash to the running value shifted left 6 and right 2 plus a fixed constant.
        /// Swapping the two steps would change every hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (_transitionMode.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _stages) + ((num << 6) + (num >> 2)));
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// A null argument is unequal. The stage lists are compared with the supplied comparer and
        /// the mode with TransitionMode equality, which ignores the comparer; both must match.
        /// </summary>
        public bool Equals(CurriculumSchedule obj, IEqualityComparer comp)
        {
            if (obj is null) return false;
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _stages, obj._stages)
                && _transitionMode.Equals(obj._transitionMode, comp);
        }

        public bool Equals(object obj, IEqualityComparer comp) => obj is CurriculumSchedule other && Equals(other, comp);

        /// <summary>
        /// It uses the F# equivalence-relation form of generic equality on the stage list, where
        /// float values inside the stages follow ER rules and NaN counts as equal to NaN.
        /// </summary>
        public bool Equals(CurriculumSchedule obj)
        {
            if (obj is null) return false;
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_stages, obj._stages)
                && _transitionMode.Equals(obj._transitionMode);
        }

        public sealed override bool Equals(object obj) => obj is CurriculumSchedule other && Equals(other);
    }

    /// <summary>
    /// The kind of data a source holds. Code carries its language name; the others are shared
    /// instances.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial class DataFormat : IEquatable<DataFormat>, IStructuralEquatable, IComparable<DataFormat>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The tag numbers fix the order used by CompareTo, so Epub sorts before every other format
        /// and Code after all of them.
        /// </summary>
        public static class Tags
        {
            public const int Epub = 0;
            public const int Markdown = 1;
            public const int PlainText = 2;
            public const int Jsonl = 3;
            public const int TokenizedBin = 4;
            public const int Parquet = 5;
            public const int Code = 6;
        }

        internal readonly int _tag;

        /// <summary>
        /// The six payload-free formats are shared instances. NewCode creates a fresh Code on each
        /// call, so equal Code values are usually distinct objects and must be compared with
        /// Equals.
        /// </summary>
        internal static readonly DataFormat _unique_Epub = new DataFormat(0);
        internal static readonly DataFormat _unique_Markdown = new DataFormat(1);
        internal static readonly DataFormat _unique_PlainText = new DataFormat(2);
        internal static readonly DataFormat _unique_Jsonl = new DataFormat(3);
        internal static readonly DataFormat _unique_TokenizedBin = new DataFormat(4);
        internal static readonly DataFormat _unique_Parquet = new DataFormat(5);

        internal DataFormat(int tag)
        {
            _tag = tag;
        }

        [Serializable]
        public class Code : DataFormat
        {
            /// <summary>
            /// The language name is stored as given and may be null: hashing maps null to 0, and
            /// the ordinal compare and string.Equals both accept it.
            /// </summary>
            internal readonly string _item;

            /// <summary>
            /// It passes tag 6 so the base-class methods know they may cast to Code.
            /// </summary>
            internal Code(string item) : base(6)
            {
                _item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public string Item => _item;
        }

        public int Tag => _tag;

        public static DataFormat Epub => _unique_Epub;
        public static DataFormat Markdown => _unique_Markdown;
        public static DataFormat PlainText => _unique_PlainText;
        public static DataFormat Jsonl => _unique_Jsonl;
        public static DataFormat TokenizedBin => _unique_TokenizedBin;
        public static DataFormat Parquet => _unique_Parquet;
        public static DataFormat NewCode(string item) => new Code(item);

        public bool IsEpub => _tag == 0;
        public bool IsMarkdown => _tag == 1;
        public bool IsPlainText => _tag == 2;
        public bool IsJsonl => _tag == 3;
        public bool IsTokenizedBin => _tag == 4;
        public bool IsParquet => _tag == 5;
        public bool IsCode => _tag == 6;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DataFormat, string>, Unit, string, string, DataFormat>("%+A")).Invoke(this);
        }

        public int CompareTo(DataFormat obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((DataFormat)obj);

        /// <summary>
        /// It orders by tag first, so Markdown (1) against Code (6) gives 1 - 6 = -5. Two Code
        /// values then compare their names ordinally and case-sensitively, so "Rust" sorts before
        /// "python" because uppercase letters have lower code points.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (DataFormat)obj;
            if (other is null) return 1;
            if (_tag != other._tag) return _tag - other._tag;
            if (_tag == 6) return string.CompareOrdinal(((Code)this)._item, ((Code)other)._item);
            return 0;
        }

        /// <summary>
        /// A Code value mixes the name hash with a term from tag 6. Every other format hashes to
        /// its tag, so Parquet gives 5. The comparer is ignored.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (_tag == 6) return -1640531527 + ((((Code)this)._item?.GetHashCode() ?? 0) + ((6 << 6) + (6 >> 2)));
            return _tag;
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(DataFormat obj, IEqualityComparer comp) => Equals(obj);

        public bool Equals(object obj, IEqualityComparer comp) => obj is DataFormat other && Equals(other);

        /// <summary>
        /// Code equality uses string.Equals, which is ordinal and case-sensitive and so agrees with
        /// the ordinal ordering in CompareTo; "Python" and "python" are different formats.
        /// </summary>
        public bool Equals(DataFormat obj)
        {
            if (obj is null || _tag != obj._tag) return false;
            if (_tag == 6) return string.Equals(((Code)this)._item, ((Code)obj)._item);
            return true;
        }

        public sealed override bool Equals(object obj) => obj is DataFormat other && Equals(other);
    }

    // ---- WordNet ---------------------------------------------------------------------------

    /// <summary>Part of speech of a WordNet synset. All cases are shared instances.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed partial class WordNetPos : IEquatable<WordNetPos>, IStructuralEquatable, IComparable<WordNetPos>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Noun = 0;
            public const int Verb = 1;
            public const int Adjective = 2;
            public const int Adverb = 3;
            public const int Pronoun = 4;
            public const int Numeral = 5;
        }

        /// <summary>
        /// The tag is the only state, so any two WordNetPos values with the same tag are equal and
        /// hash alike, even as different objects.
        /// </summary>
        internal readonly int _tag;

        internal static readonly WordNetPos _unique_Noun = new WordNetPos(0);
        internal static readonly WordNetPos _unique_Verb = new WordNetPos(1);
        internal static readonly WordNetPos _unique_Adjective = new WordNetPos(2);
        internal static readonly WordNetPos _unique_Adverb = new WordNetPos(3);
        internal static readonly WordNetPos _unique_Pronoun = new WordNetPos(4);
        internal static readonly WordNetPos _unique_Numeral = new WordNetPos(5);

        /// <summary>
        /// The constructor is internal, so outside code reaches the six cases only through the
        /// static properties.
        /// </summary>
        internal WordNetPos(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public static WordNetPos Noun => _unique_Noun;
        public static WordNetPos Verb => _unique_Verb;
        public static WordNetPos Adjective => _unique_Adjective;
        public static WordNetPos Adverb => _unique_Adverb;
        public static WordNetPos Pronoun => _unique_Pronoun;
        public static WordNetPos Numeral => _unique_Numeral;

        public bool IsNoun => _tag == 0;
        public bool IsVerb => _tag == 1;
        public bool IsAdjective => _tag == 2;
        public bool IsAdverb => _tag == 3;
        public bool IsPronoun => _tag == 4;
        public bool IsNumeral => _tag == 5;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<WordNetPos, string>, Unit, string, string, WordNetPos>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Tag subtraction orders Noun, Verb, Adjective, Adverb, Pronoun, Numeral; Verb against
        /// Adverb gives 1 - 3 = -2. A null argument makes this instance the larger one.
        /// </summary>
        public int CompareTo(WordNetPos obj) => obj is null ? 1 : _tag - obj._tag;
        public int CompareTo(object obj) => CompareTo((WordNetPos)obj);
        public int CompareTo(object obj, IComparer comp) => CompareTo((WordNetPos)obj);
        /// <summary>
        /// The hash is the tag itself, 0 to 5, and the comparer is unused. This matches Equals,
        /// which also looks only at the tag.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => _tag;
        public sealed override int GetHashCode() => _tag;
        public bool Equals(WordNetPos obj) => obj is not null && _tag == obj._tag;
        public bool Equals(object obj, IEqualityComparer comp) => obj is WordNetPos other && Equals(other);
        public sealed override bool Equals(object obj) => obj is WordNetPos other && Equals(other);
    }

    /// <summary>
    /// Kind of a WordNet pointer. Instance pointers fold into Hypernym/Hyponym; symbols not
    /// modelled become OtherRelation.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed partial class WordNetRelation : IEquatable<WordNetRelation>, IStructuralEquatable, IComparable<WordNetRelation>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The tag numbers run from Hypernym at 0 to OtherRelation at 7, and CompareTo subtracts
        /// them, so this numbering is also the sort order.
        /// </summary>
        public static class Tags
        {
            public const int Hypernym = 0;
            public const int Hyponym = 1;
            public const int Antonym = 2;
            public const int Meronym = 3;
            public const int Holonym = 4;
            public const int Entailment = 5;
            public const int SimilarTo = 6;
            public const int OtherRelation = 7;
        }

        internal readonly int _tag;

        internal static readonly WordNetRelation _unique_Hypernym = new WordNetRelation(0);
        internal static readonly WordNetRelation _unique_Hyponym = new WordNetRelation(1);
        internal static readonly WordNetRelation _unique_Antonym = new WordNetRelation(2);
        internal static readonly WordNetRelation _unique_Meronym = new WordNetRelation(3);
        internal static readonly WordNetRelation _unique_Holonym = new WordNetRelation(4);
        internal static readonly WordNetRelation _unique_Entailment = new WordNetRelation(5);
        internal static readonly WordNetRelation _unique_SimilarTo = new WordNetRelation(6);
        internal static readonly WordNetRelation _unique_OtherRelation = new WordNetRelation(7);

        internal WordNetRelation(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public static WordNetRelation Hypernym => _unique_Hypernym;
        public static WordNetRelation Hyponym => _unique_Hyponym;
        public static WordNetRelation Antonym => _unique_Antonym;
        public static WordNetRelation Meronym => _unique_Meronym;
        public static WordNetRelation Holonym => _unique_Holonym;
        public static WordNetRelation Entailment => _unique_Entailment;
        public static WordNetRelation SimilarTo => _unique_SimilarTo;
        public static WordNetRelation OtherRelation => _unique_OtherRelation;

        public bool IsHypernym => _tag == 0;
        public bool IsHyponym => _tag == 1;
        public bool IsAntonym => _tag == 2;
        public bool IsMeronym => _tag == 3;
        public bool IsHolonym => _tag == 4;
        public bool IsEntailment => _tag == 5;
        public bool IsSimilarTo => _tag == 6;
        public bool IsOtherRelation => _tag == 7;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<WordNetRelation, string>, Unit, string, string, WordNetRelation>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Ordering by tag puts Hypernym first and OtherRelation last, and this also sets how
        /// SynsetPointer values sort by relation.
        /// </summary>
        public int CompareTo(WordNetRelation obj) => obj is null ? 1 : _tag - obj._tag;
        public int CompareTo(object obj) => CompareTo((WordNetRelation)obj);
        public int CompareTo(object obj, IComparer comp) => CompareTo((WordNetRelation)obj);
        /// <summary>
        /// The hash is the tag, 0 to 7, matching equality by tag alone.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => _tag;
        public sealed override int GetHashCode() => _tag;
        public bool Equals(WordNetRelation obj) => obj is not null && _tag == obj._tag;
        public bool Equals(object obj, IEqualityComparer comp) => obj is WordNetRelation other && Equals(other);
        public sealed override bool Equals(object obj) => obj is WordNetRelation other && Equals(other);
    }

    /// <summary>
    /// Identity of a synset: its byte offset in the data file and its part of speech (a struct
    /// record, so it works as a map key by value).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public struct SynsetId : IEquatable<SynsetId>, IStructuralEquatable, IComparable<SynsetId>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Because SynsetId is a struct, default(SynsetId) has offset 0 and a null part of speech;
        /// the comparison, hash and equality below all tolerate that null.
        /// </summary>
        internal int _offset;
        internal WordNetPos _pos;

        /// <summary>
        /// The constructor only assigns fields; neither the offset nor the part of speech is
        /// checked. Two ids are equal only when both match.
        /// </summary>
        public SynsetId(int offset, WordNetPos pos)
        {
            _offset = offset;
            _pos = pos;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int Offset => _offset;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public WordNetPos Pos => _pos;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SynsetId, string>, Unit, string, string, SynsetId>("%+A")).Invoke(this);
        }

        /// <summary>
        /// It orders by offset, then by part of speech. A null part of speech sorts before any
        /// non-null one, and two nulls are equal. Offsets 100 and 2000 give a negative result
        /// whatever the parts of speech are; at the same offset, a Noun id sorts before a Verb id.
        /// </summary>
        public int CompareTo(SynsetId obj)
        {
            int num = _offset.CompareTo(obj._offset);
            if (num != 0) return num;
            return _pos is null ? (obj._pos is null ? 0 : -1) : _pos.CompareTo(obj._pos);
        }

        public int CompareTo(object obj) => CompareTo((SynsetId)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((SynsetId)obj);

        /// <summary>
        /// It mixes the part-of-speech hash (0 when null) first and then adds the raw offset into
        /// the running value. The comparer is ignored.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((_pos?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + (_offset + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Parts of speech are compared with the static object.Equals, so two nulls count as equal
        /// and no method is called on a null; otherwise WordNetPos tag equality applies.
        /// </summary>
        public bool Equals(SynsetId obj) => _offset == obj._offset && Equals(_pos, obj._pos);

        public bool Equals(SynsetId obj, IEqualityComparer comp) => Equals(obj);

        public bool Equals(object obj, IEqualityComparer comp) => obj is SynsetId other && Equals(other);

        public override bool Equals(object obj) => obj is SynsetId other && Equals(other);
    }

    /// <summary>One pointer of a synset: the relation and the synset it points to.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class SynsetPointer : IEquatable<SynsetPointer>, IStructuralEquatable, IComparable<SynsetPointer>, IComparable, IStructuralComparable
    {
        internal readonly WordNetRelation _relation;
        internal readonly SynsetId _target;

        public SynsetPointer(WordNetRelation relation, SynsetId target)
        {
            _relation = relation;
            _target = target;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public WordNetRelation Relation => _relation;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public SynsetId Target => _target;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SynsetPointer, string>, Unit, string, string, SynsetPointer>("%+A")).Invoke(this);
        }

        /// <summary>
        /// It sorts by relation first and then by target id, so a sorted pointer list groups all
        /// hypernyms ahead of hyponyms, with each group ordered by target offset and then part of
        /// speech. A null argument gives 1.
        /// </summary>
        public int CompareTo(SynsetPointer obj)
        {
            if (obj is null) return 1;
            int num = _relation.CompareTo(obj._relation);
            if (num != 0) return num;
            return _target.CompareTo(obj._target);
        }

        public int CompareTo(object obj) => CompareTo((SynsetPointer)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((SynsetPointer)obj);

        /// <summary>
        /// It hashes the target id first and then the relation tag, the reverse of the comparison
        /// order; both go through the same shift-and-add step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (_target.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return -1640531527 + (_relation.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// The relation is compared by tag and the target by value, and a null argument is unequal.
        /// </summary>
        public bool Equals(SynsetPointer obj) => obj is not null && _relation.Equals(obj._relation) && _target.Equals(obj._target);

        public bool Equals(object obj, IEqualityComparer comp) => obj is SynsetPointer other && Equals(other);

        public sealed override bool Equals(object obj) => obj is SynsetPointer other && Equals(other);
    }

    /// <summary>
    /// One WordNet synset: its id, its words (as written in the data file, '_' for spaces), its
    /// gloss and its pointers to other synsets.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class Synset : IEquatable<Synset>, IStructuralEquatable, IComparable<Synset>, IComparable, IStructuralComparable
    {
        internal readonly SynsetId _id;
        internal readonly FSharpList<string> _words;
        internal readonly string _gloss;
        internal readonly FSharpList<SynsetPointer> _pointers;

        public Synset(SynsetId id, FSharpList<string> words, string gloss, FSharpList<SynsetPointer> pointers)
        {
            _id = id;
            _words = words;
            _gloss = gloss;
            _pointers = pointers;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public SynsetId Id => _id;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpList<string> Words => _words;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Gloss => _gloss;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpList<SynsetPointer> Pointers => _pointers;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Synset, string>, Unit, string, string, Synset>("%+A")).Invoke(this);
        }

        public int CompareTo(Synset obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((Synset)obj);

        /// <summary>
        /// It orders by id, then the word list, then the gloss (ordinal), then the pointer list,
        /// stopping at the first difference. When ids are unique, the later fields are never
        /// reached, so sorting synsets amounts to sorting by offset and then part of speech.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (Synset)obj;
            if (other is null) return 1;
            int num = _id.CompareTo(other._id);
            if (num != 0) return num;
            num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _words, other._words);
            if (num != 0) return num;
            num = string.CompareOrdinal(_gloss, other._gloss);
            if (num != 0) return num;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _pointers, other._pointers);
        }

        /// <summary>
        /// It hashes the fields in reverse declaration order (pointers, gloss with 0 for null,
        /// words, then id), folding each into the running value with the shift-and-add step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _pointers) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((_gloss?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _words) + ((num << 6) + (num >> 2)));
            return -1640531527 + (_id.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// A null argument is unequal. The word and pointer lists use the supplied comparer, the
        /// gloss uses ordinal string equality and the id uses SynsetId equality; &amp;&amp; stops
        /// at the first mismatch.
        /// </summary>
        public bool Equals(Synset obj, IEqualityComparer comp)
        {
            if (obj is null) return false;
            return _id.Equals(obj._id)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _words, obj._words)
                && string.Equals(_gloss, obj._gloss)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _pointers, obj._pointers);
        }

        public bool Equals(object obj, IEqualityComparer comp) => obj is Synset other && Equals(other, comp);

        /// <summary>
        /// It passes the F# generic equality comparer, so the one-argument form agrees with the
        /// comparer form called with that comparer.
        /// </summary>
        public bool Equals(Synset obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public sealed override bool Equals(object obj) => obj is Synset other && Equals(other);
    }
}
