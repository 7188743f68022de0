/*
 * Checks how the command-line entry point dispatches. No arguments and --help both print the
 * command list with exit code 0, and an unknown word exits with 1 and still prints the list.
 * --observe is removed before the command word is read, so decompress still gets its own --help.
 */
using Xunit;

namespace Cyvivex.Tests
{
    public class StartTests
    {
        [Fact]
        public void Help_and_no_word_list_the_commands()
        {
            foreach (var args in new[] { new string[0], new[] { "--help" } })
            {
                var (code, output) = Cli.Run(args);
                Assert.Equal(0, code);
                Assert.Contains("tokenize", output);
                Assert.Contains("export-package", output);
                // The leading spaces and trailing space make these match a list entry, not the
                // same name inside another word.
                Assert.Contains("  infer ", output);
                Assert.Contains("  eval-quality ", output);
            }
        }

        [Fact]
        public void An_unknown_command_is_refused_with_the_list()
        {
            var (code, output) = Cli.Run("frobnicate");
            Assert.Equal(1, code);
            Assert.Contains("unknown command: frobnicate", output);
            Assert.Contains("tokenize", output);
        }

        [Fact]
        public void Observe_flag_is_taken_out_before_dispatch()
        {
            var (code, output) = Cli.Run("--observe", "decompress", "--help");
            Assert.Equal(0, code);
            Assert.Contains("--input", output);
            Assert.Contains("--output", output);
        }
    }
}
