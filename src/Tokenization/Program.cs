/*
 * Holds the shared static tables for a byte-level tokenizer. These are a byte-to-character map and
 * its inverse, a merge list loaded from an embedded text resource with rank lookups in both
 * directions, and a pre-tokenization regex. Every table is built once, when the class is first
 * used. Field initializers run in textual order before the static constructor body, which copies
 * the printable bytes. Several caches start empty or null and are not filled here.
 */
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Cyvivex.Tokenization;

static internal class Tokenizer
{
    static internal readonly ILogger logger = ShimLoggerFactory.Logger;

    #region Encoding Base

    static internal readonly IReadOnlyDictionary<byte, char> bytesToUnicode = PrintableChars.BytesToUnicode();

    static internal readonly Dictionary<byte, char> bytesToUnicodeActual = new Dictionary<byte, char>();

    static internal int start;

    static internal ushort end;

    static internal byte key;

    /// <summary>
    /// Copies the entries for bytes 33 through 126 inclusive, 94 in all, and leaves start at 127.
    /// The post-increment test breaks only after key 126 is copied. A byte missing from
    /// bytesToUnicode throws KeyNotFoundException.
    /// </summary>
    static Tokenizer()
    {
        start = 33;
        end = 126;

        while (true)
        {
            key = (byte)start;
            char value2 = bytesToUnicode[key];
            bytesToUnicodeActual[key] = value2;
            if (start++ >= end)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Inverts the byte map, and ToDictionary throws if two bytes map to the same character.
    /// </summary>
    static internal readonly IReadOnlyDictionary<char, byte> unicodeToBytes =
        bytesToUnicode.ToDictionary(static x => x.Value, x => x.Key).AsReadOnly();

    static internal readonly Dictionary<char, byte> unicodeToBytesActual = [];

    static internal readonly IEnumerator<KeyValuePair<byte, char>> bytesUnicodeEmunerator =
        bytesToUnicode.GetEnumerator();

    #endregion

    #region Encoding Merging

    /// <summary>
    /// Decodes the embedded resource as UTF-8, splits it on newlines and drops the first and last
    /// pieces. Each remaining line's zero-based position becomes its rank, so the resource's second
    /// line gets rank 0.
    /// </summary>
    static internal readonly FSharpList<Tuple<string, int>> encoderMergesFile =
        ListModule.OfSeq(
        Encoding.UTF8.GetString
        (
            Assembly.GetExecutingAssembly().GetManifestResourceStream
            (
                "Tokenizer.merges.txt"
            )!
            .EmbeddedResourceToBytes()!
        ).Split
        (
            ['\n']
        )[1..^1]
        .Select(static (x, i) => new Tuple<string, int>(x, i)));

    /// <summary>
    /// Maps each merge line to its rank, and a repeated line makes ToDictionary throw during type
    /// initialization.
    /// </summary>
    static internal readonly Dictionary<string, int> encoderMergesFileLookup =
        encoderMergesFile
        .ToDictionary
        (
            static x => x.Item1,
            static x => x.Item2
        );

    static internal readonly Dictionary<string, int>
        _encoderMergesByFallbackLazy = [];

    #endregion

    #region Decoding Merging

    static internal FSharpList<Tuple<string, int>> _encoderMergesLazy = null!;

    static internal FSharpList<Tuple<string, int>> _encoderMergesByFallbackLazy_decoder =
        null!;

    /// <summary>
    /// Maps rank back to merge line, and the ranks are unique because they are list positions.
    /// </summary>
    static internal readonly IReadOnlyDictionary<int, string> decoderMergesFileLookup =
        encoderMergesFile
        .Select(static x =>
            new KeyValuePair<int, string>
            (
                x.Item2,
                x.Item1
            )
        )
        .ToDictionary();


    static internal readonly Dictionary<int, string>
        _decoderMergesByFallbackLazy = [];

    static internal FSharpList<Tuple<string, int>> _decoderMergesListLazy = null!;

    static internal FSharpList<Tuple<string, int>> _decoderMergesByFallbackListLazy =
        null!;

    #endregion

    #region Merging

    /// <summary>
    /// Alternatives are tried left to right at each position, so "it's" splits into "it" and "'s".
    /// Whitespace is matched only as one leading space before zeros or punctuation.
    /// </summary>
    static internal readonly Regex encoderRegex = new(@"(?i)'s|'t|'re|'ve|'m|'ll|'d|0| 0| 00| 000| 0000| 00000| 000000| 0000000| 00000000| 000000000| 0000000000| 00000000000| 000000000000| 0000000000000| 00000000000000| 000000000000000| 0000000000000000| 00000000000000000| 000000000000000000| 0000000000000000000| 00000000000000000000| 000000000000000000000| 0000000000000000000000| 00000000000000000000000| 000000000000000000000000| 0000000000000000000000000| 00000000000000000000000000| 000000000000000000000000000| 0000000000000000000000000000| 00000000000000000000000000000| 000000000000000000000000000000| 0000000000000000000000000000000| 00000000000000000000000000000000| 000000000000000000000000000000000|\p{L}+|\p{N}| ?[^\s\p{L}\p{N}]+", RegexOptions.Compiled);

    /// <summary>
    /// Starts at zero, and nothing in this class changes it.
    /// </summary>
    static internal int tokensGeneratedCount = 0;

    #endregion
}
