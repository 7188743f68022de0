using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using Xunit;

namespace Cyvivex.Tests
{
    /// eval and eval-quality: a benchmark scored from a cache file through Main, the
    /// quality evaluation of JSONL samples through Main, and the rules behind them: BLEU, GLEU and
    /// token F1, the reading of the judge's reply, and the multiple-choice pick.
    public class EvalTests
    {
        /// <summary>
        /// Three benchmark rows as JSONL, each wrapping the item under `row`. The third has only
        /// three choices and numeric labels with answer key "1", so the reader cannot assume four
        /// lettered choices.
        /// </summary>
        private const string ArcRows =
            "{\"row_idx\":0,\"row\":{\"id\":\"Mercury_1\",\"question\":\"Which planet is closest to the Sun?\",\"choices\":{\"text\":[\"Venus\",\"Mercury\",\"Mars\",\"Earth\"],\"label\":[\"A\",\"B\",\"C\",\"D\"]},\"answerKey\":\"B\"},\"truncated_cells\":[]}\n" +
            "{\"row_idx\":1,\"row\":{\"id\":\"Mercury_2\",\"question\":\"What do plants need to make food?\",\"choices\":{\"text\":[\"sand\",\"light\",\"noise\",\"salt\"],\"label\":[\"A\",\"B\",\"C\",\"D\"]},\"answerKey\":\"B\"},\"truncated_cells\":[]}\n" +
            "{\"row_idx\":2,\"row\":{\"id\":\"NYSED_3\",\"question\":\"Which is a liquid at room temperature?\",\"choices\":{\"text\":[\"water\",\"iron\",\"wood\"],\"label\":[\"1\",\"2\",\"3\"]},\"answerKey\":\"1\"},\"truncated_cells\":[]}\n";

        [Fact]
        public void EvalScoresCachedArcItemsWithTwoCheckpointsAndSavesTheResults()
        {
            string dir = Cli.TempDir();
            string tokenizer = Fixtures.TokenizerDir;
            string checkpoint = Fixtures.CheckpointDir;
            // A file-by-file copy of the fixture checkpoint gives a second checkpoint with
            // identical weights, without changing the shared fixture.
            string second = Path.Combine(dir, "ck2");
            Directory.CreateDirectory(second);
            foreach (string file in Directory.GetFiles(checkpoint))
                File.Copy(file, Path.Combine(second, Path.GetFileName(file)));
            string cache = Path.Combine(dir, "cache");
            // Puts the rows at `<cache>/ARC_Challenge/test.jsonl`, which `--cache-dir` points the
            // arc-challenge benchmark to.
            Directory.CreateDirectory(Path.Combine(cache, "ARC_Challenge"));
            File.WriteAllText(Path.Combine(cache, "ARC_Challenge", "test.jsonl"), ArcRows);
            string output = Path.Combine(dir, "results");

            var (code, text) = Cli.Run("eval", "--benchmark", "arc-challenge", "--checkpoint", checkpoint, "--tokenizer", tokenizer,
                "--cache-dir", cache, "--samples", "3", "--compare", second, "--perplexity", "--output", output);

            Assert.True(code == 0, text);
            Assert.Contains("ARC_Challenge Comparison (2 checkpoints)", text);
            Assert.Contains(checkpoint + " (baseline)", text);
            // The same weights score the same: the second row's delta is zero.
            Assert.Contains("(+0.00", text);
            Assert.Contains("Mercury", text);
            Assert.Contains("Perplexity", text);
            // Results are saved per checkpoint index: cp0 for the baseline and cp1 for the
            // `--compare` checkpoint, each scoring all 3 samples.
            Assert.True(File.Exists(Path.Combine(output, "ARC_Challenge_results_cp0.json")));
            Assert.Contains("\"numSamples\": 3", File.ReadAllText(Path.Combine(output, "ARC_Challenge_results_cp1.json")));

            (code, text) = Cli.Run("eval", "--benchmark", "nope", "--checkpoint", checkpoint, "--tokenizer", tokenizer);
            Assert.Equal(1, code);
            Assert.Contains("Unknown benchmark: nope", text);
        }

