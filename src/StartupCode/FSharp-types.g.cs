namespace Cyvivex.StartupCode {
  internal static class SemanticKnowledge {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] internal static readonly Microsoft.FSharp.Collections.FSharpList<System.Tuple<global::Cyvivex.Types.WordNetPos, string>> posLabels;

    static SemanticKnowledge() {
      global::Cyvivex.StartupCode.SemanticKnowledge.posLabels = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>(global::Cyvivex.Types.WordNetPos.Noun, "noun"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>(global::Cyvivex.Types.WordNetPos.Verb, "verb"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>(global::Cyvivex.Types.WordNetPos.Adjective, "adj"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>(global::Cyvivex.Types.WordNetPos.Adverb, "adv"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>(global::Cyvivex.Types.WordNetPos.Numeral, "num"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>(global::Cyvivex.Types.WordNetPos.Pronoun, "pron"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.WordNetPos, string>>.Empty))))));
    }
  }
}

namespace Cyvivex {
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)] public static class ContextAwareness {
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)] public static global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>> conventionPaths {
      get {
        return global::Cyvivex.StartupCode.ContextAwareness.conventionPaths;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1})] internal static string combine(string root, string relativePath) {
      return root.TrimEnd('/') + "/" + relativePath;
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1, 1, 1, 1})] public static global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>> discoverConventions(global::Microsoft.FSharp.Core.FSharpFunc<string, bool> fileExists, global::Microsoft.FSharp.Core.FSharpFunc<string, string> readFile, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Collections.FSharpList<string>> listDirs, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Collections.FSharpList<string>> listFiles, string workspaceRoot) {
      global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>> conventions = global::Microsoft.FSharp.Collections.ListModule.Choose(new global::Cyvivex.ContextAwareness.ReadConventionFile(fileExists, readFile, workspaceRoot), global::Cyvivex.ContextAwareness.conventionPaths);
      global::Microsoft.FSharp.Collections.FSharpList<string> dirs = listDirs.Invoke(workspaceRoot);
      global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>> geminiFiles;
      if (global::Cyvivex.ContextAwareness.containsGemini<string>(".gemini", dirs)) {
        string geminiPath = string.Concat(workspaceRoot.TrimEnd('/'), "/", ".gemini");
        geminiFiles = global::Microsoft.FSharp.Collections.ListModule.Map(new global::Cyvivex.ContextAwareness.ReadGeminiFile(readFile, geminiPath), listFiles.Invoke(geminiPath));
      } else {
        geminiFiles = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>.Empty;
      }
      return global::Microsoft.FSharp.Core.Operators.op_Append<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>(conventions, geminiFiles);
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1})] public static global::Microsoft.FSharp.Collections.FSharpList<string> detectLanguages(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Collections.FSharpList<string>> listFiles, string workspaceRoot) {
      return global::Microsoft.FSharp.Collections.ListModule.Distinct(global::Microsoft.FSharp.Collections.ListModule.Choose(global::Cyvivex.ContextAwareness.DetectLanguage.Instance, listFiles.Invoke(workspaceRoot)));
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)] internal static global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>> frameworkMarkers {
      get {
        return global::Cyvivex.StartupCode.ContextAwareness.frameworkMarkers;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1, 1})] public static global::Microsoft.FSharp.Collections.FSharpList<string> detectFrameworks(global::Microsoft.FSharp.Core.FSharpFunc<string, bool> fileExists, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Collections.FSharpList<string>> listFiles, string workspaceRoot) {
      global::Microsoft.FSharp.Collections.FSharpList<string> fromMarkers = global::Microsoft.FSharp.Collections.ListModule.Choose(new global::Cyvivex.ContextAwareness.DetectFrameworkMarker(fileExists, workspaceRoot), global::Cyvivex.ContextAwareness.frameworkMarkers);
      global::Microsoft.FSharp.Collections.FSharpList<string> fromProjects = global::Microsoft.FSharp.Collections.ListModule.Choose(global::Cyvivex.ContextAwareness.DetectDotnetProject.Instance, listFiles.Invoke(workspaceRoot));
      return global::Microsoft.FSharp.Collections.ListModule.Distinct(global::Microsoft.FSharp.Core.Operators.op_Append<string>(fromMarkers, fromProjects));
    }

    internal static bool containsGemini<T>(T item, global::Microsoft.FSharp.Collections.FSharpList<string> xs1) {
      while (true) {
        if (xs1.TailOrNull != null) {
        } else {
          return false;
        }
        global::Microsoft.FSharp.Collections.FSharpList<string> current = xs1;
        global::Microsoft.FSharp.Collections.FSharpList<string> tail = current.TailOrNull;
        string head = current.HeadOrDefault;
        if (global::System.String.Equals(".gemini", head)) {
          return true;
        }
        T next = item;
        xs1 = tail;
        item = next;
      }
    }

    [global::System.Serializable] internal sealed class ReadConventionFile : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>, global::Microsoft.FSharp.Core.FSharpOption<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<string, bool> fileExists;

      public global::Microsoft.FSharp.Core.FSharpFunc<string, string> readFile;

      public string workspaceRoot;

      [System.Diagnostics.DebuggerNonUserCodeAttribute] internal ReadConventionFile(global::Microsoft.FSharp.Core.FSharpFunc<string, bool> fileExists, global::Microsoft.FSharp.Core.FSharpFunc<string, string> readFile, string workspaceRoot) {
        this.fileExists = fileExists;
        this.readFile = readFile;
        this.workspaceRoot = workspaceRoot;
      }

      public override global::Microsoft.FSharp.Core.FSharpOption<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>> Invoke(global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string> tupledArg) {
        global::Cyvivex.Types.AgentContextSource source = tupledArg.Item1;
        string relativePath = tupledArg.Item2;
        string path = string.Concat(this.workspaceRoot.TrimEnd('/'), "/", relativePath);
        if (this.fileExists.Invoke(path)) {
          return global::Microsoft.FSharp.Core.FSharpOption<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>.Some(new global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>(source, this.readFile.Invoke(path)));
        }
        return null;
      }
    }

    [global::System.Serializable] internal sealed class ReadGeminiFile : global::Microsoft.FSharp.Core.FSharpFunc<string, global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<string, string> readFile;

      public string geminiPath;

      [System.Diagnostics.DebuggerNonUserCodeAttribute] internal ReadGeminiFile(global::Microsoft.FSharp.Core.FSharpFunc<string, string> readFile, string geminiPath) {
        this.readFile = readFile;
        this.geminiPath = geminiPath;
      }

      public override global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string> Invoke(string fileName) {
        string path = this.geminiPath.TrimEnd('/') + "/" + fileName;
        return new global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>(global::Cyvivex.Types.AgentContextSource.GeminiConfig, this.readFile.Invoke(path));
      }
    }

    [global::System.Serializable] internal sealed class DetectLanguage : global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpOption<string>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] internal DetectLanguage() {
      }

      public override global::Microsoft.FSharp.Core.FSharpOption<string> Invoke(string fileName) {
        int dotIndex = fileName.LastIndexOf('.');
        if (dotIndex >= 0) {
          string extension = fileName.Substring(dotIndex).ToLowerInvariant();
          string result;
          if (global::Cyvivex.Types.KnownExtensions.languageMap.TryGetValue(extension, out result)) {
            return global::Microsoft.FSharp.Core.FSharpOption<string>.Some(result);
          }
          return null;
        }
        return null;
      }

      internal static readonly global::Cyvivex.ContextAwareness.DetectLanguage Instance;

      static DetectLanguage() {
        global::Cyvivex.ContextAwareness.DetectLanguage.Instance = new global::Cyvivex.ContextAwareness.DetectLanguage();
      }
    }

    [global::System.Serializable] internal sealed class DetectFrameworkMarker : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<string, string>, global::Microsoft.FSharp.Core.FSharpOption<string>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<string, bool> fileExists;

      public string workspaceRoot;

      [System.Diagnostics.DebuggerNonUserCodeAttribute] internal DetectFrameworkMarker(global::Microsoft.FSharp.Core.FSharpFunc<string, bool> fileExists, string workspaceRoot) {
        this.fileExists = fileExists;
        this.workspaceRoot = workspaceRoot;
      }

      public override global::Microsoft.FSharp.Core.FSharpOption<string> Invoke(global::System.Tuple<string, string> tupledArg) {
        string marker = tupledArg.Item1;
        string framework = tupledArg.Item2;
        if (this.fileExists.Invoke(string.Concat(this.workspaceRoot.TrimEnd('/'), "/", marker))) {
          return global::Microsoft.FSharp.Core.FSharpOption<string>.Some(framework);
        }
        return null;
      }
    }

    [global::System.Serializable] internal sealed class DetectDotnetProject : global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpOption<string>> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] internal DetectDotnetProject() {
      }

      public override global::Microsoft.FSharp.Core.FSharpOption<string> Invoke(string fileName) {
        string lower = fileName.ToLowerInvariant();
        if (lower.EndsWith(".fsproj") || lower.EndsWith(".csproj") || lower.EndsWith(".sln")) {
          return global::Microsoft.FSharp.Core.FSharpOption<string>.Some("dotnet");
        }
        return null;
      }

      internal static readonly global::Cyvivex.ContextAwareness.DetectDotnetProject Instance;

      static DetectDotnetProject() {
        global::Cyvivex.ContextAwareness.DetectDotnetProject.Instance = new global::Cyvivex.ContextAwareness.DetectDotnetProject();
      }
    }

    [global::System.Serializable] internal sealed class IsNonEmpty : global::Microsoft.FSharp.Core.FSharpFunc<string, bool> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] internal IsNonEmpty() {
      }

      public override bool Invoke(string s) {
        return s.Length > 0;
      }

      internal static readonly global::Cyvivex.ContextAwareness.IsNonEmpty Instance;

      static IsNonEmpty() {
        global::Cyvivex.ContextAwareness.IsNonEmpty.Instance = new global::Cyvivex.ContextAwareness.IsNonEmpty();
      }
    }

    [global::System.Serializable] internal sealed class TrimString : global::Microsoft.FSharp.Core.FSharpFunc<string, string> {
      [System.Diagnostics.DebuggerNonUserCodeAttribute] internal TrimString() {
      }

      public override string Invoke(string s) {
        return s.Trim();
      }

      internal static readonly global::Cyvivex.ContextAwareness.TrimString Instance;

      static TrimString() {
        global::Cyvivex.ContextAwareness.TrimString.Instance = new global::Cyvivex.ContextAwareness.TrimString();
      }
    }
  }
}

