using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;
using static Cyvivex.Types;
using static Cyvivex.Validation;

namespace Cyvivex
{
    public static partial class ConfigWizard
    {
        private const long BytesPerGiB = 1024L * 1024L * 1024L;

        /// <summary>
        /// A GPU (or CPU-only) machine the wizard sizes for. VramMB holds the card's memory in
        /// bytes, as the presets in Startup/ConfigWizard.cs store it; SupportsBf16 picks bf16 over
        /// fp16 mixed precision.
        /// </summary>
        [Serializable]
        public sealed record HardwareProfile(
            FSharpValueOption<long> VramMB,
            bool SupportsBf16,
            bool IsCuda,
            FSharpValueOption<long> SystemRam,
            int GpuCount,
            string GpuName);

        // The GPU presets live in the start-up holder; these read them.
        public static HardwareProfile rtx4090Profile => global::Cyvivex.Startup.ConfigWizard.Rtx4090;
        public static HardwareProfile rtx4080Profile => global::Cyvivex.Startup.ConfigWizard.Rtx4080;
        public static HardwareProfile rtx4070Profile => global::Cyvivex.Startup.ConfigWizard.Rtx4070;
        public static HardwareProfile rtx3060Profile => global::Cyvivex.Startup.ConfigWizard.Rtx3060;
        public static HardwareProfile rtx3050Profile => global::Cyvivex.Startup.ConfigWizard.Rtx3050;
        public static HardwareProfile gtx1660Profile => global::Cyvivex.Startup.ConfigWizard.Gtx1660;
        public static HardwareProfile cpuOnlyProfile => global::Cyvivex.Startup.ConfigWizard.CpuOnly;
        public static HardwareProfile unknownCudaProfile => global::Cyvivex.Startup.ConfigWizard.UnknownCudaGpu;

        /// <summary>A single CUDA GPU with the given memory in GB (binary) and bf16 support.</summary>
        public static HardwareProfile customGpu(double vramGB, bool supportsBf16, string name) =>
            new HardwareProfile(
                FSharpValueOption<long>.NewValueSome((long)(vramGB * BytesPerGiB)),
                supportsBf16,
                true,
                FSharpValueOption<long>.ValueNone,
                1,
                name);

