using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;
using StepCallbackFn = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Core.FSharpFunc<Cyvivex.Model.CyvivexModel, Microsoft.FSharp.Core.FSharpFunc<TorchSharp.Modules.OptimizerHelper, Microsoft.FSharp.Core.Unit>>>>;
using WeightMap = Microsoft.FSharp.Collections.FSharpMap<string, float[]>;

namespace Cyvivex
{
    public static partial class Training
    {
        /// <summary>
        /// State of the optimizer wrappers (SWA average, Lookahead slow weights) kept per model
        /// across the epochs of one run.
        /// </summary>
        internal sealed class WrapperState
        {
            internal Optimizer.SwaState Swa = Optimizer.SwaStateModule.empty;
            internal FSharpOption<Optimizer.LookaheadState> Lookahead = null;
        }

        internal static readonly ConditionalWeakTable<Model.CyvivexModel, WrapperState> wrapperStates = new ConditionalWeakTable<Model.CyvivexModel, WrapperState>();

        /// Copy a weight map (as made by Optimizer.Bridge.extractWeights) back into the model's parameters.
        internal static void writeWeights(Model.CyvivexModel model, WeightMap weights)
        {
            using (torch.no_grad())
            {
                foreach (var (name, p) in model.named_parameters(true))
                {
                    var w = weights.TryFind(name);
                    if (w != null)
                        p.copy_(torch.tensor(w.Value).reshape(p.shape).to(p.dtype).to(p.device));
                }
            }
        }

        /// First optimizer step at which SWA averaging starts: SwaStart is a fraction of the run
        /// when at most 1, else an epoch number (epochs of stepsPerEpoch steps).
        internal static int swaStartStep(Types.SwaParams swa, int totalSteps, int stepsPerEpoch) =>
            swa.SwaStart <= 1.0f ? (int)(swa.SwaStart * totalSteps) : (int)swa.SwaStart * Math.Max(1, stepsPerEpoch);

        /// <summary>
        /// Learning rate under SWA once averaging started: the schedule's rate is annealed to
        /// SwaLR over AnnealEpochs epochs (cosine or linear), then held at SwaLR.
        /// </summary>
        internal static float swaLearningRate(Types.SwaParams swa, float scheduleLr, int stepsSinceStart, int stepsPerEpoch)
        {
            int annealSteps = Math.Max(1, swa.AnnealEpochs * Math.Max(1, stepsPerEpoch));
            double t = Math.Min(1.0, (double)stepsSinceStart / annealSteps);
            double factor = swa.AnnealStrategy.Tag == Types.AnnealStrategy.Tags.CosineAnnealing ? (1.0 - Math.Cos(Math.PI * t)) / 2.0 : t;
            return (float)(scheduleLr + (swa.SwaLR - scheduleLr) * factor);
        }

        /// Replace the model's weights with the SWA average, when one was collected.
        public static bool applySwaAverage(Model.CyvivexModel model)
        {
            if (wrapperStates.TryGetValue(model, out var state) && state.Swa.SnapshotCount > 0)
            {
                writeWeights(model, state.Swa.AveragedWeights);
                return true;
            }
            return false;
        }

        /// <summary>
        /// INT8 moment storage: each AdamW moment is rounded through a per-block (BlockSize
        /// values) absmax INT8 code after the step, so the moments carry INT8 precision.
        /// </summary>
        internal static void quantizeMoments(AdamW optimizer, Types.Int8MomentConfig cfg)
        {
            using (torch.no_grad())
            {
                foreach (var st in optimizer.state_dict().State.OfType<AdamW.State>())
                {
                    roundInt8(st.exp_avg, cfg, false);
                    roundInt8(st.exp_avg_sq, cfg, true);
                }
            }
        }

        /// The second moment is coded in the square-root domain and rounded up, so a small
        /// value never becomes 0 (which would blow up the step it divides).
        private static void roundInt8(torch.Tensor t, Types.Int8MomentConfig cfg, bool secondMoment)
        {
            if (t is null) return;
            long n = t.numel();
            long block = Math.Max(1, cfg.BlockSize);
            long padded = (n + block - 1) / block * block;
            var flat = t.flatten();
            var work = padded == n ? flat : torch.nn.functional.pad(flat, new long[] { 0, padded - n });
            var rows = secondMoment ? work.reshape(-1, block).sqrt() : work.reshape(-1, block);
            var scale = rows.abs().amax(new long[] { 1 }, keepdim: true).clamp_min(cfg.Epsilon) / 127.0;
            var codes = rows / scale;
            var q = (secondMoment ? codes.ceil() : codes.round()).clamp(-127, 127) * scale;
            if (secondMoment) q = q * q;
            t.copy_(q.flatten().narrow(0, 0, n).reshape(t.shape));
        }

