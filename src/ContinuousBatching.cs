namespace Cyvivex
{
    public static partial class ContinuousBatching
    {
        public partial class RequestQueue
        {
            /// Milliseconds a queue operation waits for the queue lock (set to 30000 at start-up).
            internal static int syncTimeout;

            /// Start-up flag of the queue module (set to 1 at start-up).
            internal static int moduleInitialized;
        }
    }
}
