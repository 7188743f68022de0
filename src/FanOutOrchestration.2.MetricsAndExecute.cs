/*
 * Runs a plan's sub-instances through a caller-supplied runner, combines their outputs by the
 * plan's aggregation, and derives summary metrics from the per-sub results. execute times the
 * spawn step, passes the results to aggregate and computeMetrics, and publishes the metrics to
 * Observability. When a telemetry path is given, it also tags an activity and writes a telemetry
 * line.
 */
namespace Cyvivex;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using static Cyvivex.Types;
using static Cyvivex.Orchestrator;

// ─── FanOut Orchestration ─────────────────────────────────────────

public static partial class FanOutOrchestration
{
    // ── Telemetry / metrics ───────────────────────────────────────────

    public static OrchestrationMetrics computeMetrics(int totalSubs, IReadOnlyList<AgentTaskResult> results)
    {
        // Only completed results feed the completion rate and the average latency.
        var completed =
            results.Where(r => r.status.Equals(AgentTaskStatus.Completed)).ToList();
        // The divisor is totalSubs, not results.Count; zero subs yields 0.0 instead of dividing by
        // zero. For example, 4 subs with 3 completed gives 0.75.
        var completionRate =
            totalSubs == 0 ? 0.0
            : (double)completed.Count / totalSubs;
        double parallelismRate;
        if (totalSubs == 0)
        {
            parallelismRate = 0.0;
        }
        else
        {
            // Completed results whose submitted string is empty are left out, so 4 subs with 3
            // completed, 2 of them with a submission, gives 0.5.
            var completedWithSubmission =
                results.Where(r => r.status.Equals(AgentTaskStatus.Completed) && r.submitted != "").ToList();
            parallelismRate = (double)completedWithSubmission.Count / totalSubs;
        }
        // Tokens are summed over every result, whatever its status.
        var totalTokens =
            results.Sum(r => r.tokenUsage.promptTokens + r.tokenUsage.completionTokens);
        var avgLatencyMs =
            completed.Count == 0 ? 0.0
            : completed.Average(r => r.latency.TotalMilliseconds);
        // Critical path = max latency across all sub-instances (parallel execution)
        var criticalPathMs =
            results.Count == 0 ? 0.0 : results.Max(r => r.latency.TotalMilliseconds);
        // The third argument holds the critical path, and execute reads it back as
        // orchestrationOverheadMs.
        return new OrchestrationMetrics(
            parallelismRate,
            completionRate,
            criticalPathMs,
            totalTokens,
            avgLatencyMs);
    }

    /// Execute the full fan-out orchestration for a plan.
    public static async Task<OrchestrationResult> execute(
        Func<SubInstance, Task<AgentTaskResult>> runner,
        OrchestrationPlan plan,
        string? telemetryPath)
    {
        using Activity? blockActivity =
            telemetryPath is not null
                ? Observability.activitySource.StartVisualBlockActivity("device_execution", "orchestration", "device_execution", "device-execution")
                : null;
        // The stopwatch spans only the spawn, so the elapsed time excludes aggregation and metrics
        // work.
        var sw = Stopwatch.StartNew();
        var subResults = await spawnSubInstances(runner, plan.subs);
        sw.Stop();
        var output = aggregate(plan.aggregation, subResults);
        var metrics = computeMetrics(plan.subs.Length, subResults);
        Observability.setOrchestrationMetrics(
            metrics.parallelismRate,
            metrics.completionRate,
            metrics.orchestrationOverheadMs,
            metrics.totalTokens,
            metrics.avgLatencyMs);
        if (blockActivity is not null)
        {
            blockActivity.SetTag("metrics.parallelism_rate", metrics.parallelismRate);
            blockActivity.SetTag("metrics.completion_rate", metrics.completionRate);
            blockActivity.SetTag("metrics.critical_path_ms", metrics.orchestrationOverheadMs);
        }
        if (telemetryPath is not null)
        {
            // This is a fresh 8-hex-character id for each call, and it is written alongside
            // plan.runId.
            var runId =
                Guid.NewGuid().ToString("N").Substring(0, 8);
            writeTelemetryLine(telemetryPath, runId, plan.runId, metrics, sw.Elapsed.TotalMilliseconds);
        }

        return new OrchestrationResult(
            output,
            subResults,
            0.0,
            sw.Elapsed,
            metrics);
    }
}
