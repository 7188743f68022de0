using Microsoft.FSharp.Core;

namespace Cyvivex;

static partial class ModelParallelism
{
    /// <summary>
    /// Checks a parallelism config against the model: at least one micro-batch, a tensor-parallel
    /// degree that divides both head counts, and no more pipeline stages than layers. The first
    /// problem found is returned as InvalidConfig.
    /// </summary>
    internal static FSharpResult<Unit, Types.CyvivexError> validateParallelismConfig(Types.ModelConfig modelConfig, Types.ParallelismConfig config)
    {
        static FSharpResult<Unit, Types.CyvivexError> invalid(string field, string reason) =>
            FSharpResult<Unit, Types.CyvivexError>.NewError(Types.CyvivexError.NewInvalidConfig(field, reason));
        if (config.MicroBatchCount < 1)
            return invalid("MicroBatchCount", $"must be at least 1, got {config.MicroBatchCount}");
        var strategy = config.Strategy;
        int tensor = strategy.IsTensorParallel ? strategy.gpuCount : strategy.IsHybrid ? strategy.tensor : 1;
        int stages = strategy.IsPipelineParallel ? strategy.stages : strategy.IsHybrid ? strategy.pipeline : 1;
        if (tensor < 1 || modelConfig.NumHeads % tensor != 0 || modelConfig.NumKvHeads % tensor != 0)
            return invalid("Strategy", $"tensor-parallel degree {tensor} must divide NumHeads ({modelConfig.NumHeads}) and NumKvHeads ({modelConfig.NumKvHeads})");
        if (stages < 1 || stages > modelConfig.NumLayers)
            return invalid("Strategy", $"pipeline stages {stages} must be between 1 and NumLayers ({modelConfig.NumLayers})");
        return FSharpResult<Unit, Types.CyvivexError>.NewOk(null);
    }
}
