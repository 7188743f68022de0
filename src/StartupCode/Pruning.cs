/*
 * Configures two shared JsonSerializerOptions objects from Cyvivex.Pruning once, then exposes them
 * here next to a fresh default instance.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cyvivex.StartupCode
{
    internal static class Pruning
    {
        internal static readonly JsonSerializerOptions jsonSerializerOptions;
        internal static readonly JsonSerializerOptions indentedOptions;
        internal static JsonSerializerOptions ops;
        internal static int init;

        static Pruning()
        {
            ops = new JsonSerializerOptions();
            // Options lock after their first use, so this setup must run before any serialization.
            Cyvivex.Pruning.indentedJsonOptions.WriteIndented = true;
            indentedOptions = Cyvivex.Pruning.indentedJsonOptions;
            // F# unions are tagged with "Case", and options and single-case unions are written as
            // their inner value.
            Cyvivex.Pruning.fsharpJsonOptions.Converters.Add(new JsonFSharpConverter(
                JsonUnionEncoding.InternalTag
                    | JsonUnionEncoding.UnwrapFieldlessTags
                    | JsonUnionEncoding.UnwrapOption
                    | JsonUnionEncoding.UnwrapSingleCaseUnions,
                "Case",
                "Fields"));
            // Null properties are left out on write, and unknown properties are skipped on read.
            Cyvivex.Pruning.fsharpJsonOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            Cyvivex.Pruning.fsharpJsonOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            Cyvivex.Pruning.fsharpJsonOptions.UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip;
            // Holds a reference, so both names point to one object.
            jsonSerializerOptions = Cyvivex.Pruning.fsharpJsonOptions;
        }
    }
}
