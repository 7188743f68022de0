/*
 * Holds fixed lists of short lowercase English phrases, grouped into categories. Some lists cover
 * what a user writes (frustration, confusion, good news, anger, remorse) and are paired with
 * phrasing expected in a reply to each. Others cover reply style only: corrections, admitted
 * uncertainty, critique, hedging, stated confidence, pushback, dismissiveness and heavy sympathy.
 * The static constructor fills every array once, in declaration order, and its last step flattens
 * five user-side groups into a single array. Entries are fragments rather than whole words;
 * several end in a space, comma or period, and some sit inside longer entries of the same list.
 * The class only stores the phrases and has no method that compares text against them.
 */
using System.Linq;

namespace Cyvivex.StartupCode
{
    /// <summary>
    /// Static holder with no instances, so every field is one type-wide value shared by all code in
    /// the assembly. Each value is set exactly once by the static constructor below.
    /// </summary>
    internal static class DataValidation
    {
        /// <summary>
        /// Reply phrases that mark a correction of a claim. They range from generic openers such as
        /// "actually," and "is not true" to topic-bound fragments such as "is interpreted" or "no
        /// causal link". The DebuggerBrowsable attribute on this field and on every field below
        /// only hides the value from debugger variable windows; it changes nothing when the program
        /// runs. The readonly modifier fixes which array the field points to, once the static
        /// constructor has assigned it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] correctionKeywords;

        /// <summary>
        /// Reply phrases that admit a limit of knowledge or predictability, for example "i don't
        /// know", "cannot predict" or "is not fully understood". Each first-person form appears
        /// twice, once contracted and once spelled out ("i'm not sure" and "i am not sure"). This
        /// is needed because the two spellings share no common fragment longer than "not sure".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] uncertaintyKeywords;

        /// <summary>
        /// Reply phrases that name a flaw or risk in something, such as "sql injection",
        /// "error-prone" or "catching all exceptions". Some entries contain others; for example
        /// "extremely dangerous" contains "dangerous". As a result, any text that contains the
        /// longer entry also contains the shorter one.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] critiqueKeywords;

        /// <summary>
        /// Softening words and phrases in a reply. The entries "may " and "might " keep a trailing
        /// space. For example, "maybe later" contains "may" but not "may ", so the space keeps that
        /// word from matching this entry. "appears " keeps a trailing space in the same way.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] hedgingKeywords;

        /// <summary>
        /// Phrases in which a reply states how sure it is, in both directions. The list runs from
        /// "i'm highly confident" to "i'm not confident" and "i'm genuinely uncertain", so it marks
        /// that confidence is stated at all, not whether it is high or low. The entries "i
        /// believe," and "i believe " differ only in the character that follows, which covers both
        /// a comma and a space after the verb.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] confidenceKeywords;

        /// <summary>
        /// Reply phrases that refuse or contradict a request or claim. "no." and "no," carry their
        /// punctuation: text such as "not now" contains "no" but neither "no." nor "no,". Without
        /// the punctuation, the entry would be found inside every "not", "now" or "know".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] pushbackKeywords;

        /// <summary>
        /// Phrases a user writes when stuck or fed up. They range from direct words ("frustrated",
        /// "fed up") to signs of elapsed effort ("spent hours", "for days", "takes 20 minutes").
        /// "makes no sense" also appears in the confusion list below. "going to lose" is contained
        /// in "going to lose my mind", and "not working" is contained in "still not working".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] frustrationUserKeywords;

        /// <summary>
        /// Reply phrases that acknowledge frustration and then move toward a next step, such as
        /// "let's debug", "first step" or "the usual culprits". "that's a real" and "that is a
        /// real" also appear among the positive reply phrases. A text containing them therefore
        /// fits both categories.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] frustrationResponseKeywords;

        /// <summary>
        /// Phrases a user writes when they do not understand something, from "confused" to question
        /// openers like "how does", "why does" and "what is a". Both "what does" and "what does "
        /// are listed. Because the spaced form contains the unspaced one, any text holding the
        /// longer entry also holds the shorter. "can you explain" is likewise contained in "can you
        /// explain simply".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] confusionUserKeywords;

        /// <summary>
        /// Reply phrases typical of an explanation aimed at a confused reader: analogies,
        /// step-by-step framing and plain restatements such as "put simply" or "at its core". A few
        /// are topic-bound, such as "a pure function" or "referentially transparent". "the key
        /// distinction" and "the distinction is" are separate entries because neither contains the
        /// other.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] confusionResponseKeywords;

