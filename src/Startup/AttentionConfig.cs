/*
 * Holds shared read-only attention settings: an enabled and a disabled flash configuration that
 * differ only in their first argument, plus a default benchmark configuration.
 */
namespace Cyvivex.Startup;
using FlashAttentionConfig = global::Cyvivex.AttentionConfig.FlashAttentionConfig;
using BenchmarkConfig = global::Cyvivex.AttentionConfig.BenchmarkConfig;
/// <summary>
/// Configuration for FlashAttention optimization paths.
/// </summary>
static class AttentionConfig
{
    /// <summary>
    /// The element type is chosen once, at static initialization: BFloat16 when hasBFloat() returns
    /// true, otherwise Float16.
    /// </summary>
    internal static readonly FlashAttentionConfig FlashEnabled = new(true, global::Cyvivex.AttentionConfig.hasBFloat() ? TorchSharp.torch.ScalarType.BFloat16 : TorchSharp.torch.ScalarType.Float16, true, true);
    internal static readonly FlashAttentionConfig FlashDisabled = new(false, global::Cyvivex.AttentionConfig.hasBFloat() ? TorchSharp.torch.ScalarType.BFloat16 : TorchSharp.torch.ScalarType.Float16, true, true);
    internal static readonly BenchmarkConfig DefaultBenchmark = new(1, 512, 3, 10);
    internal static readonly object SyncRoot = new();
}
