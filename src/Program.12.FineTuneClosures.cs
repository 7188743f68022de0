/*
 * Holds the closure classes behind the fine-tuning commands. Adapter chains turn curried int,
 * float, bool and string functions into nested closures, one argument per Invoke. Singleton
 * closures, each created by its static constructor, print a key/value line, export a model to
 * ONNX, or load builtin SFT, DPO and RL JSONL files and report their counts. Tokenizer closures
 * capture a BPE tokenizer and a maximum sequence length for mapping examples. The step callbacks
 * print progress, record metrics, and save LoRA adapters on a time guard, sharing the last save
 * time and duration through F# reference cells.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Unit = Microsoft.FSharp.Core.Unit;

namespace Cyvivex;

public static partial class Program
{
  /// <summary>
  /// Takes the first int of a two-int curried function and returns an IntUnitCurry wrapping what
  /// the wrapped function gives back.
  /// </summary>
  [global::System.Serializable]
  internal sealed class IntIntUnitCurry : global::Microsoft.FSharp.Core.FSharpFunc<int, FSharpFunc<int, Unit>>
  {
    /// <summary>
    /// The curried function this adapter forwards to; it is set once by the constructor and never
    /// changed.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> clo2;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal IntIntUnitCurry(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> clo2)
    {
      this.clo2 = clo2;
    }
    /// <summary>
    /// Applies only the first argument, so no work in the wrapped function past its first stage
    /// runs until the second int arrives.
    /// </summary>
    public override FSharpFunc<int, Unit> Invoke(int arg20)
    {
      FSharpFunc<int, Unit> func = this.clo2.Invoke(arg20);
      return new Program.IntUnitCurry(func);
    }
  }

  /// <summary>
  /// Outer link of a three-stage chain: each Invoke consumes one int and hands the rest to
  /// IntIntUnitCurry, which in turn hands off to IntUnitCurry.
  /// </summary>
  [global::System.Serializable]
  internal sealed class IntIntIntUnitCurry : global::Microsoft.FSharp.Core.FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, Unit>>>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>> clo1;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal IntIntIntUnitCurry(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>> clo1)
    {
      this.clo1 = clo1;
    }
    /// <summary>
    /// Calling Invoke(1), then Invoke(2), then Invoke(3) on the results reaches the wrapped
    /// function with all three ints, one stage per call.
    /// </summary>
    public override FSharpFunc<int, FSharpFunc<int, Unit>> Invoke(int arg10)
    {
      FSharpFunc<int, FSharpFunc<int, Unit>> func = this.clo1.Invoke(arg10);
      return new Program.IntIntUnitCurry(func);
    }
  }

  /// <summary>
  /// Last link of the float-then-bool chain; it forwards the bool straight to the function built by
  /// FloatBoolUnitCurry.
  /// </summary>
  [global::System.Serializable]
  internal sealed class BoolUnitCurry : global::Microsoft.FSharp.Core.FSharpFunc<bool, Unit>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<bool, global::Microsoft.FSharp.Core.Unit> clo2;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal BoolUnitCurry(global::Microsoft.FSharp.Core.FSharpFunc<bool, global::Microsoft.FSharp.Core.Unit> clo2)
    {
      this.clo2 = clo2;
    }
    /// <summary>
    /// Returns whatever Unit the wrapped function returns, with no added behaviour.
    /// </summary>
    public override Unit Invoke(bool arg20)
    {
      FSharpFunc<bool, Unit> clo = this.clo2;
      return clo.Invoke(arg20);
    }
  }

  /// <summary>
  /// Consumes the float, then wraps the resulting bool function in BoolUnitCurry so the caller can
  /// supply the bool later.
  /// </summary>
  [global::System.Serializable]
  internal sealed class FloatBoolUnitCurry : global::Microsoft.FSharp.Core.FSharpFunc<float, FSharpFunc<bool, Unit>>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<float, global::Microsoft.FSharp.Core.FSharpFunc<bool, global::Microsoft.FSharp.Core.Unit>> clo1;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal FloatBoolUnitCurry(global::Microsoft.FSharp.Core.FSharpFunc<float, global::Microsoft.FSharp.Core.FSharpFunc<bool, global::Microsoft.FSharp.Core.Unit>> clo1)
    {
      this.clo1 = clo1;
    }
    /// <summary>
    /// The float is applied at once, so work done in the wrapped function's first stage happens
    /// here and not when the bool is given.
    /// </summary>
    public override FSharpFunc<bool, Unit> Invoke(float arg10)
    {
      FSharpFunc<bool, Unit> func = this.clo1.Invoke(arg10);
      return new Program.BoolUnitCurry(func);
    }
  }

  /// <summary>
  /// Last link of the int-string-string chain; it passes the second string unchanged to the
  /// captured function.
  /// </summary>
  [global::System.Serializable]
  internal sealed class StringUnitCurry : global::Microsoft.FSharp.Core.FSharpFunc<string, Unit>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> clo3;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal StringUnitCurry(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> clo3)
    {
      this.clo3 = clo3;
    }
    /// <summary>
    /// Simply forwards its argument, so a null string reaches the wrapped function as is.
    /// </summary>
    public override Unit Invoke(string arg30)
    {
      FSharpFunc<string, Unit> clo = this.clo3;
      return clo.Invoke(arg30);
    }
  }

  /// <summary>
  /// Middle link: applies the first string and wraps the result in StringUnitCurry.
  /// </summary>
  [global::System.Serializable]
  internal sealed class StringStringUnitCurry : global::Microsoft.FSharp.Core.FSharpFunc<string, FSharpFunc<string, Unit>>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> clo2;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal StringStringUnitCurry(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> clo2)
    {
      this.clo2 = clo2;
    }
    /// <summary>
    /// Each stage allocates a new adapter object, so every partial application yields a fresh
    /// closure.
    /// </summary>
    public override FSharpFunc<string, Unit> Invoke(string arg20)
    {
      FSharpFunc<string, Unit> func = this.clo2.Invoke(arg20);
      return new Program.StringUnitCurry(func);
    }
  }

  /// <summary>
  /// Outer link of the int, string, string chain; the int is applied first, then the two strings
  /// through StringStringUnitCurry and StringUnitCurry.
  /// </summary>
  [global::System.Serializable]
  internal sealed class IntStringStringUnitCurry : global::Microsoft.FSharp.Core.FSharpFunc<int, FSharpFunc<string, FSharpFunc<string, Unit>>>
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>> clo1;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal IntStringStringUnitCurry(global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>> clo1)
    {
      this.clo1 = clo1;
    }
    /// <summary>
    /// Applying the int here returns a two-string function that callers can reuse for several
    /// string pairs.
    /// </summary>
    public override FSharpFunc<string, FSharpFunc<string, Unit>> Invoke(int arg10)
    {
      FSharpFunc<string, FSharpFunc<string, Unit>> func = this.clo1.Invoke(arg10);
      return new Program.StringStringUnitCurry(func);
    }
  }

  /// <summary>
  /// Prints one indented "key = value" line to the console; the two-argument base type lets both
  /// strings be passed in a single call.
  /// </summary>
  [global::System.Serializable]
  internal sealed class PrintKeyValue : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, string, Unit>
  {
    /// <summary>
    /// The one shared instance, created by the static constructor; the class holds no state, so
    /// sharing it is harmless.
    /// </summary>
    internal static readonly Program.PrintKeyValue Instance;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal PrintKeyValue()
    {
    }
    /// <summary>
    /// Returns Unit after writing, so it can be used wherever an F# string -&gt; string -&gt; unit
    /// function is expected.
    /// </summary>
    public override Unit Invoke(string k, string v)
    {
      // The format's two placeholders are filled in order, k then v, giving two leading spaces,
      // the key, " = ", then the value.
      PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<string, string>> format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<string, string>>("  %P() = %P()", new object[2]
      {
        (object) k,
        (object) v
      }, (Type[]) null);
      return PrintfModule.PrintFormatLineToTextWriter<Unit>((TextWriter) Console.Out, format);
    }

    static PrintKeyValue()
    {
      Program.PrintKeyValue.Instance = new Program.PrintKeyValue();
    }
  }

  /// <summary>
  /// Exports a model to an ONNX file at the given path, choosing quantization from the package mode
  /// tag.
  /// </summary>
  [global::System.Serializable]
  internal sealed class ExportOnnx : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<Model.CyvivexModel, string, Checkpoint.PackageOnnxMode, Unit>
  {
    internal static readonly Program.ExportOnnx Instance;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal ExportOnnx()
    {
    }
    /// <summary>
    /// Returns null as Unit because the export calls are run only for their effect.
    /// </summary>
    public override Unit Invoke(Model.CyvivexModel model, string onnxDest, Checkpoint.PackageOnnxMode mode)
    {
      // Tag 0 selects float16 quantization and tag 1 int8; any other tag falls through to the
      // unquantized exporter.
      switch (mode.Tag)
      {
        case 0:
          OnnxExport.exportQuantized(model, onnxDest, OnnxExport.OnnxQuantization.Float16Quantization);
          break;
        case 1:
          OnnxExport.exportQuantized(model, onnxDest, OnnxExport.OnnxQuantization.Int8Quantization);
          break;
        // This branch builds an OnnxExportConfig from the literal values 17 and true rather than
        // calling exportQuantized.
        default:
          OnnxExport.exportToOnnx(model, onnxDest, new OnnxExport.OnnxExportConfig(17, true));
          break;
      }
      return (Unit) null;
    }

    static ExportOnnx()
    {
      Program.ExportOnnx.Instance = new Program.ExportOnnx();
    }
  }

  /// <summary>
  /// Loads builtin supervised fine-tuning examples from a JSONL file and reports how many were
  /// read.
  /// </summary>
  [global::System.Serializable]
  internal sealed class LoadBuiltinSftExamples : global::Microsoft.FSharp.Core.FSharpFunc<string, FSharpList<Types.SftExample>>
  {
    internal static readonly Program.LoadBuiltinSftExamples Instance;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal LoadBuiltinSftExamples()
    {
    }
    /// <summary>
    /// The count is printed after parsing, so an empty file prints "+ 0 builtin examples" and
    /// returns an empty list.
    /// </summary>
    public override FSharpList<Types.SftExample> Invoke(string path)
    {
      FSharpList<Types.SftExample> sftExamples = FineTuningData.parseSftJsonl(path);
      // Only the file name, not the full path, is shown in the message.
      PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<int, string>> format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<int, string>>("  + %P() builtin examples from %P()", new object[2]
      {
        (object) sftExamples.Length,
        (object) Path.GetFileName(path)
      }, (Type[]) null);
      PrintfModule.PrintFormatLineToTextWriter<Unit>((TextWriter) Console.Out, format);
      return sftExamples;
    }

    static LoadBuiltinSftExamples()
    {
      Program.LoadBuiltinSftExamples.Instance = new Program.LoadBuiltinSftExamples();
    }
  }

  /// <summary>
  /// Runs after each SFT step: prints progress with an ETA and throughput, records metrics, and
  /// saves the LoRA adapters when enough time has passed.
  /// </summary>
  [global::System.Serializable]
  internal sealed class SftStepCallback : global::Microsoft.FSharp.Core.FSharpFunc<FineTuning.FineTuningStepInfo, Unit>
  {
    public string outputDir;
    public Model.CyvivexModel model;
    public Observability.MetricsWriter metricsWriter;
    /// <summary>
    /// A reference cell shared with whoever created this callback; Invoke overwrites its contents
    /// after each save, so every holder of the same cell sees the new time.
    /// </summary>
    public FSharpRef<DateTimeOffset> lastSaveTime;
    /// <summary>
    /// Duration of the most recent save; it sets the minimum gap before the next save, which is
    /// twice this value.
    /// </summary>
    public FSharpRef<TimeSpan> lastSaveDuration;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal SftStepCallback(
      string outputDir,
      Model.CyvivexModel model,
      Observability.MetricsWriter metricsWriter,
      FSharpRef<DateTimeOffset> lastSaveTime,
      FSharpRef<TimeSpan> lastSaveDuration)
    {
      this.outputDir = outputDir;
      this.model = model;
      this.metricsWriter = metricsWriter;
      this.lastSaveTime = lastSaveTime;
      this.lastSaveDuration = lastSaveDuration;
    }
    /// <summary>
    /// Each call does its work in order: console line, gauge metrics, metric file entry, then the
    /// save check, so a slow save delays only the return after logging.
    /// </summary>
    public override Unit Invoke(FineTuning.FineTuningStepInfo info)
    {
      FineTuning.FineTuningStepInfo stepInfo = info;
      double num1 = (double) stepInfo.Step;
      FineTuning.FineTuningStepInfo fineTuningStepInfo1 = info;
      double num2 = (double) fineTuningStepInfo1.TotalSteps;
      // Total steps below 1 are treated as 1, so the progress fraction is always computed without
      // dividing by zero or by a negative count.
      double num3 = num2 < 1.0 ? 1.0 : num2;
      double num4 = num1 / num3;
      string str1;
      // Very early steps, up to 0.1% progress, show "estimating..." because an extrapolation from
      // so little progress would be unreliable.
      if (num4 <= 0.001)
      {
        str1 = "estimating...";
      }
      else
      {
        FineTuning.FineTuningStepInfo fineTuningStepInfo2 = info;
        // The projected total time is elapsed divided by the progress fraction; for example, step
        // 50 of 200 after 10 minutes gives 0.25, a total of 40 minutes, and 30 minutes remaining.
        TimeSpan timeSpan = TimeSpan.FromTicks((long) ((double) fineTuningStepInfo2.Elapsed.Ticks / num4));
        FineTuning.FineTuningStepInfo fineTuningStepInfo3 = info;
        TimeSpan elapsed1 = fineTuningStepInfo3.Elapsed;
        str1 = Training.formatElapsed(timeSpan - elapsed1);
      }
      string str2 = str1;
      FineTuning.FineTuningStepInfo fineTuningStepInfo4 = info;
      string str3 = Training.formatElapsed(fineTuningStepInfo4.Elapsed);
      FineTuning.FineTuningStepInfo fineTuningStepInfo5 = info;
      double totalSeconds = fineTuningStepInfo5.Elapsed.TotalSeconds;
      double num6;
      // Throughput is tokens divided by elapsed seconds and falls back to 0 when no time has
      // passed, avoiding a division by zero.
      if (totalSeconds > 0.0)
      {
        FineTuning.FineTuningStepInfo fineTuningStepInfo7 = info;
        double num7 = (double) fineTuningStepInfo7.Tokens;
        FineTuning.FineTuningStepInfo fineTuningStepInfo8 = info;
        TimeSpan elapsed2 = fineTuningStepInfo8.Elapsed;
        double totalSeconds1 = elapsed2.TotalSeconds;
        num6 = num7 / totalSeconds1;
      }
      else
        num6 = 0.0;
      double num8 = num6;
      // The line shows step/total, loss to four decimals, learning rate in exponent form, whole
      // tokens per second, then "[elapsed < remaining]".
      PrintfFormat<string, Unit, string, string, Tuple<int, int, float, float, double, string, string>> format = new PrintfFormat<string, Unit, string, string, Tuple<int, int, float, float, double, string, string>>("  step %P()/%P()  loss=%P(F4)  lr=%P(E2)  %P(F0) tok/s  [%P() < %P()]", new object[7]
      {
        (object) info.Step,
        (object) info.TotalSteps,
        (object) info.Loss,
        (object) info.Lr,
        (object) num8,
        (object) str3,
        (object) str2
      }, (Type[]) null);
      string str4 = PrintfModule.PrintFormatToStringThen<string>(format);
      Console.WriteLine(str4);
      // Passes loss, learning rate and throughput to the gauges, with 0.0 in the last slot.
      Observability.setTrainingMetrics(info.Loss, info.Lr, num8, 0.0);
      Observability.MetricsWriter metricsWriter1 = this.metricsWriter;
      FineTuning.FineTuningStepInfo fineTuningStepInfo9 = info;
      int step = fineTuningStepInfo9.Step;
      FineTuning.FineTuningStepInfo fineTuningStepInfo10 = info;
      float loss = fineTuningStepInfo10.Loss;
      float lr = info.Lr;
      FineTuning.FineTuningStepInfo fineTuningStepInfo11 = info;
      double totalMilliseconds = fineTuningStepInfo11.Elapsed.TotalMilliseconds;
      FineTuning.FineTuningStepInfo fineTuningStepInfo12 = info;
      double num9 = (double) fineTuningStepInfo12.Step;
      // The metric row stores average milliseconds per step, elapsed time divided by the step
      // number; for example, 60,000 ms at step 30 gives 2,000 ms.
      double elapsedMs = totalMilliseconds / num9;
      // Apart from step, loss, learning rate, per-step time and throughput, the entry gets 0 and
      // 0.0 in its remaining numeric slots plus the current UTC time.
      Observability.writeTrainingMetric(metricsWriter1, new Observability.TrainingMetricEntry(step, 0, loss, lr, 0.0, elapsedMs, num8, 0.0, DateTimeOffset.UtcNow));
      DateTimeOffset utcNow1 = DateTimeOffset.UtcNow;
      TimeSpan timeSpan1 = utcNow1 - this.lastSaveTime.contents;
      FSharpRef<TimeSpan> lastSaveDuration = this.lastSaveDuration;
      TimeSpan timeSpan2 = lastSaveDuration.contents;
      // The guard is twice the last save duration, so a save that took 4 minutes pushes the next
      // save at least 8 minutes out instead of 5.
      TimeSpan timeSpan3 = TimeSpan.FromTicks(timeSpan2.Ticks * 2L);
      // Both conditions must hold: at least five minutes since the last save and at least twice
      // the last save's duration.
      if (timeSpan1 >= TimeSpan.FromMinutes(5.0))
      {
        if (timeSpan1 >= timeSpan3)
        {
          Stopwatch stopwatch = Stopwatch.StartNew();
          // Writes to the same lora_adapters.safetensors file name in the output directory each
          // time.
          FineTuning.saveLoraAdapters(this.model, Path.Combine(this.outputDir, "lora_adapters.safetensors"));
          stopwatch.Stop();
          // The save time is taken after the save finishes, so the next interval is measured from
          // the end of this save.
          this.lastSaveTime.contents = DateTimeOffset.UtcNow;
          this.lastSaveDuration.contents = stopwatch.Elapsed;
          TimeSpan elapsed1 = stopwatch.Elapsed;
          // Saves longer than ten seconds are reported together with the doubled guard they set
          // for the next save.
          if (elapsed1.TotalSeconds > 10.0)
          {
            PrintfFormat<string, Unit, string, string, Tuple<double, double>> format1 = new PrintfFormat<string, Unit, string, string, Tuple<double, double>>("  [checkpoint] LoRA save took %P(F1)s (next save guard: %P(F1)s)", new object[2]
            {
              (object) stopwatch.Elapsed.TotalSeconds,
              (object) (stopwatch.Elapsed.TotalSeconds * 2.0)
            }, (Type[]) null);
            string str5 = PrintfModule.PrintFormatToStringThen<string>(format1);
            Console.WriteLine(str5);
          }
        }
      }
      return (Unit) null;
    }
  }

  /// <summary>
  /// Loads builtin preference pairs from a DPO JSONL file, prints their count with the file name,
  /// and returns the parsed list.
  /// </summary>
  [global::System.Serializable]
  internal sealed class LoadBuiltinDpoPairs : global::Microsoft.FSharp.Core.FSharpFunc<string, FSharpList<Types.DpoExample>>
  {
    internal static readonly Program.LoadBuiltinDpoPairs Instance;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal LoadBuiltinDpoPairs()
    {
    }
    public override FSharpList<Types.DpoExample> Invoke(string path)
    {
      FSharpList<Types.DpoExample> dpoExamples = FineTuningData.parseDpoJsonl(path);
      PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<int, string>> format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<int, string>>("  + %P() builtin pairs from %P()", new object[2]
      {
        (object) dpoExamples.Length,
        (object) Path.GetFileName(path)
      }, (Type[]) null);
      PrintfModule.PrintFormatLineToTextWriter<Unit>((TextWriter) Console.Out, format);
      return dpoExamples;
    }

    static LoadBuiltinDpoPairs()
    {
      Program.LoadBuiltinDpoPairs.Instance = new Program.LoadBuiltinDpoPairs();
    }
  }

  /// <summary>
  /// Captures a tokenizer and a maximum sequence length so the DPO example tokenizer can be mapped
  /// over a list of examples.
  /// </summary>
  [global::System.Serializable]
  internal sealed class TokenizeDpoExample : global::Microsoft.FSharp.Core.FSharpFunc<Types.DpoExample, Types.TokenizedDpoExample>
  {
    public int maxSeqLen;
    public global::Microsoft.ML.Tokenizers.BpeTokenizer tokenizer;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal TokenizeDpoExample(int maxSeqLen, global::Microsoft.ML.Tokenizers.BpeTokenizer tokenizer)
    {
      this.maxSeqLen = maxSeqLen;
      this.tokenizer = tokenizer;
    }
    /// <summary>
    /// Arguments go to tokenizeDpoExample in the order tokenizer, max length, example.
    /// </summary>
    public override Types.TokenizedDpoExample Invoke(Types.DpoExample example)
    {
      return FineTuningData.tokenizeDpoExample(this.tokenizer, this.maxSeqLen, example);
    }
  }

  /// <summary>
  /// Same per-step logic as SftStepCallback, with the same ETA, throughput, metrics and five-minute
  /// save guard, but it saves the adapters of the policy model.
  /// </summary>
  [global::System.Serializable]
  internal sealed class DpoStepCallback : global::Microsoft.FSharp.Core.FSharpFunc<FineTuning.FineTuningStepInfo, Unit>
  {
    public string outputDir;
    public Model.CyvivexModel policyModel;
    public Observability.MetricsWriter metricsWriter;
    public FSharpRef<DateTimeOffset> lastSaveTime;
    public FSharpRef<TimeSpan> lastSaveDuration;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal DpoStepCallback(
      string outputDir,
      Model.CyvivexModel policyModel,
      Observability.MetricsWriter metricsWriter,
      FSharpRef<DateTimeOffset> lastSaveTime,
      FSharpRef<TimeSpan> lastSaveDuration)
    {
      this.outputDir = outputDir;
      this.policyModel = policyModel;
      this.metricsWriter = metricsWriter;
      this.lastSaveTime = lastSaveTime;
      this.lastSaveDuration = lastSaveDuration;
    }
    /// <summary>
    /// Progress is step over total steps with a floor of 1; the ETA reads "estimating..." up to
    /// 0.1% progress, otherwise it is elapsed divided by progress, minus elapsed.
    /// </summary>
    public override Unit Invoke(FineTuning.FineTuningStepInfo info)
    {
      FineTuning.FineTuningStepInfo stepInfo = info;
      double num1 = (double) stepInfo.Step;
      FineTuning.FineTuningStepInfo fineTuningStepInfo1 = info;
      double num2 = (double) fineTuningStepInfo1.TotalSteps;
      double num3 = num2 < 1.0 ? 1.0 : num2;
      double num4 = num1 / num3;
      string str1;
      if (num4 <= 0.001)
      {
        str1 = "estimating...";
      }
      else
      {
        FineTuning.FineTuningStepInfo fineTuningStepInfo2 = info;
        TimeSpan timeSpan = TimeSpan.FromTicks((long) ((double) fineTuningStepInfo2.Elapsed.Ticks / num4));
        FineTuning.FineTuningStepInfo fineTuningStepInfo3 = info;
        TimeSpan elapsed1 = fineTuningStepInfo3.Elapsed;
        str1 = Training.formatElapsed(timeSpan - elapsed1);
      }
      string str2 = str1;
      FineTuning.FineTuningStepInfo fineTuningStepInfo4 = info;
      string str3 = Training.formatElapsed(fineTuningStepInfo4.Elapsed);
      FineTuning.FineTuningStepInfo fineTuningStepInfo5 = info;
      double totalSeconds = fineTuningStepInfo5.Elapsed.TotalSeconds;
      double num6;
      if (totalSeconds > 0.0)
      {
        FineTuning.FineTuningStepInfo fineTuningStepInfo7 = info;
        double num7 = (double) fineTuningStepInfo7.Tokens;
        FineTuning.FineTuningStepInfo fineTuningStepInfo8 = info;
        TimeSpan elapsed2 = fineTuningStepInfo8.Elapsed;
        double totalSeconds1 = elapsed2.TotalSeconds;
        num6 = num7 / totalSeconds1;
      }
      else
        num6 = 0.0;
      double num8 = num6;
      PrintfFormat<string, Unit, string, string, Tuple<int, int, float, float, double, string, string>> format = new PrintfFormat<string, Unit, string, string, Tuple<int, int, float, float, double, string, string>>("  step %P()/%P()  loss=%P(F4)  lr=%P(E2)  %P(F0) tok/s  [%P() < %P()]", new object[7]
      {
        (object) info.Step,
        (object) info.TotalSteps,
        (object) info.Loss,
        (object) info.Lr,
        (object) num8,
        (object) str3,
        (object) str2
      }, (Type[]) null);
      string str4 = PrintfModule.PrintFormatToStringThen<string>(format);
      Console.WriteLine(str4);
      Observability.setTrainingMetrics(info.Loss, info.Lr, num8, 0.0);
      Observability.MetricsWriter metricsWriter1 = this.metricsWriter;
      FineTuning.FineTuningStepInfo fineTuningStepInfo9 = info;
      int step = fineTuningStepInfo9.Step;
      FineTuning.FineTuningStepInfo fineTuningStepInfo10 = info;
      float loss = fineTuningStepInfo10.Loss;
      float lr = info.Lr;
      FineTuning.FineTuningStepInfo fineTuningStepInfo11 = info;
      double totalMilliseconds = fineTuningStepInfo11.Elapsed.TotalMilliseconds;
      FineTuning.FineTuningStepInfo fineTuningStepInfo12 = info;
      double num9 = (double) fineTuningStepInfo12.Step;
      double elapsedMs = totalMilliseconds / num9;
      Observability.writeTrainingMetric(metricsWriter1, new Observability.TrainingMetricEntry(step, 0, loss, lr, 0.0, elapsedMs, num8, 0.0, DateTimeOffset.UtcNow));
      DateTimeOffset utcNow1 = DateTimeOffset.UtcNow;
      TimeSpan timeSpan1 = utcNow1 - this.lastSaveTime.contents;
      FSharpRef<TimeSpan> lastSaveDuration = this.lastSaveDuration;
      TimeSpan timeSpan2 = lastSaveDuration.contents;
      TimeSpan timeSpan3 = TimeSpan.FromTicks(timeSpan2.Ticks * 2L);
      // Saves only when at least five minutes and at least twice the last save duration have
      // passed, then records the new save time and duration in the shared cells.
      if (timeSpan1 >= TimeSpan.FromMinutes(5.0))
      {
        if (timeSpan1 >= timeSpan3)
        {
          Stopwatch stopwatch = Stopwatch.StartNew();
          FineTuning.saveLoraAdapters(this.policyModel, Path.Combine(this.outputDir, "lora_adapters.safetensors"));
          stopwatch.Stop();
          this.lastSaveTime.contents = DateTimeOffset.UtcNow;
          this.lastSaveDuration.contents = stopwatch.Elapsed;
          TimeSpan elapsed1 = stopwatch.Elapsed;
          if (elapsed1.TotalSeconds > 10.0)
          {
            PrintfFormat<string, Unit, string, string, Tuple<double, double>> format1 = new PrintfFormat<string, Unit, string, string, Tuple<double, double>>("  [checkpoint] LoRA save took %P(F1)s (next save guard: %P(F1)s)", new object[2]
            {
              (object) stopwatch.Elapsed.TotalSeconds,
              (object) (stopwatch.Elapsed.TotalSeconds * 2.0)
            }, (Type[]) null);
            string str5 = PrintfModule.PrintFormatToStringThen<string>(format1);
            Console.WriteLine(str5);
          }
        }
      }
      return (Unit) null;
    }
  }

  /// <summary>
  /// Loads builtin RL prompts from a JSONL file and prints how many were read, using only the file
  /// name.
  /// </summary>
  [global::System.Serializable]
  internal sealed class LoadBuiltinRlExamples : global::Microsoft.FSharp.Core.FSharpFunc<string, FSharpList<Types.RlExample>>
  {
    internal static readonly Program.LoadBuiltinRlExamples Instance;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal LoadBuiltinRlExamples()
    {
    }
    public override FSharpList<Types.RlExample> Invoke(string path)
    {
      FSharpList<Types.RlExample> rlExamples = FineTuningData.parseRlJsonl(path);
      PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<int, string>> format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Tuple<int, string>>("  + %P() builtin examples from %P()", new object[2]
      {
        (object) rlExamples.Length,
        (object) Path.GetFileName(path)
      }, (Type[]) null);
      PrintfModule.PrintFormatLineToTextWriter<Unit>((TextWriter) Console.Out, format);
      return rlExamples;
    }

    static LoadBuiltinRlExamples()
    {
      Program.LoadBuiltinRlExamples.Instance = new Program.LoadBuiltinRlExamples();
    }
  }

  /// <summary>
  /// Captures a tokenizer and a maximum sequence length so each RL example's prompt can be
  /// tokenized by mapping this closure.
  /// </summary>
  [global::System.Serializable]
  internal sealed class TokenizeRlPrompt : global::Microsoft.FSharp.Core.FSharpFunc<Types.RlExample, Types.TokenizedRlPrompt>
  {
    public int maxSeqLen;
    public global::Microsoft.ML.Tokenizers.BpeTokenizer tokenizer;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal TokenizeRlPrompt(int maxSeqLen, global::Microsoft.ML.Tokenizers.BpeTokenizer tokenizer)
    {
      this.maxSeqLen = maxSeqLen;
      this.tokenizer = tokenizer;
    }
    /// <summary>
    /// Arguments go to tokenizeRlPrompt in the order tokenizer, max length, example.
    /// </summary>
    public override Types.TokenizedRlPrompt Invoke(Types.RlExample example)
    {
      return FineTuningData.tokenizeRlPrompt(this.tokenizer, this.maxSeqLen, example);
    }
  }

  [global::System.Serializable]
  internal sealed partial class RlStepCallback : global::Microsoft.FSharp.Core.FSharpFunc<FineTuning.FineTuningStepInfo, Unit>
  {
    /// <summary>
    /// The RL callback captures the same five values as the SFT and DPO callbacks: output
    /// directory, policy model, metrics writer, and the two save-tracking cells.
    /// </summary>
    public string outputDir;
    public Model.CyvivexModel policyModel;
    public Observability.MetricsWriter metricsWriter;
    /// <summary>
    /// Shared reference cell for the last save time; the constructor stores the cell itself, so
    /// changes made by any holder of it are visible here.
    /// </summary>
    public FSharpRef<DateTimeOffset> lastSaveTime;
    public FSharpRef<TimeSpan> lastSaveDuration;
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal RlStepCallback(
      string outputDir,
      Model.CyvivexModel policyModel,
      Observability.MetricsWriter metricsWriter,
      FSharpRef<DateTimeOffset> lastSaveTime,
      FSharpRef<TimeSpan> lastSaveDuration)
    {
      // The constructor only stores the captured values and does no work of its own.
      this.outputDir = outputDir;
      this.policyModel = policyModel;
      this.metricsWriter = metricsWriter;
      this.lastSaveTime = lastSaveTime;
      this.lastSaveDuration = lastSaveDuration;
    }
  }
}
