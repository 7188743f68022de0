using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cyvivex.StartupCode
{
    internal static class Pruning
    {
        internal static readonly JsonSerializerOptions jsonSerializerOptions;
        internal static readonly JsonSerializerOptions indentedOptions;
        internal static JsonSerializerOptions ops;
        internal static int pts;

        static Pruning()
        {
            ops = new JsonSerializerOptions();
            // These settings must be set before the options are first used to serialize, since
            // System.Text.Json then locks them and setters throw.
            Cyvivex.Pruning.fnt.WriteIndented = true;
            // This field refers to the same object, not a copy.
            indentedOptions = Cyvivex.Pruning.fnt;
            // Unions are written with the case name under "Case" inside the object. Options become
            // unwrapped values, and fieldless and single-case unions are written bare.
            Cyvivex.Pruning.fns.Converters.Add(new JsonFSharpConverter(
                JsonUnionEncoding.InternalTag
                    | JsonUnionEncoding.UnwrapFieldlessTags
                    | JsonUnionEncoding.UnwrapOption
                    | JsonUnionEncoding.UnwrapSingleCaseUnions,
                "Case",
                "Fields"));
            Cyvivex.Pruning.fns.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            Cyvivex.Pruning.fns.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            Cyvivex.Pruning.fns.UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip;
            jsonSerializerOptions = Cyvivex.Pruning.fns;
        }
    }
}
