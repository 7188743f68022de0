/*
 * Builds, in one static constructor, the three meters, every instrument on them, the default
 * observability config and two JSON option sets. Gauges are pull-based: whenever a listener
 * collects, it calls each gauge's reader callback, so the *Value fields are read only at
 * collection time. Histograms and counters are push-based instead, with callers recording values
 * on them as they happen. The sentiment gauges sit on the inference meter, so a listener that
 * enables Cyvivex.Inference receives them as well.
 */
using System.Diagnostics.Metrics;
using System.Text.Json;
using Microsoft.FSharp.Core;

namespace Cyvivex.StartupCode
{
    /// <summary>
    /// Start-up values of the Cyvivex.Observability module: the default config, the last published
    /// gauge values (written with Volatile.Write by the set* functions) and the instruments. Each
    /// gauge reads its value through the matching *Reader. The meters carry the names that
    /// configureProviders listens to.
    /// </summary>
    internal static class Observability
    {
        // Default config: observation off, the standard OTLP gRPC endpoint on this host,
        // Information logging, no block or step tracing, metrics appended to metrics.jsonl.
        internal static readonly Cyvivex.Observability.ObservabilityConfig defaultConfig;

        // Training gauges' values: loss, learning rate, tokens/s, gradient norm.
        internal static double trainingLossValue;
        internal static double trainingLrValue;
        internal static double trainingTokensSecValue;
        internal static double trainingGradNormValue;
        /// <summary>
        /// An observable gauge has no Record method, so code can change what these gauges report
        /// only by writing the matching *Value field that the reader returns.
        /// </summary>
        internal static readonly ObservableGauge<double> trainingLossGauge;
        internal static readonly ObservableGauge<double> trainingLrGauge;
        internal static readonly ObservableGauge<double> trainingTokensSecGauge;
        internal static readonly ObservableGauge<double> trainingGradNormGauge;

        // Inference: tokens/s value and gauge, latency histogram, prompt and completion token counters.
        internal static double inferenceTokensSecValue;
        internal static readonly ObservableGauge<double> inferenceTokensSecGauge;
        /// <summary>
        /// Push instruments: each latency in milliseconds and each token count is recorded directly
        /// by the caller, and the metrics pipeline does the aggregation instead of a backing field.
        /// </summary>
        internal static readonly Histogram<double> inferenceLatencyHisto;
        internal static readonly Counter<long> inferencePromptTokens;
        internal static readonly Counter<long> inferenceCompletionTokens;

        // Orchestration: parallelism rate, completion rate, critical path (ms), and their gauges;
        // serial-collapse and spurious-spawn histograms.
        internal static double orchParallelismRateValue;
        internal static double orchCompletionRateValue;
        internal static double orchCriticalPathMsValue;
        internal static readonly ObservableGauge<double> orchParallelismRateGauge;
        internal static readonly ObservableGauge<double> orchCompletionRateGauge;
        internal static readonly ObservableGauge<double> orchCriticalPathMsGauge;
        /// <summary>
        /// These histograms record whole counts per orchestration run and are created with no unit.
        /// </summary>
        internal static readonly Histogram<long> orchSerialCollapseHisto;
        internal static readonly Histogram<long> orchSpuriousSpawnHisto;

        // User sentiment: caps ratio, punctuation density, negative count, repetition score, turn
        // count, and their gauges.
        internal static double sentimentCapsRatioValue;
        internal static double sentimentPunctuationDensityValue;
        internal static double sentimentNegativeCountValue;
        internal static double sentimentRepetitionScoreValue;
        internal static double sentimentTurnCountValue;
        internal static readonly ObservableGauge<double> sentimentCapsRatioGauge;
        internal static readonly ObservableGauge<double> sentimentPunctuationDensityGauge;
        internal static readonly ObservableGauge<double> sentimentNegativeCountGauge;
        internal static readonly ObservableGauge<double> sentimentRepetitionScoreGauge;
        internal static readonly ObservableGauge<double> sentimentTurnCountGauge;

        // metricsJsonOptions: compact, so each metrics record stays on one line.
        internal static readonly JsonSerializerOptions metricsJsonOptions;

        /// <summary>
        /// Holds the FSharp.SystemTextJson converter, which lets F# options, lists and unions
        /// serialize; System.Text.Json on its own does not handle those types.
        /// </summary>
        internal static JsonSerializerOptions jsonOptions;

        /// <summary>
        /// Listeners subscribe by meter name, so renaming a meter here drops all of its instruments
        /// from export unless the listening side is renamed too.
        /// </summary>
        internal static readonly Meter trainingMeter;
        internal static readonly Meter inferenceMeter;
        internal static readonly Meter orchestrationMeter;

