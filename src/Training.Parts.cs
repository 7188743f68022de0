using System;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Training
    {
        /// Learning rate at a step: linear warmup from 0 over the first WarmupRatio of the steps,
        /// then cosine decay from LearningRate down to MinLearningRate at totalSteps.
        public static float computeLearningRate(int step, int totalSteps, Types.TrainingConfig config)
        {
            int warmupSteps = (int)(totalSteps * config.WarmupRatio);
            if (warmupSteps > 0 && step < warmupSteps)
                return config.LearningRate * (step + 1) / warmupSteps;
            int decaySteps = Math.Max(1, totalSteps - warmupSteps);
            double progress = Math.Min(1.0, Math.Max(0.0, (double)(step - warmupSteps) / decaySteps));
            double cosine = 0.5 * (1.0 + Math.Cos(Math.PI * progress));
            return (float)(config.MinLearningRate + (config.LearningRate - config.MinLearningRate) * cosine);
        }

        /// Next-token cross entropy: logits [batch, seq, vocab] against targets [batch, seq];
        /// positions with target -100 are ignored.
        public static torch.Tensor computeLoss(torch.Tensor logits, torch.Tensor targets, int vocabSize)
        {
            return torch.nn.functional.cross_entropy(
                logits.reshape(-1L, (long)vocabSize), targets.reshape(-1L), null, -100L);
        }

        /// True when the runtime can run a BFloat16 matmul on the device (the default device when none is given).
        internal static bool supportsBFloat16Compute(torch.Device device = null)
        {
            try
            {
                using (var t = torch.ones(new long[] { 2L, 2L }, torch.bfloat16, device))
                using (var product = t.matmul(t))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
