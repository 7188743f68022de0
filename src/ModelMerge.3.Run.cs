/*
 * Merges donor checkpoints into a base checkpoint one parameter at a time and writes the result to
 * disk. loadMergeWeights turns each participant's safetensors into float32 tensors on the device,
 * and mergeModelsWithCallback loads the base, every donor (with its optional baseline) and, under
 * EWC, a normalized Fisher map. For each base parameter it picks the donors that qualify, hands
 * them to applyParamMerge, and casts the result back to the base's stored dtype on the CPU. The
 * finished map is then saved as a bare file or as a checkpoint folder, and any exception becomes a
 * MergeFailed error instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;
using DonorEntry = System.Tuple<float, TorchSharp.torch.Tensor, Microsoft.FSharp.Core.FSharpOption<TorchSharp.torch.Tensor>>;

namespace Cyvivex
{
    public static partial class ModelMerge
    {
        /// The weights of a merge participant: a checkpoint folder (its model.safetensors) or a
        /// safetensors file, as float32 tensors on the device.
        internal static TensorMap loadMergeWeights(string path, torch.Device device)
        {
            // A folder is read through its model.safetensors; any other path is treated as the
            // safetensors file itself.
            string file = Directory.Exists(path) ? Path.Combine(path, "model.safetensors") : path;
            var dict = Safetensors.LoadStateDict(file);
            return MapModule.OfSeq(dict.Select(kv =>
            {
                // Floating tensors are widened to float32 so every merge does its arithmetic in
                // one precision; integer or boolean tensors keep their dtype and only change
                // device.
                var t = kv.Value.is_floating_point() ? kv.Value.to(torch.float32).to(device) : kv.Value.to(device);
                return Tuple.Create(kv.Key, t);
            }));
        }

        /// Merge the donors into the base, parameter by parameter (applyParamMerge with the
        /// configured method; EWC-protected with the normalized Fisher file when configured).
        /// A donor takes part in a parameter when its layer filter passes the name and it holds a
        /// tensor of the base's shape; parameters no donor takes part in keep the base value.
        /// The result goes to config.OutputPath: a .safetensors path gets the weights alone, any
        /// other path becomes a checkpoint folder (model.safetensors plus the base's
        /// checkpoint.json when the base has one). onProgress gets (done, total, parameter name).
        public static FSharpResult<Unit, Types.CyvivexError> mergeModelsWithCallback(
            Types.MergeConfig config,
            torch.Device device,
            FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> onProgress)
        {
            try
            {
                var baseWeights = loadMergeWeights(config.baseModel.path, device);
                string baseFile = Directory.Exists(config.baseModel.path) ? Path.Combine(config.baseModel.path, "model.safetensors") : config.baseModel.path;
                // The base file is read a second time only to record each parameter's stored
                // dtype, and the tensors are disposed at once; since it is the same file as
                // baseWeights, every base name has an entry here.
                var baseTypes = Safetensors.LoadStateDict(baseFile).ToDictionary(kv => kv.Key, kv => { var dt = kv.Value.dtype; kv.Value.Dispose(); return dt; });
                var donors = config.donors.Select(d => Tuple.Create(d,
                    loadMergeWeights(d.model.path, device),
                    d.baseline != null ? loadMergeWeights(d.baseline.Value.path, device) : null)).ToArray();

                // These stay null and 0 when EWC is not configured, and applyParamMerge receives
                // them either way.
                FSharpOption<TensorMap> normalizedFisher = null;
                float ewcLambda = 0f;
                if (config.Ewc != null)
                {
                    var fisherDict = Safetensors.LoadStateDict(config.Ewc.Value.fisherPath);
                    var fisher = MapModule.OfSeq(fisherDict.Select(kv => Tuple.Create(kv.Key, kv.Value.to(torch.float32).to(device))));
                    normalizedFisher = FSharpOption<TensorMap>.Some(normalizeFisher(fisher, config.Ewc.Value.fisherThreshold));
                    ewcLambda = config.Ewc.Value.lambda;
                }

                // A fixed seed gives rng the same sequence on every run, so any random draws made
                // through it repeat.
                var rng = new Random(42);
                var merged = new Dictionary<string, torch.Tensor>();
                int total = baseWeights.Count, done = 0;
                using (torch.no_grad())
                {
                    foreach (var kv in baseWeights)
                    {
                        string name = kv.Key;
                        var baseTensor = kv.Value;
                        var applicable = new List<DonorEntry>();
                        foreach (var (donor, weights, baseline) in donors)
                        {
                            if (!WeightTransfer.passesFilter(donor.filter, name))
                                continue;
                            var t = MapModule.TryFind(name, weights);
                            // A donor missing the parameter, or holding it with a different shape,
                            // is skipped for this parameter only and can still take part in
                            // others.
                            if (t == null || !t.Value.shape.SequenceEqual(baseTensor.shape))
                                continue;
                            FSharpOption<torch.Tensor> old = null;
                            if (baseline != null)
                            {
                                var b = MapModule.TryFind(name, baseline);
                                // A baseline tensor of the wrong shape is dropped to None while
                                // the donor itself still takes part.
                                if (b != null && b.Value.shape.SequenceEqual(baseTensor.shape))
                                    old = b;
                            }
                            applicable.Add(new DonorEntry(donor.weight, t.Value, old));
                        }
                        // Non-floating parameters are never merged and keep the base value even
                        // when donors qualify.
                        torch.Tensor result = applicable.Count == 0 || !baseTensor.is_floating_point()
                            ? baseTensor.clone()
                            : applyParamMerge(config, ewcLambda, normalizedFisher, rng, name, baseTensor, ListModule.OfSeq(applicable));
                        // Casting back to the recorded dtype means a base stored as, for example,
                        // float16 is saved as float16 again although it was merged in float32.
                        merged[name] = result.to(baseTypes[name]).cpu();
                        done++;
                        // done counts from 1, so with 3 base parameters the callback sees (1, 3,
                        // name), (2, 3, name) and (3, 3, name).
                        FSharpFunc<int, int>.InvokeFast(onProgress, done, total, name);
                    }
                }

                string output = config.outputPath;
                // The extension test ignores case, so a path ending in .SAFETENSORS is also
                // written as a single file.
                if (output.EndsWith(".safetensors", StringComparison.OrdinalIgnoreCase))
                {
                    string dir = Path.GetDirectoryName(Path.GetFullPath(output));
                    Directory.CreateDirectory(dir);
                    Safetensors.SaveStateDict(output, merged);
                }
                else
                {
                    Directory.CreateDirectory(output);
                    Safetensors.SaveStateDict(Path.Combine(output, "model.safetensors"), merged);
                    string baseJson = Path.Combine(config.baseModel.path, "checkpoint.json");
                    // The copy happens only when the base path is a folder that holds
                    // checkpoint.json, and it overwrites any file already in the output.
                    if (Directory.Exists(config.baseModel.path) && File.Exists(baseJson))
                        File.Copy(baseJson, Path.Combine(output, "checkpoint.json"), true);
                }
                return FSharpResult<Unit, Types.CyvivexError>.NewOk(null);
            }
            catch (Exception ex)
            {
                return FSharpResult<Unit, Types.CyvivexError>.NewError(Types.CyvivexError.NewMergeFailed(ex.Message));
            }
        }
    }
}
