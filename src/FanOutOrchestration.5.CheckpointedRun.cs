/*
 * Runs an orchestration plan's sub-instances so that a run can resume: outputs saved in a
 * checkpoint are reused, only the remaining sub-instances run, and a summary is produced at the
 * end. FanOutRun holds the runner, checkpoint path, optional telemetry path and plan. Its Invoke
 * builds an F# async workflow that does nothing until the caller starts it. The pending loop and
 * the summary share a results list and a reference cell holding the outputs.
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

using Microsoft.Extensions.AI;
using static Cyvivex.Observability;
using static Cyvivex.Types;

namespace Cyvivex
{
    public static partial class FanOutOrchestration
    {
        /// <summary>
        /// ObservabilityConfig.Load runs only on the first access to Value.
        /// </summary>
        private static readonly Lazy<ObservabilityConfig> ObsConfig = LazyExtensions.Create<ObservabilityConfig>(
            FSharpFunc<Microsoft.FSharp.Core.Unit, ObservabilityConfig>.FromConverter(
                _ => ObservabilityConfig.Load()));
        private static readonly FSharpList<string> PlanIndicators = ListModule.OfArray(new[]
        {
            "if ",
            "when ",
        });
        private static readonly FSharpList<string> SequenceIndicators = ListModule.OfArray(new[]
        {
            " then ",
            ", then ",
            " after ",
            " next ",
            "first ",
            "second ",
            "third ",
            "finally ",
            "step 1",
            "step 2",
            "step 3",
        });
        private static readonly FSharpList<string> ParallelIndicators = ListModule.OfArray(new[]
        {
            " and ",
            " as well as ",
            " also ",
            ", and ",
            " plus ",
            " in addition ",
        });

        /// <summary>
        /// After the static constructor runs, SafeJsonOptions and SafeJsonOptionsInstance are the
        /// same object, so a change made through the internal field also changes the private one.
        /// Output is not indented.
        /// </summary>
        private static readonly JsonSerializerOptions SafeJsonOptions;

        internal static JsonSerializerOptions SafeJsonOptionsInstance = new JsonSerializerOptions();

        static FanOutOrchestration()
        {
            FanOutOrchestration.SafeJsonOptionsInstance.WriteIndented = false;
            FanOutOrchestration.SafeJsonOptions = FanOutOrchestration.SafeJsonOptionsInstance;
        }

        [Serializable]
        internal sealed class FanOutRun : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FanOutOrchestration.OrchestrationResult>>
        {
            public FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner;
            public string checkpointPath;
            public FSharpOption<string> telemetryPath;
            public Types.OrchestrationPlan plan;

            [DebuggerNonUserCode]
            internal FanOutRun(
                FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>> runner,
                string checkpointPath,
                FSharpOption<string> telemetryPath,
                Types.OrchestrationPlan plan)
            {
                this.runner = runner;
                this.checkpointPath = checkpointPath;
                this.telemetryPath = telemetryPath;
                this.plan = plan;
            }

            public override FSharpAsync<FanOutOrchestration.OrchestrationResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // The stopwatch starts when Invoke builds the workflow, not when the returned
                // async is later started.
                var stopwatch = Stopwatch.StartNew();

                var guidText = Guid.NewGuid().ToString("N");
                // A GUID in "N" format is 32 hex digits, so runId is its first 8 characters.
                var runId = guidText.Substring(0, Math.Min(8, guidText.Length));

                var checkpoint = AgentSession.loadOrchestrationCheckpoint(checkpointPath);
                // A missing checkpoint is a null option and gives an empty map, which is then
                // passed to both the pending filter and the restore step.
                var completedOutputs = checkpoint == null
                    ? MapModule.Empty<string, string>()
                    : checkpoint.Value.completedTaskOutputs;

                var pending = ListModule.Filter<Types.SubInstance>(
                    new FanOutOrchestration.IsPendingSubtask(completedOutputs), plan._subInstances);
                var restored = ListModule.Choose<Types.SubInstance, Types.AgentTaskResult>(
                    new FanOutOrchestration.RestoreResult(completedOutputs), plan._subInstances);

                var results = new List<Types.AgentTaskResult>();
                // This shared cell starts from the restored outputs and is handed to RunPendingAndCheckpoint for the
                // pending runs.
                var outputs = new FSharpRef<FSharpMap<string, string>>(completedOutputs);

                // F# async For goes through pending one item at a time in list order. Each item is
                // handed to RunPendingAndCheckpoint along with the shared results list and outputs
                // cell.
                var runPending = ExtraTopLevelOperators.DefaultAsyncBuilder.For<Types.SubInstance>(
                    pending,
                    new FanOutOrchestration.RunPendingAndCheckpoint(runner, checkpointPath, plan, runId, results, outputs));

                // Delay defers building the summary until the workflow reaches it, so it sees the
                // results collected by the loop. Combine runs runPending to completion first.
                var summarize = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FanOutOrchestration.OrchestrationResult>(
                    new FanOutOrchestration.SummarizeResumableRun(telemetryPath, plan, stopwatch, runId, restored, results));

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Combine<FanOutOrchestration.OrchestrationResult>(
                    runPending, summarize);
            }
        }
    }
}
