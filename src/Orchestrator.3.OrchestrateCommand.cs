/*
 * Runs the `orchestrate` command end to end: it validates the options, splits the task into
 * subtasks with a dependency graph, prints the plan and, unless it is a dry run, runs each subtask
 * through a remote endpoint or a locally loaded checkpoint before printing per-subtask status,
 * token totals and the aggregated output. runOrchestrate owns the run, loadLocalModel turns a
 * checkpoint into a prompt-to-response function shared by every subtask, and makeBackend builds
 * the backend record each subtask carries. With a state folder, the run goes through a checkpoint
 * file that --resume reads back and a fresh run deletes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Orchestrator
    {
        /// <summary>
        /// The `orchestrate` worker: splits the task into subtasks by its wording, runs each
        /// through the backend and prints the aggregated answer. With a state folder the progress
        /// is saved after every finished subtask, and --resume skips the subtasks already done.
        /// Exit codes: 0 when every subtask completed, 1 for bad options, 2 for a missing
        /// checkpoint or ./tokenizer, 3 when the backend could not be reached or a subtask failed.
        /// </summary>
        internal static int runOrchestrate(FSharpOption<string> checkpointOpt, FSharpOption<string> endpointOpt, FSharpOption<string> apiKeyOpt,
            FSharpOption<string> modelOpt, FSharpOption<string> maxTokensOpt, bool dryRun, FSharpOption<string> stateDirOpt, bool resume,
            string task, FSharpResult<Types.AggregationStrategy, string> strategy)
        {
            var aggregation = strategy.ResultValue;
            int maxTokens = 256;
            // maxTokens stays 256 unless --max-tokens is given. A value such as "0", "-5" or "abc"
            // fails either the parse or the positive check and exits with 1.
            if (maxTokensOpt != null && (!int.TryParse(maxTokensOpt.Value, out maxTokens) || maxTokens <= 0))
            {
                Console.WriteLine($"Error: invalid --max-tokens value: {maxTokensOpt.Value}");
                return 1;
            }
            // The resume checkpoint path is built from the state folder, so resuming without one
            // has nothing to read.
            if (resume && stateDirOpt == null)
            {
                Console.WriteLine("Error: --resume requires --state-dir");
                return 1;
            }
            // A checkpoint without an endpoint names a local backend; the endpoint wins when both
            // are given.
            bool local = checkpointOpt != null && endpointOpt == null;
            if (local && !Directory.Exists(checkpointOpt.Value))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {checkpointOpt.Value}");
                return 2;
            }
            // The local model reads its tokenizer from ./tokenizer, as sft and dpo do.
            if (local && !Directory.Exists(Program.DefaultTokenizerDir))
            {
                Console.WriteLine($"Error: tokenizer directory not found: {Program.DefaultTokenizerDir}");
                return 2;
            }

            // Classification, splitting and the graph all come from the task text alone, so the
            // dry run shows the same plan a real run would execute.
            var pattern = FanOutOrchestration.classifyPattern(task);
            var subtasks = FanOutOrchestration.splitByPattern(pattern, task);
            var graph = FanOutOrchestration.buildDependencyGraph(pattern, subtasks);
            string endpoint = Program.resolveBackendEndpoint(endpointOpt);
            // For a local checkpoint the model name is the folder's last segment: "runs/ckpt/"
            // becomes a full path, loses its trailing separator and yields "ckpt". For a remote
            // endpoint without --model, the placeholder text is swapped for the discovered model
            // before any subtask runs.
            string plannedModel = modelOpt != null ? modelOpt.Value : local ? Path.GetFileName(Path.GetFullPath(checkpointOpt.Value).TrimEnd(Path.DirectorySeparatorChar)) : "(first model of the backend)";
            var plannedBackend = makeBackend(local, checkpointOpt, endpoint, apiKeyOpt, plannedModel);
            var subs = ListModule.OfSeq(subtasks.Select((desc, i) =>
            {
                // Ids are one-based, so three subtasks become sub-1, sub-2 and sub-3.
                string id = $"sub-{i + 1}";
                return new Types.SubInstance(id, new Types.AgentTask(id, desc, FSharpValueOption<TimeSpan>.ValueNone), plannedBackend, MapModule.Empty<string, string>());
            }));

            Console.WriteLine($"[orchestrate] {subs.Length} subtask(s) ({pattern}), strategy {aggregation}, backend {(local ? "local " + checkpointOpt.Value : endpoint)}");
            foreach (var sub in subs)
            {
                // Graph edges pair descriptions, with Item1 running before Item2. Each
                // prerequisite description is mapped back to its id through the first subtask with
                // that text, so identical descriptions all resolve to the earliest one.
                var after = graph.Edges.Where(e => e.Item2 == sub.agent.description).Select(e => subs.First(s => s.agent.description == e.Item1).id).ToList();
                Console.WriteLine($"  {sub.id}: {sub.agent.description}{(after.Count > 0 ? " (after " + string.Join(", ", after) + ")" : "")}");
            }
            // The dry run returns before the HTTP client is created and before any model discovery
            // or checkpoint loading.
            if (dryRun)
            {
                Console.WriteLine("[orchestrate] Dry run: the backend was not called");
                return 0;
            }

            string checkpointPath = stateDirOpt == null ? null : Path.Combine(stateDirOpt.Value, "orchestration.json");
            if (checkpointPath != null)
            {
                // A fresh run deletes the file, so a later --resume never mixes its outputs with
                // those of an earlier, unrelated run.
                if (!resume)
                {
                    // A fresh run does not reuse outputs saved by an earlier one.
                    if (File.Exists(checkpointPath)) File.Delete(checkpointPath);
                }
                else
                {
                    var saved = AgentSession.loadOrchestrationCheckpoint(checkpointPath);
                    // Completed work is keyed by subtask description, not id. A missing or
                    // unreadable checkpoint gives null here and counts as zero done.
                    int done = saved == null ? 0 : subs.Count(s => saved.Value.CompletedTasks.ContainsKey(s.agent.description));
                    Console.WriteLine($"[orchestrate] Resuming: {done} of {subs.Length} subtask(s) already done");
                }
            }

            // The single client is shared by discovery and all subtask requests, and it is
            // disposed when the method returns.
            using var httpClient = new HttpClient();
            try
            {
                // Discovery only happens for a remote endpoint with no --model. A failure exits
                // with 3 before any subtask is sent.
                if (!local && modelOpt == null)
                {
                    var discovered = FSharpAsync.RunSynchronously(BackendClient.discoverFirstModelAsync(httpClient, endpoint, apiKeyOpt), null, null);
                    if (discovered.IsError)
                    {
                        Console.WriteLine($"Error: {discovered.ErrorValue}");
                        return 3;
                    }
                    subs = ListModule.Map(new Program.WithBackend(makeBackend(false, null, endpoint, apiKeyOpt, discovered.ResultValue)), subs);
                }

                // The bag is concurrent because subtasks may run in parallel and each adds its own
                // usage. The token totals below sum whatever was added.
                var usageBag = new ConcurrentBag<BackendClient.TokenUsage>();
                // The local model is loaded once here and captured by every runner invocation,
                // rather than once per subtask.
                var localModel = local ? loadLocalModel(checkpointOpt.Value, maxTokens) : null;
                var runner = FSharpFunc<Types.SubInstance, FSharpAsync<Types.AgentTaskResult>>.FromConverter(
                    sub => new Program.SubAgentTaskRun(sub.agent.description, maxTokens, httpClient, usageBag, sub) { localModel = localModel }.Invoke(null));
                var plan = new Types.OrchestrationPlan(task, subs, aggregation);
                // With a state folder the resumable executor saves progress to the checkpoint
                // file; otherwise the plan runs in dependency order with nothing saved.
                var run = checkpointPath != null
                    ? FanOutOrchestration.executeResumablePlan(runner, checkpointPath, null, plan)
                    : FanOutOrchestration.executeOrderedPlan(runner, aggregation, subs, graph);
                var result = FSharpAsync.RunSynchronously(run, null, null);

                foreach (var r in result.Results)
                {
                    string status = r.Status is Types.AgentTaskStatus.Failed failed ? "Failed: " + failed.reason : r.Status.ToString();
                    Console.WriteLine(FormattableString.Invariant($"  {r.TaskId}: {status} ({r.Duration.TotalSeconds:F2}s)"));
                }
                // Subtasks waiting on one that did not complete produce no result, so the results
                // list can be shorter than the subtask list.
                int notRun = subs.Length - result.Results.Length;
                if (notRun > 0)
                {
                    Console.WriteLine($"  {notRun} subtask(s) not run: a subtask they wait for did not complete");
                }
                Console.WriteLine($"[orchestrate] Tokens: prompt {usageBag.Sum(u => u.PromptTokens)}, completion {usageBag.Sum(u => u.CompletionTokens)}");
                Console.WriteLine();
                Console.WriteLine(result.Output);
                // Success needs both conditions: every subtask has a result and every result is
                // Completed. Anything else exits with 3.
                bool allCompleted = notRun == 0 && result.Results.All(r => r.Status.IsCompleted);
                if (!allCompleted && checkpointPath != null)
                {
                    Console.WriteLine($"[orchestrate] Not every subtask completed; run again with --resume --state-dir {stateDirOpt.Value} to retry the rest");
                }
                return allCompleted ? 0 : 3;
            }
            catch (Exception ex)
            {
                // RunSynchronously can surface failures wrapped in an AggregateException. The
                // inner exception is reported so the message names the actual cause.
                var inner = ex is AggregateException agg && agg.InnerException != null ? agg.InnerException : ex;
                Console.WriteLine($"Error: backend request to {(local ? checkpointOpt.Value : endpoint)} failed: {inner.Message}");
                return 3;
            }
        }

        /// <summary>
        /// The local backend: the checkpoint's model, loaded once, with the tokenizer of
        /// ./tokenizer, answers each subtask within maxTokens, one at a time since subtasks may run
        /// in parallel; the usage counts the prompt and the generated tokens.
        /// </summary>
        private static FSharpFunc<string, BackendClient.BackendTextResponse> loadLocalModel(string checkpointDir, int maxTokens)
        {
            // Generation runs on CUDA when it is available and on the CPU otherwise.
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            var model = Checkpoint.load(checkpointDir, device).Item1;
            // Eval mode switches the model from training behaviour to inference behaviour for all
            // later calls.
            model.eval();
            var tokenizer = Tokenizer.load(Program.DefaultTokenizerDir);
            // Only maxTokens comes from the caller; every other generation setting is fixed for
            // all subtasks.
            var genConfig = new Types.GenerationConfig(maxTokens, 0.8f, 50, 0.95f, 1.1f, FSharpList<string>.Empty, Types.InferenceMode.Completion, null,
                false, false, false, 0, GpuOffloading.parseOffloadArgs(null, null), false, false, false, 4, 0.5f,
                Types.DraftSource.EarlyExit, FSharpValueOption<Types.TreeConfig>.ValueNone, FSharpValueOption<Types.CodeSamplingConfig>.ValueNone);
            return FuncConvert.FromFunc<string, BackendClient.BackendTextResponse>(prompt =>
            {
                var input = new Types.InferenceInput(prompt, null, null);
                Types.GenerationResult result;
                // The one model instance is shared by every subtask, so generation is serialised
                // on it even when subtasks run in parallel.
                lock (model)
                {
                    result = Inference.generateWithKvCache(model, tokenizer, genConfig, input, device);
                }
                // The prompt is tokenized again outside the lock to count its tokens. The total is
                // prompt tokens plus generated token ids.
                int promptTokens = Inference.formatPromptTokens(tokenizer, genConfig, input).Length;
                return new BackendClient.BackendTextResponse(result.Text, null, FSharpValueOption<float>.ValueNone, FSharpValueOption<bool>.ValueNone, null,
                    new BackendClient.TokenUsage(promptTokens, result.TokenIds.Length, promptTokens + result.TokenIds.Length));
            });
        }

        private static Types.ModelBackend makeBackend(bool local, FSharpOption<string> checkpointOpt, string endpoint, FSharpOption<string> apiKeyOpt, string model)
        {
            // Both kinds of backend start from the same endpoint-based record. The local one is a
            // copy with a fixed id and a local provider naming the checkpoint folder.
            var backend = Program.CreateOrchestrateBackend(endpoint, apiKeyOpt, model);
            return local
                ? backend with { Id = "local-orchestrate", Provider = Types.ModelProvider.NewLocal(checkpointOpt.Value) }
                : backend;
        }
    }
}
