using System;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// LoRA fine-tuning (SFT, DPO, RL): the progress record each training step reports.
    /// </summary>
    public static partial class FineTuning
    {
        /// <summary>
        /// One finished optimizer step: its number out of the total, the loss and learning rate,
        /// the tokens processed so far and the time since training started. The lower-case names
        /// read the same fields.
        /// </summary>
        public sealed record FineTuningStepInfo(int Step, int TotalSteps, float Loss, float Lr, long Tokens, TimeSpan Elapsed)
        {
            internal int step => Step;
            internal int totalSteps => TotalSteps;
            internal float loss => Loss;
            internal float learningRate => Lr;
            internal long tokensProcessed => Tokens;
            internal TimeSpan elapsed => Elapsed;
        }
    }

    /// <summary>
    /// What inference needs to verify answers with a learned verifier.
    /// </summary>
    public static class VerifierRuntime
    {
        /// <summary>
        /// The verifier that scores a candidate answer and the policy that combines its score with
        /// the generation's own confidence.
        /// </summary>
        public sealed record LearnedVerifierResources(Types.IVerifier Verifier, Verifier.VerificationPolicy Policy);
    }
}
