/*
 * Pure functions over maps from parameter name to a flat float array. They compute sharpness-aware
 * perturbations, update Lookahead slow weights and stochastic weight averages, and copy parameter
 * values and gradients out of the model into such maps. In the perturbation path, extractGradients
 * feeds computeEpsilon or computeAdaptiveEpsilon, perturbWeights adds the result, and
 * restoreWeights later subtracts the same epsilon map. Every function returns a new map instead of
 * changing its arguments in place, so callers keep the previous state unless they replace it.
 */
using System;
using System.Linq;
using TorchSharp;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Map = Microsoft.FSharp.Collections.FSharpMap<string, float[]>;

namespace Cyvivex
{
    public static partial class Optimizer
    {
        public static partial class SamState
        {
            /// <summary>
            /// Scales every gradient array by rho divided by the value from globalGradNorm. For
            /// example, rho 0.05 and norm 2 give s = 0.025, so a gradient element of 4 becomes 0.1.
            /// </summary>
            public static Map computeEpsilon(float rho, Map grads)
            {
                var gNorm = globalGradNorm(grads);
                // A norm below 1e-12 gives all-zero arrays of matching lengths, so the
                // perturbation is a no-op and the division by a near-zero norm is avoided.
                return gNorm < 1e-12f
                    ? MapModule.Map(FuncConvert.FromFunc((string k, float[] g) => new float[g.Length]), grads)
                    : MapModule.Map(FuncConvert.FromFunc((string _, float[] g) => { var s = rho / gNorm; return g.Select(v => v * s).ToArray(); }), grads);
            }

            /// <summary>
            /// Same guard and scale as computeEpsilon, but each element is also weighted by the
            /// absolute value of the matching weight. For example, w = -2, g = 4 and s = 0.025 give
            /// 0.2.
            /// </summary>
            public static Map computeAdaptiveEpsilon(float rho, Map weights, Map grads)
            {
                var gNorm = globalGradNorm(grads);
                return gNorm < 1e-12f
                    ? MapModule.Map(FuncConvert.FromFunc((string k, float[] g) => new float[g.Length]), grads)
                    : MapModule.Map(FuncConvert.FromFunc((string key, float[] g) =>
                    {
                        var s = rho / gNorm;
                        var found = MapModule.TryFind(key, weights);
                        if (found != null)
                        {
                            var w = found.Value; var r = new float[g.Length]; for (int i = 0; i < g.Length; i++) r[i] = Math.Abs(w[i]) * g[i] * s; return r;
                        }
                        // Gradients whose key is absent from weights fall back to the plain
                        // non-adaptive scaling.
                        return g.Select(v => v * s).ToArray();
                    }), grads);
            }

            /// <summary>
            /// The result has exactly the keys of weights: epsilon entries with no matching weight
            /// are ignored, and weights with no epsilon entry are copied unchanged.
            /// </summary>
            public static Map perturbWeights(Map weights, Map epsilon) =>
                MapModule.Map(FuncConvert.FromFunc((string key, float[] w) =>
                {
                    var e = MapModule.TryFind(key, epsilon);
                    return e != null ? w.Select((x, i) => x + e.Value[i]).ToArray() : w.ToArray();
                }), weights);

            /// <summary>
            /// The inverse of perturbWeights. Given the same epsilon map, it returns the
            /// pre-perturbation values, up to float rounding.
            /// </summary>
            public static Map restoreWeights(Map weights, Map epsilon) =>
                MapModule.Map(FuncConvert.FromFunc((string key, float[] w) =>
                {
                    var e = MapModule.TryFind(key, epsilon);
                    return e != null ? w.Select((x, i) => x - e.Value[i]).ToArray() : w.ToArray();
                }), weights);

            /// <summary>
            /// Gradients are moved to CPU and flattened. Parameters whose grad is null, such as
            /// those not reached by the last backward pass, are left out of the map rather than
            /// given zero arrays.
            /// </summary>
            public static Map extractGradients(Model.CyvivexModel model)
            {
                return MapModule.OfSeq(SeqModule.Choose(
                    FuncConvert.FromFunc(((string, TorchSharp.Modules.Parameter) nv) =>
                    {
                        var g = nv.Item2.grad;
                        return g is not null
                            ? FSharpOption<Tuple<string, float[]>>.Some(Tuple.Create(nv.Item1, g.cpu().flatten().data<float>().ToArray()))
                            : FSharpOption<Tuple<string, float[]>>.None;
                    }),
                    model.named_parameters(true)));
            }
        }