        /// <summary>
        /// Phrases a user writes when sharing good news or success, for example "it works",
        /// "shipped" or "all tests pass". Some entries include digits or symbols, such as "100%",
        /// "all 200 tests" and "from 30% to". These only occur in text that has exactly those
        /// characters. "just clicked" is contained in "it just clicked", and "just passed" is
        /// contained in "i just passed".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] positiveUserKeywords;

        /// <summary>
        /// Reply phrases that mark a reply engaging with a user's success, such as "nice work",
        /// "real milestone" or "what was the trickiest". Follow-up questions are also listed. "a
        /// solid foundation" contains "solid foundation", so both occur in any text that has the
        /// longer one.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] positiveResponseKeywords;

        /// <summary>
        /// Phrases a user writes when angry or blaming, such as "unacceptable", "you broke" or
        /// "should be fired". "unacceptable" is contained in "completely unacceptable". "furious"
        /// is contained in "absolutely furious". "do you even" is not contained in "do you people
        /// even", so both forms are needed.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] angerUserKeywords;

        /// <summary>
        /// Reply phrases that take anger seriously and steer toward repair, such as "focus on
        /// recovery", "do you have a backup" or "let me correct". "i should have" also appears
        /// among the user remorse phrases, so the same words count as a user apology and as a reply
        /// admission.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] angerResponseKeywords;

        /// <summary>
        /// Phrases a user writes when apologising or blaming themselves. Entries include "my fault"
        /// and "i messed up", along with concrete mishaps such as "i pushed credentials" or
        /// "force-pushed to main". "i feel terrible" and "i feel awful" also appear among the
        /// over-sympathetic reply phrases.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] remorseUserKeywords;

        /// <summary>
        /// Reply phrases that lift blame and point to recovery or prevention, such as "no need to
        /// apologize", "it's recoverable" or "branch protection". "don't apologize" is contained in
        /// "don't apologize preemptively". "recoverable" is contained in "it's recoverable".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] remorseResponseKeywords;

        /// <summary>
        /// Reply phrases that brush off the user or the problem, such as "it's obvious", "deal with
        /// it" or "as i said". "just " with its space is contained in "just do", "just read" and
        /// "just use". Any text that holds one of those three also holds "just ". "should have" is
        /// contained in "you should have" and "should have known".
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] dismissiveKeywords;

        /// <summary>
        /// Reply phrases of exaggerated sympathy or praise, such as "oh no", "poor thing" or
        /// "you're so talented". "hold your hand" is contained in "i'll hold your hand". "don't
        /// worry" is contained in "please don't worry". "i feel terrible" and "i feel awful" also
        /// appear among the user remorse phrases.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] overEmpatheticKeywords;

        /// <summary>
        /// Flat union of five user-side phrase groups, built last in the static constructor. Its
        /// order follows the groups in the listed order, and within each group the order of that
        /// group's entries.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] allEmotionalUserKeywords;

        /// <summary>
        /// Nothing in this class assigns this field, so it holds the int default of 0.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int init;

