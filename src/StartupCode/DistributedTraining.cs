/*
 * Builds shared System.Text.Json settings once, when the class is first used: an indented variant
 * and one for F# types, alongside a separate default options instance and a port value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cyvivex.StartupCode
{
    internal static class DistributedTraining
    {
        internal static readonly JsonSerializerOptions optionsJ = CreateOptionsJ();

        internal static readonly JsonSerializerOptions options = CreateOptions();

        internal static JsonSerializerOptions tty = new JsonSerializerOptions();

        /// <summary>
        /// Defaults to 0 until some code assigns it.
        /// </summary>
        internal static int port;

        private static JsonSerializerOptions CreateOptionsJ()
        {
            var o = new JsonSerializerOptions();
            o.WriteIndented = true;
            return o;
        }

        private static JsonSerializerOptions CreateOptions()
        {
            var o = new JsonSerializerOptions();
            // Unions serialize with the case name under "Case"; single-case unions and options are
            // written as their inner value rather than as a wrapper object.
            var jf = new JsonFSharpConverter(
                JsonUnionEncoding.InternalTag
                | JsonUnionEncoding.NamedFields
                | JsonUnionEncoding.UnwrapSingleCaseUnions
                | JsonUnionEncoding.UnwrapOption,
                "Case",
                "Fields",
                null,
                null,
                false,
                false,
                false,
                JsonFSharpTypes.All,
                false,
                null);
            o.Converters.Add(jf);
            // Null properties are left out when writing, and JSON members with no matching
            // property are ignored on read instead of failing.
            o.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            o.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            o.UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip;
            return o;
        }
    }
}
