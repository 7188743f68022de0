namespace Cyvivex.Startup
{
    /// Module-level values of the confidence head.
    internal static class ConfidenceHead
    {
        /// Defaults a=1, b=0: the neutral calibration.
        internal static readonly global::Cyvivex.ConfidenceHead.PlattParams NeutralParams =
            new global::Cyvivex.ConfidenceHead.PlattParams(1f, 0f);

        // Default remains zero.
        internal static int CalibrationMode;
    }
}