        /// <summary>
        /// Asks nvidia-smi for the installed GPUs. The first one decides the profile (a known
        /// preset when its name matches) and the number of lines gives the GPU count; without
        /// nvidia-smi or a usable answer the machine is CPU-only.
        /// </summary>
        public static HardwareProfile detectGpu()
        {
            string[] lines;
            try
            {
                var psi = new ProcessStartInfo("nvidia-smi", "--query-gpu=name,memory.total,driver_version,compute_cap --format=csv,noheader,nounits")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using var proc = Process.Start(psi);
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit(10_000);
                if (proc.ExitCode != 0) return cpuOnlyProfile;
                lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
            catch (Exception)
            {
                return cpuOnlyProfile;
            }

            if (lines.Length == 0) return cpuOnlyProfile;
            var first = ParseNvidiaSmiParts(lines[0].Split(',').Select(p => p.Trim()).ToArray());
            if (first is null) return cpuOnlyProfile;
            return AutoDetectHardware(null, first) with { GpuCount = lines.Length };
        }

        private static FSharpValueOption<long> ToValueOption(long? value) =>
            value.HasValue ? FSharpValueOption<long>.NewValueSome(value.Value) : FSharpValueOption<long>.ValueNone;

        // ── Sizing ──────────────────────────────────────────────────────────

        /// <summary>
        /// Target parameters from the corpus: about 40 tokens per parameter for Speed, 20
        /// (Chinchilla-optimal) for Balanced and 10 for Quality, kept between 5M and 7B.
        /// </summary>
        internal static long targetParamCount(long tokenCount, TrainingGoal goal)
        {
            double tokensPerParam = goal.IsSpeed ? 40.0 : goal.IsQuality ? 10.0 : 20.0;
            long target = (long)(tokenCount / tokensPerParam);
            return Math.Max(5_000_000L, Math.Min(7_000_000_000L, target));
        }

        /// <summary>BPE merge budget from the corpus size in characters: larger corpora get larger vocabularies.</summary>
        internal static int recommendTokenizerVocabSize(long corpusChars)
        {
            if (corpusChars < 10_000_000L) return 8_000;
            if (corpusChars < 100_000_000L) return 16_000;
            if (corpusChars < 1_000_000_000L) return 32_000;
            return 50_000;
        }

        /// <summary>
        /// Embedding rows for a tokenizer with the given merges: the 256 byte tokens, the merges and
        /// 16 special tokens, rounded up to a multiple of 64.
        /// </summary>
        internal static int modelVocabSizeFromTokenizer(int merges)
        {
            int rows = 256 + merges + 16;
            return (rows + 63) / 64 * 64;
        }

        internal static int chooseEmbDim(long targetParams, int vocabSize)
        {
            if (targetParams < 20_000_000L) return 256;
            if (targetParams < 50_000_000L) return 384;
            if (targetParams < 100_000_000L) return 512;
            if (targetParams < 200_000_000L) return 768;
            if (targetParams < 500_000_000L) return 1024;
            if (targetParams < 1_000_000_000L) return 1536;
            if (targetParams < 3_000_000_000L) return 2048;
            if (targetParams < 7_000_000_000L) return 3072;
            return 4096;
        }

        /// <summary>Heads of 64 dimensions, or 128 from EmbDim 2048 up.</summary>
        internal static int chooseNumHeads(int embDim)
        {
            int headDim = embDim >= 2048 ? 128 : 64;
            return Math.Max(1, embDim / headDim);
        }

        /// <summary>
        /// Layers of about 12 × EmbDim² parameters each fill what the target leaves after the
        /// embedding (counted twice when the output head is not tied); 4 to 64 layers.
        /// </summary>
        internal static int chooseNumLayers(long targetParams, int embDim, int vocabSize, bool weightTying)
        {
            long embedding = (long)vocabSize * embDim * (weightTying ? 1L : 2L);
            long perLayer = 12L * embDim * embDim;
            long layers = (targetParams - embedding) / Math.Max(1L, perLayer);
            return (int)Math.Max(4L, Math.Min(64L, layers));
        }

        /// <summary>4 × EmbDim for GELU; 8/3 × EmbDim rounded up to a multiple of 64 for SwiGLU.</summary>
        internal static int chooseFfnDim(int embDim, ActivationType activation)
        {
            if (activation.IsSwiGLU)
                return (embDim * 8 / 3 + 63) / 64 * 64;
            return 4 * embDim;
        }

        /// <summary>
        /// The smallest power of two covering the average document (256 to 8192). With a known GPU
        /// it is halved while one sample's activations and logits would take more than a quarter of
        /// VRAM; without one it stays at or below 1024.
        /// </summary>
        internal static int chooseContextLength(int documentAvgLength, FSharpValueOption<long> vram, int embDim, int numHeads, int numLayers, int vocabSize)
        {
            int ctx = 256;
            while (ctx < documentAvgLength && ctx < 8192) ctx *= 2;
            if (!vram.IsSome) return Math.Min(ctx, 1024);

            long budget = vram.Value / 4;
            while (ctx > 256)
            {
                long perLayer = 34L * ctx * embDim * 2L + 2L * numHeads * (long)ctx * ctx * 2L;
                long perSample = perLayer * numLayers + (long)ctx * vocabSize * 4L;
                if (perSample <= budget) break;
                ctx /= 2;
            }
            return ctx;
        }

        /// <summary>
        /// Grouped-query attention (a quarter as many KV heads, kept a divisor of the heads) for 1B+
        /// models, or from 300M up on cards under 12 GB; full multi-head attention otherwise.
        /// </summary>
        internal static int chooseNumKvHeads(long targetParams, int numHeads, HardwareProfile hw)
        {
            bool constrained = hw.VramMB.IsSome && hw.VramMB.Value < 12L * BytesPerGiB;
            if (targetParams < 1_000_000_000L && !(constrained && targetParams >= 300_000_000L))
                return numHeads;
            int kv = Math.Max(1, numHeads / 4);
            while (kv > 1 && numHeads % kv != 0) kv--;
            return kv;
        }

        /// <summary>
        /// INT8 KV-cache quantization when the bf16 weights alone take more than half of the known
        /// VRAM; none otherwise.
        /// </summary>
        internal static FSharpOption<QuantizationConfig> chooseQuantizationConfig(long targetParams, HardwareProfile hw)
        {
            if (!hw.VramMB.IsSome || targetParams * 2L <= hw.VramMB.Value / 2)
                return null;
            return FSharpOption<QuantizationConfig>.Some(
                new QuantizationConfig(true, QuantBitWidth.INT8, QuantStrategy.PerChannel, QuantStrategy.PerToken));
        }

        /// <summary>
        /// Training needs about 16 bytes per parameter (bf16 weights and gradients, fp32 master
        /// weights and two AdamW moments). Within 70% of VRAM nothing is offloaded; when only the
        /// optimizer state does not fit it goes to the CPU; when the weights themselves do not fit,
        /// the layers that fit stay on the GPU, and with none the whole model is offloaded. NVMe
        /// paging is added when the offloaded state exceeds the known system RAM.
        /// </summary>
        internal static FSharpOption<OffloadConfig> chooseOffloadConfig(long actualParams, int numLayers, HardwareProfile hw, FSharpOption<long> corpusSizeBytes)
        {
            if (!hw.IsCuda || !hw.VramMB.IsSome)
                return null;

            double usable = hw.VramMB.Value * 0.7;
            long full = actualParams * 16L;
            if (full <= usable)
                return null;

            OffloadStrategy strategy;
            long offloaded;
            if (actualParams * 4L <= usable)
            {
                strategy = OffloadStrategy.OptimizerOffload;
                offloaded = actualParams * 12L;
            }
            else
            {
                long perLayer = full / Math.Max(1, numLayers);
                int gpuLayers = (int)Math.Min(numLayers, (long)(usable / Math.Max(1L, perLayer)));
                strategy = gpuLayers > 0 ? OffloadStrategy.NewLayerOffload(gpuLayers) : OffloadStrategy.FullOffload;
                offloaded = full - (long)gpuLayers * perLayer;
            }

            bool ramKnown = hw.SystemRam.IsSome;
            bool pin = ramKnown && hw.SystemRam.Value > 2L * offloaded;
            FSharpOption<string> nvme = ramKnown && offloaded > hw.SystemRam.Value
                ? FSharpOption<string>.Some("nvme-swap")
                : null;
            return FSharpOption<OffloadConfig>.Some(new OffloadConfig(strategy, true, pin, nvme));
        }

        /// <summary>Off on CPU, bf16 on GPUs that support it, fp16 on other CUDA GPUs.</summary>
        internal static MixedPrecisionMode choosePrecision(HardwareProfile hw)
        {
            if (!hw.IsCuda) return MixedPrecisionMode.Off;
            return hw.SupportsBf16 ? MixedPrecisionMode.BFloat16 : MixedPrecisionMode.Float16;
        }

        /// <summary>
        /// One epoch at 20+ tokens per parameter, more as the ratio falls (up to 4); Speed caps at
        /// 2 epochs, Quality adds one (up to 5).
        /// </summary>
        internal static int chooseEpochs(long tokenCount, long targetParams, TrainingGoal goal)
        {
            double ratio = (double)tokenCount / Math.Max(1L, targetParams);
            int epochs = ratio >= 20.0 ? 1 : ratio >= 10.0 ? 2 : ratio >= 5.0 ? 3 : 4;
            if (goal.IsSpeed) return Math.Min(epochs, 2);
            if (goal.IsQuality) return Math.Min(epochs + 1, 5);
            return epochs;
        }

        /// <summary>Peak learning rate, lower for larger models.</summary>
        internal static float chooseLearningRate(long actualParams)
        {
            if (actualParams < 20_000_000L) return 2e-3f;
            if (actualParams < 100_000_000L) return 1e-3f;
            if (actualParams < 300_000_000L) return 6e-4f;
            if (actualParams < 1_000_000_000L) return 3e-4f;
            if (actualParams < 7_000_000_000L) return 1.5e-4f;
            return 1e-4f;
        }

        /// <summary>Bytes of activations and logits for one sample, as the VRAM estimate counts them.</summary>
        private static long perSampleBytes(ModelConfig model, bool checkpointing, bool fullPrecision)
        {
            long bytes = fullPrecision ? 4L : 2L;
            long ctx = model.ContextLength;
            long perLayer = 34L * ctx * model.EmbDim * bytes + 2L * model.NumHeads * ctx * ctx * bytes;
            long storedLayers = checkpointing ? (long)Math.Ceiling(Math.Sqrt(model.NumLayers)) : model.NumLayers;
            return perLayer * storedLayers + ctx * model.VocabSize * 4L;
        }

        /// <summary>
        /// The largest power-of-two batch (1 to 64) whose activations fit in 90% of VRAM after the
        /// 16 bytes per parameter of training state; 4 when VRAM is unknown.
        /// </summary>
        internal static int fitBatchSize(ModelConfig model, TrainingConfig training, HardwareProfile hw)
        {
            if (!hw.VramMB.IsSome) return 4;
            long available = (long)(hw.VramMB.Value * 0.9) - Validation.estimateModelParams(model) * 16L;
            long perSample = Math.Max(1L, perSampleBytes(model, training.GradientCheckpointing, training.MixedPrecision.IsOff));
            long fits = available / perSample;
            int batch = 1;
            while (batch * 2 <= fits && batch < 64) batch *= 2;
            return batch;
        }

        /// <summary>
        /// Accumulation toward about 0.5M tokens per optimizer step, limited so an epoch still has
        /// at least 10 steps; 1 to 64.
        /// </summary>
        internal static int chooseGradAccum(int batchSize, int contextLength, int sampleCount)
        {
            int b = Math.Max(1, batchSize);
            int targetSamples = Math.Max(1, 524_288 / Math.Max(1, contextLength));
            int accum = Math.Max(1, targetSamples / b);
            if (sampleCount > 0) accum = Math.Min(accum, Math.Max(1, sampleCount / (10 * b)));
            return Math.Max(1, Math.Min(64, accum));
        }

        /// <summary>
        /// 6 × params × tokens FLOPs per step (a third more with checkpointing), at an effective 40
        /// TFLOP/s on bf16 GPUs, 10 on other CUDA GPUs and 0.2 on CPU, scaled by the GPU count.
        /// </summary>
        internal static double estimateSecondsPerStep(long actualParams, int batchSize, int contextLength, bool checkpointing, HardwareProfile hw)
        {
            double flops = 6.0 * actualParams * batchSize * contextLength * (checkpointing ? 4.0 / 3.0 : 1.0);
            double throughput = !hw.IsCuda ? 0.2e12 : hw.SupportsBf16 ? 40e12 : 10e12;
            return flops / (throughput * Math.Max(1, hw.GpuCount));
        }

        /// <summary>
        /// The planned epochs, cut to what the time budget allows (at least 1). Without a budget,
        /// steps or a time per step, the planned epochs are returned unchanged.
        /// </summary>
        internal static int applyMaxTrainingHours(FSharpValueOption<double> maxTrainingHours, int epochs, int stepsPerEpoch, double secondsPerStep)
        {
            if (!maxTrainingHours.IsSome || stepsPerEpoch <= 0 || secondsPerStep <= 0.0)
                return epochs;
            double epochSecs = stepsPerEpoch * secondsPerStep;
            int affordable = (int)Math.Floor(maxTrainingHours.Value * 3600.0 / epochSecs);
            return Math.Max(1, Math.Min(epochs, affordable));
        }

        /// <summary>
        /// (log, eval, checkpoint) intervals in steps: about 100 log points, 20 evaluations and 10
        /// checkpoints over the run.
        /// </summary>
        internal static Tuple<int, int, int> chooseIntervals(int totalSteps)
        {
            int log = Math.Max(1, Math.Min(100, totalSteps / 100));
            int eval = Math.Max(10, Math.Min(1000, totalSteps / 20));
            int checkpoint = Math.Max(50, Math.Min(5000, totalSteps / 10));
            return Tuple.Create(log, eval, checkpoint);
        }

        // ── Report helpers ──────────────────────────────────────────────────

        /// <summary>Errors, and results that carry no suggestion, are reported as validation findings.</summary>
        internal static bool IsValidationFinding(ValidationResult r) =>
            r.Severity == ValidationSeverity.Error || string.IsNullOrWhiteSpace(r.Suggestion);

        /// <summary>Any result with a suggestion is listed among the recommendations.</summary>
        internal static bool HasRecommendation(ValidationResult r) => !string.IsNullOrWhiteSpace(r.Suggestion);

        internal static void appendWarnings(WizardResult result, StringBuilder sb, Unit unitVar) =>
            AppendValidationSections(result, sb);

        internal static string formatTimeSpan(TimeSpan t) => FormatDuration(t);
    }

