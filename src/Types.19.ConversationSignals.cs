/*
 * Defines four immutable records for conversation handling: a tool call's name and argument
 * string, a snapshot of eight numeric signals about a user's messages, a conversation context that
 * carries a list of those snapshots, and a struct of drafting counters. Each record copies its
 * constructor arguments into fields and exposes them only through getters, so a change means
 * building a new instance. ToolCallInfo, UserSentimentSignals and ConversationContext each
 * implement plain and comparer-taking equality, ordering and hashing, and several of these pass
 * the later fields to static helpers on Types. ConversationContext compares and hashes its history
 * list structurally with the same comparer, so its results depend on the UserSentimentSignals
 * members.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Types {
        public sealed partial class ToolCallInfo : System.IEquatable<ToolCallInfo>, System.Collections.IStructuralEquatable, System.IComparable<ToolCallInfo>, System.IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Tool name. Ordering and equality test it before Arguments, and both use ordinal,
            /// case-sensitive string rules.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public string Name
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _name;
                }
            }

            /// <summary>
            /// Argument text held as one opaque string and compared as a whole. Two argument
            /// strings that differ only in whitespace or key order therefore count as different
            /// calls.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public string Arguments
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _arguments;
                }
            }

            /// <summary>
            /// Stores both strings unchecked, and null is allowed. Comparison, equality and hashing
            /// each treat a null name or argument string as a distinct value of its own.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(ToolCallInfo))]
            public ToolCallInfo(string name, string arguments)
            {
                _name = name;
                _arguments = arguments;
            }

            /// <summary>
            /// Formats with the F# %+A specifier, which prints the record with its field names and
            /// values.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ToolCallInfo, string>>(
                    (PrintfFormat<FSharpFunc<ToolCallInfo, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<ToolCallInfo, string>, Unit, string, string, ToolCallInfo>("%+A")
                ).Invoke(this);
            }

            /// <summary>
            /// Orders by Name first, then by Arguments, using string.CompareOrdinal. The order
            /// follows UTF-16 code units rather than culture, so "Zeta" sorts before "alpha"
            /// because 'Z' is below 'a'. Only the sign of a non-zero result is meaningful, since
            /// CompareOrdinal can return any negative or positive number.
            /// </summary>
            public int CompareTo(ToolCallInfo obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int a;
                        // Under CompareOrdinal, a null name sorts before any non-null name, and
                        // two nulls compare equal.
                        a = string.CompareOrdinal(_name, obj._name);
                        if (a < 0)
                        {
                            return a;
                        }
                        else if (a > 0)
                        {
                            return a;
                        }
                        else
                        {
                            // The names tie, so the argument strings alone decide. Equal names
                            // with equal arguments give 0, which matches Equals returning true.
                            return string.CompareOrdinal(_arguments, obj._arguments);
                        }
                    }
                    else
                    {
                        // A null argument sorts before this instance.
                        return 1;
                    }
                }
                else if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// The cast throws InvalidCastException when obj is some other type. A null obj casts
            /// without error and then gets 1 from the typed overload.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((ToolCallInfo)obj);
            }

            /// <summary>
            /// Produces the same ordering as the typed CompareTo. comp is never consulted because
            /// both fields are compared ordinally, so the result does not change with the comparer
            /// passed in.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                ToolCallInfo objTyped = (ToolCallInfo)obj;
                if (this != null)
                {
                    if ((ToolCallInfo)obj != null)
                    {
                        int a;
                        a = string.CompareOrdinal(_name, objTyped._name);
                        if (a < 0)
                        {
                            return a;
                        }
                        else if (a > 0)
                        {
                            return a;
                        }
                        else
                        {
                            return string.CompareOrdinal(_arguments, objTyped._arguments);
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if ((ToolCallInfo)obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Folds both strings into one int, starting from 0. Each step sets hash to the fixed
            /// constant plus the field's hash plus hash shifted left 6 plus hash shifted right 2.
            /// Arguments is folded first and Name second, so swapping the two values changes the
            /// result. comp is ignored in favour of string.GetHashCode, which differs between
            /// process runs on runtimes that randomize string hashing, so the value belongs in
            /// memory only.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hashCode = 0;
                    int tupledArg = -1640531527;
                    string objTyped = _arguments;
                    int x;
                    // A null string contributes 0, so it hashes like a string whose own hash is 0.
                    // Equals still tells the two apart.
                    if (objTyped == null)
                    {
                        x = 0;
                    }
                    else
                    {
                        x = objTyped.GetHashCode();
                    }
                    // With hash still 0, this step leaves hash equal to the constant plus the
                    // Arguments hash; the shifts only matter from the next step on. In the default
                    // unchecked context, overflow wraps silently.
                    hashCode = (tupledArg + (x + ((hashCode << 6) + (hashCode >> 2))));
                    int tupledArg2 = -1640531527;
                    string objTyped2 = _name;
                    int y;
                    if (objTyped2 == null)
                    {
                        y = 0;
                    }
                    else
                    {
                        y = objTyped2.GetHashCode();
                    }
                    // Mixes Name in on top of the Arguments result. For example, with both fields
                    // null the first step yields the constant c, and this step yields c + (c << 6)
                    // + (c >> 2).
                    hashCode = (tupledArg2 + (y + ((hashCode << 6) + (hashCode >> 2))));
                    return hashCode;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Uses the F# generic equality comparer, which the overload above ignores. Both hash
            /// overloads therefore return the same value for the same instance.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares both fields with string.Equals, which is ordinal and case-sensitive. This
            /// agrees with CompareTo returning 0; comp is not used, and a null obj gives false.
            /// </summary>
            public bool Equals(ToolCallInfo obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(_name, obj._name))
                        {
                            return string.Equals(_arguments, obj._arguments);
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

            /// <summary>
            /// Any obj that is not a ToolCallInfo, including null, gives false, because the type
            /// pattern never matches null.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                ToolCallInfo tmp1 = this;
                if (obj is ToolCallInfo tmpTypedInput)
                {
                    return tmp1.Equals(tmpTypedInput, comp);
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Runs the same test as the comparer overload, so the two overloads agree on every
            /// input.
            /// </summary>
            public bool Equals(ToolCallInfo obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(_name, obj._name))
                        {
                            return string.Equals(_arguments, obj._arguments);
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

            /// <summary>
            /// Type-checks obj and forwards to the typed Equals. Equal instances have equal strings
            /// and therefore equal hashes, so the type works correctly as a key in hash-based
            /// collections.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                ToolCallInfo tmp1 = this;
                if (obj is ToolCallInfo tmpTypedInput)
                {
                    return tmp1.Equals(tmpTypedInput);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Immutable snapshot of eight numbers: four floats and four ints, set once by the
        /// constructor. When a float field holds NaN, equality depends on which Equals overload is
        /// called; the two typed overloads below differ on exactly that case.
        /// </summary>
        [System.Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class UserSentimentSignals : System.IEquatable<UserSentimentSignals>, System.Collections.IStructuralEquatable, System.IComparable<UserSentimentSignals>, System.IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The first key in both CompareTo overloads, and the only field those methods test
            /// themselves before handing the rest to a helper.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float capsRatio;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float punctuationDensity;

            /// <summary>
            /// Count fields are plain ints with no lower bound enforced, so a negative value is
            /// stored as given.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int hedgingTokenCount;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int negativeTokenCount;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int questionCount;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float averageMessageLength;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float repetitionScore;

            /// <summary>
            /// Tested last by the comparer-taking Equals, after all the floats and the other
            /// counts.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int turnCount;

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public float CapsRatio
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return capsRatio;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public float PunctuationDensity
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return punctuationDensity;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public int HedgingTokenCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return hedgingTokenCount;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public int NegativeTokenCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return negativeTokenCount;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public int QuestionCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return questionCount;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public float AverageMessageLength
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return averageMessageLength;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
            public float RepetitionScore
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return repetitionScore;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
            public int TurnCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return turnCount;
                }
            }

            /// <summary>
            /// Copies each argument into its field with no validation, clamping or rounding. NaN
            /// and infinities are stored as given.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(UserSentimentSignals))]
            public UserSentimentSignals(float capsRatio, float punctuationDensity, int hedgingTokenCount, int negativeTokenCount, int questionCount, float averageMessageLength, float repetitionScore, int turnCount)
            {
                this.capsRatio = capsRatio;
                this.punctuationDensity = punctuationDensity;
                this.hedgingTokenCount = hedgingTokenCount;
                this.negativeTokenCount = negativeTokenCount;
                this.questionCount = questionCount;
                this.averageMessageLength = averageMessageLength;
                this.repetitionScore = repetitionScore;
                this.turnCount = turnCount;
            }

            /// <summary>
            /// Prints all eight fields with their names through %+A.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UserSentimentSignals, string>>(
                    (PrintfFormat<FSharpFunc<UserSentimentSignals, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<UserSentimentSignals, string>, Unit, string, string, UserSentimentSignals>("%+A")
                ).Invoke(this);
            }

            /// <summary>
            /// Orders first by capsRatio, then defers to Types.CompareSentimentRest for the rest. A
            /// null argument sorts before this instance, so the method returns 1.
            /// </summary>
            public int CompareTo(UserSentimentSignals obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int a;
                        // The generic comparer is fetched only for the NaN branch below; ordered
                        // float comparisons never use it.
                        System.Collections.IComparer b = LanguagePrimitives.GenericComparer;
                        float x = capsRatio;
                        float y = obj.capsRatio;
                        int num;
                        // For ordinary floats, plain <, > and == give -1, 1 or 0. When either
                        // value is NaN all three tests are false, so control falls to the generic
                        // comparison and NaN still gets a definite place in the order.
                        if (x < y)
                        {
                            num = -1;
                        }
                        else if (x > y)
                        {
                            num = 1;
                        }
                        else if (x == y)
                        {
                            num = 0;
                        }
                        else
                        {
                            num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(b, x, y);
                        }
                        a = num;
                        if (a < 0)
                        {
                            return a;
                        }
                        else if (a > 0)
                        {
                            return a;
                        }
                        else
                        {
                            // capsRatio ties, so the helper decides, with a trailing null passed
                            // to it.
                            return Types.CompareSentimentRest(this, obj, null);
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// A null obj survives the cast and returns 1; any other type throws
            /// InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((UserSentimentSignals)obj);
            }

            /// <summary>
            /// Uses the same capsRatio-first order as the typed overload. Here, though, the NaN
            /// case and the remaining fields use the caller's comp rather than the generic
            /// comparer, so a custom comparer can change where NaN lands.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                UserSentimentSignals objTyped = (UserSentimentSignals)obj;
                if (this != null)
                {
                    if ((UserSentimentSignals)obj != null)
                    {
                        int a;
                        float x = capsRatio;
                        float y = objTyped.capsRatio;
                        int num;
                        if (x < y)
                        {
                            num = -1;
                        }
                        else if (x > y)
                        {
                            num = 1;
                        }
                        else if (x == y)
                        {
                            num = 0;
                        }
                        else
                        {
                            // Reached only when at least one of the two floats is NaN; the
                            // caller's comp decides how it orders.
                            num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x, y);
                        }
                        a = num;
                        if (a < 0)
                        {
                            return a;
                        }
                        else if (a > 0)
                        {
                            return a;
                        }
                        else
                        {
                            // Passes the caller's comp on, so the remaining fields are ordered
                            // with the same comparer.
                            return Types.CompareSentimentRestWithComparer(comp, this, objTyped, null);
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if ((UserSentimentSignals)obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Delegates hashing to Types.HashSentimentSignals with the caller's comp. The override
            /// below supplies the F# generic equality comparer.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    return Types.HashSentimentSignals(comp, this, null);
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
            /// Tests every field with ==, in declaration order, and stops at the first mismatch;
            /// comp is never used. Because == is false for NaN, an instance with NaN in any float
            /// field is not equal even to itself here: capsRatio = NaN on both sides gives false.
            /// </summary>
            public bool Equals(UserSentimentSignals obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (capsRatio == obj.capsRatio)
                        {
                            if (punctuationDensity == obj.punctuationDensity)
                            {
                                if (hedgingTokenCount == obj.hedgingTokenCount)
                                {
                                    if (negativeTokenCount == obj.negativeTokenCount)
                                    {
                                        if (questionCount == obj.questionCount)
                                        {
                                            if (averageMessageLength == obj.averageMessageLength)
                                            {
                                                if (repetitionScore == obj.repetitionScore)
                                                {
                                                    return turnCount == obj.turnCount;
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

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                UserSentimentSignals tmp1 = this;
                if (obj is UserSentimentSignals tmpTypedInput)
                {
                    return tmp1.Equals(tmpTypedInput, comp);
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Unlike the comparer overload, this one treats two NaN capsRatio values as equal. For
            /// x = y = NaN, x == y is false, x != x is true, and !(y == y) is true.
            /// Types.EqualsSentimentRest checks the other fields.
            /// </summary>
            public bool Equals(UserSentimentSignals obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        float x = capsRatio;
                        float y = obj.capsRatio;
                        bool flag;
                        if (x == y)
                        {
                            flag = true;
                        }
                        else if (x != x)
                        {
                            // When x is NaN, the values match only if y is NaN too. For example, x
                            // = NaN with y = 0.5 gives !(true), which is false.
                            flag = !(y == y);
                        }
                        else
                        {
                            flag = false;
                        }
                        if (flag)
                        {
                            return Types.EqualsSentimentRest(this, obj, null);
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

            /// <summary>
            /// Forwards to the NaN-tolerant typed Equals, so object equality matches the IEquatable
            /// path, while the IStructuralEquatable path can differ when NaN is present.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                UserSentimentSignals tmp1 = this;
                if (obj is UserSentimentSignals tmpTypedInput)
                {
                    return tmp1.Equals(tmpTypedInput);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Immutable per-conversation state: a turn counter, the history of UserSentimentSignals as
        /// an F# list, and four numbers about the conversation so far. Updating it means building a
        /// new instance; because F# lists cannot be mutated, old and new instances can share one
        /// history.
        /// </summary>
        [System.Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class ConversationContext : System.IEquatable<ConversationContext>, System.Collections.IStructuralEquatable, System.IComparable<ConversationContext>, System.IComparable, System.Collections.IStructuralComparable
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int turnCount;

            /// <summary>
            /// The history must not be null, because the comparer-based members call its methods
            /// directly. Comparison and equality walk its elements pair by pair.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpList<UserSentimentSignals> userSentimentHistory;

            /// <summary>
            /// The constructor stores this as given and does not derive it from
            /// userSentimentHistory, so the two can disagree when a caller builds them separately.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float sentimentTrend;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int topicShiftCount;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int lastUserMessageLength;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float estimatedUserExpertise;

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public int TurnCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return turnCount;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public FSharpList<UserSentimentSignals> UserSentimentHistory
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return userSentimentHistory;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public float SentimentTrend
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return sentimentTrend;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public int TopicShiftCount
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return topicShiftCount;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public int LastUserMessageLength
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return lastUserMessageLength;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public float EstimatedUserExpertise
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return estimatedUserExpertise;
                }
            }

            /// <summary>
            /// Stores the six arguments unchanged and keeps the same list reference. Since F# lists
            /// cannot be mutated, the history seen through this record cannot change afterwards.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(ConversationContext))]
            public ConversationContext(int turnCount, FSharpList<UserSentimentSignals> userSentimentHistory, float sentimentTrend, int topicShiftCount, int lastUserMessageLength, float estimatedUserExpertise)
            {
                this.turnCount = turnCount;
                this.userSentimentHistory = userSentimentHistory;
                this.sentimentTrend = sentimentTrend;
                this.topicShiftCount = topicShiftCount;
                this.lastUserMessageLength = lastUserMessageLength;
                this.estimatedUserExpertise = estimatedUserExpertise;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ConversationContext, string>>(
                    (PrintfFormat<FSharpFunc<ConversationContext, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<ConversationContext, string>, Unit, string, string, ConversationContext>("%+A")
                ).Invoke(this);
            }

            /// <summary>
            /// Handles only the null cases here, with a null argument sorting first. For two
            /// non-null instances, Types.CompareConversationContext decides the ordering.
            /// </summary>
            public int CompareTo(ConversationContext obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return Types.CompareConversationContext(this, obj, null);
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            public int CompareTo(object obj)
            {
                return CompareTo((ConversationContext)obj);
            }

            /// <summary>
            /// Orders by turnCount, then by userSentimentHistory compared structurally with comp.
            /// If both tie, Types.CompareConversationContextRest decides, using the same comp.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                ConversationContext objTyped = (ConversationContext)obj;
                if (this != null)
                {
                    if ((ConversationContext)obj != null)
                    {
                        int a;
                        int x = turnCount;
                        int y = objTyped.turnCount;
                        // The sign trick (x > y) - (x < y) yields 1, -1 or 0, and unlike x - y it
                        // cannot overflow. For turnCount 3 versus 7 it gives 0 - 1 = -1.
                        a = ((x > y ? 1 : 0) - (x < y ? 1 : 0));
                        if (a < 0)
                        {
                            return a;
                        }
                        else if (a > 0)
                        {
                            return a;
                        }
                        else
                        {
                            FSharpList<UserSentimentSignals> x2 = userSentimentHistory;
                            // The F# list compares element by element with comp, and the first
                            // differing UserSentimentSignals decides. If one list is a prefix of
                            // the other, the shorter list sorts first.
                            int a2 = x2.CompareTo(objTyped.userSentimentHistory, comp);
                            if (a2 < 0)
                            {
                                return a2;
                            }
                            else if (a2 > 0)
                            {
                                return a2;
                            }
                            else
                            {
                                return Types.CompareConversationContextRest(comp, this, objTyped, null);
                            }
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if ((ConversationContext)obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Folds all six fields into one hash with the same step as elsewhere: hash = constant
            /// + fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2). It starts at 0 and runs from
            /// estimatedUserExpertise back to turnCount. Floats and the list are hashed through
            /// comp, while ints feed in their value directly.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hashCode = 0;
                    int tupledArg = -1640531527;
                    float x = estimatedUserExpertise;
                    // Floats are hashed through the F# generic hash with comp, so the result
                    // depends on the comparer passed in.
                    int num = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, x);
                    hashCode = (tupledArg + (num + ((hashCode << 6) + (hashCode >> 2))));
                    int tupledArg2 = -1640531527;
                    // An int serves as its own hash here: lastUserMessageLength = 120 adds 120 to
                    // the constant plus the shifted running hash.
                    int num2 = lastUserMessageLength;
                    hashCode = (tupledArg2 + (num2 + ((hashCode << 6) + (hashCode >> 2))));
                    int tupledArg3 = -1640531527;
                    int num3 = topicShiftCount;
                    hashCode = (tupledArg3 + (num3 + ((hashCode << 6) + (hashCode >> 2))));
                    int tupledArg4 = -1640531527;
                    float x2 = sentimentTrend;
                    int num4 = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, x2);
                    hashCode = (tupledArg4 + (num4 + ((hashCode << 6) + (hashCode >> 2))));
                    int tupledArg5 = -1640531527;
                    FSharpList<UserSentimentSignals> x3 = userSentimentHistory;
                    // Hashes the history list with the same comp that the floats use.
                    int num5 = x3.GetHashCode(comp);
                    hashCode = (tupledArg5 + (num5 + ((hashCode << 6) + (hashCode >> 2))));
                    int tupledArg6 = -1640531527;
                    int num6 = turnCount;
                    hashCode = (tupledArg6 + (num6 + ((hashCode << 6) + (hashCode >> 2))));
                    return hashCode;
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
            /// Checks fields in declaration order and stops at the first mismatch. The list is
            /// compared with comp, but the two floats use ==, so NaN in sentimentTrend or
            /// estimatedUserExpertise makes two otherwise identical contexts unequal here.
            /// </summary>
            public bool Equals(ConversationContext obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (turnCount == obj.turnCount)
                        {
                            FSharpList<UserSentimentSignals> x = userSentimentHistory;
                            // The cast to object selects the list's comparer-taking structural
                            // Equals. It compares elements pairwise with comp and returns false
                            // when the lengths differ.
                            if (x.Equals((object)obj.userSentimentHistory, comp))
                            {
                                if (sentimentTrend == obj.sentimentTrend)
                                {
                                    if (topicShiftCount == obj.topicShiftCount)
                                    {
                                        if (lastUserMessageLength == obj.lastUserMessageLength)
                                        {
                                            return estimatedUserExpertise == obj.estimatedUserExpertise;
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

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                ConversationContext tmp1 = this;
                if (obj is ConversationContext tmpTypedInput)
                {
                    return tmp1.Equals(tmpTypedInput, comp);
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Passes obj to Types.EqualsConversationContext even when it is null, leaving that
            /// case to the helper.
            /// </summary>
            public bool Equals(ConversationContext obj)
            {
                if (this != null)
                {
                    return Types.EqualsConversationContext(this, obj, null);
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Only a ConversationContext can be equal, so null and other types give false before
            /// the typed Equals runs.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                ConversationContext tmp1 = this;
                if (obj is ConversationContext tmpTypedInput)
                {
                    return tmp1.Equals(tmpTypedInput);
                }
                else
                {
                    return false;
                }
            }
        }

        [System.Serializable]
        [Microsoft.FSharp.Core.Struct]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public partial struct SpeculationMetrics : System.IEquatable<SpeculationMetrics>, System.Collections.IStructuralEquatable, System.IComparable<SpeculationMetrics>, System.IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// SpeculationMetrics is a struct, so assigning or passing it copies all five fields. A
            /// default instance has zero counts, a zero rate and the default DraftSource.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Types.DraftSource draftSource;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int totalDrafted;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int totalAccepted;

            /// <summary>
            /// Stored as passed, not computed from totalAccepted and totalDrafted. For 8 accepted
            /// out of 10 drafted, the caller must supply 0.8f itself, and a zero totalDrafted
            /// leaves the rate entirely to the caller.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float acceptanceRate;

            /// <summary>
            /// A counter stored as given; no relation to the two totals is enforced.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int iterations;

            /// <summary>
            /// The readonly getter lets the property be read on an in parameter or a readonly field
            /// without a defensive copy of the struct.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public readonly Types.DraftSource DraftSource
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return draftSource;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public readonly int TotalDrafted
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return totalDrafted;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public readonly int TotalAccepted
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return totalAccepted;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public readonly float AcceptanceRate
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return acceptanceRate;
                }
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public readonly int Iterations
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return iterations;
                }
            }

            /// <summary>
            /// Assigns all five fields in declaration order, as a struct constructor must before it
            /// returns.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(SpeculationMetrics))]
            public SpeculationMetrics(Types.DraftSource draftSource, int totalDrafted, int totalAccepted, float acceptanceRate, int iterations)
            {
                this.draftSource = draftSource;
                this.totalDrafted = totalDrafted;
                this.totalAccepted = totalAccepted;
                this.acceptanceRate = acceptanceRate;
                this.iterations = iterations;
            }

            /// <summary>
            /// Prints all five fields with their names through %+A.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SpeculationMetrics, string>>(
                    (PrintfFormat<FSharpFunc<SpeculationMetrics, string>, Unit, string, string>)new PrintfFormat<FSharpFunc<SpeculationMetrics, string>, Unit, string, string, SpeculationMetrics>("%+A")
                ).Invoke(this);
            }
        }
    }
}
