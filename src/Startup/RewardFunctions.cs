/*
 * Holds the shared regexes and the named, weighted reward lists for reasoning, accuracy and code
 * tasks, all built once by the static constructor. The constructor takes the pattern texts and the
 * regex array from Cyvivex.RewardFunctions and compiles each text case-insensitively into that
 * array. It then exposes the same arrays and builds three immutable F# lists of WeightedReward
 * entries.
 */
using System;
using System.Text.RegularExpressions;
using static Cyvivex.Types;
using Microsoft.FSharp.Collections;

namespace Cyvivex.Startup;

static class RewardFunctions
{
    /// <summary>
    /// Group 1 lazily captures a fenced block's body, from the newline after the opening fence
    /// (which may carry a tag such as python or c#) to the newline before the closing fence; for a
    /// fence tagged python holding the line print(1), it yields print(1).
    /// </summary>
    internal static readonly Regex codeBlockRegex = new Regex("```[A-Za-z0-9_+#.-]*\\r?\\n([\\s\\S]*?)\\r?\\n```");

    internal static readonly Regex[] reasoningRegexes;

    internal static readonly string[] reasoningPatterns =
        new string[10] {"\\bstep\\s+\\d", "\\bfirst\\b.*\\bthen\\b", "\\bbecause\\b", "\\btherefore\\b", "\\bso\\b", "\\bthus\\b", "\\bwe\\s+(get|have|know|find|need|can)", "\\blet\\b.*\\b=\\b", "\\b\\d+\\s*[\\+\\-\\*\\/\\×\\÷]\\s*\\d+", "\\bif\\b.*\\bthen\\b"
    };
    internal static readonly string[] reasoningPatternSource;

    internal static readonly Regex[] reasoningRegexBuffer;

    internal static readonly FSharpList<WeightedReward> reasoningRewards;

    internal static readonly FSharpList<WeightedReward> accuracyRewards;

    internal static readonly FSharpList<WeightedReward> codeRewards;

    internal static int initState;

    static RewardFunctions()
    {
        RewardFunctions.reasoningPatternSource = Cyvivex.RewardFunctions.reasoningPatternSources;
        if (Cyvivex.RewardFunctions.reasoningPatternTexts == null)
        {
            throw new ArgumentNullException("array");
        }
        // The buffer is sized from reasoningPatternTexts, while the fill loop runs over reasoningRegexes, so the two arrays must
        // stay the same length or indexing reasoningPatternTexts fails.
        RewardFunctions.reasoningRegexBuffer = new Regex[Cyvivex.RewardFunctions.reasoningPatternTexts.Length];
        for (int i = 0; i < Cyvivex.RewardFunctions.reasoningRegexes.Length; i++)
        {
            // IgnoreCase lets "Because" or "STEP 2" match; each slot of the shared array is
            // overwritten in place, so the field assigned below refers to these compiled
            // instances.
            Cyvivex.RewardFunctions.reasoningRegexes[i] = new Regex(Cyvivex.RewardFunctions.reasoningPatternTexts[i], RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }
        RewardFunctions.reasoningRegexes = Cyvivex.RewardFunctions.reasoningRegexes;
        // Cons prepends, so the nested calls leave the list in reading order: accuracy with weight
        // 1, format with 0.1, cot_quality with 0.2.
        RewardFunctions.reasoningRewards = FSharpList<WeightedReward>.Cons(new WeightedReward("accuracy", 1f, Cyvivex.RewardFunctions.ReasoningAccuracyReward.Instance), FSharpList<WeightedReward>.Cons(new WeightedReward("format", 0.1f, Cyvivex.RewardFunctions.ReasoningFormatReward.Instance), FSharpList<WeightedReward>.Cons(new WeightedReward("cot_quality", 0.2f, Cyvivex.RewardFunctions.ReasoningCotQualityReward.Instance), FSharpList<WeightedReward>.Empty)));
        RewardFunctions.accuracyRewards = FSharpList<WeightedReward>.Cons(new WeightedReward("accuracy", 1f, Cyvivex.RewardFunctions.AccuracyReward.Instance), FSharpList<WeightedReward>.Empty);
        RewardFunctions.codeRewards = FSharpList<WeightedReward>.Cons(new WeightedReward("code_execution", 1f, Cyvivex.RewardFunctions.CodeExecutionReward.Instance), FSharpList<WeightedReward>.Cons(new WeightedReward("format", 0.1f, Cyvivex.RewardFunctions.CodeFormatReward.Instance), FSharpList<WeightedReward>.Empty));
    }
}
