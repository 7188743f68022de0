/*
 * Chooses model backends from an immutable registry keyed by id, and scores them for routing.
 * Every selection function returns an F# Result with an error message instead of throwing. They
 * share findAvailable, which checks both that an id is present and that its backend is Available.
 * selectBackend dispatches on the strategy tag; ParallelVote needs selectBackends, and
 * per-category TaskBased routing goes through selectBackendForCategory.
 * scoreBackendWithHistoryAndProfile is a separate path: it blends reliability, capability, latency
 * and cost into one weighted score, with weights that confidence, sentiment and an optional
 * compression profile can shift. The cost helpers are pure, and parseChatResponse turns a
 * chat-completion JSON body into content and token counts.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Cyvivex.Types;
using static Cyvivex.Verifier;

namespace Cyvivex
{
    /// <summary>
    /// Model orchestration with explicit backend routing.
    /// </summary>
    public static partial class Orchestrator
    {
        /// <summary>
        /// Registry of available model backends.
        /// </summary>
        public sealed record BackendRegistry
        {
            /// <summary>
            /// Because the constructor is internal, code outside the assembly cannot build a
            /// registry directly and starts from emptyRegistry.
            /// </summary>
            internal BackendRegistry(FSharpMap<string, Types.ModelBackend> backends)
            {
                Backends = backends;
            }

            /// <summary>
            /// Keys are backend ids, and findAvailable looks backends up by this key, so a backend
            /// is reachable only under the id it was stored with.
            /// </summary>
            internal FSharpMap<string, Types.ModelBackend> Backends { get; }
        }

        /// <summary>
        /// Empty registry with no backends.
        /// </summary>
        public static BackendRegistry emptyRegistry { get; } =
            new BackendRegistry(MapModule.Empty<string, Types.ModelBackend>());

        /// <summary>
        /// Get all backends whose status is Available.
        /// </summary>
        public static FSharpList<Types.ModelBackend> availableBackends(BackendRegistry registry)
        {
            // The result keeps the order getBackends yields. The default branch of selectBackend
            // takes the head of this list, so that order decides which backend the default
            // strategy picks.
            return ListModule.OfSeq(getBackends(registry).Where(b => b.Status.IsAvailable));
        }

        /// <summary>
        /// Adjust confidence threshold based on user sentiment.
        /// When user is frustrated, lower threshold (escalate more readily).
        /// </summary>
        public static float adjustThreshold(float threshold, FSharpOption<Types.UserSentimentSignals> sentiment)
        {
            // A C# null here is F# None, so a missing sentiment leaves the threshold unchanged.
            // For example, a threshold of 0.7 with a frustrated user becomes 0.56, so CostCascade
            // escalates at a lower escalation score.
            if (sentiment != null && isFrustrated(sentiment.Value))
            {
                return threshold * 0.8f; // Lower by 20% when frustrated
            }
            return threshold;
        }

        /// <summary>
        /// Calculate estimated cost for a request.
        /// </summary>
        public static double estimateCost(Types.CostProfile cost, int inputTokens, int outputTokens)
        {
            // A missing per-1K price counts as zero, and RequestCost is not added. For example,
            // InputPer1K 0.5 with 1200 input tokens gives 0.6, and OutputPer1K 1.5 with 400 output
            // tokens gives 0.6, for a total of 1.2.
            double inputCost = cost.InputPer1K.IsSome
                ? cost.InputPer1K.Value * inputTokens / 1000.0
                : 0.0;
            double outputCost = cost.OutputPer1K.IsSome
                ? cost.OutputPer1K.Value * outputTokens / 1000.0
                : 0.0;
            return inputCost + outputCost;
        }

        /// <summary>
        /// Record spending against budget.
        /// </summary>
        public static Types.CostProfile recordSpend(double amount, Types.CostProfile cost)
        {
            // Returns a new profile with only CurrentSpend increased and leaves the argument
            // unchanged, so callers must keep the returned value or the spend is lost.
            return new Types.CostProfile(cost.InputPer1K, cost.OutputPer1K, cost.RequestCost, cost.MonthlyBudget, cost.CurrentSpend + amount);
        }

        /// <summary>
        /// Check if backend is over budget.
        /// </summary>
        public static bool isOverBudget(Types.CostProfile cost)
        {
            // The comparison is strict, so spend exactly equal to the budget does not count as
            // over budget and the backend still gets a score.
            if (cost.MonthlyBudget.IsSome)
            {
                return cost.CurrentSpend > cost.MonthlyBudget.Value;
            }
            return false; // No cap, can't be over
        }

        /// <summary>
        /// Outcome statistics recorded for a backend during routing.
        /// </summary>
        public sealed record BackendOutcomeStats(int SuccessCount, int FailureCount, float AverageLatencyMs);

        public static partial class BackendOutcomeStatsModule
        {
            /// <summary>
            /// Zero counts and zero latency; scoring uses this when a backend has no entry in the
            /// history map.
            /// </summary>
            public static BackendOutcomeStats empty { get; } = new BackendOutcomeStats(0, 0, 0f);
        }

        /// <summary>
        /// Routing context carried between consultant-driven stages.
        /// </summary>
        public sealed record RoutingContext(
            FSharpOption<Types.TaskCategory> TaskCategory,
            Types.ConfidenceSignals Confidence,
            FSharpOption<Types.UserSentimentSignals> Sentiment,
            int EstimatedInputTokens,
            int EstimatedOutputTokens);

        /// <summary>
        /// A backend together with its routing score.
        /// </summary>
        public sealed record ScoredBackend(Types.ModelBackend Backend, float Score);

        /// <summary>
        /// Capability score for a backend relative to the requested task category.
        /// </summary>
        internal static float capabilityScore(FSharpOption<Types.TaskCategory> taskCategory, Types.ModelBackend backend)
        {
            // With no category requested, every backend gets a neutral 0.5. A backend that lists
            // the category gets 1.0 and one that does not gets 0.2, so capability ranks backends
            // only when a category is known.
            if (taskCategory == null)
            {
                return 0.5f;
            }
            var category = taskCategory.Value;
            if (backend.Capabilities.Categories.Contains(category))
            {
                return 1.0f;
            }
            return 0.2f;
        }

        /// <summary>
        /// Soft routing suggestion derived by the compression co-design consultant,
        /// given as weighted routing contributions.
        /// </summary>
        public sealed record RoutingProfileAdjustment(
            float ReliabilityBias,
            float CapabilityBias,
            float CostBias,
            float LatencyBias);

        /// <summary>
        /// Derive a soft routing suggestion from the consultant's compression signals.
        /// Missing hints default to 0.5.
        /// </summary>
        public static RoutingProfileAdjustment deriveRoutingAdjustment(CompressionPipeline.CompressionCoDesignConfig profile)
        {
            // Each missing hint falls back to 0.5 independently, so a profile with no hints at all
            // still yields nonzero biases.
            var personaHint = profile.ResidualSignal.PersonaRetentionHint;
            float personaRetention = personaHint.IsSome ? personaHint.Value : 0.5f;
            var factHint = profile.ResidualSignal.FactRetentionHint;
            float factRetention = factHint.IsSome ? factHint.Value : 0.5f;
            var contradictionHint = profile.ResidualSignal.ContradictionSafetyHint;
            float contradictionSafety = contradictionHint.IsSome ? contradictionHint.Value : 0.5f;
            var maintenanceHint = profile.ResidualSignal.MaintenanceDensityHint;
            float maintenanceDensity = maintenanceHint.IsSome ? maintenanceHint.Value : 0.5f;
            // Clamped at zero, so high persona retention cannot make the pressure negative. For
            // example, compression pressure 0.8 with persona retention 0.5 gives 0.3.
            float policyPressure = Math.Max(0.0f, profile.CompressionPressure - personaRetention);

            // Worked example: pressure 0.8, persona 0.5, fact 0.4, contradiction safety 0.9,
            // maintenance 0.3. Policy pressure is 0.3, so reliability bias is 0.045, capability
            // bias is 0.10 × max(0.3, 0.4) = 0.04, cost bias is 0.045, and latency bias is 0.10 ×
            // max(0.3, 0.1) = 0.03.
            return new RoutingProfileAdjustment(
                0.15f * policyPressure,
                0.10f * Math.Max(policyPressure, profile.CompressionPressure - factRetention),
                0.15f * maintenanceDensity,
                0.10f * Math.Max(maintenanceDensity, 1.0f - contradictionSafety));
        }

        /// <summary>
        /// Rank a backend using:
        /// - observed reliability and latency
        /// - capability for the task category and cost
        /// - compression-policy-derived routing hints
        /// </summary>
        public static FSharpValueOption<float> scoreBackendWithHistoryAndProfile(
            FSharpMap<string, BackendOutcomeStats> history,
            FSharpOption<CompressionPipeline.CompressionCoDesignConfig> profile,
            RoutingContext context,
            Types.ModelBackend backend)
        {
            // An unavailable or over-budget backend returns ValueNone instead of a low score, so
            // callers can leave it out entirely rather than rank it last.
            if (!backend.Status.IsAvailable || isOverBudget(backend.Cost))
            {
                return FSharpValueOption<float>.ValueNone;
            }

            // TryFind gives null for a missing id, and that case falls back to the empty stats.
            var found = MapModule.TryFind(backend.Id, history);
            var stats = found != null ? found.Value : BackendOutcomeStatsModule.empty;

            float pressure = escalationScore(context.Confidence);
            bool frustrated = context.Sentiment != null && isFrustrated(context.Sentiment.Value);

            float reliability = BackendOutcomeStatsModule.reliability(stats);
            float latency = BackendOutcomeStatsModule.latencyUtility(stats);
            float capability = capabilityScore(context.TaskCategory, backend);
            float cost = costUtility(backend, context);

            // History weight starts at 0.35, or 0.45 for a frustrated user, and grows by 0.2 times
            // the escalation score. For example, a score of 0.5 without frustration gives 0.45,
            // leaving 1 − 0.45 − 0.25 − 0.1 = 0.2 for cost.
            float weightHistory = frustrated ? 0.45f + (0.2f * pressure) : 0.35f + (0.2f * pressure);
            float weightCapability = 0.25f;
            float weightLatency = 0.1f;
            // Cost keeps at least 0.05. With frustration and an escalation score of 1, history is
            // 0.65, the remainder is 0, and the floor makes the four weights sum to 1.05.
            float weightCost = Math.Max(0.05f, 1.0f - weightHistory - weightCapability - weightLatency);

            // Without a compression profile, None is passed on, and applyRoutingAdjustment
            // receives the base weights together with that None.
            FSharpOption<RoutingProfileAdjustment> adjustment =
                profile != null
                    ? FSharpOption<RoutingProfileAdjustment>.Some(deriveRoutingAdjustment(profile.Value))
                    : null;

            var weights = applyRoutingAdjustment(adjustment, weightHistory, weightCapability, weightLatency, weightCost);

            // The tuple items are applied in the order the weights were passed in: history against
            // reliability, then capability, latency and cost.
            return FSharpValueOption<float>.NewValueSome(
                weights.Item1 * reliability
                + weights.Item2 * capability
                + weights.Item3 * latency
                + weights.Item4 * cost);
        }

        /// <summary>
        /// Outcome of an escalation check.
        /// </summary>
        public sealed record EscalationDecision(
            float HeuristicScore,
            FSharpValueOption<Verifier.VerificationDecision> Verification,
            bool ShouldEscalate);

        /// <summary>
        /// Try to find and validate a backend by ID.
        /// </summary>
        internal static FSharpResult<Types.ModelBackend, string> findAvailable(string id, BackendRegistry registry)
        {
            // Separate messages tell a missing id apart from a present backend in a non-Available
            // status; the second message includes the status value.
            var found = MapModule.TryFind(id, registry.Backends);
            if (found == null)
            {
                return FSharpResult<Types.ModelBackend, string>.NewError($"Backend '{id}' not found in registry");
            }
            var backend = found.Value;
            var status = backend.Status;
            if (status.IsAvailable)
            {
                return FSharpResult<Types.ModelBackend, string>.NewOk(backend);
            }
            return FSharpResult<Types.ModelBackend, string>.NewError($"Backend '{id}' not available (status: {status})");
        }

        /// <summary>
        /// Select a single backend based on routing strategy.
        /// </summary>
        public static FSharpResult<Types.ModelBackend, string> selectBackend(
            Types.RoutingStrategy strategy,
            BackendRegistry registry,
            Types.ConfidenceSignals signals,
            FSharpOption<Types.UserSentimentSignals> sentiment)
        {
            // Each case casts the strategy to its union case type to read that case's fields.
            switch (strategy.Tag)
            {
                case Types.RoutingStrategy.Tags.Fixed:
                {
                    var fixedStrategy = (Types.RoutingStrategy.Fixed)strategy;
                    return findAvailable(fixedStrategy.backendId, registry);
                }

                case Types.RoutingStrategy.Tags.CostCascade:
                {
                    var cascade = (Types.RoutingStrategy.CostCascade)strategy;
                    // If the preferred backend is missing or unavailable, the whole cascade fails
                    // with that error and the fallback is never tried.
                    var preferredResult = findAvailable(cascade.preferred, registry);
                    if (preferredResult.IsError)
                    {
                        return FSharpResult<Types.ModelBackend, string>.NewError(preferredResult.ErrorValue);
                    }
                    var primaryBackend = preferredResult.ResultValue;
                    // Adjust threshold based on sentiment
                    float adjustedThreshold = adjustThreshold(cascade.confidenceThreshold, sentiment);
                    // Escalation needs a strictly higher score. For example, with threshold 0.56 a
                    // score of 0.6 escalates and 0.56 does not.
                    if (escalationScore(signals) > adjustedThreshold)
                    {
                        // Try fallback
                        var fallbackResult = findAvailable(cascade.fallback, registry);
                        if (fallbackResult.IsOk)
                        {
                            return FSharpResult<Types.ModelBackend, string>.NewOk(fallbackResult.ResultValue);
                        }
                        // When escalation is wanted but the fallback cannot be used, the
                        // fallback's error is dropped and the primary is still returned as
                        // success.
                        return FSharpResult<Types.ModelBackend, string>.NewOk(primaryBackend); // Fallback not available, use primary
                    }
                    return FSharpResult<Types.ModelBackend, string>.NewOk(primaryBackend);
                }

                case Types.RoutingStrategy.Tags.TaskBased:
                {
                    // For single backend, use first rule
                    var rules = ((Types.RoutingStrategy.TaskBased)strategy).rules;
                    // Only the head rule is consulted, and its category is ignored. Its Fallback
                    // is not tried here, unlike in selectBackendForCategory.
                    if (rules.IsEmpty)
                    {
                        return FSharpResult<Types.ModelBackend, string>.NewError("No routing rules configured");
                    }
                    return findAvailable(rules.Head.BackendId, registry);
                }

                // ParallelVote needs several backends, so this single-backend path always rejects
                // it.
                case Types.RoutingStrategy.Tags.ParallelVote:
                    return FSharpResult<Types.ModelBackend, string>.NewError("ParallelVote requires selectBackends, not selectBackend");

                // The default branch covers every tag not listed above, including Adaptive, and
                // ignores the signals and sentiment.
                default:
                {
                    // Adaptive: pick first available backend
                    var available = availableBackends(registry);
                    if (available.IsEmpty)
                    {
                        return FSharpResult<Types.ModelBackend, string>.NewError("No available backends");
                    }
                    return FSharpResult<Types.ModelBackend, string>.NewOk(available.Head);
                }
            }
        }

        /// <summary>
        /// Select multiple backends for parallel vote.
        /// </summary>
        public static FSharpResult<FSharpList<Types.ModelBackend>, string> selectBackends(
            Types.RoutingStrategy strategy,
            BackendRegistry registry)
        {
            if (strategy.Tag == Types.RoutingStrategy.Tags.ParallelVote)
            {
                var backendIds = ((Types.RoutingStrategy.ParallelVote)strategy).backends;
                // Missing or unavailable ids are dropped without an error, order follows the
                // configured ids, and an id listed twice yields the same backend twice. The
                // strategy fails only when none of them can be used.
                var available = ListModule.OfSeq(
                    backendIds
                        .Select(id => findAvailable(id, registry))
                        .Where(result => result.IsOk)
                        .Select(result => result.ResultValue));
                if (available.IsEmpty)
                {
                    return FSharpResult<FSharpList<Types.ModelBackend>, string>.NewError("No available backends for ParallelVote");
                }
                return FSharpResult<FSharpList<Types.ModelBackend>, string>.NewOk(available);
            }
            return FSharpResult<FSharpList<Types.ModelBackend>, string>.NewError("selectBackends only supports ParallelVote strategy");
        }

        /// <summary>
        /// Select backend for a specific task category.
        /// </summary>
        public static FSharpResult<Types.ModelBackend, string> selectBackendForCategory(
            Types.RoutingStrategy strategy,
            BackendRegistry registry,
            Types.TaskCategory category)
        {
            if (strategy.Tag == Types.RoutingStrategy.Tags.TaskBased)
            {
                var rules = ((Types.RoutingStrategy.TaskBased)strategy).rules;
                // Takes the first rule whose category matches, so later rules for the same
                // category never apply; with no match, FirstOrDefault gives null for this
                // reference type.
                var rule = rules.FirstOrDefault(r => r.Category.Equals(category));
                if (rule == null)
                {
                    return FSharpResult<Types.ModelBackend, string>.NewError($"No routing rule for category {category}");
                }
                var primary = findAvailable(rule.BackendId, registry);
                if (primary.IsOk)
                {
                    return FSharpResult<Types.ModelBackend, string>.NewOk(primary.ResultValue);
                }
                // The fallback is tried only after the primary fails, and its lookup result is
                // returned as is, so its own error surfaces if it is also unusable.
                if (rule.Fallback != null)
                {
                    return findAvailable(rule.Fallback.Value, registry);
                }
                return FSharpResult<Types.ModelBackend, string>.NewError($"Backend '{rule.BackendId}' not available and no fallback configured");
            }
            return FSharpResult<Types.ModelBackend, string>.NewError("selectBackendForCategory only supports TaskBased strategy");
        }

        /// <summary>
        /// Majority vote over string results.
        /// </summary>
        public static string majorityVote(FSharpList<string> results)
        {
            // GroupBy yields groups in order of first appearance and OrderByDescending is a stable
            // sort, so a tie goes to the value seen first: for a, b, b, a the result is a. An
            // empty list makes First throw.
            return results
                .GroupBy(result => result)
                .Select(group => Tuple.Create(group.Key, group.Count()))
                .OrderByDescending(counted => counted.Item2)
                .First()
                .Item1;
        }

        /// <summary>
        /// Parse a raw JSON chat completion response into content and token counts.
        /// </summary>
        public static FSharpResult<Tuple<string, int, int>, string> parseChatResponse(string json)
        {
            try
            {
                // Malformed JSON, a missing choices, message or usage property, or a value of the
                // wrong kind all throw here, and the catch below turns that into an Error.
                var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                var choices = root.GetProperty("choices");
                if (choices.GetArrayLength() == 0)
                {
                    return FSharpResult<Tuple<string, int, int>, string>.NewError("No choices in response");
                }
                var choice = choices[0];
                var message = choice.GetProperty("message");
                // Extract the text content from the first message.
                string content;
                // A missing or JSON-null content gives an empty string, so a message without text
                // still parses and returns its token counts.
                if (message.TryGetProperty("content", out var element) && element.ValueKind != JsonValueKind.Null)
                {
                    content = element.GetString();
                }
                else
                {
                    content = "";
                }
                // Usage is required: without it, or without either token field, the whole parse
                // fails even though content was already read.
                var usage = root.GetProperty("usage");
                int promptTokens = usage.GetProperty("prompt_tokens").GetInt32();
                int completionTokens = usage.GetProperty("completion_tokens").GetInt32();
                return FSharpResult<Tuple<string, int, int>, string>.NewOk(Tuple.Create(content, promptTokens, completionTokens));
            }
            catch (Exception ex)
            {
                // Every exception becomes an Error carrying its message, so callers never see a
                // parse failure as an exception.
                return FSharpResult<Tuple<string, int, int>, string>.NewError($"Failed to parse response: {ex.Message}");
            }
        }

        /// <summary>
        /// Multi-turn chat message with a role (system/user/assistant) and content.
        /// </summary>
        public sealed record ChatMessage(string Role, string Content);

        /// <summary>
        /// A typed inference request.
        /// Wraps the full conversation so we can route to different backends.
        /// </summary>
        public sealed record ChatRequest(string Model, FSharpList<ChatMessage> Messages, int MaxTokens);
    }
}
