/*
 * Tests the fine-tuning side. Three JSONL readers are called directly with stdout captured. The
 * reward functions are checked on right and wrong answers. `sft`, `dpo` and `rl` are each run for
 * a few LoRA steps through `Cli.Run`. `Workspace` copies the fixture tokenizer and writes sample
 * data into a temp folder. `RunIn` runs a command with that folder as the current directory, so
 * relative paths like `out` and `sft.jsonl` resolve there. `AssertFineTuned` checks the files each
 * run must leave.
 */
using System;
using System.IO;
using System.Linq;
using TorchSharp;
using Xunit;

namespace Cyvivex.Tests
{
    /// sft, dpo and rl: the JSONL readers, the reward functions, and one
    /// short LoRA run of each command through Main.
    public class FineTuneTests
    {
        [Fact]
        public void JsonlReadersKeepValidLinesAndSkipTheRest()
        {
            string dir = Cli.TempDir();
            string sft = Path.Combine(dir, "sft.jsonl");
            File.WriteAllLines(sft, new[]
            {
                "{\"messages\":[{\"role\":\"system\",\"content\":\"Be brief.\"},{\"role\":\"user\",\"content\":\"Hi\"},{\"role\":\"assistant\",\"content\":\"Hello\"}]}",
                "",
                "not json",
                "{\"messages\":[{\"role\":\"user\",\"content\":\"no answer\"}]}",
            });
            string dpo = Path.Combine(dir, "dpo.jsonl");
            // The second DPO line lacks `rejected`, and the second RL line is truncated JSON, so
            // each file yields one record.
            File.WriteAllLines(dpo, new[] { "{\"prompt\":\"2+2?\",\"chosen\":\"4\",\"rejected\":\"5\"}", "{\"prompt\":\"x\",\"chosen\":\"y\"}" });
            string rl = Path.Combine(dir, "rl.jsonl");
            File.WriteAllLines(rl, new[] { "{\"question\":\"3*3?\",\"answer\":\"9\"}", "{\"question\":" });

            var (sftExamples, output) = Capture(() => FineTuningData.parseSftJsonl(sft));
            var one = Assert.Single(sftExamples);
            Assert.Equal("Be brief.", one.System.Value);
            Assert.Equal("Hi", one.User);
            Assert.Equal("Hello", one.Assistant);
            Assert.Contains("sft.jsonl:3", output);
            Assert.Contains("sft.jsonl:4", output);
            Assert.DoesNotContain("sft.jsonl:2", output);

            var pair = Assert.Single(Capture(() => FineTuningData.parseDpoJsonl(dpo)).Item1);
            Assert.Equal(("2+2?", "4", "5"), (pair.User, pair.Chosen, pair.Rejected));
            var rlExample = Assert.Single(Capture(() => FineTuningData.parseRlJsonl(rl)).Item1);
            Assert.Equal(("3*3?", "9"), (rlExample.User, rlExample.Answer));
        }

        [Fact]
        public void RewardFunctionsScoreARightAnswerAboveAWrongOne()
        {
            // The expected answer 42 must appear in the response; "6 times 7 is 41" contains 6 and
            // 7 but not 42, so it scores 0.
            Assert.Equal(1f, RewardFunctions.mathAccuracyReward("6*7?", "6 times 7 is 42", "42"));
            Assert.Equal(0f, RewardFunctions.mathAccuracyReward("6*7?", "6 times 7 is 41", "42"));

            Assert.Equal(1f, RewardFunctions.formatComplianceReward("", "<|think_start|>6*7<|think_end|> 42", ""));
            Assert.Equal(0f, RewardFunctions.formatComplianceReward("", "42", ""));

            string reasoned = "First we multiply, then we check because 6 * 7 = 42, therefore the answer is 42.";
            Assert.True(RewardFunctions.cotQualityReward("", reasoned, "") > RewardFunctions.cotQualityReward("", "42", ""));

            // Test cases are `input === expected output`, separated by `---`: "2 3" must print 5
            // and "10 1" must print 11. The wrong program prints -1 and 9, so it passes neither
            // case and scores 0.
            string tests = "2 3\n===\n5\n---\n10 1\n===\n11";
            string right = "```python\ndef main():\n    a, b = map(int, input().split())\n    print(a + b)\nmain()\n```";
            string wrong = "```python\ndef main():\n    a, b = map(int, input().split())\n    print(a - b)\nmain()\n```";
            Assert.Equal(1f, RewardFunctions.codeExecutionReward("Add two numbers.", right, tests));
            Assert.Equal(0f, RewardFunctions.codeExecutionReward("Add two numbers.", wrong, tests));
        }

