using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

// Temporary entries (group F): job work that is not written yet.
namespace Cyvivex
{
    public static partial class AgentSession
    {
        // job 26 (agent)
        public static FSharpOption<Types.AgentSessionState> load(string path)
        {
            throw new NotImplementedException("AgentSession.load: not available yet");
        }

        // job 26 (agent)
        public static Types.AgentSessionState create(string sessionId, string goal, FSharpList<string> plan, int maxSteps)
        {
            throw new NotImplementedException("AgentSession.create: not available yet");
        }

        // job 23 (orchestrate, --resume)
        public static FSharpOption<Types.OrchestrationCheckpoint> loadOrchestrationCheckpoint(string path)
        {
            throw new NotImplementedException("AgentSession.loadOrchestrationCheckpoint: not available yet");
        }

        // job 23 (orchestrate, --resume)
        public static void saveOrchestrationCheckpoint(string path, Types.OrchestrationCheckpoint checkpoint)
        {
            throw new NotImplementedException("AgentSession.saveOrchestrationCheckpoint: not available yet");
        }
    }


    public static partial class DraftAndRefine
    {
        // reasoning engine (AdvancedReasoning.executeStrategy)
        public static DraftAndRefineResult executeDraftAndRefine(Types.VerificationConfig config, float threshold, FSharpFunc<string, Types.GenerationResult> generateFn, string prompt)
        {
            throw new NotImplementedException("DraftAndRefine.executeDraftAndRefine: not available yet");
        }

        // reasoning engine (AdvancedReasoning.executeStrategyWithVerifier)
        public static VerifiedDraftAndRefineResult executeDraftAndRefineWithVerifier(Types.VerificationConfig config, Verifier.VerificationPolicy policy, Types.IVerifier verifier, FSharpFunc<string, Types.GenerationResult> generateFn, string prompt)
        {
            throw new NotImplementedException("DraftAndRefine.executeDraftAndRefineWithVerifier: not available yet");
        }
    }
}
