/*
 * Checks JSONL training datasets line by line and collects the results into DatasetStats. Each
 * line check rejects null or whitespace lines before passing the line to a JSON validator. Each
 * dataset check runs a line check on every line and counts valid and invalid lines. The SFT and
 * empathy dataset checks also give each valid line a pattern name. Empathy labels come from
 * keyword scoring: user-side keyword hits count double, assistant-side hits count once, the
 * highest score wins and a best score below 2 gives "unclassified". The keyword arrays are read
 * through properties from StartupCode.DataValidation, and several property names differ from the
 * names they read.
 */
namespace Cyvivex
{
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    
    public static partial class DataValidation
    {
        /// <summary>
        /// Lazily yields the array items in index order. Because this is an iterator,
        /// GetArrayLength only runs when enumeration starts, so an element that is not an array
        /// throws then rather than at the call.
        /// </summary>
        internal static IEnumerable<JsonElement> jsonArrayElements(JsonElement elem) {
            int last = elem.GetArrayLength() - 1;
            for (int i = 0; i <= last; i++) {
                yield return elem[i];
            }
        }
        
        /// <summary>
        /// Returns Some only when the property exists and holds a JSON string. A missing property,
        /// a JSON null or any other value kind gives null, which F# treats as None; for example
        /// {"a":1} with name "a" gives None.
        /// </summary>
        internal static FSharpOption<string> tryGetString(string name, JsonElement elem) {
            JsonElement value;
            return elem.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? FSharpOption<string>.Some(value.GetString()) : null;
        }
        
        /// <summary>
        /// Null, empty or all-whitespace lines fail here with "Empty line" before any parsing.
        /// Every other line goes to validateSftJson, with null passed as the F# unit argument.
        /// </summary>
        public static FSharpResult<Microsoft.FSharp.Core.Unit, string> validateSftLine(string line) {
            if (string.IsNullOrWhiteSpace(line)) {
                return FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError("Empty line");
            }
            else {
                return DataValidation.validateSftJson(line, null);
            }
        }
        
        /// <summary>
        /// Same blank-line guard as validateSftLine, but non-blank lines go to validateDpoJson.
        /// </summary>
        public static FSharpResult<Microsoft.FSharp.Core.Unit, string> validateDpoLine(string line) {
            if (string.IsNullOrWhiteSpace(line)) {
                return FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError("Empty line");
            }
            else {
                return DataValidation.validateDpoJson(line, null);
            }
        }
        
        /// <summary>
        /// Each of these properties returns an array from StartupCode.DataValidation. Some names do
        /// not match their source: noPraiseKeywords reads critiqueKeywords, directKeywords reads
        /// pushbackKeywords and sycophancyKeywords reads overEmpatheticKeywords, so search for the
        /// source name when editing a list.
        /// </summary>
        internal static string[] correctionKeywords => global::Cyvivex.StartupCode.DataValidation.correctionKeywords;
        
        internal static string[] uncertaintyKeywords => global::Cyvivex.StartupCode.DataValidation.uncertaintyKeywords;
        
        internal static string[] noPraiseKeywords => global::Cyvivex.StartupCode.DataValidation.critiqueKeywords;
        
        internal static string[] hedgingKeywords => global::Cyvivex.StartupCode.DataValidation.hedgingKeywords;
        
        internal static string[] confidenceKeywords => global::Cyvivex.StartupCode.DataValidation.confidenceKeywords;
        
        internal static string[] directKeywords => global::Cyvivex.StartupCode.DataValidation.pushbackKeywords;
        
        /// <summary>
        /// Stops at the first keyword found in text. String.Contains is ordinal and case-sensitive,
        /// which is why the callers lowercase the text first. An empty keyword array gives false,
        /// and an empty-string keyword always matches. A null text throws once there is a keyword
        /// to test.
        /// </summary>
        internal static bool containsAny(string[] keywords, string text) {
            if (keywords == null) {
                throw new ArgumentNullException("array");
            }
            bool found = false;
            int i = 0;
            while (!found && i < keywords.Length) {
                found = text.Contains(keywords[i]);
                i += 1;
            }
            return found;
        }
        
