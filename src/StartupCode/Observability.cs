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
        internal static readonly Cyvivex.Observability.ObservabilityConfig eeo;

        // Training gauges' values: loss, learning rate, tokens/s, gradient norm.
        internal static double eep;
        internal static double eeq;
        internal static double eer;
        internal static double ees;
        internal static readonly ObservableGauge<double> eet;
        internal static readonly ObservableGauge<double> eeu;
        internal static readonly ObservableGauge<double> eev;
        internal static readonly ObservableGauge<double> eew;

        // Inference: tokens/s value and gauge, latency histogram, prompt and completion token counters.
        internal static double eex;
        internal static readonly ObservableGauge<double> eey;
        internal static readonly Histogram<double> eez;
        internal static readonly Counter<long> efa;
        internal static readonly Counter<long> efb;

        // Orchestration: parallelism rate, completion rate, critical path (ms), and their gauges;
        // serial-collapse and spurious-spawn histograms.
        internal static double efc;
        internal static double efd;
        internal static double efe;
        internal static readonly ObservableGauge<double> eff;
        internal static readonly ObservableGauge<double> efg;
        internal static readonly ObservableGauge<double> efh;
        internal static readonly Histogram<long> efi;
        internal static readonly Histogram<long> efj;

        // User sentiment: caps ratio, punctuation density, negative count, repetition score, turn
        // count, and their gauges.
        internal static double efk;
        internal static double efl;
        internal static double efm;
        internal static double efn;
        internal static double efo;
        internal static readonly ObservableGauge<double> efp;
        internal static readonly ObservableGauge<double> efq;
        internal static readonly ObservableGauge<double> efr;
        internal static readonly ObservableGauge<double> efs;
        internal static readonly ObservableGauge<double> eft;

        // metricsJsonOptions: compact, so each metrics record stays on one line.
        internal static readonly JsonSerializerOptions efu;

        internal static JsonSerializerOptions efv;

        internal static readonly Meter trainingMeter;
        internal static readonly Meter inferenceMeter;
        internal static readonly Meter orchestrationMeter;

        static Observability()
        {
            eeo = new Cyvivex.Observability.ObservabilityConfig(
                false,
                "http://localhost:4317",
                Microsoft.Extensions.Logging.LogLevel.Information,
                false,
                false,
                FSharpOption<string>.Some("metrics.jsonl"));

            trainingMeter = new Meter("Cyvivex.Training");
            inferenceMeter = new Meter("Cyvivex.Inference");
            orchestrationMeter = new Meter("Cyvivex.Orchestration");

            eet = trainingMeter.CreateObservableGauge<double>("cyvivex.training.loss", Cyvivex.Observability.TrainingLossReader.Invoke, null, "Training loss");
            eeu = trainingMeter.CreateObservableGauge<double>("cyvivex.training.lr", Cyvivex.Observability.TrainingLrReader.Invoke, null, "Learning rate");
            eev = trainingMeter.CreateObservableGauge<double>("cyvivex.training.tokens_per_sec", Cyvivex.Observability.TrainingTokensSecReader.Invoke, "{token}/s", "Training throughput");
            eew = trainingMeter.CreateObservableGauge<double>("cyvivex.training.grad_norm", Cyvivex.Observability.TrainingGradNormReader.Invoke, null, "Gradient norm");

            eey = inferenceMeter.CreateObservableGauge<double>("cyvivex.inference.tokens_per_sec", Cyvivex.Observability.InferenceTokensSecReader.Invoke, "{token}/s", "Generation throughput");
            eez = inferenceMeter.CreateHistogram<double>("cyvivex.inference.latency", "ms", "Generation latency");
            efa = inferenceMeter.CreateCounter<long>("cyvivex.inference.prompt_tokens", "{token}", "Prompt tokens");
            efb = inferenceMeter.CreateCounter<long>("cyvivex.inference.completion_tokens", "{token}", "Completion tokens");

            eff = orchestrationMeter.CreateObservableGauge<double>("cyvivex.orchestration.parallelism_rate", Cyvivex.Observability.OrchParallelismRateReader.Invoke, null, "Share of sub-tasks run in parallel");
            efg = orchestrationMeter.CreateObservableGauge<double>("cyvivex.orchestration.completion_rate", Cyvivex.Observability.OrchCompletionRateReader.Invoke, null, "Share of sub-tasks completed");
            efh = orchestrationMeter.CreateObservableGauge<double>("cyvivex.orchestration.critical_path", Cyvivex.Observability.OrchCriticalPathMsReader.Invoke, "ms", "Critical path duration");
            efi = orchestrationMeter.CreateHistogram<long>("cyvivex.orchestration.serial_collapse", null, "Sub-tasks that ran serially");
            efj = orchestrationMeter.CreateHistogram<long>("cyvivex.orchestration.spurious_spawn", null, "Sub-agents spawned without need");

            efp = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.caps_ratio", Cyvivex.Observability.SentimentCapsRatioReader.Invoke, null, "Upper-case ratio of the user message");
            efq = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.punctuation_density", Cyvivex.Observability.SentimentPunctuationDensityReader.Invoke, null, "Punctuation density of the user message");
            efr = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.negative_count", Cyvivex.Observability.SentimentNegativeCountReader.Invoke, null, "Negative words in the user message");
            efs = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.repetition_score", Cyvivex.Observability.SentimentRepetitionScoreReader.Invoke, null, "Repetition in the user message");
            eft = inferenceMeter.CreateObservableGauge<double>("cyvivex.sentiment.turn_count", Cyvivex.Observability.SentimentTurnCountReader.Invoke, null, "Conversation turns");

            efu = new JsonSerializerOptions();
            efu.WriteIndented = false;

            efv = new JsonSerializerOptions();
            efv.Converters.Add(new System.Text.Json.Serialization.JsonFSharpConverter());
        }
    }
}
