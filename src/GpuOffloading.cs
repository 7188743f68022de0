/*
 * Decides which transformer layers of a Cyvivex model are offloaded under a strategy, moves those
 * layers to the CPU at setup and again on restore, and can start an asynchronous copy of the next
 * offloaded layer to the compute device. Setup, restore and prefetch all consult
 * shouldOffloadLayer, so they agree on the same layer set. blockToModule unwraps either block kind
 * into a TorchSharp module before any move. parseOffloadArgs turns command-line strings into the
 * configuration the other methods take.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    /// GPU offloading logic for Cyvivex model layers
    public static partial class GpuOffloading
    {
        /// Timing of a single layer pass, in milliseconds.
        public readonly record struct LayerTiming(int LayerIndex, double TransferToGpuMs, double ComputeMs, double TransferToCpuMs)
            : IComparable<LayerTiming>, IComparable
        {
            /// <summary>
            /// Orders by layer index first, then by each timing in declaration order, so sorting
            /// groups passes by layer and a tie moves on to the next field.
            /// </summary>
            public int CompareTo(LayerTiming other)
            {
                int c = LayerIndex.CompareTo(other.LayerIndex);
                if (c != 0) return c;
                c = TransferToGpuMs.CompareTo(other.TransferToGpuMs);
                if (c != 0) return c;
                c = ComputeMs.CompareTo(other.ComputeMs);
                if (c != 0) return c;
                return TransferToCpuMs.CompareTo(other.TransferToCpuMs);
            }

            public int CompareTo(object obj) => CompareTo((LayerTiming)obj);
        }

        /// Determine if a layer should be offloaded based on the offload strategy.
        public static bool shouldOffloadLayer(Types.OffloadStrategy strategy, int layerIndex, int totalLayers)
        {
            switch (strategy.Tag)
            {
                case Types.OffloadStrategy.Tags.LayerOffload:
                    int gpuLayers = strategy.gpuLayers;
                    // The first gpuLayers layers stay put and the rest are offloaded; for example,
                    // gpuLayers 4 with 10 layers offloads indices 4 to 9. If gpuLayers is at least
                    // totalLayers, no layer is offloaded.
                    return gpuLayers < totalLayers && layerIndex >= gpuLayers;
                case Types.OffloadStrategy.Tags.CpuOffload:
                    // CpuOffload offloads every layer, and any other strategy tag offloads none.
                    return true;
                default:
                    return false;
            }
        }

        /// Convert a transformer block choice to a TorchSharp Module
        internal static torch.nn.Module blockToModule(Model.TransformerBlockChoice block)
        {
            // MoE blocks are unwrapped here, and every other block is treated as a dense block.
            if (block is Model.TransformerBlockChoice.MoeBlock moe)
                return moe.Item;
            return ((Model.TransformerBlockChoice.DenseBlock)block).Item;
        }

        /// Prefetch the next layer to GPU using Task.Run for async pipeline overlap.
        /// Returns (task option, prefetchedIndex option) for tracking and cleanup by the caller.
        internal static Tuple<FSharpOption<Task>, FSharpValueOption<int>> prefetchNextLayer(
            Model.TransformerBlockChoice[] blocks,
            Types.OffloadConfig config,
            torch.Device computeDevice,
            int nextIndex,
            int totalLayers)
        {
            // Each early exit returns None and ValueNone: prefetch is disabled, the index is past
            // the last layer, or the next layer is not offloaded and so needs no copy.
            if (!config.enablePrefetch)
                return Tuple.Create(FSharpOption<Task>.None, FSharpValueOption<int>.ValueNone);
            else if (nextIndex >= totalLayers)
                return Tuple.Create(FSharpOption<Task>.None, FSharpValueOption<int>.ValueNone);
            else if (!shouldOffloadLayer(config.strategy, nextIndex, totalLayers))
                return Tuple.Create(FSharpOption<Task>.None, FSharpValueOption<int>.ValueNone);
            else
            {
                var nextModule = blockToModule(blocks[nextIndex]);
                // The move runs on a thread-pool thread so the copy can overlap the current
                // layer's compute, and the task is handed back for the caller to await.
                var task = Task.Run(() =>
                {
                    _ = nextModule.to(computeDevice);
                });
                return Tuple.Create(FSharpOption<Task>.Some(task), FSharpValueOption<int>.NewValueSome(nextIndex));
            }
        }

        /// Set up offloading for a model by moving offloaded layers to CPU and optionally pinning memory.
        public static void setupOffloading(Model.CyvivexModel model, Types.OffloadConfig config)
        {
            var blocks = model.Blocks;
            int totalLayers = blocks.Length;
            for (int i = 0; i < totalLayers; i++)
            {
                if (shouldOffloadLayer(config.strategy, i, totalLayers))
                {
                    var m = blockToModule(blocks[i]);
                    // Only offloaded layers move to the CPU, and they are pinned only when
                    // enablePinning is set.
                    _ = m.to(torch.CPU);
                    if (config.enablePinning)
                        pinModuleMemory(m);
                }
            }
        }

        /// Restore offloading state by moving offloaded layers back to CPU.
        public static void restoreOffloading(Model.CyvivexModel model, Types.OffloadConfig config)
        {
            var blocks = model.Blocks;
            int totalLayers = blocks.Length;
            for (int i = 0; i < totalLayers; i++)
            {
                if (shouldOffloadLayer(config.strategy, i, totalLayers))
                {
                    var m = blockToModule(blocks[i]);
                    // Uses the same layer test as setupOffloading, so the same layers return to
                    // the CPU, but pinning is not repeated.
                    _ = m.to(torch.CPU);
                }
            }
        }

        /// Parse --offload and --gpu-layers CLI arguments into an OffloadConfig.
        public static FSharpOption<Types.OffloadConfig> parseOffloadArgs(FSharpOption<string> offloadOpt, FSharpOption<string> gpuLayersOpt)
        {
            // F# represents None as a null reference, so this checks for a missing --offload
            // argument.
            if (offloadOpt == null)
                return FSharpOption<Types.OffloadConfig>.None;

            // Only the exact, case-sensitive value "cpu" is accepted.
            if (string.Equals(offloadOpt.Value, "cpu"))
            {
                // A --gpu-layers value that is absent or not an int falls back to full CPU
                // offload; for example, "8" yields LayerOffload 8, while "eight" yields
                // cpuOffload.
                FSharpOption<int> gpuLayers =
                    gpuLayersOpt != null && int.TryParse(gpuLayersOpt.Value, out var v)
                        ? FSharpOption<int>.Some(v)
                        : FSharpOption<int>.None;
                if (gpuLayers != null)
                    return FSharpOption<Types.OffloadConfig>.Some(
                        new Types.OffloadConfig(Types.OffloadStrategy.NewLayerOffload(gpuLayers.Value), true, false, null));
                return FSharpOption<Types.OffloadConfig>.Some(Types.OffloadConfigs.cpuOffload);
            }

            // Any other target prints a warning and returns None, so no offloading is configured.
            Console.WriteLine($"Warning: unknown offload target '{offloadOpt.Value}', ignoring");
            return FSharpOption<Types.OffloadConfig>.None;
        }
    }
}
