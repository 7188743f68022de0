/*
 * Starts the configured MCP servers in parallel, gathers the tools of the servers that return
 * some, and picks one of those tools for web search. startSearchTool drives the flow: it runs
 * every server's start as a delayed async, then passes the optional results to collectSearchTool.
 * collectSearchTool flattens them into one tool list and one client list and asks
 * trySelectSearchTool for a match. The returned clients belong to the caller, who releases them
 * with disconnectMcpClients.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using ModelContextProtocol.Client;
using static Cyvivex.Types;
using ToolBinding = System.Tuple<Cyvivex.Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>;
using ServerTools = System.Tuple<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Cyvivex.Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>>, ModelContextProtocol.Client.McpClient>;
using SearchSelection = System.Tuple<Microsoft.FSharp.Core.FSharpOption<System.Tuple<Cyvivex.Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>>, Microsoft.FSharp.Collections.FSharpList<ModelContextProtocol.Client.McpClient>>;

namespace Cyvivex;

public static partial class Program
{
    /// <summary>
    /// Delay keeps startMcpServerCore from being called until the async is actually run, so
    /// building the sequence for Parallel starts nothing by itself.
    /// </summary>
    private static FSharpAsync<FSharpOption<ServerTools>> startMcpServer(McpServerConfig server) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
            FuncConvert.FromFunc<Unit, FSharpAsync<FSharpOption<ServerTools>>>(_ => startMcpServerCore(server)));

    /// <summary>
    /// Starts the servers and chooses the search tool among their tools (see collectSearchTool),
    /// with the timeout of its server, 30 s when none was chosen. The caller disconnects the
    /// clients (disconnectMcpClients) when it is done.
    /// </summary>
    private static Tuple<ToolBinding, int, FSharpList<ModelContextProtocol.Client.McpClient>> startSearchTool(FSharpList<McpServerConfig> servers)
    {
        // Parallel keeps input order, so each result lines up with its server; entries may be
        // None, and collectSearchTool drops those.
        var discovered = FSharpAsync.RunSynchronously(FSharpAsync.Parallel(servers.Select(startMcpServer)), null, null);
        var selection = FSharpAsync.RunSynchronously(collectSearchTool(discovered), null, null);
        ToolBinding searchTool = selection.Item1 == null ? null : selection.Item1.Value;
        // First throws if no config has the chosen tool's ServerName; with duplicate names, the
        // first config's timeout wins.
        int toolTimeout = searchTool == null ? 30 : servers.First(s => s.Name == searchTool.Item1.ServerName).TimeoutSeconds;
        return Tuple.Create(searchTool, toolTimeout, selection.Item2);
    }

    private static void disconnectMcpClients(FSharpList<ModelContextProtocol.Client.McpClient> clients)
    {
        foreach (var client in clients)
        {
            // Exceptions are swallowed so that one failing disconnect does not stop the remaining
            // clients from being disconnected.
            try { McpClient.disconnectAsync(client).Wait(); } catch (Exception) { }
        }
    }

    private static FSharpAsync<SearchSelection> collectSearchTool(FSharpOption<ServerTools>[] discovered)
    {
        // Choose with the identity function keeps only the Some values, in their original order.
        FSharpList<ServerTools> started = ArrayModule.ToList(
            ArrayModule.Choose(FuncConvert.FromFunc<FSharpOption<ServerTools>, FSharpOption<ServerTools>>(x => x), discovered));
        FSharpList<ToolBinding> tools = ListModule.Collect(
            FuncConvert.FromFunc<ServerTools, FSharpList<ToolBinding>>(entry => entry.Item1), started);
        // Holds the client of every server that returned tools, not just the chosen one, so the
        // caller can disconnect all of them.
        FSharpList<ModelContextProtocol.Client.McpClient> clients = ListModule.Map(
            FuncConvert.FromFunc<ServerTools, ModelContextProtocol.Client.McpClient>(entry => entry.Item2), started);

        FSharpOption<ToolBinding> selected = trySelectSearchTool(tools);
        if (selected != null)
        {
            ToolBinding found = selected.Value;
            McpToolDefinition definition = found.Item1;
            Console.WriteLine($"[agent] Search tool: {definition.Name} ({definition.Description})");
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
                new SearchSelection(FSharpOption<ToolBinding>.Some(found), clients));
        }

        // The warning is printed only when there are tools but none matched; if there are no tools
        // at all, nothing is printed.
        if (!tools.IsEmpty)
        {
            Console.WriteLine("[agent] Warning: MCP tools were discovered, but none looked like a web-search tool");
        }

        // Both branches wrap values that are already computed, so the returned async does no
        // further work.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
            new SearchSelection(FSharpOption<ToolBinding>.None, clients));
    }
}
