/*
 * Tests that run the distributed and export-package commands end to end through `Cli.Run`, using
 * checkpoints of two tiny untrained models. `MakeCheckpoint` builds a seeded model and saves it.
 * `Export` turns a checkpoint into an export folder that validate, import and generate-script then
 * work on. The ONNX tests load the exported `model.onnx` with ONNX Runtime and compare it with the
 * TorchSharp forward pass of the same checkpoint, logit by logit and by greedy token. Every test
 * writes into fresh `Cli.TempDir()` folders, so tests share no files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using TorchSharp;
using TorchSharp.PyBridge;
using Xunit;

namespace Cyvivex.Tests
{
    /// distributed export / import / generate-script / validate, export-package and the ONNX
    /// model it writes, on tiny untrained models saved as checkpoints.
    public class DistributedExportTests
    {
        // RMSNorm, SwiGLU, 4 query heads over 2 key/value heads, separate lm head, NTK-scaled
        // rotary tables and a sliding window with global tokens.
        private static Types.ModelConfig TinyRmsSwiglu() => new Types.ModelConfig(
            600, 32, 32, 4, 2, 2, 0f, false, 10000f, false, 64, Types.NormType.RMSNorm, Types.ActivationType.SwiGLU,
            FSharpValueOption<Types.MoeConfig>.ValueNone, null, null, null, Types.AttentionPattern.NewSlidingWindowWithGlobal(4, 3),
            FSharpValueOption<Types.RopeScalingType>.NewValueSome(Types.RopeScalingType.NewNTKAware(2f)), Types.AttentionType.GQA,
            FSharpValueOption<Types.MtpConfig>.ValueNone, FSharpValueOption<Types.MultiResolutionConfig>.ValueNone);

        // LayerNorm, GELU, QKV bias, tied weights, full causal attention.
        private static Types.ModelConfig TinyLayerNormGelu() => new Types.ModelConfig(
            600, 32, 32, 4, 4, 2, 0f, true, 10000f, true, 64, Types.NormType.LayerNorm, Types.ActivationType.GELU,
            FSharpValueOption<Types.MoeConfig>.ValueNone, null, null, null, Types.AttentionPattern.FullCausal,
            FSharpValueOption<Types.RopeScalingType>.ValueNone, Types.AttentionType.GQA,
            FSharpValueOption<Types.MtpConfig>.ValueNone, FSharpValueOption<Types.MultiResolutionConfig>.ValueNone);

        /// <summary>
        /// Saves a freshly initialised model plus metadata carrying the same config, so loading it
        /// rebuilds the identical architecture. The third argument of `saveCheckpoint` is passed as
        /// null.
        /// </summary>
        private static string MakeCheckpoint(Types.ModelConfig config)
        {
            var dir = Path.Combine(Cli.TempDir(), "checkpoint");
            // Reseeding on every call makes two checkpoints built from one config hold the same
            // weights.
            torch.manual_seed(7);
            using var model = new Model.CyvivexModel("cyvivex", config);
            var metadata = new Types.CheckpointMetadata(
                config, 5, 1, 1e-3f, 2.5f, FSharpValueOption<float>.ValueNone, "corpus", 0L, "tokenizer", "test",
                DateTimeOffset.UtcNow, "0.1.0", Types.FineTuningStage.Pretrained, null, FSharpList<Types.BenchmarkResult>.Empty,
                Types.MixedPrecisionMode.Off);
            Checkpoint.saveCheckpoint(dir, model, null, metadata);
            return dir;
        }

        /// <summary>
        /// Runs export and returns its folder. The CLI output is the assertion message, so a
        /// failing export shows what the command printed.
        /// </summary>
        private static string Export(string checkpoint)
        {
            var export = Path.Combine(Cli.TempDir(), "export");
            var (code, output) = Cli.Run("distributed", "export", "--checkpoint", checkpoint, "--output", export);
            Assert.True(code == 0, output);
            return export;
        }

        [Fact]
        public void Export_then_validate_passes_and_a_changed_shape_is_reported()
        {
            var export = Export(MakeCheckpoint(TinyRmsSwiglu()));
            Assert.True(File.Exists(Path.Combine(export, "model.safetensors")));
            Assert.True(File.Exists(Path.Combine(export, "training_config.json")));
            var modelConfig = Path.Combine(export, "model_config.json");

            var (code, output) = Cli.Run("distributed", "validate", "--export-dir", export, "--model-config", modelConfig);
            Assert.True(code == 0, output);
            Assert.Contains("Validation passed", output);

            // Overwrites one weight with a tensor of the wrong shape, [8, 32] instead of [16, 32],
            // so the second validate must fail and name the tensor with both shapes.
            var weights = Path.Combine(export, "model.safetensors");
            var state = Safetensors.LoadStateDict(weights);
            state["block1.attn.wK.weight"] = torch.zeros(8, 32);
            Safetensors.SaveStateDict(weights, state);
            (code, output) = Cli.Run("distributed", "validate", "--export-dir", export, "--model-config", modelConfig);
            // A shape mismatch exits with 1, while a missing file (next test) exits with 2.
            Assert.Equal(1, code);
            Assert.Contains("block1.attn.wK.weight: shape [8, 32] in export, expected [16, 32]", output);
        }

        [Fact]
        public void Validate_refuses_a_folder_that_is_not_an_export()
        {
            // An empty temp folder has no `model.safetensors`, and validate reports that path
            // before it needs a model config.
            var folder = Cli.TempDir();
            var (code, output) = Cli.Run("distributed", "validate", "--export-dir", folder);
            Assert.Equal(2, code);
            Assert.Contains("Error: file not found: " + Path.Combine(folder, "model.safetensors"), output);
        }

        [Fact]
        public void Generate_script_writes_a_torchrun_script_naming_the_exported_files()
        {
            var checkpoint = MakeCheckpoint(TinyRmsSwiglu());
            // The `scripts` subfolder is not created here, so generate-script has to create the
            // parent of its output file.
            var script = Path.Combine(Cli.TempDir(), "scripts", "train.py");
            var (code, output) = Cli.Run("distributed", "generate-script", "--checkpoint", checkpoint, "--output", script);
            Assert.True(code == 0, output);
            var text = File.ReadAllText(script);
            Assert.Contains("model.safetensors", text);
            Assert.Contains("model_config.json", text);
            Assert.Contains("--export_dir", text);
            // `num_kv_heads=2` must come from the checkpoint's config, which has 2 key/value heads
            // against 4 query heads.
            Assert.Contains("num_kv_heads=2", text);
        }

        [Fact]
        public void Import_of_an_export_gives_back_equal_weights()
        {
            // Uses the LayerNorm/GELU config, with QKV bias and tied weights, so the round trip
            // covers bias tensors and a shared embedding/head.
            var checkpoint = MakeCheckpoint(TinyLayerNormGelu());
            var export = Export(checkpoint);
            var imported = Path.Combine(Cli.TempDir(), "imported");
            Directory.CreateDirectory(imported);
            var (code, output) = Cli.Run("distributed", "import", "--trained-dir", export, "--checkpoint", imported,
                "--model-config", Path.Combine(export, "model_config.json"));
            Assert.True(code == 0, output);

            var original = Checkpoint.load(checkpoint, torch.CPU);
            var roundTrip = Checkpoint.load(imported, torch.CPU);
            var a = original.Item1.state_dict();
            var b = roundTrip.Item1.state_dict();
            // Key sets are compared sorted so dictionary order doesn't matter. Each tensor must
            // then match exactly, not merely within a tolerance.
            Assert.Equal(a.Keys.OrderBy(k => k), b.Keys.OrderBy(k => k));
            foreach (var key in a.Keys)
            {
                Assert.True(a[key].equal(b[key]).all().item<bool>(), key);
            }
            // ModelConfig is compared with structural equality, so every config field must survive
            // export and import.
            Assert.Equal(original.Item2.ModelConfig, roundTrip.Item2.ModelConfig);
        }

        [Fact]
        public void Export_package_writes_checkpoint_and_tokenizer_and_optionally_optimizer_and_onnx()
        {
            var checkpoint = MakeCheckpoint(TinyRmsSwiglu());
            var tokenizer = Cli.TempDir();
            // A tokenizer folder holding only an empty JSON object is enough: export-package
            // copies it into `tokenizer/` without reading it as a tokenizer.
            File.WriteAllText(Path.Combine(tokenizer, "vocab.json"), "{}");
            var package = Path.Combine(Cli.TempDir(), "package");
            var (code, output) = Cli.Run("export-package", "--checkpoint", checkpoint, "--tokenizer", tokenizer, "--output", package, "--include-optimizer");
            Assert.True(code == 0, output);
            Assert.True(File.Exists(Path.Combine(package, "checkpoint", "checkpoint.json")));
            Assert.True(File.Exists(Path.Combine(package, "checkpoint", "model.safetensors")));
            Assert.True(File.Exists(Path.Combine(package, "tokenizer", "vocab.json")));
            // Without `--onnx` no ONNX file is written, even though `--include-optimizer` is
            // given.
            Assert.False(File.Exists(Path.Combine(package, "model.onnx")));

            // `Cli.TempDir()` returns a new folder, so this `package` is distinct from the first
            // one.
            var withOnnx = Path.Combine(Cli.TempDir(), "package");
            (code, output) = Cli.Run("export-package", "--checkpoint", checkpoint, "--tokenizer", tokenizer, "--output", withOnnx, "--onnx", "float32");
            Assert.True(code == 0, output);
            Assert.True(File.Exists(Path.Combine(withOnnx, "model.onnx")));

            (code, output) = Cli.Run("export-package", "--checkpoint", checkpoint, "--tokenizer", tokenizer, "--output", withOnnx, "--onnx", "int4");
            // The same command with mode int4 exits with 1, whereas float32 succeeded into the
            // same folder just before.
            Assert.Equal(1, code);
        }

        /// <summary>
        /// Feeds one sequence as an int64 tensor [1, n] named `input_ids` and returns the first
        /// output flattened row-major. For 10 ids and vocab 600 that is 6000 floats, position by
        /// position.
        /// </summary>
        private static float[] OnnxLogits(string onnxPath, long[] ids)
        {
            using var session = new InferenceSession(onnxPath);
            var input = new DenseTensor<long>(ids, new[] { 1, ids.Length });
            using var results = session.Run(new[] { NamedOnnxValue.CreateFromTensor("input_ids", input) });
            return results.First().AsTensor<float>().ToArray();
        }

        /// <summary>
        /// Eval mode and `no_grad` give a plain inference pass. `contiguous()` makes the flat copy
        /// follow the same row-major order as the ONNX output.
        /// </summary>
        private static float[] TorchLogits(string checkpoint, long[] ids)
        {
            var loaded = Checkpoint.load(checkpoint, torch.CPU);
            using var model = loaded.Item1;
            model.eval();
            using var noGrad = torch.no_grad();
            using var input = torch.tensor(ids, new long[] { 1, ids.Length });
            using var logits = model.forward(input);
            return logits.contiguous().data<float>().ToArray();
        }

        [Fact]
        public void Infer_with_the_onnx_backend_picks_the_torch_models_greedy_tokens()
        {
            var dir = Cli.TempDir();
            var docs = Path.Combine(dir, "docs");
            Directory.CreateDirectory(docs);
            File.WriteAllText(Path.Combine(docs, "a.txt"), string.Concat(Enumerable.Repeat("The quick brown fox jumps over the lazy dog. ", 20)));
            var tok = Path.Combine(dir, "tok");
            // Trains a 300-entry tokenizer on one repeated sentence, so the prompt encodes to ids
            // the 600-entry model accepts.
            Assert.Equal(0, Cli.Run("tokenize", "--input", docs, "--output", tok, "--vocab-size", "300").Code);
            var checkpoint = MakeCheckpoint(TinyRmsSwiglu());
            var package = Path.Combine(dir, "package");
            Assert.Equal(0, Cli.Run("export-package", "--checkpoint", checkpoint, "--tokenizer", tok, "--output", package, "--onnx", "float32").Code);

            var tokenizer = Tokenizer.load(tok);
            var ids = Tokenizer.encode(tokenizer, "The quick").Select(i => (long)i).ToList();
            var generated = new List<int>();
            var loaded = Checkpoint.load(checkpoint, torch.CPU);
            using (var model = loaded.Item1)
            using (torch.no_grad())
            {
                model.eval();
                // Reference greedy decoding with Torch: five steps, each rerunning the whole
                // growing sequence and appending the highest-scoring token.
                for (int step = 0; step < 5; ++step)
                {
                    using var input = torch.tensor(ids.ToArray(), new long[] { 1, ids.Count });
                    using var logits = model.forward(input);
                    // `logits[0, ids.Count - 1]` is the vocabulary row at the last position.
                    // `argmax` returns its index as a long.
                    int next = (int)logits[0, ids.Count - 1].argmax().item<long>();
                    generated.Add(next);
                    ids.Add(next);
                }
            }

            var (code, output) = Cli.Run("infer", "--checkpoint", Path.Combine(package, "checkpoint"), "--tokenizer", Path.Combine(package, "tokenizer"),
                "--backend", "onnx", "--onnx-model", Path.Combine(package, "model.onnx"), "--prompt", "The quick", "--max-tokens", "5");
            Assert.True(code == 0, output);
            // The first line of the infer output must be the decoded five tokens. `TrimEnd('\r')`
            // strips a Windows line ending left by `Split('\n')`.
            Assert.Equal(Tokenizer.decode(tokenizer, generated.ToArray()), output.Split('\n')[0].TrimEnd('\r'));
        }

        [Theory]
        [InlineData(true, "float32", 1e-4f)]
        [InlineData(false, "float32", 1e-4f)]
        [InlineData(true, "float16", 2e-2f)]
        [InlineData(false, "int8", 5e-2f)]
        public void Onnx_logits_are_close_to_torch_logits(bool rmsSwiglu, string mode, float tolerance)
        {
            // Each case pairs a config with a precision and a tolerance: 1e-4 for float32 on both
            // configs, 2e-2 for float16 and 5e-2 for int8.
            var checkpoint = MakeCheckpoint(rmsSwiglu ? TinyRmsSwiglu() : TinyLayerNormGelu());
            var tokenizer = Cli.TempDir();
            var package = Path.Combine(Cli.TempDir(), "package");
            var (code, output) = Cli.Run("export-package", "--checkpoint", checkpoint, "--tokenizer", tokenizer, "--output", package, "--onnx", mode);
            Assert.True(code == 0, output);

            // The ids include both ends of the 600-entry vocabulary (0 and 599) and a repeated
            // token (42, 42).
            var ids = new long[] { 3, 17, 256, 599, 42, 42, 7, 0, 123, 5 };
            var expected = TorchLogits(checkpoint, ids);
            var actual = OnnxLogits(Path.Combine(package, "model.onnx"), ids);
            Assert.Equal(expected.Length, actual.Length);
            // Takes the largest absolute difference over all 10 × 600 logits, not a mean.
            float maxDiff = expected.Zip(actual, (x, y) => Math.Abs(x - y)).Max();
            Assert.True(maxDiff < tolerance, $"max |onnx - torch| = {maxDiff}");
            // Only float32 must also agree on the argmax at every position.
            if (mode == "float32")
            {
                int vocab = 600;
                for (int pos = 0; pos < ids.Length; ++pos)
                {
                    // Row `pos` occupies flat indices `pos*600` to `pos*600+599`; for example, pos
                    // 2 covers 1200 to 1799. `IndexOf(Max())` picks the first index on a tie, the
                    // same rule on both sides.
                    var torchRow = expected.Skip(pos * vocab).Take(vocab).ToList();
                    var onnxRow = actual.Skip(pos * vocab).Take(vocab).ToList();
                    Assert.Equal(torchRow.IndexOf(torchRow.Max()), onnxRow.IndexOf(onnxRow.Max()));
                }
            }
        }
    }
}
