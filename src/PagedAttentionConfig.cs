/*
 * Holds the two sizing values of the paged cache, tokens per block and number of physical blocks,
 * as an immutable record with F#-style equality, hashing and ordering. PagedAttentionConfigModule
 * re-exports the shared default.
 */
using System;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// Configuration for paged KV cache allocation.
    /// </summary>
    [Serializable]
    public sealed class PagedAttentionConfig : IEquatable<PagedAttentionConfig>, System.Collections.IStructuralEquatable, IComparable<PagedAttentionConfig>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// BlockSize is the divisor in the slot and block-index arithmetic of BlockAllocator and
        /// ScratchBufferModule, so a value of zero makes those integer divisions throw
        /// DivideByZeroException.
        /// </summary>
        internal int _blockSize;
        /// <summary>
        /// MemoryReporting reads MaxBlocks as the total block count. Together with BlockSize it
        /// sets token capacity; for example, 64 blocks of 16 slots hold 1024 tokens.
        /// </summary>
        internal int _maxBlocks;
        public int BlockSize => _blockSize;
        public int MaxBlocks => _maxBlocks;
        [System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(PagedAttention.PagedAttentionConfig))]
        public PagedAttentionConfig(int blockSize, int maxBlocks)
        {
            _blockSize = blockSize;
            _maxBlocks = maxBlocks;
        }
        /// <summary>
        /// Prints through F#'s "%+A" formatter with field names.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PagedAttentionConfig, string>>(new PrintfFormat<FSharpFunc<PagedAttentionConfig, string>, Unit, string, string, PagedAttentionConfig>("%+A")).Invoke(this);
        /// <summary>
        /// Orders by BlockSize first and by MaxBlocks only on a tie. Each step yields -1, 0 or 1
        /// from two boolean tests, and a null argument sorts first.
        /// </summary>
        public int CompareTo(PagedAttentionConfig? obj) { if ((object?)this is null) { return ((object?)obj is null) ? 0 : -1; } else if ((object?)obj is null) { return 1; } else { int num = 0; num = ((BlockSize > obj.BlockSize) ? 1 : 0) - ((BlockSize < obj.BlockSize) ? 1 : 0); if (num < 0) { return num; } else if (num > 0) { return num; } else { return ((MaxBlocks > obj.MaxBlocks) ? 1 : 0) - ((MaxBlocks < obj.MaxBlocks) ? 1 : 0); } } }
        public int CompareTo(object? obj) { return CompareTo((PagedAttentionConfig?)obj); }
        /// <summary>
        /// comp is not used; the ordering matches the typed overload.
        /// </summary>
        public int CompareTo(object? obj, System.Collections.IComparer comp) { var objTyped = (PagedAttentionConfig?)obj; if ((object?)this is null) { return ((object?)objTyped is null) ? 0 : -1; } else if ((object?)objTyped is null) { return 1; } else { int num = 0; num = ((BlockSize > objTyped.BlockSize) ? 1 : 0) - ((BlockSize < objTyped.BlockSize) ? 1 : 0); if (num < 0) { return num; } else if (num > 0) { return num; } else { return ((MaxBlocks > objTyped.MaxBlocks) ? 1 : 0) - ((MaxBlocks < objTyped.MaxBlocks) ? 1 : 0); } } }
        /// <summary>
        /// MaxBlocks is mixed first, then BlockSize, each step shifting the running value and
        /// adding a fixed constant.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) { unchecked { if ((object?)this is null) { return 0; } else { int num = 0; num = -1640531527 + (MaxBlocks + ((num << 6) + (num >> 2))); num = -1640531527 + (BlockSize + ((num << 6) + (num >> 2))); return num; } } }
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        /// <summary>
        /// Two configs are equal when both sizes match; a null argument is never equal.
        /// </summary>
        public bool Equals(PagedAttentionConfig? obj, System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && ((BlockSize == obj.BlockSize) && (MaxBlocks == obj.MaxBlocks)); } }
        public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is PagedAttentionConfig other && Equals(other, comp); }
        public bool Equals(PagedAttentionConfig? obj) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && ((BlockSize == obj.BlockSize) && (MaxBlocks == obj.MaxBlocks)); } }
        public override bool Equals(object? obj) { return obj is PagedAttentionConfig other && Equals(other); }
    }

    /// <summary>
    /// Functions that operate on PagedAttentionConfig (module-level static class in C#).
    /// </summary>
    public static partial class PagedAttentionConfigModule
    {
        /// <summary>
        /// Default PagedAttention configuration.
        /// </summary>
        public static PagedAttentionConfig defaultConfig => PagedAttention.defaultConfig;
    }
}
