using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Cyvivex
{
    public static partial class RagCleanup
    {
        /// True for control characters that are noise: the C0 range except NUL, \t, \n and \r, plus DEL.
        internal static bool isNoiseControlChar(char c)
        {
            int code = c;
            return (code >= 1 && code <= 8)   ||
                   code == 11                  ||
                   code == 12                  ||
                   (code >= 14 && code <= 31)  ||
                   code == 127;
        }

        public static string removeControlCharacters(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder(text.Length);
            // NUL, tab, newline and carriage return are kept, so line structure is preserved for
            // the line-based steps.
            for (int i = 0; i <= text.Length - 1; i++)
            {
                char c = text[i];
                if (!isNoiseControlChar(c)) sb.Append(c);
            }
            return sb.ToString();
        }

        /// Normalize curly quotes to straight single/double quotes.
        public static string normalizeQuotes(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return new string(text.Select(c => c switch
            {
                '\u02BC' or '\u2018' or '\u2019' or '\u201A' or '\u201B' => '\'',  // ʼ ‘ ’ ‚ ‛
                '\u201C' or '\u201D' or '\u201E' or '\u201F'             => '"',   // “ ” „ ‟
                _ => c
            }).ToArray());
        }

        /// Collapse 2+ consecutive spaces to one.
        internal static readonly Regex multiSpaceRe = new Regex(" {2,}", RegexOptions.Compiled);

        public static string normalizeSpaces(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Only spaces collapse; tabs and mixed space-tab runs are left alone.
            return multiSpaceRe.Replace(text, " ");
        }

        /// Strip trailing spaces and tabs on each line.
        internal static readonly Regex trailingSpaceRe = new Regex(@"[ \t]+$", RegexOptions.Compiled | RegexOptions.Multiline);

        public static string removeTrailingWhitespace(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return trailingSpaceRe.Replace(text, "");
        }

        /// Collapse 3+ consecutive newlines to two.
        internal static readonly Regex excessiveBlankLinesRe = new Regex(@"\n[ \t]*\n[ \t]*\n([ \t]*\n)*", RegexOptions.Compiled);

        public static string collapseBlankLines(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Blank lines holding only spaces or tabs also count, so three or more line breaks
            // become exactly one empty line.
            return excessiveBlankLinesRe.Replace(text, "\n\n");
        }

        /// Remove page number lines: bare numbers, "- n -" etc.
        internal static readonly Regex pageNumberLineRe = new Regex(@"^[ \t]*-?[ \t]*\d+[ \t]*-?[ \t]*$", RegexOptions.Compiled | RegexOptions.Multiline);

        public static string removePageNumbers(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // The line's text is removed but its newline stays, leaving an empty line behind.
            return pageNumberLineRe.Replace(text, "");
        }

        /// Remove Table-of-Contents lines that end with leader dots and page numbers.
        /// E.g. "Chapter 1 ........ 5"
        internal static readonly Regex tocEntryRe = new Regex(@"^.+(\.\s*){4,}\s*\d*\s*$", RegexOptions.Compiled | RegexOptions.Multiline);

        public static string removeTocEntries(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // At least four dots with optional spaces are needed, so an ellipsis "..." alone does
            // not match; the trailing page number is optional.
            return tocEntryRe.Replace(text, "");
        }

        /// Lines that begin with 5+ spaces or 1+ tabs
        /// (likely page headers/footers or section separators)
        internal static readonly Regex excessiveIndentRe = new Regex(@"^([ ]{5,}|\t+)(.*)?$", RegexOptions.Compiled | RegexOptions.Multiline);

        /// Characters typical of ASCII art and box drawing.
        internal static bool isAsciiArtChar(char c)
        {
            return c switch
            {
                '|' or '+' or '-' or '=' or '*' or '~' or '^' or '_' or '\\' or '/' => true,
                (>= '\u2500' and <= '\u257F') or (>= '\u2580' and <= '\u259F') => true,  // box-drawing & block chars
                _ => false
            };
        }

        internal static bool isAsciiArtLine(string line)
        {
            // Lines come from splitting on '\n', so TrimEnd also drops a trailing '\r' from CRLF
            // text.
            string trimmed = line.TrimEnd();
            // Lines under four characters after trimming, such as "--" or "|", never count as art.
            if (trimmed.Length < 4) return false;
            char[] nonWhitespace = trimmed.Where(c => c != ' ' && c != '\t').ToArray();
            if (nonWhitespace.Length == 0) return false;
            int artChars = nonWhitespace.Count(isAsciiArtChar);
            // More than 40% art characters is art, e.g. "+--+ ab" has 4 of 6 non-blank characters
            // (0.67) and counts, while "a-b" style prose rarely does.
            return (double)artChars / nonWhitespace.Length > 0.4;
        }

        public static string removeAsciiArtBlocks(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string[] lines = text.Split('\n');
            int len = lines.Length;
            bool[] isArt = lines.Select(isAsciiArtLine).ToArray();
            // context expansion: short isolated art lines surrounded by art
            bool[] expanded = isArt.ToArray();
            // Bridging fills a single non-art line between two art lines, so a gap of one line
            // does not split a run; the first and last lines are never bridged.
            for (int i = 1; i <= len - 2; i++)
            {
                // Reads isArt, not expanded, so a bridged line cannot chain into bridging its
                // neighbour.
                if (!expanded[i] && isArt[i - 1] && isArt[i + 1])
                    expanded[i] = true;
            }
            // find contiguous art runs of ≥3 lines and drop them
            bool[] remove = new bool[len];
            int runStart = 0;
            int runLen = 0;
            for (int i = 0; i <= len - 1; i++)
            {
                if (expanded[i])
                {
                    if (runLen == 0) runStart = i;
                    runLen++;
                }
                else
                {
                    // Runs shorter than three lines are kept, e.g. a lone "-----" underline under
                    // a heading survives.
                    if (runLen >= 3)
                    {
                        for (int j = runStart; j <= i - 1; j++) remove[j] = true;
                    }
                    runLen = 0;
                    runStart = 0;
                }
            }
            // A run that reaches the last line never hits the else branch, so it is closed here.
            if (runLen >= 3)
            {
                for (int j = runStart; j <= len - 1; j++) remove[j] = true;
            }
            return string.Join("\n", lines.Where((line, i) => !remove[i]));
        }

        /// Fix PDF OCR column artifacts: split text separated by massive space gaps.
        /// Heuristic: lines where a column of text (right side) was separated by massive space gaps.
        /// Reconstruct as sequential text on separate lines.
        internal static readonly Regex columnGapRe = new Regex(@"(\S)[ \t]{5,}(\S)", RegexOptions.Compiled);

        public static string fixPdfOcrColumns(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Any gap of five or more spaces or tabs between two non-space characters becomes a
            // line break, including gaps inside aligned tables.
            return columnGapRe.Replace(text, "$1\n$2");  // convert inline columns to newlines
        }

        /// Fix PDF kerning artifacts where letters are spaced out: "P O I N T" → "POINT"
        internal static readonly Regex spacedOutTextRe = new Regex(@"(?<![^\s])([A-Z\d])((?:[ \t][A-Z\d]){3,})(?![^\s])", RegexOptions.Compiled);

        /// Remove decorative lines: long runs of punctuation used as separators.
        internal static readonly Regex decorativeLineRe = new Regex(@"^[ \t]*([!#$%&*+,\-./:;<=>?@\[\\^_`{|}~])\1{3,}[ \t]*$", RegexOptions.Compiled | RegexOptions.Multiline);

        public static string removeDecorativeLines(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return decorativeLineRe.Replace(text, "");
        }

        /// Remove standalone URLs (full http(s) and ftp links).
        internal static readonly Regex bareUrlRe = new Regex(@"https?://\S+|ftp://\S+|www\.\S+\.\S+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static string removeUrls(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Removes the whole run up to the next whitespace, so trailing punctuation glued to a
            // link goes with it.
            return bareUrlRe.Replace(text, "");
        }

        /// Remove invisible formatting characters: soft hyphen, zero-width spaces, BOM.
        internal static readonly Regex invisibleCharRe = new Regex("[\u00AD\u200B\u200C\u200D\uFEFF\u2060]", RegexOptions.Compiled); // soft hyphen, ZWSP, ZWNJ, ZWJ, BOM, word joiner

        public static string removeInvisibleCharacters(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return invisibleCharRe.Replace(text, "");
        }

        /// Expand Unicode ligatures to individual characters.
        public static string expandLigatures(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Each ligature expands to two or three characters, so the result can be longer than
            // the input.
            return text.Replace("\uFB00", "ff")   // ﬀ
                       .Replace("\uFB01", "fi")   // ﬁ
                       .Replace("\uFB02", "fl")   // ﬂ
                       .Replace("\uFB03", "ffi")  // ﬃ
                       .Replace("\uFB04", "ffl")  // ﬄ
                       .Replace("\uFB05", "st")   // ﬅ
                       .Replace("\uFB06", "st");  // ﬆ
        }

        /// Remove Unicode replacement character (U+FFFD) artifacts
        internal static readonly Regex replacementCharRe = new Regex(@"�+", RegexOptions.Compiled);

        public static string removeReplacementCharacters(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return replacementCharRe.Replace(text, "");
        }

        /// De-stutter repeated words: "the the quick" → "the quick"
        internal static readonly Regex repeatedWordRe = new Regex(@"\b(\w+)[ \t]+\1\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static string removeRepeatedWords(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Matching ignores case and keeps the first spelling, e.g. "The the cat" becomes "The
            // cat"; one pass handles each pair, so "a a a" becomes "a a".
            return repeatedWordRe.Replace(text, "$1");
        }

        /// Remove lines that contain only punctuation and whitespace (not art).
        public static string removePunctuationOnlyLines(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string[] lines = text.Split('\n');
            var filtered = lines.Where(line =>
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0) return true;
                // Empty or blank lines are kept so paragraph breaks remain; a line survives only
                // if it has at least one letter or digit.
                return trimmed.Any(c => char.IsLetterOrDigit(c));
            });
            return string.Join("\n", filtered);
        }

        /// <summary>
        /// The capture group makes Split keep each matched code block in the result, so fenced
        /// blocks survive as separate parts; Singleline lets a block span lines and the lazy match
        /// stops at the first end marker.
        /// </summary>
        internal static readonly Regex codeBlockSplitRe = new Regex(@"(<\|code_start\|>.*?<\|code_end\|>)", RegexOptions.Compiled | RegexOptions.Singleline);

        public static string cleanText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Parts alternate between prose and captured blocks; a block at the very start or end
            // yields an empty prose part, which passes through unchanged.
            string[] parts = codeBlockSplitRe.Split(text);
            // Only parts beginning with the start marker are kept verbatim; an unmatched start
            // marker with no end stays inside a prose part and is cleaned.
            return string.Join("", parts.Select(part =>
                    part.StartsWith("<|code_start|>") ? part : cleanProseSegment(part)))
                .Trim();
        }
    }
}
