namespace Cyvivex
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.Json;

    public static partial class DataValidation
    {
        /// <summary>
        /// An SFT line is a JSON object with a non-empty "messages" array; every message has a
        /// string role (system, user or assistant) and string content, and at least one user and
        /// one assistant message are present.
        /// </summary>
        internal static FSharpResult<Unit, string> validateSftJson(string line, Unit unitVar)
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(line);
                JsonElement root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object)
                    return FSharpResult<Unit, string>.NewError("Line is not a JSON object");
                if (!root.TryGetProperty("messages", out JsonElement messages) || messages.ValueKind != JsonValueKind.Array)
                    return FSharpResult<Unit, string>.NewError("Missing 'messages' array");
                if (messages.GetArrayLength() == 0)
                    return FSharpResult<Unit, string>.NewError("Empty 'messages' array");
                bool hasUser = false;
                bool hasAssistant = false;
                foreach (JsonElement message in jsonArrayElements(messages))
                {
                    if (message.ValueKind != JsonValueKind.Object)
                        return FSharpResult<Unit, string>.NewError("Message is not a JSON object");
                    FSharpOption<string> role = tryGetString("role", message);
                    if (role == null)
                        return FSharpResult<Unit, string>.NewError("Message without a string 'role'");
                    if (tryGetString("content", message) == null)
                        return FSharpResult<Unit, string>.NewError("Message without a string 'content'");
                    switch (role.Value)
                    {
                        case "user":
                            hasUser = true;
                            break;
                        case "assistant":
                            hasAssistant = true;
                            break;
                        case "system":
                            break;
                        default:
                            return FSharpResult<Unit, string>.NewError("Unknown role: '" + role.Value + "'");
                    }
                }
                if (!hasUser)
                    return FSharpResult<Unit, string>.NewError("No user message");
                if (!hasAssistant)
                    return FSharpResult<Unit, string>.NewError("No assistant message");
                return FSharpResult<Unit, string>.NewOk(null);
            }
            catch (JsonException ex)
            {
                return FSharpResult<Unit, string>.NewError("Invalid JSON: " + ex.Message);
            }
        }

        /// <summary>
        /// A DPO line is a JSON object with non-empty string fields "prompt", "chosen" and
        /// "rejected".
        /// </summary>
        internal static FSharpResult<Unit, string> validateDpoJson(string line, Unit unitVar)
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(line);
                JsonElement root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object)
                    return FSharpResult<Unit, string>.NewError("Line is not a JSON object");
                foreach (string field in new[] { "prompt", "chosen", "rejected" })
                {
                    FSharpOption<string> value = tryGetString(field, root);
                    if (value == null)
                        return FSharpResult<Unit, string>.NewError("Missing string field '" + field + "'");
                    if (string.IsNullOrWhiteSpace(value.Value))
                        return FSharpResult<Unit, string>.NewError("Empty field '" + field + "'");
                }
                return FSharpResult<Unit, string>.NewOk(null);
            }
            catch (JsonException ex)
            {
                return FSharpResult<Unit, string>.NewError("Invalid JSON: " + ex.Message);
            }
        }

        /// <summary>
        /// The contents of all messages with the given role, joined by newlines; "" when the line
        /// has none or is not valid JSON.
        /// </summary>
        internal static string extractRoleText(string role, string line)
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(line);
                JsonElement root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("messages", out JsonElement messages) || messages.ValueKind != JsonValueKind.Array)
                    return "";
                var sb = new StringBuilder();
                foreach (JsonElement message in jsonArrayElements(messages))
                {
                    if (message.ValueKind != JsonValueKind.Object)
                        continue;
                    FSharpOption<string> messageRole = tryGetString("role", message);
                    FSharpOption<string> content = tryGetString("content", message);
                    if (messageRole != null && content != null && string.Equals(messageRole.Value, role))
                    {
                        if (sb.Length > 0)
                            sb.Append('\n');
                        sb.Append(content.Value);
                    }
                }
                return sb.ToString();
            }
            catch (JsonException)
            {
                return "";
            }
        }

        /// <summary>A string field of a DPO line; "" when it is absent or the line is not valid JSON.</summary>
        internal static string extractDpoField(string field, string line)
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(line);
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    return "";
                FSharpOption<string> value = tryGetString(field, doc.RootElement);
                return value != null ? value.Value : "";
            }
            catch (JsonException)
            {
                return "";
            }
        }

        /// <summary>
        /// Removes every reasoning block from "&lt;|think_start|&gt;" to "&lt;|think_end|&gt;", so only the
        /// visible answer is classified. An unclosed block runs to the end of the text.
        /// </summary>
        internal static string stripThinking(string text)
        {
            const string startTag = "<|think_start|>";
            const string endTag = "<|think_end|>";
            if (string.IsNullOrEmpty(text) || !text.Contains(startTag))
                return text;
            var sb = new StringBuilder(text.Length);
            int pos = 0;
            while (pos < text.Length)
            {
                int start = text.IndexOf(startTag, pos, StringComparison.Ordinal);
                if (start < 0)
                {
                    sb.Append(text, pos, text.Length - pos);
                    break;
                }
                sb.Append(text, pos, start - pos);
                int end = text.IndexOf(endTag, start + startTag.Length, StringComparison.Ordinal);
                if (end < 0)
                    break;
                pos = end + endTag.Length;
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Classifies an SFT line by the assistant's answer: each category counts distinct keyword
        /// hits, the highest wins (earlier entries win ties), and no hit at all is "unclassified".
        /// </summary>
        public static string classifySftPattern(string line)
        {
            string assistant = stripThinking(extractRoleText("assistant", line)).ToLowerInvariant();
            Tuple<string, int>[] candidates = new Tuple<string, int>[]
            {
                new Tuple<string, int>("correction", countMatches(correctionKeywords, assistant)),
                new Tuple<string, int>("uncertainty", countMatches(uncertaintyKeywords, assistant)),
                new Tuple<string, int>("critique", countMatches(noPraiseKeywords, assistant)),
                new Tuple<string, int>("hedging", countMatches(hedgingKeywords, assistant)),
                new Tuple<string, int>("confidence", countMatches(confidenceKeywords, assistant)),
                new Tuple<string, int>("pushback", countMatches(directKeywords, assistant))
            };
            Tuple<string, int> best = candidates[0];
            for (int i = 1; i < candidates.Length; i++)
            {
                if (candidates[i].Item2 > best.Item2)
                    best = candidates[i];
            }
            return best.Item2 >= 1 ? best.Item1 : "unclassified";
        }

        /// <summary>
        /// Classifies an empathy SFT line. A user turn with no emotional keyword at all is
        /// "unclassified"; otherwise the keyword scores of classifyEmpathyByKeywords decide.
        /// </summary>
        public static string classifyEmpathyPattern(string line)
        {
            string user = extractRoleText("user", line).ToLowerInvariant();
            return containsAny(allEmpathyUserKeywords, user) ? classifyEmpathyByKeywords(line, null) : "unclassified";
        }
    }
}
