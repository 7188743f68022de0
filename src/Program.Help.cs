/*
 * Prints the command-line help of cyvivex to standard output: one top-level screen listing every
 * command, plus one screen per command or subcommand. Each method is a fixed run of
 * Console.WriteLine calls with no parameters, no shared state and no return value, so the methods
 * can be called in any order and any number of times. The methods only write text and never check
 * option values or end the program. The options and defaults a screen names are whatever its
 * strings say, so changing an option elsewhere means editing the matching lines here.
 */
using System;

namespace Cyvivex
{
    public static partial class Program
    {
        // ============================================================
        // Help text: each printer lists the options its parser reads
        // ============================================================

        internal static void printUsage()
        {
            // This is the top-level screen: a usage line, then one line per command with its name
            // padded to a sixteen-character column, then the global options. The usage line places
            // --observe before <command>, which is the order users are told to follow. A new
            // command needs a line in this list as well as a printer of its own.
            Console.WriteLine("Usage: cyvivex [--observe] <command> [options]");
            Console.WriteLine();
            Console.WriteLine("Commands:");
            Console.WriteLine("  tokenize        Train a BPE tokenizer from a folder of documents");
            Console.WriteLine("  ingest          Tokenize documents into a FUGE token corpus");
            Console.WriteLine("  compress        Compress a FUGE corpus with zstd");
            Console.WriteLine("  decompress      Decompress a .fuge.zst corpus");
            Console.WriteLine("  train           Train a model from a corpus");
            Console.WriteLine("  info            Show what a checkpoint holds");
            Console.WriteLine("  infer           Generate text from a checkpoint");
            Console.WriteLine("  sft             Supervised fine-tuning with LoRA");
            Console.WriteLine("  dpo             Direct preference optimization with LoRA");
            Console.WriteLine("  rl              Reinforcement learning with verifiable rewards");
            Console.WriteLine("  merge           Merge LoRA adapters into a checkpoint");
            Console.WriteLine("  merge-models    Merge several checkpoints from a merge config");
            Console.WriteLine("  transfer        Transfer weights from a donor model");
            Console.WriteLine("  distill         Validate knowledge distillation settings");
            Console.WriteLine("  fisher          Estimate diagonal Fisher information");
            Console.WriteLine("  prune           Prune heads or layers, recover and quantize");
            Console.WriteLine("  eval            Run a benchmark against a checkpoint");
            Console.WriteLine("  eval-quality    Score answers with NLP metrics, a judge and quality evaluators");
            Console.WriteLine("  export-package  Package a checkpoint and tokenizer for deployment");
            Console.WriteLine("  distributed     Export, import, script and validate distributed training");
            Console.WriteLine("  orchestrate     Split a task into subtasks and aggregate the answers");
            Console.WriteLine("  agent           Work a task with a backend model and MCP tools");
            Console.WriteLine("  config          Manage MCP server configuration");
            Console.WriteLine("  wordnet         WordNet statistics and lookups");
            Console.WriteLine();
            Console.WriteLine("Global options:");
            // Besides the flag, this line names two environment variables as other ways to switch
            // on export of logs, traces and metrics.
            Console.WriteLine("  --observe       Export logs, traces and metrics (also FUGUE_OBSERVE, OTEL_EXPORTER_OTLP_ENDPOINT)");
            Console.WriteLine();
            // This line sends users to the per-command screens, which are the printers below.
            Console.WriteLine("Run 'cyvivex <command> --help' for the options of a command.");
        }

        /// <summary>
        /// Every option of tokenize is marked required and none states a default, so the usage line
        /// and the list name the same three options. Descriptions start at a column padded by hand
        /// with spaces, so an added option needs the same padding to line up.
        /// </summary>
        internal static void printTokenizeHelp()
        {
            Console.WriteLine("Usage: cyvivex tokenize --input dir --output dir --vocab-size N");
            Console.WriteLine();
            Console.WriteLine("  --input dir       Folder of documents to train on (required)");
            Console.WriteLine("  --output dir      Folder the tokenizer is written to (required)");
            Console.WriteLine("  --vocab-size N    Vocabulary size (required)");
        }

