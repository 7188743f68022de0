using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// NF4 block-wise quantizer: the configurations of its timing benchmark and accuracy check.
    /// The case data stands in the start-up holder Cyvivex.StartupCode.Nf4Quantizer.
    /// </summary>
    public static partial class Nf4Quantizer
    {
        /// <summary>Block sizes checked by the benchmark, in the order written (64 … 1024).</summary>
        internal static FSharpList<int> blockSizes => Cyvivex.StartupCode.Nf4Quantizer.blockSizes;

        /// <summary>Distribution the accuracy check samples its values from.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class TestDistribution : IEquatable<TestDistribution>
        {
            public static class Tags
            {
                public const int Normal = 0;
                public const int Uniform = 1;
            }

            internal readonly int _tag;

            internal TestDistribution(int tag) { _tag = tag; }

            internal static readonly TestDistribution _unique_Normal = new TestDistribution(Tags.Normal);
            internal static readonly TestDistribution _unique_Uniform = new TestDistribution(Tags.Uniform);

            public int Tag => _tag;

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static TestDistribution Normal => _unique_Normal;
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static TestDistribution Uniform => _unique_Uniform;

            public bool IsNormal => _tag == Tags.Normal;
            public bool IsUniform => _tag == Tags.Uniform;

            public override string ToString() => _tag == Tags.Normal ? "Normal" : "Uniform";
            public bool Equals(TestDistribution obj) => obj != null && _tag == obj._tag;
            public override bool Equals(object obj) => obj is TestDistribution other && Equals(other);
            public override int GetHashCode() => _tag;
        }

        /// <summary>Timing run: number of values, warm-up runs, measured runs.</summary>
        [Serializable]
        public sealed record Nf4BenchmarkConfig(int NumValues, int WarmupRuns, int MeasuredRuns);

        /// <summary>Accuracy run: number of sampled values and their distribution.</summary>
        [Serializable]
        public sealed record Nf4AccuracyConfig(int NumValues, TestDistribution Distribution);
    }
}
