using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class SemanticKnowledge
    {
        /// <summary>Display labels of the parts of speech: (POS, label).</summary>
        internal static FSharpList<Tuple<Types.WordNetPos, string>> posLabels => StartupCode.SemanticKnowledge.posLabels;

        /// <summary>
        /// Lowercase a vocabulary token or WordNet word for lookup: surrounding whitespace and a
        /// leading BPE space marker ('Ġ' or '▁') are dropped.
        /// </summary>
        public static string normalizeToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return "";
            return token.Trim().TrimStart('\u0120', '\u2581').ToLowerInvariant();
        }

        /// <summary>
        /// Parse one line of a WNDB data file:
        /// "offset lex_filenum ss_type w_cnt word lex_id ... p_cnt ptr_symbol offset pos src/trg ... | gloss".
        /// The licence header (lines starting with a space) and malformed lines give None.
        /// </summary>
        internal static FSharpOption<Types.Synset> parseDataLine(Types.WordNetPos pos, string line)
        {
            if (string.IsNullOrWhiteSpace(line) || line[0] == ' ')
                return null;
            try
            {
                int bar = line.IndexOf(" | ", StringComparison.Ordinal);
                string head = bar >= 0 ? line.Substring(0, bar) : line;
                string gloss = bar >= 0 ? line.Substring(bar + 3).Trim() : "";
                string[] fields = head.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 4 || !int.TryParse(fields[0], NumberStyles.None, CultureInfo.InvariantCulture, out int offset))
                    return null;
                // The word count is two hex digits; each word is followed by its lex_id.
                int wordCount = int.Parse(fields[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                int index = 4;
                var words = new List<string>(wordCount);
                for (int w = 0; w < wordCount && index + 1 < fields.Length; w++, index += 2)
                    words.Add(fields[index]);
                var pointers = new List<Types.SynsetPointer>();
                if (index < fields.Length && int.TryParse(fields[index], NumberStyles.None, CultureInfo.InvariantCulture, out int pointerCount))
                {
                    index++;
                    for (int p = 0; p < pointerCount && index + 3 < fields.Length; p++, index += 4)
                    {
                        if (!int.TryParse(fields[index + 1], NumberStyles.None, CultureInfo.InvariantCulture, out int targetOffset))
                            continue;
                        FSharpValueOption<Types.WordNetPos> targetPos = fields[index + 2].Length > 0 ? parsePos(fields[index + 2][0]) : FSharpValueOption<Types.WordNetPos>.ValueNone;
                        pointers.Add(new Types.SynsetPointer(
                            parsePointerSymbol(fields[index]),
                            new Types.SynsetId(targetOffset, targetPos.IsSome ? targetPos.Item : pos)));
                    }
                }
                return FSharpOption<Types.Synset>.Some(new Types.Synset(
                    new Types.SynsetId(offset, pos),
                    ListModule.OfSeq(words),
                    gloss,
                    ListModule.OfSeq(pointers)));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Parse one line of a WNDB index file:
        /// "lemma pos synset_cnt p_cnt [ptr_symbol...] sense_cnt tagsense_cnt synset_offset...".
        /// The synset offsets are the last synset_cnt fields.
        /// </summary>
        internal static FSharpOption<Tuple<string, FSharpList<Types.SynsetId>>> parseIndexLine(Types.WordNetPos pos, string line)
        {
            if (string.IsNullOrWhiteSpace(line) || line[0] == ' ')
                return null;
            string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 4 || !int.TryParse(fields[2], NumberStyles.None, CultureInfo.InvariantCulture, out int synsetCount))
                return null;
            if (synsetCount <= 0 || synsetCount > fields.Length - 4)
                return null;
            var ids = new List<Types.SynsetId>(synsetCount);
            for (int i = fields.Length - synsetCount; i < fields.Length; i++)
            {
                if (!int.TryParse(fields[i], NumberStyles.None, CultureInfo.InvariantCulture, out int offset))
                    return null;
                ids.Add(new Types.SynsetId(offset, pos));
            }
            return FSharpOption<Tuple<string, FSharpList<Types.SynsetId>>>.Some(
                Tuple.Create(fields[0].ToLowerInvariant(), ListModule.OfSeq(ids)));
        }

        /// <summary>
        /// Find the synsets of a word: its English index entry plus any multilingual lemma with
        /// the same spelling. Spaces in the word match WordNet's underscores.
        /// </summary>
        public static FSharpList<Types.Synset> lookupWord(Types.WordNetDb db, string word)
        {
            string key = normalizeToken(word).Replace(' ', '_');
            FSharpOption<FSharpList<Types.SynsetId>> english = MapModule.TryFind(key, db.LemmaIndex);
            IEnumerable<Types.SynsetId> ids = english != null ? english.Value : Enumerable.Empty<Types.SynsetId>();
            ids = ids.Concat(
                db.MultiLingualIndex
                    .Where(kvp => string.Equals(normalizeToken(kvp.Key.Item2).Replace(' ', '_'), key))
                    .SelectMany(kvp => kvp.Value));
            return ListModule.OfSeq(
                ids.Distinct()
                    .Select(id => MapModule.TryFind(id, db.Synsets))
                    .Where(found => found != null)
                    .Select(found => found.Value));
        }
    }
}
