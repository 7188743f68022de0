/*
 * Sets up logging, tracing and metrics, and holds the latest metric readings in a shared static
 * store. parseFromEnv builds an ObservabilityConfig from a lookup function.
 * initializeObservability then builds a Serilog logger with configureSerilog, hands it to
 * Cyvivex.Logging through a Microsoft logging factory, and starts OpenTelemetry trace and meter
 * providers with configureProviders. It returns one disposable for the caller to keep until
 * shutdown. The set* methods store readings with Volatile.Write, and the Reader classes read them
 * back with Volatile.Read. Training entries can also be appended as JSON lines through
 * createMetricsWriter and writeTrainingMetric.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Json;
using Serilog.Sinks.OpenTelemetry;
using OpenTelemetry;
using OpenTelemetry.Trace;
using OpenTelemetry.Metrics;
using OpenTelemetry.Logs;
using OpenTelemetry.Exporter;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class Observability
  {
    /// <summary>
    /// Shared default settings kept in the static store. parseFromEnv falls back to this endpoint
    /// when none is given, and it always copies this logLevel and metricsFilePath unchanged.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static global::Cyvivex.Observability.ObservabilityConfig defaultConfig
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.defaultConfig;
      }
    }

    /// <summary>
    /// Reads a flag as true only for "true", "1" or "yes", compared after ToLowerInvariant, so
    /// "TRUE" and "Yes" also count as true.
    /// </summary>
    internal static bool parseBoolEnv(string value)
    {
      if ((value == null) || (value.Length == 0))
      {
        // Null and empty both give false, so an unset variable means off.
        return false;
      }
      string lowered = value.ToLowerInvariant();
      // Nothing is trimmed, so " true", "on", "y" and "enabled" all fall through to false.
      if (string.Equals(lowered, "true") || string.Equals(lowered, "1") || string.Equals(lowered, "yes"))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Builds a config by calling lookup with four names; lookup may return null for a name that
    /// has no value. Only enabled, the endpoint and the two trace flags come from lookup.
    /// Everything else comes from defaultConfig.
    /// </summary>
    public static global::Cyvivex.Observability.ObservabilityConfig parseFromEnv(FSharpFunc<string, string> lookup)
    {
      string endpointValue = lookup.Invoke("OTEL_EXPORTER_OTLP_ENDPOINT");
      string otlpEndpoint;
      // An empty value counts as unset, so a variable that is set but blank still falls back to
      // the default endpoint. The value is not checked here; configureProviders turns it into a
      // Uri later.
      if ((endpointValue != null) && (endpointValue.Length != 0))
      {
        otlpEndpoint = endpointValue;
      }
      else
      {
        otlpEndpoint = global::Cyvivex.Observability.defaultConfig.otlpEndpoint;
      }
      // enabled comes only from FUGUE_OBSERVE and not from defaultConfig. With the variable unset,
      // parseBoolEnv gets null and the result is false, whatever defaultConfig.enabled holds. The
      // two trace flags below work the same way.
      bool enabled = parseBoolEnv(lookup.Invoke("FUGUE_OBSERVE"));
      // The log level is never read from lookup, so it cannot be changed through the environment
      // on this path.
      global::Microsoft.Extensions.Logging.LogLevel logLevel = global::Cyvivex.Observability.defaultConfig.logLevel;
      bool traceBlocks = parseBoolEnv(lookup.Invoke("FUGUE_TRACE_BLOCKS"));
      bool traceSteps = parseBoolEnv(lookup.Invoke("FUGUE_TRACE_STEPS"));
      // metricsFilePath is likewise copied from defaultConfig, so a file path only appears if the
      // default carries one.
      FSharpOption<string> metricsFilePath = global::Cyvivex.Observability.defaultConfig.metricsFilePath;
      return new global::Cyvivex.Observability.ObservabilityConfig(enabled, otlpEndpoint, logLevel, traceBlocks, traceSteps, metricsFilePath);
    }

    /// <summary>
    /// Maps Microsoft.Extensions.Logging levels to Serilog levels by meaning. Trace becomes Verbose
    /// and Critical becomes Fatal; Debug, Information, Warning and Error keep their names.
    /// </summary>
    internal static global::Serilog.Events.LogEventLevel toSerilogLevel(global::Microsoft.Extensions.Logging.LogLevel level)
    {
      switch (level)
      {
      case global::Microsoft.Extensions.Logging.LogLevel.Trace:
        {
          return global::Serilog.Events.LogEventLevel.Verbose;
        }
      case global::Microsoft.Extensions.Logging.LogLevel.Debug:
        {
          return global::Serilog.Events.LogEventLevel.Debug;
        }
      case global::Microsoft.Extensions.Logging.LogLevel.Information:
        {
          return global::Serilog.Events.LogEventLevel.Information;
        }
      case global::Microsoft.Extensions.Logging.LogLevel.Warning:
        {
          return global::Serilog.Events.LogEventLevel.Warning;
        }
      case global::Microsoft.Extensions.Logging.LogLevel.Error:
        {
          return global::Serilog.Events.LogEventLevel.Error;
        }
      case global::Microsoft.Extensions.Logging.LogLevel.Critical:
        {
          return global::Serilog.Events.LogEventLevel.Fatal;
        }
      // Any other value, including LogLevel.None and any out-of-range integer cast to LogLevel,
      // becomes Information. LogLevel.None therefore does not turn logging off here.
      default:
        {
          return global::Serilog.Events.LogEventLevel.Information;
        }
      }
    }

    /// <summary>
    /// Returns a Serilog configuration that has not yet been turned into a logger. It always has a
    /// console sink, and adds an OpenTelemetry sink when cfg.enabled is true. The caller calls
    /// CreateLogger on the result and can add more sinks first, for example with withFileSink.
    /// </summary>
    public static global::Serilog.LoggerConfiguration configureSerilog(global::Cyvivex.Observability.ObservabilityConfig cfg)
    {
      // Each call starts from a new LoggerConfiguration, so configurations returned by separate
      // calls share no sinks.
      global::Serilog.Configuration.LoggerMinimumLevelConfiguration minimumLevel = new global::Serilog.LoggerConfiguration().MinimumLevel;
      // This single minimum level applies to the whole logger. For example, cfg.logLevel Warning
      // drops Information events before any sink sees them.
      global::Serilog.Events.LogEventLevel level = toSerilogLevel(cfg.logLevel);
      // The console sink is restricted only to Verbose, so every event that passes the logger-wide
      // minimum reaches it. Its template prints the time as HH:mm:ss and the level as three
      // upper-case letters. It prints the message with string values unquoted (the :lj format),
      // then any exception.
      global::Serilog.LoggerConfiguration consoleConfig = global::Serilog.ConsoleLoggerConfigurationExtensions.Console(minimumLevel.Is(level).WriteTo, global::Serilog.Events.LogEventLevel.Verbose, "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");
      if (cfg.enabled)
      {
        // This closure sets the log sink to send to cfg.otlpEndpoint over gRPC. It captures cfg,
        // so the endpoint is taken from the config passed to this call.
        Action<BatchedOpenTelemetrySinkOptions> action = delegate (BatchedOpenTelemetrySinkOptions opts)
        {
          opts.Endpoint = cfg.otlpEndpoint;
          opts.Protocol = global::Serilog.Sinks.OpenTelemetry.OtlpProtocol.Grpc;
        };
        // Both sinks are attached to the same configuration. With observability on, each event
        // goes to the console and also to the OpenTelemetry sink.
        return global::Serilog.OpenTelemetryLoggerConfigurationExtensions.OpenTelemetry(consoleConfig.WriteTo, action, false);
      }
      // With observability off, only the console sink is configured.
      return consoleConfig;
    }

    /// <summary>
    /// Adds a rolling file sink to an existing configuration and returns that configuration. The
    /// path comes first and the configuration second.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    public static global::Serilog.LoggerConfiguration withFileSink(string path, global::Serilog.LoggerConfiguration config)
    {
      // Passes Serilog's positional file-sink options. Every level that passes the logger minimum
      // is written, with a round-trip ISO 8601 timestamp. Each file is capped at 1073741824 bytes
      // (1024 × 1024 × 1024), and a new file starts each day. The sink does not roll on size,
      // keeps at most 31 files, and is neither buffered nor shared between processes.
      return global::Serilog.FileLoggerConfigurationExtensions.File(config.WriteTo, path, global::Serilog.Events.LogEventLevel.Verbose, "{Timestamp:o} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1073741824L, null, false, false, null, global::Serilog.RollingInterval.Day, false, 31, null, null, null);
    }

    /// <summary>
    /// Starts OpenTelemetry tracing and metrics exporters for cfg and returns a handle that shuts
    /// them down when disposed. When cfg.enabled is false, nothing is started and the handle's
    /// Dispose does nothing, so callers can dispose the result either way.
    /// </summary>
    public static IDisposable configureProviders(global::Cyvivex.Observability.ObservabilityConfig cfg)
    {
      // The disabled branch returns before any provider is built, so the endpoint is never parsed
      // as a Uri in that case.
      if (!cfg.enabled)
      {
        return new global::Cyvivex.Observability.ProviderCleanup(null, null);
      }
      // new Uri throws UriFormatException when the endpoint is not an absolute URI, such as a bare
      // host name like "collector". This happens when the exporter options are applied, not when
      // the config was parsed.
      Action<OtlpExporterOptions> action = delegate (OtlpExporterOptions opts)
      {
        opts.Endpoint = new Uri(cfg.otlpEndpoint);
      };
      // Only activities from these four exact source names are sampled and exported. An
      // ActivitySource under any other name, even one starting with "Cyvivex.", is ignored by this
      // provider. "Cyvivex.Server" is traced here but has no meter in the list below.
      global::OpenTelemetry.Trace.TracerProvider tracerProvider = global::OpenTelemetry.Trace.TracerProviderBuilderExtensions.Build(global::OpenTelemetry.Trace.OtlpTraceExporterHelperExtensions.AddOtlpExporter(global::OpenTelemetry.Sdk.CreateTracerProviderBuilder().AddSource(new string[] { "Cyvivex.Inference" }).AddSource(new string[] { "Cyvivex.Training" }).AddSource(new string[] { "Cyvivex.Server" }).AddSource(new string[] { "Cyvivex.Orchestration" }), action));
      // A second closure sets the same endpoint for the metric exporter, so traces and metrics go
      // to one collector address.
      Action<OtlpExporterOptions> action1 = delegate (OtlpExporterOptions opts)
      {
        opts.Endpoint = new Uri(cfg.otlpEndpoint);
      };
      // Meters are matched by exact name in the same way. This list has "Cyvivex.DriftDetection" and
      // lacks "Cyvivex.Server", so it differs from the trace list. Instruments on a meter not named
      // here are never collected.
      global::OpenTelemetry.Metrics.MeterProvider meterProvider = global::OpenTelemetry.Metrics.MeterProviderBuilderExtensions.Build(global::OpenTelemetry.Metrics.OtlpMetricExporterExtensions.AddOtlpExporter(global::OpenTelemetry.Sdk.CreateMeterProviderBuilder().AddMeter(new string[] { "Cyvivex.Inference" }).AddMeter(new string[] { "Cyvivex.Training" }).AddMeter(new string[] { "Cyvivex.Orchestration" }).AddMeter(new string[] { "Cyvivex.DriftDetection" }), action1));
      // Both providers are wrapped in Some so that ProviderCleanup disposes them. The disabled
      // branch passes None (null) for each instead.
      return new global::Cyvivex.Observability.ProviderCleanup(FSharpOption<global::OpenTelemetry.Trace.TracerProvider>.Some(tracerProvider), FSharpOption<global::OpenTelemetry.Metrics.MeterProvider>.Some(meterProvider));
    }

    /// <summary>
    /// Latest training loss in the static store. This accessor reads and writes the stored field
    /// directly, while setTrainingMetrics and TrainingLossReader go through Volatile. Each *Value
    /// property below follows the same pattern for its own reading.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double trainingLossValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.trainingLossValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingLossValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double trainingLrValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.trainingLrValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingLrValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double trainingTokensSecValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.trainingTokensSecValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingTokensSecValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double trainingGradNormValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.trainingGradNormValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingGradNormValue;
      }
    }

    /// <summary>
    /// Observable gauge held in the static store. An ObservableGauge has no Record method; it
    /// reports what its callback returns each time the meter provider collects. Each *Gauge
    /// property below is a read-only accessor of the same kind.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> trainingLossGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingLossGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> trainingLrGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingLrGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> trainingTokensSecGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingTokensSecGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> trainingGradNormGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.trainingGradNormGauge;
      }
    }

    /// <summary>
    /// Stores the four latest training readings. Each write is separate, so a collection that runs
    /// at the same time may see the new loss with the old learning rate. Nothing groups the four
    /// values into one snapshot. A later call simply overwrites them; no history or average is
    /// kept.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    public static void setTrainingMetrics(double loss, double lr, double tokensSec, double gradNorm)
    {
      // Volatile.Write pairs with the Volatile.Read in the Reader classes, so a value written on
      // one thread becomes visible to a collecting thread without a lock.
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.trainingLossValue, loss);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.trainingLrValue, lr);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.trainingTokensSecValue, tokensSec);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.trainingGradNormValue, gradNorm);
    }

    /// <summary>
    /// Latest inference throughput in the static store, written by setInferenceTokensSec and read
    /// by InferenceTokensSecReader.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double inferenceTokensSecValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.inferenceTokensSecValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.inferenceTokensSecValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> inferenceTokensSecGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.inferenceTokensSecGauge;
      }
    }

    /// <summary>
    /// Overwrites the single stored value. If several calls happen between two collections, only
    /// the last one is reported.
    /// </summary>
    public static void setInferenceTokensSec(double v)
    {
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.inferenceTokensSecValue, v);
    }

    /// <summary>
    /// Histogram held in the static store. Unlike the gauges, each Record call adds one sample to
    /// the aggregate instead of replacing a current value.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Histogram<double> inferenceLatencyHisto
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.inferenceLatencyHisto;
      }
    }

    /// <summary>
    /// A Counter sums every Add between exports, unlike the gauges, which report one current value.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Counter<long> inferencePromptTokens
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.inferencePromptTokens;
      }
    }

    /// <summary>
    /// Second token counter, kept apart from inferencePromptTokens so the two totals are exported
    /// as separate instruments.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Counter<long> inferenceCompletionTokens
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.inferenceCompletionTokens;
      }
    }

    /// <summary>
    /// Orchestration readings in the static store, written by setOrchestrationMetrics and read back
    /// by the matching Reader classes.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double orchParallelismRateValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.orchParallelismRateValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchParallelismRateValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double orchCompletionRateValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.orchCompletionRateValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchCompletionRateValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double orchCriticalPathMsValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.orchCriticalPathMsValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchCriticalPathMsValue;
      }
    }

    /// <summary>
    /// Gauges for the three orchestration readings. Each reports only the latest value stored, not
    /// anything recorded between collections.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> orchParallelismRateGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchParallelismRateGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> orchCompletionRateGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchCompletionRateGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> orchCriticalPathMsGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchCriticalPathMsGauge;
      }
    }

    /// <summary>
    /// Histogram of longs. setOrchestrationMetrics records one sample into it on every call.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Histogram<long> orchSerialCollapseHisto
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchSerialCollapseHisto;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Histogram<long> orchSpuriousSpawnHisto
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.orchSpuriousSpawnHisto;
      }
    }

    /// <summary>
    /// Stores three readings as current gauge values and records two counts as histogram samples.
    /// The gauges keep only the last call's values, while the histograms keep every call. For
    /// example, three calls with serialCollapse 0, 2 and 2 leave three samples in the histogram,
    /// not just the final 2.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    public static void setOrchestrationMetrics(double parallelismRate, double completionRate, double criticalPathMs, int serialCollapse, int spuriousSpawn)
    {
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.orchParallelismRateValue, parallelismRate);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.orchCompletionRateValue, completionRate);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.orchCriticalPathMsValue, criticalPathMs);
      // int widens to long without loss, so any int, including a negative one, is recorded as
      // given.
      global::Cyvivex.Observability.orchSerialCollapseHisto.Record((long)serialCollapse);
      global::Cyvivex.Observability.orchSpuriousSpawnHisto.Record((long)spuriousSpawn);
    }

    /// <summary>
    /// Five sentiment readings stored as doubles, counts included, which is why setSentimentMetrics
    /// takes negativeCount and turnCount as double.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double sentimentCapsRatioValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.sentimentCapsRatioValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentCapsRatioValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double sentimentPunctuationDensityValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.sentimentPunctuationDensityValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentPunctuationDensityValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double sentimentNegativeCountValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.sentimentNegativeCountValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentNegativeCountValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double sentimentRepetitionScoreValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.sentimentRepetitionScoreValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentRepetitionScoreValue;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static double sentimentTurnCountValue
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.sentimentTurnCountValue = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentTurnCountValue;
      }
    }

    /// <summary>
    /// Gauges for the five sentiment readings. Like the other observable gauges, they report the
    /// current stored value at collection time.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> sentimentCapsRatioGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentCapsRatioGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> sentimentPunctuationDensityGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentPunctuationDensityGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> sentimentNegativeCountGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentNegativeCountGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> sentimentRepetitionScoreGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentRepetitionScoreGauge;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static ObservableGauge<double> sentimentTurnCountGauge
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.sentimentTurnCountGauge;
      }
    }

    /// <summary>
    /// Overwrites all five sentiment readings with separate volatile writes. As with the training
    /// metrics, a collection between two of these writes can see a mix of old and new values.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    public static void setSentimentMetrics(double capsRatio, double punctDensity, double negativeCount, double repetitionScore, double turnCount)
    {
      // Each value is written in parameter order, so punctuation density is visible to readers
      // before the counts that follow it.
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.sentimentCapsRatioValue, capsRatio);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.sentimentPunctuationDensityValue, punctDensity);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.sentimentNegativeCountValue, negativeCount);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.sentimentRepetitionScoreValue, repetitionScore);
      Volatile.Write(ref global::Cyvivex.StartupCode.Observability.sentimentTurnCountValue, turnCount);
    }

    /// <summary>
    /// Opens a metrics file for appending and wraps it in a MetricsWriter, creating missing parent
    /// directories first. Existing content is kept, and the file is created if it does not exist.
    /// Disposing the returned writer is left to the caller.
    /// </summary>
    public static global::Cyvivex.Observability.MetricsWriter createMetricsWriter(string path)
    {
      // GetDirectoryName returns an empty string for a bare name such as "metrics.jsonl", so no
      // directory is created and the file is opened relative to the current directory. For
      // "runs/a/metrics.jsonl" it returns "runs/a", and CreateDirectory builds both levels in one
      // call.
      string dir = global::System.IO.Path.GetDirectoryName(path);
      if (!string.IsNullOrEmpty(dir) && !global::System.IO.Directory.Exists(dir))
      {
        global::System.IO.Directory.CreateDirectory(dir);
      }
      // The true argument selects append mode. If the file cannot be opened, StreamWriter throws
      // and no MetricsWriter is created.
      return new global::Cyvivex.Observability.MetricsWriter(new global::System.IO.StreamWriter(path, true));
    }

    /// <summary>
    /// Serializer options for metric lines, exposed read-only. writeTrainingMetric uses these
    /// options and not jsonOptions.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static global::System.Text.Json.JsonSerializerOptions metricsJsonOptions
    {
      get
      {
        return global::Cyvivex.StartupCode.Observability.metricsJsonOptions;
      }
    }

    /// <summary>
    /// Settable JSON options held in the static store, separate from metricsJsonOptions.
    /// writeTrainingMetric does not use them.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static JsonSerializerOptions jsonOptions
    {
      set
      {
        global::Cyvivex.StartupCode.Observability.jsonOptions = value;
      }
      get
      {
        return global::Cyvivex.StartupCode.Observability.jsonOptions;
      }
    }

    /// <summary>
    /// Writes one training entry as a single JSON line. The constructor arguments and type
    /// arguments follow the alphabetical order of the field names, so a new field must be inserted
    /// in both places at the same position.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    public static void writeTrainingMetric(global::Cyvivex.Observability.MetricsWriter writer, global::Cyvivex.Observability.TrainingMetricEntry entry)
    {
      // ToString("o") gives the round-trip ISO 8601 form with fractional seconds and the offset,
      // so the text parses back to the same DateTimeOffset. The finished string is passed to
      // writer.WriteLine.
      writer.WriteLine(global::System.Text.Json.JsonSerializer.Serialize<TrainingMetricLine<int, double, double, double, int, double, string, double, double>>(new TrainingMetricLine<int, double, double, double, int, double, string, double, double>(entry.epoch, entry.gradNorm, entry.loss, entry.lr, entry.step, entry.stepMs, entry.timestamp.ToString("o"), entry.tokensSec, entry.vramMb), global::Cyvivex.Observability.metricsJsonOptions));
    }

    /// <summary>
    /// Sets up logging first, then tracing and metrics, all from one config. Returns a single
    /// disposable holding the Serilog logger and the provider handle; dispose it at shutdown.
    /// </summary>
    public static IDisposable initializeObservability(global::Cyvivex.Observability.ObservabilityConfig cfg)
    {
      // This builds the logger straight from configureSerilog's result. It therefore logs to the
      // console and, when enabled, to OpenTelemetry, with no file sink added on this path.
      Serilog.Core.Logger serilogLogger = global::Cyvivex.Observability.configureSerilog(cfg).CreateLogger();
      global::Microsoft.Extensions.Logging.ILoggerFactory loggerFactory = global::Microsoft.Extensions.Logging.LoggerFactory.Create(delegate (global::Microsoft.Extensions.Logging.ILoggingBuilder builder)
      {
        // With dispose set to false, disposing the factory does not dispose the Serilog logger.
        // The logger is handed to ObservabilityCleanup below instead.
        global::Serilog.SerilogLoggingBuilderExtensions.AddSerilog(builder, serilogLogger, false);
      });
      // Cyvivex.Logging receives the factory before the OpenTelemetry providers are built.
      global::Cyvivex.Logging.initialize(loggerFactory);
      // activeConfig records the config this call used. It is set even when cfg.enabled is false.
      activeConfig = cfg;
      // With observability off, this returns a handle whose Dispose does nothing, so the cleanup
      // object is valid in both cases.
      IDisposable providerCleanup = global::Cyvivex.Observability.configureProviders(cfg);
      // The cleanup object is the only reference handed back to the caller for both the logger and
      // the providers.
      return new global::Cyvivex.Observability.ObservabilityCleanup(serilogLogger, providerCleanup);
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed partial class ObservabilityConfig : global::System.IEquatable<global::Cyvivex.Observability.ObservabilityConfig>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Observability.ObservabilityConfig>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      /// <summary>
      /// Immutable record of observability settings. Each field is set once in the constructor and
      /// exposed through a read-only property. enabled turns on the OpenTelemetry log sink and the
      /// trace and meter providers.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly bool enabled;

      /// <summary>
      /// Collector address used by both the Serilog sink and the OTLP exporters. It must parse as
      /// an absolute URI when the providers start.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string otlpEndpoint;

      /// <summary>
      /// Minimum level for the whole Serilog logger, converted by toSerilogLevel.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly global::Microsoft.Extensions.Logging.LogLevel logLevel;

      /// <summary>
      /// Set from FUGUE_TRACE_BLOCKS by parseFromEnv. Nothing in this class acts on it.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly bool traceBlocks;

      /// <summary>
      /// Set from FUGUE_TRACE_STEPS by parseFromEnv. Like traceBlocks, it only takes part in
      /// equality, hashing and ordering here.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly bool traceSteps;

      /// <summary>
      /// F# option, where null means None. Check for null before reading Value.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<string> metricsFilePath;

      /// <summary>
      /// Public read-only views of the fields, one each. The mapping attributes number them 0 to 5
      /// in constructor order.
      /// </summary>
      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public bool Enabled
      {
        get
        {
          return enabled;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public string OtlpEndpoint
      {
        get
        {
          return otlpEndpoint;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public global::Microsoft.Extensions.Logging.LogLevel LogLevel
      {
        get
        {
          return logLevel;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public bool TraceBlocks
      {
        get
        {
          return traceBlocks;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public bool TraceSteps
      {
        get
        {
          return traceSteps;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
      public FSharpOption<string> MetricsFilePath
      {
        get
        {
          return metricsFilePath;
        }
      }

      /// <summary>
      /// Stores the arguments as given, with no checks. A null endpoint or an undefined LogLevel
      /// value is accepted here and only matters when it is used.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Observability.ObservabilityConfig))]
      public ObservabilityConfig(bool enabled, string otlpEndpoint, global::Microsoft.Extensions.Logging.LogLevel logLevel, bool traceBlocks, bool traceSteps, FSharpOption<string> metricsFilePath)
      {
        this.enabled = enabled;
        this.otlpEndpoint = otlpEndpoint;
        this.logLevel = logLevel;
        this.traceBlocks = traceBlocks;
        this.traceSteps = traceSteps;
        this.metricsFilePath = metricsFilePath;
      }

      /// <summary>
      /// %+A prints each field name with its value. The layout comes from F# formatting and is not
      /// a stable format to parse.
      /// </summary>
      public override string ToString()
      {
        PrintfFormat<FSharpFunc<global::Cyvivex.Observability.ObservabilityConfig, string>, Unit, string, string> format = new PrintfFormat<FSharpFunc<global::Cyvivex.Observability.ObservabilityConfig, string>, Unit, string, string, global::Cyvivex.Observability.ObservabilityConfig>("%+A");
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Cyvivex.Observability.ObservabilityConfig, string>>(format).Invoke(this);
      }

      /// <summary>
      /// Orders configs starting with enabled (false before true) and passes ties to
      /// compareConfigRest. A null argument counts as smaller, so x.CompareTo(null) returns 1.
      /// </summary>
      public int CompareTo(global::Cyvivex.Observability.ObservabilityConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Subtracting the bools as 0 or 1 gives -1, 0 or 1 and cannot overflow. For example, a
            // disabled config against an enabled one gives 0 - 1 = -1.
            int result = (enabled ? 1 : 0) - (obj.enabled ? 1 : 0);
            if (result == 0)
            {
              return global::Cyvivex.Observability.compareConfigRest(this, obj, null);
            }
            return result;
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// The cast throws InvalidCastException when obj is not an ObservabilityConfig. A null obj
      /// casts without error and gives 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((global::Cyvivex.Observability.ObservabilityConfig)obj);
      }

      /// <summary>
      /// Same ordering as CompareTo(ObservabilityConfig), except that comp is passed on for the
      /// rest of the comparison.
      /// </summary>
      public int CompareTo(object obj, global::System.Collections.IComparer comp)
      {
        global::Cyvivex.Observability.ObservabilityConfig other = (global::Cyvivex.Observability.ObservabilityConfig)obj;
        if (this != null)
        {
          if (other != null)
          {
            int result = (enabled ? 1 : 0) - (other.enabled ? 1 : 0);
            if (result == 0)
            {
              return global::Cyvivex.Observability.compareConfigRestWith(comp, this, other, null);
            }
            return result;
          }
          return 1;
        }
        if (other != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Folds the fields into one hash in reverse declaration order, metricsFilePath first and
      /// enabled last. Each step shifts the running hash both ways, then adds the field's hash and
      /// a fixed constant. Starting from 0, the first step leaves the constant plus the path's
      /// hash. Equal configs always hash the same, and the same values in different fields usually
      /// do not.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          int hash = 0;
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, metricsFilePath) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((traceSteps ? 1 : 0) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((traceBlocks ? 1 : 0) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((int)logLevel + ((hash << 6) + (hash >> 2)));
          // A null endpoint hashes as 0, which matches Equals, where two null endpoints count as
          // equal.
          int endpointHash = (otlpEndpoint == null) ? 0 : otlpEndpoint.GetHashCode();
          hash = -1640531527 + (endpointHash + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((enabled ? 1 : 0) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        return 0;
      }

      /// <summary>
      /// Uses F#'s generic equality comparer, so this hash agrees with Equals(ObservabilityConfig).
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares the fields in declaration order and stops at the first difference. The endpoint
      /// uses ordinal string.Equals, and only the path option goes through comp.
      /// </summary>
      public bool Equals(global::Cyvivex.Observability.ObservabilityConfig obj, global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (enabled == obj.enabled)
            {
              if (string.Equals(otlpEndpoint, obj.otlpEndpoint))
              {
                if (logLevel == obj.logLevel)
                {
                  if (traceBlocks == obj.traceBlocks)
                  {
                    if (traceSteps == obj.traceSteps)
                    {
                      return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, metricsFilePath, obj.metricsFilePath);
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// The as cast turns any other type, or null, into false instead of throwing, unlike
      /// CompareTo(object).
      /// </summary>
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        global::Cyvivex.Observability.ObservabilityConfig other = obj as global::Cyvivex.Observability.ObservabilityConfig;
        if (other != null)
        {
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Same field checks as the comparer overload, but the path option is compared with F#'s
      /// equivalence-relation equality instead of a passed comparer. For an option of string, the
      /// two give the same answer.
      /// </summary>
      public bool Equals(global::Cyvivex.Observability.ObservabilityConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (enabled == obj.enabled)
            {
              if (string.Equals(otlpEndpoint, obj.otlpEndpoint))
              {
                if (logLevel == obj.logLevel)
                {
                  if (traceBlocks == obj.traceBlocks)
                  {
                    if (traceSteps == obj.traceSteps)
                    {
                      return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(metricsFilePath, obj.metricsFilePath);
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// Routes through the typed Equals, so both overloads treat every field the same way.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        global::Cyvivex.Observability.ObservabilityConfig other = obj as global::Cyvivex.Observability.ObservabilityConfig;
        if (other != null)
        {
          return Equals(other);
        }
        return false;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [Serializable]
    internal partial class ProviderCleanup : global::System.IDisposable
    {
      /// <summary>
      /// Some holds the tracer provider to dispose. It is None (null) when observability is
      /// disabled.
      /// </summary>
      internal FSharpOption<global::OpenTelemetry.Trace.TracerProvider> tracerProvider;

      /// <summary>
      /// Meter provider to dispose, or None under the same rule as tracerProvider.
      /// </summary>
      internal FSharpOption<global::OpenTelemetry.Metrics.MeterProvider> meterProvider;

      /// <summary>
      /// Implemented explicitly, so it is reached through IDisposable, which is how
      /// configureProviders hands it out. The tracer provider is disposed before the meter
      /// provider. Disposing an OpenTelemetry provider shuts it down and flushes pending data, so
      /// this call can take time.
      /// </summary>
      void global::System.IDisposable.Dispose()
      {
        FSharpOption<global::OpenTelemetry.Trace.TracerProvider> tracerProvider = this.tracerProvider;
        if (tracerProvider != null)
        {
          tracerProvider.Value.Dispose();
        }
        FSharpOption<global::OpenTelemetry.Metrics.MeterProvider> meterProvider = this.meterProvider;
        if (meterProvider != null)
        {
          meterProvider.Value.Dispose();
        }
      }
    }

    /// <summary>
    /// Returns the current training loss with Volatile.Read, pairing with the Volatile.Write in
    /// setTrainingMetrics. The Reader classes below each do the same for one stored value.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class TrainingLossReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.trainingLossValue);
      }
    }

    /// <summary>
    /// Reads the learning rate last stored by setTrainingMetrics.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class TrainingLrReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.trainingLrValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class TrainingTokensSecReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.trainingTokensSecValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class TrainingGradNormReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.trainingGradNormValue);
      }
    }

    /// <summary>
    /// Reads the single inference throughput value last stored by setInferenceTokensSec.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class InferenceTokensSecReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.inferenceTokensSecValue);
      }
    }

    /// <summary>
    /// Reads the parallelism rate last stored by setOrchestrationMetrics. The two histograms need
    /// no reader because they are recorded into directly.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class OrchParallelismRateReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.orchParallelismRateValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class OrchCompletionRateReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.orchCompletionRateValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class OrchCriticalPathMsReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.orchCriticalPathMsValue);
      }
    }

    /// <summary>
    /// Reads the caps ratio last stored by setSentimentMetrics. The next four readers cover the
    /// other sentiment values in the same order.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class SentimentCapsRatioReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.sentimentCapsRatioValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class SentimentPunctuationDensityReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.sentimentPunctuationDensityValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class SentimentNegativeCountReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.sentimentNegativeCountValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class SentimentRepetitionScoreReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.sentimentRepetitionScoreValue);
      }
    }

    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class SentimentTurnCountReader
    {
      internal static double Invoke()
      {
        return Volatile.Read(ref global::Cyvivex.StartupCode.Observability.sentimentTurnCountValue);
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [Serializable]
    public sealed class TrainingMetricEntry : global::System.IEquatable<global::Cyvivex.Observability.TrainingMetricEntry>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Observability.TrainingMetricEntry>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      /// <summary>
      /// Immutable record of one training step's readings plus a timestamp. writeTrainingMetric
      /// serializes it as one JSON line. Ordering, hashing and equality all consider step first or
      /// last, as described below.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int step;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int epoch;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double loss;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double lr;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double gradNorm;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double stepMs;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double tokensSec;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double vramMb;

      /// <summary>
      /// DateTimeOffset keeps the UTC offset, so the "o" format in writeTrainingMetric preserves it
      /// in the output.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly global::System.DateTimeOffset timestamp;

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int Step
      {
        get
        {
          return step;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public int Epoch
      {
        get
        {
          return epoch;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public double Loss
      {
        get
        {
          return loss;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public double Lr
      {
        get
        {
          return lr;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public double GradNorm
      {
        get
        {
          return gradNorm;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
      public double StepMs
      {
        get
        {
          return stepMs;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
      public double TokensSec
      {
        get
        {
          return tokensSec;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
      public double VramMb
      {
        get
        {
          return vramMb;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
      public global::System.DateTimeOffset Timestamp
      {
        get
        {
          return timestamp;
        }
      }

      /// <summary>
      /// Stores the fields as given. NaN, infinite or negative readings are accepted.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Observability.TrainingMetricEntry))]
      public TrainingMetricEntry(int step, int epoch, double loss, double lr, double gradNorm, double stepMs, double tokensSec, double vramMb, global::System.DateTimeOffset timestamp)
      {
        this.step = step;
        this.epoch = epoch;
        this.loss = loss;
        this.lr = lr;
        this.gradNorm = gradNorm;
        this.stepMs = stepMs;
        this.tokensSec = tokensSec;
        this.vramMb = vramMb;
        this.timestamp = timestamp;
      }

      public override string ToString()
      {
        PrintfFormat<FSharpFunc<global::Cyvivex.Observability.TrainingMetricEntry, string>, Unit, string, string> format = new PrintfFormat<FSharpFunc<global::Cyvivex.Observability.TrainingMetricEntry, string>, Unit, string, string, global::Cyvivex.Observability.TrainingMetricEntry>("%+A");
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Cyvivex.Observability.TrainingMetricEntry, string>>(format).Invoke(this);
      }

      /// <summary>
      /// Orders by step first. Ties, such as two entries both at step 100, go to
      /// compareTrainingMetricEntryRest. A null argument gives 1.
      /// </summary>
      public int CompareTo(global::Cyvivex.Observability.TrainingMetricEntry obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Uses two comparisons instead of step - obj.step, which could overflow. For example,
            // with step = int.MinValue and obj.step = 1 the difference wraps to int.MaxValue and
            // would give the wrong sign. When the steps are tied, compareTrainingMetricEntryRest decides.
            int result = (step > obj.step ? 1 : 0) - (step < obj.step ? 1 : 0);
            if (result == 0)
            {
              return global::Cyvivex.Observability.compareTrainingMetricEntryRest(this, obj, null);
            }
            return result;
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// The cast throws InvalidCastException for an object of another type.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((global::Cyvivex.Observability.TrainingMetricEntry)obj);
      }

      public int CompareTo(object obj, global::System.Collections.IComparer comp)
      {
        global::Cyvivex.Observability.TrainingMetricEntry other = (global::Cyvivex.Observability.TrainingMetricEntry)obj;
        if (this != null)
        {
          if (other != null)
          {
            // Same overflow-safe step comparison as the typed overload, with comp passed on for
            // the remaining fields.
            int result = (step > other.step ? 1 : 0) - (step < other.step ? 1 : 0);
            if (result == 0)
            {
              return global::Cyvivex.Observability.compareTrainingMetricEntryRestWith(comp, this, other, null);
            }
            return result;
          }
          return 1;
        }
        if (other != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Delegates to hashTrainingMetricEntry, which covers all nine fields.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          return global::Cyvivex.Observability.hashTrainingMetricEntry(comp, this, null);
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// After the null checks, everything, including step and epoch, is decided by
      /// equalsTrainingMetricEntryWith.
      /// </summary>
      public bool Equals(global::Cyvivex.Observability.TrainingMetricEntry obj, global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            return global::Cyvivex.Observability.equalsTrainingMetricEntryWith(this, obj, comp, null);
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// Any other type gives false instead of an exception.
      /// </summary>
      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        global::Cyvivex.Observability.TrainingMetricEntry other = obj as global::Cyvivex.Observability.TrainingMetricEntry;
        if (other != null)
        {
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Step and epoch must match exactly before the doubles are compared.
      /// </summary>
      public bool Equals(global::Cyvivex.Observability.TrainingMetricEntry obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (step == obj.step)
            {
              if (epoch == obj.epoch)
              {
                // NaN counts as equal to NaN for loss and lr, so an entry whose loss is NaN still
                // equals itself. The remaining fields go to equalsTrainingMetricEntryRest.
                if ((loss == obj.loss) || (double.IsNaN(loss) && double.IsNaN(obj.loss)))
                {
                  if ((lr == obj.lr) || (double.IsNaN(lr) && double.IsNaN(obj.lr)))
                  {
                    return global::Cyvivex.Observability.equalsTrainingMetricEntryRest(this, obj, null);
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public sealed override bool Equals(object obj)
      {
        global::Cyvivex.Observability.TrainingMetricEntry other = obj as global::Cyvivex.Observability.TrainingMetricEntry;
        if (other != null)
        {
          return Equals(other);
        }
        return false;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [Serializable]
    public sealed class ModelInfoDisplay : global::System.IEquatable<global::Cyvivex.Observability.ModelInfoDisplay>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Observability.ModelInfoDisplay>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      /// <summary>
      /// Immutable record describing a model for display: a name and four integer sizes. Ordering
      /// starts from the name, while hashing adds it last.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string name;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int layers;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int dModel;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int dFf;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int vocabSize;

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public string Name
      {
        get
        {
          return name;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public int Layers
      {
        get
        {
          return layers;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public int DModel
      {
        get
        {
          return dModel;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public int DFf
      {
        get
        {
          return dFf;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public int VocabSize
      {
        get
        {
          return vocabSize;
        }
      }

      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Observability.ModelInfoDisplay))]
      public ModelInfoDisplay(string name, int layers, int dModel, int dFf, int vocabSize)
      {
        this.name = name;
        this.layers = layers;
        this.dModel = dModel;
        this.dFf = dFf;
        this.vocabSize = vocabSize;
      }

      public override string ToString()
      {
        PrintfFormat<FSharpFunc<global::Cyvivex.Observability.ModelInfoDisplay, string>, Unit, string, string> format = new PrintfFormat<FSharpFunc<global::Cyvivex.Observability.ModelInfoDisplay, string>, Unit, string, string, global::Cyvivex.Observability.ModelInfoDisplay>("%+A");
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Cyvivex.Observability.ModelInfoDisplay, string>>(format).Invoke(this);
      }

      public int CompareTo(global::Cyvivex.Observability.ModelInfoDisplay obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Names sort by ordinal char code, so "Zeta" comes before "alpha". When the names are
            // tied, compareModelInfoDisplayRest decides.
            int result = string.CompareOrdinal(name, obj.name);
            if (result == 0)
            {
              return global::Cyvivex.Observability.compareModelInfoDisplayRest(this, obj, null);
            }
            return result;
          }
          // A non-null record compared with null returns 1, so null sorts first.
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }

      public int CompareTo(object obj)
      {
        return CompareTo((global::Cyvivex.Observability.ModelInfoDisplay)obj);
      }

      public int CompareTo(object obj, global::System.Collections.IComparer comp)
      {
        global::Cyvivex.Observability.ModelInfoDisplay other = (global::Cyvivex.Observability.ModelInfoDisplay)obj;
        if (this != null)
        {
          if (other != null)
          {
            // CompareOrdinal treats a null name as smaller than any string, so a record with a
            // null name sorts first without throwing.
            int result = string.CompareOrdinal(name, other.name);
            if (result == 0)
            {
              return global::Cyvivex.Observability.compareModelInfoDisplayRestWith(this, other, null);
            }
            return result;
          }
          return 1;
        }
        if (other != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Folds from vocabSize back to name, so the name goes in last. Integer fields are added as
      /// their own values.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          int hash = 0;
          hash = -1640531527 + (vocabSize + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (dFf + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (dModel + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (layers + ((hash << 6) + (hash >> 2)));
          // A null name hashes as 0, which matches Equals, where two null names are equal.
          int nameHash = (name == null) ? 0 : name.GetHashCode();
          hash = -1640531527 + (nameHash + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// comp is not used because every field is a string or an int and is compared directly.
      /// </summary>
      public bool Equals(global::Cyvivex.Observability.ModelInfoDisplay obj, global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (string.Equals(name, obj.name))
            {
              if (layers == obj.layers)
              {
                if (dModel == obj.dModel)
                {
                  if (dFf == obj.dFf)
                  {
                    return vocabSize == obj.vocabSize;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        global::Cyvivex.Observability.ModelInfoDisplay other = obj as global::Cyvivex.Observability.ModelInfoDisplay;
        if (other != null)
        {
          return Equals(other, comp);
        }
        return false;
      }

      public bool Equals(global::Cyvivex.Observability.ModelInfoDisplay obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (string.Equals(name, obj.name))
            {
              if (layers == obj.layers)
              {
                if (dModel == obj.dModel)
                {
                  if (dFf == obj.dFf)
                  {
                    return vocabSize == obj.vocabSize;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public sealed override bool Equals(object obj)
      {
        global::Cyvivex.Observability.ModelInfoDisplay other = obj as global::Cyvivex.Observability.ModelInfoDisplay;
        if (other != null)
        {
          return Equals(other);
        }
        return false;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [Serializable]
    public sealed class TrainingStepDisplay : global::System.IEquatable<global::Cyvivex.Observability.TrainingStepDisplay>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Observability.TrainingStepDisplay>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
      /// <summary>
      /// Immutable record of one training step for display. It holds the TrainingMetricEntry
      /// readings without gradNorm, vramMb and timestamp.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int step;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int epoch;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double loss;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double lr;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double stepMs;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double tokensSec;

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public int Step
      {
        get
        {
          return step;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public int Epoch
      {
        get
        {
          return epoch;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
      public double Loss
      {
        get
        {
          return loss;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
      public double Lr
      {
        get
        {
          return lr;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
      public double StepMs
      {
        get
        {
          return stepMs;
        }
      }

      [DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
      public double TokensSec
      {
        get
        {
          return tokensSec;
        }
      }

      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Observability.TrainingStepDisplay))]
      public TrainingStepDisplay(int step, int epoch, double loss, double lr, double stepMs, double tokensSec)
      {
        this.step = step;
        this.epoch = epoch;
        this.loss = loss;
        this.lr = lr;
        this.stepMs = stepMs;
        this.tokensSec = tokensSec;
      }

      public override string ToString()
      {
        PrintfFormat<FSharpFunc<global::Cyvivex.Observability.TrainingStepDisplay, string>, Unit, string, string> format = new PrintfFormat<FSharpFunc<global::Cyvivex.Observability.TrainingStepDisplay, string>, Unit, string, string, global::Cyvivex.Observability.TrainingStepDisplay>("%+A");
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Cyvivex.Observability.TrainingStepDisplay, string>>(format).Invoke(this);
      }

      public int CompareTo(global::Cyvivex.Observability.TrainingStepDisplay obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Ordering is decided entirely by compareTrainingStepDisplay, with no field checked here first.
            return global::Cyvivex.Observability.compareTrainingStepDisplay(this, obj, null);
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }

      public int CompareTo(object obj)
      {
        return CompareTo((global::Cyvivex.Observability.TrainingStepDisplay)obj);
      }

      public int CompareTo(object obj, global::System.Collections.IComparer comp)
      {
        // The cast throws InvalidCastException for another type. A null obj gives 1.
        global::Cyvivex.Observability.TrainingStepDisplay other = (global::Cyvivex.Observability.TrainingStepDisplay)obj;
        if (this != null)
        {
          if (other != null)
          {
            return global::Cyvivex.Observability.compareTrainingStepDisplayWith(comp, this, other, null);
          }
          return 1;
        }
        if (other != null)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Folds from tokensSec back to step, hashing the doubles through comp and adding the ints
      /// directly.
      /// </summary>
      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          int hash = 0;
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, tokensSec) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, stepMs) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, lr) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, loss) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (epoch + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (step + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(global::Cyvivex.Observability.TrainingStepDisplay obj, global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (step == obj.step)
            {
              if (epoch == obj.epoch)
              {
                // This overload compares doubles with ==. A NaN loss, lr, step time or token rate
                // therefore makes an entry unequal to an identical one, itself included. The
                // overload without a comparer goes through equalsTrainingStepDisplayRest after step and epoch.
                if (loss == obj.loss)
                {
                  if (lr == obj.lr)
                  {
                    if (stepMs == obj.stepMs)
                    {
                      return tokensSec == obj.tokensSec;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        global::Cyvivex.Observability.TrainingStepDisplay other = obj as global::Cyvivex.Observability.TrainingStepDisplay;
        if (other != null)
        {
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Only step and epoch are checked here. The four doubles are left to
      /// equalsTrainingStepDisplayRest.
      /// </summary>
      public bool Equals(global::Cyvivex.Observability.TrainingStepDisplay obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (step == obj.step)
            {
              if (epoch == obj.epoch)
              {
                return global::Cyvivex.Observability.equalsTrainingStepDisplayRest(this, obj, null);
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public sealed override bool Equals(object obj)
      {
        global::Cyvivex.Observability.TrainingStepDisplay other = obj as global::Cyvivex.Observability.TrainingStepDisplay;
        if (other != null)
        {
          return Equals(other);
        }
        return false;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [Serializable]
    public partial class MetricsWriter : global::System.IDisposable
    {
      /// <summary>
      /// StreamWriter opened in append mode by createMetricsWriter.
      /// </summary>
      internal global::System.IO.StreamWriter writer;

      internal bool disposed;
    }

    /// <summary>
    /// Continues an ObservabilityConfig comparison after enabled is tied. It checks the endpoint,
    /// then the log level, the two trace flags and finally the metrics path, stopping at the first
    /// difference. The trailing Unit parameter carries no data; callers pass null.
    /// </summary>
    internal static int compareConfigRest(global::Cyvivex.Observability.ObservabilityConfig @this, global::Cyvivex.Observability.ObservabilityConfig obj, Unit unitVar)
    {
      int endpointResult = string.CompareOrdinal(@this.otlpEndpoint, obj.otlpEndpoint);
      if (endpointResult == 0)
      {
        // The enum is compared by its numeric level using two comparisons instead of a
        // subtraction, which gives -1, 0 or 1. Trace sorts below Critical.
        int levelResult = (@this.logLevel > obj.logLevel ? 1 : 0) - (@this.logLevel < obj.logLevel ? 1 : 0);
        if (levelResult == 0)
        {
          // Bools subtract as 0 or 1, so a config without block tracing sorts before one with it.
          int blocksResult = (@this.traceBlocks ? 1 : 0) - (obj.traceBlocks ? 1 : 0);
          if (blocksResult == 0)
          {
            int stepsResult = (@this.traceSteps ? 1 : 0) - (obj.traceSteps ? 1 : 0);
            if (stepsResult == 0)
            {
              // F# generic comparison of the option puts None (null) before Some. Two Some paths
              // compare as strings.
              return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.metricsFilePath, obj.metricsFilePath);
            }
            return stepsResult;
          }
          return blocksResult;
        }
        return levelResult;
      }
      return endpointResult;
    }

    /// <summary>
    /// Same steps as compareConfigRest, but comp is used for the option instead of F#'s default
    /// comparer.
    /// </summary>
    internal static int compareConfigRestWith(global::System.Collections.IComparer comp, global::Cyvivex.Observability.ObservabilityConfig @this, global::Cyvivex.Observability.ObservabilityConfig other, Unit unitVar)
    {
      int endpointResult = string.CompareOrdinal(@this.otlpEndpoint, other.otlpEndpoint);
      if (endpointResult == 0)
      {
        int levelResult = (@this.logLevel > other.logLevel ? 1 : 0) - (@this.logLevel < other.logLevel ? 1 : 0);
        if (levelResult == 0)
        {
          int blocksResult = (@this.traceBlocks ? 1 : 0) - (other.traceBlocks ? 1 : 0);
          if (blocksResult == 0)
          {
            int stepsResult = (@this.traceSteps ? 1 : 0) - (other.traceSteps ? 1 : 0);
            if (stepsResult == 0)
            {
              return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, @this.metricsFilePath, other.metricsFilePath);
            }
            return stepsResult;
          }
          return blocksResult;
        }
        return levelResult;
      }
      return endpointResult;
    }

    /// <summary>
    /// Hash for TrainingMetricEntry, folding from timestamp back to step so that step goes in last.
    /// The doubles and the timestamp are hashed through comp, so a comparer with its own rules for
    /// doubles changes the result.
    /// </summary>
    internal static int hashTrainingMetricEntry(global::System.Collections.IEqualityComparer comp, global::Cyvivex.Observability.TrainingMetricEntry @this, Unit unitVar)
    {
      int hash = 0;
      hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.DateTimeOffset>(comp, @this.timestamp) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.vramMb) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.tokensSec) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.stepMs) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.gradNorm) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.lr) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.loss) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (@this.epoch + ((hash << 6) + (hash >> 2)));
      // Step is mixed in last, so it is only shifted once before the hash is returned.
      hash = -1640531527 + (@this.step + ((hash << 6) + (hash >> 2)));
      return hash;
    }
  }
}
