using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.IO;
using System.Linq;
using static Cyvivex.Types;

namespace Cyvivex;

/// <summary>
/// Data augmentation techniques for increasing dataset size and diversity.
/// 
/// Provides multiple augmentation strategies that can be combined:
/// - Synonym replacement: replaces words with synonyms from a synonym map
/// - Token noise: randomly swaps, drops, or duplicates tokens
/// - Paraphrasing: restructures sentences while preserving meaning
/// - Oversampling: repeats examples until a target count is reached
/// - Language detection: picks language-specific paraphrase strategies
/// </summary>
public static partial class DataAugmentation
{
    /// <summary>Configuration for synonym replacement augmentation.</summary>
    public record SynonymConfig(double ReplacementProbability, int MaxReplacements);

    /// <summary>Configuration for token noise augmentation.</summary>
    public record TokenNoiseConfig(double DropProbability, double SwapProbability, double InsertProbability);

    /// <summary>Configuration for oversampling small datasets.</summary>
    public record OversampleConfig(int TargetCount, int MaxMultiplier);

    /// <summary>A phrase-level paraphrasing strategy.</summary>
    public abstract record ParaphraseStrategy
    {
        /// <summary>Reorders comma-separated clauses.</summary>
        public static ParaphraseStrategy ClauseReorder { get; } = new ClauseReorderCase();

        /// <summary>Moves a word ending in one of the suffixes to the front.</summary>
        public static ParaphraseStrategy NewAdverbRepositioning(FSharpList<string> suffixes) => new AdverbRepositioning(suffixes);

        /// <summary>Swaps the parts before and after one of the conjunctions.</summary>
        public static ParaphraseStrategy NewConjunctionSwap(FSharpList<string> conjunctions) => new ConjunctionSwap(conjunctions);

        public bool IsClauseReorder => this is ClauseReorderCase;

        public bool IsAdverbRepositioning => this is AdverbRepositioning;

        public bool IsConjunctionSwap => this is ConjunctionSwap;

        /// <summary>
        /// Tag 0 is ClauseReorder, 1 is AdverbRepositioning and 2 is ConjunctionSwap; the default
        /// arm covers ClauseReorderCase.
        /// </summary>
        public int Tag => this switch
        {
            ConjunctionSwap => 2,
            AdverbRepositioning => 1,
            _ => 0
        };

        /// <summary>
        /// Internal, so other assemblies reach this case only through the ClauseReorder singleton.
        /// </summary>
        internal sealed record ClauseReorderCase : ParaphraseStrategy;

        /// <summary>
        /// As records, two strategies holding equal lists compare equal.
        /// </summary>
        public sealed record AdverbRepositioning(FSharpList<string> suffixes) : ParaphraseStrategy;

        public sealed record ConjunctionSwap(FSharpList<string> conjunctions) : ParaphraseStrategy;
    }

    /// <summary>Default synonym replacement configuration.</summary>
    public static SynonymConfig defaultSynonymConfig { get; } = new(0.15, 3);

    /// <summary>Default token noise configuration.</summary>
    public static TokenNoiseConfig defaultTokenNoiseConfig { get; } = new(0.05, 0.1, 0.1);

    /// <summary>Default oversampling configuration.</summary>
    public static OversampleConfig defaultOversampleConfig { get; } = new(1024, 20);

