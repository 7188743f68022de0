/*
 * Builds the JSON serializer options and a whitespace regex once, in the static constructor, for
 * the Config module to read.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Cyvivex.Startup
{
  /// <summary>
  /// Startup values for the Cyvivex.Config module, built once in the static constructor.
  /// </summary>
  internal static class Config
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly JsonSerializerOptions jsonOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly JsonSerializerOptions indentedJsonOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static JsonSerializerOptions baseJsonOptions;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Regex whitespacePattern;

    static Config()
    {
      // One options object is created and assigned to all three fields. That is why
      // indentedJsonOptions, assigned before WriteIndented is set, still gets indentation and the
      // F# converter.
      baseJsonOptions = new System.Text.Json.JsonSerializerOptions();
      baseJsonOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
      indentedJsonOptions = baseJsonOptions;
      baseJsonOptions.WriteIndented = true;
      baseJsonOptions.Converters.Add(new System.Text.Json.Serialization.JsonFSharpConverter());
      jsonOptions = baseJsonOptions;
      // Matches runs of one or more whitespace characters.
      whitespacePattern = new Regex("\\s+");
    }
  }
}
