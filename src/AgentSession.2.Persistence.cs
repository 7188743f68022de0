/*
 * Stores agent sessions and orchestration checkpoints as indented JSON files and reads them back
 * into the F# record types. Each save writes a plain dictionary through JsonSerializer, and each
 * load walks the document with JsonDocument, so the property names written by a save must match
 * those looked up by the matching load. Union cases travel as strings: session phases through the
 * tag order of phaseNames, aggregation strategies through aggregationName and aggregationOfName. A
 * load gives None (null) for a missing file or for the JSON, missing-property, wrong-kind and IO
 * errors it catches, so a caller can start fresh instead of failing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// Saving and loading of agent sessions and orchestration checkpoints as JSON files.
    /// </summary>
    public static partial class AgentSession
    {
        /// <summary>
        /// Indexed by SessionPhase.Tag when saving, so the order must follow the union's case
        /// order; a reordered case would be saved under another phase's name.
        /// </summary>
        private static readonly string[] phaseNames = { "Planning", "Executing", "Reflecting", "Complete", "Abandoned" };

        /// <summary>
        /// Inverse of phaseNames for loading. Any unrecognised string falls to Planning, as
        /// "Planning" itself does, so a file with an unknown phase still loads.
        /// </summary>
        private static Types.SessionPhase phaseOfName(string name)
        {
            switch (name)
            {
                case "Executing": return Types.SessionPhase.Executing;
                case "Reflecting": return Types.SessionPhase.Reflecting;
                case "Complete": return Types.SessionPhase.Complete;
                case "Abandoned": return Types.SessionPhase.Abandoned;
                default: return Types.SessionPhase.Planning;
            }
        }

        /// <summary>
        /// A new session in the Planning phase: the goal, the planned steps and the step budget, with
        /// no step done yet.
        /// </summary>
        public static Types.AgentSessionState create(string sessionId, string goal, FSharpList<string> plan, int maxSteps)
        {
            // One timestamp serves both createdAt and updatedAt, so a fresh session shows them
            // equal.
            var now = DateTimeOffset.UtcNow;
            // The fifth argument is the remaining plan and the sixth the iteration count starting
            // at 0; maxSteps becomes maxIterations.
            return new Types.AgentSessionState(
                sessionId,
                goal,
                Types.SessionPhase.Planning,
                FSharpList<Tuple<string, string>>.Empty,
                plan,
                0,
                maxSteps,
                now,
                now);
        }

        /// <summary>
        /// Writes the session as JSON, creating the folder when needed. Steps are written as
        /// {"step", "result"} objects in the order they were done.
        /// </summary>
        public static void save(string path, Types.AgentSessionState session)
        {
            // For a bare file name such as "session.json" the directory is empty and folder
            // creation is skipped; CreateDirectory does nothing when the folder already exists.
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Steps become {"step","result"} objects from tuple items 1 and 2. Times use the "o"
            // round-trip format, which keeps the offset.
            var record = new Dictionary<string, object>
            {
                ["sessionId"] = session.sessionId,
                ["goal"] = session.goal,
                ["phase"] = phaseNames[session.phase.Tag],
                ["steps"] = session.steps.Select(s => new Dictionary<string, string> { ["step"] = s.Item1, ["result"] = s.Item2 }).ToArray(),
                ["remainingSteps"] = session.remainingSteps.ToArray(),
                ["iteration"] = session.iteration,
                ["maxIterations"] = session.maxIterations,
                ["createdAt"] = session.createdAt.ToString("o"),
                ["updatedAt"] = session.updatedAt.ToString("o"),
            };
            File.WriteAllText(path, JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        /// <summary>
        /// The session saved at path; None when there is no file or it cannot be read as a session.
        /// </summary>
        public static FSharpOption<Types.AgentSessionState> load(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                var root = doc.RootElement;
                // Step objects are read back into (step, result) tuples in file order, so the list
                // keeps the order in which steps were done.
                var steps = ListModule.OfSeq(root.GetProperty("steps").EnumerateArray()
                    .Select(s => Tuple.Create(s.GetProperty("step").GetString(), s.GetProperty("result").GetString())));
                var remaining = ListModule.OfSeq(root.GetProperty("remainingSteps").EnumerateArray().Select(s => s.GetString()));
                return FSharpOption<Types.AgentSessionState>.Some(new Types.AgentSessionState(
                    root.GetProperty("sessionId").GetString(),
                    root.GetProperty("goal").GetString(),
                    phaseOfName(root.GetProperty("phase").GetString()),
                    steps,
                    remaining,
                    root.GetProperty("iteration").GetInt32(),
                    root.GetProperty("maxIterations").GetInt32(),
                    parseTimestampOrNow(root, "createdAt"),
                    parseTimestampOrNow(root, "updatedAt")));
            }
            catch (Exception ex) when (ex is JsonException || ex is KeyNotFoundException || ex is InvalidOperationException || ex is IOException)
            {
                // GetProperty throws KeyNotFoundException for a missing property, and GetString or
                // GetInt32 throw InvalidOperationException for a value of the wrong kind; these,
                // bad JSON and IO errors all end as None, while other exception types still
                // propagate.
                return null;
            }
        }

        /// <summary>
        /// Merge carries its strategy text after a "merge:" prefix, for example "merge:vote". The
        /// other cases index the array by Tag, so Concatenate, Summarize and SelectBest must keep
        /// tags 0, 1 and 2.
        /// </summary>
        private static string aggregationName(Types.AggregationStrategy aggregation)
        {
            return aggregation is Types.AggregationStrategy.Merge merge
                ? "merge:" + merge.strategy
                : new[] { "concatenate", "summarize", "selectbest" }[aggregation.Tag];
        }

        /// <summary>
        /// Reverses aggregationName: "merge:vote" gives Merge "vote" by cutting the six-character
        /// prefix, and any unknown name falls back to Concatenate.
        /// </summary>
        private static Types.AggregationStrategy aggregationOfName(string name)
        {
            if (name.StartsWith("merge:", StringComparison.Ordinal))
            {
                return Types.AggregationStrategy.NewMerge(name.Substring("merge:".Length));
            }
            switch (name)
            {
                case "summarize": return Types.AggregationStrategy.Summarize;
                case "selectbest": return Types.AggregationStrategy.SelectBest;
                default: return Types.AggregationStrategy.Concatenate;
            }
        }

        /// <summary>
        /// The orchestration progress saved at path; None when there is no file or it cannot be
        /// read.
        /// </summary>
        public static FSharpOption<Types.OrchestrationCheckpoint> loadOrchestrationCheckpoint(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                var root = doc.RootElement;
                // Each property of the completedTasks object is folded by addStringProperty into a
                // map that starts empty.
                var completed = root.GetProperty("completedTasks").EnumerateObject()
                    .Aggregate(MapModule.Empty<string, string>(), addStringProperty);
                var remaining = ListModule.OfSeq(root.GetProperty("remainingTasks").EnumerateArray().Select(s => s.GetString()));
                return FSharpOption<Types.OrchestrationCheckpoint>.Some(new Types.OrchestrationCheckpoint(
                    root.GetProperty("planId").GetString(),
                    root.GetProperty("goal").GetString(),
                    completed,
                    remaining,
                    aggregationOfName(root.GetProperty("aggregation").GetString()),
                    parseTimestampOrNow(root, "updatedAt")));
            }
            catch (Exception ex) when (ex is JsonException || ex is KeyNotFoundException || ex is InvalidOperationException || ex is IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the orchestration progress as JSON, creating the folder when needed; the
        /// completed outputs are an object keyed by task description.
        /// </summary>
        public static void saveOrchestrationCheckpoint(string path, Types.OrchestrationCheckpoint checkpoint)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // completedTasks is copied into a Dictionary so that it serialises as a JSON object
            // keyed by task description, the shape that loadOrchestrationCheckpoint enumerates.
            var record = new Dictionary<string, object>
            {
                ["planId"] = checkpoint.PlanId,
                ["goal"] = checkpoint.Goal,
                ["completedTasks"] = checkpoint.CompletedTasks.ToDictionary(kv => kv.Key, kv => kv.Value),
                ["remainingTasks"] = checkpoint.RemainingTasks.ToArray(),
                ["aggregation"] = aggregationName(checkpoint.Aggregation),
                ["updatedAt"] = checkpoint.UpdatedAt.ToString("o"),
            };
            File.WriteAllText(path, JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }
}
