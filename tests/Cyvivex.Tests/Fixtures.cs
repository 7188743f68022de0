using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Cyvivex.Tests
{
    /// <summary>
    /// Shared test material, built once per test run through the program's own commands
    /// (tokenize → ingest → train) on first use, in one temporary folder:
    /// <list type="bullet">
    /// <item><see cref="DocsDir"/>: a folder with one plain-text document (deterministic English-like text).</item>
    /// <item><see cref="TokenizerDir"/>: `tokenize --vocab-size 400` of it; <see cref="VocabSize"/> is the vocabulary a model needs for it (576).</item>
    /// <item><see cref="CorpusPath"/>: `ingest` of the documents with that tokenizer (FUGE, uncompressed).</item>
    /// <item><see cref="ModelConfigPath"/>: a tiny model config JSON (2 layers, hidden 64, 4 heads, FFN 128, context 32, vocabulary VocabSize).</item>
    /// <item><see cref="TrainConfigPath"/>: a training config JSON (batch 8, 20 steps, log every step, save every 10); <see cref="TrainConfigJson"/>(maxSteps) gives the same with another step count.</item>
    /// <item><see cref="CheckpointDir"/>: `train` of the tiny model on the corpus (checkpoint.json, model.safetensors, optimizer.pt at step <see cref="TrainedSteps"/>); <see cref="TrainOutput"/> is what train printed.</item>
    /// </list>
    /// Treat these as read-only: copy a folder before changing it. Torch runs single-threaded
    /// here (tiny models are fastest so, and the suite shares the machine).
    /// </summary>
    public static class Fixtures
    {
        public const int TrainedSteps = 20;

        private static readonly Lazy<Built> built = new Lazy<Built>(Build, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static string Root => built.Value.Root;
        public static string DocsDir => built.Value.Docs;
        public static string TokenizerDir => built.Value.Tokenizer;
        public static int VocabSize => built.Value.VocabSize;
        public static string CorpusPath => built.Value.Corpus;
        public static string ModelConfigPath => built.Value.ModelConfig;
        public static string TrainConfigPath => built.Value.TrainConfig;
        public static string CheckpointDir => built.Value.Checkpoint;
        public static string TrainOutput => built.Value.TrainOutput;

        /// The tiny model config (2 layers, hidden 64) as JSON, for a vocabulary of vocabSize.
        public static string ModelConfigJson(int vocabSize) =>
            "{\"vocabSize\":" + vocabSize + ",\"contextLength\":32,\"embDim\":64,\"numHeads\":4,\"numKvHeads\":4,\"numLayers\":2," +
            "\"dropRate\":0,\"qkvBias\":false,\"ropeBase\":10000,\"weightTying\":true,\"ffnHiddenDim\":128," +
            "\"normType\":{\"Case\":\"LayerNorm\"},\"activationType\":{\"Case\":\"GELU\"},\"moeConfig\":null," +
            "\"adaptiveComputeConfig\":null,\"quantizationConfig\":null,\"evictionConfig\":null," +
            "\"attentionPattern\":{\"Case\":\"FullCausal\"},\"ropeScaling\":null,\"attentionType\":{\"Case\":\"GQA\"}," +
            "\"mtpConfig\":null,\"multiResolutionConfig\":null}";

        /// A training config (batch 8, learning rate 3e-3, log every step, save every 10 steps) that stops after maxSteps.
        public static string TrainConfigJson(int maxSteps) =>
            "{\"batchSize\":8,\"learningRate\":0.003,\"minLearningRate\":0.0003,\"weightDecay\":0.01,\"beta1\":0.9,\"beta2\":0.95," +
            "\"gradClip\":1.0,\"warmupRatio\":0.1,\"epochs\":1,\"gradientAccumulationSteps\":1,\"mixedPrecision\":{\"Case\":\"Off\"}," +
            "\"validationSplit\":0.1,\"seed\":42,\"logInterval\":{\"Case\":\"ByStep\",\"Fields\":[1]}," +
            "\"checkpointInterval\":{\"Case\":\"ByStep\",\"Fields\":[10]},\"evalInterval\":{\"Case\":\"ByStep\",\"Fields\":[50]}," +
            "\"resumeFrom\":null,\"gradientCheckpointing\":false,\"maxSteps\":" + maxSteps + ",\"offload\":null,\"mtp\":null,\"parallelism\":null," +
            "\"optimizer\":{\"Case\":\"AdamW\",\"Fields\":[{\"lr\":0.003,\"beta1\":0.9,\"beta2\":0.95,\"weightDecay\":0.01}]}," +
            "\"momentQuantization\":{\"Case\":\"FullPrecisionMoments\"},\"ste\":{\"estimator\":false}," +
            "\"memoryStrategy\":{\"gradientOffload\":false,\"aggressiveFlush\":false,\"vramGuard\":null}}";

        /// Deterministic English-like text: 400 lines of 12 words from a small word list.
        public static string SampleText()
        {
            var words = ("the quick brown fox jumps over the lazy dog while a small cat sleeps near the warm fire " +
                         "and birds sing in the tall green trees").Split(' ');
            var rng = new Random(1);
            var sb = new StringBuilder();
            for (int line = 0; line < 400; line++)
                sb.AppendLine(string.Join(" ", Enumerable.Range(0, 12).Select(_ => words[rng.Next(words.Length)])) + ".");
            return sb.ToString();
        }

        private sealed record Built(string Root, string Docs, string Tokenizer, int VocabSize, string Corpus, string ModelConfig,
            string TrainConfig, string Checkpoint, string TrainOutput);

        private static void Check(string step, (int Code, string Output) result)
        {
            if (result.Code != 0)
                throw new InvalidOperationException($"Fixtures: {step} exited {result.Code}:\n{result.Output}");
        }

        private static Built Build()
        {
            TorchSharp.torch.set_num_threads(1);
            var root = Cli.TempDir();
            var docs = Path.Combine(root, "docs");
            Directory.CreateDirectory(docs);
            File.WriteAllText(Path.Combine(docs, "sample.txt"), SampleText());

            var tok = Path.Combine(root, "tok");
            Check("tokenize", Cli.Run("tokenize", "--input", docs, "--output", tok, "--vocab-size", "400"));
            var tokenizer = Cyvivex.Tokenizer.load(tok);
            int vocabSize = Math.Max(tokenizer.Vocabulary.Values.Max(), tokenizer.SpecialTokens.Values.Max()) + 1;

            var corpus = Path.Combine(root, "corpus.fuge");
            Check("ingest", Cli.Run("ingest", "--input", docs, "--output", corpus, "--tokenizer", tok));

            var modelConfig = Path.Combine(root, "model.json");
            File.WriteAllText(modelConfig, ModelConfigJson(vocabSize));
            var trainConfig = Path.Combine(root, "train.json");
            File.WriteAllText(trainConfig, TrainConfigJson(TrainedSteps));

            var checkpoint = Path.Combine(root, "ck");
            var train = Cli.Run("train", "--corpus", corpus, "--tokenizer", tok, "--model-config", modelConfig,
                "--config", trainConfig, "--checkpoint-dir", checkpoint);
            Check("train", train);
            return new Built(root, docs, tok, vocabSize, corpus, modelConfig, trainConfig, checkpoint, train.Output);
        }
    }
}
