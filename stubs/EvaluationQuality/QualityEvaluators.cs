// Stand-in for the package Microsoft.Extensions.AI.Evaluation.Quality, which is not served here.
// It holds only the evaluators and contexts that src/Eval.cs uses. Each evaluator asks the chat
// client of the ChatConfiguration it is given to rate the response on a 1-5 rubric for its metric,
// reads the number from the answer and returns it as a NumericMetric.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Extensions.AI.Evaluation.Quality
{
    /// <summary>Ground truth for the completeness rating.</summary>
    public sealed class CompletenessEvaluatorContext : EvaluationContext
    {
        public CompletenessEvaluatorContext(string groundTruth) : base("Ground Truth", groundTruth)
        {
            GroundTruth = groundTruth;
        }

        public string GroundTruth { get; }
    }

    /// <summary>Ground truth for the equivalence rating.</summary>
    public sealed class EquivalenceEvaluatorContext : EvaluationContext
    {
        public EquivalenceEvaluatorContext(string groundTruth) : base("Ground Truth", groundTruth)
        {
            GroundTruth = groundTruth;
        }

        public string GroundTruth { get; }
    }

    /// <summary>Source material the response should be grounded in.</summary>
    public sealed class GroundednessEvaluatorContext : EvaluationContext
    {
        public GroundednessEvaluatorContext(string groundingContext) : base("Grounding Context", groundingContext)
        {
            GroundingContext = groundingContext;
        }

        public string GroundingContext { get; }
    }

    public sealed class CoherenceEvaluator : IEvaluator
    {
        public IReadOnlyCollection<string> EvaluationMetricNames { get; } = new[] { "Coherence" };

        public ValueTask<EvaluationResult> EvaluateAsync(IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
            ChatConfiguration chatConfiguration = null, IEnumerable<EvaluationContext> additionalContext = null,
            CancellationToken cancellationToken = default) =>
            RubricRating.RateAsync("Coherence",
                "Coherence: is the response logically organised, with ideas that follow from one another and read as a consistent whole?",
                null, null, messages, modelResponse, chatConfiguration, cancellationToken);
    }

    public sealed class FluencyEvaluator : IEvaluator
    {
        public IReadOnlyCollection<string> EvaluationMetricNames { get; } = new[] { "Fluency" };

        public ValueTask<EvaluationResult> EvaluateAsync(IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
            ChatConfiguration chatConfiguration = null, IEnumerable<EvaluationContext> additionalContext = null,
            CancellationToken cancellationToken = default) =>
            RubricRating.RateAsync("Fluency",
                "Fluency: is the response grammatical, well phrased and easy to read, independent of whether it is correct?",
                null, null, messages, modelResponse, chatConfiguration, cancellationToken);
    }

    public sealed class RelevanceEvaluator : IEvaluator
    {
        public IReadOnlyCollection<string> EvaluationMetricNames { get; } = new[] { "Relevance" };

        public ValueTask<EvaluationResult> EvaluateAsync(IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
            ChatConfiguration chatConfiguration = null, IEnumerable<EvaluationContext> additionalContext = null,
            CancellationToken cancellationToken = default) =>
            RubricRating.RateAsync("Relevance",
                "Relevance: does the response address the user's request directly, without drifting to unrelated material?",
                null, null, messages, modelResponse, chatConfiguration, cancellationToken);
    }

    public sealed class CompletenessEvaluator : IEvaluator
    {
        public IReadOnlyCollection<string> EvaluationMetricNames { get; } = new[] { "Completeness" };

        public ValueTask<EvaluationResult> EvaluateAsync(IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
            ChatConfiguration chatConfiguration = null, IEnumerable<EvaluationContext> additionalContext = null,
            CancellationToken cancellationToken = default) =>
            RubricRating.RateAsync("Completeness",
                "Completeness: does the response cover every point that the ground truth contains?",
                "Ground truth", additionalContext?.OfType<CompletenessEvaluatorContext>().FirstOrDefault()?.GroundTruth,
                messages, modelResponse, chatConfiguration, cancellationToken);
    }

    public sealed class EquivalenceEvaluator : IEvaluator
    {
        public IReadOnlyCollection<string> EvaluationMetricNames { get; } = new[] { "Equivalence" };

        public ValueTask<EvaluationResult> EvaluateAsync(IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
            ChatConfiguration chatConfiguration = null, IEnumerable<EvaluationContext> additionalContext = null,
            CancellationToken cancellationToken = default) =>
            RubricRating.RateAsync("Equivalence",
                "Equivalence: does the response mean the same as the ground truth, even if it is worded differently?",
                "Ground truth", additionalContext?.OfType<EquivalenceEvaluatorContext>().FirstOrDefault()?.GroundTruth,
                messages, modelResponse, chatConfiguration, cancellationToken);
    }

    public sealed class GroundednessEvaluator : IEvaluator
    {
        public IReadOnlyCollection<string> EvaluationMetricNames { get; } = new[] { "Groundedness" };

        public ValueTask<EvaluationResult> EvaluateAsync(IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
            ChatConfiguration chatConfiguration = null, IEnumerable<EvaluationContext> additionalContext = null,
            CancellationToken cancellationToken = default) =>
            RubricRating.RateAsync("Groundedness",
                "Groundedness: is every claim in the response supported by the grounding context, with nothing invented?",
                "Grounding context", additionalContext?.OfType<GroundednessEvaluatorContext>().FirstOrDefault()?.GroundingContext,
                messages, modelResponse, chatConfiguration, cancellationToken);
    }

    /// <summary>
    /// Rates relevance, truth and completeness in one request and returns one metric for each.
    /// A CompletenessEvaluatorContext, when given, supplies ground truth for the truth and
    /// completeness ratings.
    /// </summary>
    public sealed class RelevanceTruthAndCompletenessEvaluator : IEvaluator
    {
        private static readonly string[] Names = { "RTC Relevance", "RTC Truth", "RTC Completeness" };

        public IReadOnlyCollection<string> EvaluationMetricNames { get; } = Names;

        public async ValueTask<EvaluationResult> EvaluateAsync(IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
            ChatConfiguration chatConfiguration = null, IEnumerable<EvaluationContext> additionalContext = null,
            CancellationToken cancellationToken = default)
        {
            string groundTruth = additionalContext?.OfType<CompletenessEvaluatorContext>().FirstOrDefault()?.GroundTruth;
            var prompt = new StringBuilder();
            prompt.AppendLine("Rate the response below on three criteria, each on a scale from 1 (worst) to 5 (best):");
            prompt.AppendLine("Relevance: does it address the user's request directly?");
            prompt.AppendLine("Truth: is what it states factually correct" + (groundTruth != null ? ", judged against the ground truth?" : "?"));
            prompt.AppendLine("Completeness: does it answer every part of the request" + (groundTruth != null ? " and cover every point of the ground truth?" : "?"));
            prompt.AppendLine("Reply with exactly three lines in the form 'Relevance: <n>', 'Truth: <n>', 'Completeness: <n>', then one line of reasoning.");
            RubricRating.AppendConversation(prompt, messages, modelResponse, groundTruth != null ? "Ground truth" : null, groundTruth);

            string answer = await RubricRating.AskAsync(chatConfiguration, prompt.ToString(), cancellationToken).ConfigureAwait(false);
            string[] labels = { "Relevance", "Truth", "Completeness" };
            var metrics = new List<EvaluationMetric>();
            for (int i = 0; i < labels.Length; i++)
            {
                // Each label is looked up separately as 'Label: n', 'Label = n' or 'Label - n',
                // optionally with bold asterisks, and every metric gets the whole answer as its
                // reason. The library's version of this evaluator asks the judge for a JSON answer
                // and deserialises it instead.
                Match m = Regex.Match(answer, labels[i] + @"\s*[:=\-]\s*\**\s*([1-5])\b", RegexOptions.IgnoreCase);
                metrics.Add(m.Success
                    ? new NumericMetric(Names[i], double.Parse(m.Groups[1].Value), answer.Trim())
                    : RubricRating.Unparsed(Names[i], answer));
            }
            return new EvaluationResult(metrics);
        }
    }

    /// <summary>The rating request and answer parsing shared by the evaluators above.</summary>
    internal static class RubricRating
    {
        private static readonly Regex Score = new Regex(@"\b([1-5])(?:\s*/\s*5)?\b", RegexOptions.Compiled);

        internal static async ValueTask<EvaluationResult> RateAsync(
            string metricName, string criterion, string contextLabel, string contextText,
            IEnumerable<ChatMessage> messages, ChatResponse modelResponse, ChatConfiguration chatConfiguration,
            CancellationToken cancellationToken)
        {
            if (contextLabel != null && contextText == null)
            {
                // Without the context its rubric needs, the metric carries no value and an error.
                var missing = new NumericMetric(metricName, null, $"No {contextLabel.ToLowerInvariant()} was supplied.");
                missing.AddDiagnostics(EvaluationDiagnostic.Error($"{metricName} needs a {contextLabel.ToLowerInvariant()} context."));
                return new EvaluationResult(missing);
            }

            var prompt = new StringBuilder();
            prompt.AppendLine("Rate the response below on this criterion, on a scale from 1 (worst) to 5 (best).");
            prompt.AppendLine(criterion);
            prompt.AppendLine("Reply with the score as a single integer on the first line, then one line of reasoning.");
            AppendConversation(prompt, messages, modelResponse, contextLabel, contextText);

            string answer = await AskAsync(chatConfiguration, prompt.ToString(), cancellationToken).ConfigureAwait(false);
            // The score is the first standalone digit from 1 to 5 anywhere in the answer,
            // optionally followed by /5, and all text after that match becomes the reason. For
            // example, '4/5\nClear.' gives 4 with reason 'Clear.' The library's evaluators instead
            // ask for the score between <S2> tags and read it from there, so here a qualifying
            // digit earlier in the answer wins.
            Match m = Score.Match(answer);
            // Only the value and the reason are set. The library's evaluators also record the
            // judge's model, its token usage and an interpretation of the score on the metric, and
            // this stub leaves all of those unset.
            EvaluationMetric metric = m.Success
                ? new NumericMetric(metricName, double.Parse(m.Groups[1].Value), answer.Substring(m.Index + m.Length).Trim())
                : Unparsed(metricName, answer);
            return new EvaluationResult(metric);
        }

        internal static void AppendConversation(StringBuilder prompt, IEnumerable<ChatMessage> messages, ChatResponse modelResponse,
                                                string contextLabel, string contextText)
        {
            prompt.AppendLine();
            prompt.AppendLine("## Request");
            prompt.AppendLine(string.Join("\n", (messages ?? Enumerable.Empty<ChatMessage>()).Select(msg => msg.Text)));
            if (contextLabel != null && contextText != null)
            {
                prompt.AppendLine();
                prompt.AppendLine("## " + contextLabel);
                prompt.AppendLine(contextText);
            }
            prompt.AppendLine();
            prompt.AppendLine("## Response");
            prompt.AppendLine(modelResponse?.Text ?? "");
        }

        internal static async Task<string> AskAsync(ChatConfiguration chatConfiguration, string prompt, CancellationToken cancellationToken)
        {
            if (chatConfiguration == null)
                throw new ArgumentNullException(nameof(chatConfiguration), "A ChatConfiguration with the judging chat client is required.");
            var request = new List<ChatMessage>
            {
                new ChatMessage(ChatRole.System, "You are a strict, impartial evaluator of AI assistant responses."),
                new ChatMessage(ChatRole.User, prompt)
            };
            ChatResponse reply = await chatConfiguration.ChatClient
                .GetResponseAsync(request, new ChatOptions { Temperature = 0f }, cancellationToken)
                .ConfigureAwait(false);
            return reply.Text ?? "";
        }

        internal static NumericMetric Unparsed(string metricName, string answer)
        {
            var metric = new NumericMetric(metricName, null, answer?.Trim());
            metric.AddDiagnostics(EvaluationDiagnostic.Error($"No 1-5 score could be read from the evaluator's answer for {metricName}."));
            return metric;
        }
    }
}
