// STAND-IN: a stdio MCP server with one tool, web_search, for local runs and tests. There is no web here:
// it searches the text files of a folder given at start and returns the best matches by term overlap,
// each as a text block with a title, the file's path as URL, and a snippet.
// Start: dotnet run --project stubs/McpSearch -- <folder>
using System.ComponentModel;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace McpSearch;

public static class Program
{
    internal static string Folder = ".";

    public static async Task Main(string[] args)
    {
        Folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
        var builder = Host.CreateApplicationBuilder();
        // stdout carries the protocol, so logs go to stderr only.
        builder.Logging.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace);
        builder.Services.AddMcpServer().WithStdioServerTransport().WithTools<SearchTool>();
        await builder.Build().RunAsync();
    }
}

[McpServerToolType]
public sealed class SearchTool
{
    [McpServerTool(Name = "web_search"), Description("Search the web and return result titles, URLs and snippets")]
    public static CallToolResult WebSearch(
        [Description("The search query")] string query,
        [Description("How many results to return (default 5)")] int? max_results = null)
    {
        var terms = Terms(query ?? "").Distinct().ToList();
        if (terms.Count == 0)
            return new CallToolResult { IsError = true, Content = [new TextContentBlock { Text = "The query is empty." }] };

        var hits = Directory.EnumerateFiles(Program.Folder, "*", SearchOption.AllDirectories)
            .Where(f => !File.ReadAllBytes(f).Contains((byte)0))
            .Select(f => (File: f, Text: File.ReadAllText(f)))
            .Select(d => (d.File, d.Text, Score: Terms(d.Text).Where(terms.Contains).Distinct().Count()))
            .Where(d => d.Score > 0)
            .OrderByDescending(d => d.Score).ThenBy(d => d.File, StringComparer.Ordinal)
            .Take(Math.Max(1, max_results ?? 5))
            .ToList();
        if (hits.Count == 0)
            return new CallToolResult { Content = [new TextContentBlock { Text = "No results for: " + query }] };

        return new CallToolResult
        {
            Content = hits.Select(h => (ContentBlock)new TextContentBlock
            {
                Text = $"Title: {Title(h.File, h.Text)}\nURL: file://{h.File}\nSnippet: {Snippet(h.Text, terms)}",
            }).ToList(),
        };
    }

    private static IEnumerable<string> Terms(string text) =>
        Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}]+").Select(m => m.Value);

    private static string Title(string file, string text)
    {
        var first = text.Split('\n').Select(l => l.Trim().TrimStart('#').Trim()).FirstOrDefault(l => l.Length > 0);
        return first ?? Path.GetFileNameWithoutExtension(file);
    }

    /// The 200 characters around the first query term in the text.
    private static string Snippet(string text, List<string> terms)
    {
        var flat = Regex.Replace(text, @"\s+", " ").Trim();
        var lower = flat.ToLowerInvariant();
        int at = terms.Select(t => lower.IndexOf(t, StringComparison.Ordinal)).Where(i => i >= 0).DefaultIfEmpty(0).Min();
        int start = Math.Max(0, at - 60);
        return flat.Substring(start, Math.Min(200, flat.Length - start));
    }
}
