using System;
using Microsoft.FSharp.Collections;
using Microsoft.ML.Tokenizers;

// Temporary entries (group E): job work that is not written yet.
namespace Cyvivex
{
    public static partial class Tokenizer
    {
        // job 1 (tokenize)
        public static void trainBpe(TokenizerConfig config, FSharpList<string> samples)
        {
            throw new NotImplementedException("Tokenizer.trainBpe: not available yet");
        }

        // jobs 5-7, 28 (sft, dpo, rl, infer)
        public static int[] encode(BpeTokenizer tokenizer, string text)
        {
            throw new NotImplementedException("Tokenizer.encode: not available yet");
        }

        // job 28 (infer)
        public static string decode(BpeTokenizer tokenizer, int[] ids)
        {
            throw new NotImplementedException("Tokenizer.decode: not available yet");
        }
    }
}
