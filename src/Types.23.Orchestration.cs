/*
 * Provides structural equality, ordering and hashing for three types: a plan record built from
 * _goal, _subInstances and _aggregation; a record of five orchestration measurements; and a
 * transport union whose cases are Stdio and Sse. The typed CompareTo and Equals overloads do the
 * real work. The object overloads cast or test the argument and forward to them, and GetHashCode()
 * goes through the IStructuralEquatable overload with F#'s generic equality comparer. Fields are
 * always visited in one fixed order, and hashing folds them in the reverse of that order. Some
 * metrics comparisons and equality checks hand their final decision to helpers on Types.
 */
namespace Cyvivex
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    public static partial class Types
    {
        public sealed partial class OrchestrationPlan : IEquatable<OrchestrationPlan>, IStructuralEquatable, IComparable<OrchestrationPlan>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Orders plans by _goal (ordinal), then the _subInstances list, then _aggregation. The first nonzero result
            /// decides. A null argument sorts before any plan, so it gets 1.
            /// </summary>
            public int CompareTo(OrchestrationPlan obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        // Ordinal comparison uses raw character codes and ignores culture. For
                        // example, "Zeta" sorts before "alpha" because 'Z' (90) is less than 'a'
                        // (97). A null goal sorts before any non-null goal, and two null goals
                        // compare equal.
                        num = string.CompareOrdinal(_goal, obj._goal);
                        // The raw ordinal difference is returned without being reduced to -1 or 1,
                        // so callers must test only the sign of the result.
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        genericComparer = LanguagePrimitives.GenericComparer;
                        int num2;
                        FSharpList<SubInstance> value = _subInstances;
                        FSharpList<SubInstance> other = obj._subInstances;
                        // The list is compared element by element with the generic comparer. A
                        // null _subInstances on either side throws here.
                        num2 = value.CompareTo(other, genericComparer);
                        if (num2 < 0)
                        {
                            return num2;
                        }
                        if (num2 > 0)
                        {
                            return num2;
                        }
                        genericComparer = LanguagePrimitives.GenericComparer;
                        AggregationStrategy value2 = _aggregation;
                        AggregationStrategy other2 = obj._aggregation;
                        // This runs only when the goals and the sub-instance lists are both tied.
                        // Its result is returned as is, so 0 here means the two plans are equal in
                        // all three fields.
                        return value2.CompareTo(other2, genericComparer);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException when obj is not a plan. A null obj passes
                // through the cast and produces 1.
                return CompareTo((OrchestrationPlan)obj);
            }

            /// <summary>
            /// This has the same field order as the typed overload, but the supplied comparer is
            /// used for _subInstances and _aggregation. Results can therefore differ from CompareTo(OrchestrationPlan)
            /// when comp differs from the generic comparer. _goal is always compared ordinally.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                // The cast happens before any null test, so an argument of the wrong type throws
                // here, while null is allowed through.
                OrchestrationPlan orchestrationPlan = (OrchestrationPlan)obj;
                if (this != null)
                {
                    if ((OrchestrationPlan)obj != null)
                    {
                        int num = string.CompareOrdinal(_goal, orchestrationPlan._goal);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        int num2;
                        FSharpList<SubInstance> value = _subInstances;
                        FSharpList<SubInstance> other = orchestrationPlan._subInstances;
                        // The supplied comparer is applied to each pair of SubInstance elements,
                        // in place of the generic comparer that the typed overload uses.
                        num2 = value.CompareTo(other, comp);
                        if (num2 < 0)
                        {
                            return num2;
                        }
                        if (num2 > 0)
                        {
                            return num2;
                        }
                        AggregationStrategy value2 = _aggregation;
                        AggregationStrategy other2 = orchestrationPlan._aggregation;
                        // The aggregation result decides any remaining tie, using the same
                        // comparer that the list comparison received.
                        return value2.CompareTo(other2, comp);
                    }
                    return 1;
                }
                if ((OrchestrationPlan)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Fields are folded in reverse order: _aggregation, _subInstances, _goal. Each step adds the constant, the
            /// field hash and a shifted copy of the running value. Example: from num = 0 the
            /// shifted part is (0 &lt;&lt; 6) + (0 &gt;&gt; 2) = 0, so after the first step num =
            /// -1640531527 + hash(_aggregation). The sums are expected to wrap on int overflow rather than
            /// throw.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // The first fold step mixes in the aggregation value's structural hash under
                    // comp. Any change to how AggregationStrategy hashes therefore changes every
                    // plan hash.
                    num = -1640531527 + (_aggregation.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    // The sub-instance list is hashed element by element under the same comp, and
                    // the result is folded on top of the aggregation step.
                    num = -1640531527 + (_subInstances.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    int num2 = -1640531527;
                    string text = _goal;
                    int num3;
                    // A null _goal contributes 0 instead of throwing, in line with string.Equals,
                    // which accepts null.
                    if (text == null)
                    {
                        num3 = 0;
                    }
                    else
                    {
                        Object obj = (Object)text;
                        num3 = ((object)obj).GetHashCode();
                    }
                    // _goal is the last field folded in, so it has the least mixing applied after
                    // it.
                    num = num2 + (num3 + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // Plain hashing goes through the comparer overload with F#'s generic equality
                // comparer. As a result, both hash entry points share a single algorithm.
                return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two plans are equal only when _goal matches ordinally and _subInstances and _aggregation both match under
            /// comp.
            /// </summary>
            public bool Equals(OrchestrationPlan obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // The static string.Equals compares ordinally and accepts null, so two
                        // plans whose goals are both null pass this check.
                        if (string.Equals(_goal, obj._goal))
                        {
                            FSharpList<SubInstance> x = _subInstances;
                            FSharpList<SubInstance> other = obj._subInstances;
                            // A false result stops the check before _aggregation is looked at.
                            if (x.Equals(other, comp))
                            {
                                AggregationStrategy x2 = _aggregation;
                                AggregationStrategy other2 = obj._aggregation;
                                return x2.Equals(other2, comp);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                // This line is reached only through a null receiver. It yields true when the
                // argument is also null.
                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                OrchestrationPlan self = this;
                // Using as instead of a cast means an argument of any other type, or null, returns
                // false rather than throwing. CompareTo(object) behaves differently and throws on
                // a wrong type.
                OrchestrationPlan y = obj as OrchestrationPlan;
                if (y != null)
                {
                    return self.Equals(y, comp);
                }
                return false;
            }

            /// <summary>
            /// Performs the same checks as the comparer overload. Here _subInstances uses
            /// equivalence-relation equality and _aggregation uses its own Equals.
            /// </summary>
            public bool Equals(OrchestrationPlan obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(_goal, obj._goal))
                        {
                            // The ER (equivalence relation) variant treats NaN as equal to NaN
                            // inside nested values. A plan whose sub-instances hold NaN can
                            // therefore still equal a copy of itself.
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_subInstances, obj._subInstances))
                            {
                                // The aggregation check is made last and only runs when goal and
                                // sub-instances already match.
                                return _aggregation.Equals(obj._aggregation);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                // Any non-plan argument, including null, gives false here, which keeps
                // Equals(object) from throwing.
                OrchestrationPlan y = obj as OrchestrationPlan;
                if (y != null)
                {
                    return Equals(y);
                }
                return false;
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class OrchestrationMetrics : IEquatable<OrchestrationMetrics>, IStructuralEquatable, IComparable<OrchestrationMetrics>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The record holds five values that are assigned once in the constructor and never
            /// changed afterwards. Equality and hashing read these backing fields directly rather
            /// than going through the properties.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly double _parallelismRate;

            /// <summary>
            /// This is the second field in comparison order and the fourth one folded into the
            /// hash.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly double _completionRate;

            /// <summary>
            /// This double takes part in equality and hashing. It is not compared directly in the
            /// typed CompareTo.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly double _criticalPathMs;

            /// <summary>
            /// An integer count whose value goes straight into the hash without any transformation.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _serialCollapseCount;

            /// <summary>
            /// This is the first field folded into the hash and the last one tested in the
            /// comparer-based equality.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _spuriousSpawnCount;

            /// <summary>
            /// The index in CompilationMapping records the field's position (0 to 4) for F#
            /// reflection, and %A printing lists the fields in this order.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public double ParallelismRate
            {
                [DebuggerNonUserCode]
                get
                {
                    return _parallelismRate;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public double CompletionRate
            {
                [DebuggerNonUserCode]
                get
                {
                    return _completionRate;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public double CriticalPathMs
            {
                [DebuggerNonUserCode]
                get
                {
                    return _criticalPathMs;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public int SerialCollapseCount
            {
                [DebuggerNonUserCode]
                get
                {
                    return _serialCollapseCount;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public int SpuriousSpawnCount
            {
                [DebuggerNonUserCode]
                get
                {
                    return _spuriousSpawnCount;
                }
            }

            /// <summary>
            /// DynamicDependency asks the IL trimmer to keep the fields and properties of this
            /// type. The reflection-based %A formatting in ToString depends on them.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(OrchestrationMetrics))]
            public OrchestrationMetrics(double parallelismRate, double completionRate, double criticalPathMs, int serialCollapseCount, int spuriousSpawnCount)
            {
                // The constructor does no range or sign checks. Negative counts, NaN and
                // infinities are all stored exactly as they are passed in.
                _parallelismRate = parallelismRate;
                _completionRate = completionRate;
                _criticalPathMs = criticalPathMs;
                _serialCollapseCount = serialCollapseCount;
                _spuriousSpawnCount = spuriousSpawnCount;
            }

            public override string ToString()
            {
                // Output comes from F# structured %A formatting of the whole record, with the +
                // flag. It is not hand-built text.
                return ExtraTopLevelOperators.PrintFormatToString((PrintfFormat<FSharpFunc<OrchestrationMetrics, string>, Unit, string, string, OrchestrationMetrics>)new PrintfFormat<FSharpFunc<OrchestrationMetrics, string>, Unit, string, string, OrchestrationMetrics>("%+A"))
                    .Invoke(this);
            }

            /// <summary>
            /// Orders by parallelism rate, then completion rate. Types.CompareOrchestrationMetricsTail receives both records
            /// and the completion result for the rest of the decision.
            /// </summary>
            public int CompareTo(OrchestrationMetrics obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        var num2 = _parallelismRate;
                        var rhs = obj._parallelismRate;
                        // Ordinary values are settled by the < and > tests. The comparer is
                        // consulted only when neither test holds and the values are also not ==,
                        // which happens only when at least one of them is NaN.
                        int num3 = (num2 < rhs) ? (-1) : ((!(num2 > rhs)) ? ((num2 == rhs) ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num2, rhs)) : 1);
                        num = num3;
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        genericComparer = LanguagePrimitives.GenericComparer;
                        num2 = _completionRate;
                        rhs = obj._completionRate;
                        // Completion rate is compared with the same three-test pattern. A NaN on
                        // either side again defers to the generic comparer.
                        int num4 = (num2 < rhs) ? (-1) : ((!(num2 > rhs)) ? ((num2 == rhs) ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, num2, rhs)) : 1);
                        // Only a negative completion result returns here. Zero or positive is
                        // passed on to Types.CompareOrchestrationMetricsTail together with both records.
                        int num5 = num4;
                        if (num5 < 0)
                        {
                            return num5;
                        }
                        // num5 is 0 or positive at this point. A positive completion result does
                        // not return directly; it is decided together with the helper's own
                        // checks.
                        return Types.CompareOrchestrationMetricsTail(this, obj, num5, null);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((OrchestrationMetrics)obj);
            }

            /// <summary>
            /// Unlike the typed overload, this compares only the parallelism rate itself. Any
            /// positive or negative result returns at once. On a tie, Types.CompareOrchestrationMetricsRestWithComparer receives comp and
            /// both records.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                OrchestrationMetrics orchestrationMetrics = (OrchestrationMetrics)obj;
                if (this != null)
                {
                    if ((OrchestrationMetrics)obj != null)
                    {
                        int num;
                        var num2 = _parallelismRate;
                        var rhs = orchestrationMetrics._parallelismRate;
                        // In this overload the supplied comparer, rather than the generic one,
                        // settles any NaN case for the parallelism rate.
                        int num3 = (num2 < rhs) ? (-1) : ((!(num2 > rhs)) ? ((num2 == rhs) ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num2, rhs)) : 1);
                        num = num3;
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        // The helper receives comp, so the remaining fields are compared under the
                        // caller's comparer and not under the generic one.
                        return Types.CompareOrchestrationMetricsRestWithComparer(comp, this, orchestrationMetrics, null);
                    }
                    return 1;
                }
                if ((OrchestrationMetrics)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // Integer counts are folded in as their raw value. For example, with
                    // _spuriousSpawnCount = 0 this step leaves num = -1640531527, because the
                    // shifted part of a zero seed is also 0.
                    num = -1640531527 + (_spuriousSpawnCount + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (_serialCollapseCount + ((num << 6) + (num >> 2)));
                    // The doubles are hashed through comp, so their hash follows the caller's
                    // comparer, whereas the integer counts do not.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _criticalPathMs) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _completionRate) + ((num << 6) + (num >> 2)));
                    // Parallelism rate is folded in last. It is still the first field that
                    // CompareTo looks at.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _parallelismRate) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // Plain GetHashCode uses F#'s generic equality comparer for the three double
                // fields.
                return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(OrchestrationMetrics obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // The doubles are tested with ==. A record holding NaN is therefore
                        // unequal to itself under this overload, and 0.0 equals -0.0.
                        if (_parallelismRate == obj._parallelismRate)
                        {
                            if (_completionRate == obj._completionRate)
                            {
                                if (_criticalPathMs == obj._criticalPathMs)
                                {
                                    if (_serialCollapseCount == obj._serialCollapseCount)
                                    {
                                        // The spurious spawn count is checked last, after all four
                                        // other fields have matched.
                                        return _spuriousSpawnCount == obj._spuriousSpawnCount;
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
                // A null receiver equals only a null argument.
                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                OrchestrationMetrics self = this;
                // The as test makes a wrong-typed or null argument return false rather than
                // throwing.
                OrchestrationMetrics y = obj as OrchestrationMetrics;
                if (y != null)
                {
                    return self.Equals(y, comp);
                }
                return false;
            }

            public bool Equals(OrchestrationMetrics obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // For two non-null records the result comes entirely from Types.EqualsOrchestrationMetrics.
                        return Types.EqualsOrchestrationMetrics(this, obj, null);
                    }
                    // A non-null record never equals null.
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                // Only another OrchestrationMetrics can be equal. Every other type returns false.
                OrchestrationMetrics y = obj as OrchestrationMetrics;
                if (y != null)
                {
                    return Equals(y);
                }
                return false;
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public abstract partial class McpTransport : IEquatable<McpTransport>, IStructuralEquatable, IComparable<McpTransport>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The Stdio case carries a command string and an F# list of argument strings. Its tag
            /// is 0.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(StdioDebugTypeProxy))]
            public class Stdio : McpTransport
            {
                /// <summary>
                /// The command is compared and tested ordinally and may be null. A null command
                /// hashes as 0.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly string _command;

                /// <summary>
                /// The argument list is compared lexicographically, element by element, using the
                /// generic comparer or the supplied comparer depending on the overload.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpList<string> _args;

                /// <summary>
                /// The constructor is internal, so code outside the assembly creates this case
                /// through McpTransport.NewStdio.
                /// </summary>
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpTransport))]
                [DebuggerNonUserCode]
                internal Stdio(string _command, FSharpList<string> _args)
                {
                    this._command = _command;
                    this._args = _args;
                }

                /// <summary>
                /// CompilationMapping(Field, 0, 0) marks this property as field 0 of union case 0
                /// for F# reflection.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [DebuggerNonUserCode]
                public string command
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _command;
                    }
                }

                [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
                [DebuggerNonUserCode]
                public FSharpList<string> args
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _args;
                    }
                }
            }

            /// <summary>
            /// The internal base constructor prevents other assemblies from adding new cases.
            /// Inside the assembly, values are created through NewStdio and NewSse.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(McpTransport))]
            [DebuggerNonUserCode]
            internal McpTransport()
            {
            }

            /// <summary>
            /// Neither the command nor the list is checked, so a null command is stored as given.
            /// Equality and hashing both handle a null command.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            public static McpTransport NewStdio(string _command, FSharpList<string> _args)
            {
                return new Stdio(_command, _args);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsStdio
            {
                [DebuggerNonUserCode]
                get
                {
                    // A type test, which is the same check that the equality and ordering code
                    // uses to tell the cases apart.
                    return this is Stdio;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            public static McpTransport NewSse(string _uri)
            {
                // The URI string is stored without validation. It is compared ordinally and hashed
                // as a plain string.
                return new Sse(_uri);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsSse
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Sse;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    // Sse gives 1 and every other value gives 0. The comparison, equality and
                    // hashing code computes these same tag numbers inline.
                    int result;
                    if (this is Sse)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // This backs the DebuggerDisplay attribute with a %A rendering that uses the +
                // flag and a 0.8 width and precision specification. ToString uses plain %+A.
                return ExtraTopLevelOperators.PrintFormatToString((PrintfFormat<FSharpFunc<McpTransport, string>, Unit, string, string, string>)new PrintfFormat<FSharpFunc<McpTransport, string>, Unit, string, string, string>("%+0.8A"))
                    .Invoke(this);
            }

            public override string ToString()
            {
                // Formats the union case and its fields through F# structured %A printing.
                return ExtraTopLevelOperators.PrintFormatToString((PrintfFormat<FSharpFunc<McpTransport, string>, Unit, string, string, McpTransport>)new PrintfFormat<FSharpFunc<McpTransport, string>, Unit, string, string, McpTransport>("%+A"))
                    .Invoke(this);
            }

            public int CompareTo(McpTransport obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        McpTransport mcpTransport = this;
                        // Each side's tag is computed the same way as in Tag. Values of different
                        // cases are ordered by tag alone, before any field is looked at.
                        num = ((!(mcpTransport is Sse)) ? 0 : 1);
                        int num2;
                        McpTransport mcpTransport2 = obj;
                        num2 = ((!(mcpTransport2 is Sse)) ? 0 : 1);
                        if (num == num2)
                        {
                            IComparer genericComparer;
                            if (this is Stdio)
                            {
                                Stdio stdio = (Stdio)this;
                                // The cast depends on the tags being equal and on every non-Sse
                                // value being a Stdio.
                                Stdio stdio2 = (Stdio)(object)obj;
                                genericComparer = LanguagePrimitives.GenericComparer;
                                // The command is compared ordinally first. The raw difference is
                                // returned as soon as the two commands differ.
                                int num3 = string.CompareOrdinal(stdio._command, stdio2._command);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                if (num3 > 0)
                                {
                                    return num3;
                                }
                                genericComparer = LanguagePrimitives.GenericComparer;
                                FSharpList<string> value = stdio._args;
                                FSharpList<string> other = stdio2._args;
                                // List comparison is lexicographic. A list that is a proper prefix
                                // of the other sorts first, so ["a"] comes before ["a"; "b"].
                                return value.CompareTo(other, genericComparer);
                            }
                            Sse sse = (Sse)this;
                            Sse sse2 = (Sse)(object)obj;
                            genericComparer = LanguagePrimitives.GenericComparer;
                            // Within the Sse case, ordering depends only on the ordinal order of
                            // the URIs.
                            return string.CompareOrdinal(sse._uri, sse2._uri);
                        }
                        // This is reached only when the cases differ. For example, Stdio (0)
                        // against Sse (1) gives 0 - 1 = -1, so every Stdio sorts before every Sse.
                        return num - num2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((McpTransport)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The cast runs before the null test, so an argument of the wrong type throws
                // InvalidCastException.
                McpTransport mcpTransport = (McpTransport)obj;
                if (this != null)
                {
                    if ((McpTransport)obj != null)
                    {
                        int num;
                        McpTransport mcpTransport2 = this;
                        num = ((!(mcpTransport2 is Sse)) ? 0 : 1);
                        int num2;
                        McpTransport mcpTransport3 = mcpTransport;
                        num2 = ((!(mcpTransport3 is Sse)) ? 0 : 1);
                        if (num == num2)
                        {
                            if (this is Stdio)
                            {
                                Stdio stdio = (Stdio)this;
                                Stdio stdio2 = (Stdio)(object)mcpTransport;
                                int num3 = string.CompareOrdinal(stdio._command, stdio2._command);
                                if (num3 < 0)
                                {
                                    return num3;
                                }
                                if (num3 > 0)
                                {
                                    return num3;
                                }
                                FSharpList<string> value = stdio._args;
                                FSharpList<string> other = stdio2._args;
                                // Only the argument list uses comp. The command is always compared
                                // ordinally.
                                return value.CompareTo(other, comp);
                            }
                            Sse sse = (Sse)this;
                            Sse sse2 = (Sse)(object)mcpTransport;
                            // The Sse case ignores comp and compares its URIs ordinally.
                            return string.CompareOrdinal(sse._uri, sse2._uri);
                        }
                        // The case order matches the typed overload: Stdio sorts before Sse.
                        return num - num2;
                    }
                    return 1;
                }
                if ((McpTransport)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // Each case seeds the fold with its own tag. Otherwise a Stdio and an Sse with
                    // similar field hashes would be more likely to collide.
                    if (this is Stdio)
                    {
                        Stdio stdio = (Stdio)this;
                        // The seed of 0 equals the Stdio tag. The argument list is folded in
                        // before the command.
                        num = 0;
                        // The list hash uses comp, so it follows the caller's equality semantics
                        // for the string elements.
                        num = -1640531527 + (stdio._args.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        int num2 = -1640531527;
                        string text = stdio._command;
                        int num3;
                        if (text == null)
                        {
                            num3 = 0;
                        }
                        else
                        {
                            Object obj = (Object)text;
                            num3 = ((object)obj).GetHashCode();
                        }
                        num = num2 + (num3 + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    Sse sse = (Sse)this;
                    // The seed of 1 is the Sse tag. For a null URI the result is -1640531527 + 0 +
                    // ((1 << 6) + (1 >> 2)) = -1640531527 + 64 = -1640531463.
                    num = 1;
                    int num4 = -1640531527;
                    string text2 = sse._uri;
                    int num5;
                    if (text2 == null)
                    {
                        num5 = 0;
                    }
                    else
                    {
                        Object obj2 = (Object)text2;
                        num5 = ((object)obj2).GetHashCode();
                    }
                    // The URI is the only field that Sse folds in.
                    num = num4 + (num5 + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // Plain hashing delegates to the structural overload, using F#'s generic equality
                // comparer.
                return ((IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(McpTransport obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        McpTransport mcpTransport = this;
                        num = ((!(mcpTransport is Sse)) ? 0 : 1);
                        int num2;
                        McpTransport mcpTransport2 = obj;
                        num2 = ((!(mcpTransport2 is Sse)) ? 0 : 1);
                        // Values of different cases are never equal, whatever their fields hold.
                        if (num == num2)
                        {
                            if (this is Stdio)
                            {
                                Stdio stdio = (Stdio)this;
                                Stdio stdio2 = (Stdio)(object)obj;
                                // The static string.Equals is ordinal and treats two null commands
                                // as equal.
                                if (string.Equals(stdio._command, stdio2._command))
                                {
                                    FSharpList<string> x = stdio._args;
                                    FSharpList<string> other = stdio2._args;
                                    // The argument lists must match element by element under comp.
                                    return x.Equals(other, comp);
                                }
                                return false;
                            }
                            Sse sse = (Sse)this;
                            Sse sse2 = (Sse)(object)obj;
                            // For Sse, equality depends only on the ordinal equality of the URIs.
                            return string.Equals(sse._uri, sse2._uri);
                        }
                        // This is reached when one value is Stdio and the other is Sse.
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                McpTransport self = this;
                // The as test returns false for a wrong-typed or null argument instead of
                // throwing.
                McpTransport y = obj as McpTransport;
                if (y != null)
                {
                    return self.Equals(y, comp);
                }
                return false;
            }

            public bool Equals(McpTransport obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        McpTransport mcpTransport = this;
                        num = ((!(mcpTransport is Sse)) ? 0 : 1);
                        int num2;
                        McpTransport mcpTransport2 = obj;
                        num2 = ((!(mcpTransport2 is Sse)) ? 0 : 1);
                        if (num == num2)
                        {
                            if (this is Stdio)
                            {
                                Stdio stdio = (Stdio)this;
                                Stdio stdio2 = (Stdio)(object)obj;
                                if (string.Equals(stdio._command, stdio2._command))
                                {
                                    // The argument lists are compared with F#'s
                                    // equivalence-relation generic equality rather than a supplied
                                    // comparer.
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(stdio._args, stdio2._args);
                                }
                                return false;
                            }
                            Sse sse = (Sse)this;
                            Sse sse2 = (Sse)(object)obj;
                            return string.Equals(sse._uri, sse2._uri);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                // Only another McpTransport can be equal. Any other object, or null, gives false.
                McpTransport y = obj as McpTransport;
                if (y != null)
                {
                    return Equals(y);
                }
                return false;
            }
        }
    }
}
