using System;
using System.IO;
using System.Text.Json;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;

namespace Cyvivex
{
  /// <summary>
  /// `distributed` command workers that have no Program part (export). The export layout is
  /// described on DistributedTraining.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Distributed
  {
    /// <summary>
    /// Exports the checkpoint in checkpointDir to outputDir: its weights (model.safetensors), its
    /// ModelConfig (model_config.json) and the training config of --config, or the default one
    /// (training_config.json). Exit codes: 0 done, 1 an invalid training config.
    /// </summary>
    internal static int runExport(FSharpOption<string> configOpt, string outputDir, string checkpointDir, string checkpointPath)
    {
      var trainingConfig = loadTrainingConfigReported(configOpt);
      if (trainingConfig == null)
      {
        return 1;
      }

      var loaded = Checkpoint.load(checkpointDir, torch.CPU);
      using (var model = loaded.Item1)
      {
        var metadata = loaded.Item2;
        Directory.CreateDirectory(outputDir);
        model.save_safetensors(Path.Combine(outputDir, DistributedTraining.WeightsFileName));
        File.WriteAllText(Path.Combine(outputDir, DistributedTraining.ModelConfigFileName), JsonSerializer.Serialize(metadata.ModelConfig, Config.jsonOptions));
        File.WriteAllText(Path.Combine(outputDir, DistributedTraining.TrainingConfigFileName), JsonSerializer.Serialize(trainingConfig.Value, Config.jsonOptions));
        var tensors = model.state_dict();
        long parameters = 0L;
        foreach (var entry in tensors)
        {
          parameters += entry.Value.numel();
        }
        Console.WriteLine($"Exported {checkpointPath} (step {metadata.TrainingStep}) to {outputDir}");
        Console.WriteLine($"  {DistributedTraining.WeightsFileName}: {tensors.Count} tensors, {parameters} parameters");
        Console.WriteLine($"  {DistributedTraining.ModelConfigFileName}");
        Console.WriteLine($"  {DistributedTraining.TrainingConfigFileName}");
      }
      return 0;
    }

    /// <summary>
    /// The training config of --config, or the default one. An error is printed and gives None:
    /// every training-config error is a usage error (exit 1), including ones that are not
    /// InvalidConfig.
    /// </summary>
    internal static FSharpOption<Types.TrainingConfig> loadTrainingConfigReported(FSharpOption<string> configOpt)
    {
      var trainingResult = Config.loadTrainingConfig(configOpt);
      if (trainingResult.IsOk)
      {
        return FSharpOption<Types.TrainingConfig>.Some(trainingResult.ResultValue);
      }
      Console.WriteLine(trainingResult.ErrorValue is Types.CyvivexError.InvalidConfig invalid
        ? $"Error: invalid training config ({invalid.@field}): {invalid.reason}"
        : "Error: unexpected config loading error");
      return null;
    }
  }
}
