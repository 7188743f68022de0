using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class McpClient
{
    /// <summary>
    /// Add a tool to the registry under its name. A tool with the same name replaces the earlier
    /// one.
    /// </summary>
    public static ToolRegistry addTool(Types.McpToolDefinition tool, ToolRegistry registry)
    {
        return new ToolRegistry(registry.Tools.Add(tool.Name, tool));
    }

    /// <summary>
    /// Parse a tool call block such as {"name": "search", "arguments": {...}}. The arguments are
    /// kept as their raw JSON text. Text that is not such an object, or has no name, gives None.
    /// </summary>
    internal static FSharpOption<Types.ToolCallInfo> parseToolCallJson(string text)
    {
        try
        {
            using var doc = JsonDocument.Parse(text.Trim());
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("name", out var name)
                || name.ValueKind != JsonValueKind.String
                || string.IsNullOrWhiteSpace(name.GetString()))
            {
                return null;
            }
            var arguments = root.TryGetProperty("arguments", out var args) ? args.GetRawText() : "{}";
            return FSharpOption<Types.ToolCallInfo>.Some(new Types.ToolCallInfo(name.GetString(), arguments));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Turn a JSON object into call parameters: strings, numbers, booleans and nulls become plain
    /// values, nested objects and arrays stay as JSON elements. A JSON value that is not an object
    /// gives an empty dictionary; malformed JSON throws.
    /// </summary>
    internal static IReadOnlyDictionary<string, object> parseArgumentsJson(string json, Unit unitVar)
    {
        var result = new Dictionary<string, object>();
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
        {
            return result;
        }
        foreach (var prop in root.EnumerateObject())
        {
            var value = prop.Value;
            result[prop.Name] = value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.TryGetInt64(out var l) ? l : value.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => value.Clone(),
            };
        }
        return result;
    }
}
