using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class MemoryHierarchy
    {
        /// Sum of element-wise products over the shorter length.
        internal static float dotProduct(float[] a, float[] b)
        {
            float sum = 0.0f;
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
                sum += a[i] * b[i];
            return sum;
        }

        /// CompressedCacheState ordering after the three lists: the four counters in field order.
        internal static int compareCacheStateRest(CompressedCacheState @this, CompressedCacheState obj, Unit unitVar)
        {
            int c = @this.recentCount.CompareTo(obj.recentCount);
            if (c != 0) return c;
            c = @this.compressedCount.CompareTo(obj.compressedCount);
            if (c != 0) return c;
            c = @this.compressionRatio.CompareTo(obj.compressionRatio);
            if (c != 0) return c;
            return @this.maxTokens.CompareTo(obj.maxTokens);
        }

        /// The comparer-taking form compares the same int counters, so it shares compareCacheStateRest.
        internal static int compareCacheStateRestWith(CompressedCacheState @this, CompressedCacheState obj, Unit unitVar)
        {
            return compareCacheStateRest(@this, obj, unitVar);
        }

        /// Structural equality of all seven fields, the lists through comp.
        internal static bool equalsCacheStateWith(CompressedCacheState @this, CompressedCacheState obj, IEqualityComparer comp, Unit unitVar)
        {
            if (obj == null)
                return false;
            return ((IStructuralEquatable)@this.compressedEntriesRev).Equals(obj.compressedEntriesRev, comp)
                && ((IStructuralEquatable)@this.recentKeysRev).Equals(obj.recentKeysRev, comp)
                && ((IStructuralEquatable)@this.recentValuesRev).Equals(obj.recentValuesRev, comp)
                && @this.recentCount == obj.recentCount
                && @this.compressedCount == obj.compressedCount
                && @this.compressionRatio == obj.compressionRatio
                && @this.maxTokens == obj.maxTokens;
        }
    }
}
