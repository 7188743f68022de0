using System.Text.Json;

namespace Cyvivex;

public static partial class Pruning
{
    /// <summary>Options the start-up holder Cyvivex.StartupCode.Pruning configures with the F# converters.</summary>
    internal static readonly JsonSerializerOptions fsharpJsonOptions = new JsonSerializerOptions();

    /// <summary>Options the start-up holder Cyvivex.StartupCode.Pruning makes indented.</summary>
    internal static readonly JsonSerializerOptions indentedJsonOptions = new JsonSerializerOptions();

    private static JsonSerializerOptions _jsonOptions => global::Cyvivex.StartupCode.Pruning.jsonSerializerOptions;

    private static JsonSerializerOptions _secondaryJsonOptions => global::Cyvivex.StartupCode.Pruning.indentedOptions;

    private static JsonSerializerOptions _activeJsonOptions
    {
        get => global::Cyvivex.StartupCode.Pruning.ops;
        set => global::Cyvivex.StartupCode.Pruning.ops = value;
    }
}
