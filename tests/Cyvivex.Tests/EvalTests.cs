using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using Xunit;

namespace Cyvivex.Tests
{
    /// eval and eval-quality (issue 10): a benchmark scored from a cache file through Main, the
    /// quality evaluation of JSONL samples through Main, and the rules behind them: BLEU, GLEU and
    /// token F1, the reading of the judge's reply, and the multiple-choice pick.
    public class EvalTests
    {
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
            string second = Path.Combine(dir, "ck2");
            Directory.CreateDirectory(second);
            foreach (string file in Directory.GetFiles(checkpoint))
                File.Copy(file, Path.Combine(second, Path.GetFileName(file)));
            string cache = Path.Combine(dir, "cache");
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
            Assert.True(File.Exists(Path.Combine(output, "ARC_Challenge_results_cp0.json")));
            Assert.Contains("\"numSamples\": 3", File.ReadAllText(Path.Combine(output, "ARC_Challenge_results_cp1.json")));

            (code, text) = Cli.Run("eval", "--benchmark", "nope", "--checkpoint", checkpoint, "--tokenizer", tokenizer);
            Assert.Equal(1, code);
            Assert.Contains("Unknown benchmark: nope", text);
        }

        [Fact]
        public void BleuGleuAndTokenF1OnKnownPairs()
        {
            const string reference = "the cat sat on the mat";
            const string candidate = "the cat is on the mat";
            // Clipped matches 5/6, 3/5, 1/4 and none of 3 four-grams (counted as 0.1), no brevity penalty.
            Assert.Equal(Math.Pow(5.0 / 6 * 3.0 / 5 * 1.0 / 4 * 0.1 / 3, 0.25), Eval.computeBleu(reference, candidate), 6);
            // 9 of the 18 one- to four-grams on either side match.
            Assert.Equal(0.5, Eval.computeGleu(reference, candidate), 6);
            Assert.Equal(5.0 / 6, Eval.computeTokenF1(reference, candidate), 6);

            // A short exact prefix: perfect precision, cut by the brevity penalty exp(1 - 6/2).
            Assert.Equal(Math.Exp(-2.0), Eval.computeBleu(reference, "The cat"), 6);
            Assert.Equal(0.5, Eval.computeTokenF1(reference, "the cat"), 6);

            Assert.Equal(1.0, Eval.computeBleu(reference, "The cat sat on the mat!"), 6);
            Assert.Equal(0.0, Eval.computeBleu(reference, "dogs bark"), 6);
            Assert.Equal(0.0, Eval.computeTokenF1(reference, ""), 6);
        }

        [Fact]
        public void JudgeReplyIsReadPerDimensionWithinTheScale()
        {
            var config = Types.JudgeConfig.Default;
            string reply = "Here is my verdict:\n```json\n{\"Accuracy\": {\"analysis\": \"correct\", \"score\": 4}, \"style\": {\"analysis\": \"terse\", \"score\": \"2\"}}\n```";
            var verdict = Eval.parseJudgeVerdict(config, "m", "q", reply);
            Assert.Equal(new[] { "accuracy", "style" }, verdict.Scores.Select(s => s.Dimension));
            Assert.Equal(new[] { 4, 2 }, verdict.Scores.Select(s => s.Score.Item));
            Assert.Equal("accuracy: correct; style: terse", verdict.Rationale);
            Assert.Equal(reply, verdict.RawResponse);

            // Out of the 1-5 scale, not whole, or missing: no score.
            verdict = Eval.parseJudgeVerdict(config, "m", "q", "{\"accuracy\": {\"score\": 9}, \"style\": 3.5}");
            Assert.All(verdict.Scores, s => Assert.False(s.Score.IsSome));
            verdict = Eval.parseJudgeVerdict(config, "m", "q", "{\"accuracy\": 5}");
            Assert.Equal(5, verdict.Scores[0].Score.Item);
            Assert.False(verdict.Scores[1].Score.IsSome);
            verdict = Eval.parseJudgeVerdict(config, "m", "q", "I cannot rate this.");
            Assert.All(verdict.Scores, s => Assert.False(s.Score.IsSome));
        }

        [Fact]
        public void MultipleChoicePicksTheChoiceWithTheBestTokenAfterThePrompt()
        {
            // Logits [1, 3 positions, 6 tokens]; a prompt of 3 tokens is scored at position 2 only.
            var values = new float[3 * 6];
            for (int i = 0; i < 6; i++) values[0 * 6 + i] = 100f; // positions before the last are ignored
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
            File.WriteAllLines(input, new[]
            {
                "{\"instruction\":\"Capital of France?\",\"response\":\"The capital of France is Paris.\",\"reference\":\"The capital of France is Paris.\"}",
                "{\"instruction\":\"A primary color?\",\"response\":\"green grass\",\"reference\":\"blue sky\"}",
                "{\"instruction\":\"Say hi.\",\"response\":\"hi\"}",
            });
            string previous = Environment.CurrentDirectory;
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
                Assert.Contains("Quality  Coherence 3.00  Completeness -  Overall 3.00", text);
                Assert.Contains("Quality gate: PASSED", text);
                Assert.True(File.Exists(Path.Combine(dir, "cyvivex_eval_report.json")));
                Assert.True(File.Exists(Path.Combine(dir, "cyvivex_eval_report.html")));

                (code, text) = Cli.Run("eval-quality", "--input", input, "--nlp", "--gate", "0.6", "--report", "json");
                Assert.Equal(1, code);
                Assert.Contains("Quality gate: FAILED", text);

                (code, text) = Cli.Run("eval-quality", "--input", input);
                Assert.Equal(1, code);
                Assert.Contains("Error: at least one evaluation mode required (--nlp, --judge, or --quality)", text);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
