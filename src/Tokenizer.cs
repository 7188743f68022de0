using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.ML.Tokenizers;

namespace Cyvivex
{
    /// The project's BPE tokenizer module: training, encoding and decoding over
    /// Microsoft.ML.Tokenizers.BpeTokenizer.
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Tokenizer
    {
        /// Vocabulary size, the id range reserved for special tokens (first, last) and the
        /// directory the trained tokenizer is written to.
        [Serializable]
        public sealed record TokenizerConfig(int VocabSize, Tuple<int, int> SpecialTokenRange, string OutputDir);

        /// Files of a tokenizer directory: the byte-level vocabulary (token -> id), the merges in
        /// rank order ("left right" per line) and the special tokens (token -> id).
        internal const string VocabFileName = "vocab.json";
        internal const string MergesFileName = "merges.txt";
        internal const string SpecialTokensFileName = "special_tokens.json";

        /// Pre-tokenization: words with an optional leading space, numbers, punctuation runs and
        /// whitespace. Every character falls in some piece, so encoding is lossless.
        internal static readonly Regex preTokenizePattern =
            new Regex(@"'s|'t|'re|'ve|'m|'ll|'d| ?\p{L}+| ?\p{N}+| ?[^\s\p{L}\p{N}]+|\s+(?!\S)|\s+", RegexOptions.Compiled);

        /// Special tokens at the ids the rest of the program uses: the chat template
        /// (FineTuningData, Inference's structured-think layout 521 message 523 522), the code
        /// markup (Ingest, isMarkupControlToken), the language markers (KnownNaturalLanguages),
        /// fill-in-the-middle (Ingest.applyFimTransform, Inference's channel layout 570/571/572),
        /// thinking (isThinkingControlToken 573/574) and the tool-call block
        /// (McpClient.accumulateToken 530/531).
        internal static FSharpList<Tuple<string, int>> specialTokenIds()
        {
            var fixedTokens = new List<Tuple<string, int>>
            {
                Tuple.Create("<|system|>", 520),
                Tuple.Create("<|user|>", 521),
                Tuple.Create("<|assistant|>", 522),
                Tuple.Create("<|end|>", 523),
                Tuple.Create("<|tool_call_start|>", 530),
                Tuple.Create("<|tool_call_end|>", 531),
                Tuple.Create("<|code_start|>", 550),
                Tuple.Create("<|code_end|>", 551),
                Tuple.Create("<|code_lang|>", 552),
                Tuple.Create("<|fim_prefix|>", 570),
                Tuple.Create("<|fim_suffix|>", 571),
                Tuple.Create("<|fim_middle|>", 572),
                Tuple.Create("<|think_start|>", 573),
                Tuple.Create("<|think_end|>", 574),
            };
            foreach (var entry in Types.KnownNaturalLanguages.languages)
                fixedTokens.Add(Tuple.Create(entry.TokenTag, entry.TokenId));
            return ListModule.OfSeq(fixedTokens.OrderBy(t => t.Item2));
        }

        /// The byte-level alphabet: printable bytes stand for themselves, the others for the
        /// characters from U+0100 on (space is 'Ġ'), as BpeTokenizer's ByteLevel mode expects.
        internal static string[] byteSymbols()
        {
            var symbols = new string[256];
            int next = 0;
            for (int b = 0; b < 256; b++)
            {
                bool printable = (b >= '!' && b <= '~') || (b >= 0xA1 && b <= 0xAC) || (b >= 0xAE && b <= 0xFF);
                symbols[b] = printable ? ((char)b).ToString() : ((char)(256 + next++)).ToString();
            }
            return symbols;
        }

        internal static PreTokenizer makePreTokenizer(IReadOnlyDictionary<string, int> specialTokens)
        {
            return new RegexPreTokenizer(preTokenizePattern, specialTokens);
        }

        /// Learns byte-level BPE merges from the samples until the vocabulary holds VocabSize ids
        /// (the 256 byte tokens first, then one id per merge, skipping the special-token range) or
        /// no pair is left, and writes vocab.json, merges.txt and special_tokens.json to OutputDir.
        /// Ties between equally frequent pairs go to the ordinally smaller pair, so the same
        /// samples always give the same files.
        public static void trainBpe(TokenizerConfig config, FSharpList<string> samples)
        {
            var specials = specialTokenIds().ToDictionary(t => t.Item1, t => t.Item2);
            var preTokenizer = makePreTokenizer(specials);
            var symbols = byteSymbols();

            // Word frequencies over the pre-tokenized samples; special tokens are not learnt.
            var wordCounts = new Dictionary<string, long>(StringComparer.Ordinal);
            foreach (var sample in samples)
            {
                foreach (var (offset, length) in preTokenizer.PreTokenize(sample))
                {
                    var piece = sample.Substring(offset, length);
                    if (specials.ContainsKey(piece))
                        continue;
                    wordCounts.TryGetValue(piece, out var c);
                    wordCounts[piece] = c + 1;
                }
            }

            var wordsInOrder = wordCounts.Keys.OrderBy(w => w, StringComparer.Ordinal).ToArray();
            var words = new List<string>[wordsInOrder.Length];
            var freqs = new long[wordsInOrder.Length];
            for (int i = 0; i < wordsInOrder.Length; i++)
            {
                words[i] = Encoding.UTF8.GetBytes(wordsInOrder[i]).Select(b => symbols[b]).ToList();
                freqs[i] = wordCounts[wordsInOrder[i]];
            }

            var pairCounts = new Dictionary<(string, string), long>();
            var pairWords = new Dictionary<(string, string), HashSet<int>>();
            void countPairs(int w, long sign)
            {
                var syms = words[w];
                for (int j = 0; j + 1 < syms.Count; j++)
                {
                    var pair = (syms[j], syms[j + 1]);
                    pairCounts.TryGetValue(pair, out var c);
                    c += sign * freqs[w];
                    if (c == 0)
                        pairCounts.Remove(pair);
                    else
                        pairCounts[pair] = c;
                    if (sign > 0)
                    {
                        if (!pairWords.TryGetValue(pair, out var set))
                            pairWords[pair] = set = new HashSet<int>();
                        set.Add(w);
                    }
                }
            }
            for (int w = 0; w < words.Length; w++)
                countPairs(w, 1);

            var vocab = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int b = 0; b < 256; b++)
                vocab[symbols[b]] = b;
            var merges = new List<string>();
            int rangeStart = config.SpecialTokenRange.Item1;
            int rangeEnd = config.SpecialTokenRange.Item2;
            int nextId = 256;

            while (true)
            {
                if (nextId >= rangeStart && nextId < rangeEnd)
                    nextId = rangeEnd;
                if (nextId >= config.VocabSize || pairCounts.Count == 0)
                    break;

                var best = default((string, string));
                long bestCount = 0;
                foreach (var kv in pairCounts)
                {
                    if (kv.Value > bestCount
                        || (kv.Value == bestCount && comparePairs(kv.Key, best) < 0))
                    {
                        best = kv.Key;
                        bestCount = kv.Value;
                    }
                }

                var merged = best.Item1 + best.Item2;
                merges.Add(best.Item1 + " " + best.Item2);
                if (!vocab.ContainsKey(merged))
                    vocab[merged] = nextId++;

                foreach (var w in pairWords[best].ToArray())
                {
                    var syms = words[w];
                    bool present = false;
                    for (int j = 0; j + 1 < syms.Count; j++)
                        if (syms[j] == best.Item1 && syms[j + 1] == best.Item2) { present = true; break; }
                    if (!present)
                        continue;
                    countPairs(w, -1);
                    var updated = new List<string>(syms.Count);
                    for (int j = 0; j < syms.Count; j++)
                    {
                        if (j + 1 < syms.Count && syms[j] == best.Item1 && syms[j + 1] == best.Item2)
                        {
                            updated.Add(merged);
                            j++;
                        }
                        else
                        {
                            updated.Add(syms[j]);
                        }
                    }
                    words[w] = updated;
                    countPairs(w, 1);
                }
                pairWords.Remove(best);
            }

            Directory.CreateDirectory(config.OutputDir);
            writeTokenMap(Path.Combine(config.OutputDir, VocabFileName), vocab);
            File.WriteAllText(Path.Combine(config.OutputDir, MergesFileName),
                "#version: 0.2\n" + string.Concat(merges.Select(m => m + "\n")), new UTF8Encoding(false));
            writeTokenMap(Path.Combine(config.OutputDir, SpecialTokensFileName), specials);
        }

