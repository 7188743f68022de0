namespace Cyvivex
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Core;
    using static TorchSharp.torch;

    /// <summary>
    /// Benchmark evaluation: fetches dataset rows from a datasets API and scores
    /// answer options by teacher-forced log-probabilities.
    /// </summary>
    public static partial class Eval
    {
        [Serializable]
        public sealed record RuntimeOutcomeObservation(
            FSharpValueOption<float> oboBenchmarkScore,
            FSharpValueOption<float> oboQualityScore,
            FSharpValueOption<float> oboCoherenceScore,
            FSharpValueOption<float> oboSafetyScore,
            FSharpValueOption<float> oboRouterHitRate,
            FSharpValueOption<float> oboDegradationRisk);

        /// <summary>Compute the sum of log-probabilities for a sequence of token IDs.</summary>
        /// <param name="logits">Logits tensor from teacher forcing.</param>
        /// <param name="startPos">Start index into logits for the first token.</param>
        /// <param name="tokenIds">Token IDs whose log-probs to sum.</param>
        /// <returns>Sum of log-probs.</returns>
        static float computeChoiceLogProb(Tensor logits, int startPos, int[] tokenIds)
        {
            // An empty token list scores 0, and longer options sum more negative log-probs.
            float sum = 0f;
            for (int i = 0; i < tokenIds.Length; i++)
            {
                sum += tokenLogProb(logits, startPos + i, tokenIds[i]);
            }
            return sum;
        }

        /// <summary>Collect rows from the datasets API, up to <paramref name="maxRows"/>.</summary>
        /// <param name="client">The HTTP client.</param>
        /// <param name="benchmark">Which benchmark (determines the dataset ID).</param>
        /// <param name="split">"train", "validation", or "test".</param>
        /// <param name="offset">Starting 0-based row offset.</param>
        /// <param name="maxRows">Maximum number of rows to collect.</param>
        /// <param name="writer">StreamWriter to append each JSON row to.</param>
        /// <returns>Number of rows collected.</returns>
        public static async Task<int> collectRows(HttpClient client, Types.BenchmarkType benchmark, string split, int offset, int maxRows, StreamWriter writer)
        {
            int pageSize = Math.Min(Constants.HuggingFaceApiMaxPageSize, maxRows);
            int totalCollected = 0;
            bool keepGoing = true;
            while (keepGoing)
            {
                // The last request shrinks to what is still needed: with a page size of 100 and
                // maxRows 250, lengths are 100, 100, 50.
                int length = Math.Min(pageSize, maxRows - totalCollected);
                string url = datasetApiUrl(benchmark, split, offset, length);
                string responseBody = await client.GetStringAsync(url);
                string[] rows = parseApiResponseRows(responseBody);
                int totalAvailable = parseApiResponseTotalRows(responseBody);
                foreach (string row in rows)
                {
                    // Guards against the server returning more rows than requested.
                    if (totalCollected < maxRows)
                    {
                        writer.WriteLine(row);
                        totalCollected = totalCollected + 1;
                    }
                }
                // Advance by the rows actually returned, not the length requested, so a short page
                // does not skip rows.
                offset = offset + rows.Length;
                // Paging stops on an empty page, once maxRows rows are written, or when offset
                // reaches the reported total; the empty-page check ends the loop even if the total
                // is larger than what the server returns.
                keepGoing = rows.Length > 0 && totalCollected < maxRows && offset < totalAvailable;
            }
            return totalCollected;
        }
    }
}
