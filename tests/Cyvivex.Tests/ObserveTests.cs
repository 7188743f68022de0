/*
 * Checks the --observe option end to end. Collector builds and runs the OtlpCollector project
 * under stubs as a separate process and keeps its running log, span and metric totals. The test
 * points OTEL_EXPORTER_OTLP_ENDPOINT at it and trains once without --observe and once with it. It
 * then checks the collector totals, the metrics.jsonl file and the printed losses, and finally
 * runs infer to look for one more span. The environment variable is process-wide and is restored
 * at the end.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Cyvivex.Tests
{
    public class ObserveTests
    {
        /// <summary>
        /// CallerFilePath fills in this source file's compile-time path, which locates the
        /// repository folder without relying on the working directory.
        /// </summary>
        private static string SourceFile([CallerFilePath] string path = "") => path;

        /// The collector stand-in's running totals (logs, spans, metrics) from the last line it printed.
        private sealed class Collector : IDisposable
        {
            private readonly Process process;
            /// <summary>
            /// Written on the output-reading thread and read by the test thread, so both sides lock
            /// on this object.
            /// </summary>
            private (long Logs, long Spans, long Metrics) totals;
            internal string Endpoint { get; }

            /// <summary>
            /// Builds the collector project, finds a free loopback port and starts it. It returns
            /// only once the collector prints its listening line, and fails the test after 30
            /// seconds.
            /// </summary>
            internal Collector()
            {
                // Two levels up from this file's folder is the folder that holds stubs.
                string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));
                string output = Path.Combine(Cli.TempDir(), "otlp");
                var build = Process.Start(new ProcessStartInfo("dotnet",
                    $"build \"{Path.Combine(root, "stubs", "OtlpCollector", "OtlpCollector.csproj")}\" -nologo -v q -o \"{output}\"")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                });
                // The build output is read to the end before waiting on exit, and it becomes the
                // assertion message if the build fails.
                string log = build.StandardOutput.ReadToEnd();
                build.WaitForExit();
                Assert.True(build.ExitCode == 0, log);

                // Listening on port 0 lets the OS pick a free port; the listener is stopped at
                // once so the collector can bind that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Endpoint = $"http://127.0.0.1:{port}";

                // Set by the output handler when the readiness line appears, so the constructor
                // can block until the collector accepts connections.
                var listening = new ManualResetEventSlim();
                process = new Process
                {
                    StartInfo = new ProcessStartInfo("dotnet", $"\"{Path.Combine(output, "OtlpCollector.dll")}\" --port {port}")
                    {
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                    },
                };
                process.OutputDataReceived += (_, e) =>
                {
                    if (e.Data == null) return;
                    if (e.Data.StartsWith("OTLP collector listening")) listening.Set();
                    // Each summary line carries cumulative counts, so the latest line replaces the
                    // stored totals instead of being added to them.
                    var m = Regex.Match(e.Data, @"total: logs=(\d+), spans=(\d+), metrics=(\d+)");
                    if (m.Success)
                        lock (this) totals = (long.Parse(m.Groups[1].Value), long.Parse(m.Groups[2].Value), long.Parse(m.Groups[3].Value));
                };
                process.Start();
                process.BeginOutputReadLine();
                Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the collector stand-in did not start");
            }

            /// <summary>
            /// Returns a consistent snapshot of all three counts taken under the same lock as the
            /// writer.
            /// </summary>
            internal (long Logs, long Spans, long Metrics) Totals
            {
                get { lock (this) return totals; }
            }

            public void Dispose()
            {
                // Kill throws InvalidOperationException if the process has already exited, which
                // is ignored here.
                try { process.Kill(); process.WaitForExit(); } catch (InvalidOperationException) { }
            }
        }

        /// Trains 3 steps of the tiny model in a fresh folder (the metrics file lands in the current folder).
        private static (int Code, string Output, string Folder) Train(params string[] before)
        {
            // Each call gets its own folder, so runs cannot see each other's metrics file or
            // checkpoints.
            string folder = Cli.TempDir();
            string trainConfig = Path.Combine(folder, "train.json");
            File.WriteAllText(trainConfig, Fixtures.TrainConfigJson(3));
            // The metrics file is written to the current directory, so it is switched to the run's
            // folder and restored in the finally block even if the run throws.
            string previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                // Arguments in before, such as --observe, go ahead of the train command as global
                // options.
                var (code, output) = Cli.Run(before.Concat(new[] { "train", "--corpus", Fixtures.CorpusPath, "--tokenizer", Fixtures.TokenizerDir,
                    "--model-config", Fixtures.ModelConfigPath, "--config", trainConfig, "--checkpoint-dir", Path.Combine(folder, "ck") }).ToArray());
                return (code, output, folder);
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        [Fact]
        public void Observe_exports_logs_spans_and_metrics_and_writes_the_training_metrics_file()
        {
            _ = Fixtures.CorpusPath; // the shared tokenizer, corpus and model config are built first
            // Saved so the finally block can put back whatever endpoint was set before this test.
            string previousEndpoint = Environment.GetEnvironmentVariable("OTEL_EXPORTER_OTLP_ENDPOINT");
            using var collector = new Collector();
            Environment.SetEnvironmentVariable("OTEL_EXPORTER_OTLP_ENDPOINT", collector.Endpoint);
            try
            {
                // Without --observe nothing is sent and no metrics file is written.
                var off = Train();
                Assert.Equal(0, off.Code);
                Assert.False(File.Exists(Path.Combine(off.Folder, "metrics.jsonl")));
                // Waits a second so any late export from the unobserved run would show up before
                // the totals are checked for zero.
                Thread.Sleep(1000);
                Assert.Equal((0L, 0L, 0L), collector.Totals);

                // With --observe the run's log, span and metrics reach the collector (the
                // providers flush when Main returns) and each step is a line of the metrics file.
                var on = Train("--observe");
                Assert.Equal(0, on.Code);
                // Exports may arrive after the run returns, so the totals are polled every 100 ms
                // for up to 20 seconds until all three are non-zero.
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (DateTime.UtcNow < deadline && !(collector.Totals.Logs > 0 && collector.Totals.Spans > 0 && collector.Totals.Metrics > 0))
                    Thread.Sleep(100);
                Assert.True(collector.Totals.Logs > 0 && collector.Totals.Spans > 0 && collector.Totals.Metrics > 0,
                    $"received {collector.Totals}");

                var lines = File.ReadAllLines(Path.Combine(on.Folder, "metrics.jsonl"));
                // One JSON line per step is expected, numbered 1, 2 and 3 in order.
                Assert.Equal(new[] { 1, 2, 3 }, lines.Select(l => int.Parse(Regex.Match(l, "\"step\":(\\d+)").Groups[1].Value)));
                // Every step's gradient norm must be positive, parsed with the invariant culture
                // so the decimal point always reads correctly.
                Assert.All(lines, l => Assert.True(double.Parse(Regex.Match(l, "\"gradNorm\":([0-9.Ee+-]+)").Groups[1].Value, CultureInfo.InvariantCulture) > 0.0, l));
                // Loss values are taken from lines like "step 2/3  loss 1.234" in the console
                // output.
                var printed = Regex.Matches(on.Output, @"^step \d+/3\s+loss ([0-9.]+)", RegexOptions.Multiline)
                    .Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
                var written = lines.Select(l => double.Parse(Regex.Match(l, "\"loss\":([0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(3, printed.Length);
                // The printed and written losses must agree within 1e-3, which allows for the
                // printed value being rounded.
                for (int i = 0; i < 3; i++)
                    Assert.True(Math.Abs(printed[i] - written[i]) < 1e-3, lines[i]);

                // infer under --observe sends a span of its own.
                long spans = collector.Totals.Spans;
                // The span count is recorded first, so only a span sent by this infer run can push
                // it higher.
                var infer = Cli.Run("--observe", "infer", "--checkpoint", Fixtures.CheckpointDir, "--tokenizer", Fixtures.TokenizerDir,
                    "--prompt", "the cat", "--max-tokens", "3");
                Assert.True(infer.Code == 0, infer.Output);
                deadline = DateTime.UtcNow.AddSeconds(20);
                while (DateTime.UtcNow < deadline && collector.Totals.Spans <= spans)
                    Thread.Sleep(100);
                Assert.True(collector.Totals.Spans > spans, $"received {collector.Totals}");
            }
            finally
            {
                // Restored even when an assertion fails, so later tests do not export to the
                // stopped collector.
                Environment.SetEnvironmentVariable("OTEL_EXPORTER_OTLP_ENDPOINT", previousEndpoint);
            }
        }
    }
}
