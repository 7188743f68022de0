/*
 * Wraps a single disposed flag in a struct, with F#-style equality, ordering and hashing that look
 * only at that flag.
 */
using System;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// Mutable flag recording whether a resource has already been disposed.
    /// </summary>
    [Serializable]
    internal struct DisposeGuard : IEquatable<DisposeGuard>, System.Collections.IStructuralEquatable, IComparable<DisposeGuard>, IComparable, System.Collections.IStructuralComparable
    {
        internal bool _disposed;
        /// <summary>
        /// Because this is a struct, a guard read into a local or returned from a property is a
        /// copy. Setting Disposed on it does not change the original.
        /// </summary>
        internal bool Disposed
        {
            readonly get => _disposed;
            set => _disposed = value;
        }
        internal DisposeGuard(bool disposed)
        {
            _disposed = disposed;
        }
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DisposeGuard, string>>(new PrintfFormat<FSharpFunc<DisposeGuard, string>, Unit, string, string, DisposeGuard>("%+A")).Invoke(this);
        /// <summary>
        /// Orders false before true. The result is the difference of the two flags taken as 0 or 1,
        /// so it is always -1, 0 or 1.
        /// </summary>
        public int CompareTo(DisposeGuard obj) { return (_disposed ? 1 : 0) - (obj._disposed ? 1 : 0); }
        /// <summary>
        /// Unboxing a null or non-DisposeGuard argument throws, since the cast is to a value type.
        /// </summary>
        public int CompareTo(object? obj) { return CompareTo((DisposeGuard)obj!); }
        /// <summary>
        /// comp is ignored; the ordering matches the typed overload.
        /// </summary>
        public int CompareTo(object? obj, System.Collections.IComparer comp) { var objTyped = (DisposeGuard)obj!; return (_disposed ? 1 : 0) - (objTyped._disposed ? 1 : 0); }
        /// <summary>
        /// The hash depends only on the flag, so guards in the same state hash alike.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) { unchecked { int hashCode = 0; hashCode = -1640531527 + ((_disposed ? 1 : 0) + ((hashCode << 6) + (hashCode >> 2))); return hashCode; } }
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        internal bool Equals(DisposeGuard obj, System.Collections.IEqualityComparer comp) { return _disposed == obj._disposed; }
        public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is DisposeGuard other && _disposed == other._disposed; }
        public bool Equals(DisposeGuard obj) { return _disposed == obj._disposed; }
        public override bool Equals(object? obj) { return obj is DisposeGuard other && _disposed == other._disposed; }
    }
}
