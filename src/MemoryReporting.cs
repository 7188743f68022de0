/*
 * Builds a MemoryReport snapshot from a PagedKvCache. Block counts come from the free list and
 * MaxBlocks, and token totals and table sizes are summed over every registered sequence.
 * Fragmentation compares the unused slots in each sequence's last block with the slots of all used
 * blocks. MemoryReport is an immutable record with F#-style equality, hashing and ordering. The
 * helpers after report are shared by its CompareTo and Equals overloads.
 */
using System;
using Microsoft.FSharp.Core;
using static Cyvivex.Types;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// Memory utilization and fragmentation statistics for the paged KV cache.
    /// </summary>
    public static partial class MemoryReporting
    {
        /// <summary>
        /// Computes memory utilization and fragmentation statistics.
        /// </summary>
        public static MemoryReport report(PagedKvCache cache)
        {
            var total = cache.Config.MaxBlocks;
            var freeCount = cache.FreeList.Count;
            // Every block not on the free list counts as used.
            var used = total - freeCount;
            float q;
            // A MaxBlocks of zero gives utilization 0 rather than the NaN that 0f / 0 would
            // produce.
            if (total == 0)
            {
                q = 0.0F;
            }
            else
            {
                q = (float)used / total;
            }
            var utilization = q;
            var totalTokenCapacity = total * cache.Config.BlockSize;
            var storedTokens = 0;
            // Sequences that share blocks through forkSequence each count their full token count
            // here, and their full table length below. Both totals can therefore exceed what the
            // physical blocks hold.
            foreach (var kv_s_td in cache.Sequences)
            {
                storedTokens = storedTokens + kv_s_td.Value.TokenCount;
            }
            var logicalBlocksUsed = 0;
            foreach (var kv_s_td_1 in cache.Sequences)
            {
                logicalBlocksUsed = logicalBlocksUsed + kv_s_td_1.Value.BlockTable.LogicalToPhysical.Count;
            }
            var wastedSlots = 0;
            foreach (var kv_s_td_2 in cache.Sequences)
            {
                var tc = kv_s_td_2.Value.TokenCount;
                var bs = cache.Config.BlockSize;
                // Empty sequences add nothing, and so does a full last block. Example with
                // BlockSize 16: 40 tokens fill 40 % 16 = 8 slots of the third block, so 16 - 8 = 8
                // slots are wasted.
                if (tc > 0)
                {
                    var remainder = tc % bs;
                    if (remainder != 0)
                    {
                        wastedSlots = wastedSlots + (bs - remainder);
                    }
                }
            }
            // Example: 3 used blocks of 16 give 48 reserved slots. With the 8 wasted slots above,
            // the ratio is 8 / 48, about 0.167; with no used blocks it is 0.
            var reservedSlots = used * cache.Config.BlockSize;
            float r;
            if (reservedSlots == 0)
            {
                r = 0.0F;
            }
            else
            {
                r = (float)wastedSlots / reservedSlots;
            }
            var fragmentationRatio = r;
            return new MemoryReport(total, used, freeCount, utilization, totalTokenCapacity, storedTokens, logicalBlocksUsed, fragmentationRatio);
        }
        /// <summary>
        /// Mixes the fields in reverse declaration order, FragmentationRatio first, with floats
        /// hashed through comp; unitVar is not read.
        /// </summary>
        internal static int hashReport(System.Collections.IEqualityComparer comp, MemoryReport @this, Unit unitVar) { unchecked { int hashCode = 0; hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.FragmentationRatio) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (@this.LogicalBlocksUsed + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (@this.StoredTokens + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (@this.TotalTokenCapacity + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.Utilization) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (@this.FreeBlocks + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (@this.UsedBlocks + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (@this.TotalBlocks + ((hashCode << 6) + (hashCode >> 2))); return hashCode; } }
        /// <summary>
        /// Orders by the fields after TotalBlocks and UsedBlocks, in declaration order.
        /// </summary>
        internal static int compareRemaining(MemoryReport @this, MemoryReport obj, Unit unitVar) =>
            compareRemainingFrom(LanguagePrimitives.GenericComparer, @this, obj, false);
        /// <summary>
        /// Orders by every field after TotalBlocks, in declaration order; floats go through comp
        /// only when neither is less, greater or equal (NaN).
        /// </summary>
        internal static int compareRemainingWith(System.Collections.IComparer comp, MemoryReport @this, MemoryReport obj, Unit unitVar) =>
            compareRemainingFrom(comp, @this, obj, true);
        private static int compareRemainingFrom(System.Collections.IComparer comp, MemoryReport a, MemoryReport b, bool withUsed)
        {
            int c;
            // Math.Sign brings int CompareTo results to -1, 0 or 1, like the float comparisons.
            if (withUsed && (c = a.UsedBlocks.CompareTo(b.UsedBlocks)) != 0) return Math.Sign(c);
            if ((c = compareFloat(comp, a.Utilization, b.Utilization)) != 0) return c;
            if ((c = a.TotalTokenCapacity.CompareTo(b.TotalTokenCapacity)) != 0) return Math.Sign(c);
            if ((c = a.StoredTokens.CompareTo(b.StoredTokens)) != 0) return Math.Sign(c);
            if ((c = a.LogicalBlocksUsed.CompareTo(b.LogicalBlocksUsed)) != 0) return Math.Sign(c);
            return compareFloat(comp, a.FragmentationRatio, b.FragmentationRatio);
        }
        /// <summary>
        /// Ordered values give -1, 0 or 1 directly; comp decides only when a NaN is involved.
        /// </summary>
        private static int compareFloat(System.Collections.IComparer comp, float x, float y) =>
            x < y ? -1 : x > y ? 1 : x == y ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, x, y);
        /// <summary>
        /// Tests the fields after TotalBlocks for equality; floats compare with ==, so NaN differs.
        /// </summary>
        internal static bool equalsRemaining(MemoryReport @this, MemoryReport obj, Unit unitVar) =>
            @this.UsedBlocks == obj.UsedBlocks && @this.FreeBlocks == obj.FreeBlocks && @this.Utilization == obj.Utilization
            && @this.TotalTokenCapacity == obj.TotalTokenCapacity && @this.StoredTokens == obj.StoredTokens
            && @this.LogicalBlocksUsed == obj.LogicalBlocksUsed && @this.FragmentationRatio == obj.FragmentationRatio;
        /// <summary>
        /// As built by report, UsedBlocks + FreeBlocks equals TotalBlocks, and both ratios are 0
        /// when their divisor is 0.
        /// </summary>
        [Serializable]
        public sealed class MemoryReport : IEquatable<MemoryReport>, System.Collections.IStructuralEquatable, IComparable<MemoryReport>, IComparable, System.Collections.IStructuralComparable
        {
            internal int _totalBlocks;
            internal int _usedBlocks;
            internal int _freeBlocks;
            internal float _utilization;
            internal int _totalTokenCapacity;
            internal int _storedTokens;
            internal int _logicalBlocksUsed;
            internal float _fragmentationRatio;
            public int TotalBlocks => _totalBlocks;
            public int UsedBlocks => _usedBlocks;
            public int FreeBlocks => _freeBlocks;
            public float Utilization => _utilization;
            public int TotalTokenCapacity => _totalTokenCapacity;
            public int StoredTokens => _storedTokens;
            public int LogicalBlocksUsed => _logicalBlocksUsed;
            public float FragmentationRatio => _fragmentationRatio;
            public MemoryReport(int totalBlocks, int usedBlocks, int freeBlocks, float utilization, int totalTokenCapacity, int storedTokens, int logicalBlocksUsed, float fragmentationRatio)
            {
                _totalBlocks = totalBlocks;
                _usedBlocks = usedBlocks;
                _freeBlocks = freeBlocks;
                _utilization = utilization;
                _totalTokenCapacity = totalTokenCapacity;
                _storedTokens = storedTokens;
                _logicalBlocksUsed = logicalBlocksUsed;
                _fragmentationRatio = fragmentationRatio;
            }
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MemoryReport, string>>(new PrintfFormat<FSharpFunc<MemoryReport, string>, Unit, string, string, MemoryReport>("%+A")).Invoke(this);
            /// <summary>
            /// Orders by TotalBlocks, then UsedBlocks, then the rest through compareRemaining. A
            /// null argument sorts before this instance.
            /// </summary>
            public int CompareTo(MemoryReport? obj) { if ((object?)this is null) { return ((object?)obj is null) ? 0 : -1; } else if ((object?)obj is null) { return 1; } else { int num = 0; num = ((TotalBlocks > obj.TotalBlocks) ? 1 : 0) - ((TotalBlocks < obj.TotalBlocks) ? 1 : 0); if (num < 0) { return num; } else if (num > 0) { return num; } else { num = ((UsedBlocks > obj.UsedBlocks) ? 1 : 0) - ((UsedBlocks < obj.UsedBlocks) ? 1 : 0); if (num < 0) { return num; } else if (num > 0) { return num; } else { return compareRemaining(this, obj, null); } } } }
            /// <summary>
            /// A non-MemoryReport argument makes the cast throw InvalidCastException.
            /// </summary>
            public int CompareTo(object? obj) { return CompareTo((MemoryReport?)obj); }
            /// <summary>
            /// This overload compares only TotalBlocks itself and lets compareRemainingWith handle
            /// UsedBlocks, so both overloads order fields the same way.
            /// </summary>
            public int CompareTo(object? obj, System.Collections.IComparer comp) { var objTyped = (MemoryReport?)obj; if ((object?)this is null) { return ((object?)objTyped is null) ? 0 : -1; } else if ((object?)objTyped is null) { return 1; } else { int num = 0; num = ((TotalBlocks > objTyped.TotalBlocks) ? 1 : 0) - ((TotalBlocks < objTyped.TotalBlocks) ? 1 : 0); if (num < 0) { return num; } else if (num > 0) { return num; } else { return compareRemainingWith(comp, this, objTyped, null); } } }
            public int GetHashCode(System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return 0; } else { return hashReport(comp, this, null!); } }
            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            /// <summary>
            /// All eight fields are compared with ==, so a report holding a NaN ratio is not equal
            /// even to itself.
            /// </summary>
            public bool Equals(MemoryReport? obj, System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && ((TotalBlocks == obj.TotalBlocks) && ((UsedBlocks == obj.UsedBlocks) && ((FreeBlocks == obj.FreeBlocks) && ((Utilization == obj.Utilization) && ((TotalTokenCapacity == obj.TotalTokenCapacity) && ((StoredTokens == obj.StoredTokens) && ((LogicalBlocksUsed == obj.LogicalBlocksUsed) && (FragmentationRatio == obj.FragmentationRatio)))))))); } }
            public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is MemoryReport other && Equals(other, comp); }
            /// <summary>
            /// Same result as the comparer overload: TotalBlocks is tested here and the rest in
            /// equalsRemaining.
            /// </summary>
            public bool Equals(MemoryReport? obj) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && ((TotalBlocks == obj.TotalBlocks) && equalsRemaining(this, obj, null)); } }
            public override bool Equals(object? obj) { return obj is MemoryReport other && Equals(other); }
        }
    }
}
