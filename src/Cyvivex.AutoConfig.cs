// AUTO-CONFIG — Hardware-aware resolution of config enums
// When a config field is set to "auto" (Auto variant), resolve to concrete value
// based on detected hardware and model characteristics.
using System;

namespace Cyvivex
{
    public static class AutoConfig
    {
        internal static Lazy<AttentionConfig.HardwareCapability> hw { get; } =
            new Lazy<AttentionConfig.HardwareCapability>(() => AttentionConfig.detectHardware());

        /// Closure behind the start-up holder's lazy detection (StartupCode/AutoConfig.cs): unit -> detectHardware ().
        [Serializable]
        internal sealed class DetectHardware : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, AttentionConfig.HardwareCapability>
        {
            internal static readonly DetectHardware Instance = new DetectHardware();

            public override AttentionConfig.HardwareCapability Invoke(Microsoft.FSharp.Core.Unit unitVar) => AttentionConfig.detectHardware();
        }

        /// Resolve Auto norm type based on model size (RMSNorm for >=1B, LayerNorm for smaller)
        public static Types.NormType resolveNormType(Types.ModelConfig model, Types.NormType norm)
        {
            // Non-Auto values are returned unchanged, so an explicit choice always wins over the
            // size rule.
            if (norm.IsAuto)
            {
                // Rough parameter estimate: 12*L*H*H for the layers plus two vocab-by-hidden
                // tables. Example: 24 layers, H=2048, vocab 32000 gives about 1.21e9 + 1.31e8 =
                // 1.34e9, so RMSNorm.
                long paramCount = 12L * model.NumLayers * model.EmbDim * model.EmbDim + (long)model.VocabSize * model.EmbDim * 2L;
                return paramCount >= 1_000_000_000L ? Types.NormType.RMSNorm : Types.NormType.LayerNorm;
            }
            return norm;
        }

        /// Resolve Auto activation type based on model architecture
        public static Types.ActivationType resolveActivationType(Types.ModelConfig model, Types.ActivationType act)
        {
            if (act.IsAuto)
            {
                // Default to SwiGLU for >=1B models, GELU for smaller
                long paramCount = 12L * model.NumLayers * model.EmbDim * model.EmbDim + (long)model.VocabSize * model.EmbDim * 2L;
                // Same size estimate and 1e9 threshold as resolveNormType, so RMSNorm and SwiGLU
                // switch on together for one model.
                return paramCount >= 1_000_000_000L ? Types.ActivationType.SwiGLU : Types.ActivationType.GELU;
            }
            return act;
        }

        /// Resolve Auto attention pattern based on context length
        public static Types.AttentionPattern resolveAttentionPattern(Types.ModelConfig model, Types.AttentionPattern pat)
        {
            if (pat.IsAuto)
            {
                // Contexts up to 4096 use full causal attention; longer ones get a 2048 window
                // plus 256, keeping attention cost bounded as context grows.
                if (model.ContextLength <= 4096) return Types.AttentionPattern.FullCausal;
                return Types.AttentionPattern.NewSlidingWindowWithGlobal(2048, 256);
            }
            return pat;
        }

        /// Resolve Auto mixed precision based on hardware
        public static Types.MixedPrecisionMode resolveMixedPrecision(Types.MixedPrecisionMode precision)
        {
            if (precision.IsAuto)
            {
                // Hardware is detected once, on first use, and reused by every later resolution.
                var cap = hw.Value;
                if (!cap.HasCuda) return Types.MixedPrecisionMode.Off;
                // BF16 is preferred over FP16 when the device supports it; without CUDA mixed
                // precision is off.
                if (cap.SupportsBFloat16) return Types.MixedPrecisionMode.BFloat16;
                return Types.MixedPrecisionMode.Float16;
            }
            return precision;
        }

        /// Resolve Auto offload strategy based on model size
        public static Types.OffloadStrategy resolveOffloadStrategy(Types.ModelConfig model, Types.OffloadStrategy strategy)
        {
            if (strategy.IsAutoOffload)
            {
                // Despite the name this is the parameter-count estimate, not bytes; the thresholds
                // below are in parameters.
                long paramBytes = 12L * model.NumLayers * model.EmbDim * model.EmbDim + (long)model.VocabSize * model.EmbDim * 2L;
                if (paramBytes < 1_000_000_000L) return Types.OffloadStrategy.AllGpu;
                if (paramBytes < 7_000_000_000L) return Types.OffloadStrategy.OptimizerOffload;
                // Half the layers are offloaded, rounded down by integer division; a model with 1
                // layer gets 0.
                if (paramBytes < 30_000_000_000L) return Types.OffloadStrategy.NewLayerOffload(model.NumLayers / 2);
                return Types.OffloadStrategy.FullOffload;
            }
            return strategy;
        }

        /// Resolve Auto comm backend
        public static Types.CommBackend resolveCommBackend(Types.CommBackend backend)
        {
            if (backend.IsAutoComm)
            {
                var cap = hw.Value;
                // NCCL needs CUDA; without it Gloo is the fallback.
                return cap.HasCuda ? Types.CommBackend.NCCL : Types.CommBackend.Gloo;
            }
            return backend;
        }

        /// Resolve Auto parallelism strategy
        public static Types.ParallelismStrategy resolveParallelism(int gpuCount, Types.ParallelismStrategy strategy)
        {
            if (strategy.IsAutoParallel)
            {
                // Zero or negative counts are treated like a single GPU.
                if (gpuCount <= 1) return Types.ParallelismStrategy.DataParallel;
                if (gpuCount <= 4) return Types.ParallelismStrategy.NewTensorParallel(gpuCount);
                if (gpuCount <= 8) return Types.ParallelismStrategy.NewPipelineParallel(gpuCount);
                // Above 8 GPUs tensor parallel is capped at 4. Example: 12 GPUs gives Hybrid(4,
                // 3); 10 GPUs gives Hybrid(4, 2), leaving 2 GPUs unused by the integer division.
                int tpSize = Math.Min(gpuCount, 4);
                return Types.ParallelismStrategy.NewHybrid(tpSize, gpuCount / tpSize);
            }
            return strategy;
        }

        /// Resolve Auto eviction strategy
        public static Types.EvictionStrategy resolveEvictionStrategy(bool thinkingEnabled, Types.EvictionStrategy strategy)
        {
            if (strategy.IsAuto)
            {
                // Thinking mode picks H2O, otherwise StreamingLLM.
                return thinkingEnabled ? Types.EvictionStrategy.H2O : Types.EvictionStrategy.StreamingLLM;
            }
            return strategy;
        }

        /// Resolve Auto draft source
        public static Types.DraftSource resolveDraftSource(Types.ModelConfig model, Types.GenerationConfig genConfig, Types.DraftSource draft)
        {
            if (draft.IsDraftAuto)
            {
                bool hasMtp = model.MtpConfig.IsSome;
                bool useTreeDraft = genConfig.TreeConfig.IsSome;
                // Order matters: having both an MTP head and tree drafting gives Combined before
                // either single source; with neither, early exit is used.
                if (hasMtp && useTreeDraft) return Types.DraftSource.Combined;
                if (hasMtp) return Types.DraftSource.MtpHead;
                if (useTreeDraft) return Types.DraftSource.TreeDraft;
                return Types.DraftSource.EarlyExit;
            }
            return draft;
        }
    }
}
