/*
 * Converts between Parquet files and F# lists of three record types: plain text documents,
 * examples with system, user and assistant strings, and examples with system, prompt, chosen and
 * rejected strings. Each reader opens the file and resolves its required columns through
 * requireColumn, which throws if one is absent. It looks up an optional "system" column, then
 * hands a per-group lambda to collectRowGroups, which runs it over every row group in order and
 * appends the results. Each writer builds a fixed all-string schema, projects each record field
 * into a parallel array, and writes the arrays as a single row group in schema order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Parquet;
using Parquet.Schema;

namespace Cyvivex
{
    public static class ParquetIO
    {
        /// <summary>Get a required column from the reader, or throw</summary>
        internal static DataField requireColumn(ParquetReader reader, string name)
        {
            // The name match is exact and case-sensitive, and only the first matching field is
            // taken; Array.Find yields null when nothing matches, which the next check turns into
            // an exception.
            DataField field = Array.Find(reader.Schema.GetDataFields(), f => string.Equals(f.Name, name));
            if (field == null)
                throw new ArgumentException($"Required column '{name}' not found in Parquet file");
            return field;
        }

        /// <summary>Read all row groups from a Parquet reader, concatenating the values of each group into one list</summary>
        private static async Task<FSharpList<T>> collectRowGroups<T>(Func<ParquetRowGroupReader, Task<FSharpList<T>>> readGroup, ParquetReader reader)
        {
            // Starting from the empty list means a file with zero row groups yields an empty list
            // rather than failing.
            FSharpList<T> acc = FSharpList<T>.Empty;
            for (int i = 0; i < reader.RowGroupCount; i++)
            {
                using ParquetRowGroupReader rg = reader.OpenRowGroupReader(i);
                FSharpList<T> vals = await readGroup(rg);
                // Appending each group's values after the accumulated ones keeps rows in file
                // order, group 0 first.
                acc = ListModule.Append(acc, vals);
            }
            return acc;
        }

        // ---- Document ----

        public static async Task<FSharpList<Types.Document>> readDocumentsAsync(string path)
        {
            // The stream stays open across the whole read because collectRowGroups is awaited
            // inside this method's using scope.
            await using FileStream fs = File.OpenRead(path);
            ParquetReader reader = await ParquetReader.CreateAsync(fs);
            DataField textField = requireColumn(reader, "text");
            return await collectRowGroups<Types.Document>(async rg =>
            {
                // The buffer is sized to the group's row count so ReadAsync fills exactly one slot
                // per row.
                string[] tc = new string[rg.RowCount];
                await rg.ReadAsync(textField, tc);
                var docs = new List<Types.Document>();
                for (int i = 0; i < tc.Length; i++)
                {
                    string text = tc[i];
                    // Null and empty texts are skipped, so rows "a", null and "" yield one
                    // document; each document's source is the path of the file being read.
                    if (text != null && text != "")
                        docs.Add(new Types.Document(path, text));
                }
                return ListModule.OfSeq(docs);
            }, reader);
        }

        /// <summary>
        /// Writes "source" and "text" columns; readDocumentsAsync later ignores the stored source
        /// and uses the file path instead.
        /// </summary>
        public static async Task writeDocumentsAsync(string path, FSharpList<Types.Document> docs)
        {
            var schema = new ParquetSchema(
                new DataField<string>("source"),
                new DataField<string>("text"));
            string[] sources = docs.Select(d => d.Source).ToArray();
            string[] texts = docs.Select(d => d.Text).ToArray();
            await using FileStream fs = File.Create(path);
            await using ParquetWriter writer = await ParquetWriter.CreateAsync(schema, fs);
            using ParquetRowGroupWriter rg = writer.CreateRowGroup();
            // DataFields indices follow the constructor order of the schema, so index 0 is
            // "source" and index 1 is "text".
            await rg.WriteAsync(schema.DataFields[0], sources);
            await rg.WriteAsync(schema.DataFields[1], texts);
        }

        // ---- SftExample ----

        public static async Task<FSharpList<Types.SftExample>> readSftExamplesAsync(string path)
        {
            await using FileStream fs = File.OpenRead(path);
            ParquetReader reader = await ParquetReader.CreateAsync(fs);
            DataField userField = requireColumn(reader, "user");
            DataField assistantField = requireColumn(reader, "assistant");
            // The system column is optional; systemField stays null when the file lacks it.
            DataField systemField = Array.Find(reader.Schema.GetDataFields(), f => string.Equals(f.Name, "system"));
            // Reads one whole string column of a row group into an array of RowCount entries.
            async Task<string[]> readStrings(ParquetRowGroupReader rg, DataField field)
            {
                var values = new string[rg.RowCount];
                await rg.ReadAsync(field, values);
                return values;
            }
            return await collectRowGroups<Types.SftExample>(async rg =>
            {
                string[] users = await readStrings(rg, userField);
                string[] assistants = await readStrings(rg, assistantField);
                FSharpOption<string>[] systems;
                // With a system column present, every value is wrapped in Some, even null or empty
                // ones; the later loop normalises those.
                if (systemField != null)
                {
                    string[] systemCol = await readStrings(rg, systemField);
                    systems = new FSharpOption<string>[systemCol.Length];
                    for (int i = 0; i < systemCol.Length; i++)
                        systems[i] = FSharpOption<string>.Some(systemCol[i]);
                }
                else
                {
                    // Without a system column, one None per user row keeps the arrays aligned by
                    // index.
                    systems = new FSharpOption<string>[users.Length];
                    for (int i = 0; i < users.Length; i++)
                        systems[i] = FSharpOption<string>.None;
                }
                var examples = new List<Types.SftExample>();
                // The user column drives the row count; the assistant and system arrays are
                // indexed with the same i, so all are expected to have equal length.
                for (int i = 0; i < users.Length; i++)
                {
                    // A None option is null at runtime, so the null test covers None; Some(null)
                    // and Some("") also collapse to None, e.g. a stored "" reads back as no system
                    // text.
                    FSharpOption<string> system = systems[i] != null && !string.IsNullOrEmpty(systems[i].Value) ? systems[i] : FSharpOption<string>.None;
                    examples.Add(new Types.SftExample(system, users[i], assistants[i]));
                }
                return ListModule.OfSeq(examples);
            }, reader);
        }

        public static async Task writeSftExamplesAsync(string path, FSharpList<Types.SftExample> examples)
        {
            var schema = new ParquetSchema(
                new DataField<string>("system"),
                new DataField<string>("user"),
                new DataField<string>("assistant"));
            // A missing system value is written as "", which the reader's empty check turns back
            // into None, so absence round-trips.
            string[] systems = examples.Select(e => OptionModule.DefaultValue("", e.System)).ToArray();
            string[] users = examples.Select(e => e.User).ToArray();
            string[] assistants = examples.Select(e => e.Assistant).ToArray();
            await using FileStream fs = File.Create(path);
            await using ParquetWriter writer = await ParquetWriter.CreateAsync(schema, fs);
            using ParquetRowGroupWriter rg = writer.CreateRowGroup();
            await rg.WriteAsync(schema.DataFields[0], systems);
            await rg.WriteAsync(schema.DataFields[1], users);
            await rg.WriteAsync(schema.DataFields[2], assistants);
        }

        // ---- DpoExample ----

        public static async Task<FSharpList<Types.DpoExample>> readDpoExamplesAsync(string path)
        {
            await using FileStream fs = File.OpenRead(path);
            ParquetReader reader = await ParquetReader.CreateAsync(fs);
            DataField promptField = requireColumn(reader, "prompt");
            DataField chosenField = requireColumn(reader, "chosen");
            DataField rejectedField = requireColumn(reader, "rejected");
            DataField systemField = Array.Find(reader.Schema.GetDataFields(), f => string.Equals(f.Name, "system"));
            async Task<string[]> readStrings(ParquetRowGroupReader rg, DataField field)
            {
                var values = new string[rg.RowCount];
                await rg.ReadAsync(field, values);
                return values;
            }
            // Same per-group shape as the other example reader, with three required columns
            // instead of two.
            return await collectRowGroups<Types.DpoExample>(async rg =>
            {
                string[] prompts = await readStrings(rg, promptField);
                string[] chosen = await readStrings(rg, chosenField);
                string[] rejected = await readStrings(rg, rejectedField);
                FSharpOption<string>[] systems;
                if (systemField != null)
                {
                    string[] systemCol = await readStrings(rg, systemField);
                    systems = new FSharpOption<string>[systemCol.Length];
                    for (int i = 0; i < systemCol.Length; i++)
                        systems[i] = FSharpOption<string>.Some(systemCol[i]);
                }
                else
                {
                    // The fallback is sized by the prompt column, the same length the building
                    // loop iterates over.
                    systems = new FSharpOption<string>[prompts.Length];
                    for (int i = 0; i < prompts.Length; i++)
                        systems[i] = FSharpOption<string>.None;
                }
                var examples = new List<Types.DpoExample>();
                for (int i = 0; i < prompts.Length; i++)
                {
                    // Identical normalisation to the other example reader: None, null and ""
                    // system values all become None.
                    FSharpOption<string> system = systems[i] != null && !string.IsNullOrEmpty(systems[i].Value) ? systems[i] : FSharpOption<string>.None;
                    examples.Add(new Types.DpoExample(system, prompts[i], chosen[i], rejected[i]));
                }
                return ListModule.OfSeq(examples);
            }, reader);
        }

        /// <summary>
        /// Columns are laid out as system, prompt, chosen, rejected; the arrays below are built in
        /// a different order but written by explicit index.
        /// </summary>
        public static async Task writeDpoExamplesAsync(string path, FSharpList<Types.DpoExample> examples)
        {
            var schema = new ParquetSchema(
                new DataField<string>("system"),
                new DataField<string>("prompt"),
                new DataField<string>("chosen"),
                new DataField<string>("rejected"));
            // The "prompt" column is filled from each record's User property.
            string[] prompts = examples.Select(e => e.User).ToArray();
            string[] chosen = examples.Select(e => e.Chosen).ToArray();
            string[] rejected = examples.Select(e => e.Rejected).ToArray();
            // None becomes "" here for the same round-trip reason as in writeSftExamplesAsync.
            string[] systems = examples.Select(e => OptionModule.DefaultValue("", e.System)).ToArray();
            await using FileStream fs = File.Create(path);
            await using ParquetWriter writer = await ParquetWriter.CreateAsync(schema, fs);
            using ParquetRowGroupWriter rg = writer.CreateRowGroup();
            // Each array goes to the field at the matching schema position, so index 0 receives
            // the system strings.
            await rg.WriteAsync(schema.DataFields[0], systems);
            await rg.WriteAsync(schema.DataFields[1], prompts);
            await rg.WriteAsync(schema.DataFields[2], chosen);
            await rg.WriteAsync(schema.DataFields[3], rejected);
        }
    }
}
