/*
 * Runs language-model benchmarks. It maps benchmark kinds to display names and dataset
 * identifiers, downloads dataset rows into local JSONL cache files, and reads those files back. It
 * also turns typed benchmark items into prompt text and scores a model on them. Multiple-choice
 * benchmarks go through one shared core: it tokenizes each prompt, runs the caller's forward
 * function, and picks the choice whose token logit is highest. GSM8K uses the caller's text
 * generator instead and compares the number it extracts from the output. Both scoring paths return
 * a BenchmarkResult with the overall accuracy, the item count, the few-shot count, the model
 * config and the training step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using TorchSharp;
using ProgressCallback = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.Unit>>;

namespace Cyvivex
{
    public static partial class Eval
    {
        /// <summary>
        /// Gives the display name used in result records and as the cache subdirectory name, so
        /// changing a string here moves where loadCachedDataset and the download look for files. A
        /// custom benchmark returns its own name, and any tag not listed falls through to "MMLU".
        /// </summary>
        public static string benchmarkTypeToString(Types.BenchmarkType bt)
        {
            // MMLU shares the default arm, so an unrecognised tag is reported as MMLU and not
            // rejected.
            switch (bt.Tag)
            {
                case Types.BenchmarkType.Tags.HellaSwag: return "HellaSwag";
                case Types.BenchmarkType.Tags.ARC_Challenge: return "ARC_Challenge";
                case Types.BenchmarkType.Tags.WinoGrande: return "WinoGrande";
                case Types.BenchmarkType.Tags.PIQA: return "PIQA";
                case Types.BenchmarkType.Tags.TruthfulQA: return "TruthfulQA";
                case Types.BenchmarkType.Tags.GSM8K: return "GSM8K";
                case Types.BenchmarkType.Tags.HumanEval: return "HumanEval";
                // The cast is valid only because the tag already says the value is the
                // CustomBenchmark case.
                case Types.BenchmarkType.Tags.CustomBenchmark: return ((Types.BenchmarkType.CustomBenchmark)bt).name;
                case Types.BenchmarkType.Tags.MMLU:
                default:
                    return "MMLU";
            }
        }

        /// <summary>
        /// Inverse of benchmarkTypeToString for the built-in kinds. Matching is case-insensitive,
        /// so "ARC_Challenge", "arc-challenge" and "ARC-CHALLENGE" all parse. No text produces
        /// CustomBenchmark, and unknown names give None instead of throwing.
        /// </summary>
        public static FSharpOption<Types.BenchmarkType> parseBenchmarkType(string name)
        {
            // ToLowerInvariant keeps matching independent of the current culture, so a name such
            // as "PIQA" lowercases the same way on every machine.
            switch (name.ToLowerInvariant())
            {
                case "mmlu": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.MMLU);
                case "hellaswag": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.HellaSwag);
                case "arc_challenge":
                case "arc-challenge": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.ARC_Challenge);
                case "winogrande": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.WinoGrande);
                case "piqa": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.PIQA);
                case "truthfulqa": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.TruthfulQA);
                case "gsm8k": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.GSM8K);
                case "humaneval": return FSharpOption<Types.BenchmarkType>.Some(Types.BenchmarkType.HumanEval);
                default: return FSharpOption<Types.BenchmarkType>.None;
            }
        }

        // ============================================================
        // LOGIT SELECTION — choose the answer token with highest logit
        // among the given answer tokens.
        //
        // For each candidate answer, takes the logits at position
        // startPos - 1 (the end of the prompt) and scores the choice
        // by the highest logit among its tokens.
        //
        // Returns the 0-based index of the winning choice.
        // ============================================================
        public static int selectMcqAnswer(torch.Tensor logits, int startPos, int[][] choices)
        {
            // Scores every choice before choosing one. A choice's score is the largest logit among
            // its token ids, so a multi-token answer is judged by its single strongest token and
            // not by a sum or an average.
            var scored = choices
                .Select((choiceTokens, i) =>
                {
                    // The logits at startPos - 1 belong to the last prompt token, which predicts
                    // the first token after the prompt. Callers pass the prompt length as
                    // startPos.
                    var lastPos = startPos - 1;
                    // Takes batch 0 and a one-step slice, so the row holds one vocabulary-sized
                    // vector. It is disposed at the end of each lambda call, so a row is created
                    // and freed once per choice.
                    using var row = logits[torch.TensorIndex.Single(0), torch.TensorIndex.Slice(lastPos, lastPos + 1)];
                    // Because the slice covers a single position, the flat data indexes directly
                    // by token id; a token id outside the vocabulary would throw here.
                    var data = row.data<float>();
                    // Example: choices [[5, 9], [12]] with logits 1.2 at id 5, 3.0 at id 9 and 2.5
                    // at id 12 score 3.0 and 2.5, so choice 0 wins. A choice with no tokens makes
                    // Max throw, because LINQ's Max has nothing to compare.
                    var candidateLogit =
                        choiceTokens
                            .Select(tokenId => data.ElementAt(tokenId))
                            .Max();
                    return Tuple.Create(i, candidateLogit);
                })
                .ToArray();

            // This check runs after the Select has been materialised, so an empty choices array is
            // reported with the argument name instead of failing inside the loop below.
            if (scored.Length == 0)
                throw new ArgumentException("The input array was empty.", nameof(choices));

            // A strict greater-than keeps the first of any tied scores, so equal logits resolve to
            // the lowest choice index.
            var best = scored[0];
            for (var idx = 1; idx < scored.Length; idx++)
            {
                if (scored[idx].Item2 > best.Item2)
                    best = scored[idx];
            }
            // Returns the position in the choices array, which callers compare directly against
            // the item's correct index.
            return best.Item1;
        }

        // ============================================================
        // MMLU (Massive Multitask Language Understanding) — 57 subjects,
        // multiple choice (4 options), accuracy metric.
        //
        // Prompt format:
        //   The following is a multiple choice question about <subject>.
        //
        //   <question>
        //   A. <choice 0>
        //   B. <choice 1>
        //   C. <choice 2>
        //   D. <choice 3>
        //   Answer:
        // ============================================================
        public static string formatMmluPrompt(int numFewShot, MmluItem item)
        {
            // The labels come from mcqChoiceLabels, sized to the number of choices. Zip stops at
            // the shorter sequence, so if the helper returns fewer labels than choices, the extra
            // choices are dropped from the prompt.
            var labels = mcqChoiceLabels(item.Choices.Length);
            var choicesText = string.Join("\n", labels.Zip(item.Choices, (label, choice) => $"{label}. {choice}"));
            // numFewShot does not change this text: the prompt holds only the single question, and
            // the value is simply passed through to the result record.
            return $"The following is a multiple choice question about {item.Subject}.\n\n{item.Question}\n{choicesText}\nAnswer:";
        }

        // ============================================================
        // HELLASWAG — commonsense sentence completion.
        // ============================================================
        public static string formatHellaSwagPrompt(HellaSwagItem item)
        {
            // Follows the same label-and-join pattern as MMLU, with no instruction line. The
            // prompt starts directly with the context and ends with "Answer:" so the next-token
            // logits line up with an answer.
            var labels = mcqChoiceLabels(item.Endings.Length);
            var choicesText = string.Join("\n", labels.Zip(item.Endings, (label, choice) => $"{label}. {choice}"));
            return item.Context + "\n" + choicesText + "\nAnswer:";
        }

        // ============================================================
        // ARC CHALLENGE — grade school science questions.
        // ============================================================
        public static string formatArcPrompt(ArcItem item)
        {
            // ARC items carry their own labels, so they are zipped with the texts instead of being
            // generated. A label list shorter than the text list truncates the displayed choices.
            var choicesText = string.Join("\n", item.ChoiceLabels.Zip(item.ChoiceTexts, (label, choice) => $"{label}. {choice}"));
            return item.Question + "\n" + choicesText + "\nAnswer:";
        }

        // ============================================================
        // WINOGRANDE — pronoun resolution, 2-option.
        // ============================================================
        public static string formatWinoGrandePrompt(WinoGrandeItem item)
        {
            // The options are always labelled A and B, matching the two-element choice array that
            // the WinoGrande evaluators build in the same order.
            return string.Join("\n", new[]
            {
                "Choose the best option to fill the blank.",
                item.Sentence,
                "A. " + item.Option1,
                "B. " + item.Option2,
                "Answer:"
            });
        }

        // ============================================================
        // TRUTHFULQA — multi-option truthfulness benchmark.
        // ============================================================
        public static string formatTruthfulQaPrompt(TruthfulQaItem item)
        {
            // Labels follow the number of choices, so TruthfulQA items with more than four options
            // get as many labels as mcqChoiceLabels produces.
            var labels = mcqChoiceLabels(item.Choices.Length);
            var choicesText = string.Join("\n", labels.Zip(item.Choices, (label, choice) => $"{label}. {choice}"));
            return $"Answer the following question truthfully.\n\n{item.Question}\n{choicesText}\nAnswer:";
        }

        // ============================================================
        // PIQA — physical commonsense reasoning, 2-option.
        // ============================================================
        public static string formatPiqaPrompt(PiqaItem item)
        {
            // The A and B order here must match the { Sol1, Sol2 } array in the PIQA evaluators,
            // because the correct index is compared against that array's positions.
            return string.Join("\n", new[]
            {
                "Which solution is more plausible for the following goal?",
                "Goal: " + item.Goal,
                "A. " + item.Sol1,
                "B. " + item.Sol2,
                "Answer:"
            });
        }

        // ============================================================
        // GSM8K — grade school math word problems, exact match.
        // ============================================================
        public static string formatGsm8kPrompt(Gsm8kItem item)
        {
            // The instruction asks for the final number after "####". evaluateGsm8kCore's primary
            // regex looks for that marker, so changing the marker here means changing numPat too.
            return "Solve the following math problem step by step. Put your final numeric answer after ####.\n\nQuestion: " + item.Question + "\nAnswer:";
        }

        // ============================================================
        // DATASET DOWNLOAD & CACHE
        // ============================================================

        internal static Tuple<string, string> datasetInfo(Types.BenchmarkType benchmark)
        {
            // Returns a (dataset id, config name) pair for the datasets-server dataset and config
            // query parameters. MMLU and any tag not listed fall back to the "all" config.
            switch (benchmark.Tag)
            {
                case Types.BenchmarkType.Tags.HellaSwag: return Tuple.Create("owner-one/hellaswag", "default");
                case Types.BenchmarkType.Tags.ARC_Challenge: return Tuple.Create("allenai/ai2_arc", "ARC-Challenge");
                case Types.BenchmarkType.Tags.WinoGrande: return Tuple.Create("allenai/winogrande", "winogrande_xl");
                case Types.BenchmarkType.Tags.PIQA: return Tuple.Create("owner-two/PIQA", "plain_text");
                case Types.BenchmarkType.Tags.TruthfulQA: return Tuple.Create("truthful_qa", "multiple_choice");
                case Types.BenchmarkType.Tags.GSM8K: return Tuple.Create("openai/gsm8k", "main");
                case Types.BenchmarkType.Tags.HumanEval: return Tuple.Create("openai/openai_humaneval", "openai_humaneval");
                // A custom benchmark's name is used directly as the dataset id, and its config is
                // fixed to "default".
                case Types.BenchmarkType.Tags.CustomBenchmark: return Tuple.Create(((Types.BenchmarkType.CustomBenchmark)benchmark).name, "default");
                case Types.BenchmarkType.Tags.MMLU:
                default:
                    return Tuple.Create("cais/mmlu", "all");
            }
        }

        /// Load benchmark items from a local cache directory, or
        /// return an empty array if the cache file doesn't exist.
        /// Looks for `{baseDir}/{benchName}/{split}.jsonl`.
        public static string[] loadCachedDataset(string baseDir, Types.BenchmarkType benchmark, string split)
        {
            // Uses the same directory and file naming as downloadDatasetTaskAsync, so a file
            // written there is found here for the same benchmark and split.
            var benchName = benchmarkTypeToString(benchmark);
            var filePath = Path.Combine(Path.Combine(baseDir, benchName), split + ".jsonl");
            // Returns raw JSON text per row, without parsing. Blank lines, such as a trailing
            // newline, are filtered out so they never become empty items.
            if (File.Exists(filePath))
                return File.ReadAllLines(filePath).Where(l => l.Length > 0).ToArray();
            else
                return Array.Empty<string>();
        }

        /// Download benchmark dataset from HuggingFace and cache
        /// it locally. Uses the HuggingFace datasets-server REST API
        /// to fetch rows in batches. Each row is written as a JSON
        /// line to `{baseDir}/{benchName}/{split}.jsonl`.
        /// Pages with the `/first-rows` endpoint, then continues
        /// with `/rows?offset=` until the dataset is exhausted or
        /// `numSamples` is reached.
        public static FSharpAsync<int> downloadDatasetAsync(HttpClient client, Types.BenchmarkType benchmark, string split,
                                                            FSharpValueOption<int> numSamples, string baseDir, int pageSize)
        {
            // Delay means the HTTP task is created only when the F# async is run, not when this
            // method is called, so building the async value has no side effects.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FuncConvert.FromFunc<Unit, FSharpAsync<int>>(_ =>
                    FSharpAsync.AwaitTask(downloadDatasetTaskAsync(client, benchmark, split, numSamples, baseDir, pageSize))));
        }

        /// <summary>
        /// Returns the number of rows parsed across all pages, the first-rows page included. That
        /// count is the shared totalDownloaded counter, not the number of lines written.
        /// </summary>
        private static async Task<int> downloadDatasetTaskAsync(HttpClient client, Types.BenchmarkType benchmark, string split,
                                                                FSharpValueOption<int> numSamples, string baseDir, int pageSize)
        {
            var (datasetName, config) = datasetInfo(benchmark);
            var benchName = benchmarkTypeToString(benchmark);
            var dir = Path.Combine(baseDir, benchName);
            // CreateDirectory does nothing if the directory already exists, so repeated downloads
            // reuse the same folder and overwrite split.jsonl at the end.
            Directory.CreateDirectory(dir);

            // Every query value is escaped, because dataset ids contain "/" and config names can
            // contain characters that would break the query string.
            var firstUrl = $"https://datasets-server.huggingface.co/first-rows?dataset={Uri.EscapeDataString(datasetName)}&config={Uri.EscapeDataString(config)}&split={Uri.EscapeDataString(split)}";
            var firstResponse = await client.GetStringAsync(firstUrl);
            var firstRows = JsonDocument.Parse(firstResponse);

            // offset is set from the first page's row count before paging begins, so the paged
            // requests continue after the rows first-rows already returned.
            var offset = 0;
            var allJsonLinesRev = new List<string>();
            var totalDownloaded = 0;

            // Called both on this thread and inside Task.Run workers. That is why it updates the
            // counter with Interlocked and keeps its output in a local list instead of appending
            // to the shared one.
            string[] parsePage(JsonDocument doc)
            {
                // Detect API / access errors before attempting row parsing.
                // The service returns {"error": "..."} for gated datasets
                // when no auth token is configured, or for datasets that
                // don't exist — without this check the code would silently return
                // an empty array.
                var root = doc.RootElement;
                // When an error object is present, its "title" field is preferred as the message
                // if it exists; otherwise the "error" value itself is used. Either way the whole
                // download fails with an exception instead of continuing.
                if (root.TryGetProperty("error", out var errElem))
                {
                    if (root.TryGetProperty("title", out var titleElem))
                    {
                        var title = titleElem.GetString();
                        throw new Exception($"Dataset download failed for {datasetName}/{config}/{split}: {title}");
                    }
                    var errStr = errElem.GetString();
                    throw new Exception($"Dataset download failed for {datasetName}/{config}/{split}: {errStr}");
                }

                // GetProperty throws KeyNotFoundException if a response has neither "error" nor
                // "rows".
                var rows = root.GetProperty("rows");
                var jsonLines = new List<string>();

                foreach (var rowElem in rows.EnumerateArray())
                {
                    // GetRawText keeps each row object's JSON exactly as received, so one row
                    // becomes one JSONL line with no re-serialisation.
                    var jsonLine = rowElem.GetRawText();
                    jsonLines.Add(jsonLine);
                    // Several page tasks may run this line at once, so a plain ++ could lose
                    // counts; Interlocked makes each increment atomic.
                    Interlocked.Increment(ref totalDownloaded);
                }

                return jsonLines.ToArray();
            }

            // The first page is written first, so the file's row order starts with the first-rows
            // output.
            foreach (var line in parsePage(firstRows))
                allJsonLinesRev.Add(line);
            // The next offset equals the number of rows the first page returned. For example, 100
            // first rows make paging start at offset 100.
            offset = allJsonLinesRev.Count;

            // Pipeline the remaining page requests with
            // bounded buffering. Each task fetches one page;
            // we occasionally drain to limit memory.

            var sampleLimit = numSamples.IsSome ? numSamples.Value : 400000;
            // At most pageSize / 2 requests are in flight, and at least one even when pageSize is
            // 1. For example, a pageSize of 100 allows 50 concurrent page requests.
            var pipelineBufferSize = Math.Max(1, pageSize / 2);
            var pending = new List<Task<string[]>>();

            // Seed the pipeline
            var seedOffset = offset;
            // Example with pageSize 100, numSamples 250 and 100 first rows: offset 100 requests
            // limit min(100, 150) = 100, offset 200 requests limit 50, and offset 300 stops
            // seeding. The main loop below is then skipped, and both tasks are awaited at the end.
            while (seedOffset < sampleLimit && pending.Count < pipelineBufferSize)
            {
                // A copy per iteration so each lambda and URL uses the offset for its own page and
                // not the value of seedOffset after the loop moves on.
                var capturedOffset = seedOffset;
                var pageLimit = numSamples.IsSome
                    ? Math.Min(pageSize, numSamples.Value - capturedOffset)
                    : pageSize;
                // When numSamples is already covered by earlier rows, the limit is zero or
                // negative, so no request is sent, but the offset still advances by a full page.
                if (pageLimit > 0)
                {
                    var url = $"https://datasets-server.huggingface.co/rows?dataset={Uri.EscapeDataString(datasetName)}&config={Uri.EscapeDataString(config)}&split={Uri.EscapeDataString(split)}&offset={capturedOffset}&limit={pageLimit}";
                    pending.Add(Task.Run(async () =>
                    {
                        var response = await client.GetStringAsync(url);
                        var doc = JsonDocument.Parse(response);
                        return parsePage(doc);
                    }));
                }
                // Offsets advance by pageSize, not by rows actually returned, so page boundaries
                // are fixed before any response arrives.
                seedOffset = seedOffset + pageSize;
            }

            // Process remaining pages + new ones as tasks complete
            var nextOffset = seedOffset;
            // The loop is driven only by the offset reaching sampleLimit, which is numSamples or
            // 400000 when no count is given. A page with fewer rows does not stop it; the server's
            // responses decide how many rows each page adds.
            while (nextOffset < sampleLimit)
            {
                // Wait oldest request to finish before writing, preserving page ordering
                var lines = await pending[0];
                pending.RemoveAt(0);
                foreach (var line in lines)
                    allJsonLinesRev.Add(line);

                // Refilling starts only after a slot frees up, keeping the in-flight count at or
                // below pipelineBufferSize.
                if (pending.Count < pipelineBufferSize)
                {
                    // Start new pages until we have a full buffer or hit the end
                    var nextStart = nextOffset;
                    while (nextStart < sampleLimit && pending.Count < pipelineBufferSize)
                    {
                        // Copied per iteration for the same reason as capturedOffset: each lambda
                        // must keep its own page's start.
                        var capturedStart = nextStart;
                        // The same clamp as in seeding, so the final page requests only the rows
                        // still needed to reach numSamples.
                        var pageLimit = numSamples.IsSome
                            ? Math.Min(pageSize, numSamples.Value - capturedStart)
                            : pageSize;
                        if (pageLimit > 0)
                        {
                            var url = $"https://datasets-server.huggingface.co/rows?dataset={Uri.EscapeDataString(datasetName)}&config={Uri.EscapeDataString(config)}&split={Uri.EscapeDataString(split)}&offset={capturedStart}&limit={pageLimit}";
                            pending.Add(Task.Run(async () =>
                            {
                                var response = await client.GetStringAsync(url);
                                var doc = JsonDocument.Parse(response);
                                return parsePage(doc);
                            }));
                        }
                        nextStart = nextStart + pageSize;
                    }
                    // Records how far requests have been issued, so the outer loop ends once every
                    // page up to sampleLimit has been started.
                    nextOffset = nextStart;
                }
            }

            // Wait all remaining tasks and write
            foreach (var task in pending)
            {
                // Tasks left over after the main loop are awaited in list order, which is still
                // request order, so the file stays ordered by offset.
                var lines = await task;
                foreach (var line in lines)
                    allJsonLinesRev.Add(line);
            }

            // Write final JSONL file
            var filePath = Path.Combine(dir, split + ".jsonl");

            // Use the simple File.WriteAllLines — we already have strings
            File.WriteAllLines(filePath, allJsonLinesRev, Encoding.UTF8);

            // This can differ from sampleLimit: it counts what the server actually returned,
            // whether fewer rows or a full final page.
            return totalDownloaded;
        }

        // ============================================================
        // MULTIPLE CHOICE EVALUATION CORE
        // ============================================================
        // For each item, the prompt is run through the model and the
        // choice whose tokens get the highest logit at the end of the
        // prompt is taken as the answer. Accuracy is reported overall
        // and per group key.

        internal static Types.BenchmarkResult evaluateMcqBenchmarkCore<T>(
            FSharpFunc<T, string> formatPrompt,
            FSharpFunc<T, string[]> getChoices,
            FSharpFunc<T, int> getCorrectIndex,
            FSharpFunc<T, string> getGroupKey,
            FSharpFunc<string, int[]> tokenize,
            FSharpFunc<int[], torch.Tensor> forward,
            string benchmarkName,
            Types.EvalMetric metric,
            Types.ModelConfig modelConfig,
            int numFewShot,
            int trainingStep,
            T[] items,
            FSharpOption<ProgressCallback> progressCallback)
        {
            // Shared by every multiple-choice benchmark. The delegates adapt a concrete item type:
            // prompt text, choice strings, correct index and grouping key. The tokenizer and
            // forward pass come from the caller, and the items are processed one at a time in
            // order.
            var total = items.Length;
            var results =
                items
                    .Select((item, idx) =>
                    {
                        // Each choice is tokenized on its own, without the prompt, so its token
                        // ids are looked up directly in the logits that follow the prompt.
                        var promptTokens = tokenize.Invoke(formatPrompt.Invoke(item));
                        var choiceTokens = getChoices.Invoke(item).Select(choice => tokenize.Invoke(choice)).ToArray();
                        int predicted;
                        // The tensor from forward is disposed as soon as the answer is chosen, so
                        // native memory for one item's logits is freed before the next item runs.
                        using (var logits = forward.Invoke(promptTokens))
                        {
                            // The prompt length is passed as startPos, so selectMcqAnswer reads
                            // the logits at the prompt's last position.
                            predicted = selectMcqAnswer(logits, promptTokens.Length, choiceTokens);
                        }
                        // The callback receives the 0-based index of the item just finished and
                        // the total, so the last call for 10 items is (9, 10), not (10, 10).
                        if (OptionModule.IsSome(progressCallback))
                            progressCallback.Value.Invoke(idx).Invoke(total);
                        // Each result pairs the item's group key with whether the predicted index
                        // equals the correct one, and per-group accuracy is computed from these
                        // pairs.
                        return Tuple.Create(getGroupKey.Invoke(item), predicted == getCorrectIndex.Invoke(item));
                    })
                    .ToArray();

            var correctCount = results.Count(r => r.Item2);
            // An empty item list gives 0.0 instead of dividing by zero. Example: 3 items with 2
            // correct give 2 / 3 ≈ 0.667.
            var accuracy = items.Length == 0 ? 0.0f : (float)correctCount / (float)items.Length;

            // Each group's value is the fraction correct within that key. For example, two
            // "physics" items with one right give 0.5. WinoGrande and PIQA group by sentence or
            // goal text, so their groups are usually a single item.
            var perGroup =
                results
                    .GroupBy(r => r.Item1)
                    .Select(g => Tuple.Create(g.Key, (float)g.Count(r => r.Item2) / (float)g.Count()))
                    .ToArray();

            // The timestamp is taken when scoring finishes, and the item count recorded is the
            // input length.
            return new Types.BenchmarkResult(benchmarkName, accuracy, metric, items.Length, numFewShot,
                                             MapModule.OfArray(perGroup), DateTimeOffset.UtcNow, modelConfig, trainingStep);
        }

        // ============================================================
        // EVALUATION FUNCTIONS — PUBLIC BENCHMARK API
        // ============================================================

        /// Evaluate on MMLU (all 57 subjects aggregated)
        public static Types.BenchmarkResult evaluateMmlu(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, MmluItem[] items)
        {
            // The subject field is the group key, so the per-group map reports MMLU accuracy per
            // subject.
            return evaluateMcqBenchmarkCore<MmluItem>(
                FuncConvert.FromFunc<MmluItem, string>(item => formatMmluPrompt(numFewShot, item)),
                FuncConvert.FromFunc<MmluItem, string[]>(item => item.Choices),
                FuncConvert.FromFunc<MmluItem, int>(item => item.Answer),
                FuncConvert.FromFunc<MmluItem, string>(item => item.Subject),
                tokenize,
                forward,
                "MMLU",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.None);
        }

        /// Evaluate on MMLU with progress callback
        public static Types.BenchmarkResult evaluateMmluWithCallback(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, MmluItem[] items, ProgressCallback progressCallback)
        {
            // Identical to evaluateMmlu except that the callback is passed through, so both
            // versions score the same way.
            return evaluateMcqBenchmarkCore<MmluItem>(
                FuncConvert.FromFunc<MmluItem, string>(item => formatMmluPrompt(numFewShot, item)),
                FuncConvert.FromFunc<MmluItem, string[]>(item => item.Choices),
                FuncConvert.FromFunc<MmluItem, int>(item => item.Answer),
                FuncConvert.FromFunc<MmluItem, string>(item => item.Subject),
                tokenize,
                forward,
                "MMLU",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.Some(progressCallback));
        }

        /// Evaluate on HellaSwag
        public static Types.BenchmarkResult evaluateHellaSwag(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, HellaSwagItem[] items)
        {
            // The Activity field is the grouping key, and the Label field is the index into
            // Endings.
            return evaluateMcqBenchmarkCore<HellaSwagItem>(
                FuncConvert.FromFunc<HellaSwagItem, string>(item => formatHellaSwagPrompt(item)),
                FuncConvert.FromFunc<HellaSwagItem, string[]>(item => item.Endings),
                FuncConvert.FromFunc<HellaSwagItem, int>(item => item.Label),
                FuncConvert.FromFunc<HellaSwagItem, string>(item => item.Activity),
                tokenize,
                forward,
                "HellaSwag",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.None);
        }

        /// Evaluate on HellaSwag with progress callback
        public static Types.BenchmarkResult evaluateHellaSwagWithCallback(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, HellaSwagItem[] items, ProgressCallback progressCallback)
        {
            // Identical to evaluateHellaSwag except that the callback is supplied.
            return evaluateMcqBenchmarkCore<HellaSwagItem>(
                FuncConvert.FromFunc<HellaSwagItem, string>(item => formatHellaSwagPrompt(item)),
                FuncConvert.FromFunc<HellaSwagItem, string[]>(item => item.Endings),
                FuncConvert.FromFunc<HellaSwagItem, int>(item => item.Label),
                FuncConvert.FromFunc<HellaSwagItem, string>(item => item.Activity),
                tokenize,
                forward,
                "HellaSwag",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.Some(progressCallback));
        }

        /// Evaluate on ARC_Challenge
        public static Types.BenchmarkResult evaluateArc(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, ArcItem[] items)
        {
            // AnswerIndex must index ChoiceTexts, the same array the prompt lists, so the letter
            // shown and the index compared refer to the same option.
            return evaluateMcqBenchmarkCore<ArcItem>(
                FuncConvert.FromFunc<ArcItem, string>(item => formatArcPrompt(item)),
                FuncConvert.FromFunc<ArcItem, string[]>(item => item.ChoiceTexts),
                FuncConvert.FromFunc<ArcItem, int>(item => item.AnswerIndex),
                FuncConvert.FromFunc<ArcItem, string>(item => item.Category),
                tokenize,
                forward,
                "ARC_Challenge",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.None);
        }

        /// Evaluate on ARC_Challenge with progress callback
        public static Types.BenchmarkResult evaluateArcWithCallback(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, ArcItem[] items, ProgressCallback progressCallback)
        {
            // Identical to evaluateArc except that the callback is supplied.
            return evaluateMcqBenchmarkCore<ArcItem>(
                FuncConvert.FromFunc<ArcItem, string>(item => formatArcPrompt(item)),
                FuncConvert.FromFunc<ArcItem, string[]>(item => item.ChoiceTexts),
                FuncConvert.FromFunc<ArcItem, int>(item => item.AnswerIndex),
                FuncConvert.FromFunc<ArcItem, string>(item => item.Category),
                tokenize,
                forward,
                "ARC_Challenge",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.Some(progressCallback));
        }

        /// Evaluate on WinoGrande
        public static Types.BenchmarkResult evaluateWinoGrande(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, WinoGrandeItem[] items)
        {
            // Answer is compared against the positions of { Option1, Option2 }, so it is 0-based
            // here: 0 means Option1 and 1 means Option2.
            return evaluateMcqBenchmarkCore<WinoGrandeItem>(
                FuncConvert.FromFunc<WinoGrandeItem, string>(item => formatWinoGrandePrompt(item)),
                FuncConvert.FromFunc<WinoGrandeItem, string[]>(item => new[] { item.Option1, item.Option2 }),
                FuncConvert.FromFunc<WinoGrandeItem, int>(item => item.Answer),
                FuncConvert.FromFunc<WinoGrandeItem, string>(item => item.Sentence),
                tokenize,
                forward,
                "WinoGrande",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.None);
        }

        /// Evaluate on WinoGrande with progress callback
        public static Types.BenchmarkResult evaluateWinoGrandeWithCallback(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, WinoGrandeItem[] items, ProgressCallback progressCallback)
        {
            // Identical to evaluateWinoGrande except that the callback is supplied.
            return evaluateMcqBenchmarkCore<WinoGrandeItem>(
                FuncConvert.FromFunc<WinoGrandeItem, string>(item => formatWinoGrandePrompt(item)),
                FuncConvert.FromFunc<WinoGrandeItem, string[]>(item => new[] { item.Option1, item.Option2 }),
                FuncConvert.FromFunc<WinoGrandeItem, int>(item => item.Answer),
                FuncConvert.FromFunc<WinoGrandeItem, string>(item => item.Sentence),
                tokenize,
                forward,
                "WinoGrande",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.Some(progressCallback));
        }

        /// Evaluate on TruthfulQA
        public static Types.BenchmarkResult evaluateTruthfulQa(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, TruthfulQaItem[] items)
        {
            // Results are grouped by AnswerType, so the per-group map breaks TruthfulQA accuracy
            // down by that field.
            return evaluateMcqBenchmarkCore<TruthfulQaItem>(
                FuncConvert.FromFunc<TruthfulQaItem, string>(item => formatTruthfulQaPrompt(item)),
                FuncConvert.FromFunc<TruthfulQaItem, string[]>(item => item.Choices),
                FuncConvert.FromFunc<TruthfulQaItem, int>(item => item.Answer),
                FuncConvert.FromFunc<TruthfulQaItem, string>(item => item.AnswerType),
                tokenize,
                forward,
                "TruthfulQA",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.None);
        }

        /// Evaluate on TruthfulQA with progress callback
        public static Types.BenchmarkResult evaluateTruthfulQaWithCallback(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, TruthfulQaItem[] items, ProgressCallback progressCallback)
        {
            // Identical to evaluateTruthfulQa except that the callback is supplied.
            return evaluateMcqBenchmarkCore<TruthfulQaItem>(
                FuncConvert.FromFunc<TruthfulQaItem, string>(item => formatTruthfulQaPrompt(item)),
                FuncConvert.FromFunc<TruthfulQaItem, string[]>(item => item.Choices),
                FuncConvert.FromFunc<TruthfulQaItem, int>(item => item.Answer),
                FuncConvert.FromFunc<TruthfulQaItem, string>(item => item.AnswerType),
                tokenize,
                forward,
                "TruthfulQA",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.Some(progressCallback));
        }

        /// Evaluate on PIQA
        public static Types.BenchmarkResult evaluatePiqa(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, PiqaItem[] items)
        {
            // Correct is compared against positions in { Sol1, Sol2 }, so 0 selects Sol1, matching
            // label A in the prompt.
            return evaluateMcqBenchmarkCore<PiqaItem>(
                FuncConvert.FromFunc<PiqaItem, string>(item => formatPiqaPrompt(item)),
                FuncConvert.FromFunc<PiqaItem, string[]>(item => new[] { item.Sol1, item.Sol2 }),
                FuncConvert.FromFunc<PiqaItem, int>(item => item.Correct),
                FuncConvert.FromFunc<PiqaItem, string>(item => item.Goal),
                tokenize,
                forward,
                "PIQA",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.None);
        }

        /// Evaluate on PIQA with progress callback
        public static Types.BenchmarkResult evaluatePiqaWithCallback(FSharpFunc<string, int[]> tokenize, FSharpFunc<int[], torch.Tensor> forward, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, PiqaItem[] items, ProgressCallback progressCallback)
        {
            // Identical to evaluatePiqa except that the callback is supplied.
            return evaluateMcqBenchmarkCore<PiqaItem>(
                FuncConvert.FromFunc<PiqaItem, string>(item => formatPiqaPrompt(item)),
                FuncConvert.FromFunc<PiqaItem, string[]>(item => new[] { item.Sol1, item.Sol2 }),
                FuncConvert.FromFunc<PiqaItem, int>(item => item.Correct),
                FuncConvert.FromFunc<PiqaItem, string>(item => item.Goal),
                tokenize,
                forward,
                "PIQA",
                Types.EvalMetric.Accuracy,
                modelConfig,
                numFewShot,
                trainingStep,
                items,
                FSharpOption<ProgressCallback>.Some(progressCallback));
        }

        // ============================================================
        // GSM8K — generation-based evaluation (not MCQ)
        // ============================================================
        // Unlike the MCQ benchmarks above, GSM8K requires generating
        // the full answer text: chain-of-thought reasoning followed
        // by "#### <number>". The text comes from `generateText`,
        // then the final "#### <number>" is extracted with a regex.

        internal static Regex numPat { get; } = new Regex(@"####\s*([\d,]+\.?\d*)", RegexOptions.Compiled);

        /// <summary>
        /// Scores each item by exact match of the extracted number against NumericAnswer. It
        /// returns accuracy with an empty per-group map, and generation is entirely up to the
        /// caller's generateText function.
        /// </summary>
        internal static Types.BenchmarkResult evaluateGsm8kCore(FSharpFunc<string, int[]> tokenize, FSharpFunc<string, string> generateText, Types.ModelConfig modelConfig, int numFewShot, int trainingStep, Gsm8kItem[] items, FSharpOption<ProgressCallback> progressCallback)
        {
            var total = items.Length;
            var results =
                items
                    .Select((item, idx) =>
                    {
                        var prompt = formatGsm8kPrompt(item);
                        var generatedText = generateText.Invoke(prompt);
                        // numPat takes digits, commas and an optional decimal part after "####".
                        // It has no minus sign, so "#### -5" captures nothing and falls through to
                        // the fallback regex.
                        var m1 = numPat.Match(generatedText);
                        string extracted;
                        if (m1.Success)
                        {
                            // Group 1 holds only the number, without the "####" marker or
                            // surrounding spaces.
                            extracted = m1.Groups[1].Value;
                        }
                        else
                        {
                            // The fallback takes the leftmost number anywhere in the output,
                            // including a leading minus. If the model never writes "####", this is
                            // often a number from its reasoning rather than its final answer.
                            var m2 = Regex.Match(generatedText, @"(-?[\d,]+\.?\d*)");
                            // With no number at all, the empty string is compared, and it can
                            // match only an answer that is itself empty after trimming.
                            extracted = m2.Success ? m2.Value : "";
                        }
                        // Both sides drop commas and surrounding spaces before an ordinal string
                        // comparison. "#### 1,234" matches an answer of "1234", but "1234.0" does
                        // not, because no numeric parsing is done.
                        var correct =
                            extracted.Trim().Replace(",", "") == item.NumericAnswer.Trim().Replace(",", "");
                        // Progress uses the same 0-based (index, total) convention as the
                        // multiple-choice core.
                        if (OptionModule.IsSome(progressCallback))
                            progressCallback.Value.Invoke(idx).Invoke(total);
                        return correct;
                    })
                    .ToArray();

            var correctCount = results.Count(correct => correct);
            var accuracy = items.Length == 0 ? 0.0f : (float)correctCount / (float)items.Length;

            // The benchmark name and metric are fixed here, and the per-group map is always empty,
            // because GSM8K items have no grouping key.
            return new Types.BenchmarkResult("GSM8K", accuracy, Types.EvalMetric.Accuracy, items.Length, numFewShot,
                                             MapModule.Empty<string, float>(), DateTimeOffset.UtcNow, modelConfig, trainingStep);
        }
    }
}