        /// <summary>
        /// Straight-through estimator: the forward pass sees the weights of 2-D parameters rounded
        /// to INT8 (per row), while the update is applied to the full-precision weights. Returns
        /// the full-precision copies to restore after backward.
        /// </summary>
        internal static List<Tuple<Parameter, torch.Tensor>> applySteQuantization(Model.CyvivexModel model)
        {
            var saved = new List<Tuple<Parameter, torch.Tensor>>();
            using (torch.no_grad())
            {
                foreach (var (name, p) in model.named_parameters(true))
                {
                    if (p.dim() != 2 || name.Contains("norm", StringComparison.OrdinalIgnoreCase)) continue;
                    saved.Add(Tuple.Create(p, p.detach().clone()));
                    var scale = p.abs().amax(new long[] { 1 }, keepdim: true).clamp_min(1e-8) / 127.0;
                    p.copy_((p / scale).round().clamp(-127, 127) * scale);
                }
            }
            return saved;
        }

        internal static void restoreSteWeights(List<Tuple<Parameter, torch.Tensor>> saved)
        {
            using (torch.no_grad())
            {
                foreach (var (p, full) in saved)
                {
                    p.copy_(full);
                    full.Dispose();
                }
            }
        }

        /// <summary>
        /// AdamW step on the CPU (gradient offload): each parameter's gradient is brought to the
        /// CPU, its moments live in cpuState (by parameter name) on the CPU, and the updated
        /// weight is copied back. Decay follows Optimizer.Dispatcher.shouldDecay. With
        /// flushEachParam every temporary of a parameter is freed before the next one.
        /// </summary>
        internal static void cpuAdamStep(Model.CyvivexModel model, Dictionary<string, Tuple<torch.Tensor, torch.Tensor>> cpuState,
            OptimizerOffload.CpuAdamConfig cfg, float lr, int stepNumber, bool flushEachParam)
        {
            double bias1 = 1.0 - Math.Pow(cfg.Beta1, stepNumber);
            double bias2 = 1.0 - Math.Pow(cfg.Beta2, stepNumber);
            using (torch.no_grad())
            {
                foreach (var (name, p) in model.named_parameters(true))
                {
                    if (p.grad is null) continue;
                    var scope = flushEachParam ? torch.NewDisposeScope() : null;
                    try
                    {
                        var g = p.grad.detach().to(torch.CPU).to(torch.float32);
                        if (!cpuState.TryGetValue(name, out var moments))
                        {
                            moments = Tuple.Create(torch.zeros_like(g).DetachFromDisposeScope(), torch.zeros_like(g).DetachFromDisposeScope());
                            cpuState[name] = moments;
                        }
                        var m = moments.Item1;
                        var v = moments.Item2;
                        m.mul_(cfg.Beta1).add_(g, 1.0 - cfg.Beta1);
                        v.mul_(cfg.Beta2).addcmul_(g, g, 1.0 - cfg.Beta2);
                        var w = p.detach().to(torch.CPU).to(torch.float32);
                        if (Optimizer.Dispatcher.shouldDecay(name) && cfg.WeightDecay > 0.0f)
                            w.mul_(1.0 - lr * cfg.WeightDecay);
                        var update = (m / bias1) / ((v / bias2).sqrt() + cfg.Epsilon);
                        w.sub_(update * lr);
                        p.copy_(w.to(p.dtype).to(p.device));
                    }
                    finally
                    {
                        scope?.Dispose();
                    }
                }
            }
        }

