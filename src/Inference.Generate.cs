using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.ML.Tokenizers;
using TorchSharp;

namespace Cyvivex
{
    public static partial class Inference
    {
        /// The token that ends a generation: the tokenizer's "<|end|>" special token, when it has one.
        internal static int? endOfTextId(BpeTokenizer tokenizer) =>
            tokenizer.SpecialTokens != null && tokenizer.SpecialTokens.TryGetValue("<|end|>", out int id) ? id : null;

        /// The logits of one position as a float32 vector [vocab].
        internal static torch.Tensor lastLogits(torch.Tensor logits)
        {
            using torch.Tensor last = logits[0L, logits.shape[1] - 1L];
            return last.to_type(torch.ScalarType.Float32);
        }

        /// Per-step signals of the next-token distribution: entropy (nats), the top token's
        /// probability, and the probability mass that spills past the top-k tokens the sampler
        /// keeps (0 when top-k keeps everything).
        internal static Tuple<float, float, float> stepSignals(int topK, torch.Tensor logits)
        {
            using torch.Tensor logProbs = torch.nn.functional.log_softmax(logits, -1L);
            using torch.Tensor probs = logProbs.exp();
            using torch.Tensor plogp = probs * logProbs;
            using torch.Tensor entropySum = plogp.sum();
            float entropy = -entropySum.item<float>();
            using torch.Tensor maxProb = probs.max();
            float topProb = maxProb.item<float>();
            float spill = 0.0f;
            long vocab = logits.shape[0];
            if (topK > 0 && topK < vocab)
            {
                var (values, indices) = probs.topk(topK, -1, true, true);
                using (values)
                using (indices)
                using (torch.Tensor kept = values.sum())
                {
                    spill = Math.Max(0.0f, 1.0f - kept.item<float>());
                }
            }
            return Tuple.Create(entropy, topProb, spill);
        }

        /// Number of Markdown code fences left open in the text (0 or 1).
        internal static int codeFenceDepth(string text)
        {
            int count = 0;
            int idx = text.IndexOf("```", StringComparison.Ordinal);
            while (idx >= 0)
            {
                count++;
                idx = text.IndexOf("```", idx + 3, StringComparison.Ordinal);
            }
            return count % 2;
        }

        /// Decodes generated ids to visible text, leaving out thinking and markup control tokens.
        internal static string decodeVisible(BpeTokenizer tokenizer, IEnumerable<int> ids)
        {
            int[] visible = ids.Where(t => !isThinkingControlToken(t) && !isMarkupControlToken(t)).ToArray();
            return visible.Length == 0 ? "" : Tokenizer.decode(tokenizer, visible);
        }

        /// Builds the result of a finished generation. With thinking enabled the prompt ended with
        /// the thinking-start token, so everything up to the thinking-end token (574) is the
        /// thinking text and the rest is the answer.
        internal static Types.GenerationResult buildResult(
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            List<int> generated,
            List<float> entropies,
            List<float> topProbs,
            List<float> spills,
            Types.StopReason stopReason,
            FSharpValueOption<Types.SpeculationMetrics> speculation)
        {
            FSharpOption<string> thinkingText = null;
            List<int> answerTokens = generated;
            if (config.ThinkingEnabled)
            {
                int end = generated.IndexOf(574);
                List<int> thinkingTokens = end >= 0 ? generated.GetRange(0, end) : generated;
                answerTokens = end >= 0 ? generated.GetRange(end + 1, generated.Count - end - 1) : new List<int>();
                thinkingText = FSharpOption<string>.Some(decodeVisible(tokenizer, thinkingTokens));
            }
            string text = decodeVisible(tokenizer, answerTokens);
            Types.ConfidenceSignals confidence = computeConfidenceSignals(
                ListModule.OfSeq(entropies), ListModule.OfSeq(topProbs), ListModule.OfSeq(spills), generated.ToArray(), text);
            return new Types.GenerationResult(
                text,
                thinkingText,
                generated.ToArray(),
                confidence,
                stopReason,
                FSharpValueOption<Types.CalibratedConfidence>.ValueNone,
                FSharpList<Types.ToolCallInfo>.Empty,
                null,
                speculation,
                FSharpList<Types.CitedSource>.Empty);
        }

