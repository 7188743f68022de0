/*
 * Loads WordNet text files into an immutable WordNetDb and derives token mappings, coverage
 * statistics, word pairs and display strings from it. loadWordNetDb reads the data and index file
 * for each part of speech through injected fileExists and readLines functions, building a map of
 * synsets keyed by SynsetId and a lemma-to-synset-id index, with the multilingual index left
 * empty. loadMultiLingualLemmas returns a new db with that multilingual index extended, so callers
 * must keep its result. The lookup, pair and format methods only read a db, and no state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class SemanticKnowledge
    {
        /// <summary>Parse WordNet POS character to Types.WordNetPos</summary>
        public static FSharpValueOption<Types.WordNetPos> parsePos(char c)
        {
            // Matching is case-sensitive. Any character not listed, including 'N', yields
            // ValueNone, which callers treat as an unparseable line.
            switch (c)
            {
                case 'n':
                    return FSharpValueOption<Types.WordNetPos>.NewValueSome(Types.WordNetPos.Noun);
                case 'v':
                    return FSharpValueOption<Types.WordNetPos>.NewValueSome(Types.WordNetPos.Verb);
                case 'a':
                case 's':
                    // 's' = satellite adjective, treated as Adj for index purposes
                    return FSharpValueOption<Types.WordNetPos>.NewValueSome(Types.WordNetPos.Adjective);
                case 'r':
                    return FSharpValueOption<Types.WordNetPos>.NewValueSome(Types.WordNetPos.Adverb);
                // Pronoun and Numeral have no entry in posFileSuffixes, so they can only arrive
                // through multilingual lines, never from the loaded data files.
                case 'p':
                    return FSharpValueOption<Types.WordNetPos>.NewValueSome(Types.WordNetPos.Pronoun);
                case 'u':
                    return FSharpValueOption<Types.WordNetPos>.NewValueSome(Types.WordNetPos.Numeral);
                default:
                    return FSharpValueOption<Types.WordNetPos>.ValueNone;
            }
        }

        /// <summary>Parse a WordNet data pointer symbol string to WordNetRelation</summary>
        public static Types.WordNetRelation parsePointerSymbol(string symbol)
        {
            // Exact symbols are matched first. The two prefix checks below then catch the whole
            // family of holonym and meronym symbols, whatever their second character.
            switch (symbol)
            {
                case "!":
                    return Types.WordNetRelation.Antonym;
                case "@":
                // Instance hypernyms and instance hyponyms ("@i", "~i") are merged into the plain
                // relations, so getHypernymPairs also follows instance links.
                case "@i":
                    return Types.WordNetRelation.Hypernym;
                case "~":
                case "~i":
                    return Types.WordNetRelation.Hyponym;
                case "*":
                    return Types.WordNetRelation.Entailment;
                case "&":
                    return Types.WordNetRelation.SimilarTo;
            }
            if (symbol.StartsWith('#'))
                return Types.WordNetRelation.Holonym;
            if (symbol.StartsWith('%'))
                return Types.WordNetRelation.Meronym;
            return Types.WordNetRelation.OtherRelation;
        }

        /// <summary>POS file suffix pairs: (POS, file suffix)</summary>
        internal static FSharpList<Tuple<Types.WordNetPos, string>> posFileSuffixes { get; } =
            ListModule.OfArray(new[]
            {
                Tuple.Create(Types.WordNetPos.Noun, "noun"),
                Tuple.Create(Types.WordNetPos.Verb, "verb"),
                Tuple.Create(Types.WordNetPos.Adjective, "adj"),
                Tuple.Create(Types.WordNetPos.Adverb, "adv")
            });

        /// <summary>
        /// Load WordNet data from a directory containing standard WordNet files.
        /// readLines is injected for testability (use File.ReadAllLines in production).
        /// </summary>
        public static FSharpResult<Types.WordNetDb, string> loadWordNetDb(FSharpFunc<string, bool> fileExists, FSharpFunc<string, FSharpList<string>> readLines, string dataPath)
        {
            // The list order (noun, verb, adj, adv) fixes the read order. For a dataPath of
            // "dict", this produces paths such as "dict/data.noun" and "dict/index.adj", using the
            // platform's separator.
            var dataFiles =
                posFileSuffixes
                    .Select(t => Tuple.Create(t.Item1, Path.Combine(dataPath, "data." + t.Item2)))
                    .ToList();
            var indexFiles =
                posFileSuffixes
                    .Select(t => Tuple.Create(t.Item1, Path.Combine(dataPath, "index." + t.Item2)))
                    .ToList();

            // Only the data files decide success. If at least one data file exists but every index
            // file is absent, the result is Ok with an empty lemma index.
            bool anyExists = dataFiles.Any(t => fileExists.Invoke(t.Item2));
            if (!anyExists)
                return FSharpResult<Types.WordNetDb, string>.NewError($"No WordNet data files found in '{dataPath}'");

            // parseDataLine returns null for lines it rejects, and those lines are dropped.
            // Map.ofSeq keeps the last entry for a repeated SynsetId, so a later file or line
            // silently replaces an earlier synset with the same id.
            FSharpMap<Types.SynsetId, Types.Synset> synsets =
                MapModule.OfSeq(
                    dataFiles
                        .SelectMany(t =>
                            fileExists.Invoke(t.Item2)
                                ? readLines.Invoke(t.Item2)
                                    .Select(line => parseDataLine(t.Item1, line))
                                    .Where(parsed => parsed != null)
                                    .Select(parsed => parsed.Value)
                                : Enumerable.Empty<Types.Synset>())
                        .Select(s => Tuple.Create(s.Id, s)));

            // One lemma can appear in several index files. Grouping by lemma merges them into one
            // list with duplicates removed, in first-seen order. For example, a lemma with ids [A]
            // in index.noun and [B, A] in index.verb becomes [A, B].
            FSharpMap<string, FSharpList<Types.SynsetId>> index =
                MapModule.OfSeq(
                    indexFiles
                        .SelectMany(t =>
                            fileExists.Invoke(t.Item2)
                                ? readLines.Invoke(t.Item2)
                                    .Select(line => parseIndexLine(t.Item1, line))
                                    .Where(parsed => parsed != null)
                                    .Select(parsed => parsed.Value)
                                : Enumerable.Empty<Tuple<string, FSharpList<Types.SynsetId>>>())
                        .GroupBy(entry => entry.Item1)
                        .Select(group => Tuple.Create(
                            group.Key,
                            ListModule.OfSeq(group.SelectMany(entry => entry.Item2).Distinct()))));

            // SynsetCount and LemmaCount are the sizes of the maps after duplicate keys have
            // collapsed, not the number of lines read.
            return FSharpResult<Types.WordNetDb, string>.NewOk(
                new Types.WordNetDb(
                    synsets,
                    index,
                    MapModule.Empty<Tuple<string, string>, FSharpList<Types.SynsetId>>(),
                    synsets.Count,
                    index.Count));
        }

        /// <summary>
        /// Build a TokenSynsetMapping for each vocabulary token (index = token_id).
        /// Only tokens with at least one WordNet synset are included.
        /// </summary>
        public static FSharpList<Types.TokenSynsetMapping> buildTokenSynsetMap(Types.WordNetDb db, string[] vocabulary)
        {
            // The mapping's index is the token's position in the vocabulary array. Tokens whose
            // normalized form is missing from LemmaIndex, or maps to an empty list, are skipped,
            // so positions in the result can have gaps. The multilingual index is not consulted.
            return ListModule.OfSeq(
                vocabulary
                    .Select((token, i) =>
                    {
                        string normalized = normalizeToken(token);
                        FSharpOption<FSharpList<Types.SynsetId>> synsets = MapModule.TryFind(normalized, db.LemmaIndex);
                        if (synsets != null && !synsets.Value.IsEmpty)
                            return new Types.TokenSynsetMapping(i, normalized, synsets.Value);
                        return null;
                    })
                    .Where(mapping => mapping != null));
        }

        /// <summary>Compute semantic coverage statistics against a vocabulary.</summary>
        public static Types.SemanticCoverageStats computeCoverageStats(Types.WordNetDb db, string[] vocabulary)
        {
            // An empty vocabulary returns early so the ratio below never divides by zero. It still
            // reports the synset count and the languages.
            if (vocabulary.Length == 0)
            {
                return new Types.SemanticCoverageStats(
                    0,
                    0,
                    0.0,
                    db.SynsetCount,
                    ListModule.OfSeq(db.MultiLingualIndex.Select(kvp => kvp.Key.Item1).Distinct()));
            }
            FSharpList<Types.TokenSynsetMapping> mappings = buildTokenSynsetMap(db, vocabulary);
            // This counts tokens, not distinct words, so a repeated vocabulary entry that is found
            // counts once per occurrence. With 3 of 8 tokens found, the ratio is 0.375.
            int covered = mappings.Length;
            // Languages are the distinct first components of the multilingual keys. They are empty
            // until loadMultiLingualLemmas has added entries.
            FSharpList<string> languages =
                ListModule.OfSeq(db.MultiLingualIndex.Select(kvp => kvp.Key.Item1).Distinct());
            return new Types.SemanticCoverageStats(
                vocabulary.Length,
                covered,
                (double)covered / (double)vocabulary.Length,
                db.SynsetCount,
                languages);
        }

        /// <summary>Parse a multi-lingual line: "offset-pos\tlemma\tconfidence"</summary>
        public static FSharpValueOption<Tuple<Types.SynsetId, string>> parseMultiLingualLine(string line)
        {
            // Blank lines and lines starting with '#' are skipped. Only the first two tab fields
            // are read, so a line without a confidence field is still accepted.
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith('#'))
                return FSharpValueOption<Tuple<Types.SynsetId, string>>.ValueNone;
            string[] parts = line.Split('\t');
            if (parts.Length < 2)
                return FSharpValueOption<Tuple<Types.SynsetId, string>>.ValueNone;
            string synsetRefRaw = parts[0];       // e.g. "00037396-n"
            string lemma = parts[1].Trim();
            // The key is "offset-pos", e.g. "00037396-n".
            // We need to extract the WordNet offset: all digits before the last '-', then pos char.
            int dashIdx = synsetRefRaw.LastIndexOf('-');
            // This rejects a missing dash (-1), a leading dash (0) and a trailing dash, so the
            // character after the dash always exists. Only that one character is read as the POS.
            if (dashIdx <= 0 || dashIdx >= synsetRefRaw.Length - 1)
                return FSharpValueOption<Tuple<Types.SynsetId, string>>.ValueNone;
            string offsetStr = synsetRefRaw.Substring(0, dashIdx);
            char posChar = synsetRefRaw[dashIdx + 1];
            // For "00001740-v\trun", dashIdx is 8, offsetStr is "00001740", the offset parses to
            // 1740 and 'v' gives Verb, yielding (SynsetId(1740, Verb), "run").
            bool offsetOk = int.TryParse(offsetStr, out int offset);
            FSharpValueOption<Types.WordNetPos> pos = parsePos(posChar);
            if (offsetOk && pos.IsSome)
                return FSharpValueOption<Tuple<Types.SynsetId, string>>.NewValueSome(
                    Tuple.Create(new Types.SynsetId(offset, pos.Item), lemma));
            return FSharpValueOption<Tuple<Types.SynsetId, string>>.ValueNone;
        }

        /// <summary>
        /// Load a WordNet-MultiLingual lemma file and add entries to the db's lemma index.
        /// Expected format (tab-separated): offset TAB lemma TAB confidence TAB source_url
        /// </summary>
        public static Types.WordNetDb loadMultiLingualLemmas(FSharpFunc<string, FSharpList<string>> readLines, string language, string filePath, Types.WordNetDb db)
        {
            // Lines that fail to parse are dropped without error. The file is read eagerly before
            // the map is updated.
            List<Tuple<Types.SynsetId, string>> entries =
                readLines.Invoke(filePath)
                    .Select(parseMultiLingualLine)
                    .Where(parsed => parsed.IsSome)
                    .Select(parsed => parsed.Item)
                    .ToList();
            // Keys are (language, lemma) with the lemma stored exactly as trimmed, so lookups must
            // match its case. Each new id is prepended, and ids already listed under a key are not
            // added again, so reloading the same file changes nothing.
            FSharpMap<Tuple<string, string>, FSharpList<Types.SynsetId>> updated = db.MultiLingualIndex;
            foreach (Tuple<Types.SynsetId, string> entry in entries)
            {
                Types.SynsetId synsetId = entry.Item1;
                Tuple<string, string> key = Tuple.Create(language, entry.Item2);
                FSharpOption<FSharpList<Types.SynsetId>> found = MapModule.TryFind(key, updated);
                FSharpList<Types.SynsetId> existing = found != null ? found.Value : FSharpList<Types.SynsetId>.Empty;
                if (!existing.Contains(synsetId))
                    updated = updated.Add(key, FSharpList<Types.SynsetId>.Cons(synsetId, existing));
            }
            // Synsets, LemmaIndex and the counts are carried over unchanged, and the input db is
            // left as it was.
            return new Types.WordNetDb(db.Synsets, db.LemmaIndex, updated, db.SynsetCount, db.LemmaCount);
        }

        /// <summary>
        /// Return all (word, word) pairs that are wordnet synonyms (same synset, different word).
        /// Both words will be normalized (lowercase) for consistent vocabulary lookup.
        /// </summary>
        public static FSharpList<Tuple<string, string>> getSynonymPairs(Types.WordNetDb db)
        {
            return ListModule.OfSeq(
                db.Synsets.SelectMany(kvp =>
                {
                    Types.Synset synset = kvp.Value;
                    // Pairs are ordered and produced in both directions. A synset with words [a,
                    // b, c] yields six pairs, (a,b), (a,c), (b,a), (b,c), (c,a) and (c,b). The
                    // inequality is tested on the raw words before normalizing, and pairs repeated
                    // across synsets are not removed.
                    return synset.Words.SelectMany(w1 =>
                        synset.Words
                            .Where(w2 => w2 != w1)
                            .Select(w2 => Tuple.Create(normalizeToken(w1), normalizeToken(w2))));
                }));
        }

        /// <summary>
        /// Return all (hyponym, hypernym) pairs by following Hypernym pointers.
        /// Both words will be normalized (lowercase).
        /// </summary>
        public static FSharpList<Tuple<string, string>> getHypernymPairs(Types.WordNetDb db)
        {
            return ListModule.OfSeq(
                db.Synsets.SelectMany(kvp =>
                {
                    Types.Synset synset = kvp.Value;
                    // Pointers whose target synset is not in the db are dropped. Each remaining
                    // hypernym gives the cross product of words, so 2 words against a 3-word
                    // hypernym yield six (word, hypernym word) pairs.
                    return synset.Pointers
                        .Where(p => p.Relation.Equals(Types.WordNetRelation.Hypernym))
                        .Select(p => MapModule.TryFind(p.Target, db.Synsets))
                        .Where(hypernym => hypernym != null)
                        .SelectMany(hypernym => synset.Words.SelectMany(w =>
                            hypernym.Value.Words.Select(h => Tuple.Create(normalizeToken(w), normalizeToken(h)))));
                }));
        }

        /// <summary>Format a synset as a human-readable string.</summary>
        public static string formatSynset(Types.Synset synset)
        {
            Types.WordNetPos pos = synset.Id.Pos;
            string posStr;
            if (pos.IsNoun)
                posStr = "n";
            else if (pos.IsVerb)
                posStr = "v";
            else if (pos.IsAdjective)
                posStr = "adj";
            else if (pos.IsAdverb)
                posStr = "adv";
            else if (pos.IsPronoun)
                posStr = "pron";
            else
                posStr = "num";
            // For example, this produces "[n] dog, domestic dog — <gloss>", with words joined in
            // their stored order.
            return $"[{posStr}] {string.Join(", ", synset.Words)} — {synset.Gloss}";
        }

        /// <summary>Format coverage stats as a human-readable string.</summary>
        public static string formatCoverageStats(Types.SemanticCoverageStats stats)
        {
            double pct = stats.CoverageRatio * 100.0;
            // An empty language list is shown as "en". Otherwise the languages are sorted before
            // joining.
            string langs = stats.Languages.IsEmpty
                ? "en"
                : string.Join(", ", ListModule.Sort(stats.Languages));
            // The invariant culture keeps the decimal point fixed regardless of locale, so a ratio
            // of 0.375 prints as "37.5%". The three lines are separated by "\n" on every platform.
            return $"Coverage: {stats.MappedTokens} / {stats.TotalTokens} tokens ({pct.ToString("F1", CultureInfo.InvariantCulture)}%)\nSynsets: {stats.TotalSynsets}\nLanguages: {langs}";
        }
    }
}
