/*
 * Parses the command line and hands it to one handler per command word, returning that handler's
 * exit code as the process's; compress is handled here and its arguments are checked before
 * RunCompressCorpus runs. Main first takes out the global --observe flag, then keeps the scope
 * from initializeLogging open for the whole command, so it is disposed on every return path. Each
 * tryExtractArg call removes one option and returns the remaining list, which the next call
 * searches.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Program
    {
        // ============================================================
        // Command: compress
        // ============================================================

        internal static int runCompress(FSharpList<string> args)
        {
            // Help is checked before any option is parsed, so --help wins even when --input is
            // missing or the file does not exist.
            if (hasHelp(args)) {
                printCompressHelp();
                return ExitSuccess; }
            // Each extraction searches only the list left by the one before; the remainder after
            // --level is discarded, so unrecognised extra words are ignored rather than rejected.
            var (inputOpt, argsAfterInput) = tryExtractArg("--input", args);
            var (outputOpt, argsAfterOutput) = tryExtractArg("--output", argsAfterInput);
            var (levelOpt, _) = tryExtractArg("--level", argsAfterOutput);

            // An absent F# option is None, which is null here.
            if (inputOpt == null) {
                Console.WriteLine("Error: --input is required");
                printCompressHelp();
                return ExitInvalidArgs;
            }

            var inputPath = inputOpt.Value;
            // The input file is checked here, so a missing file is reported with ExitFileNotFound
            // before any compression work starts; --output and --level are passed on unchecked.
            if (!File.Exists(inputPath)) {
                Console.WriteLine($"Error: input file not found: {inputPath}");
                return ExitFileNotFound;
            }

            return RunCompressCorpus(outputOpt, levelOpt, inputPath);
        }

        // ============================================================
        // Entry point
        // ============================================================

        /// Dispatches on the first word. The global --observe flag is taken out of the arguments
        /// wherever it stands and handed to initializeLogging; the command's exit code is the
        /// process's.
        public static int Main(string[] argv)
        {
            // --observe is removed before the command word is read, so "--observe train" and
            // "train --observe" both dispatch to train.
            var (observe, args) = tryExtractFlag("--observe", ListModule.OfArray(argv));
            using (initializeLogging(observe))
            {
                // Help is recognised only as the first word; after a command word it is left to
                // that command's own parser.
                if (args.IsEmpty || args.Head == "--help" || args.Head == "-h") {
                    printUsage();
                    return ExitSuccess; }
                // Each handler receives only the arguments after the command word.
                var rest = args.Tail;
                switch (args.Head)
                {
                    case "tokenize": return runTokenize(rest);
                    case "ingest": return runIngest(rest);
                    case "train": return runTrain(rest);
                    case "info": return runInfo(rest);
                    case "sft": return runSft(rest);
                    case "dpo": return runDpo(rest);
                    case "rl": return runRl(rest);
                    case "merge": return runMerge(rest);
                    case "config": return runConfig(rest);
                    case "wordnet": return runWordnet(rest);
                    case "transfer": return runTransfer(rest);
                    case "distill": return runDistill(rest);
                    case "merge-models": return runMergeModels(rest);
                    case "fisher": return runFisher(rest);
                    case "distributed": return runDistributed(rest);
                    case "decompress": return runDecompress(rest);
                    case "compress": return runCompress(rest);
                    case "orchestrate": return runOrchestrate(rest);
                    case "prune": return runPrune(rest);
                    case "eval": return runEval(rest);
                    case "eval-quality": return runEvalQuality(rest);
                    case "agent": return runAgent(rest);
                    case "export-package": return runExportPackage(rest);
                    case "infer": return runInfer(rest);
                    // Command words match exactly and case-sensitively, so "Train" ends up here.
                    default:
                        Console.WriteLine($"Error: unknown command: {args.Head}");
                        printUsage();
                        return ExitInvalidArgs;
                }
            }
        }
    }
}
