/*
 * Turns a caller-supplied generation function into several multi-sample reasoning strategies. Each
 * strategy reports a chosen answer, the candidate texts, a confidence and a token count.
 * executeStrategy and executeStrategyWithVerifier dispatch on the basic pipeline case, and
 * executeExtendedStrategy dispatches on the extended one; selectExtendedPipeline chooses between
 * the two kinds from the compute budget. Consensus voting feeds extracted answers into
 * majorityVote, verifier paths hand every candidate to Verifier.selectBestResult, and
 * tree-of-thoughts repeatedly expands, scores and prunes beams. No state is kept between calls,
 * and token totals sum TokenIds lengths over every generated result, including candidates that
 * were not chosen.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

/// <summary>
/// Advanced reasoning techniques: consensus voting, multi-model, tree-of-thoughts.
/// </summary>
public static partial class AdvancedReasoning
{
    /// <summary>
    /// Find the most common answer among candidates (majority voting).
    /// </summary>
    public static Tuple<string, float> majorityVote(FSharpList<string> answers)
    {
        // An empty list yields an empty answer with zero confidence, which also avoids dividing by
        // a zero length below.
        if (answers.IsEmpty)
        {
            return Tuple.Create("", 0.0f);
        }

        // GroupBy keeps groups in first-occurrence order and OrderByDescending is a stable sort,
        // so on a tie in counts the answer that appeared first in the list wins.
        var counts = answers
            .GroupBy(answer => answer)
            .Select(group => Tuple.Create(group.Key, group.Count()))
            .OrderByDescending(pair => pair.Item2)
            .ToList();
        // Confidence is the winner's share of all answers. For example, answers "4", "4", "5" give
        // counts (4,2) and (5,1), so the result is ("4", 2/3 ≈ 0.667).
        var (answer, count) = counts[0];
        return Tuple.Create(answer, (float)count / (float)answers.Length);
    }

    /// <summary>
    /// Result of multi-candidate reasoning.
    /// </summary>
    public sealed record MultiCandidateResult(
        string SelectedAnswer,
        FSharpList<string> Candidates,
        float SelectionConfidence,
        int TotalTokensUsed,
        FSharpList<Types.GenerationResult> CandidateResults);

    /// <summary>
    /// Generate multiple responses and select the best one.
    /// </summary>
    public static MultiCandidateResult executeConsensusVoting(int numSamples, FSharpFunc<string, Types.GenerationResult> generateFn, string prompt)
    {
        // ListModule.OfSeq materialises the lazy Select once, so generateFn runs exactly max(0,
        // numSamples) times; the later Selects walk the stored list rather than generating again.
        // A non-positive count gives an empty list, an empty answer and zero confidence.
        var results = ListModule.OfSeq(
            Enumerable.Range(1, Math.Max(0, numSamples))
                .Select(_ => generateFn.Invoke(prompt)));

        // extractAnswer runs once per result, in generation order, and majorityVote votes over
        // what it returns. Candidates still carry the full texts, so SelectedAnswer may differ
        // from every entry in Candidates.
        var answers = ListModule.OfSeq(results.Select(result => extractAnswer(result)));
        var (selectedAnswer, confidence) = majorityVote(answers);
        var totalTokens = results.Sum(r => r.TokenIds.Length);

        return new MultiCandidateResult(
            selectedAnswer,
            ListModule.OfSeq(results.Select(r => r.Text)),
            confidence,
            totalTokens,
            results);
    }

    /// <summary>
    /// Generate multiple responses and pick the best via a Verifier.
    /// </summary>
    public static MultiCandidateResult executeVerifierScored(
        int maxCandidates,
        float verifierThreshold,
        Types.IVerifier verifier,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        string prompt)
    {
        // Candidates are generated up front, max(0, maxCandidates) of them, before any
        // verification happens.
        var results = ListModule.OfSeq(
            Enumerable.Range(1, Math.Max(0, maxCandidates))
                .Select(_ => generateFn.Invoke(prompt)));

        // The policy is built from the caller's threshold plus the fixed values 1.0 and 0.0, then
        // passed through the same normalize step used by the other verifier paths.
        var policy = Verifier.VerificationPolicyModule.normalize(
            new Verifier.VerificationPolicy(verifierThreshold, 1.0f, 0.0f));

        // Tokens are summed before selection so that the cost of every candidate is reported, even
        // when none is selected.
        var totalTokens = results.Sum(r => r.TokenIds.Length);

        var selected = Verifier.selectBestResult(policy, verifier, prompt, results);
        // selectBestResult returns an F# option, and a null value here is None.
        if (selected != null)
        {
            var (candidate, decision) = selected.Value;
            return new MultiCandidateResult(
                candidate.Text,
                ListModule.OfSeq(results.Select(r => r.Text)),
                decision.confidence,
                totalTokens,
                results);
        }

        // When nothing is selected, the candidate lists come back empty but the tokens already
        // spent are still reported.
        return new MultiCandidateResult(
            "",
            FSharpList<string>.Empty,
            0.0f,
            totalTokens,
            FSharpList<Types.GenerationResult>.Empty);
    }

    /// <summary>
    /// Result of latent-deliberation reasoning (Coconut-inspired).
    /// Generates multiple candidates and selects the best
    /// via a Verifier — like latent deliberation where multiple
    /// continuous thought paths are explored before selecting one.
    /// </summary>
    public sealed record LatentDeliberationResult(
        Types.GenerationResult SelectedResult,
        Verifier.VerificationDecision Decision,
        FSharpList<Types.GenerationResult> CandidateResults,
        int TotalTokensUsed);

    /// <summary>
    /// Generate multiple candidates and select the best via a Verifier.
    /// Each candidate is explored independently (latent paths), then
    /// only the highest-scoring one survives (discrete commitment).
    /// This is the orchestration analogue of Coconut's continuous thought
    /// exploration followed by discrete token commitment.
    /// </summary>
    public static LatentDeliberationResult executeLatentDeliberation(
        int candidateCount,
        Verifier.VerificationPolicy policy,
        Types.IVerifier verifier,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        string prompt)
    {
        // The caller's policy is normalised before use, and the candidate count is clamped so that
        // at least one generation always happens, even for zero or negative input.
        policy = Verifier.VerificationPolicyModule.normalize(policy);
        var effectiveCandidateCount = Math.Max(1, candidateCount);

        var candidateResults = ListModule.OfSeq(
            Enumerable.Range(1, effectiveCandidateCount)
                .Select(_ =>
                {
                    // Each raw result is passed through withoutReasoning at once, so the verifier
                    // and the returned CandidateResults only ever see the copies.
                    var result = generateFn.Invoke(prompt);
                    // Strip sparse fields we don't need for deliberation
                    return withoutReasoning(result);
                }));

        // The sum covers every stored candidate, which are the stripped copies; stripping keeps
        // TokenIds intact.
        var totalTokens = candidateResults.Sum(r => r.TokenIds.Length);

        // The verifier sees every candidate together with the original prompt.
        var selectedPair = Verifier.selectBestResult(policy, verifier, prompt, candidateResults);
        if (selectedPair != null)
        {
            var (selected, decision) = selectedPair.Value;
            return new LatentDeliberationResult(selected, decision, candidateResults, totalTokens);
        }

        // With no selection, a zeroed placeholder result and a rejected decision with empty
        // evidence are returned. CandidateResults is empty, while totalTokens still counts the
        // generations that were made.
        return new LatentDeliberationResult(
            new Types.GenerationResult(
                "",
                null,
                Array.Empty<int>(),
                new Types.ConfidenceSignals(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0, 0),
                Types.StopReason.EndOfTextToken,
                FSharpValueOption<Types.CalibratedConfidence>.ValueNone,
                FSharpList<Types.ToolCallInfo>.Empty,
                null,
                FSharpValueOption<Types.SpeculationMetrics>.ValueNone,
                FSharpList<Types.CitedSource>.Empty),
            new Verifier.VerificationDecision(
                0.0f,
                false,
                new Verifier.VerificationEvidence(
                    FSharpValueOption<float>.ValueNone,
                    FSharpValueOption<float>.ValueNone,
                    0.0f)),
            FSharpList<Types.GenerationResult>.Empty,
            totalTokens);
    }

    /// <summary>
    /// Rebuilds the result field by field in constructor order, copying everything except the
    /// second field, which is set to null. A new field added to GenerationResult must also be added
    /// here.
    /// </summary>
    private static Types.GenerationResult withoutReasoning(Types.GenerationResult result)
    {
        return new Types.GenerationResult(
            result.Text,
            null,
            result.TokenIds,
            result.Confidence,
            result.StopReason,
            result.CalibratedConfidence,
            result.ToolCalls,
            result.UserSentiment,
            result.SpeculationMetrics,
            result.Citations);
    }

    /// <summary>
    /// Prune beam search - keep only the best beams.
    /// </summary>
    public static FSharpList<Tuple<FSharpList<string>, float>> pruneBeam(
        int beamWidth,
        FSharpFunc<FSharpList<string>, float> evaluator,
        FSharpList<FSharpList<string>> branches)
    {
        // The evaluator runs once per branch, and branches are ranked highest score first. Ties
        // keep their input order. Take returns at most beamWidth items, and none when beamWidth is
        // zero or negative.
        return ListModule.OfSeq(
            branches
                .Select(state => Tuple.Create(state, evaluator.Invoke(state)))
                .OrderByDescending(scored => scored.Item2)
                .Take(beamWidth));
    }

    private static Tuple<FSharpList<FSharpList<string>>, FSharpList<Types.GenerationResult>> expandTotGenerateBranches(
        int branchFactor,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        FSharpList<string> state)
    {
        // The state's lines are joined with newlines to form the prompt, and every branch is
        // generated from this same text.
        var stateText = string.Join("\n", state);
        var generated = ListModule.OfSeq(
            Enumerable.Range(1, Math.Max(0, branchFactor))
                .Select(_ => generateFn.Invoke(stateText)));
        // Each generated text becomes a new last element. For example, state ["Q"] with
        // branchFactor 2 and outputs "a" and "b" gives branches ["Q","a"] and ["Q","b"].
        var branches = ListModule.OfSeq(
            generated.Select(r => ListModule.Append(state, FSharpList<string>.Cons(r.Text, FSharpList<string>.Empty))));
        return Tuple.Create(branches, generated);
    }

    private static Tuple<FSharpList<Tuple<FSharpList<string>, float>>, FSharpList<Types.GenerationResult>> executeTotCollectResults(
        int branchFactor,
        int beamWidth,
        int maxDepth,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        FSharpFunc<FSharpList<string>, float> evaluator,
        int depth,
        FSharpList<Tuple<FSharpList<string>, float>> beams,
        FSharpList<Types.GenerationResult> accResults)
    {
        // Recursion ends at maxDepth, or earlier once pruning has left no beams, for example when
        // beamWidth is zero or less.
        if (depth >= maxDepth || beams.IsEmpty)
        {
            return Tuple.Create(beams, accResults);
        }

        // Every surviving beam is expanded at each depth, so one level costs beams × branchFactor
        // generations.
        var branchPairs = beams
            .Select(beam => expandTotGenerateBranches(branchFactor, generateFn, beam.Item1))
            .ToList();
        var branches = ListModule.OfSeq(branchPairs.SelectMany(pair => pair.Item1));
        var newResults = ListModule.OfSeq(branchPairs.SelectMany(pair => pair.Item2));

        // A zero or negative branchFactor produces no branches; the current beams are then
        // returned unchanged instead of being pruned to nothing.
        if (branches.IsEmpty)
        {
            return Tuple.Create(beams, accResults);
        }

        // Only the top beamWidth branches carry on, but all generated results are kept for cost
        // reporting. For example, branchFactor 3, beamWidth 2 and maxDepth 2 give 3 generations at
        // depth 0 and 6 at depth 1, so 9 results are kept.
        var scored = pruneBeam(beamWidth, evaluator, branches);
        return executeTotCollectResults(
            branchFactor,
            beamWidth,
            maxDepth,
            generateFn,
            evaluator,
            depth + 1,
            scored,
            ListModule.Append(accResults, newResults));
    }

    /// <summary>
    /// Tree-of-thoughts with real LLM generation.
    /// Generates branchFactor candidates per beam at each depth using the caller-provided
    /// generation function, evaluates them with the caller-provided heuristic,
    /// and keeps the top beamWidth at each step.
    /// </summary>
    public static MultiCandidateResult executeTreeOfThoughtsWithCost(
        int branchFactor,
        int beamWidth,
        int maxDepth,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        FSharpFunc<FSharpList<string>, float> evaluator,
        string prompt)
    {
        // Start with initial prompt
        var initialState = FSharpList<string>.Cons(prompt, FSharpList<string>.Empty);
        // The root beam is scored by the evaluator before any generation, so with maxDepth at zero
        // or below the prompt itself is returned with that score and no tokens are counted.
        var beams = FSharpList<Tuple<FSharpList<string>, float>>.Cons(
            Tuple.Create(initialState, evaluator.Invoke(initialState)),
            FSharpList<Tuple<FSharpList<string>, float>>.Empty);
        var (finalBeams, results) = executeTotCollectResults(
            branchFactor, beamWidth, maxDepth, generateFn, evaluator, 0, beams, FSharpList<Types.GenerationResult>.Empty);
        // pruneBeam sorts highest score first, so Head is the best final beam. The empty case
        // falls back to the prompt with zero confidence.
        var bestState = finalBeams.IsEmpty
            ? Tuple.Create(FSharpList<string>.Cons(prompt, FSharpList<string>.Empty), 0.0f)
            : finalBeams.Head;
        // The reported confidence is the raw evaluator score, not a normalised probability. The
        // answer is the last element of the path, which is the deepest generated step.
        var (state, confidence) = bestState;
        var totalTokens = results.Sum(r => r.TokenIds.Length);
        return new MultiCandidateResult(
            ListModule.Last(state),
            ListModule.OfSeq(results.Select(r => r.Text)),
            confidence,
            totalTokens,
            results);
    }

    /// <summary>
    /// Select reasoning pipeline based on compute budget.
    /// When budget is Adaptive and an extended pipeline is available, prefers
    /// the extended pipeline over the basic adaptive pipeline.
    /// </summary>
    public static FSharpChoice<Types.ReasoningPipeline, Types.ReasoningPipelineExtended> selectExtendedPipeline(
        Types.ComputeBudget budget,
        FSharpOption<Types.ReasoningPipelineExtended> extended)
    {
        // extended != null means the F# option is Some, because None is represented as null from
        // C#.
        if (budget.IsAdaptive && extended != null)
        {
            return FSharpChoice<Types.ReasoningPipeline, Types.ReasoningPipelineExtended>.NewChoice2Of2(extended.Value);
        }

        // Every other budget, or a missing extended pipeline, falls back to the basic pipeline
        // chosen by DraftAndRefine.selectPipelineForBudget.
        return FSharpChoice<Types.ReasoningPipeline, Types.ReasoningPipelineExtended>.NewChoice1Of2(
            DraftAndRefine.selectPipelineForBudget(budget));
    }

    /// <summary>
    /// Execute a reasoning strategy and return the final result.
    /// </summary>
    public static MultiCandidateResult executeStrategy(
        Types.ReasoningPipeline pipeline,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        string prompt)
    {
        // Direct, SinglePass and ChainOfThought make one plain call here. The 1.0 confidence is
        // fixed, not measured.
        if (pipeline.IsDirect || pipeline.IsSinglePass)
        {
            var result = generateFn.Invoke(prompt);
            return new MultiCandidateResult(
                result.Text,
                FSharpList<string>.Cons(result.Text, FSharpList<string>.Empty),
                1.0f,
                result.TokenIds.Length,
                FSharpList<Types.GenerationResult>.Cons(result, FSharpList<Types.GenerationResult>.Empty));
        }

        if (pipeline.IsChainOfThought)
        {
            var result = generateFn.Invoke(prompt);
            return new MultiCandidateResult(
                result.Text,
                FSharpList<string>.Cons(result.Text, FSharpList<string>.Empty),
                1.0f,
                result.TokenIds.Length,
                FSharpList<Types.GenerationResult>.Cons(result, FSharpList<Types.GenerationResult>.Empty));
        }

        // The draft-and-refine config copies the defaults and takes only maxPasses from the
        // pipeline case.
        if (pipeline is Types.ReasoningPipeline.DraftAndRefine draftAndRefine)
        {
            var defaults = Types.VerificationConfigs.defaultDraftAndRefine;
            var config = new Types.VerificationConfig(
                defaults.Pipeline,
                draftAndRefine.maxPasses,
                defaults.RefinementThreshold,
                defaults.CritiquePrompt);
            var result = DraftAndRefine.executeDraftAndRefine(config, 0.8f, generateFn, prompt);
            var finalAnswer = result.FinalAnswer;
            // When no confidence is reported, 0.5 is used as a neutral fallback. CandidateResults
            // stays empty, so the token count comes from the draft-and-refine result itself.
            var confidence = result.Confidence.IsSome
                ? result.Confidence.Value.Certainty
                : 0.5f;
            return new MultiCandidateResult(
                finalAnswer,
                ListModule.OfSeq(result.Passes.Select(pass => pass.Answer)),
                confidence,
                result.TotalTokensUsed,
                FSharpList<Types.GenerationResult>.Empty);
        }

        // Every remaining case is handled as ConsensusVoting; the explicit cast relies on no other
        // case reaching this point.
        var consensusVoting = (Types.ReasoningPipeline.ConsensusVoting)pipeline;
        return executeConsensusVoting(consensusVoting.samples, generateFn, prompt);
    }

    /// <summary>
    /// Execute a reasoning strategy, optionally gating with a Verifier.
    /// </summary>
    public static MultiCandidateResult executeStrategyWithVerifier(
        Verifier.VerificationPolicy policy,
        Types.IVerifier verifier,
        Types.ReasoningPipeline pipeline,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        string prompt)
    {
        // The policy is normalised once here and reused by the single-result, latent-deliberation
        // and draft-and-refine branches. Consensus voting ignores it.
        policy = Verifier.VerificationPolicyModule.normalize(policy);

        if (pipeline.IsDirect || pipeline.IsSinglePass)
        {
            // The single result is stripped before verification, and the decision's confidence
            // replaces the fixed 1.0 used by executeStrategy. The answer is returned whatever the
            // decision says.
            var result = generateFn.Invoke(prompt);
            var candidateWithoutReasoning = withoutReasoning(result);
            var decision = Verifier.verifyResult(policy, verifier, prompt, candidateWithoutReasoning);
            return new MultiCandidateResult(
                candidateWithoutReasoning.Text,
                FSharpList<string>.Cons(candidateWithoutReasoning.Text, FSharpList<string>.Empty),
                decision.confidence,
                candidateWithoutReasoning.TokenIds.Length,
                FSharpList<Types.GenerationResult>.Cons(candidateWithoutReasoning, FSharpList<Types.GenerationResult>.Empty));
        }

        if (pipeline.IsChainOfThought)
        {
            // Chain-of-thought under a verifier becomes latent deliberation over three candidates.
            // If none is selected, the answer is empty but the tokens are still counted.
            var result = executeLatentDeliberation(3, policy, verifier, generateFn, prompt);
            return new MultiCandidateResult(
                result.SelectedResult.Text,
                ListModule.OfSeq(result.CandidateResults.Select(candidate => candidate.Text)),
                result.Decision.confidence,
                result.TotalTokensUsed,
                result.CandidateResults);
        }

        if (pipeline is Types.ReasoningPipeline.DraftAndRefine draftAndRefine)
        {
            var defaults = Types.VerificationConfigs.defaultDraftAndRefine;
            var config = new Types.VerificationConfig(
                defaults.Pipeline,
                draftAndRefine.maxPasses,
                defaults.RefinementThreshold,
                defaults.CritiquePrompt);
            var result = DraftAndRefine.executeDraftAndRefineWithVerifier(config, policy, verifier, generateFn, prompt);
            var finalAnswer = result.FinalAnswer;
            // The confidence comes from the verifier decision when there is one and falls back to
            // 0.5 otherwise.
            var confidence = result.Decision.IsSome
                ? result.Decision.Value.confidence
                : 0.5f;
            return new MultiCandidateResult(
                finalAnswer,
                ListModule.OfSeq(result.Passes.Select(pass => pass.Answer)),
                confidence,
                result.TotalTokensUsed,
                FSharpList<Types.GenerationResult>.Empty);
        }

        // Consensus voting is not gated: it takes the same unverified path as executeStrategy.
        var consensusVoting = (Types.ReasoningPipeline.ConsensusVoting)pipeline;
        return executeConsensusVoting(consensusVoting.samples, generateFn, prompt);
    }

    /// <summary>
    /// Execute an extended reasoning strategy (TreeOfThoughts, BestOfN) with
    /// a Verifier gate and optional BeamSearch evaluator for tree expansion.
    /// TreeOfThoughts expands with beam search scored by the evaluator;
    /// BestOfN scores candidates with the verifier.
    /// </summary>
    public static MultiCandidateResult executeExtendedStrategy(
        Types.ReasoningPipelineExtended pipeline,
        Types.IVerifier verifier,
        FSharpFunc<FSharpList<string>, float> evaluator,
        FSharpFunc<string, Types.GenerationResult> generateFn,
        string prompt)
    {
        // Tree-of-thoughts uses only the evaluator and ignores the verifier.
        if (pipeline is Types.ReasoningPipelineExtended.TreeOfThoughts treeOfThoughts)
        {
            return executeTreeOfThoughtsWithCost(
                treeOfThoughts.branchFactor,
                treeOfThoughts.beamWidth,
                treeOfThoughts.maxDepth,
                generateFn,
                evaluator,
                prompt);
        }

        // Any case other than TreeOfThoughts is cast to BestOfN, which uses the verifier and
        // ignores the evaluator.
        var bestOfN = (Types.ReasoningPipelineExtended.BestOfN)pipeline;
        return executeVerifierScored(bestOfN.maxCandidates, bestOfN.verifierThreshold, verifier, generateFn, prompt);
    }
}
