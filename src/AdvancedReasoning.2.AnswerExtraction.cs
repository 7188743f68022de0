using System;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class AdvancedReasoning
{
    /// <summary>
    /// The final answer of a generation, for voting: the text after the last "Answer:" or "####"
    /// marker when there is one, else the whole text, trimmed either way.
    /// </summary>
    public static string extractAnswer(Types.GenerationResult result)
    {
        string text = result.Text ?? "";
        int hashes = text.LastIndexOf("####", StringComparison.Ordinal);
        if (hashes >= 0)
        {
            return text.Substring(hashes + 4).Trim();
        }
        int answer = text.LastIndexOf("answer:", StringComparison.OrdinalIgnoreCase);
        if (answer >= 0)
        {
            return text.Substring(answer + 7).Trim();
        }
        return text.Trim();
    }
}
