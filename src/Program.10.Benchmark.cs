/*
 * Reports, saves and launches model benchmark runs and output-quality evaluations from parsed
 * command-line options, and defines a small comparable options record. RunBenchmark and
 * RunEvalQuality turn optional string arguments into typed values, check input paths, and hand off
 * to their matching core routines, mapping failures to exit codes. Benchmark results travel as
 * (name, step, result) tuples, where step 0 marks a baseline. PrintComparison and PrintResult show
 * those tuples on the console, and SaveResults writes them as JSON files. VerificationOptions
 * holds a pass limit and threshold with field-by-field equality, ordering and hashing.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Program
    {
        /// <summary>
        /// Prints one table row per checkpoint. Each row's score delta is measured against the
        /// first list entry, which acts as the baseline.
        /// </summary>
        internal static void PrintComparison(string benchName, FSharpList<Tuple<string, int, Types.BenchmarkResult>> results)
        {
            string separator = new string('=', 80);
            Console.WriteLine();
            Console.WriteLine(separator);
            Console.WriteLine($"  {benchName} Comparison ({results.Length} checkpoints)");
            Console.WriteLine(separator);

            // Sets the label column width to the widest label that CheckpointLabelWidth reports,
            // but never narrower than 12 so the "Checkpoint" header still fits.
            int labelWidth = Math.Max(12, results.Select(CheckpointLabelWidth).Max());
            Console.WriteLine($"  {"Checkpoint".PadRight(labelWidth)}  Step      Score     Metric");
            Console.WriteLine($"  {new string('-', labelWidth)}  --------  --------  ----------");

            // The baseline is whichever entry comes first, whatever its step. An empty list falls
            // back to 0.
            float baselineScore = results.IsEmpty ? 0f : results.Head.Item3.Score;
            foreach (var entry in results)
            {
                string name = entry.Item1;
                int step = entry.Item2;
                Types.BenchmarkResult result = entry.Item3;
                // Step 0 is what marks an entry as the baseline, so it gets a tag and no delta.
                string label = step == 0 ? name + " (baseline)" : name;
                string deltaText;
                if (step == 0)
                {
                    deltaText = "";
                }
                else
                {
                    // The delta is a plain difference of scores, shown with the percent format. A
                    // baseline of 0.50 and a score of 0.53 gives 0.03, printed as about +3.00%.
                    // Negative values carry their own minus sign from the formatter, so "+" is
                    // added only when the delta is zero or more.
                    float delta = result.Score - baselineScore;
                    string sign = delta >= 0f ? "+" : "";
                    deltaText = $" ({sign}{delta:P2})";
                }
                Console.WriteLine($"  {label.PadRight(labelWidth)}  {result.Step,8}  {result.Score:P2}{deltaText}  {result.Metric}");
            }

            // The sub-score breakdown is printed only when at least one entry has sub-scores.
            if (results.Any(HasSubScores))
            {
                printSubScoreBreakdown(results, null);
            }
        }

        /// <summary>
        /// Expects a non-empty list and reports only its first entry, as used for a
        /// single-checkpoint run.
        /// </summary>
        internal static void PrintResult(FSharpList<Tuple<string, int, Types.BenchmarkResult>> results)
        {
            Types.BenchmarkResult result = results.Head.Item3;
            Console.WriteLine($"\n=== {result.BenchmarkName} Results ===");
            Console.WriteLine($"  Score:       {result.Score:P2}");
            Console.WriteLine($"  Metric:      {result.Metric}");
            Console.WriteLine($"  Samples:     {result.NumSamples}");
            Console.WriteLine($"  Few-shot:    {result.FewShot}");
            Console.WriteLine($"  Step:        {result.Step}");
            if (!result.SubScores.IsEmpty)
            {
                Console.WriteLine("  Sub-scores:");
                foreach (var subScore in result.SubScores)
                {
                    PrintSubScore(subScore.Key, subScore.Value);
                }
            }
        }

        /// <summary>
        /// Writes one JSON file per entry into the output directory. outputOpt must hold a value.
        /// In comparison mode each file name gets a "_cp{step}" suffix, so a step of 500 gives
        /// "&lt;name&gt;_results_cp500.json". Entries that share a benchmark name and step write to
        /// the same path, so the later entry wins.
        /// </summary>
        internal static void SaveResults(FSharpOption<string> outputOpt, bool isComparison, FSharpList<Tuple<string, int, Types.BenchmarkResult>> results)
        {
            string outputDir = outputOpt.Value;
            Directory.CreateDirectory(outputDir);
            foreach (var entry in results)
            {
                Types.BenchmarkResult result = entry.Item3;
                int step = entry.Item2;
                string suffix = isComparison ? $"_cp{step}" : "";
                string path = Path.Combine(outputDir, string.Concat(result.BenchmarkName, "_results", suffix, ".json"));
                string json = Eval.serializeBenchmarkResult(result);
                File.WriteAllText(path, json);
                Console.WriteLine($"Results saved to: {path}");
            }
            // For a single run, a compression co-design profile is also derived from the first
            // result and saved under a fixed file name, replacing any earlier profile in that
            // directory.
            if (!isComparison)
            {
                Types.BenchmarkResult result = results.Head.Item3;
                CompressionPipeline.CompressionCoDesignConfig profile = Eval.deriveCompressionCoDesignProfile(result);
                string profilePath = Path.Combine(outputDir, "compression_codesign.json");
                Eval.saveCompressionCoDesignProfile(profilePath, profile);
                Console.WriteLine($"Compression profile saved to: {profilePath}");
            }
        }

        internal static int RunBenchmark(
            FSharpOption<string> fewShotOpt,
            FSharpOption<string> batchSizeOpt,
            FSharpOption<string> samplesOpt,
            FSharpOption<string> outputOpt,
            FSharpOption<string> cacheDirOpt,
            FSharpOption<string> splitOpt,
            bool perplexityFlag,
            FSharpOption<string> compareOpt,
            FSharpOption<string> reportOpt,
            string tokenizerDir,
            string checkpointDir,
            Types.BenchmarkType benchmark)
        {
            // Any exception from here on is reported as exit code 3. This includes an int.Parse
            // failure on a malformed numeric option.
            try
            {
                // Defaults when an option is absent: zero few-shot examples, a batch size of 1, no
                // sample limit, the "data/eval-cache" cache directory and the "test" split.
                int fewShot = fewShotOpt != null ? int.Parse(fewShotOpt.Value) : 0;
                int batchSize = batchSizeOpt != null ? int.Parse(batchSizeOpt.Value) : 1;
                FSharpOption<int> samples = samplesOpt != null ? FSharpOption<int>.Some(int.Parse(samplesOpt.Value)) : null;
                string cacheDir = cacheDirOpt != null ? cacheDirOpt.Value : "data/eval-cache";
                string split = splitOpt != null ? splitOpt.Value : "test";
                string benchName = Eval.benchmarkTypeToString(benchmark);
                // Compare directories may be separated by commas or semicolons. Empty pieces are
                // dropped and the rest are trimmed, so "a, b;;c" gives a, b and c.
                FSharpList<string> compareDirs = compareOpt != null
                    ? ListModule.OfSeq(compareOpt.Value
                        .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(dir => dir.Trim()))
                    : FSharpList<string>.Empty;

                // Every missing directory is listed before the run returns exit code 2. This way
                // all bad paths show up at once and no benchmark work starts.
                var missingDirs = compareDirs.Where(dir => !Directory.Exists(dir)).ToList();
                if (missingDirs.Count > 0)
                {
                    foreach (string dir in missingDirs)
                    {
                        Console.WriteLine($"Error: compare checkpoint directory not found: {dir}");
                    }
                    return 2;
                }

                return RunBenchmarkCore(outputOpt, perplexityFlag, reportOpt, tokenizerDir, checkpointDir, benchmark, fewShot, samples, cacheDir, split, benchName, compareDirs);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                return 3;
            }
        }

        /// <summary>
        /// Exit codes: 2 for a missing input file, 1 when no evaluation mode is chosen, 0 when the
        /// file holds no samples, 3 for any exception raised while reading or evaluating, and
        /// otherwise whatever the core routine returns. inputOpt must hold a value.
        /// </summary>
        internal static int RunEvalQuality(
            FSharpOption<string> inputOpt,
            bool nlpFlag,
            FSharpOption<string> judgeOpt,
            FSharpOption<string> qualityOpt,
            FSharpOption<string> endpointOpt,
            FSharpOption<string> apiKeyOpt,
            FSharpOption<string> modelOpt,
            FSharpOption<string> reportOpt,
            FSharpOption<string> gateOpt)
        {
            string inputPath = inputOpt.Value;
            if (!File.Exists(inputPath))
            {
                Console.WriteLine($"Error: input file not found: {inputPath}");
                return 2;
            }
            // The judge and quality modes count as chosen whenever their options are present,
            // whatever their values.
            if (!nlpFlag && judgeOpt == null && qualityOpt == null)
            {
                Console.WriteLine("Error: at least one evaluation mode required (--nlp, --judge, or --quality)");
                printEvalQualityHelp();
                return 1;
            }
            try
            {
                string[] lines = File.ReadAllLines(inputPath);
                // Each line of the file is handed to the JSONL parser. The number of samples it
                // returns may differ from the number of lines.
                FSharpList<Types.EvalSample> samples = Eval.parseEvalSamplesFromJsonl(lines);
                Console.WriteLine($"Loaded {samples.Length} evaluation sample(s) from {inputPath}");
                if (samples.IsEmpty)
                {
                    Console.WriteLine("Warning: no samples found in input file");
                    return 0;
                }
                return RunEvalQualityCore(nlpFlag, judgeOpt, qualityOpt, endpointOpt, apiKeyOpt, modelOpt, reportOpt, gateOpt, samples);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                return 3;
            }
        }

        [Serializable]
        internal sealed partial class VerificationOptions : IEquatable<VerificationOptions>, IStructuralEquatable, IComparable<VerificationOptions>, IComparable, IStructuralComparable
        {
            internal int MaxPasses { get; }

            internal float Threshold { get; }

            internal VerificationOptions(int maxPasses, float threshold)
            {
                MaxPasses = maxPasses;
                Threshold = threshold;
            }

            public override string ToString()
            {
                // Uses F#'s "%+A" structured formatting, which prints the record with its field
                // names and values.
                return ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<VerificationOptions, string>, Unit, string, string, VerificationOptions>("%+A")).Invoke(this);
            }

            public int CompareTo(VerificationOptions obj)
            {
                // Any instance sorts after null.
                if (obj == null)
                {
                    return 1;
                }
                return CompareFields(obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
            {
                // Casting a non-null object of another type throws InvalidCastException. A null
                // argument casts to null and returns 1.
                return CompareTo((VerificationOptions)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                var other = (VerificationOptions)obj;
                if (other == null)
                {
                    return 1;
                }
                return CompareFields(other, comp);
            }

            private int CompareFields(VerificationOptions other, IComparer comp)
            {
                // Produces -1, 0 or 1 from two comparisons instead of subtracting, so large pass
                // counts of opposite sign cannot overflow. MaxPasses is compared first, and
                // Threshold only breaks ties.
                int passes = (MaxPasses > other.MaxPasses ? 1 : 0) - (MaxPasses < other.MaxPasses ? 1 : 0);
                if (passes != 0)
                {
                    return passes;
                }
                if (Threshold < other.Threshold)
                {
                    return -1;
                }
                if (Threshold > other.Threshold)
                {
                    return 1;
                }
                if (Threshold == other.Threshold)
                {
                    return 0;
                }
                // Reached only when none of <, > or == holds, which for floats means at least one
                // threshold is NaN. The supplied comparer then decides the order.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, Threshold, other.Threshold);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // Mixes Threshold first and MaxPasses second. Each step adds the field's hash,
                // shifted copies of the hash so far and a fixed constant, so equal field values
                // always produce equal hashes.
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Threshold) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (MaxPasses + ((hash << 6) + (hash >> 2)));
                return hash;
            }
        }
    }
}
