/*
 * Holds the helpers and F# closure objects of the fan-out orchestration. Keyword helpers classify
 * a task description, score its complexity and guess its category, and backend helpers pick a
 * model by id or availability. Each sub-instance is run under a time limit in RunIsolated, where
 * timeouts and other exceptions become results, and SpawnAll starts all of them in parallel.
 * PlanRunBody runs a whole plan at once, while OrderedPlanRun runs a dependency graph in waves
 * through ref cells and a results list shared by its closures. The resumable closures restore
 * checkpointed outputs, run the rest while saving a checkpoint after each completion, and
 * SummarizeResumableRun places restored results before new ones; finishRun ends every kind of run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// Closures and helpers of the fan-out orchestration that its other parts call by name.
    /// </summary>
    public static partial class FanOutOrchestration
    {
        /// <summary>
        /// The default F# async builder; every async closure below composes its work through it
        /// with Bind, TryWith, TryFinally, While and Return.
        /// </summary>
        private static FSharpAsyncBuilder Builder => ExtraTopLevelOperators.DefaultAsyncBuilder;

        /// <summary>
        /// Both Failed and TimedOut count as failures, and every other status does not, so
        /// CountsAsFailed and IsFailedTask always agree on what a failed task is.
        /// </summary>
        private static bool isFailedStatus(Types.AgentTaskStatus status) => status.IsFailed || status.IsTimedOut;

        // --- Helpers ---

        /// <summary>
        /// Classifies a task by its wording: conditional words win over sequence words, which win
        /// over parallel words. A task with none of them is simple.
        /// </summary>
        public static SubtaskPattern classifyPattern(string description)
        {
            // Keywords are tested with ordinal Contains against the lowercased text, so case in
            // the description never matters, but a keyword holding an upper-case letter could
            // never match.
            string lower = description.ToLowerInvariant();
            // The order of these checks sets the precedence: a description holding both a
            // conditional word and a sequence word is classified Conditional, because the first
            // test returns before the second runs.
            if (ListModule.Exists(new ContainsKeyword(lower), conditionalKeywords))
            {
                return SubtaskPattern.ConditionalPattern;
            }
            if (ListModule.Exists(new ContainsKeyword(lower), thenKeywords))
            {
                return SubtaskPattern.SequentialPattern;
            }
            if (ListModule.Exists(new ContainsKeyword(lower), andKeywords))
            {
                return SubtaskPattern.ParallelPattern;
            }
            return SubtaskPattern.SimplePattern;
        }

        /// <summary>
        /// Rough complexity in [0, 1] from the length of the description (up to 0.6 at 400
        /// characters) and its structure words (0.1 each, up to 0.4).
        /// </summary>
        public static double estimateComplexity(string description)
        {
            string lower = description.ToLowerInvariant();
            // Length counts for up to 0.6. For example, 200 characters give 200/400 = 0.5, times
            // 0.6 = 0.3, and anything from 400 characters up is capped at 1.0 × 0.6 = 0.6.
            double lengthPart = Math.Min(1.0, description.Length / 400.0) * 0.6;
            // Counts how many keywords of the three joined lists occur at least once. Several
            // occurrences of one keyword still count once, while a keyword listed in two lists
            // counts twice.
            int markers = ListModule.Filter(new ContainsKeyword(lower), Operators.op_Append(conditionalKeywords, Operators.op_Append(thenKeywords, andKeywords))).Length;
            // Each marker adds 0.1 up to 0.4. For example, three markers give 0.3 and five give
            // 0.4. With 200 characters and three markers the total is 0.3 + 0.3 = 0.6.
            double structurePart = Math.Min(0.4, markers * 0.1);
            // The two parts can reach at most 0.6 + 0.4 = 1.0, so this cap only guards the stated
            // [0, 1] range.
            return Math.Min(1.0, lengthPart + structurePart);
        }

        /// <summary>
        /// The task category a description names most plainly, or None.
        /// </summary>
        public static FSharpOption<Types.TaskCategory> inferTaskCategory(string description)
        {
            string lower = description.ToLowerInvariant();
            // Substring matching, so a word also matches inside longer words, for example "bug"
            // inside "debug" and "correct" inside "incorrect".
            bool has(params string[] words) => words.Any(lower.Contains);
            // The groups are tried in order and the first hit wins. For example, "write a
            // function" is CodeGeneration, not Creativity, because the code words are checked
            // before "write".
            if (has("code", "function", "implement", "program", "script", "bug"))
            {
                return FSharpOption<Types.TaskCategory>.Some(Types.TaskCategory.CodeGeneration);
            }
            if (has("translate", "translation"))
            {
                return FSharpOption<Types.TaskCategory>.Some(Types.TaskCategory.Translation);
            }
            if (has("verify", "check", "prove", "correct"))
            {
                return FSharpOption<Types.TaskCategory>.Some(Types.TaskCategory.Correctness);
            }
            if (has("analyze", "analyse", "compare", "evaluate", "explain"))
            {
                return FSharpOption<Types.TaskCategory>.Some(Types.TaskCategory.Analysis);
            }
            if (has("write", "story", "poem", "creative"))
            {
                return FSharpOption<Types.TaskCategory>.Some(Types.TaskCategory.Creativity);
            }
            // A null F# option is None: no group matched.
            return null;
        }

        /// <summary>
        /// Confidence signals that stand for a task of the given complexity before anything is
        /// generated: entropy rises and the top-token probability falls with complexity.
        /// </summary>
        public static Types.ConfidenceSignals confidenceFromComplexity(double complexity)
        {
            // Out-of-range input is clamped first. For example, 1.7 acts as 1.0, giving 4.0 and
            // 6.0 in the first two slots and 0.0 in the fifth. A complexity of 0.5 gives 2.0, 3.0,
            // 0.5, 0.5, 0.5, 0.5 followed by the fixed 0, 1, 0, 0.
            float c = (float)Math.Clamp(complexity, 0.0, 1.0);
            return new Types.ConfidenceSignals(4.0f * c, 6.0f * c, c, c, 1.0f - c, c, 0.0f, 1.0f, 0, 0);
        }

        /// <summary>
        /// The backend with the given id, if the list holds one.
        /// </summary>
        internal static FSharpOption<Types.ModelBackend> tryFindBackend(FSharpList<Types.ModelBackend> backends, string backendId)
        {
            // The id comparison is ordinal and case-sensitive. If two backends share an id,
            // TryFind returns the first in list order.
            return ListModule.TryFind(FSharpFunc<Types.ModelBackend, bool>.FromConverter(b => string.Equals(b.Id, backendId)), backends);
        }

        /// <summary>
        /// The default choice: the first available backend, else the first backend of the list.
        /// </summary>
        internal static Types.ModelBackend defaultBackend(FSharpList<Types.ModelBackend> backends, Unit unitVar)
        {
            // The first backend whose status is Available wins, in list order.
            var available = ListModule.TryFind(FSharpFunc<Types.ModelBackend, bool>.FromConverter(b => b.Status.IsAvailable), backends);
            // With no available backend the list's head is used even though it is not available.
            // The list must hold at least one backend, since Head throws on an empty list.
            return available != null ? available.Value : ListModule.Head(backends);
        }

        /// <summary>
        /// Appends one JSON line per run to the telemetry file.
        /// </summary>
        internal static void writeTelemetryLine(string path, string runId, string parentTask, Types.OrchestrationMetrics metrics, double elapsedMs)
        {
            // A bare file name has an empty directory part, so no directory is created and the
            // file goes to the current directory.
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // One object per run. The timestamp is taken when the line is written, so it is later
            // than the run's start by about elapsed_ms.
            var line = new Dictionary<string, object>
            {
                ["run_id"] = runId,
                ["parent_task"] = parentTask,
                ["parallelism_rate"] = metrics.ParallelismRate,
                ["completion_rate"] = metrics.CompletionRate,
                ["critical_path_ms"] = metrics.CriticalPathMs,
                ["elapsed_ms"] = elapsedMs,
                ["timestamp"] = DateTimeOffset.UtcNow,
            };
            // AppendAllText creates the file when missing, and the trailing newline keeps one
            // record per line, so the file can be read line by line as JSON Lines.
            File.AppendAllText(path, JsonSerializer.Serialize(line, orchJsonOptions) + Environment.NewLine);
        }

        /// <summary>
        /// Aggregates the results, records the metrics and builds the run result.
        /// </summary>
        private static OrchestrationResult finishRun(Types.AggregationStrategy aggregation, int spawned, FSharpList<Types.AgentTaskResult> results, TimeSpan elapsed)
        {
            // spawned is the number of planned sub-instances, not the number of results, so
            // computeMetrics can compare what was planned with what came back.
            string output = aggregate(aggregation, results);
            Types.OrchestrationMetrics metrics = computeMetrics(spawned, results);
            // The metrics are published to Observability before the result is built, so each
            // finished run updates them once, whether or not a telemetry file is written.
            global::Cyvivex.Observability.setOrchestrationMetrics(metrics.ParallelismRate, metrics.CompletionRate, metrics.CriticalPathMs, metrics.SerialCollapseCount, metrics.SpuriousSpawnCount);
            return new OrchestrationResult(output, results, 0.0, elapsed, metrics);
        }

        // --- Aggregation closures ---

        internal sealed class CompletedOutput : FSharpFunc<Types.AgentTaskResult, FSharpOption<string>>
        {
            /// <summary>
            /// Yields the output only for Completed results and None for any other status, so a
            /// chooser using it drops the outputs of failed or timed-out tasks.
            /// </summary>
            public override FSharpOption<string> Invoke(Types.AgentTaskResult r) =>
                r._status.IsCompleted ? FSharpOption<string>.Some(r._output) : null;

            /// <summary>
            /// The closure holds no state, so one shared instance serves every call.
            /// </summary>
            internal static readonly CompletedOutput Instance = new CompletedOutput();
        }

        internal sealed class IsCompletedResult : FSharpFunc<Types.AgentTaskResult, bool>
        {
            /// <summary>
            /// This test is the same as IsSucceeded's: only Completed counts.
            /// </summary>
            public override bool Invoke(Types.AgentTaskResult r) => r._status.IsCompleted;

            internal static readonly IsCompletedResult Instance = new IsCompletedResult();
        }

        internal sealed class CountsAsFailed : FSharpFunc<Types.AgentTaskResult, bool>
        {
            public override bool Invoke(Types.AgentTaskResult r) => isFailedStatus(r._status);

            internal static readonly CountsAsFailed Instance = new CountsAsFailed();
        }

        /// <summary>Longer outputs sort first, so SelectBest takes the most complete answer.</summary>
        internal sealed class LongerFirst : OptimizedClosures.FSharpFunc<string, string, int>
        {
            /// <summary>
            /// The comparison is reversed (b against a), so the order is descending. For example, a
            /// = "abc" and b = "a" give 1.CompareTo(3) = -1, so "abc" sorts first. Equal lengths
            /// compare as 0.
            /// </summary>
            public override int Invoke(string a, string b) => b.Length.CompareTo(a.Length);

            internal static readonly LongerFirst Instance = new LongerFirst();
        }

        /// <summary>Numbers the summarized outputs from 1.</summary>
        internal sealed class NumberedOutput : OptimizedClosures.FSharpFunc<int, string, string>
        {
            /// <summary>
            /// i is zero-based, as from an indexed map: index 0 with "text" gives "1. text".
            /// </summary>
            public override string Invoke(int i, string output) => $"{i + 1}. {output}";

            internal static readonly NumberedOutput Instance = new NumberedOutput();
        }

        /// <summary>Larger groups sort first.</summary>
        internal sealed class LargerGroupFirst : OptimizedClosures.FSharpFunc<Tuple<string, int>, Tuple<string, int>, int>
        {
            /// <summary>
            /// Descending by count. For example, ("yes", 3) against ("no", 1) gives 1.CompareTo(3)
            /// = -1, so the group of three comes first.
            /// </summary>
            public override int Invoke(Tuple<string, int> a, Tuple<string, int> b) => b.Item2.CompareTo(a.Item2);

            internal static readonly LargerGroupFirst Instance = new LargerGroupFirst();
        }

        /// <summary>Outputs that differ only in case or surrounding space vote together.</summary>
        internal sealed class VoteKey : FSharpFunc<string, string>
        {
            /// <summary>
            /// For example, " Yes " and "yes" both give the key "yes" and land in the same group.
            /// </summary>
            public override string Invoke(string output) => output.Trim().ToLowerInvariant();

            internal static readonly VoteKey Instance = new VoteKey();
        }

        internal sealed class DissentLine : FSharpFunc<Tuple<string, int>, string>
        {
            /// <summary>
            /// For example, the group ("no", 2) is rendered as "- (2x): no".
            /// </summary>
            public override string Invoke(Tuple<string, int> group) => $"- ({group.Item2}x): {group.Item1}";

            internal static readonly DissentLine Instance = new DissentLine();
        }

        internal sealed class IsDissenting : FSharpFunc<Tuple<string, int>, bool>
        {
            /// <summary>
            /// The key of the winning group. Only groups whose key differs from it are dissent.
            /// </summary>
            public string top;

            internal IsDissenting(string top)
            {
                this.top = top;
            }

            /// <summary>
            /// The keys are compared ordinally, so only the group whose key equals top exactly is
            /// left out.
            /// </summary>
            public override bool Invoke(Tuple<string, int> group) => !string.Equals(group.Item1, top);
        }

        // --- Isolation closures ---

        internal sealed class ReturnTimedOutResult : FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>>
        {
            /// <summary>
            /// Built ahead of the run, so a timeout yields this result as it stands.
            /// </summary>
            public Types.AgentTaskResult timedOutResult;

            internal ReturnTimedOutResult(Types.AgentTaskResult timedOutResult)
            {
                this.timedOutResult = timedOutResult;
            }

            /// <summary>
            /// Wraps the prepared result in an async that returns it at once, without doing any
            /// work.
            /// </summary>
            public override FSharpAsync<Types.AgentTaskResult> Invoke(Unit unitVar) => Builder.Return(timedOutResult);
        }

        internal sealed class TimeoutContinuation : FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>>
        {
            public FSharpAsync<Types.AgentTaskResult> ret;

            internal TimeoutContinuation(FSharpAsync<Types.AgentTaskResult> ret)
            {
                this.ret = ret;
            }

            /// <summary>
            /// Ignores its unit argument and hands back the stored async, to serve as the
            /// continuation of BindTimeoutReport.
            /// </summary>
            public override FSharpAsync<Types.AgentTaskResult> Invoke(Unit unitVar) => ret;
        }

        internal sealed class BindTimeoutReport : FSharpFunc<AsyncActivation<Types.AgentTaskResult>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>> binder;

            internal BindTimeoutReport(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Runs computation to completion and then continues with the async that binder
            /// returns, inside the caller's activation. An exception from computation skips the
            /// binder and propagates.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Types.AgentTaskResult> ctxt) =>
                AsyncPrimitives.Bind<Types.AgentTaskResult, Unit>(ctxt, computation, binder);
        }

        /// <summary>A failed run keeps the exception message as its status.</summary>
        internal sealed class ReturnFailedResult : FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>>
        {
            public Types.SubInstance sub;
            public Exception error;

            internal ReturnFailedResult(Types.SubInstance sub, Exception error)
            {
                this.sub = sub;
                this.error = error;
            }

            /// <summary>
            /// The failed result carries the task id and model name, an empty output, no artifacts
            /// and zero duration, so a failed run adds 0 ms to the latencies that LatencyMs reads.
            /// </summary>
            public override FSharpAsync<Types.AgentTaskResult> Invoke(Unit unitVar) =>
                Builder.Return(new Types.AgentTaskResult(sub.agentTask.taskId, sub.modelBackend.modelName, Types.AgentTaskStatus.NewFailed(error.Message), "", FSharpList<Types.Artifact>.Empty, TimeSpan.Zero));
        }

        internal sealed class FailureContinuation : FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>>
        {
            public FSharpAsync<Types.AgentTaskResult> ret;

            internal FailureContinuation(FSharpAsync<Types.AgentTaskResult> ret)
            {
                this.ret = ret;
            }

            /// <summary>
            /// Like TimeoutContinuation, it returns the stored async and serves as the binder of
            /// BindFailureReport.
            /// </summary>
            public override FSharpAsync<Types.AgentTaskResult> Invoke(Unit unitVar) => ret;
        }

        internal sealed class BindFailureReport : FSharpFunc<AsyncActivation<Types.AgentTaskResult>, AsyncReturn>
        {
            public FSharpAsync<Unit> computation;
            public FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>> binder;

            internal BindFailureReport(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Same ordering as BindTimeoutReport: computation runs first and the binder's async
            /// follows only if computation succeeds.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Types.AgentTaskResult> ctxt) =>
                AsyncPrimitives.Bind<Types.AgentTaskResult, Unit>(ctxt, computation, binder);
        }

        /// <summary>
        /// Runs one sub-instance as a child with the time limit. A timeout becomes the prepared
        /// timed-out result (handleTimeout); any other failure becomes a Failed result (handleFailure). The trace span,
        /// when one was started, ends with the run.
        /// </summary>
        internal sealed class RunIsolated : FSharpFunc<Unit, FSharpAsync<Types.AgentTaskResult>>
        {
            /// <summary>
            /// The function that actually runs a sub-instance. RunIsolated adds the time limit, the
            /// error handling and the span around it.
            /// </summary>
            public FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner;
            public Types.SubInstance sub;
            public int timeoutMs;
            public Types.AgentTaskResult timedOutResult;

            internal RunIsolated(FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner, Types.SubInstance sub, int timeoutMs, Types.AgentTaskResult timedOutResult)
            {
                this.runner = runner;
                this.sub = sub;
                this.timeoutMs = timeoutMs;
                this.timedOutResult = timedOutResult;
            }

            public override FSharpAsync<Types.AgentTaskResult> Invoke(Unit unitVar)
            {
                FSharpOption<Activity> activity = null;
                // A span is started only when block tracing is enabled in the configuration.
                if (observabilityConfig.Value.blockTracingEnabled)
                {
                    // StartActivity returns null when nothing listens to the tracer, so the tags
                    // are set only on a real activity.
                    Activity act = Logging.orchestrationTracer.StartActivity("subtask:" + sub.agentTask.taskId);
                    if (act != null)
                    {
                        act.SetTag("subtask.id", sub.agentTask.taskId);
                        act.SetTag("subtask.backend", sub.modelBackend.modelName);
                    }
                    // Even a null activity is wrapped in Some, so each later use checks both the
                    // option and its value.
                    activity = FSharpOption<Activity>.Some(act);
                }
                Types.SubInstance s = sub;
                Types.AgentTaskResult timedOut = timedOutResult;
                // StartChild starts the runner with the time limit, and binding its child async as
                // the result awaits it. A child that runs past timeoutMs raises a TimeoutException
                // at this await.
                FSharpAsync<Types.AgentTaskResult> timed = Builder.Bind(
                    FSharpAsync.StartChild(runner.Invoke(s), FSharpOption<int>.Some(timeoutMs)),
                    FSharpFunc<FSharpAsync<Types.AgentTaskResult>, FSharpAsync<Types.AgentTaskResult>>.FromConverter(child => child));
                // Every exception from the timed run reaches handleTimeout first. Whatever that
                // handler raises in turn is caught by the outer TryWith and passed to
                // handleFailure.
                FSharpAsync<Types.AgentTaskResult> withTimeout = Builder.TryWith(timed,
                    FSharpFunc<Exception, FSharpAsync<Types.AgentTaskResult>>.FromConverter(error => handleTimeout(timedOut, activity, error)));
                FSharpAsync<Types.AgentTaskResult> guarded = Builder.TryWith(withTimeout,
                    FSharpFunc<Exception, FSharpAsync<Types.AgentTaskResult>>.FromConverter(error => handleFailure(s, activity, error)));
                // The finally step runs after success, a timeout or a failure, so the span always
                // ends with the run. Returning null is F#'s unit.
                return Builder.TryFinally(guarded, FSharpFunc<Unit, Unit>.FromConverter(_ =>
                {
                    if (activity != null && activity.Value != null)
                    {
                        activity.Value.Dispose();
                    }
                    return null;
                }));
            }
        }

        /// <summary>Starts every sub-instance at once and keeps the results in input order.</summary>
        internal sealed class SpawnAll : FSharpFunc<Unit, FSharpAsync<FSharpList<Types.AgentTaskResult>>>
        {
            public FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner;
            public FSharpList<Types.SubInstance> subs;

            internal SpawnAll(FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner, FSharpList<Types.SubInstance> subs)
            {
                this.runner = runner;
                this.subs = subs;
            }

            public override FSharpAsync<FSharpList<Types.AgentTaskResult>> Invoke(Unit unitVar)
            {
                // ToList builds each sub-instance's run at once. The runs only start when the
                // Parallel computation starts.
                var runs = subs.Select(sub => runWithIsolation(runner, sub)).ToList();
                // Async.Parallel runs the whole array concurrently and returns results in input
                // order, whichever finishes first.
                return Builder.Bind(
                    FSharpAsync.Parallel(runs),
                    FSharpFunc<Types.AgentTaskResult[], FSharpAsync<FSharpList<Types.AgentTaskResult>>>.FromConverter(results => Builder.Return(ArrayModule.ToList(results))));
            }
        }

        // --- Splitting closures ---

        internal sealed class ContainsKeyword : FSharpFunc<string, bool>
        {
            public string lower;

            internal ContainsKeyword(string lower)
            {
                this.lower = lower;
            }

            /// <summary>
            /// An ordinal substring test, so an empty keyword would match every description.
            /// </summary>
            public override bool Invoke(string delimiter) => lower.Contains(delimiter);
        }

        internal sealed class IsNonEmptyPart : FSharpFunc<string, bool>
        {
            /// <summary>
            /// Only zero-length parts are dropped, so a part made only of spaces is kept.
            /// </summary>
            public override bool Invoke(string part) => part.Length > 0;

            internal static readonly IsNonEmptyPart Instance = new IsNonEmptyPart();
        }

        // --- Routing closures ---

        internal sealed class RegisterBackend : OptimizedClosures.FSharpFunc<Orchestrator.BackendRegistry, Types.ModelBackend, Orchestrator.BackendRegistry>
        {
            /// <summary>
            /// A fold step: the registry is the accumulator, and each backend is added through
            /// Orchestrator.registerBackend with the arguments in that call's order.
            /// </summary>
            public override Orchestrator.BackendRegistry Invoke(Orchestrator.BackendRegistry registry, Types.ModelBackend backend) =>
                Orchestrator.registerBackend(backend, registry);

            internal static readonly RegisterBackend Instance = new RegisterBackend();
        }

        internal sealed class RegisterChainedBackend : OptimizedClosures.FSharpFunc<Orchestrator.BackendRegistry, Types.ModelBackend, Orchestrator.BackendRegistry>
        {
            /// <summary>
            /// Performs exactly the same registration as RegisterBackend.
            /// </summary>
            public override Orchestrator.BackendRegistry Invoke(Orchestrator.BackendRegistry registry, Types.ModelBackend backend) =>
                Orchestrator.registerBackend(backend, registry);

            internal static readonly RegisterChainedBackend Instance = new RegisterChainedBackend();
        }

        internal sealed class FindRegisteredBackend : FSharpFunc<string, FSharpOption<Types.ModelBackend>>
        {
            public Orchestrator.BackendRegistry registry;

            internal FindRegisteredBackend(Orchestrator.BackendRegistry registry)
            {
                this.registry = registry;
            }

            /// <summary>
            /// An exact lookup of the id in the registry's backend map, giving None when the id is
            /// not registered.
            /// </summary>
            public override FSharpOption<Types.ModelBackend> Invoke(string id) => MapModule.TryFind(id, registry.Backends);
        }

        // --- Metrics closures ---

        internal sealed class IsSucceeded : FSharpFunc<Types.AgentTaskResult, bool>
        {
            /// <summary>
            /// Only Completed counts as success; Failed, TimedOut and any other status do not.
            /// </summary>
            public override bool Invoke(Types.AgentTaskResult r) => r._status.IsCompleted;

            internal static readonly IsSucceeded Instance = new IsSucceeded();
        }

        internal sealed class LatencyMs : FSharpFunc<Types.AgentTaskResult, double>
        {
            /// <summary>
            /// Restored checkpoint results and Failed results built by ReturnFailedResult carry
            /// zero duration, so they add 0 ms here.
            /// </summary>
            public override double Invoke(Types.AgentTaskResult r) => r._duration.TotalMilliseconds;

            internal static readonly LatencyMs Instance = new LatencyMs();
        }

        internal sealed class IsFailedTask : FSharpFunc<Types.AgentTaskResult, bool>
        {
            public override bool Invoke(Types.AgentTaskResult r) => isFailedStatus(r._status);

            internal static readonly IsFailedTask Instance = new IsFailedTask();
        }

        // --- Plan execution closures ---

        /// <summary>
        /// Body of executePlanWithTelemetry: spawns every sub-instance of the plan, aggregates,
        /// tags the block span and appends the telemetry line when a path is given.
        /// </summary>
        internal sealed class PlanRunBody : FSharpFunc<Unit, FSharpAsync<OrchestrationResult>>
        {
            public FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner;
            public FSharpOption<string> telemetryPath;
            public Types.OrchestrationPlan plan;
            public FSharpOption<Activity> blockActivity;

            internal PlanRunBody(FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner, FSharpOption<string> telemetryPath, Types.OrchestrationPlan plan, FSharpOption<Activity> blockActivity)
            {
                this.runner = runner;
                this.telemetryPath = telemetryPath;
                this.plan = plan;
                this.blockActivity = blockActivity;
            }

            public override FSharpAsync<OrchestrationResult> Invoke(Unit unitVar)
            {
                // The clock starts when this body is invoked, so its elapsed time covers spawning
                // and waiting for the sub-instances.
                var stopwatch = Stopwatch.StartNew();
                var p = plan;
                var path = telemetryPath;
                var block = blockActivity;
                return Builder.Bind(spawnSubInstances(runner, p._subInstances), FSharpFunc<FSharpList<Types.AgentTaskResult>, FSharpAsync<OrchestrationResult>>.FromConverter(results =>
                {
                    // Stopped before finishRun, so the time spent aggregating is not part of the
                    // elapsed time reported.
                    stopwatch.Stop();
                    // The plan's sub-instance count is passed as the spawned count.
                    OrchestrationResult result = finishRun(p._aggregation, p._subInstances.Length, results, stopwatch.Elapsed);
                    // The tags are set after finishRun because they read the metrics it computes.
                    // A missing or null span is skipped.
                    if (block != null && block.Value != null)
                    {
                        block.Value.SetTag("metrics.parallelism_rate", result.Metrics.ParallelismRate);
                        block.Value.SetTag("metrics.completion_rate", result.Metrics.CompletionRate);
                        block.Value.SetTag("metrics.critical_path_ms", result.Metrics.CriticalPathMs);
                    }
                    if (path != null)
                    {
                        // Each telemetry line gets a new id from shortId, unlike the resumable
                        // run, which reuses its checkpoint's run id.
                        writeTelemetryLine(path.Value, shortId(), p._goal, result.Metrics, stopwatch.Elapsed.TotalMilliseconds);
                    }
                    return Builder.Return(result);
                }));
            }
        }

        /// <summary>Ends the block span, if one was started.</summary>
        internal sealed class EndBlockActivity : FSharpFunc<Unit, Unit>
        {
            public FSharpOption<Activity> blockActivity;

            internal EndBlockActivity(FSharpOption<Activity> blockActivity)
            {
                this.blockActivity = blockActivity;
            }

            /// <summary>
            /// Some(null) is possible when tracing was on but nothing listened, hence the double
            /// check. Returning null is unit.
            /// </summary>
            public override Unit Invoke(Unit unitVar)
            {
                if (blockActivity != null && blockActivity.Value != null)
                {
                    blockActivity.Value.Dispose();
                }
                return null;
            }
        }

        internal sealed partial class TryFinallyPlanRun
        {
            /// <summary>
            /// The plan computation to run and the compensation to run after it.
            /// </summary>
            public FSharpAsync<OrchestrationResult> computation;
            public FSharpFunc<Unit, Unit> compensation;

            internal TryFinallyPlanRun(FSharpAsync<OrchestrationResult> computation, FSharpFunc<Unit, Unit> compensation)
            {
                this.computation = computation;
                this.compensation = compensation;
            }
        }

        internal sealed partial class RecordWaveResults
        {
            public List<Types.AgentTaskResult> allResults;
        }

        internal sealed partial class RunNextWave
        {
            /// <summary>
            /// The same list instance that OrderedPlanRun creates and also hands to
            /// FinishOrderedRun, so results added during the waves are the ones aggregated at the
            /// end.
            /// </summary>
            public List<Types.AgentTaskResult> allResults;
        }

        internal sealed partial class FinishOrderedRun
        {
            public List<Types.AgentTaskResult> allResults;
        }

        /// <summary>
        /// Body of executeOrderedPlan: runs the graph in waves of ready nodes until none is left
        /// or none is ready, then aggregates what ran.
        /// </summary>
        internal sealed class OrderedPlanRun : FSharpFunc<Unit, FSharpAsync<OrchestrationResult>>
        {
            public FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner;
            public Types.AggregationStrategy aggregation;
            public FSharpList<Types.SubInstance> subs;
            public DependencyGraph graph;

            internal OrderedPlanRun(FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner, Types.AggregationStrategy aggregation, FSharpList<Types.SubInstance> subs, DependencyGraph graph)
            {
                this.runner = runner;
                this.aggregation = aggregation;
                this.subs = subs;
                this.graph = graph;
            }

            public override FSharpAsync<OrchestrationResult> Invoke(Unit unitVar)
            {
                var stopwatch = Stopwatch.StartNew();
                // A map built from the pairs KeyByDescription gives for each sub-instance. If two
                // pairs share a key, MapModule.OfList keeps the later one.
                FSharpMap<string, Types.SubInstance> subByDesc = MapModule.OfList(ListModule.Map(KeyByDescription.Instance, subs));
                var allResults = new List<Types.AgentTaskResult>();
                var completed = new HashSet<string>();
                // remaining starts with every graph node. Duplicates collapse in the set, and the
                // ref cell lets the loop test and the wave body see each other's updates.
                var remaining = new FSharpRef<FSharpSet<string>>(SetModule.OfList(graph.nodes));
                // Shared with KeepRunningWaves, so a wave can stop the loop by setting this to
                // false.
                var keepGoing = new FSharpRef<bool>(true);
                // The condition is evaluated again before each wave, and Delay rebuilds the wave
                // body on every pass instead of reusing a single async.
                FSharpAsync<Unit> waves = Builder.While(
                    new KeepRunningWaves(remaining, keepGoing),
                    Builder.Delay(new RunNextWave(runner, graph, subByDesc, allResults, completed, remaining, keepGoing)));
                // Combine runs the finishing step only after the loop ends, so it sees every
                // wave's results in allResults.
                return Builder.Combine(waves, Builder.Delay(new FinishOrderedRun(aggregation, subs, stopwatch, allResults)));
            }
        }

        // --- Resumable plan closures ---

        /// <summary>A sub-task is pending when the checkpoint holds no output for it.</summary>
        internal sealed class IsPendingSubtask : FSharpFunc<Types.SubInstance, bool>
        {
            public FSharpMap<string, string> completedOutputs;

            internal IsPendingSubtask(FSharpMap<string, string> completedOutputs)
            {
                this.completedOutputs = completedOutputs;
            }

            /// <summary>
            /// Checkpoint entries are keyed by task description, not id. Two sub-tasks with the
            /// same description share an entry, and once one completes both count as done.
            /// </summary>
            public override bool Invoke(Types.SubInstance s) => !completedOutputs.ContainsKey(s.agentTask.taskDescription);
        }

        /// <summary>A checkpointed output comes back as a Completed result with zero duration.</summary>
        internal sealed class RestoreResult : FSharpFunc<Types.SubInstance, FSharpOption<Types.AgentTaskResult>>
        {
            public FSharpMap<string, string> completedOutputs;

            internal RestoreResult(FSharpMap<string, string> completedOutputs)
            {
                this.completedOutputs = completedOutputs;
            }

            public override FSharpOption<Types.AgentTaskResult> Invoke(Types.SubInstance s)
            {
                // The output is looked up by description. A hit becomes a Completed result with
                // the current backend's model name, no artifacts and zero duration.
                FSharpOption<string> output = MapModule.TryFind(s.agentTask.taskDescription, completedOutputs);
                return output == null
                    ? null
                    : FSharpOption<Types.AgentTaskResult>.Some(new Types.AgentTaskResult(s.agentTask.taskId, s.modelBackend.modelName, Types.AgentTaskStatus.Completed, output.Value, FSharpList<Types.Artifact>.Empty, TimeSpan.Zero));
            }
        }

        /// <summary>
        /// Runs one pending sub-task. A completed one adds its output to the shared map, and the
        /// checkpoint is saved at once so a later resume skips it.
        /// </summary>
        internal sealed class RunPendingAndCheckpoint : FSharpFunc<Types.SubInstance, FSharpAsync<Unit>>
        {
            public FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner;
            public string checkpointPath;
            public Types.OrchestrationPlan plan;
            public string runId;
            public List<Types.AgentTaskResult> results;
            public FSharpRef<FSharpMap<string, string>> outputs;

            internal RunPendingAndCheckpoint(FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner, string checkpointPath, Types.OrchestrationPlan plan, string runId, List<Types.AgentTaskResult> results, FSharpRef<FSharpMap<string, string>> outputs)
            {
                this.runner = runner;
                this.checkpointPath = checkpointPath;
                this.plan = plan;
                this.runId = runId;
                this.results = results;
                this.outputs = outputs;
            }

            public override FSharpAsync<Unit> Invoke(Types.SubInstance sub)
            {
                return Builder.Bind(runWithIsolation(runner, sub), FSharpFunc<Types.AgentTaskResult, FSharpAsync<Unit>>.FromConverter(result =>
                {
                    // Every result, completed or not, goes into the shared list that
                    // SummarizeResumableRun aggregates.
                    results.Add(result);
                    // Only completed tasks are checkpointed. A failed or timed-out task stays
                    // pending and runs again on the next resume.
                    if (result._status.IsCompleted)
                    {
                        // F# Map.Add replaces any existing entry for the description, so each
                        // description keeps one output.
                        outputs.contents = outputs.contents.Add(sub.agentTask.taskDescription, result._output);
                        FSharpMap<string, string> done = outputs.contents;
                        // The remaining tasks are the plan's descriptions still missing from the
                        // map. For example, a plan A, B, C with A restored and B just completed
                        // gives done {A, B} and remaining [C].
                        FSharpList<string> remainingTasks = ListModule.OfSeq(plan._subInstances.Select(s => s.agentTask.taskDescription).Where(desc => !done.ContainsKey(desc)));
                        // Saved after every completion, not once at the end, so an interrupted run
                        // loses at most the tasks still in flight.
                        AgentSession.saveOrchestrationCheckpoint(checkpointPath,
                            new Types.OrchestrationCheckpoint(runId, plan._goal, done, remainingTasks, plan._aggregation, DateTimeOffset.UtcNow));
                    }
                    // Returns an empty async so the per-task step produces unit.
                    return Builder.Zero();
                }));
            }
        }

        /// <summary>
        /// Sums up a resumable run: restored results first, then the new ones.
        /// </summary>
        internal sealed class SummarizeResumableRun : FSharpFunc<Unit, FSharpAsync<OrchestrationResult>>
        {
            public FSharpOption<string> telemetryPath;
            public Types.OrchestrationPlan plan;
            public Stopwatch stopwatch;
            public string runId;
            public FSharpList<Types.AgentTaskResult> restored;
            public List<Types.AgentTaskResult> results;

            internal SummarizeResumableRun(FSharpOption<string> telemetryPath, Types.OrchestrationPlan plan, Stopwatch stopwatch, string runId, FSharpList<Types.AgentTaskResult> restored, List<Types.AgentTaskResult> results)
            {
                this.telemetryPath = telemetryPath;
                this.plan = plan;
                this.stopwatch = stopwatch;
                this.runId = runId;
                this.restored = restored;
                this.results = results;
            }

            public override FSharpAsync<OrchestrationResult> Invoke(Unit unitVar)
            {
                // Stopping here makes the reported time end before aggregation, as in PlanRunBody.
                stopwatch.Stop();
                // Restored results come first, followed by the new ones in the order they were
                // added to the list, so any order-sensitive aggregation sees checkpointed outputs
                // first.
                FSharpList<Types.AgentTaskResult> all = Operators.op_Append(restored, SeqModule.ToList(results));
                // The full plan size is passed as the spawned count, so restored tasks count
                // toward the metrics as well.
                OrchestrationResult result = finishRun(plan._aggregation, plan._subInstances.Length, all, stopwatch.Elapsed);
                if (telemetryPath != null)
                {
                    // The telemetry line reuses this run's id rather than a new one.
                    writeTelemetryLine(telemetryPath.Value, runId, plan._goal, result.Metrics, stopwatch.Elapsed.TotalMilliseconds);
                }
                return Builder.Return(result);
            }
        }
    }
}
