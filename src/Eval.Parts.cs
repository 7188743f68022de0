using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Eval
    {
        internal static class Constants
        {
            /// <summary>Most rows the datasets API returns for one request.</summary>
            internal const int HuggingFaceApiMaxPageSize = 100;
        }

        /// <summary>HumanEval scoring.</summary>
        internal static class HumanEval
        {
            /// <summary>
            /// Unbiased pass@k for n samples of which c pass: 1 − C(n−c, k) / C(n, k), computed as a
            /// running product so large n does not overflow. 1 when fewer than k samples fail.
            /// </summary>
            internal static float passAtK(int n, int c, int k)
            {
                if (n - c < k) return 1.0f;
                double ratio = 1.0;
                for (int i = n - c + 1; i <= n; i++)
                {
                    ratio *= 1.0 - (double)k / i;
                }
                return (float)(1.0 - ratio);
            }
        }

        /// <summary>Labels A, B, C … for n answer choices.</summary>
        internal static string[] mcqChoiceLabels(int n) =>
            Enumerable.Range(0, Math.Max(0, n)).Select(i => ((char)('A' + i)).ToString()).ToArray();

        /// <summary>Log-probability of tokenId at position pos of a [1, seq, vocab] logits tensor.</summary>
        static float tokenLogProb(torch.Tensor logits, int pos, int tokenId)
        {
            using var row = logits[0, pos];
            using var logProbs = torch.nn.functional.log_softmax(row, 0);
            using var value = logProbs[tokenId];
            return value.item<float>();
        }

        /// <summary>Rows endpoint of the datasets API for one page of a benchmark split.</summary>
        static string datasetApiUrl(Types.BenchmarkType benchmark, string split, int offset, int length)
        {
            var (datasetName, config) = datasetInfo(benchmark);
            return $"https://datasets-server.huggingface.co/rows?dataset={Uri.EscapeDataString(datasetName)}&config={Uri.EscapeDataString(config)}&split={Uri.EscapeDataString(split)}&offset={offset}&length={length}";
        }

        /// <summary>The raw JSON of each element of a rows response's "rows" array; none when it has no rows.</summary>
        static string[] parseApiResponseRows(string responseBody)
        {
            using var doc = JsonDocument.Parse(responseBody);
            if (!doc.RootElement.TryGetProperty("rows", out var rows) || rows.ValueKind != JsonValueKind.Array)
                return Array.Empty<string>();
            return rows.EnumerateArray().Select(r => r.GetRawText()).ToArray();
        }

        /// <summary>The "num_rows_total" of a rows response, or 0 when absent.</summary>
        static int parseApiResponseTotalRows(string responseBody)
        {
            using var doc = JsonDocument.Parse(responseBody);
            return doc.RootElement.TryGetProperty("num_rows_total", out var total) && total.TryGetInt32(out int n) ? n : 0;
        }

        /// <summary>
        /// Compression profile from one benchmark run: the score, mapped to 0..1, is the benchmark
        /// signal and its shortfall from 1 the degradation risk; the other signals stay absent.
        /// </summary>
        public static CompressionPipeline.CompressionCoDesignConfig deriveCompressionCoDesignProfile(Types.BenchmarkResult result)
        {
            float quality = metricToQualityScore(result.Metric, result.Score);
            var observation = new RuntimeOutcomeObservation(
                FSharpValueOption<float>.NewValueSome(quality),
                FSharpValueOption<float>.ValueNone,
                FSharpValueOption<float>.ValueNone,
                FSharpValueOption<float>.ValueNone,
                FSharpValueOption<float>.ValueNone,
                FSharpValueOption<float>.NewValueSome(1.0f - quality));
            return deriveRuntimeCompressionCoDesignProfile(observation);
        }

        /// <summary>
        /// A signal present in the newer profile replaces the stored one; a signal it lacks keeps
        /// the stored value. The compression pressure is the newer one.
        /// </summary>
        internal static CompressionPipeline.CompressionCoDesignConfig mergeCompressionCoDesignProfiles(
            CompressionPipeline.CompressionCoDesignConfig stored,
            CompressionPipeline.CompressionCoDesignConfig newer)
        {
            static FSharpValueOption<float> pick(FSharpValueOption<float> older, FSharpValueOption<float> latest) =>
                latest.IsSome ? latest : older;

            var a = stored.OutcomeSignals;
            var b = newer.OutcomeSignals;
            return new CompressionPipeline.CompressionCoDesignConfig(
                new CompressionPipeline.CompressionOutcomeSignals(
                    pick(a.BenchmarkScore, b.BenchmarkScore),
                    pick(a.QualityScore, b.QualityScore),
                    pick(a.CoherenceScore, b.CoherenceScore),
                    pick(a.SafetyScore, b.SafetyScore),
                    pick(a.RouterHitRate, b.RouterHitRate)),
                newer.CompressionPressure);
        }

        /// <summary>A profile written by saveCompressionCoDesignProfile (same JSON options).</summary>
        internal static CompressionPipeline.CompressionCoDesignConfig deserializeCompressionCoDesignProfile(string json) =>
            JsonSerializer.Deserialize<CompressionPipeline.CompressionCoDesignConfig>(json, evalJsonOptions);

        /// <summary>"json", "html" or "both" (any case, trimmed); None for anything else.</summary>
        internal static FSharpOption<Types.EvalOutputFormat> parseEvalOutputFormatName(string input, Unit unitVar)
        {
            switch (input.Trim().ToLowerInvariant())
            {
                case "json": return FSharpOption<Types.EvalOutputFormat>.Some(Types.EvalOutputFormat.Json);
                case "html": return FSharpOption<Types.EvalOutputFormat>.Some(Types.EvalOutputFormat.Html);
                case "both": return FSharpOption<Types.EvalOutputFormat>.Some(Types.EvalOutputFormat.Both);
                default: return null;
            }
        }

        /// <summary>A benchmark result as indented JSON, with the metric as its name.</summary>
        public static string serializeBenchmarkResult(Types.BenchmarkResult result)
        {
            var subScores = new Dictionary<string, float>();
            foreach (var kv in result.SubScores)
                subScores[kv.Key] = kv.Value;
            var payload = new Dictionary<string, object>
            {
                ["benchmarkName"] = result.BenchmarkName,
                ["score"] = result.Score,
                ["metric"] = result.Metric.ToString(),
                ["numSamples"] = result.NumSamples,
                ["fewShot"] = result.FewShot,
                ["subScores"] = subScores,
                ["timestamp"] = result.Timestamp,
                ["modelConfig"] = result.ModelConfig,
                ["step"] = result.Step
            };
            return JsonSerializer.Serialize(payload, new JsonSerializerOptions(evalJsonOptions) { WriteIndented = true });
        }

        /// <summary>
        /// Evaluation samples from JSONL lines: "instruction" and "response" are required,
        /// "reference" and "context" (or "grounding_context") optional. Blank lines and lines that
        /// are not such an object are skipped.
        /// </summary>
        public static FSharpList<Types.EvalSample> parseEvalSamplesFromJsonl(string[] lines)
        {
            static FSharpValueOption<string> optional(JsonElement root, params string[] names)
            {
                foreach (string name in names)
                {
                    if (root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String)
                        return FSharpValueOption<string>.NewValueSome(v.GetString());
                }
                return FSharpValueOption<string>.ValueNone;
            }

            var samples = new List<Types.EvalSample>();
            foreach (string line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                try
                {
                    using var doc = JsonDocument.Parse(line);
                    var root = doc.RootElement;
                    if (root.ValueKind != JsonValueKind.Object) continue;
                    var instruction = optional(root, "instruction");
                    var response = optional(root, "response");
                    if (!instruction.IsSome || !response.IsSome) continue;
                    samples.Add(new Types.EvalSample(
                        instruction.Value,
                        response.Value,
                        optional(root, "reference"),
                        optional(root, "context", "grounding_context")));
                }
                catch (JsonException)
                {
                    // Not JSON: skipped like any other unusable line.
                }
            }
            return ListModule.OfSeq(samples);
        }
    }

    /// <summary>Checks of JSON text against the small JSON schemas in Types.GuardTypes.</summary>
    public static class JsonGuards
    {
        /// <summary>
        /// True when json parses and matches the schema's "type", "required" and per-property
        /// "type" entries (nested objects and arrays are checked the same way).
        /// </summary>
        public static bool validateJson(string schema, string json)
        {
            try
            {
                using var schemaDoc = JsonDocument.Parse(schema);
                using var doc = JsonDocument.Parse(json);
                return matches(schemaDoc.RootElement, doc.RootElement);
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static bool matches(JsonElement schema, JsonElement value)
        {
            if (schema.ValueKind != JsonValueKind.Object) return true;
            if (schema.TryGetProperty("type", out var type) && type.ValueKind == JsonValueKind.String && !hasType(type.GetString(), value))
                return false;
            if (value.ValueKind == JsonValueKind.Object)
            {
                if (schema.TryGetProperty("required", out var required) && required.ValueKind == JsonValueKind.Array)
                {
                    foreach (var name in required.EnumerateArray())
                    {
                        if (!value.TryGetProperty(name.GetString(), out _)) return false;
                    }
                }
                if (schema.TryGetProperty("properties", out var props) && props.ValueKind == JsonValueKind.Object)
                {
                    foreach (var prop in props.EnumerateObject())
                    {
                        if (value.TryGetProperty(prop.Name, out var v) && !matches(prop.Value, v)) return false;
                    }
                }
            }
            if (value.ValueKind == JsonValueKind.Array && schema.TryGetProperty("items", out var items))
            {
                foreach (var item in value.EnumerateArray())
                {
                    if (!matches(items, item)) return false;
                }
            }
            return true;
        }

        private static bool hasType(string type, JsonElement value) =>
            type switch
            {
                "object" => value.ValueKind == JsonValueKind.Object,
                "array" => value.ValueKind == JsonValueKind.Array,
                "string" => value.ValueKind == JsonValueKind.String,
                "number" => value.ValueKind == JsonValueKind.Number,
                "integer" => value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out _),
                "boolean" => value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False,
                "null" => value.ValueKind == JsonValueKind.Null,
                _ => true
            };
    }
}
