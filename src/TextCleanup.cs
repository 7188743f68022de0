/*
 * Cleans text in a fixed order: cleanText splits the input around code blocks marked by
 * <|code_start|> and <|code_end|>. It keeps those blocks as they are and runs each other segment
 * through repairMojibake, normalizeUnicode, normalizeWhitespace and healLineBreaks, in that order.
 * repairMojibake hands off to loop, which repeats a regex-driven repair for up to five passes.
 * normalizeWhitespace turns CR line ends into LF before healLineBreaks splits on '\n'. The
 * compiled regexes are the only shared state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class TextCleanup
    {
        internal static readonly Regex mojibakeMatchRe = new Regex(@"(?:[ÃÂ][\x80-\xBF])+|â\x80[\x90-\x9F\xA0-\xAF\xB0-\xBF]", RegexOptions.Compiled);
        /// <summary>
        /// Reads the segment's chars back as Latin-1 bytes and decodes those bytes as UTF-8. It
        /// returns Some only if the result differs and countReplacementChars finds no more in it
        /// than in the input. Otherwise it returns null, which is FSharpOption's None, and that
        /// includes any exception.
        /// </summary>
        internal static FSharpOption<string> tryRepairMatch(string segment)
        {
            FSharpOption<string> result;
            try
            {
                byte[] bytes = Encoding.Latin1.GetBytes(segment);
                string repaired = Encoding.UTF8.GetString(bytes);
                // Rejecting unchanged output stops loop from counting a match as repaired.
                if (!string.Equals(repaired, segment) && countReplacementChars(repaired) <= countReplacementChars(segment))
                {
                    result = FSharpOption<string>.Some(repaired);
                }
                else
                {
                    result = null;
                }
            }
            catch (global::System.Exception)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Null or empty text is returned as is, and loop starts at pass 0.
        /// </summary>
        public static string repairMojibake(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            else
            {
                return loop(text, 0);
            }
        }

        public static string normalizeUnicode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            else
            {
                // FormKC folds compatibility forms into plain ones, so the later checks see one
                // form of each char.
                return text.Normalize(NormalizationForm.FormKC);
            }
        }

        /// <summary>
        /// normalizeWhitespace turns each listed code point into ' ' so multiSpaceRe can merge
        /// them. Tab is not listed and stays.
        /// </summary>
        internal static bool isUnicodeWhitespace(char c)
        {
            int code = c;
            return code == 160
                || code == 8239
                || code == 8287
                || code == 12288
                || (code >= 8192 && code <= 8202);
        }

        /// <summary>
        /// normalizeWhitespace drops these chars outright, so a word split by one of them joins up
        /// again.
        /// </summary>
        internal static bool isZeroWidthChar(char c)
        {
            int code = c;
            switch (code)
            {
                case 173:
                case 8203:
                case 8204:
                case 8205:
                case 8288:
                case 65279:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Matches C0 controls except tab, LF and CR, plus DEL. Code 0 falls outside both tests.
        /// </summary>
        internal static bool isNoiseControl(char c)
        {
            int code = c;
            if (code >= 1 && code <= 8 || code == 11 || code == 12 || code >= 14 && code <= 31)
            {
                return true;
            }
            else
            {
                return code == 127;
            }
        }

        internal static readonly Regex multiSpaceRe = new Regex(@" {2,}", RegexOptions.Compiled);
        public static string normalizeWhitespace(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // CRLF has to be replaced before a lone CR, or each CRLF would turn into two newlines.
            var normalized = (text.Replace("\r\n", "\n").Replace("\r", "\n"));
            var filtered = new StringBuilder(normalized.Length);
            foreach (char c in normalized)
            {
                if (isZeroWidthChar(c) || isNoiseControl(c))
                {
                    continue;
                }
                if (isUnicodeWhitespace(c))
                {
                    filtered.Append(' ');
                }
                else
                {
                    filtered.Append(c);
                }
            }

            // Space runs are merged only after the Unicode spaces have become ' ', and each line
            // is trimmed afterwards; for example, "  a  b " becomes "a b".
            string[] lines = multiSpaceRe.Replace(filtered.ToString(), " ").Split('\n');
            string[] trimmed = new string[lines.Length];
            for (int i = 0; i < trimmed.Length; i++)
            {
                trimmed[i] = lines[i].Trim();
            }
            return string.Join("\n", trimmed);
        }

        /// <summary>
        /// A hyphen at a line end is removed only when word chars sit on both sides.
        /// </summary>
        internal static readonly Regex hyphenationRe = new Regex(@"(\w+)-\n(\w+)", RegexOptions.Compiled);
        /// <summary>
        /// True for lines that healLineBreaks must not join to the line before: blank lines,
        /// headings, bullets, lines like "1." and table rows. "12." fails the test because its
        /// second char is a digit.
        /// </summary>
        internal static bool isStructuralLine(string line)
        {
            var trimmed = line.TrimStart();
            if (trimmed.Length == 0)
            {
                return true;
            }

            var c = trimmed[0];
            switch (c)
            {
                case '#':
                case '-':
                case '*':
                case '•':
                case '·':
                    return true;
                default:
                    if (char.IsDigit(c) && trimmed.Length > 1 && trimmed[1] == '.')
                    {
                        return true;
                    }
                    return c == '|';
            }
        }

        public static string healLineBreaks(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Dehyphenation runs over the whole text, fenced code included, so "data-\nset"
            // becomes "dataset" even inside a fence.
            var dehyphenated = hyphenationRe.Replace(text, "$1$2");
            string[] lines = dehyphenated.Split('\n');
            if (lines.Length <= 1)
            {
                return dehyphenated;
            }
            else
            {
                var sb = new System.Text.StringBuilder(dehyphenated.Length);
                bool insideCode = false;
                for (int idx = 0; idx < lines.Length; idx++)
                {
                    string line = lines[idx];
                    string trimmedEnd = line.TrimEnd();
                    // A fence line flips the state before the checks below; an opening or a
                    // closing fence is copied unchanged, like the code between them.
                    bool fence = trimmedEnd.StartsWith("```");
                    insideCode = fence ? !insideCode : insideCode;
                    // The last line gets no newline added, so a text without a final newline still
                    // has none.
                    if (idx == lines.Length - 1)
                    {
                        sb.Append(line);
                    }
                    else if (insideCode || fence)
                    {
                        sb.Append(line).Append('\n');
                    }
                    else
                    {
                        string next = lines[idx + 1].TrimStart();
                        // Joins only when all five tests hold; for example, "the quick\nbrown fox"
                        // becomes "the quick brown fox". A next line starting with "-" or ending
                        // the text after a period stays on its own line.
                        if (trimmedEnd.Length > 0
                            && next.Length > 0
                            && !isStructuralLine(lines[idx + 1])
                            && !isSentenceTerminator(trimmedEnd[trimmedEnd.Length - 1])
                            && char.IsLower(next[0]))
                        {
                            // Trailing spaces are dropped and one space takes the newline's place.
                            sb.Append(trimmedEnd).Append(' ');
                        }
                        else
                        {
                            sb.Append(line).Append('\n');
                        }
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The capturing group makes Regex.Split keep each whole block as its own element.
        /// Singleline lets "." cross newlines, and the lazy ".*?" stops at the first end marker.
        /// </summary>
        internal static readonly Regex codeBlockSplitRe = new Regex(@"(<\|code_start\|>.*?<\|code_end\|>)", RegexOptions.Compiled | RegexOptions.Singleline);
        public static string cleanText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            else
            {
                string[] segments = codeBlockSplitRe.Split(text);
                string[] results = new string[segments.Length];
                for (int i = 0; i < results.Length; i++)
                {
                    string segment = segments[i];
                    // Only captured blocks begin with the start marker, so plain text is never
                    // skipped unless it happens to begin with that marker.
                    results[i] = segment.StartsWith("<|code_start|>") ? segment : healLineBreaks(normalizeWhitespace(normalizeUnicode(repairMojibake(segment))));
                }
                // Split drops nothing, so joining with no separator restores the text in its first
                // order.
                return string.Concat(results);
            }
        }

        /// <summary>
        /// One pass can leave text that still matches, so the repair repeats. The cap of five
        /// passes ends the loop even if every pass changes something.
        /// </summary>
        internal static string loop(string current, int iteration)
        {
            while (true)
            {
                bool flag = (iteration >= 5) || !mojibakeMatchRe.IsMatch(current);
                if (flag)
                {
                    return current;
                }

                bool anyChanged = false;
                // A match that tryRepairMatch rejects is put back unchanged, and anyChanged
                // records whether any match was replaced.
                string repaired = mojibakeMatchRe.Replace(current, m =>
                {
                    var matchValue = tryRepairMatch(m.Value);
                    if (matchValue != null)
                    {
                        anyChanged = true;
                        return matchValue.Value;
                    }
                    return m.Value;
                });
                // If matches remain but none could be repaired, another pass would give the same
                // text, so the loop stops.
                if (!anyChanged)
                {
                    break;
                }
                iteration = iteration + 1;
                current = repaired;
            }
            return current;
        }
    }
}
