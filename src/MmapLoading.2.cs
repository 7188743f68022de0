using System;
using System.Linq;
using TorchSharp;

namespace Cyvivex
{
    public static partial class MmapLoading
    {
        /// Reads one tensor's bytes from the mapped file (DataOffset is an offset into the view)
        /// and builds a CPU tensor of the header's shape. F16/BF16 bytes are reinterpreted as that
        /// dtype, and U8 bytes for BOOL are converted to it.
        internal static torch.Tensor readMmapTensor(MmapModelHandle handle, TensorMeta meta)
        {
            int byteCount = (int)meta.DataLength;
            int elementCount = (int)meta.Shape.Aggregate(1L, (acc, d) => acc * d);
            byte[] rawBytes = new byte[byteCount];
            handle.Accessor.ReadArray(meta.DataOffset, rawBytes, 0, byteCount);
            torch.Tensor flat = buildTensor(meta, byteCount, rawBytes, elementCount);
            if (flat.dtype != meta.DType)
            {
                torch.Tensor typed = scalarByteWidth(meta.DType) > 1 ? halfWidthTensor(meta.DType, rawBytes, elementCount) : flat.to_type(meta.DType);
                flat.Dispose();
                flat = typed;
            }
            torch.Tensor shaped = flat.reshape(meta.Shape);
            flat.Dispose();
            return shaped;
        }

        /// F16 / BF16 little-endian bytes widened exactly to float32, then narrowed back to the
        /// stored dtype.
        internal static torch.Tensor halfWidthTensor(torch.ScalarType dtype, byte[] rawBytes, int elementCount)
        {
            var widened = new float[elementCount];
            for (int i = 0; i < elementCount; i++)
            {
                if (dtype == torch.ScalarType.BFloat16)
                    widened[i] = BitConverter.Int32BitsToSingle(BitConverter.ToUInt16(rawBytes, 2 * i) << 16);
                else
                    widened[i] = (float)BitConverter.ToHalf(rawBytes, 2 * i);
            }
            using torch.Tensor asFloat = torch.tensor(widened);
            return asFloat.to_type(dtype);
        }
    }
}
