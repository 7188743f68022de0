using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class RewardFunctions
    {
        // ========================================================================
        // Start-up data (read by the holder Startup.RewardFunctions)
        // ========================================================================

        /// <summary>Source texts of the reasoning patterns.</summary>
        internal static string[] reasoningPatternSources => Startup.RewardFunctions.reasoningPatterns;

        /// <summary>Pattern texts the holder compiles into reasoningRegexes, index for index.</summary>
        internal static string[] reasoningPatternTexts => Startup.RewardFunctions.reasoningPatterns;

        private static Regex[] _reasoningRegexes;

        /// <summary>Compiled reasoning regexes, filled by the holder; same length as reasoningPatternTexts. Made on
        /// first use, so this module's own start-up never waits on the holder's.</summary>
        internal static Regex[] reasoningRegexes => _reasoningRegexes ??= new Regex[reasoningPatternTexts.Length];

        [Serializable]
        internal sealed class ReasoningAccuracyReward : OptimizedClosures.FSharpFunc<string, string, string, float>
        {
            public override float Invoke(string prompt, string completion, string referenceAnswer) => mathAccuracyReward(prompt, completion, referenceAnswer);
            internal static readonly ReasoningAccuracyReward Instance = new ReasoningAccuracyReward();
        }

        [Serializable]
        internal sealed class ReasoningFormatReward : OptimizedClosures.FSharpFunc<string, string, string, float>
        {
            public override float Invoke(string prompt, string completion, string referenceAnswer) => formatComplianceReward(prompt, completion, referenceAnswer);
            internal static readonly ReasoningFormatReward Instance = new ReasoningFormatReward();
        }

        [Serializable]
        internal sealed class ReasoningCotQualityReward : OptimizedClosures.FSharpFunc<string, string, string, float>
        {
            public override float Invoke(string prompt, string completion, string referenceAnswer) => cotQualityReward(prompt, completion, referenceAnswer);
            internal static readonly ReasoningCotQualityReward Instance = new ReasoningCotQualityReward();
        }

        [Serializable]
        internal sealed class AccuracyReward : OptimizedClosures.FSharpFunc<string, string, string, float>
        {
            public override float Invoke(string prompt, string completion, string referenceAnswer) => mathAccuracyReward(prompt, completion, referenceAnswer);
            internal static readonly AccuracyReward Instance = new AccuracyReward();
        }

        [Serializable]
        internal sealed class CodeExecutionReward : OptimizedClosures.FSharpFunc<string, string, string, float>
        {
            public override float Invoke(string prompt, string completion, string referenceAnswer) => codeExecutionReward(prompt, completion, referenceAnswer);
            internal static readonly CodeExecutionReward Instance = new CodeExecutionReward();
        }

        [Serializable]
        internal sealed class CodeFormatReward : OptimizedClosures.FSharpFunc<string, string, string, float>
        {
            public override float Invoke(string prompt, string completion, string referenceAnswer) => formatComplianceReward(prompt, completion, referenceAnswer);
            internal static readonly CodeFormatReward Instance = new CodeFormatReward();
        }

        // ========================================================================
        // Helpers
        // ========================================================================

        /// <summary>
        /// Trim an answer token for comparison: surrounding whitespace, a leading "$", and
        /// trailing sentence punctuation (".", ",", ";", ":") are removed.
        /// </summary>
        internal static string normalize(string s)
        {
            string t = (s ?? "").Trim();
            if (t.StartsWith("$"))
                t = t.Substring(1);
            return t.TrimEnd('.', ',', ';', ':').Trim();
        }

        /// <summary>
        /// Run a program with arguments in a working directory, optionally feeding stdin, and
        /// wait up to timeoutMs. Returns (exit code, stdout, stderr), each output capped at
        /// MaxOutputChars. A timeout kills the process tree and returns exit code -1; a program
        /// that cannot be started returns -1 with the error text as stderr.
        /// </summary>
        internal static Tuple<int, string, string> runProcess(string fileName, string arguments, string workingDirectory, FSharpOption<string> stdin, int timeoutMs)
        {
            var psi = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = workingDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using var proc = Process.Start(psi);
                if (proc == null)
                    return Tuple.Create(-1, "", "Failed to start " + fileName);

                var stdoutTask = proc.StandardOutput.ReadToEndAsync();
                var stderrTask = proc.StandardError.ReadToEndAsync();

                if (stdin != null)
                    proc.StandardInput.Write(stdin.Value);
                proc.StandardInput.Close();

                if (!proc.WaitForExit(timeoutMs))
                {
                    try { proc.Kill(true); } catch (Exception) { }
                    return Tuple.Create(-1, "", "Timed out after " + timeoutMs + " ms");
                }
                proc.WaitForExit();

                static string cap(string text) => text.Length > MaxOutputChars ? text.Substring(0, MaxOutputChars) : text;
                return Tuple.Create(proc.ExitCode, cap(stdoutTask.Result), cap(stderrTask.Result));
            }
            catch (Exception ex)
            {
                return Tuple.Create(-1, "", ex.Message);
            }
        }

        /// <summary>
        /// The body of the first fenced code block (any language tag), or the whole text trimmed
        /// when it holds no fenced block.
        /// </summary>
        internal static string unwrapFirstFencedBlock(string text)
        {
            Match m = Startup.RewardFunctions.codeBlockRegex.Match(text ?? "");
            return m.Success ? m.Groups[1].Value : (text ?? "").Trim();
        }

        /// <summary>
        /// Choose how a completion is checked. A prompt about regular expressions → regex checks;
        /// a single-line expression over identifiers and logical operators (AND/OR/NOT/XOR, &&,
        /// ||, !) → boolean checks; a single-line arithmetic expression → arithmetic checks;
        /// anything else runs in the sandbox of its detected language.
        /// </summary>
        internal static Types.ExecutionTarget detectExecutionTarget(string prompt, string code, string referenceAnswer)
        {
            string p = (prompt ?? "").ToLowerInvariant();
            string c = (code ?? "").Trim();
            bool singleLine = c.Length > 0 && !c.Contains('\n');

            if (p.Contains("regex") || p.Contains("regular expression"))
                return Types.ExecutionTarget.SymbolicRegex;

            if (singleLine
                && Regex.IsMatch(c, @"^[A-Za-z0-9_\s()!&|<>=^-]+$")
                && Regex.IsMatch(c, @"\b(AND|OR|NOT|XOR)\b|&&|\|\||!", RegexOptions.IgnoreCase))
                return Types.ExecutionTarget.SymbolicBoolean;

            if (singleLine
                && Regex.IsMatch(c, @"^[A-Za-z0-9_\s()+\-*/%.]+$")
                && Regex.IsMatch(c, @"[+\-*/%]")
                && !Regex.IsMatch(c, @"\b(let|def|fn|var|const|return|print|printfn)\b"))
                return Types.ExecutionTarget.SymbolicArithmetic;

            return Types.ExecutionTarget.NewSandboxLanguage(detectLanguage(c));
        }

        /// <summary>
        /// Check a regex completion: each test case's input must match or not match as its
        /// expected value says (true/false, 1/0, match/no match). Surrounding slashes are
        /// stripped. Returns (all cases evaluated, cases matching expectation, total).
        /// </summary>
        internal static Tuple<bool, int, int> executeRegexChecks(string pattern, FSharpList<Tuple<string, string>> testCases)
        {
            if (testCases.IsEmpty)
                return Tuple.Create(false, 0, 0);

            string p = (pattern ?? "").Trim();
            if (p.Length >= 2 && p.StartsWith("/") && p.EndsWith("/"))
                p = p.Substring(1, p.Length - 2);

            Regex regex;
            try
            {
                regex = new Regex(p, RegexOptions.None, TimeSpan.FromSeconds(1));
            }
            catch (ArgumentException)
            {
                return Tuple.Create(false, 0, testCases.Length);
            }

            bool allPass = true;
            int passed = 0;
            foreach (var (input, expected) in testCases)
            {
                FSharpOption<bool> wanted = tryParseExpectedBool(expected);
                if (wanted == null)
                {
                    allPass = false;
                    continue;
                }
                try
                {
                    if (regex.IsMatch(input) == wanted.Value)
                        passed++;
                }
                catch (RegexMatchTimeoutException)
                {
                    allPass = false;
                }
            }

            return Tuple.Create(allPass, passed, testCases.Length);
        }

        /// <summary>Fraction of test cases passed, 1.0 when all pass, 0 with no cases.</summary>
        internal static float computeCodeScore(bool allPass, int passed, int total)
        {
            if (total <= 0)
                return 0.0f;
            if (allPass && passed == total)
                return 1.0f;
            return (float)passed / total;
        }

        /// <summary>
        /// Chain-of-thought quality in [0, 1]: reasoning indicators (up to 0.5), concrete
        /// concepts (up to 0.3) and a self-correction (0.2), less 0.05 per filler phrase (at
        /// most 0.3).
        /// </summary>
        public static float cotQualityReward(string _prompt, string completion, string _referenceAnswer)
        {
            string text = completion ?? "";
            if (string.IsNullOrWhiteSpace(text))
                return 0.0f;

            string lower = text.ToLowerInvariant();
            int reasoning = reasoningPatterns.Count(r => r.IsMatch(text));
            int concepts = conceptPatterns.Count(r => r.IsMatch(text));
            bool selfCorrects = selfCorrectionPhrases.Any(ph => lower.Contains(ph));
            int fillers = fillerPhrases.Sum(ph => Regex.Matches(lower, @"\b" + Regex.Escape(ph) + @"\b").Count);

            float score =
                0.5f * Math.Min(1.0f, reasoning / 4.0f)
                + 0.3f * Math.Min(1.0f, concepts / 3.0f)
                + (selfCorrects ? 0.2f : 0.0f)
                - Math.Min(0.3f, 0.05f * fillers);
            return Math.Max(0.0f, Math.Min(1.0f, score));
        }
    }
}
