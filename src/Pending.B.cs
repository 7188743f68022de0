using System;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;
using StepCallbackFn = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Core.FSharpFunc<Cyvivex.Model.CyvivexModel, Microsoft.FSharp.Core.FSharpFunc<TorchSharp.Modules.OptimizerHelper, Microsoft.FSharp.Core.Unit>>>>;

// Temporary entries (group B): job work that is not written yet.
namespace Cyvivex
{
    public static partial class Checkpoint
    {
        // job 3 (train)
        public static void saveCheckpoint(string checkpointDir, Model.CyvivexModel model, OptimizerHelper optimizer, Types.CheckpointMetadata metadata)
        {
            throw new NotImplementedException("Checkpoint.saveCheckpoint: not available yet");
        }

        // job 4 (info)
        public static void printCheckpointInfo(string checkpointDir)
        {
            throw new NotImplementedException("Checkpoint.printCheckpointInfo: not available yet");
        }
    }

    public static partial class Model
    {
        // jobs 3, 5-8, 28 (the model's forward pass)
        public partial class MultiHeadAttention
        {
            public MultiHeadAttention(string name, Types.ModelConfig config) : base(name)
            {
                throw new NotImplementedException("Model.MultiHeadAttention: not available yet");
            }

            public override torch.Tensor forward(torch.Tensor x)
            {
                throw new NotImplementedException("Model.MultiHeadAttention.forward: not available yet");
            }
        }

        // jobs 3, 5-8, 28 (the model's forward pass)
        public partial class MultiHeadLatentAttention
        {
            public MultiHeadLatentAttention(string name, Types.ModelConfig config) : base(name)
            {
                throw new NotImplementedException("Model.MultiHeadLatentAttention: not available yet");
            }

            public override torch.Tensor forward(torch.Tensor x)
            {
                throw new NotImplementedException("Model.MultiHeadLatentAttention.forward: not available yet");
            }
        }

        // jobs 3, 5-8, 28 (the model's forward pass)
        public partial class MultiHeadLatentAttention
        {
            internal AbsorbedWeights computeAbsorbedWeights()
            {
                throw new NotImplementedException("Model.MultiHeadLatentAttention.computeAbsorbedWeights: not available yet");
            }
        }

        // jobs 3, 5-8, 28 (the model's forward pass)
        public partial class TransformerBlock
        {
            internal Tuple<torch.Tensor, KvCacheEntry> forwardCached(torch.Tensor x, KvCacheEntry entry, int startPos, int newSeqPos)
            {
                throw new NotImplementedException("Model.TransformerBlock.forwardCached: not available yet");
            }

            internal Tuple<torch.Tensor, MlaCacheEntry> forwardCached(torch.Tensor x, MlaCacheEntry entry, int startPos, int newSeqPos)
            {
                throw new NotImplementedException("Model.TransformerBlock.forwardCached: not available yet");
            }

            internal Tuple<torch.Tensor, KvCacheEntry> forwardCachedWithMask(torch.Tensor x, KvCacheEntry entry, int startPos, torch.Tensor ropePositions, torch.Tensor attnMask)
            {
                throw new NotImplementedException("Model.TransformerBlock.forwardCachedWithMask: not available yet");
            }

            internal Tuple<torch.Tensor, MlaCacheEntry> forwardCachedWithMask(torch.Tensor x, MlaCacheEntry entry, int startPos, torch.Tensor ropePositions, torch.Tensor attnMask)
            {
                throw new NotImplementedException("Model.TransformerBlock.forwardCachedWithMask: not available yet");
            }
        }

        // jobs 3, 5-8, 28 (the model's forward pass, MoE models)
        public partial class MoeTransformerBlock
        {
            public MoeTransformerBlock(string name, Types.ModelConfig config) : base(name)
            {
                throw new NotImplementedException("Model.MoeTransformerBlock: not available yet");
            }

            /// Returns (output, load-balancing loss).
            public Tuple<torch.Tensor, torch.Tensor> forward(torch.Tensor x)
            {
                throw new NotImplementedException("Model.MoeTransformerBlock.forward: not available yet");
            }
        }

        // jobs 3, 5-8, 28 (the model's forward pass, MoE models)
        public partial class MoeLayer
        {
            public MoeLayer(string name, Types.ModelConfig config) : base(name)
            {
                throw new NotImplementedException("Model.MoeLayer: not available yet");
            }
        }

        // job 5 (sft, prompt tuning)
        public partial class SoftPrompt
        {
            public SoftPrompt(int numVirtualTokens, int embDim) : base("SoftPrompt")
            {
                throw new NotImplementedException("Model.SoftPrompt: not available yet");
            }
        }

        // job 5 (sft, prefix tuning)
        public partial class PrefixModule
        {
            public PrefixModule(int prefixLength, int numLayers, int numKvHeads, int headDim) : base("PrefixModule")
            {
                throw new NotImplementedException("Model.PrefixModule: not available yet");
            }
        }

        // jobs 3, 5-8, 13-16, 28 (building the model and its forward pass)
        public partial class CyvivexModel
        {
            public CyvivexModel(string name, Types.ModelConfig config) : base(name)
            {
                throw new NotImplementedException("Model.CyvivexModel: not available yet");
            }

            /// Returns (logits, last hidden state).
            public Tuple<torch.Tensor, torch.Tensor> forwardWithHidden(torch.Tensor input)
            {
                throw new NotImplementedException("Model.CyvivexModel.forwardWithHidden: not available yet");
            }
        }
    }

    public static partial class Training
    {
        // job 3 (train)
        public static TrainingMetrics trainEpochWithCallbacks(Model.CyvivexModel model, AdamW optimizer, Types.TrainingBatch[] batches, Types.TrainingConfig config, torch.Device device, int vocabSize, int startStep, int totalSteps, StepCallbackFn onStep, OffloadState offload, StepCallbackFn onCheckpoint)
        {
            throw new NotImplementedException("Training.trainEpochWithCallbacks: not available yet");
        }
    }

    public static partial class GpuOffloading
    {
        // job 3 (train, --offload)
        public static torch.Tensor forwardWithOffloadingForTraining(Model.CyvivexModel model, Types.OffloadConfig config, torch.Device computeDevice, torch.Tensor input)
        {
            throw new NotImplementedException("GpuOffloading.forwardWithOffloadingForTraining: not available yet");
        }
    }

    public static partial class GradientCheckpointing
    {
        // job 3 (train, gradient checkpointing)
        public static torch.Tensor forwardWithCheckpointing(Model.CyvivexModel model, FSharpValueOption<int> segmentSize, torch.Tensor input)
        {
            throw new NotImplementedException("GradientCheckpointing.forwardWithCheckpointing: not available yet");
        }
    }

    static partial class ModelParallelism
    {
        // job 3 (train, multi-token prediction)
        internal static torch.Tensor computeMultiTokenPredictionLoss(Model.CyvivexModel model, torch.Tensor targets, int vocabSize, torch.Tensor lastHidden, FSharpOption<torch.Tensor> lossMask)
        {
            throw new NotImplementedException("ModelParallelism.computeMultiTokenPredictionLoss: not available yet");
        }
    }
}
