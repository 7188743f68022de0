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
        /// The critique of a draft (the config's critique prompt with {draft} replaced), then a
        /// refined answer written from the question, the draft and that critique. Both
        /// generations are returned, critique first.
        /// </summary>
        internal static Tuple<Types.GenerationResult, Types.GenerationResult> critiqueAndRefine(
            Types.VerificationConfig config,
            FSharpFunc<string, Types.GenerationResult> generateFn,
            string prompt,
            string draft)
        {
            var critique = generateFn.Invoke(config.CritiquePrompt.Replace("{draft}", draft));
            var refined = generateFn.Invoke(
                prompt + "\n\nDraft:\n" + draft + "\n\nCritique:\n" + critique.Text + "\n\nImproved answer:");
            return Tuple.Create(critique, refined);
        }

        /// <summary>
        /// Drafts an answer, then critiques and refines it until its confidence score reaches the
        /// threshold or config.MaxPasses passes (the draft counts as the first) are done. The last
        /// pass is the final answer; every generation, critiques included, counts toward the tokens.
        /// </summary>
        public static DraftAndRefineResult executeDraftAndRefine(Types.VerificationConfig config, float threshold, FSharpFunc<string, Types.GenerationResult> generateFn, string prompt)
        {
            var current = generateFn.Invoke(prompt);
            var passes = new System.Collections.Generic.List<RefinementPass> { new RefinementPass(1, current.Text) };
            int totalTokens = current.TokenIds.Length;
            var score = Verifier.confidenceScore(current);
            while (passes.Count < config.MaxPasses && !(score.IsSome && score.Value >= threshold))
            {
                var (critique, refined) = critiqueAndRefine(config, generateFn, prompt, current.Text);
                totalTokens += critique.TokenIds.Length + refined.TokenIds.Length;
                current = refined;
                passes.Add(new RefinementPass(passes.Count + 1, current.Text));
                score = Verifier.confidenceScore(current);
            }

            return new DraftAndRefineResult(
                current.Text,
                ListModule.OfSeq(passes),
                score.IsSome
                    ? FSharpValueOption<RefinementConfidence>.NewValueSome(new RefinementConfidence(Verifier.clamp01(score.Value)))
                    : FSharpValueOption<RefinementConfidence>.ValueNone,
                totalTokens);
        }

        /// <summary>
        /// As executeDraftAndRefine, but each pass is checked by the verifier under the policy and
        /// refining stops at the first pass the verifier lets through. The decision returned is
        /// the last pass's.
        /// </summary>
        public static VerifiedDraftAndRefineResult executeDraftAndRefineWithVerifier(Types.VerificationConfig config, Verifier.VerificationPolicy policy, Types.IVerifier verifier, FSharpFunc<string, Types.GenerationResult> generateFn, string prompt)
        {
            var current = generateFn.Invoke(prompt);
            var passes = new System.Collections.Generic.List<RefinementPass> { new RefinementPass(1, current.Text) };
            int totalTokens = current.TokenIds.Length;
            var decision = Verifier.verifyResult(policy, verifier, prompt, current);
            while (passes.Count < config.MaxPasses && !decision.Passed)
            {
                var (critique, refined) = critiqueAndRefine(config, generateFn, prompt, current.Text);
                totalTokens += critique.TokenIds.Length + refined.TokenIds.Length;
                current = refined;
                passes.Add(new RefinementPass(passes.Count + 1, current.Text));
                decision = Verifier.verifyResult(policy, verifier, prompt, current);
            }

            return new VerifiedDraftAndRefineResult(
                current.Text,
                ListModule.OfSeq(passes),
                FSharpValueOption<Verifier.VerificationDecision>.NewValueSome(decision),
                totalTokens);
        }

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
