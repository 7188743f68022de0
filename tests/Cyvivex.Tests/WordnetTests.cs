/*
 * Tests the wordnet command and the WordNet loader in SemanticKnowledge against a tiny database in
 * the WNDB layout. WriteWndb fills a temporary folder with three noun, two verb and two adjective
 * synsets, replacing {key} placeholders with the byte offsets of the data lines they name. The
 * stats and lookup tests go through Cli.Run. The parser and hypernym tests call loadWordNetDb
 * directly, passing F# functions for file existence and line reading, so the parser test can hand
 * it lines without any file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

namespace Cyvivex.Tests
{
    public class WordnetTests
    {
        /// Writes a small WNDB folder in WordNet's own format: a licence header, data lines whose
        /// first field is their byte offset in the file, and index lines pointing at those offsets.
        static string WriteWndb()
        {
            var dir = Cli.TempDir();
            // One offset table serves all three parts of speech, so synset keys must be unique
            // across them. Data files are written before index files so that every key has its
            // offset when the indexes are filled.
            var offsets = new Dictionary<string, int>();
            // canine points to dog, which is written after it. While line sizes are computed, that
            // pointer is filled with eight zeros, which has the same width as the real offset
            // filled in later.
            WriteData(dir, "noun", offsets,
                ("canine", "{canine} 05 n 02 canine 0 canid 0 002 @ {carnivore} n 0000 ~ {dog} n 0000 | any of various fissiped mammals with nonretractile claws and typically long muzzles  "),
                ("carnivore", "{carnivore} 05 n 01 carnivore 0 001 ~ {canine} n 0000 | a terrestrial or aquatic flesh-eating mammal  "),
                ("dog", "{dog} 05 n 03 dog 0 domestic_dog 0 Canis_familiaris 0 001 @ {canine} n 0000 | a member of the genus Canis; \"the dog barked all night\"  "));
            WriteData(dir, "verb", offsets,
                ("bark", "{bark} 32 v 01 bark 0 001 @ {utter} v 0000 01 + 02 00 | make barking sounds; \"the dogs barked at the stranger\"  "),
                ("utter", "{utter} 32 v 01 utter 0 001 ~ {bark} v 0000 01 + 02 00 | articulate; either verbally or with a cry  "));
            WriteData(dir, "adj", offsets,
                ("big", "{big} 00 a 01 big 0 001 ! {small} a 0101 | above average in size  "),
                ("small", "{small} 00 a 01 small 0 001 ! {big} a 0101 | limited or below average in size  "));
            WriteIndex(dir, "noun", offsets,
                "canid n 1 2 @ ~ 1 0 {canine}", "canine n 1 2 @ ~ 1 0 {canine}", "canis_familiaris n 1 1 @ 1 0 {dog}",
                "carnivore n 1 1 ~ 1 0 {carnivore}", "dog n 1 1 @ 1 0 {dog}", "domestic_dog n 1 1 @ 1 0 {dog}");
            WriteIndex(dir, "verb", offsets, "bark v 1 1 @ 1 0 {bark}", "utter v 1 1 ~ 1 0 {utter}");
            WriteIndex(dir, "adj", offsets, "big a 1 1 ! 1 0 {big}", "small a 1 1 ! 1 0 {small}");
            return dir;
        }

        /// <summary>
        /// The header starts with spaces like WordNet's licence lines, which the loader does not
        /// read as synsets.
        /// </summary>
        const string Header = "  1 This software and database is a small test copy in the WordNet format.  \n";

        /// <summary>
        /// D8 pads an offset to eight digits, so 45 becomes 00000045. An unknown key also becomes
        /// eight zeros, so a line's length never depends on which keys are known yet.
        /// </summary>
        static string Fill(string line, Dictionary<string, int> offsets) =>
            Regex.Replace(line, @"\{(\w+)\}", m => offsets.TryGetValue(m.Groups[1].Value, out var o) ? o.ToString("D8") : "00000000");

        static void WriteData(string dir, string suffix, Dictionary<string, int> offsets, params (string Key, string Line)[] entries)
        {
            // Every offset has 8 digits, so the byte positions are known before the offsets are filled in.
            int position = Encoding.UTF8.GetByteCount(Header);
            foreach (var (key, line) in entries)
            {
                offsets[key] = position;
                // The extra byte is the newline. The first entry sits right after the header, and
                // each later one starts where the previous line and its newline end.
                position += Encoding.UTF8.GetByteCount(Fill(line, offsets)) + 1;
            }
            // File.WriteAllText writes UTF-8 without a byte order mark, so the file's bytes begin
            // exactly with the header and the computed offsets hold.
            File.WriteAllText(Path.Combine(dir, "data." + suffix), Header + string.Concat(entries.Select(e => Fill(e.Line, offsets) + "\n")));
        }

        /// <summary>
        /// Index lines end with two spaces and use the offsets WriteData has already recorded.
        /// </summary>
        static void WriteIndex(string dir, string suffix, Dictionary<string, int> offsets, params string[] lines) =>
            File.WriteAllText(Path.Combine(dir, "index." + suffix), Header + string.Concat(lines.Select(l => Fill(l, offsets) + "  \n")));

        [Fact]
        public void Stats_prints_synsets_lemmas_and_synsets_per_part_of_speech()
        {
            var (code, output) = Cli.Run("wordnet", "stats", "--data", WriteWndb());
            Assert.Equal(0, code);
            Assert.Contains("Synsets: 7", output);
            // The ten lemmas are all the words of the seven synsets. There is no adverb file, so
            // adv counts zero.
            Assert.Contains("Lemmas: 10", output);
            Assert.Contains("  noun: 3", output);
            Assert.Contains("  verb: 2", output);
            Assert.Contains("  adj: 2", output);
            Assert.Contains("  adv: 0", output);

            // A missing --fi file or --tokenizer folder is a missing path, found before any statistics.
            foreach (var option in new[] { "--fi", "--tokenizer" })
            {
                (code, output) = Cli.Run("wordnet", "stats", "--data", WriteWndb(), option, "missing");
                Assert.Equal(2, code);
                Assert.DoesNotContain("Synsets:", output);
            }
        }

        [Fact]
        public void Lookup_of_a_Finnish_lemma_prints_its_English_synset_with_gloss()
        {
            var dir = WriteWndb();
            var fi = Path.Combine(dir, "fi.tsv");
            // Splitting the filled index line on spaces puts the synset offset at field 7. It
            // comes after the lemma, the part of speech, two counts, the pointer symbol and two
            // more counts.
            var dogOffset = File.ReadAllLines(Path.Combine(dir, "index.noun")).Single(l => l.StartsWith("dog ")).Split(' ')[7];
            // The mapping file pairs offset-pos with a Finnish lemma; its first line starts with #
            // as a header.
            File.WriteAllText(fi, "# offset-pos\tlemma\n" + dogOffset + "-n\tkoira\n");
            var (code, output) = Cli.Run("wordnet", "lookup", "--data", dir, "--fi", fi, "koira");
            Assert.Equal(0, code);
            Assert.Contains("Found 1 synset(s) for 'koira':", output);
            // Words keep their data-file case and order, and the gloss loses its trailing spaces.
            Assert.Contains("[n] dog, domestic_dog, Canis_familiaris — a member of the genus Canis; \"the dog barked all night\"", output);
        }

        [Fact]
        public void Data_line_parser_reads_words_gloss_and_pointers_but_not_verb_frames_or_header()
        {
            // The loader must skip both the header line and the verb frames at the end of the data
            // line (02 + 02 00 + 26 00).
            var lines = ListModule.OfArray(new[]
            {
                "  1 This software and database is being provided to you, the LICENSEE, by  ",
                "01047614 32 v 01 bark 1 002 @ 00942008 v 0000 + 07376731 n 0101 02 + 02 00 + 26 00 | speak in an unfriendly tone; \"She barked into the dictaphone\"  ",
            });
            // Only data.verb is reported as present, and the reader returns these two lines for
            // any path, so a single synset is expected.
            var db = SemanticKnowledge.loadWordNetDb(
                FSharpFunc<string, bool>.FromConverter(path => path.EndsWith("data.verb")),
                FSharpFunc<string, FSharpList<string>>.FromConverter(_ => lines),
                "/wndb").ResultValue;
            var synset = Assert.Single(db.Synsets).Value;
            Assert.Equal(new Types.SynsetId(1047614, Types.WordNetPos.Verb), synset.Id);
            Assert.Equal(new[] { "bark" }, synset.Words);
            Assert.Equal("speak in an unfriendly tone; \"She barked into the dictaphone\"", synset.Gloss);
            // The pointer count 002 allows exactly two pointers, @ as Hypernym and + as
            // OtherRelation; the trailing frames add none.
            Assert.Equal(new[]
            {
                new Types.SynsetPointer(Types.WordNetRelation.Hypernym, new Types.SynsetId(942008, Types.WordNetPos.Verb)),
                new Types.SynsetPointer(Types.WordNetRelation.OtherRelation, new Types.SynsetId(7376731, Types.WordNetPos.Noun)),
            }, synset.Pointers);
        }

        [Fact]
        public void Hypernym_pairs_follow_the_pointer_to_the_target_synset()
        {
            var dir = WriteWndb();
            var db = SemanticKnowledge.loadWordNetDb(
                FSharpFunc<string, bool>.FromConverter(File.Exists),
                FSharpFunc<string, FSharpList<string>>.FromConverter(path => ListModule.OfArray(File.ReadAllLines(path))),
                dir).ResultValue;
            var pairs = SemanticKnowledge.getHypernymPairs(db).ToList();
            Assert.Contains(Tuple.Create("dog", "canine"), pairs);
            Assert.Contains(Tuple.Create("canis_familiaris", "canid"), pairs);
            Assert.Contains(Tuple.Create("canine", "carnivore"), pairs);
            Assert.Contains(Tuple.Create("bark", "utter"), pairs);
            Assert.DoesNotContain(Tuple.Create("dog", "dog"), pairs);
            // Each hypernym pointer pairs every lowercased word of the source with every word of
            // the target. Dog's 3 words pair with canine's 2, canine's 2 with carnivore's 1, and
            // bark with utter. The ~ and ! pointers add nothing, which gives 9.
            Assert.Equal(3 * 2 + 2 * 1 + 1, pairs.Count);
        }
    }
}
