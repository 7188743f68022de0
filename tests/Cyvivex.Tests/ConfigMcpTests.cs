/*
 * Tests the config mcp add and list commands, each against a fresh mcp.json: a stdio server given
 * as command plus comma-separated args, an SSE server given as a URL, and refusal of invalid
 * input.
 */
using System.IO;
using Xunit;

namespace Cyvivex.Tests
{
    public class ConfigMcpTests
    {
        [Fact]
        public void Added_servers_of_both_forms_are_listed()
        {
            var config = Path.Combine(Cli.TempDir(), "mcp.json");
            var (code, output) = Cli.Run("config", "mcp", "add", "--name", "search", "--command", "dotnet",
                "--args", "run,--project,stubs/McpSearch", "--timeout", "45", "--config", config);
            Assert.Equal(0, code);
            Assert.Contains("MCP server 'search' saved to " + config, output);
            Assert.Equal(0, Cli.Run("config", "mcp", "add", "--name", "remote", "--url", "http://localhost:9000/sse", "--config", config).Code);

            (code, output) = Cli.Run("config", "mcp", "list", "--config", config);
            Assert.Equal(0, code);
            Assert.Contains("MCP servers (2):", output);
            // The comma-separated --args value is listed as space-separated words, and the timeout
            // of 45 is kept, while the server added without --timeout shows 30s.
            Assert.Contains("search [stdio: dotnet run --project stubs/McpSearch] timeout=45s", output);
            Assert.Contains("remote [sse: http://localhost:9000/sse] timeout=30s", output);
        }

        [Fact]
        public void Add_without_name_or_with_both_transports_is_refused()
        {
            var config = Path.Combine(Cli.TempDir(), "mcp.json");
            var (code, output) = Cli.Run("config", "mcp", "add", "--command", "x", "--config", config);
            Assert.Equal(1, code);
            // Add without --name fails with code 1.
            Assert.Contains("Error: --name is required", output);
            (code, output) = Cli.Run("config", "mcp", "add", "--name", "a", "--command", "x", "--url", "http://localhost:1", "--config", config);
            Assert.Equal(1, code);
            Assert.Contains("mutually exclusive", output);
            // Neither refused add writes the config file.
            Assert.False(File.Exists(config));
        }

        [Fact]
        public void List_of_a_missing_file_says_none_configured()
        {
            var config = Path.Combine(Cli.TempDir(), "mcp.json");
            var (code, output) = Cli.Run("config", "mcp", "list", "--config", config);
            Assert.Equal(0, code);
            // A missing config file is not an error: list exits 0 and says that none are
            // configured.
            Assert.Contains("No MCP servers configured.", output);
        }
    }
}
