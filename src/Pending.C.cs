using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.ML.Tokenizers;
using ModelContextProtocol.Client;
using TorchSharp;

// TEMPORARY entries of group C (job 28, `infer`): the generation loops of the Inference module.
namespace Cyvivex
{
    public static partial class Inference
    {
        internal static Types.GenerationResult generateCore(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            int contextLength, torch.Device device, FSharpOption<FSharpFunc<int, Unit>> onToken)
            => throw new NotImplementedException("generateCore: not available yet");

        internal static Types.GenerationResult generateCoreWithKvCache(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            torch.Device device, FSharpOption<FSharpFunc<int, Unit>> onToken)
            => throw new NotImplementedException("generateCoreWithKvCache: not available yet");

        internal static int[] generateMtpDraftChainCore(
            Model.CyvivexModel model, torch.Tensor initialHidden, int firstToken, int maxDraftTokens, torch.Device device)
            => throw new NotImplementedException("generateMtpDraftChainCore: not available yet");

        internal static Types.GenerationResult generateCoreSpeculative(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            torch.Device device, int skipLayers, FSharpOption<FSharpFunc<int, Unit>> onToken)
            => throw new NotImplementedException("generateCoreSpeculative: not available yet");

        public static Task<Types.GenerationResult> generateWithToolsUsingPolicy(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, Types.InferenceInput input,
            torch.Device device, FSharpList<McpClientTool> clientTools, ToolPolicy.ToolUsePolicy policy,
            FSharpOption<Types.IVerifier> verifier, int timeoutSeconds, CancellationToken ct)
            => throw new NotImplementedException("generateWithToolsUsingPolicy: not available yet");
    }
}
