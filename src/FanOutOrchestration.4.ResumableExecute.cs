/*
 * Runs an orchestration plan's sub-instances one after another and can resume from a saved
 * checkpoint. Tasks whose description is already in the checkpoint are not rerun; their stored
 * output is turned back into completed results. Each task that completes is added to a growing
 * map, and that map is saved to the checkpoint path straight away. All results are then aggregated
 * and turned into metrics, which are also reported and optionally written to telemetry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Cyvivex.Types;

namespace Cyvivex
{
    /// Fan-out/fan-in orchestration with planner, dependency graph, aggregation,
    /// cost monitoring, and checkpoint/resume support.
    public static partial class FanOutOrchestration
    {
        /// Execute a multi-agent orchestration.
        public static FSharpAsync<OrchestrationResult> execute(
            OrchestrationPlan plan,
            FSharpFunc<SubInstance, FSharpAsync<AgentTaskResult>> runner,
            string checkpointPath,
            FSharpOption<string> resumeFrom,
            FSharpOption<string> telemetryPath)
        {
            // Delay means executeAsync starts only when the returned async runs, and again on each
            // run, giving each run a fresh stopwatch and plan id.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FuncConvert.FromFunc<Unit, FSharpAsync<OrchestrationResult>>(
                    _ => FSharpAsync.AwaitTask(executeAsync(plan, runner, checkpointPath, resumeFrom, telemetryPath))));
        }

        private static async Task<OrchestrationResult> executeAsync(
            OrchestrationPlan plan,
            FSharpFunc<SubInstance, FSharpAsync<AgentTaskResult>> runner,
            string checkpointPath,
            FSharpOption<string> resumeFrom,
            FSharpOption<string> telemetryPath)
        {
            var sw = Stopwatch.StartNew();
            // A new id is made on each call, even on resume, so a saved checkpoint carries this
            // run's id, not the id of the run it resumed.
            var planId = $"orchestration-{Guid.NewGuid():N}";

            var priorCompleted = MapModule.Empty<string, string>();
            // A null option means no resume was asked for; if the load also gives none, the map
            // stays empty and every task runs.
            if (resumeFrom != null)
            {
                var checkpoint = AgentSession.tryLoadOrchestrationCheckpoint(resumeFrom.Value);
                if (checkpoint != null)
                {
                    priorCompleted = checkpoint.Value.CompletedTasks;
                }
            }

            var completedMap = priorCompleted;

            var pending = plan.SubInstances
                .Where(sub => !priorCompleted.ContainsKey(sub.Assignment.Task))
                .ToList();

            var priorResults = new List<AgentTaskResult>();
            foreach (var sub in plan.SubInstances)
            {
                var prior = priorCompleted.TryFind(sub.Assignment.Task);
                if (prior != null)
                {
                    // The checkpoint keeps only output text, so a restored result has no artifacts
                    // and a zero duration.
                    priorResults.Add(new AgentTaskResult(
                        sub.Assignment.Id,
                        sub.Agent.Name,
                        AgentTaskStatus.Completed,
                        prior.Value,
                        FSharpList<Artifact>.Empty,
                        TimeSpan.Zero));
                }
            }

            var newResults = new List<AgentTaskResult>();
            foreach (var sub in pending)
            {
                // Each sub-instance is awaited before the next one starts, so only one runs at a
                // time.
                var result = await FSharpAsync.StartAsTask(runWithIsolation(runner, sub), null, null);
                newResults.Add(result);
                if (result.Status.IsCompleted)
                {
                    // The map starts from the restored tasks, so each saved checkpoint holds both
                    // restored and new completions.
                    completedMap = completedMap.Add(sub.Assignment.Task, result.Output);
                    // With tasks A, B and C, A restored and B just completed, the remaining list
                    // is [C].
                    var remainingTasks = ListModule.OfSeq(
                        plan.SubInstances
                            .Select(s => s.Assignment.Task)
                            .Where(desc => !completedMap.ContainsKey(desc)));
                    var completedCheckpoint = new OrchestrationCheckpoint(
                        planId,
                        plan.Goal,
                        completedMap,
                        remainingTasks,
                        plan.Aggregation,
                        DateTimeOffset.UtcNow);
                    // Only completed tasks reach the checkpoint, so a failed task is run again on
                    // resume.
                    AgentSession.saveOrchestrationCheckpoint(checkpointPath, completedCheckpoint);
                }
            }

            sw.Stop();

            // Restored results come before new ones, so this order can differ from the plan's
            // order.
            var allResults = ListModule.OfSeq(priorResults.Concat(newResults));

            var output = aggregate(plan.Aggregation, allResults);
            var metrics = computeMetrics(plan.SubInstances.Length, allResults);

            Observability.setOrchestrationMetrics(metrics.CompletedTasks, metrics.FailedTasks, metrics.TotalTasks, metrics.SuccessRate, metrics.TotalCostUsd);

            if (telemetryPath != null)
            {
                writeTelemetryLine(telemetryPath.Value, planId, plan.Goal, metrics, sw.Elapsed.TotalMilliseconds);
            }

            return new OrchestrationResult(output, allResults, 0d, sw.Elapsed, metrics);
        }
    }
}
