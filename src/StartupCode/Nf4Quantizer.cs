using Microsoft.FSharp.Collections;

namespace Cyvivex.StartupCode
{
    /// <summary>
    /// Static data for the NF4 block-wise quantizer benchmark and accuracy check:
    /// the case set, the block sizes, the benchmark configuration and the accuracy configuration.
    /// </summary>
    internal static class Nf4Quantizer
    {
        // ---------------- case set ----------------

        internal static readonly FSharpList<int> blockSizes = FSharpList<int>.Cons(
            64,
            FSharpList<int>.Cons(
                128,
                FSharpList<int>.Cons(256, FSharpList<int>.Cons(512, FSharpList<int>.Cons(1024, FSharpList<int>.Empty))))
        );

        /// <summary>
        /// Built as an ordered set from blockSizes, so repeated sizes collapse and iteration runs in
        /// ascending order, unlike the list above which keeps the order written.
        /// </summary>
        internal static readonly FSharpSet<int> csv = new FSharpSet<int>(global::Cyvivex.Nf4Quantizer.blockSizes);

        /// <summary>
        /// Timing run over 2048 values; the 1 and 3 are repeat counts whose roles follow the
        /// constructor's parameter order.
        /// </summary>
        internal static readonly global::Cyvivex.Nf4Quantizer.Nf4BenchmarkConfig benchmarkConfig = new global::Cyvivex.Nf4Quantizer.Nf4BenchmarkConfig(2048, 1, 3);

        /// <summary>
        /// Accuracy run samples 4096 values from a normal distribution.
        /// </summary>
        internal static readonly global::Cyvivex.Nf4Quantizer.Nf4AccuracyConfig accuracyConfig = new global::Cyvivex.Nf4Quantizer.Nf4AccuracyConfig(4096, global::Cyvivex.Nf4Quantizer.TestDistribution.Normal);

        internal static int init;
    }
}
