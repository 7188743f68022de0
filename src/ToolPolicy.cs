/*
 * Decides, for each candidate external tool call, whether it should run, and splits a list of
 * calls into those to run and those ruled out. partitionToolCalls maps every call through
 * decideToolUse, then partitions on ShouldInvoke, so both output lists keep input order.
 * decideToolUseCore combines an optional verifier verdict on the current result with an
 * uncertainty score, which it compares against the policy's MinimumEscalationScore. ToolUsePolicy
 * and ToolUseDecision are immutable records with structural equality, ordering and hashing over
 * all their fields. Two shared policies, allowAll and prudent, are built once in a static
 * constructor and exposed through ToolUsePolicyModule.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Cyvivex;

namespace Cyvivex
{
    /// <summary>Policy that determines when to invoke external tools.</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ToolPolicy
    {
        /// <summary>Filters <c>toolCalls</c> into the ones that should run and
        /// the ones that were ruled out, while preserving the original order.</summary>
        public static Tuple<FSharpList<ToolUseDecision>, FSharpList<ToolUseDecision>> partitionToolCalls(
            ToolUsePolicy policy, FSharpOption<Types.IVerifier> verifier, string prompt,
            Types.GenerationResult result, FSharpList<Types.ToolCallInfo> toolCalls) =>
            ListModule.Partition(
                FSharpFunc<ToolUseDecision, bool>.FromConverter(d => d.ShouldInvoke),
                ListModule.Map(
                    FSharpFunc<Types.ToolCallInfo, ToolUseDecision>.FromConverter(toolCall =>
                        decideToolUse(policy, verifier, prompt, result, toolCall)),
                    toolCalls));

        /// <summary>Decides whether a tool call should run, from the verifier's
        /// verdict on the current result and the model's uncertainty.</summary>
        internal static ToolUseDecision decideToolUseCore(ToolUsePolicy policy,
            FSharpOption<Types.IVerifier> verifier, string prompt, Types.GenerationResult result,
            Types.ToolCallInfo toolCall, float uncertainty)
        {
            // An absent verifier is the null F# option, so verifyResult runs only when a verifier
            // is supplied. The verdict is held as a value option and stored in every decision
            // returned below, whichever branch produces it.
            var verification = verifier == null
                ? FSharpValueOption<Verifier.VerificationDecision>.ValueNone
                : FSharpValueOption<Verifier.VerificationDecision>.NewValueSome(
                    Verifier.verifyResult(policy.VerificationPolicy, verifier.Value, prompt, result));

            // A passing verdict suppresses the tool only while uncertainty stays below the
            // threshold; otherwise control falls through to the final check. With prudent's
            // threshold of 0.35, a pass at 0.2 gives answer_already_verified, and a pass at 0.5
            // reaches the final check and gives model_uncertain.
            if (verification.IsSome && verification.Value.Passed)
            {
                if (uncertainty < policy.MinimumEscalationScore)
                    return new ToolUseDecision(
                        toolCall, false, "answer_already_verified", uncertainty, verification);
            }
            else if (verification.IsSome)
            {
                // A failing verdict forces the call whatever the uncertainty, so even an
                // uncertainty of 0.0 escalates once the verifier rejects the result.
                return new ToolUseDecision(
                    toolCall, true, "verifier_rejected_answer", uncertainty, verification);
            }

            // Reached with no verifier, or with a passing verdict whose score was not below the
            // threshold. The threshold is inclusive, so under allowAll (0.0) any non-negative
            // uncertainty runs the tool. A NaN uncertainty fails both this comparison and the one
            // above, so it yields answer_confident_without_tool even after a passing verdict.
            return uncertainty >= policy.MinimumEscalationScore
                ? new ToolUseDecision(toolCall, true, "model_uncertain", uncertainty, verification)
                : new ToolUseDecision(
                    toolCall, false, "answer_confident_without_tool", uncertainty, verification);
        }

        /// <summary>Policy governing external tool use.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class ToolUsePolicy : IEquatable<ToolUsePolicy>, IComparable<ToolUsePolicy>, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable, IComparable
        {
            /// <summary>Optional set of tool names the policy allows.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpOption<FSharpSet<string>> AllowedTools { get; }
            /// <summary>Uncertainty at or above which a tool is worth invoking.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float MinimumEscalationScore { get; }
            /// <summary>Verifier thresholds consulted by the policy.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public Verifier.VerificationPolicy VerificationPolicy { get; }

            /// <summary>
            /// Tells the trimmer to keep this type's fields and properties whenever the constructor
            /// is kept, so reflection-based printing such as the %+A format in ToString can still
            /// see them.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ToolUsePolicy))]
            public ToolUsePolicy(FSharpOption<FSharpSet<string>> allowedTools, float minimumEscalationScore, Verifier.VerificationPolicy verificationPolicy)
            {
                // Arguments are stored without validation; a null allowedTools is the F# None,
                // meaning no tool set was given.
                this.AllowedTools = allowedTools;
                this.MinimumEscalationScore = minimumEscalationScore;
                this.VerificationPolicy = verificationPolicy;
            }

            /// <summary>
            /// Formats the whole record with F#'s %+A structured printer, which lists every field
            /// by name.
            /// </summary>
            public override string ToString() { return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<ToolUsePolicy, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<ToolUsePolicy, string>, Microsoft.FSharp.Core.Unit, string, string, ToolUsePolicy>("%+A")).Invoke(this); }

            /// <summary>
            /// Orders by AllowedTools, then MinimumEscalationScore, then VerificationPolicy,
            /// stopping at the first field that differs. A null argument sorts before this
            /// instance, so the method returns 1.
            /// </summary>
            public int CompareTo(ToolUsePolicy obj) {
                if (obj == null) { return 1; } else {
                    // Comparer<T>.Default treats null as smallest, so a policy whose AllowedTools
                    // is None sorts before one that carries a set.
                    int num = System.Collections.Generic.Comparer<Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Collections.FSharpSet<string>>>.Default.Compare(AllowedTools, obj.AllowedTools);
                    if (num != 0) { return num; } else {
                        // Comparer<float>.Default places NaN before every other value and treats
                        // two NaNs as equal, so this overload gives a total order.
                        num = System.Collections.Generic.Comparer<float>.Default.Compare(MinimumEscalationScore, obj.MinimumEscalationScore);
                        if (num != 0) { return num; } else {
                            return System.Collections.Generic.Comparer<Verifier.VerificationPolicy>.Default.Compare(VerificationPolicy, obj.VerificationPolicy);
                        }
                    }
                }
            }
            /// <summary>
            /// A null argument casts to null and yields 1; an argument of any other type makes the
            /// cast throw InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) { return this.CompareTo((ToolUsePolicy)obj); }
            public int CompareTo(object obj, System.Collections.IComparer comp) {
                ToolUsePolicy obj2 = (ToolUsePolicy)obj;
                if (obj2 == null) { return 1; } else {
                    int num = comp.Compare(AllowedTools, obj2.AllowedTools);
                    if (num != 0) { return num; } else {
                        float score = MinimumEscalationScore;
                        float otherScore = obj2.MinimumEscalationScore;
                        // Ordinary numbers are ordered directly. Only when none of <, > or ==
                        // holds, meaning a NaN is involved, is the result left to comp.
                        num = score < otherScore ? -1 : score > otherScore ? 1 : score == otherScore ? 0 : comp.Compare(score, otherScore);
                        if (num != 0) { return num; } else {
                            return comp.Compare(VerificationPolicy, obj2.VerificationPolicy);
                        }
                    }
                }
            }
            public int GetHashCode(System.Collections.IEqualityComparer comp) {
                int num = 0;
                // Folds the fields from last to first. Each step adds the field's hash to the
                // previous value shifted left 6 plus the previous value shifted right 2, then adds
                // a fixed constant, so swapping field values changes the hash.
                num = -1640531527 + (comp.GetHashCode(VerificationPolicy) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (comp.GetHashCode(MinimumEscalationScore) + ((num << 6) + (num >> 2)));
                // A None AllowedTools contributes 0 without calling comp.
                num = -1640531527 + ((AllowedTools == null ? 0 : comp.GetHashCode(AllowedTools)) + ((num << 6) + (num >> 2)));
                return num;
            }
            /// <summary>
            /// Uses F#'s generic equality comparer, so the hash follows the same structural rules
            /// as the comparer-based Equals.
            /// </summary>
            public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
            public bool Equals(ToolUsePolicy obj, System.Collections.IEqualityComparer comp) {
                if (obj == null) { return false; } else {
                    bool eq = comp.Equals(AllowedTools, obj.AllowedTools);
                    if (!eq) {
                        return false;
                    } else {
                        // Plain != is used here, so a NaN score never matches, not even a NaN
                        // score on the same instance.
                        if (MinimumEscalationScore != obj.MinimumEscalationScore) { return false; } else {
                            return comp.Equals(VerificationPolicy, obj.VerificationPolicy);
                        }
                    }
                }
            }
            /// <summary>
            /// Returns false for null and for any object that is not a ToolUsePolicy, instead of
            /// throwing.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) { var tmp = obj as ToolUsePolicy; return tmp != null ? this.Equals(tmp, comp) : false; }
            public bool Equals(ToolUsePolicy obj) { if (obj == null) { return false; } else {
                    bool eq = object.Equals(AllowedTools, obj.AllowedTools);
                    if (!eq) {
                        return false;
                    } else {
                        float num;
                        float num2;
                        num = MinimumEscalationScore;
                        num2 = obj.MinimumEscalationScore;
                        // num != num is true only for NaN, so two NaN scores count as equal here.
                        // A policy with a NaN score therefore still equals itself, which the
                        // comparer overload above does not allow.
                        if (!(num == num2) && !((num != num) && (num2 != num2))) { return false; } else {
                            return VerificationPolicy.Equals(obj.VerificationPolicy);
                        }
                    }
                 }
            }
            public override bool Equals(object obj) { var tmp = obj as ToolUsePolicy; return tmp != null ? this.Equals(tmp) : false; }
        }

        /// <summary>Predefined tool-use policies.</summary>
        [RequireQualifiedAccess]
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class ToolUsePolicyModule
        {
            /// <summary>Invokes tools at any level of uncertainty.</summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static ToolUsePolicy allowAll { get { return global::Cyvivex.StartupCode.ToolPolicy.allowAll; } }
            /// <summary>Consult tools only for weak answers.</summary>
            [CompilationMapping(SourceConstructFlags.Value)]
            public static ToolUsePolicy prudent { get { return global::Cyvivex.StartupCode.ToolPolicy.prudent; } }
        }

        /// <summary>Outcome of deciding whether a single tool call should run.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class ToolUseDecision : IEquatable<ToolUseDecision>, IComparable<ToolUseDecision>, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable, IComparable
        {
            /// <summary>Candidate external invocation this decision concerns.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public Types.ToolCallInfo ToolCall { get; }
            /// <summary>Whether the agent should invoke the external tool.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public bool ShouldInvoke { get; }
            /// <summary>Short code explaining the decision.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string Reason { get; }
            /// <summary>Uncertainty estimate that motivated the decision.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public float EscalationScore { get; }
            /// <summary>Verifier report when the task declared a verifier.</summary>
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpValueOption<Verifier.VerificationDecision> Verification { get; }

            /// <summary>
            /// Keeps this record's fields and properties for reflection when trimming, as on
            /// ToolUsePolicy, so %+A printing keeps working.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ToolUseDecision))]
            public ToolUseDecision(Types.ToolCallInfo toolCall, bool shouldInvoke, string reason, float escalationScore, FSharpValueOption<Verifier.VerificationDecision> verification)
            {
                // Values are stored as given; decideToolUseCore supplies one of four fixed reason
                // codes and the verdict it computed.
                this.ToolCall = toolCall;
                this.ShouldInvoke = shouldInvoke;
                this.Reason = reason;
                this.EscalationScore = escalationScore;
                this.Verification = verification;
            }

            /// <summary>
            /// Prints every field by name through the %+A structured format.
            /// </summary>
            public override string ToString() { return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<ToolUseDecision, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<ToolUseDecision, string>, Microsoft.FSharp.Core.Unit, string, string, ToolUseDecision>("%+A")).Invoke(this); }

            /// <summary>
            /// Orders by ToolCall, then ShouldInvoke, then Reason, then EscalationScore, then
            /// Verification, stopping at the first difference. A null argument returns 1.
            /// </summary>
            public int CompareTo(ToolUseDecision obj) {
                if (obj == null) { return 1; } else {
                    int num = ((System.Collections.Generic.Comparer<Types.ToolCallInfo>.Default.Compare(ToolCall, obj.ToolCall)));
                    if (num != 0) { return num; } else {
                        num = ((System.Collections.Generic.Comparer<bool>.Default.Compare(ShouldInvoke, obj.ShouldInvoke)));
                        if (num != 0) { return num; } else {
                            // Ordinal comparison of the reason codes, independent of culture; a
                            // null Reason sorts before any non-null one.
                            num = ((System.StringComparer.Ordinal.Compare(Reason, obj.Reason)));
                            if (num != 0) { return num; } else {
                                num = ((System.Collections.Generic.Comparer<float>.Default.Compare(EscalationScore, obj.EscalationScore)));
                                if (num != 0) { return num; } else {
                                    return System.Collections.Generic.Comparer<Microsoft.FSharp.Core.FSharpValueOption<Verifier.VerificationDecision>>.Default.Compare(Verification, obj.Verification);
                                }
                            }
                        }
                    }
                }
            }
            public int CompareTo(object obj) { return this.CompareTo((ToolUseDecision)obj); }
            public int CompareTo(object obj, System.Collections.IComparer comp) {
                ToolUseDecision objTemp = (ToolUseDecision)obj;
                if (objTemp == null) { return 1; } else {
                    // Delegates to ToolCall's own structural comparison with the same comp, so
                    // nested fields follow the caller's rules.
                    int num = ToolCall.CompareTo((object)objTemp.ToolCall, comp);
                    if (num != 0) { return num; } else {
                        // Subtracting the bools as 0 or 1 gives -1, 0 or 1, with false before
                        // true, matching the generic overload.
                        num = (ShouldInvoke ? 1 : 0) - (objTemp.ShouldInvoke ? 1 : 0);
                        if (num != 0) { return num; } else {
                            num = ((System.StringComparer.Ordinal.Compare(Reason, objTemp.Reason)));
                            if (num != 0) { return num; } else {
                                float score = EscalationScore;
                                float otherScore = objTemp.EscalationScore;
                                // Same NaN handling as ToolUsePolicy: direct comparison for
                                // numbers, and comp decides only when a NaN is present.
                                num = score < otherScore ? -1 : score > otherScore ? 1 : score == otherScore ? 0 : comp.Compare(score, otherScore);
                                if (num != 0) { return num; } else {
                                    return Verification.CompareTo((object)objTemp.Verification, comp);
                                }
                            }
                        }
                    }
                }
            }
            public int GetHashCode(System.Collections.IEqualityComparer comp) {
                int num = 0;
                // Folds fields from last to first with the same shift-and-add step as
                // ToolUsePolicy, starting from the verification verdict.
                num = -1640531527 + (Verification.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (comp.GetHashCode(EscalationScore) + ((num << 6) + (num >> 2)));
                // Reason is hashed with string.GetHashCode rather than comp, and a null Reason
                // contributes 0.
                num = -1640531527 + ((Reason != null ? Reason.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                // ShouldInvoke contributes 1 or 0.
                num = -1640531527 + ((ShouldInvoke ? 1 : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (ToolCall.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }
            /// <summary>
            /// Routes through the comparer-based hash with F#'s generic equality comparer.
            /// </summary>
            public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
            public bool Equals(ToolUseDecision obj, System.Collections.IEqualityComparer comp) {
                if (obj == null) { return false; } else {
                    // Compares the tool call structurally with comp before checking the cheaper
                    // scalar fields.
                    bool eq = (ToolCall).Equals(obj.ToolCall, comp);
                    if (!eq) {
                        return false;
                    } else {
                        if(ShouldInvoke != obj.ShouldInvoke) { return false; } else {
                        // string.Equals is ordinal and case-sensitive, and two null reasons are
                        // equal.
                        if(!(string.Equals(Reason,obj.Reason))) { return false; } else {
                        // As in ToolUsePolicy, this overload treats a NaN score as unequal to
                        // everything.
                        if (EscalationScore != obj.EscalationScore) { return false; } else {
                        return (Verification).Equals((object)obj.Verification, comp); } } }
                    }
                }
            }
            /// <summary>
            /// Returns false for null or for any object that is not a ToolUseDecision.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) { var tmp = obj as ToolUseDecision; return tmp != null ? this.Equals(tmp, comp) : false; }
            public bool Equals(ToolUseDecision obj) { if (obj == null) { return false; } else {
                    bool eq = ToolCall.Equals(obj.ToolCall);
                    if (!eq) {
                        return false;
                    } else {
                        if(ShouldInvoke != obj.ShouldInvoke) { return false; } else {
                        if(!(string.Equals(Reason,obj.Reason))) { return false; } else {
                        float num;
                        float num2;
                        num = EscalationScore;
                        num2 = obj.EscalationScore;
                        // Here two NaN scores compare equal, so a decision built from a NaN
                        // uncertainty still equals itself.
                        if (!(num == num2) && !((num != num) && (num2 != num2))) { return false; } else {
                        return (Verification).Equals(obj.Verification); } } }
                    }
                 }
            }
            /// <summary>
            /// Non-ToolUseDecision arguments, including null, yield false.
            /// </summary>
            public override bool Equals(object obj) { var tmp = obj as ToolUseDecision; return tmp != null ? this.Equals(tmp) : false; }
        }
    }

}

namespace Cyvivex.StartupCode
{
    /// <summary>
    /// Holds the single instances that the allowAll and prudent properties in ToolUsePolicyModule
    /// return.
    /// </summary>
    static class ToolPolicy
    {
        /// <summary>
        /// Hidden from debugger displays; the values are read through ToolUsePolicyModule.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Cyvivex.ToolPolicy.ToolUsePolicy allowAll;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Cyvivex.ToolPolicy.ToolUsePolicy prudent;
        /// <summary>
        /// Runs once, before either field is first read, so every read of allowAll or prudent
        /// returns the same instance.
        /// </summary>
        static ToolPolicy()
        {
          // No tool set, a threshold of 0.0 and the default verifier policy. Any non-negative
          // uncertainty meets the threshold, so even a verified answer at 0.0 gets model_uncertain
          // and the tool runs.
          allowAll = new Cyvivex.ToolPolicy.ToolUsePolicy(
            default(Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Collections.FSharpSet<string>>), 
            (float)0.0, 
            Cyvivex.Verifier.VerificationPolicyModule.defaultPolicy
          );
          // Threshold 0.35 with a verifier policy built from the default weights, its first field
          // set to 0.8, then passed through normalize. Without a verifier, an uncertainty of 0.34
          // skips the tool and 0.35 runs it.
          prudent = new Cyvivex.ToolPolicy.ToolUsePolicy(
            default(Microsoft.FSharp.Core.FSharpOption<Microsoft.FSharp.Collections.FSharpSet<string>>), 
            (float)0.35, 
            Cyvivex.Verifier.VerificationPolicyModule.normalize(
              new Cyvivex.Verifier.VerificationPolicy(
                (float)0.8, 
                Cyvivex.Verifier.VerificationPolicyModule.defaultPolicy.VerifierWeight, 
                Cyvivex.Verifier.VerificationPolicyModule.defaultPolicy.ConfidenceWeight
              )
            )
          );
        }
    }
}