    /// <summary>Scaling rules the ConfigWizard applies to RoPE and activation memory.</summary>
    public static class Scaling
    {
        /// <summary>
        /// NTK-aware RoPE base for a context longer than the one the base was set for:
        /// base × (ctx / original)^(d / (d − 2)); the base itself at or below the original.
        /// </summary>
        public static double autoRopeBase(int contextLength, int headDim, double baseTheta, int originalContext)
        {
            if (contextLength <= originalContext || headDim <= 2)
                return baseTheta;
            double scale = (double)contextLength / originalContext;
            return baseTheta * Math.Pow(scale, headDim / (headDim - 2.0));
        }

        /// <summary>
        /// True when the batch's activations would take more than 60% of the VRAM (bytes) left
        /// after 16 bytes per parameter of training state, or when that state alone fills VRAM.
        /// </summary>
        public static bool shouldEnableGradientCheckpointing(ModelConfig model, TrainingConfig training, int batchSize, long vram)
        {
            long remaining = vram - Validation.estimateModelParams(model) * 16L;
            if (remaining <= 0) return true;
            bool fullPrecision = training.MixedPrecision.IsOff;
            long bytes = fullPrecision ? 4L : 2L;
            long ctx = model.ContextLength;
            long perLayer = 34L * ctx * model.EmbDim * bytes + 2L * model.NumHeads * ctx * ctx * bytes;
            long activations = perLayer * model.NumLayers * Math.Max(1, batchSize);
            return activations > 0.6 * remaining;
        }
    }
}
