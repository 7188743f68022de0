/*
 * Defines four immutable record types for chat fine-tuning and preference training: a text example
 * with an optional system prompt, its token-id form, a DPO configuration and a preference pair.
 * Each record sets its fields once in the constructor and exposes them through read-only
 * properties. Equality, hashing and ordering are structural: comparisons walk the fields in
 * declaration order and stop at the first difference, while hashes fold the fields in reverse
 * order with one shared mixing step. Overloads that take an IComparer or IEqualityComparer hand it
 * down to option, array and nested-record fields, and the parameterless overloads use the F#
 * generic comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
  public static partial class Types
  {
    /// <summary>A single training example in chat SFT format with system/user/assistant roles.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SftExample : IEquatable<SftExample>, IStructuralEquatable, IComparable<SftExample>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Holds an F# option: None means the example has no system turn, and Some carries the prompt
      /// text.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<string> system;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string user;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string assistant;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public FSharpOption<string> System
      {
        [DebuggerNonUserCode]
        get
        {
          return this.system;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string User
      {
        [DebuggerNonUserCode]
        get
        {
          return this.user;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string Assistant
      {
        [DebuggerNonUserCode]
        get
        {
          return this.assistant;
        }
      }

      /// <summary>
      /// Stores the three arguments as given and does no validation, so null user or assistant
      /// strings are accepted. Comparison, hashing and equality all have to cope with such nulls
      /// later.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SftExample))]
      public SftExample(FSharpOption<string> system, string user, string assistant)
      {
        this.system = system;
        this.user = user;
        this.assistant = assistant;
      }

      public override string ToString()
      {
        // The %+A format prints the record with its field names and values, using the F#
        // structured printer.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SftExample, string>>(new PrintfFormat<FSharpFunc<SftExample, string>, Unit, string, string, SftExample>("%+A")).Invoke(this);
      }

      /// <summary>
      /// A null argument returns 1, so null sorts before any instance. Otherwise the system option
      /// is compared first (None sorts before Some), then user and assistant ordinally by UTF-16
      /// code unit. For example, "B" (66) sorts before "a" (97), whatever the current culture.
      /// </summary>
      public int CompareTo(SftExample obj)
      {
        if (obj == null)
          return 1;
        int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.system, obj.system);
        if (result != 0)
          return result;
        result = string.CompareOrdinal(this.user, obj.user);
        if (result != 0)
          return result;
        return string.CompareOrdinal(this.assistant, obj.assistant);
      }

      public int CompareTo(object obj)
      {
        // The cast throws InvalidCastException for an object of another type. A null argument
        // passes the cast and returns 1 through the typed overload.
        return this.CompareTo((SftExample)obj);
      }

      /// <summary>
      /// The supplied comparer is used only for the system option. User and assistant are still
      /// compared ordinally, so a culture-aware comparer does not change their order.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        SftExample sftExample = (SftExample)obj;
        if (sftExample == null)
          return 1;
        int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, this.system, sftExample.system);
        if (result != 0)
          return result;
        result = string.CompareOrdinal(this.user, sftExample.user);
        if (result != 0)
          return result;
        return string.CompareOrdinal(this.assistant, sftExample.assistant);
      }

      /// <summary>
      /// Folds assistant, then user, then system. Each step adds the field hash plus (hash &lt;&lt;
      /// 6) + (hash &gt;&gt; 2) of the running value to a fixed constant. From hash 0, the first
      /// step gives the constant plus the assistant hash, and later steps spread the earlier bits.
      /// Arithmetic wraps on overflow in the default unchecked context. A null string contributes
      /// 0, and string hashes ignore comp.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int hash = 0;
        // string.GetHashCode is randomized per process on .NET, so these hash values should not be
        // stored or compared across runs.
        hash = -1640531527 + ((this.assistant != null ? this.assistant.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((this.user != null ? this.user.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.system) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      /// <summary>
      /// Uses the F# generic equality comparer, so equal examples under Equals(SftExample) hash the
      /// same.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// The comparer applies only to the system option. The string fields use string.Equals, which
      /// is ordinal and case-sensitive and treats two nulls as equal.
      /// </summary>
      public bool Equals(SftExample obj, IEqualityComparer comp)
      {
        return obj != null
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.system, obj.system)
          && string.Equals(this.user, obj.user)
          && string.Equals(this.assistant, obj.assistant);
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        SftExample other = obj as SftExample;
        return other != null && this.Equals(other, comp);
      }

      /// <summary>
      /// Uses F# equivalence-relation equality for the option, the same semantics the parameterless
      /// GetHashCode is built on.
      /// </summary>
      public bool Equals(SftExample obj)
      {
        return obj != null
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.system, obj.system)
          && string.Equals(this.user, obj.user)
          && string.Equals(this.assistant, obj.assistant);
      }

      /// <summary>
      /// Unlike CompareTo(object), a null or non-SftExample argument returns false here instead of
      /// throwing.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        SftExample other = obj as SftExample;
        return other != null && this.Equals(other);
      }
    }

    /// <summary>A tokenized SFT training example ready for model consumption.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TokenizedSftExample : IEquatable<TokenizedSftExample>, IStructuralEquatable, IComparable<TokenizedSftExample>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// The array is shared with whoever built the record, because the constructor stores the
      /// reference.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int[] inputIds;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int[] labels;

      /// <summary>
      /// Stored independently of the two arrays. Nothing in this type relates it to their lengths.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int sequenceLength;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int[] InputIds
      {
        [DebuggerNonUserCode]
        get
        {
          return this.inputIds;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int[] Labels
      {
        [DebuggerNonUserCode]
        get
        {
          return this.labels;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int SequenceLength
      {
        [DebuggerNonUserCode]
        get
        {
          return this.sequenceLength;
        }
      }

      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(TokenizedSftExample))]
      public TokenizedSftExample(int[] inputIds, int[] labels, int sequenceLength)
      {
        // Both arrays are kept by reference. If a caller mutates them after construction, this
        // record's equality and hash change too. That can strand it inside a dictionary or set.
        this.inputIds = inputIds;
        this.labels = labels;
        this.sequenceLength = sequenceLength;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TokenizedSftExample, string>>(new PrintfFormat<FSharpFunc<TokenizedSftExample, string>, Unit, string, string, TokenizedSftExample>("%+A")).Invoke(this);
      }

      public int CompareTo(TokenizedSftExample obj)
      {
        if (obj == null)
          return 1;
        // F# generic comparison orders int arrays by length first, then element by element. So [5]
        // sorts before [1, 2], and [1, 2] before [1, 3]. Labels are only consulted when inputIds
        // tie.
        int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(LanguagePrimitives.GenericComparer, this.inputIds, obj.inputIds);
        if (result != 0)
          return result;
        result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(LanguagePrimitives.GenericComparer, this.labels, obj.labels);
        if (result != 0)
          return result;
        // Yields -1, 0 or 1 without subtracting the lengths, so large opposite-sign values cannot
        // overflow. Lengths 3 and 7 give 0 - 1 = -1.
        return (this.sequenceLength > obj.sequenceLength ? 1 : 0) - (this.sequenceLength < obj.sequenceLength ? 1 : 0);
      }

      public int CompareTo(object obj)
      {
        return this.CompareTo((TokenizedSftExample)obj);
      }

      /// <summary>
      /// Same ordering as the typed overload, but the supplied comparer is handed to both array
      /// comparisons. An object of another type throws InvalidCastException.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        TokenizedSftExample tokenizedSftExample = (TokenizedSftExample)obj;
        if (tokenizedSftExample == null)
          return 1;
        int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(comp, this.inputIds, tokenizedSftExample.inputIds);
        if (result != 0)
          return result;
        result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(comp, this.labels, tokenizedSftExample.labels);
        if (result != 0)
          return result;
        return (this.sequenceLength > tokenizedSftExample.sequenceLength ? 1 : 0) - (this.sequenceLength < tokenizedSftExample.sequenceLength ? 1 : 0);
      }

      public int GetHashCode(IEqualityComparer comp)
      {
        int hash = 0;
        // Folds sequenceLength first, then labels, then inputIds, mirroring the
        // reverse-declaration order of the other records. Arrays are hashed by content, so two
        // records with equal arrays get equal hashes.
        hash = -1640531527 + (this.sequenceLength + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, this.labels) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, this.inputIds) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(TokenizedSftExample obj, IEqualityComparer comp)
      {
        // Arrays are compared by content through comp, not by reference. The same instance's
        // arrays, or two separate arrays with identical elements, both count as equal.
        return obj != null
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, this.inputIds, obj.inputIds)
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, this.labels, obj.labels)
          && this.sequenceLength == obj.sequenceLength;
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        TokenizedSftExample other = obj as TokenizedSftExample;
        return other != null && this.Equals(other, comp);
      }

      public bool Equals(TokenizedSftExample obj)
      {
        return obj != null
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(this.inputIds, obj.inputIds)
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(this.labels, obj.labels)
          && this.sequenceLength == obj.sequenceLength;
      }

      public sealed override bool Equals(object obj)
      {
        TokenizedSftExample other = obj as TokenizedSftExample;
        return other != null && this.Equals(other);
      }
    }

    /// <summary>Configuration for DPO training with LoRA.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DpoConfig : IEquatable<DpoConfig>, IStructuralEquatable, IComparable<DpoConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// A nested record whose own CompareTo, Equals and GetHashCode are called directly. A null
      /// value here makes those members throw NullReferenceException.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal LoraConfig loraConfig;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal TrainingConfig trainingConfig;

      /// <summary>
      /// Compared with == in the comparer-taking Equals but through FloatEquals in
      /// Equals(DpoConfig). The two overloads treat NaN differently.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float beta;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int maxSequenceLength;

      /// <summary>
      /// None and Some are distinguished in equality, hashing and ordering like any F# option.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<string> referenceModelPath;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float labelSmoothing;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public LoraConfig LoraConfig
      {
        [DebuggerNonUserCode]
        get
        {
          return this.loraConfig;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public TrainingConfig TrainingConfig
      {
        [DebuggerNonUserCode]
        get
        {
          return this.trainingConfig;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public float Beta
      {
        [DebuggerNonUserCode]
        get
        {
          return this.beta;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int MaxSequenceLength
      {
        [DebuggerNonUserCode]
        get
        {
          return this.maxSequenceLength;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public FSharpOption<string> ReferenceModelPath
      {
        [DebuggerNonUserCode]
        get
        {
          return this.referenceModelPath;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public float LabelSmoothing
      {
        [DebuggerNonUserCode]
        get
        {
          return this.labelSmoothing;
        }
      }

      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DpoConfig))]
      public DpoConfig(LoraConfig loraConfig, TrainingConfig trainingConfig, float beta, int maxSequenceLength, FSharpOption<string> referenceModelPath, float labelSmoothing)
      {
        this.loraConfig = loraConfig;
        this.trainingConfig = trainingConfig;
        this.beta = beta;
        this.maxSequenceLength = maxSequenceLength;
        this.referenceModelPath = referenceModelPath;
        this.labelSmoothing = labelSmoothing;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DpoConfig, string>>(new PrintfFormat<FSharpFunc<DpoConfig, string>, Unit, string, string, DpoConfig>("%+A")).Invoke(this);
      }

      public int CompareTo(DpoConfig obj)
      {
        if (obj == null)
          return 1;
        // Nested configs are ordered first, lora before training. Only when both tie are the
        // remaining fields left to CompareDpoConfigRest, whose result is returned unchanged.
        int result = this.loraConfig.CompareTo((object)obj.loraConfig, LanguagePrimitives.GenericComparer);
        if (result != 0)
          return result;
        result = this.trainingConfig.CompareTo((object)obj.trainingConfig, LanguagePrimitives.GenericComparer);
        if (result != 0)
          return result;
        return Types.CompareDpoConfigRest(this, obj, null);
      }

      public int CompareTo(object obj)
      {
        return this.CompareTo((DpoConfig)obj);
      }

      public int CompareTo(object obj, IComparer comp)
      {
        DpoConfig dpoConfig = (DpoConfig)obj;
        if (dpoConfig == null)
          return 1;
        // The caller's comparer reaches both nested configs and the rest-of-fields helper, so all
        // parts of the ordering share one comparer.
        int result = this.loraConfig.CompareTo((object)dpoConfig.loraConfig, comp);
        if (result != 0)
          return result;
        result = this.trainingConfig.CompareTo((object)dpoConfig.trainingConfig, comp);
        if (result != 0)
          return result;
        return Types.CompareDpoConfigRestWithComparer(comp, this, dpoConfig, null);
      }

      /// <summary>
      /// Folds labelSmoothing, referenceModelPath, maxSequenceLength, beta, trainingConfig and
      /// loraConfig in that order. Floats go through the F# generic hash and nested configs use
      /// their own comparer-aware hash.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int hash = 0;
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.labelSmoothing) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.referenceModelPath) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (this.maxSequenceLength + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.beta) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (this.trainingConfig.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (this.loraConfig.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(DpoConfig obj, IEqualityComparer comp)
      {
        // Float fields use ==, so a NaN beta or labelSmoothing makes this overload return false
        // even when comparing an instance with itself. Zero and negative zero count as equal.
        return obj != null
          && this.loraConfig.Equals(obj.loraConfig, comp)
          && this.trainingConfig.Equals(obj.trainingConfig, comp)
          && this.beta == obj.beta
          && this.maxSequenceLength == obj.maxSequenceLength
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.referenceModelPath, obj.referenceModelPath)
          && this.labelSmoothing == obj.labelSmoothing;
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        DpoConfig other = obj as DpoConfig;
        return other != null && this.Equals(other, comp);
      }

      public bool Equals(DpoConfig obj)
      {
        // Nested configs use their parameterless Equals, and floats go through FloatEquals. Two
        // configs whose beta is NaN are therefore equal here.
        return obj != null
          && this.loraConfig.Equals(obj.loraConfig)
          && this.trainingConfig.Equals(obj.trainingConfig)
          && FloatEquals(this.beta, obj.beta)
          && this.maxSequenceLength == obj.maxSequenceLength
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.referenceModelPath, obj.referenceModelPath)
          && FloatEquals(this.labelSmoothing, obj.labelSmoothing);
      }

      public sealed override bool Equals(object obj)
      {
        // A null or non-DpoConfig argument returns false rather than throwing.
        DpoConfig other = obj as DpoConfig;
        return other != null && this.Equals(other);
      }

      /// <summary>
      /// Returns true for numerically equal values, including 0 and -0, and also when both are NaN.
      /// FloatEquals(NaN, NaN) is true, and FloatEquals(NaN, 1) is false.
      /// </summary>
      private static bool FloatEquals(float x, float y)
      {
        return x == y || (float.IsNaN(x) && float.IsNaN(y));
      }
    }

    /// <summary>
    /// A DPO preference pair with system/user/chosen/rejected.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class DpoExample : IEquatable<DpoExample>, IStructuralEquatable, IComparable<DpoExample>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// None marks a pair with no system turn; Some carries the prompt shared by both responses.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<string> system;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string user;

      /// <summary>
      /// The preferred response to the same system and user turns as rejected.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string chosen;

      /// <summary>
      /// The less preferred response, paired with chosen for the same prompt.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string rejected;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public FSharpOption<string> System
      {
        [DebuggerNonUserCode]
        get
        {
          return this.system;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string User
      {
        [DebuggerNonUserCode]
        get
        {
          return this.user;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string Chosen
      {
        [DebuggerNonUserCode]
        get
        {
          return this.chosen;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public string Rejected
      {
        [DebuggerNonUserCode]
        get
        {
          return this.rejected;
        }
      }
    }
  }
}