        /// <summary>
        /// Each instrument is created from its meter, so the meters have to be assigned before any
        /// instrument; the order of the assignments below keeps that rule.
        /// </summary>
        static Observability()
        {
            // The arguments are positional and follow the config record's field order, so
            // reordering that record's fields silently changes what each value means here.
            defaultConfig = new Cyvivex.Observability.ObservabilityConfig(
                false,
                "http://localhost:4317",
                Microsoft.Extensions.Logging.LogLevel.Information,
                false,
                false,
                FSharpOption<string>.Some("metrics.jsonl"));

            trainingMeter = new Meter("Cyvivex.Training");
            inferenceMeter = new Meter("Cyvivex.Inference");
            orchestrationMeter = new Meter("Cyvivex.Orchestration");

            // Each reader's Invoke is handed over as the gauge's callback and runs once per
            // collection, so its cost is paid every time metrics are scraped or exported. A null
            // unit leaves the value unitless.
            trainingLossGauge = trainingMeter.CreateObservableGauge<double>("cyvivex.training.loss", Cyvivex.Observability.TrainingLossReader.Invoke, null, "Training loss");
            trainingLrGauge = trainingMeter.CreateObservableGauge<double>("cyvivex.training.lr", Cyvivex.Observability.TrainingLrReader.Invoke, null, "Learning rate");
            trainingTokensSecGauge = trainingMeter.CreateObservableGauge<double>("cyvivex.training.tokens_per_sec", Cyvivex.Observability.TrainingTokensSecReader.Invoke, "{token}/s", "Training throughput");
            trainingGradNormGauge = trainingMeter.CreateObservableGauge<double>("cyvivex.training.grad_norm", Cyvivex.Observability.TrainingGradNormReader.Invoke, null, "Gradient norm");

            // Same gauge name suffix as the training throughput gauge, but on a different meter,
            // so the two stay apart when exported.
            inferenceTokensSecGauge = inferenceMeter.CreateObservableGauge<double>("cyvivex.inference.tokens_per_sec", Cyvivex.Observability.InferenceTokensSecReader.Invoke, "{token}/s", "Generation throughput");
            inferenceLatencyHisto = inferenceMeter.CreateHistogram<double>("cyvivex.inference.latency", "ms", "Generation latency");
            inferencePromptTokens = inferenceMeter.CreateCounter<long>("cyvivex.inference.prompt_tokens", "{token}", "Prompt tokens");
            inferenceCompletionTokens = inferenceMeter.CreateCounter<long>("cyvivex.inference.completion_tokens", "{token}", "Completion tokens");

            // Both rates are shares of sub-tasks, so their readers are expected to give values
            // between 0 and 1; they carry no unit.
            orchParallelismRateGauge = orchestrationMeter.CreateObservableGauge<double>("cyvivex.orchestration.parallelism_rate", Cyvivex.Observability.OrchParallelismRateReader.Invoke, null, "Share of sub-tasks run in parallel");
            orchCompletionRateGauge = orchestrationMeter.CreateObservableGauge<double>("cyvivex.orchestration.completion_rate", Cyvivex.Observability.OrchCompletionRateReader.Invoke, null, "Share of sub-tasks completed");
            orchCriticalPathMsGauge = orchestrationMeter.CreateObservableGauge<double>("cyvivex.orchestration.critical_path", Cyvivex.Observability.OrchCriticalPathMsReader.Invoke, "ms", "Critical path duration");
            orchSerialCollapseHisto = orchestrationMeter.CreateHistogram<long>("cyvivex.orchestration.serial_collapse", null, "Sub-tasks that ran serially");
            orchSpuriousSpawnHisto = orchestrationMeter.CreateHistogram<long>("cyvivex.orchestration.spurious_spawn", null, "Sub-agents spawned without need");

            // The sentiment gauges sit on inferenceMeter rather than on a meter of their own, so
            // turning inference metrics on or off also turns these on or off.
            sentimentCapsRatioGauge = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.caps_ratio", Cyvivex.Observability.SentimentCapsRatioReader.Invoke, null, "Upper-case ratio of the user message");
            sentimentPunctuationDensityGauge = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.punctuation_density", Cyvivex.Observability.SentimentPunctuationDensityReader.Invoke, null, "Punctuation density of the user message");
            sentimentNegativeCountGauge = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.negative_count", Cyvivex.Observability.SentimentNegativeCountReader.Invoke, null, "Negative words in the user message");
            sentimentRepetitionScoreGauge = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.repetition_score", Cyvivex.Observability.SentimentRepetitionScoreReader.Invoke, null, "Repetition in the user message");
            sentimentTurnCountGauge = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.turn_count", Cyvivex.Observability.SentimentTurnCountReader.Invoke, null, "Conversation turns");

            metricsJsonOptions = new JsonSerializerOptions();
            metricsJsonOptions.WriteIndented = false;

            // Created without readonly, unlike metricsJsonOptions; the converter is added here
            // once, before any serializer call has used these options.
            jsonOptions = new JsonSerializerOptions();
            jsonOptions.Converters.Add(new System.Text.Json.Serialization.JsonFSharpConverter());
        }
    }
}
