using System.Collections.Generic;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;

namespace Cyvivex
{
    public static partial class Vision
    {
        /// CLIP image normalization constants
        public static class ClipNormalization
        {
            /// <summary>
            /// Per-channel RGB mean and std in 0..1 pixel scale, applied as (x - mean) / std.
            /// </summary>
            public static float[] mean { get; } = new float[] { 0.48145467f, 0.4578275f, 0.40821072f };
            public static float[] std { get; } = new float[] { 0.26862955f, 0.2613026f, 0.2757771f };
        }

        /// Load CLIP ViT-B/16 weights from safetensors file into VisionEncoder
        public static FSharpResult<int, string> loadClipWeights(VisionEncoder encoder, string safetensorsPath, Types.VisionConfig config)
        {
            // The missing-file case is reported as an Error result instead of an exception.
            if (!File.Exists(safetensorsPath))
                return FSharpResult<int, string>.NewError("Safetensors file not found: " + safetensorsPath);
            return copyClipWeights(encoder, safetensorsPath, config, null);
        }

        // Find the matching parameter by suffix
        internal static FSharpOption<Parameter> FindParamBySuffix(FSharpMap<string, Parameter> paramsByName, string suffix)
        {
            // The first key ending with the suffix wins; a suffix that matches several parameters
            // picks whichever the map enumerates first, in key order.
            foreach (var entry in paramsByName)
            {
                if (entry.Key.EndsWith(suffix))
                    return FSharpOption<Parameter>.Some(entry.Value);
            }
            return FSharpOption<Parameter>.None;
        }

        // Helper function to copy tensor from safetensors to parameter
        internal static void CopyToParam(
            Dictionary<string, torch.Tensor> stateDict,
            FSharpMap<string, Parameter> paramsByName,
            FSharpRef<int> loaded,
            FSharpRef<FSharpList<string>> missing,
            string clipKey,
            string paramSuffix)
        {
            // A missing checkpoint key or encoder parameter is recorded in missing and skipped, so
            // loading goes on and the caller sees a partial count.
            if (stateDict.TryGetValue(clipKey, out var tensor))
            {
                var matching = FindParamBySuffix(paramsByName, paramSuffix);
                if (matching != null)
                {
                    // Copies in place into the existing parameter, so its shape must match the
                    // checkpoint tensor.
                    matching.Value.copy_(tensor, false);
                    loaded.Value = loaded.Value + 1;
                }
                else
                {
                    // Entries are prepended, so missing lists the newest problem first.
                    missing.Value = FSharpList<string>.Cons("param '" + paramSuffix + "' not found in encoder", missing.Value);
                }
            }
            else
            {
                missing.Value = FSharpList<string>.Cons("key '" + clipKey + "' not found in safetensors", missing.Value);
            }
        }
    }
}
