using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

namespace Cyvivex
{
    /// <summary>
    /// Checks of a model and training configuration against each other and against the data,
    /// plus the parameter and step counts the checks (and the ConfigWizard) rely on.
    /// </summary>
    public static partial class Validation
    {
        public enum ValidationSeverity
        {
            Error = 0,
            Warning = 1,
            Info = 2
        }

        /// <summary>One finding: a code, its severity, the setting concerned, what is wrong and how to fix it.</summary>
        [Serializable]
        public sealed record ValidationResult(string Code, ValidationSeverity Severity, string Param, string Message, string Suggestion)
            : IComparable<ValidationResult>, IComparable, IStructuralComparable
        {
            public int CompareTo(ValidationResult obj)
            {
                if (obj is null) return 1;
                int c = string.CompareOrdinal(Code, obj.Code);
                if (c != 0) return c;
                c = Severity.CompareTo(obj.Severity);
                if (c != 0) return c;
                c = string.CompareOrdinal(Param, obj.Param);
                if (c != 0) return c;
                c = string.CompareOrdinal(Message, obj.Message);
                if (c != 0) return c;
                return string.CompareOrdinal(Suggestion, obj.Suggestion);
            }

            public int CompareTo(object obj) => CompareTo((ValidationResult)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((ValidationResult)obj);
        }

        /// <summary>
        /// Parameters of the transformer: token embedding, per-layer attention (query and output
        /// projections at EmbDim², key and value projections at EmbDim × KV width), feed-forward
        /// (three matrices for SwiGLU, two otherwise), two norms per layer, a final norm, and an
        /// output head unless it is tied to the embedding.
        /// </summary>
        public static long estimateModelParams(Types.ModelConfig config)
        {
            long emb = config.EmbDim;
            long headDim = config.NumHeads > 0 ? emb / config.NumHeads : emb;
            long kvWidth = headDim * Math.Max(1, config.NumKvHeads);
            long attention = 2L * emb * emb + 2L * emb * kvWidth;
            long ffn = (config.ActivationType.IsSwiGLU ? 3L : 2L) * emb * config.FfnHiddenDim;
            long norms = 2L * emb;
            long perLayer = attention + ffn + norms;
            long embedding = (long)config.VocabSize * emb;
            long head = config.WeightTying ? 0L : (long)config.VocabSize * emb;
            return embedding + perLayer * config.NumLayers + emb + head;
        }

        /// <summary>
        /// Optimizer steps over the whole run: samples × epochs / (batch × accumulation), at least 1
        /// when there are samples. An effective batch below 1 counts as 1.
        /// </summary>
        public static int computeTotalSteps(int sampleCount, Types.TrainingConfig config)
        {
            long effectiveBatch = Math.Max(1L, (long)config.BatchSize * config.GradientAccumulationSteps);
            long steps = (long)Math.Max(0, sampleCount) * Math.Max(0, config.Epochs) / effectiveBatch;
            if (steps == 0 && sampleCount > 0 && config.Epochs > 0) steps = 1;
            return (int)Math.Min(int.MaxValue, steps);
        }

        /// <summary>
        /// Checks that the architecture is consistent (heads divide the embedding, KV heads divide
        /// the heads, an even head size for RoPE) and that the sample count fills at least one
        /// effective batch.
        /// </summary>
        public static FSharpList<ValidationResult> validateConfigWithSamples(Types.ModelConfig model, Types.TrainingConfig training, int sampleCount)
        {
            var results = new ListCollector<ValidationResult>();
            if (model.NumHeads <= 0 || model.EmbDim % model.NumHeads != 0)
            {
                results.Add(new ValidationResult(
                    "E1", ValidationSeverity.Error, "NumHeads",
                    $"EmbDim {model.EmbDim} is not divisible by NumHeads {model.NumHeads}.",
                    "Choose a head count that divides the embedding dimension."));
            }
            else if ((model.EmbDim / model.NumHeads) % 2 != 0)
            {
                results.Add(new ValidationResult(
                    "E2", ValidationSeverity.Error, "NumHeads",
                    $"HeadDim {model.EmbDim / model.NumHeads} is odd; rotary position embeddings need an even head dimension.",
                    "Choose EmbDim and NumHeads so that EmbDim / NumHeads is even."));
            }

            if (model.NumKvHeads <= 0 || model.NumHeads % Math.Max(1, model.NumKvHeads) != 0)
            {
                results.Add(new ValidationResult(
                    "E3", ValidationSeverity.Error, "NumKvHeads",
                    $"NumHeads {model.NumHeads} is not divisible by NumKvHeads {model.NumKvHeads}.",
                    "Choose a KV head count that divides the number of query heads."));
            }

            if (model.VocabSize <= 0 || model.ContextLength <= 0 || model.NumLayers <= 0)
            {
                results.Add(new ValidationResult(
                    "E4", ValidationSeverity.Error, "ModelConfig",
                    $"VocabSize ({model.VocabSize}), ContextLength ({model.ContextLength}) and NumLayers ({model.NumLayers}) must all be positive.",
                    "Set every size in the model configuration to a positive value."));
            }

            if (training.BatchSize <= 0 || training.GradientAccumulationSteps <= 0)
            {
                results.Add(new ValidationResult(
                    "E5", ValidationSeverity.Error, "BatchSize",
                    $"BatchSize ({training.BatchSize}) and GradientAccumulationSteps ({training.GradientAccumulationSteps}) must be positive.",
                    "Use a batch size and accumulation of at least 1."));
            }
            else
            {
                long effectiveBatch = (long)training.BatchSize * training.GradientAccumulationSteps;
                if (sampleCount < effectiveBatch)
                {
                    results.Add(new ValidationResult(
                        "W3", ValidationSeverity.Warning, "BatchSize",
                        $"Only {sampleCount} samples for an effective batch of {effectiveBatch}; not one full optimizer step per epoch.",
                        "Reduce BatchSize or GradientAccumulationSteps, or add more training samples."));
                }
            }

            return results.Close();
        }
    }
}
