/*
 * Holds the program's shared static data: three natural-language entries with stop-word sets,
 * lookup tables and key sets built from KnownNaturalLanguages, a file-extension-to-language table
 * with code, markup and supported extension sets, and named presets for model, training,
 * fine-tuning, generation, quantization, eviction, offload, parallelism, LoRA and multimodal
 * settings. The global usings make System, the collection and task namespaces, the tokenizer
 * library, F# core and the members of Cyvivex.Types visible in every file of the project. Every
 * field is static readonly and is initialized once, in the order written, when the class is first
 * used. Fields read from TrainingConfigs, LoraConfigs, KnownNaturalLanguages and KnownExtensions,
 * so those types are initialized as they are read. Most training-style presets copy fields from
 * TrainingConfigs.defaultPretrain or devPretrain, so a change there reaches every preset that
 * copies it.
 */
global using global::System;
global using global::System.Collections.Generic;
global using global::System.Linq;
global using global::System.Threading.Tasks;
global using static global::Cyvivex.Types;
global using global::Microsoft.ML.Tokenizers;
global using global::Microsoft.FSharp.Core;
namespace Cyvivex.StartupCode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Static container; nothing here is mutable after type initialization, and the F# list and set
    /// values it stores are themselves immutable.
    /// </summary>
    internal static class Types
    {
        /// <summary>
        /// Each entry pairs a short code, a display name, an integer, a tag string and a set of
        /// lowercase stop words. The three integers are distinct (560, 561, 562), as are the tags,
        /// so tables keyed on either stay one-to-one. Set membership is an exact string comparison,
        /// so text must be lowercased before it is checked against these words. Some words belong
        /// to more than one set ("on" and "he" to English and Finnish, "en" and "se" to Finnish and
        /// Spanish, "no" to English and Spanish), so one such word is not evidence for a single
        /// language. The Spanish set holds 49 words, the other two 48.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<KnownNaturalLanguages.NaturalLanguageEntry> languages =
            Microsoft.FSharp.Collections.ListModule.OfArray(new[]
            {
                new KnownNaturalLanguages.NaturalLanguageEntry("en", "English", 560, "<|lang_en|>", new Microsoft.FSharp.Collections.FSharpSet<string>(new[]
                {
                    "the", "is", "in", "and", "to", "of", "a", "that", "it", "for", "was", "on", "are", "with", "as", "at",
                    "be", "this", "have", "from", "or", "an", "by", "not", "but", "what", "all", "were", "when", "we", "there", "can",
                    "been", "has", "if", "will", "each", "about", "how", "which", "do", "their", "you", "no", "did", "he", "she", "they"
                })),
                new KnownNaturalLanguages.NaturalLanguageEntry("fi", "Finnish", 561, "<|lang_fi|>", new Microsoft.FSharp.Collections.FSharpSet<string>(new[]
                {
                    "ja", "on", "ei", "se", "oli", "että", "en", "hän", "niin", "kun", "mutta", "tai", "jos", "ovat", "nyt", "myös",
                    "voi", "ole", "kuin", "olla", "sitten", "jo", "yli", "sen", "hänen", "tämä", "joka", "kanssa", "vain", "minä", "sinä", "me",
                    "te", "he", "mitä", "mikä", "missä", "miten", "tässä", "sitä", "ihan", "nämä", "niitä", "eikä", "sekä", "ettei", "joten", "koska"
                })),
                new KnownNaturalLanguages.NaturalLanguageEntry("es", "Spanish", 562, "<|lang_es|>", new Microsoft.FSharp.Collections.FSharpSet<string>(new[]
                {
                    "el", "de", "en", "y", "la", "los", "que", "es", "un", "por", "con", "no", "una", "su", "para", "como",
                    "más", "pero", "sus", "le", "ya", "del", "se", "las", "al", "lo", "son", "desde", "está", "también", "fue", "hay",
                    "ha", "ser", "tiene", "esto", "todo", "entre", "muy", "sin", "sobre", "este", "cual", "aquí", "donde", "cuando", "nos", "ella",
                    "ellos"
                }))
            });

        /// <summary>
        /// Pairs each entry of KnownNaturalLanguages.languages with the string key that
        /// CodeKeySelector picks, giving the input for a string-keyed dictionary.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> byCodePairs =
            Microsoft.FSharp.Collections.ListModule.Map(KnownNaturalLanguages.CodeKeySelector.Instance, KnownNaturalLanguages.languages);

        /// <summary>
        /// Keeps a reference to the pair list exposed by KnownNaturalLanguages; it is not rebuilt
        /// here.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> byCodeSource = KnownNaturalLanguages.codeEntryPairs;

        /// <summary>
        /// CreateDictionary returns a read-only dictionary, so callers can look entries up but
        /// cannot add or remove languages through it; the keys must be unique across the language
        /// table for lookups to be unambiguous.
        /// </summary>
        internal static readonly IDictionary<string, KnownNaturalLanguages.NaturalLanguageEntry> byCode =
            Microsoft.FSharp.Core.ExtraTopLevelOperators.CreateDictionary<string, KnownNaturalLanguages.NaturalLanguageEntry>(KnownNaturalLanguages.codeEntryList);

        /// <summary>
        /// Same pairing as byCodePairs, but keyed by the integer that TokenIdKeySelector picks from
        /// each entry.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Tuple<int, KnownNaturalLanguages.NaturalLanguageEntry>> byLangIdPairs =
            Microsoft.FSharp.Collections.ListModule.Map(KnownNaturalLanguages.TokenIdKeySelector.Instance, KnownNaturalLanguages.languages);

        internal static readonly Microsoft.FSharp.Collections.FSharpList<Tuple<int, KnownNaturalLanguages.NaturalLanguageEntry>> byLangIdSource = KnownNaturalLanguages.tokenIdEntryPairs;

        /// <summary>
        /// Integer-keyed read-only lookup built from KnownNaturalLanguages.tokenIdEntryList.
        /// </summary>
        internal static readonly IDictionary<int, KnownNaturalLanguages.NaturalLanguageEntry> byLangId =
            Microsoft.FSharp.Core.ExtraTopLevelOperators.CreateDictionary<int, KnownNaturalLanguages.NaturalLanguageEntry>(KnownNaturalLanguages.tokenIdEntryList);

        /// <summary>
        /// Pairs each entry with the string chosen by TokenTagKeySelector, so an entry can be found
        /// from that string.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> byTokenPairs =
            Microsoft.FSharp.Collections.ListModule.Map(KnownNaturalLanguages.TokenTagKeySelector.Instance, KnownNaturalLanguages.languages);

        internal static readonly Microsoft.FSharp.Collections.FSharpList<Tuple<string, KnownNaturalLanguages.NaturalLanguageEntry>> byTokenSource = KnownNaturalLanguages.tokenTagEntryPairs;

        /// <summary>
        /// Read-only string-keyed lookup built from KnownNaturalLanguages.tokenTagEntryList; the
        /// lookup is case-sensitive and exact.
        /// </summary>
        internal static readonly IDictionary<string, KnownNaturalLanguages.NaturalLanguageEntry> byToken =
            Microsoft.FSharp.Core.ExtraTopLevelOperators.CreateDictionary<string, KnownNaturalLanguages.NaturalLanguageEntry>(KnownNaturalLanguages.tokenTagEntryList);

        /// <summary>
        /// Projects every language entry to the integer TokenIdSelector returns, preserving the
        /// table's order.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<int> langIdList =
            Microsoft.FSharp.Collections.ListModule.Map(KnownNaturalLanguages.TokenIdSelector.Instance, KnownNaturalLanguages.languages);

        internal static readonly Microsoft.FSharp.Collections.FSharpList<int> langIdSource = KnownNaturalLanguages.tokenIdValues;

        /// <summary>
        /// Turns KnownNaturalLanguages.tokenIdList into a set, which drops any duplicates and gives
        /// ordered membership tests.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpSet<int> langIds =
            new Microsoft.FSharp.Collections.FSharpSet<int>(KnownNaturalLanguages.tokenIdList);

        /// <summary>
        /// Projects each entry through TokenTagSelector, so this list holds whatever strings that
        /// selector returns, in table order.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<string> codeList =
            Microsoft.FSharp.Collections.ListModule.Map(KnownNaturalLanguages.TokenTagSelector.Instance, KnownNaturalLanguages.languages);

        internal static readonly Microsoft.FSharp.Collections.FSharpList<string> codeSource = KnownNaturalLanguages.tokenTagValues;

        /// <summary>
        /// Built from KnownNaturalLanguages.tokenTagList, so its contents follow that list rather
        /// than codeList above.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpSet<string> codes =
            new Microsoft.FSharp.Collections.FSharpSet<string>(KnownNaturalLanguages.tokenTagList);

        /// <summary>
        /// Disabled by its first flag while still carrying a fixed Standard budget and the numbers
        /// 0 and 1, so enabling it only needs the flag changed.
        /// </summary>
        internal static readonly AdaptiveComputeConfig adaptiveComputeDefault =
            new AdaptiveComputeConfig(false, ComputeClassifier.NewFixedBudget(ComputeBudget.Standard), 0, 1, null);

        /// <summary>
        /// The two 3s are set together, and changing one without the other gives the pipeline and
        /// the config different counts. The prompt is a plain string, not an interpolated one, so
        /// {draft} stays a literal placeholder in the text.
        /// </summary>
        internal static readonly VerificationConfig verificationDraftAndRefine =
            new VerificationConfig(ReasoningPipeline.NewDraftAndRefine(3), 3, 0f, "Review the following draft response and identify any errors, gaps, or areas for improvement.\n\nDraft:\n{draft}\n\nProvide specific critique:");

        /// <summary>
        /// Single-pass pipeline with zero count and an empty prompt.
        /// </summary>
        internal static readonly VerificationConfig verificationNone =
            new VerificationConfig(ReasoningPipeline.SinglePass, 0, 0f, "");

        /// <summary>
        /// Differs from quantizationInt8 only in its false first flag; the remaining values are
        /// filled in so the record is complete.
        /// </summary>
        internal static readonly QuantizationConfig quantizationNone =
            new QuantizationConfig(false, QuantBitWidth.INT8, QuantStrategy.PerChannel, QuantStrategy.PerToken);

        internal static readonly QuantizationConfig quantizationInt8 =
            new QuantizationConfig(true, QuantBitWidth.INT8, QuantStrategy.PerChannel, QuantStrategy.PerToken);

        /// <summary>
        /// Uses per-group strategies with groups of 64 for both of its strategy slots instead of
        /// per-channel and per-token.
        /// </summary>
        internal static readonly QuantizationConfig quantizationInt4 =
            new QuantizationConfig(true, QuantBitWidth.INT4, QuantStrategy.NewPerGroup(64), QuantStrategy.NewPerGroup(64));

        /// <summary>
        /// The first value, 64, is the amount the H2O eviction preset leaves out of its 256 total
        /// (see evictionH2O).
        /// </summary>
        internal static readonly H2OConfig h2oDefault =
            new H2OConfig(64, 0f);

        /// <summary>
        /// Disabled, but its numbers 4 and 256 define the total the enabled presets keep: 4 + 256 =
        /// 260 here, while the enabled presets split 256 differently.
        /// </summary>
        internal static readonly EvictionConfig evictionDisabled =
            new EvictionConfig(false, 4, 256, EvictionStrategy.StreamingLLM, null);

        /// <summary>
        /// 4 + 252 = 256, matching the disabled preset's third value.
        /// </summary>
        internal static readonly EvictionConfig evictionStreaming =
            new EvictionConfig(true, 4, 252, EvictionStrategy.StreamingLLM, null);

        /// <summary>
        /// 4 + 188 = 192, leaving 64 of 256, which equals the first value of h2oDefault; the H2O
        /// settings are read from H2OConfigModule.defaultConfig, not from the field above. Changing
        /// one of these numbers without the others breaks the 256 total.
        /// </summary>
        internal static readonly EvictionConfig evictionH2O =
            new EvictionConfig(true, 4, 188, EvictionStrategy.H2O, FSharpOption<H2OConfig>.Some(H2OConfigModule.defaultConfig));

        /// <summary>
        /// Enabled with a value of 64.
        /// </summary>
        internal static readonly CoTEvictionConfig cotEvictionDefault =
            new CoTEvictionConfig(true, 64);

        /// <summary>
        /// Smallest model preset: 8000 and 256 in its first two slots, four in each of the three
        /// count slots, and 1024 as its feed-forward-sized value; every optional part is left as
        /// ValueNone or null.
        /// </summary>
        internal static readonly ModelConfig modelTiny =
            new ModelConfig(8000, 256, 256, 4, 4, 4, 0f, false, 10000f, true, 1024, NormType.LayerNorm, ActivationType.GELU, FSharpValueOption<MoeConfig>.ValueNone, null, null, null, AttentionPattern.FullCausal, FSharpValueOption<RopeScalingType>.ValueNone, AttentionType.GQA, FSharpValueOption<MtpConfig>.ValueNone, FSharpValueOption<MultiResolutionConfig>.ValueNone);

        /// <summary>
        /// Shares modelTiny's structure, with larger values in the size and count slots: 156000,
        /// 1024, 768, 12 × 3 and 3072.
        /// </summary>
        internal static readonly ModelConfig modelSmall =
            new ModelConfig(156000, 1024, 768, 12, 12, 12, 0f, false, 10000f, true, 3072, NormType.LayerNorm, ActivationType.GELU, FSharpValueOption<MoeConfig>.ValueNone, null, null, null, AttentionPattern.FullCausal, FSharpValueOption<RopeScalingType>.ValueNone, AttentionType.GQA, FSharpValueOption<MtpConfig>.ValueNone, FSharpValueOption<MultiResolutionConfig>.ValueNone);

        /// <summary>
        /// Compared with modelSmall it changes the first two values to 98304 and 131072, switches
        /// to RMSNorm and SwiGLU, uses a sliding window of 4096 with 512 global positions, and adds
        /// NTK-aware RoPE scaling with factor 4.
        /// </summary>
        internal static readonly ModelConfig modelLongContext =
            new ModelConfig(98304, 131072, 768, 12, 12, 12, 0f, false, 10000f, true, 3072, NormType.RMSNorm, ActivationType.SwiGLU, FSharpValueOption<MoeConfig>.ValueNone, null, null, null, AttentionPattern.NewSlidingWindowWithGlobal(4096, 512), FSharpValueOption<RopeScalingType>.NewValueSome(RopeScalingType.NewNTKAware(4f)), AttentionType.GQA, FSharpValueOption<MtpConfig>.ValueNone, FSharpValueOption<MultiResolutionConfig>.ValueNone);

        /// <summary>
        /// Differs from mlaStandard only in its second value, 0 instead of 1536.
        /// </summary>
        internal static readonly MlaConfig mlaCompact =
            new MlaConfig(512, 0, 64, false);

        internal static readonly MlaConfig mlaStandard =
            new MlaConfig(512, 1536, 64, false);

        /// <summary>
        /// 512 with an epsilon of 1e-8, small enough to keep a divisor above zero without changing
        /// ordinary values.
        /// </summary>
        internal static readonly Int8MomentConfig int8MomentDefault =
            new Int8MomentConfig(512, 1e-08f);

        internal static readonly SteConfig steDisabled =
            new SteConfig(false);

        internal static readonly SteConfig steEnabled =
            new SteConfig(true);

        /// <summary>
        /// Everything on GPU, with both flags off.
        /// </summary>
        internal static readonly OffloadConfig offloadAllGpu =
            new OffloadConfig(OffloadStrategy.AllGpu, false, false, null);

        internal static readonly OffloadConfig offloadFull =
            new OffloadConfig(OffloadStrategy.FullOffload, true, false, null);

        /// <summary>
        /// Full offload with both flags set.
        /// </summary>
        internal static readonly OffloadConfig offloadFullPinned =
            new OffloadConfig(OffloadStrategy.FullOffload, true, true, null);

        internal static readonly OffloadConfig offloadOptimizerOnly =
            new OffloadConfig(OffloadStrategy.OptimizerOffload, false, false, null);

        /// <summary>
        /// Built with exactly the same arguments as offloadFullPinned, so the two presets currently
        /// behave identically.
        /// </summary>
        internal static readonly OffloadConfig offloadAggressive =
            new OffloadConfig(OffloadStrategy.FullOffload, true, true, null);

        internal static readonly MemoryStrategyConfig memoryStrategyNone =
            new MemoryStrategyConfig(false, false, null);

        /// <summary>
        /// Both flags on.
        /// </summary>
        internal static readonly MemoryStrategyConfig memoryStrategyFull =
            new MemoryStrategyConfig(true, true, null);

        /// <summary>
        /// Data parallel over NCCL with value 1.
        /// </summary>
        internal static readonly ParallelismConfig parallelismData =
            new ParallelismConfig(ParallelismStrategy.DataParallel, CommBackend.NCCL, 1);

        /// <summary>
        /// Tensor parallel with degree 8 over NCCL; the last value stays 1 as in parallelismData.
        /// </summary>
        internal static readonly ParallelismConfig parallelismTensor =
            new ParallelismConfig(ParallelismStrategy.NewTensorParallel(8), CommBackend.NCCL, 1);

        /// <summary>
        /// Arguments by position, as read back through the property names used elsewhere in this
        /// class: batch 8, learning rate 1e-3 decaying to 1e-5, weight decay 0.1, betas 0.9 and
        /// 0.95, grad clip 1, warmup ratio 0.1, one epoch, 4 accumulation steps, BF16, 5%
        /// validation, seed 42, logging every 100 steps, checkpoints every 1000 and evaluation
        /// every 500. The AdamW parameters repeat the same learning rate, betas and weight decay as
        /// separate literals, so editing one set does not change the other.
        /// </summary>
        internal static readonly TrainingConfig trainingDefaultPretrain =
            new TrainingConfig(8, 0.001f, 1e-05f, 0.1f, 0.9f, 0.95f, 1f, 0.1f, 1, 4, MixedPrecisionMode.BFloat16, 0.05f, 42, TrainInterval.NewEveryNSteps(100), TrainInterval.NewEveryNSteps(1000), TrainInterval.NewEveryNSteps(500), null, false, FSharpValueOption<int>.ValueNone, null, FSharpValueOption<MtpConfig>.ValueNone, FSharpValueOption<ParallelismConfig>.ValueNone, OptimizerConfig.NewAdamW(new AdamWParams(0.001f, 0.9f, 0.95f, 0.1f)), MomentQuantization.FullPrecisionMoments, SteConfigModule.disabled, MemoryStrategyConfigs.none);

        /// <summary>
        /// Copies every field of TrainingConfigs.defaultPretrain except batch size 4, accumulation
        /// 1, mixed precision off, and intervals of 10, 100 and 50 steps, a tenth of the default's
        /// 100, 1000 and 500.
        /// </summary>
        internal static readonly TrainingConfig trainingDevPretrain =
            new TrainingConfig(4, TrainingConfigs.defaultPretrain.LearningRate, TrainingConfigs.defaultPretrain.MinLearningRate, TrainingConfigs.defaultPretrain.WeightDecay, TrainingConfigs.defaultPretrain.Beta1, TrainingConfigs.defaultPretrain.Beta2, TrainingConfigs.defaultPretrain.GradClip, TrainingConfigs.defaultPretrain.WarmupRatio, TrainingConfigs.defaultPretrain.Epochs, 1, MixedPrecisionMode.Off, TrainingConfigs.defaultPretrain.ValidationSplit, TrainingConfigs.defaultPretrain.Seed, TrainInterval.NewEveryNSteps(10), TrainInterval.NewEveryNSteps(100), TrainInterval.NewEveryNSteps(50), TrainingConfigs.defaultPretrain.ResumeFrom, TrainingConfigs.defaultPretrain.GradientCheckpointing, TrainingConfigs.defaultPretrain.MaxSteps, TrainingConfigs.defaultPretrain.Offload, TrainingConfigs.defaultPretrain.Mtp, TrainingConfigs.defaultPretrain.Parallelism, TrainingConfigs.defaultPretrain.Optimizer, TrainingConfigs.defaultPretrain.MomentQuantization, TrainingConfigs.defaultPretrain.Ste, TrainingConfigs.defaultPretrain.MemoryStrategy);

        /// <summary>
        /// Three tree sizes that grow in their first and last values: (2, 4, 15), (3, 3, 30), (4,
        /// 3, 60).
        /// </summary>
        internal static readonly TreeConfig treeSmall =
            new TreeConfig(2, 4, 15);

        internal static readonly TreeConfig treeMedium =
            new TreeConfig(3, 3, 30);

        internal static readonly TreeConfig treeLarge =
            new TreeConfig(4, 3, 60);

        /// <summary>
        /// Empty stop list, Completion mode, every optional feature off, and no tree or
        /// code-sampling override.
        /// </summary>
        internal static readonly GenerationConfig generationCompletion =
            new GenerationConfig(256, 0.8f, 50, 0.95f, 1.1f, Microsoft.FSharp.Collections.FSharpList<string>.Empty, InferenceMode.Completion, null, false, false, false, 5, null, false, false, false, 4, 0.5f, DraftSource.EarlyExit, FSharpValueOption<TreeConfig>.ValueNone, FSharpValueOption<CodeSamplingConfig>.ValueNone);

        /// <summary>
        /// Shorter and more conservative than completion: 128, 0.2, 40, 0.9 and 1.0 in the first
        /// five slots.
        /// </summary>
        internal static readonly GenerationConfig generationFillInMiddle =
            new GenerationConfig(128, 0.2f, 40, 0.9f, 1f, Microsoft.FSharp.Collections.FSharpList<string>.Empty, InferenceMode.FillInMiddle, null, false, false, false, 5, null, false, false, false, 4, 0.5f, DraftSource.EarlyExit, FSharpValueOption<TreeConfig>.ValueNone, FSharpValueOption<CodeSamplingConfig>.ValueNone);

        /// <summary>
        /// The code-sampling override (0.2, 40, 0.9, 1.0) repeats the fill-in-middle preset's
        /// second through fifth values, so output in that mode is sampled like fill-in-middle.
        /// </summary>
        internal static readonly GenerationConfig generationChat =
            new GenerationConfig(512, 0.7f, 50, 0.95f, 1.1f, Microsoft.FSharp.Collections.FSharpList<string>.Empty, InferenceMode.Chat, null, false, false, false, 5, null, false, false, false, 4, 0.5f, DraftSource.EarlyExit, FSharpValueOption<TreeConfig>.ValueNone, FSharpValueOption<CodeSamplingConfig>.NewValueSome(new CodeSamplingConfig(0.2f, 40, 0.9f, 1f)));

        /// <summary>
        /// Same as generationChat except for 1024, 0.6 and the two flags in the ninth and tenth
        /// slots set to true.
        /// </summary>
        internal static readonly GenerationConfig generationReasoning =
            new GenerationConfig(1024, 0.6f, 50, 0.95f, 1.1f, Microsoft.FSharp.Collections.FSharpList<string>.Empty, InferenceMode.Chat, null, true, true, false, 5, null, false, false, false, 4, 0.5f, DraftSource.EarlyExit, FSharpValueOption<TreeConfig>.ValueNone, FSharpValueOption<CodeSamplingConfig>.NewValueSome(new CodeSamplingConfig(0.2f, 40, 0.9f, 1f)));

        /// <summary>
        /// Keys are lowercase and begin with a dot, so lookups built from this list only match
        /// extensions given in that form. Several extensions share a language name, for example
        /// ".h" with ".c" and ".hpp" with ".cpp".
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<Tuple<string, string>> extensionLanguages =
            Microsoft.FSharp.Collections.ListModule.OfArray(new[]
            {
                new Tuple<string, string>(".fs", "fsharp"),
                new Tuple<string, string>(".fsi", "fsharp"),
                new Tuple<string, string>(".fsx", "fsharp"),
                new Tuple<string, string>(".fsproj", "fsharp"),
                new Tuple<string, string>(".cs", "csharp"),
                new Tuple<string, string>(".csproj", "csharp"),
                new Tuple<string, string>(".ts", "typescript"),
                new Tuple<string, string>(".tsx", "typescript"),
                new Tuple<string, string>(".js", "javascript"),
                new Tuple<string, string>(".jsx", "javascript"),
                new Tuple<string, string>(".py", "python"),
                new Tuple<string, string>(".rs", "rust"),
                new Tuple<string, string>(".go", "go"),
                new Tuple<string, string>(".java", "java"),
                new Tuple<string, string>(".kt", "kotlin"),
                new Tuple<string, string>(".c", "c"),
                new Tuple<string, string>(".cpp", "cpp"),
                new Tuple<string, string>(".h", "c"),
                new Tuple<string, string>(".hpp", "cpp"),
                new Tuple<string, string>(".sh", "bash"),
                new Tuple<string, string>(".bash", "bash"),
                new Tuple<string, string>(".sql", "sql"),
                new Tuple<string, string>(".rb", "ruby"),
                new Tuple<string, string>(".css", "css"),
                new Tuple<string, string>(".scss", "scss"),
                new Tuple<string, string>(".html", "html"),
                new Tuple<string, string>(".xhtml", "html"),
                new Tuple<string, string>(".aspx", "aspx"),
                new Tuple<string, string>(".xml", "xml"),
                new Tuple<string, string>(".xsl", "xsl"),
                new Tuple<string, string>(".rss", "rss"),
                new Tuple<string, string>(".svg", "svg"),
                new Tuple<string, string>(".yaml", "yaml"),
                new Tuple<string, string>(".yml", "yaml"),
                new Tuple<string, string>(".json", "json"),
                new Tuple<string, string>(".toml", "toml"),
                new Tuple<string, string>(".map", "map"),
                new Tuple<string, string>(".csv", "csv")
            });

        /// <summary>
        /// Read-only dictionary from extension to language name, built from
        /// KnownExtensions.languages; an extension not listed has no entry and the lookup fails.
        /// </summary>
        internal static readonly IDictionary<string, string> extensionLanguageMap =
            Microsoft.FSharp.Core.ExtraTopLevelOperators.CreateDictionary<string, string>(KnownExtensions.languages);

        /// <summary>
        /// Keeps only the pairs that KnownExtensions.IsCodeLanguage accepts, then keeps just their
        /// extension strings, so which entries of the table count as code is decided by that
        /// predicate.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpList<string> codeExtensionList =
            Microsoft.FSharp.Collections.ListModule.Map(KnownExtensions.ExtensionOf.Instance, Microsoft.FSharp.Collections.ListModule.Filter(KnownExtensions.IsCodeLanguage.Instance, KnownExtensions.languages));

        internal static readonly Microsoft.FSharp.Collections.FSharpList<string> codeExtensionSource = KnownExtensions.codeExtensionList;

        /// <summary>
        /// Set form of the code extensions for membership tests.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpSet<string> codeExtensions =
            new Microsoft.FSharp.Collections.FSharpSet<string>(KnownExtensions.codeExtensionSource);

        /// <summary>
        /// ".txt" and ".rst" appear here but have no entry in the extension-to-language table, so
        /// they are recognized without a language name. Several entries, such as ".xml" and
        /// ".json", also appear in that table.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpSet<string> markupExtensions =
            new Microsoft.FSharp.Collections.FSharpSet<string>(new[] { ".txt", ".xml", ".html", ".svg", ".yaml", ".yml", ".json", ".toml", ".rst", ".xhtml" });

        /// <summary>
        /// Union of the code and markup sets plus extra extensions. ".rst" and ".txt" are already
        /// in the markup set, so adding them again changes nothing, while ".md", ".epub",
        /// ".parquet" and ".jsonl" are supported only through this set.
        /// </summary>
        internal static readonly Microsoft.FSharp.Collections.FSharpSet<string> supportedExtensions =
            ((KnownExtensions.codeExtensions + KnownExtensions.markupExtensions).Add(".md").Add(".rst").Add(".txt").Add(".epub").Add(".parquet").Add(".jsonl"));

        /// <summary>
        /// 3, 0.3, 4000 and 0.7.
        /// </summary>
        internal static readonly AgentLoopConfig agentLoopDefault =
            new AgentLoopConfig(3, 0.3f, 4000, 0.7f);

        /// <summary>
        /// Rank-like first value 8 with 16 as its second, and 0.05 as its third; it applies to the
        /// query, key and value projections.
        /// </summary>
        internal static readonly LoraConfig loraDefault =
            new LoraConfig(8, 16f, 0.05f, Microsoft.FSharp.Collections.ListModule.OfArray(new[] { LoraTarget.QueryProjection, LoraTarget.KeyProjection, LoraTarget.ValueProjection }));

        /// <summary>
        /// Doubles both leading values of the default (16 and 32, keeping their 2:1 ratio) and adds
        /// the output and both feed-forward projections, six targets in all.
        /// </summary>
        internal static readonly LoraConfig loraFull =
            new LoraConfig(16, 32f, 0.05f, Microsoft.FSharp.Collections.ListModule.OfArray(new[] { LoraTarget.QueryProjection, LoraTarget.KeyProjection, LoraTarget.ValueProjection, LoraTarget.OutputProjection, LoraTarget.FfnUp, LoraTarget.FfnDown }));

        /// <summary>
        /// Smallest variant: 4 and 8 (same 2:1 ratio), zero for the third value, and only the query
        /// and value projections.
        /// </summary>
        internal static readonly LoraConfig loraDev =
            new LoraConfig(4, 8f, 0f, Microsoft.FSharp.Collections.ListModule.OfArray(new[] { LoraTarget.QueryProjection, LoraTarget.ValueProjection }));

        /// <summary>
        /// Default LoRA with a training config that copies TrainingConfigs.defaultPretrain but sets
        /// batch 4, learning rate 2e-4, warmup 0.03 and 2 accumulation steps; 1024 and true follow.
        /// </summary>
        internal static readonly SftConfig sftDefault =
            new SftConfig(LoraConfigs.defaultLora, new TrainingConfig(4, 0.0002f, 1e-05f, TrainingConfigs.defaultPretrain.WeightDecay, TrainingConfigs.defaultPretrain.Beta1, TrainingConfigs.defaultPretrain.Beta2, TrainingConfigs.defaultPretrain.GradClip, 0.03f, 1, 2, MixedPrecisionMode.BFloat16, TrainingConfigs.defaultPretrain.ValidationSplit, TrainingConfigs.defaultPretrain.Seed, TrainingConfigs.defaultPretrain.LogInterval, TrainingConfigs.defaultPretrain.CheckpointInterval, TrainingConfigs.defaultPretrain.EvalInterval, TrainingConfigs.defaultPretrain.ResumeFrom, TrainingConfigs.defaultPretrain.GradientCheckpointing, TrainingConfigs.defaultPretrain.MaxSteps, TrainingConfigs.defaultPretrain.Offload, TrainingConfigs.defaultPretrain.Mtp, TrainingConfigs.defaultPretrain.Parallelism, TrainingConfigs.defaultPretrain.Optimizer, TrainingConfigs.defaultPretrain.MomentQuantization, TrainingConfigs.defaultPretrain.Ste, TrainingConfigs.defaultPretrain.MemoryStrategy), 1024, true);

        /// <summary>
        /// Starts from TrainingConfigs.devPretrain and overrides only the learning rate (2e-4),
        /// warmup (0.03) and epoch count (1); 256 replaces the default's 1024.
        /// </summary>
        internal static readonly SftConfig sftDev =
            new SftConfig(LoraConfigs.devLora, new TrainingConfig(TrainingConfigs.devPretrain.BatchSize, 0.0002f, TrainingConfigs.devPretrain.MinLearningRate, TrainingConfigs.devPretrain.WeightDecay, TrainingConfigs.devPretrain.Beta1, TrainingConfigs.devPretrain.Beta2, TrainingConfigs.devPretrain.GradClip, 0.03f, 1, TrainingConfigs.devPretrain.GradientAccumulationSteps, TrainingConfigs.devPretrain.MixedPrecision, TrainingConfigs.devPretrain.ValidationSplit, TrainingConfigs.devPretrain.Seed, TrainingConfigs.devPretrain.LogInterval, TrainingConfigs.devPretrain.CheckpointInterval, TrainingConfigs.devPretrain.EvalInterval, TrainingConfigs.devPretrain.ResumeFrom, TrainingConfigs.devPretrain.GradientCheckpointing, TrainingConfigs.devPretrain.MaxSteps, TrainingConfigs.devPretrain.Offload, TrainingConfigs.devPretrain.Mtp, TrainingConfigs.devPretrain.Parallelism, TrainingConfigs.devPretrain.Optimizer, TrainingConfigs.devPretrain.MomentQuantization, TrainingConfigs.devPretrain.Ste, TrainingConfigs.devPretrain.MemoryStrategy), 256, true);

        /// <summary>
        /// Batch 2, learning rate 5e-5 decaying to 1e-6, warmup 0.1 and 4 accumulation steps, with
        /// the rest from defaultPretrain; then 0.1, 1024, no value and 0.
        /// </summary>
        internal static readonly DpoConfig dpoDefault =
            new DpoConfig(LoraConfigs.defaultLora, new TrainingConfig(2, 5e-05f, 1e-06f, TrainingConfigs.defaultPretrain.WeightDecay, TrainingConfigs.defaultPretrain.Beta1, TrainingConfigs.defaultPretrain.Beta2, TrainingConfigs.defaultPretrain.GradClip, 0.1f, 1, 4, MixedPrecisionMode.BFloat16, TrainingConfigs.defaultPretrain.ValidationSplit, TrainingConfigs.defaultPretrain.Seed, TrainingConfigs.defaultPretrain.LogInterval, TrainingConfigs.defaultPretrain.CheckpointInterval, TrainingConfigs.defaultPretrain.EvalInterval, TrainingConfigs.defaultPretrain.ResumeFrom, TrainingConfigs.defaultPretrain.GradientCheckpointing, TrainingConfigs.defaultPretrain.MaxSteps, TrainingConfigs.defaultPretrain.Offload, TrainingConfigs.defaultPretrain.Mtp, TrainingConfigs.defaultPretrain.Parallelism, TrainingConfigs.defaultPretrain.Optimizer, TrainingConfigs.defaultPretrain.MomentQuantization, TrainingConfigs.defaultPretrain.Ste, TrainingConfigs.defaultPretrain.MemoryStrategy), 0.1f, 1024, null, 0f);

        /// <summary>
        /// Dev counterpart of dpoDefault: same learning rate and warmup, 2 accumulation steps, the
        /// rest from devPretrain, and 256 instead of 1024.
        /// </summary>
        internal static readonly DpoConfig dpoDev =
            new DpoConfig(LoraConfigs.devLora, new TrainingConfig(2, 5e-05f, TrainingConfigs.devPretrain.MinLearningRate, TrainingConfigs.devPretrain.WeightDecay, TrainingConfigs.devPretrain.Beta1, TrainingConfigs.devPretrain.Beta2, TrainingConfigs.devPretrain.GradClip, 0.1f, 1, 2, TrainingConfigs.devPretrain.MixedPrecision, TrainingConfigs.devPretrain.ValidationSplit, TrainingConfigs.devPretrain.Seed, TrainingConfigs.devPretrain.LogInterval, TrainingConfigs.devPretrain.CheckpointInterval, TrainingConfigs.devPretrain.EvalInterval, TrainingConfigs.devPretrain.ResumeFrom, TrainingConfigs.devPretrain.GradientCheckpointing, TrainingConfigs.devPretrain.MaxSteps, TrainingConfigs.devPretrain.Offload, TrainingConfigs.devPretrain.Mtp, TrainingConfigs.devPretrain.Parallelism, TrainingConfigs.devPretrain.Optimizer, TrainingConfigs.devPretrain.MomentQuantization, TrainingConfigs.devPretrain.Ste, TrainingConfigs.devPretrain.MemoryStrategy), 0.1f, 256, null, 0f);

        /// <summary>
        /// Batch 4 and a learning rate of 3e-6 decaying to 1e-7, warmup 0.05, 2 accumulation steps.
        /// The remaining values configure ReinforcePlusPlusBaseline with 8, 0.2, 0.04, 512, 0.8, 2
        /// and 1024, and the weighted-reward list starts empty.
        /// </summary>
        internal static readonly RlConfig rlDefault =
            new RlConfig(LoraConfigs.defaultLora, new TrainingConfig(4, 3e-06f, 1e-07f, TrainingConfigs.defaultPretrain.WeightDecay, TrainingConfigs.defaultPretrain.Beta1, TrainingConfigs.defaultPretrain.Beta2, TrainingConfigs.defaultPretrain.GradClip, 0.05f, 1, 2, MixedPrecisionMode.BFloat16, TrainingConfigs.defaultPretrain.ValidationSplit, TrainingConfigs.defaultPretrain.Seed, TrainingConfigs.defaultPretrain.LogInterval, TrainingConfigs.defaultPretrain.CheckpointInterval, TrainingConfigs.defaultPretrain.EvalInterval, TrainingConfigs.defaultPretrain.ResumeFrom, TrainingConfigs.defaultPretrain.GradientCheckpointing, TrainingConfigs.defaultPretrain.MaxSteps, TrainingConfigs.defaultPretrain.Offload, TrainingConfigs.defaultPretrain.Mtp, TrainingConfigs.defaultPretrain.Parallelism, TrainingConfigs.defaultPretrain.Optimizer, TrainingConfigs.defaultPretrain.MomentQuantization, TrainingConfigs.defaultPretrain.Ste, TrainingConfigs.defaultPretrain.MemoryStrategy), RlAlgorithm.ReinforcePlusPlusBaseline, 8, 0.2f, 0.04f, 512, 0.8f, 2, 1024, null, Microsoft.FSharp.Collections.FSharpList<WeightedReward>.Empty);

        /// <summary>
        /// Scales rlDefault down: batch 2, one accumulation step, and 4, 64, 1 and 128 in place of
        /// 8, 512, 2 and 1024; the 0.2, 0.04 and 0.8 values are unchanged.
        /// </summary>
        internal static readonly RlConfig rlDev =
            new RlConfig(LoraConfigs.devLora, new TrainingConfig(2, 3e-06f, TrainingConfigs.devPretrain.MinLearningRate, TrainingConfigs.devPretrain.WeightDecay, TrainingConfigs.devPretrain.Beta1, TrainingConfigs.devPretrain.Beta2, TrainingConfigs.devPretrain.GradClip, 0.05f, 1, 1, TrainingConfigs.devPretrain.MixedPrecision, TrainingConfigs.devPretrain.ValidationSplit, TrainingConfigs.devPretrain.Seed, TrainingConfigs.devPretrain.LogInterval, TrainingConfigs.devPretrain.CheckpointInterval, TrainingConfigs.devPretrain.EvalInterval, TrainingConfigs.devPretrain.ResumeFrom, TrainingConfigs.devPretrain.GradientCheckpointing, TrainingConfigs.devPretrain.MaxSteps, TrainingConfigs.devPretrain.Offload, TrainingConfigs.devPretrain.Mtp, TrainingConfigs.devPretrain.Parallelism, TrainingConfigs.devPretrain.Optimizer, TrainingConfigs.devPretrain.MomentQuantization, TrainingConfigs.devPretrain.Ste, TrainingConfigs.devPretrain.MemoryStrategy), RlAlgorithm.ReinforcePlusPlusBaseline, 4, 0.2f, 0.04f, 64, 0.8f, 1, 128, null, Microsoft.FSharp.Collections.FSharpList<WeightedReward>.Empty);

        /// <summary>
        /// 32, 256, 6, 8, 1024, 768, 768 with 0.1 as its last value.
        /// </summary>
        internal static readonly QFormerConfig qformerDefault =
            new QFormerConfig(32, 256, 6, 8, 1024, 768, 768, 0.1f);

        /// <summary>
        /// Every size reduced and the last value set to 0.
        /// </summary>
        internal static readonly QFormerConfig qformerDev =
            new QFormerConfig(4, 32, 2, 4, 64, 64, 64, 0f);

        /// <summary>
        /// 64, 256, 2, 6, 8, 768, 768 and 0.1.
        /// </summary>
        internal static readonly PerceiverConfig perceiverDefault =
            new PerceiverConfig(64, 256, 2, 6, 8, 768, 768, 0.1f);

        internal static readonly PerceiverConfig perceiverDev =
            new PerceiverConfig(8, 32, 1, 2, 4, 64, 64, 0f);

        /// <summary>
        /// 224 divides evenly by 14, giving 16; the dev preset keeps an exact division too, 32 by 8
        /// giving 4.
        /// </summary>
        internal static readonly VisionConfig visionDefault =
            new VisionConfig(224, 14, 1024, 16, 24, 4096, 3, true, null);

        internal static readonly VisionConfig visionDev =
            new VisionConfig(32, 8, 64, 4, 2, 256, 3, true, null);

        /// <summary>
        /// Alignment stage with 0.002, 128, one pass, both of the first two flags on, and 1 and 0
        /// as its last values.
        /// </summary>
        internal static readonly MultimodalTrainingConfig multimodalAlignment =
            new MultimodalTrainingConfig(MultimodalStage.Alignment, 0.002f, 128, 1, true, true, false, null, 1f, 0f);

        /// <summary>
        /// Instruction-tuning stage with 2e-5, 32, three passes, only the first flag on, and 0.1 as
        /// its last value instead of 0.
        /// </summary>
        internal static readonly MultimodalTrainingConfig multimodalInstructionTuning =
            new MultimodalTrainingConfig(MultimodalStage.InstructionTuning, 2e-05f, 32, 3, true, false, false, null, 1f, 0.1f);

        /// <summary>
        /// NF4 data type with 64 and the trailing flag off.
        /// </summary>
        internal static readonly Nf4QuantizationConfig nf4Default =
            new Nf4QuantizationConfig(Nf4DataType.NF4, 64, false);

        /// <summary>
        /// Same as nf4Default but with the trailing flag set.
        /// </summary>
        internal static readonly Nf4QuantizationConfig nf4DoubleQuant =
            new Nf4QuantizationConfig(Nf4DataType.NF4, 64, true);

        /// <summary>
        /// Uses the same Nf4QuantizationConfig type with the FP4 data type and otherwise the values
        /// of nf4Default.
        /// </summary>
        internal static readonly Nf4QuantizationConfig fp4Default =
            new Nf4QuantizationConfig(Nf4DataType.FP4, 64, false);
    }
}
