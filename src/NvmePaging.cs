using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
  /// <summary>
  /// Third memory tier for training offload: tensors that fit neither in GPU nor in CPU memory are
  /// paged to a swap file on fast local storage. Its start-up holder is Internal/NvmePaging.cs.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class NvmePaging
  {
    /// <summary>A fixed-size, memory-mapped swap file.</summary>
    public sealed class NvmeSwapFile : IDisposable
    {
      public NvmeSwapFile(string path, long capacityBytes)
      {
        Path = path;
        CapacityBytes = capacityBytes;
        File = MemoryMappedFile.CreateFromFile(path, FileMode.OpenOrCreate, null, capacityBytes);
      }

      public string Path { get; }

      public long CapacityBytes { get; }

      public MemoryMappedFile File { get; }

      public void Dispose() => File.Dispose();
    }

    /// <summary>
    /// Byte budgets of the GPU and CPU tiers, with the swap file behind them, and the offset in
    /// the swap file of every paged tensor by name.
    /// </summary>
    public sealed class ThreeTierMemoryManager
    {
      public ThreeTierMemoryManager(long gpuBudgetBytes, long cpuBudgetBytes, NvmeSwapFile swapFile)
      {
        GpuBudgetBytes = gpuBudgetBytes;
        CpuBudgetBytes = cpuBudgetBytes;
        SwapFile = swapFile;
        Offsets = new Dictionary<string, long>();
      }

      public long GpuBudgetBytes { get; }

      public long CpuBudgetBytes { get; }

      public NvmeSwapFile SwapFile { get; }

      public Dictionary<string, long> Offsets { get; }
    }
  }
}