        /// <summary>
        /// ingest has two usage forms. One tokenizes a folder into a corpus. The other takes
        /// --config alone, which the text says loads and prints a data mixture config instead. The
        /// stated --tokenizer default is a folder named tokenizer, so that default only finds a
        /// tokenizer written there by tokenize's --output.
        /// </summary>
        internal static void printIngestHelp()
        {
            Console.WriteLine("Usage: cyvivex ingest --input dir --output path [--tokenizer dir] [--compress]");
            Console.WriteLine("       cyvivex ingest --config mix.json");
            Console.WriteLine();
            Console.WriteLine("  --input dir       Folder of documents (required)");
            Console.WriteLine("  --output path     FUGE corpus to write (required)");
            Console.WriteLine("  --tokenizer dir   Tokenizer folder (default: tokenizer)");
            // The wording says the zstd file is written in addition to the FUGE corpus, not in its
            // place; compress does the same as a separate step.
            Console.WriteLine("  --compress        Also write the zstd-compressed corpus");
            Console.WriteLine("  --config path     Load and print a data mixture config instead");
        }

        /// <summary>
        /// Here is the stated output default worked through: --input data/corpus.fuge with no
        /// --output gives data/corpus.fuge.zst. The level range 1-22 and the default of 3 appear
        /// only as help text, and nothing in this method checks a value.
        /// </summary>
        internal static void printCompressHelp()
        {
            Console.WriteLine("Usage: cyvivex compress --input path [--output path] [--level N]");
            Console.WriteLine();
            Console.WriteLine("  --input path      FUGE corpus to compress (required)");
            Console.WriteLine("  --output path     Compressed file (default: input path + .zst)");
            Console.WriteLine("  --level N         zstd level 1-22 (default: 3)");
        }

        /// <summary>
        /// The stated default drops the .zst ending, so data/corpus.fuge.zst becomes
        /// data/corpus.fuge. A compress then decompress round trip using both defaults therefore
        /// lands back on the first path.
        /// </summary>
        internal static void printDecompressHelp()
        {
            Console.WriteLine("Usage: cyvivex decompress --input path [--output path]");
            Console.WriteLine();
            Console.WriteLine("  --input path      Compressed corpus (.fuge.zst) (required)");
            Console.WriteLine("  --output path     Decompressed file (default: input path without .zst)");
        }

        /// <summary>
        /// train's option names are padded to a 27-character column. The SWA, lookahead and SAM
        /// options are grouped by prefix. The last five memory options, --moment-quant through
        /// --vram-guard-gb, repeat word for word in sft, dpo and rl, so rewording one of them means
        /// editing all four printers.
        /// </summary>
        internal static void printTrainHelp()
        {
            Console.WriteLine("Usage: cyvivex train --corpus path --tokenizer dir [options]");
            Console.WriteLine();
            Console.WriteLine("  --corpus path              FUGE token corpus (required)");
            Console.WriteLine("  --tokenizer dir            Tokenizer folder (required)");
            Console.WriteLine("  --config path              Training config JSON");
            Console.WriteLine("  --model-config path        Model config JSON");
            Console.WriteLine("  --checkpoint-dir dir       Where checkpoints are written");
            // --resume takes no folder of its own; its description ties it to --checkpoint-dir, so
            // the two are given together.
            Console.WriteLine("  --resume                   Continue from the checkpoint in --checkpoint-dir");
            // The --offload and --gpu-layers pair also appears in infer's screen with the same
            // wording; the layer count is described only for the offloading case.
            Console.WriteLine("  --offload mode             Offload layers (cpu)");
            Console.WriteLine("  --gpu-layers N             Layers kept on the GPU when offloading");
            Console.WriteLine("  --optimizer name           Optimizer choice");
            Console.WriteLine("  --swa-start N              Stochastic weight averaging: first epoch");
            Console.WriteLine("  --swa-lr X                 Stochastic weight averaging: learning rate");
            Console.WriteLine("  --swa-anneal-epochs N      Stochastic weight averaging: anneal epochs");
            Console.WriteLine("  --lookahead-k N            Lookahead: steps between syncs");
            Console.WriteLine("  --lookahead-alpha X        Lookahead: interpolation factor");
            Console.WriteLine("  --sam-rho X                Sharpness-aware minimization radius");
            Console.WriteLine("  --sam-adaptive bool        Adaptive SAM");
            Console.WriteLine("  --moment-quant mode        Quantize optimizer moments");
            Console.WriteLine("  --ste                      Straight-through estimator");
            Console.WriteLine("  --grad-offload             Offload gradients to CPU");
            Console.WriteLine("  --flush-each-param         Flush each parameter after its update");
            Console.WriteLine("  --vram-guard-gb X          VRAM guard in GB");
        }