        /// A folder with a copy of the fixture tokenizer as "tokenizer" (sft and dpo read
        /// ./tokenizer, so the commands run with this folder as the current directory) and the
        /// JSONL files of sft and dpo, in the words of the fixture's corpus.
        internal static string Workspace()
        {
            string dir = Cli.TempDir();
            string tokenizer = Path.Combine(dir, "tokenizer");
            Directory.CreateDirectory(tokenizer);
            foreach (string file in Directory.GetFiles(Fixtures.TokenizerDir))
                File.Copy(file, Path.Combine(tokenizer, Path.GetFileName(file)));
            File.WriteAllLines(Path.Combine(dir, "sft.jsonl"), new[]
            {
                "{\"messages\":[{\"role\":\"user\",\"content\":\"the fox\"},{\"role\":\"assistant\",\"content\":\"the quick brown fox jumps.\"}]}",
                "{\"messages\":[{\"role\":\"user\",\"content\":\"the cat\"},{\"role\":\"assistant\",\"content\":\"a small cat sleeps near the fire.\"}]}",
            });
            File.WriteAllLines(Path.Combine(dir, "dpo.jsonl"), new[]
            {
                "{\"prompt\":\"the fox\",\"chosen\":\"the quick brown fox jumps.\",\"rejected\":\"green trees sing the cat.\"}",
                "{\"prompt\":\"the cat\",\"chosen\":\"a small cat sleeps.\",\"rejected\":\"fire the birds lazy.\"}",
            });
            return dir;
        }