        /// <summary>
        /// Counts how many distinct keywords occur in text, not how many times they occur:
        /// ["sorry","again"] against "sorry, sorry again" gives 2. The result can never exceed
        /// keywords.Length.
        /// </summary>
        internal static int countMatches(string[] keywords, string text) {
            if (keywords == null) {
                throw new ArgumentNullException("array");
            }
            int count = 0;
            int i = 0;
            while (i < keywords.Length) {
                count = checked(count + ((text.Contains(keywords[i])) ? (1) : (0)));
                i += 1;
            }
            return count;
        }
        
        internal static string[] frustrationUserKeywords => global::Cyvivex.StartupCode.DataValidation.frustrationUserKeywords;
        
        internal static string[] frustrationAssistantKeywords => global::Cyvivex.StartupCode.DataValidation.frustrationResponseKeywords;
        
        internal static string[] confusionUserKeywords => global::Cyvivex.StartupCode.DataValidation.confusionUserKeywords;
        
        internal static string[] confusionAssistantKeywords => global::Cyvivex.StartupCode.DataValidation.confusionResponseKeywords;
        
        internal static string[] positiveUserKeywords => global::Cyvivex.StartupCode.DataValidation.positiveUserKeywords;
        
        internal static string[] positiveAssistantKeywords => global::Cyvivex.StartupCode.DataValidation.positiveResponseKeywords;
        
        internal static string[] angerUserKeywords => global::Cyvivex.StartupCode.DataValidation.angerUserKeywords;
        
        internal static string[] angerAssistantKeywords => global::Cyvivex.StartupCode.DataValidation.angerResponseKeywords;
        
        internal static string[] remorseUserKeywords => global::Cyvivex.StartupCode.DataValidation.remorseUserKeywords;
        
        internal static string[] remorseAssistantKeywords => global::Cyvivex.StartupCode.DataValidation.remorseResponseKeywords;
        
        internal static string[] dismissiveKeywords => global::Cyvivex.StartupCode.DataValidation.dismissiveKeywords;
        
        internal static string[] sycophancyKeywords => global::Cyvivex.StartupCode.DataValidation.overEmpatheticKeywords;
        
        /// <summary>
        /// Scores five empathy patterns for one DPO line, using the prompt and the chosen answer
        /// with stripThinking applied. Both texts are lowercased before matching, and the rejected
        /// answer is never read.
        /// </summary>
        public static string classifyDpoEmpathyPattern(string line) {
            string prompt = DataValidation.extractDpoField("prompt", line).ToLowerInvariant();
            string chosen = DataValidation.stripThinking(DataValidation.extractDpoField("chosen", line)).ToLowerInvariant();
            // Prompt hits weigh twice as much as chosen-answer hits. For example, one frustration
            // prompt keyword plus one frustration response keyword gives c1 = 2*1 + 1 = 3.
            int c1 = (DataValidation.countMatches(DataValidation.frustrationUserKeywords, prompt) * 2) + DataValidation.countMatches(DataValidation.frustrationAssistantKeywords, chosen);
            int c2 = (DataValidation.countMatches(DataValidation.confusionUserKeywords, prompt) * 2) + DataValidation.countMatches(DataValidation.confusionAssistantKeywords, chosen);
            int c3 = (DataValidation.countMatches(DataValidation.positiveUserKeywords, prompt) * 2) + DataValidation.countMatches(DataValidation.positiveAssistantKeywords, chosen);
            int c4 = (DataValidation.countMatches(DataValidation.angerUserKeywords, prompt) * 2) + DataValidation.countMatches(DataValidation.angerAssistantKeywords, chosen);
            int c5 = (DataValidation.countMatches(DataValidation.remorseUserKeywords, prompt) * 2) + DataValidation.countMatches(DataValidation.remorseAssistantKeywords, chosen);
            Tuple<string, int>[] candidates = new Tuple<string, int>[]{new Tuple<string, int>("frustration-response", c1), new Tuple<string, int>("confusion-support", c2), new Tuple<string, int>("positive-energy-matching", c3), new Tuple<string, int>("anger-de-escalation", c4), new Tuple<string, int>("remorse-acknowledgment", c5)};
            // The strict > keeps the earlier candidate on a tie, so array order is the tie-break:
            // if c1 and c2 are both 3, frustration-response wins.
            Tuple<string, int> best = candidates[0];
            for (int i = 1; i < candidates.Length; i++) {
                if (candidates[i].Item2 > best.Item2) {
                    best = candidates[i];
                }
            }
            // A score of 2 is enough, so one prompt keyword alone, or two chosen-answer keywords
            // alone, will classify the line. All zeros, or a single chosen-answer hit, gives
            // "unclassified".
            return best.Item2 >= 2 ? best.Item1 : "unclassified";
        }
        
