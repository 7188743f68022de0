using System;
using System.IO;
using System.Text.Json;
using Microsoft.FSharp.Core;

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
    internal static readonly JsonSerializerOptions foc = new JsonSerializerOptions();

    /// <summary>Options for human-readable, indented output.</summary>
    internal static readonly JsonSerializerOptions fod = new JsonSerializerOptions();

    /// <summary>Reads checkpoint.json (the metadata written next to the weights).</summary>
    public static Types.CheckpointMetadata loadMetadata(string metadataPath)
    {
      return JsonSerializer.Deserialize<Types.CheckpointMetadata>(File.ReadAllText(metadataPath), Startup.Checkpoint.jsonSerializerOptions);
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
