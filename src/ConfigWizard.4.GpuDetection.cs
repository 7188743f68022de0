/*
 * Turns the comma-separated fields of an nvidia-smi query line into a GpuDetectionResult, then
 * maps such a result, or its absence, to a HardwareProfile. The profile comes from a known profile
 * when the GPU name matches, from the detected VRAM otherwise, or is CPU-only when there is no
 * result. The remaining helpers estimate a model's parameter count, format a duration, and write
 * the validation and recommendation sections of a wizard report into a caller-supplied
 * StringBuilder.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class ConfigWizard
{
    /// <summary>
    /// Raw corpus statistics.
    /// </summary>
    [Serializable]
    public sealed partial record RawCorpusStats(int FileCount, long TotalBytes, long EstimatedTokens);

    /// <summary>
    /// Parse the comma-separated fields of an nvidia-smi query line.
    /// Returns null when no usable VRAM size is found.
    /// </summary>
    internal static GpuDetectionResult? ParseNvidiaSmiParts(string[] parts)
    {
        // At least two fields are required, since indexes 0 and 1 are read unguarded; a
        // non-numeric VRAM field becomes 0, which makes the method return null.
        var name = parts[0];
        var vramMb = int.TryParse(parts[1], out var v) ? v : 0;

        // Null acts as F# None; only a fourth field such as "8.6" yields Some((8, 6)), while "8"
        // or "x.6" leaves it None and segments after the second are ignored.
        FSharpOption<Tuple<int, int>> compute = null;
        if (parts.Length >= 4)
        {
            var segments = parts[3].Split('.');
            if (segments.Length >= 2)
            {
                var parsedMajor = int.TryParse(segments[0], out var major);
                var parsedMinor = int.TryParse(segments[1], out var minor);
                if (parsedMajor && parsedMinor)
                    compute = FSharpOption<Tuple<int, int>>.Some(Tuple.Create(major, minor));
            }
        }

        if (vramMb > 0)
            return new GpuDetectionResult(name, vramMb, compute, "nvidia-smi");

        return null;
    }

    /// <summary>
    /// Build a HardwareProfile from a detected GPU, preferring a known profile
    /// matched by name.
    /// </summary>
    public static HardwareProfile AutoDetectHardware(long? systemRam, GpuDetectionResult? fallback)
    {
        if (fallback is not null)
        {
            // The first matching substring wins, so "NVIDIA GeForce RTX 4070 Ti" selects rtx4070.
            var upper = fallback.Name.ToUpperInvariant();
            HardwareProfile? matched = upper.Contains("4090") ? GpuProfiles.rtx4090
                        : upper.Contains("4080") ? GpuProfiles.rtx4080
                        : upper.Contains("4070") ? GpuProfiles.rtx4070
                        : upper.Contains("3060") ? GpuProfiles.rtx3060
                        : upper.Contains("3050") ? GpuProfiles.rtx3050
                        : upper.Contains("1660") ? GpuProfiles.gtx1660
                        : null;

            if (matched is not null)
            {
                // The known profile's remaining values are kept, and only system RAM and the
                // display name are replaced.
                return matched with
                {
                    SystemRam = ToValueOption(systemRam),
                    GpuName = $"{matched.GpuName} (matched from {fallback.Name})"
                };
            }

            // The long cast comes before multiplying so large values cannot overflow int, e.g.
            // 12288 MB becomes 12,884,901,888 bytes; a result with no VRAM gets 8 GiB.
            var estimatedVram = fallback.VramMB > 0
                ? (long)fallback.VramMB * 1024 * 1024
                : 8L * 1024 * 1024 * 1024;

            var vramNote = fallback.VramMB > 0
                ? $"{fallback.VramMB}MB"
                : "8GB assumed";

            return new HardwareProfile(
                VramMB: FSharpValueOption<long>.NewValueSome(estimatedVram),
                SupportsBf16: fallback.ComputeCapability != null && fallback.ComputeCapability.Value.Item1 >= 8,
                IsCuda: true,
                SystemRam: ToValueOption(systemRam),
                GpuCount: 1,
                GpuName: $"{fallback.Name} {vramNote} (detected via {fallback.DetectionMethod})"
            );
        }

        return new HardwareProfile(
            VramMB: FSharpValueOption<long>.ValueNone,
            SupportsBf16: false,
            IsCuda: false,
            SystemRam: ToValueOption(systemRam),
            GpuCount: 0,
            GpuName: "CPU only (padding to 256 max)"
        );
    }

    /// <summary>
    /// Params = 12 * layers * embDim^2 + vocab * embDim * embFactor,
    /// with the layer count derived from the embedding dimension (4 to 32).
    /// </summary>
    internal static long EstimateParameters(int vocabSize, long embFactor, int embDim)
    {
        // For example, embDim 512 gives 8 layers, 128 is raised to 4 and 4096 is capped at 32.
        var numLayers = Math.Max(4, Math.Min(32, embDim / 64));
        // For example, vocab 32000, embFactor 2, embDim 512 gives 25,165,824 + 32,768,000 =
        // 57,933,824.
        return 12L * numLayers * embDim * embDim + (long)vocabSize * embDim * embFactor;
    }

    /// <summary>
    /// Format a duration as hours when at least one hour, otherwise as minutes.
    /// </summary>
    internal static string FormatDuration(TimeSpan v)
    {
        // Invariant culture keeps '.' as the decimal point; 90 minutes prints "1.5 hr" and 59.7
        // minutes prints "60 min".
        if (v.TotalHours >= 1.0)
            return string.Format(CultureInfo.InvariantCulture, "{0:F1} hr", v.TotalHours);

        return string.Format(CultureInfo.InvariantCulture, "{0:F0} min", v.TotalMinutes);
    }

    /// <summary>
    /// Append the validation findings and the recommendations of a wizard result to a report.
    /// </summary>
    internal static void AppendValidationSections(WizardResult result, StringBuilder sb)
    {
        // Each list is filtered separately, so one entry can appear in both sections; a section
        // with no entries, heading included, is skipped.
        var findings = result.ValidationResults.Where(IsValidationFinding).ToList();
        var recommendations = result.ValidationResults.Where(HasRecommendation).ToList();

        if (findings.Count > 0)
        {
            sb.AppendLine("─── Validation Results ───");
            foreach (var r in findings)
            {
                sb.AppendLine($"  [{SeverityLabel(r.Severity)}] {r.Param}: {r.Message}");
            }
            sb.AppendLine("");
        }

        if (recommendations.Count > 0)
        {
            sb.AppendLine("─── Recommendations to Improve Results ───");
            foreach (var r in recommendations)
            {
                sb.AppendLine($"  [{SeverityLabel(r.Severity)}] {r.Param}: {r.Message}");
                sb.AppendLine($"    → {r.Suggestion}");
            }
            sb.AppendLine("");
        }
    }

    /// <summary>
    /// Labels are padded to five characters so messages line up; any severity besides Warning and
    /// Info prints as ERROR.
    /// </summary>
    private static string SeverityLabel(Validation.ValidationSeverity severity) => severity switch
    {
        Validation.ValidationSeverity.Warning => "WARN ",
        Validation.ValidationSeverity.Info => "INFO ",
        _ => "ERROR",
    };
}
