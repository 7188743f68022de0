/*
 * Holds a compiled pattern for [SEARCH: ...] tags and a shared counter.
 */
namespace Cyvivex.LLM;

internal static class WebSearch {
    /// <summary>
    /// Group 1 captures text after the colon up to the first closing bracket.
    /// </summary>
    internal static readonly System.Text.RegularExpressions.Regex SearchTagPattern =
        new("\\[SEARCH:\\s*([^\\]]+)\\]", System.Text.RegularExpressions.RegexOptions.Compiled);

    internal static int SearchCount;
}
