/*
 * End-to-end and rule tests for the agent, orchestrate and infer --search commands. StandIns is an
 * xUnit class fixture. It builds two helper projects with dotnet build and starts the backend
 * process, reading its address back from the process's first output line. It also writes a
 * two-file folder that the search server is pointed at. AgentOrchestrateTests receives that one
 * fixture instance and drives the program through Cli.Run, which calls Program.Main in-process and
 * captures console output. AgentOrchestrateRuleTests needs no fixture: it reaches private static
 * functions of Program, FanOutOrchestration and McpClient by reflection and checks their results
 * directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ModelContextProtocol.Client;
using Xunit;

namespace Cyvivex.Tests
{
    /// Builds the two stand-ins once (stubs/OpenAiBackend and stubs/McpSearch), starts the backend on
    /// 127.0.0.1 and writes a folder for the search server to search.
    public sealed class StandIns : IDisposable
    {
        /// <summary>
        /// Taken from the backend's own first output line after the "listening on " prefix, so it
        /// is whatever address the backend reports for the port it bound.
        /// </summary>
        public string BackendUrl { get; }
        public string McpSearchDll { get; }
        public string SearchFolder { get; }
        /// <summary>
        /// The running backend process is owned by the fixture and lives until Dispose kills it, so
        /// every test in the class shares it.
        /// </summary>
        private readonly Process backend;

        public StandIns()
        {
            // CallerFilePath supplies this source file's path at compile time; two folders up from
            // it is the repository root that holds stubs/, so the tests need the source tree on
            // the machine that runs them.
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));
            // Each fixture instance gets its own fresh temporary folder, so build outputs and docs
            // from earlier runs never mix with these.
            string outDir = Cli.TempDir();
            Build(Path.Combine(root, "stubs", "OpenAiBackend", "OpenAiBackend.csproj"), Path.Combine(outDir, "backend"));
            Build(Path.Combine(root, "stubs", "McpSearch", "McpSearch.csproj"), Path.Combine(outDir, "search"));
            McpSearchDll = Path.Combine(outDir, "search", "McpSearch.dll");

            SearchFolder = Path.Combine(outDir, "docs");
            Directory.CreateDirectory(SearchFolder);
            // Only zorblax.md mentions zorblax or kettle; the agent test's check of one restored
            // search result and an answer containing "kettle" rests on that content.
            File.WriteAllText(Path.Combine(SearchFolder, "zorblax.md"),
                "# Zorblax\nA zorblax is a copper kettle. Herders brew pine tea in the kettle; the kettle stays warm.\n");
            File.WriteAllText(Path.Combine(SearchFolder, "rivers.md"), "# Rivers\nRivers carry water to the sea.\n");

            // With --port 0 the port is picked at bind time, so the URL cannot be known in advance
            // and is read from the process output below.
            backend = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(outDir, "backend", "OpenAiBackend.dll")}\" --port 0")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // ReadLine blocks until the backend prints its first line; if the process ends first
            // it returns null, turned into an empty string so the StartsWith assertion fails with
            // a message rather than a null reference.
            string line = backend.StandardOutput.ReadLine() ?? "";
            Assert.StartsWith("listening on ", line);
            BackendUrl = line.Substring("listening on ".Length).Trim();
        }

        private static string SourceFile([CallerFilePath] string path = "") => path;

        private static void Build(string project, string output)
        {
            // -o puts the built dlls directly in the given folder, which the fixed dll paths in
            // the constructor rely on; -v q keeps the captured log short.
            var build = Process.Start(new ProcessStartInfo("dotnet", $"build \"{project}\" -nologo -v q -o \"{output}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // Standard output is read to the end before WaitForExit, since waiting first can stall
            // if the child fills the redirected pipe.
            string log = build.StandardOutput.ReadToEnd();
            build.WaitForExit();
            // The captured build log becomes the assertion message, so a failed build shows its
            // errors in the test result.
            Assert.True(build.ExitCode == 0, log);
        }

        /// An address where nothing listens, for the stopped backend.
        public static string StoppedBackendUrl()
        {
            // Port 0 gets a free ephemeral port; stopping the listener at once leaves an address
            // with no listener, so connections to it are refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/v1";
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; that is
            // ignored so disposal still completes.
            try { backend.Kill(); backend.WaitForExit(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit create one StandIns for all tests in this class and dispose it
    /// after them, so the two builds run once.
    /// </summary>
    public class AgentOrchestrateTests : IClassFixture<StandIns>
    {
        /// <summary>
        /// Joined by "then", so it splits into two ordered subtasks, as the rule tests show for
        /// this same string.
        /// </summary>
        private const string Task = "describe the copper kettle of the herders then explain how pine tea is brewed";
        private readonly StandIns standIns;

        public AgentOrchestrateTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        /// <summary>
        /// Writes a fresh mcp.json through the program's own config command, registering the built
        /// search server to run under dotnet with the dll and the docs folder as its two
        /// comma-separated args.
        /// </summary>
        private string McpConfig()
        {
            string config = Path.Combine(Cli.TempDir(), "mcp.json");
            Assert.Equal(0, Cli.Run("config", "mcp", "add", "--name", "search", "--command", "dotnet",
                "--args", standIns.McpSearchDll + "," + standIns.SearchFolder, "--config", config).Code);
            return config;
        }

        [Fact]
        public void Agent_answers_from_the_search_results_and_resume_continues_the_saved_session()
        {
            string config = McpConfig();
            // A fresh state folder per test, so no session from another test can be resumed.
            string state = Path.Combine(Cli.TempDir(), "state");

            // The backend is down: the search is done and kept, the failure is reported.
            var (code, output) = Cli.Run("agent", "--endpoint", StandIns.StoppedBackendUrl(), "--mcp-config", config,
                "--state-dir", state, "what", "does", "zorblax", "mean");
            // Exit code 3 comes from the failed backend request, yet the search before it already
            // ran and its call is printed with the question's words joined by spaces as the query.
            Assert.Equal(3, code);
            Assert.Contains("[agent] Search tool: web_search", output);
            Assert.Contains("[agent] Search 1/3: web_search {\"query\":\"what does zorblax mean\",\"max_results\":5}", output);
            Assert.Contains("Error: backend request to", output);
            // The failure message mentions --resume, which the next run uses with the same state
            // folder.
            Assert.Contains("--resume", output);

            (code, output) = Cli.Run("agent", "--endpoint", standIns.BackendUrl, "--mcp-config", config,
                "--state-dir", state, "--resume", "what", "does", "zorblax", "mean");
            // The same question with --resume and a working backend restores the saved search
            // result instead of searching again, which the missing "Search 1/3" line confirms.
            Assert.Equal(0, code);
            Assert.Contains("Resuming session", output);
            Assert.Contains("1 search result(s) restored from the session", output);
            Assert.DoesNotContain("Search 1/3", output);
            // The answer is taken as the last line of output after trailing whitespace is trimmed.
            string answer = output.TrimEnd().Split('\n').Last();
            Assert.Contains("kettle", answer);

            // .Value assumes the session file parsed; after the resumed run the session is
            // complete with two steps, and experience.jsonl has exactly two lines with a Success
            // outcome.
            var session = AgentSession.load(Path.Combine(state, "agent-session.json")).Value;
            Assert.True(session.phase.IsComplete);
            Assert.Equal(2, session.steps.Length);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(state, "experience.jsonl")).Count(l => l.Contains("\"Outcome\":\"Success\"")));
        }

        [Fact]
        public void Agent_without_a_task_is_refused()
        {
            // No task words are given, so the command is refused with exit code 1.
            var (code, output) = Cli.Run("agent", "--endpoint", standIns.BackendUrl);
            Assert.Equal(1, code);
            Assert.Contains("Error: a task or question is required", output);
        }

        [Fact]
        public void Orchestrate_prints_the_plan_the_answer_and_resumes_from_saved_progress()
        {
            // --dry-run prints the plan with each subtask and what it waits for; sub-2 is listed
            // after sub-1 because the "then" wording makes the split sequential.
            var (code, output) = Cli.Run("orchestrate", "--task", Task, "--endpoint", standIns.BackendUrl, "--dry-run");
            Assert.Equal(0, code);
            Assert.Contains("sub-1: describe the copper kettle of the herders", output);
            Assert.Contains("sub-2: explain how pine tea is brewed (after sub-1)", output);
            Assert.Contains("Dry run", output);

            string state = Path.Combine(Cli.TempDir(), "state");
            (code, output) = Cli.Run("orchestrate", "--task", Task, "--endpoint", standIns.BackendUrl, "--strategy", "summarize", "--state-dir", state);
            Assert.Equal(0, code);
            Assert.Contains("Summary: 2 subtask(s) completed, 0 failed.", output);
            // The summarize strategy numbers each subtask's output; item 2 is the exact text the
            // backend answers for the second subtask.
            Assert.Contains("2. Answer: brewed explain how pine tea.", output);

            // A run stopped after the first subtask: only its output is saved.
            string saved = Path.Combine(state, "orchestration.json");
            // The checkpoint from the full run is rewritten to keep only the first subtask, with a
            // recognizable output, so it reads like a run stopped after that subtask.
            var checkpoint = AgentSession.loadOrchestrationCheckpoint(saved).Value;
            // CompletedTasks is keyed by subtask text, so the first subtask is found by its
            // leading word.
            var first = checkpoint.CompletedTasks.First(kv => kv.Key.StartsWith("describe"));
            // The with expression copies the record with only CompletedTasks replaced;
            // MapModule.Empty followed by Add builds the single-entry F# map.
            AgentSession.saveOrchestrationCheckpoint(saved, checkpoint with
            {
                CompletedTasks = MapModule.Empty<string, string>().Add(first.Key, "kept from the first run"),
            });
            (code, output) = Cli.Run("orchestrate", "--task", Task, "--endpoint", standIns.BackendUrl, "--strategy", "summarize",
                "--state-dir", state, "--resume");
            Assert.Equal(0, code);
            // Item 1 shows the kept text unchanged, so the first subtask was not run again, while
            // item 2 is produced anew by the backend.
            Assert.Contains("Resuming: 1 of 2 subtask(s) already done", output);
            Assert.Contains("1. kept from the first run", output);
            Assert.Contains("2. Answer: brewed explain how pine tea.", output);
        }

        [Fact]
        public void Infer_search_lets_the_model_call_the_search_tool_of_mcp_json()
        {
            // A model trained on the chat layout to answer "zorblax?" with a web_search call.
            string dir = Cli.TempDir(), docs = Path.Combine(dir, "docs");
            Directory.CreateDirectory(docs);
            // Sixty copies of one user turn answered by a web_search tool call give the small
            // model enough repeated data to learn to emit that call for this prompt.
            File.WriteAllText(Path.Combine(docs, "qa.txt"), string.Concat(Enumerable.Repeat("<|user|>zorblax?<|end|><|assistant|>" +
                "<|tool_call_start|>{\"name\":\"web_search\",\"arguments\":{\"query\":\"zorblax\"}}<|tool_call_end|><|end|>\n", 60)));
            File.WriteAllText(Path.Combine(dir, "model.json"), Fixtures.ModelConfigJson(Fixtures.VocabSize).Replace("\"contextLength\":32", "\"contextLength\":64"));
            File.WriteAllText(Path.Combine(dir, "train.json"), Fixtures.TrainConfigJson(150));
            File.Copy(McpConfig(), Path.Combine(dir, "mcp.json"));
            // The steps run in order inside dir, each reading the previous output: tokenize the
            // docs into tok with a 400-token vocabulary, ingest them into qa.fuge, then train into
            // ck using the edited model config.
            Assert.Equal(0, FineTuneTests.RunIn(dir, "tokenize", "--input", "docs", "--output", "tok", "--vocab-size", "400").Code);
            Assert.Equal(0, FineTuneTests.RunIn(dir, "ingest", "--input", "docs", "--output", "qa.fuge", "--tokenizer", "tok").Code);
            Assert.Equal(0, FineTuneTests.RunIn(dir, "train", "--corpus", "qa.fuge", "--tokenizer", "tok", "--model-config", "model.json",
                "--config", "train.json", "--checkpoint-dir", "ck").Code);

            // The prompt is the training turn, and temperature 0 keeps generation repeatable;
            // --search sends the generated tool call to the search server listed in dir's
            // mcp.json.
            var (code, output) = FineTuneTests.RunIn(dir, "infer", "--checkpoint", "ck", "--tokenizer", "tok", "--search",
                "--prompt", "<|user|>zorblax?<|end|><|assistant|>", "--max-tokens", "30", "--temperature", "0");
            Assert.True(code == 0, output);
            Assert.Contains("[sources]\n  [1] web_search — {\"query\":\"zorblax\"}\n", output);
            // Exactly one source is listed, the web_search call with the trained query, and no
            // second one follows.
            Assert.DoesNotContain("[2]", output);
        }

        [Fact]
        public void Orchestrate_answers_with_the_local_model_and_its_tokenizer_folder()
        {
            const string task = "describe the quick fox then explain the lazy dog";
            // From an empty folder, orchestrate looks for a tokenizer folder relative to the
            // working directory, finds none and exits with code 2.
            var (code, output) = FineTuneTests.RunIn(Cli.TempDir(), "orchestrate", "--task", task, "--checkpoint", Fixtures.CheckpointDir);
            Assert.Equal(2, code);
            Assert.Contains("Error: tokenizer directory not found: tokenizer", output);

            (code, output) = FineTuneTests.RunIn(FineTuneTests.Workspace(), "orchestrate", "--task", task, "--checkpoint", Fixtures.CheckpointDir,
                "--max-tokens", "4", "--strategy", "summarize");
            // Run from the workspace, which holds that folder, the same task succeeds;
            // --max-tokens 4 keeps each of the two generations short.
            Assert.True(code == 0, output);
            Assert.Contains("sub-1: Completed", output);
            Assert.Contains("sub-2: Completed", output);
            Assert.Contains("Summary: 2 subtask(s) completed, 0 failed.", output);
        }

        [Fact]
        public void Orchestrate_refuses_an_unknown_strategy_and_reports_a_stopped_backend()
        {
            var (code, output) = Cli.Run("orchestrate", "--task", Task, "--strategy", "bogus");
            Assert.Equal(1, code);
            // An unknown strategy is refused with code 1, and the message lists the four valid
            // names.
            Assert.Contains("Unknown strategy: bogus. Valid: concatenate, summarize, selectbest, merge", output);

            (code, output) = Cli.Run("orchestrate", "--task", Task, "--endpoint", StandIns.StoppedBackendUrl());
            // With nothing listening at the endpoint, orchestrate exits with code 3 and the same
            // backend error text as agent.
            Assert.Equal(3, code);
            Assert.Contains("Error: backend request to", output);
        }

    }

    /// The rules the agent and orchestrate commands rest on.
    public class AgentOrchestrateRuleTests
    {
        private const string Task = "describe the copper kettle of the herders then explain how pine tea is brewed";

        /// <summary>
        /// Finds a static method, public or not, by name alone and invokes it with no instance;
        /// GetMethod throws AmbiguousMatchException if the name has more than one overload.
        /// </summary>
        private static object Call(Type type, string name, params object[] args) =>
            type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);

        /// <summary>
        /// Pairs a tool definition that has an empty schema with a null client, which is enough for
        /// selecting by name and description.
        /// </summary>
        private static Tuple<Types.McpToolDefinition, McpClientTool> Tool(string name, string description) =>
            Tuple.Create(new Types.McpToolDefinition(name, description, "{}", "server"), (McpClientTool)null);

        [Fact]
        public void The_search_tool_is_the_one_with_most_search_keywords()
        {
            var tools = ListModule.OfArray(new[]
            {
                Tool("read_file", "Read a file"),
                Tool("search", "Search files"),
                Tool("web_search", "Search the web with brave"),
            });
            // web_search is expected to beat search, whose description is only "Search files",
            // because its name and description carry more search keywords.
            var chosen = (FSharpOption<Tuple<Types.McpToolDefinition, McpClientTool>>)Call(typeof(Program), "trySelectSearchTool", tools);
            Assert.Equal("web_search", chosen.Value.Item1.Name);
            var none = Call(typeof(Program), "trySelectSearchTool", ListModule.OfArray(new[] { Tool("read_file", "Read a file") }));
            // F# compiles None as null, so Assert.Null checks that a list without any search tool
            // gives no choice.
            Assert.Null(none);
        }

        [Fact]
        public void Search_arguments_follow_the_tool_schema()
        {
            // When the schema lists q and count, the query goes into q and count is set to 5; a
            // schema with no properties, or text that is not JSON, falls back to a lone query
            // field.
            Assert.Equal("{\"q\":\"kettle\",\"count\":5}",
                Call(typeof(Program), "buildSearchToolArguments", "{\"properties\":{\"count\":{},\"q\":{}}}", "kettle"));
            Assert.Equal("{\"query\":\"kettle\"}", Call(typeof(Program), "buildSearchToolArguments", "{\"properties\":{}}", "kettle"));
            Assert.Equal("{\"query\":\"kettle\"}", Call(typeof(Program), "buildSearchToolArguments", "not json", "kettle"));
        }

        [Fact]
        public void Tasks_split_by_their_wording_into_ordered_subtasks()
        {
            var split = typeof(FanOutOrchestration);
            var pattern = FanOutOrchestration.classifyPattern(Task);
            Assert.True(pattern.IsSequentialPattern);
            var parts = (FSharpList<string>)Call(split, "splitByPattern", pattern, Task);
            // The task is split at "then" into its two clauses, in order and without surrounding
            // spaces.
            Assert.Equal(new[] { "describe the copper kettle of the herders", "explain how pine tea is brewed" }, parts);
            var graph = FanOutOrchestration.buildDependencyGraph(pattern, parts);
            // The single edge runs from the first part to the second, which makes sub-2 wait for
            // sub-1.
            Assert.Equal(Tuple.Create(parts[0], parts[1]), Assert.Single(graph.Edges));

            // A task joined by "and" gives a parallel pattern whose graph has no edges, and a task
            // with no joining word gives a simple pattern.
            var parallel = FanOutOrchestration.classifyPattern("list the rivers of france and the mountains of spain");
            Assert.True(parallel.IsParallelPattern);
            Assert.Empty(FanOutOrchestration.buildDependencyGraph(parallel, (FSharpList<string>)Call(split, "splitByPattern", parallel, "a and b")).Edges);
            Assert.True(FanOutOrchestration.classifyPattern("say hello").IsSimplePattern);
        }

        [Fact]
        public void Each_aggregation_strategy_joins_the_outputs_its_way()
        {
            Types.AgentTaskResult result(string id, string output, bool completed = true) => new Types.AgentTaskResult(id, "m",
                completed ? Types.AgentTaskStatus.Completed : Types.AgentTaskStatus.NewFailed("down"), output,
                FSharpList<Types.Artifact>.Empty, TimeSpan.Zero);
            // Four results: two outputs that differ only in case and a trailing space, one
            // distinct output, and one failed result with an empty output.
            var results = ListModule.OfArray(new[] { result("1", "Paris"), result("2", "paris "), result("3", "Lyon is larger"), result("4", "", false) });

            // Concatenate drops the failed result and joins the other three outputs as given,
            // separated by --- lines.
            Assert.Equal("Paris\n\n---\n\nparis \n\n---\n\nLyon is larger", FanOutOrchestration.aggregate(Types.AggregationStrategy.Concatenate, results));
            // Summarize counts completed and failed results, then numbers the completed outputs
            // unchanged.
            Assert.Equal("Summary: 3 subtask(s) completed, 1 failed.\n1. Paris\n2. paris \n3. Lyon is larger",
                FanOutOrchestration.aggregate(Types.AggregationStrategy.Summarize, results));
            Assert.Equal("Lyon is larger", FanOutOrchestration.aggregate(Types.AggregationStrategy.SelectBest, results));
            // Merge trims and lowercases the outputs, so "Paris" and "paris " count as the same
            // answer twice; that majority is returned and the remaining completed output is listed
            // as dissenting with its count.
            Assert.Equal("paris\n\n[conflict detected]\nMajority (2x): paris\nDissenting:\n- (1x): lyon is larger",
                FanOutOrchestration.aggregate(Types.AggregationStrategy.NewMerge("default"), results));
        }

        [Fact]
        public void Tool_call_blocks_parse_into_name_and_raw_arguments()
        {
            // Surrounding spaces are accepted, and Arguments keeps the raw JSON text of the
            // arguments object, spacing included; a missing arguments field gives {}, while plain
            // text or a missing name gives None (null).
            var call = (FSharpOption<Types.ToolCallInfo>)Call(typeof(McpClient), "parseToolCallJson", " {\"name\": \"web_search\", \"arguments\": {\"query\": \"x\"}} ");
            Assert.Equal("web_search", call.Value.Name);
            Assert.Equal("{\"query\": \"x\"}", call.Value.Arguments);
            Assert.Equal("{}", ((FSharpOption<Types.ToolCallInfo>)Call(typeof(McpClient), "parseToolCallJson", "{\"name\":\"t\"}")).Value.Arguments);
            Assert.Null(Call(typeof(McpClient), "parseToolCallJson", "Answer: no tool"));
            Assert.Null(Call(typeof(McpClient), "parseToolCallJson", "{\"arguments\":{}}"));
        }
    }
}
