using System;
using System.IO;
using System.IO.MemoryMappedFiles;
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

        /// Maps a safetensors file read-only and parses its header: an 8-byte little-endian header
        /// length, then the JSON header whose data_offsets count from the end of the header. The
        /// view covers the whole file, so each DataOffset is made absolute (8 + header length +
        /// start). Unknown dtypes and the "__metadata__" entry are skipped.
        public static MmapModelHandle openMmapModel(string filePath)
        {
            var mappedFile = MemoryMappedFile.CreateFromFile(filePath, FileMode.Open, null, 0L, MemoryMappedFileAccess.Read);
            var accessor = mappedFile.CreateViewAccessor(0L, 0L, MemoryMappedFileAccess.Read);
            long headerSize = accessor.ReadInt64(0L);
            var headerBytes = new byte[headerSize];
            accessor.ReadArray(8L, headerBytes, 0, (int)headerSize);
            using var doc = System.Text.Json.JsonDocument.Parse(headerBytes);
            var tensors = new System.Collections.Generic.List<TensorMeta>();
            foreach (var entry in doc.RootElement.EnumerateObject())
            {
                if (entry.Name == "__metadata__")
                    continue;
                var dtype = parseDType(entry.Value.GetProperty("dtype").GetString());
                if (dtype == null)
                    continue;
                long[] shape = entry.Value.GetProperty("shape").EnumerateArray().Select(d => d.GetInt64()).ToArray();
                long[] offsets = entry.Value.GetProperty("data_offsets").EnumerateArray().Select(d => d.GetInt64()).ToArray();
                tensors.Add(new TensorMeta(entry.Name, dtype.Value, shape, 8L + headerSize + offsets[0], offsets[1] - offsets[0]));
            }
            return new MmapModelHandle(mappedFile, accessor, new SafetensorsHeader(headerSize, tensors.ToArray()), filePath);
        }
    }
}
