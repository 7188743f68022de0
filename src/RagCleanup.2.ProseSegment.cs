namespace Cyvivex
{
    public static partial class RagCleanup
    {
        /// <summary>
        /// Cleans one prose part (text outside code blocks): character-level fixes first, then
        /// PDF layout artifacts, then line removals, and finally whitespace.
        /// </summary>
        internal static string cleanProseSegment(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string s = text;
            s = removeControlCharacters(s);
            s = removeInvisibleCharacters(s);
            s = removeReplacementCharacters(s);
            s = expandLigatures(s);
            s = normalizeQuotes(s);
            s = removeUrls(s);
            // Spaced-out capitals ("P O I N T") are joined back into one word.
            s = spacedOutTextRe.Replace(s, m => m.Groups[1].Value + m.Groups[2].Value.Replace(" ", "").Replace("\t", ""));
            s = fixPdfOcrColumns(s);
            // Deeply indented lines keep their text without the indentation.
            s = excessiveIndentRe.Replace(s, "$2");
            s = removeAsciiArtBlocks(s);
            s = removeDecorativeLines(s);
            s = removeTocEntries(s);
            s = removePageNumbers(s);
            s = removePunctuationOnlyLines(s);
            s = removeRepeatedWords(s);
            s = normalizeSpaces(s);
            s = removeTrailingWhitespace(s);
            s = collapseBlankLines(s);
            return s;
        }
    }
}
