/*
 * Holds one shared compiled regex, built once in the static constructor, that matches "block"
 * followed by digits and a dot, capturing the digits.
 */
namespace Cyvivex.Startup {
    internal static class WeightTransfer {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly System.Text.RegularExpressions.Regex BlockPattern;
        static WeightTransfer() {
            BlockPattern = new System.Text.RegularExpressions.Regex("block(\\d+)\\.");
        }
    }
}
