/*
 * Packages a trained checkpoint for distribution and runs greedy text generation on an ONNX model
 * with ONNX Runtime. The export command validates the ONNX mode, then copies the checkpoint files
 * and the whole tokenizer tree into the output folder. When a mode is given, it also loads the
 * model on the CPU and exports model.onnx. The ONNX inference path encodes a prompt and runs the
 * session once per new token, always taking the highest logit. It then decodes only the tokens it
 * added. It expects an input named input_ids and a first output shaped [batch, position, vocab].
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using TorchSharp;

namespace Cyvivex;

public static partial class Program
{
    /// <summary>
    /// export-package: writes outputDir/checkpoint (checkpoint.json and model.safetensors, plus
    /// optimizer.pt with --include-optimizer), outputDir/tokenizer (a copy of the tokenizer
    /// folder) and, with --onnx float32|float16|int8, outputDir/model.onnx. Exit codes: 0 done,
    /// 1 an unknown ONNX mode, 2 no checkpoint.json, 3 a failure while writing.
    /// </summary>
    internal static int runExportPackageCommand(bool includeOptimizer, FSharpOption<string> onnxArg, string tokenizerDir, string outputDir, string checkpointDir, Unit unitVar)
    {
        // ValueNone means no ONNX export; an absent option arrives as null.
        FSharpValueOption<Checkpoint.PackageOnnxMode> onnxMode = FSharpValueOption<Checkpoint.PackageOnnxMode>.ValueNone;
        if (onnxArg != null)
        {
            // Matching ignores case, so "FP16" selects OnnxFloat16; any other text returns 1
            // before any file is written.
            switch (onnxArg.Value.ToLowerInvariant())
            {
                case "float32":
                case "fp32":
                    onnxMode = FSharpValueOption<Checkpoint.PackageOnnxMode>.NewValueSome(Checkpoint.PackageOnnxMode.OnnxFloat32);
                    break;
                case "float16":
                case "fp16":
                    onnxMode = FSharpValueOption<Checkpoint.PackageOnnxMode>.NewValueSome(Checkpoint.PackageOnnxMode.OnnxFloat16);
                    break;
                case "int8":
                    onnxMode = FSharpValueOption<Checkpoint.PackageOnnxMode>.NewValueSome(Checkpoint.PackageOnnxMode.OnnxInt8);
                    break;
                default:
                    Console.WriteLine($"Error: unknown ONNX mode '{onnxArg.Value}' (use float32, float16 or int8)");
                    return 1;
            }
        }
        var config = new Checkpoint.ExportPackageConfig(includeOptimizer, onnxMode);

        var metadataPath = Path.Combine(checkpointDir, "checkpoint.json");
        // This check runs before the try, so a missing checkpoint.json gives 2 and writes nothing.
        // A missing model.safetensors only fails at File.Copy inside the try and gives 3.
        if (!File.Exists(metadataPath))
        {
            Console.WriteLine($"Error: checkpoint.json not found in {checkpointDir}");
            return 2;
        }

        try
        {
            var packageCheckpoint = Path.Combine(outputDir, "checkpoint");
            Directory.CreateDirectory(packageCheckpoint);
            // Copies overwrite, so re-exporting into the same folder replaces these files but
            // leaves other files already there.
            File.Copy(metadataPath, Path.Combine(packageCheckpoint, "checkpoint.json"), true);
            File.Copy(Path.Combine(checkpointDir, "model.safetensors"), Path.Combine(packageCheckpoint, "model.safetensors"), true);
            // Ends as "not included", "none in checkpoint" or the copied path; a missing
            // optimizer.pt is a warning, not an error.
            string optimizerNote = "not included";
            if (config.IncludeOptimizer)
            {
                var optimizerPath = Path.Combine(checkpointDir, "optimizer.pt");
                if (File.Exists(optimizerPath))
                {
                    File.Copy(optimizerPath, Path.Combine(packageCheckpoint, "optimizer.pt"), true);
                    optimizerNote = Path.Combine(packageCheckpoint, "optimizer.pt");
                }
                else
                {
                    Console.WriteLine($"Warning: no optimizer state (optimizer.pt) in {checkpointDir}");
                    optimizerNote = "none in checkpoint";
                }
            }

            var packageTokenizer = Path.Combine(outputDir, "tokenizer");
            foreach (var file in Directory.GetFiles(tokenizerDir, "*", SearchOption.AllDirectories))
            {
                // Keeps the folder layout, e.g. tokenizerDir/sub/vocab.json becomes
                // outputDir/tokenizer/sub/vocab.json. A missing tokenizerDir throws and exits with
                // 3.
                var dest = Path.Combine(packageTokenizer, Path.GetRelativePath(tokenizerDir, file));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(file, dest, true);
            }

            string onnxNote = "not exported";
            if (config.OnnxMode.IsSome)
            {
                var onnxDest = Path.Combine(outputDir, "model.onnx");
                // Loads from the source checkpointDir, not the package copy. Only the model
                // (Item1) is used, and it is disposed once the export returns.
                var loaded = Checkpoint.load(checkpointDir, torch.CPU);
                using (var model = loaded.Item1)
                {
                    // Puts the model in evaluation mode before export.
                    model.eval();
                    ExportOnnx.Instance.Invoke(model, onnxDest, config.OnnxMode.Value);
                }
                onnxNote = $"{onnxDest} ({config.OnnxMode.Value})";
            }

            Console.WriteLine($"Package written: {outputDir}");
            PrintKeyValue.Instance.Invoke("checkpoint", packageCheckpoint);
            PrintKeyValue.Instance.Invoke("tokenizer", packageTokenizer);
            PrintKeyValue.Instance.Invoke("optimizer", optimizerNote);
            PrintKeyValue.Instance.Invoke("onnx", onnxNote);
            return 0;
        }
        catch (Exception ex)
        {
            // Files copied before the failure stay in outputDir.
            Console.WriteLine($"Export error: {ex.Message}");
            return 3;
        }
    }

    /// <summary>
    /// infer --backend onnx: greedy generation of up to maxTokens tokens with ONNX Runtime on an
    /// exported model (input_ids → logits), stopping at the tokenizer's end-of-text token. Each
    /// step feeds the whole sequence, cut to the model's context length. Prints the generated
    /// text, and with --benchmark the time taken.
    /// </summary>
    internal static int inferOnnx(FSharpOption<string> promptOpt, bool benchmarkFlag, string tokenizerDir, string checkpointDir, int maxTokens, string onnxPath, Unit unitVar)
    {
        // An absent prompt option is null.
        if (promptOpt == null)
        {
            Console.WriteLine("Error: --prompt is required with --backend onnx");
            return 1;
        }
        var tokenizer = Tokenizer.load(tokenizerDir);
        var tokens = new List<int>(Tokenizer.encode(tokenizer, promptOpt.Value));
        // With no end-of-text id, generation always runs the full maxTokens steps.
        int? endOfText = Inference.endOfTextId(tokenizer);
        // The timer covers session creation, generation and decoding, but not tokenizer loading.
        var sw = benchmarkFlag ? Stopwatch.StartNew() : null;
        var generated = new List<int>();
        using (var session = new InferenceSession(onnxPath))
        {
            // Reads context_length from the model's custom metadata. If it is missing or not an
            // integer, int.MaxValue means the sequence is never cut.
            int contextLength = session.ModelMetadata.CustomMetadataMap.TryGetValue("context_length", out var ctxText) && int.TryParse(ctxText, out var ctx) ? ctx : int.MaxValue;
            for (int step = 0; step < maxTokens; ++step)
            {
                // Keeps only the newest contextLength tokens. For example, with a context length
                // of 4 and 6 tokens, it skips 2 and keeps the last 4. Values are widened to long
                // for the int64 input.
                var window = tokens.Skip(Math.Max(0, tokens.Count - contextLength)).Select(t => (long)t).ToArray();
                var input = new DenseTensor<long>(window, new[] { 1, window.Length });
                using var results = session.Run(new[] { NamedOnnxValue.CreateFromTensor("input_ids", input) });
                // Takes the first output regardless of its name.
                var logits = results.First().AsTensor<float>();
                int vocab = logits.Dimensions[2];
                // Only the logits at the final position choose the next token. The strict > breaks
                // ties toward the lowest id.
                int last = window.Length - 1;
                int next = 0;
                float best = float.NegativeInfinity;
                for (int v = 0; v < vocab; ++v)
                {
                    float value = logits[0, last, v];
                    if (value > best)
                    {
                        best = value;
                        next = v;
                    }
                }
                // The end-of-text token is neither appended nor printed.
                if (endOfText.HasValue && next == endOfText.Value)
                {
                    break;
                }
                tokens.Add(next);
                generated.Add(next);
            }
        }
        // Decodes only the generated tokens, so the prompt is not echoed.
        Console.WriteLine(Tokenizer.decode(tokenizer, generated.ToArray()));
        if (sw != null)
        {
            sw.Stop();
            // The invariant culture always prints seconds with a dot and three decimals, e.g.
            // 1.250s.
            Console.WriteLine($"[benchmark] ONNX Runtime inference: {sw.Elapsed.TotalSeconds.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)}s ({generated.Count} tokens)");
        }
        return 0;
    }
}
