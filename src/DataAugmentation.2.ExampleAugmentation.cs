using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using static Cyvivex.Types;

namespace Cyvivex;

public static partial class DataAugmentation
{
    /// <summary>
    /// Applies synonym replacement to a document's text; the source stays the same.
    /// </summary>
    internal static Document augmentDocument(DataAugmentation.SynonymConfig synonymConfig, FSharpMap<string, FSharpList<string>> synonymMap, Random rng, Document document) =>
        new Document(document.Source, applySynonymReplacement(synonymConfig, synonymMap, rng, document.Text));

    /// <summary>
    /// Applies synonym replacement to the user turn of an SFT example. The assistant answer is the
    /// training target and is left as written.
    /// </summary>
    internal static SftExample augmentSftExample(DataAugmentation.SynonymConfig synonymConfig, FSharpMap<string, FSharpList<string>> synonymMap, Random rng, SftExample example) =>
        new SftExample(example.System, applySynonymReplacement(synonymConfig, synonymMap, rng, example.User), example.Assistant);

    /// <summary>
    /// Applies synonym replacement to the prompt of a DPO example; chosen and rejected are kept so
    /// the preference pair is unchanged.
    /// </summary>
    internal static DpoExample augmentDpoExample(DataAugmentation.SynonymConfig synonymConfig, FSharpMap<string, FSharpList<string>> synonymMap, Random rng, DpoExample example) =>
        new DpoExample(example.System, applySynonymReplacement(synonymConfig, synonymMap, rng, example.User), example.Chosen, example.Rejected);

    /// <summary>
    /// Paraphrases the user turn of an SFT example.
    /// </summary>
    internal static SftExample paraphraseSftExample(Random rng, SftExample example) =>
        new SftExample(example.System, applyParaphrase(rng, example.User), example.Assistant);

    /// <summary>
    /// Paraphrases the prompt of a DPO example.
    /// </summary>
    internal static DpoExample paraphraseDpoExample(Random rng, DpoExample example) =>
        new DpoExample(example.System, applyParaphrase(rng, example.User), example.Chosen, example.Rejected);

    /// <summary>
    /// Strategies for a detected language code; languages without their own list (or no detected
    /// language) use defaultStrategies.
    /// </summary>
    internal static FSharpList<DataAugmentation.ParaphraseStrategy> getStrategies(FSharpOption<string> languageCode)
    {
        if (languageCode == null)
            return defaultStrategies;
        var found = MapModule.TryFind(languageCode.Value, strategiesByLang);
        return found != null ? found.Value : defaultStrategies;
    }

    /// <summary>
    /// Parses a synonym map from JSON of the form {"word": ["synonym", ...], ...}. Every pair is
    /// added in both directions and lower-cased, as buildSynonymMap does. Entries that are not
    /// string arrays are skipped; malformed JSON throws.
    /// </summary>
    internal static FSharpMap<string, FSharpList<string>> loadSynonymMapFromJson(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var pairs = new List<Tuple<string, string>>();
        if (doc.RootElement.ValueKind == JsonValueKind.Object)
        {
            foreach (var entry in doc.RootElement.EnumerateObject())
            {
                if (entry.Value.ValueKind != JsonValueKind.Array)
                    continue;
                foreach (var synonym in entry.Value.EnumerateArray())
                {
                    if (synonym.ValueKind == JsonValueKind.String)
                        pairs.Add(Tuple.Create(entry.Name, synonym.GetString()));
                }
            }
        }
        return buildSynonymMap(ListModule.OfSeq(pairs));
    }
}
