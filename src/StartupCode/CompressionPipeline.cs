/*
 * Builds the process-wide JSON serializer settings once: a fresh default set, an indented set, and
 * a camel-case set that understands F# types. The indented and F# sets are shared instances from
 * Cyvivex.CompressionPipeline, configured in place and then republished here.
 */
namespace Cyvivex.StartupCode;

using System.Text.Json;
using System.Text.Json.Serialization;

internal static class CompressionPipeline
{
    internal static readonly System.Text.Json.JsonSerializerOptions JsonOptions;
    internal static readonly System.Text.Json.JsonSerializerOptions IndentedJsonOptions;
    internal static System.Text.Json.JsonSerializerOptions DefaultJsonOptions;
    internal static int InitializationState;
    static CompressionPipeline()
    {
        DefaultJsonOptions = new System.Text.Json.JsonSerializerOptions();
        Cyvivex.CompressionPipeline.indentedJsonOptions.WriteIndented = true;
        IndentedJsonOptions = Cyvivex.CompressionPipeline.indentedJsonOptions;
        // UnwrapOption writes Some x as plain x.
        Cyvivex.CompressionPipeline.fsharpJsonOptions.Converters.Add(new JsonFSharpConverter(JsonUnionEncoding.InternalTag | JsonUnionEncoding.UnwrapFieldlessTags | JsonUnionEncoding.UnwrapOption | JsonUnionEncoding.UnwrapSingleCaseUnions, "Case", "Fields", null, null, false, false, false, (JsonFSharpTypes)4095, false, null));
        // Because of UnwrapOption, a None value is written as null, so its property is left out.
        Cyvivex.CompressionPipeline.fsharpJsonOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
        Cyvivex.CompressionPipeline.fsharpJsonOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
        // Unknown JSON properties are ignored when reading instead of raising an error.
        Cyvivex.CompressionPipeline.fsharpJsonOptions.UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip;
        CompressionPipeline.JsonOptions = Cyvivex.CompressionPipeline.fsharpJsonOptions;
    }
}
