/*
 * Defines immutable, record-style data types that describe an agent: a skill with a name, a
 * description and input and output mode lists; an agent card that holds identity strings, skills,
 * supported protocols and an optional authentication requirement; and a seven-case task category.
 * Each record's fields are set once by its constructor and exposed through read-only getters.
 * Equality, ordering and hashing are structural: fields are checked in declaration order, strings
 * use ordinal rules, and lists and options go to F#'s generic equality and comparison helpers. For
 * fields after Description, the card's ordering is handed to CompareAgentCardRest and
 * CompareAgentCardRestWith, and its hash is handed to HashAgentCard.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Types
{
    /// <summary>
    /// An immutable skill record. Two skills are equal only when all four fields match, and the
    /// mode lists must hold the same elements in the same order, so a skill with input modes [a; b]
    /// differs from one with [b; a].
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class AgentSkill : IEquatable<AgentSkill>, IComparable<AgentSkill>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        /// <summary>
        /// Backing fields are assigned only in the constructor. After that they are only read, by
        /// the getters and by the comparison, hash and equality members.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _description;

        /// <summary>
        /// The mode lists are F# immutable lists. Their element order matters to Equals, CompareTo
        /// and the hash.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<string> _inputModes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<string> _outputModes;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name
        {
            [DebuggerNonUserCode]
            get { return _name; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Description
        {
            [DebuggerNonUserCode]
            get { return _description; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpList<string> InputModes
        {
            [DebuggerNonUserCode]
            get { return _inputModes; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpList<string> OutputModes
        {
            [DebuggerNonUserCode]
            get { return _outputModes; }
        }

        /// <summary>
        /// Stores the arguments as given, with no null checks. A null string is kept:
        /// CompareOrdinal sorts it before every string, string.Equals matches it only to another
        /// null, and the hash counts it as 0.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AgentSkill))]
        public AgentSkill(string name, string description, FSharpList<string> inputModes, FSharpList<string> outputModes)
        {
            _name = name;
            _description = description;
            _inputModes = inputModes;
            _outputModes = outputModes;
        }

        /// <summary>
        /// "%+A" is F#'s structured formatter. The text shows each field by name and prints list
        /// elements inline, not just the type name.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AgentSkill, string>, Unit, string, string, AgentSkill>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by Name, then Description, then InputModes, then OutputModes, and returns the
        /// first nonzero result. For example, names "a" and "b" give a negative value without
        /// reading the other fields. A non-null skill sorts after null, and two nulls compare as 0.
        /// </summary>
        public int CompareTo(AgentSkill obj)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    // Ordinal comparison works on UTF-16 code units with no culture rules, so "Z"
                    // sorts before "a".
                    int num = string.CompareOrdinal(_name, obj._name);
                    if (num < 0) return num;
                    if (num > 0) return num;

                    int num2 = string.CompareOrdinal(_description, obj._description);
                    if (num2 < 0) return num2;
                    if (num2 > 0) return num2;

                    // Lists compare element by element through F#'s generic comparer, and a list
                    // that is a prefix of the other sorts first. For example, [] sorts before
                    // ["text"].
                    int num3 = _inputModes.CompareTo((object)obj._inputModes, LanguagePrimitives.GenericComparer);
                    if (num3 < 0) return num3;
                    if (num3 > 0) return num3;

                    return _outputModes.CompareTo((object)obj._outputModes, LanguagePrimitives.GenericComparer);
                }
                return 1;
            }
            if (obj is not null) return -1;
            return 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the object is of another type. A null argument
        /// casts to null, so the typed overload returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((AgentSkill)obj);
        }

        /// <summary>
        /// Uses the same field order as the typed CompareTo, but list elements go through the
        /// supplied comparer. This lets a structural caller set how the list elements are ordered.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var obj2 = (AgentSkill)obj;
            if (this is not null)
            {
                if (obj2 is not null)
                {
                    int num = string.CompareOrdinal(_name, obj2._name);
                    if (num < 0) return num;
                    if (num > 0) return num;

                    int num2 = string.CompareOrdinal(_description, obj2._description);
                    if (num2 < 0) return num2;
                    if (num2 > 0) return num2;

                    int compTag = _inputModes.CompareTo((object)obj2._inputModes, comp);
                    if (compTag < 0) return compTag;
                    if (compTag > 0) return compTag;

                    return _outputModes.CompareTo((object)obj2._outputModes, comp);
                }
                return 1;
            }
            if (obj2 is not null) return -1;
            return 0;
        }

        /// <summary>
        /// Folds the four fields into one int. It starts from 0 and takes OutputModes first and
        /// Name last, the reverse of the equality order. At each step it adds a fixed constant, the
        /// field's hash and a mix of the running value shifted both ways. This lets the earlier
        /// fields spread into the bits of the later ones.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this is not null)
            {
                int num = 0;
                // Trace of the first step: num is 0, so both shift terms are 0 and num becomes the
                // constant plus the OutputModes hash. In C#'s default unchecked context, large
                // sums wrap around rather than throw.
                num = -1640531527 + (_outputModes.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (_inputModes.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                // The string fields use their own GetHashCode, not comp. This matches the Equals
                // overloads, which compare strings with string.Equals whatever comparer is passed.
                // String hashes can differ between processes on .NET, so the result should not be
                // stored.
                num = -1640531527 + ((_description == null ? 0 : _description.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((_name == null ? 0 : _name.GetHashCode()) + ((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Passes F#'s generic equality comparer, so the default hash agrees with
        /// Equals(AgentSkill) and skills can serve as dictionary or set keys.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks Name, Description, InputModes and OutputModes in order and stops at the first
        /// mismatch. The strings use ordinal string.Equals, and the list elements go through comp.
        /// A null instance equals only a null argument.
        /// </summary>
        public bool Equals(AgentSkill obj, System.Collections.IEqualityComparer comp)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    if (string.Equals(_name, obj._name))
                    {
                        if (string.Equals(_description, obj._description))
                        {
                            if (_inputModes.Equals((object)obj._inputModes, comp))
                            {
                                return _outputModes.Equals((object)obj._outputModes, comp);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return !(obj is not null);
        }

        /// <summary>
        /// Any argument that is not an AgentSkill, including null, gives false rather than
        /// throwing. This differs from CompareTo(object), which casts.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (obj is AgentSkill other)
            {
                return Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// Works like the comparer overload, but uses F#'s ER generic equality on the lists, under
        /// which a NaN equals itself. For string elements the result is the same as plain ordinal
        /// equality.
        /// </summary>
        public bool Equals(AgentSkill obj)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    if (string.Equals(_name, obj._name))
                    {
                        if (string.Equals(_description, obj._description))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_inputModes, obj._inputModes))
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_outputModes, obj._outputModes);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return !(obj is not null);
        }

        public sealed override bool Equals(object obj)
        {
            if (obj is AgentSkill other)
            {
                return Equals(other);
            }
            return false;
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class CyvivexAgentCard : IEquatable<CyvivexAgentCard>, IComparable<CyvivexAgentCard>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        /// <summary>
        /// Card fields are assigned once in the constructor and never changed. All seven of them
        /// take part in both Equals overloads.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _description;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _version;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string _url;

        /// <summary>
        /// Skills are compared structurally, element by element, through AgentSkill's own equality.
        /// Two cards whose skill lists hold equal skills in the same order can therefore be equal
        /// even when they reference different AgentSkill objects.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<AgentSkill> _skills;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<string> _supportedProtocols;

        /// <summary>
        /// F# represents None as null. A card with no authentication requirement therefore holds
        /// null here, and the generic equality helpers treat two None values as equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<AuthRequirement> _authentication;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name
        {
            [DebuggerNonUserCode]
            get { return _name; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Description
        {
            [DebuggerNonUserCode]
            get { return _description; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Version
        {
            [DebuggerNonUserCode]
            get { return _version; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Url
        {
            [DebuggerNonUserCode]
            get { return _url; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpList<AgentSkill> Skills
        {
            [DebuggerNonUserCode]
            get { return _skills; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpList<string> SupportedProtocols
        {
            [DebuggerNonUserCode]
            get { return _supportedProtocols; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<AuthRequirement> Authentication
        {
            [DebuggerNonUserCode]
            get { return _authentication; }
        }

        /// <summary>
        /// Stores the arguments exactly as given. It does no null checks and does not check the
        /// format of the URL or the version string.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexAgentCard))]
        public CyvivexAgentCard(string name, string description, string version, string url, FSharpList<AgentSkill> skills, FSharpList<string> supportedProtocols, FSharpOption<AuthRequirement> authentication)
        {
            _name = name;
            _description = description;
            _version = version;
            _url = url;
            _skills = skills;
            _supportedProtocols = supportedProtocols;
            _authentication = authentication;
        }

        /// <summary>
        /// Nested skills, the lists and the option all print inside the card's text through the
        /// same "%+A" structured formatter.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CyvivexAgentCard, string>, Unit, string, string, CyvivexAgentCard>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Compares Name, then Description, ordinally. Ties go to CompareAgentCardRest, so the ordering of the
        /// remaining fields is decided there.
        /// </summary>
        public int CompareTo(CyvivexAgentCard obj)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    int num = string.CompareOrdinal(_name, obj._name);
                    if (num < 0) return num;
                    if (num > 0) return num;

                    int num2 = string.CompareOrdinal(_description, obj._description);
                    if (num2 < 0) return num2;
                    if (num2 > 0) return num2;

                    // CompareAgentCardRest is passed null as its last argument here, while the IComparer overload
                    // hands comp to CompareAgentCardRestWith.
                    return CompareAgentCardRest(this, obj, null);
                }
                // Reached when obj is null. Every non-null card sorts after null, and below, two
                // nulls compare as 0.
                return 1;
            }
            if (obj is not null) return -1;
            return 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object of another type. Null becomes a null
        /// card, so the typed overload returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((CyvivexAgentCard)obj);
        }

        /// <summary>
        /// The argument is cast once before any field is read, so an object of the wrong type
        /// throws right away.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var obj2 = (CyvivexAgentCard)obj;
            if (this is not null)
            {
                if ((CyvivexAgentCard)obj is not null)
                {
                    int num = string.CompareOrdinal(_name, obj2._name);
                    if (num < 0) return num;
                    if (num > 0) return num;

                    int num2 = string.CompareOrdinal(_description, obj2._description);
                    if (num2 < 0) return num2;
                    if (num2 > 0) return num2;

                    return CompareAgentCardRestWith(comp, this, obj2, null);
                }
                return 1;
            }
            if ((CyvivexAgentCard)obj is not null) return -1;
            return 0;
        }

        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this is not null)
            {
                // The hash comes wholly from HashAgentCard, which has to stay consistent with the Equals
                // overloads below, since equal cards need equal hashes.
                return HashAgentCard(comp, this, null);
            }
            return 0;
        }

        /// <summary>
        /// Passes F#'s generic equality comparer to the comparer overload. Dictionaries and hash
        /// sets that call this method therefore get the value produced by HashAgentCard.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks the four strings ordinally, then the skills and protocols with comp applied to
        /// their elements, then the option through comp, and stops at the first mismatch. For
        /// example, cards that differ only in Url fail at the fourth check and never compare their
        /// skills.
        /// </summary>
        public bool Equals(CyvivexAgentCard obj, System.Collections.IEqualityComparer comp)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    if (string.Equals(_name, obj._name))
                    {
                        if (string.Equals(_description, obj._description))
                        {
                            if (string.Equals(_version, obj._version))
                            {
                                if (string.Equals(_url, obj._url))
                                {
                                    if (_skills.Equals((object)obj._skills, comp))
                                    {
                                        if (_supportedProtocols.Equals((object)obj._supportedProtocols, comp))
                                        {
                                            // The comparer-aware generic equality accepts null
                                            // options. A card with no requirement and a card with
                                            // one compare as unequal, and the call does not throw.
                                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _authentication, obj._authentication);
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return !(obj is not null);
        }

        /// <summary>
        /// Returns false for any argument that is not a card, including null, and calls the typed
        /// comparer overload otherwise.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if (obj is CyvivexAgentCard other)
            {
                return Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// Same field order as the comparer overload. Changing the set of fields checked here also
        /// requires matching changes to the hash in HashAgentCard.
        /// </summary>
        public bool Equals(CyvivexAgentCard obj)
        {
            if (this is not null)
            {
                if (obj is not null)
                {
                    if (string.Equals(_name, obj._name))
                    {
                        if (string.Equals(_description, obj._description))
                        {
                            if (string.Equals(_version, obj._version))
                            {
                                if (string.Equals(_url, obj._url))
                                {
                                    // ER equality walks both skill lists and calls AgentSkill's
                                    // equality for each pair. If the lists differ in length they
                                    // are unequal.
                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_skills, obj._skills))
                                    {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_supportedProtocols, obj._supportedProtocols))
                                        {
                                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_authentication, obj._authentication);
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return !(obj is not null);
        }

        /// <summary>
        /// Lets collections that rely on object.Equals get the field-by-field result from the typed
        /// Equals instead of reference equality.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is CyvivexAgentCard other)
            {
                return Equals(other);
            }
            return false;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
    [Struct]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial struct TaskCategory : IEquatable<TaskCategory>, IComparable<TaskCategory>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        /// <summary>
        /// The tag identifies the case: 0 is Correctness, 1 Creativity, 2 Speed, 3 CodeGeneration,
        /// 4 Translation, 5 Analysis and 6 Conversation. A default(TaskCategory) has tag 0, so it
        /// reads as Correctness.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// Each case property builds a new value from its fixed tag. The struct holds nothing but
        /// the tag, so two values built from the same case carry identical data.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskCategory Correctness
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get 
            {
                return new TaskCategory(0); 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCorrectness
        {
            [DebuggerNonUserCode]
            get 
            {
                // Each Is property tests only the tag. For any value built through the case
                // properties, exactly one of the seven is true.
                return _tag == 0; 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskCategory Creativity
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            get 
            {
                return new TaskCategory(1); 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCreativity
        {
            [DebuggerNonUserCode]
            get 
            {
                return _tag == 1; 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskCategory Speed
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode]
            get 
            {
                // Speed is tag 2. Reordering the cases would change which tag each property
                // returns and which Is property matches.
                return new TaskCategory(2); 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSpeed
        {
            [DebuggerNonUserCode]
            get 
            {
                return _tag == 2; 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskCategory CodeGeneration
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            [DebuggerNonUserCode]
            get 
            {
                return new TaskCategory(3); 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCodeGeneration
        {
            [DebuggerNonUserCode]
            get 
            {
                return _tag == 3; 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskCategory Translation
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            [DebuggerNonUserCode]
            get 
            {
                return new TaskCategory(4); 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsTranslation
        {
            [DebuggerNonUserCode]
            get 
            {
                return _tag == 4; 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskCategory Analysis
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            [DebuggerNonUserCode]
            get 
            {
                return new TaskCategory(5); 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsAnalysis
        {
            [DebuggerNonUserCode]
            get 
            {
                return _tag == 5; 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskCategory Conversation
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            [DebuggerNonUserCode]
            get 
            {
                return new TaskCategory(6); 
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsConversation
        {
            [DebuggerNonUserCode]
            get 
            {
                return _tag == 6; 
            }
        }

        /// <summary>
        /// The constructor is internal, so code outside the assembly gets values only through the
        /// seven case properties. The tag is stored without a range check, and a tag outside 0 to 6
        /// would make every Is property false.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(TaskCategory))]
        [DebuggerNonUserCode]
        internal TaskCategory(int _tag)
        {
            this._tag = _tag;
        }
    }
}
