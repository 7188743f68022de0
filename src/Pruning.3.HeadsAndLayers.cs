using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;
using static Cyvivex.Types;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;

namespace Cyvivex;

public static partial class Pruning
{
    /// <summary>
    /// Reads the Fisher file of a FisherImportance criterion (the safetensors file `cyvivex
    /// fisher` writes: one tensor of per-element Fisher values per parameter, under the
    /// parameter's name). Other criteria give None.
    /// </summary>
    public static FSharpOption<TensorMap> loadFisherScores(PruningCriterion criterion)
    {
        if (criterion is not PruningCriterion.FisherImportance fisher)
            return null;
        var dict = Safetensors.LoadStateDict(fisher._fisherPath);
        return FSharpOption<TensorMap>.Some(MapModule.OfSeq(dict.Select(kv => Tuple.Create(kv.Key, kv.Value))));
    }

    /// <summary>The layer index of a "block{N}." key, or -1 for keys outside the blocks.</summary>
    internal static int blockIndexOf(string key)
    {
        var match = Startup.WeightTransfer.BlockPattern.Match(key);
        return match.Success && match.Index == 0 ? int.Parse(match.Groups[1].Value) : -1;
    }

    /// <summary>
    /// The importance of each attention head, most important first: the L2 norm of the head's
    /// rows of wQ and columns of wO, or, with Fisher values, their summed Fisher information.
    /// Layers without separate wQ/wO projections have no head scores.
    /// </summary>
    public static FSharpList<HeadImportance> computeHeadImportance(TensorMap stateDict, ModelConfig config, FSharpOption<TensorMap> fisher)
    {
        int headDim = config.EmbDim / config.NumHeads;
        var scores = new List<HeadImportance>();
        using (torch.no_grad())
        {
            for (int layer = 0; layer < config.NumLayers; layer++)
            {
                string q = $"block{layer}.attn.wQ.weight", o = $"block{layer}.attn.wO.weight";
                TensorMap source = fisher != null ? fisher.Value : stateDict;
                if (!source.ContainsKey(q) || !source.ContainsKey(o))
                    continue;
                for (int head = 0; head < config.NumHeads; head++)
                {
                    using var rows = source[q].narrow(0, head * headDim, headDim).to(torch.float32);
                    using var cols = source[o].narrow(1, head * headDim, headDim).to(torch.float32);
                    float score = fisher != null
                        ? (rows.sum() + cols.sum()).item<float>()
                        : (float)Math.Sqrt((rows.square().sum() + cols.square().sum()).item<float>());
                    scores.Add(new HeadImportance(layer, head, score));
                }
            }
        }
        return ListModule.OfSeq(scores.OrderByDescending(h => h.Score));
    }

    /// <summary>The model config with another layer count.</summary>
    internal static ModelConfig withNumLayers(ModelConfig c, int numLayers) =>
        new ModelConfig(c.VocabSize, c.ContextLength, c.EmbDim, c.NumHeads, c.NumKvHeads, numLayers, c.DropRate, c.QkvBias,
            c.RopeBase, c.WeightTying, c.FfnHiddenDim, c.NormType, c.ActivationType, c.MoeConfig, c.AdaptiveComputeConfig,
            c.QuantizationConfig, c.EvictionConfig, c.AttentionPattern, c.RopeScaling, c.AttentionType, c.MtpConfig,
            c.MultiResolutionConfig);

    /// <summary>
    /// Zeroes the given (layer, head) pairs: the head's rows of wQ (and of its bias) and its
    /// columns of wO, so the head contributes nothing. Shapes are kept, since every layer of
    /// the model has the same head count. Returns the new state dict and the number of
    /// parameters zeroed.
    /// </summary>
    public static Tuple<TensorMap, long> zeroHeads(TensorMap stateDict, ModelConfig config, FSharpList<Tuple<int, int>> heads)
    {
        int headDim = config.EmbDim / config.NumHeads;
        var result = stateDict;
        long zeroed = 0;
        using (torch.no_grad())
        {
            foreach (var group in heads.GroupBy(h => h.Item1))
            {
                foreach (var (key, dim) in new[] { ($"block{group.Key}.attn.wQ.weight", 0L), ($"block{group.Key}.attn.wQ.bias", 0L), ($"block{group.Key}.attn.wO.weight", 1L) })
                {
                    if (!result.ContainsKey(key))
                        continue;
                    var t = result[key].clone();
                    foreach (var (_, head) in group)
                    {
                        using var slice = t.narrow(dim, head * headDim, headDim);
                        slice.zero_();
                        zeroed += slice.numel();
                    }
                    result = result.Add(key, t);
                }
            }
        }
        return Tuple.Create(result, zeroed);
    }

    /// <summary>
    /// Drops the given blocks and renumbers the remaining ones densely in their order; keys
    /// outside the blocks are kept.
    /// </summary>
    public static TensorMap removeLayers(TensorMap stateDict, FSharpList<int> layers)
    {
        var removed = new HashSet<int>(layers);
        var result = MapModule.Empty<string, torch.Tensor>();
        foreach (var kv in stateDict)
        {
            int layer = blockIndexOf(kv.Key);
            if (layer < 0)
            {
                result = result.Add(kv.Key, kv.Value);
                continue;
            }
            if (removed.Contains(layer))
                continue;
            int target = layer - removed.Count(r => r < layer);
            result = result.Add($"block{target}." + kv.Key.Substring($"block{layer}.".Length), kv.Value);
        }
        return result;
    }

    /// <summary>
    /// Prunes a state dict: validates the targets against the config, then applies them in
    /// order. Heads are chosen over the whole model, least important first (magnitude, or Fisher
    /// information with the FisherImportance criterion); layers are removed as listed.
    /// </summary>
    public static FSharpResult<Tuple<PruningResult, long>, CyvivexError> pruneStateDict(
        PruningConfig pruningConfig, ModelConfig modelConfig, TensorMap stateDict)
    {
        var valid = validatePruningConfig(modelConfig, pruningConfig);
        if (valid.IsError)
            return FSharpResult<Tuple<PruningResult, long>, CyvivexError>.NewError(valid.ErrorValue);
        var fisher = loadFisherScores(pruningConfig.Criterion);
        var config = modelConfig;
        var dict = stateDict;
        var removedHeads = new List<Tuple<int, int>>();
        var removedLayers = new List<int>();
        long zeroed = 0;
        foreach (var target in pruningConfig.Targets)
        {
            if (target is PruningTarget.Heads heads)
            {
                var chosen = selectHeadsForPruning(computeHeadImportance(dict, config, fisher), null, heads.headsToRemove);
                var (next, count) = zeroHeads(dict, config, chosen);
                dict = next;
                zeroed += count;
                removedHeads.AddRange(chosen);
            }
            else
            {
                var layers = ListModule.OfSeq(((PruningTarget.Layers)target).layersToRemove.Distinct().OrderBy(l => l));
                dict = removeLayers(dict, layers);
                config = withNumLayers(config, config.NumLayers - layers.Length);
                removedLayers.AddRange(layers);
                // Fisher values are keyed by the original block numbers.
                fisher = fisher == null ? null : FSharpOption<TensorMap>.Some(removeLayers(fisher.Value, layers));
            }
        }
        var result = new PruningResult(modelConfig, config, ListModule.OfSeq(removedHeads), ListModule.OfSeq(removedLayers), dict);
        return FSharpResult<Tuple<PruningResult, long>, CyvivexError>.NewOk(Tuple.Create(result, zeroed));
    }
}
