/*
 * Tests that run the command-line tool through Cli.Run for the tokenize, ingest and decompress
 * commands, then check the results against the library's own readers and tokenizer. Each test
 * calls Documents to build a fresh folder of sample files, one per readable format. Tests that
 * need a tokenizer first train one with a vocabulary size of 400. Expected values come from
 * Discover and Tokenizer.encode/decode, so the checks compare the tool's output with direct
 * library calls on the same documents.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

namespace Cyvivex.Tests
{
    public class TokenizeIngestTests
    {
        /// A folder with one document of every format the readers handle. The epub is an EPUB 3
        /// (mimetype stored first, container, package with a nav page, one XHTML chapter).
        private static string Documents()
        {
            // The documents sit in a "docs" subfolder so tests can place tokenizer folders and
            // corpus files beside it, in the parent folder they get from Path.GetDirectoryName.
            var docs = Path.Combine(Cli.TempDir(), "docs");
            Directory.CreateDirectory(docs);
            // The fenced python block is what later shows up as the code_start/code_lang markers
            // in the cleaned markdown text.
            File.WriteAllText(Path.Combine(docs, "a.md"), "# Notes\n\nSome *markdown* prose about tokens.\n\n```python\nprint(\"hi\")\n```\n");
            // Accented letters, an em dash and an emoji outside the Basic Multilingual Plane test
            // non-ASCII UTF-8 input.
            File.WriteAllText(Path.Combine(docs, "b.txt"), "Plain text: Hyvää päivää, señor — 🙂.\n");
            File.WriteAllText(Path.Combine(docs, "c.rst"), "Title\n=====\n\nSome reStructuredText.\n");
            // One chat record whose two message contents are expected back as "What is 2+2?\nIt is
            // 4.".
            File.WriteAllText(Path.Combine(docs, "d.jsonl"),
                "{\"messages\":[{\"role\":\"user\",\"content\":\"What is 2+2?\"},{\"role\":\"assistant\",\"content\":\"It is 4.\"}]}\n");
            File.WriteAllText(Path.Combine(docs, "e.py"), "def add(a, b):\n    return a + b\n");
            WriteEpub(Path.Combine(docs, "f.epub"), "<h1>Chapter One</h1><p>The epub chapter text.</p>");
            // The Parquet writer is async, and this helper is synchronous, so it blocks on the
            // task until the file is written.
            ParquetIO.writeDocumentsAsync(Path.Combine(docs, "g.parquet"), ListModule.OfSeq(new[]
            {
                new Types.Document("s1", "Parquet row one."),
                new Types.Document("s2", "Parquet row two."),
            })).GetAwaiter().GetResult();
            return docs;
        }

        private static void WriteEpub(string path, string body)
        {
            // In Create mode the archive allows only one open entry stream at a time, so each add
            // call disposes its writer before the next entry is created.
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            void add(string name, string text, CompressionLevel level)
            {
                // UTF8Encoding(false) writes no byte-order mark, so each entry, the mimetype in
                // particular, holds exactly the given text.
                using var writer = new StreamWriter(zip.CreateEntry(name, level).Open(), new UTF8Encoding(false));
                writer.Write(text);
            }
            // The EPUB container format requires the mimetype entry to be first and stored
            // uncompressed, so it is added before every other entry and with NoCompression.
            add("mimetype", "application/epub+zip", CompressionLevel.NoCompression);
            add("META-INF/container.xml",
                "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
                "<rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>",
                CompressionLevel.Optimal);
            // The manifest lists both the nav page and the chapter, but the spine names only
            // chapter1.
            add("OEBPS/content.opf",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\" unique-identifier=\"id\">" +
                "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:identifier id=\"id\">urn:uuid:1</dc:identifier><dc:title>T</dc:title><dc:language>en</dc:language></metadata>" +
                "<manifest><item id=\"nav\" href=\"nav.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/>" +
                "<item id=\"c1\" href=\"chapter1.xhtml\" media-type=\"application/xhtml+xml\"/></manifest><spine><itemref idref=\"c1\"/></spine></package>",
                CompressionLevel.Optimal);
            add("OEBPS/nav.xhtml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:epub=\"http://www.idpf.org/2007/ops\"><head><title>Nav</title></head>" +
                "<body><nav epub:type=\"toc\"><ol><li><a href=\"chapter1.xhtml\">Chapter One</a></li></ol></nav></body></html>",
                CompressionLevel.Optimal);
            add("OEBPS/chapter1.xhtml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>C1</title></head><body>" + body + "</body></html>",
                CompressionLevel.Optimal);
        }

        /// <summary>
        /// The C# method group is wrapped with FuncConvert and passed as Some, so discovery applies
        /// Ingest.defaultContentFilter to every document.
        /// </summary>
        private static FSharpList<Types.Document> Discover(string docs) =>
            Ingest.discoverDocuments(docs, FSharpOption<FSharpFunc<Types.Document, bool>>.Some(
                FuncConvert.FromFunc<Types.Document, bool>(Ingest.defaultContentFilter)));

        [Fact]
        public void Tokenize_writes_the_same_tokenizer_twice_and_refuses_bad_input()
        {
            var docs = Documents();
            var dir = Path.GetDirectoryName(docs);
            var tok1 = Path.Combine(dir, "tok1");
            var tok2 = Path.Combine(dir, "tok2");

            // Training twice on the same input into separate folders must give byte-identical
            // files, so tokenizer training has to be deterministic.
            var (code, output) = Cli.Run("tokenize", "--input", docs, "--output", tok1, "--vocab-size", "400");
            Assert.Equal(0, code);
            Assert.Contains("Tokenizer saved to " + tok1, output);
            Assert.Equal(0, Cli.Run("tokenize", "--input", docs, "--output", tok2, "--vocab-size", "400").Code);
            // Sorting by name makes the comparison with the exact set of three expected files
            // independent of directory order.
            var files = Directory.GetFiles(tok1).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "merges.txt", "special_tokens.json", "vocab.json" }, files);
            foreach (var f in files)
                Assert.Equal(File.ReadAllBytes(Path.Combine(tok1, f)), File.ReadAllBytes(Path.Combine(tok2, f)));
            // Learnt ids stop below the vocabulary size.
            Assert.True(Tokenizer.load(tok1).Vocabulary.Values.Max() < 400);

            // A vocabulary size that is not a number must exit with 1, and an input folder that
            // does not exist must exit with 2.
            Assert.Equal(1, Cli.Run("tokenize", "--input", docs, "--output", tok1, "--vocab-size", "abc").Code);
            Assert.Equal(2, Cli.Run("tokenize", "--input", Path.Combine(dir, "none"), "--output", tok1, "--vocab-size", "400").Code);
        }

        [Fact]
        public void Ingest_writes_a_corpus_that_decodes_to_the_cleaned_documents()
        {
            var docs = Documents();
            var dir = Path.GetDirectoryName(docs);
            var tok = Path.Combine(dir, "tok");
            var corpus = Path.Combine(dir, "corpus.fuge");
            Assert.Equal(0, Cli.Run("tokenize", "--input", docs, "--output", tok, "--vocab-size", "400").Code);

            // With --compress the run also writes a .zst copy next to the corpus, and the output
            // reports that path.
            var (code, output) = Cli.Run("ingest", "--input", docs, "--output", corpus, "--tokenizer", tok, "--compress");
            Assert.Equal(0, code);
            Assert.Contains("Compressed: " + corpus + ".zst", output);

            var tokenizer = Tokenizer.load(tok);
            var documents = Discover(docs);
            // The corpus is expected to hold exactly the per-document encodings, back to back: the
            // token count is their sum, and decoding all tokens gives the plain concatenation of
            // the texts.
            int expected = documents.Sum(d => Tokenizer.encode(tokenizer, d.Text).Length);
            int[] tokens;
            using (var reader = Ingest.openCorpusReader(corpus).ResultValue)
            {
                Assert.Equal(expected, reader.TokenCount);
                // The whole corpus is read from offset 0; TokenCount is narrowed to int because
                // readTokens takes an int length.
                tokens = Ingest.readTokens(reader, 0L, (int)reader.TokenCount);
            }
            Assert.Equal(string.Concat(documents.Select(d => d.Text)), Tokenizer.decode(tokenizer, tokens));

            var restored = Path.Combine(dir, "restored.fuge");
            // Decompressing the .zst file must restore the original corpus byte for byte.
            Assert.Equal(0, Cli.Run("decompress", "--input", corpus + ".zst", "--output", restored).Code);
            Assert.Equal(File.ReadAllBytes(corpus), File.ReadAllBytes(restored));

            var mix = Path.Combine(dir, "mix.json");
            // The test never creates web.fuge or code.fuge, so this run checks only that the mix
            // config loads and that each source is printed with its weight to three decimals.
            File.WriteAllText(mix, "{\"sources\":[{\"path\":\"web.fuge\",\"domain\":\"web\",\"weight\":0.7,\"format\":\"Markdown\"}," +
                "{\"path\":\"code.fuge\",\"domain\":\"code\",\"weight\":0.3,\"format\":\"Parquet\"}],\"strategy\":\"Static\",\"seed\":7}");
            (code, output) = Cli.Run("ingest", "--config", mix);
            Assert.Equal(0, code);
            Assert.Contains("Loaded mix config: 2 sources", output);
            Assert.Contains("[web] weight=0.700 format=Markdown path=web.fuge", output);
            Assert.Contains("[code] weight=0.300 format=Parquet path=code.fuge", output);

            // A tokenizer folder that does not exist makes ingest exit with 2.
            Assert.Equal(2, Cli.Run("ingest", "--input", docs, "--output", corpus, "--tokenizer", Path.Combine(dir, "none")).Code);
        }

        [Fact]
        public void Encode_then_decode_gives_the_text_back_with_special_tokens_as_single_ids()
        {
            var docs = Documents();
            var tok = Path.Combine(Path.GetDirectoryName(docs), "tok");
            Assert.Equal(0, Cli.Run("tokenize", "--input", docs, "--output", tok, "--vocab-size", "400").Code);
            var tokenizer = Tokenizer.load(tok);

            // These round trips cover whitespace runs, CRLF, U+0120, the replacement character, an
            // emoji, NUL and chat special tokens, each of which must decode to exactly the input.
            foreach (var text in new[]
            {
                "Plain text: Hyvää päivää, señor — 🙂.\n  spaces\t\ttabs\r\n",
                "\u0120 \uFFFD \U0001F600 \0 control",
                "<|system|>\nBe brief.<|end|>\n<|user|>\nHi<|end|>\n<|assistant|>\nHello<|end|>",
            })
                Assert.Equal(text, Tokenizer.decode(tokenizer, Tokenizer.encode(tokenizer, text)));

            // Special tokens encode to fixed single ids above the learnt range of 400, whatever
            // the merges are. The ids follow the tokenizer's own table, not the order of the
            // string: here <|end|> is 523 while <|assistant|> is 522.
            Assert.Equal(new[] { 521, 523, 522, 530, 531 }, Tokenizer.encode(tokenizer, "<|user|><|end|><|assistant|><|tool_call_start|><|tool_call_end|>"));
            Assert.Equal(new[] { 560, 561, 562 }, Tokenizer.encode(tokenizer, "<|lang_en|><|lang_fi|><|lang_es|>"));
            Assert.Equal(new[] { 570, 571, 572, 573, 574 },
                Tokenizer.encode(tokenizer, "<|fim_prefix|><|fim_suffix|><|fim_middle|><|think_start|><|think_end|>"));
        }

        [Fact]
        public void Every_document_format_is_read_and_cleaned()
        {
            var docs = Documents();
            // A closing fence stays on its own line (the cleanup then drops both fence lines).
            File.WriteAllText(Path.Combine(docs, "h.txt"), "Intro:\n```\nx = 1\n```\nand then the prose\ngoes on.\n");
            var documents = Discover(docs);
            // When a file yields more than one document, like the two-row Parquet file, its texts
            // are joined with newlines, so each file can be checked as a single string.
            string textOf(string file) =>
                string.Join("\n", documents.Where(d => Path.GetFileName(d.Source) == file).Select(d => d.Text));

            Assert.Contains("Some markdown prose about tokens.", textOf("a.md"));
            Assert.Contains("<|code_start|><|code_lang|>python", textOf("a.md"));
            Assert.Contains("Hyvää päivää, señor", textOf("b.txt"));
            Assert.Contains("Some reStructuredText.", textOf("c.rst"));
            Assert.Equal("What is 2+2?\nIt is 4.", textOf("d.jsonl"));
            // A .py file is wrapped in code markers with the language name, and a blank line comes
            // before code_end.
            Assert.Equal("<|code_start|><|code_lang|>python\ndef add(a, b):\n    return a + b\n\n<|code_end|>", textOf("e.py"));
            Assert.Contains("Chapter One", textOf("f.epub"));
            Assert.Contains("The epub chapter text.", textOf("f.epub"));
            Assert.Equal("Parquet row one.\nParquet row two.", textOf("g.parquet"));
            Assert.Equal("Intro:\nx = 1\nand then the prose goes on.", textOf("h.txt"));
        }
    }
}
