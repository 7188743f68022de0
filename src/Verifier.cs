/*
 * Turns candidate answers into accept-or-reject decisions on a 0 to 1 scale. A verifier's score
 * for the prompt and candidate is clamped and, for a full generation result, blended with a
 * confidence score. That confidence comes from the result's calibrated value or, failing that,
 * from a weighted mix of its token signals. The blend uses the policy's weights normalized to sum
 * to 1, and it passes when it reaches the policy's threshold. selectBestResult runs this check
 * over a list of results and keeps the winner, while PromptBasedVerifier grades candidates by
 * asking a generation function and reading a number from its reply.
 */
using System;
using System.Globalization;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Verifier
    {
        /// <summary>
        /// Bounds a score to [0, 1], so 1.7 becomes 1 and -0.2 becomes 0.
        /// </summary>
        internal static float clamp01(float value)
        {
            // A NaN input stays NaN, because Math.Min and Math.Max return NaN when either argument
            // is NaN; such a score then fails every >= threshold test.
            return Math.Max(0.0f, Math.Min(1.0f, value));
        }

        public static float confidenceScoreFromSignals(Types.ConfidenceSignals signals)
        {
            // Means at or above the divisor drive a penalty term to 0. For example, entropyMean
            // 2.5 gives 0.5. Negative means can push a term above 1, and only the final clamp
            // bounds the total.
            // The signals are read from the ConfidenceSignals fields of the same meaning: mean
            // entropy, mean varentropy, mean top-token probability, hedging count, repetition rate
            // and unique-token ratio.
            float entropyPenalty = 1.0f - Math.Min(1.0f, signals.MeanTokenEntropy / 5.0f);
            float oddsPenalty = 1.0f - Math.Min(1.0f, signals.MeanVarentropy / 3.0f);
            // The top-token probability and unique-token ratio enter as they are, only clamped, so
            // higher values raise the score.
            float volatilityBonus = clamp01(signals.TopTokenProbMean);
            float tryagainPenalty = 1.0f - Math.Min(1.0f, signals.HedgingTokenCount / 5.0f);
            // The repetition rate is inverted, so a rate of 0.1 contributes 0.9 before weighting.
            float dontKnowBonus = 1.0f - clamp01(signals.RepetitionRate);
            float stopProbabilityPenalty = clamp01(signals.UniqueTokenRatio);

            // The six weights sum to 1.0, so in-range terms give a total in [0, 1]. Example: top
            // prob 0.8, entropy 1.0 (0.8), varentropy 1.5 (0.5), no hedging (1), repetition 0.1
            // (0.9), unique ratio 0.7 gives 0.24 + 0.16 + 0.075 + 0.15 + 0.09 + 0.07 = 0.785.
            float total =
                0.30f * volatilityBonus +
                0.20f * entropyPenalty +
                0.15f * oddsPenalty +
                0.15f * tryagainPenalty +
                0.10f * dontKnowBonus +
                0.10f * stopProbabilityPenalty;

            return clamp01(total);
        }

        /// <summary>
        /// Always returns a value: the calibrated score when the result carries one, otherwise the
        /// score derived from its raw signals. Unlike the signal path, the calibrated score is
        /// passed through without clamping.
        /// </summary>
        public static FSharpValueOption<float> confidenceScore(Types.GenerationResult result)
        {
            var calibrated = result.CalibratedConfidence;
            if (calibrated.IsSome)
            {
                return FSharpValueOption<float>.NewValueSome(calibrated.Value.CalibratedScore);
            }

            return FSharpValueOption<float>.NewValueSome(confidenceScoreFromSignals(result.Confidence));
        }

        /// <summary>
        /// Weights apply only when both scores are present. With just one, that score is used
        /// unweighted, and with neither the result is 0. Example with the default policy: verifier
        /// 0.8 and confidence 0.6 give 0.65 * 0.8 + 0.35 * 0.6 = 0.73.
        /// </summary>
        public static float combineScores(VerificationPolicy policy, FSharpValueOption<float> verifierScore, FSharpValueOption<float> confidenceScore)
        {
            // Normalizing first means weights such as 2 and 1 act as 0.667 and 0.333, so the blend
            // stays within the range of its inputs.
            var normalizedPolicy = VerificationPolicyModule.normalize(policy);
            float score;
            if (verifierScore.IsSome && confidenceScore.IsSome)
            {
                score = normalizedPolicy.VerifierWeight * verifierScore.Value + normalizedPolicy.ConfidenceWeight * confidenceScore.Value;
            }
            else if (verifierScore.IsSome)
            {
                score = verifierScore.Value;
            }
            else if (confidenceScore.IsSome)
            {
                score = confidenceScore.Value;
            }
            else
            {
                score = 0.0f;
            }

            return clamp01(score);
        }

        /// <summary>
        /// With no confidence score supplied, the combined score equals the clamped verifier score,
        /// and the policy's weights have no effect.
        /// </summary>
        public static VerificationDecision verifyText(VerificationPolicy policy, Types.IVerifier verifier, string prompt, string candidate)
        {
            var verifierScore = FSharpValueOption<float>.NewValueSome(clamp01(verifier.Score(prompt, candidate)));
            float combinedScore = combineScores(policy, verifierScore, FSharpValueOption<float>.ValueNone);
            // The pass test uses the policy's own threshold, which normalize carries over
            // unchanged.
            return new VerificationDecision(
                combinedScore,
                combinedScore >= policy.MinimumAcceptableScore,
                new VerificationEvidence(verifierScore, FSharpValueOption<float>.ValueNone, combinedScore));
        }

        /// <summary>
        /// Calls the verifier on the result's text once, and since confidenceScore always yields a
        /// value, the weighted branch of combineScores is the one taken here.
        /// </summary>
        public static VerificationDecision verifyResult(VerificationPolicy policy, Types.IVerifier verifier, string prompt, Types.GenerationResult result)
        {
            var verifierScore = FSharpValueOption<float>.NewValueSome(clamp01(verifier.Score(prompt, result.Text)));
            var confidence = confidenceScore(result);
            float combinedScore = combineScores(policy, verifierScore, confidence);
            return new VerificationDecision(
                combinedScore,
                combinedScore >= policy.MinimumAcceptableScore,
                new VerificationEvidence(verifierScore, confidence, combinedScore));
        }

        /// <summary>
        /// Verifies every result, one verifier call each, and returns None for an empty list.
        /// </summary>
        public static FSharpOption<Tuple<Types.GenerationResult, VerificationDecision>> selectBestResult(
            VerificationPolicy policy,
            Types.IVerifier verifier,
            string prompt,
            FSharpList<Types.GenerationResult> results)
        {
            // A passing decision outranks a failing one whatever the scores, and only among equals
            // in Passed does the higher score win. For example, a pass at 0.55 beats a fail at
            // 0.49.
            static bool scoreBefore(VerificationDecision left, VerificationDecision right)
            {
                if (left.Passed != right.Passed)
                {
                    return left.Passed;
                }

                return left.Score > right.Score;
            }

            Tuple<Types.GenerationResult, VerificationDecision> best = null;
            foreach (var result in results)
            {
                var candidate = Tuple.Create(result, verifyResult(policy, verifier, prompt, result));
                // The strict comparison keeps the earlier result on a tie, so the first of equally
                // ranked results is returned.
                if (best == null || scoreBefore(candidate.Item2, best.Item2))
                {
                    best = candidate;
                }
            }

            if (best == null)
            {
                return FSharpOption<Tuple<Types.GenerationResult, VerificationDecision>>.None;
            }

            return FSharpOption<Tuple<Types.GenerationResult, VerificationDecision>>.Some(best);
        }

        /// <summary>
        /// Puts five parts, separated by blank lines, around the question and the candidate, and
        /// asks for a single number in [0, 1].
        /// </summary>
        public static string defaultPromptBuilder(string prompt, string candidate)
        {
            return string.Join("\n\n", new[]
            {
                "You are a strict answer verifier.",
                "Question:\n" + prompt,
                "Candidate answer:\n" + candidate,
                "Score the candidate from 0.0 to 1.0 for correctness, completeness, and directness.",
                "Respond with only a single numeric score like 0.82."
            });
        }

        /// <summary>
        /// Returns the first token that reads as a score, scanning left to right. Example: "Score:
        /// 0.82." splits into "Score" and "0.82.", and trimming the trailing period yields 0.82.
        /// </summary>
        public static FSharpValueOption<float> tryParseScore(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return FSharpValueOption<float>.ValueNone;
            }

            // Brackets, quotes and punctuation count as separators, so replies like "(0.7)" or
            // "score=[0.9]" still expose the bare number.
            char[] separators =
                { ' ', '\n', '\r', '\t', ',', ':', ';', '(', ')', '[', ']', '{', '}', '"', '\'' };

            foreach (var token in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                // Trailing sentence marks and a percent sign are stripped before parsing, so "85%"
                // parses as 85 while the raw token still shows the sign.
                var trimmed = token.Trim().TrimEnd('.', '!', '?', '%');

                // Invariant culture fixes the period as the decimal point, and NumberStyles.Float
                // also accepts exponents such as "8e-1".
                if (float.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    if (value >= 0.0f && value <= 1.0f)
                    {
                        return FSharpValueOption<float>.NewValueSome(value);
                    }

                    // Values above 1 count only as percentages up to 100: "85%" gives 0.85, while
                    // a bare "7" with no percent sign anywhere is skipped and the scan continues.
                    if (value > 1.0f && value <= 100.0f && token.Contains('%'))
                    {
                        return FSharpValueOption<float>.NewValueSome(value / 100.0f);
                    }

                    // A percent sign anywhere in the text is enough, so in "85 (%)" the token 85
                    // still becomes 0.85.
                    if (value > 1.0f && value <= 100.0f && text.Contains('%'))
                    {
                        return FSharpValueOption<float>.NewValueSome(value / 100.0f);
                    }
                }
            }

            // Reached when no token qualifies, for example "seven out of ten" or values only above
            // 100.
            return FSharpValueOption<float>.ValueNone;
        }

        public static Types.IVerifier createPromptBasedVerifier(
            FSharpFunc<string, Types.GenerationResult> generateFn,
            FSharpOption<FSharpFunc<string, FSharpFunc<string, string>>> promptBuilder)
        {
            // An F# None option is represented as null, so this branch is the case where no custom
            // builder is given.
            if (promptBuilder == null)
            {
                return new PromptBasedVerifier(generateFn, null, null);
            }

            // The builder is unwrapped and wrapped again in a fresh Some before being handed on.
            return new PromptBasedVerifier(
                generateFn,
                FSharpOption<FSharpFunc<string, FSharpFunc<string, string>>>.Some(promptBuilder.Value),
                null);
        }

        [Serializable]
        public sealed record VerificationPolicy : IComparable<VerificationPolicy>, IComparable
        {
            /// <summary>
            /// Weights are stored as given, and combineScores normalizes them on each use.
            /// </summary>
            public VerificationPolicy(float minimumAcceptableScore, float verifierWeight, float confidenceWeight)
            {
                MinimumAcceptableScore = minimumAcceptableScore;
                VerifierWeight = verifierWeight;
                ConfidenceWeight = confidenceWeight;
            }

            public float MinimumAcceptableScore { get; init; }

            public float VerifierWeight { get; init; }

            public float ConfidenceWeight { get; init; }

            /// <summary>
            /// Orders by threshold, then verifier weight, then confidence weight, and any instance
            /// sorts above null.
            /// </summary>
            public int CompareTo(VerificationPolicy obj)
            {
                if (obj == null)
                {
                    return 1;
                }

                int result = MinimumAcceptableScore.CompareTo(obj.MinimumAcceptableScore);
                if (result != 0)
                {
                    return result;
                }

                result = VerifierWeight.CompareTo(obj.VerifierWeight);
                if (result != 0)
                {
                    return result;
                }

                return ConfidenceWeight.CompareTo(obj.ConfidenceWeight);
            }

            public int CompareTo(object obj)
            {
                // An argument of another type makes the cast throw an InvalidCastException.
                return CompareTo((VerificationPolicy)obj);
            }
        }

        [Serializable]
        public sealed record VerificationEvidence : IComparable<VerificationEvidence>, IComparable
        {
            public VerificationEvidence(FSharpValueOption<float> verifierScore, FSharpValueOption<float> confidenceScore, float combinedScore)
            {
                VerifierScore = verifierScore;
                ConfidenceScore = confidenceScore;
                CombinedScore = combinedScore;
            }

            public FSharpValueOption<float> VerifierScore { get; init; }

            public FSharpValueOption<float> ConfidenceScore { get; init; }

            public float CombinedScore { get; init; }

            /// <summary>
            /// Compares the verifier score, then the confidence score, then the combined score,
            /// each decided before the next is consulted.
            /// </summary>
            public int CompareTo(VerificationEvidence obj)
            {
                if (obj == null)
                {
                    return 1;
                }

                int result = VerifierScore.CompareTo(obj.VerifierScore, LanguagePrimitives.GenericComparer);
                if (result != 0)
                {
                    return result;
                }

                result = ConfidenceScore.CompareTo(obj.ConfidenceScore, LanguagePrimitives.GenericComparer);
                if (result != 0)
                {
                    return result;
                }

                return CombinedScore.CompareTo(obj.CombinedScore);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((VerificationEvidence)obj);
            }
        }

        [Serializable]
        public sealed record VerificationDecision : IComparable<VerificationDecision>, IComparable
        {
            public VerificationDecision(float score, bool passed, VerificationEvidence evidence)
            {
                Score = score;
                Passed = passed;
                Evidence = evidence;
            }

            public float Score { get; init; }

            public bool Passed { get; init; }

            public VerificationEvidence Evidence { get; init; }

            /// The decision's confidence in the candidate: its combined score.
            internal float confidence => Score;

            /// <summary>
            /// This ordering puts Score before Passed, unlike the pass-first ranking in
            /// selectBestResult.
            /// </summary>
            public int CompareTo(VerificationDecision obj)
            {
                if (obj == null)
                {
                    return 1;
                }

                int result = Score.CompareTo(obj.Score);
                if (result != 0)
                {
                    return result;
                }

                result = Passed.CompareTo(obj.Passed);
                if (result != 0)
                {
                    return result;
                }

                return Evidence.CompareTo(obj.Evidence);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((VerificationDecision)obj);
            }
        }

        [Serializable]
        public partial class PromptBasedVerifier : Types.IVerifier
        {
            /// <summary>
            /// Produces a generation result from the verifier prompt; its text is parsed, and its
            /// confidence serves as the fallback.
            /// </summary>
            internal FSharpFunc<string, Types.GenerationResult> generateFn;
            /// <summary>
            /// Curried builder taking the original prompt and then the candidate; InvokeFast
            /// applies both arguments in one call.
            /// </summary>
            internal FSharpFunc<string, FSharpFunc<string, string>> buildPrompt;
            /// <summary>
            /// Maps the generated text to an optional score, and None sends Score to the confidence
            /// fallback.
            /// </summary>
            internal FSharpFunc<string, FSharpValueOption<float>> parseScore;

            float Types.IVerifier.Score(string prompt, string candidate)
            {
                // The verifier prompt is built from both inputs and run through the same kind of
                // generation being judged.
                var verifierPrompt = FSharpFunc<string, string>.InvokeFast(buildPrompt, prompt, candidate);
                var result = generateFn.Invoke(verifierPrompt);

                var parsed = parseScore.Invoke(result.Text);
                if (parsed.IsSome)
                {
                    return clamp01(parsed.Value);
                }

                // When no number can be read, the verifier reply's own confidence is used instead,
                // clamped like the parsed value.
                var confidence = confidenceScore(result);
                if (confidence.IsSome)
                {
                    return clamp01(confidence.Value);
                }

                return 0.0f;
            }
        }

        public static class VerificationPolicyModule
        {
            /// <summary>
            /// All four presets use a threshold of 0.5, and their weights already sum to 1, so
            /// normalize leaves them unchanged.
            /// </summary>
            public static VerificationPolicy defaultPolicy { get; } =
                new VerificationPolicy(0.5f, 0.65f, 0.35f);

            public static VerificationPolicy verifierDominant { get; } =
                new VerificationPolicy(0.5f, 0.85f, 0.15f);

            public static VerificationPolicy balanced { get; } =
                new VerificationPolicy(0.5f, 0.5f, 0.5f);

            public static VerificationPolicy confidenceDominant { get; } =
                new VerificationPolicy(0.5f, 0.15f, 0.85f);

            /// <summary>
            /// Returns a copy with only the threshold replaced and the weights untouched; the given
            /// policy is not modified.
            /// </summary>
            public static VerificationPolicy withThreshold(float threshold, VerificationPolicy policy)
            {
                return policy with { MinimumAcceptableScore = threshold };
            }

            /// <summary>
            /// Negative weights are floored at 0 before scaling, so -1 and 1 become 0 and 1.
            /// </summary>
            public static VerificationPolicy normalize(VerificationPolicy policy)
            {
                float verifierWeight = Math.Max(0.0f, policy.VerifierWeight);
                float confidenceWeight = Math.Max(0.0f, policy.ConfidenceWeight);
                float total = verifierWeight + confidenceWeight;

                // When both weights are zero or negative, all weight falls to the verifier, which
                // avoids dividing by zero.
                if (total <= 0.0f)
                {
                    return new VerificationPolicy(policy.MinimumAcceptableScore, 1.0f, 0.0f);
                }

                return new VerificationPolicy(
                    policy.MinimumAcceptableScore,
                    verifierWeight / total,
                    confidenceWeight / total);
            }
        }
    }
}
