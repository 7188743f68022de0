/*
 * Holds the logger named Cyvivex.Validation, created once in the static constructor.
 */
using System.Diagnostics;

namespace Cyvivex.Startup
{
  static class Validation
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Microsoft.Extensions.Logging.ILogger logger;

    static Validation()
    {
      logger = Logging.getLogger("Cyvivex.Validation");
    }
  }
}
