/*
 * Three shortcuts each build a WizardInput from the caller's corpus statistics, goal and optional
 * existing vocabulary size, then return whatever generateConfigs produces. They differ only in how
 * the GPU profile is chosen: a fixed profile, a custom one built from VRAM and bf16 support, or
 * detectGpu. All pass ValueNone for the double option and null for the final input field.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class ConfigWizard
{
  /// <summary>Convenience: RTX 4070 with defaults.</summary>
  public static WizardResult forRtx4070(long totalTokens, int sampleCount, int avgDocLen,
                                        TrainingGoal goal, FSharpValueOption<int> existingVocabSize)
  {
    // Uses the fixed GpuProfiles.rtx4070 entry, so the caller cannot adjust VRAM or bf16 here.
    return generateConfigs(new WizardInput(totalTokens, sampleCount, avgDocLen,
                                            GpuProfiles.rtx4070, goal,
                                            FSharpValueOption<double>.ValueNone, existingVocabSize,
                                            null));
  }

  /// <summary>Convenience: laptop GPU with the given VRAM and bf16 support.</summary>
  public static WizardResult forLaptopGpu(double vramGB, bool supportsBf16,
                                           long totalTokens, int sampleCount, int avgDocLen,
                                           TrainingGoal goal, FSharpValueOption<int> existingVocabSize)
  {
    // The F0 format drops decimals from the label, so 7.5 GB shows as "Laptop GPU 8GB".
    return generateConfigs(new WizardInput(totalTokens, sampleCount, avgDocLen,
                                            customGpu(vramGB, supportsBf16,
                                                     $"Laptop GPU {vramGB:F0}GB"),
                                            goal, FSharpValueOption<double>.ValueNone,
                                            existingVocabSize, null));
  }

  /// <summary>Convenience: auto-detect GPU, sensible defaults.</summary>
  public static WizardResult forDetectedGpu(long totalTokens, int sampleCount, int avgDocLen,
                                             TrainingGoal goal, FSharpValueOption<int> existingVocabSize)
  {
    // Detection runs again on every call because nothing here caches its result.
    var gpu = detectGpu();
    return generateConfigs(new WizardInput(totalTokens, sampleCount, avgDocLen,
                                            gpu, goal, FSharpValueOption<double>.ValueNone,
                                            existingVocabSize, null));
  }
}
