using System;
using System.IO;
using System.Text.Json;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
public static partial class ExperienceStore
{
  /// <summary>
  /// Appends one entry as a single JSON line, creating the file (and its directory) when needed.
  /// The outcome is written by case name.
  /// </summary>
  public static void appendExperience(string path, Cyvivex.Types.ExperienceEntry entry)
  {
    string dir = Path.GetDirectoryName(path);
    if (!string.IsNullOrEmpty(dir))
    {
      Directory.CreateDirectory(dir);
    }
    var record = new System.Collections.Generic.Dictionary<string, object>
    {
      ["AttemptId"] = entry.AttemptId,
      ["Goal"] = entry.Goal,
      ["Strategy"] = entry.Strategy,
      ["Outcome"] = entry.Outcome.ToString(),
      ["FailureReason"] = entry.FailureReason,
      ["Lesson"] = entry.Lesson,
      ["LessonConfidence"] = entry.LessonConfidence,
      ["Timestamp"] = entry.Timestamp,
      ["Category"] = entry.Category,
    };
    File.AppendAllText(path, JsonSerializer.Serialize(record, jsonOptions) + Environment.NewLine);
  }

  /// <summary>
  /// Reads one line written by appendExperience. A line that is not valid JSON, lacks a field or
  /// names an unknown outcome gives None.
  /// </summary>
  internal static FSharpOption<Cyvivex.Types.ExperienceEntry> tryParseExperience(string line, Unit unitVar)
  {
    try
    {
      using var doc = JsonDocument.Parse(line);
      var root = doc.RootElement;
      Cyvivex.Types.AttemptOutcome outcome = root.GetProperty("Outcome").GetString() switch
      {
        "Success" => Cyvivex.Types.AttemptOutcome.Success,
        "PartialSuccess" => Cyvivex.Types.AttemptOutcome.PartialSuccess,
        "Failure" => Cyvivex.Types.AttemptOutcome.Failure,
        "Exhausted" => Cyvivex.Types.AttemptOutcome.Exhausted,
        "NeedsHuman" => Cyvivex.Types.AttemptOutcome.NeedsHuman,
        _ => null,
      };
      if (outcome == null)
      {
        return null;
      }
      return FSharpOption<Cyvivex.Types.ExperienceEntry>.Some(new Cyvivex.Types.ExperienceEntry(
        root.GetProperty("AttemptId").GetString(),
        root.GetProperty("Goal").GetString(),
        root.GetProperty("Strategy").GetString(),
        outcome,
        root.GetProperty("FailureReason").GetString(),
        root.GetProperty("Lesson").GetString(),
        (float)root.GetProperty("LessonConfidence").GetDouble(),
        root.GetProperty("Timestamp").GetDateTimeOffset(),
        root.GetProperty("Category").GetString()));
    }
    catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is FormatException || ex is System.Collections.Generic.KeyNotFoundException)
    {
      return null;
    }
  }
}
}
