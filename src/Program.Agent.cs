/*
 * Runs the agent command. It checks the options, then either creates a session or resumes one kept
 * as JSON in the state folder, starts the MCP servers and picks a search tool, and works the task.
 * With a backend, a loop asks for replies and runs searches. With a local model, a single
 * tool-calling generation does the work. Each search becomes a session step whose name starts with
 * "search " and whose result is the tool text, so a resumed run feeds earlier results back into
 * the prompt. The session is passed by ref, together with save and experience callbacks, and
 * finishAgent marks it complete once an answer arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using ModelContextProtocol.Client;
using TorchSharp;
using McpSdkClient = ModelContextProtocol.Client.McpClient;
using ToolBinding = System.Tuple<Cyvivex.Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>;
using ServerTools = System.Tuple<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Cyvivex.Types.McpToolDefinition, ModelContextProtocol.Client.McpClientTool>>, ModelContextProtocol.Client.McpClient>;

namespace Cyvivex
{
    /// <summary>
    /// The `agent` worker: a session kept in the state folder, MCP servers started from the MCP
    /// config, the search tool chosen among their tools, and the task worked through the backend
    /// (or the local model) with search results fed back until an answer comes.
    /// </summary>
    public static partial class Program
    {
        /// <summary>The one planned step of an agent session (see loadOrCreateAgentSession).</summary>
        private const string AgentAnswerStep = "search-and-answer";

        /// <summary>Steps that hold search results start with this text.</summary>
        private const string AgentSearchStepPrefix = "search ";

        /// <summary>
        /// Connects to one MCP server and lists its tools. A server that cannot be started or
        /// listed gives None after a warning, so the other servers still count.
        /// </summary>
        private static FSharpAsync<FSharpOption<ServerTools>> startMcpServerCore(Types.McpServerConfig server)
        {
            // AwaitTask lets F# async code run the connection. startMcpServerTask catches every
            // exception, including timeouts, so a bad server ends as None instead of faulting the
            // whole start-up.
            return FSharpAsync.AwaitTask(startMcpServerTask(server));
        }

        /// <summary>
        /// The task body of startMcpServerCore. The result is Some with the server's tool bindings
        /// and its connected client, or None after a warning is printed.
        /// </summary>
        private static async Task<FSharpOption<ServerTools>> startMcpServerTask(Types.McpServerConfig server)
        {
            try
            {
                // One TimeoutSeconds value is used three times: as the SSE connection timeout, as
                // the initialization timeout, and as the cancellation of the whole
                // connect-and-list sequence below.
                var timeout = TimeSpan.FromSeconds(server.TimeoutSeconds);
                // A Stdio server is launched as a process from its command and arguments. An Sse
                // server is reached over HTTP at its URI. Any other transport case throws, and the
                // catch below turns that into the same warning as a failed start.
                IClientTransport transport = server.Transport switch
                {
                    Types.McpTransport.Stdio stdio => new StdioClientTransport(new StdioClientTransportOptions
                    {
                        Name = server.Name,
                        Command = stdio._command,
                        Arguments = stdio._args.ToList(),
                    }),
                    Types.McpTransport.Sse sse => new HttpClientTransport(new HttpClientTransportOptions
                    {
                        Name = server.Name,
                        Endpoint = new Uri(sse._uri),
                        TransportMode = HttpTransportMode.Sse,
                        ConnectionTimeout = timeout,
                    }),
                    _ => throw new InvalidOperationException("unknown MCP transport"),
                };
                // A single token covers both CreateAsync and ListToolsAsync, so the timeout bounds
                // their combined time. For example, with 30 seconds, a connect that takes 25
                // leaves 5 for listing.
                using var cts = new CancellationTokenSource(timeout);
                var client = await McpSdkClient.CreateAsync(transport, new McpClientOptions { InitializationTimeout = timeout }, null, cts.Token);
                var tools = await client.ListToolsAsync((ModelContextProtocol.RequestOptions)null, cts.Token);
                // Each SDK tool is paired with a definition that records its name, its description
                // ("" when null), its input schema as raw JSON text and the server name. The SDK
                // tool object is kept so the tool can be called later, and the schema text is what
                // the search arguments are built from.
                var bindings = ListModule.OfSeq<ToolBinding>(tools.Select(tool => new ToolBinding(
                    new Types.McpToolDefinition(tool.Name, tool.Description ?? "", tool.JsonSchema.GetRawText(), server.Name), tool)));
                Console.WriteLine($"[agent] MCP server '{server.Name}': {bindings.Length} tool(s)");
                return FSharpOption<ServerTools>.Some(new ServerTools(bindings, client));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[agent] Warning: MCP server '{server.Name}' could not be started: {ex.Message}");
                // Null is F# None for this option type; the caller leaves this server out and
                // keeps the others.
                return null;
            }
        }

        /// <summary>
        /// Calls the search tool with the JSON arguments and joins the text blocks of its reply. A
        /// reply flagged as an error throws with its text.
        /// </summary>
        private static string callSearchTool(McpClientTool tool, string argumentsJson, int timeoutSeconds)
        {
            // The timeout covers the whole call. GetAwaiter().GetResult() blocks and rethrows the
            // original exception rather than an AggregateException, so the caller's message is the
            // tool's own.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
            var result = tool.CallAsync(McpClient.parseToolArguments(argumentsJson), null, null, cts.Token).AsTask().GetAwaiter().GetResult();
            // Only the content blocks that TextFromContent maps to a value are kept. Other blocks
            // add nothing, and the kept texts are joined with blank lines between them.
            var texts = ListModule.Choose(McpClient.TextFromContent.Instance, ListModule.OfSeq(result.Content));
            string text = string.Join("\n\n", texts);
            // IsError is a nullable bool, so a missing flag counts as success. The text is joined
            // before this check so that the thrown message carries whatever the tool reported.
            if (result.IsError == true)
            {
                throw new InvalidOperationException(text);
            }
            return text;
        }

        /// <summary>
        /// The prompt of one backend turn: the task, the search results so far, and, while another
        /// search is allowed, how to ask for one.
        /// </summary>
        internal static string buildAgentPrompt(string goal, IReadOnlyList<Tuple<string, string>> searches, FSharpOption<string> searchToolName)
        {
            var sb = new StringBuilder();
            sb.Append("Task: ").Append(goal).Append('\n');
            if (searches.Count > 0)
            {
                sb.Append("\nSearch results:\n");
                for (int i = 0; i < searches.Count; i++)
                {
                    // Item1 is the step name, "search " followed by the arguments JSON. Stripping
                    // the prefix shows only the arguments. For example, step `search
                    // {"query":"x"}` appears as `[1] {"query":"x"}`, followed by its result text.
                    // Every entry comes from steps filtered by that prefix.
                    sb.Append('[').Append(i + 1).Append("] ").Append(searches[i].Item1.Substring(AgentSearchStepPrefix.Length)).Append('\n');
                    sb.Append(searches[i].Item2).Append("\n\n");
                }
            }
            // The tool name is None once no further search is allowed, so the model is told only
            // to answer and is not shown the JSON request format.
            if (searchToolName != null)
            {
                sb.Append("\nIf you need to search, reply with only a JSON object {\"name\": \"")
                  .Append(searchToolName.Value)
                  .Append("\", \"arguments\": {\"query\": \"...\"}}. Otherwise answer the task");
            }
            else
            {
                sb.Append("\nAnswer the task");
            }
            // This finishes whichever sentence came before it. For example: "Otherwise answer the
            // task using the search results." or "Answer the task."
            sb.Append(searches.Count > 0 ? " using the search results." : ".");
            return sb.ToString();
        }

        /// <summary>A backend reply as a generation result, for the tool policy to judge.</summary>
        private static Types.GenerationResult agentReplyResult(string text, FSharpList<Types.ToolCallInfo> toolCalls)
        {
            // Only the text and the tool calls carry information. The other fields are empty or
            // default values, so the tool policy can judge the previous reply as if it were a
            // generation.
            return new Types.GenerationResult(
                text,
                null,
                Array.Empty<int>(),
                Types.defaultConfidenceSignals,
                Types.StopReason.EndOfTextToken,
                FSharpValueOption<Types.CalibratedConfidence>.ValueNone,
                toolCalls,
                null,
                FSharpValueOption<Types.SpeculationMetrics>.ValueNone,
                FSharpList<Types.CitedSource>.Empty);
        }

        internal static int runAgentCommand(FSharpOption<string> checkpointOpt, FSharpOption<string> tokenizerOpt, FSharpOption<string> maxSearchesOpt,
            FSharpOption<string> endpointOpt, FSharpOption<string> apiKeyOpt, FSharpOption<string> modelOpt, FSharpOption<string> mcpConfigOpt,
            FSharpOption<string> stateDirOpt, bool resume, string task, Unit unitVar)
        {
            // The default search cap comes from the loop config. A value that fails to parse, or
            // one below 0, exits with 1. A value of 0 is allowed and means no search is made.
            int maxSearches = Types.AgentLoopConfigs.defaultConfig.iterationCap;
            if (maxSearchesOpt != null && (!int.TryParse(maxSearchesOpt.Value, out maxSearches) || maxSearches < 0))
            {
                Console.WriteLine($"Error: invalid --max-searches value: {maxSearchesOpt.Value}");
                return 1;
            }
            // The local model needs both its checkpoint and its tokenizer.
            bool local = checkpointOpt != null || tokenizerOpt != null;
            // Giving either local option selects the local model, and then both must be present.
            // Missing options are usage errors (exit 1); missing directories exit 2.
            if (local)
            {
                if (checkpointOpt == null) { Console.WriteLine("Error: --checkpoint is required with --tokenizer"); printAgentHelp(); return 1; }
                if (tokenizerOpt == null) { Console.WriteLine("Error: --tokenizer is required with --checkpoint"); printAgentHelp(); return 1; }
                if (!Directory.Exists(checkpointOpt.Value)) { Console.WriteLine($"Error: checkpoint directory not found: {checkpointOpt.Value}"); return 2; }
                if (!Directory.Exists(tokenizerOpt.Value)) { Console.WriteLine($"Error: tokenizer directory not found: {tokenizerOpt.Value}"); return 2; }
            }
            // Resuming reads a saved session file, which only exists inside a state folder.
            if (resume && stateDirOpt == null)
            {
                Console.WriteLine("Error: --resume requires --state-dir");
                return 1;
            }

            // Without a state folder the session lives only for this run.
            string sessionPath = stateDirOpt == null ? null : Path.Combine(stateDirOpt.Value, "agent-session.json");
            string experiencePath = stateDirOpt == null ? null : Path.Combine(stateDirOpt.Value, "experience.jsonl");
            // A new session gets an 8-character id (the first 8 hex digits of a GUID), one planned
            // answer step, and a step budget of three times the search cap. For example,
            // --max-searches 4 allows 12 iterations. The goal is read back from the session rather
            // than from task.
            var session = resume
                ? loadOrCreateAgentSession(task, sessionPath, maxSearches)
                : AgentSession.create(Guid.NewGuid().ToString("N").Substring(0, 8), task, FSharpList<string>.Cons(AgentAnswerStep, FSharpList<string>.Empty), maxSearches * 3);
            string goal = session.goal;
            // The session is marked Executing with a fresh timestamp before its first save, so a
            // saved file shows a run in progress until finishAgent sets Complete.
            session = session with { phase = Types.SessionPhase.Executing, updatedAt = DateTimeOffset.UtcNow };
            // Both local functions capture the session variable itself. The runners receive it by
            // ref and reassign it, so each save writes the current state and not the state at the
            // time the closure was created.
            void saveSession()
            {
                if (sessionPath != null) AgentSession.save(sessionPath, session);
            }
            void recordExperience(string step, Types.AttemptOutcome outcome, string lesson)
            {
                if (experiencePath != null) AgentSession.recordStepExperience(experiencePath, session, step, outcome, lesson);
            }
            saveSession();
            Console.WriteLine($"[agent] Session {session.sessionId}: {goal}");

            // Without --mcp-config, mcp.json is looked up relative to the current directory.
            string mcpConfigPath = mcpConfigOpt != null ? mcpConfigOpt.Value : "mcp.json";
            var servers = Config.loadMcpServers(mcpConfigPath);
            // A config error exits with 3. The session has already been saved as Executing at this
            // point.
            if (servers.IsError)
            {
                Console.WriteLine($"Error: {servers.ErrorValue}");
                return 3;
            }
            // searchTool may be null, and both runners check for that: without it the task is
            // answered with no searches. clients holds the connected servers that must be
            // disconnected afterwards.
            var (searchTool, toolTimeout, clients) = startSearchTool(servers.ResultValue);
            try
            {
                // Both runners take the same session, save callback and experience callback. They
                // return 0 once an answer is printed and 3 on a model or backend failure.
                int code = local
                    ? runAgentLocal(checkpointOpt.Value, tokenizerOpt.Value, maxSearches, toolTimeout, goal, searchTool, ref session, saveSession, recordExperience)
                    : runAgentBackend(endpointOpt, apiKeyOpt, modelOpt, maxSearches, toolTimeout, goal, searchTool, ref session, saveSession, recordExperience);
                // A non-zero exit with a state folder keeps the session for --resume. The message
                // reports the session's iteration count as the steps done.
                if (code != 0 && sessionPath != null)
                {
                    Console.WriteLine($"[agent] Session {session.sessionId} saved in {stateDirOpt.Value} ({session.iteration} step(s) done); run again with --resume to continue");
                }
                return code;
            }
            finally
            {
                // Running this in finally disconnects the MCP clients on success, on a failure
                // code and on an exception alike.
                disconnectMcpClients(clients);
            }
        }

        /// <summary>
        /// Works the task through the OpenAI-compatible backend: the task itself is searched first,
        /// then the backend either answers or asks for another search, which the tool policy lets
        /// through while --max-searches and the step budget allow.
        /// </summary>
        private static int runAgentBackend(FSharpOption<string> endpointOpt, FSharpOption<string> apiKeyOpt, FSharpOption<string> modelOpt,
            int maxSearches, int toolTimeout, string goal, ToolBinding searchTool, ref Types.AgentSessionState session,
            Action saveSession, Action<string, Types.AttemptOutcome, string> recordExperience)
        {
            // The endpoint is resolved once and used for model discovery and for every chat
            // request.
            string endpoint = resolveBackendEndpoint(endpointOpt);
            // Without --model, the first backend turn discovers a model, and that model is reused
            // for the rest of the run.
            string model = modelOpt?.Value;
            // Search results of an earlier run of the session are fed back instead of searching
            // again.
            var searches = session.steps.Where(s => s.Item1.StartsWith(AgentSearchStepPrefix, StringComparison.Ordinal)).ToList();
            // Restored results count toward --max-searches, so a resumed run can search only as
            // often as the cap still allows.
            if (searches.Count > 0)
            {
                Console.WriteLine($"[agent] {searches.Count} search result(s) restored from the session");
            }
            // Only the chosen search tool may be called.
            var policy = searchTool == null ? null : new ToolPolicy.ToolUsePolicy(
                FSharpOption<FSharpSet<string>>.Some(SetModule.Singleton(searchTool.Item1.Name)),
                ToolPolicy.ToolUsePolicyModule.allowAll.MinimumEscalationScore,
                ToolPolicy.ToolUsePolicyModule.allowAll.VerificationPolicy);
            // The first policy decision needs an earlier reply to judge, so it starts from an
            // empty one.
            Types.GenerationResult last = agentReplyResult("", FSharpList<Types.ToolCallInfo>.Empty);
            // When nothing was restored, the first search is the goal itself, with its arguments
            // built from the tool's input schema. A resumed run that already has results goes
            // straight to the backend.
            Types.ToolCallInfo pending = searchTool != null && searches.Count == 0
                ? new Types.ToolCallInfo(searchTool.Item1.Name, buildSearchToolArguments(searchTool.Item1.InputSchemaJson, goal))
                : null;
            // Once the policy refuses a call, no further search is offered for the rest of the
            // run.
            bool searchClosed = false;
            string answer = null;
            using var httpClient = new HttpClient();
            // The loop only ends when an answer is set or a failure returns 3. Each pass either
            // handles a pending search or asks the backend once.
            while (answer == null)
            {
                // canSearch is recomputed on every pass. For example, with a cap of 3, the prompt
                // stops offering the tool after the third search. The same happens when the
                // iteration budget runs out or the policy has closed searching.
                bool canSearch = searchTool != null && !searchClosed && searches.Count < maxSearches && session.iteration < session.maxIterations;
                if (pending != null)
                {
                    // Pending is cleared first, so a refused or over-budget call is dropped
                    // instead of retried.
                    var call = pending;
                    pending = null;
                    // A request that arrives after the cap is dropped. The next pass asks the
                    // backend again, and because canSearch is still false, the prompt asks only
                    // for an answer.
                    if (!canSearch)
                    {
                        continue;
                    }
                    // The policy allows only the search tool's name and borrows its escalation
                    // score and verification policy from allowAll.
                    var decision = ToolPolicy.decideToolUse(policy, null, goal, last, call);
                    if (!decision.ShouldInvoke)
                    {
                        Console.WriteLine($"[agent] Tool call {call.Name} not made ({decision.Reason})");
                        searchClosed = true;
                        continue;
                    }
                    // The step name keeps the raw arguments JSON. buildAgentPrompt later strips
                    // the prefix to show which query each result belongs to.
                    string step = AgentSearchStepPrefix + call.Arguments;
                    Console.WriteLine($"[agent] Search {searches.Count + 1}/{maxSearches}: {call.Name} {call.Arguments}");
                    string text;
                    Types.AttemptOutcome outcome;
                    string lesson;
                    // A failed search is still stored as a step, with the text "Search failed: …".
                    // The model therefore sees the failure, and the failure counts against the
                    // cap.
                    try
                    {
                        text = callSearchTool(searchTool.Item2, call.Arguments, toolTimeout);
                        outcome = Types.AttemptOutcome.Success;
                        lesson = "search results fed back to the model";
                    }
                    catch (Exception ex)
                    {
                        text = "Search failed: " + ex.Message;
                        outcome = Types.AttemptOutcome.Failure;
                        lesson = ex.Message;
                        Console.WriteLine($"[agent] {text}");
                    }
                    // The step is added to the session and saved at once, so an interrupted run
                    // can resume with every search made so far.
                    session = AgentSession.completeStep(step, text, session);
                    searches.Add(Tuple.Create(step, text));
                    saveSession();
                    recordExperience(step, outcome, lesson);
                    // Going back to the top recomputes canSearch before the next backend turn.
                    continue;
                }

                // The prompt shows the tool name only while another search is allowed.
                string prompt = buildAgentPrompt(goal, searches, canSearch ? FSharpOption<string>.Some(searchTool.Item1.Name) : null);
                string failure = null;
                try
                {
                    // Discovery happens at most once, because model is set after it succeeds.
                    if (model == null)
                    {
                        var found = FSharpAsync.RunSynchronously(BackendClient.discoverFirstModelAsync(httpClient, endpoint, apiKeyOpt), null, null);
                        if (found.IsError) failure = found.ErrorValue;
                        else model = found.ResultValue;
                    }
                    if (failure == null)
                    {
                        var reply = FSharpAsync.RunSynchronously(BackendClient.invokeChatCompletionAsync(httpClient, endpoint, apiKeyOpt, model, prompt, 1024,
                            false, false, FSharpValueOption<int>.ValueNone, FSharpValueOption<float>.ValueNone), null, null);
                        if (reply.IsError) failure = reply.ErrorValue;
                        else
                        {
                            string text = reply.ResultValue.Text;
                            // A reply is read as a tool call only while a search is allowed.
                            // Otherwise the whole text is the answer, even if it looks like JSON.
                            var call = canSearch ? McpClient.parseToolCallJson(text) : null;
                            last = agentReplyResult(text, call == null ? FSharpList<Types.ToolCallInfo>.Empty : FSharpList<Types.ToolCallInfo>.Cons(call.Value, FSharpList<Types.ToolCallInfo>.Empty));
                            // A tool call becomes pending and is handled on the next pass. Any
                            // other reply is the answer, trimmed, and it ends the loop.
                            if (call != null) pending = call.Value;
                            else answer = text.Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // RunSynchronously can wrap the real error in an AggregateException, so the
                    // inner exception is unwrapped to give a readable message.
                    var inner = ex is AggregateException agg && agg.InnerException != null ? agg.InnerException : ex;
                    failure = $"backend request to {endpoint} failed: {inner.Message}";
                }
                // Any backend failure saves the session, records a failed answer step and exits
                // with 3. runAgentCommand then prints the resume hint.
                if (failure != null)
                {
                    Console.WriteLine($"Error: {failure}");
                    saveSession();
                    recordExperience(AgentAnswerStep, Types.AttemptOutcome.Failure, failure);
                    return 3;
                }
            }
            // The count passed on includes results restored from an earlier run.
            return finishAgent(answer, searches.Count, ref session, saveSession, recordExperience);
        }

        /// <summary>
        /// Works the task with the local model's tool-calling generation; the search tool, when one
        /// was found, is the tool it may call, at most --max-searches times.
        /// </summary>
        private static int runAgentLocal(string checkpointDir, string tokenizerDir, int maxSearches, int toolTimeout, string goal,
            ToolBinding searchTool, ref Types.AgentSessionState session, Action saveSession, Action<string, Types.AttemptOutcome, string> recordExperience)
        {
            // Restored search results go into the prompt here too. The local generation then makes
            // any new searches itself.
            var searches = session.steps.Where(s => s.Item1.StartsWith(AgentSearchStepPrefix, StringComparison.Ordinal)).ToList();
            // The device is CUDA when available, otherwise the CPU.
            var device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
            Types.GenerationResult result;
            try
            {
                var loaded = Checkpoint.load(checkpointDir, device);
                var tokenizer = Tokenizer.load(tokenizerDir);
                // Tool use is enabled exactly when a search tool exists, and maxSearches is passed
                // alongside as the limit on tool calls.
                var genConfig = new Types.GenerationConfig(256, 0.8f, 50, 0.95f, 1.1f, FSharpList<string>.Empty, Types.InferenceMode.Completion, null,
                    false, false, searchTool != null, maxSearches, GpuOffloading.parseOffloadArgs(null, null), false, false, false, 4, 0.5f,
                    Types.DraftSource.EarlyExit, FSharpValueOption<Types.TreeConfig>.ValueNone, FSharpValueOption<Types.CodeSamplingConfig>.ValueNone);
                // The generation can reach only the search tool and no other MCP tool.
                var tools = searchTool == null ? FSharpList<McpClientTool>.Empty : FSharpList<McpClientTool>.Cons(searchTool.Item2, FSharpList<McpClientTool>.Empty);
                // The tool name is None because the local tool-calling generation supplies its own
                // tool instructions, so the prompt carries only the task and the restored results.
                var input = new Types.InferenceInput(buildAgentPrompt(goal, searches, null), null, null);
                // This blocks until generation ends. Any exception, including one from a load
                // step, is caught below as a local model failure.
                result = Inference.generateWithTools(loaded.Item1, tokenizer, genConfig, input, device, tools, toolTimeout, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                string failure = $"local model failed: {ex.Message}";
                Console.WriteLine($"Error: {failure}");
                saveSession();
                recordExperience(AgentAnswerStep, Types.AttemptOutcome.Failure, failure);
                return 3;
            }
            // Tool calls and citations are paired by position, and Zip stops at the shorter list.
            // Each pair becomes a search step whose result is the cited snippet. These steps are
            // saved when finishAgent saves.
            foreach (var (call, reply) in result.ToolCalls.Zip(result.Citations))
            {
                string step = AgentSearchStepPrefix + call.Arguments;
                session = AgentSession.completeStep(step, reply.UsedSnippet, session);
                recordExperience(step, Types.AttemptOutcome.Success, "search made by the local model");
            }
            // The search count is the restored results plus the calls made in this generation.
            return finishAgent(result.Text.Trim(), searches.Count + result.ToolCalls.Length, ref session, saveSession, recordExperience);
        }

        /// <summary>Prints the answer and saves the session as complete.</summary>
        private static int finishAgent(string answer, int searchCount, ref Types.AgentSessionState session, Action saveSession,
            Action<string, Types.AttemptOutcome, string> recordExperience)
        {
            // The answer is stored as the answer step's result before the phase becomes Complete.
            // The session is saved and the success recorded before the answer is printed after a
            // blank line.
            session = AgentSession.completeStep(AgentAnswerStep, answer, session);
            session = session with { phase = Types.SessionPhase.Complete, updatedAt = DateTimeOffset.UtcNow };
            saveSession();
            recordExperience(AgentAnswerStep, Types.AttemptOutcome.Success, $"answered after {searchCount} search(es)");
            Console.WriteLine();
            Console.WriteLine(answer);
            return 0;
        }
    }
}
