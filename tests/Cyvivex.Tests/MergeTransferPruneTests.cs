/*
 * Runs the merge, merge-models, transfer, distill, fisher and prune commands on tiny seeded
 * checkpoints and checks the safetensors weights they write. MakeCheckpoint saves a freshly
 * initialised model, and seeds 1 and 2 give two different models to merge. MakeFineTuned adds a
 * LoRA adapter file next to a copy of a base checkpoint. MakeCorpus writes a small random token
 * file for the data-driven commands. Each test compares loaded weight dictionaries against values
 * computed in the test from the inputs, and also checks exit codes and printed lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;
using Xunit;

namespace Cyvivex.Tests
{
    /// merge, merge-models, transfer, distill, fisher and prune on tiny checkpoints,
    /// plus the rules: LoRA merge arithmetic, weighted merge and donor key maps.
    public class MergeTransferPruneTests
    {
        // RMSNorm + SwiGLU (the LLaMA layout), 4 heads, 2 layers.
        private static Types.ModelConfig Tiny() => new Types.ModelConfig(
            600, 16, 32, 4, 4, 2, 0f, false, 10000f, false, 64, Types.NormType.RMSNorm, Types.ActivationType.SwiGLU,
            FSharpValueOption<Types.MoeConfig>.ValueNone, null, null, null, Types.AttentionPattern.FullCausal,
            FSharpValueOption<Types.RopeScalingType>.ValueNone, Types.AttentionType.GQA,
            FSharpValueOption<Types.MtpConfig>.ValueNone, FSharpValueOption<Types.MultiResolutionConfig>.ValueNone);

        /// <summary>
        /// Seeding torch before the model is built makes the initial weights depend only on the
        /// seed, so each seed gives its own repeatable checkpoint.
        /// </summary>
        private static string MakeCheckpoint(int seed)
        {
            var dir = Path.Combine(Cli.TempDir(), "checkpoint");
            torch.manual_seed(seed);
            using var model = new Model.CyvivexModel("cyvivex", Tiny());
            Checkpoint.saveCheckpoint(dir, model, null, Program.freshMetadata(Tiny()));
            return dir;
        }

        /// <summary>
        /// Loads only the model.safetensors file, keyed by parameter name, so tests can compare
        /// tensors across checkpoints directly.
        /// </summary>
        private static Dictionary<string, torch.Tensor> Weights(string checkpoint) =>
            Safetensors.LoadStateDict(Path.Combine(checkpoint, "model.safetensors"));

        /// A fine-tuned checkpoint as sft writes it: base weights, checkpoint.json and LoRA
        /// adapters (query and value projections) with a non-zero B.
        private static string MakeFineTuned(string baseDir)
        {
            var dir = Path.Combine(Cli.TempDir(), "sft");
            Directory.CreateDirectory(dir);
            // The loaded model is disposed by the using block below once its adapters are saved.
            var (model, _) = Checkpoint.load(baseDir, torch.CPU);
            using (model)
            {
                // Adapters go on the key and value projections; the query projection stays
                // untouched, which the merge test relies on. The merge test expects this config to
                // store a scaling of 2.
                Lora.applyLora(model, new Types.LoraConfig(2, 4f, 0f,
                    ListModule.OfSeq(new[] { Types.LoraTarget.KeyProjection, Types.LoraTarget.ValueProjection })));
                // B is overwritten with random values under no_grad so the copy is allowed on a
                // trainable tensor. A non-zero B makes the merged delta non-zero and therefore
                // measurable.
                using (torch.no_grad())
                    foreach (var (_, adapter) in Lora.adapters(model))
                        adapter.loraB.copy_(torch.randn(adapter.loraB.shape));
                Lora.saveAdapters(model, Path.Combine(dir, "lora_adapters.safetensors"));
            }
            // The base weights and checkpoint.json are copied as they are, so the folder is a
            // loadable checkpoint with an adapter file beside it.
            File.Copy(Path.Combine(baseDir, "model.safetensors"), Path.Combine(dir, "model.safetensors"));
            File.Copy(Path.Combine(baseDir, "checkpoint.json"), Path.Combine(dir, "checkpoint.json"));
            return dir;
        }

        /// <summary>
        /// Writes a header followed by the given number of 32-bit token ids, drawn from [0, 600)
        /// with a fixed seed so every corpus is identical.
        /// </summary>
        private static string MakeCorpus(int tokens)
        {
            var path = Path.Combine(Cli.TempDir(), "corpus.fuge");
            using var writer = new BinaryWriter(File.Create(path));
            Ingest.writeHeader(writer, tokens);
            var rng = new Random(3);
            for (int i = 0; i < tokens; i++) writer.Write(rng.Next(600));
            return path;
        }

        [Fact]
        public void Merge_adds_the_scaled_lora_product_to_the_base_weights()
        {
            var baseDir = MakeCheckpoint(1);
            var sft = MakeFineTuned(baseDir);
            var output = Path.Combine(Cli.TempDir(), "merged");
            // The fine-tuned folder is the input; the output folder gets the merged dense weights.
            var (code, text) = Cli.Run("merge", "--checkpoint", sft, "--output", output);
            Assert.True(code == 0, text);
            // Two adapted projections in each of two layers give 4 adapters.
            Assert.Contains("Merged 4 LoRA adapter(s)", text);

            var before = Weights(baseDir);
            var after = Weights(output);
            var adapters = Safetensors.LoadStateDict(Path.Combine(sft, "lora_adapters.safetensors"));
            // Each adapter is found by its lora_A key; stripping that suffix gives the shared
            // prefix for the weight, lora_B and lora_scaling entries.
            foreach (var key in adapters.Keys.Where(k => k.EndsWith(".lora_A")))
            {
                string path = key[..^".lora_A".Length];
                float scaling = adapters[path + ".lora_scaling"].item<float>();
                Assert.Equal(2f, scaling);
                // The expected merge is W + (B · A) · scaling, with B computed as in MakeFineTuned
                // and A as initialised by applyLora.
                var expected = before[path + ".weight"] + adapters[path + ".lora_B"].matmul(adapters[key]) * scaling;
                Assert.True(after[path + ".weight"].allclose(expected, 1e-5, 1e-5), path);
            }
            // The query projection had no adapter, so its weight must equal the base bit for bit.
            Assert.True(after["block0.attn.wQ.weight"].equal(before["block0.attn.wQ.weight"]).all().item<bool>());

            // The info command must load the merged folder, which shows the output is a complete
            // checkpoint.
            var (info, infoText) = Cli.Run("info", "--checkpoint", output);
            Assert.True(info == 0, infoText);

            // A folder without checkpoint.json is refused as a missing input.
            var (missing, missingText) = Cli.Run("merge", "--checkpoint", Cli.TempDir(), "--output", Path.Combine(Cli.TempDir(), "x"));
            // A folder with no checkpoint.json is expected to exit with 2.
            Assert.Equal(2, missing);
            Assert.Contains("checkpoint.json not found", missingText);
        }

        [Fact]
        public void MergeModels_with_weights_half_and_half_gives_the_mean()
        {
            // Seeds 1 and 2 give two different models, so their mean differs from both.
            var a = MakeCheckpoint(1);
            var b = MakeCheckpoint(2);
            var output = Path.Combine(Cli.TempDir(), "soup");
            var config = Path.Combine(Cli.TempDir(), "merge.json");
            // The config is raw JSON with union cases written as {"Case": ...}. Base a plus donor
            // b at weight 0.5 under ModelSoups should give (a + b) / 2 for every tensor.
            File.WriteAllText(config, $$"""
                {"base":{"name":"a","path":"{{a}}"},
                 "donors":[{"model":{"name":"b","path":"{{b}}"},"weight":0.5,"filter":{"Case":"AllLayers"},"baseline":null}],
                 "method":{"Case":"ModelSoups"},"ewc":null,"outputPath":"{{output}}"}
                """);

            // A dry run must succeed without creating the output folder.
            var (dry, dryText) = Cli.Run("merge-models", "--config", config, "--dry-run");
            Assert.True(dry == 0, dryText);
            Assert.False(Directory.Exists(output));

            var (code, text) = Cli.Run("merge-models", "--config", config);
            Assert.True(code == 0, text);
            var wa = Weights(a);
            var wb = Weights(b);
            var merged = Weights(output);
            // The merged checkpoint must have exactly the base's parameter names, no more and no
            // fewer.
            Assert.Equal(wa.Keys.OrderBy(k => k), merged.Keys.OrderBy(k => k));
            foreach (var key in wa.Keys)
                Assert.True(merged[key].allclose((wa[key] + wb[key]) / 2, 1e-6, 1e-6), key);
            Assert.True(File.Exists(Path.Combine(output, "checkpoint.json")));

            // DARE draws its masks from the merge's fixed seed, so the same config merges alike twice.
            string soups = File.ReadAllText(config);
            var dare = new[] { "dare1", "dare2" }.Select(name =>
            {
                string path = Path.Combine(Cli.TempDir(), name);
                // The method becomes Dare with field 0.5, and the output path is rewritten so each
                // run writes its own folder.
                File.WriteAllText(config, soups.Replace("{\"Case\":\"ModelSoups\"}", "{\"Case\":\"Dare\",\"Fields\":[0.5]}").Replace(output, path));
                var (dareCode, dareText) = Cli.Run("merge-models", "--config", config);
                Assert.True(dareCode == 0, dareText);
                return Weights(path);
            }).ToArray();
            // Only the first query weight is compared; equality shows two separate processes drew
            // identical masks.
            Assert.True(dare[0]["block0.attn.wQ.weight"].equal(dare[1]["block0.attn.wQ.weight"]).all().item<bool>());
        }

        [Fact]
        public void MergeModels_with_ewc_keeps_the_most_important_elements_of_the_base()
        {
            var a = MakeCheckpoint(1);
            var b = MakeCheckpoint(2);
            var fisherPath = Path.Combine(Cli.TempDir(), "fisher.safetensors");
            // Fisher 1 on the first row of block0.attn.wQ.weight, 0 elsewhere.
            var wa = Weights(a);
            // The Fisher tensor matches the query weight's shape and is zeroed so only the filled
            // row counts as important.
            var fisher = torch.zeros(wa["block0.attn.wQ.weight"].shape);
            fisher[0].fill_(1f);
            Safetensors.SaveStateDict(fisherPath, new Dictionary<string, torch.Tensor> { ["block0.attn.wQ.weight"] = fisher });
            var output = Path.Combine(Cli.TempDir(), "ewc.safetensors");
            var config = Path.Combine(Cli.TempDir(), "merge.json");
            // With threshold 0.5, elements whose Fisher value is 1 count as important and those at
            // 0 do not.
            File.WriteAllText(config, $$"""
                {"base":{"name":"a","path":"{{a}}"},
                 "donors":[{"model":{"name":"b","path":"{{b}}"},"weight":0.5,"filter":{"Case":"AllLayers"},"baseline":null}],
                 "method":{"Case":"ModelSoups"},"ewc":{"fisherPath":"{{fisherPath}}","lambda":1.0,"fisherThreshold":0.5},
                 "outputPath":"{{output}}"}
                """);
            var (code, text) = Cli.Run("merge-models", "--config", config);
            Assert.True(code == 0, text);
            // Here outputPath names a single safetensors file, so it is loaded directly rather
            // than through Weights.
            var merged = Safetensors.LoadStateDict(output);
            var wb = Weights(b);
            var wq = merged["block0.attn.wQ.weight"];
            // Row 0 had Fisher 1 above the threshold, so it keeps the base model's values
            // unchanged.
            Assert.True(wq[0].allclose(wa["block0.attn.wQ.weight"][0]));
            // Row 1 had Fisher 0, so it gets the ordinary soup mean of a and b.
            Assert.True(wq[1].allclose((wa["block0.attn.wQ.weight"][1] + wb["block0.attn.wQ.weight"][1]) / 2, 1e-6, 1e-6));
        }

        [Fact]
        public void Donor_key_maps_name_the_cyvivex_parameters()
        {
            // The second argument is the layer count, so per-layer keys are generated for layers 0
            // and 1.
            var llama = WeightTransfer.buildKeyMap(WeightTransfer.DonorKeyMapping.LLaMA3Mapping, 2);
            Assert.Equal("block1.attn.wQ.weight", llama["model.layers.1.self_attn.q_proj.weight"]);
            Assert.Equal("block0.ffn.swigluDown.weight", llama["model.layers.0.mlp.down_proj.weight"]);
            Assert.Equal("tokenEmbedding.weight", llama["model.embed_tokens.weight"]);
            Assert.Equal("lmHead.weight", llama["lm_head.weight"]);
            // Nine per-layer entries for each of two layers plus three entries outside the layers
            // give 21.
            Assert.Equal(2 * 9 + 3, llama.Count);

            var phi = WeightTransfer.buildKeyMap(WeightTransfer.DonorKeyMapping.Phi3Mapping, 2);
            // Phi3 stores query, key and value in one fused tensor, so it maps to a fused target
            // name instead of separate projection keys.
            Assert.Equal("block1.attn.qkv_fused", phi["model.layers.1.self_attn.qkv_proj.weight"]);
            Assert.Equal("block0.ffn.gate_up_fused", phi["model.layers.0.mlp.gate_up_proj.weight"]);
            Assert.False(phi.ContainsKey("model.layers.0.self_attn.q_proj.weight"));

            var deepseek = WeightTransfer.buildKeyMap(WeightTransfer.DonorKeyMapping.DeepSeekV3DenseMapping, 2);
            Assert.Equal("block1.norm2.weight", deepseek["model.layers.1.post_attention_layernorm.weight"]);
            Assert.Equal("finalNorm.weight", deepseek["model.norm.weight"]);
            // The DeepSeek dense map has no entry for the token embedding key.
            Assert.False(deepseek.ContainsKey("model.embed_tokens.weight"));
        }

        [Fact]
        public void Transfer_copies_the_llama3_tensors_that_fit_and_lists_the_rest()
        {
            var checkpoint = MakeCheckpoint(1);
            var donorPath = Path.Combine(Cli.TempDir(), "donor.safetensors");
            var donor = new Dictionary<string, torch.Tensor>();
            var before = Weights(checkpoint);
            // Every donor tensor is given the exact shape of its target, so all 21 would fit
            // before the two changes below.
            foreach (var (donorKey, cyvivexKey) in WeightTransfer.buildKeyMap(WeightTransfer.DonorKeyMapping.LLaMA3Mapping, 2).Select(kv => (kv.Key, kv.Value)))
            {
                var shape = before[cyvivexKey].shape.ToArray();
                if (cyvivexKey == "tokenEmbedding.weight") shape[0] = 700;   // larger: cut to 600 rows
                donor[donorKey] = torch.randn(shape);
            }
            donor["model.layers.1.mlp.up_proj.weight"] = torch.randn(10, 32);   // smaller: cannot fit
            Safetensors.SaveStateDict(donorPath, donor);

            // Both checkpoint files are read as raw bytes before the transfer, so any write at all
            // can be detected.
            var files = new[] { "model.safetensors", "checkpoint.json" }.Select(f => Path.Combine(checkpoint, f)).ToArray();
            var bytesBefore = files.Select(File.ReadAllBytes).ToArray();
            var (code, text) = Cli.Run("transfer", "--donor", donorPath, "--checkpoint", checkpoint, "--mapping", "llama3");
            // One tensor does not fit, so the command is expected to exit with 3 after reporting
            // what it could transfer.
            Assert.Equal(3, code);
            // 21 mapped tensors minus the one that cannot fit leaves 20, and the cut embedding
            // still counts as transferred.
            Assert.Contains("Transferred: 20", text);
            // The mismatch line names the target key with the expected and the received shape.
            Assert.Contains("block1.ffn.swigluUp.weight: expected [64x32], got [10x32]", text);
            // A failed transfer saves nothing.
            Assert.Equal(bytesBefore, files.Select(File.ReadAllBytes).ToArray());

            // Without the bad tensor every mapped tensor fits, so the second run must succeed and
            // save.
            donor.Remove("model.layers.1.mlp.up_proj.weight");
            Safetensors.SaveStateDict(donorPath, donor);
            (code, text) = Cli.Run("transfer", "--donor", donorPath, "--checkpoint", checkpoint, "--mapping", "llama3");
            Assert.True(code == 0, text);
            var after = Weights(checkpoint);
            Assert.True(after["block0.attn.wQ.weight"].equal(donor["model.layers.0.self_attn.q_proj.weight"]).all().item<bool>());
            // The donor embedding has 700 rows; only the first 600 land in the checkpoint.
            Assert.True(after["tokenEmbedding.weight"].equal(donor["model.embed_tokens.weight"][..600]).all().item<bool>());
        }

        [Fact]
        public void Distill_prints_its_settings()
        {
            var checkpoint = MakeCheckpoint(1);
            var corpus = MakeCorpus(64);
            // The teacher is given as the checkpoint's own weights file, and the tokenizer folder
            // is empty; the test only checks that the settings are printed.
            var (code, text) = Cli.Run("distill", "--teacher", Path.Combine(checkpoint, "model.safetensors"), "--checkpoint", checkpoint,
                "--corpus", corpus, "--tokenizer", Cli.TempDir(), "--temperature", "2", "--mode", "token");
            Assert.True(code == 0, text);
            // α is not passed on the command line, so the printed 0.5 is the command's default.
            Assert.Contains("Distillation config: T=2, α=0.5, mode=token", text);
        }

        [Fact]
        public void Fisher_writes_one_nonnegative_tensor_per_parameter()
        {
            var checkpoint = MakeCheckpoint(1);
            var corpus = MakeCorpus(200);
            var output = Path.Combine(Cli.TempDir(), "fisher.safetensors");
            // Only 3 samples are drawn from the 200-token corpus, which keeps the run short.
            var (code, text) = Cli.Run("fisher", "--checkpoint", checkpoint, "--data", corpus, "--output", output, "--samples", "3");
            Assert.True(code == 0, text);
            Assert.Contains("block0.attn.wQ:", text);

            var fisher = Safetensors.LoadStateDict(output);
            var (model, _) = Checkpoint.load(checkpoint, torch.CPU);
            using (model)
            {
                var parameters = model.named_parameters().ToDictionary(p => p.name, p => p.parameter);
                // The Fisher file must have one entry for each named parameter of the loaded
                // model, with the same names.
                Assert.Equal(parameters.Keys.OrderBy(k => k), fisher.Keys.OrderBy(k => k));
                foreach (var (name, parameter) in parameters)
                {
                    Assert.Equal(parameter.shape, fisher[name].shape);
                    // Each Fisher value must be non-negative, so the smallest element is checked.
                    Assert.True(fisher[name].min().item<float>() >= 0f, name);
                }
            }
            // The lmHead entry must not be all zeros, so at least some gradient signal reached it.
            Assert.True(fisher["lmHead.weight"].sum().item<float>() > 0f);
        }

        [Fact]
        public void Prune_one_head_gives_a_loadable_model_and_bad_targets_are_refused()
        {
            var checkpoint = MakeCheckpoint(1);
            var output = Path.Combine(Cli.TempDir(), "pruned");
            // One head is pruned and --quantize also writes an NF4 weights file into the output
            // folder.
            var (code, text) = Cli.Run("prune", "--checkpoint", checkpoint, "--output", output, "--targets", "heads:1", "--quantize");
            Assert.True(code == 0, text);
            Assert.Contains("Compression pipeline completed successfully!", text);
            Assert.Contains("Quantized: True", text);
            Assert.True(File.Exists(Path.Combine(output, "model.nf4.safetensors")));

            var (info, infoText) = Cli.Run("info", "--checkpoint", output);
            Assert.True(info == 0, infoText);
            // The pruned checkpoint reports the checkpoint it was derived from.
            Assert.Contains("Base checkpoint:", infoText);
            var weights = Weights(output);
            // A head counts as removed only if its 8 rows of wQ and its 8 columns of wO are all
            // zero. For example, head 2 is wQ rows 16 to 23 and wO columns 16 to 23. Both layers
            // and all four heads are scanned.
            int zeroHeads = Enumerable.Range(0, 2).Sum(layer => Enumerable.Range(0, 4).Count(head =>
                weights[$"block{layer}.attn.wQ.weight"].narrow(0, head * 8, 8).abs().sum().item<float>() == 0f
                && weights[$"block{layer}.attn.wO.weight"].narrow(1, head * 8, 8).abs().sum().item<float>() == 0f));
            // Exactly one head across the whole model must be zeroed.
            Assert.Equal(1, zeroHeads);

            // Removing a layer renumbers the blocks that stay.
            var oneLayer = Path.Combine(Cli.TempDir(), "layers");
            (code, text) = Cli.Run("prune", "--checkpoint", checkpoint, "--output", oneLayer, "--targets", "layers:0");
            Assert.True(code == 0, text);
            var kept = Weights(oneLayer);
            Assert.False(kept.ContainsKey("block1.attn.wQ.weight"));
            // After layer 0 is dropped, the new block0 must hold exactly the old block1 weights.
            Assert.True(kept["block0.attn.wQ.weight"].equal(Weights(checkpoint)["block1.attn.wQ.weight"]).all().item<bool>());

            var (bad, badText) = Cli.Run("prune", "--checkpoint", checkpoint, "--output", Path.Combine(Cli.TempDir(), "x"), "--targets", "heads:x");
            // A non-numeric head count is rejected with exit 1 and a message.
            Assert.Equal(1, bad);
            Assert.Contains("Invalid target specification", badText);
            // Asking for 4 heads is refused with exit 1.
            var (tooMany, tooManyText) = Cli.Run("prune", "--checkpoint", checkpoint, "--output", Path.Combine(Cli.TempDir(), "x"), "--targets", "heads:4");
            Assert.Equal(1, tooMany);
        }
    }
}
