/*
 * Builds a data mixture from a JSON config file and loads each source's tokens from its corpus.
 * readMixConfig parses the sources and hands them to parseDataMixture, then returns the mixture
 * only if validateMixture accepts it. parseCurriculumSchedule reads the staged domain weights of a
 * curriculum section and orders them by start step. normalizeWeights turns the raw source weights
 * into fractions, and loadSourceTokens reads up to a source's token budget from its resolved
 * corpus path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using static Cyvivex.Types;

namespace Cyvivex
{
    public static partial class DataMixture
    {
        /// Normalize the source weights so they sum to 1. When every weight is zero (or the
        /// total is not positive) the sources share the mass uniformly.
        internal static FSharpList<float> normalizeWeights(FSharpList<DataSource> sources)
        {
            var count = sources.Length;
            if (count == 0) return FSharpList<float>.Empty;
            // With weights 2, 1 and 1 the total is 4, so the result is 0.5, 0.25 and 0.25 in the
            // sources' order.
            var total = sources.Sum(s => s.Weight);
            // A non-positive total, such as four zero weights, would divide by zero or give
            // negative shares, so each source gets 1/count instead: 0.25 each for four sources.
            if (total <= 0f) return ListModule.Replicate(count, 1f / count);
            return ListModule.OfSeq(sources.Select(s => s.Weight / total));
        }

        /// Load the tokens of one source from its pre-tokenized FUGE corpus (.fuge, or .fuge.zst
        /// which is decompressed alongside). A token budget caps how many tokens are read.
        internal static FSharpResult<SourceData, CyvivexError> loadSourceTokens(DataSource source)
        {
            var resolved = CorpusCompression.resolveCorpusPath(source.Path);
            if (resolved.IsError) return FSharpResult<SourceData, CyvivexError>.NewError(resolved.ErrorValue);

            // The first item of the resolved path tuple is the file opened; any error from
            // resolving or opening is passed on unchanged.
            var opened = Ingest.openCorpusReader(resolved.ResultValue.Item1);
            if (opened.IsError) return FSharpResult<SourceData, CyvivexError>.NewError(opened.ErrorValue);

            using IDisposable reader = opened.ResultValue;
            var corpus = opened.ResultValue;
            var available = corpus.TokenCount;
            // With a budget of 1,000 and 600 tokens available the count is 600; without a budget
            // every available token is taken.
            var count = source.TokenBudget.IsSome ? Math.Min(available, source.TokenBudget.Item) : available;
            // The cap keeps the int cast in the readTokens call in range for one array.
            count = Math.Min(count, (long)Array.MaxLength);
            // An empty corpus or a budget of zero or less gives DataSourceEmpty for the source's
            // domain instead of an empty token array.
            if (count <= 0L) return FSharpResult<SourceData, CyvivexError>.NewError(CyvivexError.NewDataSourceEmpty(source.Domain));

            // Tokens are read from the start of the corpus while the reader is still open; the
            // using declaration disposes it when the method returns.
            var tokens = Ingest.readTokens(corpus, 0L, (int)count);
            return FSharpResult<SourceData, CyvivexError>.NewOk(new SourceData(source.Domain, tokens, count));
        }

        /// Parse a curriculum section: {"stages": [{"stepStart", "stepEnd", "weights": {domain: w}}],
        /// "transitionMode": ...}. Stages are sorted by their start step.
        internal static FSharpResult<CurriculumSchedule, CyvivexError> parseCurriculumSchedule(JsonElement elem)
        {
            if (!elem.TryGetProperty("stages", out var stagesProp) || stagesProp.ValueKind != JsonValueKind.Array)
                return invalid<CurriculumSchedule>("Curriculum section requires a 'stages' array");

            var stages = new List<CurriculumStage>();
            foreach (var stage in stagesProp.EnumerateArray())
            {
                var weights = MapModule.Empty<string, float>();
                // A missing "weights", "stepStart" or "stepEnd" makes GetProperty throw instead of
                // returning an error result; if a domain appears twice, Map.Add keeps the later
                // weight.
                foreach (var weight in stage.GetProperty("weights").EnumerateObject())
                    weights = weights.Add(weight.Name, weight.Value.GetSingle());
                stages.Add(new CurriculumStage(stage.GetProperty("stepStart").GetInt32(), stage.GetProperty("stepEnd").GetInt32(), weights));
            }

            // OrderBy is stable, so stages with the same start step keep their file order.
            var sorted = ListModule.OfSeq(stages.OrderBy(s => s.StartStep));
            return finishCurriculumSchedule(elem, sorted);
        }

        /// Read and parse a mix config file:
        /// {"sources": [{"path", "domain", "weight", "format", "tokenBudget"?}], "strategy", "curriculum"?,
        ///  "totalTokenBudget"?, "seed"}. The parsed mixture is validated before it is returned.
        internal static FSharpResult<Types.DataMixture, CyvivexError> readMixConfig(string configPath)
        {
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(configPath));
                var root = doc.RootElement;
                if (!root.TryGetProperty("sources", out var sourcesProp) || sourcesProp.ValueKind != JsonValueKind.Array)
                    return invalid<Types.DataMixture>("Config requires a 'sources' array");

                var sources = new List<DataSource>();
                foreach (var src in sourcesProp.EnumerateArray())
                {
                    var format = parseDataFormat(src.GetProperty("format"));
                    if (format.IsError) return invalid<Types.DataMixture>(format.ErrorValue);
                    var budget =
                        src.TryGetProperty("tokenBudget", out var budgetProp) && budgetProp.ValueKind != JsonValueKind.Null
                            ? FSharpValueOption<long>.NewValueSome(budgetProp.GetInt64())
                            : FSharpValueOption<long>.ValueNone;
                    sources.Add(new DataSource(
                        src.GetProperty("path").GetString(),
                        src.GetProperty("domain").GetString(),
                        src.GetProperty("weight").GetSingle(),
                        format.ResultValue,
                        budget));
                }

                var mixture = parseDataMixture(root, ListModule.OfSeq(sources));
                if (mixture.IsError) return mixture;
                // Structural parsing succeeded, but the mixture is still rejected if validation
                // fails, and only the validation error is returned.
                var validation = validateMixture(mixture.ResultValue);
                if (validation.IsError) return FSharpResult<Types.DataMixture, CyvivexError>.NewError(validation.ErrorValue);
                return mixture;
            }
            catch (Exception ex)
            {
                // File errors, malformed JSON, missing properties and wrongly typed values all end
                // here as an invalid-config error naming the path.
                return invalid<Types.DataMixture>("Failed to read mix config '" + configPath + "': " + ex.Message);
            }
        }
    }
}
