using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;
using TorchSharp.PyBridge;

namespace Cyvivex
{
  /// <summary>
  /// Checkpoint module: the JSON options shared by checkpoint reading and writing (configured once
  /// by its start-up holder, Startup/checkpoint.cs), the export-package settings, and the
  /// save/load functions.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Checkpoint
  {
    /// <summary>Options for checkpoint.json: F# unions, camelCase names, None left out.</summary>
    internal static readonly JsonSerializerOptions fsharpJsonOptions = new JsonSerializerOptions();

    /// <summary>Options for human-readable, indented output.</summary>
    internal static readonly JsonSerializerOptions indentedJsonOptions = new JsonSerializerOptions();

    /// <summary>Reads checkpoint.json (the metadata written next to the weights).</summary>
    public static Types.CheckpointMetadata loadMetadata(string metadataPath)
    {
      return JsonSerializer.Deserialize<Types.CheckpointMetadata>(File.ReadAllText(metadataPath), Startup.Checkpoint.jsonSerializerOptions);
    }

    /// <summary>
    /// Writes a checkpoint into checkpointDir: checkpoint.json (the metadata, written with fsharpJsonOptions),
    /// model.safetensors (the model's state_dict) and optimizer.pt (the optimizer state, read back
    /// on --resume). Earlier files of the same names are replaced.
    /// </summary>
    public static void saveCheckpoint(string checkpointDir, Model.CyvivexModel model, OptimizerHelper optimizer, Types.CheckpointMetadata metadata)
    {
      Directory.CreateDirectory(checkpointDir);
      model.save_safetensors(Path.Combine(checkpointDir, "model.safetensors"));
      if (optimizer != null)
      {
        optimizer.save_py(Path.Combine(checkpointDir, "optimizer.pt"));
      }
      File.WriteAllText(Path.Combine(checkpointDir, "checkpoint.json"), JsonSerializer.Serialize(metadata, Startup.Checkpoint.jsonSerializerOptions));
    }

    /// <summary>
    /// Builds the model from the ModelConfig of checkpointDir/checkpoint.json, loads
    /// model.safetensors into it and moves it to device.
    /// </summary>
    public static Tuple<Model.CyvivexModel, Types.CheckpointMetadata> load(string checkpointDir, torch.Device device)
    {
      Types.CheckpointMetadata metadata = loadMetadata(Path.Combine(checkpointDir, "checkpoint.json"));
      var model = new Model.CyvivexModel("cyvivex", metadata.ModelConfig);
      model.load_safetensors(Path.Combine(checkpointDir, "model.safetensors"));
      model.to(device);
      return Tuple.Create(model, metadata);
    }

    /// <summary>
    /// Loads checkpointDir/optimizer.pt into optimizer. Returns false when the checkpoint holds
    /// no optimizer state.
    /// </summary>
    public static bool loadOptimizerState(string checkpointDir, OptimizerHelper optimizer)
    {
      string path = Path.Combine(checkpointDir, "optimizer.pt");
      if (!File.Exists(path))
      {
        return false;
      }
      optimizer.load_py(path);
      return true;
    }

    /// <summary>Tensor count and parameter count from the header of a safetensors file.</summary>
    internal static Tuple<int, long> countSafetensorsParameters(string path)
    {
      using (var stream = File.OpenRead(path))
      using (var reader = new BinaryReader(stream))
      {
        long headerLength = reader.ReadInt64();
        byte[] header = reader.ReadBytes((int)headerLength);
        using (JsonDocument doc = JsonDocument.Parse(header))
        {
          int tensors = 0;
          long parameters = 0L;
          foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
          {
            if (entry.Name == "__metadata__")
            {
              continue;
            }
            tensors++;
            parameters += entry.Value.GetProperty("shape").EnumerateArray().Aggregate(1L, (acc, d) => acc * d.GetInt64());
          }
          return Tuple.Create(tensors, parameters);
        }
      }
    }

    /// <summary>
    /// Prints what a checkpoint holds: training state from checkpoint.json, the model shape from
    /// its ModelConfig, and the parameter count read from model.safetensors. A folder without
    /// checkpoint.json throws (the caller reports it).
    /// </summary>
    public static void printCheckpointInfo(string checkpointDir)
    {
      string metadataPath = Path.Combine(checkpointDir, "checkpoint.json");
      if (!File.Exists(metadataPath))
      {
        throw new FileNotFoundException($"checkpoint.json not found in {checkpointDir}", metadataPath);
      }
      Types.CheckpointMetadata m = loadMetadata(metadataPath);
      Types.ModelConfig c = m.ModelConfig;
      Console.WriteLine($"Checkpoint: {checkpointDir}");
      Console.WriteLine($"  Step:              {m.TrainingStep}");
      Console.WriteLine($"  Epoch:             {m.Epoch}");
      Console.WriteLine(FormattableString.Invariant($"  Learning rate:     {m.LearningRate:G4}"));
      Console.WriteLine(FormattableString.Invariant($"  Train loss:        {m.TrainLoss:F4}"));
      if (m.ValidLoss.IsSome)
      {
        Console.WriteLine(FormattableString.Invariant($"  Valid loss:        {m.ValidLoss.Value:F4}"));
      }
      Console.WriteLine($"  Stage:             {m.FineTuningStage}");
      Console.WriteLine($"  Mixed precision:   {m.EffectiveMixedPrecision}");
      Console.WriteLine($"  Saved:             {m.Timestamp:u}");
      Console.WriteLine($"  Runtime:           {m.RuntimeVersion}");
      Console.WriteLine($"  Cyvivex version:   {m.CyvivexVersion}");
      if (m.BaseCheckpointPath != null)
      {
        Console.WriteLine($"  Base checkpoint:   {m.BaseCheckpointPath.Value}");
      }
      Console.WriteLine("Model:");
      Console.WriteLine($"  Layers:            {c.NumLayers}");
      Console.WriteLine($"  Embedding dim:     {c.EmbDim}");
      Console.WriteLine($"  Heads:             {c.NumHeads} (KV heads: {c.NumKvHeads})");
      Console.WriteLine($"  FFN hidden dim:    {c.FfnHiddenDim}");
      Console.WriteLine($"  Vocabulary size:   {c.VocabSize}");
      Console.WriteLine($"  Context length:    {c.ContextLength}");
      Console.WriteLine($"  Attention:         {c.AttentionType}");
      Console.WriteLine($"  Norm / activation: {c.NormType} / {c.ActivationType}");
      Console.WriteLine($"  Weight tying:      {c.WeightTying}");
      if (c.MoeConfig.IsSome)
      {
        Console.WriteLine($"  MoE:               {c.MoeConfig.Value}");
      }
      string weightsPath = Path.Combine(checkpointDir, "model.safetensors");
      if (File.Exists(weightsPath))
      {
        Tuple<int, long> counts = countSafetensorsParameters(weightsPath);
        Console.WriteLine($"  Parameters:        {counts.Item2:N0} in {counts.Item1} tensors ({new FileInfo(weightsPath).Length / 1048576.0:F1} MB)");
      }
      else
      {
        Console.WriteLine("  Parameters:        model.safetensors not found");
      }
      Console.WriteLine($"  Optimizer state:   {(File.Exists(Path.Combine(checkpointDir, "optimizer.pt")) ? "yes" : "no")}");
    }

    /// <summary>Which ONNX model, if any, export-package writes next to the checkpoint.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class PackageOnnxMode : Types.StructuralUnion<PackageOnnxMode>
    {
      public static class Tags
      {
        public const int OnnxFloat16 = 0;
        public const int OnnxInt8 = 1;
        public const int OnnxFloat32 = 2;
      }

      private static readonly string[] names = { "OnnxFloat16", "OnnxInt8", "OnnxFloat32" };

      private PackageOnnxMode(int tag) : base(tag) { }

      internal override string CaseName => names[_tag];

      public static PackageOnnxMode OnnxFloat16 { get; } = new PackageOnnxMode(Tags.OnnxFloat16);
      public static PackageOnnxMode OnnxInt8 { get; } = new PackageOnnxMode(Tags.OnnxInt8);
      public static PackageOnnxMode OnnxFloat32 { get; } = new PackageOnnxMode(Tags.OnnxFloat32);

      public bool IsOnnxFloat16 => _tag == Tags.OnnxFloat16;
      public bool IsOnnxInt8 => _tag == Tags.OnnxInt8;
      public bool IsOnnxFloat32 => _tag == Tags.OnnxFloat32;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ExportPackageConfig : Types.StructuralValue<ExportPackageConfig>
    {
      public ExportPackageConfig(bool includeOptimizer, FSharpValueOption<PackageOnnxMode> onnxMode)
      {
        IncludeOptimizer = includeOptimizer;
        OnnxMode = onnxMode;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public bool IncludeOptimizer { get; }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public FSharpValueOption<PackageOnnxMode> OnnxMode { get; }

      internal override object[] Parts() => new object[] { IncludeOptimizer, OnnxMode };

      public override string ToString() => $"{{ IncludeOptimizer = {IncludeOptimizer}; OnnxMode = {OnnxMode} }}";
    }
  }
}