        /// Samples the next token from logits [vocab] under the step's config (effectiveConfig) and
        /// records the step's confidence signals. Returns the token and the step's entropy.
        internal static Tuple<int, float> sampleToken(Types.GenerationConfig config, int codeBlockDepth, List<int> context, torch.Tensor logits,
            List<float> entropies, List<float> topProbs, List<float> spills)
        {
            Types.GenerationConfig stepConfig = effectiveConfig(codeBlockDepth, config);
            var signals = stepSignals(stepConfig.TopK, logits);
            entropies.Add(signals.Item1);
            topProbs.Add(signals.Item2);
            spills.Add(signals.Item3);
            using torch.Tensor sampled = applySamplingPipeline(stepConfig, context, logits);
            return Tuple.Create((int)sampled.to_type(torch.ScalarType.Int64).item<long>(), signals.Item1);
        }

        /// Keeps a sampled token. The end-of-text token ends generation instead (false, with stop
        /// reason EndOfTextToken); any other token joins the context and the generated tokens,
        /// goes to onToken, and updates the code-fence depth and the stop-sequence check.
        internal static bool keepToken(BpeTokenizer tokenizer, Types.GenerationConfig config, int? eos, int token, List<int> context, List<int> generated,
            FSharpOption<FSharpFunc<int, Unit>> onToken, ref int codeBlockDepth, ref FSharpOption<Types.StopReason> stopReason)
        {
            if (eos.HasValue && token == eos.Value)
            {
                stopReason = FSharpOption<Types.StopReason>.Some(Types.StopReason.EndOfTextToken);
                return false;
            }
            context.Add(token);
            generated.Add(token);
            if (onToken != null)
                onToken.Value.Invoke(token);
            codeBlockDepth = codeFenceDepth(decodeVisible(tokenizer, generated));
            stopReason = checkStopSequenceTail(tokenizer, generated, config.StopSequences);
            return true;
        }

        /// The decode loop shared by the plain and cached paths. nextLogits is handed the tokens
        /// not yet seen by the model (first the whole prompt, then one token per step) and returns
        /// the next-token logits [vocab], or null when the context is full. afterToken, when
        /// given, sees each kept token and may end generation with a stop reason.
        internal static Types.GenerationResult decodeLoop(
            BpeTokenizer tokenizer,
            Types.GenerationConfig config,
            int[] promptTokens,
            int contextLength,
            FSharpOption<FSharpFunc<int, Unit>> onToken,
            Func<int[], torch.Tensor> nextLogits,
            Func<int, FSharpOption<Types.StopReason>> afterToken = null)
        {
            var context = new List<int>(promptTokens);
            var generated = new List<int>();
            var entropies = new List<float>();
            var topProbs = new List<float>();
            var spills = new List<float>();
            int? eos = endOfTextId(tokenizer);
            // Inside an open code fence generation may run past maxTokens by at least
            // MinCodeBlockGrace tokens, or a quarter of the context budget left after the prompt
            // and maxTokens when that is larger.
            int graceLimit = Math.Max(MinCodeBlockGrace, (contextLength - promptTokens.Length - config.MaxTokens) / GraceRatioDivisor);
            int codeBlockDepth = 0;
            FSharpOption<Types.StopReason> stopReason = null;
            int[] pending = promptTokens;
            int step = 0;
            using (torch.no_grad())
            {
                while (shouldContinueGeneration(step, config.MaxTokens, codeBlockDepth, graceLimit, stopReason))
                {
                    torch.Tensor logits = nextLogits(pending);
                    if (logits is null)
                        break;
                    int token;
                    using (logits)
                        token = sampleToken(config, codeBlockDepth, context, logits, entropies, topProbs, spills).Item1;
                    step++;
                    if (!keepToken(tokenizer, config, eos, token, context, generated, onToken, ref codeBlockDepth, ref stopReason))
                        break;
                    if (stopReason == null && afterToken != null)
                        stopReason = afterToken(token);
                    pending = new[] { token };
                }
            }
            return buildResult(tokenizer, config, generated, entropies, topProbs, spills,
                stopReason == null ? Types.StopReason.MaxTokensReached : stopReason.Value,
                FSharpValueOption<Types.SpeculationMetrics>.ValueNone);
        }

