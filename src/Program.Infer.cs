using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ModelContextProtocol.Client;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Program
    {
        /// <summary>
        /// Loads the tokenizer and the TorchSharp model of the checkpoint (memory-mapped with
        /// --mmap; the offload settings travel in genConfig.Offload), then
        /// answers the prompt, or with --interactive every non-empty line of standard input until
        /// it ends. Returns the last non-zero code of an answer, else 0.
        /// </summary>
        internal static int inferTorchModel(FSharpOption<string> promptOpt, FSharpOption<string> prefixOpt, FSharpOption<string> suffixOpt, FSharpOption<string> outputOpt,
            bool showConfidence, bool showSentiment, bool interactive, bool benchmarkFlag, bool searchFlag, bool mmapFlag, string tokenizerDir,
            string checkpointDir, FSharpOption<VerificationOptions> verificationOptions, Types.GenerationConfig genConfig,
            FSharpOption<Types.AgentLoopConfig> searchConfig, torch.Device device, string checkpointPath, Unit unitVar)
        {
            var tokenizer = Tokenizer.load(tokenizerDir);
            Model.CyvivexModel model;
            if (mmapFlag)
            {
                // The weights are read from the mapped file into the model built from the
                // checkpoint's config, then moved to the device.
                var metadata = Checkpoint.loadMetadata(checkpointPath);
                model = new Model.CyvivexModel("cyvivex", metadata.ModelConfig);
                using (var handle = MmapLoading.openMmapModel(Path.Combine(checkpointDir, "model.safetensors")))
                {
                    var stateDict = MmapLoading.loadMmapStateDict(handle);
                    var tensors = new Dictionary<string, torch.Tensor>();
                    foreach (var kv in stateDict)
                        tensors[kv.Key] = kv.Value;
                    model.load_state_dict(tensors);
                    foreach (var t in tensors.Values)
                        t.Dispose();
                }
                model.to(device);
            }
            else
            {
                model = Checkpoint.load(checkpointDir, device).Item1;
            }
            model.eval();

            // With --search the servers of ./mcp.json are started and their search tool is handed
            // to generation, as agent does; with no search tool generation stays plain.
            var servers = searchFlag ? Config.loadMcpServers("mcp.json") : FSharpResult<FSharpList<Types.McpServerConfig>, string>.NewOk(FSharpList<Types.McpServerConfig>.Empty);
            if (servers.IsError)
            {
                Console.WriteLine($"Error: {servers.ErrorValue}");
                return 3;
            }
            var (searchTool, toolTimeout, clients) = startSearchTool(servers.ResultValue);
            var tools = searchTool == null ? FSharpList<McpClientTool>.Empty : FSharpList<McpClientTool>.Cons(searchTool.Item2, FSharpList<McpClientTool>.Empty);
            try
            {
                if (!interactive)
                    return inferAnswerPrompt(promptOpt, prefixOpt, suffixOpt, outputOpt, showConfidence, showSentiment, benchmarkFlag, searchFlag, verificationOptions, genConfig, searchConfig, device, model, null, tokenizer, tools, toolTimeout, null);

                int code = 0;
                while (true)
                {
                    if (!Console.IsInputRedirected)
                        Console.Write("> ");
                    string line = Console.In.ReadLine();
                    if (line == null)
                        break;
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    int answer = inferAnswerPrompt(FSharpOption<string>.Some(line), prefixOpt, suffixOpt, outputOpt, showConfidence, showSentiment, benchmarkFlag, searchFlag, verificationOptions, genConfig, searchConfig, device, model, null, tokenizer, tools, toolTimeout, null);
                    if (answer != 0)
                        code = answer;
                }
                return code;
            }
            finally
            {
                disconnectMcpClients(clients);
            }
        }

        /// <summary>
        /// Generates the answer (KV-cached, through the tool loop when a search tool is given,
        /// with the tool's server timeout). With verification options, up to MaxPasses answers are
        /// generated and each is scored by the verifier (the learned one when given, else a
        /// prompt-based verifier that asks the same model) under a policy whose acceptance
        /// threshold is the option's; the first answer that passes is kept, otherwise the best
        /// scored one (passing first, then by score, earliest on a tie).
        /// </summary>
        internal static Tuple<Types.GenerationResult, FSharpOption<Verifier.VerificationDecision>> generateWithOptionalVerification(
            FSharpOption<VerifierRuntime.LearnedVerifierResources> learnedVerifierResources, Model.CyvivexModel model,
            Microsoft.ML.Tokenizers.BpeTokenizer tokenizer, Types.GenerationConfig genConfig, torch.Device device,
            FSharpOption<VerificationOptions> verificationOptions, Types.InferenceInput inferenceInput, FSharpList<McpClientTool> tools, int toolTimeout)
        {
            Func<Types.GenerationResult> generate = () => tools.IsEmpty
                ? Inference.generateWithKvCache(model, tokenizer, genConfig, inferenceInput, device)
                : Inference.generateWithTools(model, tokenizer, genConfig, inferenceInput, device, tools, toolTimeout, CancellationToken.None).GetAwaiter().GetResult();
            if (verificationOptions == null)
                return Tuple.Create(generate(), (FSharpOption<Verifier.VerificationDecision>)null);

            var options = verificationOptions.Value;
            Types.IVerifier verifier;
            Verifier.VerificationPolicy policy;
            if (learnedVerifierResources != null)
            {
                verifier = learnedVerifierResources.Value.Verifier;
                policy = Verifier.VerificationPolicyModule.withThreshold(options.Threshold, learnedVerifierResources.Value.Policy);
            }
            else
            {
                var generateFn = FuncConvert.FromFunc<string, Types.GenerationResult>(prompt =>
                    Inference.generateWithKvCache(model, tokenizer, genConfig, new Types.InferenceInput(prompt, null, null), device));
                verifier = Verifier.createPromptBasedVerifier(generateFn, null);
                policy = Verifier.VerificationPolicyModule.withThreshold(options.Threshold, Verifier.VerificationPolicyModule.defaultPolicy);
            }

            Tuple<Types.GenerationResult, Verifier.VerificationDecision> best = null;
            for (int pass = 0; pass < options.MaxPasses; pass++)
            {
                var result = generate();
                var decision = Verifier.verifyResult(policy, verifier, inferenceInput.UserMessage, result);
                if (best == null
                    || (decision.Passed && !best.Item2.Passed)
                    || (decision.Passed == best.Item2.Passed && decision.Score > best.Item2.Score))
                    best = Tuple.Create(result, decision);
                if (decision.Passed)
                    break;
            }
            return Tuple.Create(best.Item1, FSharpOption<Verifier.VerificationDecision>.Some(best.Item2));
        }
    }
}
