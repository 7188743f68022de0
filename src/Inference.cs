/*
 * Turns raw next-token logits into a chosen token id. It runs a repetition penalty, temperature,
 * top-k and top-p, then draws a sample, or takes the argmax when temperature is near zero. It also
 * frames the user input as prompt token ids, decides each step whether generation stops, and
 * derives confidence and user-sentiment statistics from finished text and conversation history.
 * The public generate entry points all encode input with formatPromptTokens and pass the ids, plus
 * an optional per-token callback, to a core loop. KV-cache eviction comes in four policies: sink
 * plus sliding window, H2O heavy hitters, hybrid, and chain-of-thought-protected H2O. No mutable
 * static state is shared; only immutable word sets and a compiled regex are static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.ML.Tokenizers;
using ModelContextProtocol.Client;
using TorchSharp;

namespace Cyvivex
{
    // Token generation and sampling module for Cyvivex inference
    public static partial class Inference
    {
        // Minimum grace tokens allowed past maxTokens/contextLength when inside an unclosed ``` fence.
        internal const int MinCodeBlockGrace = 64;

        // Fraction of remaining context-length budget used to stretch grace inside long code blocks.
        internal const int GraceRatioDivisor = 4;

        /// <summary>
        /// Guard used by every sampling entry point: the logits must be a non-empty 1D tensor of
        /// shape [vocabSize]. Anything else throws, and the message carries callerName so the
        /// failing stage is visible.
        /// </summary>
        internal static void ensureLogits1D(string callerName, torch.Tensor t)
        {
            // A batched [1, vocab] tensor is rejected here rather than squeezed, so callers must
            // slice the batch row out first.
            if (t.dim() != 1L)
                throw new Exception($"{callerName}(): expected 1D logits tensor, got {t.dim()}D (shape {t.shape})");

            if (t.shape[0] == 0L)
                throw new Exception(callerName + ": logits tensor is empty");
        }

        // Apply repetition penalty to suppress overly repetitive tokens
        public static torch.Tensor applyRepetitionPenalty(float penalty, IEnumerable<int> previousTokens, torch.Tensor logits)
        {
            ensureLogits1D("applyRepetitionPenalty", logits);

            // A penalty of exactly 1.0 or no history makes the penalty a no-op. A clone is
            // returned even then, so the caller can dispose the result without touching the input
            // tensor.
            if (penalty == 1.0f || !previousTokens.Any())
                return logits.clone();

            return penalizePreviousTokens(penalty, previousTokens, logits);
        }

        // Sample from logits using the configured sampling pipeline
        public static torch.Tensor sampleFromLogits(torch.Tensor logits)
        {
            // multinomial needs non-negative weights, which softmax guarantees. Masked logits at
            // negative infinity from top-k or top-p come out as zero probability and are never
            // drawn.
            ensureLogits1D("sampleFromLogits", logits);

            // logits: 1D [vocabSize]
            // softmax produces probabilities, then sample one token
            torch.Tensor probs = torch.nn.functional.softmax(logits, -1L);
            // Draws one index, giving a tensor of shape [1].
            torch.Tensor sampledToken = torch.multinomial(probs, 1L);
            // Removes the length-1 dimension, so the returned token is a 0-dim tensor like
            // greedyDecode's argmax result.
            torch.Tensor result = sampledToken.squeeze(0L);
            // Only the intermediates are disposed. The caller's logits stay owned by the caller,
            // and the returned tensor becomes the caller's to dispose.
            probs.Dispose();
            sampledToken.Dispose();
            return result;
        }

        // Greedy decoding — select token with highest probability
        public static torch.Tensor greedyDecode(torch.Tensor logits)
        {
            ensureLogits1D("greedyDecode", logits);
            // argmax over the whole 1D tensor returns a 0-dim index tensor. Ties resolve to
            // whichever index torch picks, and no penalty or filtering is applied on this path.
            return torch.argmax(logits);
        }

        // Apply sampling pipeline: repetition penalty -> temperature -> top-k -> top-p -> sample
        public static torch.Tensor applySamplingPipeline(Types.GenerationConfig config, IEnumerable<int> previousTokens, torch.Tensor logits)
        {
            // Temperatures below 1e-7 would divide logits by almost zero, so decoding switches to
            // argmax. The repetition penalty, top-k and top-p are all skipped in that case, not
            // just temperature.
            if (config.Temperature < 1e-7f)
                return greedyDecode(logits);

            // Order matters: the penalty acts on raw logits, temperature rescales the result, and
            // top-k then top-p narrow the candidate set before sampling. Reordering changes which
            // tokens survive the filters.
            torch.Tensor penalized = applyRepetitionPenalty(config.RepetitionPenalty, previousTokens, logits);
            torch.Tensor tempScaled = applyTemperature(config.Temperature, penalized);
            torch.Tensor topKFiltered = applyTopK(config.TopK, tempScaled);
            torch.Tensor topPFiltered = applyTopP(config.TopP, topKFiltered);
            torch.Tensor sampled = sampleFromLogits(topPFiltered);
            // Each intermediate stage's tensor is disposed once sampling is done; only the sampled
            // token tensor escapes.
            penalized.Dispose();
            tempScaled.Dispose();
            topKFiltered.Dispose();
            topPFiltered.Dispose();
            return sampled;
        }

        // Select effective generation knobs based on whether we are currently inside
        // a Markdown code fence. When `CodeBlockDepth > 0` and the profile has a
        // `Code` override, the sampling knobs (temperature / topK / topP /
        // repetition penalty) are replaced with the code-specific values.
        // All other knobs are preserved as-is.
        public static Types.GenerationConfig effectiveConfig(int codeBlockDepth, Types.GenerationConfig config)
        {
            // Both conditions are required. A profile with no CodeSampling, or a depth of 0
            // outside any fence, returns the original config object unchanged.
            if (config.CodeSampling.IsSome && codeBlockDepth > 0)
            {
                Types.CodeSamplingConfig codeCfg = config.CodeSampling.Value;
                // Every field other than the four sampling knobs is passed through positionally.
                // Adding or reordering GenerationConfig constructor parameters means this call
                // must change too. MaxTokens, stop sequences and the CodeSampling option itself
                // are carried over, so later calls can switch back.
                return new Types.GenerationConfig(
                    config.MaxTokens, codeCfg.Temperature, codeCfg.TopK, codeCfg.TopP, codeCfg.RepetitionPenalty,
                    config.StopSequences, config.Mode, config.StructuredSchema, config.ThinkingEnabled, config.HideThinking,
                    config.ToolsEnabled, config.MaxToolCalls, config.Offload, config.PagedAttention, config.MmapLoading,
                    config.SpeculativeDecoding, config.MaxDraftTokens, config.ConfidenceThreshold, config.DraftSource,
                    config.TreeConfig, config.CodeSampling);
            }

            return config;
        }

        /// <summary>
        /// Matched one whole word at a time by countHedgingTokens, and copied into userHedgingWords
        /// for user-side sentiment.
        /// </summary>
        internal static FSharpSet<string> hedgingWords { get; } =
            new FSharpSet<string>(new[]
            {
                "", "maybe", "perhaps", "possibly", "probably", "uncertain", "unsure",
                "not sure", "i believe", "i think", "it seems", "likely", "somewhat",
                "partially", "relatively", "apparently", "arguably", "plausibly",
                "allegedly", "potentially", "roughly", "approximately", "ostensibly"
            });

        // Count hedging tokens in generated text based on characteristic hedging patterns
        internal static int countHedgingTokens(string text)
        {
            // Null, empty and whitespace-only text all count zero hedges.
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            // Lower-casing first makes matching case-insensitive. Splitting on whitespace and . ,
            // ! ? with empty entries dropped leaves bare words, so "Maybe," becomes "maybe".
            string[] words =
                text.ToLowerInvariant().Split(new[] { ' ', '\n', '\t', '\r', ',', '.', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);

            // Each occurrence counts: "Maybe it is probably fine, maybe" gives 3.
            return words.Sum(w => hedgingWords.Contains(w) ? 1 : 0);
        }

        // Compute confidence signals from a list of per-token entropy values
        internal static Types.ConfidenceSignals computeConfidenceSignals(
            FSharpList<float> entropies,
            FSharpList<float> topProbs,
            FSharpList<float> energySpills,
            int[] tokenIds,
            string text)
        {
            // n is the number of generated tokens. It drives the zero-result short circuit and the
            // repetition ratio, while entropy and probability averages use their own list lengths.
            int n = tokenIds.Length;

            // No tokens yields an all-zero signal record, so callers never see a divide by zero
            // below.
            if (n == 0)
                return new Types.ConfidenceSignals(0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0, 0);

            float avgEntropy = entropies.IsEmpty ? 0.0f : entropies.Average();

            float maxEntropy = entropies.IsEmpty ? 0.0f : entropies.Max();

            // Population variance: the mean squared deviation divided by the count, not count
            // minus one. Fewer than two samples gives 0. Entropies [1, 3] give mean 2 and variance
            // (1+1)/2 = 1.
            float entropyVariance =
                entropies.IsEmpty || entropies.Length < 2
                    ? 0.0f
                    : entropies.Select(e => (e - avgEntropy) * (e - avgEntropy)).Average();

            float entropyStdDev =
                entropies.IsEmpty || entropies.Length < 2
                    ? 0.0f
                    : (float)Math.Sqrt(entropyVariance);

            float avgTopProb = topProbs.IsEmpty ? 0.0f : topProbs.Average();

            // repetitionRatio is the fraction of distinct ids. For 10 tokens with 7 distinct ids
            // the ratio is 0.7 and repetitionPenalty is 0.3; all-distinct output gives a penalty
            // of 0.
            int uniqueTokens = tokenIds.Distinct().Count();
            float repetitionRatio = (float)uniqueTokens / n;
            float repetitionPenalty = 1.0f - repetitionRatio;

            // Hedging is counted on the decoded text, not on token ids, so it depends on the word
            // list rather than the tokenizer.
            int hedgingCount = countHedgingTokens(text);

            float avgEnergySpillEstimate;
            if (energySpills.IsEmpty)
            {
                avgEnergySpillEstimate = 0.0f;
            }
            else
            {
                // Manual mean of the spill list. The empty case is handled above, so spillCount is
                // at least 1 here.
                float spillSum = 0.0f;
                int spillCount = 0;
                foreach (float spillValue in energySpills)
                {
                    spillSum += spillValue;
                    spillCount++;
                }

                avgEnergySpillEstimate = spillSum / spillCount;
            }

            // Argument order must match the ConfidenceSignals constructor; the token count n is
            // passed last.
            return new Types.ConfidenceSignals(
                avgEntropy,
                maxEntropy,
                entropyVariance,
                entropyStdDev,
                avgTopProb,
                avgEnergySpillEstimate,
                repetitionPenalty,
                repetitionRatio,
                hedgingCount,
                n);
        }

        // --- Sentiment Signal Extraction -----------------------------------------

        internal static FSharpSet<string> userHedgingWords { get; } = new FSharpSet<string>(hedgingWords);

        /// <summary>
        /// Single-word entries are matched per word against lower-cased input in
        /// computeUserSentimentSignals.
        /// </summary>
        internal static FSharpSet<string> negativeWords { get; } =
            new FSharpSet<string>(new[]
            {
                "wrong", "error", "bug", "broken", "fail", "failed", "failing", "hate", "don't", "doesn't",
                "not working", "doesn't work", "wrong", "incorrect", "bad", "terrible", "awful", "sucks",
                "horrible", "annoying", "frustrated", "confused", "stuck", "blocked", "issue", "problem",
                "crash", "crashed", "freeze", "frozen", "slow", "laggy", "lag"
            });

        /// <summary>
        /// Vocabulary behind estimateExpertise; matched per lower-cased word.
        /// </summary>
        internal static FSharpSet<string> technicalWords { get; } =
            new FSharpSet<string>(new[]
            {
                "api", "function", "class", "method", "variable", "type", "interface", "module",
                "library", "framework", "database", "query", "algorithm", "struct", "enum", "trait",
                "generic", "async", "await", "promise", "callback", "event", "thread", "process",
                "memory", "buffer", "pointer", "reference", "scope", "closure", "decorator", "attribute",
                "constructor", "destructor", "prototype", "inheritance", "polymorphism", "encapsulation"
            });

        // Tokenize text for sentiment analysis
        internal static string[] tokenizeForSentiment(string text)
        {
            // Null or whitespace-only input gives an empty array, which callers treat as zero
            // words.
            if (string.IsNullOrWhiteSpace(text))
                return Array.Empty<string>();

            // Splits on whitespace and common punctuation including quotes and apostrophes but
            // keeps case, so callers lower-case when they need case-insensitive matching.
            return text.Split(new[] { ' ', '\n', '\t', '\r', ',', '.', '!', '?', ';', ':', '"', '\'' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // Compute Jaccard similarity between two sets of words
        internal static float jaccardSimilarity(string[] wordsA, string[] wordsB)
        {
            // Two empty inputs score 0 similarity rather than 1. updateConversationContext
            // therefore counts a pair of empty messages as a topic shift.
            if (wordsA.Length == 0 && wordsB.Length == 0)
                return 0.0f;

            // HashSets collapse repeated words, so frequency does not affect the score; comparison
            // is case-sensitive.
            var setA = new HashSet<string>(wordsA);
            var setB = new HashSet<string>(wordsB);

            // Example: {a,b,c} and {b,c,d} share 2 words, the union is 3+3-2 = 4, and the
            // similarity is 0.5.
            int intersectionCount = setA.Sum(word => setB.Contains(word) ? 1 : 0);

            int unionCount = setA.Count + setB.Count - intersectionCount;
            return unionCount == 0 ? 0.0f : (float)intersectionCount / unionCount;
        }

        // Compute sentiment signals from user input text
        public static Types.UserSentimentSignals computeUserSentimentSignals(
            string userText,
            FSharpOption<string> previousText,
            FSharpOption<Types.UserSentimentSignals> previousSignals)
        {
            // Words keep their case here for the capitalization check; the lowered copy is used
            // for the word-list lookups and topic similarity.
            string[] words = tokenizeForSentiment(userText);
            string[] lowered = words.Select(w => w.ToLowerInvariant()).ToArray();
            int wordCount = words.Length;

            // Only purely alphabetic words count toward capitalization, so tokens like "404" or
            // "v2" neither add nor dilute the ratio.
            string[] letterWords = words.Where(w => w.All(char.IsLetter)).ToArray();

            float capitalizationRatio;
            if (letterWords.Length == 0)
            {
                capitalizationRatio = 0.0f;
            }
            else
            {
                // A word counts as shouted when every letter is upper case: "STOP this NOW" gives
                // 2/3. A single "I" also counts.
                int capitalizedCount =
                    letterWords.Sum(w => w.Length > 0 && w.All(char.IsUpper) ? 1 : 0);

                capitalizationRatio = (float)capitalizedCount / letterWords.Length;
            }

            int exclamationCount = 0;
            int questionCount = 0;

            // Punctuation is counted on the raw text, so a run like "!!!" adds 3 even though the
            // tokenizer drops it.
            foreach (char c in userText)
            {
                switch (c)
                {
                    case '!':
                        exclamationCount++;
                        break;
                    case '?':
                        questionCount++;
                        break;
                }
            }

            // The divisor is the word count rounded up to tens, with a minimum of 1. For 23 words
            // with three '!' and one '?', the result is 4/3 ≈ 1.33. With no words the count is
            // divided by 1.
            float punctuationIntensity =
                (float)(exclamationCount + questionCount) / Math.Max(1, (wordCount / 10) + (wordCount % 10 > 0 ? 1 : 0));

            int hedgingCount = lowered.Sum(w => userHedgingWords.Contains(w) ? 1 : 0);
            int negativeCount = lowered.Sum(w => negativeWords.Contains(w) ? 1 : 0);

            float averageWordCount;
            // An F# None option is null, so a missing history starts the running average at this
            // message's length.
            if (previousSignals != null)
            {
                Types.UserSentimentSignals prev = previousSignals.Value;
                // Running mean over turns: a previous average of 10 over 2 turns plus a 16-word
                // message gives (20+16)/3 = 12.
                averageWordCount =
                    (prev.AverageMessageLength * prev.TurnCount + wordCount) / (prev.TurnCount + 1f);
            }
            else
            {
                averageWordCount = wordCount;
            }

            float topicSimilarity;
            if (previousText != null)
            {
                string[] prevWords =
                    tokenizeForSentiment(previousText.Value).Select(w => w.ToLowerInvariant()).ToArray();
                // Similarity to the previous message uses lower-cased words on both sides,
                // matching lowered here.
                topicSimilarity = jaccardSimilarity(lowered, prevWords);
            }
            else
            {
                topicSimilarity = 0.0f;
            }

            // Turn index continues from the previous signals, starting at 1 for the first message.
            int interactionIndex =
                previousSignals != null ? previousSignals.Value.TurnCount + 1 : 1;

            return new Types.UserSentimentSignals(
                capitalizationRatio,
                punctuationIntensity,
                hedgingCount,
                negativeCount,
                questionCount,
                averageWordCount,
                topicSimilarity,
                interactionIndex);
        }

        // Compute sentiment score from signals (weighted combination) where higher = more hostile
        internal static float sentimentScore(Types.UserSentimentSignals signals)
        {
            // Weighted sum with no upper bound. Caps 0.5, 2 negative words, punctuation 1 and 2
            // questions give 0.15+0.8+0.1+0.1 = 1.15. Negative words carry the most weight per
            // unit.
            return signals.CapsRatio * 0.3f +
                   signals.NegativeTokenCount * 0.4f +
                   signals.PunctuationDensity * 0.1f +
                   signals.QuestionCount * 0.05f;
        }

        // Compute linear slope via least squares: returns slope of best-fit line through data points
        internal static float linearSlope(FSharpList<float> values)
        {
            int n = values.Length;
            // A slope needs at least two points; 0 or 1 values give 0.
            if (n < 2)
                return 0.0f;

            // x is simply the position 0..n-1 in the list, so the slope is the change in value per
            // entry.
            List<float> indices = Enumerable.Range(0, n).Select(i => (float)i).ToList();
            float sumX = indices.Sum();
            float sumY = values.Sum();
            float sumXY = indices.Zip(values, (x, y) => x * y).Sum();
            float sumXX = indices.Select(x => x * x).Sum();
            // Standard least-squares slope: (n·Σxy − Σx·Σy) / (n·Σx² − (Σx)²). For [1,2,4] this is
            // (30−21)/(15−9) = 1.5.
            float denominator = n * sumXX - sumX * sumX;
            // With distinct integer positions this denominator is positive for n ≥ 2; the guard
            // only catches float degeneracy.
            if (Math.Abs(denominator) < 1e-9f)
                return 0.0f;

            return (n * sumXY - sumX * sumY) / denominator;
        }

        // Estimate expertise signal from text content
        internal static float estimateExpertise(string text)
        {
            string[] words = tokenizeForSentiment(text);
            if (words.Length == 0)
                return 0.0f;

            string[] lowered = words.Select(w => w.ToLowerInvariant()).ToArray();
            int technicalCount = lowered.Sum(w => technicalWords.Contains(w) ? 1 : 0);
            // Technical-word density scaled by 5 and capped at 1. For example, 2 of 20 words gives
            // 0.1·5 = 0.5, and any density of 20% or more saturates at 1.
            return Math.Min(1.0f, ((float)technicalCount / Math.Max(1, words.Length)) * 5.0f);
        }

        // Update conversation context with new signals
        public static Types.ConversationContext updateConversationContext(
            FSharpOption<Types.ConversationContext> previousContext,
            Types.UserSentimentSignals currentSignals,
            string currentText,
            FSharpOption<string> previousText)
        {
            // Current words are lower-cased so that Jaccard against the lower-cased previous text
            // is case-insensitive.
            string[] currentWords = tokenizeForSentiment(currentText).Select(w => w.ToLowerInvariant()).ToArray();

            // First turn: the history holds only this message, and the trend and shift count start
            // at 0.
            if (previousContext == null)
            {
                return new Types.ConversationContext(
                    1,
                    FSharpList<Types.UserSentimentSignals>.Cons(currentSignals, FSharpList<Types.UserSentimentSignals>.Empty),
                    0.0f,
                    0,
                    currentWords.Length,
                    estimateExpertise(currentText));
            }

            Types.ConversationContext prev = previousContext.Value;
            // New signals go at the end, so the history stays oldest-first; the slope below
            // depends on that order.
            FSharpList<Types.UserSentimentSignals> newHistory =
                ListModule.Append(
                    prev.UserSentimentHistory,
                    FSharpList<Types.UserSentimentSignals>.Cons(currentSignals, FSharpList<Types.UserSentimentSignals>.Empty));
            FSharpList<float> scores = ListModule.OfSeq(newHistory.Select(sentimentScore));
            // Negated slope of per-turn sentiment scores. Scores rising from [0.2, 0.5, 0.8] give
            // slope 0.3 and a trend of −0.3, so increasing hostility shows up as a negative trend.
            float frustrationTrend = -linearSlope(scores);

            // Without previous text no shift is recorded, even when a context exists.
            bool topicCoherenceChanged = false;
            if (previousText != null)
            {
                string[] prevWords = tokenizeForSentiment(previousText.Value).Select(w => w.ToLowerInvariant()).ToArray();
                // Below 0.15 Jaccard counts as a shift: 1 shared word in a union of 10 gives 0.1
                // and counts.
                topicCoherenceChanged = jaccardSimilarity(currentWords, prevWords) < 0.15f;
            }

            int changesCount = prev.TopicShiftCount + (topicCoherenceChanged ? 1 : 0);

            // Expertise is a running mean across turns: a previous 0.4 over 2 turns plus 1.0 now
            // gives (0.8+1.0)/3 = 0.6.
            float expertise = estimateExpertise(currentText);

            return new Types.ConversationContext(
                prev.TurnCount + 1,
                newHistory,
                frustrationTrend,
                changesCount,
                currentWords.Length,
                (prev.EstimatedUserExpertise * prev.TurnCount + expertise) / (prev.TurnCount + 1));
        }

        /// <summary>
        /// Turns the input into prompt ids by mode. Channel mode encodes the prefix and suffix
        /// channels between fixed ids 570, 571 and 572, treating a missing channel as empty text.
        /// Structured-think mode puts the encoded user message between 521 and the pair 523, 522.
        /// Any other mode encodes the message alone. The layout must match what the model was
        /// trained on.
        /// </summary>
        internal static int[] formatPromptTokens(BpeTokenizer tokenizer, Types.GenerationConfig config, Types.InferenceInput input)
        {
            Types.InferenceMode mode = config.Mode;
            int[] promptTokens;

            if (mode.IsChannel)
            {
                string prefix = input.PrefixChannel == null ? "" : input.PrefixChannel.Value;
                string suffix = input.SuffixChannel == null ? "" : input.SuffixChannel.Value;
                int[] prefixIds = Tokenizer.encode(tokenizer, prefix);
                int[] suffixIds = Tokenizer.encode(tokenizer, suffix);
                promptTokens = new[] { 570 }
                    .Concat(prefixIds)
                    .Concat(new[] { 571 })
                    .Concat(suffixIds)
                    .Concat(new[] { 572 })
                    .ToArray();
            }
            else if (mode.IsStructuredThink)
            {
                int[] encoded = Tokenizer.encode(tokenizer, input.UserMessage);
                promptTokens = new[] { 521 }
                    .Concat(encoded)
                    .Concat(new[] { 523, 522 })
                    .ToArray();
            }
            else
            {
                promptTokens = Tokenizer.encode(tokenizer, input.UserMessage);
            }

            // With thinking enabled, 573 is appended after any mode's layout.
            // isThinkingControlToken recognizes that same id.
            if (config.ThinkingEnabled)
                return promptTokens.Concat(new[] { 573 }).ToArray();

            return promptTokens;
        }

        /// <summary>
        /// Returns the first stop sequence, in list order, that the text ends with, compared
        /// ordinally so case and culture are exact. Null means no match.
        /// </summary>
        internal static FSharpOption<Types.StopReason> checkStopSequence(string text, FSharpList<string> stopSequences)
        {
            foreach (string seq in stopSequences)
            {
                if (text.EndsWith(seq, StringComparison.Ordinal))
                    return FSharpOption<Types.StopReason>.Some(Types.StopReason.NewStopSequenceMatched(seq));
            }

            return null;
        }

        // Check if decoded text ends with any stop sequence using tail-truncate decode.
        // Instead of decoding ALL accumulated tokens each step (O(n) per step, O(n²) total),
        // decode only the last 32 tokens — sufficient for any sensible stop sequence length.
        internal static FSharpOption<Types.StopReason> checkStopSequenceTail(
            BpeTokenizer tokenizer,
            List<int> generatedTokens,
            FSharpList<string> stopSequences)
        {
            // An empty list skips tokenization entirely, which keeps runs without stop sequences
            // free of per-step decode cost.
            if (stopSequences.IsEmpty)
                return null; // stop sequences empty — skip the decode entirely

            // Keeps at most the last 32 ids. With 100 generated tokens, offset is 68 and ids
            // 68..99 are decoded. A stop string longer than what 32 tokens decode to is never
            // matched.
            int tailLen = Math.Min(generatedTokens.Count, 32);
            int offset = generatedTokens.Count - tailLen;
            int[] tailIds = new int[tailLen];

            for (int i = 0; i < tailLen; i++)
                tailIds[i] = generatedTokens[offset + i];

            return checkStopSequence(Tokenizer.decode(tokenizer, tailIds), stopSequences);
        }

        /// <summary>
        /// True for 573, the id formatPromptTokens appends when thinking is enabled, and for 574.
        /// </summary>
        internal static bool isThinkingControlToken(int tokenId)
        {
            return tokenId == 573 || tokenId == 574;
        }

        public static bool isMarkupControlToken(int tokenId)
        {
            // Fixed markup ids plus every language-tag id listed in
            // Types.KnownNaturalLanguages.allTokenIds.
            return tokenId == 550
                || tokenId == 551
                || tokenId == 552
                || tokenId == 553
                || tokenId == 563
                || Types.KnownNaturalLanguages.allTokenIds.Contains(tokenId);
        }

        // Matches the first fenced code block (```lang? \n body?) in decoded assistant text.
        internal static Regex codeTokenPattern { get; } =
            new Regex(@"```([A-Za-z0-9_+-]*)\n?([\s\S]*?)```", RegexOptions.None);

        // Returns true while generation should continue.
        internal static bool shouldContinueGeneration(
            int stepCount,
            int maxTokens,
            int codeBlockDepth,
            int graceLimit,
            FSharpOption<Types.StopReason> stopReason)
        {
            // Any stop reason, such as a matched stop sequence, ends generation regardless of
            // remaining budget or an open code fence.
            if (stopReason != null)
                return false;

            // Past maxTokens, generation only continues inside an open fence and within graceLimit
            // extra steps. With maxTokens 100 and grace 64, steps continue up to 163 while depth >
            // 0, but stop at 100 once the fence is closed.
            return stepCount < maxTokens || (codeBlockDepth > 0 && stepCount < maxTokens + graceLimit);
        }

        // Generate text from a prompt using sequential forward passes (no KV cache)
        public static Types.GenerationResult generate(
            Model.CyvivexModel model,
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            Types.InferenceInput input,
            torch.Device device)
        {
            // Prompt framing is shared with every other entry point, so all modes produce the same
            // token layout.
            int[] promptTokens = formatPromptTokens(tokenizer, config, input);

            // The model's configured context length is passed as the limit, and null (None) means
            // no streaming callback.
            return generateCore(model, tokenizer, config, promptTokens, model.Config.ContextLength, device, null);
        }

        // Generate text with streaming — calls onToken callback for each generated token ID
        public static Types.GenerationResult generateStreaming(
            Model.CyvivexModel model,
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            Types.InferenceInput input,
            torch.Device device,
            FSharpFunc<int, Unit> onToken)
        {
            int[] promptTokens = formatPromptTokens(tokenizer, config, input);

            // Same path as generate, except the callback is wrapped in Some so the core loop can
            // report each token id.
            return generateCore(
                model,
                tokenizer,
                config,
                promptTokens,
                model.Config.ContextLength,
                device,
                FSharpOption<FSharpFunc<int, Unit>>.Some(onToken));
        }

        // --- Batch Inference ---------------------------------------
        public static FSharpList<Types.GenerationResult> generateBatch(
            Model.CyvivexModel model,
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            FSharpList<Types.InferenceInput> inputs,
            torch.Device device)
        {
            // Runs inputs one after another with the same config, each as an independent
            // non-cached generation; results keep input order.
            return ListModule.OfSeq(inputs.Select(input => generate(model, tokenizer, config, input, device)));
        }

        // --- StreamingLLM KV Cache Management ----------------------

        // Evict old cache entries, keeping only sink tokens + sliding window.
        // Called after each forward pass to enforce cache limits.
        public static Model.KvCache evictIfNeeded(Types.EvictionConfig evictionCfg, Model.KvCache cache)
        {
            // Disabled eviction leaves the cache untouched, so it grows until its capacity.
            if (!evictionCfg.Enabled)
                return cache;

            // H2O ranking needs attention scores this signature does not receive, so that strategy
            // is rejected instead of silently falling back.
            if (evictionCfg.Strategy.IsH2O)
                throw new Exception("H2O eviction requires attention scores; use H2OEviction.evictH2O directly");

            // Budget check: sinkCount + windowSize must fit in cache
            int totalBudget = evictionCfg.SinkTokenCount + evictionCfg.WindowSize;
            int currentSeqPos = Model.KvCacheModule.seqPos(cache);
            int cacheCapacity = (int)Model.KvCacheModule.capacity(cache);

            // Checked before the length test, so a budget larger than the cache fails on the first
            // call, even for a short sequence.
            if (totalBudget > cacheCapacity)
                throw new Exception(
                    $"Eviction budget ({totalBudget} = {evictionCfg.SinkTokenCount} sinks + {evictionCfg.WindowSize} window) exceeds cache capacity ({cacheCapacity}). Ensure SinkTokenCount + WindowSize <= ContextLength.");

            // Example: 4 sinks plus a 1020-token window is a budget of 1024. Nothing is evicted at
            // position 1024, and evictToBudget runs from position 1025 on.
            if (currentSeqPos <= totalBudget)
                return cache; // Not enough entries to warrant eviction

            return evictToBudget(evictionCfg, cache, totalBudget, currentSeqPos);
        }

        // Generate text using KV cache — sink + window only, O(1) per token
        public static Types.GenerationResult generateWithKvCache(
            Model.CyvivexModel model,
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            Types.InferenceInput input,
            torch.Device device)
        {
            // The KV-cache path takes no context length argument, unlike generate.
            int[] promptTokens = formatPromptTokens(tokenizer, config, input);

            return generateCoreWithKvCache(model, tokenizer, config, promptTokens, device, null);
        }

        // Generate text with KV cache and streaming callback
        public static Types.GenerationResult generateStreamingWithKvCache(
            Model.CyvivexModel model,
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            Types.InferenceInput input,
            torch.Device device,
            FSharpFunc<int, Unit> onToken)
        {
            int[] promptTokens = formatPromptTokens(tokenizer, config, input);

            // Streaming variant of the cached path; the callback is wrapped in Some.
            return generateCoreWithKvCache(
                model,
                tokenizer,
                config,
                promptTokens,
                device,
                FSharpOption<FSharpFunc<int, Unit>>.Some(onToken));
        }

        // --- Confidence-Driven Speculation -------------------------

        // Given entropy (normalized [0,1]) and a confidence threshold, determine
        // how many MTP draft tokens to generate. Returns an integer in [1, maxDraftTokens].
        internal static int computeSpeculationDepth(float entropy, float confidenceThreshold, int maxDraftTokens)
        {
            // A zero or negative threshold disables adaptation, so every step drafts the maximum.
            if (confidenceThreshold <= 0.0f)
                return maxDraftTokens;

            if (entropy < confidenceThreshold)
                return maxDraftTokens;

            // Between the threshold and three times it, depth falls linearly from max toward 0.
            // Threshold 0.1 with max 4 and entropy 0.2 gives t = 0.5 and depth 2. Entropy 0.29
            // gives 0.2, which rounds to 0 and is clamped to 1.
            if (entropy < confidenceThreshold * 3.0f)
            {
                float t = (entropy - confidenceThreshold) / (confidenceThreshold * 2.0f);
                float rawDepth = maxDraftTokens * (1.0f - t);
                // Math.Round defaults to round-half-to-even, so a raw depth of 2.5 becomes 2.
                int rounded = (int)Math.Round((double)rawDepth);
                return Math.Max(1, rounded);
            }

            // At or above three times the threshold, only one draft token is requested.
            return 1;
        }

        // --- MTP Draft Chain Generation ----------------------------

        // Generate a DRAFT CHAIN of up to maxDraftTokens using MTP heads.
        // Chains drafts: each MTP step feeds its predicted token into the next step.
        public static int[] generateMtpDraftChain(
            Model.CyvivexModel model,
            torch.Tensor initialHidden,
            int firstToken,
            int maxDraftTokens,
            torch.Device device)
        {
            // A model without MTP heads yields an empty draft, so callers must cope with zero
            // drafts.
            if (model.Config.MtpConfig.IsNone)
                return Array.Empty<int>();

            return generateMtpDraftChainCore(model, initialHidden, firstToken, maxDraftTokens, device);
        }

        // --- Speculative Decoding ----------------------------------

        public static Types.GenerationResult generateWithSpeculativeDecoding(
            Model.CyvivexModel model,
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            Types.InferenceInput input,
            torch.Device device,
            int skipLayers,
            FSharpOption<FSharpFunc<int, Unit>> onToken)
        {
            int[] promptTokens = formatPromptTokens(tokenizer, config, input);

            // skipLayers and the optional callback pass straight through to the speculative core
            // loop; null for onToken means no streaming.
            return generateCoreSpeculative(model, tokenizer, config, promptTokens, device, skipLayers, onToken);
        }

        // --- Tool-Assisted Generation (ReAct Loop) -----------------

        public static Task<Types.GenerationResult> generateWithTools(
            Model.CyvivexModel model,
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            Types.InferenceInput input,
            torch.Device device,
            FSharpList<McpClientTool> clientTools,
            int timeoutSeconds,
            CancellationToken ct)
        {
            // Uses the allow-all tool policy and passes None for the following optional argument.
            // The returned task is handed back unawaited, so cancellation and timeout are handled
            // downstream.
            return generateWithToolsUsingPolicy(
                model,
                tokenizer,
                config,
                input,
                device,
                clientTools,
                ToolPolicy.ToolUsePolicyModule.allowAll,
                null,
                timeoutSeconds,
                ct);
        }

        public static partial class HybridEviction
        {
            // Hybrid eviction combining sinks, heavy hitters, and sliding window
            // Cache layout: [0..sink-1] ++ [sink..sink+hh-1] ++ [sink+hh..seqLen-1]
            public static Tuple<Model.KvCache, torch.Tensor> evictHybrid(
                Types.EvictionConfig evictionCfg,
                Model.KvCache cache,
                torch.Tensor scores)
            {
                // An F# None option is null; hybrid mode needs the heavy-hitter count from this
                // config.
                if (evictionCfg.H2O == null)
                    throw new Exception("Hybrid eviction requires H2OConfig in EvictionConfig.H2O");

                Types.H2OConfig h2oConfig = evictionCfg.H2O.Value;

                int sinkCount = evictionCfg.SinkTokenCount;
                int windowSize = evictionCfg.WindowSize;
                int hhCount = h2oConfig.HeavyHitterCount;
                // Unlike evictIfNeeded, the budget includes the heavy-hitter slots. For example, 4
                // sinks, 16 heavy hitters and a 44-token window give 64.
                int totalBudget = sinkCount + hhCount + windowSize;

                int seqLen = Model.KvCacheModule.seqPos(cache);

                // Within budget, the same cache and scores objects come back, so callers can keep
                // using them unchanged.
                if (seqLen <= totalBudget)
                    return Tuple.Create(cache, scores);

                return compactHybrid(cache, scores, sinkCount, windowSize, hhCount, seqLen);
            }
        }

        public static partial class H2OEviction
        {
            public static torch.Tensor accumulateScores(torch.Tensor cumulative, torch.Tensor newScores)
            {
                // Element-wise sum producing a new tensor; the shapes must match or broadcast, and
                // disposing both inputs is left to the caller.
                return cumulative + newScores;
            }

            // Apply exponential decay to accumulated scores: scores *= (1.0f - decayFactor).
            public static torch.Tensor applyScoreDecay(float decayFactor, torch.Tensor scores)
            {
                // A decay of 0.1 multiplies every score by 0.9. A decay of 0 keeps the values, and
                // 1 zeroes them.
                return scores * (1.0f - decayFactor).ToScalar();
            }

            // Identify heavy hitter positions from importance scores (excluding sinks and window).
            public static FSharpList<int> identifyHeavyHitters(torch.Tensor scores, int sinkCount, int windowSize, int seqPos, int hhCount)
            {
                // The heavy-hitter candidates are the middle positions between the sinks and the
                // recent window, that is sinkCount..seqPos−windowSize−1.
                int middleLastPos = (seqPos - windowSize) - 1;

                // When the sinks reach into the window, there is no middle range and no heavy
                // hitters.
                if (sinkCount > middleLastPos)
                    return FSharpList<int>.Empty;

                // Scores are averaged over their first dimension, leaving one importance value per
                // cache position.
                torch.Tensor averagedScores = scores.mean(new long[] { 0L });
                int middleLength = middleLastPos - sinkCount + 1;
                // Example: 4 sinks, an 8-token window and seqPos 30 give middle positions 4..21,
                // which is 18 candidates.
                torch.Tensor middleScores = averagedScores[torch.TensorIndex.Slice(sinkCount, middleLastPos + 1)];

                // k never exceeds the number of candidates, so topk cannot fail on a short middle
                // range.
                int kVal = Math.Min(hhCount, middleLength);

                if (kVal <= 0)
                    return FSharpList<int>.Empty;

                // topk with sorted=true returns indices in descending score order, not position
                // order; evictH2OWithCoT sorts them itself.
                var (_, topKIndices) = middleScores.topk(kVal, -1, true, true);
                long[] indicesArr = topKIndices.cpu().data<long>().ToArray();
                // Indices are relative to the slice, so adding sinkCount maps them back to
                // absolute cache positions.
                return ListModule.OfSeq(Enumerable.Range(0, kVal).Select(i => sinkCount + (int)indicesArr[i]));
            }

            // H2O eviction: keep sinks + top-K heavy hitters + recent window.
            public static Tuple<Model.KvCache, torch.Tensor> evictH2O(
                Types.EvictionConfig evictionCfg,
                Model.KvCache cache,
                torch.Tensor scores)
            {
                if (evictionCfg.H2O == null)
                    throw new Exception("H2O eviction requires H2OConfig in EvictionConfig.H2O");

                Types.H2OConfig h2oConfig = evictionCfg.H2O.Value;

                int sinkCount = evictionCfg.SinkTokenCount;
                int windowSize = evictionCfg.WindowSize;
                int hhCount = h2oConfig.HeavyHitterCount;
                int totalBudget = sinkCount + hhCount + windowSize;

                int seqLen = Model.KvCacheModule.seqPos(cache);

                // Same budget rule as the hybrid policy: sinks + heavy hitters + window; at or
                // under budget, nothing changes.
                if (seqLen <= totalBudget)
                    return Tuple.Create(cache, scores);

                return compactH2O(cache, scores, sinkCount, windowSize, hhCount, seqLen);
            }

            /// <summary>
            /// Eviction is deferred only when CoT protection is on, the overflow fits
            /// MaxProtectedTokens, and every middle position between sinks and window is protected,
            /// because removing any of them would drop protected reasoning. Disabled protection
            /// returns false before the H2O config is read.
            /// </summary>
            public static bool shouldDeferEviction(
                Types.EvictionConfig evictionCfg,
                Types.CoTEvictionConfig cotCfg,
                int seqPos,
                FSharpSet<int> protectedPositions)
            {
                if (!cotCfg.Enabled)
                    return false;

                if (evictionCfg.H2O == null)
                    throw new Exception("H2O eviction requires H2OConfig in EvictionConfig.H2O");

                Types.H2OConfig h2o = evictionCfg.H2O.Value;

                int evictionThreshold = evictionCfg.SinkTokenCount + h2o.HeavyHitterCount + evictionCfg.WindowSize;
                // Overflow is how far the sequence exceeds the H2O budget. It is negative below
                // the budget, which always passes the next check.
                int overflow = seqPos - evictionThreshold;

                // Example: a budget of 64 at seqPos 70 gives overflow 6; with MaxProtectedTokens 8
                // the middle range is checked next.
                if (overflow > cotCfg.MaxProtectedTokens)
                    return false;

                int windowRangeStart = evictionCfg.SinkTokenCount;
                // The middle range ends just before the recent window. At seqPos 70 with 4 sinks
                // and a 44-token window it covers positions 4..25.
                int validWindowRangeEnd = seqPos - evictionCfg.WindowSize - 1;

                // An empty middle range means there is nothing to protect, so eviction goes ahead.
                if (windowRangeStart > validWindowRangeEnd)
                    return false;

                return Enumerable.Range(windowRangeStart, validWindowRangeEnd - windowRangeStart + 1)
                    .All(pos => protectedPositions.Contains(pos));
            }

            /// <summary>
            /// CoT-aware H2O: unless eviction is deferred, scores are adjusted for protected
            /// positions before ranking. After eviction, protected heavy hitters get their original
            /// unadjusted score columns back in the compacted score tensor.
            /// </summary>
            public static Tuple<Model.KvCache, torch.Tensor> evictH2OWithCoT(
                Types.EvictionConfig evictionCfg,
                Types.CoTEvictionConfig cotCfg,
                Model.KvCache cache,
                torch.Tensor scores,
                FSharpSet<int> protectedPositions)
            {
                if (!cotCfg.Enabled)
                    return evictH2O(evictionCfg, cache, scores);

                // seqPos is read from the cache as passed in, so the deferral test sees the length
                // before this call's eviction.
                if (shouldDeferEviction(evictionCfg, cotCfg, Model.KvCacheModule.seqPos(cache), protectedPositions))
                    return Tuple.Create(cache, scores);

                // Ranking for eviction uses the protection-adjusted scores; the original scores
                // tensor is kept for restoring values below.
                torch.Tensor protectedScores = applyCoTProtection(scores, protectedPositions);
                Tuple<Model.KvCache, torch.Tensor> evicted = evictH2O(evictionCfg, cache, protectedScores);
                Model.KvCache evictedCache = evicted.Item1;
                torch.Tensor evictedScores = evicted.Item2;

                // With nothing protected, no scores need restoring.
                if (protectedPositions.IsEmpty)
                    return Tuple.Create(evictedCache, evictedScores);

                if (evictionCfg.H2O == null)
                    throw new Exception("H2O eviction requires H2OConfig in EvictionConfig.H2O");

                Types.H2OConfig h2oConfig = evictionCfg.H2O.Value;

                int sinkCount = evictionCfg.SinkTokenCount;
                int windowSize = evictionCfg.WindowSize;
                int seqPos = Model.KvCacheModule.seqPos(cache);

                // Heavy hitters are recomputed from the adjusted scores and sorted by position, so
                // index i counts them in ascending cache order.
                List<int> heavyHitterIdx =
                    identifyHeavyHitters(protectedScores, sinkCount, windowSize, seqPos, h2oConfig.HeavyHitterCount)
                        .OrderBy(idx => idx)
                        .ToList();

                for (int i = 0; i < heavyHitterIdx.Count; i++)
                {
                    int cacheIdx = heavyHitterIdx[i];
                    if (protectedPositions.Contains(cacheIdx))
                    {
                        // Mirrors evictH2O's own test (seqLen > budget), so the target index
                        // matches whether compaction actually happened.
                        bool compacted = seqPos > sinkCount + h2oConfig.HeavyHitterCount + windowSize;
                        // After compaction the i-th heavy hitter by position is written at
                        // sinkCount + i; without compaction its position is unchanged.
                        long targetCompactIdx = compacted ? sinkCount + i : cacheIdx;
                        // The column is written into evictedScores in place, copying the raw score
                        // from before protection was applied.
                        evictedScores[torch.TensorIndex.Colon, torch.TensorIndex.Single(targetCompactIdx)] =
                            scores[torch.TensorIndex.Colon, torch.TensorIndex.Single((long)cacheIdx)];
                    }
                }

                return Tuple.Create(evictedCache, evictedScores);
            }
        }
    }
}