        /// <summary>
        /// info has a single required option, the checkpoint folder.
        /// </summary>
        internal static void printInfoHelp()
        {
            Console.WriteLine("Usage: cyvivex info --checkpoint dir");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir  Checkpoint folder (required)");
        }

        /// <summary>
        /// In --data the braces and quotes are part of the string, with each quote escaped as \",
        /// so the JSONL shape prints as {"messages": [...]}. --lora-targets lists four target sets
        /// and states qkv as the default.
        /// </summary>
        internal static void printSftHelp()
        {
            Console.WriteLine("Usage: cyvivex sft --checkpoint dir --data path --output dir [options]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir           Base checkpoint (required)");
            Console.WriteLine("  --data path                JSONL of {\"messages\": [...]} (required)");
            Console.WriteLine("  --output dir               Where adapters and metrics go (required)");
            Console.WriteLine("  --lora-rank N              LoRA rank");
            Console.WriteLine("  --lora-alpha X             LoRA alpha");
            Console.WriteLine("  --lora-targets set         qv, qkv, qkvo or all (default: qkv)");
            Console.WriteLine("  --lr X                     Learning rate");
            Console.WriteLine("  --batch-size N             Batch size");
            Console.WriteLine("  --epochs N                 Epochs");
            Console.WriteLine("  --max-seq-len N            Maximum sequence length");
            // Per this wording, built-in examples are used unless the flag is given. dpo and rl
            // carry the same flag, and dpo's text says pairs instead of examples.
            Console.WriteLine("  --no-builtin-data          Leave out the built-in examples");
            Console.WriteLine("  --augment                  Augment the data");
            Console.WriteLine("  --moment-quant mode        Quantize optimizer moments");
            Console.WriteLine("  --ste                      Straight-through estimator");
            Console.WriteLine("  --grad-offload             Offload gradients to CPU");
            Console.WriteLine("  --flush-each-param         Flush each parameter after its update");
            Console.WriteLine("  --vram-guard-gb X          VRAM guard in GB");
        }

        /// <summary>
        /// Each dpo record holds prompt, chosen and rejected. Compared with sft, this screen adds
        /// --beta and --include-empathy and leaves out --lora-alpha and --lora-targets.
        /// </summary>
        internal static void printDpoHelp()
        {
            Console.WriteLine("Usage: cyvivex dpo --checkpoint dir --data path --output dir [options]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir           Base checkpoint (required)");
            Console.WriteLine("  --data path                JSONL of {prompt, chosen, rejected} (required)");
            Console.WriteLine("  --output dir               Where adapters and metrics go (required)");
            Console.WriteLine("  --beta X                   DPO temperature");
            Console.WriteLine("  --lora-rank N              LoRA rank");
            Console.WriteLine("  --lr X                     Learning rate");
            Console.WriteLine("  --batch-size N             Batch size");
            Console.WriteLine("  --epochs N                 Epochs");
            Console.WriteLine("  --max-seq-len N            Maximum sequence length");
            Console.WriteLine("  --no-builtin-data          Leave out the built-in pairs");
            Console.WriteLine("  --include-empathy          Include the empathy pairs");
            Console.WriteLine("  --augment                  Augment the data");
            Console.WriteLine("  --moment-quant mode        Quantize optimizer moments");
            Console.WriteLine("  --ste                      Straight-through estimator");
            Console.WriteLine("  --grad-offload             Offload gradients to CPU");
            Console.WriteLine("  --flush-each-param         Flush each parameter after its update");
            Console.WriteLine("  --vram-guard-gb X          VRAM guard in GB");
        }

