/*
 * Provides ordering and hashing helpers for several record and union types held in Types, plus
 * NormType, a struct union with two cases. Most Compare methods check fields in a fixed order and
 * return the first nonzero result. Strings go through string.CompareOrdinal, and ints and bools
 * become -1, 0 or 1. A float reaches a comparer only when NaN defeats the three direct tests.
 * Lists, options and DateTimeOffset go through an IComparer. Each With variant takes the caller's
 * IComparer at the points where the plain method uses LanguagePrimitives.GenericComparer. The Hash
 * methods fold field hashes into a running int with one shift-and-add step, starting from 0 or
 * from the union case number.
 */
namespace Cyvivex {
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using ObservabilityConfig = global::Cyvivex.Observability.ObservabilityConfig;


public static partial class Types
{

    [Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
    [global::Microsoft.FSharp.Core.Struct]
    public partial struct NormType : global::System.IEquatable<NormType>, IStructuralEquatable, global::System.IComparable<NormType>, global::System.IComparable, IStructuralComparable
    {
        /// <summary>
        /// Case number set by the constructor: the getters below pass 0 for LayerNorm and 1 for
        /// RMSNorm.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _tag;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public static NormType LayerNorm
        {
            [global::Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return new NormType(0); }
        }

        /// <summary>
        /// True for any value whose Tag is 0, which includes every value obtained from LayerNorm.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsLayerNorm => Tag == 0;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public static NormType RMSNorm
        {
            [global::Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return new NormType(1); }
        }

        /// <summary>
        /// For values made by the two case getters, exactly one of IsLayerNorm and IsRMSNorm holds.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsRMSNorm => Tag == 1;

    }

    /// <summary>
    /// Orders CyvivexAgentCard by _version, _url, _skills, _supportedProtocols, then _authentication, and returns the first nonzero result.
    /// _name and _description are not compared.
    /// </summary>
    internal static int CompareAgentCardRest(CyvivexAgentCard @this, CyvivexAgentCard obj, Unit unitVar) {
        int num;
        // Only the two list comparisons below read genericComparer. The string keys never consult
        // it.
        IComparer genericComparer = LanguagePrimitives.GenericComparer;
        // CompareOrdinal compares UTF-16 code units and may return any negative or positive
        // number, not just -1 or 1, so callers must test only the sign. A null version sorts
        // before any non-null one, and two nulls tie.
        num = string.CompareOrdinal(@this._version, obj._version);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            genericComparer = LanguagePrimitives.GenericComparer;
            // Reached only when both versions match ordinally. A URL difference then settles the
            // order before the skill lists are examined.
            int num2 = string.CompareOrdinal(@this._url, obj._url);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                genericComparer = LanguagePrimitives.GenericComparer;
                int num3;
                FSharpList<AgentSkill> flag = @this._skills;
                FSharpList<AgentSkill> flag2 = obj._skills;
                // Lists compare element by element through genericComparer, each AgentSkill by its
                // own comparison. When one list is a prefix of the other, the shorter sorts first.
                num3 = flag.CompareTo(flag2, genericComparer);
                if (num3 < 0) {
                    return num3;
                }
                else if (num3 > 0) {
                    return num3;
                }
                else {
                    genericComparer = LanguagePrimitives.GenericComparer;
                    int num4;
                    FSharpList<string> flag3 = @this._supportedProtocols;
                    FSharpList<string> flag4 = obj._supportedProtocols;
                    // Protocol strings inside the lists go through F# generic comparison, which
                    // orders strings ordinally, matching the direct string keys above.
                    num4 = flag3.CompareTo(flag4, genericComparer);
                    if (num4 < 0) {
                        return num4;
                    }
                    else if (num4 > 0) {
                        return num4;
                    }
                    else {
                        // None sorts before Some. Two Some values compare their AuthRequirement
                        // payloads with the generic comparer.
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<AuthRequirement>>(LanguagePrimitives.GenericComparer, @this._authentication, obj._authentication);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same field order as CompareAgentCardRest, but the lists and the option use the caller's comparer. Strings
    /// stay ordinal whatever comp is.
    /// </summary>
    internal static int CompareAgentCardRestWith(IComparer comp, CyvivexAgentCard @this, CyvivexAgentCard objTemp, Unit unitVar) {
        // Same ordinal rule as the plain version. comp plays no part here, so even a comparer that
        // ignores case still sees "A" and "a" as different versions.
        int num = string.CompareOrdinal(@this._version, objTemp._version);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            int num2 = string.CompareOrdinal(@this._url, objTemp._url);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                int num3;
                FSharpList<AgentSkill> flag = @this._skills;
                FSharpList<AgentSkill> flag2 = objTemp._skills;
                // comp is handed to the list, so it reaches each AgentSkill comparison. Results
                // can differ from CompareAgentCardRest only from this key onward.
                num3 = flag.CompareTo(flag2, comp);
                if (num3 < 0) {
                    return num3;
                }
                else if (num3 > 0) {
                    return num3;
                }
                else {
                    int num4;
                    FSharpList<string> flag3 = @this._supportedProtocols;
                    FSharpList<string> flag4 = objTemp._supportedProtocols;
                    // The protocol lists get comp, while the version and URL stay on
                    // CompareOrdinal.
                    num4 = flag3.CompareTo(flag4, comp);
                    if (num4 < 0) {
                        return num4;
                    }
                    else if (num4 > 0) {
                        return num4;
                    }
                    else {
                        // Final key: comp reaches the AuthRequirement payloads when both options
                        // are Some.
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<AuthRequirement>>(comp, @this._authentication, objTemp._authentication);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hashes a CyvivexAgentCard from all seven fields, last field first: _authentication, _supportedProtocols, _skills, _url, _version,
    /// _description, _name. Each step is num = -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2))
    /// in wrapping int arithmetic, so changing the step order changes every hash. CompareAgentCardRest and CompareAgentCardRestWith never
    /// compare _name or _description, so two cards that differ only there compare as 0 but usually hash
    /// differently.
    /// </summary>
    internal static int HashAgentCard(IEqualityComparer comp, CyvivexAgentCard @this, Unit unitVar) {
        int num = 0;
        // comp hashes the option, so the caller's comparer decides how the AuthRequirement payload
        // contributes to the first step.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<AuthRequirement>>(comp, @this._authentication) + ((num <<6) + (num >> (int)(2u))));
        // Worked step: if the authentication hash is 0, the first step leaves num at -1640531527.
        // Here (num << 6) wraps to -1914802624 and (num >> 2) is -410132882. Their sum wraps to
        // 1970031790, so num becomes 329500263 plus the protocol list hash.
        num = -1640531527 + (@this._supportedProtocols.GetHashCode(comp) + ((num <<6) + (num >> (int)(2u))));
        // The skills list also hashes through comp, which reaches each AgentSkill with the same
        // comparer.
        num = -1640531527 + (@this._skills.GetHashCode(comp) + ((num <<6) + (num >> (int)(2u))));
        int h1 = -1640531527;
        // The string fields bypass comp and use string.GetHashCode directly. A null string
        // contributes 0, the same as a string whose hash happens to be 0.
        string value = @this._url;
        int num2;
        if (value == null) {
            num2 = 0;
        }
        else {
            num2 = (value).GetHashCode();
        }
        // >> on an int is an arithmetic shift, so a negative running value stays negative after
        // the right shift and feeds its sign bits back in.
        num = h1 + (num2 + ((num <<6) + (num >> (int)(2u))));
        int h2 = -1640531527;
        value = @this._version;
        int num3;
        if (value == null) {
            num3 = 0;
        }
        else {
            num3 = (value).GetHashCode();
        }
        num = h2 + (num3 + ((num <<6) + (num >> (int)(2u))));
        int h3 = -1640531527;
        value = @this._description;
        int num4;
        if (value == null) {
            num4 = 0;
        }
        else {
            num4 = (value).GetHashCode();
        }
        num = h3 + (num4 + ((num <<6) + (num >> (int)(2u))));
        int h4 = -1640531527;
        value = @this._name;
        int num5;
        if (value == null) {
            num5 = 0;
        }
        else {
            num5 = (value).GetHashCode();
        }
        num = h4 + (num5 + ((num <<6) + (num >> (int)(2u))));
        return num;
    }

    /// <summary>
    /// Orders ModelProvider first by case number, then within a case by that case's strings
    /// ordinally: Local (0), then OpenAICompatible (1), then Anthropic (2), then Custom (3). Both
    /// arguments must be non-null, since Tag is read from each. Example: Local against Anthropic
    /// returns 0 - 2 = -2 without looking at any string. No IComparer takes part. The
    /// genericComparer locals in the branches are never read.
    /// </summary>
    internal static int CompareModelProviders(ModelProvider @this, ModelProvider obj, Unit unitVar) {
        int tag = @this.Tag;
        int tag2 = obj.Tag;
        // Only same-case values reach the switch, so each pair of casts below matches the runtime
        // type of both sides.
        if (tag == tag2) {
            switch (@this.Tag) {
                case 1: {
                        ModelProvider.OpenAICompatible openAICompatible = (ModelProvider.OpenAICompatible)@this;
                        ModelProvider.OpenAICompatible openAICompatible2 = (ModelProvider.OpenAICompatible)obj;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        // The endpoint is the primary key for this case. The API key breaks ties,
                        // so two providers sharing an endpoint but holding different keys are
                        // still ordered rather than equal.
                        int num = string.CompareOrdinal(openAICompatible._endpoint, openAICompatible2._endpoint);
                        if (num < 0) {
                            return num;
                        }
                        else if (num > 0) {
                            return num;
                        }
                        else {
                            genericComparer = LanguagePrimitives.GenericComparer;
                            return string.CompareOrdinal(openAICompatible._apiKey, openAICompatible2._apiKey);
                        }
                    }
                case 2: {
                        ModelProvider.Anthropic anthropic = (ModelProvider.Anthropic)@this;
                        ModelProvider.Anthropic anthropic2 = (ModelProvider.Anthropic)obj;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        // Only the API key is compared, so two Anthropic values with equal keys
                        // compare 0.
                        return string.CompareOrdinal(anthropic._apiKey, anthropic2._apiKey);
                    }
                case 3: {
                        ModelProvider.Custom custom = (ModelProvider.Custom)@this;
                        ModelProvider.Custom custom2 = (ModelProvider.Custom)obj;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        return string.CompareOrdinal(custom._providerId, custom2._providerId);
                    }
                // The default branch covers tag 0 and any tag outside 1 to 3. The casts require
                // such values to be Local.
                default: {
                        ModelProvider.Local local = (ModelProvider.Local)@this;
                        ModelProvider.Local local2 = (ModelProvider.Local)obj;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        return string.CompareOrdinal(local._checkpointPath, local2._checkpointPath);
                    }
            }
        }
        // Different cases give the raw tag difference, for example 3 - 1 = 2 for Custom against
        // OpenAICompatible. Only the sign carries meaning.
        return tag - tag2;
    }

    /// <summary>
    /// Same ordering as CompareModelProviders. obj is only checked for null and objTemp supplies the fields. No
    /// IComparer takes part, and strings always compare ordinally.
    /// </summary>
    internal static int CompareModelProviderObject(ModelProvider @this, object obj, ModelProvider objTemp, Unit unitVar) {
        // The cast throws InvalidCastException when obj is a non-null object of another type. A
        // null obj passes the cast and goes to the final return.
        if ((ModelProvider)obj != null) {
            int tag = @this.Tag;
            int tag2 = objTemp.Tag;
            // From here the steps mirror CompareModelProviders, reading the other side's fields
            // from objTemp.
            if (tag == tag2) {
                switch (@this.Tag) {
                    case 1: {
                            ModelProvider.OpenAICompatible openAICompatible = (ModelProvider.OpenAICompatible)@this;
                            ModelProvider.OpenAICompatible openAICompatible2 = (ModelProvider.OpenAICompatible)objTemp;
                            int num = string.CompareOrdinal(openAICompatible._endpoint, openAICompatible2._endpoint);
                            if (num < 0) {
                                return num;
                            }
                            else if (num > 0) {
                                return num;
                            }
                            else {
                                return string.CompareOrdinal(openAICompatible._apiKey, openAICompatible2._apiKey);
                            }
                        }
                    case 2: {
                            ModelProvider.Anthropic anthropic = (ModelProvider.Anthropic)@this;
                            ModelProvider.Anthropic anthropic2 = (ModelProvider.Anthropic)objTemp;
                            return string.CompareOrdinal(anthropic._apiKey, anthropic2._apiKey);
                        }
                    case 3: {
                            ModelProvider.Custom custom = (ModelProvider.Custom)@this;
                            ModelProvider.Custom custom2 = (ModelProvider.Custom)objTemp;
                            return string.CompareOrdinal(custom._providerId, custom2._providerId);
                        }
                    default: {
                            ModelProvider.Local local = (ModelProvider.Local)@this;
                            ModelProvider.Local local2 = (ModelProvider.Local)objTemp;
                            return string.CompareOrdinal(local._checkpointPath, local2._checkpointPath);
                        }
                }
            }
            return tag - tag2;
        }
        // A null obj ranks below every ModelProvider, so this value sorts after it.
        return 1;
    }

    /// <summary>
    /// Hashes a ModelProvider from its case number and that case's strings, with no comparer
    /// involved. The running value starts at the case number instead of 0, so the same text under
    /// two cases hashes differently. Strings use their own GetHashCode, and null gives 0. Example:
    /// an Anthropic value with a null key gives -1640531527 + (0 + (2 &lt;&lt; 6) + (2 &gt;&gt; 2))
    /// = -1640531527 + 128 = -1640531399, while a Local value with a null path gives -1640531527.
    /// </summary>
    internal static int HashModelProvider(ModelProvider @this, Unit unitVar) {
        int num = 0;
        int num2;
        switch (@this.Tag) {
            // Case 0 and any tag outside 1 to 3 share this branch and are cast to Local.
            case 0:
            default: {
                ModelProvider.Local local = (ModelProvider.Local)@this;
                // With the seed at 0, the mixing step adds nothing before the path hash, so this
                // case's result is the constant plus the path hash.
                num = 0;
                int h = -1640531527;
                string value = local._checkpointPath;
                int num3;
                if (value == null) {
                    num3 = 0;
                }
                else {
                    num3 = (value).GetHashCode();
                }
                num = h + (num3 + ((num <<6) + (num >> (int)(2u))));
                num2 = num;
                break;
            }
            case 1: {
                ModelProvider.OpenAICompatible openAICompatible = (ModelProvider.OpenAICompatible)@this;
                // The API key is mixed in before the endpoint, the reverse of the order CompareModelProviders
                // compares them in. The order changes the value here, not which fields count.
                num = 1;
                int h = -1640531527;
                string value = openAICompatible._apiKey;
                int num3;
                if (value == null) {
                    num3 = 0;
                }
                else {
                    num3 = (value).GetHashCode();
                }
                num = h + (num3 + ((num <<6) + (num >> (int)(2u))));
                int h2 = -1640531527;
                value = openAICompatible._endpoint;
                int num4;
                if (value == null) {
                    num4 = 0;
                }
                else {
                    num4 = (value).GetHashCode();
                }
                num = h2 + (num4 + ((num <<6) + (num >> (int)(2u))));
                num2 = num;
                break;
            }
            case 2: {
                ModelProvider.Anthropic anthropic = (ModelProvider.Anthropic)@this;
                num = 2;
                int h = -1640531527;
                // Anthropic hashes only _apiKey, the one field CompareModelProviders compares for
                // this case.
                string value = anthropic._apiKey;
                int num3;
                if (value == null) {
                    num3 = 0;
                }
                else {
                    num3 = (value).GetHashCode();
                }
                num = h + (num3 + ((num <<6) + (num >> (int)(2u))));
                num2 = num;
                break;
            }
            case 3: {
                ModelProvider.Custom custom = (ModelProvider.Custom)@this;
                num = 3;
                int h = -1640531527;
                // Custom hashes only _providerId, matching the single field CompareModelProviders
                // compares for this case.
                string value = custom._providerId;
                int num3;
                if (value == null) {
                    num3 = 0;
                }
                else {
                    num3 = (value).GetHashCode();
                }
                num = h + (num3 + ((num <<6) + (num >> (int)(2u))));
                num2 = num;
                break;
            }
        }
        return num2;
    }

    /// <summary>
    /// Orders SearchResult by _title, _url and _snippet ordinally, then by the float _score.
    /// </summary>
    internal static int CompareSearchResults(SearchResult @this, SearchResult obj, Unit unitVar) {
        int num;
        // genericComparer is read only in the NaN branch at the end. The three string keys use
        // CompareOrdinal and ignore it.
        IComparer genericComparer = LanguagePrimitives.GenericComparer;
        // Because the title is compared first, two results are ordered by _score only when title,
        // URL and snippet all match ordinally.
        num = string.CompareOrdinal(@this._title, obj._title);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            genericComparer = LanguagePrimitives.GenericComparer;
            int num2 = string.CompareOrdinal(@this._url, obj._url);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                genericComparer = LanguagePrimitives.GenericComparer;
                int num3 = string.CompareOrdinal(@this._snippet, obj._snippet);
                if (num3 < 0) {
                    return num3;
                }
                else if (num3 > 0) {
                    return num3;
                }
                else {
                    genericComparer = LanguagePrimitives.GenericComparer;
                    float num4;
                    float num5;
                    num4 = @this._score;
                    num5 = obj._score;
                    // The float tests give exactly -1, 1 or 0. -0.0 and 0.0 compare equal here.
                    if (num4 < num5) {
                        return -1;
                    }
                    else if (num4 > num5) {
                        return 1;
                    }
                    else if (num4 == num5) {
                        return 0;
                    }
                    else {
                        // Reached only when either score is NaN, because every pair of non-NaN
                        // floats satisfies one of the three tests above. The generic comparer then
                        // settles the order.
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(genericComparer, num4, num5);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same order as CompareSearchResults. The caller's comparer is used only when _score is NaN.
    /// </summary>
    internal static int CompareSearchResultsWith(IComparer comp, SearchResult @this, SearchResult objTemp, Unit unitVar) {
        // String keys stay ordinal here too, so comp cannot change how titles, URLs or snippets
        // are ordered.
        int num = string.CompareOrdinal(@this._title, objTemp._title);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            int num2 = string.CompareOrdinal(@this._url, objTemp._url);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                int num3 = string.CompareOrdinal(@this._snippet, objTemp._snippet);
                if (num3 < 0) {
                    return num3;
                }
                else if (num3 > 0) {
                    return num3;
                }
                else {
                    float num4;
                    float num5;
                    // Example: scores 0.5 and 0.75 return -1 at the first test, and comp is not
                    // called.
                    num4 = @this._score;
                    num5 = objTemp._score;
                    if (num4 < num5) {
                        return -1;
                    }
                    else if (num4 > num5) {
                        return 1;
                    }
                    else if (num4 == num5) {
                        return 0;
                    }
                    else {
                        // Reached only for NaN. Unlike CompareSearchResults, the caller's comparer decides here.
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, num4, num5);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Orders AgentLoopResult by iterations, totalResultsRetrieved, earlyTermination, then the value option verification through the generic
    /// comparer.
    /// </summary>
    internal static int CompareAgentLoopResultRest(AgentLoopResult @this, AgentLoopResult obj, Unit unitVar) {
        int num;
        IComparer genericComparer = LanguagePrimitives.GenericComparer;
        int num2;
        int num3;
        num2 = @this.iterations;
        num3 = obj.iterations;
        // Subtracting the two bool-derived values gives exactly -1, 0 or 1 and avoids the overflow
        // a plain num2 - num3 could hit. For example, 3 iterations against 7 gives 0 - 1 = -1.
        num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            genericComparer = LanguagePrimitives.GenericComparer;
            num3 = @this.totalResultsRetrieved;
            int num4 = obj.totalResultsRetrieved;
            // totalResultsRetrieved matters only when the iteration counts match. The variables
            // are reused, so num3 now holds this side's count.
            num2 = ((num3 > num4) ? 1 : 0) - ((num3 < num4) ? 1 : 0);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                genericComparer = LanguagePrimitives.GenericComparer;
                bool flag;
                bool flag2;
                flag = @this.earlyTermination;
                flag2 = obj.earlyTermination;
                // false converts to 0 and true to 1, so a result with earlyTermination set sorts
                // after one without it: true against false gives 1 - 0 = 1.
                num3 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
                if (num3 < 0) {
                    return num3;
                }
                else if (num3 > 0) {
                    return num3;
                }
                else {
                    genericComparer = LanguagePrimitives.GenericComparer;
                    FSharpValueOption<AgentVerification> fSharpValueOption = @this.verification;
                    FSharpValueOption<AgentVerification> fSharpValueOption2 = obj.verification;
                    // verification is a struct option. ValueNone sorts before ValueSome, and two
                    // ValueSome payloads compare as AgentVerification values under the generic
                    // comparer.
                    return fSharpValueOption.CompareTo(fSharpValueOption2, genericComparer);
                }
            }
        }
    }

    /// <summary>
    /// Same field order as CompareAgentLoopResultRest, with an extra argument n. A positive n is
    /// returned unchanged without reading either value. Zero or a negative n leads to the full
    /// field comparison, whose result is returned instead of n. The final verification key goes
    /// through comp. Example: n = 2 returns 2. n = -1 with equal iterations, counts and flags
    /// returns the verification comparison.
    /// </summary>
    internal static int CompareAgentLoopResultRestWith(IComparer comp, AgentLoopResult @this, AgentLoopResult objTemp, int n, Unit unitVar) {
        if (n > 0) {
            return n;
        }
        else {
            int num;
            int num2;
            int num3;
            num2 = @this.iterations;
            num3 = objTemp.iterations;
            // Same -1, 0 or 1 reduction as in the plain version. Example: 7 iterations against 3
            // gives 1 - 0 = 1.
            num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
            if (num < 0) {
                return num;
            }
            else if (num > 0) {
                return num;
            }
            else {
                num3 = @this.totalResultsRetrieved;
                int num4 = objTemp.totalResultsRetrieved;
                num2 = ((num3 > num4) ? 1 : 0) - ((num3 < num4) ? 1 : 0);
                if (num2 < 0) {
                    return num2;
                }
                else if (num2 > 0) {
                    return num2;
                }
                else {
                    bool flag;
                    bool flag2;
                    flag = @this.earlyTermination;
                    flag2 = objTemp.earlyTermination;
                    num3 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
                    if (num3 < 0) {
                        return num3;
                    }
                    else if (num3 > 0) {
                        return num3;
                    }
                    else {
                        FSharpValueOption<AgentVerification> fSharpValueOption = @this.verification;
                        FSharpValueOption<AgentVerification> fSharpValueOption2 = objTemp.verification;
                        // comp reaches the AgentVerification payloads only when both sides are
                        // ValueSome.
                        return fSharpValueOption.CompareTo(fSharpValueOption2, comp);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Orders RewardStats by _name, _count, _mean, and leaves any remaining tie to CompareRewardStatsRest.
    /// </summary>
    internal static int CompareRewardStats(RewardStats @this, RewardStats obj, Unit unitVar) {
        int num;
        IComparer genericComparer = LanguagePrimitives.GenericComparer;
        // Name sorts first, so statistics under different names never compare counts or means. A
        // null name sorts before every non-null name.
        num = string.CompareOrdinal(@this._name, obj._name);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            genericComparer = LanguagePrimitives.GenericComparer;
            int num2;
            int num3;
            num2 = @this._count;
            num3 = obj._count;
            // Reduces the counts to -1, 0 or 1 and reuses num2 to hold the result. For example, 10
            // against 4 gives 1 - 0 = 1.
            num2 = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                genericComparer = LanguagePrimitives.GenericComparer;
                float num4;
                float num5;
                num4 = @this._mean;
                num5 = obj._mean;
                // Example: means 0.25 and 0.5 give -1 here. -0.0 against 0.0 reaches the equality
                // test and ties.
                if (num4 < num5) {
                    num2 = -1;
                }
                else if (num4 > num5) {
                    num2 = 1;
                }
                else if (num4 == num5) {
                    num2 = 0;
                }
                else {
                    // Reached only when _mean is NaN on either side.
                    num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(genericComparer, num4, num5);
                }
                // One sign test covers every outcome of the mean comparison before a tie moves on.
                if (num2 < 0) {
                    return num2;
                }
                else if (num2 > 0) {
                    return num2;
                }
                else {
                    // Only a full tie on name, count and mean reaches CompareRewardStatsRest.
                    return CompareRewardStatsRest(@this, obj, null);
                }
            }
        }
    }

    /// <summary>
    /// Same order as CompareRewardStats, with the caller's comparer for NaN and for CompareRewardStatsRestWith.
    /// </summary>
    internal static int CompareRewardStatsWith(IComparer comp, RewardStats @this, RewardStats objTemp, Unit unitVar) {
        // Name and count compare exactly as in CompareRewardStats, and comp has no effect on them.
        int num = string.CompareOrdinal(@this._name, objTemp._name);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            int num2;
            int num3;
            num2 = @this._count;
            num3 = objTemp._count;
            num2 = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                float num4;
                float num5;
                num4 = @this._mean;
                num5 = objTemp._mean;
                if (num4 < num5) {
                    num2 = -1;
                }
                else if (num4 > num5) {
                    num2 = 1;
                }
                else if (num4 == num5) {
                    num2 = 0;
                }
                else {
                    // Reached only when a mean is NaN. comp decides their order here.
                    num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, num4, num5);
                }
                if (num2 < 0) {
                    return num2;
                }
                else if (num2 > 0) {
                    return num2;
                }
                else {
                    // comp is passed on so the remaining fields are compared with the same
                    // comparer.
                    return CompareRewardStatsRestWith(comp, @this, objTemp, null);
                }
            }
        }
    }

    /// <summary>
    /// Orders ObservabilityConfig by otlpEndpointKey, logLevelKey, traceBlocksKey, traceStepsKey, then the optional string metricsFilePathKey.
    /// </summary>
    internal static int CompareObservabilityConfigs(ObservabilityConfig @this, ObservabilityConfig obj, Unit unitVar) {
        int num;
        IComparer genericComparer = LanguagePrimitives.GenericComparer;
        // The endpoint string is the primary key, compared ordinally. A null endpoint sorts before
        // any non-null one.
        num = string.CompareOrdinal(@this.otlpEndpointKey, obj.otlpEndpointKey);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            genericComparer = LanguagePrimitives.GenericComparer;
            int num2;
            int num3;
            // The cast orders logLevelKey by its underlying number, not by its name.
            num2 = (int)@this.logLevelKey;
            num3 = (int)obj.logLevelKey;
            // Reduced to -1, 0 or 1. For example, levels 2 and 4 give 0 - 1 = -1.
            num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
            if (num < 0) {
                return num;
            }
            else if (num > 0) {
                return num;
            }
            else {
                genericComparer = LanguagePrimitives.GenericComparer;
                bool flag;
                bool flag2;
                flag = @this.traceBlocksKey;
                flag2 = obj.traceBlocksKey;
                // false sorts before true: false against true gives 0 - 1 = -1.
                num2 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
                if (num2 < 0) {
                    return num2;
                }
                else if (num2 > 0) {
                    return num2;
                }
                else {
                    genericComparer = LanguagePrimitives.GenericComparer;
                    flag = @this.traceStepsKey;
                    flag2 = obj.traceStepsKey;
                    // traceStepsKey decides only when the endpoint, log level and traceBlocksKey
                    // all match.
                    num3 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
                    if (num3 < 0) {
                        return num3;
                    }
                    else if (num3 > 0) {
                        return num3;
                    }
                    else {
                        // None sorts before Some. Two Some paths compare their strings ordinally
                        // under F# generic comparison.
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, @this.metricsFilePathKey, obj.metricsFilePathKey);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same order as CompareObservabilityConfigs, with comp used only for the optional metricsFilePathKey.
    /// </summary>
    internal static int CompareObservabilityConfigsWith(IComparer comp, ObservabilityConfig @this, ObservabilityConfig objTemp, Unit unitVar) {
        // Up to the last key this matches CompareObservabilityConfigs step for step, with no
        // comparer involved.
        int num = string.CompareOrdinal(@this.otlpEndpointKey, objTemp.otlpEndpointKey);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            int num2;
            int num3;
            // logLevelKey is again ordered by its underlying number. num2 is reused for the -1, 0
            // or 1 result.
            num2 = (int)@this.logLevelKey;
            num3 = (int)objTemp.logLevelKey;
            num2 = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                bool flag;
                bool flag2;
                flag = @this.traceBlocksKey;
                flag2 = objTemp.traceBlocksKey;
                num2 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
                if (num2 < 0) {
                    return num2;
                }
                else if (num2 > 0) {
                    return num2;
                }
                else {
                    flag = @this.traceStepsKey;
                    flag2 = objTemp.traceStepsKey;
                    num3 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
                    if (num3 < 0) {
                        return num3;
                    }
                    else if (num3 > 0) {
                        return num3;
                    }
                    else {
                        // comp is used only for this final option key.
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, @this.metricsFilePathKey, objTemp.metricsFilePathKey);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hashes QFormerConfig: the float _dropout goes through comp, then the int fields from _outputDim down to
    /// _numQueries enter as their own values. A field holding 0 adds nothing but the mixing step.
    /// </summary>
    internal static int HashQFormerConfig(IEqualityComparer comp, QFormerConfig @this, Unit unitVar) {
        int num = 0;
        // Hashing the float through comp lets the caller's comparer decide the dropout
        // contribution.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this._dropout) + ((num <<6) + (num >> (int)(2u))));
        // Int fields are added raw, without their own hash call, so their place in the chain
        // matters. Exchanging two unequal field values changes the number of shift steps each one
        // passes through, and with it the result. Example: with d as num after the dropout step,
        // this step yields -1640531527 + _outputDim + (d << 6) + (d >> 2), wrapping.
        num = -1640531527 + (@this._outputDim + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this._visionInputDim + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this._feedForwardDim + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this._numHeads + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this._numLayers + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this._queryDim + ((num <<6) + (num >> (int)(2u))));
        // _numQueries is mixed last and passes through no further shift steps, so a change of 1
        // here changes the result by exactly 1.
        num = -1640531527 + (@this._numQueries + ((num <<6) + (num >> (int)(2u))));
        return num;
    }

    /// <summary>
    /// Hashes PerceiverConfig the same way: dropout through comp, then the ints outputDim down to numLatents as
    /// their own values.
    /// </summary>
    internal static int HashPerceiverConfig(IEqualityComparer comp, PerceiverConfig @this, Unit unitVar) {
        int num = 0;
        // As in HashQFormerConfig, only the float goes through comp. The ints that follow add raw.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.dropout) + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.outputDim + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.visionInputDim + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.numHeads + ((num <<6) + (num >> (int)(2u))));
        // The self-attention and cross-attention counts sit at neighbouring steps, so exchanging
        // two unequal values between them changes the hash.
        num = -1640531527 + (@this.numSelfAttentionLayers + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.numCrossAttentionLayers + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.latentDim + ((num <<6) + (num >> (int)(2u))));
        // Last step: numLatents enters unshifted, so it alters the final value by its own amount.
        num = -1640531527 + (@this.numLatents + ((num <<6) + (num >> (int)(2u))));
        return num;
    }

    /// <summary>
    /// Hashes VisionConfig: the optional bridge goes through comp and useClsToken enters as 0 or 1. The ints
    /// numChannels down to imageSize follow as their own values.
    /// </summary>
    internal static int HashVisionConfig(IEqualityComparer comp, VisionConfig @this, Unit unitVar) {
        int num = 0;
        // The bridge option is the only field hashed through comp. A Some value brings the
        // VisionBridgeConfig hash into the chain under that comparer.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<VisionBridgeConfig>>(comp, @this.bridge) + ((num <<6) + (num >> (int)(2u))));
        // The bool adds 1 or 0 at this step, so toggling useClsToken changes this intermediate
        // value by exactly 1 before later shifts spread it.
        num = -1640531527 + ((@this.useClsToken ? 1 : 0) + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.numChannels + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.mlpDim + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.numLayers + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.numHeads + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.hiddenDim + ((num <<6) + (num >> (int)(2u))));
        num = -1640531527 + (@this.patchSize + ((num <<6) + (num >> (int)(2u))));
        // imageSize is mixed last and enters unshifted, as _numQueries does in HashQFormerConfig.
        num = -1640531527 + (@this.imageSize + ((num <<6) + (num >> (int)(2u))));
        return num;
    }

    /// <summary>
    /// Orders ExperienceEntry by _lesson, the float _lessonConfidence, the DateTimeOffset _timestamp, then _category.
    /// </summary>
    internal static int CompareExperienceEntryRest(ExperienceEntry @this, ExperienceEntry obj, Unit unitVar) {
        int num;
        IComparer genericComparer = LanguagePrimitives.GenericComparer;
        // The lesson text leads, so entries with different lessons are never ordered by confidence
        // or time.
        num = string.CompareOrdinal(@this._lesson, obj._lesson);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            genericComparer = LanguagePrimitives.GenericComparer;
            int num2;
            float num3;
            float num4;
            num3 = @this._lessonConfidence;
            num4 = obj._lessonConfidence;
            // Example: confidences 0.9 and 0.4 fail this test, pass the next and give 1.
            if (num3 < num4) {
                num2 = -1;
            }
            else if (num3 > num4) {
                num2 = 1;
            }
            else if (num3 == num4) {
                num2 = 0;
            }
            else {
                // Reached only when _lessonConfidence is NaN on either side.
                num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(genericComparer, num3, num4);
            }
            // One sign test covers every outcome of the confidence comparison.
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                // DateTimeOffset compares the UTC instants. Two values naming the same moment with
                // different offsets tie, and _category decides.
                num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTimeOffset>(LanguagePrimitives.GenericComparer, @this._timestamp, obj._timestamp);
                if (num2 < 0) {
                    return num2;
                }
                else if (num2 > 0) {
                    return num2;
                }
                else {
                    genericComparer = LanguagePrimitives.GenericComparer;
                    // The category is the final key. It is the only field that can separate
                    // entries matching on lesson, confidence and instant.
                    return string.CompareOrdinal(@this._category, obj._category);
                }
            }
        }
    }

    /// <summary>
    /// Same order as CompareExperienceEntryRest, with the caller's comparer for NaN and for _timestamp.
    /// </summary>
    internal static int CompareExperienceEntryRestWith(IComparer comp, ExperienceEntry @this, ExperienceEntry objTemp, Unit unitVar) {
        // comp does not touch the lesson or category strings. Both stay ordinal.
        int num = string.CompareOrdinal(@this._lesson, objTemp._lesson);
        if (num < 0) {
            return num;
        }
        else if (num > 0) {
            return num;
        }
        else {
            int num2;
            float num3;
            float num4;
            num3 = @this._lessonConfidence;
            num4 = objTemp._lessonConfidence;
            if (num3 < num4) {
                num2 = -1;
            }
            else if (num3 > num4) {
                num2 = 1;
            }
            else if (num3 == num4) {
                num2 = 0;
            }
            else {
                // Reached only for NaN confidences, and comp chooses the order.
                num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, num3, num4);
            }
            if (num2 < 0) {
                return num2;
            }
            else if (num2 > 0) {
                return num2;
            }
            else {
                // Same instant-based tie as in CompareExperienceEntryRest, but through the caller's comparer.
                num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<DateTimeOffset>(comp, @this._timestamp, objTemp._timestamp);
                if (num2 < 0) {
                    return num2;
                }
                else if (num2 > 0) {
                    return num2;
                }
                else {
                    // Final key, compared ordinally whatever comp is.
                    return string.CompareOrdinal(@this._category, objTemp._category);
                }
            }
        }
    }
}
}