        internal static torch.Tensor tokensTensor(IEnumerable<int> tokens, torch.Device device)
        {
            long[] ids = tokens.Select(t => (long)t).ToArray();
            return torch.tensor(ids, torch.ScalarType.Int64, device).reshape(1L, ids.Length);
        }

        /// Generation without a cache: every step runs the full forward pass over the last
        /// contextLength tokens.
        internal static Types.GenerationResult generateCore(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            int contextLength, torch.Device device, FSharpOption<FSharpFunc<int, Unit>> onToken)
        {
            var all = new List<int>();
            return decodeLoop(tokenizer, config, promptTokens, contextLength, onToken, newTokens =>
            {
                all.AddRange(newTokens);
                IEnumerable<int> window = all.Count > contextLength ? all.Skip(all.Count - contextLength) : all;
                using torch.Tensor input = tokensTensor(window, device);
                using torch.Tensor logits = model.forward(input);
                return lastLogits(logits);
            });
        }

        /// An empty cache of the given capacity for the model: latent (MLA) entries when the model
        /// uses latent attention, otherwise standard key/value entries.
        internal static Model.KvCache createKvCache(Types.ModelConfig config, int capacity, torch.Device device)
        {
            if (!config.AttentionType.IsMLA)
                return PagedAttention.InferenceAdapter.createScratchCache(config, capacity, device);
            Types.MlaConfig mla = config.AttentionType.config;
            var entries = new Model.MlaCacheEntry[config.NumLayers];
            for (int i = 0; i < entries.Length; i++)
            {
                var compressedKv = torch.zeros(new long[] { 1L, capacity, mla.KvLoraRank }, null, device);
                var ropeKey = torch.zeros(new long[] { 1L, capacity, mla.RopeHeadDim }, null, device);
                entries[i] = new Model.MlaCacheEntry(compressedKv, ropeKey);
            }
            return Model.KvCache.NewMlaCache(entries, 0);
        }

        /// Generation with a KV cache: the prompt is run once, then each step feeds only the new
        /// token. The cache holds the model's context length; a longer prompt keeps its last
        /// tokens, and generation ends when the cache is full.
        internal static Types.GenerationResult generateCoreWithKvCache(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            torch.Device device, FSharpOption<FSharpFunc<int, Unit>> onToken)
        {
            return generateKvCached(model, tokenizer, config, promptTokens, device, onToken, null);
        }

        internal static Types.GenerationResult generateKvCached(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            torch.Device device, FSharpOption<FSharpFunc<int, Unit>> onToken, Func<int, FSharpOption<Types.StopReason>> afterToken)
        {
            int capacity = model.Config.ContextLength;
            int[] prompt = promptTokens.Length >= capacity ? promptTokens.Skip(promptTokens.Length - (capacity - 1)).ToArray() : promptTokens;
            Model.KvCache cache = createKvCache(model.Config, capacity, device);
            try
            {
                return decodeLoop(tokenizer, config, prompt, capacity, onToken, newTokens =>
                {
                    if (Model.KvCacheModule.seqPos(cache) + newTokens.Length > capacity)
                        return null;
                    using torch.Tensor input = tokensTensor(newTokens, device);
                    Tuple<torch.Tensor, Model.KvCache> run = model.forwardCached(input, cache);
                    cache = run.Item2;
                    using torch.Tensor logits = run.Item1;
                    return lastLogits(logits);
                }, afterToken);
            }
            finally
            {
                Model.KvCacheModule.dispose(cache);
            }
        }

        /// Logits of the next token from the model's multi-token-prediction head: the hidden state
        /// and the embedding of the token are projected together, run through the MTP block and
        /// normalised, then projected to the vocabulary. Returns (logits [1, 1, vocab], new hidden).
        internal static Tuple<torch.Tensor, torch.Tensor> mtpStep(Model.CyvivexModel model, torch.Tensor hidden, int token, torch.Device device)
        {
            using torch.Tensor input = tokensTensor(new[] { token }, device);
            using torch.Tensor embedded = ((torch.nn.Module<torch.Tensor, torch.Tensor>)model.tokenEmbedding).forward(input);
            using torch.Tensor h = hidden.reshape(1L, 1L, -1L).to(embedded.dtype);
            using torch.Tensor joined = torch.cat(new[] { h, embedded }, -1L);
            using torch.Tensor projected = model.mtpProjection.Value.forward(joined);
            torch.Tensor output = model.mtpBlock.Value.forward(projected);
            using torch.Tensor normed = model.mtpNorm.Value.forward(output);
            torch.Tensor logits = model.lmHead != null
                ? model.lmHead.Value.forward(normed)
                : torch.nn.functional.linear(normed, model.tokenEmbedding.weight);
            return Tuple.Create(logits, output);
        }

