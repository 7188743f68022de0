/*
 * Checks text generation at two levels: by running the infer command through the CLI and checking
 * exit codes and printed text, and by calling the sampling and prompt-formatting functions
 * directly. Sampling tests build a config with only temperature, top-k and top-p varied, then call
 * Draw to apply the sampling pipeline many times to one fixed logits vector. Each test asserts the
 * exact set of token ids that can come out. The fill-in-the-middle test trains a tiny BPE
 * tokenizer and reaches the non-public prompt formatter through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using Xunit;

namespace Cyvivex.Tests
{
    public class InferTests
    {
        /// <summary>
        /// Only temperature, top-k and top-p vary; every other argument is the same in all sampling
        /// tests, with Completion as the inference mode.
        /// </summary>
        static Types.GenerationConfig Sampling(float temperature, int topK, float topP) =>
            new Types.GenerationConfig(16, temperature, topK, topP, 1.0f, FSharpList<string>.Empty, Types.InferenceMode.Completion,
                null, false, false, false, 5, null, false, false, false, 4, 0.5f, Types.DraftSource.EarlyExit,
                FSharpValueOption<Types.TreeConfig>.ValueNone, FSharpValueOption<Types.CodeSamplingConfig>.ValueNone);

        /// <summary>
        /// Returns the distinct token ids drawn, not their counts, so tests can only assert which
        /// ids are possible.
        /// </summary>
        static HashSet<long> Draw(Types.GenerationConfig config, float[] logits, int times)
        {
            var seen = new HashSet<long>();
            // One logits tensor is shared by every draw; each sampled token is disposed on its own
            // iteration.
            using var t = torch.tensor(logits);
            for (int i = 0; i < times; i++)
            {
                using var token = Inference.applySamplingPipeline(config, Array.Empty<int>(), t);
                // The sampled token is cast to Int64 before reading it, so ids compare as long
                // whatever dtype the pipeline returns.
                seen.Add(token.to_type(torch.ScalarType.Int64).item<long>());
            }
            return seen;
        }

        [Fact]
        public void Infer_through_main_prints_a_continuation_and_repeats_at_temperature_zero()
        {
            string ck = Fixtures.CheckpointDir, tok = Fixtures.TokenizerDir;
            var sampled = Cli.Run("infer", "--checkpoint", ck, "--tokenizer", tok, "--prompt", "the cat", "--max-tokens", "8");
            // Both temperature-0 runs use the same prompt and token limit, so their continuations
            // can be compared directly.
            var first = Cli.Run("infer", "--checkpoint", ck, "--tokenizer", tok, "--prompt", "the cat", "--max-tokens", "8", "--temperature", "0");
            var again = Cli.Run("infer", "--checkpoint", ck, "--tokenizer", tok, "--prompt", "the cat", "--max-tokens", "8", "--temperature", "0", "--confidence");
            Assert.Equal(0, sampled.Code);
            Assert.False(string.IsNullOrWhiteSpace(sampled.Output));
            Assert.Equal(0, first.Code);
            Assert.Equal(0, again.Code);
            // The argument order means the --confidence run's output must begin with the entire
            // plain greedy output, with the confidence report only added after it.
            Assert.StartsWith(first.Output, again.Output);
            Assert.Contains("[Confidence] entropy=", again.Output);
        }

        [Fact]
        public void Infer_refuses_a_missing_prompt_and_a_missing_checkpoint()
        {
            var dir = Cli.TempDir();
            // The checkpoint folder exists but no prompt is given; this case is expected to exit
            // with 1.
            Assert.Equal(1, Cli.Run("infer", "--checkpoint", dir, "--tokenizer", dir).Code);
            // A prompt is given but the checkpoint path does not exist, which is expected to exit
            // with 2 rather than 1.
            Assert.Equal(2, Cli.Run("infer", "--checkpoint", Path.Combine(dir, "none"), "--tokenizer", dir, "--prompt", "x").Code);
        }

        [Fact]
        public void Temperature_zero_picks_the_largest_logit()
        {
            // With logits 1, 2, 3, 0.5 the largest is at index 2, so all 20 draws must return 2.
            Assert.Equal(new HashSet<long> { 2 }, Draw(Sampling(0f, 0, 1f), new[] { 1f, 2f, 3f, 0.5f }, 20));
        }

        [Fact]
        public void Top_k_keeps_only_the_k_most_likely_tokens()
        {
            // Indices 2 and 4 tie at 5 and all other logits are 0. With top-k 2, only those two
            // survive, each near probability 0.5. Across 200 draws, missing one of them is
            // practically impossible.
            var seen = Draw(Sampling(1f, 2, 1f), new[] { 0f, 0f, 5f, 0f, 5f, 0f }, 200);
            Assert.Equal(new HashSet<long> { 2, 4 }, seen);
            // With k = 1, logit 5 at index 2 beats 4.9 at index 4, so only index 2 can be drawn.
            Assert.Equal(new HashSet<long> { 2 }, Draw(Sampling(1f, 1, 1f), new[] { 0f, 0f, 5f, 0f, 4.9f, 0f }, 50));
        }

        [Fact]
        public void Top_p_keeps_the_smallest_set_that_reaches_p()
        {
            // Probabilities about 0.50, 0.30, 0.18, 0.02: p = 0.7 keeps the first two tokens only.
            var logits = new[] { MathF.Log(0.5f), MathF.Log(0.3f), MathF.Log(0.18f), MathF.Log(0.02f) };
            Assert.Equal(new HashSet<long> { 0, 1 }, Draw(Sampling(1f, 0, 0.7f), logits, 300));
            // With p = 0.4 the first token's 0.50 already reaches p, so it alone is kept.
            Assert.Equal(new HashSet<long> { 0 }, Draw(Sampling(1f, 0, 0.4f), logits, 50));
        }

        [Fact]
        public void Fim_prompt_is_prefix_channel_then_suffix_channel_then_middle()
        {
            var dir = Cli.TempDir();
            var samples = ListModule.OfSeq(new[] { "the cat sleeps near the fire", "a dog jumps over the fox" });
            // The tokenizer is trained on just these two sentences, which contain the prefix and
            // suffix text used below.
            Tokenizer.trainBpe(new Tokenizer.TokenizerConfig(300, Tuple.Create(512, 576), dir), samples);
            var tokenizer = Tokenizer.load(dir);
            var config = new Types.GenerationConfig(16, 0f, 0, 1f, 1f, FSharpList<string>.Empty, Types.InferenceMode.FillInMiddle,
                null, false, false, false, 5, null, false, false, false, 4, 0.5f, Types.DraftSource.EarlyExit,
                FSharpValueOption<Types.TreeConfig>.ValueNone, FSharpValueOption<Types.CodeSamplingConfig>.ValueNone);
            var input = new Types.InferenceInput("ignored", FSharpOption<string>.Some("the cat"), FSharpOption<string>.Some("the fire"));
            // formatPromptTokens is non-public and static, so it is found by reflection and
            // invoked with a null target.
            var format = typeof(Inference).GetMethod("formatPromptTokens", BindingFlags.NonPublic | BindingFlags.Static);
            var tokens = (int[])format.Invoke(null, new object[] { tokenizer, config, input });
            // The expected layout is id 570, the encoded prefix, id 571, the encoded suffix, then
            // id 572. The first InferenceInput field is not expected to appear.
            var expected = new[] { 570 }.Concat(Tokenizer.encode(tokenizer, "the cat")).Concat(new[] { 571 })
                .Concat(Tokenizer.encode(tokenizer, "the fire")).Concat(new[] { 572 }).ToArray();
            Assert.Equal(expected, tokens);
        }
    }
}