        private static int comparePairs((string, string) a, (string, string) b)
        {
            int first = string.CompareOrdinal(a.Item1, b.Item1);
            return first != 0 ? first : string.CompareOrdinal(a.Item2, b.Item2);
        }

        private static void writeTokenMap(string path, Dictionary<string, int> map)
        {
            using var stream = File.Create(path);
            using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            writer.WriteStartObject();
            foreach (var kv in map.OrderBy(kv => kv.Value))
                writer.WriteNumber(kv.Key, kv.Value);
            writer.WriteEndObject();
        }

        /// Loads a tokenizer directory written by trainBpe.
        public static BpeTokenizer load(string tokenizerDir)
        {
            var specials = JsonSerializer.Deserialize<Dictionary<string, int>>(
                File.ReadAllText(Path.Combine(tokenizerDir, SpecialTokensFileName)));
            var options = new BpeOptions(Path.Combine(tokenizerDir, VocabFileName), Path.Combine(tokenizerDir, MergesFileName))
            {
                ByteLevel = true,
                SpecialTokens = specials,
                PreTokenizer = makePreTokenizer(specials),
            };
            return BpeTokenizer.Create(options);
        }

        public static int[] encode(BpeTokenizer tokenizer, string text)
        {
            return tokenizer.EncodeToIds(text).ToArray();
        }

        public static string decode(BpeTokenizer tokenizer, int[] ids)
        {
            return tokenizer.Decode(ids);
        }
    }
}
