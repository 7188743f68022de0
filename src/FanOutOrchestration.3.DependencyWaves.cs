/*
 * Runs an orchestration plan's sub-tasks in dependency waves and wraps the run in optional block
 * tracing. TracedPlanRun starts an Activity when block tracing is on and runs the plan body under
 * try/finally so the activity is always ended. The wave helpers share state across iterations: a
 * completed HashSet, a remaining set held in a ref cell, a keepGoing flag and the allResults list.
 * Each RunNextWave picks the remaining names whose prerequisites have all completed and spawns
 * their sub-instances. RecordWaveResults then stores the results, marks successes as completed and
 * removes the whole wave from remaining. FinishOrderedRun stops the stopwatch and builds the
 * OrchestrationResult from everything collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class FanOutOrchestration
    {
        internal sealed partial class TryFinallyPlanRun : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<OrchestrationResult>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Passes ctxt to TryFinally, which runs computation and then compensation. A
            /// successful value from computation reaches ctxt only after compensation has finished.
            /// </summary>
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<OrchestrationResult> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncPrimitives.TryFinally<OrchestrationResult>(ctxt, computation, compensation);
            }
        }

        /// <summary>
        /// Builds the async run of one plan. runner, telemetryPath and plan are held only so they
        /// can be passed unchanged to PlanRunBody.
        /// </summary>
        internal sealed class TracedPlanRun : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<OrchestrationResult>>
        {
            public Microsoft.FSharp.Core.FSharpFunc<Types.SubInstance, Microsoft.FSharp.Control.FSharpAsync<Types.AgentTaskResult>> runner;

            public Microsoft.FSharp.Core.FSharpOption<string> telemetryPath;

            public Types.OrchestrationPlan plan;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TracedPlanRun(Microsoft.FSharp.Core.FSharpFunc<Types.SubInstance, Microsoft.FSharp.Control.FSharpAsync<Types.AgentTaskResult>> runner, Microsoft.FSharp.Core.FSharpOption<string> telemetryPath, Types.OrchestrationPlan plan)
            {
                this.runner = runner;
                this.telemetryPath = telemetryPath;
                this.plan = plan;
            }

            /// <summary>
            /// The activity starts when Invoke is called. The body is wrapped in Delay and does not
            /// run until the returned async executes. So the activity's span covers the whole body,
            /// including its waves.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<OrchestrationResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                Microsoft.FSharp.Core.FSharpOption<Activity> blockActivity;

                Activity activity;

                Activity tagged;

                Microsoft.FSharp.Core.FSharpOption<Activity> maybeActivity;

                // An activity is started only when the blockTracingEnabled flag is set. Otherwise the block runs
                // with no activity.
                if (observabilityConfig.Value.blockTracingEnabled)
                {
                    // ActivitySource.StartActivity returns null when no listener is sampling this
                    // source, so a null check is needed before tagging. The activity name is the
                    // plan goal prefixed with "block:".
                    activity = Logging.orchestrationTracer.StartActivity("block:" + plan._goal);
                    if (activity != null)
                    {
                        tagged = activity.SetTag("plan.parent_task", plan._goal);
                        // The count is the number of planned sub-instances, not the number that
                        // will actually run or succeed.
                        tagged = activity.SetTag("plan.subtask_count", plan._subInstances.Length);
                        // Formats the aggregation strategy with F#'s %A structured printer, so the
                        // tag holds the case name and any fields as text.
                        tagged = activity.SetTag("plan.aggregation", global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<global::Microsoft.FSharp.Core.FSharpFunc<Types.AggregationStrategy, string>>(new PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<Types.AggregationStrategy, string>, Unit, string, string, Types.AggregationStrategy>("%A")).Invoke(plan._aggregation));
                    }
                    maybeActivity = FSharpOption<Activity>.Some(activity);
                }
                else
                {
                    // null is the F# representation of None for an option. Downstream code sees
                    // the same None that it would see for an absent activity.
                    maybeActivity = null;
                }

                blockActivity = maybeActivity;

                // Delay defers building PlanRunBody's async until the run starts. The body
                // receives blockActivity so it works under the same activity this block created.
                Microsoft.FSharp.Control.FSharpAsync<OrchestrationResult> innerBody = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<OrchestrationResult>(new PlanRunBody(runner, telemetryPath, plan, blockActivity));

                // EndBlockActivity gets the same option that was passed to PlanRunBody, so it sees the activity this
                // block started.
                global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> finallyFn = new EndBlockActivity(blockActivity);

                // TryFinallyPlanRun runs the body under try/finally, so EndBlockActivity runs after the body even when it
                // throws or is cancelled.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<OrchestrationResult>(new TryFinallyPlanRun(innerBody, finallyFn));
            }
        }

        /// <summary>
        /// Turns a sub-instance into a (taskDescription, sub-instance) pair, the shape used to key
        /// sub-instances by description.
        /// </summary>
        internal sealed class KeyByDescription : Microsoft.FSharp.Core.FSharpFunc<Types.SubInstance, Tuple<string, Types.SubInstance>>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal KeyByDescription()
            {
            }

            public override Tuple<string, Types.SubInstance> Invoke(Types.SubInstance s)
            {
                // The key is agentTask.taskDescription, the same field MarkCompleted records in completed. The names
                // in the graph and the completed set must use this value to match.
                return new Tuple<string, Types.SubInstance>(s.agentTask.taskDescription, s);
            }

            /// <summary>
            /// Holds no state, so a single shared instance serves every call.
            /// </summary>
            internal static readonly KeyByDescription Instance = new KeyByDescription();
        }

        /// <summary>
        /// Edges are (prerequisite, dependent) tuples. For a fixed node n, this picks out the
        /// dependents of edges that start at n. For example, with n = "A", the edge ("A","B")
        /// yields Some "B" and ("C","B") yields None.
        /// </summary>
        internal sealed class DependentsOf : Microsoft.FSharp.Core.FSharpFunc<Tuple<string, string>, FSharpOption<string>>
        {
            public string n;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DependentsOf(string n)
            {
                this.n = n;
            }

            public override FSharpOption<string> Invoke(Tuple<string, string> tupledArg)
            {
                string prerequisite = tupledArg.Item1;
                string dependent = tupledArg.Item2;
                // string.Equals on two strings is ordinal and case-sensitive, so "a" and "A" are
                // different nodes.
                if (string.Equals(prerequisite, n))
                {
                    return FSharpOption<string>.Some(dependent);
                }

                // null is None here, which makes ListModule.Choose drop the edge.
                return null;
            }
        }

        /// <summary>
        /// Pairs a node name with every node that directly depends on it.
        /// </summary>
        internal sealed class PairWithDependents : FSharpFunc<string, Tuple<string, FSharpList<string>>>
        {
            public DependencyGraph graph;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal PairWithDependents(DependencyGraph graph)
            {
                this.graph = graph;
            }

            public override Tuple<string, FSharpList<string>> Invoke(string n)
            {
                // Dependents keep the order of graph.edges. A node with no outgoing edges gets an
                // empty list, and duplicate edges produce duplicate dependents.
                return new Tuple<string, FSharpList<string>>(n, global::Microsoft.FSharp.Collections.ListModule.Choose<Tuple<string, string>, string>(new DependentsOf(n), graph.edges));
            }
        }

        /// <summary>
        /// Acts as a loop guard over the two shared ref cells. It is true only while keepGoing is
        /// set and names are still left in remaining.
        /// </summary>
        internal sealed class KeepRunningWaves : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, bool>
        {
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining;

            public Microsoft.FSharp.Core.FSharpRef<bool> keepGoing;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal KeepRunningWaves(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining, Microsoft.FSharp.Core.FSharpRef<bool> keepGoing)
            {
                this.remaining = remaining;
                this.keepGoing = keepGoing;
            }

            public override bool Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // A cleared keepGoing ends the loop even when remaining still holds names. This is
                // the case once no remaining name can become ready.
                if (keepGoing.contents)
                {
                    return !remaining.contents.IsEmpty;
                }

                return false;
            }
        }

        /// <summary>
        /// Edge test that ignores the dependent. It is true when the edge's prerequisite is already
        /// in completed.
        /// </summary>
        internal sealed class PrerequisiteCompleted : Microsoft.FSharp.Core.FSharpFunc<Tuple<string, string>, bool>
        {
            public HashSet<string> completed;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal PrerequisiteCompleted(HashSet<string> completed)
            {
                this.completed = completed;
            }

            public override bool Invoke(Tuple<string, string> tupledArg)
            {
                string prerequisite = tupledArg.Item1;
                string dependent = tupledArg.Item2;
                return completed.Contains(prerequisite);
            }
        }

        /// <summary>
        /// Edge test that ignores the prerequisite. It is true when the edge ends at node.
        /// </summary>
        internal sealed class IsEdgeInto : Microsoft.FSharp.Core.FSharpFunc<Tuple<string, string>, bool>
        {
            public string node;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsEdgeInto(string node)
            {
                this.node = node;
            }

            public override bool Invoke(Tuple<string, string> tupledArg)
            {
                string prerequisite = tupledArg.Item1;
                string dependent = tupledArg.Item2;
                return string.Equals(dependent, node);
            }
        }

        /// <summary>
        /// Holds the completed set itself rather than a copy, so each call sees additions that
        /// MarkCompleted has made in earlier waves.
        /// </summary>
        internal sealed class IsReady : Microsoft.FSharp.Core.FSharpFunc<string, bool>
        {
            public DependencyGraph graph;

            public HashSet<string> completed;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsReady(DependencyGraph graph, HashSet<string> completed)
            {
                this.graph = graph;
                this.completed = completed;
            }

            public override bool Invoke(string node)
            {
                // A node is ready when every edge ending at it starts at a completed node. A node
                // with no incoming edges is ready at once, because ForAll over an empty list is
                // true. Each check scans all edges in graph.edges.
                return global::Microsoft.FSharp.Collections.ListModule.ForAll<Tuple<string, string>>(new PrerequisiteCompleted(completed), global::Microsoft.FSharp.Collections.ListModule.Filter<Tuple<string, string>>(new IsEdgeInto(node), graph.edges));
            }
        }

        /// <summary>
        /// Looks up the sub-instance for a node name. A name with no entry in subByDesc gives None.
        /// </summary>
        internal sealed class FindSubInstance : Microsoft.FSharp.Core.FSharpFunc<string, FSharpOption<Types.SubInstance>>
        {
            public FSharpMap<string, Types.SubInstance> subByDesc;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FindSubInstance(FSharpMap<string, Types.SubInstance> subByDesc)
            {
                this.subByDesc = subByDesc;
            }

            public override FSharpOption<Types.SubInstance> Invoke(string desc)
            {
                return global::Microsoft.FSharp.Collections.MapModule.TryFind<string, Types.SubInstance>(desc, subByDesc);
            }
        }

        /// <summary>
        /// Matches a sub-instance to a result by comparing agentTask.taskId with the result's
        /// _taskId, ordinal and case-sensitive.
        /// </summary>
        internal sealed class MatchesResult : Microsoft.FSharp.Core.FSharpFunc<Types.SubInstance, bool>
        {
            public Types.AgentTaskResult result;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MatchesResult(Types.AgentTaskResult result)
            {
                this.result = result;
            }

            public override bool Invoke(Types.SubInstance s)
            {
                return string.Equals(s.agentTask.taskId, result._taskId);
            }
        }

        /// <summary>
        /// Per-result step of the wave's For loop. Its only effect is adding to the shared
        /// completed set; every branch returns an empty async.
        /// </summary>
        internal sealed class MarkCompleted : Microsoft.FSharp.Core.FSharpFunc<Types.AgentTaskResult, Microsoft.FSharp.Control.FSharpAsync<Unit>>
        {
            public HashSet<string> completed;
            public FSharpList<Types.SubInstance> waveSubs;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MarkCompleted(HashSet<string> completed, FSharpList<Types.SubInstance> waveSubs)
            {
                this.completed = completed;
                this.waveSubs = waveSubs;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Unit> Invoke(Types.AgentTaskResult result)
            {
                // Only results whose _status case has tag 2 mark a sub-task completed. Any other
                // result is still kept in allResults, but its dependents never become ready.
                if (result._status.Tag == 2)
                {
                    // The result is matched to a sub-task by agentTask.taskId against _taskId, and the first
                    // match in the wave wins. A result that matches no wave sub-task marks
                    // nothing.
                    FSharpOption<Types.SubInstance> matched = global::Microsoft.FSharp.Collections.ListModule.TryFind<Types.SubInstance>(new MatchesResult(result), waveSubs);
                    FSharpOption<string> description = matched != null ? FSharpOption<string>.Some(matched.Value.agentTask.taskDescription) : null;
                    if (description != null)
                    {
                        // HashSet.Add ignores a description that is already present, so a repeated
                        // success causes no change.
                        completed.Add(description.Value);
                        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }

                    return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Two-argument folder for ListModule.Fold. F# Set.Remove returns a new set and leaves the
        /// set unchanged when n is absent.
        /// </summary>
        internal sealed class RemoveFromSet : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<FSharpSet<string>, string, FSharpSet<string>>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RemoveFromSet()
            {
            }

            public override FSharpSet<string> Invoke(FSharpSet<string> s, string n)
            {
                return s.Remove(n);
            }

            internal static readonly RemoveFromSet Instance = new RemoveFromSet();
        }

        /// <summary>
        /// Takes every name of the finished wave out of remaining, whether its task succeeded,
        /// failed or had no sub-instance. No name is ever picked for a second wave.
        /// </summary>
        internal sealed class RemoveWave : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>>
        {
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining;
            public Microsoft.FSharp.Collections.FSharpList<string> wave;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RemoveWave(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining, Microsoft.FSharp.Collections.FSharpList<string> wave)
            {
                this.remaining = remaining;
                this.wave = wave;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // The fold starts from the current set and removes the wave names one by one, then
                // stores the new immutable set back in the ref cell. For example, {A,B,C} with
                // wave [A] becomes {B,C}.
                remaining.contents = global::Microsoft.FSharp.Collections.ListModule.Fold<string, global::Microsoft.FSharp.Collections.FSharpSet<string>>(RemoveFromSet.Instance, remaining.contents, wave);
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Continuation that ignores its unit argument and returns the prepared computation2. This
        /// lets a fixed computation follow a Bind.
        /// </summary>
        internal sealed class ReturnComputation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>>
        {
            public Microsoft.FSharp.Control.FSharpAsync<Unit> computation2;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnComputation(Microsoft.FSharp.Control.FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar0)
            {
                return computation2;
            }
        }

        /// <summary>
        /// Runs computation1 and then the async that part2 returns, passing ctxt along so the pair
        /// behaves as one async.
        /// </summary>
        internal sealed class BindUnit : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            public Microsoft.FSharp.Control.FSharpAsync<Unit> computation1;

            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>> part2;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindUnit(Microsoft.FSharp.Control.FSharpAsync<Unit> computation1, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
            }
        }

        internal sealed partial class RecordWaveResults : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>, Microsoft.FSharp.Control.FSharpAsync<Unit>>
        {
            /// <summary>
            /// The same completed set that IsReady reads in later waves.
            /// </summary>
            public HashSet<string> completed;
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining;
            public Microsoft.FSharp.Collections.FSharpList<string> wave;
            public Microsoft.FSharp.Collections.FSharpList<Types.SubInstance> waveSubs;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RecordWaveResults(List<Types.AgentTaskResult> allResults, HashSet<string> completed, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining, Microsoft.FSharp.Collections.FSharpList<string> wave, Microsoft.FSharp.Collections.FSharpList<Types.SubInstance> waveSubs)
            {
                this.allResults = allResults;
                this.completed = completed;
                this.remaining = remaining;
                this.wave = wave;
                this.waveSubs = waveSubs;
            }

            /// <summary>
            /// Receives the wave's results once spawnSubInstances has finished. Nothing is recorded
            /// for the wave before then.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<Unit> Invoke(Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult> waveResults)
            {
                // Every result is kept, failed ones included, appended in the order the wave
                // returned them.
                allResults.AddRange(waveResults);
                // Marking completed happens first and removing the wave second. Both finish before
                // this async completes, so the next readiness check sees them both.
                Microsoft.FSharp.Control.FSharpAsync<Unit> computation = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.For<Types.AgentTaskResult>(waveResults, new MarkCompleted(completed, waveSubs));
                Microsoft.FSharp.Control.FSharpAsync<Unit> computation2 = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RemoveWave(remaining, wave));
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>> part2 = new ReturnComputation(computation2);
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Unit>(new BindUnit(computation, part2));
            }
        }

        /// <summary>
        /// Binds the wave's spawn computation to RecordWaveResults, so results are recorded only
        /// after the spawn computation yields its list.
        /// </summary>
        internal sealed class BindWaveResults : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>> computation;

            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>, Microsoft.FSharp.Control.FSharpAsync<Unit>> binder;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BindWaveResults(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>, Microsoft.FSharp.Control.FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<Unit, Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>>(ctxt, computation, binder);
            }
        }

        internal sealed partial class RunNextWave : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Unit>>
        {
            /// <summary>
            /// Function that turns one sub-instance into the async that produces its
            /// AgentTaskResult. It is handed to spawnSubInstances unchanged.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpFunc<Types.SubInstance, Microsoft.FSharp.Control.FSharpAsync<Types.AgentTaskResult>> runner;

            public DependencyGraph graph;

            public FSharpMap<string, Types.SubInstance> subByDesc;

            /// <summary>
            /// Names whose tasks succeeded. IsReady checks prerequisites against it.
            /// </summary>
            public HashSet<string> completed;

            /// <summary>
            /// Names not yet picked for any wave. Each wave removes what it picked.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining;

            /// <summary>
            /// Cleared by this class when a pass finds nothing ready. KeepRunningWaves reads it.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<bool> keepGoing;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RunNextWave(Microsoft.FSharp.Core.FSharpFunc<Types.SubInstance, Microsoft.FSharp.Control.FSharpAsync<Types.AgentTaskResult>> runner, DependencyGraph graph, FSharpMap<string, Types.SubInstance> subByDesc, List<Types.AgentTaskResult> allResults, HashSet<string> completed, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>> remaining, Microsoft.FSharp.Core.FSharpRef<bool> keepGoing)
            {
                this.runner = runner;
                this.graph = graph;
                this.subByDesc = subByDesc;
                this.allResults = allResults;
                this.completed = completed;
                this.remaining = remaining;
                this.keepGoing = keepGoing;
            }

            /// <summary>
            /// For example, with edges (A,B), (A,C), (B,D) and (C,D), and remaining {A,B,C,D}, the
            /// waves are [A], then [B;C], then [D]. If B fails, completed is {A,C} and remaining is
            /// {D}. D never becomes ready, the next wave is empty, and keepGoing is cleared with D
            /// never run.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                Microsoft.FSharp.Core.FSharpFunc<string, bool> predicate = new IsReady(graph, completed);
                // SetModule.ToList yields names in ascending order, so a wave lists its names
                // sorted, not in plan order.
                Microsoft.FSharp.Collections.FSharpList<string> wave = global::Microsoft.FSharp.Collections.SetModule.ToList<string>(global::Microsoft.FSharp.Collections.SetModule.Filter<string>(predicate, remaining.contents));
                // An F# list is empty when TailOrNull is null. Here that means no remaining name
                // has all its prerequisites completed, either because remaining is empty or
                // because the rest wait on failed or cyclic prerequisites.
                if (wave.TailOrNull == null)
                {
                    keepGoing.contents = false;
                    return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }

                // Names with no sub-instance in subByDesc are dropped here. They are still removed
                // from remaining, and because they never enter completed, their dependents never
                // become ready.
                Microsoft.FSharp.Collections.FSharpList<Types.SubInstance> waveSubs = global::Microsoft.FSharp.Collections.ListModule.Choose<string, Types.SubInstance>(new FindSubInstance(subByDesc), wave);
                // Only the sub-instances of this wave are passed to spawnSubInstances.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>> computation = spawnSubInstances(runner, waveSubs);

                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<Types.AgentTaskResult>, Microsoft.FSharp.Control.FSharpAsync<Unit>> binder = new RecordWaveResults(allResults, completed, remaining, wave, waveSubs);
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Unit>(new BindWaveResults(computation, binder));
            }
        }

        /// <summary>
        /// Async that completes at once with a value computed beforehand.
        /// </summary>
        internal sealed class ReturnResult : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<OrchestrationResult>, Microsoft.FSharp.Control.AsyncReturn>
        {
            public OrchestrationResult value;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnResult(OrchestrationResult value)
            {
                this.value = value;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<OrchestrationResult> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncActivation<OrchestrationResult>.Success(ctxt, value);
            }
        }

        internal sealed partial class FinishOrderedRun : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<OrchestrationResult>>
        {
            /// <summary>
            /// Strategy passed to aggregate when combining the collected results.
            /// </summary>
            public Types.AggregationStrategy aggregation;

            /// <summary>
            /// The plan's full sub-instance list. Only its length is used, as the planned count.
            /// </summary>
            public Microsoft.FSharp.Collections.FSharpList<Types.SubInstance> subs;

            public Stopwatch stopwatch;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FinishOrderedRun(Types.AggregationStrategy aggregation, FSharpList<Types.SubInstance> subs, Stopwatch stopwatch, List<Types.AgentTaskResult> allResults)
            {
                this.aggregation = aggregation;
                this.subs = subs;
                this.stopwatch = stopwatch;
                this.allResults = allResults;
            }

            /// <summary>
            /// Runs after the waves are done. It turns the shared allResults list into the final
            /// OrchestrationResult and publishes the metrics.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<OrchestrationResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Stopping first means Elapsed covers the run, but not the aggregation and metrics
                // work that follow.
                stopwatch.Stop();
                // Copies allResults into an immutable F# list in wave order. aggregate,
                // computeMetrics and the result all see the same snapshot.
                FSharpList<Types.AgentTaskResult> finalResults = SeqModule.ToList<Types.AgentTaskResult>(allResults);
                string aggregatedResult = aggregate(aggregation, finalResults);
                // Passes the planned sub-instance count, not the number of results. Sub-tasks that
                // never ran still count toward the first argument.
                Types.OrchestrationMetrics metrics = computeMetrics(subs.Length, finalResults);
                // Pushes the five computed metric values to Observability before the result is
                // returned.
                global::Cyvivex.Observability.setOrchestrationMetrics(metrics._parallelismRate, metrics._completionRate, metrics._criticalPathMs, metrics._serialCollapseCount, metrics._spuriousSpawnCount);
                OrchestrationResult result = new OrchestrationResult(aggregatedResult, finalResults, 0.0, stopwatch.Elapsed, metrics);
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<OrchestrationResult>(new ReturnResult(result));
            }
        }
    }
}
