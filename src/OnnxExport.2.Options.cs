/*
 * Settings for the ONNX export. OnnxExportConfig carries the opset and dynamic-axis choice that
 * exportToOnnx passes straight through, and OnnxQuantization picks float16 or int8 weight storage
 * for exportQuantized.
 */
using System;
using Microsoft.FSharp.Core;

namespace Cyvivex;

static partial class OnnxExport {
    /// <summary>ONNX export settings: the opset version and whether batch and sequence axes
    /// are exported as dynamic.</summary>
    [Serializable]
    internal sealed record OnnxExportConfig(int OpsetVersion, bool DynamicAxes);

    /// <summary>Weight precision of a quantized ONNX export.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    internal sealed class OnnxQuantization : IEquatable<OnnxQuantization> {
        /// <summary>
        /// The tag values number the two cases; Tag, the Is properties and ToString all compare
        /// _tag against them.
        /// </summary>
        public static class Tags {
            public const int Float16Quantization = 0;
            public const int Int8Quantization = 1;
        }

        internal readonly int _tag;

        internal OnnxQuantization(int tag) { _tag = tag; }

        /// <summary>
        /// Each case has one shared instance, so Float16Quantization and Int8Quantization always
        /// return the same object.
        /// </summary>
        internal static readonly OnnxQuantization _unique_Float16Quantization = new OnnxQuantization(Tags.Float16Quantization);
        internal static readonly OnnxQuantization _unique_Int8Quantization = new OnnxQuantization(Tags.Int8Quantization);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static OnnxQuantization Float16Quantization => _unique_Float16Quantization;
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static OnnxQuantization Int8Quantization => _unique_Int8Quantization;

        public bool IsFloat16Quantization => _tag == Tags.Float16Quantization;
        public bool IsInt8Quantization => _tag == Tags.Int8Quantization;

        public override string ToString() => _tag == Tags.Float16Quantization ? "Float16Quantization" : "Int8Quantization";
        /// <summary>
        /// Equality and hashing look at the tag alone, and a null argument is never equal.
        /// </summary>
        public bool Equals(OnnxQuantization obj) => obj != null && _tag == obj._tag;
        public override bool Equals(object obj) => obj is OnnxQuantization other && Equals(other);
        public override int GetHashCode() => _tag;
    }
}
