/*
 * Builds shared JSON serializer settings, a list of signal feature names and a default
 * drift-monitoring configuration once, when this type is first used. Two option fields are not new
 * objects: they point at base instances on Cyvivex.DriftDetection after those bases are adjusted
 * here.
 */
namespace Cyvivex.Startup
{
    internal static class DriftDetection
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly System.Text.Json.JsonSerializerOptions fsharpJsonOptions;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly System.Text.Json.JsonSerializerOptions compactJsonOptions;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static System.Text.Json.JsonSerializerOptions defaultJsonOptions;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly System.String[] signalFeatureNames;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Cyvivex.DriftDetection.DriftMonitoringConfig defaultMonitoringConfig;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static System.Int32 initializationState;
        static DriftDetection() {
            defaultJsonOptions = new System.Text.Json.JsonSerializerOptions();
            // The base is changed before it is assigned, so compactJsonOptions and the base are
            // the same already-non-indented object.
            Cyvivex.DriftDetection.compactJsonOptionsBase.WriteIndented = false;
            compactJsonOptions = Cyvivex.DriftDetection.compactJsonOptionsBase;
            // Registering the F# converter lets these options serialize F# types such as unions
            // and options.
            Cyvivex.DriftDetection.fsharpJsonOptionsBase.Converters.Add(new System.Text.Json.Serialization.JsonFSharpConverter());
            fsharpJsonOptions = Cyvivex.DriftDetection.fsharpJsonOptionsBase;
            // Ten feature names in a fixed order.
            signalFeatureNames = new System.String[10]
            {
                "MeanTokenEntropy", "MaxTokenEntropy", "EntropyVariance", "MeanVarentropy", "TopTokenProbMean",
                "EnergySpillScore", "RepetitionRate", "UniqueTokenRatio", "HedgingTokenCount", "ResponseLength"
            };
            // The default config selects the Kolmogorov–Smirnov test and takes
            // Cyvivex.DriftDetection.signalNames, not the signalFeatureNames array built above.
            defaultMonitoringConfig = new Cyvivex.DriftDetection.DriftMonitoringConfig(true, 5000, 1000, 300, Cyvivex.DriftDetection.DriftTestMethod.KolmogorovSmirnov, 0.05, 0.1, 0.2, 10, Cyvivex.DriftDetection.signalNames);
        }
    }
}