    // --- Synonym augmentation ---
    /// <summary>
    /// Adds a synonym to a word's entry unless it is already listed.
    /// </summary>
    internal static FSharpMap<string, FSharpList<string>> addSynonym(string word, string synonym, FSharpMap<string, FSharpList<string>> map)
    {
        // A word not yet in the map starts from an empty list, so its first synonym creates the
        // entry.
        var found = MapModule.TryFind(word, map);
        var existing = found != null ? found.Value : FSharpList<string>.Empty;
        // The duplicate check stops a pair listed twice from weighting the random pick. New
        // synonyms are prepended.
        if (existing.Contains<string>(synonym))
            return map;
        return map.Add(word, FSharpList<string>.Cons(synonym, existing));
    }
    /// <summary>
    /// Parses a list of synonym pairs into a dictionary mapping words to their synonyms.
    /// Each pair is added in both directions, lower-cased.
    /// </summary>
    public static FSharpMap<string, FSharpList<string>> buildSynonymMap(FSharpList<Tuple<string, string>> pairs) =>
        pairs.Aggregate(MapModule.Empty<string, FSharpList<string>>(), (acc, pair) =>
        {
            string word = pair.Item1.ToLowerInvariant();
            string synonym = pair.Item2.ToLowerInvariant();
            // Adds both directions: ("Big", "large") gives big → [large] and large → [big]. A pair
            // of identical words lists the word as its own synonym.
            return addSynonym(synonym, word, addSynonym(word, synonym, acc));
        });
    /// <summary>
    /// Splits a word into leading punctuation, core word, and trailing punctuation components.
    /// </summary>
    internal static Tuple<string, string, string> splitPunctuation(string word)
    {
        // Only char.IsPunctuation counts, so symbols such as '$' or '+' stay in the core word.
        // Example: "(hello)," splits into "(", "hello" and "),".
        int startStripped = 0;
        int endStripped = word.Length - 1;
        while (startStripped < word.Length && char.IsPunctuation(word[startStripped]))
            startStripped++;
        // Stopping at startStripped keeps the two scans from crossing, so no character ends up in
        // both leading and trailing.
        while (endStripped >= startStripped && char.IsPunctuation(word[endStripped]))
            endStripped--;
        // For an all-punctuation or empty word, the whole word goes into leading and core is
        // empty, which callers treat as nothing to replace.
        if (startStripped > endStripped)
            return new(word, "", "");
        string leading;
        if (startStripped > 0)
        {
            // Slices word[0..startStripped-1], clamped to the end of the word; its length is
            // startStripped.
            int start = startStripped - 1;
            int stop = word.Length;
            int num0 = start;
            if (num0 >= (0 + stop))
                num0 = (0 + stop) - 1;
            int stop_incl = num0;
            int length = stop_incl - 0 + 1;
            if (length <= 0)
                leading = string.Empty;
            else
            {
                int num1 = 0;
                leading = word.Substring(num1, length);
            }
        }
        else
            leading = "";
        var startStripped_2 = FSharpOption<int>.Some(startStripped);
        var endStripped_2 = FSharpOption<int>.Some(endStripped);
        // Core is word[startStripped..endStripped] inclusive; the checks above already keep both
        // bounds inside the word.
        int start2 = startStripped_2.Value >= 0 ? startStripped_2.Value : 0;
        int stop2 = word.Length;
        int value = endStripped_2.Value < (0 + stop2) ? endStripped_2.Value : (0 + stop2) - 1;
        int stop_incl2 = value;
        int length2 = stop_incl2 - start2 + 1;
        string coreWord;
        if (length2 <= 0)
            coreWord = string.Empty;
        else
        {
            int num2 = start2;
            coreWord = word.Substring(num2, length2);
        }
        string trailing;
        if (endStripped < word.Length - 1)
        {
            // Trailing runs from endStripped+1 to the end of the word, so its length is Length -
            // endStripped - 1.
            int start3 = endStripped + 1;
            int stop3 = word.Length;
            int num3;
            if (start3 >= 0)
                num3 = start3;
            else
                num3 = 0;
            int start_ = num3;
            int stop_excl = stop3 - 1;
            int length_ = stop_excl - start_ + 1;
            if (length_ <= 0)
                trailing = string.Empty;
            else
            {
                int num4 = start_;
                trailing = word.Substring(num4, length_);
            }
        }
        else
            trailing = "";
        return new(leading, coreWord, trailing);
    }
    /// <summary>
    /// Transfers the original word's casing to a replacement.
    /// All-caps → all-caps, Title-case → Title-case, otherwise the replacement is kept as is.
    /// </summary>
    internal static string transferCasing(string original, string replacement) =>
        original.Length == 0 || replacement.Length == 0 ? replacement : (original.All(char.IsUpper) ? replacement.ToUpperInvariant() : (char.IsUpper(original[0]) ? $"{char.ToUpperInvariant(replacement[0])}{replacement.Substring(1)}" : replacement));
    /// <summary>
    /// Applies synonym augmentation using a pre-built synonym map.
    /// Splits text into words, with probability replaces each word with a random synonym from the map,
    /// preserving surrounding punctuation and original casing.
    /// </summary>
    public static string applySynonymReplacement(DataAugmentation.SynonymConfig config, FSharpMap<string, FSharpList<string>> synonymMap, Random rng, string text)
    {
        // Splitting on single spaces keeps empty entries for runs of spaces. They have no core
        // word and are skipped, and Join restores the spacing exactly.
        string[] words = text.Split(' ', StringSplitOptions.None);
        int count = 0;
        for (int i = 0; i < words.Length; i++)
        {
            // Once the cap is reached, the remaining words are left as they are; the loop still
            // walks them but draws nothing from rng.
            if (count >= config.MaxReplacements)
                continue;
            var (leading, coreWord, trailing) = splitPunctuation(words[i]);
            if (string.Equals(coreWord, ""))
                continue;
            // The lookup key is lower-cased to match the keys buildSynonymMap produces. The chosen
            // synonym then takes the original word's casing.
            var synonyms = MapModule.TryFind(coreWord.ToLowerInvariant(), synonymMap);
            // rng is drawn only for words that have synonyms, so changing the map shifts every
            // later random choice.
            if (synonyms != null && rng.NextDouble() < config.ReplacementProbability)
            {
                FSharpList<string> options = synonyms.Value;
                // Each replacement takes two draws: the probability check, then the index into the
                // options.
                words[i] = $"{leading}{transferCasing(coreWord, options[rng.Next(options.Length)])}{trailing}";
                count++;
            }
        }
        return string.Join(" ", words);
    }
    /// <summary>
    /// Applies token noise augmentation by dropping, swapping, and duplicating tokens probabilistically.
    /// </summary>
    public static FSharpList<string> applyTokenNoise(DataAugmentation.TokenNoiseConfig config, Random rng, FSharpList<string> tokens)
    {
        if (tokens.IsEmpty)
            return FSharpList<string>.Empty;
        // One drop draw per token, in order. Every token may be dropped, which gives an empty
        // result.
        string[] arr = tokens.Where(_ => rng.NextDouble() >= config.DropProbability).ToArray();
        int i = 0;
        // Swaps only pairs that don't overlap: after a swap i skips past both tokens, so a token
        // moves at most one place.
        while (i < arr.Length - 1)
        {
            if (rng.NextDouble() < config.SwapProbability)
            {
                string tmp = arr[i];
                arr[i] = arr[i + 1];
                arr[i + 1] = tmp;
                i += 2;
            }
            else
                i += 1;
        }
        // Duplication runs last, so a copy is never dropped or swapped. Each token gets one draw.
        return ListModule.OfSeq(arr.SelectMany(token => rng.NextDouble() < config.InsertProbability ? new[] { token, token } : new[] { token }));
    }
    /// <summary>
    /// Extends a list of examples by cycling through it until TargetCount is reached,
    /// capped at MaxMultiplier times the original size. The originals come first.
    /// </summary>
    internal static FSharpList<T> oversample<T>(DataAugmentation.OversampleConfig config, FSharpList<T> examples)
    {
        int total = examples.Length;
        // An empty list returns early, which also keeps k % total from dividing by zero. Lists at
        // or above the target are returned as they are.
        if (total == 0 || total >= config.TargetCount)
            return examples;
        // Example: 3 examples with TargetCount 1024 and MaxMultiplier 20 give a target of 60, so
        // 57 copies follow, cycling through examples 0, 1, 2, 0, 1, 2 and so on.
        int target = Math.Min(config.TargetCount, total * config.MaxMultiplier);
        int extra = target - total;
        // Math.Max covers a MaxMultiplier below 1, where target falls under total; nothing is
        // appended then.
        return Operators.op_Append(examples, ListModule.OfSeq(Enumerable.Range(0, Math.Max(extra, 0)).Select(k => examples[k % total])));
    }
    // --- Augmentation pipeline ---
    /// <summary>
    /// Applies synonym replacement augmentation to a list of documents.
    /// </summary>
    public static FSharpList<Document> augmentDocuments(DataAugmentation.SynonymConfig synonymConfig, FSharpMap<string, FSharpList<string>> synonymMap, Random rng, FSharpList<Document> documents) =>
        ListModule.Map(FSharpFunc<Document, Document>.FromConverter(document => augmentDocument(synonymConfig, synonymMap, rng, document)), documents);
    /// <summary>
    /// Applies synonym augmentation to SFT examples.
    /// </summary>
    public static FSharpList<SftExample> augmentSftExamples(DataAugmentation.SynonymConfig synonymConfig, FSharpMap<string, FSharpList<string>> synonymMap, Random rng, FSharpList<SftExample> examples) =>
        ListModule.Map(FSharpFunc<SftExample, SftExample>.FromConverter(example => augmentSftExample(synonymConfig, synonymMap, rng, example)), examples);
    /// <summary>
    /// Applies synonym augmentation to DPO examples.
    /// </summary>
    public static FSharpList<DpoExample> augmentDpoExamples(DataAugmentation.SynonymConfig synonymConfig, FSharpMap<string, FSharpList<string>> synonymMap, Random rng, FSharpList<DpoExample> examples) =>
        ListModule.Map(FSharpFunc<DpoExample, DpoExample>.FromConverter(example => augmentDpoExample(synonymConfig, synonymMap, rng, example)), examples);
    /// <summary>
    /// Loads a synonym map from a JSON file. Returns empty map if
    /// the file does not exist or is malformed.
    /// </summary>
    public static FSharpMap<string, FSharpList<string>> loadSynonymMapFromFile(string filePath)
    {
        // A blank path or missing file gives an empty map, just like a read or parse failure, so
        // callers can't tell these cases apart.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            return MapModule.Empty<string, FSharpList<string>>();
        FSharpMap<string, FSharpList<string>> map;
        // Any exception while reading or parsing is caught here.
        try
        {
            map = loadSynonymMapFromJson(File.ReadAllText(filePath));
        }
        catch (Exception)
        {
            map = MapModule.Empty<string, FSharpList<string>>();
        }
        return map;
    }
    /// <summary>
    /// English phrase-level paraphrasing strategies.
    /// Adverb repositioning moves manner adverbs (-ly) to the front,
    /// which produces meaningful variation in imperative instructions
    /// like "Write clean code carefully" → "Carefully write clean code".
    /// </summary>
    internal static FSharpList<DataAugmentation.ParaphraseStrategy> englishStrategies { get; } = FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.NewAdverbRepositioning(ListModule.OfArray(new[] { "ly" })), FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.NewConjunctionSwap(ListModule.OfArray(new string[] { "and", "but", "or", "nor", "yet", "so" })), FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.ClauseReorder, FSharpList<DataAugmentation.ParaphraseStrategy>.Empty)));
    /// <summary>
    /// Finnish phrase-level paraphrasing strategies.
    /// Finnish "nopeasti" (quickly) adverbs always appear before the verb,
    /// making the same repositioning transformation effective.
    /// </summary>
    internal static FSharpList<DataAugmentation.ParaphraseStrategy> finnishStrategies { get; } = FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.NewAdverbRepositioning(ListModule.OfArray(new[] { "sti" })), FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.NewConjunctionSwap(ListModule.OfArray(new string[] { "ja", "mutta", "tai", "eikä" })), FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.ClauseReorder, FSharpList<DataAugmentation.ParaphraseStrategy>.Empty)));
    /// <summary>
    /// Spanish phrase-level paraphrasing strategies.
    /// Spanish adverbs ending in -mente (quickly/rapidamente) follow
    /// similar repositioning patterns.
    /// </summary>
    internal static FSharpList<DataAugmentation.ParaphraseStrategy> spanishStrategies { get; } = FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.NewAdverbRepositioning(ListModule.OfArray(new[] { "mente" })), FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.NewConjunctionSwap(ListModule.OfArray(new string[] { "y", "pero", "o", "ni", "sin embargo" })), FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.ClauseReorder, FSharpList<DataAugmentation.ParaphraseStrategy>.Empty)));
    /// <summary>
    /// Default strategies for languages without dedicated paraphrase support.
    /// Includes adverb repositioning as a generic fallback.
    /// </summary>
    internal static FSharpList<DataAugmentation.ParaphraseStrategy> defaultStrategies { get; } = FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.NewAdverbRepositioning(ListModule.OfArray(new[] { "ly" })), FSharpList<DataAugmentation.ParaphraseStrategy>.Cons(DataAugmentation.ParaphraseStrategy.ClauseReorder, FSharpList<DataAugmentation.ParaphraseStrategy>.Empty));
    /// <summary>
    /// Keys must match the Code values that detectLanguageCode returns.
    /// </summary>
    internal static FSharpMap<string, FSharpList<DataAugmentation.ParaphraseStrategy>> strategiesByLang { get; } = MapModule.OfSeq<string, FSharpList<DataAugmentation.ParaphraseStrategy>>(ArrayModule.OfList<Tuple<string, FSharpList<DataAugmentation.ParaphraseStrategy>>>(ListModule.OfArray<Tuple<string, FSharpList<DataAugmentation.ParaphraseStrategy>>>(new Tuple<string, FSharpList<DataAugmentation.ParaphraseStrategy>>[] { new("en", englishStrategies), new("fi", finnishStrategies), new("es", spanishStrategies) })));
    /// <summary>
    /// Detects the natural language of a text, returning its language code or None.
    /// Delegates to Ingest.detectTextLanguage and looks the result up among the known languages.
    /// </summary>
    public static FSharpOption<string> detectLanguageCode(string text)
    {
        var detected = Ingest.detectTextLanguage(text);
        // Text whose language is not detected yields None.
        if (detected == null)
            return null;
        // A detected tag missing from byTokenTag also yields None.
        return KnownNaturalLanguages.byTokenTag.TryGetValue(detected.Value, out KnownNaturalLanguages.NaturalLanguageEntry naturalLanguageEntry)
            ? FSharpOption<string>.Some(naturalLanguageEntry.Code)
            : null;
    }
    /// <summary>
    /// Performs phrase-level reordering: splits text at clause boundaries (commas) and
    /// shuffles the clauses. This exploits Finnish free word order where
    /// clause reordering doesn't change grammaticality.
    /// English: "Use clear and concise language, avoiding passive voice and jargon"
    /// → reorder to produce different emphasis while preserving core meaning.
    /// </summary>
    public static string applyClauseReorder(Random rng, string text)
    {
        // Every comma splits, including one inside a number like "1,000". Pieces are trimmed and
        // empty ones dropped, so "a,,b" has two clauses. A final period stays with its clause and
        // moves with it.
        string[] clauses = text.Split(',', StringSplitOptions.None).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        if (clauses.Length < 2)
            return text;
        string[] items = (string[])clauses.Clone();
        // Fisher–Yates shuffle: index i swaps with a j drawn from [0, i], so every order can come
        // out, including the original one.
        for (int i = items.Length - 1; i >= 1; i--)
        {
            int j = rng.Next(i + 1);
            string tmp = items[i];
            items[i] = items[j];
            items[j] = tmp;
        }
        return string.Join(", ", items);
    }
    /// <summary>
    /// Applies one paraphrase strategy, returning None when it does not apply to the text.
    /// </summary>
    internal static FSharpOption<string> applyStrategy(Random rng, FSharpList<string> words, string text, DataAugmentation.ParaphraseStrategy strategy)
    {
        switch (strategy)
        {
            case DataAugmentation.ParaphraseStrategy.AdverbRepositioning adverbRepositioning:
            {
                // Words are compared with their punctuation attached, so "carefully." does not end
                // in "ly". A length over 3 keeps very short words out; "only" (4 letters) still
                // matches. Only the first match is moved.
                var adverbs = words.Where(w => w.Length > 3 && adverbRepositioning.suffixes.Any(suffix => w.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))).ToList();
                if (adverbs.Count == 0)
                    return null;
                string adverb = adverbs[0];
                // Removes every word equal to the adverb (ordinal, case-sensitive), so repeats of
                // it collapse into the single copy at the front. If it was already first, the text
                // comes back unchanged but still counts as applied.
                var rest = words.Where(w => !string.Equals(w, adverb));
                return FSharpOption<string>.Some(string.Join(" ", new[] { adverb }.Concat(rest)));
            }
            case DataAugmentation.ParaphraseStrategy.ConjunctionSwap conjunctionSwap:
            {
                // Only the first conjunction found is used, matched as a whole word and ignoring
                // case. A conjunction that is the first or last word has nothing on one side, so
                // it yields None.
                int found = words.ToList().FindIndex(w => conjunctionSwap.conjunctions.Any(c => string.Equals(w, c, StringComparison.OrdinalIgnoreCase)));
                if (found > 0 && found < words.Length - 1)
                {
                    string conjunction = words[found];
                    var pre = words.Take(found);
                    var post = words.Skip(found + 1);
                    // "tea and biscuits" becomes "biscuits and tea"; the conjunction keeps its own
                    // casing.
                    return FSharpOption<string>.Some(string.Join(" ", post.Concat(new[] { conjunction }).Concat(pre)));
                }
                return null;
            }
            // Reached only by ClauseReorderCase, the one remaining case.
            default:
                // Text without a comma has at most one clause, so it is skipped without calling
                // applyClauseReorder.
                if (text.Contains(","))
                {
                    string result = applyClauseReorder(rng, text);
                    // A shuffle that lands on the original order counts as not applied, so the
                    // next strategy gets a turn. Rejoining with ", " can still differ from the
                    // input by spacing alone: "a,b" kept in order becomes "a, b" and is returned.
                    return !string.Equals(result, text) ? FSharpOption<string>.Some(result) : null;
                }
                return null;
        }
    }
    /// <summary>
    /// Applies paraphrase to a text by trying the strategies in random order and using the first that applies.
    /// Language is auto-detected to use language-specific strategies.
    /// </summary>
    public static string applyParaphrase(Random rng, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return text;
        FSharpList<string> words = ListModule.OfArray(text.Split(' ', StringSplitOptions.None));
        // Counts space-separated pieces, including empty ones from double spaces. With fewer than
        // three pieces the text is returned unchanged.
        if (words.Length < 3)
            return text;
        FSharpList<DataAugmentation.ParaphraseStrategy> strategies = getStrategies(detectLanguageCode(text));
        if (strategies.IsEmpty)
            return text;
        // ToList evaluates the sort keys at once, one rng.Next draw per strategy, which gives a
        // random try order. OrderBy is stable, so tied keys keep list order.
        var remaining = strategies.OrderBy(_ => rng.Next()).ToList();
        // Select is lazy, so FirstOrDefault stops at the first strategy that yields Some. Later
        // strategies never run and draw nothing from rng.
        FSharpOption<string> opt = remaining.Select(s => applyStrategy(rng, words, text, s)).FirstOrDefault(r => r != null);
        return opt != null ? opt.Value : text;
    }
    /// <summary>
    /// Applies paraphrase augmentation to SFT examples.
    /// </summary>
    public static FSharpList<SftExample> augmentSftWithParaphrase(Random rng, FSharpList<SftExample> examples) =>
        ListModule.Map(FSharpFunc<SftExample, SftExample>.FromConverter(example => paraphraseSftExample(rng, example)), examples);
    /// <summary>
    /// Applies paraphrase augmentation to DPO examples.
    /// </summary>
    public static FSharpList<DpoExample> augmentDpoWithParaphrase(Random rng, FSharpList<DpoExample> examples) =>
        ListModule.Map(FSharpFunc<DpoExample, DpoExample>.FromConverter(example => paraphraseDpoExample(rng, example)), examples);
}
