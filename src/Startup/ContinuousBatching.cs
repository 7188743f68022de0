/*
 * Runs once, on first use of this class, to set the request queue's sync timeout and its
 * initialized flag.
 */
namespace Cyvivex.Startup
{
    internal static class ContinuousBatching
    {
        internal static int initialized;

        static ContinuousBatching()
        {
            global::Cyvivex.ContinuousBatching.RequestQueue.syncTimeout = 30000;
            global::Cyvivex.ContinuousBatching.RequestQueue.moduleInitialized = 1;
        }
    }
}