        internal static string[] allEmpathyUserKeywords => global::Cyvivex.StartupCode.DataValidation.allEmotionalUserKeywords;
        
        /// <summary>
        /// TotalLines is lines.Length, and ValidLines plus InvalidLines always equals it. Only
        /// valid lines add to PatternCounts.
        /// </summary>
        public static DatasetStats validateSftDataset(string[] lines) {
            int total = lines.Length;
            // Lines are checked in parallel, and Array.Parallel.map keeps the results in input
            // order. A null result (None) marks an invalid line, and classifySftPattern runs only
            // for valid lines.
            FSharpOption<string>[] parallelResults = ArrayModule.Parallel.Map<string, FSharpOption<string>>(
                FSharpFunc<string, FSharpOption<string>>.FromConverter((line) => {
                    FSharpResult<Microsoft.FSharp.Core.Unit, string> result = DataValidation.validateSftLine(line);
                    return result.IsError ? null : FSharpOption<string>.Some(DataValidation.classifySftPattern(line));
                }),
                lines
            );
            // The tally runs sequentially after the parallel step, so the Dictionary is never
            // written from several threads. For example, results [Some "a"; None; Some "a"] give
            // valid 2, invalid 1 and {a: 2}.
            int valid = 0;
            int invalid = 0;
            Dictionary<string, int> patternCounts = new Dictionary<string, int>();
            int i = 0;
            while (i < parallelResults.Length) {
                FSharpOption<string> matchValue = parallelResults[i];
                if (matchValue == null) {
                    invalid = invalid + 1;
                }
                else {
                    string patternValue = matchValue.Value;
                    valid = valid + 1;
                    int currentCount = 0;
                    if (patternCounts.TryGetValue(patternValue, out currentCount)) {
                        patternCounts[patternValue] = currentCount + 1;
                    }
                    else {
                        patternCounts[patternValue] = 1;
                    }
                }
                i += 1;
            }
            return new DatasetStats(total, valid, invalid, patternCounts);
        }
        
        /// <summary>
        /// Validation only, with no classification, so PatternCounts is always an empty dictionary.
        /// The fold runs sequentially, with the accumulator holding (valid, invalid).
        /// </summary>
        public static DatasetStats validateDpoDataset(string[] lines) {
            Tuple<int, int> counts = ArrayModule.Fold<string, Tuple<int, int>>(
                FuncConvert.FromFunc<Tuple<int, int>, string, Tuple<int, int>>((acc, line) => {
                    FSharpResult<Microsoft.FSharp.Core.Unit, string> result = DataValidation.validateDpoLine(line);
                    return !result.IsError ? Tuple.Create<int, int>(acc.Item1 + 1, acc.Item2) : Tuple.Create<int, int>(acc.Item1, acc.Item2 + 1);
                }),
                Tuple.Create<int, int>(0, 0),
                lines
            );
            return new DatasetStats(lines.Length, counts.Item1, counts.Item2, new Dictionary<string, int>());
        }
        
        /// <summary>
        /// Same flow as validateSftDataset, but labels come from classifyEmpathyPattern.
        /// </summary>
        public static DatasetStats validateEmpathyDataset(string[] lines) {
            int total = lines.Length;
            FSharpOption<string>[] parallelResults = ArrayModule.Parallel.Map<string, FSharpOption<string>>(
                FSharpFunc<string, FSharpOption<string>>.FromConverter((line) => {
                    FSharpResult<Microsoft.FSharp.Core.Unit, string> result = DataValidation.validateSftLine(line);
                    return result.IsError ? null : FSharpOption<string>.Some(DataValidation.classifyEmpathyPattern(line));
                }),
                lines
            );
            int valid = 0;
            int invalid = 0;
            Dictionary<string, int> patternCounts = new Dictionary<string, int>();
            int i = 0;
            while (i < parallelResults.Length) {
                FSharpOption<string> matchValue = parallelResults[i];
                if (matchValue == null) {
                    invalid = invalid + 1;
                }
                else {
                    string patternValue = matchValue.Value;
                    valid = valid + 1;
                    int currentCount = 0;
                    if (patternCounts.TryGetValue(patternValue, out currentCount)) {
                        patternCounts[patternValue] = currentCount + 1;
                    }
                    else {
                        patternCounts[patternValue] = 1;
                    }
                }
                i += 1;
            }
            return new DatasetStats(total, valid, invalid, patternCounts);
        }
        
