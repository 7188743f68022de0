using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    public static partial class GradientCheckpointing
    {
        /// <summary>
        /// Runs one block without keeping its activations: forward under no_grad, and in backward
        /// the block is run again from the saved input with gradients on, so its parameters get
        /// their gradients then and the input gradient is handed on.
        /// </summary>
        internal sealed class CheckpointedBlock : torch.autograd.SingleTensorFunction<CheckpointedBlock>
        {
            public override string Name => "CheckpointedBlock";

            public override torch.Tensor forward(torch.autograd.AutogradContext ctx, params object[] vars)
            {
                var input = (torch.Tensor)vars[0];
                var block = (Func<torch.Tensor, torch.Tensor>)vars[1];
                ctx.save_for_backward(new List<torch.Tensor> { input });
                ctx.save_data("block", block);
                using (torch.no_grad())
                {
                    return block(input);
                }
            }

            public override List<torch.Tensor> backward(torch.autograd.AutogradContext ctx, torch.Tensor gradOutput)
            {
                var input = ctx.get_saved_variables()[0];
                var block = (Func<torch.Tensor, torch.Tensor>)ctx.get_data("block");
                using (torch.enable_grad())
                {
                    var detached = input.detach().requires_grad_(true);
                    var output = block(detached);
                    output.backward(new[] { gradOutput });
                    // One gradient per argument: the input, and none for the block function.
                    return new List<torch.Tensor> { detached.grad, null };
                }
            }
        }

        /// Output of one block (MoE blocks' balancing loss is dropped, as in forwardWithHidden).
        internal static torch.Tensor runBlock(Model.TransformerBlockChoice block, torch.Tensor hidden)
        {
            if (block is Model.TransformerBlockChoice.MoeBlock moe)
            {
                var result = moe.item.forward(hidden);
                result.Item2.Dispose();
                return result.Item1;
            }
            return ((Model.TransformerBlockChoice.DenseBlock)block).item.forward(hidden);
        }

        /// Final norm and output projection (lmHead, or the tied embedding weight).
        internal static torch.Tensor projectLogits(Model.CyvivexModel model, torch.Tensor hidden)
        {
            var normed = model.FinalNorm.forward(hidden);
            return model.LmHead != null
                ? model.LmHead.Value.forward(normed)
                : torch.nn.functional.linear(normed, model.TokenEmbeddingWeight);
        }

        /// <summary>
        /// Forward pass (logits) that recomputes the activations of the layers chosen by
        /// shouldCheckpointLayer(segmentSize) during backward instead of keeping them. With
        /// gradients off it is the plain forward.
        /// </summary>
        public static torch.Tensor forwardWithCheckpointing(Model.CyvivexModel model, FSharpValueOption<int> segmentSize, torch.Tensor input)
        {
            if (!torch.is_grad_enabled())
                return model.forward(input);
            var hidden = model.TokenEmbedding.forward(input);
            hidden = model.Dropout.forward(hidden);
            var blocks = model.Blocks;
            for (int i = 0; i < blocks.Length; i++)
            {
                var block = blocks[i];
                if (shouldCheckpointLayer(i, blocks.Length, segmentSize))
                    hidden = CheckpointedBlock.apply(hidden, (Func<torch.Tensor, torch.Tensor>)(x => runBlock(block, x)));
                else
                    hidden = runBlock(block, hidden);
            }
            return projectLogits(model, hidden);
        }
    }

    public static partial class GpuOffloading
    {
        /// <summary>
        /// Training forward pass (logits) with layer offloading: embeddings, norm and head run on
        /// computeDevice; each offloaded block is brought to computeDevice before it runs (the next
        /// one prefetched when the config asks) and stays there until the step is done, when the
        /// trainer moves it back with restoreOffloading.
        /// </summary>
        public static torch.Tensor forwardWithOffloadingForTraining(Model.CyvivexModel model, Types.OffloadConfig config, torch.Device computeDevice, torch.Tensor input)
        {
            var hidden = model.TokenEmbedding.forward(input.to(computeDevice));
            hidden = model.Dropout.forward(hidden);
            var blocks = model.Blocks;
            int total = blocks.Length;
            FSharpOption<Task> pending = null;
            FSharpValueOption<int> prefetched = FSharpValueOption<int>.ValueNone;
            for (int i = 0; i < total; i++)
            {
                if (shouldOffloadLayer(config.strategy, i, total))
                {
                    if (pending != null && prefetched.IsValueSome && prefetched.Value == i)
                        pending.Value.Wait();
                    else
                        blockToModule(blocks[i]).to(computeDevice);
                    var next = prefetchNextLayer(blocks, config, computeDevice, i + 1, total);
                    pending = next.Item1;
                    prefetched = next.Item2;
                }
                hidden = GradientCheckpointing.runBlock(blocks[i], hidden);
            }
            if (pending != null)
                pending.Value.Wait();
            return GradientCheckpointing.projectLogits(model, hidden);
        }
    }

    static partial class ModelParallelism
    {
        /// <summary>
        /// Multi-token prediction loss (depth 1): at each position t the last hidden state
        /// [batch, seq, embDim] is joined with the embedding of the next token (targets[:, t]),
        /// projected, run through the MTP block and norm, and projected to the vocabulary to
        /// predict the token after it (targets[:, t + 1]). Cross entropy ignores -100 targets;
        /// lossMask [batch, seq], when given, weights the positions. A model without MTP parts
        /// gives 0.
        /// </summary>
        internal static torch.Tensor computeMultiTokenPredictionLoss(Model.CyvivexModel model, torch.Tensor targets, int vocabSize, torch.Tensor lastHidden, FSharpOption<torch.Tensor> lossMask)
        {
            if (!model.mtpProjection.IsValueSome || !model.mtpBlock.IsValueSome || !model.mtpNorm.IsValueSome || targets.shape[1] < 2L)
                return torch.tensor(0.0f, device: lastHidden.device);
            long len = targets.shape[1] - 1L;
            var hidden = lastHidden.narrow(1, 0L, len);
            var nextTokens = targets.narrow(1, 0L, len).clamp_min(0L);
            var nextEmb = model.TokenEmbedding.forward(nextTokens);
            var joined = torch.cat(new[] { model.FinalNorm.forward(hidden), nextEmb }, -1L);
            var x = model.mtpProjection.Value.forward(joined);
            x = model.mtpBlock.Value.forward(x);
            var logits = projectMtpLogits(model, model.mtpNorm.Value.forward(x));
            var future = targets.narrow(1, 1L, len);
            if (lossMask == null)
                return Training.computeLoss(logits, future, vocabSize);
            var perToken = torch.nn.functional.cross_entropy(
                logits.reshape(-1L, (long)vocabSize), future.reshape(-1L), null, -100L, reduction: torch.nn.Reduction.None);
            var mask = lossMask.Value.narrow(1, 1L, len).reshape(-1L).to(perToken.dtype) * future.reshape(-1L).ne(-100L).to(perToken.dtype);
            return (perToken * mask).sum() / mask.sum().clamp_min(1.0);
        }

        private static torch.Tensor projectMtpLogits(Model.CyvivexModel model, torch.Tensor normed) =>
            model.LmHead != null
                ? model.LmHead.Value.forward(normed)
                : torch.nn.functional.linear(normed, model.TokenEmbeddingWeight);
    }
}
