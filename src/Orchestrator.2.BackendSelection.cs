using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Orchestrator
    {
        /// <summary>
        /// All registered backends, in the registry's key order.
        /// </summary>
        public static FSharpList<Types.ModelBackend> getBackends(BackendRegistry registry)
        {
            return ListModule.OfSeq(registry.Backends.Select(entry => entry.Value));
        }

        /// <summary>
        /// Add or replace a backend under its id. The given registry is left unchanged.
        /// </summary>
        public static BackendRegistry registerBackend(Types.ModelBackend backend, BackendRegistry registry)
        {
            return new BackendRegistry(registry.Backends.Add(backend.Id, backend));
        }

        /// <summary>
        /// How strongly the confidence signals call for a stronger backend, from 0 (confident) to
        /// 1 (uncertain): high entropy, a low top-token probability, repetition and hedging raise
        /// it.
        /// </summary>
        public static float escalationScore(Types.ConfidenceSignals signals)
        {
            float entropy = Math.Clamp(signals.MeanTokenEntropy / 4.0f, 0.0f, 1.0f);
            float lowProbability = Math.Clamp(1.0f - signals.TopTokenProbMean, 0.0f, 1.0f);
            float repetition = Math.Clamp(signals.RepetitionRate, 0.0f, 1.0f);
            float hedging = Math.Min(1.0f, signals.HedgingTokenCount / 3.0f);
            return Math.Clamp(0.4f * entropy + 0.3f * lowProbability + 0.15f * repetition + 0.15f * hedging, 0.0f, 1.0f);
        }

        /// <summary>
        /// A user counts as frustrated with two or more negative tokens, mostly upper-case text,
        /// or a strongly repeated message.
        /// </summary>
        public static bool isFrustrated(Types.UserSentimentSignals sentiment)
        {
            return sentiment.NegativeTokenCount >= 2 || sentiment.CapsRatio > 0.5f || sentiment.RepetitionScore > 0.5f;
        }

        /// <summary>
        /// Cost utility in (0, 1]: a free request scores 1, and the score falls as the estimated
        /// cost of the request grows.
        /// </summary>
        internal static float costUtility(Types.ModelBackend backend, RoutingContext context)
        {
            double cost = estimateCost(backend.Cost, context.EstimatedInputTokens, context.EstimatedOutputTokens);
            return (float)(1.0 / (1.0 + Math.Max(0.0, cost)));
        }

        /// <summary>
        /// Adds the consultant's biases to the weights (history, capability, latency, cost). With
        /// no adjustment the weights come back unchanged.
        /// </summary>
        internal static Tuple<float, float, float, float> applyRoutingAdjustment(
            FSharpOption<RoutingProfileAdjustment> adjustment,
            float weightHistory,
            float weightCapability,
            float weightLatency,
            float weightCost)
        {
            if (adjustment == null)
            {
                return Tuple.Create(weightHistory, weightCapability, weightLatency, weightCost);
            }
            var adj = adjustment.Value;
            return Tuple.Create(
                weightHistory + adj.ReliabilityBias,
                weightCapability + adj.CapabilityBias,
                weightLatency + adj.LatencyBias,
                weightCost + adj.CostBias);
        }

        /// <summary>
        /// Pick the best-scoring backend from the registry; backends that get no score are
        /// skipped, and on equal scores the first one in registry order wins.
        /// </summary>
        public static FSharpResult<Types.ModelBackend, string> selectBackendWithHistoryAndProfile(
            BackendRegistry registry,
            FSharpMap<string, BackendOutcomeStats> history,
            FSharpOption<CompressionPipeline.CompressionCoDesignConfig> profile,
            RoutingContext context)
        {
            Types.ModelBackend best = null;
            float bestScore = float.NegativeInfinity;
            foreach (var backend in getBackends(registry))
            {
                var score = scoreBackendWithHistoryAndProfile(history, profile, context, backend);
                if (score.IsSome && score.Value > bestScore)
                {
                    best = backend;
                    bestScore = score.Value;
                }
            }
            return best == null
                ? FSharpResult<Types.ModelBackend, string>.NewError("No available backends")
                : FSharpResult<Types.ModelBackend, string>.NewOk(best);
        }

        public static partial class BackendOutcomeStatsModule
        {
            /// <summary>
            /// Smoothed success rate: (successes + 1) / (attempts + 2), so a backend with no
            /// history scores 0.5.
            /// </summary>
            public static float reliability(BackendOutcomeStats stats)
            {
                return (stats.SuccessCount + 1.0f) / (stats.SuccessCount + stats.FailureCount + 2.0f);
            }

            /// <summary>
            /// Latency utility in (0, 1]: 1 for no recorded latency, 0.5 at one second.
            /// </summary>
            public static float latencyUtility(BackendOutcomeStats stats)
            {
                return 1.0f / (1.0f + Math.Max(0.0f, stats.AverageLatencyMs) / 1000.0f);
            }
        }
    }
}
