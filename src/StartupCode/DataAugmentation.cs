/*
 * Holds the fixed default settings for data augmentation as static readonly fields, all filled
 * once by the static constructor before any of them is first read. It defines the synonym,
 * token-noise and oversampling settings, plus immutable F# lists of paraphrase strategies for
 * English, Finnish, Spanish and a default, and a language-code map to strategy lists.
 */
using System;
using Microsoft.FSharp.Collections;
using ParaphraseStrategy = Cyvivex.DataAugmentation.ParaphraseStrategy;

namespace Cyvivex.StartupCode
{
    /// <summary>
    /// Default settings for data augmentation: synonym replacement, random token noise,
    /// minority class oversampling and language-specific paraphrase strategies.
    /// </summary>
    internal static class DataAugmentation
    {
        // ============================================================
        // Synonym Replacement + Random Token Noise
        // ============================================================

        internal static readonly Cyvivex.DataAugmentation.SynonymConfig synonymConfig;

        internal static readonly Cyvivex.DataAugmentation.TokenNoiseConfig tokenNoiseConfig;

        // ============================================================
        // Oversampling with Minority Class Augmentation
        // ============================================================

        internal static readonly Cyvivex.DataAugmentation.OversampleConfig oversampleConfig;

        // ============================================================
        // Language-specific Paraphrase Strategies
        // ============================================================

        internal static readonly FSharpList<ParaphraseStrategy> englishStrategies;

        internal static readonly FSharpList<ParaphraseStrategy> finnishStrategies;

        internal static readonly FSharpList<ParaphraseStrategy> spanishStrategies;

        internal static readonly FSharpList<ParaphraseStrategy> defaultStrategies;

        /// <summary>
        /// Keys are exactly "en", "fi" and "es"; F# Map compares strings ordinally, so a lookup of
        /// "EN" or "en-US" finds nothing.
        /// </summary>
        internal static readonly FSharpMap<string, FSharpList<ParaphraseStrategy>> paraphraseStrategiesByLanguage;

        /// <summary>
        /// Each field is assigned in sequence, and the map at the end reads the lists from
        /// Cyvivex.DataAugmentation rather than from the fields assigned just above.
        /// </summary>
        static DataAugmentation()
        {
            // The arguments are positional, so their meaning and order follow the SynonymConfig
            // constructor; swapping them would compile yet change behaviour.
            synonymConfig = new Cyvivex.DataAugmentation.SynonymConfig(0.15, 5);
            tokenNoiseConfig = new Cyvivex.DataAugmentation.TokenNoiseConfig(0.05, 0.05, 0.03);
            oversampleConfig = new Cyvivex.DataAugmentation.OversampleConfig(100, 5);

            // The English list holds three strategies, in order: clause reordering, adverb
            // repositioning keyed by the single entry "ly", then a conjunction swap over nine
            // words.
            englishStrategies = ListModule.OfArray(new[]
            {
                ParaphraseStrategy.ClauseReorder,
                ParaphraseStrategy.NewAdverbRepositioning(ListModule.OfArray(new[] { "ly" })),
                ParaphraseStrategy.NewConjunctionSwap(ListModule.OfArray(new[]
                {
                    "and",
                    "but",
                    "or",
                    "yet",
                    "so",
                    "because",
                    "although",
                    "while",
                    "since"
                }))
            });

            // Finnish gets only clause reordering, the same single strategy as the default list.
            finnishStrategies = ListModule.OfArray(new[] { ParaphraseStrategy.ClauseReorder });

            // The Spanish conjunctions include the two-word entry "ya que", unlike any English
            // entry.
            spanishStrategies = ListModule.OfArray(new[]
            {
                ParaphraseStrategy.ClauseReorder,
                ParaphraseStrategy.NewConjunctionSwap(ListModule.OfArray(new[]
                {
                    "y",
                    "pero",
                    "o",
                    "porque",
                    "aunque",
                    "mientras",
                    "ya que"
                }))
            });

            // This list is not a map entry, so it is reachable only through this field.
            defaultStrategies = ListModule.OfArray(new[] { ParaphraseStrategy.ClauseReorder });

            // MapModule.OfList keeps the last value for a repeated key; the three keys here are
            // distinct.
            paraphraseStrategiesByLanguage = MapModule.OfList(ListModule.OfArray(new[]
            {
                Tuple.Create("en", Cyvivex.DataAugmentation.englishStrategies),
                Tuple.Create("fi", Cyvivex.DataAugmentation.finnishStrategies),
                Tuple.Create("es", Cyvivex.DataAugmentation.spanishStrategies)
            }));
        }
    }
}
