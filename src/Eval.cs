/*
 * Evaluation helpers that score model output and turn the scores into reports. HumanEval items are
 * scored by pass@k: several completions are generated per task, and the per-task pass@1 values are
 * averaged into a single benchmark result. Quality dimensions, judge dimensions and output formats
 * are parsed from comma-separated strings. Those parsed values drive evaluator and context
 * construction, judge prompts and verdict averaging. Scores, verdicts and benchmark results are
 * converted into Microsoft.Extensions.AI.Evaluation metrics, and JSON/HTML report files are
 * written. Compression co-design profiles are derived from runtime observations and merged into
 * any profile already on disk. The F# async values are built with Delay, so their work runs only
 * when the async is started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.AI.Evaluation;
using Microsoft.Extensions.AI.Evaluation.Quality;
using Microsoft.Extensions.AI.Evaluation.Reporting;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Eval
    {
        // ── JSON options ────────────────────────────────────────────
        internal static JsonSerializerOptions evalJsonOptions { get; } = JsonFSharpOptions.Default().ToJsonSerializerOptions();

        /// <summary>
        /// Built the same way as evalJsonOptions, from the F# converter defaults, and read-only, so
        /// it stays fixed for the life of the process.
        /// </summary>
        internal static JsonSerializerOptions defaultJsonOptions { get; } = JsonFSharpOptions.Default().ToJsonSerializerOptions();

        /// <summary>
        /// Unlike the two properties above, this one has a setter, so any caller can swap in
        /// different serializer options at run time.
        /// </summary>
        internal static JsonSerializerOptions currentJsonOptions { get; set; } = JsonFSharpOptions.Default().ToJsonSerializerOptions();

        // ── HumanEval pass@k core evaluation ─────────────────────────

        internal static Types.BenchmarkResult evaluateHumanEvalCore(
            FSharpFunc<string, int[]> tokenize,
            FSharpFunc<string, string> generateText,
            Types.ModelConfig modelConfig,
            int numFewShot,
            int trainingStep,
            int numSamplesPerTask,
            HumanEvalItem[] items,
            FSharpOption<FSharpFunc<int, FSharpFunc<int, Unit>>> progressCallback)
        {
            // Passed as the second argument of the progress callback, so the reported total stays
            // the same across every call.
            int totalItems = items.Length;

            // Evaluate each item
            var taskResults = new Tuple<string, float>[items.Length];
            // Items are processed strictly in order, and taskResults[idx] always belongs to
            // items[idx].
            for (int idx = 0; idx < items.Length; idx++)
            {
                HumanEvalItem item = items[idx];

                // 1. Build few-shot prompt
                string prompt = item.hePrompt;

                // 2. Generate samples
                var generations = new List<string>();
                // Each call generates one sample from the same prompt. If numSamplesPerTask is
                // zero or negative, no sample is made and numPassing stays 0.
                for (int sample = 1; sample <= numSamplesPerTask; sample++)
                {
                    generations.Add(generateText.Invoke(prompt));
                }

                // 3. Extract completions (strip prompt prefix); leading indentation is kept, since
                // the completion continues the function body of the prompt
                string[] completions =
                    generations
                        .Select(gen => gen.StartsWith(prompt) ? gen.Substring(prompt.Length).TrimEnd() : gen.TrimEnd())
                        .ToArray();

                // 4. Compute pass@k for multiple k values, from the completions whose program passes
                // the task's tests
                int numPassing = completions.Count(completion => humanEvalPasses(item, completion));
                // The fixed set of k values for which pass@k is computed; the pass@k keys use
                // these numbers as written.
                int[] kValues = { 1, 5, 10, 30, 100 };
                var passMap = new Dictionary<string, float>();
                foreach (int k in kValues)
                {
                    // A pass@k with k larger than the sample count is skipped. With 10 samples per
                    // task, only pass@1, pass@5 and pass@10 end up in passMap.
                    if (k > numSamplesPerTask)
                    {
                        continue;
                    }

                    // Called with n = samples per task, c = passing completions and the current k,
                    // in that argument order.
                    float passK = HumanEval.passAtK(numSamplesPerTask, numPassing, k);
                    passMap[$"pass@{k}"] = passK;
                }

                // Return task-level pass@k for the smallest k
                string defaultKey = "pass@1";
                // pass@1 is missing only when fewer than one sample was requested; the task then
                // scores 0.
                float score = passMap.TryGetValue(defaultKey, out float found) ? found : 0.0f;

                // Report progress
                if (progressCallback != null)
                {
                    // The callback is a curried F# function, applied first to the count of
                    // finished tasks and then to the total. After the third of ten tasks, it
                    // receives 3 and then 10.
                    progressCallback.Value.Invoke(idx + 1).Invoke(totalItems);
                }

                taskResults[idx] = Tuple.Create(item.heTaskName, score);
            }

            float avgPassAt1;
            // With no items, the average is set to 0 directly, because 0/0 in float arithmetic
            // would give NaN.
            if (taskResults.Length == 0)
            {
                avgPassAt1 = 0.0f;
            }
            else
            {
                float total = 0.0f;
                foreach (var result in taskResults)
                {
                    total += result.Item2;
                }
                // Plain mean of per-task pass@1. Tasks scoring 1.0, 0.5 and 0.0 give 0.5.
                avgPassAt1 = total / taskResults.Length;
            }

            // Per-task scores become the sub-score map, keyed by task name. If two items share a
            // name, the map keeps the later one.
            return new Types.BenchmarkResult(
                "HumanEval",
                avgPassAt1,
                Types.EvalMetric.PassAtK,
                items.Length,
                numFewShot,
                MapModule.OfArray(taskResults),
                DateTimeOffset.UtcNow,
                modelConfig,
                trainingStep);
        }

        /// Convert eval metric to a quality score mapped into 0.0 - 1.0 range.
        internal static float metricToQualityScore(Types.EvalMetric metric, float score)
        {
            // Loss-based metrics go through the inverse curve. A loss of 0 gives 1.0, 20 gives 0.5
            // and 60 gives 0.25. Every other metric is only clamped.
            if (metric.IsLossBased)
            {
                // Invert loss: lower is better -> map to 0..1 where higher is better
                // Use 1 / (1 + loss / 20) which maps [0..20] -> [1..0.5]
                float normalized = 1.0f / (1.0f + score / 20.0f);
                // The clamp matters for negative losses: -10 gives 1/(1-0.5) = 2, which is cut
                // down to 1.
                return Math.Max(0.0f, Math.Min(1.0f, normalized));
            }

            // Already assumed 0..1 range
            return Math.Max(0.0f, Math.Min(1.0f, score));
        }

        public static CompressionPipeline.CompressionCoDesignConfig deriveRuntimeCompressionCoDesignProfile(
            RuntimeOutcomeObservation observation)
        {
            // Present signals are clamped into 0..1 and absent ones stay absent, so the outcome
            // signals keep the distinction between a missing score and a zero score.
            static FSharpValueOption<float> normalizeOptionalSignal(FSharpValueOption<float> value) =>
                value.IsSome
                    ? FSharpValueOption<float>.NewValueSome(Math.Max(0.0f, Math.Min(1.0f, value.Item)))
                    : FSharpValueOption<float>.ValueNone;

            var benchmarkScore = normalizeOptionalSignal(observation.oboBenchmarkScore);
            var qualityScore = normalizeOptionalSignal(observation.oboQualityScore);
            var coherenceScore = normalizeOptionalSignal(observation.oboCoherenceScore);
            var safetyScore = normalizeOptionalSignal(observation.oboSafetyScore);
            var routerHitRate = normalizeOptionalSignal(observation.oboRouterHitRate);

            var outcomeSignals = new CompressionPipeline.CompressionOutcomeSignals(
                benchmarkScore,
                qualityScore,
                coherenceScore,
                safetyScore,
                routerHitRate);

            // A missing degradation risk falls back to 0.7; present or default, the risk is then
            // clamped into 0..1 below.
            float degradationRisk = observation.oboDegradationRisk.IsSome ? observation.oboDegradationRisk.Item : 0.7f;

            return new CompressionPipeline.CompressionCoDesignConfig(
                outcomeSignals,
                Math.Max(0.0f, Math.Min(1.0f, degradationRisk)));
        }

        public static void saveCompressionCoDesignProfile(string path, CompressionPipeline.CompressionCoDesignConfig profile)
        {
            // For a bare file name, GetDirectoryName yields an empty string, so no directory is
            // created and the file lands in the current directory.
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // When a profile file already exists, its parsed contents are passed first and the new
            // profile second to the merge, and the result replaces the file. Otherwise the new
            // profile is written as is.
            CompressionPipeline.CompressionCoDesignConfig mergedProfile =
                File.Exists(path)
                    ? mergeCompressionCoDesignProfiles(
                        deserializeCompressionCoDesignProfile(File.ReadAllText(path)),
                        profile)
                    : profile;

            // Serialized with the F#-aware options, which are needed for the option-typed fields
            // of the profile; File.WriteAllText overwrites the whole file.
            string json = JsonSerializer.Serialize(mergedProfile, evalJsonOptions);
            File.WriteAllText(path, json);
        }

        // ── RAGAS-style upgrade: Structured quality scoring ─────────

        /// Convert quality dimension to string.
        public static string qualityDimensionToString(Types.QualityDimension dim)
        {
            // The names match the tag names exactly. Coherence and any tag not listed share the
            // default branch.
            switch (dim.Tag)
            {
                case Types.QualityDimension.Tags.Completeness: return "Completeness";
                case Types.QualityDimension.Tags.Equivalence: return "Equivalence";
                case Types.QualityDimension.Tags.Fluency: return "Fluency";
                case Types.QualityDimension.Tags.Groundedness: return "Groundedness";
                case Types.QualityDimension.Tags.Relevance: return "Relevance";
                case Types.QualityDimension.Tags.RelevanceTruthCompleteness: return "RelevanceTruthCompleteness";
                case Types.QualityDimension.Tags.Coherence:
                default: return "Coherence";
            }
        }

        public static FSharpValueOption<Types.QualityDimension> parseQualityDimension(string s)
        {
            // Matching is case-insensitive because the input is lower-cased first, so every name
            // from qualityDimensionToString parses back to its own dimension. Unknown text gives
            // ValueNone.
            switch (s.ToLowerInvariant())
            {
                case "coherence": return FSharpValueOption<Types.QualityDimension>.NewValueSome(Types.QualityDimension.Coherence);
                case "completeness": return FSharpValueOption<Types.QualityDimension>.NewValueSome(Types.QualityDimension.Completeness);
                case "equivalence": return FSharpValueOption<Types.QualityDimension>.NewValueSome(Types.QualityDimension.Equivalence);
                case "fluency": return FSharpValueOption<Types.QualityDimension>.NewValueSome(Types.QualityDimension.Fluency);
                case "groundedness": return FSharpValueOption<Types.QualityDimension>.NewValueSome(Types.QualityDimension.Groundedness);
                case "relevance": return FSharpValueOption<Types.QualityDimension>.NewValueSome(Types.QualityDimension.Relevance);
                case "relevancetruthcompleteness": return FSharpValueOption<Types.QualityDimension>.NewValueSome(Types.QualityDimension.RelevanceTruthCompleteness);
                default: return FSharpValueOption<Types.QualityDimension>.ValueNone;
            }
        }

        /// Compute overall quality score as average of all dimension scores
        public static FSharpValueOption<double> computeOverallQualityScore(FSharpList<Types.QualityScore> scores)
        {
            // NaN marks a dimension without a score and is dropped before averaging. Scores 0.8,
            // NaN and 0.6 average to 0.7.
            List<double> validScores =
                scores
                    .Select(s => (double)s.scoreOrNaN)
                    .Where(v => !double.IsNaN(v))
                    .ToList();

            // ValueNone is returned when the list is empty or every score is NaN, so callers can
            // tell "no score" apart from a real 0.
            if (validScores.Count == 0)
            {
                return FSharpValueOption<double>.ValueNone;
            }

            double totalScore = validScores.Sum();
            int count = validScores.Count;
            return FSharpValueOption<double>.NewValueSome(totalScore / count);
        }

        /// Create a Microsoft.Extensions.AI.Evaluation quality evaluator from dimension
        public static IEvaluator createQualityEvaluator(Types.QualityDimension dim)
        {
            // One evaluator per tag, mirroring qualityDimensionToString; Coherence is also the
            // fallback for unlisted tags.
            switch (dim.Tag)
            {
                case Types.QualityDimension.Tags.Completeness: return new CompletenessEvaluator();
                case Types.QualityDimension.Tags.Equivalence: return new EquivalenceEvaluator();
                case Types.QualityDimension.Tags.Fluency: return new FluencyEvaluator();
                case Types.QualityDimension.Tags.Groundedness: return new GroundednessEvaluator();
                case Types.QualityDimension.Tags.Relevance: return new RelevanceEvaluator();
                case Types.QualityDimension.Tags.RelevanceTruthCompleteness: return new RelevanceTruthAndCompletenessEvaluator();
                case Types.QualityDimension.Tags.Coherence:
                default: return new CoherenceEvaluator();
            }
        }

        /// Build evaluation context for quality evaluators
        public static FSharpList<EvaluationContext> buildQualityContext(
            Types.QualityDimension dim,
            FSharpValueOption<string> groundTruth,
            FSharpValueOption<string> groundingContext)
        {
            // Wraps one context in a single-element F# list; every branch below yields either this
            // or an empty list.
            static FSharpList<EvaluationContext> single(EvaluationContext context) =>
                FSharpList<EvaluationContext>.Cons(context, FSharpList<EvaluationContext>.Empty);

            switch (dim.Tag)
            {
                // Completeness and Equivalence need the ground truth; without it, no context is
                // supplied.
                case Types.QualityDimension.Tags.Completeness:
                    return groundTruth.IsSome
                        ? single(new CompletenessEvaluatorContext(groundTruth.Item))
                        : FSharpList<EvaluationContext>.Empty;
                case Types.QualityDimension.Tags.Equivalence:
                    return groundTruth.IsSome
                        ? single(new EquivalenceEvaluatorContext(groundTruth.Item))
                        : FSharpList<EvaluationContext>.Empty;
                // Groundedness is the only dimension that uses the grounding context rather than
                // the ground truth.
                case Types.QualityDimension.Tags.Groundedness:
                    return groundingContext.IsSome
                        ? single(new GroundednessEvaluatorContext(groundingContext.Item))
                        : FSharpList<EvaluationContext>.Empty;
                // This dimension receives a CompletenessEvaluatorContext built from the ground
                // truth, the same context type the Completeness branch uses.
                case Types.QualityDimension.Tags.RelevanceTruthCompleteness:
                    return groundTruth.IsSome
                        ? single(new CompletenessEvaluatorContext(groundTruth.Item))
                        : FSharpList<EvaluationContext>.Empty;
                // Coherence, Fluency and Relevance get no extra context.
                default:
                    return FSharpList<EvaluationContext>.Empty;
            }
        }

        // ── RAGAS-style upgrade: JSON LLM judge evaluation ────────

        /// Simple NLP helper for tokenization
        public static string[] nlpTokenize(string text)
        {
            // Null, empty or whitespace-only text gives an empty array rather than a single empty
            // token.
            if (string.IsNullOrWhiteSpace(text))
            {
                return Array.Empty<string>();
            }

            // Lower-casing happens before the filter, so capitals survive as lower-case letters.
            // Everything other than a-z, 0-9 and whitespace is then removed. "Don't Stop!" becomes
            // the tokens "dont" and "stop". Letters outside a-z, as in "café", lose those
            // characters.
            string lower = text.ToLowerInvariant();
            // Simple whitespace + punctuation splitting
            string[] tokens = Regex.Replace(lower, @"[^a-z0-9\s]", "").Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            return tokens;
        }

        public static string judgeDimensionToString(Types.JudgeDimension dim)
        {
            // Names are lower-case for the built-in dimensions; a Custom dimension returns its
            // stored name unchanged.
            switch (dim.Tag)
            {
                case Types.JudgeDimension.Tags.Style: return "style";
                case Types.JudgeDimension.Tags.Custom: return dim.name;
                case Types.JudgeDimension.Tags.Accuracy:
                default: return "accuracy";
            }
        }

        /// Build the judge prompt from a config and an instruction/response pair
        public static string buildJudgePrompt(Types.JudgeConfig config, string instruction, string response)
        {
            // Dimensions appear in config order. Accuracy and Style give "accuracy, style".
            string dimsConcat = string.Join(", ", config.etc.Select(judgeDimensionToString));
            // The doubled braces in the interpolated string produce literal braces, so each
            // dimension gets a line such as "accuracy": { "analysis": ..., "score": <score> },
            // which shows the judge the expected JSON shape.
            string dimsScoreTemplate = string.Join(",\n", config.etc.Select(dim =>
                $"  \"{judgeDimensionToString(dim)}\": {{ \"analysis\": \"brief analysis\", \"score\": <score> }}"));
            // The prompt text uses CRLF line breaks, the template lines are joined with a bare
            // newline, and the response comes last with no trailing newline.
            return "You are an impartial LLM judge. Evaluate the following response on these dimensions: " + dimsConcat + ".\r\n"
                + "\r\n"
                + "For each dimension, provide a brief analysis and a score from " + config.minScore + " (worst) to " + config.maxScore + " (best).\r\n"
                + "\r\n"
                + "Return ONLY valid JSON in this exact format:\r\n"
                + "{\r\n"
                + dimsScoreTemplate + "\r\n"
                + "}\r\n"
                + "\r\n"
                + "## Instruction\r\n"
                + instruction + "\r\n"
                + "\r\n"
                + "## Response\r\n"
                + response;
        }

        /// Compute average scores across multiple judge verdicts
        public static FSharpMap<string, double> computeJudgeAverageScores(FSharpList<Types.JudgeVerdict> verdicts)
        {
            // No verdicts gives an empty map rather than an average over nothing.
            if (verdicts.IsEmpty)
            {
                return MapModule.Empty<string, double>();
            }

            // Scores from all verdicts are pooled and grouped by dimension name, and each group is
            // averaged. Accuracy scores of 4 and 2 from two verdicts give 3. A dimension found in
            // only one verdict is averaged over its own entries, and grouping leaves each key once
            // in the map.
            return MapModule.OfSeq(
                verdicts
                    .SelectMany(v => v.scoreList)
                    .GroupBy(s => s.dimension)
                    .Select(group =>
                    {
                        double total = group.Sum(s => (double)s.scoreOrZero);
                        int count = group.Count();
                        return Tuple.Create(group.Key, total / count);
                    }));
        }

        // ── RAGAS-style upgrade: Conversion to Microsoft.Extensions.AI.Evaluation types ──

        /// Convert a quality eval result to Microsoft.Extensions.AI.Evaluation.EvaluationMetric list
        public static FSharpList<EvaluationMetric> qualityResultToMetrics(Types.QualityEvalResult qr)
        {
            // One metric per dimension, named by its dimension name. A NaN score is passed on as
            // NaN rather than dropped.
            FSharpList<EvaluationMetric> scoreMetrics =
                ListModule.OfSeq(qr.scoreList.Select<Types.QualityScore, EvaluationMetric>(s => new NumericMetric(s.dimensionName, (double)s.scoreOrNaN, null)));

            // A missing overall score becomes a null metric value instead of 0.
            double? overallValue = qr.overallScoreOption.IsSome ? qr.overallScoreOption.Item : (double?)null;
            EvaluationMetric overallMetric = new NumericMetric("Overall", overallValue, null);

            // The "Overall" metric is always appended last, after the per-dimension metrics.
            return ListModule.Append(
                scoreMetrics,
                FSharpList<EvaluationMetric>.Cons(overallMetric, FSharpList<EvaluationMetric>.Empty));
        }

        /// Convert a judge verdict to EvaluationMetric list (one per dimension)
        public static FSharpList<EvaluationMetric> judgeVerdictToMetrics(Types.JudgeVerdict verdict)
        {
            // One metric per judge score, with a missing score taken as scoreOrZero.
            return ListModule.OfSeq(
                verdict.scoreList.Select<Types.JudgeScore, EvaluationMetric>(s => new NumericMetric(s.dimension, (double)s.scoreOrZero, null)));
        }

        /// Convert a benchmark result to EvaluationMetric list
        public static FSharpList<EvaluationMetric> benchmarkResultToMetrics(Types.BenchmarkResult br)
        {
            // The headline metric is named after the benchmark and carries its aggregate score.
            EvaluationMetric headline = new NumericMetric(br._benchmarkName, (double)br._score, null);
            // F# map entries come out in key order, so for HumanEval the per-task metrics follow
            // task-name order.
            FSharpList<EvaluationMetric> subMetrics =
                ListModule.OfSeq(
                    MapModule.ToList(br._subScores)
                        .Select<Tuple<string, float>, EvaluationMetric>(kv => new NumericMetric(kv.Item1, (double)kv.Item2, null)));
            // The headline is placed first, ahead of the sub-metrics.
            return FSharpList<EvaluationMetric>.Cons(headline, subMetrics);
        }

        // ── RAGAS-style upgrade: JSON / HTML Reports ──────────────

        /// Write a JSON evaluation report from ScenarioRunResults
        public static FSharpAsync<Unit> writeJsonReport(string path, FSharpList<ScenarioRunResult> results)
        {
            // Delay defers the work, so the JSON is built and the file written only when the
            // returned async runs.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ =>
            {
                // Each result records only its scenario name and execution name, and the text is
                // assembled by string concatenation.
                string reportJson =
                    "{\n  \"results\": ["
                    + string.Join(", ", results.Select(r =>
                        $"{{\"execution\": {{\"name\": \"{r.ScenarioName}\", \"executionName\": \"{r.ExecutionName}\"}}}}"))
                    + "]\n}";
                // The file is overwritten whole. The async finishes when the write task completes,
                // and any failure of that task surfaces through AwaitTask.
                return FSharpAsync.AwaitTask(File.WriteAllTextAsync(path, reportJson));
            }));
        }

        /// Write an HTML evaluation report from ScenarioRunResults
        public static FSharpAsync<Unit> writeHtmlReport(string path, FSharpList<ScenarioRunResult> results)
        {
            // Deferred like the JSON report; nothing is formatted or written until the async is
            // started.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ =>
            {
                // The whole result list is rendered with the F# "%A" structural formatter and
                // placed inside a pre block.
                string resultsText =
                    ExtraTopLevelOperators.PrintFormatToString(
                        new PrintfFormat<FSharpFunc<FSharpList<ScenarioRunResult>, string>, Unit, string, string>("%A"))
                        .Invoke(results);
                // The heading gives the count of results, followed by the formatted text.
                string htmlBody =
                    "<html><body><h1>Cyvivex Evaluation Report</h1><p>Scenarios: " + results.Length
                    + "</p><pre>" + resultsText + "</pre></body></html>";
                return FSharpAsync.AwaitTask(File.WriteAllTextAsync(path, htmlBody));
            }));
        }

        /// Write report based on the chosen output format
        public static FSharpAsync<Unit> writeReports(Types.EvalOutputFormat format, FSharpList<ScenarioRunResult> results)
        {
            // The builder is captured once so that the Combine and Delay calls below share it.
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(_ =>
            {
                // JSON and HTML each write only their own file, under a fixed relative name that
                // resolves against the current working directory.
                if (format.IsJson)
                {
                    return writeJsonReport("cyvivex_eval_report.json", results);
                }

                if (format.IsHtml)
                {
                    return writeHtmlReport("cyvivex_eval_report.html", results);
                }

                // Any other format writes both files in sequence: the JSON report first, and then
                // the HTML one, whose Delay keeps it from being built before the JSON write
                // finishes.
                return builder.Combine(
                    writeJsonReport("cyvivex_eval_report.json", results),
                    builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(__ =>
                        writeHtmlReport("cyvivex_eval_report.html", results))));
            }));
        }

        public static FSharpOption<Types.EvalOutputFormat> parseEvalOutputFormat(string input)
        {
            // A null F# option is None.
            if (string.IsNullOrWhiteSpace(input))
            {
                // Blank input returns None and never reaches parseEvalOutputFormatName.
                return null;
            }

            // Any non-blank input, untrimmed, is handed to parseEvalOutputFormatName with a null
            // second argument.
            return parseEvalOutputFormatName(input, null);
        }

        /// All quality dimensions
        internal static FSharpList<Types.QualityDimension> allQualityDimensions { get; } =
            ListModule.OfArray(new[]
            {
                Types.QualityDimension.Relevance,
                Types.QualityDimension.Completeness,
                Types.QualityDimension.Equivalence,
                Types.QualityDimension.Fluency,
                Types.QualityDimension.Groundedness,
                Types.QualityDimension.Coherence,
                Types.QualityDimension.RelevanceTruthCompleteness
            });

        /// Parse comma-separated quality dimensions
        public static FSharpList<Types.QualityDimension> parseQualityDimensions(string input)
        {
            // A blank input selects no dimensions.
            if (string.IsNullOrWhiteSpace(input))
            {
                return FSharpList<Types.QualityDimension>.Empty;
            }

            // "all" is matched after trimming and lower-casing, so " ALL " also selects every
            // dimension.
            if (input.Trim().ToLowerInvariant() == "all")
            {
                // Return all dimensions
                return allQualityDimensions;
            }

            // Unknown names and empty segments are dropped silently, while duplicates are kept.
            // "Fluency, foo ,coherence" gives Fluency and Coherence.
            return ListModule.OfSeq(
                input.Split(',', StringSplitOptions.None)
                    .Select(s => parseQualityDimension(s.Trim()))
                    .Where(d => d.IsSome)
                    .Select(d => d.Item));
        }

        /// Parse comma-separated judge dimensions
        public static FSharpList<Types.JudgeDimension> parseJudgeDimensions(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return FSharpList<Types.JudgeDimension>.Empty;
            }

            // Here "all" means only the two built-in judge dimensions, Accuracy and Style.
            if (input.Trim().ToLowerInvariant() == "all")
            {
                return ListModule.OfArray(new[] { Types.JudgeDimension.Accuracy, Types.JudgeDimension.Style });
            }

            return ListModule.OfSeq(
                input.Split(',', StringSplitOptions.None)
                    .Select(s =>
                    {
                        // Names are trimmed and lower-cased before matching. Any other name
                        // becomes a Custom dimension under that lower-cased name, and an empty
                        // segment, as from a trailing comma, becomes a Custom dimension with an
                        // empty name.
                        string custom = s.Trim().ToLowerInvariant();
                        switch (custom)
                        {
                            case "accuracy": return Types.JudgeDimension.Accuracy;
                            case "style": return Types.JudgeDimension.Style;
                            default: return Types.JudgeDimension.NewCustom(custom);
                        }
                    }));
        }

        // ── RAGAS-style upgrade: Custom Evaluator with Guards ─────

        /// Evaluate response using a custom user-defined evaluator.
        public static FSharpAsync<Types.CustomEvaluatorResult> evaluateWithCustomEvaluator(
            Types.CustomEvaluator evaluator,
            string response,
            string reference)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // The whole evaluation is deferred until the returned async runs.
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Types.CustomEvaluatorResult>>(_ =>
            {
                var evaluatorInput = new Types.EvaluatorInput(response, reference);
                // Serialized with the default System.Text.Json options, not the F# options above,
                // and then checked against the evaluator input schema.
                string evaluatorInputJson = JsonSerializer.Serialize(evaluatorInput);

                bool isValid = JsonGuards.validateJson(Types.GuardTypes.evaluatorInputSchema, evaluatorInputJson);
                // When validation fails, the evaluator is never called and the result is a
                // ParseError.
                if (!isValid)
                {
                    return builder.Return(Types.CustomEvaluatorResult.NewParseError("Invalid evaluator input"));
                }

                // The evaluator's async output string is awaited and then handed to its own parse
                // function, which produces the final result.
                return builder.Bind(
                    evaluator.evaluate.Invoke(evaluatorInputJson),
                    FuncConvert.FromFunc<string, FSharpAsync<Types.CustomEvaluatorResult>>(evaluatorOutputJson =>
                    {
                        Types.CustomEvaluatorResult evalResult = evaluator.parse.Invoke(evaluatorOutputJson);
                        return builder.Return(evalResult);
                    }));
            }));
        }
    }
}
