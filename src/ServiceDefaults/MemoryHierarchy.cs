/*
 * Holds one shared memory configuration, built once by the static constructor before the class is
 * first used.
 */
using static Cyvivex.Types;
using Microsoft.FSharp.Core;

namespace ServiceDefaults
{
    internal static class MemoryHierarchy
    {
        internal static readonly Cyvivex.Types.MemoryConfig currentMemory;

        internal static int version;

        static MemoryHierarchy()
        {
            // The layer option is set to AttentionContext, while the integer option stays
            // ValueNone.
            currentMemory = new Cyvivex.Types.MemoryConfig(
                FSharpValueOption<MemoryLayer>.NewValueSome(MemoryLayer.AttentionContext),
                FSharpValueOption<int>.ValueNone);
        }
    }
}
