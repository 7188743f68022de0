/*
 * Turns one task description into subtasks, links them in a dependency graph, picks a model
 * backend for each one, runs the resulting sub-instances under a time limit and merges their
 * outputs into a single string. splitByPattern and buildDependencyGraph shape the work, and
 * selectBackendForSubtask and selectBackendForSubtaskWithProfile choose backends.
 * runWithIsolation, handleTimeout and handleFailure turn a sub-instance run into an
 * AgentTaskResult even on timeout or error. aggregate and computeMetrics then summarise the
 * results. The public run entry points only build deferred asyncs around nested function objects,
 * so no work starts until the caller starts the returned async. Shared static state is limited to
 * the lazy observability config, the keyword lists and two JSON option values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Cyvivex
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class FanOutOrchestration
    {
        /// <summary>
        /// Exposes the lazy config held in ObsConfig; because it is a Lazy, the config value is
        /// only built the first time something reads Value.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static global::System.Lazy<global::Cyvivex.Observability.ObservabilityConfig> observabilityConfig => ObsConfig;
        
        /// <summary>
        /// Keeps, in list order, only the strings for which CompletedOutput returns Some, and drops
        /// every other result. An empty or all-dropped input gives an empty list, which the
        /// aggregation cases below treat as "no output".
        /// </summary>
        internal static global::Microsoft.FSharp.Collections.FSharpList<string> completedOutputs(global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.AgentTaskResult> results) => global::Microsoft.FSharp.Collections.ListModule.Choose<global::Cyvivex.Types.AgentTaskResult, string>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.AgentTaskResult, global::Microsoft.FSharp.Core.FSharpOption<string>>)FanOutOrchestration.CompletedOutput.Instance, results);
        
        /// <summary>
        /// Returns a pair in which Item1 is how many results IsCompletedResult accepts and Item2 is
        /// how many CountsAsFailed accepts. Each count comes from its own full pass over the list,
        /// and the two predicates are applied independently.
        /// </summary>
        internal static global::System.Tuple<int, int> statusCounts(global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.AgentTaskResult> results)
        {
            // Only the length of the filtered list is used; the filtered results themselves are
            // discarded.
            int count = global::Microsoft.FSharp.Collections.ListModule.Filter<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.AgentTaskResult, bool>)FanOutOrchestration.IsCompletedResult.Instance, results).Length;
            int failed = global::Microsoft.FSharp.Collections.ListModule.Filter<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.AgentTaskResult, bool>)FanOutOrchestration.CountsAsFailed.Instance, results).Length;
            return new global::System.Tuple<int, int>(count, failed);
        }
        
        /// <summary>
        /// Merges sub-instance results into one string, choosing the method by strategy.Tag.
        /// Completed outputs are gathered once up front, and tags 1 and 3 need the full result list
        /// as well. Tag 0 and any tag not listed fall into the join case. For example, outputs
        /// ["a"; "b"] with tag 0 give "a\n\n---\n\nb". With no completed outputs, every case
        /// returns either an empty string or, for tag 1, the header alone.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{ 1, 1 })]
        public static string aggregate(global::Cyvivex.Types.AggregationStrategy strategy, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.AgentTaskResult> results)
        {
            global::Microsoft.FSharp.Collections.FSharpList<string> completed = completedOutputs(results);
            switch (strategy.Tag)
            {
                case 0:
                default:
                    // Joining an empty list gives "", and a single output comes back unchanged
                    // with no separator.
                    return global::Microsoft.FSharp.Core.StringModule.Concat("\n\n---\n\n", (global::System.Collections.Generic.IEnumerable<string>)completed);
                case 1:
                    {
                        global::System.Tuple<int, int> counts = statusCounts(results);
                        int failed = counts.Item2;
                        int count = counts.Item1;
                        // The %P() holes are filled in order from the object array. For example, 3
                        // completed and 1 failed give "Summary: 3 subtask(s) completed, 1 failed."
                        string header = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new global::Microsoft.FSharp.Core.PrintfFormat<string, global::Microsoft.FSharp.Core.Unit, string, string, global::System.Tuple<int, int>>("Summary: %P() subtask(s) completed, %P() failed.", new object[]{ count, failed }, (global::System.Type[])null));
                        // MapIndexed passes each output's zero-based position and its text to
                        // NumberedOutput, and the results are joined with single newlines.
                        string outputs = global::Microsoft.FSharp.Core.StringModule.Concat("\n", (global::System.Collections.Generic.IEnumerable<string>)global::Microsoft.FSharp.Collections.ListModule.MapIndexed<string, string>((global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, string>>)FanOutOrchestration.NumberedOutput.Instance, completed));
                        // When there are no completed outputs the joined text is "", so only the
                        // header is returned and there is no trailing newline.
                        if (string.Equals(outputs, ""))
                        {
                            return header;
                        }
                        else
                        {
                            return string.Concat(header, "\n", outputs);
                        }
                    }

                // The outputs are sorted with LongerFirst.Instance and the first one is taken. If there are
                // none, the result is an empty string.
                case 2:
                    {
                        // List.SortWith is a stable sort, so outputs that LongerFirst treats as
                        // equal keep their original order, and the earliest of them wins.
                        global::Microsoft.FSharp.Core.FSharpOption<string> best = global::Microsoft.FSharp.Collections.ListModule.TryHead<string>(global::Microsoft.FSharp.Collections.ListModule.SortWith<string>((global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, int>>)FanOutOrchestration.LongerFirst.Instance, completed));
                        if (best != null)
                        {
                            return best.Value;
                        }
                        else
                        {
                            return "";
                        }
                    }

                case 3:
                    {
                        // Voting needs at least one output; an empty list returns "" before any
                        // grouping.
                        if (global::Microsoft.FSharp.Core.Operators.op_Equality<global::Microsoft.FSharp.Collections.FSharpList<string>>(completed, global::Microsoft.FSharp.Collections.FSharpList<string>.Empty))
                        {
                            return "";
                        }
                        else
                        {
                            // With exactly one output, the raw string is returned without passing
                            // through VoteKey. A single output can therefore read differently from
                            // the key text that the multi-output path returns.
                            if (global::Microsoft.FSharp.Core.Operators.op_Equality<global::Microsoft.FSharp.Collections.FSharpList<string>>(completed.TailOrNull, global::Microsoft.FSharp.Collections.FSharpList<string>.Empty))
                            {
                                return global::Microsoft.FSharp.Collections.ListModule.Head<string>(completed);
                            }
                            else
                            {
                                // CountBy groups the outputs by the key VoteKey gives and pairs
                                // each key with its group size. SortWith then orders those pairs
                                // with LargerGroupFirst, keeping tied pairs in their incoming
                                // order because the sort is stable.
                                global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, int>> ranked = global::Microsoft.FSharp.Collections.ListModule.SortWith<global::System.Tuple<string, int>>((global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<string, int>, global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<string, int>, int>>)FanOutOrchestration.LargerGroupFirst.Instance, global::Microsoft.FSharp.Collections.ListModule.CountBy<string, string>((global::Microsoft.FSharp.Core.FSharpFunc<string, string>)FanOutOrchestration.VoteKey.Instance, completed));
                                // The top entry is the key that VoteKey.Instance produced for the group,
                                // which is not necessarily one of the original output strings. Its
                                // count is the size of the majority.
                                string top = global::Microsoft.FSharp.Collections.ListModule.Head<global::System.Tuple<string, int>>(ranked).Item1;
                                // More than one group means the outputs disagree, and a conflict
                                // block is returned instead of a bare answer. Take keys A, A, B,
                                // with (A,2) ranked first. The result is "A\n\n[conflict
                                // detected]\nMajority (2x): A\nDissenting:\n" followed by
                                // DissentLine's text for (B,1). The top key appears twice: once as
                                // the answer and once in the Majority line.
                                if (ranked.Length > 1)
                                {
                                    // IsDissenting is given the top key, so the filter compares
                                    // each ranked entry against it.
                                    global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, int>> dissenting = global::Microsoft.FSharp.Collections.ListModule.Filter<global::System.Tuple<string, int>>((global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<string, int>, bool>)new FanOutOrchestration.IsDissenting(top), ranked);
                                    string dissentingText = global::Microsoft.FSharp.Core.StringModule.Concat("\n", (global::System.Collections.Generic.IEnumerable<string>)global::Microsoft.FSharp.Collections.ListModule.Map<global::System.Tuple<string, int>, string>((global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<string, int>, string>)FanOutOrchestration.DissentLine.Instance, dissenting));
                                    return global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new global::Microsoft.FSharp.Core.PrintfFormat<string, global::Microsoft.FSharp.Core.Unit, string, string, global::System.Tuple<string, int, string, string>>("%P()\n\n[conflict detected]\nMajority (%P()x): %P()\nDissenting:\n%P()", new object[]{ top, global::Microsoft.FSharp.Collections.ListModule.Head<global::System.Tuple<string, int>>(ranked).Item2, top, dissentingText }, (global::System.Type[])null));
                                }
                                else
                                {
                                    // A single group means every output produced the same key, so
                                    // that key alone is the answer.
                                    return top;
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Builds a deferred run of one sub-instance that ends in an AgentTaskResult. The time
        /// limit comes from the task's timeLimit, or 300000 ms when none is set. The timeout result
        /// is built up front so that the isolated run can return it unchanged. The work itself
        /// lives in RunIsolated, which receives the runner, the sub-instance, the limit and that
        /// prepared result.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        internal static global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult> runWithIsolation(global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.SubInstance, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>> runner, global::Cyvivex.Types.SubInstance sub)
        {
            int timeoutMs;
            global::Microsoft.FSharp.Core.FSharpValueOption<global::System.TimeSpan> configuredTimeout = sub.agentTask.timeLimit;
            if (configuredTimeout.IsSome)
            {
                // TotalMilliseconds is cast to int, so fractional milliseconds are cut off. For
                // example, 1.5 s becomes 1500 and 2.9999 ms becomes 2.
                timeoutMs = (int)configuredTimeout.Value.TotalMilliseconds;
            }
            else
            {
                timeoutMs = 300000;
            }
            // The prepared result carries the task id and the backend's model name, the TimedOut
            // status, empty output and no artifacts. Its duration equals the configured limit, not
            // a measured time.
            global::Cyvivex.Types.AgentTaskResult timedOutResult = new global::Cyvivex.Types.AgentTaskResult(sub.agentTask.taskId, sub.modelBackend.modelName, global::Cyvivex.Types.AgentTaskStatus.TimedOut, "", global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.Artifact>.Empty, global::System.TimeSpan.FromMilliseconds((double)timeoutMs));
            // Delay means RunIsolated runs only when the returned async starts, and it runs again
            // each time that async is started.
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>>)new FanOutOrchestration.RunIsolated(runner, sub, timeoutMs, timedOutResult));
        }
        
        /// <summary>
        /// Returns a deferred async whose body is SpawnAll, with the runner and the sub-instance
        /// list captured. Nothing is spawned until the caller starts it.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.AgentTaskResult>> spawnSubInstances(global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.SubInstance, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>> runner, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.SubInstance> subs) => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.AgentTaskResult>>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.AgentTaskResult>>>)new FanOutOrchestration.SpawnAll(runner, subs));

        /// <summary>
        /// conditionalKeywords reads PlanIndicators; splitByPattern uses it only for tag 3, where
        /// it is placed ahead of thenKeywords.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static global::Microsoft.FSharp.Collections.FSharpList<string> conditionalKeywords => PlanIndicators;
        
        /// <summary>
        /// thenKeywords reads SequenceIndicators and is used by tags 2 and 3 of splitByPattern.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static global::Microsoft.FSharp.Collections.FSharpList<string> thenKeywords => SequenceIndicators;
        
        /// <summary>
        /// andKeywords reads ParallelIndicators and is used only by tag 1 of splitByPattern.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static global::Microsoft.FSharp.Collections.FSharpList<string> andKeywords => ParallelIndicators;
        
        /// <summary>
        /// Splits a description on the first delimiter, in list order, that ContainsKeyword accepts
        /// for the lowered text. When a delimiter matches, the pieces come from the lowered text,
        /// so they lose their original case. When none matches, the result is the original
        /// description, case kept, as a one-element list. If every piece is filtered out, the
        /// result is an empty list rather than the description, because Some of an empty list is
        /// still Some.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        internal static global::Microsoft.FSharp.Collections.FSharpList<string> splitByFirst(global::Microsoft.FSharp.Collections.FSharpList<string> delimiters, string description)
        {
            // Only the description is lowered; the delimiters are used exactly as given, both for
            // matching and for Split.
            string lower = description.ToLowerInvariant();
            global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpList<string>> split;
            // TryFind returns the first delimiter in list order that ContainsKeyword accepts. The text is then
            // split only on that one delimiter, at every place it occurs.
            global::Microsoft.FSharp.Core.FSharpOption<string> option = global::Microsoft.FSharp.Collections.ListModule.TryFind<string>((global::Microsoft.FSharp.Core.FSharpFunc<string, bool>)new FanOutOrchestration.ContainsKeyword(lower), delimiters);
            global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpList<string>> parts;
            if (option != null)
            {
                global::Microsoft.FSharp.Core.FSharpOption<string> matchValue = option;
                string found = matchValue.Value;
                // RemoveEmptyEntries drops only pieces that are empty before trimming. A
                // whitespace-only piece such as "  " becomes "" after Trim and is left for
                // IsNonEmptyPart to remove.
                string[] trimmed = global::System.Array.ConvertAll(lower.Split(found, global::System.StringSplitOptions.RemoveEmptyEntries), part => part.Trim());
                parts = global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpList<string>>.Some(global::Microsoft.FSharp.Collections.ArrayModule.ToList<string>(global::Microsoft.FSharp.Collections.ArrayModule.Filter<string>((global::Microsoft.FSharp.Core.FSharpFunc<string, bool>)FanOutOrchestration.IsNonEmptyPart.Instance, trimmed)));
            }
            else
            {
                parts = null;
            }
            split = parts;
            // DefaultValue unwraps the split list when there is one. With no match it supplies a
            // list holding only the untouched description.
            return global::Microsoft.FSharp.Core.OptionModule.DefaultValue<global::Microsoft.FSharp.Collections.FSharpList<string>>(global::Microsoft.FSharp.Collections.FSharpList<string>.Cons(description, global::Microsoft.FSharp.Collections.FSharpList<string>.Empty), split);
        }
        
        /// <summary>
        /// Maps the pattern tag to a keyword set: tag 1 uses andKeywords, tag 2 uses thenKeywords
        /// and tag 3 uses the conditional keywords followed by thenKeywords. Every other tag keeps
        /// the description whole.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        internal static global::Microsoft.FSharp.Collections.FSharpList<string> splitByPattern(global::Cyvivex.FanOutOrchestration.SubtaskPattern pattern, string description)
        {
            switch (pattern.Tag)
            {
                case 1:
                    return splitByFirst(andKeywords, description);
                case 2:
                    return splitByFirst(thenKeywords, description);
                case 3:
                    // Because the search takes the first match in list order, a conditional
                    // keyword that is present wins over any then keyword in the same text.
                    return splitByFirst(global::Microsoft.FSharp.Core.Operators.op_Append<string>(conditionalKeywords, thenKeywords), description);
                default:
                    return global::Microsoft.FSharp.Collections.FSharpList<string>.Cons(description, global::Microsoft.FSharp.Collections.FSharpList<string>.Empty);
            }
        }
        
        /// <summary>
        /// Builds the graph over the subtasks as nodes, and uses the pattern tag to decide the
        /// edges. Tags 0 and 1 get no edges, so the subtasks are independent. Tag 2 chains each
        /// subtask to the next, and tag 3 links only the first subtask to the second. Any other tag
        /// gets no edges. The node list is the input list itself, in its original order.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static global::Cyvivex.FanOutOrchestration.DependencyGraph buildDependencyGraph(global::Cyvivex.FanOutOrchestration.SubtaskPattern pattern, global::Microsoft.FSharp.Collections.FSharpList<string> subtasks)
        {
            global::Microsoft.FSharp.Collections.FSharpList<string> _nodes = subtasks;
            switch (pattern.Tag)
            {
                case 0:
                case 1:
                    {
                        global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>> _edges = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Empty;
                        return new global::Cyvivex.FanOutOrchestration.DependencyGraph(_nodes, _edges);
                    }

                case 2:
                    {
                        // Pairwise turns [a; b; c] into [(a, b); (b, c)], and a list of zero or
                        // one items gives no edges.
                        global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>> _edges = global::Microsoft.FSharp.Collections.ListModule.Pairwise<string>(subtasks);
                        return new global::Cyvivex.FanOutOrchestration.DependencyGraph(_nodes, _edges);
                    }

                case 3:
                    {
                        // For an empty list TailOrNull is itself null, and for a one-item list the
                        // tail's TailOrNull is null. This one test therefore sends both short
                        // cases to the no-edge graph before Head is read.
                        if (subtasks.TailOrNull == null || subtasks.TailOrNull.TailOrNull == null)
                        {
                            global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>> _edges = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Empty;
                            return new global::Cyvivex.FanOutOrchestration.DependencyGraph(_nodes, _edges);
                        }
                        else
                        {
                            global::Microsoft.FSharp.Collections.FSharpList<string> second = subtasks.TailOrNull;
                            global::Microsoft.FSharp.Collections.FSharpList<string> first = subtasks;
                            // Only the first pair is linked. For [a; b; c] the edges are [(a, b)],
                            // and c has no edges.
                            global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>> _edges = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Cons(new global::System.Tuple<string, string>(first.Head, second.Head), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Empty);
                            return new global::Cyvivex.FanOutOrchestration.DependencyGraph(_nodes, _edges);
                        }
                    }

                default:
                    {
                        global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>> _edges = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Empty;
                        return new global::Cyvivex.FanOutOrchestration.DependencyGraph(_nodes, _edges);
                    }
            }
        }
        
        /// <summary>
        /// A description of 20 characters or fewer is never complex, and classifyPattern is not
        /// called for it. Longer text is complex when classifyPattern returns anything other than
        /// SimplePattern.
        /// </summary>
        public static bool isComplexTask(string description)
        {
            if (description.Length > 20)
            {
                global::Cyvivex.FanOutOrchestration.SubtaskPattern pattern = classifyPattern(description);
                return !global::Microsoft.FSharp.Core.Operators.op_Equality<global::Cyvivex.FanOutOrchestration.SubtaskPattern>(pattern, global::Cyvivex.FanOutOrchestration.SubtaskPattern.SimplePattern);
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Picks one backend for a subtask according to the routing tag. It always returns a
        /// backend, using defaultBackend when no other choice applies.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
        public static global::Cyvivex.Types.ModelBackend selectBackendForSubtask(global::Cyvivex.Types.RoutingStrategy routing, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.ModelBackend> backends, string subtaskDescription)
        {
            // Tag 0 carries a fixed backend id and tag 2 carries a preferred id, a fallback id and
            // a confidence threshold. All other tags use the default branch.
            switch (routing.Tag)
            {
                case 0:
                    {
                        global::Cyvivex.Types.RoutingStrategy.Fixed fixed_ = (global::Cyvivex.Types.RoutingStrategy.Fixed)routing;
                        string backendId = fixed_._backendId;
                        // tryFindBackend is given the backend list and the id, and a None result
                        // leads to the default branch below.
                        global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend> option = tryFindBackend(backends, backendId);
                        if (option != null)
                        {
                            return option.Value;
                        }
                        else
                        {
                            // A fixed backend id that tryFindBackend does not resolve is never an error;
                            // selection falls through to defaultBackend over all backends.
                            return defaultBackend(backends, null);
                        }
                    }

                case 2:
                    {
                        global::Cyvivex.Types.RoutingStrategy.CostCascade costCascade_ = (global::Cyvivex.Types.RoutingStrategy.CostCascade)routing;
                        string preferred = costCascade_._preferred;
                        string fallback = costCascade_._fallback;
                        float confidenceThreshold = costCascade_._confidenceThreshold;
                        // estimateComplexity reads only the subtask description, and its result is
                        // compared with the cut-off below.
                        double complexity = estimateComplexity(subtaskDescription);
                        // The cut-off is 1 minus the confidence threshold. For a threshold of 0.7,
                        // any complexity above about 0.3 tries the fallback id first and then the
                        // preferred id. Lower complexity uses the reverse order. When neither id
                        // resolves, defaultBackend picks from the whole list.
                        if (complexity > 1.0 - (double)confidenceThreshold)
                        {
                            // Both lookups run before the choice is made, even when the first one
                            // already succeeds.
                            global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend> first = tryFindBackend(backends, fallback);
                            global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend> second = tryFindBackend(backends, preferred);
                            global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend> chosen;
                            // The first lookup that succeeds wins. Only if both are None does the
                            // code reach defaultBackend.
                            if (first != null)
                            {
                                chosen = first;
                            }
                            else
                            {
                                chosen = second;
                            }
                            if (chosen != null)
                            {
                                return chosen.Value;
                            }
                            else
                            {
                                return defaultBackend(backends, null);
                            }
                        }
                        else
                        {
                            global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend> first = tryFindBackend(backends, preferred);
                            global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend> second = tryFindBackend(backends, fallback);
                            global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend> chosen;
                            if (first != null)
                            {
                                chosen = first;
                            }
                            else
                            {
                                chosen = second;
                            }
                            if (chosen != null)
                            {
                                return chosen.Value;
                            }
                            else
                            {
                                return defaultBackend(backends, null);
                            }
                        }
                    }

                // Every routing tag other than 0 and 2 goes straight to defaultBackend and ignores the
                // subtask description.
                default:
                    return defaultBackend(backends, null);
            }
        }
        
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1, 1 })]
        public static global::Cyvivex.Types.ModelBackend selectBackendForSubtaskWithProfile(global::Cyvivex.Types.RoutingStrategy routing, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.ModelBackend> backends, global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.CompressionPipeline.CompressionCoDesignConfig> profile, string subtaskDescription)
        {
            // Only tag 2 (the cost cascade) uses the profile. Every other tag, and tag 2 without a
            // profile, gives exactly what selectBackendForSubtask would give.
            if (routing.Tag != 2)
            {
                return selectBackendForSubtask(routing, backends, subtaskDescription);
            }
            else
            {
                if (profile != null)
                {
                    global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.CompressionPipeline.CompressionCoDesignConfig> profile_1 = profile;
                    global::Cyvivex.Types.RoutingStrategy.CostCascade costCascade = (global::Cyvivex.Types.RoutingStrategy.CostCascade)routing;
                    global::Cyvivex.CompressionPipeline.CompressionCoDesignConfig cfg = profile_1.Value;
                    string preferred = costCascade._preferred;
                    string fallback = costCascade._fallback;
                    // Folds every backend into a registry, starting from emptyRegistry.
                    // Registration goes through RegisterBackend, and the registry is used only to
                    // resolve the two cascade ids.
                    global::Cyvivex.Orchestrator.BackendRegistry registry = global::Microsoft.FSharp.Collections.ListModule.Fold<global::Cyvivex.Types.ModelBackend, global::Cyvivex.Orchestrator.BackendRegistry>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Orchestrator.BackendRegistry, global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.ModelBackend, global::Cyvivex.Orchestrator.BackendRegistry>>)FanOutOrchestration.RegisterBackend.Instance, global::Cyvivex.Orchestrator.emptyRegistry, backends);
                    double complexity = estimateComplexity(subtaskDescription);
                    // The category and the confidence signals both come from the description
                    // alone; confidenceFromComplexity reuses the complexity already computed
                    // above.
                    global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.TaskCategory> category = inferTaskCategory(subtaskDescription);
                    global::Cyvivex.Types.ConfidenceSignals signals = confidenceFromComplexity(complexity);
                    // The input estimate is a quarter of the description length, with a floor of
                    // 8. For example, 100 characters give 25, while 20 characters give 5, which is
                    // raised to 8.
                    int inputTokens = global::Microsoft.FSharp.Core.Operators.Max<int>(8, subtaskDescription.Length / 4);
                    // The output estimate grows with complexity: the product is cut down to an int
                    // before 16 is added, and the Max keeps the result at 16 or more. A complexity
                    // of 0.5 gives 48 + 16 = 64, and 0.0 gives 16.
                    int outputTokens = global::Microsoft.FSharp.Core.Operators.Max<int>(16, (int)(96.0 * complexity) + 16);
                    global::Cyvivex.Orchestrator.RoutingContext context = new global::Cyvivex.Orchestrator.RoutingContext(category, signals, null, inputTokens, outputTokens);
                    // Distinct keeps a preferred id that equals the fallback id from being
                    // registered twice. Ids that FindRegisteredBackend cannot resolve from the full registry are
                    // dropped, so the selection sees at most these two backends, in this order.
                    global::Microsoft.FSharp.Collections.FSharpList<string> preferredChain = global::Microsoft.FSharp.Collections.FSharpList<string>.Cons(preferred, global::Microsoft.FSharp.Collections.FSharpList<string>.Cons(fallback, global::Microsoft.FSharp.Collections.FSharpList<string>.Empty));
                    // The ordered registry is built with RegisterChainedBackend and holds only the
                    // resolved cascade backends, preferred first. This order is what
                    // selectBackendWithHistoryAndProfile receives.
                    global::Cyvivex.Orchestrator.BackendRegistry orderedRegistry = global::Microsoft.FSharp.Collections.ListModule.Fold<global::Cyvivex.Types.ModelBackend, global::Cyvivex.Orchestrator.BackendRegistry>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Orchestrator.BackendRegistry, global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.ModelBackend, global::Cyvivex.Orchestrator.BackendRegistry>>)FanOutOrchestration.RegisterChainedBackend.Instance, global::Cyvivex.Orchestrator.emptyRegistry, global::Microsoft.FSharp.Collections.ListModule.Choose<string, global::Cyvivex.Types.ModelBackend>((global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.Types.ModelBackend>>)new FanOutOrchestration.FindRegisteredBackend(registry), global::Microsoft.FSharp.Collections.ListModule.Distinct<string>(preferredChain)));
                    // An empty outcome-stats map is passed, so no earlier run history takes part
                    // in this choice. The profile is passed on as Some.
                    global::Microsoft.FSharp.Core.FSharpResult<global::Cyvivex.Types.ModelBackend, string> selection = global::Cyvivex.Orchestrator.selectBackendWithHistoryAndProfile(orderedRegistry, global::Microsoft.FSharp.Collections.MapModule.Empty<string, global::Cyvivex.Orchestrator.BackendOutcomeStats>(), global::Microsoft.FSharp.Core.FSharpOption<global::Cyvivex.CompressionPipeline.CompressionCoDesignConfig>.Some(cfg), context);
                    // An Error result drops its message and falls back to the plain cascade. The
                    // caller always gets a backend and never sees the error text.
                    if (selection.IsError)
                    {
                        return selectBackendForSubtask(routing, backends, subtaskDescription);
                    }
                    else
                    {
                        return selection.ResultValue;
                    }
                }
                else
                {
                    return selectBackendForSubtask(routing, backends, subtaskDescription);
                }
            }
        }
        
        /// <summary>
        /// Returns the first eight characters of a new GUID in "N" form, which is 32 lowercase hex
        /// digits. Min(7, length - 1) gives the last index and adding one gives the length, so for
        /// those 32 digits the length is 8.
        /// </summary>
        internal static string shortId()
        {
            string text = global::System.Guid.NewGuid().ToString("N");
            int end = global::System.Math.Min(7, text.Length - 1);
            int length = end + 1;
            if (length <= 0)
            {
                return string.Empty;
            }
            return text.Substring(0, length);
        }
        
        /// <summary>
        /// Summarises one run from the number of spawned sub-instances and their results. Zero
        /// spawned gives all-zero metrics, whatever the results contain. The success rate divides
        /// by spawnedCount, not by the number of results, so missing results lower it. For example,
        /// 3 succeeded out of 4 spawned gives 0.75.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static global::Cyvivex.Types.OrchestrationMetrics computeMetrics(int spawnedCount, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.AgentTaskResult> results)
        {
            if (spawnedCount == 0)
            {
                return new global::Cyvivex.Types.OrchestrationMetrics(0.0, 0.0, 0.0, 0, 0);
            }
            else
            {
                // Parallelism is a flag rather than a ratio: 0.0 for a single spawn and 1.0 for
                // any other non-zero count.
                double parallelism = spawnedCount == 1 ? 0.0 : 1.0;
                int succeeded = global::Microsoft.FSharp.Collections.ListModule.Filter<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.AgentTaskResult, bool>)FanOutOrchestration.IsSucceeded.Instance, results).Length;
                double successRate = (double)succeeded / (double)spawnedCount;
                // Wall-clock time is the largest single latency, not the sum, because the
                // sub-instances are treated as running side by side. For example, latencies of 120
                // and 340 give 340. An empty result list gives 0.0 and avoids calling Max on an
                // empty list.
                double wallClock = !results.IsEmpty ? global::Microsoft.FSharp.Collections.ListModule.Max<double>(global::Microsoft.FSharp.Collections.ListModule.Map<global::Cyvivex.Types.AgentTaskResult, double>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.AgentTaskResult, double>)FanOutOrchestration.LatencyMs.Instance, results)) : 0.0;
                // A single spawn is recorded as one sequential fallback; every other non-zero
                // count records none.
                int sequentialFallbacks = spawnedCount == 1 ? 1 : 0;
                int failedTasks = global::Microsoft.FSharp.Collections.ListModule.Filter<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.AgentTaskResult, bool>)FanOutOrchestration.IsFailedTask.Instance, results).Length;
                return new global::Cyvivex.Types.OrchestrationMetrics(parallelism, successRate, wallClock, sequentialFallbacks, failedTasks);
            }
        }
        
        /// <summary>
        /// orchJsonOptions reads SafeJsonOptions each time it is accessed.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static System.Text.Json.JsonSerializerOptions orchJsonOptions => SafeJsonOptions;
        
        /// <summary>
        /// fne reads and writes SafeJsonOptionsInstance directly. Assigning it replaces the shared
        /// static value for every later reader of fne.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static System.Text.Json.JsonSerializerOptions fne
        {
            get
            {
                return SafeJsonOptionsInstance;
            }
            set
            {
                SafeJsonOptionsInstance = value;
            }
        }
        
        /// <summary>
        /// Returns a deferred async whose body is TracedPlanRun. The optional telemetry path and
        /// the plan are captured with the runner, and nothing runs until the async is started.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
        public static global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.FanOutOrchestration.OrchestrationResult> executePlanWithTelemetry(global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.SubInstance, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>> runner, global::Microsoft.FSharp.Core.FSharpOption<string> telemetryPath, global::Cyvivex.Types.OrchestrationPlan plan) => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Cyvivex.FanOutOrchestration.OrchestrationResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.FanOutOrchestration.OrchestrationResult>>)new FanOutOrchestration.TracedPlanRun(runner, telemetryPath, plan));

        /// <summary>
        /// Defers OrderedPlanRun, which receives the runner, the aggregation strategy, the
        /// sub-instances and the dependency graph. That graph can come from buildDependencyGraph.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1, 1 })]
        public static global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.FanOutOrchestration.OrchestrationResult> executeOrderedPlan(global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.SubInstance, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>> runner, global::Cyvivex.Types.AggregationStrategy aggregation, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.SubInstance> subs, global::Cyvivex.FanOutOrchestration.DependencyGraph graph) => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Cyvivex.FanOutOrchestration.OrchestrationResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.FanOutOrchestration.OrchestrationResult>>)new FanOutOrchestration.OrderedPlanRun(runner, aggregation, subs, graph));

        /// <summary>
        /// Defers FanOutRun, which is given the checkpoint path as well as the optional telemetry
        /// path and the plan.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1, 1 })]
        public static global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.FanOutOrchestration.OrchestrationResult> executeResumablePlan(global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.SubInstance, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>> runner, string checkpointPath, global::Microsoft.FSharp.Core.FSharpOption<string> telemetryPath, global::Cyvivex.Types.OrchestrationPlan plan) => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Cyvivex.FanOutOrchestration.OrchestrationResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.FanOutOrchestration.OrchestrationResult>>)new FanOutOrchestration.FanOutRun(runner, checkpointPath, telemetryPath, plan));

        /// <summary>
        /// Turns a TimeoutException into the prepared TimedOut result and marks the activity, when
        /// there is one, as an error. Any other exception is rethrown at once, when this method is
        /// called rather than when an async runs. ExceptionDispatchInfo keeps the original stack
        /// trace.
        /// </summary>
        internal static global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult> handleTimeout(global::Cyvivex.Types.AgentTaskResult timedOutResult, global::Microsoft.FSharp.Core.FSharpOption<global::System.Diagnostics.Activity> activity, global::System.Exception error)
        {
            global::System.TimeoutException ex = error as global::System.TimeoutException;
            if (ex != null)
            {
                global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> reportTimeout;
                if (activity != null)
                {
                    global::System.Diagnostics.Activity act = activity.Value;
                    // An option can hold a null Activity, so Some alone is not enough before tags
                    // are set.
                    if (((object)act) != null)
                    {
                        // The tag and status are set right away, when handleTimeout is called, not
                        // later when the returned async runs.
                        act.SetTag("result.status", "TimedOut");
                        act.SetStatus(global::System.Diagnostics.ActivityStatusCode.Error, "Timed out");
                        reportTimeout = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else
                    {
                        reportTimeout = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                }
                else
                {
                    reportTimeout = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult> ret = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>>)new FanOutOrchestration.ReturnTimedOutResult(timedOutResult));
                global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>> continuation = new FanOutOrchestration.TimeoutContinuation(ret);
                // The returned async first runs reportTimeout, which is always an empty step here,
                // and then continues through TimeoutContinuation. That continuation yields the
                // prepared result via ReturnTimedOutResult.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Cyvivex.Types.AgentTaskResult>, global::Microsoft.FSharp.Control.AsyncReturn>)new FanOutOrchestration.BindTimeoutReport(reportTimeout, continuation));
            }
            global::System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            // Throw never returns, so this line is never reached; it only gives the method a
            // return value on this path.
            return default(global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>);
        }
        
        /// <summary>
        /// Turns any exception from a sub-instance run into a Failed result built from the
        /// sub-instance and the exception. Unlike handleTimeout, it never rethrows.
        /// </summary>
        internal static global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult> handleFailure(global::Cyvivex.Types.SubInstance sub, global::Microsoft.FSharp.Core.FSharpOption<global::System.Diagnostics.Activity> activity, global::System.Exception ex)
        {
            global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> reportFailure;
            // Every exception that reaches this method is reported as Failed, with the exception
            // message as the status description. A missing or null Activity only skips the
            // tagging; the result from ReturnFailedResult is still produced.
            if (activity != null)
            {
                global::System.Diagnostics.Activity act = activity.Value;
                if (((object)act) != null)
                {
                    // The tag and status are set at once, when handleFailure is called; the
                    // returned async only produces the result.
                    act.SetTag("result.status", "Failed");
                    act.SetStatus(global::System.Diagnostics.ActivityStatusCode.Error, ex.Message);
                    reportFailure = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                {
                    reportFailure = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
            }
            else
            {
                reportFailure = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // ReturnFailedResult receives the sub-instance and the exception, so the failed result
            // is built only when the returned async runs.
            global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult> ret = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>>)new FanOutOrchestration.ReturnFailedResult(sub, ex));
            global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Cyvivex.Types.AgentTaskResult>> continuation = new FanOutOrchestration.FailureContinuation(ret);
            // As in handleTimeout, the empty report step runs first and then FailureContinuation
            // hands back the delayed failed result.
            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Cyvivex.Types.AgentTaskResult>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Cyvivex.Types.AgentTaskResult>, global::Microsoft.FSharp.Control.AsyncReturn>)new FanOutOrchestration.BindFailureReport(reportFailure, continuation));
        }
    }
}
