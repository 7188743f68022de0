/*
 * Holds fixed hardware presets as read-only static fields, each built once by the static
 * constructor. GPU presets go through Gpu, which converts a GiB count to bytes and fills the
 * remaining constructor arguments the same way for every GPU. The CPU-only preset is built
 * directly, with no memory value, false flags and a zero count.
 */
namespace Cyvivex.Startup
{
    using System.Text.Json;
    using Microsoft.FSharp.Core;
    using HardwareProfile = global::Cyvivex.ConfigWizard.HardwareProfile;

    internal static class ConfigWizard
    {
        /// <summary>
        /// One GiB in bytes (1073741824).
        /// </summary>
        private const long BytesPerGiB = 1024L * 1024L * 1024L;

        internal static readonly HardwareProfile Rtx4090;
        internal static readonly HardwareProfile Rtx4080;
        internal static readonly HardwareProfile Rtx4070;
        internal static readonly HardwareProfile Rtx3060;
        internal static readonly HardwareProfile Rtx3050;
        internal static readonly HardwareProfile Gtx1660;
        internal static readonly HardwareProfile CpuOnly;
        internal static readonly HardwareProfile UnknownCudaGpu;

        static ConfigWizard()
        {
            Rtx4090 = Gpu(24, true, "RTX 4090 24GB");
            Rtx4080 = Gpu(16, true, "RTX 4080 16GB");
            Rtx4070 = Gpu(12, true, "RTX 4070 12GB");
            Rtx3060 = Gpu(12, true, "RTX 3060 12GB");
            Rtx3050 = Gpu(8, true, "RTX 3050 8GB");
            Gtx1660 = Gpu(6, false, "GTX 1660 6GB");
            CpuOnly = new HardwareProfile(
                FSharpValueOption<long>.ValueNone,
                false,
                false,
                FSharpValueOption<long>.ValueNone,
                0,
                "CPU-only");
            // Same 8 GiB and flags as Rtx3050; only the name differs.
            UnknownCudaGpu = Gpu(8, true, "Unknown CUDA GPU (8GB assumed)");
        }

        private static HardwareProfile Gpu(long memoryGiB, bool firstFeature, string name)
        {
            // For example, 24 GiB becomes 24 × 1073741824 = 25769803776 bytes, wrapped in
            // ValueSome.
            return new HardwareProfile(
                FSharpValueOption<long>.NewValueSome(memoryGiB * BytesPerGiB),
                firstFeature,
                true,
                FSharpValueOption<long>.ValueNone,
                1,
                name);
        }
    }
}
