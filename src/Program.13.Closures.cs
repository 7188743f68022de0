/*
 * Supplies the F# function objects that Program hands to F# library code: progress callbacks, file
 * and argument helpers, parameter grouping, backend substitution and conversion of backend replies
 * for sub-agent tasks. Each progress reporter reads a caller-owned stopwatch and uses
 * FormatTimeRemaining, which scales elapsed time by progress fraction to estimate what is left.
 * The fine-tuning step reporter logs and records metrics on each step and also reads and updates
 * the lastSaveTime and lastSaveDuration reference cells between calls, which throttle adapter
 * saves. Stateless closures expose a single static Instance; the others carry what they capture as
 * public fields set in their constructors.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Program
    {
        // Remaining time from elapsed time and progress; "estimating..." until progress is measurable.
        private static string FormatTimeRemaining(TimeSpan elapsed, int current, int total)
        {
            // Math.Max keeps a zero total from dividing by zero; the fraction is then 0 and the
            // method reports estimating.
            double fraction = (double)current / Math.Max(total, 1);
            // Tiny fractions would give wild estimates, so anything at or below 0.1% waits; 1 of
            // 2000 (0.0005) still says estimating.
            if (fraction <= 0.001)
            {
                return "estimating...";
            }
            // Projects total duration linearly: 10 minutes at 25 of 100 gives 40 minutes total, so
            // 30 minutes remain.
            TimeSpan estimatedTotal = TimeSpan.FromTicks((long)(elapsed.Ticks / fraction));
            return Training.formatElapsed(estimatedTotal - elapsed);
        }

        // Per-step fine-tuning report; saves the LoRA adapters at most every 5 minutes
        // and never sooner than twice the duration of the previous save.
        internal sealed partial class FineTuningStepReporter : FSharpFunc<FineTuning.FineTuningStepInfo, Unit>
        {
            public override Unit Invoke(FineTuning.FineTuningStepInfo info)
            {
                string remaining = FormatTimeRemaining(info.elapsed, info.step, info.totalSteps);
                string elapsedText = Training.formatElapsed(info.elapsed);
                // A zero elapsed time yields 0 tok/s instead of dividing by zero.
                double tokensPerSecond = info.elapsed.TotalSeconds > 0.0
                    ? info.tokensProcessed / info.elapsed.TotalSeconds
                    : 0.0;
                Console.WriteLine($"  step {info.step}/{info.totalSteps}  loss={info.loss:F4}  lr={info.learningRate:E2}  {tokensPerSecond:F0} tok/s  [{elapsedText} < {remaining}]");
                Observability.setTrainingMetrics(info.loss, info.learningRate, tokensPerSecond, 0.0);
                // The duration field is the average milliseconds per step so far, e.g. 120000 ms
                // over 40 steps gives 3000.
                Observability.writeTrainingMetric(metricsWriter,
                    new Observability.TrainingMetricEntry(info.step, 0, info.loss, info.learningRate, 0.0,
                        info.elapsed.TotalMilliseconds / info.step, tokensPerSecond, 0.0, DateTimeOffset.UtcNow));

                // Both limits must pass: if the last save took 4 minutes the guard is 8 minutes,
                // so saving waits 8 minutes rather than 5.
                TimeSpan sinceLastSave = DateTimeOffset.UtcNow - lastSaveTime.contents;
                TimeSpan saveGuard = TimeSpan.FromTicks(lastSaveDuration.contents.Ticks * 2L);
                if (sinceLastSave >= TimeSpan.FromMinutes(5.0) && sinceLastSave >= saveGuard)
                {
                    Stopwatch saveWatch = Stopwatch.StartNew();
                    FineTuning.saveLoraAdapters(policyModel, Path.Combine(outputDir, "lora_adapters.safetensors"));
                    saveWatch.Stop();
                    // The time is stamped after the save finishes, so the next interval counts
                    // from its end rather than its start.
                    lastSaveTime.contents = DateTimeOffset.UtcNow;
                    lastSaveDuration.contents = saveWatch.Elapsed;
                    if (saveWatch.Elapsed.TotalSeconds > 10.0)
                    {
                        Console.WriteLine($"  [checkpoint] LoRA save took {saveWatch.Elapsed.TotalSeconds:F1}s (next save guard: {saveWatch.Elapsed.TotalSeconds * 2.0:F1}s)");
                    }
                }
                // Null is how F# unit is represented, so returning it completes the call.
                return null;
            }
        }

        /// <summary>
        /// Predicate form of File.Exists for checking input paths.
        /// </summary>
        internal sealed class InputFileExists : FSharpFunc<string, bool>
        {
            internal static readonly InputFileExists Instance = new InputFileExists();

            public override bool Invoke(string path)
            {
                return File.Exists(path);
            }
        }

        internal sealed class ReadInputFileLines : FSharpFunc<string, FSharpList<string>>
        {
            internal static readonly ReadInputFileLines Instance = new ReadInputFileLines();

            public override FSharpList<string> Invoke(string path)
            {
                // Reads the whole file at once and keeps line order in the F# list.
                return ArrayModule.ToList(File.ReadAllLines(path));
            }
        }

        internal sealed class IsNotFlag : FSharpFunc<string, bool>
        {
            internal static readonly IsNotFlag Instance = new IsNotFlag();

            public override bool Invoke(string arg)
            {
                // Only a leading double dash counts as a flag; a single-dash argument such as "-v"
                // passes as a value.
                return !arg.StartsWith("--");
            }
        }

        /// <summary>
        /// Same existence check as InputFileExists, used for list file paths.
        /// </summary>
        internal sealed class ListFileExists : FSharpFunc<string, bool>
        {
            internal static readonly ListFileExists Instance = new ListFileExists();

            public override bool Invoke(string path)
            {
                return File.Exists(path);
            }
        }

        internal sealed class ReadListFileLines : FSharpFunc<string, FSharpList<string>>
        {
            internal static readonly ReadListFileLines Instance = new ReadListFileLines();

            public override FSharpList<string> Invoke(string path)
            {
                // Loads the entire list file into memory, one list element per line in file order.
                return ArrayModule.ToList(File.ReadAllLines(path));
            }
        }

        // Reports tensor transfer progress every 50 tensors and at the end.
        internal sealed class TransferProgress : OptimizedClosures.FSharpFunc<int, int, string, Unit>
        {
            /// <summary>
            /// The stopwatch belongs to the caller and is read live on each report, not copied.
            /// </summary>
            public Stopwatch transferSw;

            internal TransferProgress(Stopwatch transferSw)
            {
                this.transferSw = transferSw;
            }

            public override Unit Invoke(int current, int total, string keyName)
            {
                // With a total of 120 this prints at 50, 100 and 120; the final call always prints
                // so the last count is visible.
                if (current % 50 == 0 || current == total)
                {
                    TimeSpan elapsed = transferSw.Elapsed;
                    string remaining = FormatTimeRemaining(elapsed, current, total);
                    string elapsedText = Training.formatElapsed(elapsed);
                    Console.WriteLine($"  [{current}/{total}] {keyName}  [{elapsedText} < {remaining}]");
                }
                return null;
            }
        }

        // Reports parameter merge progress every 100 parameters and at the end.
        internal sealed class MergeProgress : OptimizedClosures.FSharpFunc<int, int, string, Unit>
        {
            public Stopwatch mergeSw;

            internal MergeProgress(Stopwatch mergeSw)
            {
                this.mergeSw = mergeSw;
            }

            public override Unit Invoke(int current, int total, string paramName)
            {
                // Uses a coarser interval than transfers: 250 parameters print at 100, 200 and
                // 250.
                if (current % 100 == 0 || current == total)
                {
                    TimeSpan elapsed = mergeSw.Elapsed;
                    string remaining = FormatTimeRemaining(elapsed, current, total);
                    string elapsedText = Training.formatElapsed(elapsed);
                    Console.WriteLine($"  [{current}/{total}] {paramName}  [{elapsedText} < {remaining}]");
                }
                return null;
            }
        }

        // Reports sample progress every 10 samples and at the end.
        internal sealed class SampleProgress : OptimizedClosures.FSharpFunc<int, int, Unit>
        {
            public Stopwatch sw;

            internal SampleProgress(Stopwatch sw)
            {
                this.sw = sw;
            }

            public override Unit Invoke(int current, int total)
            {
                // Samples report more often, e.g. 25 samples print at 10, 20 and 25.
                if (current % 10 == 0 || current == total)
                {
                    TimeSpan elapsed = sw.Elapsed;
                    string remaining = FormatTimeRemaining(elapsed, current, total);
                    string elapsedText = Training.formatElapsed(elapsed);
                    Console.WriteLine($"  sample {current}/{total}  [{elapsedText} < {remaining}]");
                }
                return null;
            }
        }

        // Groups a parameter by the first three segments of its dotted name.
        internal sealed class ParameterGroupKey : FSharpFunc<Tuple<string, torch.Tensor>, string>
        {
            internal static readonly ParameterGroupKey Instance = new ParameterGroupKey();

            public override string Invoke(Tuple<string, torch.Tensor> entry)
            {
                // A name like "model.layers.3.attn.weight" splits into five parts and groups as
                // "model.layers.3".
                string[] parts = entry.Item1.Split('.');
                if (parts.Length >= 3)
                {
                    return string.Join(".", parts, 0, 3);
                }
                // Names with fewer than three segments group by their first segment, so
                // "lm_head.weight" gives "lm_head" and an undotted name stays whole.
                return parts[0];
            }
        }

        internal sealed class ParameterMean : FSharpFunc<Tuple<string, torch.Tensor>, float>
        {
            internal static readonly ParameterMean Instance = new ParameterMean();

            public override float Invoke(Tuple<string, torch.Tensor> entry)
            {
                // Reduces every element of the tensor to one mean and pulls it out as a host
                // float.
                return entry.Item2.mean().item<float>();
            }
        }

        internal sealed class WithBackend : FSharpFunc<Types.SubInstance, Types.SubInstance>
        {
            /// <summary>
            /// The backend that replaces each sub-instance's own backend.
            /// </summary>
            public Types.ModelBackend actualBackend;

            internal WithBackend(Types.ModelBackend actualBackend)
            {
                this.actualBackend = actualBackend;
            }

            public override Types.SubInstance Invoke(Types.SubInstance sub)
            {
                // Builds a new sub-instance that keeps id, agent and settings and swaps only the
                // backend; the input is left unchanged.
                return new Types.SubInstance(sub.id, sub.agent, actualBackend, sub.settings);
            }
        }

        // Turns a backend reply into the sub-agent's task result and records token usage.
        internal sealed class BackendResultToTaskResult : FSharpFunc<FSharpResult<BackendClient.BackendTextResponse, string>, FSharpAsync<Types.AgentTaskResult>>
        {
            /// <summary>
            /// Shared across sub-agent runs; a concurrent bag lets parallel tasks add usage without
            /// locking.
            /// </summary>
            public ConcurrentBag<BackendClient.TokenUsage> usageBag;
            public Types.SubInstance sub;
            public Stopwatch sw;

            internal BackendResultToTaskResult(ConcurrentBag<BackendClient.TokenUsage> usageBag, Types.SubInstance sub, Stopwatch sw)
            {
                this.usageBag = usageBag;
                this.sub = sub;
                this.sw = sw;
            }

            public override FSharpAsync<Types.AgentTaskResult> Invoke(FSharpResult<BackendClient.BackendTextResponse, string> result)
            {
                // Both branches stop the stopwatch before reading it, so the recorded duration
                // runs up to the reply.
                if (!result.IsError)
                {
                    BackendClient.BackendTextResponse response = result.ResultValue;
                    sw.Stop();
                    // Token usage is recorded only for successful replies; failures add nothing to
                    // the bag.
                    usageBag.Add(response.Usage);
                    Types.AgentTaskResult completed = new Types.AgentTaskResult(sub.agent.id, sub.backend.model,
                        Types.AgentTaskStatus.Completed, response.Text.Trim(), FSharpList<Types.Artifact>.Empty, sw.Elapsed);
                    // The result is already known, so it is wrapped in an async that returns it
                    // immediately.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(completed);
                }
                string error = result.ErrorValue;
                sw.Stop();
                Types.AgentTaskResult failed = new Types.AgentTaskResult(sub.agent.id, sub.backend.model,
                    Types.AgentTaskStatus.NewFailed(error), "", FSharpList<Types.Artifact>.Empty, sw.Elapsed);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(failed);
            }
        }

        internal sealed partial class SubAgentTaskRun : FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>>
        {
            /// <summary>
            /// The task description, token cap, HTTP client, usage bag and sub-instance are
            /// captured here at construction for the run.
            /// </summary>
            public string taskDesc;
            public int maxTokens;
            public HttpClient httpClient;
            public ConcurrentBag<BackendClient.TokenUsage> usageBag;
            public Types.SubInstance sub;

            internal SubAgentTaskRun(string taskDesc, int maxTokens, HttpClient httpClient, ConcurrentBag<BackendClient.TokenUsage> usageBag, Types.SubInstance sub)
            {
                this.taskDesc = taskDesc;
                this.maxTokens = maxTokens;
                this.httpClient = httpClient;
                this.usageBag = usageBag;
                this.sub = sub;
            }
        }
    }
}
