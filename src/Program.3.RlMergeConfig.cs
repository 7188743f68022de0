/*
 * Command-line entry points for RL training, checkpoint merging, adding and listing MCP servers,
 * and WordNet statistics. Each command checks for help first, then pulls its options out of the F#
 * argument list one at a time, passing the shrinking list from one call to the next. It then
 * checks required options and paths before handing the raw strings to a worker method. Exit codes
 * follow one scheme: 0 for success or help, 1 for missing or conflicting options, 2 for a path
 * that does not exist, and 3 for load or runtime errors.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Program
    {
        /// Parse CLI arguments, validate inputs, and execute RL training.
        internal static int runRl(FSharpList<string> args)
        {
            // Help is checked before anything else, so `--help` returns 0 even when required
            // options are missing.
            if (hasHelp(args)) { printRlHelp(); return 0; }
            (var cpPathOpt, args)       = tryExtractArg("--checkpoint", args);
            (var dataPathOpt, args)     = tryExtractArg("--data", args);
            (var outputDirOpt, args)    = tryExtractArg("--output", args);
            (var algorithmStr, args)    = tryExtractArg("--algorithm", args);
            (var groupSizeStr, args)    = tryExtractArg("--group-size", args);
            (var clipEpsilonStr, args)  = tryExtractArg("--clip-epsilon", args);
            (var klCoeffStr, args)      = tryExtractArg("--kl-coeff", args);
            (var loraRankStr, args)     = tryExtractArg("--lora-rank", args);
            (var lrStr, args)           = tryExtractArg("--lr", args);
            (var epochsStr, args)       = tryExtractArg("--epochs", args);
            (var maxSeqLenStr, args)    = tryExtractArg("--max-seq-len", args);
            (var maxTokensStr, args)    = tryExtractArg("--max-completion", args);
            (var temperatureStr, args)  = tryExtractArg("--temperature", args);
            (var tokenizerPath, args)   = tryExtractArg("--tokenizer", args);
            (var noBuiltin, args)       = tryExtractFlag("--no-builtin-data", args);
            (var momentQuant, args)     = tryExtractArg("--moment-quant", args);
            (var useSte, args)          = tryExtractFlag("--ste", args);
            (var gradOffload, args)     = tryExtractFlag("--grad-offload", args);
            (var flushEach, args)       = tryExtractFlag("--flush-each-param", args);
            // The last extraction throws away the remaining list, so any unrecognised tokens left
            // in it are ignored rather than reported.
            var (vramGuardStr, _)       = tryExtractArg("--vram-guard-gb", args);

            // A missing option is an F# None, which is null here; the checks run in the order
            // checkpoint, data, output, so only the first missing one is reported.
            if (cpPathOpt == null)
            {
                Console.WriteLine("Error: --checkpoint is required"); printRlHelp(); return 1;
            }
            if (dataPathOpt == null)
            {
                Console.WriteLine("Error: --data is required"); printRlHelp(); return 1;
            }
            if (outputDirOpt == null)
            {
                Console.WriteLine("Error: --output is required"); printRlHelp(); return 1;
            }

            // `.Value` is read only after the None checks above have returned for every missing
            // option.
            string outputDir = outputDirOpt.Value;
            string dataPath = dataPathOpt.Value;
            string cpPath = cpPathOpt.Value;
            // The checkpoint must be a directory and the data must be a file; code 2 keeps a bad
            // path apart from a missing option (code 1).
            if (!Directory.Exists(cpPath))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {cpPath}"); return 2;
            }
            if (!File.Exists(dataPath))
            {
                Console.WriteLine($"Error: data file not found: {dataPath}"); return 2;
            }
            // Numeric and flag values are passed on as unparsed options, so defaults and number
            // parsing happen inside runRlTraining.
            return runRlTraining(algorithmStr, groupSizeStr, clipEpsilonStr, klCoeffStr, loraRankStr, lrStr, epochsStr,
                                 maxSeqLenStr, maxTokensStr, temperatureStr, tokenizerPath, noBuiltin, momentQuant,
                                 useSte, gradOffload, flushEach, vramGuardStr, outputDir, dataPath, cpPath);
        }

        /// Parse CLI arguments, validate the checkpoint, and merge it into the output directory.
        internal static int runMerge(FSharpList<string> args)
        {
            if (hasHelp(args)) { printMergeHelp(); return 0; }
            (var cpPathOpt, args)    = tryExtractArg("--checkpoint", args);
            // Only `--checkpoint` and `--output` are read; the rest of the list is dropped.
            var (outputDirOpt, _)    = tryExtractArg("--output", args);

            if (cpPathOpt == null)
            {
                Console.WriteLine("Error: --checkpoint is required"); printMergeHelp(); return 1;
            }
            if (outputDirOpt == null)
            {
                Console.WriteLine("Error: --output is required"); printMergeHelp(); return 1;
            }

            string outputDir = outputDirOpt.Value;
            string cpPath = cpPathOpt.Value;
            if (!Directory.Exists(cpPath))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {cpPath}"); return 2;
            }
            // Only the work below is wrapped, so any exception from device setup or merging
            // becomes code 3, while the path checks above still return 2.
            try
            {
                // CUDA is used when available and the CPU otherwise.
                torch.Device device = torch.cuda_is_available() ? torch.CUDA : torch.CPU;
                Console.WriteLine($"Using device: {device.type}");
                string cpJsonPath = Path.Combine(cpPath, "checkpoint.json");
                // Besides existing, the checkpoint directory must hold checkpoint.json; this check
                // also returns 2.
                if (!File.Exists(cpJsonPath))
                {
                    Console.WriteLine($"Error: checkpoint.json not found in {cpPath}"); return 2;
                }
                return mergeCheckpoint(outputDir, cpPath, device, cpJsonPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Merge error: {ex.Message}"); return 3;
            }
        }

        /// Parse CLI arguments and execute `cyvivex config mcp add` to append a new server.
        internal static int runConfigMcpAdd(FSharpList<string> args)
        {
            if (hasHelp(args)) { printConfigMcpAddHelp(); return 0; }
            (var name, args) = tryExtractArg("--name", args);
            (var command, args) = tryExtractArg("--command", args);
            (var extraArgs, args) = tryExtractArg("--args", args);
            (var url, args) = tryExtractArg("--url", args);
            (var timeoutStr, args) = tryExtractArg("--timeout", args);
            // `--timeout` and `--config` stay optional and are passed raw to mcpAddCommand, which
            // applies any defaults.
            var (configPath, _) = tryExtractArg("--config", args);

            if (name == null)
            {
                Console.WriteLine("Error: --name is required"); printConfigMcpAddHelp(); return 1;
            }
            string nm = name.Value;

            // Exactly one of `--command` and `--url` must be given; it chooses a stdio or an SSE
            // transport.
            FSharpOption<Types.McpTransport> transport;
            if (command != null && url == null)
            {
                // `--args` is split on commas with StringSplitOptions.None, so empty entries are
                // kept: "-y,,srv" gives ["-y", "", "srv"], and "" gives [""].
                FSharpList<string> cmdArgs =
                    extraArgs != null
                        ? ListModule.OfArray(extraArgs.Value.Split(',', StringSplitOptions.None))
                        : FSharpList<string>.Empty;
                transport = FSharpOption<Types.McpTransport>.Some(Types.McpTransport.NewStdio(command.Value, cmdArgs));
            }
            else if (command == null && url != null)
            {
                transport = FSharpOption<Types.McpTransport>.Some(Types.McpTransport.NewSse(url.Value));
            }
            else if (command != null)
            {
                // Both options were given. Transport is set to null (None) so that the single
                // check below prints help and returns 1.
                Console.WriteLine("Error: --command and --url are mutually exclusive"); transport = null;
            }
            else
            {
                Console.WriteLine("Error: --command or --url is required"); transport = null;
            }

            // Both error branches have already printed their own message, so only the help text is
            // added here.
            if (transport == null)
            {
                printConfigMcpAddHelp(); return 1;
            }
            return mcpAddCommand(timeoutStr, configPath, nm, transport);
        }

        /// Parse CLI arguments and list all MCP servers from the config file.
        internal static int runConfigMcpList(FSharpList<string> args)
        {
            if (hasHelp(args)) { printConfigMcpListHelp(); return 0; }
            var (configPath, _) = tryExtractArg("--config", args);
            // Without `--config`, the relative path "mcp.json" is resolved against the current
            // working directory.
            string path = configPath != null ? configPath.Value : "mcp.json";

            var result = Config.loadMcpServers(path);
            // A load failure returns 3, the same code used for runtime errors.
            if (result.IsError)
            {
                Console.WriteLine($"Error: {result.ErrorValue}"); return 3;
            }

            FSharpList<Types.McpServerConfig> servers = result.ResultValue;
            // An empty list is not an error and returns 0 after a message.
            if (servers.IsEmpty)
            {
                Console.WriteLine("No MCP servers configured.");
                return 0;
            }

            Console.WriteLine($"MCP servers ({servers.Length}):");
            foreach (var srv in servers)
            {
                // Any transport that is not Sse is cast to Stdio, so this relies on those two
                // being the only cases.
                static string tToString(Types.McpTransport tr)
                {
                    if (tr is Types.McpTransport.Sse sse)
                    {
                        return $"sse: {sse.uri}";
                    }
                    var stdio = (Types.McpTransport.Stdio)tr;
                    string argsText = string.Join(" ", stdio.args);
                    // With no arguments the trailing space is left out: "stdio: npx" rather than
                    // "stdio: npx -y srv".
                    if (stdio.args.IsEmpty)
                    {
                        return $"stdio: {stdio.command}";
                    }
                    return $"stdio: {stdio.command} {argsText}";
                }
                string transport = tToString(srv.Transport);
                Console.WriteLine($"  {srv.Name} [{transport}] timeout={srv.TimeoutSeconds}s");
            }
            return 0;
        }

        /// Parse `--data` and optional `--fi`, then load WordNet database and print stats.
        internal static int runWordnetStats(FSharpList<string> args)
        {
            (var dataPath, args) = tryExtractArg("--data", args);
            (var fiPath, args)   = tryExtractArg("--fi", args);
            // Unlike the other commands this one does not check for help; `--fi` and `--tokenizer`
            // are optional.
            var (tokenizerPath, _) = tryExtractArg("--tokenizer", args);

            if (dataPath == null)
            {
                Console.WriteLine("Error: --data is required (path to WordNet WNDB directory)"); printWordnetHelp(); return 1;
            }
            string dir = dataPath.Value;
            if (!Directory.Exists(dir))
            {
                Console.WriteLine($"Error: WordNet data directory not found: {dir}"); return 2;
            }
            // Optional paths are checked only when they are given: the Finnish file must be a file
            // and the tokenizer must be a directory.
            if (fiPath != null && !File.Exists(fiPath.Value))
            {
                Console.WriteLine($"Error: Finnish lemma file not found: {fiPath.Value}"); return 2;
            }
            if (tokenizerPath != null && !Directory.Exists(tokenizerPath.Value))
            {
                Console.WriteLine($"Error: tokenizer directory not found: {tokenizerPath.Value}"); return 2;
            }
            try
            {
                // File access is passed as function values, so loadWordNetDb reads files only
                // through these two functions.
                FSharpFunc<string, bool> pathExists = InputFileExists.Instance;
                FSharpFunc<string, FSharpList<string>> readLines = ReadInputFileLines.Instance;
                var db = SemanticKnowledge.loadWordNetDb(pathExists, readLines, dir);
                // The result is checked here so that printWordnetStats can read ResultValue
                // without checking it again.
                if (db.IsError)
                {
                    Console.WriteLine($"Error loading WordNet: {db.ErrorValue}"); return 3;
                }
                return printWordnetStats(fiPath, tokenizerPath, readLines, db);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}"); return 3;
            }
        }

        /// Print the counts of a loaded WordNet database: synsets, lemmas, synsets per part of
        /// speech, Finnish lemmas when `--fi` is given, and vocabulary coverage when `--tokenizer` is.
        internal static int printWordnetStats(FSharpOption<string> fiPath, FSharpOption<string> tokenizerPath, FSharpFunc<string, FSharpList<string>> readLines, FSharpResult<Types.WordNetDb, string> db)
        {
            // `ResultValue` expects an Ok result; runWordnetStats returns before this call when db
            // is an error.
            var wordnet = db.ResultValue;
            // The Finnish lemmas are merged before anything is printed, so the counts and the
            // coverage use the merged database.
            if (fiPath != null)
                wordnet = SemanticKnowledge.loadMultiLingualLemmas(readLines, "fi", fiPath.Value, wordnet);
            Console.WriteLine($"Synsets: {wordnet.SynsetCount}");
            Console.WriteLine($"Lemmas: {wordnet.LemmaCount}");
            // Each part-of-speech count scans every synset key, so the cost is one pass over the
            // synsets per label.
            foreach (var (pos, label) in SemanticKnowledge.posLabels)
                Console.WriteLine($"  {label}: {wordnet.Synsets.Count(kvp => kvp.Key.Pos.Equals(pos))}");
            if (fiPath != null)
                Console.WriteLine($"Finnish lemmas: {wordnet.MultiLingualIndex.Count(kvp => kvp.Key.Item1 == "fi")}");
            if (tokenizerPath != null)
            {
                // Sorting the entries by token id makes the array index equal the id: {"b":1,
                // "a":0} becomes ["a", "b"].
                string[] vocabulary = Tokenizer.load(tokenizerPath.Value).Vocabulary.OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key).ToArray();
                Console.WriteLine(SemanticKnowledge.formatCoverageStats(SemanticKnowledge.computeCoverageStats(wordnet, vocabulary)));
            }
            return 0;
        }
    }
}