        /// <summary>
        /// rl records are question and answer pairs. Of the four training screens, rl is the only
        /// one listing sampling options (--temperature, --max-completion), an --algorithm choice
        /// and a --tokenizer folder. It has no --batch-size and lists --group-size, completions per
        /// prompt, instead.
        /// </summary>
        internal static void printRlHelp()
        {
            Console.WriteLine("Usage: cyvivex rl --checkpoint dir --data path --output dir [options]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir           Base checkpoint (required)");
            Console.WriteLine("  --data path                JSONL of {question, answer} (required)");
            Console.WriteLine("  --output dir               Where adapters and metrics go (required)");
            Console.WriteLine("  --algorithm name           RL algorithm");
            Console.WriteLine("  --group-size N             Completions per prompt");
            Console.WriteLine("  --clip-epsilon X           Policy ratio clip");
            Console.WriteLine("  --kl-coeff X               KL penalty coefficient");
            Console.WriteLine("  --lora-rank N              LoRA rank");
            Console.WriteLine("  --lr X                     Learning rate");
            Console.WriteLine("  --epochs N                 Epochs");
            Console.WriteLine("  --max-seq-len N            Maximum sequence length");
            Console.WriteLine("  --max-completion N         Maximum completion tokens");
            Console.WriteLine("  --temperature X            Sampling temperature");
            Console.WriteLine("  --tokenizer dir            Tokenizer folder");
            Console.WriteLine("  --no-builtin-data          Leave out the built-in examples");
            Console.WriteLine("  --moment-quant mode        Quantize optimizer moments");
            Console.WriteLine("  --ste                      Straight-through estimator");
            Console.WriteLine("  --grad-offload             Offload gradients to CPU");
            Console.WriteLine("  --flush-each-param         Flush each parameter after its update");
            Console.WriteLine("  --vram-guard-gb X          VRAM guard in GB");
        }

        /// <summary>
        /// merge takes two required folders: the fine-tuned checkpoint holding LoRA adapters and
        /// the merged result.
        /// </summary>
        internal static void printMergeHelp()
        {
            Console.WriteLine("Usage: cyvivex merge --checkpoint dir --output dir");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir  Fine-tuned checkpoint with LoRA adapters (required)");
            Console.WriteLine("  --output dir      Merged checkpoint (required)");
        }

        /// <summary>
        /// The merge config is described as naming base, donors, method and output. With --dry-run
        /// the text promises a printed plan and no files written.
        /// </summary>
        internal static void printMergeModelsHelp()
        {
            Console.WriteLine("Usage: cyvivex merge-models --config merge.json [--dry-run]");
            Console.WriteLine();
            Console.WriteLine("  --config path     Merge config: base, donors, method, output (required)");
            Console.WriteLine("  --dry-run         Print the plan and write nothing");
        }

        /// <summary>
        /// This is the top screen of config, listing the two mcp subcommands; add and list each
        /// have their own printer below.
        /// </summary>
        internal static void printConfigHelp()
        {
            Console.WriteLine("Usage: cyvivex config mcp <add|list> [options]");
            Console.WriteLine();
            Console.WriteLine("  mcp add           Add an MCP server");
            Console.WriteLine("  mcp list          List the configured MCP servers");
        }

        /// <summary>
        /// In the usage line the parentheses and bar mark --command and --url as alternatives. A
        /// stdio server gives a command with optional --args, and an HTTP server gives a URL.
        /// --args is one comma-separated value, so a,b stands for two arguments.
        /// </summary>
        internal static void printConfigMcpAddHelp()
        {
            Console.WriteLine("Usage: cyvivex config mcp add --name name (--command cmd [--args a,b] | --url url) [--timeout N] [--config path]");
            Console.WriteLine();
            Console.WriteLine("  --name name       Server name (required)");
            Console.WriteLine("  --command cmd     Command of a stdio server");
            Console.WriteLine("  --args a,b        Comma-separated arguments of the command");
            Console.WriteLine("  --url url         URL of an HTTP server (instead of --command)");
            Console.WriteLine("  --timeout N       Timeout in seconds");
            Console.WriteLine("  --config path     MCP config file");
        }

