/*
 * Parses command-line tokens for three commands: info, SFT and DPO. Each runner either prints
 * help, reports an error and returns an exit code, or hands the extracted values to checkpoint
 * printing or to runSftImpl and runDpoImpl. Options are pulled out one at a time. Each
 * tryExtractArg or tryExtractFlag call receives the remainder list returned by the call before it,
 * and a null result means the option was not given. Exit codes follow one scheme throughout: 0 for
 * success or help, 1 for missing or invalid arguments, 2 for missing paths or a failure while
 * reading the checkpoint.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Program
    {
        //
        //  Command runners
        //

        internal static int runInfo(FSharpList<string> args)
        {
            // Help is checked before any validation, so asking for help succeeds even when
            // required options are absent.
            if (hasHelp(args))
            {
                printInfoHelp();
                return 0;
            }

            // Only --checkpoint is read and the remainder list is dropped, so any other tokens are
            // neither used nor reported.
            var (checkpoint, _) = tryExtractArg("--checkpoint", args);

            if (checkpoint == null)
            {
                Console.WriteLine("Error: --checkpoint is required");
                printInfoHelp();
                return 1;
            }

            string path = checkpoint.Value;
            // The checkpoint must be an existing directory; a regular file at that path also fails
            // here with exit code 2.
            if (!Directory.Exists(path))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {path}");
                return 2;
            }

            // Any exception raised while printing the checkpoint is reduced to its message and
            // mapped to exit code 2, the same code as a missing directory.
            try
            {
                Checkpoint.printCheckpointInfo(path);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading checkpoint: {ex.Message}");
                return 2;
            }
        }

        /// <summary>
        /// Validates and collects SFT options, resolves the LoRA target list, checks both input
        /// paths, then delegates to runSftImpl. The numeric options are forwarded as they were
        /// extracted, without parsing here.
        /// </summary>
        internal static int runSft(FSharpList<string> args)
        {
            if (hasHelp(args))
            {
                printSftHelp();
                return 0;
            }

            // Each later extraction searches the remainder returned by the previous one, so the
            // whole chain must keep passing restSft forward.
            var (checkpoint, restSft) = tryExtractArg("--checkpoint", args);
            (var dataSft, restSft) = tryExtractArg("--data", restSft);
            (var output, restSft) = tryExtractArg("--output", restSft);
            // LoRA adapter shape
            (var loraRankArg, restSft) = tryExtractArg("--lora-rank", restSft);
            (var loraAlphaArg, restSft) = tryExtractArg("--lora-alpha", restSft);
            (var loraTargetsArg, restSft) = tryExtractArg("--lora-targets", restSft);
            // Optimizer + schedule
            (var lrArg, restSft) = tryExtractArg("--lr", restSft);
            (var batchSizeArg, restSft) = tryExtractArg("--batch-size", restSft);
            (var epochsArg, restSft) = tryExtractArg("--epochs", restSft);
            (var maxSeqLenArg, restSft) = tryExtractArg("--max-seq-len", restSft);
            // Data source + augmentation
            (var noBuiltin, restSft) = tryExtractFlag("--no-builtin-data", restSft);
            (var augment, restSft) = tryExtractFlag("--augment", restSft);
            // Training efficiency
            (var momentQuantArg, restSft) = tryExtractArg("--moment-quant", restSft);
            (var ste, restSft) = tryExtractFlag("--ste", restSft);
            (var gradOffload, restSft) = tryExtractFlag("--grad-offload", restSft);
            (var flushEachParam, restSft) = tryExtractFlag("--flush-each-param", restSft);
            // This is the last extraction, so its remainder is discarded and leftover tokens are
            // silently ignored.
            var (vramGuardGb, _) = tryExtractArg("--vram-guard-gb", restSft);

            // Required options are checked in order (checkpoint, data, output), and only the first
            // missing one is reported before the help text is printed.
            if (checkpoint == null)
            {
                Console.WriteLine("Error: --checkpoint is required");
                printSftHelp();
                return 1;
            }
            if (dataSft == null)
            {
                Console.WriteLine("Error: --data is required");
                printSftHelp();
                return 1;
            }
            if (output == null)
            {
                Console.WriteLine("Error: --output is required");
                printSftHelp();
                return 1;
            }

            // Unwrapping the options is only reached once the three null checks above have passed.
            string outPath = output.Value;
            string dataPath = dataSft.Value;
            string ckptPath = checkpoint.Value;

            // Resolve LoRA targets. An unknown name is treated as a hard
            // error rather than silently defaulted.
            FSharpResult<FSharpList<Types.LoraTarget>, string> loraTargetsResult =
                loraTargetsArg != null
                    ? Config.parseLoraTargets(loraTargetsArg.Value)
                    : FSharpResult<FSharpList<Types.LoraTarget>, string>.NewOk(
                        FSharpList<Types.LoraTarget>.Cons(Types.LoraTarget.QueryProjection,
                        FSharpList<Types.LoraTarget>.Cons(Types.LoraTarget.KeyProjection,
                        FSharpList<Types.LoraTarget>.Cons(Types.LoraTarget.ValueProjection,
                        FSharpList<Types.LoraTarget>.Empty))));

            // A target-parse error returns 1 without printing help. Because it runs before the
            // filesystem checks, a bad --lora-targets value is reported even if the paths are also
            // wrong.
            if (loraTargetsResult.IsError)
            {
                Console.WriteLine($"Error: {loraTargetsResult.ErrorValue}");
                return 1;
            }

            // Without --lora-targets this list holds the query, key and value projections, in that
            // order.
            FSharpList<Types.LoraTarget> targets = loraTargetsResult.ResultValue;

            // The checkpoint must be a directory while the data path must be a file, so passing a
            // folder as --data fails with exit code 2.
            if (!Directory.Exists(ckptPath))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {ckptPath}");
                return 2;
            }
            if (!File.Exists(dataPath))
            {
                Console.WriteLine($"Error: data file not found: {dataPath}");
                return 2;
            }

            // Only the LoRA targets and the three paths are resolved at this point; every other
            // option reaches runSftImpl exactly as extracted.
            return runSftImpl(
                loraRankArg,
                loraAlphaArg,
                lrArg,
                batchSizeArg,
                epochsArg,
                maxSeqLenArg,
                noBuiltin,
                augment,
                momentQuantArg,
                ste,
                gradOffload,
                flushEachParam,
                vramGuardGb,
                outPath,
                dataPath,
                ckptPath,
                targets);
        }

        /// <summary>
        /// Follows the same flow as runSft but also reads --beta, takes no LoRA alpha or target
        /// options, and has no parse step between the required-option checks and the path checks.
        /// </summary>
        internal static int runDpo(FSharpList<string> args)
        {
            if (hasHelp(args))
            {
                printDpoHelp();
                return 0;
            }

            // The chain of extractions threads restDpo forward in the same way restSft is threaded
            // in runSft.
            var (checkpoint, restDpo) = tryExtractArg("--checkpoint", args);
            (var dataDpo, restDpo) = tryExtractArg("--data", restDpo);
            (var output, restDpo) = tryExtractArg("--output", restDpo);
            (var beta, restDpo) = tryExtractArg("--beta", restDpo);
            (var loraRankArg, restDpo) = tryExtractArg("--lora-rank", restDpo);
            (var lrArg, restDpo) = tryExtractArg("--lr", restDpo);
            (var batchSizeArg, restDpo) = tryExtractArg("--batch-size", restDpo);
            (var epochsArg, restDpo) = tryExtractArg("--epochs", restDpo);
            (var maxSeqLenArg, restDpo) = tryExtractArg("--max-seq-len", restDpo);
            // Data source + augmentation
            (var noBuiltin, restDpo) = tryExtractFlag("--no-builtin-data", restDpo);
            (_, restDpo) = tryExtractFlag("--include-empathy", restDpo);
            (var augment, restDpo) = tryExtractFlag("--augment", restDpo);
            // Training efficiency
            (var momentQuantArg, restDpo) = tryExtractArg("--moment-quant", restDpo);
            (var ste, restDpo) = tryExtractFlag("--ste", restDpo);
            (var gradOffload, restDpo) = tryExtractFlag("--grad-offload", restDpo);
            (var flushEachParam, restDpo) = tryExtractFlag("--flush-each-param", restDpo);
            // The final remainder is dropped here, so unrecognised DPO tokens produce no error.
            var (vramGuardGb, _) = tryExtractArg("--vram-guard-gb", restDpo);

            // As in runSft, only the first missing required option among checkpoint, data and
            // output is reported.
            if (checkpoint == null)
            {
                Console.WriteLine("Error: --checkpoint is required");
                printDpoHelp();
                return 1;
            }
            if (dataDpo == null)
            {
                Console.WriteLine("Error: --data is required");
                printDpoHelp();
                return 1;
            }
            if (output == null)
            {
                Console.WriteLine("Error: --output is required");
                printDpoHelp();
                return 1;
            }

            string outPath = output.Value;
            string dataPath = dataDpo.Value;
            string ckptPath = checkpoint.Value;

            // Path checks come straight after the required-option checks because DPO has no target
            // list to resolve.
            if (!Directory.Exists(ckptPath))
            {
                Console.WriteLine($"Error: checkpoint directory not found: {ckptPath}");
                return 2;
            }
            if (!File.Exists(dataPath))
            {
                Console.WriteLine($"Error: data file not found: {dataPath}");
                return 2;
            }

            // Beta and the other tuning options are forwarded unparsed to runDpoImpl, together
            // with the three resolved paths.
            return runDpoImpl(
                beta,
                loraRankArg,
                lrArg,
                batchSizeArg,
                epochsArg,
                maxSeqLenArg,
                noBuiltin,
                augment,
                momentQuantArg,
                ste,
                gradOffload,
                flushEachParam,
                vramGuardGb,
                outPath,
                dataPath,
                ckptPath);
        }
    }
}
