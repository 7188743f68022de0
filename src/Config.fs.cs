/*
 * Reads, validates and writes the program's JSON configuration: training, model, merge and
 * data-mixture configs are loaded from files into Result values, MCP server lists are loaded,
 * edited and saved, and LoRA target shorthands are parsed. Every JSON call goes through the single
 * shared options object built in Startup.Config, so all files use camelCase names, indented output
 * and the F# converter. The file loaders check that the file exists first, then catch any
 * exception from reading or deserializing and turn it into an Error that carries the exception
 * message. Model configs loaded from a file pass through field checks in loadModelConfigFile and
 * then validateModelConfig before being returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Cyvivex
{
  /// <summary>
  /// Configuration module. Provides JSON serialization of ModelConfig/TrainingConfig
  /// with F# union support via System.Text.Json, validated deserialization, and
  /// config file loading with fail-fast validation.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Config
  {
    /// <summary>Shared JSON options with indented output for config files.</summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static JsonSerializerOptions jsonOptions
    {
      // Returns the instance built in Startup.Config, which is the same object as
      // indentedJsonOptions and the startup baseJsonOptions, so a change made through one is seen
      // through all of them.
      get
      {
        return Startup.Config.jsonOptions;
      }
    }

    /// <summary>
    /// Same object as jsonOptions, already set to indent its output.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static JsonSerializerOptions indentedJsonOptions
    {
      get
      {
        return Startup.Config.indentedJsonOptions;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static JsonSerializerOptions baseJsonOptions
    {
      get
      {
        return Startup.Config.baseJsonOptions;
      }
      // Assigning here replaces only the base field; jsonOptions and indentedJsonOptions keep the
      // instance built at startup.
      set
      {
        Startup.Config.baseJsonOptions = value;
      }
    }

    /// <summary>Loads a TrainingConfig from a JSON file. Lenient: unknown fields ignored.</summary>
    public static FSharpResult<Types.TrainingConfig, Types.CyvivexError> loadTrainingConfig(FSharpOption<string> path)
    {
      // With no path the dev pretrain preset is returned without touching the file system.
      if (path != (FSharpOption<string>)null)
      {
        FSharpOption<string> val = (FSharpOption<string>)path;
        string text = val.Value;
        // A missing file is an Error here, unlike loadMcpServers, which treats a missing file as
        // an empty list.
        if (!File.Exists(text))
        {
          return FSharpResult<Types.TrainingConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("training-config", $"File not found: {text}"));
        }
        try
        {
          string text2 = File.ReadAllText(text);
          return FSharpResult<Types.TrainingConfig, Types.CyvivexError>.NewOk(JsonSerializer.Deserialize<Types.TrainingConfig>(text2, jsonOptions));
        }
        catch (Exception e)
        {
          // Takes the wrapped object of a RuntimeWrappedException so the reported message comes
          // from what was actually thrown rather than from the wrapper.
          Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
          Exception ex2 = ex;
          return FSharpResult<Types.TrainingConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("training-config", ex2.Message));
        }
      }
      return FSharpResult<Types.TrainingConfig, Types.CyvivexError>.NewOk(Types.TrainingConfigs.devPretrain);
    }

    /// <summary>
    /// Deserializes model config JSON, returning a Result instead of throwing.
    /// </summary>
    public static FSharpResult<Types.ModelConfig, string> deserializeModelConfig(string json)
    {
      // Any exception from deserialization, such as malformed JSON or a type mismatch, becomes an
      // Error holding its message. No field checks run here, unlike loadModelConfig.
      try
      {
        return FSharpResult<Types.ModelConfig, string>.NewOk(JsonSerializer.Deserialize<Types.ModelConfig>(json, jsonOptions));
      }
      catch (Exception e)
      {
        Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
        Exception ex2 = ex;
        return FSharpResult<Types.ModelConfig, string>.NewError(ex2.Message);
      }
    }

    /// <summary>
    /// Deserializes training config JSON, returning a Result instead of throwing.
    /// </summary>
    public static FSharpResult<Types.TrainingConfig, string> deserializeTrainingConfig(string json)
    {
      // Same pattern as deserializeModelConfig, applied to training configs.
      try
      {
        return FSharpResult<Types.TrainingConfig, string>.NewOk(JsonSerializer.Deserialize<Types.TrainingConfig>(json, jsonOptions));
      }
      catch (Exception e)
      {
        Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
        Exception ex2 = ex;
        return FSharpResult<Types.TrainingConfig, string>.NewError(ex2.Message);
      }
    }

    /// <summary>Parses a LoRA target shorthand string to a list of target type names.</summary>
    public static FSharpResult<FSharpList<Types.LoraTarget>, string> parseLoraTargets(string shorthand)
    {
      // Matching is case-insensitive through ToLowerInvariant: "QKV" becomes "qkv" and yields the
      // query, key and value projections in that order. Each shorthand extends the one before it,
      // up to seven targets for "all".
      switch (shorthand.ToLowerInvariant())
      {
        case "qv":
          return FSharpResult<FSharpList<Types.LoraTarget>, string>.NewOk(ListModule.OfArray<Types.LoraTarget>(new Types.LoraTarget[]
          {
            Types.LoraTarget.QueryProjection,
            Types.LoraTarget.ValueProjection
          }));
        case "qkv":
          return FSharpResult<FSharpList<Types.LoraTarget>, string>.NewOk(ListModule.OfArray<Types.LoraTarget>(new Types.LoraTarget[]
          {
            Types.LoraTarget.QueryProjection,
            Types.LoraTarget.KeyProjection,
            Types.LoraTarget.ValueProjection
          }));
        case "qkvo":
          return FSharpResult<FSharpList<Types.LoraTarget>, string>.NewOk(ListModule.OfArray<Types.LoraTarget>(new Types.LoraTarget[]
          {
            Types.LoraTarget.QueryProjection,
            Types.LoraTarget.KeyProjection,
            Types.LoraTarget.ValueProjection,
            Types.LoraTarget.OutputProjection
          }));
        case "all":
          return FSharpResult<FSharpList<Types.LoraTarget>, string>.NewOk(ListModule.OfArray<Types.LoraTarget>(new Types.LoraTarget[]
          {
            Types.LoraTarget.QueryProjection,
            Types.LoraTarget.KeyProjection,
            Types.LoraTarget.ValueProjection,
            Types.LoraTarget.OutputProjection,
            Types.LoraTarget.FfnUp,
            Types.LoraTarget.FfnDown,
            Types.LoraTarget.FfnGate
          }));
        default:
          // The message echoes the lowered input, so "QO" is reported as 'qo'.
          return FSharpResult<FSharpList<Types.LoraTarget>, string>.NewError($"Unknown --lora-targets value: '{shorthand.ToLowerInvariant()}'. Use qv, qkv, qkvo, or all");
      }
    }

    /// <summary>
    /// Loads MCP server configuration from a JSON file.
    /// </summary>
    public static FSharpResult<FSharpList<Types.McpServerConfig>, string> loadMcpServers(string path)
    {
      // A missing file is not an error. It means no servers are configured, so an empty list is
      // returned.
      if (!File.Exists(path))
      {
        return FSharpResult<FSharpList<Types.McpServerConfig>, string>.NewOk(FSharpList<Types.McpServerConfig>.Empty);
      }
      try
      {
        string text = File.ReadAllText(path);
        // The file must hold a JSON array of server configs for this to deserialize.
        return FSharpResult<FSharpList<Types.McpServerConfig>, string>.NewOk(JsonSerializer.Deserialize<FSharpList<Types.McpServerConfig>>(text, jsonOptions));
      }
      catch (Exception e)
      {
        Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
        Exception ex2 = ex;
        return FSharpResult<FSharpList<Types.McpServerConfig>, string>.NewError($"Failed to load MCP config from '{path}': {ex2.Message}");
      }
    }

    /// <summary>
    /// Saves MCP server configuration to a JSON file.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpResult<Unit, string> saveMcpServers(string path, FSharpList<Types.McpServerConfig> configs)
    {
      try
      {
        // For a bare file name GetDirectoryName gives an empty string, so nothing is created and
        // the file is written relative to the current directory.
        string directoryName = Path.GetDirectoryName(path);
        if (!(string.IsNullOrEmpty(directoryName) || Directory.Exists(directoryName)))
        {
          DirectoryInfo directoryInfo = Directory.CreateDirectory(directoryName);
        }
        string contents = JsonSerializer.Serialize(configs, jsonOptions);
        // Overwrites any existing file with the whole list, written in camelCase and indented.
        File.WriteAllText(path, contents);
        // Ok carries F#'s unit, which is null when seen from C#.
        return FSharpResult<Unit, string>.NewOk(null);
      }
      catch (Exception e)
      {
        Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
        Exception ex2 = ex;
        return FSharpResult<Unit, string>.NewError($"Failed to save MCP config to '{path}': {ex2.Message}");
      }
    }

    /// <summary>Adds or updates an MCP server in the config list.</summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpList<Types.McpServerConfig> addMcpServer(Types.McpServerConfig server, FSharpList<Types.McpServerConfig> configs)
    {
      // Keeps each entry whose Name differs from the new server's, so every entry with that name
      // is dropped, duplicates included.
      FSharpFunc<Types.McpServerConfig, bool> func = new IsOtherServer(server);
      FSharpList<Types.McpServerConfig> y = FSharpList<Types.McpServerConfig>.Empty;
      FSharpList<Types.McpServerConfig> y2 = FSharpList<Types.McpServerConfig>.Cons(server, y);
      // The new server is appended at the end, so an update also moves it: adding b to [a; b; c]
      // gives [a; c; b].
      return Operators.op_Append(ListModule.Filter(func, configs), y2);
    }

    /// <summary>
    /// Loads a MergeConfig from a JSON file.
    /// </summary>
    public static FSharpResult<Types.MergeConfig, Types.CyvivexError> loadMergeConfig(string path)
    {
      // Same load pattern as loadTrainingConfig, but the path is required, so a missing file
      // always gives an Error tagged merge-config.
      if (!File.Exists(path))
      {
        return FSharpResult<Types.MergeConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("merge-config", $"File not found: {path}"));
      }
      try
      {
        string text = File.ReadAllText(path);
        return FSharpResult<Types.MergeConfig, Types.CyvivexError>.NewOk(JsonSerializer.Deserialize<Types.MergeConfig>(text, jsonOptions));
      }
      catch (Exception e)
      {
        Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
        Exception ex2 = ex;
        return FSharpResult<Types.MergeConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("merge-config", ex2.Message));
      }
    }

    /// <summary>
    /// Loads a DataMixture from a JSON file.
    /// </summary>
    public static FSharpResult<Types.DataMixture, Types.CyvivexError> loadDataMixtureConfig(string path)
    {
      // Errors are tagged data-mixture, which lets callers tell which config failed.
      if (!File.Exists(path))
      {
        return FSharpResult<Types.DataMixture, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("data-mixture", $"File not found: {path}"));
      }
      try
      {
        string text = File.ReadAllText(path);
        return FSharpResult<Types.DataMixture, Types.CyvivexError>.NewOk(JsonSerializer.Deserialize<Types.DataMixture>(text, jsonOptions));
      }
      catch (Exception e)
      {
        Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
        Exception ex2 = ex;
        return FSharpResult<Types.DataMixture, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("data-mixture", ex2.Message));
      }
    }

    /// <summary>
    /// Exposes the startup regex that matches runs of one or more whitespace characters.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Regex regExSpattern
    {
      get
      {
        return Startup.Config.whitespacePattern;
      }
    }

    /// <summary>
    /// Validates a ModelConfig, returning Error with a message if any
    /// invariant is violated. Should be called before model construction.
    /// </summary>
    internal static FSharpResult<Types.ModelConfig, Types.CyvivexError> validateModelConfig(Types.ModelConfig config, Unit unitVar)
    {
      // The checks run in order and the first failure is returned. A config with both NumKvHeads
      // and NumLayers at zero reports only NumKvHeads.
      if (config.NumKvHeads <= 0)
      {
        return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>($"NumKvHeads must be positive, got %P()", new object[]{config.NumKvHeads}, (Type[])null))));
      }
      if (config.NumLayers <= 0)
      {
        return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>($"NumLayers must be positive, got %P()", new object[]{config.NumLayers}, (Type[])null))));
      }
      if (config.ContextLength <= 0)
      {
        return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>($"ContextLength must be positive, got %P()", new object[]{config.ContextLength}, (Type[])null))));
      }
      if (config.FfnHiddenDim <= 0)
      {
        return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>($"FfnHiddenDim must be positive, got %P()", new object[]{config.FfnHiddenDim}, (Type[])null))));
      }
      // The modulus needs a nonzero NumHeads, which is not checked in this method, so callers must
      // make sure it is positive first, as loadModelConfigFile does. For example, EmbDim 768 with
      // 12 heads leaves remainder 0 and passes, while 770 leaves remainder 2 and fails.
      if (config.EmbDim % config.NumHeads != 0)
      {
        return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<int, int>>($"EmbDim (%P()) must be divisible by NumHeads (%P())", new object[]{config.EmbDim, config.NumHeads}, (Type[])null))));
      }
      FSharpValueOption<Types.MoeConfig> fSharpValueOption = config.MoeConfig;
      // The MoE section is optional. When it is present its own Validate runs, but its return
      // value is not examined, so the config comes back Ok unless that call throws.
      if (fSharpValueOption.IsValueSome)
      {
        fSharpValueOption.Item.Validate();
      }
      return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewOk(config);
    }

    /// <summary>
    /// Loads a ModelConfig from a JSON file with validation.
    /// Lenient: unknown fields are ignored.
    /// </summary>
    internal static FSharpResult<Types.ModelConfig, Types.CyvivexError> loadModelConfigFile(FSharpOption<string> path, Unit unitVar)
    {
      // Expects Some; loadModelConfig calls this only after checking the option.
      FSharpOption<string> val = (FSharpOption<string>)path;
      string text = val.Value;
      if (!File.Exists(text))
      {
        return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", $"File not found: {text}"));
      }
      try
      {
        string text2 = File.ReadAllText(text);
        Types.ModelConfig modelConfig = JsonSerializer.Deserialize<Types.ModelConfig>(text2, jsonOptions);
        FSharpResult<Types.ModelConfig, Types.CyvivexError> result;
        // VocabSize, EmbDim and NumHeads are checked before validateModelConfig, which divides by
        // NumHeads. Any exception from that call is also caught below and reported under
        // model-config.
        if (modelConfig.VocabSize <= 0)
        {
          result = FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>($"VocabSize must be positive, got %P()", new object[]{modelConfig.VocabSize}, (Type[])null))));
        }
        else if (modelConfig.EmbDim <= 0)
        {
          result = FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>($"EmbDim must be positive, got %P()", new object[]{modelConfig.EmbDim}, (Type[])null))));
        }
        else if (modelConfig.NumHeads <= 0)
        {
          result = FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>($"NumHeads must be positive, got %P()", new object[]{modelConfig.NumHeads}, (Type[])null))));
        }
        else
        {
          result = validateModelConfig(modelConfig, null);
        }
        return result;
      }
      catch (Exception e)
      {
        Exception ex = (e is RuntimeWrappedException) ? ((RuntimeWrappedException)(object)e).WrappedException as Exception : e;
        Exception ex2 = ex;
        return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig("model-config", ex2.Message));
      }
    }

    /// <summary>
    /// Loads a ModelConfig from the given file with validation. Without a path the small model
    /// preset is used, as loadTrainingConfig falls back to its preset.
    /// </summary>
    public static FSharpResult<Types.ModelConfig, Types.CyvivexError> loadModelConfig(FSharpOption<string> path)
    {
      // With no path the small model preset is returned directly, without passing through
      // validateModelConfig.
      if (path != (FSharpOption<string>)null)
      {
        return loadModelConfigFile(path, null);
      }
      return FSharpResult<Types.ModelConfig, Types.CyvivexError>.NewOk(global::Cyvivex.StartupCode.Types.modelSmall);
    }

    /// <summary>
    /// Closure used by addMcpServer as its filter predicate; it holds the server being added.
    /// </summary>
    [Serializable]
    internal sealed class IsOtherServer : FSharpFunc<Types.McpServerConfig, bool>
    {
      public Types.McpServerConfig server;

      [DebuggerNonUserCode]
      internal IsOtherServer(Types.McpServerConfig server)
      {
        this.server = server;
      }

      public override bool Invoke(Types.McpServerConfig c)
      {
        // string.Equals compares ordinally and is case-sensitive, so names that differ only in
        // case count as different servers and both are kept.
        return !string.Equals(c.Name, server.Name);
      }
    }
  }
}
