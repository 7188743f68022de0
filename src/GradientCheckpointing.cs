/*
 * Formats byte counts with binary units, defines an immutable two-field memory snapshot with value
 * equality, hashing and ordering, and decides which layers to checkpoint. Snapshots order by
 * allocated bytes first, then by total bytes, and both equality and hashing use both fields. The
 * layer rule never picks the first or last layer, and a missing interval means every interior
 * layer is picked. None of these parts share state.
 */
using System;
using System.Collections;
using System.Globalization;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    /// <summary>
    /// Gradient Checkpointing controls.
    ///
    /// Gradient checkpointing (aka activation checkpointing) re-materializes
    /// intermediate activations on the fly during the backward pass by
    /// re-running forward computation for a subset of layers rather than
    /// caching every intermediate result.
    /// </summary>
    public static partial class GradientCheckpointing
    {
        /// <summary>Format a raw byte count into a human-readable string.</summary>
        public static string formatBytes(long bytes)
        {
            // The sign is split off so the unit thresholds compare the magnitude only: -1536
            // becomes "-1.50 KiB". The invariant culture keeps "." as the decimal separator
            // whatever the machine's locale is.
            long absBytes = Math.Abs(bytes);
            string sign = bytes < 0L ? "-" : "";
            // Thresholds are tested from largest to smallest, so a value takes the biggest unit it
            // reaches: 1024 gives "1.00 KiB", while 1023 stays "1023 B" with no decimals.
            if (absBytes >= 1024L * 1024L * 1024L)
                return sign + (absBytes / (1024.0 * 1024.0 * 1024.0)).ToString("F2", CultureInfo.InvariantCulture) + " GiB";
            else if (absBytes >= 1024L * 1024L)
                return sign + (absBytes / (1024.0 * 1024.0)).ToString("F2", CultureInfo.InvariantCulture) + " MiB";
            else if (absBytes >= 1024L)
                return sign + (absBytes / 1024.0).ToString("F2", CultureInfo.InvariantCulture) + " KiB";
            else
                return sign + absBytes.ToString(CultureInfo.InvariantCulture) + " B";
        }

        /// <summary>A snapshot of managed memory allocations.</summary>
        [Serializable]
        public sealed class MemorySnapshot : IEquatable<MemorySnapshot>, IStructuralEquatable, IComparable<MemorySnapshot>, IComparable, IStructuralComparable
        {
            public long AllocatedBytes { get; }
            public long TotalBytes { get; }

            public MemorySnapshot(long allocatedBytes, long totalBytes)
            {
                AllocatedBytes = allocatedBytes;
                TotalBytes = totalBytes;
            }

            public override string ToString()
            {
                // The text shows each value with an "L" suffix and puts a line break between the
                // two fields.
                return "{ AllocatedBytes = " + AllocatedBytes.ToString(CultureInfo.InvariantCulture) + "L\n  TotalBytes = "
                    + TotalBytes.ToString(CultureInfo.InvariantCulture) + "L }";
            }

            public int CompareTo(MemorySnapshot obj)
            {
                // A null argument sorts before every snapshot.
                if (obj == null)
                    return 1;
                // Total bytes only decide the order when allocated bytes tie: (10, 5) sorts before
                // (10, 7).
                int result = AllocatedBytes.CompareTo(obj.AllocatedBytes);
                if (result != 0)
                    return result;
                return TotalBytes.CompareTo(obj.TotalBytes);
            }

            public int CompareTo(object obj)
            {
                // A null argument passes through the cast and gives 1. An argument of any other
                // type makes the cast throw.
                return CompareTo((MemorySnapshot)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // The supplied comparer is ignored, so the result is always the plain field order.
                return CompareTo((MemorySnapshot)obj);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                int hash = 0;
                // The fields are folded in a fixed order, total bytes first, so swapping the two
                // values changes the hash. Because the seed is 0, this first step is just the
                // constant plus the hash of total bytes.
                hash = -1640531527 + (TotalBytes.GetHashCode() + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (AllocatedBytes.GetHashCode() + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                // The comparer is never used inside the hash, so both overloads return the same
                // value.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(MemorySnapshot obj, IEqualityComparer comp)
            {
                // The comparer is ignored here, so equality is always field-by-field.
                return Equals(obj);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                MemorySnapshot other = obj as MemorySnapshot;
                if (other != null)
                    return Equals(other, comp);
                return false;
            }

            public bool Equals(MemorySnapshot obj)
            {
                if (obj == null)
                    return false;
                return AllocatedBytes == obj.AllocatedBytes && TotalBytes == obj.TotalBytes;
            }

            public override bool Equals(object obj)
            {
                MemorySnapshot other = obj as MemorySnapshot;
                if (other != null)
                    return Equals(other);
                return false;
            }
        }

        /// <summary>
        /// Decide whether a given transformer layer index should be
        /// checkpointed (i.e. not cached during the forward pass).
        /// </summary>
        public static bool shouldCheckpointLayer(int layerIndex, int totalLayers, FSharpValueOption<int> checkpointEveryN)
        {
            // With two or fewer layers, every layer is either the first or the last, so none is
            // checkpointed.
            if (totalLayers <= 2)
                return false;
            else if (layerIndex == 0 || layerIndex == totalLayers - 1)
                return false;
            else if (checkpointEveryN.IsNone)
                return true;
            int n = checkpointEveryN.Value;
            // A zero or negative interval picks no layer, and n > 0 is tested first so % never
            // runs with 0. For 12 layers with n = 4, only layers 4 and 8 qualify: 0 and 11 are
            // excluded above.
            return n > 0 && (layerIndex % n) == 0;
        }
    }
}