        [Fact]
        public void MultipleChoicePicksTheChoiceWithTheBestTokenAfterThePrompt()
        {
            // Logits [1, 3 positions, 6 tokens]; a prompt of 3 tokens is scored at position 2 only.
            var values = new float[3 * 6];
            for (int i = 0; i < 6; i++) values[0 * 6 + i] = 100f; // positions before the last are ignored
            // The prompt is 3 tokens long, so scoring uses position 2. Token 0 stays 0 there,
            // tokens 3 and 5 share the top score 3.0, and row 1 is all zeros.
            values[2 * 6 + 1] = 1.0f;
            values[2 * 6 + 2] = 0.5f;
            values[2 * 6 + 3] = 3.0f;
            values[2 * 6 + 4] = -2.0f;
            values[2 * 6 + 5] = 3.0f;
            using var logits = torch.tensor(values).reshape(1, 3, 6);

            // A choice counts its best token: [4, 3] beats [1] and [2].
            Assert.Equal(2, Eval.selectMcqAnswer(logits, 3, new[] { new[] { 1 }, new[] { 2 }, new[] { 4, 3 } }));
            // On a tie the earlier choice wins.
            Assert.Equal(0, Eval.selectMcqAnswer(logits, 3, new[] { new[] { 3 }, new[] { 5 }, new[] { 1 } }));
        }
    }

    /// eval-quality through Main against the backend stand-in.
    public class EvalQualityTests : IClassFixture<StandIns>
    {
        /// <summary>
        /// One StandIns instance is shared by all tests of this class through `IClassFixture`. It
        /// supplies the backend URL the judge and quality modes call.
        /// </summary>
        private readonly StandIns standIns;

        public EvalQualityTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        [Fact]
        public void EvalQualityScoresSamplesThroughTheBackendAndWritesTheReports()
        {
            string dir = Cli.TempDir();
            string input = Path.Combine(dir, "s.jsonl");
            // Sample 1 has a response equal to its reference, which scores 1. Sample 2 shares no
            // word with its reference, which scores 0. Sample 3 has no reference, so NLP metrics
            // skip it and the averages are (1 + 0) / 2 = 0.5.
            File.WriteAllLines(input, new[]
            {
                "{\"instruction\":\"Capital of France?\",\"response\":\"The capital of France is Paris.\",\"reference\":\"The capital of France is Paris.\"}",
                "{\"instruction\":\"A primary color?\",\"response\":\"green grass\",\"reference\":\"blue sky\"}",
                "{\"instruction\":\"Say hi.\",\"response\":\"hi\"}",
            });
            string previous = Environment.CurrentDirectory;
            // The reports are written to the current directory. Because that directory is
            // process-wide, it is restored in `finally` even when an assertion fails.
            Environment.CurrentDirectory = dir;
            try
            {
                var (code, text) = Cli.Run("eval-quality", "--input", input, "--nlp", "--judge", "all", "--quality", "coherence,completeness",
                    "--endpoint", standIns.BackendUrl, "--gate", "0.1");
                Assert.True(code == 0, text);
                Assert.Contains("Loaded 3 evaluation sample(s)", text);
                Assert.Contains("BLEU 1.0000  GLEU 1.0000  F1 1.0000", text);
                Assert.Contains("BLEU 0.0000  GLEU 0.0000  F1 0.0000", text);
                Assert.Contains("skipped (no reference)", text);
                Assert.Contains("BLEU 0.5000  GLEU 0.5000  F1 0.5000  (2 with a reference)", text);
                // The stand-in rates by the words of the instruction taken up in the response.
                Assert.Contains("Judge    accuracy 5/5  style 5/5", text);
                Assert.Contains("Judge    accuracy 1/5  style 1/5", text);
                Assert.Contains("Quality  Coherence 5.00  Completeness 5.00  Overall 5.00", text);
                Assert.Contains("Quality  Coherence 1.00  Completeness 1.00  Overall 1.00", text);
                // The third sample gets a coherence score but no completeness score, and its
                // overall equals the one score present.
                Assert.Contains("Quality  Coherence 3.00  Completeness -  Overall 3.00", text);
                Assert.Contains("Quality gate: PASSED", text);
                Assert.True(File.Exists(Path.Combine(dir, "cyvivex_eval_report.json")));
                Assert.True(File.Exists(Path.Combine(dir, "cyvivex_eval_report.html")));

                (code, text) = Cli.Run("eval-quality", "--input", input, "--nlp", "--gate", "0.6", "--report", "json");
                Assert.Equal(1, code);
                Assert.Contains("Quality gate: FAILED", text);

                (code, text) = Cli.Run("eval-quality", "--input", input);
                Assert.Equal(1, code);
                // With no `--nlp`, `--judge` or `--quality` there is nothing to score, and the
                // command exits with 1.
                Assert.Contains("Error: at least one evaluation mode required (--nlp, --judge, or --quality)", text);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
