using Microsoft.FSharp.Collections;

namespace Cyvivex.Startup
{
    /// Module-level values of the SWA + Lookahead optimiser wrapper.
    internal static class Optimizer
    {
        /// Empty SWA state: no parameters and no updates yet.
        internal static readonly global::Cyvivex.Optimizer.SwaState EmptySwaState =
            new global::Cyvivex.Optimizer.SwaState(MapModule.Empty<string, float[]>(), 0);

        /// Empty Lookahead state: no parameters and no updates yet.
        internal static readonly global::Cyvivex.Optimizer.LookaheadState EmptyLookaheadState =
            new global::Cyvivex.Optimizer.LookaheadState(MapModule.Empty<string, float[]>(), 0);

        // Training-loop step counter, starts at zero.
        internal static int StepCounter;
    }
}
