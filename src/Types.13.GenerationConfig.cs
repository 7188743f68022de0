/*
 * Holds a fixed set of text-generation settings and gives them a total ordering. The constructor
 * copies its 21 arguments into get-only properties, so an instance never changes once built. Both
 * comparison overloads walk the properties in declaration order and return the first non-zero
 * result, so earlier properties outrank later ones. The typed overload supplies the F# generic
 * comparer itself, while the IStructuralComparable overload threads a caller-supplied comparer
 * through the same steps. ToString renders the whole record with F# structured formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Cyvivex;

#pragma warning disable CS8618, CS8625

public static partial class Types{
    [Serializable]
    public sealed partial class GenerationConfig : IEquatable<GenerationConfig>, IStructuralEquatable, IComparable<GenerationConfig>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Stores every argument unchanged with no range or null checks, so a negative MaxTokens or
        /// a null StopSequences list is accepted here; a null list would only surface later, when
        /// CompareTo calls StopSequences.CompareTo on it.
        /// </summary>
        public GenerationConfig(int maxTokens, float temperature, int topK, float topP, float repetitionPenalty, Microsoft.FSharp.Collections.FSharpList<string> stopSequences, Types.InferenceMode mode, Microsoft.FSharp.Core.FSharpOption<string> structuredSchema, bool thinkingEnabled, bool hideThinking, bool toolsEnabled, int maxToolCalls, Microsoft.FSharp.Core.FSharpOption<Types.OffloadConfig> offload, bool pagedAttention, bool mmapLoading, bool speculativeDecoding, int maxDraftTokens, float confidenceThreshold, Types.DraftSource draftSource, Microsoft.FSharp.Core.FSharpValueOption<Types.TreeConfig> treeConfig, Microsoft.FSharp.Core.FSharpValueOption<Types.CodeSamplingConfig> codeSampling)
        {
            MaxTokens = maxTokens;
            Temperature = temperature;
            TopK = topK;
            TopP = topP;
            RepetitionPenalty = repetitionPenalty;
            StopSequences = stopSequences;
            Mode = mode;
            StructuredSchema = structuredSchema;
            ThinkingEnabled = thinkingEnabled;
            HideThinking = hideThinking;
            ToolsEnabled = toolsEnabled;
            MaxToolCalls = maxToolCalls;
            Offload = offload;
            PagedAttention = pagedAttention;
            MmapLoading = mmapLoading;
            SpeculativeDecoding = speculativeDecoding;
            MaxDraftTokens = maxDraftTokens;
            ConfidenceThreshold = confidenceThreshold;
            DraftSource = draftSource;
            TreeConfig = treeConfig;
            CodeSampling = codeSampling;
        }

        /// <summary>
        /// Each property is get-only and set once by the constructor. Both CompareTo overloads
        /// examine them in exactly this order, so a new property is ignored by ordering until a
        /// matching step is added to both overloads.
        /// </summary>
        public int MaxTokens { get; }

        public float Temperature { get; }

        public int TopK { get; }

        public float TopP { get; }

        public float RepetitionPenalty { get; }

        /// <summary>
        /// An F# immutable list; in ordering it is compared through the list's own structural
        /// CompareTo, which receives the comparer.
        /// </summary>
        public Microsoft.FSharp.Collections.FSharpList<string> StopSequences { get; }

        public Types.InferenceMode Mode { get; }

        /// <summary>
        /// A reference option, compared through F# generic comparison, under which None sorts
        /// before any Some value.
        /// </summary>
        public Microsoft.FSharp.Core.FSharpOption<string> StructuredSchema { get; }

        public bool ThinkingEnabled { get; }

        public bool HideThinking { get; }

        public bool ToolsEnabled { get; }

        public int MaxToolCalls { get; }

        public Microsoft.FSharp.Core.FSharpOption<Types.OffloadConfig> Offload { get; }

        public bool PagedAttention { get; }

        public bool MmapLoading { get; }

        public bool SpeculativeDecoding { get; }

        public int MaxDraftTokens { get; }

        public float ConfidenceThreshold { get; }

        public Types.DraftSource DraftSource { get; }

        /// <summary>
        /// A struct option rather than the reference FSharpOption used by StructuredSchema and
        /// Offload, so the property itself cannot be null and is ordered through its own CompareTo.
        /// </summary>
        public Microsoft.FSharp.Core.FSharpValueOption<Types.TreeConfig> TreeConfig { get; }

        public Microsoft.FSharp.Core.FSharpValueOption<Types.CodeSamplingConfig> CodeSampling { get; }

        /// <summary>
        /// Formats through F# printf with the %+A structured format, listing the record's
        /// properties; the format object is built anew on each call.
        /// </summary>
        public override string ToString() => Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<GenerationConfig, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<GenerationConfig, string>, Microsoft.FSharp.Core.Unit, string, string, Types.GenerationConfig>("%+A")).Invoke(this);

        /// <summary>
        /// Orders two floats with plain operators, returning -1, 1 or 0; for 0.7 against 0.9 the
        /// first test succeeds and -1 comes back. Only when none of &lt;, &gt; or == holds, which
        /// for floats means at least one operand is NaN, is the pair handed to F# generic
        /// comparison with comp, so the comparer decides where NaN sorts.
        /// </summary>
        private static int CompareSingle(float x, float y, System.Collections.IComparer comp) {
            if (x < y) {
                return -1;
            } else if (x > y) {
                return 1;
            } else if (x == y) {
                return 0;
            }

            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
        }

        /// <summary>
        /// Lexicographic ordering: each property pair is compared in turn and the first non-zero
        /// result is returned at once. For MaxTokens 512 against 1024 the first step yields a
        /// negative value and no later property is read; only when all 20 earlier properties tie
        /// does the CodeSampling result become the answer.
        /// </summary>
        public int CompareTo(GenerationConfig obj) {
            // Two nulls tie and a null receiver sorts before a non-null argument, the mirror image
            // of the check on obj just below.
            if ((object)this == null) {
                return ((object)obj == null) ? 0 : -1;
            } else {
                GenerationConfig obj2 = obj;
                // A null argument sorts before any instance, so this returns 1 without reading any
                // property.
                if ((object)obj == null) {
                    return 1;
                }

                // Fetched once and reused for every step that needs a comparer: the float
                // properties when NaN is involved, the list, both options, Mode, DraftSource and
                // the two value options.
                System.Collections.IComparer comp = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;

                // Int properties use Comparer<int>.Default; callers should rely only on the sign
                // of the result, which is passed straight back.
                int num = System.Collections.Generic.Comparer<int>.Default.Compare(MaxTokens, obj2.MaxTokens);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = CompareSingle(Temperature, obj2.Temperature, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = System.Collections.Generic.Comparer<int>.Default.Compare(TopK, obj2.TopK);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = CompareSingle(TopP, obj2.TopP, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = CompareSingle(RepetitionPenalty, obj2.RepetitionPenalty, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = StopSequences.CompareTo(obj2.StopSequences, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // Mode goes through F# generic comparison with comp, so its ordering is whatever
                // structural comparison that type provides.
                num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, Mode, obj2.Mode);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, StructuredSchema, obj2.StructuredSchema);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // bool.CompareTo puts false before true, so when all earlier properties tie, a
                // config with ThinkingEnabled false sorts first.
                num = ThinkingEnabled.CompareTo(obj2.ThinkingEnabled);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = HideThinking.CompareTo(obj2.HideThinking);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = ToolsEnabled.CompareTo(obj2.ToolsEnabled);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = System.Collections.Generic.Comparer<int>.Default.Compare(MaxToolCalls, obj2.MaxToolCalls);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // Offload, like StructuredSchema, is a reference option and orders None before
                // Some before its contents are ever compared.
                num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Types.OffloadConfig>>(comp, Offload, obj2.Offload);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = PagedAttention.CompareTo(obj2.PagedAttention);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = MmapLoading.CompareTo(obj2.MmapLoading);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = SpeculativeDecoding.CompareTo(obj2.SpeculativeDecoding);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = System.Collections.Generic.Comparer<int>.Default.Compare(MaxDraftTokens, obj2.MaxDraftTokens);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // ConfidenceThreshold goes through CompareSingle like the other floats, so only a
                // NaN here reaches the comparer.
                num = CompareSingle(ConfidenceThreshold, obj2.ConfidenceThreshold, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // DraftSource, TreeConfig and CodeSampling each expose a CompareTo taking the
                // comparer, so their inner ordering is defined by those types.
                num = DraftSource.CompareTo(obj2.DraftSource, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = TreeConfig.CompareTo(obj2.TreeConfig, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // The last step's result is returned as is; zero here means all 21 properties tie.
                int result = CodeSampling.CompareTo(obj2.CodeSampling, comp);
                return result;
            }
        }

        /// <summary>
        /// Casts and delegates to the typed overload, so it always uses the F# generic comparer
        /// rather than one from a caller. A null argument passes the cast and sorts before this
        /// instance, while an object of another type makes the cast throw InvalidCastException.
        /// </summary>
        public int CompareTo(object obj) {
            return CompareTo((GenerationConfig)obj);
        }

        /// <summary>
        /// Runs the same 21 steps in the same order as the typed overload, but every comparer-aware
        /// step uses comp from the caller; the int and bool steps ignore it. The two overloads must
        /// be edited together when properties change, or they will order instances differently.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp) {
            // The cast throws InvalidCastException for an object that is not a GenerationConfig;
            // null passes through and is handled by the checks below.
            GenerationConfig generationConfig = (GenerationConfig)obj;
            if ((object)this == null) {
                return ((object)generationConfig == null) ? 0 : -1;
            } else if ((object)generationConfig == null) {
                return 1;
            } else {
                int num = System.Collections.Generic.Comparer<int>.Default.Compare(MaxTokens, generationConfig.MaxTokens);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // Unlike the typed overload, a NaN temperature here is ordered by the caller's
                // comparer, so two callers with different comparers may sort NaN differently.
                num = CompareSingle(Temperature, generationConfig.Temperature, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = System.Collections.Generic.Comparer<int>.Default.Compare(TopK, generationConfig.TopK);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = CompareSingle(TopP, generationConfig.TopP, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = CompareSingle(RepetitionPenalty, generationConfig.RepetitionPenalty, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // The list receives the caller's comparer instead of the F# generic one, as do the
                // option and value-option steps below.
                num = StopSequences.CompareTo(generationConfig.StopSequences, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // Same generic comparison as in the typed overload, written with a fully qualified
                // global:: name but resolving to the same method.
                num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, Mode, generationConfig.Mode);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, StructuredSchema, generationConfig.StructuredSchema);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = ThinkingEnabled.CompareTo(generationConfig.ThinkingEnabled);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = HideThinking.CompareTo(generationConfig.HideThinking);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = ToolsEnabled.CompareTo(generationConfig.ToolsEnabled);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = System.Collections.Generic.Comparer<int>.Default.Compare(MaxToolCalls, generationConfig.MaxToolCalls);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<Types.OffloadConfig>>(comp, Offload, generationConfig.Offload);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = PagedAttention.CompareTo(generationConfig.PagedAttention);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = MmapLoading.CompareTo(generationConfig.MmapLoading);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = SpeculativeDecoding.CompareTo(generationConfig.SpeculativeDecoding);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // MaxDraftTokens is compared as a plain int, so for 4 against 8 the result is
                // negative and the threshold, DraftSource and later properties are never examined.
                num = System.Collections.Generic.Comparer<int>.Default.Compare(MaxDraftTokens, generationConfig.MaxDraftTokens);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = CompareSingle(ConfidenceThreshold, generationConfig.ConfidenceThreshold, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                num = DraftSource.CompareTo(generationConfig.DraftSource, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // TreeConfig and CodeSampling are struct options, so no null check precedes these
                // calls.
                num = TreeConfig.CompareTo(generationConfig.TreeConfig, comp);
                if (num < 0) {
                    return num;
                } else if (num > 0) {
                    return num;
                }

                // As in the typed overload, the CodeSampling comparison is the final tie-breaker
                // and its value is returned directly.
                int result = CodeSampling.CompareTo(generationConfig.CodeSampling, comp);
                return result;
            }
        }
    }
}
