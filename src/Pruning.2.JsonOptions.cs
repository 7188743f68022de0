using System.Text.Json;

namespace Cyvivex;

public static partial class Pruning
{
    /// <summary>Options the start-up holder o.ad.Pruning configures with the F# converters.</summary>
    internal static readonly JsonSerializerOptions fns = new JsonSerializerOptions();

    /// <summary>Options the start-up holder o.ad.Pruning makes indented.</summary>
    internal static readonly JsonSerializerOptions fnt = new JsonSerializerOptions();

    private static JsonSerializerOptions _jsonOptions => global::o.ad.Pruning.jsonSerializerOptions;

    private static JsonSerializerOptions _secondaryJsonOptions => global::o.ad.Pruning.indentedOptions;

    private static JsonSerializerOptions _activeJsonOptions
    {
        get => global::o.ad.Pruning.ops;
        set => global::o.ad.Pruning.ops = value;
    }
}