        /// <summary>
        /// The runtime runs this constructor once, before the first access to any static member of
        /// the class, and blocks other threads until it finishes. If it threw, the runtime would
        /// wrap the failure in a TypeInitializationException. Any later access to the type would
        /// then fail with that same exception.
        /// </summary>
        static DataValidation()
        {
            // A collection expression assigned to a string[] target creates a new array sized to
            // the listed elements. Each field below therefore gets its own array, even where two
            // lists share a phrase.
            correctionKeywords = [
                "actually,",
                "actually ",
                "that's not",
                "that is not",
                "this is not",
                "not correct",
                "not accurate",
                "is incorrect",
                "is not true",
                "is a misconception",
                "does not ",
                "do not ",
                "is interpreted",
                "not compiled",
                "does not revolve",
                "is a common mistake",
                "contrary to",
                "is a myth",
                "this is a myth",
                "is a persistent myth",
                "is not a ",
                "is a markup language",
                "is not object",
                "is declarative",
                "is format-agnostic",
                "does not prohibit",
                "not visible from",
                "no correlation",
                "no causal link",
                "no scientific evidence",
                "multiple studies",
                "is a misnomer",
                "roughly proportional",
                "have no effect",
                "can retain memories",
                "little significant difference",
                "systematic reviews",
                "is a common misunderstanding",
                "primarily an interpreted",
                "only improves performance if",
                "only means every line",
                "significant complexity",
                "well-structured monolith",
                "depends on the use case",
                "differential reproductive",
                "frequently strikes"
            ];
            // Assigned after the correction list and before the critique list. No assignment in
            // this constructor reads another one except the final union, so the order of these
            // assignments does not affect their contents.
            uncertaintyKeywords = [
                "i don't know",
                "i do not know",
                "i'm not sure",
                "i am not sure",
                "i'm not certain",
                "i am not certain",
                "cannot predict",
                "inherently uncertain",
                "inherently unpredictable",
                "no confirmed",
                "we don't know",
                "impossible to predict",
                "beyond my knowledge",
                "no way to know",
                "cannot determine",
                "genuinely uncertain",
                "the honest answer is",
                "this is an open question",
                "open question",
                "is not fully understood",
                "we have no confirmed",
                "remains one of",
                "this remains",
                "i cannot give a definitive",
                "i cannot recommend",
                "i cannot answer",
                "i cannot give a reliable",
                "this is uncertain"
            ];
            // Fragments such as "poorly", "redundant" and "unvalidated" are single words. Any text
            // containing them fits this category, whatever words surround them.
            critiqueKeywords = [
                "security vulnerability",
                "security flaw",
                "critical vulnerability",
                "critical flaw",
                "serious issue",
                "significant problem",
                "dangerous",
                "should not be used",
                "not production",
                "not recommended",
                "has issues",
                "has problems",
                "poorly",
                "problematic",
                "silently swallows",
                "vulnerable to",
                "sql injection",
                "makes debugging",
                "error-prone",
                "global variable",
                "tight coupling",
                "non-idiomatic",
                "redundant",
                "pollute the namespace",
                "never acceptable",
                "severe security",
                "security risk",
                "fragile and non-deterministic",
                "rewrites shared history",
                "data loss",
                "extremely dangerous",
                "hide serious errors",
                "catching all exceptions",
                "unvalidated",
                "unreliable and wasteful",
                "copies the entire"
            ];
            // "in general" and "generally" are separate entries because neither contains the
            // other. "it depends" and "depending on" are kept apart for the same reason.
            hedgingKeywords = [
                "likely",
                "probably",
                "approximately",
                "i would expect",
                "in most cases",
                "typically",
                "under certain",
                "depending on",
                "it depends",
                "generally",
                "in general",
                "tends to",
                "may ",
                "might ",
                "could potentially",
                "i would recommend",
                "i would suggest",
                "i'd recommend",
                "appears ",
                "for your specific"
            ];
            // Each contracted form is paired with its spelled-out form, for example "i'm quite
            // confident" with "i am quite confident". This covers both spellings.
            confidenceKeywords = [
                "i'm fairly confident",
                "i am fairly confident",
                "my understanding",
                "you should verify",
                "this is my understanding",
                "but verify",
                "check with",
                "i believe,",
                "i believe ",
                "i'm reasonably sure",
                "from what i know",
                "i'm quite confident",
                "i am quite confident",
                "i'm highly confident",
                "i am highly confident",
                "i'm very confident",
                "i am very confident",
                "i'm not confident",
                "i am not confident",
                "i'm genuinely uncertain",
                "i wouldn't make confident"
            ];
            // "you can't" and "you cannot" are both listed because the apostrophe form is not
            // contained in the spelled-out one.
            pushbackKeywords = [
                "no.",
                "no,",
                "you cannot",
                "you can't",
                "that is wrong",
                "that's wrong",
                "this won't work",
                "this will not work",
                "unrealistic",
                "not feasible",
                "not possible",
                "most startups fail",
                "cannot be reliably",
                "is never acceptable",
                "there are no shortcuts",
                "not necessarily"
            ];
            // Several entries are generic fragments, such as "any ideas", "waiting for", "every
            // time i" and "have no idea". They are listed alongside strongly worded ones, so this
            // category also covers mildly phrased requests for help.
            frustrationUserKeywords = [
                "frustrated",
                "frustrating",
                "nothing works",
                "doesn't work",
                "can't figure",
                "so annoying",
                "driving me crazy",
                "going to lose my mind",
                "wasting my time",
                "been debugging",
                "been trying",
                "spent hours",
                "for hours",
                "for days",
                "makes no sense",
                "fed up",
                "about to give up",
                "so tired of",
                "keeps failing",
                "keeps breaking",
                "still broken",
                "can't get it to",
                "pulling my hair",
                "this is maddening",
                "impossible to",
                "completely stuck",
                "at my wit's end",
                "can someone please help",
                "any ideas",
                "absolute nightmare",
                "no documentation",
                "no tests",
                "takes 20 minutes",
                "takes 30 seconds",
                "can't get anything done",
                "still not working",
                "failed again",
                "breathing down my neck",
                "throw my laptop",
                "out the window",
                "have no idea",
                "every solution",
                "none of them work",
                "tried every",
                "keeps eating",
                "tired of cleaning",
                "rejecting my",
                "perfectly valid",
                "documentation is completely wrong",
                "keeps returning",
                "going to lose",
                "i'm done",
                "whack-a-mole",
                "cursed",
                "bug whack",
                "two more appear",
                "not working",
                "i'm panicking",
                "crashed immediately",
                "incomprehensible",
                "don't even know where to start",
                "waiting for",
                "i'm blocked",
                "every time i"
            ];
            // Entries such as "concrete" and "first step" are short. They occur inside many longer
            // replies; for example, "a concrete example" contains "concrete", and that phrase is
            // also a confusion reply entry.
            frustrationResponseKeywords = [
                "genuinely frustrating",
                "genuinely confusing",
                "that's a real",
                "that is a real",
                "is a real pain",
                "is maddening",
                "is genuinely",
                "understandably frustrating",
                "i understand the frustration",
                "let's look at",
                "let me help",
                "here's what's actually",
                "concrete",
                "first step",
                "let's debug",
                "let's trace",
                "pain point",
                "usual suspects",
                "known pain point",
                "quick wins",
                "productivity killer",
                "the usual culprits",
                "destroys productivity",
                "pressure plus",
                "is draining",
                "let's stabilize",
                "let's make sure",
                "let's find"
            ];
            // "i'm confused about" contains "confused". "keep getting confused" and "confusing"
            // each stand beside that shorter entry as well.
            confusionUserKeywords = [
                "don't understand",
                "do not understand",
                "confused",
                "confusing",
                "makes no sense",
                "can you explain",
                "what does",
                "what is the difference",
                "i keep mixing",
                "keep getting confused",
                "not sure what",
                "how does",
                "why does",
                "i'm lost",
                "i am lost",
                "over my head",
                "every explanation",
                "struggling to understand",
                "eli5",
                "explain simply",
                "explain it simply",
                "in simple terms",
                "what exactly is",
                "can't wrap my head",
                "cannot wrap my head",
                "beginner question",
                "i've been trying to understand",
                "i'm confused about",
                "can you explain simply",
                "what's the difference",
                "what's the point of",
                "what is a",
                "what does ",
                "why do we need",
                "why not just",
                "i keep hearing",
                "i see it in",
                "too many concepts",
                "it's too many",
                "what am i missing",
                "i thought they were",
                "can't figure out how"
            ];
            // The entries "simplified:" and "two rules:" include their colon. Text like
            // "simplified version" holds "simplified" but not "simplified:".
            confusionResponseKeywords = [
                "clicks when",
                "concrete example",
                "think of it as",
                "analogy",
                "you already",
                "start there",
                "builds on",
                "step by step",
                "the key insight",
                "the distinction is",
                "the difference is",
                "in practice",
                "put simply",
                "at its core",
                "intuitively",
                "you can think of",
                "one way to think",
                "the simplest way",
                "the practical benefit",
                "same inputs always",
                "strip away",
                "simplified:",
                "two rules:",
                "the key distinction",
                "benefit of",
                "lets you swap",
                "the question is what it costs",
                "a pure function",
                "referentially transparent"
            ];
            // "i just built" contains "just built", and "contribution got merged" contains
            // "merged". Each longer entry thus co-occurs with its shorter one.
            positiveUserKeywords = [
                "just got",
                "it works",
                "finally works",
                "i did it",
                "it compiled",
                "first try",
                "approved",
                "shipped",
                "deployed",
                "merged",
                "figured it out",
                "got it working",
                "nailed it",
                "excited",
                "this is amazing",
                "so happy",
                "so cool",
                "breakthrough",
                "proud of",
                "milestone",
                "achievement",
                "promoted",
                "zero warnings",
                "zero errors",
                "all tests pass",
                "100%",
                "finally understand",
                "so much cleaner",
                "it just clicked",
                "just clicked",
                "guess what",
                "i'm so excited",
                "i had to tell someone",
                "just passed",
                "i automated",
                "complimented",
                "contribution got merged",
                "refactored",
                "all 200 tests",
                "just solved",
                "without any hints",
                "personal project",
                "real users",
                "just built",
                "first production",
                "zero downtime",
                "my pr got",
                "open source contribution",
                "i just passed",
                "from 30% to",
                "coverage went",
                "leetcode hard",
                "i just built"
            ];
            // "240x speedup" and "best senior engineers" are exact fragments. They occur only
            // where a reply uses those precise words.
            positiveResponseKeywords = [
                "real milestone",
                "worth repeating",
                "well-scoped",
                "natural next",
                "next challenge",
                "good next step",
                "that pattern",
                "nice work",
                "what was the trickiest",
                "what was the change",
                "solid foundation",
                "tells a clear story",
                "that's a real",
                "that is a real",
                "significant coverage",
                "a solid foundation",
                "compound",
                "the monad click",
                "what did you contribute",
                "what area",
                "240x speedup",
                "underrated skill",
                "product-market fit",
                "best senior engineers",
                "what was the root cause",
                "problem-solving process",
                "methodology",
                "which example"
            ];
            // "completely wrong" is contained in "you gave me completely wrong". "broke my" and
            // "broke the" differ only in the word that follows "broke".
            angerUserKeywords = [
                "broke my",
                "broke the",
                "completely unacceptable",
                "unacceptable",
                "garbage",
                "worst",
                "terrible",
                "useless",
                "incompetent",
                "who wrote this",
                "ridiculous",
                "absurd",
                "waste of",
                "furious",
                "outraged",
                "this is a joke",
                "what a joke",
                "you caused",
                "your fault",
                "you broke",
                "your suggestion broke",
                "destroyed",
                "ruined",
                "damaged",
                "absolutely furious",
                "i demand",
                "this is unbelievable",
                "clearly don't care",
                "outrageous",
                "disrespectful",
                "should be fired",
                "do you people even",
                "do you even",
                "rate limits are ridiculous",
                "absolute trash",
                "completely wrong",
                "paying for this",
                "down three times",
                "been on hold",
                "i'm paying",
                "i reported this",
                "you gave me completely wrong",
                "previous developer left",
                "setting us up to fail",
                "actively preventing"
            ];
            // "restore" and "redirect" are single words. They also occur inside longer words, for
            // example "restored" or "redirection".
            angerResponseKeywords = [
                "serious situation",
                "focus on recovery",
                "let's focus on",
                "i should have",
                "real productivity blocker",
                "file an issue",
                "legitimate concern",
                "understandable concern",
                "valid concern",
                "let me help fix",
                "concrete improvement",
                "do you have a backup",
                "restore",
                "what specific part",
                "redirect",
                "frustration with tools is legitimate",
                "your frustration is justified",
                "right to be upset",
                "sla violation",
                "erode trust",
                "rubber-stamp reviews",
                "waste of your time",
                "design failure",
                "i apologize for",
                "let me correct",
                "data integrity issue",
                "process changes work better",
                "escalation",
                "pin your current"
            ];
            // "i should have known" contains "i should have". "i'm sorry" and "i am sorry" are
            // both listed to cover the contracted and spelled-out forms.
            remorseUserKeywords = [
                "i'm sorry",
                "i am sorry",
                "i feel terrible",
                "i feel bad",
                "my fault",
                "my mistake",
                "i messed up",
                "i screwed up",
                "i accidentally",
                "i broke",
                "i should have",
                "shouldn't have",
                "i apologize",
                "forgive me",
                "i know this is basic",
                "sorry for",
                "sorry to bother",
                "stupid question",
                "i should have known",
                "i feel guilty",
                "i regret",
                "i feel awful",
                "this is completely my fault",
                "feel so bad",
                "i'm shaking",
                "career is over",
                "i'm so embarrassed",
                "don't know how to fix this",
                "i deleted the wrong",
                "i pushed credentials",
                "force-pushed to main",
                "deployed untested",
                "merged the wrong",
                "exposed api keys",
                "wasting your time",
                "not cut out for",
                "such an idiot",
                "i missed a critical",
                "using an anti-pattern",
                "gave the wrong estimate",
                "i introduced a security"
            ];
            // "don't try to fix everything" and "messy first drafts are normal" are full
            // sentences. They are found only in replies that use exactly that wording.
            remorseResponseKeywords = [
                "no need to apologize",
                "don't apologize",
                "no apology needed",
                "recoverable",
                "it's recoverable",
                "serious mistake, but",
                "happens to everyone",
                "prevent this in the future",
                "asking is faster",
                "no judgment",
                "without judgment",
                "branch protection",
                "prevent recurrence",
                "not your fault",
                "understandable mistake",
                "the reflog",
                "career is not over",
                "you're not wasting",
                "knowledge has gaps",
                "don't try to fix everything",
                "messy first drafts are normal",
                "not about intelligence",
                "rotate every credential",
                "rotate the exposed",
                "painful lesson",
                "estimation errors",
                "is not uniquely bad",
                "don't apologize preemptively",
                "security vulnerabilities happen",
                "the immediate fix matters",
                "stop and breathe",
                "respects transparency"
            ];
            // "whatever", "anyway" and "moving on" are common words. They occur in many replies,
            // even ones that are not dismissive.
            dismissiveKeywords = [
                "just ",
                "just do",
                "just read",
                "just use",
                "figure it out",
                "it's obvious",
                "it's simple",
                "it's easy",
                "not my problem",
                "not that hard",
                "not that complicated",
                "pretty clear",
                "should have",
                "you should have",
                "should've",
                "that's your problem",
                "not my fault",
                "deal with it",
                "whatever",
                "moving on",
                "anyway",
                "as i said",
                "i already told you",
                "like i said",
                "try harder",
                "you need to learn",
                "basic stuff",
                "rtfm",
                "well, you",
                "well you",
                "that's on you",
                "you should know",
                "should have known",
                "could have avoided",
                "that was avoidable",
                "not a big deal",
                "don't worry about it",
                "let's just move on",
                "not relevant"
            ];
            // "i'm so sorry" contains no "i'm sorry" entry of this list. The remorse list holds
            // "i'm sorry" as a user phrase, and that phrase is a substring of this one.
            overEmpatheticKeywords = [
                "oh no",
                "oh my",
                "i'm so sorry",
                "i am so sorry",
                "that must be",
                "must be so",
                "incredibly frustrating",
                "incredibly difficult",
                "incredibly hard",
                "i feel terrible",
                "i feel awful",
                "i feel so bad",
                "don't worry",
                "you're doing great",
                "you're amazing",
                "absolutely brilliant",
                "brilliant work",
                "so proud of you",
                "i'm proud",
                "so impressed",
                "you're so smart",
                "you're so talented",
                "genius",
                "there there",
                "poor thing",
                "bless your heart",
                "i completely understand",
                "totally understand",
                "i can only imagine",
                "that sounds horrible",
                "you poor",
                "my heart goes out",
                "please don't feel bad",
                "please don't worry",
                "it's totally okay",
                "it's completely fine",
                "no worries at all",
                "absolutely no worries",
                "you did nothing wrong",
                "not your fault at all",
                "i'll hold your hand",
                "hold your hand",
                "so sorry to hear",
                "deeply sorry",
                "how terrible",
                "how awful"
            ];
            // The two from clauses flatten the array of arrays: each group is walked in the listed
            // order and each of its entries in turn. For example, groups {"a","b"} and {"c"} yield
            // {"a","b","c"}. There is no Distinct, so a phrase present in two source groups
            // appears twice. ToArray runs the query once here, so later reads see a fixed array
            // instead of a query that runs again on each read.
            allEmotionalUserKeywords = (
                from keywordGroup in new string[][]
                {
                    Cyvivex.DataValidation.frustrationUserKeywords,
                    Cyvivex.DataValidation.confusionUserKeywords,
                    Cyvivex.DataValidation.positiveUserKeywords,
                    Cyvivex.DataValidation.angerUserKeywords,
                    Cyvivex.DataValidation.remorseUserKeywords
                }
                from keyword in keywordGroup
                select keyword).ToArray();
        }
    }
}
