// Stand-in for the package Microsoft.Extensions.AI.Evaluation.Reporting, which is not served here.
// It holds only the ScenarioRunResult members that src/Eval.cs reads.

namespace Microsoft.Extensions.AI.Evaluation.Reporting
{
    /// <summary>The outcome of one evaluated scenario, named by scenario and execution.</summary>
    public sealed class ScenarioRunResult
    {
        public ScenarioRunResult(string scenarioName, string executionName)
        {
            ScenarioName = scenarioName;
            ExecutionName = executionName;
        }

        public string ScenarioName { get; set; }

        public string ExecutionName { get; set; }

        /// <summary>How a result shows in a printed report.</summary>
        public override string ToString() => $"{ScenarioName} ({ExecutionName})";
    }
}
