using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;

namespace Cyvivex;

public static partial class A2AClient
{
    // ============= Conversion Utilities =============

    // Convert A2A SDK AgentSkill to Cyvivex AgentSkill
    public static Types.AgentSkill mapSkill(A2A.AgentSkill sdk)
    {
        string skillName = sdk.Name ?? "";
        string skillDescription = sdk.Description ?? "";
        // Nulls become empty values, so the skill never carries a null name, description or mode
        // list.
        FSharpList<string> skillInputModes = sdk.InputModes == null ? FSharpList<string>.Empty : SeqModule.ToList<string>(sdk.InputModes);
        FSharpList<string> skillOutputModes = sdk.OutputModes == null ? FSharpList<string>.Empty : SeqModule.ToList<string>(sdk.OutputModes);
        return new Types.AgentSkill(skillName, skillDescription, skillInputModes, skillOutputModes);
    }

    // Map A2A SDK TaskState to Cyvivex AgentTaskStatus
    public static Types.AgentTaskStatus mapTaskState(A2A.TaskState state)
    {
        // Failed, Rejected and AuthRequired all map to Failed, and only the message tells them
        // apart. Any other state also becomes Failed, with its name in the message.
        switch (state)
        {
            case A2A.TaskState.Submitted:
                return Types.AgentTaskStatus.Pending;
            case A2A.TaskState.Working:
                return Types.AgentTaskStatus.InProgress;
            case A2A.TaskState.Completed:
                return Types.AgentTaskStatus.Completed;
            case A2A.TaskState.Failed:
                return Types.AgentTaskStatus.NewFailed("Agent reported failure");
            case A2A.TaskState.Canceled:
                return Types.AgentTaskStatus.Cancelled;
            case A2A.TaskState.Rejected:
                return Types.AgentTaskStatus.NewFailed("Task rejected by agent");
            case A2A.TaskState.AuthRequired:
                return Types.AgentTaskStatus.NewFailed("Authentication required");
            default:
                return Types.AgentTaskStatus.NewFailed($"Unexpected task state: {state}");
        }
    }

    // Extract text content from a list of A2A SDK Parts (joined by newline)
    public static string extractTextFromParts(IList<A2A.Part> parts)
    {
        if (parts == null)
        {
            return "";
        }
        // Non-text parts are skipped. A null text still adds an empty line.
        return string.Join("\n", parts.Where(tp => tp.ContentCase == A2A.PartContentCase.Text).Select(tp => tp.Text ?? ""));
    }

    // Map an A2AResponse to Cyvivex AgentTaskResult.
    public static Types.AgentTaskResult mapResponse(string agentId, string taskId, TimeSpan duration, A2A.SendMessageResponse response)
    {
        if (response.Task != null)
        {
            return mapTaskResponse(agentId, taskId, duration, response, null);
        }
        if (response.Message is A2A.Message msg)
        {
            // A message counts as a finished reply: its status is Completed, it has no artifacts,
            // and its own task id takes precedence over the requested one.
            string messageTaskId = msg.TaskId ?? taskId;
            return new Types.AgentTaskResult(messageTaskId, agentId, Types.AgentTaskStatus.Completed, extractMessageText(msg), FSharpList<Types.Artifact>.Empty, duration);
        }
        // Any other response type becomes Failed with empty output instead of throwing.
        return new Types.AgentTaskResult(taskId, agentId, Types.AgentTaskStatus.NewFailed("Unknown response type"), "", FSharpList<Types.Artifact>.Empty, duration);
    }

    // Text of a message reply, its text parts joined by newline.
    internal static string extractMessageText(A2A.Message msg) => extractTextFromParts(msg.Parts);

    // Map a task reply: the status comes from the task state, each artifact keeps the text of its
    // parts, and the output is the artifact texts joined (or the status message when there are none).
    internal static Types.AgentTaskResult mapTaskResponse(string agentId, string taskId, TimeSpan duration, A2A.SendMessageResponse response, Microsoft.FSharp.Core.Unit unitVar)
    {
        A2A.AgentTask task = response.Task;
        Types.AgentTaskStatus status = mapTaskState(task.Status.State);
        FSharpList<Types.Artifact> artifacts = task.Artifacts == null
            ? FSharpList<Types.Artifact>.Empty
            : SeqModule.ToList(task.Artifacts.Select(a => new Types.Artifact(a.Name ?? a.ArtifactId ?? "", "text/plain", extractTextFromParts(a.Parts))));
        string output = artifacts.IsEmpty
            ? (task.Status.Message == null ? "" : extractMessageText(task.Status.Message))
            : string.Join("\n", artifacts.Select(a => a.Content));
        return new Types.AgentTaskResult(task.Id ?? taskId, agentId, status, output, artifacts, duration);
    }
}
