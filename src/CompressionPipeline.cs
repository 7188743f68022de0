using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.FSharp.Core;

namespace Cyvivex;

/// <summary>
/// Compression pipeline (prune → optional recovery fine-tuning → optional NF4 quantization)
/// and the compression co-design profile shared with evaluation and routing.
/// </summary>
public static partial class CompressionPipeline
{
    /// <summary>Options the start-up holder Cyvivex.StartupCode.CompressionPipeline configures with the F# converters.</summary>
    internal static readonly JsonSerializerOptions fsharpJsonOptions = new JsonSerializerOptions();

    /// <summary>Options the start-up holder Cyvivex.StartupCode.CompressionPipeline makes indented.</summary>
    internal static readonly JsonSerializerOptions indentedJsonOptions = new JsonSerializerOptions();

    /// <summary>Recovery fine-tuning after pruning.</summary>
    [Serializable]
    public sealed record RecoveryFineTuneConfig(
        float LearningRate,
        int Epochs,
        int BatchSize,
        int MaxSeqLen,
        string DataPath,
        string TokenizerPath,
        bool UseLora,
        int LoraRank);

    /// <summary>One pipeline run: what to prune, optional recovery and quantization, where to
    /// write, and whether to benchmark the result.</summary>
    [Serializable]
    public sealed record CompressionPipelineConfig(
        Pruning.PruningConfig Pruning,
        FSharpOption<RecoveryFineTuneConfig> Recovery,
        FSharpOption<Types.Nf4QuantizationConfig> Quantization,
        string OutputDir,
        bool Benchmark);

    /// <summary>Sizes and timing of a finished run.</summary>
    [Serializable]
    public sealed record CompressionReport(
        long OriginalParams,
        long PrunedParams,
        float CompressionRatio,
        bool IsQuantized,
        double WallClockSeconds);

    /// <summary>Outcome of a run: its report and the directory the compressed model went to.</summary>
    [Serializable]
    public sealed record CompressionResult(CompressionReport CompressionReport, string OutputDir);

    /// <summary>
    /// Observed outcome scores of a (compressed) model, each in [0, 1] when present. Read as
    /// residual signals, they are the retention hints routing uses: persona retention from
    /// coherence, fact retention from the benchmark, contradiction safety from safety, and
    /// maintenance density from the router hit rate.
    /// </summary>
    [Serializable]
    public sealed record CompressionOutcomeSignals(
        FSharpValueOption<float> BenchmarkScore,
        FSharpValueOption<float> QualityScore,
        FSharpValueOption<float> CoherenceScore,
        FSharpValueOption<float> SafetyScore,
        FSharpValueOption<float> RouterHitRate)
    {
        [JsonIgnore]
        public FSharpValueOption<float> PersonaRetentionHint => CoherenceScore;

        [JsonIgnore]
        public FSharpValueOption<float> FactRetentionHint => BenchmarkScore;

        [JsonIgnore]
        public FSharpValueOption<float> ContradictionSafetyHint => SafetyScore;

        [JsonIgnore]
        public FSharpValueOption<float> MaintenanceDensityHint => RouterHitRate;
    }

    /// <summary>Compression co-design profile: the outcome signals and the compression
    /// pressure (degradation risk) in [0, 1].</summary>
    [Serializable]
    public sealed record CompressionCoDesignConfig(
        CompressionOutcomeSignals OutcomeSignals,
        float CompressionPressure)
    {
        [JsonIgnore]
        public CompressionOutcomeSignals ResidualSignal => OutcomeSignals;
    }
}
