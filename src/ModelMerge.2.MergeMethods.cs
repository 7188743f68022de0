using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;

namespace Cyvivex
{
    public static partial class ModelMerge
    {
        /// Apply TIES merging parameter by parameter across several delta maps. Each parameter of
        /// the first map is merged from the deltas of every map that holds it.
        public static TensorMap applyTies(FSharpList<TensorMap> deltas, float trimRatio)
        {
            if (deltas.IsEmpty) throw new Exception("applyTies requires at least one delta map");
            return MapTensors(deltas.Head, (key, _) =>
                tiesMerge(ListModule.OfSeq(deltas.Where(d => d.ContainsKey(key)).Select(d => d[key])), trimRatio));
        }

        /// EWC-masked delta: each element is damped by its normalized Fisher importance,
        /// delta × clamp(1 − λ·F, 0, 1). With λ = 1, a saturated Fisher of 1 keeps the base
        /// value and a Fisher of 0 lets the whole delta through.
        public static torch.Tensor applyEwcMaskedDelta(torch.Tensor delta, torch.Tensor fisher, float lambda)
        {
            using var scaled = fisher.to_type(delta.dtype).mul(lambda.ToScalar());
            using var mask = torch.ones_like(scaled).sub(scaled).clamp(0.0f.ToScalar(), 1.0f.ToScalar());
            return delta * mask;
        }

        /// DARE linear merge: DARE-drop each donor delta, then sum them weighted.
        public static torch.Tensor dareLinearMerge(FSharpList<torch.Tensor> deltas, float dropRate, FSharpList<float> weights, Random rng) =>
            Map2(deltas, weights, (d, w) => dareDrop(d, dropRate, rng, null).mul(w.ToScalar())).Aggregate((x, y) => x + y);

        /// Model Stock (Jang et al., 2024). The first tensor is the base, the rest fine-tuned
        /// donors (at most maxDonors of them are used). With θ the mean angle between the donor
        /// deltas, t = k·cosθ / (1 + (k − 1)·cosθ) and the result is t·mean(donors) + (1 − t)·base.
        /// With a single donor the donor is interpolated halfway.
        public static torch.Tensor modelStock(FSharpList<torch.Tensor> tensors, int maxDonors)
        {
            if (tensors.IsEmpty) throw new Exception("modelStock requires a base tensor");
            var baseTensor = tensors.Head;
            var donors = tensors.Tail.Take(Math.Max(1, maxDonors)).ToArray();
            if (donors.Length == 0)
                return baseTensor.clone();

            var deltas = donors.Select(d => (d - baseTensor).flatten()).ToArray();
            float cos;
            if (deltas.Length == 1)
            {
                cos = 1.0f;
            }
            else
            {
                var cosines = new System.Collections.Generic.List<float>();
                for (var i = 0; i < deltas.Length; i++)
                    for (var j = i + 1; j < deltas.Length; j++)
                        cosines.Add(torch.nn.functional.cosine_similarity(deltas[i].unsqueeze(0L), deltas[j].unsqueeze(0L), 1L, 1e-8).item<float>());
                cos = Math.Max(0.0f, cosines.Average());
            }
            foreach (var d in deltas) d.Dispose();

            var k = (float)donors.Length;
            var t = deltas.Length == 1 ? 0.5f : k * cos / (1.0f + (k - 1.0f) * cos);
            var mean = donors.Select(d => d.mul((1.0f / k).ToScalar())).Aggregate((x, y) => x + y);
            return mean.mul(t.ToScalar()) + baseTensor.mul((1.0f - t).ToScalar());
        }
    }
}
