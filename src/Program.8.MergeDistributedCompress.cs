/*
 * Provides the console commands that merge models, export checkpoints, generate a distributed
 * training script, validate exported weights and compress a corpus, plus a helper that builds an
 * OpenAI-compatible backend description. Each Run method passes the real work to F# modules,
 * checks the returned FSharpResult or option, prints a message and returns an exit code. Across
 * the commands, 0 means success, 1 mostly marks an invalid configuration or failed validation, 2 a
 * missing file or directory, and 3 a runtime failure. RunMerge and RunValidateWeights receive a
 * config result that has already been loaded.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex;

public static partial class Program
{
    internal static int RunMerge(bool dryRunFlag, FSharpResult<Types.MergeConfig, Types.CyvivexError> configResult)
    {
        // The caller must pass an Ok result, because ResultValue is read here without checking
        // IsError.
        var config = configResult.ResultValue;

        Console.WriteLine("Merge config loaded:");
        Console.WriteLine($"  Base: {config.Base.Name} ({config.Base.Path})");
        Console.WriteLine($"  Donors: {config.Donors.Length}");
        foreach (var donor in config.Donors)
        {
            Console.WriteLine($"    - {donor.Model.Name} (weight={donor.Weight}, filter={donor.Filter})");
        }
        Console.WriteLine($"  Method: {config.Method}");
        var ewc = config.Ewc != null ? "enabled" : "disabled";
        Console.WriteLine($"  EWC: {ewc}");
        Console.WriteLine($"  Output: {config.OutputPath}");

        // Validation runs after the summary is printed, so an invalid config is still echoed
        // before the error message appears.
        var validation = ModelMerge.validateMergeConfig(config);
        if (validation.IsError)
        {
            Console.WriteLine($"Validation failed: {validation.ErrorValue}");
            return 1;
        }

        // A dry run stops here with 0, before any device is chosen or tensor work starts, so it
        // only reports whether the config passed validation.
        if (dryRunFlag)
        {
            Console.WriteLine("Dry run: configuration is valid.");
            return 0;
        }

        var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
        Console.WriteLine("Executing merge...");
        var stopwatch = Stopwatch.StartNew();
        // The curried F# callback takes two ints and a string. MergeProgress gets the stopwatch
        // started on the line above, so progress reports share the merge's timing start.
        FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> onProgress = new MergeProgress(stopwatch);
        var mergeResult = ModelMerge.mergeModelsWithCallback(config, device, onProgress);
        if (mergeResult.IsError)
        {
            Console.WriteLine($"Merge failed: {mergeResult.ErrorValue}");
            // Exit code 3 separates a failure during merging from a validation failure, which
            // returns 1.
            return 3;
        }

        Console.WriteLine($"Merge complete. Output saved to {config.OutputPath}");
        return 0;
    }

    internal static int RunExport(FSharpOption<string> modelConfigOpt, string trainedDir, string checkpointDir)
    {
        if (!Directory.Exists(checkpointDir))
        {
            Console.WriteLine($"Error: checkpoint directory not found: {checkpointDir}");
            return 2;
        }

        FSharpResult<Types.ModelConfig, Types.CyvivexError> configResult;
        // An F# None option is null in C#, so this check chooses between an explicit config path
        // and falling back to the checkpoint's own metadata.
        if (modelConfigOpt != null)
        {
            configResult = Config.loadModelConfig(modelConfigOpt);
        }
        else
        {
            // A missing checkpoint.json is turned into a CheckpointNotFound error, so it maps to
            // exit code 2 below. Any exception thrown by loadMetadata is not caught in this
            // method.
            var metadataPath = Path.Combine(checkpointDir, "checkpoint.json");
            configResult = File.Exists(metadataPath)
                ? FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewOk(Checkpoint.loadMetadata(metadataPath).ModelConfig)
                : FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewCheckpointNotFound(metadataPath));
        }

        if (configResult.IsError)
        {
            // The error case decides the exit code: InvalidConfig gives 1, CheckpointNotFound
            // gives 2, and any other error gives 3.
            switch (configResult.ErrorValue)
            {
                case Types.CyvivexError.InvalidConfig invalid:
                    Console.WriteLine($"Error: invalid model config ({invalid.@field}): {invalid.reason}");
                    return 1;
                case Types.CyvivexError.CheckpointNotFound notFound:
                    Console.WriteLine($"Error: checkpoint.json not found: {notFound.path}");
                    return 2;
                default:
                    Console.WriteLine("Error: unexpected config loading error");
                    return 3;
            }
        }

        return ExportWithModelConfig(trainedDir, checkpointDir, configResult);
    }

    internal static int RunGenerateTrainingScript(FSharpOption<string> configOpt, string outputPath, string checkpointDir)
    {
        try
        {
            var metadataPath = Path.Combine(checkpointDir, "checkpoint.json");
            if (!File.Exists(metadataPath))
            {
                Console.WriteLine($"Error: checkpoint.json not found in {checkpointDir}");
                return 2;
            }

            var modelConfig = Checkpoint.loadMetadata(metadataPath).ModelConfig;
            // A None result, which is null here, returns 1 without this method printing anything.
            var trainingResult = Distributed.loadTrainingConfigReported(configOpt);
            if (trainingResult == null)
            {
                return 1;
            }

            var trainingConfig = trainingResult.Value;
            // For a bare file name such as "train.py", GetDirectoryName returns an empty string,
            // so no directory is created and the script is written relative to the current
            // directory.
            var outputDir = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrEmpty(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            DistributedTraining.generateTrainingScript(modelConfig, trainingConfig, outputPath);
            Console.WriteLine($"Training script generated: {outputPath}");
            // Only the file name is shown in the suggested command, so it assumes the user runs it
            // from the output directory.
            Console.WriteLine($"Run with: torchrun --nproc_per_node=<num_gpus> {Path.GetFileName(outputPath)} --export_dir <path> --data_dir <path>");
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Script generation error: {ex.Message}");
            return 3;
        }
    }

    internal static int RunValidateWeights(string exportDir, FSharpResult<Types.ModelConfig, Types.CyvivexError> configResult)
    {
        var modelConfig = configResult.ResultValue;
        try
        {
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            var validation = DistributedTraining.validateWeightCompatibility(exportDir, modelConfig, device);
            if (validation.IsError)
            {
                switch (validation.ErrorValue)
                {
                    case Types.CyvivexError.CheckpointNotFound notFound:
                        Console.WriteLine($"Error: file not found: {notFound.path}");
                        return 2;
                    case Types.CyvivexError.CheckpointIncompatible incompatible:
                        Console.WriteLine($"Validation failed: {incompatible.reason}");
                        return 1;
                    default:
                        Console.WriteLine($"Validation error: {validation.ErrorValue}");
                        return 3;
                }
            }

            Console.WriteLine("Validation passed: weights are compatible with model config.");
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Validation error: {ex.Message}");
            return 3;
        }
    }

    internal static int RunCompressCorpus(FSharpOption<string> outputOpt, FSharpOption<string> levelOpt, string inputPath)
    {
        int level;
        if (levelOpt != null)
        {
            var levelText = levelOpt.Value;
            // The level must parse as an integer and fall between 1 and 22 inclusive. For example,
            // "25" or "fast" prints a warning and uses 3, while "19" is used as given.
            if (int.TryParse(levelText, out var parsed) && parsed >= 1 && parsed <= 22)
            {
                level = parsed;
            }
            else
            {
                Console.WriteLine($"Warning: invalid level '{levelText}', using default 3");
                level = 3;
            }
        }
        else
        {
            level = 3;
        }

        // outputOpt is passed through unchanged, so compressCorpusWithLevel decides where the
        // output goes when no path is given.
        var result = CorpusCompression.compressCorpusWithLevel(inputPath, outputOpt, level);
        if (result.IsOk)
        {
            Console.WriteLine($"Compressed: {result.ResultValue}");
            return 0;
        }

        // Only CorpusCompressionFailed carries a path and a reason to print. Other error cases get
        // a generic message but the same exit code 3.
        if (result.ErrorValue is Types.CyvivexError.CorpusCompressionFailed failed)
        {
            Console.WriteLine($"Error compressing {failed.path}: {failed.reason}");
            return 3;
        }

        Console.WriteLine("Error: compression failed");
        return 3;
    }

    internal static Types.ModelBackend CreateOrchestrateBackend(string endpoint, FSharpOption<string> apiKey, string modelName)
    {
        // With no API key given, an empty string is passed to the provider.
        var key = apiKey != null ? apiKey.Value : "";
        // The record arguments are positional, so their order must match the F# type definitions.
        // The backend lists three task categories, sets three capability flags to false, supports
        // only "en", is rated Medium speed, leaves every optional cost value empty with a final
        // cost of 0, and is marked Available.
        return new Types.ModelBackend(
            "openai-orchestrate",
            modelName,
            Types.ModelProvider.NewOpenAICompatible(endpoint, key),
            new Types.ModelCapabilities(
                ListModule.OfArray(new[] { Types.TaskCategory.Analysis, Types.TaskCategory.Correctness, Types.TaskCategory.CodeGeneration }),
                32768,
                false,
                false,
                false,
                ListModule.OfArray(new[] { "en" }),
                Types.SpeedTier.Medium),
            new Types.CostProfile(
                FSharpValueOption<double>.ValueNone,
                FSharpValueOption<double>.ValueNone,
                FSharpValueOption<int>.ValueNone,
                FSharpValueOption<double>.ValueNone,
                0d),
            Types.BackendStatus.Available);
    }
}