        /// Greedy draft chain from the MTP head: each predicted token is fed back with the MTP
        /// block's output as the next hidden state.
        internal static int[] generateMtpDraftChainCore(
            Model.CyvivexModel model, torch.Tensor initialHidden, int firstToken, int maxDraftTokens, torch.Device device)
        {
            var drafts = new List<int>();
            using (torch.no_grad())
            {
                torch.Tensor hidden = initialHidden.alias();
                int token = firstToken;
                try
                {
                    for (int i = 0; i < maxDraftTokens; i++)
                    {
                        Tuple<torch.Tensor, torch.Tensor> step = mtpStep(model, hidden, token, device);
                        using (torch.Tensor logits = step.Item1)
                        using (torch.Tensor last = lastLogits(logits))
                        using (torch.Tensor best = greedyDecode(last))
                        {
                            token = (int)best.item<long>();
                        }
                        hidden.Dispose();
                        hidden = step.Item2;
                        drafts.Add(token);
                    }
                }
                finally
                {
                    hidden.Dispose();
                }
            }
            return drafts.ToArray();
        }

        /// Forward pass through only the first `layers` blocks, then the final norm and the LM
        /// head: the early-exit draft model. Returns (logits, hidden before the norm).
        internal static Tuple<torch.Tensor, torch.Tensor> forwardEarlyExit(Model.CyvivexModel model, torch.Tensor input, int layers)
        {
            torch.Tensor hidden = ((torch.nn.Module<torch.Tensor, torch.Tensor>)model.tokenEmbedding).forward(input);
            for (int i = 0; i < layers && i < model.blocks.Length; i++)
            {
                torch.Tensor next;
                if (model.blocks[i] is Model.TransformerBlockChoice.MoeBlock moeBlock)
                {
                    Tuple<torch.Tensor, torch.Tensor> moeResult = moeBlock.item.forward(hidden);
                    moeResult.Item2.Dispose();
                    next = moeResult.Item1;
                }
                else
                {
                    next = ((Model.TransformerBlockChoice.DenseBlock)model.blocks[i]).item.forward(hidden);
                }
                hidden.Dispose();
                hidden = next;
            }
            using torch.Tensor normed = model.finalNorm.forward(hidden);
            torch.Tensor logits = model.lmHead != null
                ? model.lmHead.Value.forward(normed)
                : torch.nn.functional.linear(normed, model.tokenEmbedding.weight);
            return Tuple.Create(logits, hidden);
        }