        /// <summary>
        /// list takes only the optional config file path.
        /// </summary>
        internal static void printConfigMcpListHelp()
        {
            Console.WriteLine("Usage: cyvivex config mcp list [--config path]");
            Console.WriteLine();
            Console.WriteLine("  --config path     MCP config file");
        }

        /// <summary>
        /// The stats and lookup forms share one option list. --tokenizer is marked as applying to
        /// stats only, and lookup takes the word as a positional argument after the options.
        /// </summary>
        internal static void printWordnetHelp()
        {
            Console.WriteLine("Usage: cyvivex wordnet stats --data dir [--fi path] [--tokenizer dir]");
            Console.WriteLine("       cyvivex wordnet lookup --data dir [--fi path] <word>");
            Console.WriteLine();
            Console.WriteLine("  --data dir        WordNet WNDB folder (data.noun, index.noun, ...) (required)");
            Console.WriteLine("  --fi path         Finnish lemma file");
            Console.WriteLine("  --tokenizer dir   Tokenizer folder for coverage statistics (stats)");
        }

        /// <summary>
        /// --mapping names three key mappings, the same three that distill's --mapping lists. With
        /// --filter, only keys beginning with one of the comma-separated prefixes are transferred.
        /// The last option is longer than this screen's 18-character column, so its line carries
        /// its own two-space gap.
        /// </summary>
        internal static void printTransferHelp()
        {
            Console.WriteLine("Usage: cyvivex transfer --donor path --checkpoint dir [--mapping name] [--filter prefixes] [--model-config path]");
            Console.WriteLine();
            Console.WriteLine("  --donor path      Donor safetensors file or sharded folder (required)");
            Console.WriteLine("  --checkpoint dir  Checkpoint that receives the weights (required)");
            Console.WriteLine("  --mapping name    Donor key mapping: llama3, phi3, deepseek-v3");
            Console.WriteLine("  --filter prefixes Only transfer keys starting with these comma-separated prefixes");
            Console.WriteLine("  --model-config path  Model config JSON");
        }

        /// <summary>
        /// Four options are required here. Three stated defaults follow them: temperature 4.0,
        /// alpha 0.5 and mode sequence, where mode is one of sequence, token or reverse-kld.
        /// </summary>
        internal static void printDistillHelp()
        {
            Console.WriteLine("Usage: cyvivex distill --teacher path --checkpoint dir --corpus path --tokenizer dir [options]");
            Console.WriteLine();
            Console.WriteLine("  --teacher path    Teacher model (required)");
            Console.WriteLine("  --checkpoint dir  Student checkpoint (required)");
            Console.WriteLine("  --corpus path     Training corpus (required)");
            Console.WriteLine("  --tokenizer dir   Tokenizer folder (required)");
            Console.WriteLine("  --temperature X   Distillation temperature (default: 4.0)");
            Console.WriteLine("  --alpha X         Distillation loss weight (default: 0.5)");
            Console.WriteLine("  --mode name       sequence, token or reverse-kld (default: sequence)");
            Console.WriteLine("  --mapping name    Teacher key mapping: llama3, phi3, deepseek-v3");
            Console.WriteLine("  --model-config path  Model config JSON");
        }

        /// <summary>
        /// --samples states a default of 100. The file written to --output is the kind prune's
        /// --fisher expects when --criterion fisher is chosen.
        /// </summary>
        internal static void printFisherHelp()
        {
            Console.WriteLine("Usage: cyvivex fisher --checkpoint dir --data path --output path [--samples N] [--model-config path]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir  Checkpoint (required)");
            Console.WriteLine("  --data path       FUGE corpus to estimate on (required)");
            Console.WriteLine("  --output path     Fisher information file (required)");
            Console.WriteLine("  --samples N       Number of samples (default: 100)");
            Console.WriteLine("  --model-config path  Model config JSON");
        }

