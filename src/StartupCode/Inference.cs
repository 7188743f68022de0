/*
 * Holds fixed vocabularies of hedging, uncertainty, frustration and technical words, each kept
 * twice: once as an F# list built here by nested Cons calls and once as an F# set built from a
 * matching array on Cyvivex.Inference. The word fields and the regex are static readonly, so they
 * are set once by static initialization and never reassigned. A compiled regex for
 * marker-delimited code blocks sits beside the vocabularies.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Cyvivex;

namespace Cyvivex.StartupCode
{
    internal static class Inference
    {
        /// <summary>
        /// Cons prepends, so the list reads in the order written: "perhaps" is the head and "maybe"
        /// the last of ten single lowercase words.
        /// </summary>
        internal static readonly FSharpList<string> hedgeWordList = FSharpList<string>.Cons("perhaps", FSharpList<string>.Cons("might", FSharpList<string>.Cons("possibly", FSharpList<string>.Cons("think", FSharpList<string>.Cons("unclear", FSharpList<string>.Cons("sure", FSharpList<string>.Cons("approximately", FSharpList<string>.Cons("likely", FSharpList<string>.Cons("probably", FSharpList<string>.Cons("maybe", FSharpList<string>.Empty))))))))));

        /// <summary>
        /// Built from Cyvivex.Inference.hedgeWordArray, not from hedgeWordList above. Editing the list does
        /// not change this set. As an F# set it drops duplicates and keeps items sorted by ordinal
        /// string comparison.
        /// </summary>
        internal static readonly FSharpSet<string> hedgeWords =
            new FSharpSet<string>((IEnumerable<string>)Cyvivex.Inference.hedgeWordArray);

        /// <summary>
        /// Unlike the hedge list, this one holds the two-word entry "not sure" alongside "sure",
        /// plus "could"; ten entries, head "maybe".
        /// </summary>
        internal static readonly FSharpList<string> uncertaintyWordList = FSharpList<string>.Cons("maybe", FSharpList<string>.Cons("perhaps", FSharpList<string>.Cons("think", FSharpList<string>.Cons("sure", FSharpList<string>.Cons("possibly", FSharpList<string>.Cons("might", FSharpList<string>.Cons("could", FSharpList<string>.Cons("not sure", FSharpList<string>.Cons("probably", FSharpList<string>.Cons("likely", FSharpList<string>.Empty))))))))));

        /// <summary>
        /// Filled from uncertaintyWordArray, separate from uncertaintyWordList, so the two must be kept in step by
        /// hand.
        /// </summary>
        internal static readonly FSharpSet<string> uncertaintyWords =
            new FSharpSet<string>((IEnumerable<string>)Cyvivex.Inference.uncertaintyWordArray);

        /// <summary>
        /// Ten single lowercase words, head "broken"; as a list it keeps this written order and
        /// would keep duplicates, unlike the sets.
        /// </summary>
        internal static readonly FSharpList<string> frustrationWordList = FSharpList<string>.Cons("broken", FSharpList<string>.Cons("wrong", FSharpList<string>.Cons("stuck", FSharpList<string>.Cons("hate", FSharpList<string>.Cons("fail", FSharpList<string>.Cons("error", FSharpList<string>.Cons("bug", FSharpList<string>.Cons("crash", FSharpList<string>.Cons("terrible", FSharpList<string>.Cons("awful", FSharpList<string>.Empty))))))))));

        /// <summary>
        /// Filled from frustrationWordArray, independent of frustrationWordList.
        /// </summary>
        internal static readonly FSharpSet<string> frustrationWords =
            new FSharpSet<string>((IEnumerable<string>)Cyvivex.Inference.frustrationWordArray);

        /// <summary>
        /// Mixes protocol and infrastructure words with the two-word "load balancer" and with HTTP
        /// status codes stored as text ("503", "404" and so on), so any lookup compares strings,
        /// not numbers.
        /// </summary>
        internal static readonly FSharpList<string> technicalTermList = FSharpList<string>.Cons("api", FSharpList<string>.Cons("http", FSharpList<string>.Cons("tcp", FSharpList<string>.Cons("dns", FSharpList<string>.Cons("ssl", FSharpList<string>.Cons("tls", FSharpList<string>.Cons("oauth", FSharpList<string>.Cons("token", FSharpList<string>.Cons("endpoint", FSharpList<string>.Cons("header", FSharpList<string>.Cons("payload", FSharpList<string>.Cons("json", FSharpList<string>.Cons("xml", FSharpList<string>.Cons("database", FSharpList<string>.Cons("query", FSharpList<string>.Cons("index", FSharpList<string>.Cons("cache", FSharpList<string>.Cons("proxy", FSharpList<string>.Cons("server", FSharpList<string>.Cons("deployment", FSharpList<string>.Cons("container", FSharpList<string>.Cons("kubernetes", FSharpList<string>.Cons("docker", FSharpList<string>.Cons("pipeline", FSharpList<string>.Cons("latency", FSharpList<string>.Cons("throughput", FSharpList<string>.Cons("timeout", FSharpList<string>.Cons("retry", FSharpList<string>.Cons("circuit", FSharpList<string>.Cons("mutex", FSharpList<string>.Cons("deadlock", FSharpList<string>.Cons("thread", FSharpList<string>.Cons("async", FSharpList<string>.Cons("await", FSharpList<string>.Cons("regex", FSharpList<string>.Cons("hash", FSharpList<string>.Cons("encryption", FSharpList<string>.Cons("certificate", FSharpList<string>.Cons("cors", FSharpList<string>.Cons("load balancer", FSharpList<string>.Cons("microservice", FSharpList<string>.Cons("webhook", FSharpList<string>.Cons("socket", FSharpList<string>.Cons("503", FSharpList<string>.Cons("404", FSharpList<string>.Cons("500", FSharpList<string>.Cons("401", FSharpList<string>.Cons("403", FSharpList<string>.Cons("429", FSharpList<string>.Empty)))))))))))))))))))))))))))))))))))))))))))))))));

        /// <summary>
        /// Filled from technicalTermArray, not from technicalTermList.
        /// </summary>
        internal static readonly FSharpSet<string> technicalTerms =
            new FSharpSet<string>((IEnumerable<string>)Cyvivex.Inference.technicalTermArray);

        /// <summary>
        /// Group 1 captures a language name only when the optional code_lang marker follows
        /// code_start; otherwise it is unsuccessful. Group 2 lazily takes the body up to the first
        /// newline followed by code_end. For
        /// "&lt;|code_start|&gt;&lt;|code_lang|&gt;py\nx=1\n&lt;|code_end|&gt;", group 1 is "py"
        /// and group 2 is "x=1". An empty body needs two newlines in a row. A name such as "c++"
        /// fails the whole match, because \w+ stops before "+" where a newline is required.
        /// </summary>
        internal static readonly Regex codeBlockRegex = new Regex("<\\|code_start\\|>(?:<\\|code_lang\\|>(\\w+))?\\n([\\s\\S]*?)\\n<\\|code_end\\|>", RegexOptions.Compiled);

        /// <summary>
        /// A mutable static int that starts at zero and, unlike the other fields, is not readonly.
        /// </summary>
        internal static int initFlag;
    }
}
