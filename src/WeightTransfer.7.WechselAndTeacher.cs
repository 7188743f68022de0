using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;

namespace Cyvivex
{
    public static partial class WeightTransfer
    {
        /// WECHSEL step 3 of wechselInit: the input embeddings of the Cyvivex vocabulary from the
        /// donor embeddings. The source FastText words stand for the donor tokens in id order
        /// (source word i ↔ donor embedding row i). Each source vector is rotated into the target
        /// space by the alignment; each Cyvivex token found in the target FastText vocabulary
        /// (as written, else without a leading "Ġ"/"▁"/space marker) takes its TopK most
        /// cosine-similar donor tokens and becomes their embeddings weighted by
        /// softmax(similarity / Temperature). A token without a target vector is drawn from a
        /// normal distribution with the per-dimension mean and std of the donor embeddings.
        /// Returns a new [vocab, embDim] tensor on the device, in the donor embeddings' dtype; the
        /// alignment matrix is disposed here, the FastText tensors are left to the caller.
        internal static FSharpResult<torch.Tensor, Types.CyvivexError> wechselInitEmbeddings(
            WechselConfig config,
            torch.Tensor donorEmbeddings,
            string[] cyvivexVocab,
            torch.Device device,
            FastTextModel targetFt,
            FastTextModel sourceFt,
            FSharpResult<torch.Tensor, Types.CyvivexError> alignment,
            Unit unitVar)
        {
            if (alignment.IsError)
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(alignment.ErrorValue);

            var w = alignment.ResultValue;
            try
            {
                if (config._topK <= 0 || !(config._temperature > 0f))
                {
                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewWechselAlignmentFailed($"TopK must be positive and Temperature above 0 (got {config._topK}, {config._temperature})"));
                }

                if (donorEmbeddings.dim() != 2)
                {
                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewWechselAlignmentFailed($"Donor embeddings must be [vocab, dim], got [{string.Join(", ", donorEmbeddings.shape)}]"));
                }

                if (w.dim() != 2 || w.shape[0] != sourceFt.Dim || w.shape[1] != targetFt.Dim)
                {
                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewWechselAlignmentFailed(
                            $"Alignment matrix [{string.Join(", ", w.shape)}] does not map source dim {sourceFt.Dim} to target dim {targetFt.Dim}"));
                }

