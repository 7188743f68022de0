using System;
using System.Linq;
using TorchSharp;

namespace Cyvivex
{
    /// <summary>
    /// NF4 block-wise quantizer: every block of BlockSize values is scaled by its absolute maximum
    /// and each value is replaced by the index (4 bits) of the nearest level of the data type's
    /// 16-level table; two indices are packed into one byte. With double quantization the
    /// per-block scales are themselves quantized to 8 bits in groups of 256 (an offset and a
    /// scale per group).
    /// </summary>
    public static partial class Nf4Quantizer
    {
        /// <summary>The 16 NF4 levels: quantiles of a standard normal, scaled to [-1, 1], with an exact 0.</summary>
        internal static readonly float[] nf4Levels =
        {
            -1.0f, -0.6961928009986877f, -0.5250730514526367f, -0.39491748809814453f,
            -0.28444138169288635f, -0.18477343022823334f, -0.09105003625154495f, 0.0f,
            0.07958029955625534f, 0.16093020141124725f, 0.24611230194568634f, 0.33791524171829224f,
            0.44070982933044434f, 0.5626170039176941f, 0.7229568362236023f, 1.0f,
        };

        /// <summary>The 16 FP4 (1 sign, 2 exponent, 1 mantissa bit) values, scaled to [-1, 1].</summary>
        internal static readonly float[] fp4Levels =
        {
            -1.0f, -0.6666667f, -0.5f, -0.33333334f, -0.25f, -0.16666667f, -0.083333336f, -0.0f,
            0.0f, 0.083333336f, 0.16666667f, 0.25f, 0.33333334f, 0.5f, 0.6666667f, 1.0f,
        };

        /// <summary>Number of block scales that share one offset and scale under double quantization.</summary>
        internal const int doubleQuantGroup = 256;

        /// <summary>
        /// A quantized tensor: packed 4-bit level indices, the per-block scales (float32, or uint8
        /// codes with per-group offsets and scales under double quantization), and what is needed
        /// to rebuild it.
        /// </summary>
        public sealed record QuantizedTensor(
            torch.Tensor PackedCodes,
            torch.Tensor Scales,
            torch.Tensor ScaleOffsets,
            torch.Tensor ScaleScales,
            long[] Shape,
            int BlockSize,
            Types.Nf4DataType DataType);

        internal static float[] levelsOf(Types.Nf4DataType dataType) => dataType.IsFP4 ? fp4Levels : nf4Levels;

        /// <summary>Quantizes a tensor (any shape, any float dtype) with the given configuration.</summary>
        public static QuantizedTensor quantize(torch.Tensor tensor, Types.Nf4QuantizationConfig config)
        {
            if (config.BlockSize <= 0 || config.BlockSize % 2 != 0)
                throw new ArgumentException($"NF4 block size must be a positive even number, got {config.BlockSize}");
            using (torch.no_grad())
            using (var scope = torch.NewDisposeScope())
            {
                long numel = tensor.numel();
                long blocks = (numel + config.BlockSize - 1) / config.BlockSize;
                var flat = tensor.detach().to(torch.float32).cpu().flatten();
                long pad = blocks * config.BlockSize - numel;
                if (pad > 0)
                    flat = torch.cat(new[] { flat, torch.zeros(pad, torch.float32) });
                var grid = flat.reshape(blocks, config.BlockSize);
                var absmax = grid.abs().amax(new long[] { 1 });
                var safe = torch.where(absmax.gt(0), absmax, torch.ones_like(absmax));
                var normalized = grid / safe.unsqueeze(1);
                var levels = torch.tensor(levelsOf(config.DataType));
                var codes = (normalized.unsqueeze(2) - levels).abs().argmin(2).to(torch.uint8).flatten();
                var pairs = codes.reshape(-1, 2);
                var packed = (pairs[.., 0] * 16 + pairs[.., 1]).to(torch.uint8);

                torch.Tensor scales = absmax, offsets = null, scaleScales = null;
                if (config.DoubleQuantization)
                {
                    long groups = (blocks + doubleQuantGroup - 1) / doubleQuantGroup;
                    long gpad = groups * doubleQuantGroup - blocks;
                    var padded = gpad > 0 ? torch.cat(new[] { absmax, torch.zeros(gpad, torch.float32) }) : absmax;
                    var g = padded.reshape(groups, doubleQuantGroup);
                    var lo = g.amin(new long[] { 1 });
                    var hi = g.amax(new long[] { 1 });
                    var step = ((hi - lo) / 255f).clamp_min(1e-12f);
                    var q = ((g - lo.unsqueeze(1)) / step.unsqueeze(1)).round().clamp(0, 255).to(torch.uint8).flatten();
                    scales = q.narrow(0, 0, blocks);
                    offsets = lo;
                    scaleScales = step;
                }
                var result = new QuantizedTensor(packed.MoveToOuterDisposeScope(), scales.clone().MoveToOuterDisposeScope(),
                    offsets?.MoveToOuterDisposeScope(), scaleScales?.MoveToOuterDisposeScope(),
                    tensor.shape.ToArray(), config.BlockSize, config.DataType);
                return result;
            }
        }

        /// <summary>Rebuilds a float32 tensor (on the CPU, in the original shape) from its quantized form.</summary>
        public static torch.Tensor dequantize(QuantizedTensor q)
        {
            using (torch.no_grad())
            using (var scope = torch.NewDisposeScope())
            {
                var hi = q.PackedCodes.to(torch.int64).div(16, rounding_mode: torch.RoundingMode.floor);
                var lo = q.PackedCodes.to(torch.int64).remainder(16);
                var codes = torch.stack(new[] { hi, lo }, 1).flatten();
                var levels = torch.tensor(levelsOf(q.DataType));
                var values = levels.index_select(0, codes).reshape(-1, q.BlockSize);
                long blocks = values.shape[0];
                torch.Tensor absmax;
                if (q.ScaleOffsets is null)
                {
                    absmax = q.Scales.to(torch.float32);
                }
                else
                {
                    var groupIndex = torch.arange(blocks, torch.int64).div(doubleQuantGroup, rounding_mode: torch.RoundingMode.floor);
                    absmax = q.ScaleOffsets.index_select(0, groupIndex) + q.Scales.to(torch.float32) * q.ScaleScales.index_select(0, groupIndex);
                }
                long numel = q.Shape.Aggregate(1L, (a, d) => a * d);
                var result = (values * absmax.unsqueeze(1)).flatten().narrow(0, 0, numel).reshape(q.Shape);
                return result.MoveToOuterDisposeScope();
            }
        }

        /// <summary>Bytes the quantized form takes (codes, scales and double-quantization constants).</summary>
        public static long storageBytes(QuantizedTensor q) =>
            q.PackedCodes.numel() + q.Scales.numel() * q.Scales.element_size()
            + (q.ScaleOffsets is null ? 0 : (q.ScaleOffsets.numel() + q.ScaleScales.numel()) * 4);
    }
}
