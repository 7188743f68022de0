using System;
using System.Collections;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// Drift monitoring of the inference confidence signals: the test to run and its settings.
    /// Module values are set up by the start-up holder (Startup/DriftDetection.cs).
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class DriftDetection
    {
        /// Statistical test used to compare the reference window with the detection window.
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class DriftTestMethod : IEquatable<DriftTestMethod>, IStructuralEquatable, IComparable<DriftTestMethod>, IComparable, IStructuralComparable
        {
            public static class Tags
            {
                public const int KolmogorovSmirnov = 0;
            }

            internal readonly int _tag;

            internal static readonly DriftTestMethod _unique_KolmogorovSmirnov = new DriftTestMethod(0);

            internal DriftTestMethod(int tag)
            {
                _tag = tag;
            }

            public int Tag => _tag;

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static DriftTestMethod KolmogorovSmirnov => _unique_KolmogorovSmirnov;

            public bool IsKolmogorovSmirnov => _tag == 0;

            public override string ToString() => "KolmogorovSmirnov";

            public int CompareTo(DriftTestMethod obj) => obj is null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((DriftTestMethod)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((DriftTestMethod)obj);
            public int GetHashCode(IEqualityComparer comp) => _tag;
            public override int GetHashCode() => _tag;
            public bool Equals(DriftTestMethod obj) => obj is not null && _tag == obj._tag;
            public bool Equals(object obj, IEqualityComparer comp) => obj is DriftTestMethod other && Equals(other);
            public override bool Equals(object obj) => obj is DriftTestMethod other && Equals(other);
        }

        /// Settings of drift monitoring: window sizes, check interval, test, significance level,
        /// the two PSI thresholds (warning, critical), histogram bins and the signals watched.
        [Serializable]
        public sealed record DriftMonitoringConfig(
            bool Enabled,
            int ReferenceWindowSize,
            int DetectionWindowSize,
            int CheckIntervalSeconds,
            DriftTestMethod TestMethod,
            double SignificanceLevel,
            double PsiWarningThreshold,
            double PsiCriticalThreshold,
            int HistogramBins,
            FSharpList<string> SignalNames);

        /// Options of compactJsonOptions, before the holder turns indentation off.
        internal static readonly JsonSerializerOptions compactJsonOptionsBase = new JsonSerializerOptions();

        /// Options of fsharpJsonOptions, before the holder adds the F# converter.
        internal static readonly JsonSerializerOptions fsharpJsonOptionsBase = new JsonSerializerOptions();

        /// The ten confidence-signal feature names, in the holder's order.
        internal static FSharpList<string> signalNames =>
            ListModule.OfArray(global::Cyvivex.Startup.DriftDetection.signalFeatureNames);
    }
}
