/*
 * Declares shared static state for the partial OnnxExport class: one logger and a mutable integer
 * counter.
 */
using Microsoft.Extensions.Logging;
using Cyvivex;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.ML.Tokenizers;
using TorchSharp;
using TorchSharp.PyBridge;

namespace Cyvivex;

static partial class OnnxExport {
    /// <summary>
    /// Created once at type initialization and shared by every part of this partial class.
    /// </summary>
    internal static readonly ILogger logger = Logging.getLogger("Cyvivex.OnnxExport");
    internal static int counter = 0;
}
