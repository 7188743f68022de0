using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
  public static partial class Observability
  {
    /// <summary>
    /// The config initializeObservability installed last (defaultConfig before that): the
    /// commands read whether observation is on, step tracing and the metrics file from it.
    /// </summary>
    internal static ObservabilityConfig activeConfig { get; private set; } = defaultConfig;

    /// <summary>
    /// The --observe flag turns observation on over whatever the environment gave; without the
    /// flag the config is returned unchanged.
    /// </summary>
    public static ObservabilityConfig withObserveFlag(bool observeFlag, ObservabilityConfig cfg)
    {
      if (!observeFlag)
      {
        return cfg;
      }
      return new ObservabilityConfig(true, cfg.otlpEndpoint, cfg.logLevel, cfg.traceBlocks, cfg.traceSteps, cfg.metricsFilePath);
    }

    public sealed partial class ObservabilityConfig
    {
      internal string otlpEndpointKey => otlpEndpoint;
      internal global::Microsoft.Extensions.Logging.LogLevel logLevelKey => logLevel;
      internal bool traceBlocksKey => traceBlocks;
      internal bool traceStepsKey => traceSteps;
      internal FSharpOption<string> metricsFilePathKey => metricsFilePath;
      internal bool blockTracingEnabled => traceBlocks;

      /// <summary>
      /// The config the process environment describes (see parseFromEnv).
      /// </summary>
      public static ObservabilityConfig Load()
      {
        return parseFromEnv(FuncConvert.FromFunc<string, string>(Environment.GetEnvironmentVariable));
      }
    }

    internal partial class ProviderCleanup
    {
      internal ProviderCleanup(FSharpOption<global::OpenTelemetry.Trace.TracerProvider> tracerProvider, FSharpOption<global::OpenTelemetry.Metrics.MeterProvider> meterProvider)
      {
        this.tracerProvider = tracerProvider;
        this.meterProvider = meterProvider;
      }
    }

    /// <summary>
    /// What initializeObservability hands back: disposing it shuts the providers down first, then
    /// flushes and closes the Serilog logger.
    /// </summary>
    [Serializable]
    internal sealed class ObservabilityCleanup : IDisposable
    {
      internal readonly global::Serilog.Core.Logger serilogLogger;

      internal readonly IDisposable providerCleanup;

      internal ObservabilityCleanup(global::Serilog.Core.Logger serilogLogger, IDisposable providerCleanup)
      {
        this.serilogLogger = serilogLogger;
        this.providerCleanup = providerCleanup;
      }

      void IDisposable.Dispose()
      {
        providerCleanup.Dispose();
        serilogLogger.Dispose();
      }
    }

    public partial class MetricsWriter
    {
      internal MetricsWriter(global::System.IO.StreamWriter writer)
      {
        this.writer = writer;
        this.disposed = false;
      }

      /// <summary>
      /// Appends one line and flushes it, so the file can be followed while a run goes on. Lines
      /// written after Dispose are dropped.
      /// </summary>
      public void WriteLine(string line)
      {
        if (!disposed)
        {
          writer.WriteLine(line);
          writer.Flush();
        }
      }

      void IDisposable.Dispose()
      {
        if (!disposed)
        {
          disposed = true;
          writer.Dispose();
        }
      }
    }

    /// <summary>
    /// The one-line JSON shape of a training metric: the fields in name order, as the anonymous
    /// record writeTrainingMetric builds.
    /// </summary>
    [Serializable]
    internal sealed class TrainingMetricLine<TEpoch, TGradNorm, TLoss, TLr, TStep, TStepMs, TTimestamp, TTokensSec, TVramMb>
    {
      public TEpoch epoch { get; }
      public TGradNorm gradNorm { get; }
      public TLoss loss { get; }
      public TLr lr { get; }
      public TStep step { get; }
      public TStepMs stepMs { get; }
      public TTimestamp timestamp { get; }
      public TTokensSec tokensSec { get; }
      public TVramMb vramMb { get; }

      public TrainingMetricLine(TEpoch epoch, TGradNorm gradNorm, TLoss loss, TLr lr, TStep step, TStepMs stepMs, TTimestamp timestamp, TTokensSec tokensSec, TVramMb vramMb)
      {
        this.epoch = epoch;
        this.gradNorm = gradNorm;
        this.loss = loss;
        this.lr = lr;
        this.step = step;
        this.stepMs = stepMs;
        this.timestamp = timestamp;
        this.tokensSec = tokensSec;
        this.vramMb = vramMb;
      }
    }

    /// <summary>
    /// F# float ordering: NaN is handed to the comparer.
    /// </summary>
    private static int compareFloat(IComparer comp, double x, double y)
    {
      if (x < y) return -1;
      if (x > y) return 1;
      if (x == y) return 0;
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x, y);
    }

    private static bool equalsFloatER(double x, double y)
    {
      return x == y || (double.IsNaN(x) && double.IsNaN(y));
    }

    /// <summary>
    /// TrainingMetricEntry ordering after step: epoch, loss, lr, gradNorm, stepMs, tokensSec,
    /// vramMb, timestamp.
    /// </summary>
    internal static int compareTrainingMetricEntryRest(TrainingMetricEntry @this, TrainingMetricEntry obj, Unit unitVar)
    {
      return compareTrainingMetricEntryRestWith(LanguagePrimitives.GenericComparer, @this, obj, null);
    }

    internal static int compareTrainingMetricEntryRestWith(IComparer comp, TrainingMetricEntry @this, TrainingMetricEntry other, Unit unitVar)
    {
      int c = (@this.epoch > other.epoch ? 1 : 0) - (@this.epoch < other.epoch ? 1 : 0);
      if (c != 0) return c;
      c = compareFloat(comp, @this.loss, other.loss);
      if (c != 0) return c;
      c = compareFloat(comp, @this.lr, other.lr);
      if (c != 0) return c;
      c = compareFloat(comp, @this.gradNorm, other.gradNorm);
      if (c != 0) return c;
      c = compareFloat(comp, @this.stepMs, other.stepMs);
      if (c != 0) return c;
      c = compareFloat(comp, @this.tokensSec, other.tokensSec);
      if (c != 0) return c;
      c = compareFloat(comp, @this.vramMb, other.vramMb);
      if (c != 0) return c;
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.timestamp, other.timestamp);
    }

    /// <summary>
    /// Field-by-field equality of two entries (floats compared as values, so NaN differs from NaN).
    /// </summary>
    internal static bool equalsTrainingMetricEntryWith(TrainingMetricEntry @this, TrainingMetricEntry obj, IEqualityComparer comp, Unit unitVar)
    {
      return @this.step == obj.step
        && @this.epoch == obj.epoch
        && @this.loss == obj.loss
        && @this.lr == obj.lr
        && @this.gradNorm == obj.gradNorm
        && @this.stepMs == obj.stepMs
        && @this.tokensSec == obj.tokensSec
        && @this.vramMb == obj.vramMb
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.timestamp, obj.timestamp);
    }

    /// <summary>
    /// Equality of the fields after lr, with NaN equal to NaN.
    /// </summary>
    internal static bool equalsTrainingMetricEntryRest(TrainingMetricEntry @this, TrainingMetricEntry obj, Unit unitVar)
    {
      return equalsFloatER(@this.gradNorm, obj.gradNorm)
        && equalsFloatER(@this.stepMs, obj.stepMs)
        && equalsFloatER(@this.tokensSec, obj.tokensSec)
        && equalsFloatER(@this.vramMb, obj.vramMb)
        && @this.timestamp.Equals(obj.timestamp);
    }

    /// <summary>
    /// ModelInfoDisplay ordering after name: layers, dModel, dFf, vocabSize.
    /// </summary>
    internal static int compareModelInfoDisplayRest(ModelInfoDisplay @this, ModelInfoDisplay obj, Unit unitVar)
    {
      return compareModelInfoDisplayRestWith(@this, obj, null);
    }

    internal static int compareModelInfoDisplayRestWith(ModelInfoDisplay @this, ModelInfoDisplay other, Unit unitVar)
    {
      int c = @this.layers.CompareTo(other.layers);
      if (c != 0) return c;
      c = @this.dModel.CompareTo(other.dModel);
      if (c != 0) return c;
      c = @this.dFf.CompareTo(other.dFf);
      if (c != 0) return c;
      return @this.vocabSize.CompareTo(other.vocabSize);
    }

    /// <summary>
    /// TrainingStepDisplay ordering: step, epoch, loss, lr, stepMs, tokensSec.
    /// </summary>
    internal static int compareTrainingStepDisplay(TrainingStepDisplay @this, TrainingStepDisplay obj, Unit unitVar)
    {
      return compareTrainingStepDisplayWith(LanguagePrimitives.GenericComparer, @this, obj, null);
    }

    internal static int compareTrainingStepDisplayWith(IComparer comp, TrainingStepDisplay @this, TrainingStepDisplay other, Unit unitVar)
    {
      int c = (@this.step > other.step ? 1 : 0) - (@this.step < other.step ? 1 : 0);
      if (c != 0) return c;
      c = (@this.epoch > other.epoch ? 1 : 0) - (@this.epoch < other.epoch ? 1 : 0);
      if (c != 0) return c;
      c = compareFloat(comp, @this.loss, other.loss);
      if (c != 0) return c;
      c = compareFloat(comp, @this.lr, other.lr);
      if (c != 0) return c;
      c = compareFloat(comp, @this.stepMs, other.stepMs);
      if (c != 0) return c;
      return compareFloat(comp, @this.tokensSec, other.tokensSec);
    }

    /// <summary>
    /// Equality of the fields after epoch, with NaN equal to NaN.
    /// </summary>
    internal static bool equalsTrainingStepDisplayRest(TrainingStepDisplay @this, TrainingStepDisplay obj, Unit unitVar)
    {
      return equalsFloatER(@this.loss, obj.loss)
        && equalsFloatER(@this.lr, obj.lr)
        && equalsFloatER(@this.stepMs, obj.stepMs)
        && equalsFloatER(@this.tokensSec, obj.tokensSec);
    }
  }
}