        /// <summary>
        /// This is the top screen of distributed, naming four subcommands; each has its own printer
        /// below, in the same order.
        /// </summary>
        internal static void printDistributedHelp()
        {
            Console.WriteLine("Usage: cyvivex distributed <export|import|generate-script|validate> [options]");
            Console.WriteLine();
            Console.WriteLine("  export            Export a checkpoint for distributed training");
            Console.WriteLine("  import            Import trained weights into a checkpoint");
            Console.WriteLine("  generate-script   Write a torchrun training script");
            Console.WriteLine("  validate          Check an export against a model config");
        }

        /// <summary>
        /// export needs the checkpoint and an output folder; the training config is optional.
        /// </summary>
        internal static void printDistributedExportHelp()
        {
            Console.WriteLine("Usage: cyvivex distributed export --checkpoint path --output path [--config config.json]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint path Checkpoint to export (required)");
            Console.WriteLine("  --output path     Export folder (required)");
            Console.WriteLine("  --config path     Training config JSON");
        }

        /// <summary>
        /// import runs the other way from export: a folder of trained weights goes in and a
        /// checkpoint is written.
        /// </summary>
        internal static void printDistributedImportHelp()
        {
            Console.WriteLine("Usage: cyvivex distributed import --trained-dir path --checkpoint path [--model-config config.json]");
            Console.WriteLine();
            Console.WriteLine("  --trained-dir path  Folder of trained weights (required)");
            Console.WriteLine("  --checkpoint path   Checkpoint to write (required)");
            Console.WriteLine("  --model-config path Model config JSON");
        }

        /// <summary>
        /// The script written to --output is described as a torchrun training script for the given
        /// checkpoint.
        /// </summary>
        internal static void printDistributedGenerateScriptHelp()
        {
            Console.WriteLine("Usage: cyvivex distributed generate-script --checkpoint path --output path [--config config.json]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint path Checkpoint (required)");
            Console.WriteLine("  --output path     Script to write (required)");
            Console.WriteLine("  --config path     Training config JSON");
        }

        /// <summary>
        /// validate checks an export folder, which is the --output of distributed export, against
        /// an optional model config.
        /// </summary>
        internal static void printDistributedValidateHelp()
        {
            Console.WriteLine("Usage: cyvivex distributed validate --export-dir path [--model-config config.json]");
            Console.WriteLine();
            Console.WriteLine("  --export-dir path   Export folder (required)");
            Console.WriteLine("  --model-config path Model config JSON");
        }

        /// <summary>
        /// Only --task is marked required. A local --checkpoint and the --endpoint, --api-key and
        /// --model trio are listed side by side, and neither is marked required. --state-dir and
        /// --resume pair up, since saved progress is what lets a rerun skip finished subtasks.
        /// </summary>
        internal static void printOrchestrateHelp()
        {
            Console.WriteLine("Usage: cyvivex orchestrate --task text [options]");
            Console.WriteLine();
            Console.WriteLine("  --task text       Task to split and work (required)");
            Console.WriteLine("  --strategy name   concatenate, summarize, selectbest or merge (default: concatenate)");
            Console.WriteLine("  --checkpoint path Local checkpoint");
            Console.WriteLine("  --endpoint url    OpenAI-compatible endpoint");
            Console.WriteLine("  --api-key key     API key");
            Console.WriteLine("  --model name      Model name");
            Console.WriteLine("  --max-tokens N    Maximum tokens per answer");
            Console.WriteLine("  --dry-run         Print the plan without calling the backend");
            Console.WriteLine("  --state-dir path  Folder for saved progress");
            Console.WriteLine("  --resume          Skip the subtasks already finished");
        }

