using System;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    /// Reads donor language model weights and maps them onto the tensors of a Cyvivex model.
    ///
    /// Cyvivex block names differ from HuggingFace naming conventions. For example, Cyvivex's per-layer
    /// projection weights follow the pattern "block{N}.attn.wQ.weight", while Phi-3's equivalent for
    /// layer N is "model.layers.{N}.self_attn.qkv_proj.weight" (fused). A key mapping table resolves
    /// these differences before each tensor is looked up in the donor state dictionary.
    public static partial class WeightTransfer
    {
        /// Build the Phi-3-to-Cyvivex donor key mapping for a model with the given layer count.
        ///
        /// Maps Phi-3's fused qkv_proj to Cyvivex's fused QKV projection ("block{N}.attn.qkv_fused"),
        /// o_proj to "attn.wO.weight", the fused gate_up_proj to "ffn.gate_up_fused" and down_proj
        /// to "ffn.swigluDown.weight".
        internal static FSharpMap<string, string> buildPhi3KeyMap(int numLayers)
        {
            // FSharpMap is immutable. Add returns a new map, which must be reassigned, and it
            // replaces any existing entry with the same key.
            var m = MapModule.Empty<string, string>();

            for (int n = 0; n < numLayers; n++)
            {
                // Attention: Phi-3 fused QKV → Cyvivex fused QKV
                m = m.Add($"model.layers.{n}.self_attn.qkv_proj.weight", $"block{n}.attn.qkv_fused");
                // Phi-3 has no separate K or V weights. Both live inside qkv_proj above.
                m = m.Add($"model.layers.{n}.self_attn.o_proj.weight",   $"block{n}.attn.wO.weight");

                // Feed-forward: Phi-3 fused gate+up + down → Cyvivex fused gate_up + down
                m = m.Add($"model.layers.{n}.mlp.gate_up_proj.weight", $"block{n}.ffn.gate_up_fused");
                m = m.Add($"model.layers.{n}.mlp.down_proj.weight",    $"block{n}.ffn.swigluDown.weight");

                // Layer norms
                m = m.Add($"model.layers.{n}.input_layernorm.weight",          $"block{n}.norm1.weight");
                m = m.Add($"model.layers.{n}.post_attention_layernorm.weight", $"block{n}.norm2.weight");
            }

            // Embedding + output heads
            m = m.Add("model.norm.weight",    "finalNorm.weight");
            m = m.Add("model.embed_tokens.weight", "tokenEmbedding.weight")
                 .Add("lm_head.weight",           "lmHead.weight");

            return m;
        }

        /// Build the LLaMA-3-to-Cyvivex donor key mapping for a model with the given layer count.
        ///
        /// Maps LLaMA's separate q/k/v/o projections to Cyvivex's wQ, wK, wV and wO tensors and
        /// gate_proj/up_proj/down_proj to swigluGate, swigluUp and swigluDown.
        internal static FSharpMap<string, string> buildLLaMA3KeyMap(int numLayers)
        {
            var m = MapModule.Empty<string, string>();

            for (int n = 0; n < numLayers; n++)
            {
                // Attention: separate Q, K, V projections
                m = m.Add($"model.layers.{n}.self_attn.q_proj.weight", $"block{n}.attn.wQ.weight");
                m = m.Add($"model.layers.{n}.self_attn.k_proj.weight", $"block{n}.attn.wK.weight");
                m = m.Add($"model.layers.{n}.self_attn.v_proj.weight", $"block{n}.attn.wV.weight");
                m = m.Add($"model.layers.{n}.self_attn.o_proj.weight", $"block{n}.attn.wO.weight");

                // Feed-forward
                m = m.Add($"model.layers.{n}.mlp.gate_proj.weight", $"block{n}.ffn.swigluGate.weight");
                m = m.Add($"model.layers.{n}.mlp.up_proj.weight",   $"block{n}.ffn.swigluUp.weight");
                m = m.Add($"model.layers.{n}.mlp.down_proj.weight", $"block{n}.ffn.swigluDown.weight");

                // Layer norms
                m = m.Add($"model.layers.{n}.input_layernorm.weight",          $"block{n}.norm1.weight");
                m = m.Add($"model.layers.{n}.post_attention_layernorm.weight", $"block{n}.norm2.weight");
            }

            // Embedding + output heads
            m = m.Add("model.norm.weight",    "finalNorm.weight");
            m = m.Add("model.embed_tokens.weight", "tokenEmbedding.weight")
                 .Add("lm_head.weight",           "lmHead.weight");

            return m;
        }

        /// Build the DeepSeek V3 dense-to-Cyvivex donor key mapping for a model with the given layer count.
        ///
        /// Maps DeepSeek's gate_proj/up_proj to swigluGate and swigluUp, down_proj to swigluDown,
        /// and the per-layer and final norms.
        internal static FSharpMap<string, string> buildDeepSeekV3DenseKeyMap(int numLayers)
        {
            var m = MapModule.Empty<string, string>();

            for (int n = 0; n < numLayers; n++)
            {
                m = m.Add($"model.layers.{n}.mlp.gate_proj.weight", $"block{n}.ffn.swigluGate.weight");
                m = m.Add($"model.layers.{n}.mlp.up_proj.weight",   $"block{n}.ffn.swigluUp.weight");
                m = m.Add($"model.layers.{n}.mlp.down_proj.weight", $"block{n}.ffn.swigluDown.weight");
                m = m.Add($"model.layers.{n}.input_layernorm.weight",          $"block{n}.norm1.weight");
                m = m.Add($"model.layers.{n}.post_attention_layernorm.weight", $"block{n}.norm2.weight");
            }

            // This map has no attention, embedding or head entries, so those donor tensors are not
            // transferred through it.
            m = m.Add("model.norm.weight",    "finalNorm.weight");

            return m;
        }

        /// Map routed expert weights of a DeepSeek V3 MoE donor layer onto Cyvivex expert slots.
        ///
        /// Takes a subset of expert IDs from the donor and maps each to a Cyvivex expert.
        /// Each Cyvivex expert receives the corresponding donor expert's gate_proj, up_proj, and
        /// down_proj weights as its SwiGLU components — no merging or averaging.
        public static FSharpMap<string, string> extractRoutedExpertKeys(int donorLayer, int cyvivexLayer, int[] selectedExperts)
        {
            var m = MapModule.Empty<string, string>();

            // An empty selection yields an empty map.
            for (int i = 0; i < selectedExperts.Length; i++)
            {
                int donorEid = selectedExperts[i];
                // For example, selectedExperts [5, 17] fills expert1 from donor expert 5 and
                // expert2 from donor expert 17. The map is keyed by donor name, so a repeated
                // donor ID keeps only its last Cyvivex slot.
                int cyvivexEid = i + 1;  // 1-indexed per Cyvivex convention

                // Each Cyvivex expert receives one donor expert's gate/up/down weights
                m = m.Add($"model.layers.{donorLayer}.mlp.experts.{donorEid}.gate_proj.weight", $"block{cyvivexLayer}.moe.expert{cyvivexEid}.swigluGate.weight");
                m = m.Add($"model.layers.{donorLayer}.mlp.experts.{donorEid}.up_proj.weight",   $"block{cyvivexLayer}.moe.expert{cyvivexEid}.swigluUp.weight");
                m = m.Add($"model.layers.{donorLayer}.mlp.experts.{donorEid}.down_proj.weight", $"block{cyvivexLayer}.moe.expert{cyvivexEid}.swigluDown.weight");
            }

            return m;
        }

        /// Resolve a donor key mapping to a concrete donor→Cyvivex key-name map.
        public static FSharpMap<string, string> buildKeyMap(DonorKeyMapping mapping, int numLayers)
        {
            switch (mapping)
            {
                // The data-carrying cases are matched first. The tag switch below handles the
                // remaining cases.
                case DonorKeyMapping.DeepSeekV3MoEMapping moeMapping:
                    return buildDeepSeekV3MoEKeyMap(moeMapping.item, numLayers, numLayers);
                case DonorKeyMapping.CustomMapping customMapping:
                    // A custom map is returned as given, and numLayers plays no part in it.
                    return customMapping._map;
            }

            switch (mapping.Tag)
            {
                case DonorKeyMapping.Tags.LLaMA3:
                    return buildLLaMA3KeyMap(numLayers);
                case DonorKeyMapping.Tags.Gemma3:
                    return buildGemma3KeyMap(numLayers);
                case DonorKeyMapping.Tags.DeepSeekV3Dense:
                    return buildDeepSeekV3DenseKeyMap(numLayers);
                // Any tag not listed above gets the Phi-3 map.
                default:
                    return buildPhi3KeyMap(numLayers);
            }
        }

        /// Resolves a layer mapping strategy into a concrete donor-to-Cyvivex layer index function
        /// (validated against the donor/target layer counts) and returns the donor→Cyvivex key-name
        /// map with each layer key moved to its target block. Donor layers without a target are
        /// dropped; embedding, final norm and head keys are kept unchanged.
        public static FSharpResult<FSharpMap<string, string>, Types.CyvivexError> buildMappedKeyMap(
            DonorKeyMapping mapping,
            LayerMappingStrategy strategy,
            int donorLayers,
            int targetLayers)
        {
            var layerResult = computeLayerMapping(strategy, donorLayers, targetLayers);
            if (layerResult.IsError)
                return FSharpResult<FSharpMap<string, string>, Types.CyvivexError>.NewError(layerResult.ErrorValue);

            var layerFn = layerResult.ResultValue;

            // Build the base key-name map from the donor mapping template
            var baseMap = buildKeyMap(mapping, donorLayers);

            // Fold builds a new immutable map, and baseMap is left untouched.
            var remapped = MapModule.Fold(
                FuncConvert.FromFunc<FSharpMap<string, string>, string, string, FSharpMap<string, string>>(
                    (acc, donorKey, cyvivexKey) =>
                    {
                        const string layerPrefix = "model.layers.";
                        // Ordinal comparison keeps the prefix test independent of culture.
                        if (!donorKey.StartsWith(layerPrefix, StringComparison.Ordinal))
                            // Embedding, final norm or head key — kept unchanged
                            return acc.Add(donorKey, cyvivexKey);

                        var rest = donorKey.Substring(layerPrefix.Length);
                        var dot = rest.IndexOf('.');
                        // A layer segment that is not an integer leaves the key unchanged rather
                        // than dropping it.
                        if (dot < 0 || !int.TryParse(rest.Substring(0, dot), out var layerIdx))
                            return acc.Add(donorKey, cyvivexKey);

                        var target = layerFn.Invoke(layerIdx);
                        // A donor layer with no target loses all of its keys, so none of its
                        // tensors are transferred.
                        if (target.IsNone)
                            // Donor layer not in mapping — drop it
                            return acc;

                        // Re-anchor the Cyvivex key: "block{donor}." → "block{target}."
                        var donorBlockPrefix = $"block{layerIdx}.";
                        // The trailing dot in the prefix stops "block1." from matching "block10.".
                        // For example, donor layer 10 mapped to target 3 turns
                        // "block10.attn.wO.weight" into "block3.attn.wO.weight".
                        var newCyvivexKey = cyvivexKey.StartsWith(donorBlockPrefix, StringComparison.Ordinal)
                            ? $"block{target.Value}." + cyvivexKey.Substring(donorBlockPrefix.Length)
                            : cyvivexKey;
                        // Keys stay donor names, so two donor layers sent to the same target block
                        // never overwrite each other here. Both entries keep the same Cyvivex name.
                        return acc.Add(donorKey, newCyvivexKey);
                    }),
                MapModule.Empty<string, string>(),
                baseMap);

            return FSharpResult<FSharpMap<string, string>, Types.CyvivexError>.NewOk(remapped);
        }

        /// Describe how a donor layer-mapping strategy resolves each donor index.
        ///
        /// Used for verbose extraction logs: prints one line per donor layer showing where it
        /// maps to, followed by a count of donor layers that have no target.
        public static string describeLayerMapping(FSharpFunc<int, FSharpValueOption<int>> mapping, int donorLayers)
        {
            var sb = new StringBuilder();
            int skipped = 0;
            // With zero donor layers the result is an empty string.
            for (int i = 0; i < donorLayers; i++)
            {
                var target = mapping.Invoke(i);
                if (target.IsSome)
                    sb.AppendLine($"  donor {i} → target {target.Value}");
                else
                    skipped++;
            }
            if (skipped > 0) sb.AppendLine($"  ({skipped} donor layers skipped)");
            return sb.ToString();
        }

        /// Whether a Cyvivex key passes a <c>LayerFilter</c>.
        ///
        /// NonEmbedding rejects the token embedding and LM head; Custom keeps only keys that
        /// start with one of its include patterns; every other filter passes all keys.
        public static bool passesFilter(Types.LayerFilter filter, string cyvivexKey)
        {
            if (filter is Types.LayerFilter._NonEmbedding)
                return !(cyvivexKey.StartsWith("tokenEmbedding") || cyvivexKey.StartsWith("lmHead"));

            if (filter is Types.LayerFilter.Custom custom)
                return ListModule.Exists(FuncConvert.FromFunc<string, bool>(pat => cyvivexKey.StartsWith(pat)), custom._include);

            return true;
        }

        /// Adapt a single donor tensor to a target Cyvivex tensor shape.
        ///
        /// Adaptation rules (applied in order, first match wins):
        /// 1. Differing rank → returns error (requires manual mapping).
        /// 2. Identical shape → return an owned copy.
        /// 3. Matching rank, differing dims: slice to target by truncating trailing indices in each
        ///    dim; a donor dim smaller than the target is an error.
        public static FSharpResult<torch.Tensor, Types.CyvivexError> adaptDonorTensor(torch.Tensor donor, long[] targetShape)
        {
            long[] donorShape = donor.shape.ToArray();

            // Rank mismatch → error
            if (donorShape.Length != targetShape.Length)
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(Types.CyvivexError.NewDonorShapeMismatch("adaptDonorTensor", targetShape, donorShape));

            // Identical shape → return a clean copy
            if (donorShape.SequenceEqual(targetShape))
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewOk(donor.clone());

            // Matching rank but some dims differ: a donor dim cannot be grown to its target.
            bool tooSmall = ArrayModule.Exists2(FuncConvert.FromFunc<long, long, bool>((d, t) => d < t), donorShape, targetShape);
            if (tooSmall)
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(Types.CyvivexError.NewDonorShapeMismatch("adaptDonorTensor", targetShape, donorShape));

            // Slice each dimension down to its target slot.
            var sliced = donor;
            // Track which tensors we allocated so we can dispose intermediates
            // without ever disposing the caller-owned donor.
            bool slicedAllocated = false;
            for (int i = 0; i < donorShape.Length; i++)
            {
                if (donorShape[i] > targetShape[i])
                {
                    // Keeps the leading indices of dim i. For example, donor [4096, 3072] with
                    // target [2048, 3072] keeps rows 0 to 2047 and all columns.
                    var next = sliced.slice(i, 0L, targetShape[i], 1L);
                    // On the first slice the source is the caller's donor, and slicedAllocated is
                    // still false, so the donor itself is never disposed here.
                    if (slicedAllocated) sliced.Dispose();
                    sliced = next;
                    slicedAllocated = true;
                }
            }
            // Materialise the sliced view as a contiguous, independently owned tensor.
            var contiguousSliced = sliced.contiguous();
            // The shapes differ and no donor dim is smaller, so at least one dim was sliced and
            // the result is a view of the donor. The clone gives the caller a tensor with its own
            // storage that outlives the donor.
            var result = contiguousSliced.clone();
            if (!ReferenceEquals(contiguousSliced, sliced) && !ReferenceEquals(contiguousSliced, donor)) contiguousSliced.Dispose();
            if (slicedAllocated) sliced.Dispose();
            return FSharpResult<torch.Tensor, Types.CyvivexError>.NewOk(result);
        }

        /// Move a tensor to a target device, disposing the source if the two differ.
        ///
        /// TorchSharp's <c>Tensor.to(Device, ...)</c> returns <c>this</c> when the tensor is
        /// already on the target device, so disposing unconditionally would corrupt the result.
        /// Identity-comparing against <paramref name="source"/> is the correct guard.
        ///
        /// Callers retain ownership of the returned tensor if the device already matched (no clone),
        /// and inherit a new owned tensor followed by disposal of the source if a move occurred.
        internal static torch.Tensor moveToDevice(torch.Device device, torch.Tensor source)
        {
            var result = source.to(device, false, false, false);
            // After a move the source handle is disposed, so callers must use only the returned
            // tensor.
            if (!ReferenceEquals(result, source))
                source.Dispose();
            return result;
        }
    }
}
