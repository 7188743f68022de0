/*
 * Turns JSONL training lines into typed SFT, DPO and RL examples, then into token arrays cut to
 * length limits. Each tryParse method reads one line with System.Text.Json and returns None (null)
 * for blank, malformed or incomplete input instead of throwing. The tokenize methods render an
 * example through the chat template, encode it with the BPE tokenizer and truncate it.
 * discoverBuiltinDataFrom lists data files, and normalizeCodeBlocks rewrites markdown fences into
 * marker tokens.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using static Cyvivex.Types;

namespace Cyvivex;

// Training data: SFT, DPO and RL example parsing, tokenization, normalized code blocks
public static partial class FineTuningData
{
  // ──── Code block normalization ──────────────────────────────────

  // Pattern matching markdown code fences with optional language specifier
  internal static Regex codeFencePattern { get; } = new Regex(
    @"```(\w*)\s*?\n([\s\S]*?)\n```",
    RegexOptions.Compiled
  );

  // Scans each subdirectory of dataDir for `<prefix>*.jsonl`, excluding the given file
  public static FSharpList<string> discoverBuiltinDataFrom(string dataDir, string prefix, FSharpOption<string> excludePath)
  {
    // A missing data directory gives an empty list rather than an exception.
    if (!Directory.Exists(dataDir))
      return FSharpList<string>.Empty;

    string? excludeFull;
    // If the exclude path cannot be resolved, exclusion is turned off and every found file is
    // kept.
    try
    {
      excludeFull = excludePath != null ? Path.GetFullPath(excludePath.Value) : null;
    }
    catch
    {
      excludeFull = null;
    }

    // Only files one level down in subdirectories are found; files directly in dataDir are not
    // searched. Sorting makes the result order independent of directory enumeration order.
    var found = ArrayModule.Sort(
      ArrayModule.Collect(
          FuncConvert.FromFunc((string subdir) => Directory.GetFiles(subdir, prefix + "*.jsonl")),
          Directory.GetDirectories(dataDir))
      );

    return ArrayModule.ToList(ArrayModule.Filter(FuncConvert.FromFunc((string p) =>
    {
      if (excludeFull == null)
        return true;
      try
      {
        // Full paths are compared ignoring case, so differently written or differently cased forms
        // of the excluded file are still dropped.
        return !string.Equals(Path.GetFullPath(p), excludeFull, StringComparison.OrdinalIgnoreCase);
      }
      catch
      {
        // A candidate path that cannot be resolved is kept.
        return true;
      }
    }), found));
  }

  // Wraps code fences in <|code_start|>/<|code_end|> with optional language tag
  static string normalizeCodeBlocks(string content)
  {
    // Example: "```py\nx=1\n```" becomes "<|code_start|><|code_lang|>py\nx=1\n<|code_end|>". A
    // fence without a language gets no lang tag. A fence whose body is not closed by a newline
    // followed by ``` is left unchanged.
    return codeFencePattern.Replace(content, m =>
    {
      string lang = m.Groups[1].Value;
      string code = m.Groups[2].Value;

      var sb = new StringBuilder();
      sb.Append("<|code_start|>");
      if (lang.Length > 0)
        sb.Append("<|code_lang|>").Append(lang);
      sb.Append('\n').Append(code).Append('\n');
      sb.Append("<|code_end|>");
      return sb.ToString();
    });
  }

  internal static FSharpOption<SftExample> tryParseLine(string line)
  {
    if (String.IsNullOrWhiteSpace(line))
      return null;
    // The Unit overload does the parsing; this overload only screens out blank lines first.
    return tryParseLine(line, null);
  }

  internal static FSharpOption<SftExample> tryParseLine(string line, Unit unitVar)
  {
    try
    {
      var doc = JsonDocument.Parse(line);
      var root = doc.RootElement;

      // A line without a "messages" array yields None.
      if (!root.TryGetProperty("messages", out var messages) || messages.ValueKind != JsonValueKind.Array)
        return null;

      FSharpOption<string> system = null;
      FSharpOption<string> user = null;
      FSharpOption<string> assistant = null;

      // Messages lacking role or content are skipped. A later message with the same role
      // overwrites an earlier one, so only the last system, user and assistant entries are kept.
      for (int i = 0; i < messages.GetArrayLength(); i++)
      {
        var msg = messages[i];
        var hasRole = msg.TryGetProperty("role", out var roleEl);
        var hasContent = msg.TryGetProperty("content", out var contentEl);
        if (hasRole && hasContent)
        {
          var role = roleEl.GetString();
          if (String.Equals(role, "system"))
            system = new FSharpOption<string>(contentEl.GetString());
          else if (String.Equals(role, "user"))
            user = new FSharpOption<string>(contentEl.GetString());
          else if (String.Equals(role, "assistant"))
            assistant = new FSharpOption<string>(contentEl.GetString());
        }
      }

      var tuple = new Tuple<FSharpOption<string>, FSharpOption<string>>(user, assistant);
      object obj = tuple.Item1;
      object obj2 = tuple.Item2;
      // Both user and assistant are required; system stays optional.
      if (obj != null && obj2 != null)
      {
        var valueUser = ((FSharpOption<string>)tuple.Item1).Value;
        var valueAssistant = ((FSharpOption<string>)tuple.Item2).Value;
        return FSharpOption<SftExample>.Some(new SftExample(system, valueUser, valueAssistant));
      }
    }
    catch (Exception)
    {
    }

    // JSON syntax errors and GetString on non-string values end up here as None.
    return null;
  }

  internal static TokenizedSftExample tokenizeSftExample(
    Microsoft.ML.Tokenizers.BpeTokenizer tokenizer,
    bool maskPrompt,
    SftExample example,
    int[] tokens,
    Unit unitVar)
  {
    // Input and labels are the token array shifted by one for next-token prediction. Example: 5
    // tokens give inputIds = tokens[0..3] and labels = tokens[1..4], with length 4.
    int num = tokens.Length - 1;
    int[] inputIds = ((tokens.Length <= 0)
      ? Array.Empty<int>()
      : ArrayModule.GetSubArray<int>(
        tokens,
        0,
        (Math.Min(num - 1, tokens.Length - 1)) - 0 + 1
      ));
    int[] array = ((tokens.Length <= 1)
      ? Array.Empty<int>()
      : ArrayModule.GetSubArray<int>(
        tokens,
        1,
        (Math.Min(num, tokens.Length - 1)) - 1 + 1
      ));

    // Label i predicts token i+1, so the first promptLength-1 labels fall inside the prompt and
    // are set to -100. Example: a 3-token prompt masks labels 0 and 1, and label 2 predicts the
    // first response token.
    if (maskPrompt)
    {
      string text = buildTemplate(example, false);
      int[] array2 = Tokenizer.encode(tokenizer, text);
      int num2 = Math.Max(0, array2.Length - 1);
      int[] labels = ArrayModule.Copy(array);
      for (int i = 0; i <= Math.Min(num2 - 1, labels.Length - 1); i++)
      {
        labels[i] = -100;
      }
      return new TokenizedSftExample(inputIds, labels, num);
    }

    int[] labels2 = array;
    return new TokenizedSftExample(inputIds, labels2, num);
  }

  public static TokenizedSftExample tokenizeSftExample(Microsoft.ML.Tokenizers.BpeTokenizer tokenizer, int maxLength, bool maskPrompt, SftExample example)
  {
    string text = applyChatTemplate(example);
    var source = Tokenizer.encode(tokenizer, text);
    // Up to maxLength+1 tokens are kept so that after the one-token shift both arrays hold at most
    // maxLength. Example: 10 tokens with maxLength 8 keep 9, giving length 8.
    var array = source.Length <= maxLength + 1
      ? source
      : ArrayModule.GetSubArray(source, 0, Math.Min(maxLength, (source.Length - 1)) - 0 + 1);

    // Fewer than two tokens cannot form an input/label pair, so an empty example with length 0 is
    // returned.
    var text1 = array.Length < 2
      ? new TokenizedSftExample([], [], 0)
      : tokenizeSftExample(tokenizer, maskPrompt, example, array, null);

    return text1;
  }

  internal static FSharpOption<DpoExample> tryParseDpoLine(string line)
  {
      if (String.IsNullOrWhiteSpace(line))
      {
        return null;
      }

      try
      {
        var document = System.Text.Json.JsonDocument.Parse(line);
        System.Text.Json.JsonElement rootElement = document.RootElement;
        bool flag = rootElement.TryGetProperty("prompt", out var jsonElement);
        bool flag2 = rootElement.TryGetProperty("chosen", out var jsonElement2);
        bool flag3 = rootElement.TryGetProperty("rejected", out var jsonElement3);
        // prompt, chosen and rejected are all required; system is optional.
        if (flag && flag2 && flag3)
        {
          return FSharpOption<DpoExample>.Some(new DpoExample(rootElement.TryGetProperty("system", out var jsonElement4)
              ? new Microsoft.FSharp.Core.FSharpOption<string>(jsonElement4.GetString())
              : null, jsonElement.GetString(), jsonElement2.GetString(), jsonElement3.GetString()));
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

  public static TokenizedDpoExample tokenizeDpoExample(Microsoft.ML.Tokenizers.BpeTokenizer tokenizer, int maxLen, DpoExample example)
  {
    // The prompt is rendered with an empty assistant turn, and each response gets "<|end|>"
    // appended before encoding.
    SftExample promptOnly = new SftExample(example.system, example.prompt, "");
    string promptText = buildTemplate(promptOnly, false);
    int[] promptTokens = Tokenizer.encode(tokenizer, promptText);
    int[] chosenTokens = Tokenizer.encode(tokenizer, example.chosen + "<|end|>");
    int[] rejectedTokens = Tokenizer.encode(tokenizer, example.rejected + "<|end|>");
    // An empty response raises an exception rather than returning None, so callers must handle it.
    if (chosenTokens.Length == 0)
    {
      throw new Exception("DPO chosen response tokenized to empty sequence");
    }
    if (rejectedTokens.Length == 0)
    {
      throw new Exception("DPO rejected response tokenized to empty sequence");
    }

    // The prompt is cut to at most maxLen - 1 tokens, which always leaves room for at least one
    // response token.
    int[] promptTruncated = ((promptTokens.Length < maxLen)
        ? promptTokens
        : ArrayModule.GetSubArray<int>(
          promptTokens,
          0,
          Math.Max(0, (Math.Min(maxLen - 2, (promptTokens.Length - 1))) - 0 + 1)
        )
    );

    // Each response is cut to this same budget, so prompt plus either response never exceeds
    // maxLen. Example: maxLen 512 with a 600-token prompt keeps 511 prompt tokens and a budget of
    // 1.
    int responseBudget = Math.Max(0, maxLen - promptTruncated.Length);

    int[] chosenTruncated = ((chosenTokens.Length <= responseBudget)
        ? chosenTokens
        : ArrayModule.GetSubArray<int>(
          chosenTokens,
          0,
          (Math.Min(responseBudget - 1, (chosenTokens.Length - 1))) - 0 + 1
        )
    );

    int[] rejectedTruncated = ((rejectedTokens.Length <= responseBudget)
      ? rejectedTokens
      : ArrayModule.GetSubArray<int>(
        rejectedTokens,
        0,
        (Math.Min(responseBudget - 1, (rejectedTokens.Length - 1))) - 0 + 1
      )
    );

    // The lengths are stored next to the arrays and match the truncated array sizes.
    return new TokenizedDpoExample(promptTruncated, chosenTruncated, rejectedTruncated, promptTruncated.Length, chosenTruncated.Length, rejectedTruncated.Length);
  }

  internal static FSharpOption<RlExample> tryParseRlLine(string line)
  {
    if (String.IsNullOrWhiteSpace(line))
      return null;
    try
    {
      var doc = System.Text.Json.JsonDocument.Parse(line);
      var root = doc.RootElement;
      var hasQuestion = root.TryGetProperty("question", out var qEl);
      var hasAnswer = root.TryGetProperty("answer", out var aEl);
      if (hasQuestion && hasAnswer)
      {
        // system is optional here as well.
        var system = root.TryGetProperty("system", out var sysEl)
          ? Microsoft.FSharp.Core.FSharpOption<string>.Some(sysEl.GetString())
          : null;
        return FSharpOption<RlExample>.Some(new RlExample(system, qEl.GetString(), aEl.GetString()));
      }
      else
      {
        return null;
      }
    }
    catch (Exception)
    {
      // Parse failures and non-string fields give None, just like missing question or answer
      // fields.
      return null;
    }
  }

  public static TokenizedRlPrompt tokenizeRlPrompt(Microsoft.ML.Tokenizers.BpeTokenizer tokenizer, int maxLength, RlExample example)
  {
    var sftExample = new SftExample(example.System, example.User, "");
    string template = buildTemplate(sftExample, false);
    int[] allTokens = Tokenizer.encode(tokenizer, template);

    // The RL prompt keeps only its first maxLength tokens. Cutting them off can drop the end of
    // the template.
    int[] promptTokens = ((allTokens.Length <= maxLength)
      ? allTokens
      : ArrayModule.GetSubArray<int>(
        allTokens,
        0,
        (Math.Min(maxLength - 1, (allTokens.Length - 1))) - 0 + 1
      )
    );

    // The answer is passed on as the raw string and is not tokenized.
    return new TokenizedRlPrompt(promptTokens, promptTokens.Length, example.Answer);
  }
}