        /// <summary>
        /// --targets has two forms: heads:N, or layers: with a comma list, so layers:2,5 names two
        /// layers. --fisher is described as used only with --criterion fisher. The recovery options
        /// (--epochs, --lr, --data) come before the quantization ones (--quantize, --quant-type,
        /// --block-size, --double-quant).
        /// </summary>
        internal static void printPruneHelp()
        {
            Console.WriteLine("Usage: cyvivex prune --checkpoint dir --output dir --targets spec [options]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir     Checkpoint to prune (required)");
            Console.WriteLine("  --output dir         Pruned checkpoint (required)");
            Console.WriteLine("  --targets spec       heads:N or layers:a,b,... (required)");
            Console.WriteLine("  --criterion name     magnitude or fisher (default: magnitude)");
            Console.WriteLine("  --fisher path        Fisher information file (with --criterion fisher)");
            Console.WriteLine("  --epochs N           Recovery epochs");
            Console.WriteLine("  --lr X               Recovery learning rate");
            Console.WriteLine("  --data path          Recovery data");
            Console.WriteLine("  --tokenizer dir      Tokenizer folder");
            Console.WriteLine("  --batch-size N       Batch size");
            Console.WriteLine("  --max-seq-len N      Maximum sequence length");
            Console.WriteLine("  --lora               Recover with LoRA");
            Console.WriteLine("  --lora-rank N        LoRA rank");
            Console.WriteLine("  --quantize           Quantize after pruning");
            Console.WriteLine("  --quant-type name    nf4 or fp4 (default: nf4)");
            Console.WriteLine("  --block-size N       Quantization block size (default: 64)");
            Console.WriteLine("  --double-quant       Quantize the quantization constants");
            Console.WriteLine("  --model-config path  Model config JSON");
            Console.WriteLine("  --benchmark          Benchmark before and after");
        }

        /// <summary>
        /// --benchmark names eight suites. --compare takes comma-separated checkpoints, so a,b
        /// means two. --report accepts json, html or both, and no default is stated.
        /// </summary>
        internal static void printEvalHelp()
        {
            Console.WriteLine("Usage: cyvivex eval --benchmark name --checkpoint dir --tokenizer dir [options]");
            Console.WriteLine();
            Console.WriteLine("  --benchmark name  mmlu, hellaswag, arc-challenge, winogrande, piqa, truthfulqa, gsm8k, humaneval (required)");
            Console.WriteLine("  --checkpoint dir  Checkpoint (required)");
            Console.WriteLine("  --tokenizer dir   Tokenizer folder (required)");
            Console.WriteLine("  --few-shot N      Few-shot examples");
            Console.WriteLine("  --batch-size N    Batch size");
            Console.WriteLine("  --samples N       Number of items");
            Console.WriteLine("  --output dir      Results folder");
            Console.WriteLine("  --cache-dir dir   Benchmark data cache");
            Console.WriteLine("  --split name      Data split");
            Console.WriteLine("  --perplexity      Also compute perplexity");
            Console.WriteLine("  --compare a,b     Checkpoints to compare side by side");
            Console.WriteLine("  --report fmt      Write the reports: json, html or both");
        }

        /// <summary>
        /// The usage line marks --nlp, --judge and --quality as alternatives. Unlike eval's
        /// --report, this screen states both as the default.
        /// </summary>
        internal static void printEvalQualityHelp()
        {
            Console.WriteLine("Usage: cyvivex eval-quality --input samples.jsonl (--nlp | --judge dims | --quality evals) [options]");
            Console.WriteLine();
            Console.WriteLine("  --input path      JSONL evaluation samples (required)");
            Console.WriteLine("  --nlp             NLP scores against the reference");
            Console.WriteLine("  --judge dims      LLM judge dimensions");
            Console.WriteLine("  --quality evals   Quality evaluators");
            Console.WriteLine("  --endpoint url    OpenAI-compatible endpoint");
            Console.WriteLine("  --api-key key     API key");
            Console.WriteLine("  --model name      Model name");
            Console.WriteLine("  --report fmt      Reports written: json, html or both (default both)");
            Console.WriteLine("  --gate X          Quality gate threshold");
        }

