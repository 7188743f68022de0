/*
 * Runs the two evaluation commands. eval loads benchmark rows, scores them with one or more
 * checkpoints through BenchmarkRun, and prints, saves and reports the results. BenchmarkRun turns
 * a model and tokenizer into the tokenize, forward and generate functions the Eval scorers take,
 * with solved examples as a text prefix. eval-quality parses its options, then scores each sample
 * with NLP metrics, an LLM judge and quality evaluators, all reaching the backend through
 * ChatCompletionFunc or its IChatClient wrapper. It then prints means, checks a threshold gate and
 * writes the reports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.AI.Evaluation;
using Microsoft.Extensions.AI.Evaluation.Reporting;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.ML.Tokenizers;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Program
    {
        // ============================================================
        // Command: eval
        // ============================================================

        /// <summary>
        /// Scores the benchmark's cached items with the checkpoint, or in comparison mode with the
        /// checkpoint (the baseline) and each --compare checkpoint, then prints, saves and reports
        /// the results. With --few-shot N the first N items are solved examples put before every
        /// prompt and are not scored; --samples caps the items scored.
        /// </summary>
        internal static int RunBenchmarkCore(FSharpOption<string> outputOpt, bool perplexityFlag, FSharpOption<string> reportOpt, string tokenizerDir,
            string checkpointDir, Types.BenchmarkType benchmark, int fewShot, FSharpOption<int> samples, string cacheDir, string split,
            string benchName, FSharpList<string> compareDirs)
        {
            // Null means no report is written. An invalid value exits with 1 before the tokenizer
            // or any checkpoint is loaded.
            FSharpOption<Types.EvalOutputFormat> reportFormat = null;
            if (reportOpt != null)
            {
                reportFormat = Eval.parseEvalOutputFormat(reportOpt.Value);
                if (reportFormat == null)
                {
                    Console.WriteLine($"Error: invalid --report value: {reportOpt.Value} (json, html or both)");
                    return 1;
                }
            }

            BpeTokenizer tokenizer = Tokenizer.load(tokenizerDir);
            // HumanEval takes no solved examples (see BenchmarkRun.Evaluate).
            int demonstrations = benchmark.IsHumanEval ? 0 : fewShot;
            // The row limit adds the demonstrations so that --samples counts scored items. For
            // example, --samples 100 --few-shot 5 loads 105 rows, and the first 5 serve as
            // examples.
            FSharpOption<int> rowLimit = samples != null ? FSharpOption<int>.Some(samples.Value + demonstrations) : null;
            string[] rows = Eval.loadBenchmarkRows(cacheDir, benchmark, split, rowLimit);
            // At least one row must remain after the demonstrations. For example, 5 rows with
            // --few-shot 5 leave nothing to score, which exits with 3.
            if (rows.Length <= demonstrations)
            {
                Console.WriteLine($"Error: no {benchName} items to score in {Path.Combine(cacheDir, benchName, split + ".jsonl")}");
                return 3;
            }
            Console.WriteLine($"Loaded {rows.Length} {benchName} row(s) from {Path.Combine(cacheDir, benchName, split + ".jsonl")}");

            // Comparison mode changes only how results are printed, saved and labelled. Every
            // checkpoint is scored the same way.
            bool isComparison = !compareDirs.IsEmpty;
            // The baseline checkpoint comes first; a compare directory naming it again is not run twice.
            var checkpointDirs = new List<string> { checkpointDir };
            foreach (string dir in compareDirs)
            {
                // Paths are compared in full form, so "ckpt" and "./ckpt" count as the same
                // directory, and repeats among the compare directories are dropped too.
                if (!checkpointDirs.Any(d => string.Equals(Path.GetFullPath(d), Path.GetFullPath(dir), StringComparison.Ordinal)))
                    checkpointDirs.Add(dir);
            }

            torch.Device device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            var results = new List<Tuple<string, int, Types.BenchmarkResult>>();
            var perplexities = new List<Tuple<string, double>>();
            // Gradients are off for every checkpoint's scoring.
            using (torch.no_grad())
            {
                for (int i = 0; i < checkpointDirs.Count; i++)
                {
                    string dir = checkpointDirs[i];
                    Console.WriteLine($"Evaluating {dir} on {benchName}...");
                    // Item1 is the model, disposed by the using at the end of each iteration.
                    // Item2 is the metadata that supplies the model config and the training step.
                    var loaded = Checkpoint.load(dir, device);
                    using Model.CyvivexModel model = loaded.Item1;
                    model.eval();
                    var run = new BenchmarkRun(model, tokenizer, device);
                    // The position i is kept with each result so the baseline can be told apart
                    // from the compared checkpoints.
                    var evaluated = run.Evaluate(benchmark, rows, fewShot, loaded.Item2.ModelConfig, loaded.Item2.TrainingStep);
                    results.Add(Tuple.Create(dir, i, evaluated.Item1));
                    if (perplexityFlag)
                        perplexities.Add(Tuple.Create(dir, Eval.promptPerplexity(run.Tokenize, run.ForwardAfter(""), evaluated.Item2)));
                }
            }

            var resultList = ListModule.OfSeq(results);
            if (isComparison)
                PrintComparison(benchName, resultList);
            else
                PrintResult(resultList);
            foreach (var entry in perplexities)
            {
                string label = isComparison ? $" ({entry.Item1})" : "";
                // Invariant formatting keeps a decimal point whatever the machine's culture.
                Console.WriteLine(FormattableString.Invariant($"  Perplexity{label}: {entry.Item2:F2}"));
            }

            if (outputOpt != null)
                SaveResults(outputOpt, isComparison, resultList);

            if (reportFormat != null)
            {
                // Each checkpoint becomes one scenario, named by the benchmark with the checkpoint
                // directory as its execution.
                var scenarios = ListModule.OfSeq(results.Select(entry => new ScenarioRunResult(entry.Item3.BenchmarkName, entry.Item1)));
                writeEvalReports(reportFormat.Value, scenarios);
            }
            return 0;
        }

        /// <summary>Writes the evaluation reports of the chosen format into the current folder.</summary>
        internal static void writeEvalReports(Types.EvalOutputFormat format, FSharpList<ScenarioRunResult> scenarios)
        {
            // This blocks until the F# async writer is done.
            FSharpAsync.RunSynchronously(Eval.writeReports(format, scenarios), null, null);
            // The JSON path is printed unless the format is HTML only, and the HTML path unless it
            // is JSON only, so Both prints both. The file names are fixed and resolved against the
            // current folder.
            if (!format.IsHtml)
                Console.WriteLine($"Report written: {Path.GetFullPath("cyvivex_eval_report.json")}");
            if (!format.IsJson)
                Console.WriteLine($"Report written: {Path.GetFullPath("cyvivex_eval_report.html")}");
        }

        /// <summary>
        /// One checkpoint's model with the tokenizer, as the functions the Eval benchmark scorers
        /// take: tokenize (keeping the last context-length tokens), forward (logits of a token
        /// sequence, after a fixed few-shot prefix) and generate (greedy continuation of a prompt).
        /// </summary>
        internal sealed class BenchmarkRun
        {
            private readonly Model.CyvivexModel model;
            private readonly BpeTokenizer tokenizer;
            private readonly torch.Device device;
            /// <summary>
            /// The context length is taken from the model config and bounds every token sequence
            /// passed to the model.
            /// </summary>
            private readonly int contextLength;

            internal BenchmarkRun(Model.CyvivexModel model, BpeTokenizer tokenizer, torch.Device device)
            {
                this.model = model;
                this.tokenizer = tokenizer;
                this.device = device;
                contextLength = model.Config.ContextLength;
            }

            internal int[] Encode(string text)
            {
                int[] tokens = Tokenizer.encode(tokenizer, text);
                // This keeps the last contextLength tokens. For example, with a context of 2048
                // and 2100 tokens, the first 52 are skipped.
                return tokens.Length > contextLength ? tokens.Skip(tokens.Length - contextLength).ToArray() : tokens;
            }

            /// <summary>
            /// Tokenize is the F# function form of Encode that the Eval scorers take.
            /// </summary>
            internal FSharpFunc<string, int[]> Tokenize => FuncConvert.FromFunc<string, int[]>(Encode);

            /// <summary>
            /// Logits [1, tokens, vocab] for the tokens, computed with the prefix text's tokens before
            /// them (as many as still fit in the context).
            /// </summary>
            internal FSharpFunc<int[], torch.Tensor> ForwardAfter(string prefix)
            {
                // The prefix is encoded once, when the function is built, and reused for every
                // call. An empty prefix skips encoding.
                int[] prefixTokens = prefix.Length == 0 ? Array.Empty<int>() : Tokenizer.encode(tokenizer, prefix);
                return FuncConvert.FromFunc<int[], torch.Tensor>(tokens =>
                {
                    // The dispose scope frees every intermediate tensor. Only the returned logits
                    // are moved out, and the caller then owns them.
                    using var scope = torch.NewDisposeScope();
                    int[] all = prefixTokens.Concat(tokens).ToArray();
                    // Truncation drops the oldest tokens, so the prefix goes first and the scored
                    // tokens last.
                    if (all.Length > contextLength) all = all.Skip(all.Length - contextLength).ToArray();
                    using var input = torch.tensor(all.Select(t => (long)t).ToArray(), torch.ScalarType.Int64, device).reshape(1L, all.Length);
                    torch.Tensor logits = model.forward(input);
                    // Only the positions of the caller's own tokens are returned. For example, a
                    // 30-token prefix, 10 tokens and a context of 2048 give 40 positions, and
                    // narrow(1, 30, 10) keeps the last 10. When everything is the caller's, the
                    // logits are returned whole.
                    int keep = Math.Min(tokens.Length, all.Length);
                    torch.Tensor own = keep == all.Length ? logits : logits.narrow(1L, all.Length - keep, keep);
                    return own.MoveToOuterDisposeScope();
                });
            }

            /// <summary>The greedy continuation of the prefix text followed by the prompt.</summary>
            internal FSharpFunc<string, string> GenerateAfter(string prefix) =>
                FuncConvert.FromFunc<string, string>(prompt =>
                {
                    // Each generation gets its own dispose scope, so its tensors are freed once
                    // the text is taken.
                    using var scope = torch.NewDisposeScope();
                    return Inference.generate(model, tokenizer, GreedyConfig, new Types.InferenceInput(prefix + prompt, null, null), device).Text;
                });

            /// <summary>
            /// One fixed config serves every GenerateAfter call, for GSM8K and HumanEval alike.
            /// </summary>
            private static readonly Types.GenerationConfig GreedyConfig =
                new Types.GenerationConfig(256, 0f, 50, 1f, 1f, FSharpList<string>.Empty, Types.InferenceMode.Completion, null, false, false, false, 5, null,
                    false, false, false, 4, 0.5f, Types.DraftSource.EarlyExit, FSharpValueOption<Types.TreeConfig>.ValueNone,
                    FSharpValueOption<Types.CodeSamplingConfig>.ValueNone);

            /// <summary>
            /// Scores the rows on the benchmark; returns the result and the prompts of the scored
            /// items (the text perplexity is measured on).
            /// </summary>
            internal Tuple<Types.BenchmarkResult, string[]> Evaluate(Types.BenchmarkType benchmark, string[] rows, int fewShot, Types.ModelConfig modelConfig, int step)
            {
                // Each tag is mapped to its parser, prompt format, choice labels, answer index and
                // scorer. Any tag not listed, MMLU included, takes the default branch.
                switch (benchmark.Tag)
                {
                    case Types.BenchmarkType.Tags.HellaSwag:
                        return ScoreMultipleChoice<HellaSwagItem>(rows, fewShot, Eval.parseHellaSwagRow, Eval.formatHellaSwagPrompt,
                            d => Eval.mcqChoiceLabels(d.Endings.Length), d => d.Label, Eval.evaluateHellaSwag, modelConfig, step);
                    case Types.BenchmarkType.Tags.ARC_Challenge:
                        return ScoreMultipleChoice<ArcItem>(rows, fewShot, Eval.parseArcRow, Eval.formatArcPrompt,
                            d => d.ChoiceLabels, d => d.AnswerIndex, Eval.evaluateArc, modelConfig, step);
                    case Types.BenchmarkType.Tags.WinoGrande:
                        return ScoreMultipleChoice<WinoGrandeItem>(rows, fewShot, Eval.parseWinoGrandeRow, Eval.formatWinoGrandePrompt,
                            d => Eval.mcqChoiceLabels(2), d => d.Answer, Eval.evaluateWinoGrande, modelConfig, step);
                    case Types.BenchmarkType.Tags.PIQA:
                        return ScoreMultipleChoice<PiqaItem>(rows, fewShot, Eval.parsePiqaRow, Eval.formatPiqaPrompt,
                            d => Eval.mcqChoiceLabels(2), d => d.Correct, Eval.evaluatePiqa, modelConfig, step);
                    case Types.BenchmarkType.Tags.TruthfulQA:
                        return ScoreMultipleChoice<TruthfulQaItem>(rows, fewShot, Eval.parseTruthfulQaRow, Eval.formatTruthfulQaPrompt,
                            d => Eval.mcqChoiceLabels(d.Choices.Length), d => d.Answer, Eval.evaluateTruthfulQa, modelConfig, step);
                    case Types.BenchmarkType.Tags.GSM8K:
                    {
                        var items = Eval.parseBenchmarkRows(rows, Eval.parseGsm8kRow);
                        // A GSM8K example is its prompt, then " #### " and its numeric answer,
                        // then a blank line. All examples are joined into one generation prefix.
                        string prefix = string.Concat(items.Take(fewShot).Select(d => Eval.formatGsm8kPrompt(d) + " #### " + d.NumericAnswer + "\n\n"));
                        var scored = items.Skip(fewShot).ToArray();
                        return Tuple.Create(Eval.evaluateGsm8kCore(Tokenize, GenerateAfter(prefix), modelConfig, fewShot, step, scored, null),
                            scored.Select(Eval.formatGsm8kPrompt).ToArray());
                    }
                    case Types.BenchmarkType.Tags.HumanEval:
                    {
                        // A HumanEval prompt is the code to complete, so no solved examples go before
                        // it: every item is scored, one sample each (pass@1).
                        var items = Eval.parseBenchmarkRows(rows, Eval.parseHumanEvalRow);
                        // fewShot is passed on, but no examples are taken and no prefix is used.
                        // The prompts returned for perplexity are the raw code prompts.
                        return Tuple.Create(Eval.evaluateHumanEvalCore(Tokenize, GenerateAfter(""), modelConfig, fewShot, step, 1, items, null),
                            items.Select(item => item.hePrompt).ToArray());
                    }
                    default:
                        // MMLU's prompt format receives the few-shot count as well as the item.
                        return ScoreMultipleChoice<MmluItem>(rows, fewShot, Eval.parseMmluRow, d => Eval.formatMmluPrompt(fewShot, d),
                            d => Eval.mcqChoiceLabels(d.Choices.Length), d => d.Answer, Eval.evaluateMmlu, modelConfig, step);
                }
            }

            /// <summary>
            /// A multiple-choice benchmark: the first fewShot items become solved examples before
            /// each prompt, the rest are scored by log-likelihood of their choices.
            /// </summary>
            private Tuple<Types.BenchmarkResult, string[]> ScoreMultipleChoice<T>(string[] rows, int fewShot,
                Func<System.Text.Json.JsonElement, T> parse, Func<T, string> format, Func<T, string[]> labels, Func<T, int> answer,
                Func<FSharpFunc<string, int[]>, FSharpFunc<int[], torch.Tensor>, Types.ModelConfig, int, int, T[], Types.BenchmarkResult> evaluate,
                Types.ModelConfig modelConfig, int step) where T : class
            {
                var items = Eval.parseBenchmarkRows(rows, parse);
                // Each demonstration is built from an item's own prompt, labels and answer index,
                // and all of them are concatenated into one forward prefix.
                string prefix = string.Concat(items.Take(fewShot).Select(d => Eval.mcqDemonstration(format(d), labels(d), answer(d))));
                var scored = items.Skip(fewShot).ToArray();
                // The prompts of the scored items, without the prefix, are returned for
                // perplexity.
                return Tuple.Create(evaluate(Tokenize, ForwardAfter(prefix), modelConfig, fewShot, step, scored), scored.Select(format).ToArray());
            }
        }

        // ============================================================
        // Command: eval-quality
        // ============================================================

        internal static int runEvalQuality(FSharpList<string> args)
        {
            // Help is checked first, so --help prints usage even when other options are missing.
            if (hasHelp(args))
            {
                printEvalQualityHelp();
                return 0;
            }
            (var input, args) = tryExtractArg("--input", args);
            (var nlp, args) = tryExtractFlag("--nlp", args);
            (var judge, args) = tryExtractArg("--judge", args);
            (var quality, args) = tryExtractArg("--quality", args);
            (var endpoint, args) = tryExtractArg("--endpoint", args);
            (var apiKey, args) = tryExtractArg("--api-key", args);
            (var model, args) = tryExtractArg("--model", args);
            (var report, args) = tryExtractArg("--report", args);
            // --gate is the last option extracted. Whatever arguments remain are ignored.
            var (gate, _) = tryExtractArg("--gate", args);

            // --input is the only required option. Every scoring mode is optional.
            if (input == null)
            {
                Console.WriteLine("Error: --input is required");
                printEvalQualityHelp();
                return 1;
            }
            return RunEvalQuality(input, nlp, judge, quality, endpoint, apiKey, model, report, gate);
        }

        /// <summary>
        /// Scores every sample in the chosen modes: NLP scores against the reference (computed
        /// here), the LLM judge (buildJudgePrompt through the backend, its JSON reply parsed) and
        /// the quality evaluators (each asking the backend for a 1-5 rating). Prints per-sample and
        /// mean scores, checks the quality gate and writes the reports (both kinds by default).
        /// A failed gate gives exit code 1.
        /// </summary>
        internal static int RunEvalQualityCore(bool nlpFlag, FSharpOption<string> judgeOpt, FSharpOption<string> qualityOpt, FSharpOption<string> endpointOpt,
            FSharpOption<string> apiKeyOpt, FSharpOption<string> modelOpt, FSharpOption<string> reportOpt, FSharpOption<string> gateOpt,
            FSharpList<Types.EvalSample> samples)
        {
            // The stopwatch times the whole run for the final summary line.
            var started = Stopwatch.StartNew();
            // Without --report both report kinds are written. An unparsable value gives None and
            // exits with 1.
            FSharpOption<Types.EvalOutputFormat> reportFormat =
                reportOpt != null ? Eval.parseEvalOutputFormat(reportOpt.Value) : FSharpOption<Types.EvalOutputFormat>.Some(Types.EvalOutputFormat.Both);
            if (reportFormat == null)
            {
                Console.WriteLine($"Error: invalid --report value: {reportOpt.Value} (json, html or both)");
                return 1;
            }
            double threshold = 0.0;
            // The threshold is parsed with the invariant culture, so "0.7" works everywhere. It
            // defaults to 0, but the gate only runs when --gate is given.
            if (gateOpt != null && !double.TryParse(gateOpt.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out threshold))
            {
                Console.WriteLine($"Error: invalid --gate value: {gateOpt.Value}");
                return 1;
            }
            FSharpList<Types.JudgeDimension> judgeDims = judgeOpt != null ? Eval.parseJudgeDimensions(judgeOpt.Value) : FSharpList<Types.JudgeDimension>.Empty;
            // A --judge value that names no dimension is an error rather than a silently empty
            // judge.
            if (judgeOpt != null && judgeDims.IsEmpty)
            {
                Console.WriteLine($"Error: no judge dimensions in --judge {judgeOpt.Value}");
                return 1;
            }
            FSharpList<Types.QualityDimension> qualityDims = qualityOpt != null ? Eval.parseQualityDimensions(qualityOpt.Value) : FSharpList<Types.QualityDimension>.Empty;
            if (qualityOpt != null && qualityDims.IsEmpty)
            {
                Console.WriteLine($"Error: no known quality evaluator in --quality {qualityOpt.Value} (coherence, completeness, equivalence, fluency, groundedness, relevance, relevancetruthcompleteness or all)");
                return 1;
            }
            // The default judge config supplies the minimum and maximum scores; only the
            // dimensions come from --judge.
            var judgeConfig = new Types.JudgeConfig(judgeDims, Types.JudgeConfig.Default.MaxScore, Types.JudgeConfig.Default.MinScore);

            // The name "default" is sent as the model when --model is absent, and it also labels
            // verdicts and quality results.
            string modelName = modelOpt != null ? modelOpt.Value : "default";
            using var httpClient = new HttpClient();
            ChatCompletionFunc chat = null;
            ChatConfiguration chatConfiguration = null;
            // The backend is set up only for the judge or the quality evaluators. An NLP-only run
            // needs no endpoint, and chat stays null, because it is used only under these same
            // conditions.
            if (judgeOpt != null || qualityOpt != null)
            {
                string endpoint = resolveBackendEndpoint(endpointOpt);
                Console.WriteLine($"Backend: {endpoint} (model {modelName})");
                chat = new ChatCompletionFunc(endpoint, apiKeyOpt, httpClient, modelName);
                chatConfiguration = new ChatConfiguration(new ChatCompletionClient(chat));
            }

            var nlpResults = new List<Types.NlpEvalResult>();
            var verdicts = new List<Types.JudgeVerdict>();
            var qualityResults = new List<Types.QualityEvalResult>();
            var scenarios = new List<ScenarioRunResult>();
            // One execution name is shared by all the sample scenarios of this run, in the format
            // yyyyMMddTHHmmssZ in UTC.
            string executionName = "eval-quality-" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            int index = 0;
            foreach (Types.EvalSample sample in samples)
            {
                index++;
                // A long instruction is cut to 57 characters plus "...", so a title is at most 60
                // characters.
                string title = sample.Instruction.Length > 60 ? sample.Instruction.Substring(0, 57) + "..." : sample.Instruction;
                Console.WriteLine($"\n[{index}/{samples.Length}] {title.Replace('\n', ' ')}");
                if (nlpFlag)
                {
                    // NLP scores need a reference, so samples without one are skipped and left out
                    // of the means.
                    if (sample.Reference.IsSome)
                    {
                        Types.NlpEvalResult nlpResult = Eval.evaluateNlp(sample.Reference.Item, sample.Response);
                        nlpResults.Add(nlpResult);
                        Console.WriteLine(FormattableString.Invariant(
                            $"  NLP      BLEU {nlpResult.BleuScore:F4}  GLEU {nlpResult.GleuScore:F4}  F1 {nlpResult.TokenF1Score:F4}"));
                    }
                    else
                    {
                        Console.WriteLine("  NLP      skipped (no reference)");
                    }
                }
                if (judgeOpt != null)
                {
                    string prompt = Eval.buildJudgePrompt(judgeConfig, sample.Instruction, sample.Response);
                    var messages = ListModule.OfSeq(new[] { new ChatMessage(ChatRole.User, prompt) });
                    // Each judge call blocks until the backend's reply text arrives.
                    // parseJudgeVerdict then reads the scores out of it.
                    string reply = FSharpAsync.RunSynchronously(chat.Invoke(messages), null, null);
                    Types.JudgeVerdict verdict = Eval.parseJudgeVerdict(judgeConfig, modelName, sample.Instruction, reply);
                    verdicts.Add(verdict);
                    // An unscored dimension prints "-". A scored one prints as score/max, for
                    // example "helpfulness 4/5".
                    Console.WriteLine("  Judge    " + string.Join("  ", verdict.Scores.Select(s =>
                        $"{s.Dimension} {(s.Score.IsSome ? s.Score.Item + "/" + judgeConfig.MaxScore : "-")}")));
                }
                if (qualityOpt != null)
                {
                    Types.QualityEvalResult qualityResult = evaluateQuality(chatConfiguration, qualityDims, sample, modelName);
                    qualityResults.Add(qualityResult);
                    // A metric that has no value or is NaN prints "-". Other values print with two
                    // decimals.
                    Console.WriteLine("  Quality  " + string.Join("  ", Eval.qualityResultToMetrics(qualityResult).OfType<NumericMetric>().Select(m =>
                        m.Name + " " + (m.Value.HasValue && !double.IsNaN(m.Value.Value) ? m.Value.Value.ToString("F2", CultureInfo.InvariantCulture) : "-"))));
                }
                // Every sample becomes a scenario named sample-N under the run's execution name.
                scenarios.Add(new ScenarioRunResult($"sample-{index}", executionName));
            }

            Console.WriteLine($"\n=== Mean scores ({samples.Length} sample(s)) ===");
            if (nlpFlag)
            {
                // NLP means cover only the samples that had a reference, and the line states how
                // many that was.
                if (nlpResults.Count > 0)
                    Console.WriteLine(FormattableString.Invariant(
                        $"  NLP      BLEU {nlpResults.Average(r => r.BleuScore):F4}  GLEU {nlpResults.Average(r => r.GleuScore):F4}  F1 {nlpResults.Average(r => r.TokenF1Score):F4}  ({nlpResults.Count} with a reference)"));
                else
                    Console.WriteLine("  NLP      no sample has a reference");
            }
            if (judgeOpt != null)
            {
                // The means are keyed by dimension name. Distinct prints a dimension only once
                // even if --judge repeats it.
                var means = Eval.computeJudgeAverageScores(ListModule.OfSeq(verdicts));
                // An unscored dimension counts 0 in the mean, as JudgeScore's numeric value does.
                Console.WriteLine("  Judge    " + string.Join("  ", judgeDims.Select(Eval.judgeDimensionToString).Distinct().Select(name =>
                    name + " " + (means.TryFind(name) is FSharpOption<double> mean && mean != null ? mean.Value.ToString("F2", CultureInfo.InvariantCulture) : "-"))));
            }
            if (qualityOpt != null)
            {
                // Quality dimensions are listed in the order first seen. Each mean uses only
                // scored values, and a dimension that was never scored prints "-".
                var metricNames = qualityResults.SelectMany(r => r.Scores).Select(s => Eval.qualityDimensionToString(s.Dimension)).Distinct().ToList();
                var parts = metricNames.Select(name =>
                {
                    var values = qualityResults.SelectMany(r => r.Scores).Where(s => Eval.qualityDimensionToString(s.Dimension) == name && s.Score.IsSome).Select(s => s.Score.Item).ToList();
                    return name + " " + (values.Count > 0 ? values.Average().ToString("F2", CultureInfo.InvariantCulture) : "-");
                }).ToList();
                // The overall mean covers only the results that carry an overall score.
                var overalls = qualityResults.Where(r => r.OverallScore.IsSome).Select(r => r.OverallScore.Item).ToList();
                parts.Add("Overall " + (overalls.Count > 0 ? overalls.Average().ToString("F2", CultureInfo.InvariantCulture) : "-"));
                Console.WriteLine("  Quality  " + string.Join("  ", parts));
            }

            int exitCode = 0;
            if (gateOpt != null)
            {
                // The gate combines every mode's scores on a 0..1 scale. Only a failed gate
                // changes the exit code.
                Types.QualityGateResult gate = checkQualityGate(threshold, nlpResults, verdicts, qualityResults);
                Console.WriteLine(FormattableString.Invariant(
                    $"\nQuality gate: {(gate.Passed ? "PASSED" : "FAILED")} (mean score {gate.Score:F4}, threshold {gate.Threshold:F4}; {gate.PassedChecks}/{gate.TotalChecks} checks at or above the threshold)"));
                if (!gate.Passed) exitCode = 1;
            }

            // Reports are written even when the gate fails, so a failed run still leaves its
            // results.
            writeEvalReports(reportFormat.Value, ListModule.OfSeq(scenarios));
            Console.WriteLine(FormattableString.Invariant($"Evaluated {samples.Length} sample(s) in {started.Elapsed.TotalSeconds:F1}s"));
            return exitCode;
        }

        /// <summary>
        /// One sample rated by the quality evaluator of each dimension through the chat
        /// configuration. A dimension's score is its metric (the mean of its metrics when it gives
        /// several); a metric without a value leaves the dimension unscored, with its reason.
        /// </summary>
        internal static Types.QualityEvalResult evaluateQuality(ChatConfiguration chatConfiguration, FSharpList<Types.QualityDimension> dims,
            Types.EvalSample sample, string modelName)
        {
            var started = Stopwatch.StartNew();
            // The sample's instruction becomes the user turn and its stored response becomes the
            // reply under evaluation. Nothing new is generated here.
            var messages = new[] { new ChatMessage(ChatRole.User, sample.Instruction) };
            var response = new ChatResponse(new ChatMessage(ChatRole.Assistant, sample.Response));
            var scores = new List<Types.QualityScore>();
            foreach (Types.QualityDimension dim in dims)
            {
                var dimStarted = Stopwatch.StartNew();
                // A new evaluator is created for each dimension. Its context is built from the
                // sample's reference and grounding text, which some dimensions need.
                IEvaluator evaluator = Eval.createQualityEvaluator(dim);
                var context = Eval.buildQualityContext(dim, sample.Reference, sample.GroundingContext);
                // Evaluation blocks per dimension, so the dimensions run one after another.
                EvaluationResult result = evaluator.EvaluateAsync(messages, response, chatConfiguration, context).AsTask().GetAwaiter().GetResult();
                var metrics = result.Metrics.Values.OfType<NumericMetric>().ToList();
                // A dimension that yields several numeric metrics is scored as their mean. When
                // none has a value, the score is ValueNone and the first non-empty reason explains
                // why.
                var values = metrics.Where(m => m.Value.HasValue).Select(m => m.Value.Value).ToList();
                string reason = metrics.Select(m => m.Reason).FirstOrDefault(r => !string.IsNullOrEmpty(r));
                scores.Add(new Types.QualityScore(
                    dim,
                    values.Count > 0 ? FSharpValueOption<double>.NewValueSome(values.Average()) : FSharpValueOption<double>.ValueNone,
                    reason != null ? FSharpValueOption<string>.NewValueSome(reason) : FSharpValueOption<string>.ValueNone,
                    dimStarted.Elapsed));
            }
            var scoreList = ListModule.OfSeq(scores);
            // The overall score is computed from the per-dimension scores, and the result is timed
            // over all the dimensions.
            return new Types.QualityEvalResult(scoreList, Eval.computeOverallQualityScore(scoreList), DateTimeOffset.UtcNow, modelName, started.Elapsed);
        }

        /// <summary>
        /// The gate over every score, each on 0..1: BLEU of the NLP results, judge scores over the
        /// judge's maximum, quality ratings over 5. Each score at or above the threshold is a
        /// passed check; the gate passes when the mean score reaches the threshold.
        /// </summary>
        internal static Types.QualityGateResult checkQualityGate(double threshold, List<Types.NlpEvalResult> nlpResults,
            List<Types.JudgeVerdict> verdicts, List<Types.QualityEvalResult> qualityResults)
        {
            var checks = new List<double>();
            // NLP results, the scores in each verdict and the quality ratings all go into one flat
            // list. A judge score counts only when NormalizedJudgeScore gives a value for it.
            checks.AddRange(ListModule.Map(NlpEvalScore.Instance, ListModule.OfSeq(nlpResults)));
            checks.AddRange(ListModule.Choose(NormalizedJudgeScore.Instance, ListModule.Collect(VerdictScores.Instance, ListModule.OfSeq(verdicts))));
            // Quality ratings are divided by 5, so a rating of 4 counts 0.8. Unscored dimensions
            // are left out.
            checks.AddRange(qualityResults.SelectMany(r => r.Scores).Where(s => s.Score.IsSome).Select(s => s.Score.Item / 5.0));
            int passedChecks = checks.Count(v => v >= threshold);
            // For example, checks 0.9, 0.5 and 0.4 with a threshold of 0.6 give one passed check
            // and a mean of 0.6, so the gate passes even though two checks fall short.
            double score = checks.Count > 0 ? checks.Average() : 0.0;
            // With no checks at all the gate fails and its score is 0.
            return new Types.QualityGateResult(checks.Count > 0 && score >= threshold, checks.Count, passedChecks, checks.Count - passedChecks, score, threshold);
        }

        /// <summary>
        /// The backend chat completion as an IChatClient, for the quality evaluators: the messages
        /// go to the ChatCompletionFunc, its reply text comes back as one assistant message.
        /// </summary>
        internal sealed class ChatCompletionClient : IChatClient
        {
            /// <summary>
            /// The completion function takes the whole message list and returns only the reply
            /// text.
            /// </summary>
            private readonly FSharpFunc<FSharpList<ChatMessage>, FSharpAsync<string>> complete;

            internal ChatCompletionClient(FSharpFunc<FSharpList<ChatMessage>, FSharpAsync<string>> complete)
            {
                this.complete = complete;
            }

            public async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions options = null, CancellationToken cancellationToken = default)
            {
                // The caller's cancellation token is passed to StartAsTask, so cancelling stops
                // the F# async.
                string text = await FSharpAsync.StartAsTask(complete.Invoke(ListModule.OfSeq(messages)), null, FSharpOption<CancellationToken>.Some(cancellationToken));
                return new ChatResponse(new ChatMessage(ChatRole.Assistant, text));
            }

            /// <summary>
            /// Streaming is emulated: the full response is fetched first and then split into
            /// updates.
            /// </summary>
            public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions options = null,
                [EnumeratorCancellation] CancellationToken cancellationToken = default)
            {
                ChatResponse response = await GetResponseAsync(messages, options, cancellationToken);
                foreach (ChatResponseUpdate update in response.ToChatResponseUpdates())
                    yield return update;
            }

            /// <summary>
            /// The service is this client only for an unkeyed request whose type it matches; every
            /// other request gets null.
            /// </summary>
            public object GetService(Type serviceType, object serviceKey = null) =>
                serviceKey == null && serviceType.IsInstanceOfType(this) ? this : null;

            /// <summary>
            /// There is nothing to release here. The HttpClient behind the completion function is
            /// disposed by RunEvalQualityCore's using.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
