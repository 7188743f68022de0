/*
 * Defines the immutable records the paged cache is built from. A KvBlock holds one layer's key and
 * value tensors for a block plus its fill level. A BlockTable lists a sequence's physical block
 * ids in logical order. A SequenceState pairs that table with the sequence's token count. All
 * three expose read-only properties, print through F#'s "%+A" formatter, and define equality and
 * hashing over every field. BlockAllocator replaces whole KvBlock and SequenceState records rather
 * than changing them, but edits the List inside a BlockTable in place.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class PagedAttention
{
    /// <summary>
    /// A key-value block in paged storage. Each block holds K/V tensors for a fixed number of token slots.
    /// </summary>
    [Serializable]
    public sealed class KvBlock : IEquatable<KvBlock>, System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// The tensors are held by reference. KvBlock has no Dispose; PagedKvCache disposes them.
        /// </summary>
        internal TorchSharp.torch.Tensor _key;
        internal TorchSharp.torch.Tensor _value;
        /// <summary>
        /// Number of leading slots written, from 0 to BlockSize. appendTokens sets it to the end of
        /// its last write, and copyOnWrite carries it over to the copy.
        /// </summary>
        internal int _filledSlots;
        public TorchSharp.torch.Tensor Key => _key;
        public TorchSharp.torch.Tensor Value => _value;
        public int FilledSlots => _filledSlots;
        /// <summary>
        /// The DynamicDependency attribute keeps this type's fields when the assembly is trimmed,
        /// so reflection-based printing and comparison still find them.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(PagedAttention.KvBlock))]
        public KvBlock(TorchSharp.torch.Tensor key, TorchSharp.torch.Tensor value, int filledSlots)
        {
            _key = key;
            _value = value;
            _filledSlots = filledSlots;
        }
        /// <summary>
        /// Formats with F#'s structured "%+A" printer, which includes field names.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<KvBlock, string>>(new PrintfFormat<FSharpFunc<KvBlock, string>, Unit, string, string, KvBlock>("%+A")).Invoke(this);
        /// <summary>
        /// Fields are mixed in reverse declaration order, FilledSlots first, each step shifting the
        /// running value and adding a fixed constant. Tensors are hashed through the supplied
        /// comparer.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) { unchecked { if ((object?)this is null) { return 0; } int hashCode = 0; hashCode = -1640531527 + (FilledSlots + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TorchSharp.torch.Tensor>(comp, Value) + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TorchSharp.torch.Tensor>(comp, Key) + ((hashCode << 6) + (hashCode >> 2))); return hashCode; } }
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        /// <summary>
        /// Equal only when both tensors compare equal under comp and the fill levels match; a null
        /// argument is never equal.
        /// </summary>
        public bool Equals(KvBlock? obj, System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TorchSharp.torch.Tensor>(comp, Key, obj.Key) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TorchSharp.torch.Tensor>(comp, Value, obj.Value) && (FilledSlots == obj.FilledSlots)); } }
        public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is KvBlock other && Equals(other, comp); }
        /// <summary>
        /// Same test as the comparer overload, but through F#'s default equality-relation
        /// comparison.
        /// </summary>
        public bool Equals(KvBlock? obj) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TorchSharp.torch.Tensor>(Key, obj.Key) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TorchSharp.torch.Tensor>(Value, obj.Value) && (FilledSlots == obj.FilledSlots)); } }
        public override bool Equals(object? obj) { return obj is KvBlock other && Equals(other); }
    }

    /// <summary>
    /// Maps logical token positions to physical block indices.
    /// </summary>
    [Serializable]
    public sealed class BlockTable : IEquatable<BlockTable>, System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// The list is mutable and shared. The BlockTable stored for a sequence and the list
        /// appendTokens edits are the same object, which is why forkSequence copies it.
        /// </summary>
        public List<int> LogicalToPhysical { get; }
        [System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(PagedAttention.BlockTable))]
        public BlockTable(List<int> logicalToPhysical)
        {
            LogicalToPhysical = logicalToPhysical;
        }
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BlockTable, string>>(new PrintfFormat<FSharpFunc<BlockTable, string>, Unit, string, string, BlockTable>("%+A")).Invoke(this);
        /// <summary>
        /// Hashes the single list field through the supplied comparer, with the same shift-and-add
        /// mixing as the other records.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) { unchecked { if ((object?)this is null) { return 0; } int hashCode = 0; hashCode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<List<int>>(comp, LogicalToPhysical) + ((hashCode << 6) + (hashCode >> 2))); return hashCode; } }
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        /// <summary>
        /// Equality of two tables reduces to comparing their lists under comp.
        /// </summary>
        public bool Equals(BlockTable? obj, System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<List<int>>(comp, LogicalToPhysical, obj.LogicalToPhysical); } }
        public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is BlockTable other && Equals(other, comp); }
        public bool Equals(BlockTable? obj) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<List<int>>(LogicalToPhysical, obj.LogicalToPhysical); } }
        public override bool Equals(object? obj) { return obj is BlockTable other && Equals(other); }
    }

    /// <summary>
    /// A logical sequence's KV cache and block table.
    /// </summary>
    [Serializable]
    public sealed class SequenceState : IEquatable<SequenceState>, System.Collections.IStructuralEquatable
    {
        internal BlockTable _blockTable;
        /// <summary>
        /// Tokens written to the sequence. After appends of b-slot blocks, the table holds
        /// ceil(TokenCount / b) ids; for example, 40 tokens with b = 16 use 3 blocks.
        /// </summary>
        internal int _tokenCount;
        public BlockTable BlockTable => _blockTable;
        public int TokenCount => _tokenCount;
        [System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields, typeof(PagedAttention.SequenceState))]
        public SequenceState(BlockTable blockTable, int tokenCount)
        {
            _blockTable = blockTable;
            _tokenCount = tokenCount;
        }
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SequenceState, string>>(new PrintfFormat<FSharpFunc<SequenceState, string>, Unit, string, string, SequenceState>("%+A")).Invoke(this);
        /// <summary>
        /// TokenCount is mixed first, then the table's own hash.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) { unchecked { if ((object?)this is null) { return 0; } int hashCode = 0; hashCode = -1640531527 + (TokenCount + ((hashCode << 6) + (hashCode >> 2))); hashCode = -1640531527 + (BlockTable.GetHashCode(comp) + ((hashCode << 6) + (hashCode >> 2))); return hashCode; } }
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        /// <summary>
        /// Delegates to BlockTable's comparer-aware Equals, then compares token counts.
        /// </summary>
        public bool Equals(SequenceState? obj, System.Collections.IEqualityComparer comp) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (BlockTable.Equals(obj.BlockTable, comp) && (TokenCount == obj.TokenCount)); } }
        public bool Equals(object? obj, System.Collections.IEqualityComparer comp) { return obj is SequenceState other && Equals(other, comp); }
        public bool Equals(SequenceState? obj) { if ((object?)this is null) { return (object?)obj is null; } else { return !((object?)obj is null) && (BlockTable.Equals(obj.BlockTable) && (TokenCount == obj.TokenCount)); } }
        public override bool Equals(object? obj) { return obj is SequenceState other && Equals(other); }
    }
}
