using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyvivex.Tests
{
    /// Runs the program's own entry point as a user would, in a fresh temporary folder,
    /// and captures what it prints.
    internal static class Cli
    {
        internal static (int Code, string Output) Run(params string[] args)
        {
            var previous = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                int code = Program.Main(args);
                return (code, captured.ToString());
            }
            finally
            {
                Console.SetOut(previous);
            }
        }

        internal static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cyvivex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