namespace Cyvivex.StartupCode {
  internal static class ContextAwareness {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] internal static readonly Microsoft.FSharp.Collections.FSharpList<System.Tuple<global::Cyvivex.Types.AgentContextSource, string>> conventionPaths;

    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] internal static readonly Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>> frameworkMarkers;

    static ContextAwareness() {
      global::Cyvivex.StartupCode.ContextAwareness.conventionPaths = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>(global::Cyvivex.Types.AgentContextSource.AgentsMd, "AGENTS.md"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>(global::Cyvivex.Types.AgentContextSource.ClaudeMd, "CLAUDE.md"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>.Cons(new global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>(global::Cyvivex.Types.AgentContextSource.CursorRules, ".cursorrules"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<global::Cyvivex.Types.AgentContextSource, string>>.Empty)));
      global::Cyvivex.StartupCode.ContextAwareness.frameworkMarkers = global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Cons(new global::System.Tuple<string, string>("package.json", "node"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Cons(new global::System.Tuple<string, string>("pyproject.toml", "python"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Cons(new global::System.Tuple<string, string>("requirements.txt", "python"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Cons(new global::System.Tuple<string, string>("Cargo.toml", "rust"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Cons(new global::System.Tuple<string, string>("go.mod", "go"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Cons(new global::System.Tuple<string, string>("pom.xml", "java"), global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string>>.Empty))))));
    }
  }
}