        /// <summary>
        /// infer has the longest option list, padded to a 23-character column. --prompt is required
        /// unless --interactive is given. --prefix and --suffix belong to fill-in-the-middle mode,
        /// and --onnx-model goes with --backend onnx, while leaving --backend out selects
        /// TorchSharp.
        /// </summary>
        internal static void printInferHelp()
        {
            Console.WriteLine("Usage: cyvivex infer --checkpoint dir --tokenizer dir (--prompt text | --interactive) [options]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir       Checkpoint (required)");
            Console.WriteLine("  --tokenizer dir        Tokenizer folder (required)");
            Console.WriteLine("  --prompt text          Prompt (required unless --interactive)");
            Console.WriteLine("  --interactive          Read prompts from standard input");
            Console.WriteLine("  --max-tokens N         Tokens to generate");
            Console.WriteLine("  --temperature X        Sampling temperature");
            Console.WriteLine("  --top-k N              Top-k sampling");
            Console.WriteLine("  --top-p X              Top-p sampling");
            Console.WriteLine("  --mode name            completion or fim");
            Console.WriteLine("  --prefix text          Fill-in-the-middle prefix");
            Console.WriteLine("  --suffix text          Fill-in-the-middle suffix");
            Console.WriteLine("  --output path          Write the result to a file");
            Console.WriteLine("  --confidence           Show confidence signals");
            Console.WriteLine("  --sentiment            Show user sentiment signals");
            Console.WriteLine("  --thinking             Thinking mode");
            Console.WriteLine("  --verify               Verify the answer");
            Console.WriteLine("  --verify-passes N      Verification passes");
            Console.WriteLine("  --verify-threshold X   Verification threshold");
            Console.WriteLine("  --offload mode         Offload layers (cpu)");
            Console.WriteLine("  --gpu-layers N         Layers kept on the GPU when offloading");
            Console.WriteLine("  --backend name         onnx (omit for TorchSharp)");
            Console.WriteLine("  --onnx-model path      ONNX model (with --backend onnx)");
            // Here --benchmark is a flag that prints generation speed. In eval the same name picks
            // a suite, and in prune it benchmarks before and after, so the option's meaning
            // depends on the command.
            Console.WriteLine("  --benchmark            Print generation speed");
            Console.WriteLine("  --search               Allow web search through MCP");
            Console.WriteLine("  --max-searches N       Maximum searches");
            Console.WriteLine("  --mmap                 Load weights memory-mapped");
        }

        /// <summary>
        /// The task is the trailing words after the options, as &lt;task...&gt; shows. The stated
        /// endpoint default is the CYVIVEX_OPENAI_ENDPOINT environment variable. Here
        /// --max-searches caps tool calls, while infer's caps searches.
        /// </summary>
        internal static void printAgentHelp()
        {
            Console.WriteLine("Usage: cyvivex agent [options] <task...>");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir  Local checkpoint (with --tokenizer)");
            Console.WriteLine("  --tokenizer dir   Tokenizer folder");
            Console.WriteLine("  --max-searches N  Maximum tool calls");
            Console.WriteLine("  --endpoint url    OpenAI-compatible endpoint (default: CYVIVEX_OPENAI_ENDPOINT)");
            Console.WriteLine("  --api-key key     API key");
            Console.WriteLine("  --model name      Model name");
            Console.WriteLine("  --mcp-config path MCP config file");
            Console.WriteLine("  --state-dir dir   Folder for the saved session");
            Console.WriteLine("  --resume          Continue the saved session");
        }

        /// <summary>
        /// --onnx takes a mode naming the precision of the extra ONNX export: float32, float16 or
        /// int8. --include-optimizer adds the optimizer state to the package.
        /// </summary>
        internal static void printExportPackageHelp()
        {
            Console.WriteLine("Usage: cyvivex export-package --checkpoint dir --tokenizer dir --output dir [--include-optimizer] [--onnx mode]");
            Console.WriteLine();
            Console.WriteLine("  --checkpoint dir     Checkpoint (required)");
            Console.WriteLine("  --tokenizer dir      Tokenizer folder (required)");
            Console.WriteLine("  --output dir         Package folder (required)");
            Console.WriteLine("  --include-optimizer  Include the optimizer state");
            Console.WriteLine("  --onnx mode          Also export an ONNX model (float32, float16 or int8)");
        }
    }
}
