using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.PyBridge;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;

namespace Cyvivex
{
    /// Weight transfer pipeline — Section 6.4 + Section 12
    public static partial class WeightTransfer
    {
        // =========================================================================
        // MULTI-SHARD SAFETENSORS SUPPORT
        // =========================================================================

        /// Group requested tensor names by their shard file.
        /// Returns map from shard filename to the list of requested keys it holds.
        public static FSharpMap<string, FSharpList<string>> resolveShardFiles(ShardedIndex index, IEnumerable<string> requestedTensors)
        {
            var located =
                requestedTensors
                    .Select(key =>
                    {
                        // Keys absent from the index weight map are dropped without any report.
                        // The result can therefore cover fewer keys than were requested.
                        var filename = MapModule.TryFind(key, index._weightMap);
                        return filename == null ? null : Tuple.Create(filename.Value, key);
                    })
                    .Where(pair => pair != null);

            // Grouping yields each shard filename once, so building the map never overwrites an
            // entry. Keys inside a group keep their request order.
            return MapModule.OfSeq(
                located
                    .GroupBy(pair => pair.Item1)
                    .Select(group => Tuple.Create(group.Key, ListModule.OfSeq(group.Select(pair => pair.Item2)))));
        }

        /// Load donor weights from a multi-shard safetensors directory.
        /// Resolves each requested tensor to its shard file (an empty request means all),
        /// checks that every shard file exists, then loads the shards.
        public static FSharpResult<TensorMap, Types.CyvivexError> loadShardedDonorWeights(
            string dirPath,
            ShardedIndex index,
            FSharpSet<string> requestedTensors,
            torch.Device device)
        {
            // Exceptions from resolving, checking or loading become DonorLoadFailed against the
            // directory path instead of propagating.
            try
            {
                // Empty request: resolve every key in the weight map
                var shardToKeys =
                    requestedTensors.IsEmpty
                        ? resolveShardFiles(index, MapModule.Keys(index._weightMap))
                        : resolveShardFiles(index, requestedTensors);

                // Validate that all shard files exist before loading
                var missingFile =
                    MapModule.Keys(shardToKeys)
                        .FirstOrDefault(filename => !File.Exists(Path.Combine(dirPath, filename)));

                // Every shard is checked before any is loaded, so a missing file fails before any
                // tensor is loaded. Only the first missing name is reported.
                if (missingFile != null)
                {
                    return FSharpResult<TensorMap, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewDonorLoadFailed(Path.Combine(dirPath, missingFile), "Shard file not found: " + missingFile));
                }

                // A non-empty request whose keys are all absent from the index reaches here with
                // an empty shard map.
                return loadRequestedShardTensors(dirPath, device, shardToKeys, null);
            }
            catch (Exception ex)
            {
                return FSharpResult<TensorMap, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewDonorLoadFailed(dirPath, "Failed to load sharded donor weights: " + ex.Message));
            }
        }

        // =========================================================================
        // EXISTING DONOR LOADING
        // =========================================================================

        /// Load all tensors of one safetensors file and move them to the device.
        internal static TensorMap loadSingleSafetensorsFile(string filePath, torch.Device device)
        {
            // Read and format errors are not caught here and propagate to the caller.
            var tensorDict = Safetensors.LoadStateDict(filePath);
            var result = MapModule.Empty<string, torch.Tensor>();

            foreach (var kvp in tensorDict)
            {
                var key = kvp.Key;
                var t = moveToDevice(device, kvp.Value);

                // Dictionary keys are unique, so Add never replaces an earlier entry here.
                result = result.Add(key, t);
            }

            return result;
        }

        /// Load donor weights from a single .safetensors file or a directory.
        /// FP8 tensors are dequantized after loading.
        public static FSharpResult<TensorMap, Types.CyvivexError> loadDonorWeights(string donorPath, torch.Device device)
        {
            // Either a file or a directory passes this check. Which loading path applies is left
            // to loadDonorPath.
            var loaded =
                !File.Exists(donorPath) && !Directory.Exists(donorPath)
                    ? FSharpResult<TensorMap, Types.CyvivexError>.NewError(Types.CyvivexError.NewDonorLoadFailed(donorPath, "Path does not exist"))
                    : loadDonorPath(donorPath, device, null);

            if (loaded.IsError)
                return FSharpResult<TensorMap, Types.CyvivexError>.NewError(loaded.ErrorValue);

            // Dequantization runs only on a successful load.
            return FSharpResult<TensorMap, Types.CyvivexError>.NewOk(autoDequantizeFp8(loaded.ResultValue));
        }

        // =========================================================================
        // CORE TRANSFER LOGIC
        // =========================================================================

        /// Core weight transfer logic — loads donor tensors, builds the key map,
        /// then transfers the weights.
        internal static FSharpResult<TransferStatistics, Types.CyvivexError> transferWeightsCore(
            WeightTransferConfig config,
            Model.CyvivexModel model,
            torch.Device device,
            FSharpOption<FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>> progressCallback)
        {
            // 1. Load donor weights
            var loaded = loadDonorWeights(config._donorPath, device);

            if (loaded.IsError)
                return FSharpResult<TransferStatistics, Types.CyvivexError>.NewError(loaded.ErrorValue);

            var donorWeights = loaded.ResultValue;

            // 2. Build the key map. With a mapping strategy, the donor layer count is the
            // number of distinct layer indices in the donor keys; donors hold several
            // tensors per layer, so counting keys would over-count.
            FSharpResult<FSharpMap<string, string>, Types.CyvivexError> keyMapResult;

            // A null _layerMapping means no mapping strategy, so the key map is built from the target layer
            // count alone.
            if (config._layerMapping == null)
            {
                keyMapResult = FSharpResult<FSharpMap<string, string>, Types.CyvivexError>.NewOk(buildKeyMap(config._mapping, model.Config._numLayers));
            }
            else
            {
                var strategy = config._layerMapping.Value;

                // Example: three keys whose section indices are 0, 0 and 1 give two donor layers,
                // not three.
                var donorLayers =
                    MapModule.Keys(donorWeights)
                        .Select(k => getSectionIndex(k))
                        .Where(index => index != null)
                        .Select(index => index.Value)
                        .Distinct()
                        .Count();

                var targetLayers = model.Config._numLayers;

                // When no key carries a section index, every skip index would be out of range and
                // the layer counts could not match. The plain key map is used instead of failing
                // validation.
                if (donorLayers == 0)
                    keyMapResult = FSharpResult<FSharpMap<string, string>, Types.CyvivexError>.NewOk(buildKeyMap(config._mapping, targetLayers));
                else
                    keyMapResult = buildMappedKeyMap(config._mapping, strategy, donorLayers, targetLayers);
            }

            if (keyMapResult.IsError)
            {
                // The donor tensors are not handed on when the key map fails, so they are released
                // here. On success, ownership passes to com.
                disposeAllTensors(donorWeights);
                return FSharpResult<TransferStatistics, Types.CyvivexError>.NewError(keyMapResult.ErrorValue);
            }

            return com(config, model, progressCallback, donorWeights, keyMapResult, null);
        }

        // =========================================================================
        // FASTTEXT LOADER
        // =========================================================================

        /// Load FastText .vec format word vectors from a text file.
        public static FSharpResult<FastTextModel, Types.CyvivexError> loadFastTextVectors(string path)
        {
            if (!File.Exists(path))
            {
                return FSharpResult<FastTextModel, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewFastTextLoadFailed("unknown", "File not found: " + path));
            }

            return parseFastTextFile(path, null);
        }

        // =========================================================================
        // WECHSEL EMBEDDING INITIALIZATION (Phase E — Section 9)
        // =========================================================================

        /// Parse a bilingual dictionary file (TSV: one word-translation pair per line).
        /// Returns the word pairs for use with computeProcrustesAlignment.
        public static FSharpResult<Tuple<string, string>[], Types.CyvivexError> parseBilingualDictionary(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return FSharpResult<Tuple<string, string>[], Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewWechselAlignmentFailed("Dictionary file not found: " + filePath));
                }

                var lines = File.ReadAllLines(filePath);

                var pairs =
                    lines
                        .Select(l =>
                        {
                            // RemoveEmptyEntries collapses empty fields, so "a\t\tb" still yields
                            // (a, b). Fields beyond the second are ignored, and lines with fewer
                            // than two fields, including blank ones, are skipped. An empty file
                            // gives an empty array, not an error.
                            var parts = l.Split('\t', StringSplitOptions.RemoveEmptyEntries);
                            return parts.Length >= 2 ? Tuple.Create(parts[0], parts[1]) : null;
                        })
                        .Where(pair => pair != null)
                        .ToArray();

                return FSharpResult<Tuple<string, string>[], Types.CyvivexError>.NewOk(pairs);
            }
            catch (Exception ex)
            {
                return FSharpResult<Tuple<string, string>[], Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("Failed to read dictionary: " + ex.Message));
            }
        }

        /// Load precomputed alignment matrix from a safetensors file.
        public static FSharpResult<torch.Tensor, Types.CyvivexError> loadPrecomputedAlignment(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewWechselAlignmentFailed("Alignment matrix file not found: " + filePath));
                }

                var stateDict = Safetensors.LoadStateDict(filePath);

                if (stateDict.TryGetValue("alignment_matrix", out var tensor))
                {
                    // The clone is taken before every entry of the dictionary is disposed, and
                    // that includes the alignment tensor itself. Returning the uncloned tensor
                    // would hand back a disposed one.
                    var t = tensor.clone();

                    foreach (var kvp in stateDict)
                        kvp.Value.Dispose();

                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewOk(t);
                }

                foreach (var kvp in stateDict)
                    kvp.Value.Dispose();

                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("Key 'alignment_matrix' not found in safetensors file"));
            }
            catch (Exception ex)
            {
                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("Failed to load alignment matrix: " + ex.Message));
            }
        }

        /// Run full WECHSEL embedding initialization from a config.
        /// Loads source/target FastText vectors, computes alignment matrix,
        /// and initializes input embeddings using the donor model.
        public static FSharpResult<torch.Tensor, Types.CyvivexError> wechselInit(
            WechselConfig config,
            torch.Tensor donorEmbeddings,
            string[] cyvivexVocab,
            string[] donorVocab,
            torch.Device device)
        {
            // 1. Load source and target word vectors
            var sourceChoice = loadFastTextVectors(config._sourceFastTextPath);
            // Both files are loaded before either result is checked, so when one load fails the
            // other's tensors must be disposed before returning. The returned error names only the
            // path, not the underlying load error.
            var targetChoice = loadFastTextVectors(config._targetFastTextPath);

            if (sourceChoice.IsError)
            {
                if (targetChoice.IsOk)
                {
                    var loadedTarget = targetChoice.ResultValue;
                    loadedTarget.vectorTensor.Dispose();
                    loadedTarget.normalizedVectorTensor.Dispose();
                }

                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("Failed to load source FastText from " + config._sourceFastTextPath));
            }

            if (targetChoice.IsError)
            {
                var loadedSource = sourceChoice.ResultValue;
                loadedSource.vectorTensor.Dispose();
                loadedSource.normalizedVectorTensor.Dispose();

                return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewWechselAlignmentFailed("Failed to load target FastText from " + config._targetFastTextPath));
            }

            var sourceFt = sourceChoice.ResultValue;
            var targetFt = targetChoice.ResultValue;

            // This finally block disposes all four FastText tensors on every path, including an
            // alignment error and a successful return. The tensor returned by wechselInitEmbeddings therefore must
            // not be any of them.
            try
            {
                // 2. Compute alignment matrix based on selected method
                FSharpResult<torch.Tensor, Types.CyvivexError> alignment;

                switch (config._alignment)
                {
                    case AlignmentMethod.PrecomputedMatrix precomputed:
                        alignment = loadPrecomputedAlignment(precomputed.matrixPath);
                        break;

                    case AlignmentMethod.ProcrustesSupervised supervised:
                        var dictionary = parseBilingualDictionary(supervised.dictionaryPath);

                        alignment =
                            dictionary.IsError
                                ? FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(dictionary.ErrorValue)
                                : computeProcrustesAlignment(sourceFt, targetFt, ArrayModule.ToList(dictionary.ResultValue));
                        break;

                    default:
                        // Any alignment method other than the two matched cases falls through to
                        // unsupervised alignment.
                        alignment = computeUnsupervisedProcrustesAlignment(sourceFt, targetFt, 10, 1, 1e-4f);
                        break;
                }

                // On an alignment error, the finally block still disposes the FastText tensors.
                if (alignment.IsError)
                    return FSharpResult<torch.Tensor, Types.CyvivexError>.NewError(alignment.ErrorValue);

                // 3. Initialize input embeddings using the donor model and alignment matrix
                return wechselInitEmbeddings(config, donorEmbeddings, cyvivexVocab, device, targetFt, sourceFt, alignment, null);
            }
            finally
            {
                sourceFt.vectorTensor.Dispose();
                sourceFt.normalizedVectorTensor.Dispose();
                targetFt.vectorTensor.Dispose();
                targetFt.normalizedVectorTensor.Dispose();
            }
        }

        // =========================================================================
        // TEACHER LOADER (Phase F — Section 11)
        // =========================================================================

        /// Regex for parsing block indices (e.g., "block12.attn" → 12); the one held by the
        /// start-up holder Startup.WeightTransfer.BlockPattern.
        internal static Regex regExBlockPattrn => Startup.WeightTransfer.BlockPattern;

        /// Load a teacher model from the donor weights at the configured path.
        public static FSharpResult<Model.CyvivexModel, Types.CyvivexError> loadTeacher(DistillationConfig config, torch.Device device)
        {
            try
            {
                var donor = loadDonorWeights(config._teacherPath, device);

                if (donor.IsError)
                {
                    // A DonorLoadFailed error is reworded with its path and reason. Any other
                    // error is embedded through its string form.
                    if (donor.ErrorValue is Types.CyvivexError.DonorLoadFailed failed)
                    {
                        return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewError(
                            Types.CyvivexError.NewDistillationFailed($"Failed to load teacher weights from '{failed.path}': {failed.reason}"));
                    }

                    return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewError(
                        Types.CyvivexError.NewDistillationFailed($"Failed to load teacher weights: {donor.ErrorValue}"));
                }

                return buildTeacherModel(config, donor, null);
            }
            catch (Exception ex)
            {
                return FSharpResult<Model.CyvivexModel, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewDistillationFailed("Failed to load teacher: " + ex.Message));
            }
        }

        // =========================================================================
        // EXPERT SELECTION
        // =========================================================================

        /// Select top N experts by score (descending).
        public static int[] selectTopExperts(int n, Tuple<int, float>[] scores)
        {
            // Zero or negative n returns an empty array before scores is touched.
            if (n <= 0)
                return Array.Empty<int>();

            // An n larger than the number of scores returns every id. OrderByDescending is stable,
            // so tied scores keep their input order, and NaN scores sort last. Example: scores (0,
            // 0.2), (1, 0.9), (2, 0.5) with n = 2 give [1, 2].
            return scores
                .OrderByDescending(s => s.Item2)
                .Take(n)
                .Select(s => s.Item1)
                .ToArray();
        }

        // =========================================================================
        // LAYER MAPPING (Section 6.2) — layer mapping for donor→target
        // =========================================================================

        /// Build a layer map function from a mapping strategy.
        /// Returns Ok (layerMapFn) when the strategy is valid for the given layer counts,
        /// or Error when validation fails.
        internal static FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError> buildLayerMapFn(
            LayerMappingStrategy strategy,
            int donorLayers,
            int targetLayers,
            Unit unitVar)
        {
            // Only the SkipTransfer case is handled here. A strategy of any other case makes this
            // cast throw InvalidCastException, and this method does not catch it.
            var skipSet = ((LayerMappingStrategy.SkipTransfer)strategy).skip;

            // All out-of-range indices are collected, so the error lists every offending one at
            // once. Negative indices are rejected too.
            var invalidSkip = SetModule.OfSeq(skipSet.Where(i => i < 0 || i >= donorLayers));

            if (!invalidSkip.IsEmpty)
            {
                return FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewInvalidConfig(
                        "LayerMapping",
                        $"Skip indices out of range [0, {donorLayers - 1}]: {invalidSkip}"));
            }

            // Example: 32 donor layers with skip {5, 10} leave 30, so the target must have exactly
            // 30 layers.
            var remaining = donorLayers - skipSet.Count;

            if (remaining != targetLayers)
            {
                return FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError>.NewError(
                    Types.CyvivexError.NewInvalidConfig(
                        "LayerMapping",
                        $"After skipping {skipSet.Count} layers, {remaining} remain but target requires {targetLayers}"));
            }

            // Kept donor layers are renumbered densely in donor order. With 6 donor layers and
            // skip {2}, donor layers 0, 1, 3, 4 and 5 map to target layers 0, 1, 2, 3 and 4, and
            // donor layer 2 maps to none.
            var skipFilter = new FSharpValueOption<int>[donorLayers];
            Array.Fill(skipFilter, FSharpValueOption<int>.ValueNone);

            var nextTarget = 0;

            for (var i = 0; i < donorLayers; i++)
            {
                if (!skipSet.Contains(i))
                {
                    skipFilter[i] = FSharpValueOption<int>.NewValueSome(nextTarget);
                    nextTarget++;
                }
            }

            // Indices outside [0, donorLayers) map to none instead of throwing, so any layer
            // number may be probed.
            return FSharpResult<FSharpFunc<int, FSharpValueOption<int>>, Types.CyvivexError>.NewOk(
                FuncConvert.FromFunc<int, FSharpValueOption<int>>(
                    i => i >= 0 && i < donorLayers ? skipFilter[i] : FSharpValueOption<int>.ValueNone));
        }

        /// Strip the first dot-separated segment of a key (unchanged if it has no dot).
        internal static string stripPrefix(string key)
        {
            // Example: "model.layers.0.weight" becomes "layers.0.weight", "bias" is returned
            // unchanged, and "a." becomes the empty string.
            var dot = key.IndexOf('.');

            if (dot == -1)
                return key;

            return key.Substring(dot + 1);
        }

        /// Greatest common divisor.
        internal static int gcd(int a, int b)
        {
            // Euclid's algorithm. Example: gcd(12, 18) steps through (18, 12), (12, 6) and (6, 0),
            // then returns 6. gcd(a, 0) returns a and gcd(0, 0) returns 0. Negative inputs can
            // give a negative result, e.g. gcd(4, -6) = -2.
            while (b != 0)
            {
                var previous = b;
                b = a % b;
                a = previous;
            }

            return a;
        }
    }
}