        /// <summary>
        /// Same flow for DPO lines: validateDpoLine decides validity and classifyDpoEmpathyPattern
        /// supplies the label.
        /// </summary>
        public static DatasetStats validateEmpathyDpoDataset(string[] lines) {
            int total = lines.Length;
            FSharpOption<string>[] parallelResults = ArrayModule.Parallel.Map<string, FSharpOption<string>>(
                FSharpFunc<string, FSharpOption<string>>.FromConverter((line) => {
                    FSharpResult<Microsoft.FSharp.Core.Unit, string> result = DataValidation.validateDpoLine(line);
                    return result.IsError ? null : FSharpOption<string>.Some(DataValidation.classifyDpoEmpathyPattern(line));
                }),
                lines
            );
            int valid = 0;
            int invalid = 0;
            Dictionary<string, int> patternCounts = new Dictionary<string, int>();
            int i = 0;
            while (i < parallelResults.Length) {
                FSharpOption<string> matchValue = parallelResults[i];
                if (matchValue == null) {
                    invalid = invalid + 1;
                }
                else {
                    string patternValue = matchValue.Value;
                    valid = valid + 1;
                    int currentCount = 0;
                    if (patternCounts.TryGetValue(patternValue, out currentCount)) {
                        patternCounts[patternValue] = currentCount + 1;
                    }
                    else {
                        patternCounts[patternValue] = 1;
                    }
                }
                i += 1;
            }
            return new DatasetStats(total, valid, invalid, patternCounts);
        }
        
        /// <summary>
        /// Uses the same weighting, tie-break and threshold as classifyDpoEmpathyPattern. It scores
        /// the user and assistant role texts from extractRoleText, with stripThinking applied to
        /// the assistant text. A scoring change must be made in both methods to keep them in step.
        /// </summary>
        internal static string classifyEmpathyByKeywords(string line, Microsoft.FSharp.Core.Unit unitVar) {
            string user = DataValidation.extractRoleText("user", line).ToLowerInvariant();
            string assistant = DataValidation.stripThinking(DataValidation.extractRoleText("assistant", line)).ToLowerInvariant();
            int c1 = (DataValidation.countMatches(DataValidation.frustrationUserKeywords, user) * 2) + DataValidation.countMatches(DataValidation.frustrationAssistantKeywords, assistant);
            int c2 = (DataValidation.countMatches(DataValidation.confusionUserKeywords, user) * 2) + DataValidation.countMatches(DataValidation.confusionAssistantKeywords, assistant);
            int c3 = (DataValidation.countMatches(DataValidation.positiveUserKeywords, user) * 2) + DataValidation.countMatches(DataValidation.positiveAssistantKeywords, assistant);
            int c4 = (DataValidation.countMatches(DataValidation.angerUserKeywords, user) * 2) + DataValidation.countMatches(DataValidation.angerAssistantKeywords, assistant);
            int c5 = (DataValidation.countMatches(DataValidation.remorseUserKeywords, user) * 2) + DataValidation.countMatches(DataValidation.remorseAssistantKeywords, assistant);
            Tuple<string, int>[] candidates = new Tuple<string, int>[]{new Tuple<string, int>("frustration-response", c1), new Tuple<string, int>("confusion-support", c2), new Tuple<string, int>("positive-energy-matching", c3), new Tuple<string, int>("anger-de-escalation", c4), new Tuple<string, int>("remorse-acknowledgment", c5)};
            Tuple<string, int> best = candidates[0];
            for (int i = 1; i < candidates.Length; i++) {
                if (candidates[i].Item2 > best.Item2) {
                    best = candidates[i];
                }
            }
            return best.Item2 >= 2 ? best.Item1 : "unclassified";
        }
    }
}
