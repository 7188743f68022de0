using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Microsoft.Extensions.AI;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// Parts of the Program module the other Program files call: closures, equality halves and
    /// small helpers.
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// The first of the names that the JSON schema declares under "properties", in the order
        /// the names are given; None when the schema has none of them or is not valid JSON.
        /// </summary>
        internal static FSharpOption<string> tryFindSchemaProperty(string schemaJson, FSharpList<string> names)
        {
            if (string.IsNullOrWhiteSpace(schemaJson))
            {
                return null;
            }
            try
            {
                using var doc = JsonDocument.Parse(schemaJson);
                if (doc.RootElement.ValueKind != JsonValueKind.Object
                    || !doc.RootElement.TryGetProperty("properties", out var properties)
                    || properties.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }
                foreach (var name in names)
                {
                    if (properties.TryGetProperty(name, out _))
                    {
                        return FSharpOption<string>.Some(name);
                    }
                }
                return null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The tool with the highest searchToolScore; the first one wins a tie. Tools scoring 0 are
        /// not search tools, so None comes back when no tool scores above 0.
        /// </summary>
        private static FSharpOption<Tuple<Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>> trySelectSearchTool(
            FSharpList<Tuple<Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>> tools)
        {
            Tuple<Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool> best = null;
            int bestScore = 0;
            foreach (var tool in tools)
            {
                int score = searchToolScore(tool.Item1);
                if (score > bestScore)
                {
                    best = tool;
                    bestScore = score;
                }
            }
            return best == null ? null : FSharpOption<Tuple<Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>>.Some(best);
        }

        internal static string formatSentimentLine(Types.UserSentimentSignals s)
        {
            return FormattableString.Invariant($"[Sentiment] caps={s.CapsRatio:F2}, punctuation={s.PunctuationDensity:F2}, negative={s.NegativeTokenCount}, questions={s.QuestionCount}, repetition={s.RepetitionScore:F2}, turns={s.TurnCount}");
        }

        /// <summary>
        /// Writes one finished answer to the --output file instead of the console: the response,
        /// then the optional confidence, verification and sentiment blocks. The timing line still
        /// goes to the console. Always returns 0.
        /// </summary>
        internal static int inferWriteAnswer(FSharpOption<string> outputOpt, bool showConfidence, FSharpOption<Stopwatch> benchSw, FSharpOption<Verifier.VerificationDecision> verificationDecision, Types.GenerationResult result, FSharpOption<Types.UserSentimentSignals> sentimentSignals, Unit unitVar)
        {
            var lines = new System.Collections.Generic.List<string> { result.Text };
            if (showConfidence)
                lines.Add(formatConfidenceYaml(result.confidenceSignals, result.reasonStopped));
            if (verificationDecision is not null)
                lines.Add(formatVerificationYaml(verificationDecision.Value));
            if (sentimentSignals is not null)
                lines.Add(formatSentimentLine(sentimentSignals.Value));
            string outputPath = outputOpt.Value;
            File.WriteAllText(outputPath, string.Join(Environment.NewLine, lines) + Environment.NewLine);
            Console.WriteLine($"Output written to {outputPath}");
            if (benchSw is not null)
                Console.WriteLine(FormattableString.Invariant($"[benchmark] TorchSharp inference: {benchSw.Value.Elapsed.TotalSeconds:F3}s"));
            return 0;
        }

        internal static bool HasSubScores(Tuple<string, int, Types.BenchmarkResult> entry)
        {
            return !entry.Item3.SubScores.IsEmpty;
        }

        /// <summary>
        /// Width of the label PrintComparison prints for the entry; the baseline (step 0) carries
        /// the " (baseline)" suffix.
        /// </summary>
        internal static int CheckpointLabelWidth(Tuple<string, int, Types.BenchmarkResult> entry)
        {
            return entry.Item2 == 0 ? (entry.Item1 + " (baseline)").Length : entry.Item1.Length;
        }

        internal static void PrintSubScore(string name, float score)
        {
            Console.WriteLine($"    {name}: {score:P2}");
        }

        /// <summary>
        /// The sub-score categories of one benchmark run.
        /// </summary>
        [Serializable]
        internal sealed class BenchmarkSubScoreCategories : FSharpFunc<Tuple<string, int, Types.BenchmarkResult>, FSharpList<string>>
        {
            internal static readonly BenchmarkSubScoreCategories Instance = new BenchmarkSubScoreCategories();

            public override FSharpList<string> Invoke(Tuple<string, int, Types.BenchmarkResult> entry)
            {
                return ListModule.OfSeq(entry.Item3.SubScores.Keys);
            }
        }

        [Serializable]
        internal sealed class CategoryLength : FSharpFunc<string, int>
        {
            internal static readonly CategoryLength Instance = new CategoryLength();

            public override int Invoke(string category)
            {
                return category.Length;
            }
        }

        /// <summary>
        /// Column header of run i of the sub-score table: "baseline" for the first run, else the
        /// checkpoint step as cpN.
        /// </summary>
        [Serializable]
        internal sealed class SubScoreColumnHeader : OptimizedClosures.FSharpFunc<int, Tuple<string, int, Types.BenchmarkResult>, string>
        {
            internal static readonly SubScoreColumnHeader Instance = new SubScoreColumnHeader();

            public override string Invoke(int index, Tuple<string, int, Types.BenchmarkResult> entry)
            {
                string label = index == 0 ? "baseline" : $"cp{entry.Item2}";
                return "  " + label.PadLeft(10);
            }
        }

        /// <summary>
        /// One run's cell in the row of category cat: its sub-score, or "-" when that run has none.
        /// </summary>
        [Serializable]
        internal sealed class SubScoreCell : FSharpFunc<Tuple<string, int, Types.BenchmarkResult>, string>
        {
            public string cat;

            internal SubScoreCell(string cat)
            {
                this.cat = cat;
            }

            public override string Invoke(Tuple<string, int, Types.BenchmarkResult> entry)
            {
                FSharpOption<float> score = entry.Item3.SubScores.TryFind(cat);
                string cell = score == null ? "-" : $"{score.Value:P2}";
                return "  " + cell.PadLeft(10);
            }
        }

        internal sealed partial class VerificationOptions
        {
            public bool Equals(VerificationOptions obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return MaxPasses == obj.MaxPasses
                    && (Threshold == obj.Threshold || (float.IsNaN(Threshold) && float.IsNaN(obj.Threshold)));
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is VerificationOptions other && MaxPasses == other.MaxPasses && Threshold == other.Threshold;
            }

            public override bool Equals(object obj)
            {
                return obj is VerificationOptions other && Equals(other);
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }

        internal sealed partial class FineTuningStepReporter
        {
            public string outputDir;
            public Model.CyvivexModel policyModel;
            public Observability.MetricsWriter metricsWriter;
            public FSharpRef<DateTimeOffset> lastSaveTime;
            public FSharpRef<TimeSpan> lastSaveDuration;

            internal FineTuningStepReporter(
                string outputDir,
                Model.CyvivexModel policyModel,
                Observability.MetricsWriter metricsWriter,
                FSharpRef<DateTimeOffset> lastSaveTime,
                FSharpRef<TimeSpan> lastSaveDuration)
            {
                this.outputDir = outputDir;
                this.policyModel = policyModel;
                this.metricsWriter = metricsWriter;
                this.lastSaveTime = lastSaveTime;
                this.lastSaveDuration = lastSaveDuration;
            }
        }

        /// <summary>
        /// Per-step callback for RL training. It follows the same rules as DpoStepCallback and
        /// saves the adapters of policyModel.
        /// </summary>
        internal sealed partial class RlStepCallback
        {
            public override Unit Invoke(FineTuning.FineTuningStepInfo info)
            {
                return new FineTuningStepReporter(outputDir, policyModel, metricsWriter, lastSaveTime, lastSaveDuration).Invoke(info);
            }
        }

        /// <summary>
        /// Sends the sub-agent's task to its backend when the async runs and turns the reply into
        /// the task result; the stopwatch covers the request only. A local backend is not reached
        /// over HTTP: localModel, when set, answers the task instead.
        /// </summary>
        internal sealed partial class SubAgentTaskRun
        {
            public FSharpFunc<string, BackendClient.BackendTextResponse> localModel;

            public override FSharpAsync<Types.AgentTaskResult> Invoke(Unit unitVar)
            {
                var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
                return builder.Delay(FuncConvert.FromFunc<Unit, FSharpAsync<Types.AgentTaskResult>>(_ =>
                {
                    var sw = Stopwatch.StartNew();
                    return builder.Bind(
                        localModel != null
                            ? builder.Return(FSharpResult<BackendClient.BackendTextResponse, string>.NewOk(localModel.Invoke(taskDesc)))
                            : BackendClient.dispatchBackendAsync(
                                httpClient, sub.backend.Provider, sub.backend.model, taskDesc, maxTokens,
                                false, false, FSharpValueOption<int>.ValueNone, FSharpValueOption<float>.ValueNone),
                        new BackendResultToTaskResult(usageBag, sub, sw));
                }));
            }
        }

        /// <summary>
        /// A chat message as prompt text: its text content.
        /// </summary>
        [Serializable]
        internal sealed class ChatMessageText : FSharpFunc<ChatMessage, string>
        {
            internal static readonly ChatMessageText Instance = new ChatMessageText();

            public override string Invoke(ChatMessage message)
            {
                return message.Text;
            }
        }

        /// <summary>
        /// The reply text of a backend call; a failed call raises its error so the caller sees it.
        /// </summary>
        [Serializable]
        internal sealed class BackendReplyText : FSharpFunc<FSharpResult<BackendClient.BackendTextResponse, string>, FSharpAsync<string>>
        {
            internal static readonly BackendReplyText Instance = new BackendReplyText();

            public override FSharpAsync<string> Invoke(FSharpResult<BackendClient.BackendTextResponse, string> result)
            {
                if (result.IsError)
                {
                    throw new Exception($"Backend chat completion failed: {result.ErrorValue}");
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(result.ResultValue.Text);
            }
        }

        /// <summary>
        /// The last step of a curried int function: applies the stored function.
        /// </summary>
        [Serializable]
        internal sealed class IntUnitCurry : FSharpFunc<int, Unit>
        {
            public FSharpFunc<int, Unit> clo3;

            internal IntUnitCurry(FSharpFunc<int, Unit> clo3)
            {
                this.clo3 = clo3;
            }

            public override Unit Invoke(int arg30)
            {
                return clo3.Invoke(arg30);
            }
        }

        /// <summary>
        /// Compression pipeline progress: one line per stage with elapsed and remaining time.
        /// </summary>
        [Serializable]
        internal sealed class CompressionProgressPrinter : OptimizedClosures.FSharpFunc<int, int, string, Unit>
        {
            public Stopwatch sw;

            internal CompressionProgressPrinter(Stopwatch sw)
            {
                this.sw = sw;
            }

            public override Unit Invoke(int current, int total, string stage)
            {
                TimeSpan elapsed = sw.Elapsed;
                string remaining = FormatTimeRemaining(elapsed, current, total);
                string elapsedText = Training.formatElapsed(elapsed);
                Console.WriteLine($"  [{current}/{total}] {stage}  [{elapsedText} < {remaining}]");
                return null;
            }
        }
    }
}
