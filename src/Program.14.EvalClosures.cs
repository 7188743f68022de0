/*
 * Implements F# function values in C# for evaluation code. The chat closure keeps backend
 * connection settings and turns a message list into one prompt sent to a chat-completion backend.
 * The other classes are stateless singletons that pull numeric scores out of NLP evaluation
 * results, judge scores and judge verdicts.
 */
using System.Net.Http;
using Microsoft.Extensions.AI;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Program
{
    /// <summary>
    /// Shared static default, built once and reused wherever confidence signals are needed.
    /// </summary>
    internal static readonly Types.ConfidenceSignals DefaultConfidenceSignals =
        new(0f, 0f, 0f, 0f, 1f, 0f, 0f, 1f, default, default);

    internal sealed class ChatCompletionFunc : FSharpFunc<FSharpList<ChatMessage>, FSharpAsync<string>>
    {
        private readonly string endpoint;
        private readonly FSharpOption<string> apiKey;
        private readonly HttpClient httpClient;
        private readonly string modelName;

        internal ChatCompletionFunc(string endpoint, FSharpOption<string> apiKey, HttpClient httpClient, string modelName)
        {
            this.endpoint = endpoint;
            this.apiKey = apiKey;
            this.httpClient = httpClient;
            this.modelName = modelName;
        }

        public override FSharpAsync<string> Invoke(FSharpList<ChatMessage> messages)
        {
            // Each message's text goes on its own line, so two messages "a" and "b" become the
            // prompt "a\nb".
            var prompt = string.Join("\n", ListModule.Map(Program.ChatMessageText.Instance, messages));
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // The prompt is built eagerly, but Delay means no request is sent until the returned
            // async runs, and each run sends a fresh request.
            return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<string>>(_ =>
                builder.Bind(
                    BackendClient.invokeChatCompletionAsync(
                        httpClient, endpoint, apiKey, modelName, prompt,
                        2048, false, false,
                        FSharpValueOption<int>.ValueNone,
                        FSharpValueOption<float>.ValueNone),
                    Program.BackendReplyText.Instance)));
        }
    }

    internal sealed class NlpEvalScore : FSharpFunc<Types.NlpEvalResult, double>
    {
        internal static readonly NlpEvalScore Instance = new();

        /// <summary>
        /// Reduces a whole NLP result to its headline score.
        /// </summary>
        public override double Invoke(Types.NlpEvalResult r) => r.headlineScore;
    }

    internal sealed class NormalizedJudgeScore : FSharpFunc<Types.JudgeScore, FSharpOption<double>>
    {
        internal static readonly NormalizedJudgeScore Instance = new();

        public override FSharpOption<double> Invoke(Types.JudgeScore s)
        {
            var score = s.score;
            // Scales by the default judge config's maxScore, so 4 out of 5 gives 0.8; a missing
            // score returns null, which F# reads as None.
            return score.IsSome
                ? FSharpOption<double>.Some((double)score.Item / Types.JudgeConfig.Default.maxScore)
                : null;
        }
    }

    internal sealed class VerdictScores : FSharpFunc<Types.JudgeVerdict, FSharpList<Types.JudgeScore>>
    {
        internal static readonly VerdictScores Instance = new();

        public override FSharpList<Types.JudgeScore> Invoke(Types.JudgeVerdict v) => v.scoreList;
    }
}
