using System;
using System.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    public static partial class AttentionConfig
    {
        /// <summary>
        /// Probes the runtime: CUDA presence from libtorch, and BFloat16 support by running a
        /// small bf16 matmul on the GPU. TorchSharp exposes no device properties, so the compute
        /// capability and device name stay None, and BFloat16 support (native from SM 8.0) stands
        /// for Ampere or newer and hence for flash-attention support.
        /// </summary>
        public static HardwareCapability detectHardware()
        {
            bool hasCuda = torch.cuda.is_available();
            bool bf16 = hasCuda && hasBFloat();
            return new HardwareCapability(hasCuda, bf16, bf16, bf16, null, null);
        }

        /// <summary>True when a CUDA device is present and can run a BFloat16 matmul.</summary>
        public static bool hasBFloat() => torch.cuda.is_available() && Training.supportsBFloat16Compute(torch.CUDA);

        private static int compareBool(bool a, bool b) => (a ? 1 : 0) - (b ? 1 : 0);

        /// <summary>Orders by the fields after hasCuda, in declaration order.</summary>
        internal static int compareHardwareCapability(HardwareCapability @this, HardwareCapability obj, Unit unitVar)
        {
            return compareHardwareCapabilityWith(LanguagePrimitives.GenericComparer, @this, obj, unitVar);
        }

        internal static int compareHardwareCapabilityWith(IComparer comp, HardwareCapability @this, HardwareCapability obj, Unit unitVar)
        {
            int c = compareBool(@this.isAmpereOrNewer, obj.isAmpereOrNewer);
            if (c != 0) return c;
            c = compareBool(@this.supportsFlashAttention, obj.supportsFlashAttention);
            if (c != 0) return c;
            c = compareBool(@this.supportsBFloat16, obj.supportsBFloat16);
            if (c != 0) return c;
            c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.computeCapability, obj.computeCapability);
            if (c != 0) return c;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, @this.deviceName, obj.deviceName);
        }

        /// <summary>Orders by batchSize, seqLength, warmupRuns, then measureRuns.</summary>
        internal static int compareBenchmarkConfig(BenchmarkConfig @this, BenchmarkConfig obj, Unit unitVar)
        {
            int c = @this.batchSize.CompareTo(obj.batchSize);
            if (c != 0) return Math.Sign(c);
            c = @this.seqLength.CompareTo(obj.seqLength);
            if (c != 0) return Math.Sign(c);
            c = @this.warmupRuns.CompareTo(obj.warmupRuns);
            if (c != 0) return Math.Sign(c);
            return Math.Sign(@this.measureRuns.CompareTo(obj.measureRuns));
        }

        /// <summary>All four fields are ints, so the comparer changes nothing.</summary>
        internal static int compareBenchmarkConfigWith(BenchmarkConfig @this, BenchmarkConfig obj, Unit unitVar)
        {
            return compareBenchmarkConfig(@this, obj, unitVar);
        }
    }
}
