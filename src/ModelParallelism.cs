/*
 * Builds shared System.Text.Json settings: one options instance for camelCase output with F# type
 * support, and one for indented output.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cyvivex;

static partial class ModelParallelism
{
    internal static readonly JsonSerializerOptions jsonOpts;

    internal static readonly JsonSerializerOptions jsonOptsFormatted;

    internal static JsonSerializerOptions jsonOptsFormatted2;

    internal static int currentDevice = 0;

    internal static readonly JsonSerializerOptions OptionsSource = new();

    internal static readonly JsonSerializerOptions FormattedOptionsSource = new();
    /// <summary>
    /// Field initializers run before this body, so both source instances already exist; jsonOpts
    /// and jsonOptsFormatted alias them rather than copy them.
    /// </summary>
    static ModelParallelism()
    {
        jsonOptsFormatted2 = new();
        ModelParallelism.FormattedOptionsSource.WriteIndented = true;
        jsonOptsFormatted = ModelParallelism.FormattedOptionsSource;
        // Unions are written with an internal "Case" tag and a "Fields" member.
        ModelParallelism.OptionsSource.Converters.Add(new JsonFSharpConverter(JsonUnionEncoding.InternalTag | JsonUnionEncoding.UnwrapFieldlessTags | JsonUnionEncoding.UnwrapOption | JsonUnionEncoding.UnwrapSingleCaseUnions, "Case", "Fields", null, null, false, false, false, JsonFSharpTypes.All, false, null));
        ModelParallelism.OptionsSource.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        jsonOpts = ModelParallelism.OptionsSource;
    }
}
