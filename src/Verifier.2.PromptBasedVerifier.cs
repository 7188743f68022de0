/*
 * Builds a PromptBasedVerifier from a generation function and two optional functions, a prompt
 * builder and a score parser, and fills any option left out with a built-in default.
 */
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Verifier
    {
        public partial class PromptBasedVerifier
        {
            /// Absent options fall back to defaultPromptBuilder and tryParseScore.
            public PromptBasedVerifier(
                FSharpFunc<string, Types.GenerationResult> generateFn,
                FSharpOption<FSharpFunc<string, FSharpFunc<string, string>>> promptBuilder,
                FSharpOption<FSharpFunc<string, FSharpValueOption<float>>> scoreParser)
            {
                this.generateFn = generateFn;
                // F# stores None as null, so a null option means no builder was given; the default
                // is wrapped as a curried function that takes the prompt first and the candidate
                // second, the same shape a supplied builder must have.
                this.buildPrompt = promptBuilder != null
                    ? promptBuilder.Value
                    : FSharpFunc<string, FSharpFunc<string, string>>.FromConverter(
                        prompt => FSharpFunc<string, string>.FromConverter(candidate => defaultPromptBuilder(prompt, candidate)));
                // The same null-as-None test applies here; tryParseScore is wrapped as an F#
                // function so that both branches yield one type.
                this.parseScore = scoreParser != null
                    ? scoreParser.Value
                    : FSharpFunc<string, FSharpValueOption<float>>.FromConverter(tryParseScore);
            }
        }
    }
}
