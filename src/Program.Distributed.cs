using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;

namespace Cyvivex;

public static partial class Program
{
    /// <summary>
    /// `distributed import`: loads trainedDir/model.safetensors into a model built from the config
    /// and writes it as the checkpoint in checkpointDir. The metadata of a checkpoint already there
    /// is kept (with this model config and a new time stamp); otherwise new metadata starts at
    /// step 0. Exit codes: 0 done, 2 no weights in trainedDir, 3 weights that do not fit.
    /// </summary>
    internal static int ExportWithModelConfig(string trainedDir, string checkpointDir, FSharpResult<Types.ModelConfig, Types.CyvivexError> configResult)
    {
        var modelConfig = configResult.ResultValue;
        var weightsPath = Path.Combine(trainedDir, DistributedTraining.WeightsFileName);
        if (!File.Exists(weightsPath))
        {
            Console.WriteLine($"Error: {DistributedTraining.WeightsFileName} not found in {trainedDir}");
            return 2;
        }

        try
        {
            using var model = new Model.CyvivexModel("cyvivex", modelConfig);
            model.load_safetensors(weightsPath);
            var metadataPath = Path.Combine(checkpointDir, "checkpoint.json");
            Types.CheckpointMetadata metadata;
            if (File.Exists(metadataPath))
            {
                var m = Checkpoint.loadMetadata(metadataPath);
                metadata = new Types.CheckpointMetadata(
                    modelConfig, m.TrainingStep, m.Epoch, m.LearningRate, m.TrainLoss, m.ValidLoss, m.CorpusHash, m.CorpusPosition,
                    m.TokenizerHash, Training.computeRuntimeVersion(), DateTimeOffset.UtcNow, m.CyvivexVersion, m.FineTuningStage,
                    m.BaseCheckpointPath, m.BenchmarkResults, m.EffectiveMixedPrecision);
            }
            else
            {
                metadata = new Types.CheckpointMetadata(
                    modelConfig, 0, 0, 0f, 0f, FSharpValueOption<float>.ValueNone, "", 0L, "", Training.computeRuntimeVersion(),
                    DateTimeOffset.UtcNow, "0.1.0", Types.FineTuningStage.Pretrained, null, FSharpList<Types.BenchmarkResult>.Empty,
                    Types.MixedPrecisionMode.Off);
            }
            Checkpoint.saveCheckpoint(checkpointDir, model, null, metadata);
            Console.WriteLine($"Imported {model.state_dict().Count} tensors from {weightsPath} into {checkpointDir}");
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Import error: {ex.Message}");
            return 3;
        }
    }
}