        /// <summary>
        /// Swaps the process-wide working directory for the call and restores it in `finally`, so a
        /// failing command can't leave later tests in the wrong folder.
        /// </summary>
        internal static (int Code, string Output) RunIn(string dir, params string[] args)
        {
            string previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                return Cli.Run(args);
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        /// <summary>
        /// The stage is matched as compact JSON, `"fineTuningStage":"Sft"` with no space, so it
        /// depends on how checkpoint.json is serialised.
        /// </summary>
        static void AssertFineTuned(string output, string stage)
        {
            Assert.True(File.Exists(Path.Combine(output, "lora_adapters.safetensors")));
            Assert.True(File.Exists(Path.Combine(output, "model.safetensors")));
            Assert.NotEmpty(File.ReadAllLines(Path.Combine(output, "metrics.jsonl")));
            Assert.Contains($"\"fineTuningStage\":\"{stage}\"", File.ReadAllText(Path.Combine(output, "checkpoint.json")));
        }

        [Fact]
        public void Sft_trains_lora_adapters_and_refuses_a_missing_data_file()
        {
            string dir = Workspace();
            // A data file that doesn't exist exits with 2, before any training.
            Assert.Equal(2, RunIn(dir, "sft", "--checkpoint", Fixtures.CheckpointDir, "--data", "none.jsonl", "--output", "out").Code);
            var (code, output) = RunIn(dir, "sft", "--checkpoint", Fixtures.CheckpointDir, "--data", "sft.jsonl", "--output", "out",
                "--epochs", "2", "--batch-size", "2", "--lr", "0.01", "--lora-rank", "2", "--lora-targets", "all");
            Assert.True(code == 0, output);
            // Two examples at batch size 2 make one step per epoch, so 2 epochs print `step 2/2`.
            Assert.Contains("step 2/2", output);
            AssertFineTuned(Path.Combine(dir, "out"), "Sft");
        }

        [Fact]
        public void Dpo_starts_at_log_two_and_saves_adapters()
        {
            string dir = Workspace();
            var (code, output) = RunIn(dir, "dpo", "--checkpoint", Fixtures.CheckpointDir, "--data", "dpo.jsonl", "--output", "out",
                "--epochs", "2", "--batch-size", "2", "--lr", "0.05", "--beta", "0.5", "--lora-rank", "2");
            Assert.True(code == 0, output);
            // 0.6931 is ln 2, the value of -log sigmoid(0). That is the DPO loss when the chosen
            // and rejected log-ratios are equal, which the first step must show. Two pairs at
            // batch 2 over 2 epochs give 2 steps.
            Assert.Contains("step 1/2  loss=0.6931", output);
            AssertFineTuned(Path.Combine(dir, "out"), "Dpo");

            // A prompt longer than the context still leaves the responses a token to score.
            string prompt = string.Join(" ", Enumerable.Repeat("the quick brown fox jumps over the lazy dog.", 6));
            File.WriteAllText(Path.Combine(dir, "long.jsonl"), $"{{\"prompt\":\"{prompt}\",\"chosen\":\"the cat.\",\"rejected\":\"fire birds.\"}}\n");
            (code, output) = RunIn(dir, "dpo", "--checkpoint", Fixtures.CheckpointDir, "--data", "long.jsonl", "--output", "long",
                "--epochs", "2", "--batch-size", "1", "--lr", "0.05", "--beta", "0.5", "--lora-rank", "2");
            Assert.True(code == 0, output);
        }

        [Fact]
        public void Rl_rewards_right_answers_with_both_algorithms_and_saves_adapters()
        {
            // A model trained on the chat layout to answer "what is 3 + 4?" with "7".
            string dir = Workspace();
            string docs = Path.Combine(dir, "docs");
            Directory.CreateDirectory(docs);
            File.WriteAllText(Path.Combine(docs, "qa.txt"), string.Concat(Enumerable.Repeat("<|user|>\nwhat is 3 + 4?<|end|>\n<|assistant|>\n7<|end|>\n", 60)));
            File.WriteAllText(Path.Combine(dir, "train.json"), Fixtures.TrainConfigJson(150));
            Assert.Equal(0, RunIn(dir, "ingest", "--input", "docs", "--output", "qa.fuge", "--tokenizer", "tokenizer").Code);
            Assert.Equal(0, RunIn(dir, "train", "--corpus", "qa.fuge", "--tokenizer", "tokenizer", "--model-config", Fixtures.ModelConfigPath,
                "--config", "train.json", "--checkpoint-dir", "qa").Code);
            File.WriteAllLines(Path.Combine(dir, "rl.jsonl"), new[] { "{\"question\":\"what is 3 + 4?\",\"answer\":\"7\"}" });

            foreach (string algorithm in new[] { "grpo", "reinforce++" })
            {
                // One question over 2 epochs gives two rollouts, each sampling 8 completions of at
                // most 3 tokens. Each algorithm writes into a folder named after it.
                var (code, output) = RunIn(dir, "rl", "--checkpoint", "qa", "--data", "rl.jsonl", "--output", algorithm, "--tokenizer", "tokenizer",
                    "--algorithm", algorithm, "--group-size", "8", "--max-completion", "3", "--temperature", "1", "--epochs", "2", "--lr", "0.01", "--lora-rank", "2");
                Assert.True(code == 0, output);
                // Parses each `mean reward=` value with the invariant culture, so the decimal
                // point parses on any locale.
                var rewards = System.Text.RegularExpressions.Regex.Matches(output, @"rollout \d+: mean reward=([0-9.]+)")
                    .Select(m => float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(2, rewards.Length);
                // At least one rollout must earn a reward above zero.
                Assert.True(rewards.Max() > 0f, output);
                AssertFineTuned(Path.Combine(dir, algorithm), "Rl");
            }
        }

        /// <summary>
        /// Redirects `Console.Out` while `f` runs. The tuple evaluates `f()` before
        /// `captured.ToString()`, so everything `f` printed is included. The original writer is
        /// restored even if `f` throws.
        /// </summary>
        static (T, string) Capture<T>(Func<T> f)
        {
            var previous = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                return (f(), captured.ToString());
            }
            finally
            {
                Console.SetOut(previous);
            }
        }
    }
}
