/*
 * Defines two immutable configuration records, one for prompt tuning and one for prefix tuning,
 * and a sum type PeftMethod whose three cases wrap a LoraConfig, a PromptTuningConfig or a
 * PrefixTuningConfig. Each record has no setters: its constructor sets its fields once, and its
 * public properties read them. Both records implement structural equality, hashing and ordering.
 * They go field by field in declaration order and hand the nested TrainingConfig and PromptInit
 * values to those types' own Equals, CompareTo and GetHashCode. Callers build PeftMethod values
 * through the New factory methods and tell the case apart with the Is properties or the Tag
 * number.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;


namespace Cyvivex
{
  public static partial class Types
  {
    /// <summary>
    /// Record holding the prompt-tuning sizes and options, together with the shared TrainingConfig.
    /// Two instances are equal and sort together only when all four fields match.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PromptTuningConfig : IEquatable<PromptTuningConfig>, IStructuralEquatable, IComparable<PromptTuningConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Comes first in the ordering, so it decides most comparisons. It comes last in the hash
      /// chain.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _numVirtualTokens;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal PromptInit _initMethod;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal TrainingConfig _trainingConfig;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _maxSequenceLength;

      /// <summary>
      /// The Field index (0 to 3) gives the position of each record field. CompareTo and Equals
      /// walk the fields in this same order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int NumVirtualTokens
      {
        [DebuggerNonUserCode]
        get
        {
          return _numVirtualTokens;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public PromptInit InitMethod
      {
        [DebuggerNonUserCode]
        get
        {
          return _initMethod;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public TrainingConfig TrainingConfig
      {
        [DebuggerNonUserCode]
        get
        {
          return _trainingConfig;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int MaxSequenceLength
      {
        [DebuggerNonUserCode]
        get
        {
          return _maxSequenceLength;
        }
      }

      /// <summary>
      /// Stores the arguments exactly as passed, with no range check. Zero or negative token counts
      /// and sequence lengths are kept as they are.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(PromptTuningConfig))]
      public PromptTuningConfig(int numVirtualTokens, PromptInit initMethod, TrainingConfig trainingConfig, int maxSequenceLength)
      {
        _numVirtualTokens = numVirtualTokens;
        _initMethod = initMethod;
        _trainingConfig = trainingConfig;
        _maxSequenceLength = maxSequenceLength;
      }

      /// <summary>
      /// The "%+A" printf pattern prints the record with each field name next to its value, which
      /// also walks the nested configs.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PromptTuningConfig, string>>(new PrintfFormat<FSharpFunc<PromptTuningConfig, string>, Unit, string, string, PromptTuningConfig>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Compares lexicographically: NumVirtualTokens, then InitMethod, then TrainingConfig, then
      /// MaxSequenceLength. The first nonzero result is returned. For example, 8 virtual tokens
      /// against 16 gives -1, and the later fields are never read. A null argument sorts below any
      /// instance.
      /// </summary>
      public int CompareTo(PromptTuningConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int result;
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            int num = _numVirtualTokens;
            int num2 = obj._numVirtualTokens;
            // Subtracting the two boolean tests gives -1, 0 or 1. Plain num - num2 could overflow
            // for values far apart, such as int.MinValue against 1. For 20 against 10 this gives 1
            // - 0 = 1.
            result = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
            if (result != 0)
            {
              return result;
            }
            else
            {
              genericComparer = LanguagePrimitives.GenericComparer;
              PromptInit promptInit = _initMethod;
              PromptInit promptInit2 = obj._initMethod;
              // The nested comparison receives the F# generic comparer, so PromptInit values are
              // ordered structurally and not by reference.
              num = promptInit.CompareTo(promptInit2, genericComparer);
              if (num != 0)
              {
                return num;
              }
              else
              {
                genericComparer = LanguagePrimitives.GenericComparer;
                TrainingConfig trainingConfig = _trainingConfig;
                TrainingConfig obj2 = obj._trainingConfig;
                num2 = trainingConfig.CompareTo(obj2, genericComparer);
                if (num2 != 0)
                {
                  return num2;
                }
                else
                {
                  genericComparer = LanguagePrimitives.GenericComparer;
                  int num3 = _maxSequenceLength;
                  int num4 = obj._maxSequenceLength;
                  // Last tie-breaker. It returns 0 only when all four fields compared equal.
                  return ((num3 > num4) ? 1 : 0) - ((num3 < num4) ? 1 : 0);
                }
              }
            }
          }
          else
          {
            // A non-null instance against a null argument sorts higher, returning 1.
            return 1;
          }
        }
        else if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Non-generic entry point. An argument of any other type makes the cast throw
      /// InvalidCastException. A null argument casts to null, and the typed overload then returns
      /// 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((PromptTuningConfig)obj);
      }

      /// <summary>
      /// Same field order as the typed CompareTo, but the nested PromptInit and TrainingConfig
      /// comparisons use the comparer the caller supplies instead of the generic one.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast runs before any null test, so an argument of the wrong type throws here instead
        // of returning a result.
        PromptTuningConfig other = (PromptTuningConfig)obj;
        if (this != null)
        {
          if ((PromptTuningConfig)obj != null)
          {
            int num;
            int num2 = _numVirtualTokens;
            int num3 = other._numVirtualTokens;
            num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
            if (num != 0)
            {
              return num;
            }
            else
            {
              PromptInit promptInit = _initMethod;
              PromptInit other2 = other._initMethod;
              num2 = promptInit.CompareTo(other2, comp);
              if (num2 != 0)
              {
                return num2;
              }
              else
              {
                TrainingConfig trainingConfig = _trainingConfig;
                TrainingConfig other3 = other._trainingConfig;
                num3 = trainingConfig.CompareTo(other3, comp);
                if (num3 != 0)
                {
                  return num3;
                }
                else
                {
                  int num4 = _maxSequenceLength;
                  int num5 = other._maxSequenceLength;
                  return ((num4 > num5) ? 1 : 0) - ((num4 < num5) ? 1 : 0);
                }
              }
            }
          }
          else
          {
            return 1;
          }
        }
        else if ((PromptTuningConfig)obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Folds the fields in reverse declaration order: MaxSequenceLength, TrainingConfig,
      /// InitMethod, then NumVirtualTokens. Each step adds -1640531527, the field's hash, and num
      /// shifted left by 6 and right by 2. On the first step num is 0, so a length of 512 gives
      /// -1640531527 + 512 = -1640531015. That value is then shifted into the next step.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + (_maxSequenceLength + ((num << 6) + (num >> 2)));
          // Nested values hash through the supplied comparer, so structurally equal TrainingConfig
          // values feed the same number into the chain.
          num = -1640531527 + (_trainingConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_initMethod.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          return -1640531527 + (_numVirtualTokens + ((num << 6) + (num >> 2)));
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Uses the F# generic equality comparer, so nested fields hash by structure.
      /// </summary>
      public override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Checks the fields in declaration order and returns false at the first mismatch. Nested
      /// PromptInit and TrainingConfig equality goes through the supplied comparer. A null argument
      /// gives false.
      /// </summary>
      public bool Equals(PromptTuningConfig obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_numVirtualTokens == obj._numVirtualTokens)
            {
              PromptInit promptInit = _initMethod;
              PromptInit other = obj._initMethod;
              if (promptInit.Equals(other, comp))
              {
                TrainingConfig trainingConfig = _trainingConfig;
                TrainingConfig other2 = obj._trainingConfig;
                if (trainingConfig.Equals(other2, comp))
                {
                  return _maxSequenceLength == obj._maxSequenceLength;
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      /// <summary>
      /// An argument that is null or of another type is reported unequal, never an exception.
      /// Otherwise it defers to the typed comparer overload.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        PromptTuningConfig promptTuningConfig = this;
        PromptTuningConfig promptTuningConfig2 = obj as PromptTuningConfig;
        if (promptTuningConfig2 != null)
        {
          return promptTuningConfig.Equals(promptTuningConfig2, comp);
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Same field order as the comparer overload, but nested values use their own Equals with no
      /// comparer passed in.
      /// </summary>
      public bool Equals(PromptTuningConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_numVirtualTokens == obj._numVirtualTokens)
            {
              if (_initMethod.Equals(obj._initMethod))
              {
                if (_trainingConfig.Equals(obj._trainingConfig))
                {
                  return _maxSequenceLength == obj._maxSequenceLength;
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      /// <summary>
      /// Casts with as, so a null argument or one of another type gives false before the typed
      /// Equals runs.
      /// </summary>
      public override bool Equals(object obj)
      {
        PromptTuningConfig obj2 = obj as PromptTuningConfig;
        if (obj2 != null)
        {
          return Equals(obj2);
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Record for prefix tuning: the prefix length, a reparameterization flag, a bottleneck size
    /// and the shared TrainingConfig. Its equality, hashing and ordering follow the same pattern as
    /// PromptTuningConfig, with TrainingConfig as the last field instead of the third.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PrefixTuningConfig : IEquatable<PrefixTuningConfig>, IStructuralEquatable, IComparable<PrefixTuningConfig>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _prefixLength;

      /// <summary>
      /// In the ordering, false sorts before true because the flag is compared as 0 or 1.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool _useReparameterization;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _bottleneckDim;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal TrainingConfig _trainingConfig;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int PrefixLength
      {
        [DebuggerNonUserCode]
        get
        {
          return _prefixLength;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public bool UseReparameterization
      {
        [DebuggerNonUserCode]
        get
        {
          return _useReparameterization;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int BottleneckDim
      {
        [DebuggerNonUserCode]
        get
        {
          return _bottleneckDim;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public TrainingConfig TrainingConfig
      {
        [DebuggerNonUserCode]
        get
        {
          return _trainingConfig;
        }
      }

      /// <summary>
      /// Stores the arguments unchecked. BottleneckDim is kept and still takes part in equality and
      /// ordering even when UseReparameterization is false.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(PrefixTuningConfig))]
      public PrefixTuningConfig(int prefixLength, bool useReparameterization, int bottleneckDim, TrainingConfig trainingConfig)
      {
        _prefixLength = prefixLength;
        _useReparameterization = useReparameterization;
        _bottleneckDim = bottleneckDim;
        _trainingConfig = trainingConfig;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PrefixTuningConfig, string>>(new PrintfFormat<FSharpFunc<PrefixTuningConfig, string>, Unit, string, string, PrefixTuningConfig>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Compares lexicographically: PrefixLength, UseReparameterization, BottleneckDim, then
      /// TrainingConfig. The first nonzero result wins. A null argument sorts below any instance.
      /// </summary>
      public int CompareTo(PrefixTuningConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int result;
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            int num = _prefixLength;
            int num2 = obj._prefixLength;
            result = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
            if (result != 0)
            {
              return result;
            }
            else
            {
              genericComparer = LanguagePrimitives.GenericComparer;
              bool flag = _useReparameterization;
              bool flag2 = obj._useReparameterization;
              // The flags become 0 or 1 before subtracting. A false value on this side against a
              // true value on the other gives 0 - 1 = -1.
              num = (flag ? 1 : 0) - (flag2 ? 1 : 0);
              if (num != 0)
              {
                return num;
              }
              else
              {
                genericComparer = LanguagePrimitives.GenericComparer;
                int num3 = _bottleneckDim;
                int num4 = obj._bottleneckDim;
                num2 = ((num3 > num4) ? 1 : 0) - ((num3 < num4) ? 1 : 0);
                if (num2 != 0)
                {
                  return num2;
                }
                else
                {
                  genericComparer = LanguagePrimitives.GenericComparer;
                  TrainingConfig trainingConfig = _trainingConfig;
                  TrainingConfig obj2 = obj._trainingConfig;
                  // TrainingConfig is the final tie-breaker, so its own result, zero or not, is
                  // returned directly.
                  return trainingConfig.CompareTo(obj2, genericComparer);
                }
              }
            }
          }
          else
          {
            return 1;
          }
        }
        else if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Casts the object first. A value of another type throws InvalidCastException, and null
      /// reaches the typed overload and gives 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((PrefixTuningConfig)obj);
      }

      /// <summary>
      /// Mirrors the typed CompareTo, but the nested TrainingConfig is compared with the caller's
      /// comparer. The cast runs before the null test.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        PrefixTuningConfig other = (PrefixTuningConfig)obj;
        if (this != null)
        {
          if ((PrefixTuningConfig)obj != null)
          {
            int num;
            int num2 = _prefixLength;
            int num3 = other._prefixLength;
            num = ((num2 > num3) ? 1 : 0) - ((num2 < num3) ? 1 : 0);
            if (num != 0)
            {
              return num;
            }
            else
            {
              bool flag = _useReparameterization;
              bool flag2 = other._useReparameterization;
              num2 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
              if (num2 != 0)
              {
                return num2;
              }
              else
              {
                int num4 = _bottleneckDim;
                int num5 = other._bottleneckDim;
                num3 = ((num4 > num5) ? 1 : 0) - ((num4 < num5) ? 1 : 0);
                if (num3 != 0)
                {
                  return num3;
                }
                else
                {
                  TrainingConfig trainingConfig = _trainingConfig;
                  TrainingConfig other2 = other._trainingConfig;
                  return trainingConfig.CompareTo(other2, comp);
                }
              }
            }
          }
          else
          {
            return 1;
          }
        }
        else if ((PrefixTuningConfig)obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Chains the fields in reverse order: TrainingConfig, BottleneckDim, the flag as 1 or 0,
      /// then PrefixLength. Each step uses the same -1640531527 plus shift mixing as
      /// PromptTuningConfig. For example, the flag step adds 1 when reparameterization is on and 0
      /// when it is off.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + (_trainingConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (_bottleneckDim + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((_useReparameterization ? 1 : 0) + ((num << 6) + (num >> 2)));
          return -1640531527 + (_prefixLength + ((num << 6) + (num >> 2)));
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Routes through the F# generic equality comparer so the nested TrainingConfig hashes
      /// structurally.
      /// </summary>
      public override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Returns false at the first differing scalar field. Only when all three scalar fields match
      /// is TrainingConfig compared, using the supplied comparer.
      /// </summary>
      public bool Equals(PrefixTuningConfig obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_prefixLength == obj._prefixLength)
            {
              if (_useReparameterization == obj._useReparameterization)
              {
                if (_bottleneckDim == obj._bottleneckDim)
                {
                  TrainingConfig trainingConfig = _trainingConfig;
                  TrainingConfig other = obj._trainingConfig;
                  return trainingConfig.Equals(other, comp);
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      /// <summary>
      /// Null or a foreign type gives false. Otherwise it calls the typed comparer overload.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        PrefixTuningConfig prefixTuningConfig = obj as PrefixTuningConfig;
        if (prefixTuningConfig != null)
        {
          return Equals(prefixTuningConfig, comp);
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Same order as the comparer form. The nested TrainingConfig uses its own Equals.
      /// </summary>
      public bool Equals(PrefixTuningConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (_prefixLength == obj._prefixLength)
            {
              if (_useReparameterization == obj._useReparameterization)
              {
                if (_bottleneckDim == obj._bottleneckDim)
                {
                  return _trainingConfig.Equals(obj._trainingConfig);
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }

      /// <summary>
      /// Casts with as, so null or another type gives false.
      /// </summary>
      public override bool Equals(object obj)
      {
        PrefixTuningConfig obj2 = obj as PrefixTuningConfig;
        if (obj2 != null)
        {
          return Equals(obj2);
        }
        else
        {
          return false;
        }
      }
    }

    [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class PeftMethod : IEquatable<PeftMethod>, IStructuralEquatable, IComparable<PeftMethod>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// The constructor is internal, so code outside this assembly cannot add cases. Values come
      /// from the New factory methods.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(PeftMethod))]
      [DebuggerNonUserCode]
      internal PeftMethod()
      {
      }

      /// <summary>
      /// Case 0. Wraps the given LoraConfig as it is, including a null one, since the argument is
      /// not checked.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      public static PeftMethod NewLora(LoraConfig item)
      {
        return new Types.PeftMethod.Lora(item);
      }

      /// <summary>
      /// Tests the runtime case type, with no field read.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsLora
      {
        [DebuggerNonUserCode]
        get
        {
          return this is PeftMethod.Lora;
        }
      }

      /// <summary>
      /// Case 1. Wraps a PromptTuningConfig.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      public static PeftMethod NewPromptTuning(PromptTuningConfig item)
      {
        return new Types.PeftMethod.PromptTuning(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsPromptTuning
      {
        [DebuggerNonUserCode]
        get
        {
          return this is PeftMethod.PromptTuning;
        }
      }

      /// <summary>
      /// Case 2. Wraps a PrefixTuningConfig.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      public static PeftMethod NewPrefixTuning(PrefixTuningConfig item)
      {
        return new Types.PeftMethod.PrefixTuning(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsPrefixTuning
      {
        [DebuggerNonUserCode]
        get
        {
          return this is PeftMethod.PrefixTuning;
        }
      }

      /// <summary>
      /// Returns the case number that matches the CompilationMapping index. It tests PrefixTuning
      /// (2), then PromptTuning (1). Any other instance falls through to 0, the Lora number.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          if (this is PeftMethod.PrefixTuning)
          {
            return 2;
          }
          else if (this is PeftMethod.PromptTuning)
          {
            return 1;
          }
          else
          {
            return 0;
          }
        }
      }

      /// <summary>
      /// Called through the DebuggerDisplay attribute on the class. It formats with "%+0.8A", a
      /// different printf pattern from the one ToString uses.
      /// </summary>
      [CompilerGenerated]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeftMethod, string>>(new PrintfFormat<FSharpFunc<PeftMethod, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// Prints the case name and its wrapped config with field names, using the same "%+A" pattern
      /// as the records.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeftMethod, string>>(new PrintfFormat<FSharpFunc<PeftMethod, string>, Unit, string, string, PeftMethod>("%+A")).Invoke(this);
      }
    }
  }
}
