/*
 * Defines a run of error cases nested inside CyvivexError. Each case class derives from
 * CyvivexError, passes its own fixed tag to the base constructor, and keeps its payload in
 * readonly fields exposed through get-only properties. The tags here run from 10 to 25, one per
 * case with no gaps. The CompilationMapping attribute on each property pairs that same tag with
 * the field's zero-based position, and FSharp.Core reflection reads a case's fields in that order.
 * Constructors are internal and validate nothing, so nulls, empty strings and arrays are stored
 * exactly as passed.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types
{
  public partial class CyvivexError : IEquatable<CyvivexError>, IStructuralEquatable, IComparable<CyvivexError>,
      IComparable, IStructuralComparable
  {
    public partial class FineTuningStageInvalid : CyvivexError
    {
      /// <summary>
      /// Keeps every field and property of CyvivexError from being trimmed away, since members
      /// reached only through reflection are invisible to the trimmer. The number passed to base is
      /// this case's tag (10), and it must equal the case number in the CompilationMapping
      /// attributes below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal FineTuningStageInvalid(FineTuningStage _expected, FineTuningStage _actual) : base(10)
      {
        // Fields are assigned in parameter order; the positions 0 and 1 on expected and actual
        // below follow that same order.
        this._expected = _expected;
        this._actual = _actual;
      }
      /// <summary>
      /// Position 0 of case 10. Reordering these properties without renumbering them would change
      /// which value reflection reports as the first field.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
      [DebuggerNonUserCode]
      public FineTuningStage expected
      {
        [DebuggerNonUserCode]
        get { return _expected; }
      }
      /// <summary>
      /// Position 1 of case 10, so a case built as (a, b) reports its fields in the order a, b.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 10, 1)]
      [DebuggerNonUserCode]
      public FineTuningStage actual
      {
        [DebuggerNonUserCode]
        get { return _actual; }
      }
    }

    /// <summary>
    /// Case 11 carries two strings, a target and a reason. [Serializable] lets runtime
    /// serialization walk the instance fields, so the readonly fields below make up the serialized
    /// shape.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class LoraTargetMismatch : CyvivexError
    {
      /// <summary>
      /// Hidden from the debugger's variable view so that only the public property shows and each
      /// value is not listed twice.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _target;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// The same trimming guard as the other cases. Tag 11 here must match the first number in
      /// both CompilationMapping attributes of this class.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal LoraTargetMismatch(string _target, string _reason) : base(11)
      {
        this._target = _target;
        this._reason = _reason;
      }
      /// <summary>
      /// Field 0 of case 11 is target and field 1 is reason, matching the order of the constructor
      /// arguments.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 11, 0)]
      [DebuggerNonUserCode]
      public string target
      {
        [DebuggerNonUserCode]
        get { return _target; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 11, 1)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 12 pairs a donor string with two int sizes. The constructor does not check that the
    /// sizes differ, so a case built with 768 and 1024 simply stores and reports both numbers.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class DonorDimensionMismatch : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _donor;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _expected;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _actual;

      /// <summary>
      /// Tag 12 must agree with the three CompilationMapping attributes below, which number donor,
      /// expected and actual as positions 0, 1 and 2.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal DonorDimensionMismatch(string _donor, int _expected, int _actual) : base(12)
      {
        // Assignments follow parameter order; each readonly field can be set only here.
        this._donor = _donor;
        this._expected = _expected;
        this._actual = _actual;
      }
      [CompilationMapping(SourceConstructFlags.Field, 12, 0)]
      [DebuggerNonUserCode]
      public string donor
      {
        [DebuggerNonUserCode]
        get { return _donor; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 12, 1)]
      [DebuggerNonUserCode]
      public int expected
      {
        [DebuggerNonUserCode]
        get { return _expected; }
      }
      /// <summary>
      /// Position 2 of case 12. A case built as (d, 768, 1024) therefore reflects as d, 768, 1024,
      /// in that order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 12, 2)]
      [DebuggerNonUserCode]
      public int actual
      {
        [DebuggerNonUserCode]
        get { return _actual; }
      }
    }

    /// <summary>
    /// Case 13 holds two strings, donor and key, and both are stored as given, even when null or
    /// empty.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class DonorKeyNotFound : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _donor;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _key;

      /// <summary>
      /// Tag 13, which must match both CompilationMapping attributes of this class.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal DonorKeyNotFound(string _donor, string _key) : base(13)
      {
        this._donor = _donor;
        this._key = _key;
      }
      [CompilationMapping(SourceConstructFlags.Field, 13, 0)]
      [DebuggerNonUserCode]
      public string donor
      {
        [DebuggerNonUserCode]
        get { return _donor; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 13, 1)]
      [DebuggerNonUserCode]
      public string key
      {
        [DebuggerNonUserCode]
        get { return _key; }
      }
    }

    /// <summary>
    /// Case 14 holds a parameter name and two long arrays, one expected and one actual.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class DonorShapeMismatch : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _parameterName;
      /// <summary>
      /// Only the array reference is kept, not a copy. A caller that later writes into the array it
      /// passed in changes what this case reports.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly long[] _expectedShape;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly long[] _actualShape;

      /// <summary>
      /// Tag 14. The positions 0, 1 and 2 on the properties follow the order of parameterName,
      /// expectedShape and actualShape here.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal DonorShapeMismatch(string _parameterName, long[] _expectedShape, long[] _actualShape) : base(14)
      {
        this._parameterName = _parameterName;
        this._expectedShape = _expectedShape;
        this._actualShape = _actualShape;
      }
      [CompilationMapping(SourceConstructFlags.Field, 14, 0)]
      [DebuggerNonUserCode]
      public string parameterName
      {
        [DebuggerNonUserCode]
        get { return _parameterName; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 14, 1)]
      [DebuggerNonUserCode]
      public long[] expectedShape
      {
        // Returns the stored array itself. readonly only fixes the reference, so callers can still
        // change its elements through this getter.
        [DebuggerNonUserCode]
        get { return _expectedShape; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 14, 2)]
      [DebuggerNonUserCode]
      public long[] actualShape
      {
        [DebuggerNonUserCode]
        get { return _actualShape; }
      }
    }

    /// <summary>
    /// Case 15 stores a path and a reason string, at positions 0 and 1.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class DonorLoadFailed : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _path;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 15, which must match both CompilationMapping attributes of this class.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal DonorLoadFailed(string _path, string _reason) : base(15)
      {
        this._path = _path;
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 15, 0)]
      [DebuggerNonUserCode]
      public string path
      {
        [DebuggerNonUserCode]
        get { return _path; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 15, 1)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 16 stores a language string and a reason string, at positions 0 and 1.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class FastTextLoadFailed : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _language;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 16, which must match both CompilationMapping attributes of this class.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal FastTextLoadFailed(string _language, string _reason) : base(16)
      {
        this._language = _language;
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 16, 0)]
      [DebuggerNonUserCode]
      public string language
      {
        [DebuggerNonUserCode]
        get { return _language; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 16, 1)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 17 carries a single reason string, so reflection sees exactly one field, at position 0.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class WechselAlignmentFailed : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 17. A one-argument constructor means this case's payload is just the reason.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal WechselAlignmentFailed(string _reason) : base(17)
      {
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 17, 0)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 18 carries only a path, which is reported at position 0.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class FisherMatrixNotFound : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _path;

      /// <summary>
      /// Tag 18, which must match the single CompilationMapping attribute below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal FisherMatrixNotFound(string _path) : base(18)
      {
        this._path = _path;
      }
      [CompilationMapping(SourceConstructFlags.Field, 18, 0)]
      [DebuggerNonUserCode]
      public string path
      {
        [DebuggerNonUserCode]
        get { return _path; }
      }
    }

    /// <summary>
    /// Case 19 carries only a reason string. Its payload has the same shape as cases 17, 20, 21, 22
    /// and 24, so these cases can be told apart only by their type or tag.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class FisherComputationFailed : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 19, which must match the single CompilationMapping attribute below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal FisherComputationFailed(string _reason) : base(19)
      {
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 19, 0)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 20 carries only a reason string.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class MergeValidationFailed : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 20, which must match the single CompilationMapping attribute below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal MergeValidationFailed(string _reason) : base(20)
      {
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 20, 0)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 21 carries only a reason string. It has the same payload shape as cases 20 and 22, so a
    /// handler that matches on type must name each case separately.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class MergeIncompatible : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 21, which must match the single CompilationMapping attribute below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal MergeIncompatible(string _reason) : base(21)
      {
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 21, 0)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 22 carries only a reason string.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class MergeFailed : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 22, which must match the single CompilationMapping attribute below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal MergeFailed(string _reason) : base(22)
      {
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 22, 0)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    /// <summary>
    /// Case 23 carries one string, domain, at position 0.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class DataSourceEmpty : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _domain;

      /// <summary>
      /// Tag 23, which must match the single CompilationMapping attribute below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal DataSourceEmpty(string _domain) : base(23)
      {
        this._domain = _domain;
      }
      [CompilationMapping(SourceConstructFlags.Field, 23, 0)]
      [DebuggerNonUserCode]
      public string domain
      {
        [DebuggerNonUserCode]
        get { return _domain; }
      }
    }

    /// <summary>
    /// Case 24 carries only a reason string.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class MixtureWeightsInvalid : CyvivexError
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 24, which must match the single CompilationMapping attribute below.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal MixtureWeightsInvalid(string _reason) : base(24)
      {
        this._reason = _reason;
      }
      [CompilationMapping(SourceConstructFlags.Field, 24, 0)]
      [DebuggerNonUserCode]
      public string reason
      {
        [DebuggerNonUserCode]
        get { return _reason; }
      }
    }

    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public partial class MmapLoadFailed : CyvivexError
    {
      /// <summary>
      /// Case 25 keeps a path and a reason. With this tag, the cases in this file cover 10 through
      /// 25 with no gaps.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _path;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _reason;

      /// <summary>
      /// Tag 25. It must differ from every other case's tag, because the base type stores only this
      /// number to tell the cases apart.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CyvivexError))]
      [DebuggerNonUserCode]
      internal MmapLoadFailed(string _path, string _reason) : base(25)
      {
        // Path is assigned before reason, the same order as the constructor parameters.
        this._path = _path;
        this._reason = _reason;
      }
    }
  }
}
