// TEMPORARY entries for job work that is not written yet (group D). Each writes or throws
// "<name>: not available yet"; they are to be replaced by the real workers.
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TensorMap = Microsoft.FSharp.Collections.FSharpMap<string, TorchSharp.torch.Tensor>;

namespace Cyvivex
{
    public static partial class WeightTransfer
    {
        // job 13 `transfer` (WECHSEL): initialize target embeddings from the aligned donor embeddings.
        internal static FSharpResult<torch.Tensor, Types.CyvivexError> cou(
            WechselConfig config,
            torch.Tensor donorEmbeddings,
            string[] cyvivexVocab,
            torch.Device device,
            FastTextModel targetFt,
            FastTextModel sourceFt,
            FSharpResult<torch.Tensor, Types.CyvivexError> alignment,
            Unit unitVar) =>
            throw new NotImplementedException("WeightTransfer.cou: not available yet");

        // job 14 `distill`: build the teacher model from its loaded weights.
        internal static FSharpResult<Model.CyvivexModel, Types.CyvivexError> coy(
            DistillationConfig config,
            FSharpResult<TensorMap, Types.CyvivexError> donor,
            Unit unitVar) =>
            throw new NotImplementedException("WeightTransfer.coy: not available yet");
    }

    public static partial class CompressionPipeline
    {
        // job 24 `prune`
        public static FSharpResult<CompressionResult, string> runPipelineWithCallback(
            Model.CyvivexModel model,
            CompressionPipelineConfig config,
            torch.Device device,
            FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> progressCallback) =>
            throw new NotImplementedException("CompressionPipeline.runPipelineWithCallback: not available yet");
    }

    public static partial class ModelMerge
    {
        // job 15 `merge-models`
        public static FSharpResult<Unit, Types.CyvivexError> mergeModelsWithCallback(
            Types.MergeConfig config,
            torch.Device device,
            FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> onProgress) =>
            throw new NotImplementedException("ModelMerge.mergeModelsWithCallback: not available yet");
    }

    public static partial class DistributedTraining
    {
        // job 19 `distributed generate-script`
        public static void generateTrainingScript(Types.ModelConfig modelConfig, Types.TrainingConfig trainingConfig, string outputPath) =>
            throw new NotImplementedException("DistributedTraining.generateTrainingScript: not available yet");

        // job 20 `distributed validate`
        public static FSharpResult<Unit, Types.CyvivexError> validateWeightCompatibility(string exportDir, Types.ModelConfig modelConfig, torch.Device device) =>
            throw new NotImplementedException("DistributedTraining.validateWeightCompatibility: not available yet");
    }

    static partial class OnnxExport
    {
        // job 27 `export-package --onnx`
        internal static void exportToOnnx(Model.CyvivexModel model, string outputPath, OnnxExportConfig config) =>
            throw new NotImplementedException("OnnxExport.exportToOnnx: not available yet");

        // job 27 `export-package --onnx` (quantized)
        internal static void exportQuantized(Model.CyvivexModel model, string outputPath, OnnxQuantization quantization) =>
            throw new NotImplementedException("OnnxExport.exportQuantized: not available yet");
    }
}
