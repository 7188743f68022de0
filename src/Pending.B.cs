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
