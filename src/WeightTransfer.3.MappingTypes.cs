/*
 * Defines two strategy types for weight transfer. Each is a closed set of cases with structural
 * equality, ordering and hashing, built on FSharp.Core helpers. LayerMappingStrategy has three
 * cases: two fieldless cases, each served as one shared instance, and a SkipTransfer case that
 * carries a set of ints and is built through NewSkipTransfer. Every comparison, equality and hash
 * method looks at the case tag first, so values of different cases are never equal and only cases
 * with data go on to compare fields. DonorKeyMapping follows the same pattern for case 4, which
 * holds a MoETransferConfig, and case 5, which holds a string-to-string map, and debugger proxies
 * show those payloads.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
  public static partial class WeightTransfer
  {
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class LayerMappingStrategy : IEquatable<LayerMappingStrategy>, IStructuralEquatable, IComparable<LayerMappingStrategy>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Shared instance returned by StridedSampling; the case has no fields, so one object serves
      /// every use.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly LayerMappingStrategy _unique_StridedSampling = new _StridedSampling();

      /// <summary>
      /// Union case 0. Callers get the same instance each time, but equality still goes through
      /// Tag, so any two _StridedSampling objects compare equal.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static LayerMappingStrategy StridedSampling
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get => _unique_StridedSampling;
      }

      /// <summary>
      /// Uses a type test rather than a reference check, so it holds for any _StridedSampling
      /// instance.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsStridedSampling => this is _StridedSampling;

      /// <summary>
      /// Single shared instance for case 1, used the same way as _unique_StridedSampling.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly LayerMappingStrategy _unique_PrefixTransfer = new _PrefixTransfer();

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static LayerMappingStrategy PrefixTransfer
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        get => _unique_PrefixTransfer;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsPrefixTransfer => this is _PrefixTransfer;

      /// <summary>
      /// Case 2 is the only LayerMappingStrategy case with data, and each call allocates a new
      /// SkipTransfer around the given set.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      public static LayerMappingStrategy NewSkipTransfer(FSharpSet<int> _skip) => new SkipTransfer(_skip);

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsSkipTransfer => this is SkipTransfer;

      /// <summary>
      /// Tag drives ordering in CompareTo. The fallback arm returns 0 for any instance that is
      /// neither SkipTransfer nor _PrefixTransfer, and that is how _StridedSampling gets tag 0.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag => this switch
      {
        SkipTransfer => 2,
        _PrefixTransfer => 1,
        _ => 0
      };

      /// <summary>
      /// Backs the DebuggerDisplay attributes on this type and its case classes, using F#
      /// structured printing so the debugger shows the case and any payload.
      /// </summary>
      [DebuggerNonUserCode]
      [SpecialName]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LayerMappingStrategy, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// Uses structured "%+A" formatting, so the string names the case and, for SkipTransfer,
      /// includes its set.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LayerMappingStrategy, string>, Unit, string, string, LayerMappingStrategy>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Orders by Tag first, then by payload. For example, SkipTransfer (2) against
      /// StridedSampling (0) returns 2 - 0 = 2, so SkipTransfer sorts after it, and two
      /// PrefixTransfer values return 0.
      /// </summary>
      public int CompareTo(LayerMappingStrategy obj)
      {
        // A null argument counts as smaller, so any instance sorts after null.
        if (obj == null)
        {
          return 1;
        }

        int thisTag = Tag;
        int objTag = obj.Tag;
        if (thisTag != objTag)
        {
          return thisTag - objTag;
        }

        // Both tags are equal here, so the cast of obj to SkipTransfer cannot fail, and the two
        // sets are compared with the default generic comparer.
        if (this is SkipTransfer skipTransfer)
        {
          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, skipTransfer._skip, ((SkipTransfer)obj)._skip);
        }

        return 0;
      }

      /// <summary>
      /// Throws InvalidCastException when obj is not a LayerMappingStrategy; a null obj passes the
      /// cast and returns 1.
      /// </summary>
      public int CompareTo(object obj) => CompareTo((LayerMappingStrategy)obj);

      /// <summary>
      /// Same ordering as CompareTo(LayerMappingStrategy), but passes the caller's comparer down to
      /// the set comparison.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        LayerMappingStrategy other = (LayerMappingStrategy)obj;
        if (other == null)
        {
          return 1;
        }

        int thisTag = Tag;
        int otherTag = other.Tag;
        if (thisTag != otherTag)
        {
          return thisTag - otherTag;
        }

        if (this is SkipTransfer skipTransfer)
        {
          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, skipTransfer._skip, ((SkipTransfer)other)._skip);
        }

        return 0;
      }

      /// <summary>
      /// Mixes the SkipTransfer set's hash with a fixed offset from its tag. With num = 2, (2
      /// &lt;&lt; 6) + (2 &gt;&gt; 2) = 128 + 0 = 128, so the result is -1640531527 + (setHash +
      /// 128), wrapping in the default unchecked int arithmetic.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this is SkipTransfer skipTransfer)
        {
          int num = 2;
          return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, skipTransfer._skip) + ((num << 6) + (num >> 2)));
        }

        // Fieldless cases hash to their tag alone (0 or 1), which matches Equals treating same-tag
        // fieldless values as equal.
        return Tag;
      }

      /// <summary>
      /// Goes through the generic F# equality comparer so the default hash agrees with Equals.
      /// </summary>
      public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Returns false for null or a different tag before any cast; for SkipTransfer, compares the
      /// sets with the supplied comparer.
      /// </summary>
      public bool Equals(LayerMappingStrategy obj, IEqualityComparer comp)
      {
        if (obj == null || Tag != obj.Tag)
        {
          return false;
        }

        if (this is SkipTransfer skipTransfer)
        {
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, skipTransfer._skip, ((SkipTransfer)obj)._skip);
        }

        return true;
      }

      /// <summary>
      /// Returns false for any object that is not a LayerMappingStrategy, null included.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) => (obj is LayerMappingStrategy) ? Equals((LayerMappingStrategy)obj, comp) : false;

      /// <summary>
      /// Makes the same tag check as the comparer overload, but compares SkipTransfer sets with
      /// default generic equality instead of a passed comparer.
      /// </summary>
      public bool Equals(LayerMappingStrategy obj)
      {
        if (obj == null || Tag != obj.Tag)
        {
          return false;
        }

        if (this is SkipTransfer skipTransfer)
        {
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(skipTransfer._skip, ((SkipTransfer)obj)._skip);
        }

        return true;
      }

      public sealed override bool Equals(object obj) => (obj is LayerMappingStrategy) ? Equals((LayerMappingStrategy)obj) : false;


      /// <summary>
      /// Case 0 has no fields, and its proxy and display attribute give it the same debugger view
      /// as the other cases.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(_StridedSamplingDebugTypeProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class _StridedSampling : LayerMappingStrategy
      {
        /// <summary>
        /// Tells the trimmer to keep LayerMappingStrategy's fields and properties whenever this
        /// constructor is kept.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerMappingStrategy))]
        [DebuggerNonUserCode]
        internal _StridedSampling() : base()
        {
        }
      }

      /// <summary>
      /// Case 1 is also fieldless and is shared through _unique_PrefixTransfer.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof(_PrefixTransferDebugTypeProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class _PrefixTransfer : LayerMappingStrategy
      {
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerMappingStrategy))]
        [DebuggerNonUserCode]
        internal _PrefixTransfer() : base()
        {
        }
      }

      /// <summary>
      /// The internal constructor stops code outside the assembly from deriving new cases.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerMappingStrategy))]
      [DebuggerNonUserCode]
      internal LayerMappingStrategy()
      {
      }
    }

    public partial class DonorKeyMapping : IEquatable<DonorKeyMapping>, IStructuralEquatable, IComparable<DonorKeyMapping>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Hashes by case. Tags other than 4 and 5 return _tag alone. Case 4 adds its config's
      /// comparer-aware hash plus (4 &lt;&lt; 6) + (4 &gt;&gt; 2) = 257, and case 5 adds the map's
      /// hash plus (5 &lt;&lt; 6) + (5 &gt;&gt; 2) = 321, each on top of -1640531527.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        DonorKeyMapping donorKeyMapping = this;
        if (donorKeyMapping == null)
        {
          return 0;
        }

        DonorKeyMapping donorKeyMapping2 = donorKeyMapping;
        switch (donorKeyMapping2.Tag)
        {
          default:
            return _tag;
          case 4:
            {
              DeepSeekV3MoEMapping deepSeekV3MoEMapping = (DeepSeekV3MoEMapping)donorKeyMapping2;
              int num = 4;
              return (-1640531527 + (deepSeekV3MoEMapping.item.GetHashCode(comp) + ((num << 6) + (num >> 2)))) | 0;
            }
          case 5:
            {
              CustomMapping customMapping = (CustomMapping)donorKeyMapping2;
              int num = 5;
              return (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, customMapping._map) + ((num << 6) + (num >> 2)))) | 0;
            }
        }
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Two values are equal only when they share _tag and, for cases 4 and 5, their payloads
      /// match under the supplied comparer. Other tags are equal on the tag alone.
      /// </summary>
      public bool Equals(DonorKeyMapping obj, IEqualityComparer comp)
      {
        DonorKeyMapping donorKeyMapping = this;
        if (donorKeyMapping != null)
        {
          return obj != null && _tag == obj._tag && donorKeyMapping.Tag switch
          {
            4 => ((DeepSeekV3MoEMapping)donorKeyMapping).item.Equals(((DeepSeekV3MoEMapping)(object)obj).item, comp),
            5 => LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((CustomMapping)donorKeyMapping)._map, ((CustomMapping)(object)obj)._map),
            _ => true,
          };
        }

        return obj == null;
      }

      /// <summary>
      /// Returns false for any object that is not a DonorKeyMapping, null included.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (obj is DonorKeyMapping)
        {
          return Equals((DonorKeyMapping)obj, comp);
        }

        return false;
      }

      /// <summary>
      /// Makes the same checks as the comparer overload, but case 4 uses MoETransferConfig's own
      /// Equals and case 5 uses default generic map equality.
      /// </summary>
      public bool Equals(DonorKeyMapping obj)
      {
        DonorKeyMapping donorKeyMapping = this;
        if (donorKeyMapping != null)
        {
          return obj != null && _tag == obj._tag && donorKeyMapping.Tag switch
          {
            4 => ((DeepSeekV3MoEMapping)donorKeyMapping).item.Equals(((DeepSeekV3MoEMapping)(object)obj).item),
            5 => LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((CustomMapping)donorKeyMapping)._map, ((CustomMapping)(object)obj)._map),
            _ => true,
          };
        }

        return obj == null;
      }

      public sealed override bool Equals(object obj)
      {
        if (obj is DonorKeyMapping)
        {
          return Equals((DonorKeyMapping)obj);
        }

        return false;
      }

      /// <summary>
      /// Case 4 holds one MoETransferConfig, and its constructor passes 4 to the base so _tag marks
      /// the case.
      /// </summary>
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(DeepSeekV3MoEMappingDebugTypeProxy))]
      [SpecialName]
      public class DeepSeekV3MoEMapping : DonorKeyMapping
      {
        /// <summary>
        /// The field is readonly, so the config reference used by hashing and equality cannot be
        /// swapped after construction.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly MoETransferConfig item;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DonorKeyMapping))]
        [DebuggerNonUserCode]
        internal DeepSeekV3MoEMapping(MoETransferConfig item)
          : base(4)
        {
          this.item = item;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        public MoETransferConfig Item => item;
      }

      /// <summary>
      /// Case 5 holds a string-to-string F# map and is tagged 5 through its constructor.
      /// </summary>
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(CustomMappingDebugTypeProxy))]
      [SpecialName]
      public class CustomMapping : DonorKeyMapping
      {
        /// <summary>
        /// Holds a readonly reference to an immutable FSharpMap, so the map's hash stays the same
        /// for the life of the object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpMap<string, string> _map;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DonorKeyMapping))]
        [DebuggerNonUserCode]
        internal CustomMapping(FSharpMap<string, string> _map)
          : base(5)
        {
          this._map = _map;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
        public FSharpMap<string, string> map => _map;
      }

      /// <summary>
      /// The debugger shows this proxy in place of a DeepSeekV3MoEMapping, listing Item and hiding
      /// the proxy's own _obj field.
      /// </summary>
      [SpecialName]
      internal class DeepSeekV3MoEMappingDebugTypeProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeepSeekV3MoEMapping _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DonorKeyMapping))]
        [DebuggerNonUserCode]
        public DeepSeekV3MoEMappingDebugTypeProxy(DeepSeekV3MoEMapping obj)
        {
          _obj = obj;
        }

        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        public MoETransferConfig Item => _obj.item;
      }

      /// <summary>
      /// Same proxy pattern for CustomMapping, showing its payload under the name map.
      /// </summary>
      [SpecialName]
      internal class CustomMappingDebugTypeProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CustomMapping _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DonorKeyMapping))]
        [DebuggerNonUserCode]
        public CustomMappingDebugTypeProxy(CustomMapping obj)
        {
          _obj = obj;
        }

        /// <summary>
        /// Carries the same field mapping as CustomMapping.map, so the debugger lists it as field 0
        /// of case 5.
        /// </summary>
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
        public FSharpMap<string, string> map => _obj._map;
      }
    }
  }
}
