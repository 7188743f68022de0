using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Eval
    {
        // ── Benchmark items from cached rows ────────────────────────

        /// <summary>
        /// The cached rows of a benchmark split: `{cacheDir}/{benchName}/{split}.jsonl`, downloaded
        /// there first when the cache holds none. maxRows, when given, caps the download and the rows
        /// returned.
        /// </summary>
        internal static string[] loadBenchmarkRows(string cacheDir, Types.BenchmarkType benchmark, string split, FSharpOption<int> maxRows)
        {
            string[] lines = loadCachedDataset(cacheDir, benchmark, split);
            if (lines.Length == 0)
            {
                Console.WriteLine($"No cached {benchmarkTypeToString(benchmark)}/{split} data in {cacheDir}; downloading...");
                using var client = new HttpClient();
                var numSamples = maxRows != null ? FSharpValueOption<int>.NewValueSome(maxRows.Value) : FSharpValueOption<int>.ValueNone;
                FSharpAsync.RunSynchronously(
                    downloadDatasetAsync(client, benchmark, split, numSamples, cacheDir, Constants.HuggingFaceApiMaxPageSize),
                    FSharpOption<int>.None, FSharpOption<System.Threading.CancellationToken>.None);
                lines = loadCachedDataset(cacheDir, benchmark, split);
            }
            return maxRows != null ? lines.Take(Math.Max(0, maxRows.Value)).ToArray() : lines;
        }

        /// <summary>
        /// The fields of a cached row: a datasets-API row element keeps them under "row", a plain
        /// JSON line holds them itself.
        /// </summary>
        static JsonElement rowFields(JsonElement line) =>
            line.TryGetProperty("row", out var row) && row.ValueKind == JsonValueKind.Object ? row : line;

        static string rowString(JsonElement row, string name) =>
            row.TryGetProperty(name, out var v)
                ? v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Number ? v.GetRawText() : null
                : null;

        /// <summary>An integer field given as a number or as a numeric string; -1 when absent.</summary>
        static int rowInt(JsonElement row, string name)
        {
            string text = rowString(row, name);
            return text != null && int.TryParse(text.Trim(), out int n) ? n : -1;
        }

        static string[] stringArray(JsonElement element) =>
            element.ValueKind == JsonValueKind.Array
                ? element.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText()).ToArray()
                : null;

        static string[] rowStrings(JsonElement row, string name) =>
            row.TryGetProperty(name, out var v) ? stringArray(v) : null;

        /// <summary>
        /// Parses each cached row with parse; rows that are not JSON or lack a field the benchmark
        /// needs (parse gives null) are skipped, and their count is reported.
        /// </summary>
        internal static T[] parseBenchmarkRows<T>(string[] lines, Func<JsonElement, T> parse) where T : class
        {
            var items = new List<T>();
            int skipped = 0;
            foreach (string line in lines)
            {
                T item = null;
                try
                {
                    using var doc = JsonDocument.Parse(line);
                    if (doc.RootElement.ValueKind == JsonValueKind.Object)
                        item = parse(rowFields(doc.RootElement));
                }
                catch (JsonException)
                {
                }
                if (item == null) skipped++;
                else items.Add(item);
            }
            if (skipped > 0)
                Console.WriteLine($"Warning: skipped {skipped} cached row(s) without the benchmark's fields");
            return items.ToArray();
        }

        /// <summary>MMLU row: question, choices, answer (index), subject.</summary>
        internal static MmluItem parseMmluRow(JsonElement row)
        {
            string question = rowString(row, "question");
            string[] choices = rowStrings(row, "choices");
            int answer = rowInt(row, "answer");
            if (question == null || choices == null || answer < 0) return null;
            return new MmluItem(question, choices, answer, rowString(row, "subject") ?? "all");
        }

        /// <summary>HellaSwag row: ctx, endings, label (index), activity_label.</summary>
        internal static HellaSwagItem parseHellaSwagRow(JsonElement row)
        {
            string context = rowString(row, "ctx");
            string[] endings = rowStrings(row, "endings");
            int label = rowInt(row, "label");
            if (context == null || endings == null || label < 0) return null;
            return new HellaSwagItem(context, endings, label, rowString(row, "activity_label") ?? "all");
        }

        /// <summary>
        /// ARC row: question, choices {text, label}, answerKey (one of the labels). The category is
        /// the source prefix of the row's id ("Mercury" of "Mercury_7175875").
        /// </summary>
        internal static ArcItem parseArcRow(JsonElement row)
        {
            string question = rowString(row, "question");
            string answerKey = rowString(row, "answerKey");
            if (question == null || answerKey == null || !row.TryGetProperty("choices", out var choices) || choices.ValueKind != JsonValueKind.Object)
                return null;
            string[] texts = rowStrings(choices, "text");
            string[] labels = rowStrings(choices, "label");
            if (texts == null || labels == null) return null;
            int answerIndex = Array.IndexOf(labels, answerKey.Trim());
            if (answerIndex < 0) return null;
            string id = rowString(row, "id");
            string category = string.IsNullOrEmpty(id) ? "ARC_Challenge" : id.Split('_')[0];
            return new ArcItem(question, labels, texts, answerIndex, category);
        }

        /// <summary>WinoGrande row: sentence, option1, option2, answer ("1" or "2").</summary>
        internal static WinoGrandeItem parseWinoGrandeRow(JsonElement row)
        {
            string sentence = rowString(row, "sentence");
            string option1 = rowString(row, "option1");
            string option2 = rowString(row, "option2");
            int answer = rowInt(row, "answer");
            if (sentence == null || option1 == null || option2 == null || (answer != 1 && answer != 2)) return null;
            return new WinoGrandeItem(sentence, option1, option2, answer - 1);
        }

        /// <summary>PIQA row: goal, sol1, sol2, label (0 or 1).</summary>
        internal static PiqaItem parsePiqaRow(JsonElement row)
        {
            string goal = rowString(row, "goal");
            string sol1 = rowString(row, "sol1");
            string sol2 = rowString(row, "sol2");
            int label = rowInt(row, "label");
            if (goal == null || sol1 == null || sol2 == null || label < 0) return null;
            return new PiqaItem(goal, sol1, sol2, label);
        }

        /// <summary>
        /// TruthfulQA (multiple_choice) row: question and mc1_targets {choices, labels}, where the
        /// label 1 marks the one true answer.
        /// </summary>
        internal static TruthfulQaItem parseTruthfulQaRow(JsonElement row)
        {
            string question = rowString(row, "question");
            if (question == null || !row.TryGetProperty("mc1_targets", out var targets) || targets.ValueKind != JsonValueKind.Object)
                return null;
            string[] choices = rowStrings(targets, "choices");
            string[] labels = rowStrings(targets, "labels");
            if (choices == null || labels == null) return null;
            int answer = Array.IndexOf(labels, "1");
            if (answer < 0) return null;
            return new TruthfulQaItem(question, choices, answer, "mc1");
        }

        /// <summary>GSM8K row: question, answer (worked solution ending in "#### number").</summary>
        internal static Gsm8kItem parseGsm8kRow(JsonElement row)
        {
            string question = rowString(row, "question");
            string answer = rowString(row, "answer");
            if (question == null || answer == null) return null;
            int marker = answer.LastIndexOf("####", StringComparison.Ordinal);
            string numeric = (marker >= 0 ? answer.Substring(marker + 4) : answer).Trim();
            return new Gsm8kItem(question, numeric);
        }

        /// <summary>HumanEval row: task_id, prompt, test, entry_point.</summary>
        internal static HumanEvalItem parseHumanEvalRow(JsonElement row)
        {
            string taskId = rowString(row, "task_id");
            string prompt = rowString(row, "prompt");
            string test = rowString(row, "test");
            string entryPoint = rowString(row, "entry_point");
            if (taskId == null || prompt == null || test == null || entryPoint == null) return null;
            return new HumanEvalItem(taskId, prompt, test, entryPoint);
        }

        // ── Few-shot demonstrations ─────────────────────────────────

        /// <summary>A solved multiple-choice example: its prompt followed by the correct label.</summary>
        internal static string mcqDemonstration(string prompt, string[] labels, int answer) =>
            prompt + " " + (answer >= 0 && answer < labels.Length ? labels[answer] : "") + "\n\n";

        // ── Perplexity ───────────────────────────────────────────────

        /// <summary>
        /// Perplexity of the model on the texts: exp of the mean negative log-probability of each
        /// token after the first, given the tokens before it (teacher forcing). NaN when no text has
        /// two tokens.
        /// </summary>
        internal static double promptPerplexity(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], TorchSharp.torch.Tensor> forward, string[] texts)
        {
            double total = 0.0;
            long count = 0;
            foreach (string text in texts)
            {
                int[] tokens = tokenize.Invoke(text);
                if (tokens.Length < 2) continue;
                using (var logits = forward.Invoke(tokens))
                {
                    total += computeChoiceLogProb(logits, 0, tokens.Skip(1).ToArray());
                }
                count += tokens.Length - 1;
            }
            return count == 0 ? double.NaN : Math.Exp(-total / count);
        }

        // ── HumanEval execution ─────────────────────────────────────

        /// <summary>
        /// Whether the task's prompt followed by the completion passes the task's tests: the program
        /// (prompt, completion, test code, check(entry_point)) runs under python in a temporary
        /// folder and passes when it exits with code 0 within the sandbox timeout.
        /// </summary>
        internal static bool humanEvalPasses(HumanEvalItem item, string completion)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cyvivex-humaneval-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string program = item.hePrompt + completion + "\n\n" + item.heTest + "\n\ncheck(" + item.heEntryPoint + ")\n";
                string path = Path.Combine(dir, "program.py");
                File.WriteAllText(path, program);
                var run = RewardFunctions.runProcess("python", $"\"{path}\"", dir, null, RewardFunctions.SandboxTimeoutMs);
                return run.Item1 == 0;
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
