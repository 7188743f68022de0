/*
 * Round-trips a small .fuge corpus through the compress and decompress commands and checks that
 * bad input is refused. FugeFile writes the corpus bytes by hand, so these tests need no tokenizer
 * or ingest step. Compression writes next to the input with .zst appended, and decompression must
 * give back byte-for-byte the same file.
 */
using System;
using System.IO;
using Xunit;

namespace Cyvivex.Tests
{
    public class CorpusCompressionTests
    {
        /// <summary>
        /// BinaryWriter writes little-endian: four magic bytes, a two-byte 1, single bytes 1 and 4,
        /// an eight-byte token count, then each token as a four-byte int. The eight tokens below
        /// make 4+2+1+1+8+32 = 48 bytes.
        /// </summary>
        private static byte[] FugeFile(int[] tokens)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write(new byte[] { (byte)'F', (byte)'U', (byte)'G', (byte)'E' });
            writer.Write((ushort)1);
            writer.Write((byte)1);
            writer.Write((byte)4);
            writer.Write((long)tokens.Length);
            foreach (var t in tokens) writer.Write(t);
            writer.Flush();
            return stream.ToArray();
        }

        [Fact]
        public void Compress_then_decompress_gives_the_same_bytes()
        {
            var dir = Cli.TempDir();
            var fuge = Path.Combine(dir, "corpus.fuge");
            var original = FugeFile(new[] { 5, 17, 300, 5, 5, 42, 65535, 1 });
            File.WriteAllBytes(fuge, original);

            var (code, output) = Cli.Run("compress", "--input", fuge, "--level", "5");
            Assert.Equal(0, code);
            Assert.Contains("Compressed: " + fuge + ".zst", output);

            var restored = Path.Combine(dir, "restored.fuge");
            (code, output) = Cli.Run("decompress", "--input", fuge + ".zst", "--output", restored);
            Assert.Equal(0, code);
            Assert.Contains("Decompressed: " + restored, output);
            // A byte-for-byte comparison, so the header and every token must come back unchanged.
            Assert.Equal(original, File.ReadAllBytes(restored));
        }

        [Fact]
        public void Missing_inputs_are_refused()
        {
            var dir = Cli.TempDir();
            var missing = Path.Combine(dir, "none.fuge");
            // An input path that does not exist gives code 2 for both commands, while compress
            // with no --input at all gives 1.
            Assert.Equal(2, Cli.Run("compress", "--input", missing).Code);
            Assert.Equal(2, Cli.Run("decompress", "--input", missing + ".zst").Code);
            Assert.Equal(1, Cli.Run("compress").Code);
        }

        [Fact]
        public void A_file_that_is_not_zstd_fails_to_decompress()
        {
            var dir = Cli.TempDir();
            var bogus = Path.Combine(dir, "bogus.fuge.zst");
            File.WriteAllText(bogus, "not compressed at all");
            var (code, output) = Cli.Run("decompress", "--input", bogus);
            // Text that is not zstd data makes decompress fail with code 3 and an error message,
            // not a crash.
            Assert.Equal(3, code);
            Assert.Contains("Error decompressing", output);
        }
    }
}