        /// Loss of one batch (LM loss, plus the weighted MTP loss when the config has MTP).
        private static torch.Tensor batchLoss(Model.CyvivexModel model, Types.TrainingConfig config, torch.Device device, OffloadState offload,
            bool useLayerOffloading, Types.TrainingBatch batch, FSharpRef<bool> oomFallbackActive, int vocabSize, long tokensProcessed, long totalTokens)
        {
            var forward = computeForwardPass(model, config, device, offload, useLayerOffloading, batch, oomFallbackActive);
            var loss = computeLoss(forward.Item1, batch.Targets, vocabSize);
            if (forward.Item2 != null && config.Mtp.IsSome && batch.Targets.shape[1] >= 2L)
            {
                float lambda = getMtpLambda(config.Mtp.Value, tokensProcessed, totalTokens);
                var mtp = ModelParallelism.computeMultiTokenPredictionLoss(model, batch.Targets, vocabSize, forward.Item2.Value, null);
                loss = loss + lambda * mtp;
            }
            return loss;
        }

        /// <summary>
        /// Train over the given batches. Each optimizer step (after GradientAccumulationSteps
        /// batches) gets the scheduled learning rate of its global step (startStep onwards), the
        /// configured gradient clip and the optimizer wrapper of config.Optimizer (SAM second pass,
        /// SWA averaging, Lookahead sync), INT8 moment rounding and the memory strategy. Stops at
        /// totalSteps. onStep and onCheckpoint get the number of completed steps, the batch loss,
        /// the model and the optimizer after each step.
        /// </summary>
        public static TrainingMetrics trainEpochWithCallbacks(Model.CyvivexModel model, AdamW optimizer, Types.TrainingBatch[] batches, Types.TrainingConfig config, torch.Device device, int vocabSize, int startStep, int totalSteps, StepCallbackFn onStep, OffloadState offload, StepCallbackFn onCheckpoint)
        {
            model.train();
            var stopwatch = Stopwatch.StartNew();
            bool useLayerOffloading = hasLayerOffloading(offload);
            var oomFallbackActive = new FSharpRef<bool>(false);
            int accumulation = Math.Max(1, config.GradientAccumulationSteps);
            var wrapper = wrapperStates.GetValue(model, _ => new WrapperState());
            var optimizerConfig = config.Optimizer;
            bool ste = config.Ste.Estimator;
            var memory = config.MemoryStrategy;
            int stepsPerEpoch = Math.Max(1, (batches.Length + accumulation - 1) / accumulation);
            long batchTokens = batches.Length > 0 ? batches[0].InputIds.numel() : 0L;
            long totalTokens = batchTokens * accumulation * (long)totalSteps;

            int step = startStep;
            int stepsDone = 0;
            int micro = 0;
            double lossSum = 0.0;
            double stepLossSum = 0.0;
            long tokens = 0L;
            Types.TrainingBatch lastBatch = null;
            optimizer.zero_grad();

            for (int i = 0; i < batches.Length && step < totalSteps; i++)
            {
                var batch = new Types.TrainingBatch(batches[i].InputIds.to(device), batches[i].Targets.to(device));
                lastBatch = batch;
                var steWeights = ste ? applySteQuantization(model) : null;
                float lossValue;
                try
                {
                    using (var scope = torch.NewDisposeScope())
                    {
                        var loss = batchLoss(model, config, device, offload, useLayerOffloading, batch, oomFallbackActive, vocabSize, (long)step * batchTokens * accumulation, totalTokens);
                        (loss / (double)accumulation).backward();
                        lossValue = loss.item<float>();
                    }
                }
                catch (Exception ex) when (CudaMemory.isCudaOom(ex) && !oomFallbackActive.Value)
                {
                    // Out of memory: switch to gradient checkpointing for the rest of the run and
                    // retry this batch once.
                    log.LogWarning("CUDA out of memory at step {Step}; retrying with gradient checkpointing", step);
                    oomFallbackActive.Value = true;
                    optimizer.zero_grad();
                    micro = 0;
                    stepLossSum = 0.0;
                    if (steWeights != null) restoreSteWeights(steWeights);
                    i--;
                    continue;
                }
                if (steWeights != null) restoreSteWeights(steWeights);
                micro++;
                stepLossSum += lossValue;
                tokens += batch.InputIds.numel();
                if (micro < accumulation && i < batches.Length - 1)
                    continue;

                float stepLoss = (float)(stepLossSum / micro);
                micro = 0;
                stepLossSum = 0.0;

                // Learning rate of this step (the SWA schedule takes over once averaging started).
                float lr = computeLearningRate(step, totalSteps, config);
                if (optimizerConfig is Types.OptimizerConfig.SWA swaCfg)
                {
                    int start = swaStartStep(swaCfg.Item, totalSteps, stepsPerEpoch);
                    if (step >= start)
                        lr = swaLearningRate(swaCfg.Item, lr, step - start, stepsPerEpoch);
                }
                foreach (var pg in optimizer.ParamGroups)
                    pg.LearningRate = lr;

                // SAM: climb to the worst nearby point along the gradient, take the gradient
                // there, and step from the original weights with it.
                if (optimizerConfig is Types.OptimizerConfig.SAM samCfg)
                {
                    var sam = samCfg.Item;
                    var grads = Optimizer.SamState.extractGradients(model);
                    var weights = Optimizer.Bridge.extractWeights(model);
                    var epsilon = sam.Adaptive
                        ? Optimizer.SamState.computeAdaptiveEpsilon(sam.Rho, weights, grads)
                        : Optimizer.SamState.computeEpsilon(sam.Rho, grads);
                    writeWeights(model, Optimizer.SamState.perturbWeights(weights, epsilon));
                    optimizer.zero_grad();
                    using (var scope = torch.NewDisposeScope())
                    {
                        var loss = batchLoss(model, config, device, offload, useLayerOffloading, batch, oomFallbackActive, vocabSize, (long)step * batchTokens * accumulation, totalTokens);
                        loss.backward();
                    }
                    writeWeights(model, weights);
                }

                // The norm before clipping goes to the grad-norm gauge, which the step callback reads.
                if (config.GradClip > 0.0f)
                    Observability.trainingGradNormValue = torch.nn.utils.clip_grad_norm_(model.parameters(), config.GradClip);

                if (offload.CpuOptimizerState != null && offload.CpuAdamConfig != null)
                    cpuAdamStep(model, offload.CpuOptimizerState.Value, offload.CpuAdamConfig.Value, lr, step + 1, memory.AggressiveFlush);
                else
                    optimizer.step();
                if (config.MomentQuantization is Types.MomentQuantization.Int8Moments int8)
                    quantizeMoments(optimizer, int8.Item);
                optimizer.zero_grad();
                // Aggressive flush: release the step's freed tensors at once.
                if (memory.AggressiveFlush)
                    GC.Collect();
                if (useLayerOffloading)
                    GpuOffloading.restoreOffloading(model, offload.LayerOffload.Value);

                // Lookahead: every K steps the slow weights move Alpha of the way to the fast
                // weights, and the fast weights restart from them.
                if (optimizerConfig is Types.OptimizerConfig.Lookahead laCfg)
                {
                    var la = laCfg.Item;
                    if (wrapper.Lookahead == null)
                        wrapper.Lookahead = FSharpOption<Optimizer.LookaheadState>.Some(Optimizer.LookaheadStateModule.initialise(Optimizer.Bridge.extractWeights(model)));
                    var st = wrapper.Lookahead.Value;
                    int since = st.StepsSinceSync + 1;
                    if (since >= Math.Max(1, la.K))
                    {
                        var synced = Optimizer.LookaheadStateModule.sync(la.Alpha, Optimizer.Bridge.extractWeights(model), st);
                        writeWeights(model, synced.SlowWeights);
                        wrapper.Lookahead = FSharpOption<Optimizer.LookaheadState>.Some(synced);
                    }
                    else
                    {
                        wrapper.Lookahead = FSharpOption<Optimizer.LookaheadState>.Some(new Optimizer.LookaheadState(st.SlowWeights, since));
                    }
                }

                // SWA: average the weights of every step from the start step on.
                if (optimizerConfig is Types.OptimizerConfig.SWA swaAvg && step >= swaStartStep(swaAvg.Item, totalSteps, stepsPerEpoch))
                    wrapper.Swa = Optimizer.SwaStateModule.accumulate(Optimizer.Bridge.extractWeights(model), wrapper.Swa);

                step++;
                stepsDone++;
                lossSum += stepLoss;
                FSharpFunc<int, float>.InvokeFast(onStep, step, stepLoss, model, (OptimizerHelper)optimizer);
                FSharpFunc<int, float>.InvokeFast(onCheckpoint, step, stepLoss, model, (OptimizerHelper)optimizer);
            }

            stopwatch.Stop();
            double seconds = stopwatch.Elapsed.TotalSeconds;
            return new TrainingMetrics(
                stepsDone > 0 ? (float)(lossSum / stepsDone) : 0.0f,
                stepsDone,
                seconds > 0.0 ? (float)(tokens / seconds) : 0.0f,
                (float)seconds);
        }
    }
}
