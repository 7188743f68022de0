/*
 * Builds a plain-text report of a WizardResult by appending lines, in a fixed order, to a single
 * StringBuilder and returning its contents. The report has a boxed header, then model
 * architecture, training configuration, tokenizer, an optional VRAM estimate, optional warnings
 * and design explanations. Optional F# fields are checked before their values are read, and union
 * cases are turned into short labels by switching on their Tag. Memory-strategy flags are gathered
 * into an F# list and joined with " + ". Warnings are written into the same builder by
 * appendWarnings.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using static Cyvivex.Types;

namespace Cyvivex
{
  public static partial class ConfigWizard
  {
    public static string formatResult(WizardResult result)
    {
      // Collects memory-strategy labels in the order GradOffload, Flush, VramGuard; Close below
      // turns them into an immutable F# list.
      ListCollector<string> sections = default;
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("╔══════════════════════════════════════════════════════════════╗");
      sb.AppendLine("║                  Cyvivex ConfigWizard Results                 ║");
      sb.AppendLine("╚══════════════════════════════════════════════════════════════╝");
      sb.AppendLine("");
      sb.AppendLine("─── Model Architecture ───");
      // Integer division truncates, so 124,500,000 parameters prints as "~124M (124500000)".
      sb.AppendLine($"  Parameters:     ~{result.EstimatedParams / 1000000L}M ({result.EstimatedParams})");
      sb.AppendLine($"  VocabSize:      {result.ModelConfig.VocabSize}");
      sb.AppendLine($"  ContextLength:  {result.ModelConfig.ContextLength}");
      sb.AppendLine($"  EmbDim:         {result.ModelConfig.EmbDim}");
      // HeadDim uses integer division, e.g. EmbDim 768 with 12 heads gives 64; a NumHeads of zero
      // would throw DivideByZeroException here.
      sb.AppendLine($"  NumHeads:       {result.ModelConfig.NumHeads} (HeadDim={result.ModelConfig.EmbDim / result.ModelConfig.NumHeads})");

      // Fewer KV heads than query heads is labelled grouped-query with the ratio, e.g. 32 heads
      // and 8 KV heads gives "8 (GQA 4:1)"; equal or more KV heads is labelled MHA.
      string kvHeadDesc = result.ModelConfig.NumKvHeads < result.ModelConfig.NumHeads
        ? $"{result.ModelConfig.NumKvHeads} (GQA {result.ModelConfig.NumHeads / result.ModelConfig.NumKvHeads}:1)"
        : $"{result.ModelConfig.NumKvHeads} (MHA)";
      sb.AppendLine($"  NumKvHeads:     {kvHeadDesc}");

      sb.AppendLine($"  NumLayers:      {result.ModelConfig.NumLayers}");
      sb.AppendLine($"  FfnHiddenDim:   {result.ModelConfig.FfnHiddenDim}");
      sb.AppendLine($"  Activation:     {result.ModelConfig.ActivationType}");
      sb.AppendLine($"  NormType:       {result.ModelConfig.NormType}");
      sb.AppendLine($"  Attention:      {result.ModelConfig.AttentionType}");
      sb.AppendLine($"  WeightTying:    {(result.ModelConfig.WeightTying ? "true" : "false")}");

      // An F# option that is None is null at runtime, so this null test means Some.
      if (result.ModelConfig.QuantizationConfig != null)
      {
        QuantizationConfig quantCfg = result.ModelConfig.QuantizationConfig.Value;
        // Any KeyBits case other than INT8 is printed as INT4.
        string bits = quantCfg.KeyBits.IsINT8 ? "INT8" : "INT4";
        sb.AppendLine($"  KV Quantize:    {bits} (Key={quantCfg.KeyStrategy}, Value={quantCfg.ValueStrategy})");
      }

      sb.AppendLine("");
      sb.AppendLine("─── Training Configuration ───");
      sb.AppendLine($"  BatchSize:      {result.TrainConfig.BatchSize}");
      // Effective batch is the product, e.g. BatchSize 8 with 4 accumulation steps shows 32.
      sb.AppendLine($"  GradAccum:      {result.TrainConfig.GradientAccumulationSteps} (effective batch: {result.TrainConfig.BatchSize * result.TrainConfig.GradientAccumulationSteps})");
      // The "e2" format prints two decimals in exponent form, so 0.0003 appears as "3.00e-004".
      sb.AppendLine($"  LearningRate:   {(double)result.TrainConfig.LearningRate:e2} → {(double)result.TrainConfig.MinLearningRate:e2}");
      sb.AppendLine($"  Epochs:         {result.TrainConfig.NumEpochs}");
      sb.AppendLine($"  TotalSteps:     {result.TotalSteps}");
      sb.AppendLine($"  Precision:      {result.TrainConfig.MixedPrecision}");
      sb.AppendLine($"  GradCheckpoint: {(result.TrainConfig.GradientCheckpointing ? "true" : "false")}");

      if (result.TrainConfig.OffloadConfig != null)
      {
        OffloadConfig offloadCfg = result.TrainConfig.OffloadConfig.Value;
        // Only LayerOffload carries a value to print; any tag not listed falls through to
        // "AutoOffload".
        string stratDesc = offloadCfg.Strategy.Tag switch
        {
          OffloadStrategy.Tags.AllGpu => "AllGpu",
          OffloadStrategy.Tags.LayerOffload => $"LayerOffload({offloadCfg.Strategy._gpuLayers} on GPU)",
          OffloadStrategy.Tags.OptimizerOffload => "OptimizerOffload",
          OffloadStrategy.Tags.FullOffload => "FullOffload",
          _ => "AutoOffload"
        };
        // The NVMe suffix is added only when a swap path is set; otherwise it is empty.
        string nvmeDesc = offloadCfg.NvmeSwapPath != null ? $" + NVMe({offloadCfg.NvmeSwapPath.Value})" : "";
        sb.AppendLine($"  Offload:        {stratDesc}{nvmeDesc} (Pin={(offloadCfg.PinMemory ? "true" : "false")}, Prefetch={(offloadCfg.Prefetch ? "true" : "false")})");
      }
      else
      {
        // With no offload config, all training state is reported as staying on the GPU.
        sb.AppendLine("  Offload:        None (AllGpu)");
      }

      var memCfg = result.TrainConfig.MemoryStrategyConfig;
      if (memCfg.GradientOffload)
      {
        sections.Add("GradOffload");
      }
      if (memCfg.AggressiveFlush)
      {
        sections.Add("Flush");
      }
      if (memCfg.VramGuard != null)
      {
        // SkipBatch maps to "skip", Abort to "abort", and any other action to "warn".
        sections.Add("VramGuard(" +
          (memCfg.VramGuard.Value.Action.Tag == VramGuardAction.Tags.SkipBatch ? "skip"
          : memCfg.VramGuard.Value.Action.Tag == VramGuardAction.Tags.Abort ? "abort"
          : "warn") + ")");
      }
      FSharpList<string> strategies = sections.Close();

      // With no flags set the line reads "None (default)"; otherwise, for example, "GradOffload +
      // Flush".
      if (strategies.IsEmpty)
      {
        sb.AppendLine("  MemoryStrategy: None (default)");
      }
      else
      {
        sb.AppendLine("  MemoryStrategy: " + string.Join(" + ", strategies));
      }

      if (result.TrainConfig.Parallelism.IsSome)
      {
        var para = result.TrainConfig.Parallelism.Value;

        // Each case prints its own payload fields; any tag not listed falls through to
        // "AutoParallel".
        string paraDesc = para.Strategy.Tag switch
        {
          ParallelismStrategy.Tags.DataParallel => "DataParallel",
          ParallelismStrategy.Tags.TensorParallel => $"TensorParallel({para.Strategy._gpuCount})",
          ParallelismStrategy.Tags.PipelineParallel => $"PipelineParallel({para.Strategy._stages} stages)",
          ParallelismStrategy.Tags.Hybrid => $"Hybrid(tensor={para.Strategy._tensor}, pipeline={para.Strategy._pipeline})",
          _ => "AutoParallel"
        };
        sb.AppendLine($"  Parallelism:    {paraDesc} (Backend={para.Backend})");

      }
      else
      {
        sb.AppendLine("  Parallelism:    None (single GPU)");
      }

      TrainingConfig trainConf = result.TrainConfig;
      TrainInterval ti = trainConf.LoggingInterval;
      TrainInterval eiVal = trainConf.EvalInterval;
      TrainInterval siVal = trainConf.SaveInterval;

      // Numbers are shown only when all three intervals share one case; they print in
      // Log/Eval/Save order even though the eval values are read first.
      if (ti.Tag == TrainInterval.Tags.ByTime &&
          eiVal.Tag == TrainInterval.Tags.ByTime &&
          siVal.Tag == TrainInterval.Tags.ByTime)
      {
        TimeSpan ts = eiVal._t;
        TimeSpan ts2 = ti._t;
        TimeSpan ts3 = siVal._t;
        sb.AppendLine($"  Log/Eval/Save:  {formatTimeSpan(ts2)} / {formatTimeSpan(ts)} / {formatTimeSpan(ts3)} (time-based)");
      }
      else if (ti.Tag == TrainInterval.Tags.ByStep &&
               eiVal.Tag == TrainInterval.Tags.ByStep &&
               siVal.Tag == TrainInterval.Tags.ByStep)
      {
        int n = eiVal._n;
        int n2 = ti._n;
        int n3 = siVal._n;
        sb.AppendLine($"  Log/Eval/Save:  every {n2} / {n} / {n3} steps");
      }
      else
      {
        // TrainInterval has only step and time cases, so any other combination is mixed.
        sb.AppendLine($"  Log/Eval/Save:  custom mixed patterns");
      }

      sb.AppendLine("");
      sb.AppendLine("─── Tokenizer ───");
      sb.AppendLine($"  Recommended VocabSize (merge budget): {result.RecommendedVocabSize}");
      sb.AppendLine("");

      // The VRAM section is skipped when the estimate is zero or negative; 2560 MB prints as "2.5
      // GB".
      if (result.EstimatedVramMb > 0)
      {
        sb.AppendLine("─── VRAM Estimate ───");
        sb.AppendLine($"  Estimated usage: {result.EstimatedVramMb} MB ({(double)result.EstimatedVramMb / 1024.0:F1} GB)");
        sb.AppendLine("");
      }

      // Warnings are written only when there are any, with null as the third argument.
      if (result.Warnings.Length > 0)
      {
        appendWarnings(result, sb, null);
      }

      sb.AppendLine("─── Design Explanations ───");
      // An F# list is walked by its cons cells: the empty list has a null TailOrNull, so the loop
      // stops after the last element and prints nothing for an empty list.
      FSharpList<ConfigExplanation> remaining = result.Explanations;
      FSharpList<ConfigExplanation> tail = remaining.TailOrNull;
      while (tail != null)
      {
        ConfigExplanation head = remaining.HeadOrDefault;
        // Each explanation takes two lines: "key = value", then its reasoning indented under an
        // arrow.
        sb.AppendLine($"  {head.Key} = {head.ValueDescription}");
        sb.AppendLine($"    → {head.Reasoning}");
        remaining = tail;
        tail = remaining.TailOrNull;
      }

      // A trailing blank line closes the report.
      sb.AppendLine("");
      return sb.ToString();
    }
  }
}