                long donorCount = Math.Min(donorEmbeddings.shape[0], sourceFt.Words.LongLength);
                if (donorCount == 0)
                {
                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewWechselAlignmentFailed("No donor token has a source FastText vector"));
                }

                long embDim = donorEmbeddings.shape[1];
                int k = (int)Math.Min(config._topK, donorCount);

                // Row of the target FastText vectors for each Cyvivex token, -1 when it has none.
                var rows = cyvivexVocab.Select(token => (long)fastTextRow(targetFt, token)).ToArray();
                var found = Enumerable.Range(0, rows.Length).Where(i => rows[i] >= 0).Select(i => (long)i).ToArray();

                using (torch.NewDisposeScope())
                using (torch.no_grad())
                {
                    var donor = donorEmbeddings.to(torch.ScalarType.Float32).to(device);
                    var donorUsed = donor.slice(0, 0, donorCount, 1);

                    // Fallback rows: N(mean, std) of the donor embeddings, per dimension.
                    var mean = donor.mean(new long[] { 0 }, true);
                    var std = donor.shape[0] > 1 ? donor.std(0, true, true) : torch.zeros_like(mean);
                    var result = (torch.randn(new long[] { cyvivexVocab.LongLength, embDim }, device: device) * std + mean).contiguous();

                    if (found.Length > 0)
                    {
                        // Donor tokens in the target space, unit length.
                        var aligned = torch.nn.functional.normalize(
                            sourceFt.NormalizedVectors.slice(0, 0, donorCount, 1).to(device).matmul(w.to(device)), 2.0, 1L);
                        var targetRows = torch.tensor(found.Select(i => rows[i]).ToArray(), device: device);
                        var targetVecs = targetFt.NormalizedVectors.to(device).index_select(0, targetRows);

                        // Chunks of target tokens keep the similarity matrix small.
                        const long chunk = 1024;
                        for (long start = 0; start < found.LongLength; start += chunk)
                        {
                            long len = Math.Min(chunk, found.LongLength - start);
                            using (torch.NewDisposeScope())
                            {
                                var sims = targetVecs.slice(0, start, start + len, 1).matmul(aligned.t());
                                var (values, indexes) = sims.topk(k, 1);
                                var weights = torch.nn.functional.softmax(values / config._temperature, 1);
                                // [len, k, embDim] neighbours weighted and summed over k.
                                var neighbours = donorUsed.index_select(0, indexes.reshape(-1)).reshape(len, k, embDim);
                                var rowsOut = (weights.unsqueeze(2) * neighbours).sum(1);
                                var dest = torch.tensor(found.Skip((int)start).Take((int)len).ToArray(), device: device);
                                result.index_copy_(0, dest, rowsOut);
                            }
                        }
                    }

                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewOk(
                        result.to(donorEmbeddings.dtype).MoveToOuterDisposeScope());
                }
            }
            catch (Exception ex)
            {
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("Failed to initialize embeddings: " + ex.Message));
            }
            finally
            {
                w.Dispose();
            }
        }

        /// Row of a Cyvivex token in a FastText vocabulary: the token as written, else without a
        /// leading word marker ("Ġ" byte-level, "▁" sentencepiece, or a space); -1 when absent.
        internal static int fastTextRow(FastTextModel ft, string token)
        {
            if (token == null)
                return -1;
            if (ft.WordIndex.TryGetValue(token, out var row))
                return row;
            var stripped = token.TrimStart('Ġ', '▁', ' ');
            return stripped.Length > 0 && stripped.Length < token.Length && ft.WordIndex.TryGetValue(stripped, out row) ? row : -1;
        }

        /// The teacher of loadTeacher: a Cyvivex model of the DistillationConfig's teacher model
        /// config, filled from the donor weights renamed by the config's key mapping (every layer,
        /// no filter) as the transfer path does (com), on the donor tensors' device, in eval
        /// mode. Weights that do not fit the config, or a mapping that fills nothing, fail.
        internal static FSharpResult<Model.CyvivexModel, Types.CyvivexError> buildTeacherModel(
            DistillationConfig config,
            FSharpResult<TensorMap, Types.CyvivexError> donor,
            Unit unitVar)
        {
            var donorWeights = donor.ResultValue;

            if (config._teacherConfig == null)
            {
                disposeAllTensors(donorWeights);
                return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewDistillationFailed("No teacher model config given"));
            }

            var model = new Model.CyvivexModel("cyvivex", config._teacherConfig);
            try
            {
                var first = donorWeights.FirstOrDefault();
                if (first.Value is not null)
                    model.to(first.Value.device);

                var keyMap = FSharpResult<FSharpMap<string, string>, Types.CyvivexError>.NewOk(buildKeyMap(config._mapping, config._teacherConfig._numLayers));
                var transferConfig = new WeightTransferConfig(config._teacherPath, config._mapping, Types.LayerFilter.AllLayers, null);
                var stats = com(transferConfig, model, null, donorWeights, keyMap, null);

                if (stats.IsError)
                {
                    model.Dispose();
                    return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewError(stats.ErrorValue);
                }

                if (!stats.ResultValue.shapeMismatches.IsEmpty)
                {
                    model.Dispose();
                    return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewDistillationFailed(
                            "Teacher weights do not fit the teacher config: " + string.Join("; ", stats.ResultValue.shapeMismatches)));
                }

                if (stats.ResultValue.transferred == 0)
                {
                    model.Dispose();
                    return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewDistillationFailed($"No teacher weight matched the {config._mapping} key mapping"));
                }

                model.eval();
                return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewOk(model);
            }
            catch
            {
                model.Dispose();
                throw;
            }
        }
    }
}
