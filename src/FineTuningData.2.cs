using System.IO;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using static Cyvivex.Types;

namespace Cyvivex;

public static partial class FineTuningData
{
  // ──── Chat template ──────────────────────────────────────────────

  /// <summary>
  /// Render an example in the chat layout: an optional system turn, the user turn, then the
  /// assistant header. With includeAssistant the assistant text and its "&lt;|end|&gt;" marker
  /// follow; without it the text stops right after the header, which is the prompt the model
  /// continues from.
  /// </summary>
  internal static string buildTemplate(SftExample example, bool includeAssistant)
  {
    var sb = new StringBuilder();
    if (example.system != null && !string.IsNullOrEmpty(example.system.Value))
    {
      sb.Append("<|system|>\n").Append(example.system.Value).Append("<|end|>\n");
    }
    sb.Append("<|user|>\n").Append(example.user ?? "").Append("<|end|>\n");
    sb.Append("<|assistant|>\n");
    if (includeAssistant)
    {
      sb.Append(example.assistant ?? "").Append("<|end|>");
    }
    return sb.ToString();
  }

  /// <summary>The full training text of an SFT example: prompt and assistant answer.</summary>
  public static string applyChatTemplate(SftExample example) => buildTemplate(example, true);

  // ──── JSONL readers ──────────────────────────────────────────────

  /// <summary>Read an SFT JSONL file; blank and unparsable lines are skipped.</summary>
  public static FSharpList<SftExample> parseSftJsonl(string path) =>
    ListModule.OfSeq(File.ReadLines(path).Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => tryParseLine(l)).Where(e => e != null).Select(e => e.Value));

  /// <summary>Read a DPO JSONL file ({prompt, chosen, rejected}); blank and unparsable lines are skipped.</summary>
  public static FSharpList<DpoExample> parseDpoJsonl(string path) =>
    ListModule.OfSeq(File.ReadLines(path).Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => tryParseDpoLine(l)).Where(e => e != null).Select(e => e.Value));

  /// <summary>Read an RL JSONL file ({question, answer}); blank and unparsable lines are skipped.</summary>
  public static FSharpList<RlExample> parseRlJsonl(string path) =>
    ListModule.OfSeq(File.ReadLines(path).Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => tryParseRlLine(l)).Where(e => e != null).Select(e => e.Value));
}
