/*
 * Gives three types equality, ordering and hashing by value. Nf4DataType is a struct judged only
 * by its _tag value. Nf4QuantizationConfig is a record of a data type, a block size and a
 * double-quantization flag. PromptInit is a closed set of three cases: RandomNormal, FromVocab
 * carrying token ids, and FromText carrying a string. The record compares its fields in declared
 * order and stops at the first difference, while PromptInit orders by case tag first and only then
 * by payload. Hash codes fold each value into a running total with a shift-and-add step, so equal
 * values hash alike.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types
{
  public partial struct Nf4DataType : global::System.IEquatable<global::Cyvivex.Types.Nf4DataType>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.Nf4DataType>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Orders purely by _tag: equal tags give 0, otherwise -1 or 1 depending on which tag is
    /// smaller. For example, tag 0 against tag 2 gives -1, and tag 2 against tag 0 gives 1. No
    /// other state of the struct takes part.
    /// </summary>
    public int CompareTo(global::Cyvivex.Types.Nf4DataType obj)
    {
      var tag1 = _tag;
      var tag2 = obj._tag;
      if (tag1 == tag2)
      {
          return 0;
      }
      return tag1 < tag2 ? -1 : 1;
    }

    /// <summary>
    /// Unboxes the argument. A boxed value of another type throws InvalidCastException, and null
    /// throws on the unboxing instead of sorting first.
    /// </summary>
    public int CompareTo(object obj)
    {
      return CompareTo((global::Cyvivex.Types.Nf4DataType)obj);
    }

    /// <summary>
    /// Uses the same tag ordering as the typed overload. comp is accepted for the
    /// IStructuralComparable contract but is never consulted.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      var i = (global::Cyvivex.Types.Nf4DataType)obj;
      var tag1 = _tag;
      var tag2 = i._tag;
      if (tag1 == tag2)
      {
          return 0;
      }
      return tag1 < tag2 ? -1 : 1;
    }

    /// <summary>
    /// The hash is the tag itself, which agrees with Equals because that also looks only at _tag.
    /// comp is ignored.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      return _tag;
    }

    /// <summary>
    /// Routes through the comparer overload with FSharp.Core's generic equality comparer, so both
    /// hash paths give the same value.
    /// </summary>
    public override int GetHashCode()
    {
      return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Tag equality alone decides; comp plays no part.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.Nf4DataType obj, global::System.Collections.IEqualityComparer comp)
    {
      var tag1 = _tag;
      var tag2 = obj._tag;
      return tag1 == tag2;
    }

    /// <summary>
    /// The type test runs before the unboxing cast, so null or a boxed value of any other type
    /// yields false rather than throwing.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      if (!(obj is global::Cyvivex.Types.Nf4DataType)) return false;
      var i = (global::Cyvivex.Types.Nf4DataType)obj;
      return Equals(i, comp);
    }

    /// <summary>
    /// Strongly typed tag equality. EqualityComparer&lt;Nf4DataType&gt;.Default uses this overload
    /// because the struct implements IEquatable, and the record's Equals relies on that comparer.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.Nf4DataType other)
    {
      var tag1 = _tag;
      var tag2 = other._tag;
      return tag1 == tag2;
    }

    public override bool Equals(object obj)
    {
      if (obj is global::Cyvivex.Types.Nf4DataType x)
      {
        return Equals(x);
      }
      return false;
    }

  }

  /// <summary>
  /// Record whose three fields are assigned only in the constructor shown here and exposed through
  /// getters only. Its equality, ordering and hash are all computed from exactly those three
  /// fields.
  /// </summary>
  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class Nf4QuantizationConfig : global::System.IEquatable<global::Cyvivex.Types.Nf4QuantizationConfig>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.Nf4QuantizationConfig>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Cyvivex.Types.Nf4DataType _dataType;

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int _blockSize;

    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal bool _doubleQuantization;

    /// <summary>
    /// The CompilationMapping indices 0, 1 and 2 on the properties give the field order. CompareTo
    /// examines the fields in that same order.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public global::Cyvivex.Types.Nf4DataType DataType
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get => _dataType;
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public int BlockSize
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get => _blockSize;
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public bool DoubleQuantization
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get => _doubleQuantization;
    }

    /// <summary>
    /// Stores the arguments as given. blockSize is not range-checked, so zero or negative values
    /// are accepted.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.Nf4QuantizationConfig))]
    public Nf4QuantizationConfig(global::Cyvivex.Types.Nf4DataType dataType, int blockSize, bool doubleQuantization)
    {
      _dataType = dataType;
      _blockSize = blockSize;
      _doubleQuantization = doubleQuantization;
    }

    /// <summary>
    /// Formats with F# "%+A", which prints the record with its field names.
    /// </summary>
    public override string ToString()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.Nf4QuantizationConfig, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.Nf4QuantizationConfig>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Reference-identical instances compare as 0, and a null argument ranks this instance higher
    /// (1). Otherwise the fields decide in order: data type tag, then block size, then the flag,
    /// where false sorts before true. Example: with equal data types, block sizes 64 and 128 give a
    /// negative result and the flag is never looked at.
    /// </summary>
    public int CompareTo(global::Cyvivex.Types.Nf4QuantizationConfig obj)
    {
      return ReferenceEquals(this, obj)
          ? 0
          : ReferenceEquals(null, obj)
          ? 1
          : global::System.Collections.Generic.Comparer<global::Cyvivex.Types.Nf4DataType>.Default.Compare(_dataType, obj._dataType) is var num && num != 0
          ? num
          : global::System.Collections.Generic.Comparer<int>.Default.Compare(_blockSize, obj._blockSize) is var num2 && num2 != 0
          ? num2
          : global::System.Collections.Generic.Comparer<bool>.Default.Compare(_doubleQuantization, obj._doubleQuantization);
    }

    /// <summary>
    /// A null argument passes the cast and reaches the typed overload, which returns 1. An object
    /// of another type throws InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
      return CompareTo((global::Cyvivex.Types.Nf4QuantizationConfig)obj);
    }

    /// <summary>
    /// The cast comes first, so a wrong type throws while null survives it and yields 1. comp is
    /// passed to the data type comparison, which ignores it; block size and flag use the default
    /// comparers.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      var i = (global::Cyvivex.Types.Nf4QuantizationConfig)obj;
      return ReferenceEquals(this, obj)
          ? 0
          : ReferenceEquals(null, obj)
          ? 1
          : _dataType.CompareTo(i._dataType, comp) is var num && num != 0
          ? num
          : global::System.Collections.Generic.Comparer<int>.Default.Compare(_blockSize, i._blockSize) is var num2 && num2 != 0
          ? num2
          : global::System.Collections.Generic.Comparer<bool>.Default.Compare(_doubleQuantization, i._doubleQuantization);
    }

    /// <summary>
    /// Folds the fields in reverse order: flag, then block size, then data type. Each step computes
    /// -1640531527 + (value + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)). The flag enters as 1 or 0, so
    /// after the first step the running hash is -1640531526 for true and -1640531527 for false. The
    /// int arithmetic wraps on overflow in the default unchecked context.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      var hash = 0;
      hash = -1640531527 + ((_doubleQuantization ? 1 : 0) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (_blockSize + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (_dataType.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
      return hash;
    }

    /// <summary>
    /// Delegates with the F# generic equality comparer, keeping GetHashCode consistent with Equals
    /// over the same three fields.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Identity short-circuits to true and a null argument to false before any field is read. The
    /// data type is then compared through its comparer-taking Equals, and block size and flag are
    /// compared directly.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.Nf4QuantizationConfig obj, global::System.Collections.IEqualityComparer comp)
    {
      return ReferenceEquals(this, obj)
          ? true
          : ReferenceEquals(null, obj)
          ? false
          : _dataType.Equals(obj._dataType, comp) && _blockSize == obj._blockSize && _doubleQuantization == obj._doubleQuantization;
    }

    /// <summary>
    /// The pattern test rejects null and other types with false before the typed overload runs.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      if (!(obj is global::Cyvivex.Types.Nf4QuantizationConfig i)) return false;
      return Equals(i, comp);
    }

    /// <summary>
    /// Performs the same field-by-field check as the comparer overload, but through the default
    /// equality comparers. For the struct field this means its IEquatable Equals, which is tag
    /// equality.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.Nf4QuantizationConfig obj)
    {
      return ReferenceEquals(this, obj)
          ? true
          : ReferenceEquals(null, obj)
          ? false
          : global::System.Collections.Generic.EqualityComparer<global::Cyvivex.Types.Nf4DataType>.Default.Equals(_dataType, obj._dataType) && global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_blockSize, obj._blockSize) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_doubleQuantization, obj._doubleQuantization);
    }

    public sealed override bool Equals(object obj)
    {
      if (obj is global::Cyvivex.Types.Nf4QuantizationConfig i)
      {
        return Equals(i);
      }
      return false;
    }

  }

  [global::System.Serializable]
  [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public abstract partial class PromptInit : global::System.IEquatable<global::Cyvivex.Types.PromptInit>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.PromptInit>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Every access returns the single shared _unique_RandomNormal instance. RandomNormal values
    /// are therefore reference-equal, and the identity checks in Equals and CompareTo settle them
    /// immediately.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Cyvivex.Types.PromptInit RandomNormal
    {
      [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return Types.PromptInit._unique_RandomNormal;
      }
    }

    /// <summary>
    /// A runtime type test against the nested _RandomNormal case class.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsRandomNormal
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is Types.PromptInit._RandomNormal;
      }
    }

    /// <summary>
    /// Wraps the array reference without copying it, because the constructor assigns it directly.
    /// Later writes to the caller's array therefore change this value's equality, ordering and
    /// hash.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static global::Cyvivex.Types.PromptInit NewFromVocab(int[] _tokenIds)
    {
      return new Types.PromptInit.FromVocab(_tokenIds);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsFromVocab
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is Types.PromptInit.FromVocab;
      }
    }

    /// <summary>
    /// Stores the string as given. A null text is accepted: the hash treats it as 0, and ordinal
    /// comparison sorts it before any string.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static global::Cyvivex.Types.PromptInit NewFromText(string _text)
    {
      return new Types.PromptInit.FromText(_text);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsFromText
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is Types.PromptInit.FromText;
      }
    }

    /// <summary>
    /// The tag is derived from the runtime type: FromText gives 2, FromVocab gives 1, and anything
    /// else gives 0, which covers RandomNormal. Values of different cases are ordered by these
    /// numbers, so RandomNormal &lt; FromVocab &lt; FromText.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is Types.PromptInit.FromText ? 2 : this is Types.PromptInit.FromVocab ? 1 : 0;
      }
    }

    /// <summary>
    /// Supplies the text for the DebuggerDisplay attribute, formatted with F# "%+0.8A".
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal object __DebugDisplay()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.PromptInit, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    /// <summary>
    /// Uses F# "%+A" structured formatting to print the case name and its payload.
    /// </summary>
    public override string ToString()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.PromptInit, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.PromptInit>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Identity gives 0 and a null argument gives 1. When the tags match, the payload decides:
    /// token arrays use FSharp.Core generic comparison with its default comparer, text uses ordinal
    /// comparison, and two RandomNormal values compare as 0. Different tags compare by tag alone,
    /// so FromVocab against FromText gives -1.
    /// </summary>
    public int CompareTo(global::Cyvivex.Types.PromptInit obj)
    {
      if (ReferenceEquals(this, obj)) return 0;
      if (ReferenceEquals(null, obj)) return 1;
      var tag1 = this.Tag;
      var tag2 = obj.Tag;
      if (tag1 == tag2)
      {
          if (this is Types.PromptInit.FromVocab fromvocab)
          {
              // This cast cannot fail, because equal tags imply the same runtime case.
              var fromvocab2 = (Types.PromptInit.FromVocab)obj;
              return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, fromvocab._tokenIds, fromvocab2._tokenIds);
          }
          if (this is Types.PromptInit.FromText fromtext)
          {
              var fromtext2 = (Types.PromptInit.FromText)obj;
              // Ordinal comparison works on UTF-16 code units, so "B" sorts before "a" (66 < 97).
              // The result may be any negative or positive number, so callers should test only its
              // sign.
              return System.String.CompareOrdinal(fromtext._text, fromtext2._text);
          }
          return 0;
      }
      return tag1 < tag2 ? -1 : 1;
    }

    /// <summary>
    /// A null argument reaches the typed overload and yields 1. An object of another type throws
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
      return CompareTo((global::Cyvivex.Types.PromptInit)obj);
    }

    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      // The cast precedes the identity checks, so an argument of the wrong type throws here.
      var i = (global::Cyvivex.Types.PromptInit)obj;
      if (ReferenceEquals(this, obj)) return 0;
      if (ReferenceEquals(null, obj)) return 1;
      var tag1 = this.Tag;
      var tag2 = i.Tag;
      if (tag1 == tag2)
      {
          if (this is Types.PromptInit.FromVocab fromvocab)
          {
              var fromvocab2 = (Types.PromptInit.FromVocab)obj;
              // Passes the caller's comp into the array comparison. The text branch below stays
              // ordinal whatever comp is.
              return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(comp, fromvocab._tokenIds, fromvocab2._tokenIds);
          }
          if (this is Types.PromptInit.FromText fromtext)
          {
              var fromtext2 = (Types.PromptInit.FromText)obj;
              return System.String.CompareOrdinal(fromtext._text, fromtext2._text);
          }
          return 0;
      }
      return tag1 < tag2 ? -1 : 1;
    }

    /// <summary>
    /// Hashes by case: FromVocab mixes its array hash with seed 1, FromText mixes its string hash
    /// with seed 2, and the remaining case returns its Tag. Seed 1 contributes (1 &lt;&lt; 6) + (1
    /// &gt;&gt; 2) = 64, so a FromVocab hash is -1640531527 + arrayHash + 64. Seed 2 contributes
    /// 128 in the same way for FromText.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this is Types.PromptInit.FromVocab fromvocab)
      {
        var hash = 1;
        return -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, fromvocab._tokenIds) + ((hash << 6) + (hash >> 2)));
      }

      if (this is Types.PromptInit.FromText fromtext)
      {
        var hash = 2;
        // A null text hashes as 0 instead of throwing.
        var textHash = fromtext._text == null ? 0 : fromtext._text.GetHashCode();
        return -1640531527 + (textHash + ((hash << 6) + (hash >> 2)));
      }

      // Only RandomNormal reaches this line, so the result is 0.
      return this.Tag;
    }

    /// <summary>
    /// Delegates with the F# generic equality comparer, so this hash agrees with the
    /// comparer-taking Equals.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// The tags must match before the payload casts below are valid. Arrays are compared element by
    /// element through comp, text uses ordinal string.Equals, and RandomNormal falls through to
    /// true.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.PromptInit obj, global::System.Collections.IEqualityComparer comp)
    {
      if (ReferenceEquals(this, obj)) return true;
      if (ReferenceEquals(null, obj)) return false;
      if (obj.Tag != this.Tag) return false;
      if (this is Types.PromptInit.FromVocab fromvocab)
      {
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, fromvocab._tokenIds, ((Types.PromptInit.FromVocab)obj)._tokenIds);
      }
      if (this is Types.PromptInit.FromText fromtext)
      {
        return string.Equals(fromtext._text, ((Types.PromptInit.FromText)obj)._text);
      }
      // Only RandomNormal reaches this line, and every instance of that case is equal to every
      // other.
      return true;
    }

    /// <summary>
    /// The as-cast turns null or another type into null, which returns false.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      var i = obj as global::Cyvivex.Types.PromptInit;
      if (i != null)
      {
        return Equals(i, comp);
      }
      return false;
    }

    /// <summary>
    /// Follows the same steps as the comparer overload. Arrays, however, use FSharp.Core's ER
    /// equality intrinsic instead of a supplied comparer.
    /// </summary>
    public bool Equals(global::Cyvivex.Types.PromptInit obj)
    {
      if (ReferenceEquals(this, obj)) return true;
      if (ReferenceEquals(null, obj)) return false;
      if (obj.Tag != this.Tag) return false;
      if (this is Types.PromptInit.FromVocab fromvocab)
      {
        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(fromvocab._tokenIds, ((Types.PromptInit.FromVocab)obj)._tokenIds);
      }
      if (this is Types.PromptInit.FromText fromtext)
      {
        return string.Equals(fromtext._text, ((Types.PromptInit.FromText)obj)._text);
      }
      return true;
    }

    public sealed override bool Equals(object obj)
    {
      var i = obj as global::Cyvivex.Types.PromptInit;
      if (i != null)
      {
        return Equals(i);
      }
      return false;
    }

    /// <summary>
    /// Case class for RandomNormal. It has no fields, and the shown code creates it only once, for
    /// _unique_RandomNormal.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialNameAttribute]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(Types.PromptInit.RandomNormalDebugTypeProxy))]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    internal class _RandomNormal : global::Cyvivex.Types.PromptInit
    {
      [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.PromptInit))]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal _RandomNormal()
      {
      }
    }

    /// <summary>
    /// Public case class, so callers can type-test for FromVocab and read tokenIds. Its constructor
    /// is internal, so outside code creates it through NewFromVocab.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialNameAttribute]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(Types.PromptInit.FromVocabDebugTypeProxy))]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    public class FromVocab : global::Cyvivex.Types.PromptInit
    {
      /// <summary>
      /// readonly fixes only the array reference. The array's elements remain writable through
      /// tokenIds.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int[] _tokenIds;

      [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int[] tokenIds
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get => _tokenIds;
      }

      [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.PromptInit))]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal FromVocab(int[] _tokenIds)
      {
        // Keeps the caller's array itself, so no copy is made.
        this._tokenIds = _tokenIds;
      }

    }

    /// <summary>
    /// Case class for text prompts, built like FromVocab. Outside code creates it through
    /// NewFromText and reads it through text.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialNameAttribute]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(Types.PromptInit.FromTextDebugTypeProxy))]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    public class FromText : global::Cyvivex.Types.PromptInit
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly string _text;

      [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string text
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get => _text;
      }

      /// <summary>
      /// The internal constructor means outside code must go through NewFromText.
      /// </summary>
      [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.PromptInit))]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal FromText(string _text)
      {
        this._text = _text;
      }

    }

    /// <summary>
    /// The static initializer creates the shared RandomNormal instance when PromptInit's type is
    /// initialized.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly Types.PromptInit _unique_RandomNormal = new Types.PromptInit._RandomNormal();

    /// <summary>
    /// The internal constructor limits subclasses to this assembly. Any further subclass would
    /// report Tag 0, hash to 0, and compare equal to RandomNormal.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.PromptInit))]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal PromptInit()
    {
    }
  }
}
