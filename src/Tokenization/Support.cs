using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Cyvivex.Tokenization;

/// <summary>Logger of the byte-level tokenizer tables.</summary>
static internal class ShimLoggerFactory
{
    static internal ILogger Logger { get; } = Cyvivex.Logging.getLogger("Cyvivex.Tokenization");
}

/// <summary>
/// Byte-to-character table of byte-level BPE: printable Latin-1 bytes ('!'..'~', '¡'..'¬',
/// '®'..'ÿ') map to themselves, every other byte to the next free code point from U+0100 up, so
/// each of the 256 bytes has a distinct visible character.
/// </summary>
static internal class PrintableChars
{
    static internal IReadOnlyDictionary<byte, char> BytesToUnicode()
    {
        var table = new Dictionary<byte, char>(256);
        int next = 0;
        for (int b = 0; b < 256; b++)
        {
            bool printable = (b >= '!' && b <= '~') || (b >= '¡' && b <= '¬') || (b >= '®' && b <= 'ÿ');
            table[(byte)b] = printable ? (char)b : (char)(256 + next++);
        }
        return table;
    }
}

static internal class ResourceStreamExtensions
{
    /// <summary>Reads a manifest resource stream to its end.</summary>
    static internal byte[] EmbeddedResourceToBytes(this Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
}
