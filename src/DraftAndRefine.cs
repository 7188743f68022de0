using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// Draft-and-refine reasoning: a first draft, then critique and refinement passes.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class DraftAndRefine
    {
        /// <summary>One draft or refinement pass and the answer it produced.</summary>
        [Serializable]
        public sealed record RefinementPass(int PassNumber, string Answer);

        /// <summary>How certain the final answer is, from 0 to 1.</summary>
        [Serializable]
        public sealed record RefinementConfidence(float Certainty);

        /// <summary>Outcome of a draft-and-refine run.</summary>
        [Serializable]
        public sealed record DraftAndRefineResult(
            string FinalAnswer,
            FSharpList<RefinementPass> Passes,
            FSharpValueOption<RefinementConfidence> Confidence,
            int TotalTokensUsed);

        /// <summary>Outcome of a draft-and-refine run gated by a verifier.</summary>
        [Serializable]
        public sealed record VerifiedDraftAndRefineResult(
            string FinalAnswer,
            FSharpList<RefinementPass> Passes,
            FSharpValueOption<Verifier.VerificationDecision> Decision,
            int TotalTokensUsed);

        /// <summary>
        /// A standard budget answers directly; an adaptive budget drafts and refines with the
        /// default number of passes.
        /// </summary>
        public static Types.ReasoningPipeline selectPipelineForBudget(Types.ComputeBudget budget)
        {
            return budget.IsAdaptive
                ? Types.VerificationConfigs.defaultDraftAndRefine.Pipeline
                : Types.ReasoningPipeline.Direct;
        }
    }
}