        /// Self-speculative decoding. Each round drafts tokens cheaply (the MTP head when the
        /// config asks for it and the model has one, otherwise the model's first
        /// NumLayers - skipLayers blocks), as many as computeSpeculationDepth allows for the
        /// current normalised entropy, then one full forward pass checks them: drafts are kept
        /// while they equal the token the full model samples at their position, and the first
        /// differing position takes the full model's token.
        internal static Types.GenerationResult generateCoreSpeculative(
            Model.CyvivexModel model, BpeTokenizer tokenizer, Types.GenerationConfig config, int[] promptTokens,
            torch.Device device, int skipLayers, FSharpOption<FSharpFunc<int, Unit>> onToken)
        {
            int contextLength = model.Config.ContextLength;
            int draftLayers = Math.Max(1, model.blocks.Length - Math.Max(0, skipLayers));
            bool useMtp = config.DraftSource.Tag == Types.DraftSource.Tags.MtpHead && model.Config.MtpConfig.IsSome;
            var context = new List<int>(promptTokens);
            var generated = new List<int>();
            var entropies = new List<float>();
            var topProbs = new List<float>();
            var spills = new List<float>();
            int? eos = endOfTextId(tokenizer);
            int graceLimit = Math.Max(MinCodeBlockGrace, (contextLength - promptTokens.Length - config.MaxTokens) / GraceRatioDivisor);
            int codeBlockDepth = 0;
            int totalDrafted = 0, totalAccepted = 0, iterations = 0;
            float lastEntropy = 0.0f;
            FSharpOption<Types.StopReason> stopReason = null;
            using (torch.no_grad())
            {
                while (shouldContinueGeneration(generated.Count, config.MaxTokens, codeBlockDepth, graceLimit, stopReason))
                {
                    iterations++;
                    int depth = computeSpeculationDepth(lastEntropy, config.ConfidenceThreshold, Math.Max(1, config.MaxDraftTokens));
                    // Drafts.
                    var drafts = new List<int>();
                    List<int> window = context.Count > contextLength - depth - 1 ? context.Skip(context.Count - (contextLength - depth - 1)).ToList() : new List<int>(context);
                    if (useMtp)
                    {
                        using torch.Tensor input = tokensTensor(window, device);
                        var full = model.forwardWithHidden(input);
                        using (torch.Tensor logits = full.Item1)
                        using (torch.Tensor hidden = full.Item2)
                        using (torch.Tensor last = lastLogits(logits))
                        using (torch.Tensor first = greedyDecode(last))
                        using (torch.Tensor lastHidden = hidden[0L, hidden.shape[1] - 1L])
                        {
                            int firstToken = (int)first.item<long>();
                            drafts.Add(firstToken);
                            if (depth > 1)
                                drafts.AddRange(generateMtpDraftChainCore(model, lastHidden, firstToken, depth - 1, device));
                        }
                    }
                    else
                    {
                        var draftContext = new List<int>(window);
                        for (int i = 0; i < depth; i++)
                        {
                            using torch.Tensor input = tokensTensor(draftContext, device);
                            var run = forwardEarlyExit(model, input, draftLayers);
                            run.Item2.Dispose();
                            using (torch.Tensor logits = run.Item1)
                            using (torch.Tensor last = lastLogits(logits))
                            using (torch.Tensor best = greedyDecode(last))
                            {
                                int token = (int)best.item<long>();
                                drafts.Add(token);
                                draftContext.Add(token);
                            }
                        }
                    }
                    totalDrafted += drafts.Count;
                    // Verification: one full pass over the window and the drafts.
                    var verifyTokens = new List<int>(window);
                    verifyTokens.AddRange(drafts);
                    using torch.Tensor verifyInput = tokensTensor(verifyTokens, device);
                    using torch.Tensor verifyLogits = model.forward(verifyInput);
                    int basePos = window.Count - 1;
                    bool finished = false;
                    for (int i = 0; i <= drafts.Count && !finished; i++)
                    {
                        int token;
                        using (torch.Tensor row = verifyLogits[0L, basePos + i])
                        using (torch.Tensor logits = row.to_type(torch.ScalarType.Float32))
                        {
                            var sampled = sampleToken(config, codeBlockDepth, context, logits, entropies, topProbs, spills);
                            token = sampled.Item1;
                            lastEntropy = (float)(sampled.Item2 / Math.Log(Math.Max(2L, logits.shape[0])));
                        }
                        bool accepted = i < drafts.Count && drafts[i] == token;
                        if (accepted)
                            totalAccepted++;
                        if (!keepToken(tokenizer, config, eos, token, context, generated, onToken, ref codeBlockDepth, ref stopReason))
                            break;
                        finished = !accepted
                            || !shouldContinueGeneration(generated.Count, config.MaxTokens, codeBlockDepth, graceLimit, stopReason);
                    }
                }
            }
            float acceptanceRate = totalDrafted == 0 ? 0.0f : (float)totalAccepted / totalDrafted;
            var metrics = new Types.SpeculationMetrics(config.DraftSource, totalDrafted, totalAccepted, acceptanceRate, iterations);
            return buildResult(tokenizer, config, generated, entropies, topProbs, spills,
                stopReason == null ? Types.StopReason.MaxTokensReached : stopReason.Value,
                FSharpValueOption<Types.SpeculationMetrics>.NewValueSome(metrics));
        }
    }
}
