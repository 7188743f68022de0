using System;
using System.IO;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// Zstd-based pre-tokenized corpus compression/decompression.
    /// Provides FUGE binary format with header validation, streaming zstd compression,
    /// and transparent read/write of .fuge.zst compressed corpus files.
    public static partial class CorpusCompression
    {
        // ── Constants ───────────────────────────────────────────────────

        /// FUGE magic bytes: 'F', 'U', 'G', 'E' (0x46 0x55 0x47 0x45).
        internal static readonly byte[] FugeMagic = { 0x46, 0x55, 0x47, 0x45 };

        /// Compression extension appended to the original corpus filename.
        internal const string CompressedExtension = ".fuge.zst";

        /// Internal extension for the decompressed corpus cached alongside the compressed file.
        internal const string UncompressedExtension = ".fuge";

        /// Default zstd compression level (3 = balanced speed/ratio).
        public const int DefaultCompressionLevel = 3;

        /// Buffer size for streaming operations.
        internal const int BufferSize = 131072; // 128 KiB

        /// Minimum header size: 4 (magic) + 4 (vocabSize) + 4 (eosId) + 4 (numDocs) = 16 bytes.
        internal const int HeaderSize = 16;

        // ── Compression ──────────────────────────────────────────────────

        /// Compress a pre-tokenized FUGE corpus using zstd streaming.
        /// Returns path to the compressed file, or CyvivexError.
        public static FSharpResult<string, Types.CyvivexError> compressCorpusWithLevel(string inputPath, FSharpOption<string> outputPath, int level)
        {
            // A missing input becomes CorpusFileMissing rather than an exception from the
            // compressor.
            if (!File.Exists(inputPath))
                return FSharpResult<string, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusFileMissing(inputPath));

            return compressExistingCorpus(inputPath, outputPath, level);
        }

        public static FSharpResult<string, Types.CyvivexError> compressCorpus(string inputPath, FSharpOption<string> outputPath)
        {
            return compressCorpusWithLevel(inputPath, outputPath, DefaultCompressionLevel);
        }

        // ── Decompression ────────────────────────────────────────────────

        /// Decompress a FUGE .zst compressed corpus back to raw bytes.
        public static FSharpResult<string, Types.CyvivexError> decompressCorpus(string inputPath, FSharpOption<string> outputPath)
        {
            if (!File.Exists(inputPath))
                return FSharpResult<string, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusFileMissing(inputPath));

            return decompressExistingCorpus(inputPath, outputPath);
        }

        /// Streaming decompression: returns a readable stream over the compressed corpus.
        /// Wraps File.OpenRead with ZstdSharp.DecompressionStream.
        public static FSharpResult<Stream, Types.CyvivexError> openDecompressionStream(string zstPath)
        {
            if (!File.Exists(zstPath))
                return FSharpResult<Stream, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusFileMissing(zstPath));

            try
            {
                var inStream = File.OpenRead(zstPath);
                // Arguments are buffer size 0 (library default), end-of-stream check on, and
                // leaveOpen false, so disposing the returned stream also closes the file. The
                // caller owns the returned stream and must dispose it.
                var decompressor = new ZstdSharp.DecompressionStream(inStream, 0, true, false);
                return FSharpResult<Stream, Types.CyvivexError>.NewOk(decompressor);
            }
            catch (Exception ex)
            {
                // Failures opening the file or building the decompressor become
                // CorpusCompressionFailed carrying the exception message.
                return FSharpResult<Stream, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusCompressionFailed(zstPath, ex.Message));
            }
        }

        private static FSharpResult<string, Types.CyvivexError> compressExistingCorpus(string inputPath, FSharpOption<string> outputPath, int level)
        {
            // With no output path the compressed file sits beside the input: "train.fuge" becomes
            // "train.fuge.zst".
            string target = outputPath == null ? inputPath + ".zst" : outputPath.Value;
            try
            {
                using (var input = File.OpenRead(inputPath))
                using (var output = File.Create(target))
                using (var compressor = new ZstdSharp.CompressionStream(output, level, BufferSize, false))
                {
                    input.CopyTo(compressor, BufferSize);
                }
                return FSharpResult<string, Types.CyvivexError>.NewOk(target);
            }
            catch (Exception ex)
            {
                return FSharpResult<string, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusCompressionFailed(inputPath, ex.Message));
            }
        }

        private static FSharpResult<string, Types.CyvivexError> decompressExistingCorpus(string inputPath, FSharpOption<string> outputPath)
        {
            // With no output path the ".zst" suffix is dropped: "train.fuge.zst" becomes
            // "train.fuge"; any other name gets ".fuge" appended.
            string target = outputPath != null
                ? outputPath.Value
                : inputPath.EndsWith(".zst", StringComparison.OrdinalIgnoreCase)
                    ? inputPath.Substring(0, inputPath.Length - 4)
                    : inputPath + UncompressedExtension;
            var opened = openDecompressionStream(inputPath);
            if (opened.IsError)
                return FSharpResult<string, Types.CyvivexError>.NewError(opened.ErrorValue);
            try
            {
                using (var decompressor = opened.ResultValue)
                using (var output = File.Create(target))
                {
                    decompressor.CopyTo(output, BufferSize);
                }
                return FSharpResult<string, Types.CyvivexError>.NewOk(target);
            }
            catch (Exception ex)
            {
                return FSharpResult<string, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusCompressionFailed(inputPath, ex.Message));
            }
        }

        private static FSharpResult<long, Types.CyvivexError> validateCorpusHeader(string path, long fileLength)
        {
            // Header layout as Ingest.writeHeader writes it: magic, version, endianness, token
            // width, token count; the tokens must fill the rest of the file exactly.
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                byte[] magic = reader.ReadBytes(4);
                if (!System.Linq.Enumerable.SequenceEqual(magic, FugeMagic))
                    return FSharpResult<long, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusCompressionFailed(path, "Invalid FUGE magic bytes"));
                ushort version = reader.ReadUInt16();
                if (version != Ingest.FormatVersion)
                    return FSharpResult<long, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusCompressionFailed(path, $"Incompatible FUGE format version: expected {Ingest.FormatVersion}, got {version}"));
                reader.ReadByte();
                byte tokenWidth = reader.ReadByte();
                long tokenCount = reader.ReadInt64();
                long expected = HeaderSize + tokenCount * tokenWidth;
                if (fileLength != expected)
                    return FSharpResult<long, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusCompressionFailed(path, $"File size {fileLength} does not match header: {tokenCount} tokens of {tokenWidth} bytes need {expected}"));
                return FSharpResult<long, Types.CyvivexError>.NewOk(tokenCount);
            }
        }

        // ── Validation ───────────────────────────────────────────────────

        /// Validate a FUGE corpus file: check minimum header size, then the header itself.
        public static FSharpResult<long, Types.CyvivexError> validateCorpusIntegrity(string path)
        {
            if (!File.Exists(path))
                return FSharpResult<long, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusFileMissing(path));

            // This is the size on disk. Only the 16-byte minimum is checked here; the header
            // fields are left to validateCorpusHeader.
            long fileLength = new FileInfo(path).Length;

            // A 12-byte file fails; exactly 16 bytes passes on to the header check.
            if (fileLength < HeaderSize)
                return FSharpResult<long, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusCompressionFailed(path, $"File too small for FUGE header: {fileLength} bytes < {HeaderSize} required"));

            return validateCorpusHeader(path, fileLength);
        }

        // ── File detection ───────────────────────────────────────────────

        /// Check whether a file path ends with the compressed extension.
        public static bool isCompressedCorpus(string path)
        {
            // Case-insensitive, so "train.FUGE.ZST" also counts as compressed.
            return path.EndsWith(CompressedExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// Given a corpus path that might be compressed or uncompressed,
        /// return (pathToUse, false).
        /// If the path ends with .fuge.zst, reuses an up-to-date .fuge file alongside it
        /// or decompresses to it, and returns that path.
        /// If not, returns the original path.
        public static FSharpResult<Tuple<string, bool>, Types.CyvivexError> resolveCorpusPath(string path)
        {
            if (!File.Exists(path))
                return FSharpResult<Tuple<string, bool>, Types.CyvivexError>.NewError(Types.CyvivexError.NewCorpusFileMissing(path));

            // The suffix match guarantees at least 9 characters, so dropping the last 4 leaves the
            // .fuge path: "train.fuge.zst" becomes "train.fuge". The cached copy is reused only if
            // its write time is not older than the .zst.
            if (isCompressedCorpus(path))
            {
                // Return the canonical .fuge path and decompress if needed
                string originalPath = path.Substring(0, path.Length - 4); // remove .zst
                // If uncompressed file exists alongside, use it directly
                if (File.Exists(originalPath) && File.GetLastWriteTimeUtc(originalPath) >= File.GetLastWriteTimeUtc(path))
                    return FSharpResult<Tuple<string, bool>, Types.CyvivexError>.NewOk(Tuple.Create(originalPath, false));

                // Reached when the .fuge is missing or older than the .zst; decompression targets
                // that same path.
                var result = decompressCorpus(path, FSharpOption<string>.Some(originalPath));
                if (result.IsOk)
                    return FSharpResult<Tuple<string, bool>, Types.CyvivexError>.NewOk(Tuple.Create(result.ResultValue, false));
                // Decompression errors pass through unchanged.
                return FSharpResult<Tuple<string, bool>, Types.CyvivexError>.NewError(result.ErrorValue);
            }

            // Uncompressed paths pass through as given; the flag is false on every path in this
            // method.
            return FSharpResult<Tuple<string, bool>, Types.CyvivexError>.NewOk(Tuple.Create(path, false));
        }
    }
}
