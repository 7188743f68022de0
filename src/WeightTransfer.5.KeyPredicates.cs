/*
 * Supplies F# function objects for picking tensors out of (name, tensor) data and for ordering
 * scored indices. One function pulls a block number from a tensor name. The predicates test a name
 * for a specific block0 attention, feed-forward or norm parameter, or for the lmHead weight. A
 * comparer orders (index, score) pairs by descending score. Each class is stateless and exposed
 * through a static Instance, so every caller shares one object.
 */
namespace Cyvivex {
    public static partial class WeightTransfer {
        internal sealed partial class BlockIndexOf : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, TorchSharp.torch.Tensor>, Microsoft.FSharp.Core.FSharpOption<int>> {
            /// <summary>
            /// Only the name half of the pair is read. The first capture group of regExBlockPattrn
            /// is parsed as an int, and ParseInt32 throws if that text does not fit an int.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpOption<int> Invoke(System.Tuple<string, TorchSharp.torch.Tensor> tupledArg) {
                string name = tupledArg.Item1;
                System.Text.RegularExpressions.Match match = WeightTransfer.regExBlockPattrn.Match(name);
                if (match.Success) {
                    return Microsoft.FSharp.Core.FSharpOption<int>.Some(Microsoft.FSharp.Core.LanguagePrimitives.ParseInt32(match.Groups[1].Value));
                }
                // A null FSharpOption is how F# represents None, so names without a block match
                // come back as None.
                return null;
            }
            /// <summary>
            /// Shared singleton; the class holds no state, so reuse across callers needs no
            /// locking.
            /// </summary>
            internal static readonly WeightTransfer.BlockIndexOf Instance = new WeightTransfer.BlockIndexOf();
        }
        [System.Serializable]
        internal sealed class IsBlock0QueryWeight : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, TorchSharp.torch.Tensor, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsBlock0QueryWeight() {
            }
            public override bool Invoke(string k, TorchSharp.torch.Tensor tensor) {
                // Contains matches block0 anywhere, so a name such as block01.attn.wQ.weight
                // passes this test as well as block0 itself.
                if (k.Contains("block0")) {
                    return k.EndsWith("attn.wQ.weight");
                }
                return false;
            }
            internal static readonly WeightTransfer.IsBlock0QueryWeight Instance = new WeightTransfer.IsBlock0QueryWeight();
        }
        [System.Serializable]
        internal sealed class IsBlock0KeyWeight : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, TorchSharp.torch.Tensor, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsBlock0KeyWeight() {
            }
            public override bool Invoke(string k, TorchSharp.torch.Tensor tensor) {
                // Same block0 substring rule as the query predicate, with the wK suffix in place
                // of wQ.
                if (k.Contains("block0")) {
                    return k.EndsWith("attn.wK.weight");
                }
                return false;
            }
            internal static readonly WeightTransfer.IsBlock0KeyWeight Instance = new WeightTransfer.IsBlock0KeyWeight();
        }
        [System.Serializable]
        internal sealed class IsBlock0SwigluUpWeight : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, TorchSharp.torch.Tensor, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsBlock0SwigluUpWeight() {
            }
            public override bool Invoke(string k, TorchSharp.torch.Tensor tensor) {
                // Unlike the attention predicates, this uses Contains, so text after
                // swigluUp.weight in the name still matches.
                if (k.Contains("block0")) {
                    return k.Contains("swigluUp.weight");
                }
                return false;
            }
            internal static readonly WeightTransfer.IsBlock0SwigluUpWeight Instance = new WeightTransfer.IsBlock0SwigluUpWeight();
        }
        [System.Serializable]
        internal sealed class IsBlock0GeluUpWeight : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, TorchSharp.torch.Tensor, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsBlock0GeluUpWeight() {
            }
            public override bool Invoke(string k, TorchSharp.torch.Tensor tensor) {
                // Same substring test as the SwiGLU predicate, applied to geluUp.weight.
                if (k.Contains("block0")) {
                    return k.Contains("geluUp.weight");
                }
                return false;
            }
            internal static readonly WeightTransfer.IsBlock0GeluUpWeight Instance = new WeightTransfer.IsBlock0GeluUpWeight();
        }
        [System.Serializable]
        internal sealed class IsBlock0Norm1Bias : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, TorchSharp.torch.Tensor, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsBlock0Norm1Bias() {
            }
            public override bool Invoke(string k, TorchSharp.torch.Tensor tensor) {
                if (k.Contains("block0")) {
                    // EndsWith keeps norm1.weight out, so only the bias tensor of block0's first
                    // norm is selected.
                    return k.EndsWith("norm1.bias");
                }
                return false;
            }
            internal static readonly WeightTransfer.IsBlock0Norm1Bias Instance = new WeightTransfer.IsBlock0Norm1Bias();
        }
        [System.Serializable]
        internal sealed class IsLmHeadWeight : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, TorchSharp.torch.Tensor, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsLmHeadWeight() {
            }
            public override bool Invoke(string k, TorchSharp.torch.Tensor tensor) {
                // There is no block check here, so any name ending in lmHead.weight matches,
                // whatever block or prefix it carries.
                return k.EndsWith("lmHead.weight");
            }
            internal static readonly WeightTransfer.IsLmHeadWeight Instance = new WeightTransfer.IsLmHeadWeight();
        }
        [System.Serializable]
        internal sealed class ByScoreDescending : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<System.Tuple<int, float>, System.Tuple<int, float>, int> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ByScoreDescending() {
            }
            /// <summary>
            /// Negative means x sorts first, so higher scores come first; e.g. x=(0, 0.9) and y=(1,
            /// 0.2) gives -1.
            /// </summary>
            public override int Invoke(System.Tuple<int, float> x, System.Tuple<int, float> y) {
                float scoreY = y.Item2;
                float scoreX = x.Item2;
                if (scoreY < scoreX) {
                    return -1;
                }
                if (scoreY > scoreX) {
                    return 1;
                }
                // Reaching past this check means at least one score is NaN, because all ordered
                // comparisons with NaN are false.
                if (scoreY == scoreX) {
                    return 0;
                }
                // x is a number here, so y is NaN and x goes first; NaN scores sort after every
                // real score.
                if (scoreX == scoreX) {
                    return -1;
                }
                // x is NaN here: it sorts after a real y, and two NaNs compare equal.
                return scoreY == scoreY ? 1 : 0;
            }
            internal static readonly WeightTransfer.ByScoreDescending Instance = new WeightTransfer.ByScoreDescending();
        }
    }
}
