/*
 * Data records and setup code for the optimizers. PackedInt8Tensor holds an int8 matrix with its
 * scale and original shape. Int8ParamState pairs a parameter with packed first and second moments,
 * and Int8AdamWState groups those per-parameter states with a step counter and settings. SwaState
 * and LookaheadState are immutable snapshots that the state-module functions replace on each
 * update. Dispatcher turns optional command-line strings into an optimizer configuration and
 * builds a TorchSharp AdamW whose weight decay applies only to the parameters that shouldDecay
 * selects.
 */
using System;
using System.Collections;
using System.Linq;
using TorchSharp;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Cyvivex
{
    public static partial class Optimizer
    {
        // ====================================================================
        // 1. Packed Int8 Tensor
        // ====================================================================
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class PackedInt8Tensor : IEquatable<PackedInt8Tensor>
        {
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public TorchSharp.torch.Tensor QData { get; }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public TorchSharp.torch.Tensor Scale { get; }
            /// <summary>
            /// Nullable, so a packed tensor may carry no shape to restore.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public long[]? OriginalShape { get; }

            public PackedInt8Tensor(TorchSharp.torch.Tensor qData, TorchSharp.torch.Tensor scale, long[]? originalShape)
            {
                QData = qData;
                Scale = scale;
                OriginalShape = originalShape;
            }

            /// <summary>
            /// Text comes from F# structured formatting with the %+A specifier, which prints the
            /// record's field names and values.
            /// </summary>
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PackedInt8Tensor, string>>(
                    new PrintfFormat<FSharpFunc<PackedInt8Tensor, string>, Unit, string, string, PackedInt8Tensor>("%+A")).Invoke(this);
            /// <summary>
            /// The shape array is hashed and compared element by element, so two distinct arrays
            /// with the same dimensions count as equal. The two tensors go through their default
            /// object hash and object.Equals instead.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(StructuralComparisons.StructuralEqualityComparer.GetHashCode(OriginalShape), Scale, QData);
            public bool Equals(PackedInt8Tensor? obj) =>
                obj != null && object.Equals(QData, obj.QData) && object.Equals(Scale, obj.Scale) && StructuralComparisons.StructuralEqualityComparer.Equals(OriginalShape, obj.OriginalShape);
            public override bool Equals(object? obj) => obj is PackedInt8Tensor p && Equals(p);
        }

        // ====================================================================
        // 2. Int8 AdamW Optimizer
        // ====================================================================

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Int8ParamState : IEquatable<Int8ParamState>
        {
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public string Name { get; }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public TorchSharp.torch.Tensor Param { get; }
            /// <summary>
            /// M and V are settable, so an update step can swap in newly packed moments without
            /// rebuilding the parameter state.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public PackedInt8Tensor M { get; set; }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public PackedInt8Tensor V { get; set; }
            /// <summary>
            /// Marks whether weight decay applies to this parameter.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public bool Decay { get; }

            public Int8ParamState(string name, TorchSharp.torch.Tensor param, PackedInt8Tensor m, PackedInt8Tensor v, bool decay)
            {
                Name = name;
                Param = param;
                M = m;
                V = v;
                Decay = decay;
            }

            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Int8ParamState, string>>(
                    new PrintfFormat<FSharpFunc<Int8ParamState, string>, Unit, string, string, Int8ParamState>("%+A")).Invoke(this);
            public override int GetHashCode() => HashCode.Combine(Name, Param, M, V, Decay);
            public bool Equals(Int8ParamState? obj) => obj != null && Name == obj.Name && object.Equals(Param, obj.Param) && M.Equals(obj.M) && V.Equals(obj.V) && Decay == obj.Decay;
            public override bool Equals(object? obj) => obj is Int8ParamState p && Equals(p);
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Int8AdamWState : IEquatable<Int8AdamWState>
        {
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpList<Int8ParamState> ParamStates { get; }
            /// <summary>
            /// Settable so the step count can advance in place on the same state object.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int Step { get; set; }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public Types.AdamWParams Params { get; }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public Types.Int8MomentConfig Config { get; }

            public Int8AdamWState(FSharpList<Int8ParamState> paramStates, int step, Types.AdamWParams @params, Types.Int8MomentConfig config)
            {
                ParamStates = paramStates;
                Step = step;
                Params = @params;
                Config = config;
            }

            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Int8AdamWState, string>>(
                    new PrintfFormat<FSharpFunc<Int8AdamWState, string>, Unit, string, string, Int8AdamWState>("%+A")).Invoke(this);
            public override int GetHashCode() => HashCode.Combine(Config, Params, Step, ParamStates);
            /// <summary>
            /// Equality also requires the same list of parameter states, compared through each
            /// Int8ParamState's own Equals.
            /// </summary>
            public bool Equals(Int8AdamWState? obj) => obj != null && ParamStates.Equals(obj.ParamStates) && Step == obj.Step && Params.Equals(obj.Params) && Config.Equals(obj.Config);
            public override bool Equals(object? obj) => obj is Int8AdamWState p && Equals(p);
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class SwaState : IEquatable<SwaState>, IComparable<SwaState>, IComparable
        {
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpMap<string, float[]> AveragedWeights { get; }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int SnapshotCount { get; }

            public SwaState(FSharpMap<string, float[]> averagedWeights, int snapshotCount)
            {
                AveragedWeights = averagedWeights;
                SnapshotCount = snapshotCount;
            }

            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SwaState, string>>(
                    new PrintfFormat<FSharpFunc<SwaState, string>, Unit, string, string, SwaState>("%+A")).Invoke(this);
            /// <summary>
            /// Orders first by the averaged-weights map's own IComparable comparison and only then
            /// by snapshot count. Any instance sorts after null.
            /// </summary>
            public int CompareTo(SwaState? obj)
            {
                if (obj == null) return 1;
                var c = ((IComparable)AveragedWeights).CompareTo(obj.AveragedWeights);
                return c != 0 ? c : SnapshotCount.CompareTo(obj.SnapshotCount);
            }
            /// <summary>
            /// The cast means an argument of another type throws InvalidCastException instead of
            /// returning a result.
            /// </summary>
            public int CompareTo(object? obj) => CompareTo((SwaState?)obj);
            public override int GetHashCode() => HashCode.Combine(SnapshotCount, AveragedWeights);
            public bool Equals(SwaState? obj) => obj != null && AveragedWeights.Equals(obj.AveragedWeights) && SnapshotCount == obj.SnapshotCount;
            public override bool Equals(object? obj) => obj is SwaState s && Equals(s);
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class LookaheadState : IEquatable<LookaheadState>, IComparable<LookaheadState>, IComparable
        {
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public FSharpMap<string, float[]> SlowWeights { get; }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int StepsSinceSync { get; }

            public LookaheadState(FSharpMap<string, float[]> slowWeights, int stepsSinceSync)
            {
                SlowWeights = slowWeights;
                StepsSinceSync = stepsSinceSync;
            }

            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LookaheadState, string>>(
                    new PrintfFormat<FSharpFunc<LookaheadState, string>, Unit, string, string, LookaheadState>("%+A")).Invoke(this);
            /// <summary>
            /// Same ordering rule as SwaState: slow weights first, then steps since sync, and null
            /// sorts first.
            /// </summary>
            public int CompareTo(LookaheadState? obj)
            {
                if (obj == null) return 1;
                var c = ((IComparable)SlowWeights).CompareTo(obj.SlowWeights);
                return c != 0 ? c : StepsSinceSync.CompareTo(obj.StepsSinceSync);
            }
            public int CompareTo(object? obj) => CompareTo((LookaheadState?)obj);
            public override int GetHashCode() => HashCode.Combine(StepsSinceSync, SlowWeights);
            public bool Equals(LookaheadState? obj) => obj != null && SlowWeights.Equals(obj.SlowWeights) && StepsSinceSync == obj.StepsSinceSync;
            public override bool Equals(object? obj) => obj is LookaheadState s && Equals(s);
        }

        public static partial class Dispatcher
        {
            /// <summary>
            /// Each named parameter goes into exactly one of two AdamW groups, according to
            /// shouldDecay on its name. Both groups share the learning rate and betas from p, but
            /// only the first uses p.WeightDecay.
            /// </summary>
            public static TorchSharp.Modules.AdamW createAdamWFromConfig(Model.CyvivexModel model, Types.AdamWParams p)
            {
                // The parameter list is materialised once so both filters see the same sequence.
                var allParams = model.named_parameters(true).ToArray();
                var decayParams = allParams.Where(nv => shouldDecay(nv.Item1)).Select(nv => nv.Item2).ToArray();
                var noDecayParams = allParams.Where(nv => !shouldDecay(nv.Item1)).Select(nv => nv.Item2).ToArray();

                // The second group sets weight_decay to 0 explicitly, so its parameters are never
                // decayed, whatever AdamW's default would be.
                var paramGroups = new TorchSharp.Modules.AdamW.ParamGroup[]
                {
                    new TorchSharp.Modules.AdamW.ParamGroup(decayParams, new TorchSharp.Modules.AdamW.Options {
                        LearningRate = p.LR, weight_decay = p.WeightDecay, beta1 = p.Beta1, beta2 = p.Beta2
                    }),
                    new TorchSharp.Modules.AdamW.ParamGroup(noDecayParams, new TorchSharp.Modules.AdamW.Options {
                        LearningRate = p.LR, weight_decay = 0.0, beta1 = p.Beta1, beta2 = p.Beta2
                    })
                };

                return TorchSharp.torch.optim.AdamW(paramGroups);
            }

            public static Types.OptimizerConfig parseOptimizerArgs(
                Microsoft.FSharp.Core.FSharpOption<string> optimizerOpt,
                Microsoft.FSharp.Core.FSharpOption<string> swaStartOpt,
                Microsoft.FSharp.Core.FSharpOption<string> swaLROpt,
                Microsoft.FSharp.Core.FSharpOption<string> annealEpOpt,
                Microsoft.FSharp.Core.FSharpOption<string> laKOpt,
                Microsoft.FSharp.Core.FSharpOption<string> laAlphaOpt,
                Microsoft.FSharp.Core.FSharpOption<string> samRhoOpt,
                Microsoft.FSharp.Core.FSharpOption<string> samAdaptiveOpt,
                Types.AdamWParams baseAdamW)
            {
                // An F# None arrives as null, so the null-conditional chain falls back to "adamw".
                // Lower-casing makes names such as "SAM" and "Sam" match too.
                string optName = optimizerOpt?.Value?.ToLowerInvariant() ?? "adamw";

                switch (optName)
                {
                    case "sam":
                        // Rho defaults to 0.05 and adaptive scaling defaults to off. The inner
                        // optimizer is always plain AdamW built from baseAdamW.
                        float rho = parseFloatOrDefault(samRhoOpt, 0.05f);
                        bool adaptive = parseBoolOrDefault(samAdaptiveOpt, false);
                        return Types.OptimizerConfig.NewSAM(new Types.SamParams(rho, Types.OptimizerConfig.NewAdamW(baseAdamW), adaptive));

                    case "swa":
                        // The SWA defaults are start 0.75, learning rate 0.05 and 5 annealing
                        // epochs, with cosine annealing fixed. This config does not carry
                        // baseAdamW.
                        return Types.OptimizerConfig.NewSWA(new Types.SwaParams(parseFloatOrDefault(swaStartOpt, 0.75f), parseFloatOrDefault(swaLROpt, 0.05f),
                            parseIntOrDefault(annealEpOpt, 5), Types.AnnealStrategy.CosineAnnealing));

                    case "lookahead":
                        // The sync period defaults to 5 and alpha defaults to 0.5, wrapping a
                        // plain AdamW built from baseAdamW.
                        int laK = parseIntOrDefault(laKOpt, 5);
                        float laAlpha = parseFloatOrDefault(laAlphaOpt, 0.5f);
                        return Types.OptimizerConfig.NewLookahead(new Types.LookaheadParams(laK, laAlpha, Types.OptimizerConfig.NewAdamW(baseAdamW)));

                    // Any unrecognised name, including "adamw" itself, yields plain AdamW with the
                    // base settings.
                    default:
                        return Types.OptimizerConfig.NewAdamW(baseAdamW);
                }
            }

            /// <summary>
            /// Parsing uses the invariant culture, so "0.05" reads the same under any locale.
            /// Malformed text throws FormatException instead of falling back to the default.
            /// </summary>
            internal static float parseFloatOrDefault(Microsoft.FSharp.Core.FSharpOption<string> s, float def) =>
                s != null ? float.Parse(s.Value, System.Globalization.CultureInfo.InvariantCulture) : def;
            /// <summary>
            /// Only a missing option yields the default. Present but non-numeric text throws, and
            /// int.Parse follows the current culture.
            /// </summary>
            internal static int parseIntOrDefault(Microsoft.FSharp.Core.FSharpOption<string> s, int def) =>
                s != null ? int.Parse(s.Value) : def;
            /// <summary>
            /// bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace.
            /// Text such as "1" or "yes" throws FormatException.
            /// </summary>
            internal static bool parseBoolOrDefault(Microsoft.FSharp.Core.FSharpOption<string> s, bool def) =>
                s != null ? bool.Parse(s.Value) : def;
        }
    }
}
