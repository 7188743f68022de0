/*
 * Holds the shared empty ToolRegistry that McpClient.emptyRegistry returns.
 */
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex.StartupCode
{
    internal static class McpClient
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Cyvivex.McpClient.ToolRegistry emptyRegistry;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int init;

        static McpClient()
        {
            // Built once in the static constructor from an empty map, so every read of
            // emptyRegistry returns this same instance.
            emptyRegistry = new global::Cyvivex.McpClient.ToolRegistry(MapModule.Empty<string, global::Cyvivex.Types.McpToolDefinition>());
        }
    }
}
