/*
 * Moves an agent session forward when a step finishes, and appends a record of that step to an
 * experience store. completeStep does not change the session it is given: it returns a new
 * AgentSessionState with the step moved from planned to completed and the next phase chosen.
 * recordStepExperience turns the session, step and outcome into an ExperienceEntry and appends it
 * at the given path.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using StringModule = Microsoft.FSharp.Core.StringModule;

using Microsoft.Extensions.AI;
using static Cyvivex.Types;

namespace Cyvivex
{
    public static partial class AgentSession
    {
        /// <summary>
        /// Returns a new session that takes its identity, goal, limit and startedAt from the old
        /// one, with the closing timestamp set to the current UTC time.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1, 1 })]
        public static Types.AgentSessionState completeStep(
            string stepDescription,
            string resultSummary,
            Types.AgentSessionState session)
        {
            // Drops every planned entry that equals stepDescription by ordinal comparison, so a
            // duplicated step is cleared at once. A step that is not in the plan leaves
            // plannedSteps unchanged but is still recorded as completed.
            var remaining = ListModule.Filter(
                FSharpFunc<string, bool>.FromConverter(s => !string.Equals(s, stepDescription)),
                session.plannedSteps);

            // The pair goes on the end, which keeps completedSteps in completion order.
            var newCompleted = Operators.op_Append(
                session.completedSteps,
                FSharpList<Tuple<string, string>>.Cons(Tuple.Create(stepDescription, resultSummary), FSharpList<Tuple<string, string>>.Empty));

            // TailOrNull is null only for an empty F# list. For example, with planned [a; b],
            // completing a leaves [b] and the phase stays Executing, and then completing b gives
            // Reflecting.
            var nextStep = remaining.TailOrNull == null
                ? Types.SessionPhase.Reflecting
                : Types.SessionPhase.Executing;

            // iterationCount goes up by one on every call, including repeated calls for the same step.
            return new Types.AgentSessionState(
                session.sessionIdentifier,
                session.sessionGoal,
                nextStep,
                newCompleted,
                remaining,
                session.iterationCount + 1,
                session.iterationLimit,
                session.startedAt,
                DateTimeOffset.UtcNow);
        }

        [CompilationArgumentCounts(new[] { 1, 1, 1, 1, 1 })]
        public static void recordStepExperience(
            string experiencePath,
            Types.AgentSessionState session,
            string stepDescription,
            Types.AttemptOutcome outcome,
            string lesson)
        {
            // For example, sessionIdentifier "s1" with iterationCount 3 gives "s1-3".
            var taskId = PrintfModule.PrintFormatToStringThen<string>(
                new PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, Tuple<string, int>>(
                    "%P()-%P()", new object[] { session.sessionIdentifier, session.iterationCount }, null));

            // The lesson is kept as the failure mode only for Failure or Exhausted, and is the
            // empty string for any other outcome.
            var failureMode =
                outcome.Equals(Types.AttemptOutcome.Failure, LanguagePrimitives.GenericEqualityComparer) ||
                outcome.Equals(Types.AttemptOutcome.Exhausted, LanguagePrimitives.GenericEqualityComparer)
                    ? lesson : "";

            var whatIWouldDoDifferently = lesson;

            // Fixed scores by tag: Failure 0.6, Exhausted 0.7, NeedsHuman 0.8, and any other tag
            // 0.9.
            var outcomeCode = outcome.Tag == Types.AttemptOutcome.Tags.Failure ? 0.6f
                : outcome.Tag == Types.AttemptOutcome.Tags.Exhausted ? 0.7f
                : outcome.Tag == Types.AttemptOutcome.Tags.NeedsHuman ? 0.8f
                : 0.9f;

            var entry = new Types.ExperienceEntry(
                taskId,
                session.sessionGoal,
                stepDescription,
                outcome,
                failureMode,
                whatIWouldDoDifferently,
                outcomeCode,
                DateTimeOffset.UtcNow,
                "");

            ExperienceStore.appendExperience(experiencePath, entry);
        }

        /// <summary>
        /// Falls back to the current UTC time when the property is absent or its text does not
        /// parse as a DateTimeOffset.
        /// </summary>
        internal static DateTimeOffset parseTimestampOrNow(System.Text.Json.JsonElement root, string propName)
        {
            System.Text.Json.JsonElement el;
            return root.TryGetProperty(propName, out el) &&
                   DateTimeOffset.TryParse(el.GetString(), out var dt)
                ? dt
                : DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// F# Map.Add replaces an existing key, so if properties are folded in order, a later
        /// duplicate name wins.
        /// </summary>
        internal static FSharpMap<string, string> addStringProperty(
            FSharpMap<string, string> acc,
            System.Text.Json.JsonProperty prop)
        {
            return acc.Add(prop.Name, prop.Value.GetString());
        }
    }
}
