/*
 * Turns the argument lists of the wordnet, config, transfer, distill, merge and fisher commands
 * into validated calls on worker methods. Each runner peels named options off the list with
 * tryExtractArg, one after another, feeding each call the remainder left by the previous one. It
 * then checks that required values are present and that paths exist, and hands the values on.
 * Return codes follow one pattern: 0 after help, 1 for a missing option, unknown subcommand or
 * config error, 2 for a missing path, and 3 for a caught exception.
 */
namespace Cyvivex;

using System;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Serilog;

using TorchSharp;

public static partial class Program
{
    /// <summary>
    /// Needs --data and a word. The word is the first leftover argument that does not start with
    /// "--". An optional --fi value is passed along unchanged.
    /// </summary>
    internal static int runWordnetLookup(FSharpList<string> args)
    {
        var rt = Program.tryExtractArg("--data", args);
        var rest1 = rt.Item2;
        var dataDir = rt.Item1;
        var rt1 = Program.tryExtractArg("--fi", rest1);
        var rest2 = rt1.Item2;
        var fiArg = rt1.Item1;
        // For example, with leftovers [--x; run], --x is skipped and "run" becomes the word. With
        // no such argument the result is None.
        FSharpOption<string> fi = ListModule.TryHead<string>(ListModule.Filter<string>(
            FSharpFunc<string, bool>.FromConverter(a => !a.StartsWith("--")), rest2));
        // F# represents None as null, so this null test is how the absence of the option is
        // detected here.
        if (dataDir == null)
        {
            Console.WriteLine("Error: --data is required (path to WordNet WNDB directory)");
            Program.printWordnetHelp();
            return 1;
        }
        if (fi == null)
        {
            Console.WriteLine("Error: word to look up is required");
            Program.printWordnetHelp();
            return 1;
        }
        string dataDir_val = dataDir.Value;
        string word = fi.Value;
        // Only the directory's existence is checked here, so problems inside it are left to
        // wordNetCommand.
        if (!Directory.Exists(dataDir_val))
        {
            Console.WriteLine("Error: WordNet data directory not found: " + dataDir_val);
            return 2;
        }
        return Program.wordNetCommand(fiArg, word, dataDir_val);
    }

    /// <summary>
    /// Dispatches on the first argument and forwards the tail. An empty list prints help and counts
    /// as success.
    /// </summary>
    internal static int runWordnet(FSharpList<string> args)
    {
        if (args.IsEmpty)
        {
            Program.printWordnetHelp();
            return 0;
        }

        string h = args.Head;
        FSharpList<string> tl = args.Tail;

        if (string.Equals(h, "stats"))
        {
            return Program.runWordnetStats(tl);
        }
        if (string.Equals(h, "lookup"))
        {
            return Program.runWordnetLookup(tl);
        }
        // Help is recognised only when nothing follows it, so "--help extra" is reported as an
        // unknown subcommand with code 1.
        if ((string.Equals(h, "--help") || string.Equals(h, "-h")) && tl.IsEmpty)
        {
            Program.printWordnetHelp();
            return 0;
        }

        Console.WriteLine("Unknown wordnet subcommand: " + h);
        Program.printWordnetHelp();
        return 1;
    }

    /// <summary>
    /// Only the "mcp" group has subcommands. add and list get the arguments after the subcommand
    /// word.
    /// </summary>
    internal static int runConfig(FSharpList<string> args)
    {
        if (args.IsEmpty)
        {
            Program.printConfigHelp();
            return 0;
        }

        string h = args.Head;
        FSharpList<string> tl = args.Tail;

        if ((string.Equals(h, "--help") || string.Equals(h, "-h")) && tl.IsEmpty)
        {
            Program.printConfigHelp();
            return 0;
        }

        if (string.Equals(h, "mcp"))
        {
            // A bare "config mcp" prints help with code 0, the same as a bare "config".
            if (tl.IsEmpty)
            {
                Program.printConfigHelp();
                return 0;
            }

            string sub = tl.Head;
            if (string.Equals(sub, "add"))
            {
                return Program.runConfigMcpAdd(tl.Tail);
            }
            if (string.Equals(sub, "list"))
            {
                return Program.runConfigMcpList(tl.Tail);
            }
            // Only the long form "--help" is accepted here, and only when it is last. Any other
            // word after "mcp" falls through, and the error message then names "mcp" instead of
            // the unrecognised subcommand.
            if (string.Equals(sub, "--help") && tl.Tail.IsEmpty)
            {
                Program.printConfigHelp();
                return 0;
            }
        }

        Console.WriteLine("Unknown config subcommand: " + h);
        Program.printConfigHelp();
        return 1;
    }

