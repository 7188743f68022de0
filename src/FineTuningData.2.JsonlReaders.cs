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

  /// <summary>
  /// Read a JSONL file with parse: blank lines are skipped silently; a line that does not parse
  /// is reported (file name and line number) and skipped.
  /// </summary>
  internal static FSharpList<T> parseJsonlWith<T>(string path, System.Func<string, FSharpOption<T>> parse, string kind)
  {
    var items = new System.Collections.Generic.List<T>();
    int lineNumber = 0;
    foreach (string line in File.ReadLines(path))
    {
      lineNumber++;
      if (string.IsNullOrWhiteSpace(line))
        continue;
      FSharpOption<T> parsed = parse(line);
      if (parsed == null)
        System.Console.WriteLine($"Warning: {Path.GetFileName(path)}:{lineNumber}: not a valid {kind} line, skipped");
      else
        items.Add(parsed.Value);
    }
    return ListModule.OfSeq(items);
  }

  /// <summary>Read an SFT JSONL file ({"messages": [...]}); blank lines are skipped, unparsable ones reported and skipped.</summary>
  public static FSharpList<SftExample> parseSftJsonl(string path) => parseJsonlWith(path, l => tryParseLine(l), "SFT");

  /// <summary>Read a DPO JSONL file ({prompt, chosen, rejected}); blank lines are skipped, unparsable ones reported and skipped.</summary>
  public static FSharpList<DpoExample> parseDpoJsonl(string path) => parseJsonlWith(path, tryParseDpoLine, "DPO");

  /// <summary>Read an RL JSONL file ({question, answer}); blank lines are skipped, unparsable ones reported and skipped.</summary>
  public static FSharpList<RlExample> parseRlJsonl(string path) => parseJsonlWith(path, tryParseRlLine, "RL");
}
