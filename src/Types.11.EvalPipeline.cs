/*
 * Defines immutable evaluation and checkpoint record types whose values are compared, ordered and
 * hashed by their contents instead of by reference. A constructor sets each record's fields once,
 * and read-only properties expose them. Equality has two paths per type: a typed Equals that
 * applies F# generic equality to each field, and an Equals taking an IEqualityComparer that hands
 * that comparer down to nested lists and options. The parameterless GetHashCode always goes
 * through the comparer-aware hash with GenericEqualityComparer. Ordering walks the fields in
 * declaration order and returns the first nonzero result, and EvalQualityPipelineResult hands the
 * part after its first field to helpers on Types. Hashes fold the fields from last to first with
 * one shared mixing step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Quotations;
using Microsoft.FSharp.Reflection;

namespace Cyvivex
{
    public static partial class Types
    {
        public sealed partial class QualityGateResult : global::System.IEquatable<global::Cyvivex.Types.QualityGateResult>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.QualityGateResult>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Structural hash for the comparer-aware path, paired with Equals(QualityGateResult,
            /// IEqualityComparer). Equal records get equal hashes because both members read the
            /// same six fields. A field added to one member but not the other would let equal
            /// records land in different hash buckets. The mixing starts from num = 0 and takes one
            /// step per field, six steps in all.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // Fields are folded from the last declared to the first, each step computing
                    // num = -1640531527 + (fieldHash + (num << 6) + (num >> 2)). Because num
                    // starts at 0, the first step is just -1640531527 + hash(_threshold). The sums
                    // overflow and wrap, since C# integer arithmetic is unchecked by default, and
                    // num >> 2 keeps the sign bit. Reordering these steps changes every hash value
                    // but leaves equality unchanged.
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _threshold) + ((num << 6) + (num >> 2)));
                    // _score is mixed after _threshold. Two records that swap the values of these
                    // two fields therefore generally hash differently even though they hold the
                    // same set of values.
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _score) + ((num << 6) + (num >> 2)));
                    // _failedChecks, _passedChecks and _totalChecks are added as their own values rather than hashed through
                    // comp, so comp only affects the contributions of _threshold and _score.
                    num = -1640531527 + (_failedChecks + ((num << 6) + (num >> 2)));
                    // Worked step: suppose num is 4 here. Then (num << 6) + (num >> 2) is 256 + 1
                    // = 257, and a _passedChecks of 3 gives -1640531527 + 260 = -1640531267.
                    num = -1640531527 + (_passedChecks + ((num << 6) + (num >> 2)));
                    // No relation between _totalChecks, _passedChecks and _failedChecks is checked
                    // here. Any combination of the three is hashed and compared exactly as given.
                    num = -1640531527 + (_totalChecks + ((num << 6) + (num >> 2)));
                    // The bool _passed enters the last step as 1 for true and 0 for false.
                    return -1640531527 + ((_passed ? 1 : 0) + ((num << 6) + (num >> 2)));
                }
                // A null receiver hashes to 0. This matches the equality members, where null is
                // equal only to null.
                return 0;
            }

            /// <summary>
            /// Parameterless hash used by Dictionary, HashSet and similar collections. It goes
            /// through the comparer form with F# GenericEqualityComparer, so both hash members give
            /// the same number for the same record.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(global::Cyvivex.Types.QualityGateResult obj, global::System.Collections.IEqualityComparer comp)
            {
                // The fields are tested with == in the order _passed, _totalChecks, _passedChecks, _failedChecks, _score, _threshold, and the
                // first mismatch returns false. comp is never consulted, so every comparer gives
                // the same answer here.
                if (this != null)
                {
                    // A non-null record never equals null, whatever the field values are.
                    if ((object)obj != null)
                    {
                        if (_passed == obj._passed)
                        {
                            if (_totalChecks == obj._totalChecks)
                            {
                                if (_passedChecks == obj._passedChecks)
                                {
                                    if (_failedChecks == obj._failedChecks)
                                    {
                                        if (_score == obj._score)
                                        {
                                            return _threshold == obj._threshold;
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
                // When the receiver is null, the answer is true only if obj is null as well.
                return (object)obj == null;
            }

            /// <summary>
            /// Non-generic IStructuralEquatable entry point. An obj that is null or of another type
            /// returns false before any field is read. Otherwise the typed comparer overload above
            /// performs the field test.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                global::Cyvivex.Types.QualityGateResult qualityGateResult = this;
                global::Cyvivex.Types.QualityGateResult qualityGateResult2 = obj as global::Cyvivex.Types.QualityGateResult;
                if (qualityGateResult2 is global::Cyvivex.Types.QualityGateResult obj2)
                {
                    return qualityGateResult.Equals(obj2, comp);
                }
                return false;
            }

            /// <summary>
            /// Typed IEquatable equality, also reached from the Equals(object) override below, so
            /// both give the same answer for the same pair.
            /// </summary>
            public bool Equals(global::Cyvivex.Types.QualityGateResult obj)
            {
                if (this != null)
                {
                    // The field test is done in Types.EqualsQualityGateResult, which is passed null as its third
                    // argument.
                    return global::Cyvivex.Types.EqualsQualityGateResult(this, obj, null);
                }
                // Same null rule as the comparer overload: a null receiver equals only a null
                // argument.
                return (object)obj == null;
            }

            /// <summary>
            /// Overrides object.Equals so that collections and callers working with object see
            /// value equality. A null or differently typed obj gives false without calling the
            /// typed overload.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                global::Cyvivex.Types.QualityGateResult qualityGateResult = obj as global::Cyvivex.Types.QualityGateResult;
                if (qualityGateResult is global::Cyvivex.Types.QualityGateResult obj2)
                {
                    return Equals(obj2);
                }
                return false;
            }
        }

        /// <summary>
        /// Immutable record for one evaluation example: two required strings and two optional
        /// strings. Ordering compares the two strings ordinally, then the two options. Equality and
        /// hashing use the same four fields, so records that compare as equal also hash as equal.
        /// </summary>
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class EvalSample : global::System.IEquatable<global::Cyvivex.Types.EvalSample>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.EvalSample>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The fields are hidden from the debugger's variable view. The properties below expose
            /// the same values under the public names.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string instruction;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string response;

            /// <summary>
            /// Value options are structs, so an absent value is ValueNone rather than null, and the
            /// field itself can never be null.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<string> reference;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<string> groundingContext;

            /// <summary>
            /// The Field index is the position that F# reflection and the %+A printer report for
            /// this member. Indices 0 to 3 follow the constructor's argument order and must stay in
            /// step with it if fields are added or moved.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public string Instruction
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return instruction;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public string Response
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return response;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public global::Microsoft.FSharp.Core.FSharpValueOption<string> Reference
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return reference;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public global::Microsoft.FSharp.Core.FSharpValueOption<string> GroundingContext
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return groundingContext;
                }
            }

            /// <summary>
            /// DynamicDependency keeps every field and property of EvalSample when the app is
            /// trimmed, so reflection-based readers such as the %+A formatter in ToString still
            /// find them. The arguments are stored as given, and null strings are accepted; the
            /// null checks in GetHashCode and the null-aware string comparisons handle them.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.EvalSample))]
            public EvalSample(string instruction, string response, global::Microsoft.FSharp.Core.FSharpValueOption<string> reference, global::Microsoft.FSharp.Core.FSharpValueOption<string> groundingContext)
            {
                this.instruction = instruction;
                this.response = response;
                this.reference = reference;
                this.groundingContext = groundingContext;
            }

            public override string ToString()
            {
                // %+A prints the record with its field names and nests the option values. A new
                // format object is built on every call, so this is meant for diagnostics and not
                // for hot paths.
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.EvalSample, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.EvalSample, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.EvalSample>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by instruction, then response, using ordinal (character code) comparison,
            /// then by reference and groundingContext through GenericComparer. The first nonzero
            /// result is returned unchanged and may be any magnitude, so callers should test only
            /// its sign. Example: "Apple" against "apple" is negative because 'A' (65) comes before
            /// 'a' (97).
            /// </summary>
            public int CompareTo(global::Cyvivex.Types.EvalSample obj)
            {
                if (this != null)
                {
                    if ((object)obj != null)
                    {
                        int num;
                        global::System.Collections.IComparer genericComparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        // string.CompareOrdinal treats null as less than any string and two nulls
                        // as equal, so a null instruction sorts first.
                        num = string.CompareOrdinal(instruction, obj.instruction);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        genericComparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        int num2 = string.CompareOrdinal(response, obj.response);
                        if (num2 < 0)
                        {
                            return num2;
                        }
                        if (num2 > 0)
                        {
                            return num2;
                        }
                        genericComparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        // ValueNone sorts before any ValueSome. Two ValueSome values compare their
                        // strings through GenericComparer, which also orders strings ordinally.
                        int num3 = reference.CompareTo(obj.reference, genericComparer);
                        if (num3 < 0)
                        {
                            return num3;
                        }
                        if (num3 > 0)
                        {
                            return num3;
                        }
                        genericComparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                        return groundingContext.CompareTo(obj.groundingContext, genericComparer);
                    }
                    // A non-null record sorts after null. Null against null gives 0, and null
                    // against a non-null record gives -1.
                    return 1;
                }
                if ((object)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                // The direct cast throws InvalidCastException when obj is not an EvalSample. A
                // null obj casts to null, so the typed overload returns 1 for it.
                return CompareTo((global::Cyvivex.Types.EvalSample)obj);
            }

            /// <summary>
            /// Same field order as CompareTo(EvalSample), but the two optional fields use the
            /// supplied comp. The two strings always use ordinal comparison, whatever comp is.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                // The cast fails with InvalidCastException for an object of another type. A null
                // obj gets past the cast and is handled by the null branches below.
                global::Cyvivex.Types.EvalSample evalSample = (global::Cyvivex.Types.EvalSample)obj;
                if (this != null)
                {
                    if ((global::Cyvivex.Types.EvalSample)obj != null)
                    {
                        int num = string.CompareOrdinal(instruction, evalSample.instruction);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        int num2 = string.CompareOrdinal(response, evalSample.response);
                        if (num2 < 0)
                        {
                            return num2;
                        }
                        if (num2 > 0)
                        {
                            return num2;
                        }
                        int num3 = reference.CompareTo(evalSample.reference, comp);
                        if (num3 < 0)
                        {
                            return num3;
                        }
                        if (num3 > 0)
                        {
                            return num3;
                        }
                        return groundingContext.CompareTo(evalSample.groundingContext, comp);
                    }
                    return 1;
                }
                if ((global::Cyvivex.Types.EvalSample)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Hashes groundingContext, reference, response and instruction in that order, mixing
            /// each one with the same step as QualityGateResult. The options are hashed through
            /// comp, while the strings use string.GetHashCode. String hashes in .NET are randomized
            /// per process, so these values should not be stored or compared across runs.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // With num starting at 0, this first step reduces to -1640531527 +
                    // groundingContext.GetHashCode(comp).
                    num = -1640531527 + (groundingContext.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (reference.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    int num2 = -1640531527;
                    string text = response;
                    int num3;
                    // A null response contributes 0. A string whose hash is 0 contributes the same
                    // amount, but equality still tells the two apart.
                    if (text != null)
                    {
                        num3 = text.GetHashCode();
                    }
                    else
                    {
                        num3 = 0;
                    }
                    num = num2 + (num3 + ((num << 6) + (num >> 2)));
                    int num4 = -1640531527;
                    text = instruction;
                    int num5;
                    if (text != null)
                    {
                        num5 = text.GetHashCode();
                    }
                    else
                    {
                        num5 = 0;
                    }
                    return num4 + (num5 + ((num << 6) + (num >> 2)));
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The strings are compared with the static string.Equals, which is ordinal and
            /// case-sensitive and treats two nulls as equal. Only the two options use comp. The
            /// first mismatch ends the test.
            /// </summary>
            public bool Equals(global::Cyvivex.Types.EvalSample obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if ((object)obj != null)
                    {
                        if (string.Equals(instruction, obj.instruction))
                        {
                            if (string.Equals(response, obj.response))
                            {
                                if (reference.Equals(obj.reference, comp))
                                {
                                    return groundingContext.Equals(obj.groundingContext, comp);
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return (object)obj == null;
            }

            /// <summary>
            /// Any obj that is null or not an EvalSample gives false. Otherwise the typed comparer
            /// overload decides.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                global::Cyvivex.Types.EvalSample evalSample = obj as global::Cyvivex.Types.EvalSample;
                if (evalSample is global::Cyvivex.Types.EvalSample obj2)
                {
                    return Equals(obj2, comp);
                }
                return false;
            }

            /// <summary>
            /// Performs the same field test as the comparer overload, but the options go through F#
            /// generic equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(global::Cyvivex.Types.EvalSample obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(instruction, obj.instruction))
                        {
                            if (string.Equals(response, obj.response))
                            {
                                // GenericEqualityERIntrinsic treats ValueNone as equal only to
                                // ValueNone. Two ValueSome values are equal when their strings are
                                // equal.
                                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(reference, obj.reference))
                                {
                                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(groundingContext, obj.groundingContext);
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return (object)obj == null;
            }

            /// <summary>
            /// Object override that routes matching types to the typed Equals above, so both give
            /// the same answer.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                global::Cyvivex.Types.EvalSample evalSample = obj as global::Cyvivex.Types.EvalSample;
                if (evalSample is global::Cyvivex.Types.EvalSample obj2)
                {
                    return Equals(obj2);
                }
                return false;
            }
        }

        /// <summary>
        /// Immutable record holding the outcome of one evaluation run: three result lists, an
        /// optional gate result and the elapsed time. F# lists are immutable, so nothing holding
        /// this record can change the lists it exposes.
        /// </summary>
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class EvalQualityPipelineResult : global::System.IEquatable<global::Cyvivex.Types.EvalQualityPipelineResult>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.EvalQualityPipelineResult>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.QualityEvalResult> qualityResults;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.NlpEvalResult> nlpResults;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.JudgeVerdict> judgeVerdicts;

            /// <summary>
            /// Optional gate outcome. ValueNone takes part in equality, hashing and ordering like
            /// any other value, so a record without a gate never equals one with a gate.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.QualityGateResult> gateResult;

            /// <summary>
            /// Elapsed time. It is compared and hashed by value through the F# generic primitives,
            /// like the other fields.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::System.TimeSpan totalDuration;

            /// <summary>
            /// The Field indices 0 to 4 match the constructor's argument order and must stay in
            /// step with it for F# reflection and %+A printing.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.QualityEvalResult> QualityResults
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return qualityResults;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.NlpEvalResult> NlpResults
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return nlpResults;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.JudgeVerdict> JudgeVerdicts
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return judgeVerdicts;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.QualityGateResult> GateResult
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return gateResult;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public global::System.TimeSpan TotalDuration
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return totalDuration;
                }
            }

            /// <summary>
            /// Callers must pass non-null lists, using the empty F# list when there are no results.
            /// CompareTo, GetHashCode and Equals with a comparer call methods on these fields
            /// directly.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.EvalQualityPipelineResult))]
            public EvalQualityPipelineResult(global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.QualityEvalResult> qualityResults, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.NlpEvalResult> nlpResults, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.JudgeVerdict> judgeVerdicts, global::Microsoft.FSharp.Core.FSharpValueOption<global::Cyvivex.Types.QualityGateResult> gateResult, global::System.TimeSpan totalDuration)
            {
                this.qualityResults = qualityResults;
                this.nlpResults = nlpResults;
                this.judgeVerdicts = judgeVerdicts;
                this.gateResult = gateResult;
                this.totalDuration = totalDuration;
            }

            public override string ToString()
            {
                // %+A prints every element of the three lists along with the nested records, so
                // the output grows with the number of results.
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.EvalQualityPipelineResult, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.EvalQualityPipelineResult, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.EvalQualityPipelineResult>("%+A")).Invoke(this);
            }

            public int CompareTo(global::Cyvivex.Types.EvalQualityPipelineResult obj)
            {
                if (this != null)
                {
                    if ((object)obj != null)
                    {
                        // F# lists compare element by element, and a list that is a prefix of a
                        // longer one sorts first. A negative result returns straight away. A zero
                        // or positive num is passed on to Types.CompareEvalPipelineResultTail, together with both records.
                        int num = qualityResults.CompareTo(obj.qualityResults, (global::System.Collections.IComparer)global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                        if (num < 0)
                        {
                            return num;
                        }
                        return global::Cyvivex.Types.CompareEvalPipelineResultTail(this, obj, num, null);
                    }
                    // A non-null record sorts after null. Null against null gives 0.
                    return 1;
                }
                if ((object)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                // The direct cast throws InvalidCastException for any obj that is not an
                // EvalQualityPipelineResult. A null obj reaches the null branch of the typed
                // overload and gives 1.
                return CompareTo((global::Cyvivex.Types.EvalQualityPipelineResult)obj);
            }

            public int CompareTo(object obj, global::System.Collections.IComparer comp)
            {
                // A mismatched type throws at this cast. A null obj is let through to the null
                // checks below.
                global::Cyvivex.Types.EvalQualityPipelineResult evalQualityPipelineResult = (global::Cyvivex.Types.EvalQualityPipelineResult)obj;
                if (this != null)
                {
                    if ((global::Cyvivex.Types.EvalQualityPipelineResult)obj != null)
                    {
                        // The lists are ordered with the supplied comp rather than
                        // GenericComparer. A negative result returns here, and any other num is
                        // passed on to Types.CompareEvalPipelineResultTailWithComparer along with comp.
                        int num = qualityResults.CompareTo(evalQualityPipelineResult.qualityResults, comp);
                        if (num < 0)
                        {
                            return num;
                        }
                        return global::Cyvivex.Types.CompareEvalPipelineResultTailWithComparer(comp, this, evalQualityPipelineResult, num, null);
                    }
                    return 1;
                }
                if ((global::Cyvivex.Types.EvalQualityPipelineResult)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Hashes totalDuration first and qualityResults last, passing comp into each list and
            /// into the option. Records that are equal under the comparer-aware Equals therefore
            /// hash alike when the same comp is used for both.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // With num at 0, this step is -1640531527 + hash(totalDuration), where the
                    // TimeSpan hash is taken through comp.
                    num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, totalDuration) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (gateResult.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (judgeVerdicts.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (nlpResults.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return -1640531527 + (qualityResults.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tests the fields in declaration order and stops at the first unequal one. Two
            /// records whose qualityResults differ are rejected without looking at the other lists.
            /// </summary>
            public bool Equals(global::Cyvivex.Types.EvalQualityPipelineResult obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if ((object)obj != null)
                    {
                        if (qualityResults.Equals(obj.qualityResults, comp))
                        {
                            if (nlpResults.Equals(obj.nlpResults, comp))
                            {
                                if (judgeVerdicts.Equals(obj.judgeVerdicts, comp))
                                {
                                    if (gateResult.Equals(obj.gateResult, comp))
                                    {
                                        // Two TimeSpan values are equal here only when their tick
                                        // counts match, so durations that differ by a single tick
                                        // make the records unequal.
                                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, totalDuration, obj.totalDuration);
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
                return (object)obj == null;
            }

            /// <summary>
            /// Null or a foreign type gives false. Otherwise the typed comparer overload decides.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                global::Cyvivex.Types.EvalQualityPipelineResult evalQualityPipelineResult = obj as global::Cyvivex.Types.EvalQualityPipelineResult;
                if (evalQualityPipelineResult is global::Cyvivex.Types.EvalQualityPipelineResult obj2)
                {
                    return Equals(obj2, comp);
                }
                return false;
            }

            /// <summary>
            /// Same order and early exit as the comparer overload, but each field goes through F#
            /// generic equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(global::Cyvivex.Types.EvalQualityPipelineResult obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Lists are equal under generic equality when they have the same length
                        // and their elements are pairwise equal in order.
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(qualityResults, obj.qualityResults))
                        {
                            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(nlpResults, obj.nlpResults))
                            {
                                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(judgeVerdicts, obj.judgeVerdicts))
                                {
                                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(gateResult, obj.gateResult))
                                    {
                                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(totalDuration, obj.totalDuration);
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
                return (object)obj == null;
            }

            /// <summary>
            /// Object override that routes matching types to the typed Equals, so Equals(object)
            /// and Equals(EvalQualityPipelineResult) agree.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                global::Cyvivex.Types.EvalQualityPipelineResult evalQualityPipelineResult = obj as global::Cyvivex.Types.EvalQualityPipelineResult;
                if (evalQualityPipelineResult is global::Cyvivex.Types.EvalQualityPipelineResult obj2)
                {
                    return Equals(obj2);
                }
                return false;
            }
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed partial class CheckpointMetadata : global::System.IEquatable<global::Cyvivex.Types.CheckpointMetadata>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.CheckpointMetadata>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The fields below are set once and hidden from the debugger's variable view. The
            /// field list here differs from the properties the type exposes, so a maintainer must
            /// keep the Field indices on those properties in line with the record's field order.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Cyvivex.Types.ModelConfig modelConfig;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int trainingStep;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int epoch;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly float learningRate;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly float trainLoss;

            /// <summary>
            /// A struct option, so an absent value is ValueNone and the field itself is never null.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Core.FSharpValueOption<float> validLoss;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string textField6;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly long numberField7;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string textField8;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string textField9;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::System.DateTimeOffset timestampField10;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string textField11;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Cyvivex.Types.FineTuningStage fineTuningStage;

            /// <summary>
            /// Unlike the value-option fields, FSharpOption is a reference type whose None is
            /// represented as null, so a null in this field means None.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Core.FSharpOption<string> optionalTextField13;

            /// <summary>
            /// Immutable F# list. An empty list is a non-null object, so a null here is not the
            /// same as having no results.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.BenchmarkResult> benchmarkResults;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Cyvivex.Types.MixedPrecisionMode mixedPrecisionMode;

            /// <summary>
            /// Read-only property with only a getter. The CompilationMapping index 0 here, like 1
            /// to 5 on the properties that follow, gives the position that F# reflection and %+A
            /// printing report, and these must follow the record's declared field order.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public global::Cyvivex.Types.ModelConfig ModelConfig
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _modelConfig;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public int TrainingStep
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _trainingStep;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public int Epoch
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _epoch;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public float LearningRate
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _learningRate;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public float TrainLoss
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _trainLoss;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public global::Microsoft.FSharp.Core.FSharpValueOption<float> ValidLoss
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _validLoss;
                }
            }
        }
    }
}