    /// <summary>
    /// Help wins over every other option, since hasHelp is checked before any extraction.
    /// </summary>
    internal static int runTransfer(FSharpList<string> args)
    {
        if (Program.hasHelp(args))
        {
            Program.printTransferHelp();
            return 0;
        }

        var rt = Program.tryExtractArg("--donor", args);
        var rest1 = rt.Item2;
        var donor = rt.Item1;
        var rt1 = Program.tryExtractArg("--checkpoint", rest1);
        var rest2 = rt1.Item2;
        var checkpoint = rt1.Item1;
        var rt2 = Program.tryExtractArg("--mapping", rest2);
        var rest3 = rt2.Item2;
        var mappingPath = rt2.Item1;
        var rt3 = Program.tryExtractArg("--filter", rest3);
        var rest4 = rt3.Item2;
        var filterModel = rt3.Item1;
        // --model-config is optional. The option is passed to loadModelConfig as it stands,
        // whether or not it holds a value.
        var rt4 = Program.tryExtractArg("--model-config", rest4);
        var mcPath = rt4.Item1;
        if (donor == null || checkpoint == null)
        {
            Console.WriteLine("Error: --donor and --checkpoint are required");
            Program.printTransferHelp();
            return 1;
        }

        string donor_val = donor.Value;
        string checkpoint_val = checkpoint.Value;

        // The donor may be either a file or a directory. The checkpoint path is not checked before
        // the transfer starts.
        if (!File.Exists(donor_val) && !Directory.Exists(donor_val))
        {
            Console.WriteLine("Error: Donor path not found: " + donor_val);
            return 2;
        }

        // The handler covers both loading the config and the transfer itself, so any exception
        // becomes code 3 with only its message printed.
        try
        {
            var mc_result = Config.loadModelConfig(mcPath);
            if (mc_result.IsError)
            {
                var je = (mc_result.ErrorValue);
                Console.WriteLine("Error loading model config: " + je);
                return 1;
            }

            // The whole config Result is passed on, not just its value, since it is known to be Ok
            // at this point.
            return Program.runTransfer(mappingPath, filterModel, donor_val, checkpoint_val, mc_result, null);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            return 3;
        }
    }

    /// <summary>
    /// Required options are checked in a fixed order (teacher, checkpoint, corpus, tokenizer). Only
    /// the first missing one is reported before returning 1.
    /// </summary>
    internal static int runDistill(FSharpList<string> args)
    {
        if (Program.hasHelp(args))
        {
            Program.printDistillHelp();
            return 0;
        }

        var rt = Program.tryExtractArg("--teacher", args);
        var teacher = rt.Item1;
        var rest1 = rt.Item2;
        var rt1 = Program.tryExtractArg("--checkpoint", rest1);
        var rest2 = rt1.Item2;
        var checkpoint = rt1.Item1;
        var rt2 = Program.tryExtractArg("--corpus", rest2);
        var rest3 = rt2.Item2;
        var corpus = rt2.Item1;
        var rt3 = Program.tryExtractArg("--tokenizer", rest3);
        var rest4 = rt3.Item2;
        var tokenizerFile = rt3.Item1;
        // The temperature, alpha and mode values stay as optional strings and are passed on
        // without parsing.
        var rt4 = Program.tryExtractArg("--temperature", rest4);
        var rest5 = rt4.Item2;
        var temperature = rt4.Item1;
        var rt5 = Program.tryExtractArg("--alpha", rest5);
        var rest6 = rt5.Item2;
        var alpha = rt5.Item1;
        var rt6 = Program.tryExtractArg("--mode", rest6);
        var rest7 = rt6.Item2;
        var modeArg = rt6.Item1;
        var rt7 = Program.tryExtractArg("--mapping", rest7);
        var rest8 = rt7.Item2;
        var mappingPath = rt7.Item1;
        var rt8 = Program.tryExtractArg("--model-config", rest8);
        var mcPath = rt8.Item1;
        if (teacher == null)
        {
            Console.WriteLine("Error: --teacher is required");
            Program.printDistillHelp();
            return 1;
        }
        if (checkpoint == null)
        {
            Console.WriteLine("Error: --checkpoint is required");
            Program.printDistillHelp();
            return 1;
        }
        if (corpus == null)
        {
            Console.WriteLine("Error: --corpus is required");
            Program.printDistillHelp();
            return 1;
        }
        if (tokenizerFile == null)
        {
            Console.WriteLine("Error: --tokenizer is required");
            Program.printDistillHelp();
            return 1;
        }

        string teacher_val = teacher.Value;
        string corpus_val = corpus.Value;
        string checkpoint_val = checkpoint.Value;
        string tokenizer_val = tokenizerFile.Value;

        // The teacher may be a file or a directory, but the corpus must be a regular file. Neither
        // the checkpoint nor the tokenizer path is checked here.
        if (!File.Exists(teacher_val) && !Directory.Exists(teacher_val))
        {
            Console.WriteLine("Error: Teacher model not found: " + teacher_val);
            return 2;
        }
        if (!File.Exists(corpus_val))
        {
            Console.WriteLine("Error: Corpus file not found: " + corpus_val);
            return 2;
        }

        try
        {
            // The model config is loaded only so that a load error stops the command with code 1.
            // The loaded value is not passed to distillCommand.
            var mc_result = Config.loadModelConfig(mcPath);
            if (mc_result.IsError)
            {
                var je = (mc_result.ErrorValue);
                Console.WriteLine("Error loading model config: " + je);
                return 1;
            }

            return Program.distillCommand(temperature, alpha, modeArg, mappingPath, teacher_val, checkpoint_val);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            return 3;
        }
    }

