using System;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// The project's BPE tokenizer module: training, encoding and decoding over
    /// Microsoft.ML.Tokenizers.BpeTokenizer.
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Tokenizer
    {
        /// Vocabulary size, the id range reserved for special tokens (first, last) and the
        /// directory the trained tokenizer is written to.
        [Serializable]
        public sealed record TokenizerConfig(int VocabSize, Tuple<int, int> SpecialTokenRange, string OutputDir);
    }
}
