/*
 * Holds shared training values that a static constructor creates once: a logger for the
 * "Cyvivex.Training" category and an OffloadState built with all five arguments null.
 */
namespace Cyvivex.StartupCode {
    internal static class Training {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly Microsoft.Extensions.Logging.ILogger logger;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly Cyvivex.Training.OffloadState emptyOffloadState;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static int initState;
      /// <summary>
      /// The runtime runs this constructor once, before the class is first used, so both readonly
      /// fields are set before any code reads them.
      /// </summary>
      static Training() {
        logger = Cyvivex.Logging.getLogger("Cyvivex.Training");
        emptyOffloadState = new Cyvivex.Training.OffloadState(null, null, null, null, null);
      }
    }
}
