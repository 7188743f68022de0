using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.ML.Tokenizers;
using ModelContextProtocol.Client;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Inference
    {
        /// <summary>
        /// Tool-assisted generation (ReAct loop). The model generates (KV-cached) until it closes a
        /// tool-call block (tokens 530 ... 531, scanned by McpClient.accumulateToken; at most
        /// config.MaxToolCalls calls). The policy, with the optional verifier, decides whether the
        /// call runs; a call that runs goes to the MCP tool of that name with timeoutSeconds to
        /// answer. The tool's text (or the reason it did not run) is appended to the context and
        /// generation continues from there, within config.MaxTokens generated tokens in all. The
        /// result is the last round's answer with the calls that ran and, as its cited sources,
        /// their replies (tool name, arguments, reply text).
        /// </summary>
        public static async Task<Types.GenerationResult> generateWithToolsUsingPolicy(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, Types.InferenceInput input,
            torch.Device device, FSharpList<McpClientTool> clientTools, ToolPolicy.ToolUsePolicy policy,
            FSharpOption<Types.IVerifier> verifier, int timeoutSeconds, CancellationToken ct)
        {
            var context = new List<int>(formatPromptTokens(tokenizer, config, input));
            var decode = FuncConvert.FromFunc<int[], string>(ids => Tokenizer.decode(tokenizer, ids));
            var state = new Types.ToolCallState(Types.ToolCallPhase.NoToolCall, new List<int>(), FSharpList<Types.ToolCallInfo>.Empty, 0, config.MaxToolCalls);
            var invoked = new List<Types.ToolCallInfo>();
            var sources = new List<Types.CitedSource>();
            int remaining = config.MaxTokens;
            Types.GenerationResult result;
            while (true)
            {
                ct.ThrowIfCancellationRequested();
                var roundConfig = new Types.GenerationConfig(
                    remaining, config.Temperature, config.TopK, config.TopP, config.RepetitionPenalty,
                    config.StopSequences, config.Mode, config.StructuredSchema, config.ThinkingEnabled, config.HideThinking,
                    config.ToolsEnabled, config.MaxToolCalls, config.Offload, config.PagedAttention, config.MmapLoading,
                    config.SpeculativeDecoding, config.MaxDraftTokens, config.ConfidenceThreshold, config.DraftSource,
                    config.TreeConfig, config.CodeSampling);
                result = generateKvCached(model, tokenizer, roundConfig, context.ToArray(), device, null, token =>
                {
                    // The state stays complete after a call; only a block that closes now pauses.
                    bool answered = McpClient.shouldPauseForToolCall(state);
                    state = McpClient.accumulateToken(state, token, decode, null);
                    return !answered && McpClient.shouldPauseForToolCall(state)
                        ? FSharpOption<Types.StopReason>.Some(Types.StopReason.ToolCallRequested)
                        : null;
                });
                context.AddRange(result.TokenIds);
                remaining -= result.TokenIds.Length;
                if (!result.StopReason.Equals(Types.StopReason.ToolCallRequested) || remaining <= 0)
                    break;

                Types.ToolCallInfo call = ListModule.Last(state.parsedToolCalls);
                var decisions = ToolPolicy.partitionToolCalls(policy, verifier, input.UserMessage, result,
                    FSharpList<Types.ToolCallInfo>.Cons(call, FSharpList<Types.ToolCallInfo>.Empty));
                string observation;
                if (decisions.Item1.IsEmpty)
                {
                    observation = "Tool call skipped: " + decisions.Item2.Head.Reason;
                }
                else
                {
                    McpClientTool tool = clientTools.FirstOrDefault(t => string.Equals(t.Name, call.Name));
                    if (tool == null)
                    {
                        observation = $"Error: unknown tool '{call.Name}'";
                    }
                    else
                    {
                        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                        cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                        try
                        {
                            var reply = await tool.CallAsync(McpClient.parseToolArguments(call.Arguments), null, null, cts.Token);
                            observation = string.Join("\n\n", ListModule.Choose(McpClient.TextFromContent.Instance, ListModule.OfSeq(reply.Content)));
                        }
                        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                        {
                            observation = $"Error: tool '{call.Name}' timed out after {timeoutSeconds}s";
                        }
                        invoked.Add(call);
                        sources.Add(new Types.CitedSource(sources.Count + 1, call.Name, call.Arguments, observation));
                    }
                }
                context.AddRange(Tokenizer.encode(tokenizer, observation));
            }
            return new Types.GenerationResult(
                result.Text, result.ThinkingText, result.TokenIds, result.Confidence, result.StopReason,
                result.CalibratedConfidence, ListModule.OfSeq(invoked), result.UserSentiment, result.SpeculationMetrics,
                ListModule.OfSeq(sources));
        }
    }
}