        public static class LookaheadStateModule
        {
            public static LookaheadState empty { get; } = new LookaheadState(MapModule.Empty<string, float[]>(), 0);

            /// <summary>
            /// Slow weights start as element copies of the fast weights, so later in-place changes
            /// to the fast arrays do not alter them.
            /// </summary>
            public static LookaheadState initialise(Map fastWeights) =>
                new LookaheadState(MapModule.Map(FuncConvert.FromFunc((string _, float[] v) => v.ToArray()), fastWeights), 0);

            /// <summary>
            /// Moves each slow weight a fraction alpha toward its fast counterpart. For example,
            /// alpha 0.5, slow 1 and fast 3 give 2. Keys missing from fastWeights keep their old
            /// slow array, keys only in fastWeights are not added, and the step counter resets to
            /// 0.
            /// </summary>
            public static LookaheadState sync(float alpha, Map fastWeights, LookaheadState state) =>
                new LookaheadState(
                    MapModule.Map(FuncConvert.FromFunc((string key, float[] slowVals) =>
                    {
                        var fastVals = MapModule.TryFind(key, fastWeights);
                        return fastVals != null
                            ? slowVals.Select((s, i) => s + alpha * (fastVals.Value[i] - s)).ToArray()
                            : slowVals;
                    }), state.SlowWeights),
                    0);
        }

        public static class SwaStateModule
        {
            public static SwaState empty { get; } = new SwaState(MapModule.Empty<string, float[]>(), 0);

            /// <summary>
            /// Incremental mean: with n snapshots including this one, avg += (new - avg) / n. For
            /// example, an average of 2 over one snapshot plus a new value of 4 gives n = 2 and 3.
            /// Keys appearing for the first time start from a copy of the new values. The output
            /// keys follow weights, so keys only in the old average are dropped.
            /// </summary>
            public static SwaState accumulate(Map weights, SwaState state)
            {
                var n = state.SnapshotCount + 1;
                return new SwaState(
                    MapModule.Map(FuncConvert.FromFunc((string key, float[] newVals) =>
                    {
                        var prevAvg = MapModule.TryFind(key, state.AveragedWeights);
                        return prevAvg != null
                            ? prevAvg.Value.Select((a, i) => a + (newVals[i] - a) / n).ToArray()
                            : newVals.ToArray();
                    }), weights),
                    n);
            }
        }

        public static class Int8Moments
        {
            /// <summary>
            /// Views any tensor as a 2-D matrix and returns the original shape so it can be
            /// restored. A scalar or 1-D tensor becomes one row, and a shape such as [4, 3, 5]
            /// keeps its first dimension and becomes [4, 15].
            /// </summary>
            internal static Tuple<torch.Tensor, long[]> toMatrix2d(torch.Tensor t)
            {
                var shape = t.shape;
                var total = t.numel();
                var mat = shape.Length switch
                {
                    2 => t.contiguous(),
                    < 2 => t.reshape(1L, total),
                    _ => t.reshape(shape[0], total / shape[0])
                };
                return Tuple.Create(mat, shape);
            }

            /// <summary>
            /// Rows and columns are read from the packed data, which is expected to be 2-D like the
            /// output of toMatrix2d.
            /// </summary>
            public static long rows(PackedInt8Tensor p) => p.QData.shape[0];
            public static long cols(PackedInt8Tensor p) => p.QData.shape[1];
        }

        public static class Bridge
        {
            /// Extract all named parameters into a Map
            public static Map extractWeights(Model.CyvivexModel model)
            {
                // Unlike extractGradients, this includes every parameter, copied to CPU and
                // flattened, whether or not it has a gradient.
                return MapModule.OfSeq(
                    model.named_parameters(true).Select(nv => Tuple.Create(
                        nv.Item1,
                        nv.Item2.cpu().flatten().data<float>().ToArray())));
            }
        }
    }
}
