/*
 * Turns the model's weights into an ONNX graph and writes it out as bytes. writeModel copies every
 * state_dict tensor to CPU float32. buildForward walks the embedding, the blocks, the final norm
 * and the head, adding nodes through a GraphBuilder. serialize wraps the collected nodes and
 * initializers in a ModelProto. Nodes are wired only by string names: each call returns its output
 * name, and later nodes take it as input. GraphBuilder stores weights in the chosen WeightStorage
 * and caches small constants, and ProtoWriter does all the byte encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex;

/// <summary>
/// ONNX export of Model.CyvivexModel's forward pass (dense blocks with multi-head attention):
/// input "input_ids" int64 [batch, sequence], output "logits" float [batch, sequence, vocab].
/// The graph is built from the model's weights and written as an ONNX ModelProto with a small
/// protobuf encoder. The context length is stored in the model's metadata ("context_length").
/// </summary>
static partial class OnnxExport {
    // ONNX TensorProto data types.
    private const int OnnxFloat = 1;
    private const int OnnxInt8 = 3;
    private const int OnnxInt64 = 7;
    private const int OnnxFloat16 = 10;

    /// <summary>How weight matrices are stored: float32, float16 (cast back to float32 when
    /// read) or int8 with one scale per output channel (dequantized when read).</summary>
    private enum WeightStorage { Float32, Float16, Int8 }

    /// <summary>Exports the model with float32 weights.</summary>
    internal static void exportToOnnx(Model.CyvivexModel model, string outputPath, OnnxExportConfig config) {
        writeModel(model, outputPath, config.OpsetVersion, config.DynamicAxes, WeightStorage.Float32);
    }

    /// <summary>Exports the model with float16 or int8 weights (opset 17, dynamic axes); the
    /// computation and the logits stay float32.</summary>
    internal static void exportQuantized(Model.CyvivexModel model, string outputPath, OnnxQuantization quantization) {
        // Opset 17 and dynamic axes are fixed here, and any case that is not Float16Quantization
        // gets int8 storage.
        writeModel(model, outputPath, 17, true, quantization.IsFloat16Quantization ? WeightStorage.Float16 : WeightStorage.Int8);
    }

    private static void writeModel(Model.CyvivexModel model, string outputPath, int opset, bool dynamicAxes, WeightStorage storage) {
        Types.ModelConfig config = model.Config;
        // The graph below has only dense-block and multi-head-attention paths, so other models are
        // refused before any weight is copied or any file is written.
        if (config.MoeConfig.IsSome || config.AttentionType.IsMLA || model.HasSoftPrompt || model.HasPrefixModule) {
            throw new NotSupportedException("ONNX export supports dense models with multi-head attention only");
        }
        var weights = new Dictionary<string, torch.Tensor>(StringComparer.Ordinal);
        using (torch.no_grad()) {
            foreach (var entry in model.state_dict()) {
                // Detached, contiguous CPU float32 copies let GraphBuilder read raw floats with
                // data<float>() whatever the model's device or dtype.
                weights[entry.Key] = entry.Value.detach().to(torch.CPU).to_type(torch.ScalarType.Float32).contiguous();
            }
        }
        var g = new GraphBuilder(storage);
        buildForward(g, config, weights, opset);
        // GetDirectoryName gives null or empty for a root path, hence the check before
        // CreateDirectory.
        string parent = Path.GetDirectoryName(Path.GetFullPath(outputPath));
        if (!string.IsNullOrEmpty(parent)) {
            Directory.CreateDirectory(parent);
        }
        var metadata = new Dictionary<string, string> {
            ["context_length"] = config.ContextLength.ToString(),
            ["vocab_size"] = config.VocabSize.ToString(),
            ["weights"] = storage.ToString(),
        };
        // The whole file is built in memory and written in one call, which replaces any existing
        // file at outputPath.
        File.WriteAllBytes(outputPath, g.serialize(opset, dynamicAxes, config, metadata));
        logger.LogInformation("Exported ONNX model to {Path} (opset {Opset}, {Nodes} nodes, {Storage} weights)", outputPath, opset, g.nodeCount, storage);
    }

    private static void buildForward(GraphBuilder g, Types.ModelConfig config, Dictionary<string, torch.Tensor> w, int opset) {
        int heads = config.NumHeads;
        int kvHeads = config.NumKvHeads;
        // Integer division: for example, EmbDim 512 with 8 heads gives headDim 64 and half 32.
        int headDim = config.EmbDim / config.NumHeads;
        long half = headDim / 2;

        // Sequence length, positions and the additive attention mask [seq, seq].
        string shape = g.node("Shape", new[] { "input_ids" });
        // The shape of input_ids is [batch, seq]; index 1 is the sequence length, read at run time
        // so that dynamic axes work.
        string seq = g.node("Gather", new[] { shape, g.int64Scalar(1) }, ("axis", 0L));
        string seq1d = g.node("Unsqueeze", new[] { seq, g.int64s(new long[] { 0 }) });
        string positions = g.node("Range", new[] { g.int64Scalar(0), seq, g.int64Scalar(1) });
        string queryPos = g.node("Unsqueeze", new[] { positions, g.int64s(new long[] { 1 }) });
        string keyPos = g.node("Unsqueeze", new[] { positions, g.int64s(new long[] { 0 }) });
        // Causal rule: a key is allowed unless it comes after the query. For example, query 1 may
        // see keys 0 and 1 but not key 2.
        string allowed = g.node("Not", new[] { g.node("Greater", new[] { keyPos, queryPos }) });
        if (config.AttentionPattern.IsSlidingWindowWithGlobal) {
            string stride = g.int64Scalar(config.AttentionPattern._globalStride);
            // Within the causal set, a pair is kept when the key is inside the window behind the
            // query, or either position is a multiple of the stride. With window 4 and stride 8,
            // query 10 sees keys 7 to 10 and, as global keys, 0 and 8, but not key 5.
            string band = g.node("Less", new[] { g.node("Sub", new[] { queryPos, keyPos }), g.int64Scalar(config.AttentionPattern._windowSize) });
            string globalKey = g.node("Equal", new[] { g.node("Mod", new[] { keyPos, stride }), g.int64Scalar(0) });
            string globalQuery = g.node("Equal", new[] { g.node("Mod", new[] { queryPos, stride }), g.int64Scalar(0) });
            allowed = g.node("And", new[] { allowed, g.node("Or", new[] { g.node("Or", new[] { band, globalKey }), globalQuery }) });
        }
        // Allowed pairs add 0 to the scores and blocked pairs add negative infinity, so Softmax
        // gives blocked pairs zero weight. The [seq, seq] mask broadcasts over batch and heads.
        string mask = g.node("Where", new[] { allowed, g.floatScalar(0f), g.floatScalar(float.NegativeInfinity) });

        // Rotary tables sliced to the sequence: [seq, headDim / 2].
        var tables = Model.buildRopeTables(headDim, config.ContextLength, config.RopeBase, config.RopeScaling);
        // The tables hold ContextLength rows and are stored whole. Slicing axis 0 from 0 to seq
        // keeps one row per position at run time.
        string cos = g.node("Slice", new[] { g.floatTensor("rope_cos", tables.Item1), g.int64s(new long[] { 0 }), seq1d, g.int64s(new long[] { 0 }) });
        string sin = g.node("Slice", new[] { g.floatTensor("rope_sin", tables.Item2), g.int64s(new long[] { 0 }), seq1d, g.int64s(new long[] { 0 }) });
        // Their floats were already copied into managed arrays for the initializers, so the
        // tensors can go.
        tables.Item1.Dispose();
        tables.Item2.Dispose();

        // The embedding stays untransposed as [vocab, emb], so Gather on axis 0 picks one row per
        // token id. Under int8 storage its scales therefore run per row.
        string embedding = g.weight("tokenEmbedding.weight", w["tokenEmbedding.weight"], false);
        string hidden = g.node("Gather", new[] { embedding, "input_ids" }, ("axis", 0L));
        // The attention scale is 1/√headDim, for example 0.125 for headDim 64.
        string scale = g.floatScalar((float)(1.0 / Math.Sqrt(headDim)));
        for (int i = 0; i < config.NumLayers; ++i) {
            string p = "block" + i + ".";
            string normed = norm(g, config, w, p + "norm1", hidden, opset);
            string q = splitHeads(g, linear(g, w, p + "attn.wQ", normed), heads, headDim);
            string k = splitHeads(g, linear(g, w, p + "attn.wK", normed), kvHeads, headDim);
            string v = splitHeads(g, linear(g, w, p + "attn.wV", normed), kvHeads, headDim);
            // The kvHeads key heads are rotated before they are repeated. Every copy uses the same
            // positions, so rotating first gives the same values.
            q = rope(g, q, cos, sin, half, headDim);
            k = rope(g, k, cos, sin, half, headDim);
            if (kvHeads < heads) {
                k = expandKv(g, k, heads, kvHeads, headDim);
                v = expandKv(g, v, heads, kvHeads, headDim);
            }
            // Scores are q · kᵀ over [batch, heads, seq, seq], scaled and then masked; Softmax
            // runs over the key axis.
            string kT = g.node("Transpose", new[] { k }, ("perm", new long[] { 0, 1, 3, 2 }));
            string scores = g.node("Add", new[] { g.node("Mul", new[] { g.node("MatMul", new[] { q, kT }), scale }), mask });
            string probs = g.node("Softmax", new[] { scores }, ("axis", -1L));
            string attn = g.node("MatMul", new[] { probs, v });
            // The heads go back to [batch, seq, heads, headDim]. Reshape with 0, 0 then keeps
            // batch and sequence and joins the heads into heads × headDim.
            string merged = g.node("Reshape", new[] { g.node("Transpose", new[] { attn }, ("perm", new long[] { 0, 2, 1, 3 })), g.int64s(new long[] { 0, 0, (long)heads * headDim }) });
            // Residual connection: the output projection is added to the block input. The FFN
            // below does the same after norm2.
            hidden = g.node("Add", new[] { hidden, linear(g, w, p + "attn.wO", merged) });

            string normed2 = norm(g, config, w, p + "norm2", hidden, opset);
            string ffn;
            if (config.ActivationType.IsSwiGLU) {
                string gate = linear(g, w, p + "ffn.swigluGate", normed2);
                // SiLU is built as gate · sigmoid(gate). The result is multiplied by the up
                // projection and passed through the down projection.
                string silu = g.node("Mul", new[] { gate, g.node("Sigmoid", new[] { gate }) });
                ffn = linear(g, w, p + "ffn.swigluDown", g.node("Mul", new[] { silu, linear(g, w, p + "ffn.swigluUp", normed2) }));
            } else {
                string up = linear(g, w, p + "ffn.geluUp", normed2);
                // Exact GELU: 0.5 · x · (1 + erf(x / √2)).
                string erf = g.node("Erf", new[] { g.node("Mul", new[] { up, g.floatScalar((float)(1.0 / Math.Sqrt(2.0))) }) });
                string gelu = g.node("Mul", new[] { g.node("Mul", new[] { up, g.floatScalar(0.5f) }), g.node("Add", new[] { erf, g.floatScalar(1f) }) });
                ffn = linear(g, w, p + "ffn.geluDown", gelu);
            }
            hidden = g.node("Add", new[] { hidden, ffn });
        }
        string final = norm(g, config, w, "finalNorm", hidden, opset);
        // Without an lmHead.weight, the head is the transposed embedding, [emb, vocab]. Under
        // float16 or int8 storage this reuses the embedding's Cast or DequantizeLinear output.
        string head = w.ContainsKey("lmHead.weight")
            ? g.weight("lmHead.weight", w["lmHead.weight"], true)
            : g.node("Transpose", new[] { embedding }, ("perm", new long[] { 1, 0 }));
        // Only this node gets a fixed output name, and it must match the graph output "logits"
        // that serialize declares.
        g.node("MatMul", new[] { final, head }, output: "logits");
    }

    /// <summary>x · Wᵀ (+ bias) for the linear layer under prefix.</summary>
    private static string linear(GraphBuilder g, Dictionary<string, torch.Tensor> w, string prefix, string x) {
        // Weights are stored transposed to [in, out] so MatMul takes the activations on the left.
        // A bias, if the state dict has one, stays float32 in every storage mode.
        string y = g.node("MatMul", new[] { x, g.weight(prefix + ".weight", w[prefix + ".weight"], true) });
        return w.TryGetValue(prefix + ".bias", out torch.Tensor bias) ? g.node("Add", new[] { y, g.floatTensor(prefix + ".bias", bias) }) : y;
    }

    /// <summary>RMSNorm (epsilon 1e-6) or LayerNorm (epsilon 1e-5), as Model.createNorm builds them.</summary>
    private static string norm(GraphBuilder g, Types.ModelConfig config, Dictionary<string, torch.Tensor> w, string prefix, string x, int opset) {
        string weight = g.floatTensor(prefix + ".weight", w[prefix + ".weight"]);
        // NormType tags 1 and 2 build x / √(mean(x²) + 1e-6) · weight. Any other tag uses
        // LayerNormalization, which also needs a bias in the state dict.
        if (config.NormType.Tag == 1 || config.NormType.Tag == 2) {
            string square = g.node("Mul", new[] { x, x });
            // From opset 18, ReduceMean takes its axes as an input tensor; earlier opsets take
            // them as an attribute.
            string meanSquare = opset >= 18
                ? g.node("ReduceMean", new[] { square, g.int64s(new long[] { -1 }) }, ("keepdims", 1L))
                : g.node("ReduceMean", new[] { square }, ("axes", new long[] { -1 }), ("keepdims", 1L));
            string root = g.node("Sqrt", new[] { g.node("Add", new[] { meanSquare, g.floatScalar(1e-6f) }) });
            return g.node("Mul", new[] { g.node("Div", new[] { x, root }), weight });
        }
        return g.node("LayerNormalization", new[] { x, weight, g.floatTensor(prefix + ".bias", w[prefix + ".bias"]) }, ("axis", -1L), ("epsilon", 1e-5f));
    }

    /// <summary>[batch, seq, heads × headDim] → [batch, heads, seq, headDim].</summary>
    private static string splitHeads(GraphBuilder g, string x, int heads, int headDim) {
        // Reshape dims 0, 0 copy batch and sequence from the input.
        string reshaped = g.node("Reshape", new[] { x, g.int64s(new long[] { 0, 0, heads, headDim }) });
        return g.node("Transpose", new[] { reshaped }, ("perm", new long[] { 0, 2, 1, 3 }));
    }

    /// <summary>Rotate-half rotary encoding, as Model.applyRope.</summary>
    private static string rope(GraphBuilder g, string x, string cos, string sin, long half, long headDim) {
        string axis = g.int64s(new long[] { 3 });
        // x1 is the first half of the head dimension and x2 the second. The output is [x1·cos −
        // x2·sin, x2·cos + x1·sin], with the [seq, half] tables broadcasting over batch and heads.
        string x1 = g.node("Slice", new[] { x, g.int64s(new long[] { 0 }), g.int64s(new long[] { half }), axis });
        string x2 = g.node("Slice", new[] { x, g.int64s(new long[] { half }), g.int64s(new long[] { headDim }), axis });
        string first = g.node("Sub", new[] { g.node("Mul", new[] { x1, cos }), g.node("Mul", new[] { x2, sin }) });
        string second = g.node("Add", new[] { g.node("Mul", new[] { x2, cos }), g.node("Mul", new[] { x1, sin }) });
        return g.node("Concat", new[] { first, second }, ("axis", -1L));
    }

    /// <summary>Repeats key/value heads as Model.expandKvHeads: query head h reads head h / repeat.</summary>
    private static string expandKv(GraphBuilder g, string x, int heads, int kvHeads, int headDim) {
        // Integer division: 8 heads over 2 kv heads gives repeat 4. Then [b, 2, s, d] becomes [b,
        // 2, 1, s, d], is expanded to [b, 2, 4, s, d] and reshaped to [b, 8, s, d], where 0 copies
        // batch and -1 infers seq.
        int repeat = heads / kvHeads;
        string unsqueezed = g.node("Unsqueeze", new[] { x, g.int64s(new long[] { 2 }) });
        string expanded = g.node("Expand", new[] { unsqueezed, g.int64s(new long[] { 1, 1, repeat, 1, 1 }) });
        return g.node("Reshape", new[] { expanded, g.int64s(new long[] { 0, heads, -1, headDim }) });
    }

    /// <summary>Collects nodes and initializers of one graph and writes the ModelProto.</summary>
    private sealed class GraphBuilder {
        private readonly WeightStorage storage;
        /// <summary>
        /// Encoded NodeProto and TensorProto bytes, kept in insertion order; serialize embeds them
        /// as they are.
        /// </summary>
        private readonly List<byte[]> nodes = new List<byte[]>();
        private readonly List<byte[]> initializers = new List<byte[]>();
        /// <summary>
        /// Maps a constant's value key to the name of the initializer already emitted for it.
        /// </summary>
        private readonly Dictionary<string, string> constants = new Dictionary<string, string>(StringComparer.Ordinal);

        internal GraphBuilder(WeightStorage storage) { this.storage = storage; }

        internal int nodeCount => nodes.Count;

        /// <summary>
        /// Names come from a static counter, so every call yields a new name, even across builders;
        /// node outputs depend on this to stay unique.
        /// </summary>
        private static string fresh(string prefix) => prefix + "_" + (++counter);

        internal string node(string opType, string[] inputs, params (string name, object value)[] attributes) =>
            node(opType, inputs, null, attributes);

        /// <summary>
        /// NodeProto fields: 1 input, 2 output, 3 name, 4 op_type, 5 attribute. A given output name
        /// is used as it stands; otherwise a fresh one is made.
        /// </summary>
        internal string node(string opType, string[] inputs, string output, params (string name, object value)[] attributes) {
            string outName = output ?? fresh(opType);
            var pw = new ProtoWriter();
            foreach (string input in inputs) pw.str(1, input);
            pw.str(2, outName);
            pw.str(3, fresh("node_" + opType));
            pw.str(4, opType);
            foreach (var (name, value) in attributes) {
                pw.message(5, a => {
                    a.str(1, name);
                    switch (value) {
                        // AttributeProto fields: name 1, f 2, i 3, ints 8, and type 20 (1 FLOAT, 2
                        // INT, 7 INTS). A negative long such as axis -1 is cast to ulong, which
                        // gives protobuf's ten-byte varint for negative int64. Any other value
                        // type throws.
                        case long i: a.varint(3, (ulong)i); a.varint(20, 2); break;
                        case float f: a.fixed32(2, f); a.varint(20, 1); break;
                        case long[] ints: foreach (long i in ints) a.varint(8, (ulong)i); a.varint(20, 7); break;
                        default: throw new ArgumentException($"attribute {name}: unsupported value");
                    }
                });
            }
            nodes.Add(pw.toArray());
            return outName;
        }

        /// <summary>
        /// TensorProto fields: dims 1, data_type 2, name 8, raw_data 9. An empty dims list makes a
        /// scalar.
        /// </summary>
        private void initializer(string name, int dataType, long[] dims, byte[] raw) {
            var pw = new ProtoWriter();
            foreach (long d in dims) pw.varint(1, (ulong)d);
            pw.varint(2, (ulong)dataType);
            pw.str(8, name);
            pw.bytes(9, raw);
            initializers.Add(pw.toArray());
        }

        internal string int64s(long[] values) {
            // Constants are cached by value, so every use of [0] shares one initializer. The
            // "i64[" and "i64:" prefixes keep a one-element list apart from a scalar, since their
            // ranks differ.
            string key = "i64[" + string.Join(",", values) + "]";
            if (!constants.TryGetValue(key, out string name)) {
                name = fresh("const_i64");
                initializer(name, OnnxInt64, new long[] { values.Length }, values.SelectMany(v => BitConverter.GetBytes(v)).ToArray());
                constants[key] = name;
            }
            return name;
        }

        internal string int64Scalar(long value) {
            string key = "i64:" + value;
            if (!constants.TryGetValue(key, out string name)) {
                name = fresh("const_i64");
                initializer(name, OnnxInt64, Array.Empty<long>(), BitConverter.GetBytes(value));
                constants[key] = name;
            }
            return name;
        }

        internal string floatScalar(float value) {
            // Keyed by bit pattern, so 0 and −0 get separate initializers while equal values share
            // one.
            string key = "f32:" + BitConverter.SingleToInt32Bits(value);
            if (!constants.TryGetValue(key, out string name)) {
                name = fresh("const_f32");
                initializer(name, OnnxFloat, Array.Empty<long>(), BitConverter.GetBytes(value));
                constants[key] = name;
            }
            return name;
        }

        /// <summary>
        /// Copies the tensor's floats into a new managed array.
        /// </summary>
        private static float[] values(torch.Tensor t) => t.to_type(torch.ScalarType.Float32).contiguous().data<float>().ToArray();

        private static byte[] floatBytes(float[] data) {
            var raw = new byte[data.Length * 4];
            Buffer.BlockCopy(data, 0, raw, 0, raw.Length);
            return raw;
        }

        /// <summary>A float32 initializer (norm weights, biases, rotary tables).</summary>
        internal string floatTensor(string name, torch.Tensor t) {
            initializer(name, OnnxFloat, t.shape, floatBytes(values(t)));
            return name;
        }

        /// <summary>
        /// A weight matrix in the chosen storage; transposed ([in, out], for MatMul) when
        /// transpose is set. Returns the name of its float32 value in the graph.
        /// </summary>
        internal string weight(string name, torch.Tensor t, bool transpose) {
            using torch.Tensor m = transpose ? t.t().contiguous() : t.contiguous();
            // m is the transposed copy when one is asked for, and it is disposed when weight
            // returns. dims describe the stored layout.
            long[] dims = m.shape;
            float[] data = values(m);
            switch (storage) {
                case WeightStorage.Float16: {
                    var raw = new byte[data.Length * 2];
                    for (int i = 0; i < data.Length; ++i) {
                        // Each value is rounded to half precision and written low byte first. The
                        // Cast node turns it back into float32 for the rest of the graph.
                        ushort bits = BitConverter.HalfToUInt16Bits((Half)data[i]);
                        raw[2 * i] = (byte)bits;
                        raw[2 * i + 1] = (byte)(bits >> 8);
                    }
                    initializer(name, OnnxFloat16, dims, raw);
                    return node("Cast", new[] { name }, ("to", (long)OnnxFloat));
                }
                case WeightStorage.Int8: {
                    // Symmetric, one scale per output channel: columns of [in, out], rows of the
                    // embedding [vocab, emb].
                    int axis = transpose ? 1 : 0;
                    long rows = dims[0], cols = dims[1];
                    long channels = dims[axis];
                    var scales = new float[channels];
                    // The first pass finds each channel's largest absolute value, and the scale is
                    // that value / 127, so it maps to ±127. A channel max of 1.27 gives scale
                    // 0.01, so 0.5 is stored as 50. An all-zero channel gets scale 1, avoiding a
                    // division by zero.
                    for (long r = 0; r < rows; ++r)
                        for (long c = 0; c < cols; ++c) {
                            long ch = axis == 1 ? c : r;
                            scales[ch] = Math.Max(scales[ch], Math.Abs(data[r * cols + c]));
                        }
                    for (long ch = 0; ch < channels; ++ch) scales[ch] = scales[ch] > 0f ? scales[ch] / 127f : 1f;
                    var raw = new byte[data.Length];
                    for (long r = 0; r < rows; ++r)
                        for (long c = 0; c < cols; ++c) {
                            long ch = axis == 1 ? c : r;
                            // Values are clamped to [−127, 127] and stored as two's-complement
                            // bytes.
                            raw[r * cols + c] = (byte)(sbyte)Math.Clamp(Math.Round(data[r * cols + c] / scales[ch]), -127, 127);
                        }
                    initializer(name, OnnxInt8, dims, raw);
                    initializer(name + "_scale", OnnxFloat, new long[] { channels }, floatBytes(scales));
                    // The zero points are all zero, so DequantizeLinear yields stored value ×
                    // scale along the channel axis.
                    initializer(name + "_zero_point", OnnxInt8, new long[] { channels }, new byte[channels]);
                    return node("DequantizeLinear", new[] { name, name + "_scale", name + "_zero_point" }, ("axis", (long)axis));
                }
                default:
                    // Float32 storage needs no conversion node; the initializer name is the value
                    // itself.
                    initializer(name, OnnxFloat, dims, floatBytes(data));
                    return name;
            }
        }

        /// <summary>
        /// ValueInfoProto: name 1, then type 2 → tensor_type 1 → elem_type 1 and shape 2. Each
        /// dimension is written as dim_param 2 when it is a name and as dim_value 1 otherwise.
        /// </summary>
        private static void valueInfo(ProtoWriter pw, int field, string name, int elemType, object[] dims) {
            pw.message(field, vi => {
                vi.str(1, name);
                vi.message(2, type => type.message(1, tensor => {
                    tensor.varint(1, (ulong)elemType);
                    tensor.message(2, shape => {
                        foreach (object d in dims) {
                            shape.message(1, dim => {
                                if (d is string param) dim.str(2, param); else dim.varint(1, (ulong)(long)d);
                            });
                        }
                    });
                }));
            });
        }

        internal byte[] serialize(int opset, bool dynamicAxes, Types.ModelConfig config, Dictionary<string, string> metadata) {
            // With dynamic axes, batch and sequence are named symbols; otherwise the shape is
            // fixed to batch 1 and ContextLength tokens.
            object batch = dynamicAxes ? "batch" : 1L;
            object sequence = dynamicAxes ? "sequence" : (object)(long)config.ContextLength;
            var model = new ProtoWriter();
            // ModelProto fields: ir_version 1 (set to 8), producer_name 2, producer_version 3 (the
            // assembly version or "0"), graph 7, opset_import 8, metadata_props 14.
            model.varint(1, 8);
            model.str(2, "cyvivex");
            model.str(3, typeof(OnnxExport).Assembly.GetName().Version?.ToString() ?? "0");
            model.message(7, graph => {
                // GraphProto fields: node 1, name 2, initializer 5, input 11, output 12. Nodes
                // keep the order in which buildForward added them, which puts each node after the
                // nodes producing its inputs.
                foreach (byte[] n in nodes) graph.bytes(1, n);
                graph.str(2, "cyvivex");
                foreach (byte[] t in initializers) graph.bytes(5, t);
                valueInfo(graph, 11, "input_ids", OnnxInt64, new[] { batch, sequence });
                valueInfo(graph, 12, "logits", OnnxFloat, new[] { batch, sequence, (object)(long)config.VocabSize });
            });
            // The empty domain selects the default ONNX operator set at the requested version.
            model.message(8, op => { op.str(1, ""); op.varint(2, (ulong)opset); });
            foreach (var entry in metadata) {
                model.message(14, kv => { kv.str(1, entry.Key); kv.str(2, entry.Value); });
            }
            return model.toArray();
        }
    }

    /// <summary>Protocol-buffer wire encoding of the few field kinds the ONNX messages use.</summary>
    private sealed class ProtoWriter {
        private readonly MemoryStream stream = new MemoryStream();

        private void raw(ulong value) {
            // Base-128 varint: seven bits per byte, lowest bits first, with the high bit set on
            // every byte but the last. For example, 300 becomes 0xAC 0x02.
            while (value >= 0x80) {
                stream.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            stream.WriteByte((byte)value);
        }

        /// <summary>
        /// The field key is the field number shifted left by 3, ORed with the wire type. Field 5,
        /// length-delimited, gives 42.
        /// </summary>
        private void tag(int field, int wireType) => raw((ulong)((field << 3) | wireType));

        internal void varint(int field, ulong value) { tag(field, 0); raw(value); }

        /// <summary>
        /// Wire type 5 carries the float's four raw bytes.
        /// </summary>
        internal void fixed32(int field, float value) { tag(field, 5); stream.Write(BitConverter.GetBytes(value)); }

        /// <summary>
        /// Wire type 2 writes a length varint, then the bytes.
        /// </summary>
        internal void bytes(int field, byte[] value) { tag(field, 2); raw((ulong)value.Length); stream.Write(value); }

        internal void str(int field, string value) => bytes(field, Encoding.UTF8.GetBytes(value));

        /// <summary>
        /// The nested message is encoded into its own writer first, because its length has to
        /// precede it.
        /// </summary>
        internal void message(int field, Action<ProtoWriter> write) {
            var inner = new ProtoWriter();
            write(inner);
            bytes(field, inner.toArray());
        }

        internal byte[] toArray() => stream.ToArray();
    }
}
