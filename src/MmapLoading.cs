using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    /// <summary>
    /// Memory-mapped weight loading for models in safetensors format.
    /// Enables model loading without full RAM allocation.
    ///
    /// Supports:
    /// - OS-level memory mapping via MemoryMappedFile
    /// - Lazy page-in on first access (kernel handles paging)
    /// - Layer-by-layer pre-faulting and filtered loading
    /// - Dtype inspection and selective loading
    /// </summary>
    public static partial class MmapLoading
    {
        // ====================================================================
        // Safetensors metadata
        // ====================================================================

        /// <summary>
        /// Metadata for a tensor stored in safetensors format.
        /// </summary>
        [Serializable]
        public sealed class TensorMeta
        {
            public TensorMeta(string name, torch.ScalarType dType, long[] shape, long dataOffset, long dataLength)
            {
                Name = name;
                DType = dType;
                // The caller's array is stored by reference, so later changes to it show through
                // Shape.
                Shape = shape;
                // DataOffset and DataLength are byte counts.
                DataOffset = dataOffset;
                DataLength = dataLength;
            }

            public string Name { get; }
            public torch.ScalarType DType { get; }
            public long[] Shape { get; }
            public long DataOffset { get; }
            public long DataLength { get; }
        }

        /// <summary>
        /// Parsed safetensors header — JSON metadata describing all tensors in the file.
        /// </summary>
        [Serializable]
        public sealed class SafetensorsHeader
        {
            public SafetensorsHeader(long headerSize, TensorMeta[] tensors)
            {
                HeaderSize = headerSize;
                Tensors = tensors;
            }

            public long HeaderSize { get; }
            public TensorMeta[] Tensors { get; }
        }

        // ====================================================================
        // MmapModelHandle — holds the mapped file and header together
        // ====================================================================

        /// <summary>
        /// Handle for a memory-mapped safetensors file.
        /// Holds the MMF, accessor, and parsed header.
        /// </summary>
        [Serializable]
        public sealed class MmapModelHandle : IDisposable
        {
            public MmapModelHandle(MemoryMappedFile mappedFile, MemoryMappedViewAccessor accessor, SafetensorsHeader header, string filePath)
            {
                MappedFile = mappedFile;
                Accessor = accessor;
                Header = header;
                FilePath = filePath;
            }

            public MemoryMappedFile MappedFile { get; }
            public MemoryMappedViewAccessor Accessor { get; }
            public SafetensorsHeader Header { get; }
            public string FilePath { get; }

            void IDisposable.Dispose()
            {
                // The view accessor is disposed before the mapping it was created from. Because
                // Dispose is an explicit interface member, it is reached through IDisposable, e.g.
                // a using statement.
                Accessor.Dispose();
                MappedFile.Dispose();
            }
        }

        // ====================================================================
        // MmapStats — statistics about the mapped file
        // ====================================================================

        /// <summary>
        /// Statistics about a memory-mapped safetensors file.
        /// </summary>
        [Serializable]
        public sealed class MmapStats
        {
            public MmapStats(long totalFileSize, int tensorCount, long totalTensorBytes, long headerSize)
            {
                TotalFileSize = totalFileSize;
                TensorCount = tensorCount;
                TotalTensorBytes = totalTensorBytes;
                HeaderSize = headerSize;
            }

            public long TotalFileSize { get; }
            public int TensorCount { get; }
            public long TotalTensorBytes { get; }
            public long HeaderSize { get; }
        }

        // ====================================================================
        // Dtype parsing from safetensors JSON
        // ====================================================================

        /// <summary>
        /// Parse a safetensors dtype string into a TorchSharp ScalarType.
        /// Supports F32, F16, BF16, I64, I32, I16, I8, U8, F64, BOOL.
        /// </summary>
        public static FSharpOption<torch.ScalarType> parseDType(string dtype)
        {
            // Matching is case-sensitive, so "f32" gives None. Unknown dtypes give None rather
            // than throwing.
            switch (dtype)
            {
                case "F32": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Float32);
                case "F16": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Float16);
                case "BF16": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.BFloat16);
                case "I64": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Int64);
                case "I32": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Int32);
                case "I16": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Int16);
                case "I8": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Int8);
                case "U8": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Byte);  // Byte = UInt8
                case "F64": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Float64);
                case "BOOL": return FSharpOption<torch.ScalarType>.Some(torch.ScalarType.Bool);
                default: return FSharpOption<torch.ScalarType>.None;
            }
        }

        /// <summary>
        /// Size in bytes of a single element of the given scalar type.
        /// </summary>
        internal static int scalarByteWidth(torch.ScalarType dtype)
        {
            // This covers exactly the types parseDType can return, so any parsed dtype has a
            // width. A Float32 tensor of shape [2,3] needs 6 * 4 = 24 bytes. Any other type
            // throws.
            switch (dtype)
            {
                case torch.ScalarType.Float32: return 4;
                case torch.ScalarType.Float64: return 8;
                case torch.ScalarType.Float16: return 2;
                case torch.ScalarType.BFloat16: return 2;
                case torch.ScalarType.Int64: return 8;
                case torch.ScalarType.Int32: return 4;
                case torch.ScalarType.Int16: return 2;
                case torch.ScalarType.Int8: return 1;
                case torch.ScalarType.Byte: return 1;
                case torch.ScalarType.Bool: return 1;
                default: throw new Exception($"Unsupported scalar type for mmap loading: {dtype}");
            }
        }

        // ====================================================================
        // Dtype-aware tensor construction
        // ====================================================================

        /// <summary>
        /// Build a TorchSharp tensor from raw bytes with dtype handling.
        /// Uses dtype-aware array conversion: blockCopy for numeric types,
        /// then to_type for Byte→I8 conversion.
        /// </summary>
        internal static torch.Tensor buildTensor(TensorMeta meta, int byteCount, byte[] rawBytes, int elementCount)
        {
            // Each branch assigns data before from_array, which infers the tensor's element type
            // from the array type.
            Array data;
            switch (meta.DType)
            {
                case torch.ScalarType.Float32:
                {
                    var arr = new float[elementCount];
                    // BlockCopy throws unless byteCount fits both rawBytes and the target array.
                    // For example, 6 floats need byteCount at most 24. Bytes are copied in host
                    // byte order.
                    Buffer.BlockCopy(rawBytes, 0, arr, 0, byteCount);
                    data = arr;
                    break;
                }
                case torch.ScalarType.Float64:
                {
                    var arr = new double[elementCount];
                    Buffer.BlockCopy(rawBytes, 0, arr, 0, byteCount);
                    data = arr;
                    break;
                }
                case torch.ScalarType.Int64:
                {
                    var arr = new long[elementCount];
                    Buffer.BlockCopy(rawBytes, 0, arr, 0, byteCount);
                    data = arr;
                    break;
                }
                case torch.ScalarType.Int32:
                {
                    var arr = new int[elementCount];
                    Buffer.BlockCopy(rawBytes, 0, arr, 0, byteCount);
                    data = arr;
                    break;
                }
                case torch.ScalarType.Int16:
                {
                    var arr = new short[elementCount];
                    Buffer.BlockCopy(rawBytes, 0, arr, 0, byteCount);
                    data = arr;
                    break;
                }
                // rawBytes is a byte[], so from_array builds a Byte tensor here. The to_type call
                // below then produces the Int8 result.
                case torch.ScalarType.Int8:
                    // For I8, keep as-is, then convert to Int8 after tensor creation
                    data = rawBytes;
                    break;
                // F16, BF16, Byte and Bool fall through to here. The tensor holds one Byte element
                // per raw byte, so its element count is byteCount, not elementCount.
                default:
                    // F16, BF16 and other dtypes: kept as raw bytes
                    data = rawBytes;
                    break;
            }

            var tensor = torch.from_array(data);

            // Post-conversion for Byte → I8
            if (meta.DType == torch.ScalarType.Int8)
                return tensor.to_type(torch.ScalarType.Int8);
            return tensor;
        }

        // ====================================================================
        // Load tensor from mmap by name
        // ====================================================================

        /// <summary>
        /// Load a single tensor from a memory-mapped file by its tensor name.
        /// Returns a TorchSharp tensor (on CPU, from mmap).
        /// </summary>
        public static FSharpOption<torch.Tensor> readMmapTensorByName(MmapModelHandle handle, string name)
        {
            // Names match ordinally and case-sensitively, and the first match wins. An absent name
            // gives None rather than an exception.
            var meta = handle.Header.Tensors.FirstOrDefault(t => string.Equals(t.Name, name));
            if (meta == null)
                return FSharpOption<torch.Tensor>.None;
            return FSharpOption<torch.Tensor>.Some(readMmapTensor(handle, meta));
        }

        // ====================================================================
        // Load models from mmap safetensors
        // ====================================================================

        /// <summary>
        /// Load all tensors from a memory-mapped safetensors file into a map.
        /// Returns Map of tensorName → tensor (on CPU, mmap-backed).
        /// </summary>
        public static FSharpMap<string, torch.Tensor> loadMmapStateDict(MmapModelHandle handle)
        {
            // ToArray reads every tensor before the map is built. An empty header gives an empty
            // map.
            var pairs = handle.Header.Tensors
                .Select(meta =>
                {
                    var tensor = readMmapTensor(handle, meta);
                    return Tuple.Create(meta.Name, tensor);
                })
                .ToArray();
            // If two header entries share a name, Map.ofArray keeps the later one.
            return MapModule.OfArray(pairs);
        }

        /// <summary>
        /// Load a filtered subset of tensors from a memory-mapped file.
        /// Useful for loading only specific layers or prefixes (e.g., "layers.0." through "layers.14.")
        /// </summary>
        public static FSharpMap<string, torch.Tensor> loadMmapStateDictFiltered(MmapModelHandle handle, FSharpFunc<string, bool> predicate)
        {
            var pairs = handle.Header.Tensors
                .Where(meta => predicate.Invoke(meta.Name))
                .Select(meta =>
                {
                    var tensor = readMmapTensor(handle, meta);
                    return Tuple.Create(meta.Name, tensor);
                })
                .ToArray();
            return MapModule.OfArray(pairs);
        }

        /// <summary>
        /// Pre-fault the tensors of the first N layers of a memory-mapped file so the OS pages them in.
        /// This is useful for predictive loading to avoid on-demand page faults during the forward pass.
        /// Returns the number of tensors pre-faulted.
        /// </summary>
        public static int preFaultLayers(MmapModelHandle handle, int layerCount)
        {
            // A tensor counts as part of a layer when the second dot-separated segment of its name
            // parses as an int below layerCount, e.g. "layers.3.attn.weight" is layer 3. Names
            // with no dot, or with a non-numeric second segment such as "model.layers.3.x", are
            // never selected. A parsed "-1" is selected, and a layerCount of zero or less selects
            // nothing.
            var filtered = handle.Header.Tensors.Where(t =>
            {
                var parts = t.Name.Split('.');
                if (parts.Length > 1)
                    return int.TryParse(parts[1], out var l) && l < layerCount;
                return false;
            }).ToArray();

            // Touch the first byte of each tensor to trigger OS page-in via MMF read
            foreach (var meta in filtered)
                handle.Accessor.ReadByte(meta.DataOffset);
            return filtered.Length;
        }

        // ====================================================================
        // Memory footprint statistics
        // ====================================================================

        /// <summary>
        /// Get statistics about the memory-mapped file: total size, tensor count, total tensor bytes, header size.
        /// </summary>
        public static MmapStats getMmapStats(MmapModelHandle handle)
        {
            // This counts tensor payload bytes only, not the header.
            long totalBytes = handle.Header.Tensors.Sum(t => t.DataLength);

            // The file length is read from disk at call time, so it reflects the file as it is
            // now, not as it was when mapped.
            return new MmapStats(new FileInfo(handle.FilePath).Length, handle.Header.Tensors.Length, totalBytes, handle.Header.HeaderSize);
        }
    }
}
