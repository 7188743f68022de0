using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Map = Microsoft.FSharp.Collections.FSharpMap<string, float[]>;

namespace Cyvivex
{
    public static partial class Optimizer
    {
        public static partial class SamState
        {
            /// <summary>Global L2 norm over every gradient array: sqrt of the sum of all squares.</summary>
            internal static float globalGradNorm(Map grads)
            {
                double sumSquares = 0.0;
                foreach (var kv in grads)
                {
                    foreach (float g in kv.Value)
                        sumSquares += (double)g * g;
                }
                return (float)Math.Sqrt(sumSquares);
            }
        }

        public static partial class Dispatcher
        {
            /// <summary>
            /// Weight decay applies to every parameter whose name contains neither "bias" nor
            /// "norm" (in any case), the same split as Training.createOptimizer.
            /// </summary>
            internal static bool shouldDecay(string name)
            {
                return !name.Contains("bias", StringComparison.OrdinalIgnoreCase)
                    && !name.Contains("norm", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
