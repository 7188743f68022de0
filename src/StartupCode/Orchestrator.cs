/*
 * Holds shared static state: a backend registry that starts from an empty F# map keyed by string,
 * outcome stats that start at zero, and an integer field.
 */
using static Cyvivex.Orchestrator;
using static Cyvivex.Types;
using Microsoft.FSharp.Collections;

namespace Cyvivex.StartupCode
{
   internal static class Orchestrator
   {
      internal static readonly BackendRegistry backendRegistry = new BackendRegistry(MapModule.Empty<string, ModelBackend>());

      internal static readonly BackendOutcomeStats backendOutcomeStats = new BackendOutcomeStats(0, 0, 0.0f);

      internal static int _rustRouteLimiter;
   }
}
