/*
 * Tests training, the info command, and checkpoint saving and loading, both through Cli.Run and by
 * calling Checkpoint directly. Most checks read the shared trained checkpoint and printed output
 * in Fixtures. Tests that train write into fresh temporary folders, and the resume test copies the
 * shared checkpoint first so it stays unchanged for the other tests. StepLosses turns the printed
 * per-step lines into numbers, and Weights loads a checkpoint's tensors in key order so two runs
 * can be compared tensor by tensor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TorchSharp;
using Xunit;

namespace Cyvivex.Tests
{
    public class TrainInfoTests
    {
        /// (step, loss) of every "step N/T  loss X" line train printed.
        private static (int Step, float Loss)[] StepLosses(string output) =>
            Regex.Matches(output, @"^step (\d+)/\d+\s+loss ([0-9.]+)", RegexOptions.Multiline)
                .Select(m => (int.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)))
                .ToArray();

        /// <summary>
        /// Copies only the top-level files. File.Copy without overwrite throws if a file already
        /// exists, so the target should be a new folder.
        /// </summary>
        private static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        }

        /// The weights of a checkpoint, as copies (a loaded model's own tensors go when it is collected).
        private static torch.Tensor[] Weights(string checkpointDir)
        {
            var (model, _) = Checkpoint.load(checkpointDir, torch.CPU);
            // Disposing the model is why the tensors are cloned. Sorting by key puts the tensors
            // of two checkpoints in the same order for Zip.
            using (model)
                return model.state_dict().OrderBy(kv => kv.Key).Select(kv => kv.Value.detach().clone()).ToArray();
        }

        /// <summary>
        /// Extra options go after the fixed arguments, so each test adds only what differs from a
        /// plain run.
        /// </summary>
        private static (int Code, string Output) Train(string checkpointDir, string configPath, params string[] extra) =>
            Cli.Run(new[] { "train", "--corpus", Fixtures.CorpusPath, "--tokenizer", Fixtures.TokenizerDir,
                "--model-config", Fixtures.ModelConfigPath, "--config", configPath, "--checkpoint-dir", checkpointDir }.Concat(extra).ToArray());

        [Fact]
        public void Train_lowers_the_loss_and_writes_the_checkpoint()
        {
            var losses = StepLosses(Fixtures.TrainOutput);
            // There must be exactly one loss line per step, numbered 1 to TrainedSteps in order.
            Assert.Equal(Enumerable.Range(1, Fixtures.TrainedSteps), losses.Select(l => l.Step));
            // The last loss must be more than 0.5 below the first; the full output serves as the
            // failure message.
            Assert.True(losses.Last().Loss < losses.First().Loss - 0.5f, Fixtures.TrainOutput);
            foreach (var file in new[] { "checkpoint.json", "model.safetensors", "optimizer.pt" })
                Assert.True(File.Exists(Path.Combine(Fixtures.CheckpointDir, file)), file);

            // Without --corpus, train exits with 1 and names the missing option.
            var (code, output) = Cli.Run("train", "--tokenizer", Fixtures.TokenizerDir);
            Assert.Equal(1, code);
            Assert.Contains("--corpus is required", output);
        }

        [Fact]
        public void Info_prints_step_shape_and_parameter_count_and_refuses_an_empty_folder()
        {
            var (model, metadata) = Checkpoint.load(Fixtures.CheckpointDir, torch.CPU);
            // The parameter count is summed from the loaded model, so the figure info prints is
            // checked against an independent count.
            long parameters = model.parameters().Sum(p => p.numel());

            var (code, output) = Cli.Run("info", "--checkpoint", Fixtures.CheckpointDir);
            Assert.Equal(0, code);
            // The \b keeps a step count such as 4 from matching the start of 40.
            Assert.Matches($@"Step:\s+{Fixtures.TrainedSteps}\b", output);
            Assert.Matches(@"Layers:\s+2\b", output);
            Assert.Matches(@"Embedding dim:\s+64\b", output);
            Assert.Matches($@"Vocabulary size:\s+{Fixtures.VocabSize}\b", output);
            // N0 formats with group separators in the current culture, for example 123456 as
            // 123,456 under en-US.
            Assert.Contains(parameters.ToString("N0"), output);

            var empty = Cli.TempDir();
            (code, output) = Cli.Run("info", "--checkpoint", empty);
            // A folder without checkpoint.json gives exit code 2, unlike the usage error's 1.
            Assert.Equal(2, code);
            Assert.Contains("checkpoint.json not found", output);
        }

        [Fact]
        public void Checkpoint_save_then_load_gives_equal_tensors_and_metadata()
        {
            var (model, metadata) = Checkpoint.load(Fixtures.CheckpointDir, torch.CPU);
            var copy = Path.Combine(Cli.TempDir(), "ck");
            Checkpoint.saveCheckpoint(copy, model, null, metadata);
            var (again, metadataAgain) = Checkpoint.load(copy, torch.CPU);

            // Metadata is compared as a whole, and the step is also checked on its own against the
            // fixture.
            Assert.Equal(metadata, metadataAgain);
            Assert.Equal(Fixtures.TrainedSteps, metadataAgain.TrainingStep);
            var a = model.state_dict();
            var b = again.state_dict();
            Assert.Equal(a.Keys.OrderBy(k => k), b.Keys.OrderBy(k => k));
            // eq followed by all demands exact elementwise equality, not closeness; the key is the
            // failure message.
            foreach (var kv in a)
                Assert.True(kv.Value.eq(b[kv.Key]).all().item<bool>(), kv.Key);
        }

        [Fact]
        public void Resume_starts_at_the_saved_step()
        {
            var dir = Cli.TempDir();
            var ck = Path.Combine(dir, "ck");
            CopyDir(Fixtures.CheckpointDir, ck);
            var config = Path.Combine(dir, "train.json");
            // The config asks for four steps beyond the saved one. If TrainedSteps is 10, resume
            // prints steps 11 to 14 and saves step 14.
            File.WriteAllText(config, Fixtures.TrainConfigJson(Fixtures.TrainedSteps + 4));

            var (code, output) = Train(ck, config, "--resume");
            Assert.Equal(0, code);
            Assert.Contains($"Resuming from step {Fixtures.TrainedSteps}", output);
            Assert.Equal(Enumerable.Range(Fixtures.TrainedSteps + 1, 4), StepLosses(output).Select(l => l.Step));
            Assert.Equal(Fixtures.TrainedSteps + 4, Checkpoint.loadMetadata(Path.Combine(ck, "checkpoint.json")).TrainingStep);

            // --resume without a checkpoint is refused.
            Assert.Equal(2, Train(Path.Combine(dir, "none"), config, "--resume").Code);
        }

        [Fact]
        public void The_optimizer_choices_step()
        {
            var dir = Cli.TempDir();
            var config = Path.Combine(dir, "train.json");
            File.WriteAllText(config, Fixtures.TrainConfigJson(4));
            // The same seed gives the same start, so plain AdamW is the reference.
            var reference = Path.Combine(dir, "adamw");
            Assert.Equal(0, Train(reference, config).Code);
            var referenceWeights = Weights(reference);

            var choices = new[]
            {
                new[] { "--optimizer", "sam", "--sam-rho", "0.05" },
                new[] { "--optimizer", "sam", "--sam-adaptive", "true" },
                new[] { "--optimizer", "swa", "--swa-start", "0.5", "--swa-lr", "0.001" },
                new[] { "--optimizer", "lookahead", "--lookahead-k", "2", "--lookahead-alpha", "0.5" },
                new[] { "--moment-quant", "int8", "--ste" },
            };
            foreach (var options in choices)
            {
                // Folder names come from the options, so each run has its own folder. For example,
                // --optimizer sam --sam-rho 0.05 gives optimizer_sam_samrho_0.05.
                var ck = Path.Combine(dir, string.Join("_", options).Replace("-", ""));
                var (code, output) = Train(ck, config, options);
                Assert.True(code == 0, output);
                var losses = StepLosses(output);
                Assert.Equal(4, losses.Length);
                Assert.All(losses, l => Assert.True(float.IsFinite(l.Loss)));
                var weights = Weights(ck);
                // At least one tensor must differ from the AdamW run, which shows the option
                // changed the update.
                Assert.Contains(weights.Zip(referenceWeights), w => !w.First.allclose(w.Second));
            }

            // Gradient offload runs the same AdamW update on the CPU.
            var offloaded = Path.Combine(dir, "gradoffload");
            Assert.Equal(0, Train(offloaded, config, "--grad-offload", "--flush-each-param").Code);
            // Every offloaded tensor must match the AdamW reference within rtol 1e-4 and atol
            // 1e-5, not merely stay finite.
            Assert.All(Weights(offloaded).Zip(referenceWeights), w => Assert.True(w.First.allclose(w.Second, rtol: 1e-4, atol: 1e-5)));
        }
    }
}
