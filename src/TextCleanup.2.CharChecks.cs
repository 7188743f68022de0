namespace Cyvivex
{
    public static partial class TextCleanup
    {
        /// <summary>Number of U+FFFD replacement characters in the text.</summary>
        internal static int countReplacementChars(string text)
        {
            int count = 0;
            foreach (char c in text)
            {
                if (c == '\uFFFD')
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>Characters that end a sentence or clause, after which a line break is kept.</summary>
        internal static bool isSentenceTerminator(char c)
        {
            switch (c)
            {
                case '.':
                case '!':
                case '?':
                case ':':
                case ';':
                    return true;
                default:
                    return false;
            }
        }
    }
}
