using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace Cyvivex
{
    public static class Logging
    {
        /// <summary>
        /// One ActivitySource per area, under the names Observability.configureProviders traces.
        /// </summary>
        public static ActivitySource inferenceTracer { get; } = new ActivitySource("Cyvivex.Inference");
        public static ActivitySource trainingTracer { get; } = new ActivitySource("Cyvivex.Training");
        public static ActivitySource serverTracer { get; } = new ActivitySource("Cyvivex.Server");
        public static ActivitySource orchestrationTracer { get; } = new ActivitySource("Cyvivex.Orchestration");
        /// <summary>
        /// One Meter per area, under the names Observability.configureProviders collects.
        /// </summary>
        public static Meter inferenceMeter { get; } = new Meter("Cyvivex.Inference");
        public static Meter trainingMeter { get; } = new Meter("Cyvivex.Training");
        public static Meter orchestrationMeter { get; } = new Meter("Cyvivex.Orchestration");
        public static Meter driftDetectionMeter { get; } = new Meter("Cyvivex.DriftDetection");

        /// <summary>
        /// No providers are added, so logs go nowhere until initialize swaps it.
        /// </summary>
        private static ILoggerFactory factoryField = LoggerFactory.Create(_ => { });

        internal static ILoggerFactory factory
        {
            get { return factoryField; }
            set { factoryField = value; }
        }

        public static void initialize(ILoggerFactory f)
        {
            Volatile.Write(ref factoryField, f);
        }

        /// <summary>
        /// A logger for the category name, made by the factory installed at the time of the call.
        /// </summary>
        public static ILogger getLogger(string name)
        {
            return Volatile.Read(ref factoryField).CreateLogger(name);
        }
    }
}
