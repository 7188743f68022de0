using System;
using System.Diagnostics;
using System.IO;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Program
    {
        /// Worker of `ingest`: discovers the documents of inputDir (Ingest readers and cleanup,
        /// binary content filtered out), encodes each document's text with the tokenizer of
        /// tokenizerDir and writes the tokens, one document after another, as a FUGE corpus at
        /// outputPath. With compress the corpus is also written zstd-compressed beside it
        /// (outputPath + ".zst").
        internal static int ingestDataset(bool compress, string outputPath, string inputDir, string tokenizerDir, Unit unitVar)
        {
            try
            {
                var stopwatch = Stopwatch.StartNew();
                Console.WriteLine($"Loading tokenizer from {tokenizerDir}...");
                var tokenizer = Tokenizer.load(tokenizerDir);
                Console.WriteLine($"Discovering documents in {inputDir}...");
                var documents = Ingest.discoverDocuments(
                    inputDir,
                    FSharpOption<FSharpFunc<Types.Document, bool>>.Some(
                        FuncConvert.FromFunc<Types.Document, bool>(Ingest.defaultContentFilter)));
                Console.WriteLine($"Found {documents.Length} documents");

                var outputDir = Path.GetDirectoryName(Path.GetFullPath(outputPath));
                if (!string.IsNullOrEmpty(outputDir))
                    Directory.CreateDirectory(outputDir);

                // The header is written first with a zero count and rewritten once the tokens
                // are all out, so the corpus streams without holding every token.
                long tokenCount = 0L;
                using (var stream = File.Create(outputPath))
                using (var writer = new BinaryWriter(stream))
                {
                    Ingest.writeHeader(writer, 0L);
                    foreach (var doc in documents)
                    {
                        var ids = Tokenizer.encode(tokenizer, doc.Text);
                        foreach (var id in ids)
                            writer.Write(id);
                        tokenCount += ids.Length;
                    }
                    writer.Seek(0, SeekOrigin.Begin);
                    Ingest.writeHeader(writer, tokenCount);
                }
                Console.WriteLine($"Wrote {tokenCount} tokens from {documents.Length} documents to {outputPath}");

                if (compress)
                {
                    var compressed = CorpusCompression.compressCorpus(outputPath, null);
                    if (compressed.IsError)
                    {
                        Console.WriteLine($"Error: compression failed: {compressed.ErrorValue}");
                        return ExitTrainingError;
                    }
                    Console.WriteLine($"Compressed: {compressed.ResultValue}");
                }

                Console.WriteLine($"Ingestion complete in {Ingest.formatElapsed(stopwatch.Elapsed)}");
                return ExitSuccess;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during ingestion: {ex.Message}");
                return ExitTrainingError;
            }
        }
    }
}
