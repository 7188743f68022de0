using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Eval
    {
        // ── NLP scores against a reference (tokens from nlpTokenize) ─────

        /// <summary>Counts of the n-grams of one order.</summary>
        static Dictionary<string, int> ngramCounts(string[] tokens, int n)
        {
            var counts = new Dictionary<string, int>();
            for (int i = 0; i + n <= tokens.Length; i++)
            {
                string gram = string.Join(" ", tokens, i, n);
                counts[gram] = counts.TryGetValue(gram, out int c) ? c + 1 : 1;
            }
            return counts;
        }

        /// <summary>Candidate n-grams also in the reference, each counted at most as often as there.</summary>
        static int clippedMatches(Dictionary<string, int> candidate, Dictionary<string, int> reference) =>
            candidate.Sum(kv => Math.Min(kv.Value, reference.TryGetValue(kv.Key, out int r) ? r : 0));

        /// <summary>
        /// Sentence BLEU with up to 4-gram precisions (uniform weights over the orders the candidate
        /// is long enough to have) and the brevity penalty. An order with no match counts 0.1 of a
        /// match, so one missing order does not zero the score; no unigram match gives 0.
        /// </summary>
        public static double computeBleu(string reference, string candidate)
        {
            string[] refTokens = nlpTokenize(reference);
            string[] candTokens = nlpTokenize(candidate);
            if (candTokens.Length == 0 || refTokens.Length == 0) return 0.0;
            int maxOrder = Math.Min(4, candTokens.Length);
            double logSum = 0.0;
            for (int n = 1; n <= maxOrder; n++)
            {
                int total = candTokens.Length - n + 1;
                int matches = clippedMatches(ngramCounts(candTokens, n), ngramCounts(refTokens, n));
                if (n == 1 && matches == 0) return 0.0;
                logSum += Math.Log((matches == 0 ? 0.1 : matches) / (double)total);
            }
            double brevity = candTokens.Length >= refTokens.Length ? 1.0 : Math.Exp(1.0 - (double)refTokens.Length / candTokens.Length);
            return brevity * Math.Exp(logSum / maxOrder);
        }

        /// <summary>
        /// Sentence GLEU: the 1- to 4-gram matches over all orders, divided by the candidate's and by
        /// the reference's n-gram totals; the smaller of the two ratios.
        /// </summary>
        public static double computeGleu(string reference, string candidate)
        {
            string[] refTokens = nlpTokenize(reference);
            string[] candTokens = nlpTokenize(candidate);
            int matches = 0, candTotal = 0, refTotal = 0;
            for (int n = 1; n <= 4; n++)
            {
                matches += clippedMatches(ngramCounts(candTokens, n), ngramCounts(refTokens, n));
                candTotal += Math.Max(0, candTokens.Length - n + 1);
                refTotal += Math.Max(0, refTokens.Length - n + 1);
            }
            if (candTotal == 0 || refTotal == 0) return 0.0;
            return Math.Min((double)matches / candTotal, (double)matches / refTotal);
        }

        /// <summary>Token F1: harmonic mean of the precision and recall of the shared tokens (with multiplicity).</summary>
        public static double computeTokenF1(string reference, string candidate)
        {
            string[] refTokens = nlpTokenize(reference);
            string[] candTokens = nlpTokenize(candidate);
            if (candTokens.Length == 0 || refTokens.Length == 0) return 0.0;
            int common = clippedMatches(ngramCounts(candTokens, 1), ngramCounts(refTokens, 1));
            if (common == 0) return 0.0;
            double precision = (double)common / candTokens.Length;
            double recall = (double)common / refTokens.Length;
            return 2.0 * precision * recall / (precision + recall);
        }

        /// <summary>BLEU, GLEU and token F1 of a response against its reference.</summary>
        public static Types.NlpEvalResult evaluateNlp(string reference, string candidate) =>
            new Types.NlpEvalResult(computeBleu(reference, candidate), computeGleu(reference, candidate),
                                    computeTokenF1(reference, candidate), reference, candidate);

        // ── LLM judge reply ──────────────────────────────────────────

        /// <summary>
        /// Reads the judge's JSON reply to buildJudgePrompt: the outermost {...} of the reply (so a
        /// code fence or words around it do no harm), one entry per configured dimension under the
        /// name judgeDimensionToString gives (any case), each an object with "score" and
        /// "analysis" or a bare score. A score is a whole number within the configured range;
        /// anything else, a missing entry or a reply without JSON leaves that dimension unscored.
        /// </summary>
        public static Types.JudgeVerdict parseJudgeVerdict(Types.JudgeConfig config, string model, string instruction, string reply)
        {
            JsonElement? root = null;
            JsonDocument doc = null;
            int start = reply.IndexOf('{');
            int end = reply.LastIndexOf('}');
            if (start >= 0 && end > start)
            {
                try
                {
                    doc = JsonDocument.Parse(reply.Substring(start, end - start + 1));
                    if (doc.RootElement.ValueKind == JsonValueKind.Object) root = doc.RootElement;
                }
                catch (JsonException)
                {
                }
            }
            try
            {
                var scores = new List<Types.JudgeScore>();
                foreach (Types.JudgeDimension dim in config.etc)
                {
                    string name = judgeDimensionToString(dim);
                    FSharpValueOption<int> score = FSharpValueOption<int>.ValueNone;
                    string analysis = "";
                    if (root.HasValue)
                    {
                        foreach (JsonProperty prop in root.Value.EnumerateObject())
                        {
                            if (!string.Equals(prop.Name, name, StringComparison.OrdinalIgnoreCase)) continue;
                            JsonElement value = prop.Value;
                            if (value.ValueKind == JsonValueKind.Object)
                            {
                                if (value.TryGetProperty("analysis", out var a) && a.ValueKind == JsonValueKind.String)
                                    analysis = a.GetString();
                                value = value.TryGetProperty("score", out var s) ? s : default;
                            }
                            score = judgeScoreValue(config, value);
                            break;
                        }
                    }
                    scores.Add(new Types.JudgeScore(name, score, analysis));
                }
                return new Types.JudgeVerdict
                {
                    Model = model,
                    RawResponse = reply,
                    Scores = scores,
                    Rationale = string.Join("; ", scores.Where(s => s.Analysis.Length > 0).Select(s => $"{s.Dimension}: {s.Analysis}")),
                    Instructions = instruction
                };
            }
            finally
            {
                doc?.Dispose();
            }
        }

        static FSharpValueOption<int> judgeScoreValue(Types.JudgeConfig config, JsonElement value)
        {
            double number;
            if (value.ValueKind == JsonValueKind.Number)
                number = value.GetDouble();
            else if (value.ValueKind != JsonValueKind.String
                     || !double.TryParse(value.GetString().Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                return FSharpValueOption<int>.ValueNone;
            if (number != Math.Floor(number) || number < config.minScore || number > config.maxScore)
                return FSharpValueOption<int>.ValueNone;
            return FSharpValueOption<int>.NewValueSome((int)number);
        }
    }
}
