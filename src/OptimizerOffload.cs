/*
 * Defines immutable records for CPU Adam settings, for per-step offload timing and for the memory
 * held by offloaded optimizer state. Each record has field-by-field equality, ordering and
 * hashing, and all three share CombineHash. Two helpers work over a dictionary that maps each
 * parameter name to a tensor pair. reportMemory sums the element counts of each pair's first
 * tensor, estimates bytes from that sum, logs the figures and returns a report. disposeState
 * disposes both tensors of every pair and then empties the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using TorchSharp;
using static TorchSharp.torch;

namespace Cyvivex
{
    public static class OptimizerOffload
    {

        /// CPU Adam optimizer configuration.
        [Serializable]
        public sealed class CpuAdamConfig : IEquatable<CpuAdamConfig>, IStructuralEquatable, IComparable<CpuAdamConfig>, IComparable, IStructuralComparable
        {
            public float LearningRate { get; }
            public float Beta1 { get; }
            public float Beta2 { get; }
            public float Epsilon { get; }
            public float WeightDecay { get; }

            /// <summary>
            /// Values are stored exactly as given, with no range checks on the rate, betas, epsilon
            /// or decay.
            /// </summary>
            public CpuAdamConfig(float learningRate, float beta1, float beta2, float epsilon, float weightDecay)
            {
                LearningRate = learningRate;
                Beta1 = beta1;
                Beta2 = beta2;
                Epsilon = epsilon;
                WeightDecay = weightDecay;
            }

            public override string ToString() =>
                $"{{ LearningRate = {LearningRate}; Beta1 = {Beta1}; Beta2 = {Beta2}; Epsilon = {Epsilon}; WeightDecay = {WeightDecay} }}";

            /// <summary>
            /// Orders lexicographically: LearningRate first, then Beta1, Beta2, Epsilon and
            /// WeightDecay. A later field only decides when all earlier ones compare equal.
            /// </summary>
            public int CompareTo(CpuAdamConfig obj) => CompareTo(obj, Comparer.Default);

            /// <summary>
            /// The cast throws InvalidCastException for an object of another type. A null argument
            /// casts to null, and the instance then ranks above it.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((CpuAdamConfig)obj);

            public int CompareTo(object obj, IComparer comp)
            {
                var other = (CpuAdamConfig)obj;
                // A non-null instance always sorts after null.
                if (other == null) return 1;
                int result = comp.Compare(LearningRate, other.LearningRate);
                if (result != 0) return result;
                result = comp.Compare(Beta1, other.Beta1);
                if (result != 0) return result;
                result = comp.Compare(Beta2, other.Beta2);
                if (result != 0) return result;
                result = comp.Compare(Epsilon, other.Epsilon);
                if (result != 0) return result;
                return comp.Compare(WeightDecay, other.WeightDecay);
            }

            /// <summary>
            /// Starts from 0 and folds the fields in reverse declaration order, so the same values
            /// in a different order give a different hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = CombineHash(hash, comp.GetHashCode(WeightDecay));
                hash = CombineHash(hash, comp.GetHashCode(Epsilon));
                hash = CombineHash(hash, comp.GetHashCode(Beta2));
                hash = CombineHash(hash, comp.GetHashCode(Beta1));
                hash = CombineHash(hash, comp.GetHashCode(LearningRate));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(StructuralComparisons.StructuralEqualityComparer);

            /// <summary>
            /// The comparer argument is never consulted. Because == is used, a NaN field makes this
            /// return false even against the same instance, unlike Equals(CpuAdamConfig) below,
            /// where float.Equals treats NaN as equal to NaN.
            /// </summary>
            public bool Equals(CpuAdamConfig obj, IEqualityComparer comp) =>
                obj != null
                && LearningRate == obj.LearningRate
                && Beta1 == obj.Beta1
                && Beta2 == obj.Beta2
                && Epsilon == obj.Epsilon
                && WeightDecay == obj.WeightDecay;

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is CpuAdamConfig other && Equals(other, comp);

            /// <summary>
            /// Uses float.Equals, so two configs whose matching fields are both NaN count as equal
            /// here. This keeps equality consistent with GetHashCode.
            /// </summary>
            public bool Equals(CpuAdamConfig obj) =>
                obj != null
                && LearningRate.Equals(obj.LearningRate)
                && Beta1.Equals(obj.Beta1)
                && Beta2.Equals(obj.Beta2)
                && Epsilon.Equals(obj.Epsilon)
                && WeightDecay.Equals(obj.WeightDecay);

            public override bool Equals(object obj) =>
                obj is CpuAdamConfig other && Equals(other);
        }

        /// Timing telemetry from one offloaded optimizer step.
        [Serializable]
        public sealed class OffloadStepTiming : IEquatable<OffloadStepTiming>, IStructuralEquatable, IComparable<OffloadStepTiming>, IComparable, IStructuralComparable
        {
            public double GradTransferMs { get; }
            public double CpuAdamMs { get; }
            public double WeightTransferMs { get; }
            public double TotalMs { get; }
            public int ParametersUpdated { get; }

            /// <summary>
            /// TotalMs is stored as passed in; it is not computed from the three phase timings.
            /// </summary>
            public OffloadStepTiming(double gradTransferMs, double cpuAdamMs, double weightTransferMs, double totalMs, int parametersUpdated)
            {
                GradTransferMs = gradTransferMs;
                CpuAdamMs = cpuAdamMs;
                WeightTransferMs = weightTransferMs;
                TotalMs = totalMs;
                ParametersUpdated = parametersUpdated;
            }

            public override string ToString() =>
                $"{{ GradTransferMs = {GradTransferMs}; CpuAdamMs = {CpuAdamMs}; WeightTransferMs = {WeightTransferMs}; TotalMs = {TotalMs}; ParametersUpdated = {ParametersUpdated} }}";

            /// <summary>
            /// Orders by GradTransferMs first and uses ParametersUpdated only as the last
            /// tie-breaker.
            /// </summary>
            public int CompareTo(OffloadStepTiming obj) => CompareTo(obj, Comparer.Default);

            public int CompareTo(object obj) => CompareTo((OffloadStepTiming)obj);

            /// <summary>
            /// A null or non-matching argument behaves as in CpuAdamConfig: null ranks below, and
            /// another type throws on the cast.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var other = (OffloadStepTiming)obj;
                if (other == null) return 1;
                int result = comp.Compare(GradTransferMs, other.GradTransferMs);
                if (result != 0) return result;
                result = comp.Compare(CpuAdamMs, other.CpuAdamMs);
                if (result != 0) return result;
                result = comp.Compare(WeightTransferMs, other.WeightTransferMs);
                if (result != 0) return result;
                result = comp.Compare(TotalMs, other.TotalMs);
                if (result != 0) return result;
                return comp.Compare(ParametersUpdated, other.ParametersUpdated);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // The int count is folded in as its raw value, while the doubles go through the
                // comparer's hash.
                hash = CombineHash(hash, ParametersUpdated);
                hash = CombineHash(hash, comp.GetHashCode(TotalMs));
                hash = CombineHash(hash, comp.GetHashCode(WeightTransferMs));
                hash = CombineHash(hash, comp.GetHashCode(CpuAdamMs));
                hash = CombineHash(hash, comp.GetHashCode(GradTransferMs));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(StructuralComparisons.StructuralEqualityComparer);

            /// <summary>
            /// The comparer is ignored, and == makes any NaN timing unequal to itself.
            /// Equals(OffloadStepTiming) uses double.Equals and treats NaN as equal.
            /// </summary>
            public bool Equals(OffloadStepTiming obj, IEqualityComparer comp) =>
                obj != null
                && GradTransferMs == obj.GradTransferMs
                && CpuAdamMs == obj.CpuAdamMs
                && WeightTransferMs == obj.WeightTransferMs
                && TotalMs == obj.TotalMs
                && ParametersUpdated == obj.ParametersUpdated;

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is OffloadStepTiming other && Equals(other, comp);

            public bool Equals(OffloadStepTiming obj) =>
                obj != null
                && GradTransferMs.Equals(obj.GradTransferMs)
                && CpuAdamMs.Equals(obj.CpuAdamMs)
                && WeightTransferMs.Equals(obj.WeightTransferMs)
                && TotalMs.Equals(obj.TotalMs)
                && ParametersUpdated == obj.ParametersUpdated;

            public override bool Equals(object obj) =>
                obj is OffloadStepTiming other && Equals(other);
        }


        /// Memory report for optimizer offload state.
        [Serializable]
        public sealed class OptimizerOffloadMemoryReport : IEquatable<OptimizerOffloadMemoryReport>, IStructuralEquatable, IComparable<OptimizerOffloadMemoryReport>, IComparable, IStructuralComparable
        {
            public long TotalElements { get; }
            public long CpuMemoryBytes { get; }
            public long GpuMemorySavedBytes { get; }
            public int ParameterTensorCount { get; }

            /// <summary>
            /// All values are stored unchanged. reportMemory passes the same byte figure for both
            /// CPU usage and GPU savings.
            /// </summary>
            public OptimizerOffloadMemoryReport(long totalElements, long cpuMemoryBytes, long gpuMemorySavedBytes, int parameterTensorCount)
            {
                TotalElements = totalElements;
                CpuMemoryBytes = cpuMemoryBytes;
                GpuMemorySavedBytes = gpuMemorySavedBytes;
                ParameterTensorCount = parameterTensorCount;
            }

            public override string ToString() =>
                $"{{ TotalElements = {TotalElements}; CpuMemoryBytes = {CpuMemoryBytes}; GpuMemorySavedBytes = {GpuMemorySavedBytes}; ParameterTensorCount = {ParameterTensorCount} }}";

            public int CompareTo(OptimizerOffloadMemoryReport obj) => CompareTo(obj, Comparer.Default);

            public int CompareTo(object obj) => CompareTo((OptimizerOffloadMemoryReport)obj);

            /// <summary>
            /// Compares TotalElements, then CpuMemoryBytes, GpuMemorySavedBytes and
            /// ParameterTensorCount, stopping at the first difference.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var other = (OptimizerOffloadMemoryReport)obj;
                if (other == null) return 1;
                int result = comp.Compare(TotalElements, other.TotalElements);
                if (result != 0) return result;
                result = comp.Compare(CpuMemoryBytes, other.CpuMemoryBytes);
                if (result != 0) return result;
                result = comp.Compare(GpuMemorySavedBytes, other.GpuMemorySavedBytes);
                if (result != 0) return result;
                return comp.Compare(ParameterTensorCount, other.ParameterTensorCount);
            }

            /// <summary>
            /// The comparer is not used: the long fields use their own GetHashCode and the tensor
            /// count goes in raw.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                hash = CombineHash(hash, ParameterTensorCount);
                hash = CombineHash(hash, GpuMemorySavedBytes.GetHashCode());
                hash = CombineHash(hash, CpuMemoryBytes.GetHashCode());
                hash = CombineHash(hash, TotalElements.GetHashCode());
                return hash;
            }

            public override int GetHashCode() => GetHashCode(StructuralComparisons.StructuralEqualityComparer);

            /// <summary>
            /// Every field is an integer, so this overload and Equals(OptimizerOffloadMemoryReport)
            /// always agree.
            /// </summary>
            public bool Equals(OptimizerOffloadMemoryReport obj, IEqualityComparer comp) =>
                obj != null
                && TotalElements == obj.TotalElements
                && CpuMemoryBytes == obj.CpuMemoryBytes
                && GpuMemorySavedBytes == obj.GpuMemorySavedBytes
                && ParameterTensorCount == obj.ParameterTensorCount;

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is OptimizerOffloadMemoryReport other && Equals(other, comp);

            public bool Equals(OptimizerOffloadMemoryReport obj) =>
                obj != null
                && TotalElements == obj.TotalElements
                && CpuMemoryBytes == obj.CpuMemoryBytes
                && GpuMemorySavedBytes == obj.GpuMemorySavedBytes
                && ParameterTensorCount == obj.ParameterTensorCount;

            public override bool Equals(object obj) =>
                obj is OptimizerOffloadMemoryReport other && Equals(other);
        }

        /// <summary>
        /// Mixes the running hash by shifting it left 6 and right 2, adds the value, then adds a
        /// fixed offset. For example, CombineHash(0, 5) gives -1640531527 + 5 = -1640531522. Sums
        /// past the int range wrap in the default unchecked context.
        /// </summary>
        private static int CombineHash(int hash, int value) =>
            -1640531527 + (value + ((hash << 6) + (hash >> 2)));

        /// <summary>
        /// Shared by reportMemory and any other caller in the assembly. It is created once when the
        /// class is first used.
        /// </summary>
        internal static ILogger log { get; } = Logging.getLogger("Cyvivex.OptimizerOffload");

        /// Report memory footprint of CPU-offloaded optimizer state.
        public static OptimizerOffloadMemoryReport reportMemory(Dictionary<string, Tuple<Tensor, Tensor>> state)
        {
            // An empty dictionary yields a report of all zeros.
            long totalElements = 0L;
            int tensorCount = 0;
            foreach (var kvp in state)
            {
                // Only the first tensor of each pair is counted. The byte figure below assumes the
                // second tensor has the same element count.
                var m = kvp.Value.Item1;
                totalElements += m.numel();
                tensorCount += 1;
            }
            // Eight bytes per counted element covers two float32 values, m and v. For example,
            // 1,000,000 elements give 8,000,000 bytes, which is about 7.6 MB in the log.
            long cpuBytes = totalElements * 8L; // m + v = 2 * float32 = 2 * 4 bytes
            var report = new OptimizerOffloadMemoryReport(
                totalElements,
                cpuBytes,
                cpuBytes, // ~same bytes, now on CPU instead of GPU
                tensorCount);
            // Divides by 1,048,576 to turn bytes into mebibytes for both logged sizes.
            log.LogInformation(
                "Optimizer offload memory: {Elements} elements, CPU usage {CpuMB:F1}MB, GPU VRAM saved {GpuMB:F1}MB ({Tensors} tensors)",
                report.TotalElements, cpuBytes / 1_048_576.0, cpuBytes / 1_048_576.0, report.ParameterTensorCount);
            return report;
        }

        /// <summary>
        /// Disposes the tensors of every entry and leaves the dictionary empty. Tensors taken from
        /// it earlier must not be used after this call.
        /// </summary>
        public static void disposeState(Dictionary<string, Tuple<Tensor, Tensor>> state)
        {
            foreach (var kvp in state)
            {
                var m = kvp.Value.Item1;
                var v = kvp.Value.Item2;
                // m is disposed before v. If either Dispose throws, the loop stops, and the
                // dictionary is not cleared and still holds the remaining entries.
                m.Dispose();
                v.Dispose();
            }
            // The clear runs only after every pair has been disposed, so no disposed tensor
            // remains reachable through the dictionary.
            state.Clear();
        }
    }
}
