/*
 * Sets up JSON serializer options held by the F# Checkpoint module once, in a static constructor
 * that runs before any field here is first used. It turns on indentation for the module's indented
 * options and adds union handling and read/write rules to its F# options, then stores both
 * instances in fields. It also builds a default export package config with no ONNX mode.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.FSharp.Core;
using CheckpointModule = global::Cyvivex.Checkpoint;

namespace Cyvivex.Startup
{
    internal static class Checkpoint
    {
        internal static readonly JsonSerializerOptions jsonSerializerOptions;

        internal static readonly JsonSerializerOptions jsonIndentOptions;

        internal static JsonSerializerOptions jsonSerializerIndentOptions;

        internal static readonly CheckpointModule.ExportPackageConfig exportPackageConfig;

        internal static int modifyConfig;

        static Checkpoint()
        {
            // A fresh instance with default settings, unrelated to the module's options.
            jsonSerializerIndentOptions = new JsonSerializerOptions();

            CheckpointModule.indentedJsonOptions.WriteIndented = true;
            // Same instance as indentedJsonOptions, not a copy, so indentation applies to every user of indentedJsonOptions.
            jsonIndentOptions = CheckpointModule.indentedJsonOptions;

            // F# unions carry their case name under "Case" and data under "Fields"; options and
            // single-case unions are written as their inner value.
            CheckpointModule.fsharpJsonOptions.Converters.Add(
                new JsonFSharpConverter(
                    JsonUnionEncoding.InternalTag
                        | JsonUnionEncoding.UnwrapFieldlessTags
                        | JsonUnionEncoding.UnwrapOption
                        | JsonUnionEncoding.UnwrapSingleCaseUnions,
                    unionTagName: "Case",
                    unionFieldsName: "Fields"));
            // Null values are omitted on write, property names are camelCase, unknown properties
            // are skipped on read, and NaN and Infinity are accepted as strings.
            CheckpointModule.fsharpJsonOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            CheckpointModule.fsharpJsonOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            CheckpointModule.fsharpJsonOptions.UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip;
            CheckpointModule.fsharpJsonOptions.NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals;
            // Shares the module's instance, so these settings reach every user of it.
            jsonSerializerOptions = CheckpointModule.fsharpJsonOptions;

            exportPackageConfig = new CheckpointModule.ExportPackageConfig(
                false,
                FSharpValueOption<CheckpointModule.PackageOnnxMode>.ValueNone);
        }
    }
}