    /// <summary>
    /// Runs a merge described by a config file. The --dry-run flag is read as a boolean from
    /// tryExtractFlag.
    /// </summary>
    internal static int runMergeModels(FSharpList<string> args)
    {
        if (Program.hasHelp(args))
        {
            Program.printMergeModelsHelp();
            return 0;
        }

        var rt = Program.tryExtractArg("--config", args);
        var rest1 = rt.Item2;
        var configPath = rt.Item1;
        var rt1 = Program.tryExtractFlag("--dry-run", rest1);
        var dryRun = rt1.Item1;
        if (configPath == null)
        {
            Console.WriteLine("Error: --config is required");
            Program.printMergeModelsHelp();
            return 1;
        }
        string config_val = configPath.Value;
        // Unlike the other runners, this method has no exception handler. An exception from
        // loading the config or from RunMerge therefore leaves the method instead of becoming code
        // 3.
        var mc_result = Config.loadMergeConfig(config_val);
        if (mc_result.IsError)
        {
            var je = (mc_result.ErrorValue);
            Console.WriteLine("Error loading merge config: " + je);
            return 1;
        }
        // The loaded Result goes to RunMerge together with the dry-run flag.
        return Program.RunMerge(dryRun, mc_result);
    }

    /// <summary>
    /// Needs a checkpoint, a data file and an output location. The --samples and --model-config
    /// options are optional.
    /// </summary>
    internal static int runFisher(FSharpList<string> args)
    {
        if (Program.hasHelp(args))
        {
            Program.printFisherHelp();
            return 0;
        }

        var rt = Program.tryExtractArg("--checkpoint", args);
        var rest1 = rt.Item2;
        var checkpoint = rt.Item1;
        var rt1 = Program.tryExtractArg("--data", rest1);
        var rest2 = rt1.Item2;
        var dataPath = rt1.Item1;
        var rt2 = Program.tryExtractArg("--output", rest2);
        var rest3 = rt2.Item2;
        var output = rt2.Item1;
        var rt3 = Program.tryExtractArg("--samples", rest3);

        var rest4 = rt3.Item2;
        var samples = rt3.Item1;

        var rt4 = Program.tryExtractArg("--model-config", rest4);
        var mcPath = rt4.Item1;
        // Each missing required option prints its own message and the help text, then returns 1.
        // Checking stops at the first one missing.
        if (checkpoint == null)
        {
            Console.WriteLine("Error: --checkpoint is required");
            Program.printFisherHelp();
            return 1;
        }
        if (dataPath == null)
        {
            Console.WriteLine("Error: --data is required");
            Program.printFisherHelp();
            return 1;
        }
        if (output == null)
        {
            Console.WriteLine("Error: --output is required");
            Program.printFisherHelp();
            return 1;
        }

        string output_val = output.Value;
        string dataPath_val = dataPath.Value;
        string checkpoint_val = checkpoint.Value;

        // Here the checkpoint must be an existing directory, and the data an existing file. The
        // output path is not checked.
        if (!Directory.Exists(checkpoint_val))
        {
            Console.WriteLine("Error: Checkpoint directory not found: " + checkpoint_val);
            return 2;
        }
        if (!File.Exists(dataPath_val))
        {
            Console.WriteLine("Error: Data file not found: " + dataPath_val);
            return 2;
        }

        try
        {
            // Same pattern as the transfer command: a config load error gives code 1, and any
            // thrown exception gives code 3.
            var mc_result = Config.loadModelConfig(mcPath);
            if (mc_result.IsError)
            {
                var je = (mc_result.ErrorValue);
                Console.WriteLine("Error loading model config: " + je);
                return 1;
            }

            // The sample count is passed as the raw optional string without parsing, along with
            // the config Result and a null final argument.
            return Program.runFisher(samples, output_val, dataPath_val, checkpoint_val, mc_result, null);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            return 3;
        }
    }
}
