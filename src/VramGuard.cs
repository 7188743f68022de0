using Microsoft.Extensions.Logging;

namespace Cyvivex
{
    /// <summary>
    /// CUDA VRAM safety guard state, logging to the <c>Cyvivex.VramGuard</c> logger.
    /// </summary>
    internal static class VramGuard
    {
        /// <summary>
        /// Created once when the type initializes; never reassigned.
        /// </summary>
        internal static readonly ILogger logger = Cyvivex.Logging.getLogger("Cyvivex.VramGuard");

        /// <summary>
        /// Process-wide counter, starting at zero and shared by every caller.
        /// </summary>
        internal static int preemptCount;
    }
}
