/*
 * Scores model completions for reinforcement training. Each scorer takes a prompt, a completion
 * and a reference and returns a float: matched numeric answers, think-marker placement, or the
 * results of running extracted code against test cases. Code is either compiled and run by
 * external toolchains in a throwaway temp directory, or, for symbolic boolean and arithmetic
 * expressions, turned into a generated F# script and run through `dotnet fsi`. In every execution
 * path a check, type-check or build step runs first, and only its success leads to per-case runs.
 * Weighted lists of scorers are folded into one normalized composite, and batch helpers compute
 * mean, standard deviation, min and max for each scorer and for that composite.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// Reward functions for GRPO training: math accuracy, code execution, format compliance.
    /// Each reward function takes (prompt, completion, referenceAnswer) and returns a float in [0, 1].
    /// </summary>
    public static partial class RewardFunctions
    {
        // ========================================================================
        // Sandbox constants
        // ========================================================================

        internal const int SandboxTimeoutMs = 30000;

        internal const int MaxOutputChars = 10000;

        /// <summary>
        /// Matches a `&lt;think_X&gt;...&lt;/think_X&gt;` pair, capturing the tag suffix and the
        /// body. Singleline lets the lazy body span newlines, and the lazy `.*?` stops at the first
        /// closing tag.
        /// </summary>
        internal static readonly Regex tcpat = new Regex(@"<think_(\w+)>(.*?)</think_\w+>", RegexOptions.Singleline);

        /// <summary>
        /// Prefers the text after the last `####` marker. Otherwise it takes the last
        /// whitespace-separated token that parses as a number. Example: "so 1,200 apples" yields
        /// "1,200", and later canonicalization drops the comma. Null or numberless text gives "".
        /// </summary>
        public static string extractNumericAnswer(string text)
        {
            string str = text ?? "";
            // LastIndexOf makes the final marker win when a completion contains several.
            int marker = str.LastIndexOf("####");
            if (marker >= 0)
            {
                // The offset of 4 skips the marker itself. Whatever follows it is returned as the
                // answer, even if it is not numeric.
                return normalize(str.Substring(marker + 4));
            }

            string[] lines = str.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            string last = lines.LastOrDefault(p =>
            {
                string normalized = normalize(p);

                // A token counts when it parses either as it is or with commas removed.
                if (double.TryParse(normalized, out _))
                    return true;
                string commaStripped = normalized.Replace(",", "");
                return double.TryParse(commaStripped, out _);
            });

            // When no token qualifies, the result is empty, and mathAccuracyReward then compares
            // "" against the reference.
            return last == null ? "" : normalize(last);
        }

        /// <summary>
        /// Makes numeric strings comparable by dropping commas and reformatting with "G". For
        /// example, "1,200.50" becomes 1200.5 and prints as "1200.5", and "1200.0" and "1200" both
        /// print as "1200". Text that does not parse is returned in its normalized form, so
        /// non-numeric answers still compare as text.
        /// </summary>
        public static string canonicalizeNumber(string s)
        {
            string input = s ?? "";
            string normalized = normalize(input.Replace(",", ""));

            if (double.TryParse(normalized, out double v))
                return v.ToString("G");
            return normalized;
        }

        /// <summary>
        /// Returns 1 only when both sides canonicalize to the same string, ignoring case; otherwise
        /// it returns 0. Example: a completion ending "#### 1,200" against the reference "1200.00"
        /// gives "1200" on both sides, so the score is 1. The prompt is ignored.
        /// </summary>
        public static float mathAccuracyReward(string _prompt, string completion, string referenceAnswer)
        {
            string extracted = canonicalizeNumber(extractNumericAnswer(completion));
            string uniqueAnswer = canonicalizeNumber(normalize(referenceAnswer));
            return string.Equals(extracted, uniqueAnswer, StringComparison.OrdinalIgnoreCase) ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Grades the think markers: 1.0 when both appear with start before end, 0.5 when both
        /// appear in the wrong order, 0.25 when exactly one appears, and 0 when neither does. For
        /// example, "&lt;|think_end|&gt;x&lt;|think_start|&gt;" scores 0.5.
        /// </summary>
        public static float formatComplianceReward(string _prompt, string completion, string _referenceAnswer)
        {
            string str = completion ?? "";
            bool hasStart = str.Contains("<|think_start|>");
            bool hasEnd = str.Contains("<|think_end|>");

            if (hasStart)
            {
                if (hasEnd)
                {
                    int startIdx = str.IndexOf("<|think_start|>");
                    int endIdx = str.IndexOf("<|think_end|>");
                    // Only the first occurrence of each marker is compared; later repeats do not
                    // affect the order test.
                    return startIdx < endIdx ? 1.0f : 0.5f;
                }
                return 0.25f;
            }
            if (hasEnd)
                return 0.25f;
            return 0f;
        }

        // ========================================================================
        // Chain-of-thought quality reward
        // ========================================================================

        /// <summary>Reasoning indicator patterns that signal visible step-by-step thinking.</summary>
        internal static readonly Regex[] reasoningPatterns =
        {
            new Regex(@"\blet'?s\b", RegexOptions.IgnoreCase),
            new Regex(@"\bfirst\b", RegexOptions.IgnoreCase),
            new Regex(@"\bthen\b", RegexOptions.IgnoreCase),
            new Regex(@"\bbecause\b", RegexOptions.IgnoreCase),
            new Regex(@"\btherefore\b", RegexOptions.IgnoreCase),
            new Regex(@"\bsince\b", RegexOptions.IgnoreCase),
            new Regex(@"\bso\s+we\s+(need|have|find)\b", RegexOptions.IgnoreCase),
            new Regex(@"\bstep\b", RegexOptions.IgnoreCase)
        };

        /// <summary>Filler phrases that bulk up reasoning without adding substance.</summary>
        internal static readonly string[] fillerPhrases =
        {
            "let me think",
            "let's see",
            "hmm",
            "well",
            "okay so",
            "first of all",
            "actually",
            "i think",
            "i believe",
            "it seems"
        };

        /// <summary>
        /// Phrases that retract or recheck an earlier step of reasoning. Every entry is lowercase.
        /// </summary>
        internal static readonly string[] selfCorrectionPhrases =
        {
            "wait that's wrong",
            "let me reconsider",
            "let me recheck",
            "hold on",
            "let me redo",
            "that's not right",
            "let me recalculate",
            "scratch that",
            "actually no",
            "let me double-check"
        };

        /// <summary>
        /// Each regex groups synonyms for one concept inside word boundaries, so a single
        /// alternative is enough to match. Short words such as if, when, map and order also match
        /// ordinary prose.
        /// </summary>
        internal static readonly Regex[] conceptPatterns =
        {
            new Regex(@"\b(dynamic programming|memoization|memo)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(hash|map|cache|index)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(sorted|order|sequence)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(tail[- ]?recursive|iterative fallback)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(binary|reduction|tree|graph)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(constraints?|limits?|cap|upper bound|maximum)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(edge case|empty|null|underflow|overflow|boundary)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(recursion|recursive)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(loop|iterate)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(eliminate|exclude|filter|prune)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(depth|frame|stack)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(if|else|cond|pattern match|when)\b", RegexOptions.IgnoreCase),
            new Regex(@"\b(check|verify|assert)\b", RegexOptions.IgnoreCase)
        };

        /// <summary>
        /// Parses references shaped as blocks joined by "\n---\n". Each block holds input, then
        /// "\n===\n", then expected output. Example: "1 2\n===\n3\n---\n4 5\n===\n9" gives [("1
        /// 2","3"), ("4 5","9")]. Null or whitespace input gives an empty list.
        /// </summary>
        public static FSharpList<Tuple<string, string>> parseTestCases(string referenceAnswer)
        {
            string str = referenceAnswer ?? "";

            if (string.IsNullOrWhiteSpace(str))
                return FSharpList<Tuple<string, string>>.Empty;

            var cases = new List<Tuple<string, string>>();
            // The separators need bare \n endings. Text using \r\n contains neither separator, so
            // it yields no cases.
            foreach (string block in str.Split(new[] { "\n---\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first "\n===\n" splits a block, so later occurrences stay inside the
                // expected text. A block with no separator is skipped silently.
                int separatorIdx = block.IndexOf("\n===\n");
                if (separatorIdx >= 0)
                {
                    string input = block.Substring(0, separatorIdx).Trim();
                    // The offset of 5 is the length of "\n===\n".
                    string expected = block.Substring(separatorIdx + 5).Trim();
                    cases.Add(Tuple.Create(input, expected));
                }
            }
            // Converts to an immutable F# list, keeping the block order.
            return ListModule.OfSeq(cases);
        }

        /// <summary>
        /// Scores each language by how many of its indicator substrings appear in the code. Each
        /// substring counts at most once, however often it repeats. "import " belongs to both
        /// JavaScript and Python. Example: "def f():\n    print(1)" hits "def " and "print(" for
        /// Python (2) and nothing elsewhere, so Python wins.
        /// </summary>
        public static Types.CodeLanguage detectLanguage(string code)
        {
            string s = code ?? "";
            var indicators = new (string[] Patterns, Types.CodeLanguage Language)[]
            {
                (new[] { "let ", "printfn ", "module ", "|> ", "match ", "open " }, Types.CodeLanguage.FSharp),
                (new[] { "using System", "class ", "static void Main", "Console.Write", "namespace " }, Types.CodeLanguage.CSharp),
                (new[] { "console.log", "const ", "import " }, Types.CodeLanguage.JavaScript),
                (new[] { "def ", "import ", "print(", "if __name__ == \"__main__\"" }, Types.CodeLanguage.Python),
                (new[] { "fn main()", "use ", "extern crate " }, Types.CodeLanguage.Rust)
            };

            // Starting bestScore at -1 means the first entry, F#, wins when no indicator matches
            // anywhere, since 0 > -1.
            Types.CodeLanguage best = indicators[0].Language;
            int bestScore = -1;
            foreach (var (patterns, lang) in indicators)
            {
                int score = patterns.Count(p => s.Contains(p));
                // Strict ">" sends ties to the entry listed earlier in the table.
                if (score > bestScore)
                {
                    bestScore = score;
                    best = lang;
                }
            }
            return best;
        }

        // ========================================================================
        // Per-identifier helpers
        // ========================================================================

        internal static FSharpOption<string> normalizeIdentifierName(string name)
        {
            // Returns the trimmed name only when it is a letter-or-underscore identifier;
            // otherwise it returns None. For example, " x1 " becomes "x1", and "2x" or "a-b" give
            // None. An F# None is null on the C# side.
            string chars = name ?? "";
            string trimmed = chars.Trim();
            if (string.IsNullOrWhiteSpace(trimmed))
                return null;
            if (Regex.IsMatch(trimmed, "^[A-Za-z_][A-Za-z0-9_]*$"))
                return FSharpOption<string>.Some(trimmed);
            return null;
        }

        /// <summary>
        /// Reads "name=value" pairs separated by ';', ',', newline or carriage return. Chunks
        /// without '=' or with an invalid name are dropped, and duplicate names are kept as
        /// separate entries. Example: "a = 1, b=2; c" gives [("a","1"), ("b","2")].
        /// </summary>
        internal static FSharpList<Tuple<string, string>> parseAssignments(string input)
        {
            char[] separators = { ';', ',', '\n', '\r' };
            string chars = input ?? "";

            var assignments = new List<Tuple<string, string>>();
            foreach (string chunk in chars.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                // The limit of 2 splits only at the first '=', so "x==1" yields the name "x" and
                // the value "=1".
                string[] parts = chunk.Split(new[] { '=' }, 2, StringSplitOptions.None);
                if (parts.Length != 2)
                    continue;
                FSharpOption<string> normalizedName = normalizeIdentifierName(parts[0]);
                if (normalizedName != null)
                    assignments.Add(Tuple.Create(normalizedName.Value, parts[1].Trim()));
            }
            return ListModule.OfSeq(assignments);
        }

        /// <summary>
        /// Normalizes and then reads true, false, 1, 0, match or no match, ignoring case. Anything
        /// else gives None. The same parser reads expected outputs, input values and fsi output.
        /// </summary>
        internal static FSharpOption<bool> tryParseExpectedBool(string value)
        {
            string normalized = normalize(value);

            if (normalized.Equals("true", StringComparison.OrdinalIgnoreCase)) return FSharpOption<bool>.Some(true);
            if (normalized.Equals("false", StringComparison.OrdinalIgnoreCase)) return FSharpOption<bool>.Some(false);
            if (normalized.Equals("1", StringComparison.OrdinalIgnoreCase)) return FSharpOption<bool>.Some(true);
            if (normalized.Equals("0", StringComparison.OrdinalIgnoreCase)) return FSharpOption<bool>.Some(false);
            if (normalized.Equals("match", StringComparison.OrdinalIgnoreCase)) return FSharpOption<bool>.Some(true);
            if (normalized.Equals("no match", StringComparison.OrdinalIgnoreCase)) return FSharpOption<bool>.Some(false);
            return null;
        }

        /// <summary>
        /// Assigns aliases v0, v1, ... after de-duplicating and sorting longer names first.
        /// Example: ["a","ab"] gives [("ab","v0"), ("a","v1")]. OrderByDescending is stable, so
        /// names of equal length keep their first-seen order.
        /// </summary>
        internal static FSharpList<Tuple<string, string>> buildIdentifierMap(FSharpList<string> names)
        {
            return ListModule.OfSeq(
                names
                    .Distinct()
                    .OrderByDescending(name => name == null ? 0 : name.Length)
                    .Select((name, index) => Tuple.Create(name, "v" + index.ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// Rewrites each mapped name as its alias, matching only whole words, in map order.
        /// Regex.Escape keeps any characters in the name literal. Example: with the map above, "a
        /// &amp;&amp; ab" becomes "v1 &amp;&amp; v0".
        /// </summary>
        internal static string applyIdentifierMap(string expression, FSharpList<Tuple<string, string>> identifierMap)
        {
            string acc = expression;
            foreach (var (name, alias) in identifierMap)
            {
                acc = Regex.Replace(acc, @"\b" + Regex.Escape(name) + @"\b", alias);
            }
            return acc;
        }

        internal static Tuple<int, string, string> executeFsiScript(string scriptText)
        {
            // The GUID in "N" format gives each call its own directory, so concurrent evaluations
            // do not overwrite each other's scripts.
            string tempDir = Path.Combine(Path.GetTempPath(), "cyvivex-symbolic-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(tempDir);
                string scriptPath = Path.Combine(tempDir, "Program.fsx");
                File.WriteAllText(scriptPath, scriptText);

                // Type-checking first, on half the timeout, catches bad scripts before the full
                // run.
                var (typecheckCode, _, _) =
                    runProcess(
                        "dotnet",
                        $"fsi --typecheck-only \"{scriptPath}\"",
                        tempDir,
                        null,
                        SandboxTimeoutMs / 2);
                // On a failed type-check, that exit code is returned with empty output, and the
                // script is never executed.
                if (typecheckCode != 0)
                    return Tuple.Create(typecheckCode, "", "");

                return runProcess(
                    "dotnet",
                    $"fsi --exec \"{scriptPath}\"",
                    tempDir,
                    null,
                    SandboxTimeoutMs);
            }
            finally
            {
                // Cleanup errors are swallowed so that they cannot replace the result already
                // being returned.
                try { Directory.Delete(tempDir, true); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns (allPass, passed, total) for a boolean expression. With no cases the result is
        /// (false, 0, 0).
        /// </summary>
        internal static Tuple<bool, int, int> executeBooleanChecks(string expression, FSharpList<Tuple<string, string>> testCases)
        {
            if (testCases.IsEmpty)
                return Tuple.Create(false, 0, 0);

            // Only letters, digits, underscore, whitespace, parentheses and ! & | < > = ^ - may
            // appear before the text is spliced into an F# script. Anything else fails every case
            // without running.
            if (!Regex.IsMatch(expression, @"^[A-Za-z0-9_\s()!&|<>=^-]+$"))
                return Tuple.Create(false, 0, testCases.Length);

            // Word operators are translated before '!' so that F# receives && || not <>. Example:
            // "A AND NOT B" becomes "A && not  B". The trailing space after "not" keeps it
            // separate from a following operand or parenthesis.
            string translatedExpression = Regex.Replace(expression, @"\bAND\b", "&&", RegexOptions.IgnoreCase);
            translatedExpression = Regex.Replace(translatedExpression, @"\bOR\b", "||", RegexOptions.IgnoreCase);
            translatedExpression = Regex.Replace(translatedExpression, @"\bNOT\b", "not ", RegexOptions.IgnoreCase);
            translatedExpression = Regex.Replace(translatedExpression, @"\bXOR\b", "<>", RegexOptions.IgnoreCase);
            translatedExpression = Regex.Replace(translatedExpression, "!", "not ");

            bool allPass = true;
            int passed = 0;
            foreach (var (input, expected) in testCases)
            {
                var (ok, matched) = evaluateBooleanCase(translatedExpression, input, expected);
                // allPass records only that every case ran and produced a readable boolean.
                // Whether the outputs matched is counted separately in passed.
                allPass = allPass && ok;
                if (matched)
                    passed++;
            }

            return Tuple.Create(allPass, passed, testCases.Length);
        }

        /// <summary>
        /// When no test cases were parsed but the reference is non-blank, the whole reference
        /// becomes one case with empty input. The expression is then evaluated without variables.
        /// Example: "3 * 4" against the reference "12".
        /// </summary>
        internal static Tuple<bool, int, int> executeArithmeticChecks(string expression, FSharpList<Tuple<string, string>> testCases, string referenceAnswer)
        {
            FSharpList<Tuple<string, string>> cases =
                testCases.IsEmpty && !string.IsNullOrWhiteSpace(referenceAnswer)
                    ? FSharpList<Tuple<string, string>>.Cons(Tuple.Create("", referenceAnswer), FSharpList<Tuple<string, string>>.Empty)
                    : testCases;

            if (cases.IsEmpty)
                return Tuple.Create(false, 0, 0);

            // Only arithmetic characters pass: letters, digits, underscore, whitespace,
            // parentheses, + - * / % and '.'. Anything else fails every case without running.
            if (!Regex.IsMatch(expression, @"^[A-Za-z0-9_\s()+\-*/%.]+$"))
                return Tuple.Create(false, 0, cases.Length);

            bool allPass = true;
            int passed = 0;
            foreach (var (input, expected) in cases)
            {
                var (ok, matched) = evaluateArithmeticCase(expression, input, expected);

                // As in the boolean checks, allPass reflects successful evaluation rather than
                // matching output.
                allPass = allPass && ok;

                if (matched)
                    passed++;
            }

            return Tuple.Create(allPass, passed, cases.Length);
        }

        /// <summary>
        /// Writes the code into a fresh temp directory and checks or compiles it once, on half the
        /// timeout. It then runs the program once per test case, passing the case input to
        /// runProcess. A failed check returns (false, 0, total). With no cases, a successful check
        /// returns (true, 0, 0).
        /// </summary>
        internal static Tuple<bool, int, int> executeInSandbox(string code, Types.CodeLanguage language, FSharpList<Tuple<string, string>> testCases)
        {
            string tempDir = Path.Combine(Path.GetTempPath(), "cyvivex-sandbox-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(tempDir);

                // Branches on the F# union cases. Any language that is not F#, C#, JavaScript or
                // Python falls through to the rustc branch.
                if (language.IsFSharp)
                {
                    string scriptPath = Path.Combine(tempDir, "Program.fsx");
                    File.WriteAllText(scriptPath, code);
                    string typecheckArgs = $"fsi --typecheck-only \"{scriptPath}\"";
                    string execArgs = $"fsi --exec \"{scriptPath}\"";
                    var (typecheckCode, _, _) = runProcess("dotnet", typecheckArgs, tempDir, null, SandboxTimeoutMs / 2);
                    if (typecheckCode != 0)
                        return Tuple.Create(false, 0, testCases.Length);

                    bool allPass = true;
                    int passed = 0;
                    foreach (var (input, expected) in testCases)
                    {
                        var (exitCode, stdout, _) = runProcess("dotnet", execArgs, tempDir, FSharpOption<string>.Some(input), SandboxTimeoutMs);
                        // A case passes only on exit code 0 and stdout equal to the expected text
                        // after trimming both. The comparison is case-sensitive.
                        bool ok = exitCode == 0 && stdout.Trim() == expected.Trim();

                        if (!ok) allPass = false;
                        if (ok) passed++;
                    }

                    return Tuple.Create(allPass, passed, testCases.Length);
                }
                else if (language.IsCSharp)
                {
                    string csPath = Path.Combine(tempDir, "Program.cs");
                    File.WriteAllText(csPath, code);
                    string csprojPath = Path.Combine(tempDir, "sandbox.csproj");
                    // A minimal console project file is written so that `dotnet build` can compile
                    // the single Program.cs.
                    File.WriteAllText(csprojPath, "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <OutputType>Exe</OutputType>\n    <TargetFramework>net10.0</TargetFramework>\n  </PropertyGroup>\n</Project>");

                    // Builds once. The per-case runs then use --no-build and so reuse this output.
                    var (buildCode, _, _) = runProcess("dotnet", "build --nologo --verbosity quiet", tempDir, null, SandboxTimeoutMs / 2);
                    if (buildCode != 0)
                        return Tuple.Create(false, 0, testCases.Length);

                    bool allPass = true;
                    int passed = 0;
                    foreach (var (input, expected) in testCases)
                    {
                        var (exitCode, stdout, _) = runProcess("dotnet", "run --no-build --project .", tempDir, FSharpOption<string>.Some(input), SandboxTimeoutMs);
                        bool ok = exitCode == 0 && stdout.Trim() == expected.Trim();

                        if (!ok) allPass = false;
                        if (ok) passed++;
                    }

                    return Tuple.Create(allPass, passed, testCases.Length);
                }
                else if (language.IsJavaScript)
                {
                    string jsPath = Path.Combine(tempDir, "program.js");
                    File.WriteAllText(jsPath, code);
                    // `--check` only parses the script; it does not run it.
                    var (syntaxCode, _, _) = runProcess("node", $"--check \"{jsPath}\"", tempDir, null, SandboxTimeoutMs / 2);
                    if (syntaxCode != 0)
                        return Tuple.Create(false, 0, testCases.Length);

                    bool allPass = true;
                    int passed = 0;
                    foreach (var (input, expected) in testCases)
                    {
                        var (exitCode, stdout, _) = runProcess("node", $"\"{jsPath}\"", tempDir, FSharpOption<string>.Some(input), SandboxTimeoutMs);
                        bool ok = exitCode == 0 && stdout.Trim() == expected.Trim();

                        if (!ok) allPass = false;
                        if (ok) passed++;
                    }

                    return Tuple.Create(allPass, passed, testCases.Length);
                }
                else if (language.IsPython)
                {
                    string pyPath = Path.Combine(tempDir, "program.py");
                    File.WriteAllText(pyPath, code);
                    // py_compile only byte-compiles, which catches syntax errors without running
                    // the program.
                    var (compileCode, _, _) = runProcess("python", $"-m py_compile \"{pyPath}\"", tempDir, null, SandboxTimeoutMs / 2);
                    if (compileCode != 0)
                        return Tuple.Create(false, 0, testCases.Length);

                    bool allPass = true;
                    int passed = 0;
                    foreach (var (input, expected) in testCases)
                    {
                        var (exitCode, stdout, _) = runProcess("python", $"\"{pyPath}\"", tempDir, FSharpOption<string>.Some(input), SandboxTimeoutMs);
                        bool ok = exitCode == 0 && stdout.Trim() == expected.Trim();

                        if (!ok) allPass = false;
                        if (ok) passed++;
                    }

                    return Tuple.Create(allPass, passed, testCases.Length);
                }
                else
                {
                    string rsPath = Path.Combine(tempDir, "main.rs");
                    // The output needs a .exe suffix on Windows for the later direct launch to
                    // find it.
                    string exePath = Path.Combine(tempDir, Environment.OSVersion.Platform == PlatformID.Win32NT ? "sandbox.exe" : "sandbox");
                    File.WriteAllText(rsPath, code);
                    var (buildCode, _, _) = runProcess("rustc", $"\"{rsPath}\" -o \"{exePath}\"", tempDir, null, SandboxTimeoutMs / 2);
                    if (buildCode != 0)
                        return Tuple.Create(false, 0, testCases.Length);

                    bool allPass = true;
                    int passed = 0;
                    foreach (var (input, expected) in testCases)
                    {
                        // Runs the compiled binary directly, with no arguments.
                        var (exitCode, stdout, _) = runProcess(exePath, "", tempDir, FSharpOption<string>.Some(input), SandboxTimeoutMs);
                        bool ok = exitCode == 0 && stdout.Trim() == expected.Trim();

                        if (!ok) allPass = false;
                        if (ok) passed++;
                    }

                    return Tuple.Create(allPass, passed, testCases.Length);
                }
            }
            finally
            {
                // Removes the directory on every return path and ignores errors, so a locked file
                // cannot hide the result.
                try { Directory.Delete(tempDir, true); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns 0 for a blank completion. Otherwise it takes the code from
        /// unwrapFirstFencedBlock, parses test cases from the reference and lets
        /// detectExecutionTarget choose between a sandbox run and the symbolic regex, boolean or
        /// arithmetic checkers. The (allPass, passed, total) triple is handed to computeCodeScore.
        /// </summary>
        public static float codeExecutionReward(string prompt, string completion, string referenceAnswer)
        {
            string str = completion ?? "";
            if (string.IsNullOrWhiteSpace(str))
                return 0.0f;

            string extractedCode = unwrapFirstFencedBlock(str);
            FSharpList<Tuple<string, string>> testCases = parseTestCases(referenceAnswer);

            // With no cases and a blank reference there is nothing to check, so the score is 1. A
            // non-blank reference that yields no cases still goes on to execution.
            if (testCases.IsEmpty && string.IsNullOrWhiteSpace(referenceAnswer))
                return 1.0f;

            Types.ExecutionTarget target = detectExecutionTarget(prompt, extractedCode, referenceAnswer);
            Tuple<bool, int, int> result;
            // For a sandbox target, Item carries the language chosen for compilation.
            if (target.IsSandboxLanguage)
                result = executeInSandbox(extractedCode, target.Item, testCases);
            else if (target.IsSymbolicRegex)
                result = executeRegexChecks(extractedCode, testCases);
            else if (target.IsSymbolicBoolean)
                result = executeBooleanChecks(extractedCode, testCases);
            else
                result = executeArithmeticChecks(extractedCode, testCases, referenceAnswer);

            var (allPass, passed, total) = result;
            return computeCodeScore(allPass, passed, total);
        }

        // ========================================================================
        // Composite reward
        // ========================================================================

        public static FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, float>>> compositeReward(FSharpList<Types.WeightedReward> rewards)
        {
            // Validates the list once and captures it together with totalWeight in the returned
            // curried function, which computes a weighted average. Example: weights 1, 0.5 and
            // 0.25 (total 1.75) with scores 1, 1 and 0 give 1.5 / 1.75 ≈ 0.857.
            if (rewards.IsEmpty)
                throw new ArgumentException("At least one reward function is required", nameof(rewards));

            float totalWeight = 0f;
            foreach (Types.WeightedReward r in rewards)
                totalWeight += r.Weight;

            // Individual negative weights are accepted as long as the total stays positive, which
            // keeps the later division meaningful.
            if (totalWeight <= 0.0f)
                throw new ArgumentException("Total weight must be positive", nameof(rewards));

            // FuncConvert.FromFunc turns the three-argument delegate into the curried form that F#
            // callers expect.
            return FuncConvert.FromFunc<string, string, string, float>((prompt, completion, referenceAnswer) =>
            {
                float weightedSum = 0.0f;
                foreach (Types.WeightedReward r in rewards)
                    weightedSum += r.Weight * FSharpFunc<string, string>.InvokeFast(r.Function, prompt, completion, referenceAnswer);
                return weightedSum / totalWeight;
            });
        }

        // ========================================================================
        // Per-reward statistics
        // ========================================================================

        public static Types.RewardStats computeRewardStats(string name, float[] scores)
        {
            // An empty score array yields a record with count 0 and zero statistics instead of
            // dividing by zero.
            if (scores.Length == 0)
                return new Types.RewardStats(name, 0, 0.0f, 0.0f, 0.0f, 0.0f);

            float mean = scores.Average();
            float sumSquares = 0.0f;
            foreach (float s in scores)
            {
                float diff = s - mean;
                sumSquares += diff * diff;
            }
            // Divides by n, which gives the population variance. Example: [0, 1] has mean 0.5,
            // variance 0.25, stddev 0.5, min 0 and max 1.
            float variance = sumSquares / scores.Length;
            float stddev = (float)Math.Sqrt(variance);

            // Seeding min and max with the first element is valid because the empty case has
            // already returned.
            float min = scores[0];
            float max = scores[0];
            for (int i = 1; i < scores.Length; i++)
            {
                if (scores[i] < min) min = scores[i];
                if (scores[i] > max) max = scores[i];
            }

            return new Types.RewardStats(name, scores.Length, mean, stddev, min, max);
        }

        public static FSharpList<Types.RewardStats> computeBatchRewardStats(
            FSharpList<Types.WeightedReward> rewards,
            string[] prompts,
            string[] completions,
            string[] references)
        {
            int n = completions.Length;

            // All three arrays must have the same length because each index i names one (prompt,
            // completion, reference) triple.
            if (prompts.Length != n || references.Length != n)
            {
                string msg =
                    $"Array lengths must match: prompts={prompts.Length}, completions={n}, references={references.Length}";
                throw new ArgumentException(msg, nameof(completions));
            }

            var perReward = new List<Types.RewardStats>();
            // Each scorer is evaluated over the whole batch, and the output keeps the order of the
            // list.
            foreach (Types.WeightedReward r in rewards)
            {
                float[] scores = new float[n];
                for (int i = 0; i < n; i++)
                    scores[i] = scoreRewardAt(prompts, completions, references, r, i);
                perReward.Add(computeRewardStats(r.Name, scores));
            }

            // The composite calls every scorer again for each item, so expensive scorers such as
            // code execution run twice per item. An empty reward list throws here, after the
            // per-reward loop.
            var composite = compositeReward(rewards);
            float[] compositeScores = new float[n];
            for (int i = 0; i < n; i++)
                compositeScores[i] = scoreCompositeAt(prompts, completions, references, composite, i);

            Types.RewardStats compositeStats = computeRewardStats("composite", compositeScores);

            // The composite entry is always appended last, under the name "composite".
            perReward.Add(compositeStats);
            return ListModule.OfSeq(perReward);
        }

        // ========================================================================
        // Default reward configurations
        // ========================================================================

        public static FSharpList<Types.WeightedReward> defaultMathRewards { get; } =
            ListModule.OfArray(new[]
            {
                new Types.WeightedReward("math_accuracy", 1.0f, FuncConvert.FromFunc<string, string, string, float>(mathAccuracyReward)),
                new Types.WeightedReward("format_compliance", 0.5f, FuncConvert.FromFunc<string, string, string, float>(formatComplianceReward)),
                new Types.WeightedReward("cot_quality", 0.25f, FuncConvert.FromFunc<string, string, string, float>(cotQualityReward))
            });

        /// <summary>
        /// With a single weight of 1, the composite equals the math accuracy score itself.
        /// </summary>
        public static FSharpList<Types.WeightedReward> accuracyOnlyRewards { get; } =
            ListModule.OfArray(new[]
            {
                new Types.WeightedReward("accuracy", 1.0f, FuncConvert.FromFunc<string, string, string, float>(mathAccuracyReward))
            });

        /// <summary>
        /// The total weight is 1.3. Example: a code score of 1 and a format score of 0 give 1 / 1.3
        /// ≈ 0.769.
        /// </summary>
        public static FSharpList<Types.WeightedReward> defaultCodeRewards { get; } =
            ListModule.OfArray(new[]
            {
                new Types.WeightedReward("code_execution", 1.0f, FuncConvert.FromFunc<string, string, string, float>(codeExecutionReward)),
                new Types.WeightedReward("format_compliance", 0.3f, FuncConvert.FromFunc<string, string, string, float>(formatComplianceReward))
            });

        /// <summary>
        /// Returns (ok, matched). Example: the input "a=1, b=0" with "a &amp;&amp; not b" binds v0
        /// = true and v1 = false. The script prints false, which matches the expected "0".
        /// </summary>
        internal static Tuple<bool, bool> evaluateBooleanCase(string translatedExpression, string input, string expected)
        {
            // An expected value that cannot be read as a boolean fails the case before any script
            // is built.
            FSharpOption<bool> expectedValue = tryParseExpectedBool(expected);
            if (expectedValue == null)
                return Tuple.Create(false, false);

            FSharpList<Tuple<string, string>> assignments = parseAssignments(input);
            // Only input names get aliases. An identifier in the expression with no assignment
            // stays unmapped and fails the F# type-check.
            FSharpList<Tuple<string, string>> identifierMap = buildIdentifierMap(ListModule.OfSeq(assignments.Select(a => a.Item1)));
            var bindings = new List<string>();
            foreach (var (name, value) in assignments)
            {
                FSharpOption<bool> parsed = tryParseExpectedBool(value);
                if (parsed != null)
                {
                    // First always finds the name, because the map was built from these same
                    // assignment names.
                    string alias = identifierMap.First(m => m.Item1 == name).Item2;
                    // bool.ToString gives "True" or "False", so it is lowercased into an F#
                    // literal.
                    bindings.Add("let " + alias + " = " + parsed.Value.ToString().ToLowerInvariant());
                }
            }
            // Every assignment must have a boolean value; a single unreadable value fails the
            // whole case.
            if (bindings.Count != assignments.Length)
                return Tuple.Create(false, false);

            string mappedExpression = applyIdentifierMap(translatedExpression, identifierMap);
            // The script consists of one let per binding, the wrapped expression, and a "%b"
            // print, which writes true or false.
            string script = string.Join("\n", bindings) + "\n" + "let result = (" + mappedExpression + ")\nprintfn \"%b\" result\n";
            var (exitCode, stdout, _) = executeFsiScript(script);
            if (exitCode != 0)
                return Tuple.Create(false, false);

            // Output that cannot be read as a boolean still counts as having run, so the case is
            // ok but not matched.
            FSharpOption<bool> actual = tryParseExpectedBool(stdout);
            if (actual == null)
                return Tuple.Create(true, false);
            return Tuple.Create(true, actual.Value == expectedValue.Value);
        }

        /// <summary>
        /// Returns (ok, matched) for an arithmetic expression. Example: the input "x=3" with "x *
        /// 4" builds "let v0 = 3.0" and "let result = (v0 * 4.0)". The printed "12.0" canonicalizes
        /// to "12", which matches the expected "12".
        /// </summary>
        internal static Tuple<bool, bool> evaluateArithmeticCase(string expression, string input, string expected)
        {
            FSharpList<Tuple<string, string>> assignments = parseAssignments(input);
            FSharpList<Tuple<string, string>> identifierMap = buildIdentifierMap(ListModule.OfSeq(assignments.Select(a => a.Item1)));
            var bindings = new List<string>();
            foreach (var (name, value) in assignments)
            {
                // Invariant culture makes "2.5" parse the same way on any machine locale.
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    string alias = identifierMap.First(m => m.Item1 == name).Item2;
                    string literal = number.ToString("R", CultureInfo.InvariantCulture);
                    // "R" formatting can print whole numbers without a point. Adding ".0" keeps
                    // the literal a float, so "3" becomes "3.0", while "2.5" and "1E+20" stay as
                    // they are.
                    if (literal.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
                        literal += ".0";
                    bindings.Add("let " + alias + " = " + literal);
                }
            }
            // Every assignment must be numeric; a single non-numeric value fails the case.
            if (bindings.Count != assignments.Length)
                return Tuple.Create(false, false);

            // Whole-number literals become floats like the bindings, so "x * 2" type-checks.
            string mappedExpression = Regex.Replace(applyIdentifierMap(expression, identifierMap), @"(?<![\w.])\d+(?![\w.])", "$0.0");
            // "%A" prints the float result, for example "12.0", which canonicalizeNumber reduces
            // to the same form as "12".
            string script = string.Join("\n", bindings) + "\n" + "let result = (" + mappedExpression + ")\nprintfn \"%A\" result\n";
            var (exitCode, stdout, _) = executeFsiScript(script);
            if (exitCode != 0)
                return Tuple.Create(false, false);

            // Both sides go through the same canonicalization, so the comparison ignores
            // formatting differences such as a trailing ".0" or thousands commas.
            string actual = canonicalizeNumber(stdout);
            string wanted = canonicalizeNumber(expected);
            return Tuple.Create(true, string.Equals(actual, wanted, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Scores item i with one weighted scorer by applying its curried function to the triple at
        /// that index.
        /// </summary>
        internal static float scoreRewardAt(string[] prompts, string[] completions, string[] references, Types.WeightedReward r, int i)
        {
            return FSharpFunc<string, string>.InvokeFast(r.Function, prompts[i], completions[i], references[i]);
        }

        /// <summary>
        /// Scores item i with the composite function in the same way, so the per-reward and
        /// composite passes index the arrays identically.
        /// </summary>
        internal static float scoreCompositeAt(string[] prompts, string[] completions, string[] references, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, float>>> composite, int i)
        {
            return FSharpFunc<string, string>.InvokeFast(composite, prompts[i], completions[i], references[i]);
        }
    }
}
