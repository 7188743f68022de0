using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

using static Cyvivex.Checkpoint;
using static Cyvivex.CorpusCompression;
using static Cyvivex.Distributed;
using static Cyvivex.Orchestrator;
using static Cyvivex.Types;

/// <summary>
/// Cyvivex — local AI model.
///
/// Usage:
///   cyvivex serve [--checkpoint path] [--config config.json] [--port 8080]
///   cyvivex train [--checkpoint path] [--epochs N] [--optimizer lion|adamw] [--dataset path] [--corpus-dir path] [--mixing-iterations N] [--mixing-batch-size N] [--compressed-corpus path]
///   cyvivex decompress --input path [--output path]
///   cyvivex orchestrate --task text --checkpoint path [--max-tokens N] [--dry-run] [--state-dir path] [--resume]
///   cyvivex export-ggml --checkpoint dir --output path
///   cyvivex stop [--pid pid-file]
///   cyvivex interactive [--checkpoint path] [--port 8080] [--rag-path path]
///   cyvivex permutation-train [--dataset path] [--checkpoint path] [--permutation-length N] [--num-permutations N] [--epochs N]
///   cyvivex dpo-train [--preferences path] [--checkpoint path] [--epochs N]
///   cyvivex self-play [--checkpoint path] [--self-play-rounds N]
///   cyvivex evaluate [--checkpoint path] [--bleu] [--cider] [--meteor] [--toxicity] [--bias] [--factuality]
///   cyvivex analyze-attention [--checkpoint path]
///   cyvivex generate [--checkpoint path] [--prompt text] [--max-tokens N] [--temperature 0.0-2.0] [--top-k N] [--top-p 0.0-1.0]
///   cyvivex chat [--checkpoint path] [--port 8081]
///   cyvivex distributed-manage --config config.json
///   cyvivex distributed export --checkpoint path --output path [--config config.json]
///   cyvivex distributed import --trained-dir path --checkpoint path [--model-config config.json]
///   cyvivex distributed generate-script --checkpoint path --output path [--config config.json]
///   cyvivex distributed validate --export-dir path [--model-config config.json]
///   cyvivex ingest --dataset path [--output path] [--rag-path path] [--fineweb-local-path path] [--fineweb-epub-path path]
/// </summary>
public static partial class Program {
  // ── CLI integration wiring: Distributed export/import subcommands ──

  internal static int runDistributedExport(FSharpList<string> args) {
    if (hasHelp(args)) {
      printDistributedExportHelp();
      return 0;
    }

    // Each lookup runs on the list left by the one before, so an option is taken out only once.
    // Whatever remains at the end is dropped, so unknown arguments are ignored rather than
    // rejected.
    var (checkpointOpt, remainingArgs) = tryExtractArg("--checkpoint", args);
    var (outputOpt, remainingArgs2) = tryExtractArg("--output", remainingArgs);
    var (configOpt, _) = tryExtractArg("--config", remainingArgs2);

    // An absent F# option arrives as null in C#, so this is the None check.
    if (checkpointOpt == null) {
      Console.WriteLine($"Error: --checkpoint is required");
      printDistributedExportHelp();
      return 1;
    }
    if (outputOpt == null) {
      Console.WriteLine($"Error: --output is required");
      printDistributedExportHelp();
      return 1;
    }

    var outputDir = outputOpt.Value;
    var checkpointDir = checkpointOpt.Value;

    // Exit code 2 marks a missing path. It is kept apart from 1 for usage errors and 3 for
    // failures while running.
    if (!Directory.Exists(checkpointDir)) {
      Console.WriteLine($"Error: checkpoint directory not found: {checkpointDir}");
      return 2;
    }

    // Only the checkpoint.json check and the export itself are inside the try. Any exception from
    // them is reported by its message and mapped to exit 3.
    try {
      var checkpointPath = Path.Combine(checkpointDir, "checkpoint.json");
      if (!File.Exists(checkpointPath)) {
        Console.WriteLine($"Error: checkpoint.json not found in {checkpointDir}");
        return 2;
      }

      // configOpt may be null here, which leaves the config choice to runExport. The exit code
      // comes back unchanged.
      var exitCode = Distributed.runExport(configOpt, outputDir, checkpointDir, checkpointPath);
      return exitCode;
    } catch (Exception ex) {
      Console.WriteLine($"Export error: {ex.Message}");
      return 3;
    }
  }

