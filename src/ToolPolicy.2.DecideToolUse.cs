using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class ToolPolicy
    {
        /// <summary>
        /// A tool outside the policy's allowed set is never invoked. Otherwise the model's
        /// uncertainty is read from the result's confidence signals and the verifier decides.
        /// </summary>
        internal static ToolUseDecision decideToolUse(ToolUsePolicy policy,
            FSharpOption<Types.IVerifier> verifier, string prompt, Types.GenerationResult result,
            Types.ToolCallInfo toolCall)
        {
            if (policy.AllowedTools != null && !policy.AllowedTools.Value.Contains(toolCall.Name))
            {
                return new ToolUseDecision(toolCall, false, "tool_not_allowed", 0.0f,
                    FSharpValueOption<Verifier.VerificationDecision>.ValueNone);
            }
            float uncertainty = Orchestrator.escalationScore(result.Confidence);
            return decideToolUseCore(policy, verifier, prompt, result, toolCall, uncertainty);
        }
    }
}
