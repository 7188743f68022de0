using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace Cyvivex
{
    public static class Logging
    {
        private static readonly ActivitySource activitySource = new ActivitySource("Cyvivex");
        private static readonly Meter meter = new Meter("Cyvivex.InferenceLoop");

        /// <summary>
        /// All four tracers are one ActivitySource, so a listener on "Cyvivex" receives spans from
        /// every area.
        /// </summary>
        public static ActivitySource inferenceTracer { get; } = activitySource;
        public static ActivitySource trainingTracer { get; } = activitySource;
        public static ActivitySource serverTracer { get; } = activitySource;
        public static ActivitySource orchestrationTracer { get; } = activitySource;
        /// <summary>
        /// All four meters share one Meter, so every area's instruments appear under
        /// "Cyvivex.InferenceLoop".
        /// </summary>
        public static Meter inferenceMeter { get; } = meter;
        public static Meter trainingMeter { get; } = meter;
        public static Meter orchestrationMeter { get; } = meter;
        public static Meter driftDetectionMeter { get; } = meter;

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