  internal static int runDistributedImport(FSharpList<string> args) {
    if (hasHelp(args)) {
      printDistributedImportHelp();
      return 0;
    }

    var (trainedDirOpt, remainingArgs) = tryExtractArg("--trained-dir", args);
    var (checkpointOpt, remainingArgs2) = tryExtractArg("--checkpoint", remainingArgs);
    var (modelConfigOpt, _) = tryExtractArg("--model-config", remainingArgs2);

    if (trainedDirOpt == null) {
      Console.WriteLine($"Error: --trained-dir is required");
      printDistributedImportHelp();
      return 1;
    }
    if (checkpointOpt == null) {
      Console.WriteLine($"Error: --checkpoint is required");
      printDistributedImportHelp();
      return 1;
    }

    var trainedDir = trainedDirOpt.Value;
    var checkpointDir = checkpointOpt.Value;

    if (!Directory.Exists(trainedDir)) {
      Console.WriteLine($"Error: trained directory not found: {trainedDir}");
      return 2;
    }

    // modelConfigOpt may be null, and the import's exit code is returned as is.
    return RunExport(modelConfigOpt, trainedDir, checkpointDir);
  }

  /// <summary>
  /// Run distributed generate-script subcommand.
  /// </summary>
  internal static int runDistributedGenerateScript(FSharpList<string> args) {
    if (hasHelp(args)) {
      printDistributedGenerateScriptHelp();
      return 0;
    }

    var (checkpointOpt, remainingArgs) = tryExtractArg("--checkpoint", args);
    var (outputOpt, remainingArgs2) = tryExtractArg("--output", remainingArgs);
    var (configOpt, _) = tryExtractArg("--config", remainingArgs2);

    if (checkpointOpt == null) {
      Console.WriteLine($"Error: --checkpoint is required");
      printDistributedGenerateScriptHelp();
      return 1;
    }
    if (outputOpt == null) {
      Console.WriteLine($"Error: --output is required");
      printDistributedGenerateScriptHelp();
      return 1;
    }

    var outputDir = outputOpt.Value;
    var checkpointDir = checkpointOpt.Value;

    if (!Directory.Exists(checkpointDir)) {
      Console.WriteLine($"Error: checkpoint directory not found: {checkpointDir}");
      return 2;
    }

    return RunGenerateTrainingScript(configOpt, outputDir, checkpointDir);
  }

  /// <summary>
  /// Run distributed validate subcommand.
  /// </summary>
  internal static int runDistributedValidate(FSharpList<string> args) {
    if (hasHelp(args)) {
      printDistributedValidateHelp();
      return 0;
    }

    var (exportDirOpt, remainingArgs) = tryExtractArg("--export-dir", args);
    var (modelConfigOpt, _) = tryExtractArg("--model-config", remainingArgs);

    if (exportDirOpt == null) {
      Console.WriteLine($"Error: --export-dir is required");
      printDistributedValidateHelp();
      return 1;
    }

    var exportDir = exportDirOpt.Value;
    if (!Directory.Exists(exportDir)) {
      Console.WriteLine($"Error: export directory not found: {exportDir}");
      return 2;
    }

    // A null modelConfigOpt is passed on as None, for loadModelConfig to handle.
    var configResult = Config.loadModelConfig(modelConfigOpt);
    if (configResult.IsOk) {
      return RunValidateWeights(exportDir, configResult);
    }

    // An invalid config counts as a usage error and returns 1. Any other load error is treated as
    // a failure and returns 3.
    if (configResult.ErrorValue is CyvivexError.InvalidConfig) {
      var invalid = (CyvivexError.InvalidConfig)configResult.ErrorValue;
      Console.WriteLine($"Error: invalid model config ({invalid._field}): {invalid._reason}");
      return 1;
    }

    Console.WriteLine($"Error: unexpected config loading error");
    return 3;
  }

  /// <summary>
  /// Run distributed subcommands.
  /// Routes to export, import, generate-script, or validate.
  /// </summary>
  internal static int runDistributed(FSharpList<string> args) {
    if (args.IsEmpty) {
      printDistributedHelp();
      return 0;
    }

    var sub = args.Head;
    var rest = args.Tail;
    switch (sub) {
      // Help is shown only when it is the sole argument. "--help" followed by anything breaks out
      // to the unknown-subcommand path and returns 1.
      case "--help":
      case "-h":
        if (rest.IsEmpty) {
          printDistributedHelp();
          return 0;
        }
        break;
      case "export":
        return runDistributedExport(rest);
      case "import":
        return runDistributedImport(rest);
      case "generate-script":
        return runDistributedGenerateScript(rest);
      case "validate":
        return runDistributedValidate(rest);
    }

    Console.WriteLine($"Unknown distributed subcommand: {sub}");
    printDistributedHelp();
    return 1;
  }

  // ── Decompress and orchestrate ──

