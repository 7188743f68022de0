using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// Built-in tool definitions for provider-native tool loops
    public static class BuiltInTools
    {
        /// Tool definition for webpage fetching
        public static Types.McpToolDefinition webFetchToolDefinition { get; } = new Types.McpToolDefinition(
            "web_fetch",
            "Fetch content from a URL and return the page text",
            """
            {
              "type": "object",
              "properties": {
                "url": {
                  "type": "string",
                  "description": "The URL to fetch content from"
                }
              },
              "required": ["url"]
            }
            """,
            "cyvivex-builtin");

        /// Tool definition for Wikipedia search
        public static Types.McpToolDefinition wikipediaSearchToolDefinition { get; } = new Types.McpToolDefinition(
            "wikipedia_search",
            "Search Wikipedia for a topic. Supports language selection via ISO 639-1 code.",
            """
            {
              "type": "object",
              "properties": {
                "query": {
                  "type": "string",
                  "description": "The search term to look up on Wikipedia"
                },
                "language": {
                  "type": "string",
                  "description": "ISO 639-1 language code (e.g. en, fi, es). Defaults to en.",
                  "default": "en"
                }
              },
              "required": ["query"]
            }
            """,
            "cyvivex-builtin");

        /// Build the search URL for Wikipedia
        public static string buildWikipediaUrl(string languageCode, string query)
        {
            // A blank or null code falls back to "en". Other codes are trimmed and lowercased,
            // e.g. " FI " gives "fi.wikipedia.org".
            string lang =
                string.IsNullOrWhiteSpace(languageCode) ? "en"
                : languageCode.Trim().ToLowerInvariant();
            if (!validLangCodeRegex.IsMatch(lang))
                lang = "en";
            // Spaces become underscores before escaping, so "New York" yields "/wiki/New_York"
            // instead of "New%20York". The query must not be null, since Trim is called on it.
            return "https://" + lang + ".wikipedia.org/wiki/" + Uri.EscapeDataString(query.Trim().Replace(' ', '_'));
        }

        /// Build the API search URL for Wikipedia search to discover relevant articles
        public static string buildWikipediaApiUrl(string languageCode, string query)
        {
            string lang =
                string.IsNullOrWhiteSpace(languageCode) ? "en"
                : languageCode.Trim().ToLowerInvariant();
            if (!validLangCodeRegex.IsMatch(lang))
                lang = "en";
            // Spaces are kept here and escaped as %20, because srsearch takes a free-text search
            // term, not an article title.
            string escapedQuery = Uri.EscapeDataString(query.Trim());
            return $"https://{lang}.wikipedia.org/w/api.php?action=query&list=search&srsearch={escapedQuery}&format=json";
        }

        /// Tool definition for NuGet package search
        public static Types.McpToolDefinition nugetSearchToolDefinition { get; } = new Types.McpToolDefinition(
            "nuget_search",
            "Search for .NET packages on NuGet (nuget.org)",
            """
            {
              "type": "object",
              "properties": {
                "query": {
                  "type": "string",
                  "description": "The search term to look up on NuGet package registry"
                }
              },
              "required": ["query"]
            }
            """,
            "cyvivex-builtin");

        /// Build the HTML search URL for NuGet
        public static string buildNugetSearchUrl(string query)
        {
            return "https://www.nuget.org/packages?q=" + Uri.EscapeDataString(query.Trim());
        }

        /// Build the API search URL for NuGet find packages endpoint (for discovering package IDs)
        public static string buildNugetApiUrl(string query)
        {
            // take=10 caps the response at ten packages.
            return "https://azuresearch-usnc.nuget.org/query?q=" + Uri.EscapeDataString(query.Trim()) + "&take=10";
        }

        /// Tool definition for npm package search
        public static Types.McpToolDefinition npmSearchToolDefinition { get; } = new Types.McpToolDefinition(
            "npm_search",
            "Search for JavaScript/TypeScript packages on npm (npmjs.com)",
            """
            {
              "type": "object",
              "properties": {
                "query": {
                  "type": "string",
                  "description": "The search term to look up on npm package registry"
                }
              },
              "required": ["query"]
            }
            """,
            "cyvivex-builtin");

        /// Build the HTML search URL for npm
        public static string buildNpmSearchUrl(string query)
        {
            return "https://www.npmjs.com/search?q=" + Uri.EscapeDataString(query.Trim());
        }

        /// Build the API search URL for npm registry search (REST API, no auth required)
        public static string buildNpmApiUrl(string query)
        {
            return "https://registry.npmjs.org/-/v1/search?text=" + Uri.EscapeDataString(query.Trim());
        }

        /// Tool definition for GitHub code search
        public static Types.McpToolDefinition githubSearchToolDefinition { get; } = new Types.McpToolDefinition(
            "github_search",
            "Search for source code, repositories, or issues on GitHub",
            """
            {
              "type": "object",
              "properties": {
                "query": {
                  "type": "string",
                  "description": "The search term to look up on GitHub"
                },
                "scope": {
                  "type": "string",
                  "description": "Search scope: repositories, code, or issues. Defaults to repositories.",
                  "enum": ["repositories", "code", "issues"],
                  "default": "repositories"
                }
              },
              "required": ["query"]
            }
            """,
            "cyvivex-builtin");

        /// Build the GitHub web search URL
        public static string buildGitHubSearchUrl(string scope, string query)
        {
            // A blank scope defaults to "repositories", as the tool schema does. Other values are
            // trimmed and lowercased.
            string searchType = string.IsNullOrWhiteSpace(scope) ? "repositories" : scope.Trim().ToLowerInvariant();
            return "https://github.com/search?q=" + Uri.EscapeDataString(query.Trim()) + "&type=" + searchType;
        }

        /// Build the GitHub API search URL for repositories, code, or issues
        public static string buildGitHubApiUrl(string scope, string query)
        {
            string searchType = string.IsNullOrWhiteSpace(scope) ? "repositories" : scope.Trim().ToLowerInvariant();
            return "https://api.github.com/search/" + searchType + "?q=" + Uri.EscapeDataString(query.Trim());
        }

        /// Comprehensive list of all built-in tools
        public static FSharpList<Types.McpToolDefinition> allBuiltInTools { get; } =
            ListModule.OfArray(new[]
            {
                webFetchToolDefinition,
                wikipediaSearchToolDefinition,
                nugetSearchToolDefinition,
                npmSearchToolDefinition,
                githubSearchToolDefinition
            });

        /// Check if a tool is built-in
        public static bool isBuiltInTool(string name)
        {
            foreach (var t in allBuiltInTools)
            {
                // This is an ordinal, case-sensitive comparison, so "Web_Fetch" does not match
                // "web_fetch". A null name returns false.
                if (string.Equals(t.Name, name))
                    return true;
            }
            return false;
        }

        /// Valid ISO 639-1 language code: two or three lowercase ASCII letters.
        internal static Regex validLangCodeRegex { get; } = new Regex(@"^[a-z]{2,3}$", RegexOptions.Compiled);

        /// Discover the knowledge base file for a given language code.
        /// Returns the path to the language-specific file, or falls back to en.md.
        /// If data/agent-skills/ doesn't exist, returns None to indicate built-in default should be used.
        /// Language codes must match ^[a-z]{2,3}$ to prevent path traversal.
        public static FSharpOption<string> discoverSkillGuide(string languageCode)
        {
            // The path depends on the process's current working directory, not on where the
            // assembly lives, so a different working directory can switch the result to None.
            string skillDir = Path.Combine(Directory.GetCurrentDirectory(), "data", "agent-skills");
            // A missing directory returns None before the language code is looked at at all.
            if (!Directory.Exists(skillDir))
                return FSharpOption<string>.None;

            // Lowercasing happens before the regex check, so " FI " is accepted as "fi". A code
            // that fails the check, such as "en-US" or "../x", returns None instead of falling
            // back to English.
            string lang =
                string.IsNullOrWhiteSpace(languageCode) ? "en"
                : languageCode.Trim().ToLowerInvariant();

            // Validate language code to prevent path traversal
            if (!validLangCodeRegex.IsMatch(lang))
                return FSharpOption<string>.None;

            string langFilePath = Path.Combine(skillDir, lang + ".md");
            // The language-specific file wins. en.md is tried only when it is absent, and None
            // comes back only when neither exists.
            if (File.Exists(langFilePath))
                return FSharpOption<string>.Some(langFilePath);

            // Fallback to English
            string enFilePath = Path.Combine(skillDir, "en.md");
            if (File.Exists(enFilePath))
                return FSharpOption<string>.Some(enFilePath);

            return FSharpOption<string>.None;
        }
    }
}