  /// <summary>
  /// Run decompress subcommand.
  /// </summary>
  internal static int runDecompress(FSharpList<string> args) {
    if (hasHelp(args)) {
      printDecompressHelp();
      return 0;
    }

    var (inputOpt, argsAfterInput) = tryExtractArg("--input", args);
    var (outputOpt, _) = tryExtractArg("--output", argsAfterInput);

    if (inputOpt == null) {
      Console.WriteLine("Error: --input is required");
      printDecompressHelp();
      return 1;
    }

    var inputPath = inputOpt.Value;

    if (!File.Exists(inputPath)) {
      Console.WriteLine($"Error: input file not found: {inputPath}");
      return 2;
    }

    // outputOpt may be null, which leaves the output path to decompressCorpus. On success its
    // result text is printed.
    var result = CorpusCompression.decompressCorpus(inputPath, outputOpt);

    if (result.IsError) {
      // Only CorpusCompressionFailed carries a path and a reason to report. Other errors get a
      // generic message, but every failure exits 3.
      if (result.ErrorValue is CyvivexError.CorpusCompressionFailed compressionFailed) {
        var reason = compressionFailed._reason;
        var file = compressionFailed._path;
        Console.WriteLine($"Error decompressing {file}: {reason}");
        return 3;
      }
      Console.WriteLine($"Error: decompression failed");
      return 3;
    }

    var outputText = result.ResultValue;
    Console.WriteLine($"Decompressed: {outputText}");
    return 0;
  }

  /// <summary>
  /// Matching is case-insensitive, so "SelectBest" and "selectbest" give the same strategy. "merge"
  /// always builds Merge with "default", since no argument supplies another value.
  /// </summary>
  internal static FSharpResult<AggregationStrategy, string> parseStrategy(string name) {
    switch (name.ToLowerInvariant()) {
      case "concatenate":
        return FSharpResult<AggregationStrategy, string>.NewOk(AggregationStrategy.Concatenate);
      case "summarize":
        return FSharpResult<AggregationStrategy, string>.NewOk(AggregationStrategy.Summarize);
      case "selectbest":
        return FSharpResult<AggregationStrategy, string>.NewOk(AggregationStrategy.SelectBest);
      case "merge":
        return FSharpResult<AggregationStrategy, string>.NewOk(AggregationStrategy.NewMerge("default"));
      default:
        return FSharpResult<AggregationStrategy, string>.NewError(
          $"Unknown strategy: {name.ToLowerInvariant()}. Valid: concatenate, summarize, selectbest, merge");
    }
  }

  internal static int runOrchestrate(FSharpList<string> args) {
    if (hasHelp(args)) {
      printOrchestrateHelp();
      return 0;
    }

    var (taskOpt, argsAfterTask) = tryExtractArg("--task", args);
    var (strategyOpt, argsAfterStrategy) = tryExtractArg("--strategy", argsAfterTask);
    var (checkpointOpt, argsAfterCheckpoint) = tryExtractArg("--checkpoint", argsAfterStrategy);
    var (endpointOpt, argsAfterEndpoint) = tryExtractArg("--endpoint", argsAfterCheckpoint);
    var (apiKeyOpt, argsAfterApiKey) = tryExtractArg("--api-key", argsAfterEndpoint);
    var (modelOpt, argsAfterModel) = tryExtractArg("--model", argsAfterApiKey);
    var (maxTokensOpt, argsAfterMaxTokens) = tryExtractArg("--max-tokens", argsAfterModel);
    // Flags are pulled with the same chaining as valued options, so they can appear anywhere among
    // the arguments.
    var (dryRun, argsAfterDryRun) = tryExtractFlag("--dry-run", argsAfterMaxTokens);
    var (stateDirOpt, argsAfterStateDir) = tryExtractArg("--state-dir", argsAfterDryRun);
    var (resume, _) = tryExtractFlag("--resume", argsAfterStateDir);

    if (taskOpt == null) {
      Console.WriteLine($"Error: --task is required");
      printOrchestrateHelp();
      return 1;
    }

    var task = taskOpt.Value;
    // Without --strategy, partial answers are concatenated.
    var strategy = strategyOpt == null
      ? FSharpResult<AggregationStrategy, string>.NewOk(AggregationStrategy.Concatenate)
      : parseStrategy(strategyOpt.Value);

    var strategyResult = strategy;
    if (strategyResult.IsError) {
      var error = strategyResult.ErrorValue;
      Console.WriteLine(error);
      return 1;
    }

    // The strategy goes on still wrapped as a Result. It is always Ok here, since the error case
    // returned above.
    return Orchestrator.runOrchestrate(
      checkpointOpt, endpointOpt, apiKeyOpt, modelOpt, maxTokensOpt, dryRun,
      stateDirOpt, resume, task, strategyResult);
  }
}
