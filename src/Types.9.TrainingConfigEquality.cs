/*
 * Gives the training-configuration record structural equality, hashing and ordering over its 26
 * members, and declares a five-case stage union. CompareTo walks the members in declaration order
 * and returns the first nonzero result. The comparer-taking Equals checks the same members in the
 * same order and stops at the first mismatch. GetHashCode folds them in reverse order with one
 * repeated mixing step, and the parameterless GetHashCode routes through it with F#'s generic
 * equality comparer. The comparer-taking Equals tests floats with plain ==, while the
 * comparer-free Equals and the object override count two NaNs as equal, so a record holding NaN
 * can equal itself on one path and not on the other.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;

namespace Cyvivex
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Types
  {
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class TrainingConfig : IEquatable<TrainingConfig>, IStructuralEquatable, IComparable<TrainingConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Orders two configs member by member from BatchSize through MemoryStrategy and returns the
      /// first nonzero result, so earlier members dominate. A config with BatchSize 8 sorts before
      /// one with BatchSize 16 whatever its other members hold. The comparer is passed to nested
      /// values, and to float pairs that fail all three direct tests, so the caller's comparer
      /// decides only those cases.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast throws InvalidCastException when obj is of another type. A null obj passes the
        // cast and is handled by the null checks below.
        TrainingConfig other = (TrainingConfig)obj;
        // A null receiver compares equal only to a null other, and otherwise sorts first.
        if (this == null)
        {
          return (object)other == null ? 0 : -1;
        }
        // Any non-null config sorts after a null one.
        if ((object)other == null)
        {
          return 1;
        }
        int num = BatchSize;
        int num2 = other.BatchSize;
        // Computing (a > b) - (a < b) yields exactly -1, 0 or 1 and cannot overflow, unlike a - b.
        // For BatchSize 1 against int.MinValue the subtraction would wrap to a negative value,
        // while this form gives 1.
        int num3 = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        float num4 = LearningRate;
        float other2 = other.LearningRate;
        // The direct tests settle every pair of ordinary floats: 0.001 against 0.01 gives -1 on
        // the first test. Only when all three fail, which happens when at least one side is NaN,
        // is the pair handed to the comparer, so NaN ordering depends on comp. The float members
        // below repeat this pattern.
        int num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = MinLearningRate;
        other2 = other.MinLearningRate;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = WeightDecay;
        other2 = other.WeightDecay;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = Beta1;
        other2 = other.Beta1;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = Beta2;
        other2 = other.Beta2;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = GradClip;
        other2 = other.GradClip;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = WarmupRatio;
        other2 = other.WarmupRatio;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        // Epochs, GradientAccumulationSteps and Seed use the same overflow-free sign computation
        // as BatchSize.
        int num6 = Epochs;
        int num7 = other.Epochs;
        num3 = ((num6 > num7) ? 1 : 0) - ((num6 < num7) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        int label = GradientAccumulationSteps;
        int objB = other.GradientAccumulationSteps;
        num3 = ((label > objB) ? 1 : 0) - ((label < objB) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        MixedPrecisionMode mixedPrecisionMode = MixedPrecision;
        MixedPrecisionMode other3 = other.MixedPrecision;
        // MixedPrecision and the three interval members delegate to their own structural CompareTo
        // with the same comparer, so those types define their internal ordering.
        num3 = mixedPrecisionMode.CompareTo((object)other3, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num4 = ValidationSplit;
        other2 = other.ValidationSplit;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        int num8 = Seed;
        int num9 = other.Seed;
        num3 = ((num8 > num9) ? 1 : 0) - ((num8 < num9) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        TrainInterval trainInterval = LogInterval;
        TrainInterval other4 = other.LogInterval;
        int num10 = trainInterval.CompareTo((object)other4, comp);
        if (num10 != 0)
        {
          return num10;
        }
        // The locals are reused for each interval. Only the returned value matters, not which
        // variable holds it.
        trainInterval = CheckpointInterval;
        other4 = other.CheckpointInterval;
        num9 = trainInterval.CompareTo((object)other4, comp);
        if (num9 != 0)
        {
          return num9;
        }
        trainInterval = EvalInterval;
        other4 = other.EvalInterval;
        num8 = trainInterval.CompareTo((object)other4, comp);
        if (num8 != 0)
        {
          return num8;
        }
        // ResumeFrom goes through F# generic comparison with the given comparer, so its element
        // type decides the ordering. Offload further down is handled the same way.
        num3 = HashCompare.GenericComparisonWithComparerIntrinsic(comp, ResumeFrom, other.ResumeFrom);
        if (num3 != 0)
        {
          return num3;
        }
        // A false GradientCheckpointing sorts before a true one.
        int num11 = (GradientCheckpointing ? 1 : 0) - (other.GradientCheckpointing ? 1 : 0);
        if (num11 != 0)
        {
          return num11;
        }
        // MaxSteps, Mtp and Parallelism are value options, and their own CompareTo decides how an
        // empty option sorts against a filled one.
        num3 = MaxSteps.CompareTo((object)other.MaxSteps, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = HashCompare.GenericComparisonWithComparerIntrinsic(comp, Offload, other.Offload);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = Mtp.CompareTo((object)other.Mtp, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = Parallelism.CompareTo((object)other.Parallelism, comp);
        if (num3 != 0)
        {
          return num3;
        }
        // Optimizer, MomentQuantization, Ste and MemoryStrategy come last, so they only break ties
        // after every earlier member is equal.
        num3 = Optimizer.CompareTo(other.Optimizer, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = MomentQuantization.CompareTo(other.MomentQuantization, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = Ste.CompareTo(other.Ste, comp);
        if (num3 != 0)
        {
          return num3;
        }
        // The last comparison is returned as is, so two configs give 0 only when all 26 members
        // compare as 0.
        return MemoryStrategy.CompareTo(other.MemoryStrategy, comp);
      }

      /// <summary>
      /// Hashes through the supplied comparer so the result agrees with Equals(TrainingConfig,
      /// IEqualityComparer), which checks the same 26 members. Each step sets num to the constant
      /// plus the member's hash plus num shifted left by 6 plus num shifted right by 2. This
      /// spreads every member's contribution into all later steps, and the right shift on an int
      /// keeps the sign.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          // Starting from 0, the first step reduces to MemoryStrategy's hash minus 1640531527,
          // since both shifts of 0 are 0.
          int num = 0;
          // In an unchecked context the additions and left shifts wrap instead of throwing, so
          // large member hashes are safe to add.
          num = -1640531527 + (MemoryStrategy.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          SteConfig ste = Ste;
          num = -1640531527 + (ste.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          MomentQuantization quantization = MomentQuantization;
          num = -1640531527 + (quantization.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (Optimizer.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          FSharpValueOption<ParallelismConfig> parallelismConfig = Parallelism;
          num = -1640531527 + (parallelismConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          FSharpValueOption<MtpConfig> mtpConfig = Mtp;
          num = -1640531527 + (mtpConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          // Offload and ResumeFrom hash through F# generic hashing with comp, mirroring how the
          // comparer-taking Equals compares them.
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, Offload) + ((num << 6) + (num >> 2)));
          FSharpValueOption<int> maxSteps = MaxSteps;
          num = -1640531527 + (maxSteps.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          // GradientCheckpointing contributes 0 or 1 before mixing.
          num = -1640531527 + ((GradientCheckpointing ? 1 : 0) + ((num << 6) + (num >> 2)));
          // Each later step shifts the running value again, so swapping two members' positions
          // would change the result even when their hashes are unchanged.
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, ResumeFrom) + ((num << 6) + (num >> 2)));
          TrainInterval saveInterval = EvalInterval;
          num = -1640531527 + (saveInterval.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          saveInterval = CheckpointInterval;
          num = -1640531527 + (saveInterval.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          saveInterval = LogInterval;
          num = -1640531527 + (saveInterval.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          // Int fields enter the mix as their raw value. A Seed of 32 adds 32 at this step.
          num = -1640531527 + (Seed + ((num << 6) + (num >> 2)));
          // Float members are hashed through the generic intrinsic with comp rather than added as
          // raw values like the int members.
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, ValidationSplit) + ((num << 6) + (num >> 2)));
          MixedPrecisionMode mixedPrecision = MixedPrecision;
          num = -1640531527 + (mixedPrecision.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (GradientAccumulationSteps + ((num << 6) + (num >> 2)));
          num = -1640531527 + (Epochs + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, WarmupRatio) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, GradClip) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, Beta2) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, Beta1) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, WeightDecay) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, MinLearningRate) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, LearningRate) + ((num << 6) + (num >> 2)));
          // BatchSize is folded in last and is not shifted afterwards. Moving any step changes every
          // hash this produces.
          num = -1640531527 + (BatchSize + ((num << 6) + (num >> 2)));
          return num;
        }
        // A null receiver hashes to 0.
        return 0;
      }

      /// <summary>
      /// Uses F#'s generic equality comparer, so ordinary dictionary and set lookups get the same
      /// value the structural overload gives for that comparer.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Structural equality under a caller's comparer. Floats are compared with plain ==, so a NaN
      /// member makes a config unequal even to itself here, and nested members are compared through
      /// comp. The nested ifs stop at the first mismatch and visit members in the same order as
      /// CompareTo.
      /// </summary>
      public bool Equals(TrainingConfig other, IEqualityComparer comp)
      {
        object thisv = this;
        if (thisv != null)
        {
          if ((object)other != null)
          {
            if (BatchSize == other.BatchSize)
            {
              // For LearningRate and every later float member, == is false whenever either side is
              // NaN, so a NaN on either side ends in false.
              if (LearningRate == other.LearningRate)
              {
                if (MinLearningRate == other.MinLearningRate)
                {
                  if (WeightDecay == other.WeightDecay)
                  {
                    if (Beta1 == other.Beta1)
                    {
                      if (Beta2 == other.Beta2)
                      {
                        if (GradClip == other.GradClip)
                        {
                          if (WarmupRatio == other.WarmupRatio)
                          {
                            if (Epochs == other.Epochs)
                            {
                              if (GradientAccumulationSteps == other.GradientAccumulationSteps)
                              {
                                // MixedPrecision, the intervals and the optional members are
                                // compared through comp, so a custom comparer can change how their
                                // nested values match.
                                MixedPrecisionMode mixedPrecision = MixedPrecision;
                                if (mixedPrecision.Equals(other.MixedPrecision, comp))
                                {
                                  if (ValidationSplit == other.ValidationSplit)
                                  {
                                    if (Seed == other.Seed)
                                    {
                                      TrainInterval interval = LogInterval;
                                      if (interval.Equals(other.LogInterval, comp))
                                      {
                                        interval = CheckpointInterval;
                                        if (interval.Equals(other.CheckpointInterval, comp))
                                        {
                                          interval = EvalInterval;
                                          if (interval.Equals(other.EvalInterval, comp))
                                          {
                                            // ResumeFrom is compared structurally through comp
                                            // rather than by reference.
                                            if (HashCompare.GenericEqualityWithComparerIntrinsic(comp, ResumeFrom, other.ResumeFrom))
                                            {
                                              if (GradientCheckpointing == other.GradientCheckpointing)
                                              {
                                                FSharpValueOption<int> maxSteps = MaxSteps;
                                                if (maxSteps.Equals((object)other.MaxSteps, comp))
                                                {
                                                  if (HashCompare.GenericEqualityWithComparerIntrinsic(comp, Offload, other.Offload))
                                                  {
                                                    FSharpValueOption<MtpConfig> mtpConfig = Mtp;
                                                    if (mtpConfig.Equals((object)other.Mtp, comp))
                                                    {
                                                      FSharpValueOption<ParallelismConfig> parallelismConfig = Parallelism;
                                                      if (parallelismConfig.Equals((object)other.Parallelism, comp))
                                                      {
                                                        if (Optimizer.Equals(other.Optimizer, comp))
                                                        {
                                                          MomentQuantization quantization = MomentQuantization;
                                                          if (quantization.Equals(other.MomentQuantization, comp))
                                                          {
                                                            SteConfig ste = Ste;
                                                            SteConfig other3 = other.Ste;
                                                            // Ste is compared whole through comp, matching the
                                                            // hash and the ordering.
                                                            if (ste.Equals(other3, comp))
                                                            {
                                                              return MemoryStrategy.Equals(other.MemoryStrategy, comp);
                                                            }
                                                            return false;
                                                          }
                                                          return false;
                                                        }
                                                        return false;
                                                      }
                                                      return false;
                                                    }
                                                    return false;
                                                  }
                                                  return false;
                                                }
                                                return false;
                                              }
                                              return false;
                                            }
                                            return false;
                                          }
                                          return false;
                                        }
                                        return false;
                                      }
                                      return false;
                                    }
                                    return false;
                                  }
                                  return false;
                                }
                                return false;
                              }
                              return false;
                            }
                            return false;
                          }
                          return false;
                        }
                        return false;
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        // Reached only when the receiver is null: two nulls are equal, while a null and a non-null
        // are not.
        return !((object)other != null);
      }

      /// <summary>
      /// Anything that is not a TrainingConfig, including null, is unequal. The type test fails for
      /// null, so the typed overload's null-and-null rule is never reached from here.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (obj is TrainingConfig other)
        {
          return Equals(other, comp);
        }
        return false;
      }

      /// <summary>
      /// Default equality for IEquatable, which the object override and .NET's default equality
      /// comparer use. It differs from the comparer overload in treating two NaN floats as equal.
      /// It also compares nested members with F#'s equivalence-relation intrinsics or their own
      /// comparer-free Equals.
      /// </summary>
      public bool Equals(TrainingConfig other)
      {
        object thisv = this;
        if (thisv != null)
        {
          if ((object)other != null)
          {
            if (BatchSize == other.BatchSize)
            {
              float num = LearningRate;
              float other2 = other.LearningRate;
              bool flag;
              // This three-way test repeats for every float member. Equal values pass, and when
              // this side is NaN, the only float not equal to itself, the pair passes only if the
              // other side is NaN too. LearningRate NaN against NaN passes. NaN against 0.001
              // fails, and 0.001 against NaN fails through the final else.
              if (num == other2)
              {
                flag = true;
              }
              else if (num != num)
              {
                flag = !(other2 == other2);
              }
              else
              {
                flag = false;
              }
              if (flag)
              {
                num = MinLearningRate;
                other2 = other.MinLearningRate;
                bool flag2;
                if (num == other2)
                {
                  flag2 = true;
                }
                else if (num != num)
                {
                  flag2 = !(other2 == other2);
                }
                else
                {
                  flag2 = false;
                }
                if (flag2)
                {
                  num = WeightDecay;
                  other2 = other.WeightDecay;
                  bool flag3;
                  if (num == other2)
                  {
                    flag3 = true;
                  }
                  else if (num != num)
                  {
                    flag3 = !(other2 == other2);
                  }
                  else
                  {
                    flag3 = false;
                  }
                  if (flag3)
                  {
                    num = Beta1;
                    other2 = other.Beta1;
                    bool flag4;
                    if (num == other2)
                    {
                      flag4 = true;
                    }
                    else if (num != num)
                    {
                      flag4 = !(other2 == other2);
                    }
                    else
                    {
                      flag4 = false;
                    }
                    if (flag4)
                    {
                      num = Beta2;
                      other2 = other.Beta2;
                      bool flag5;
                      if (num == other2)
                      {
                        flag5 = true;
                      }
                      else if (num != num)
                      {
                        flag5 = !(other2 == other2);
                      }
                      else
                      {
                        flag5 = false;
                      }
                      if (flag5)
                      {
                        num = GradClip;
                        other2 = other.GradClip;
                        bool flag8;
                        if (num == other2)
                        {
                          flag8 = true;
                        }
                        else if (num != num)
                        {
                          flag8 = !(other2 == other2);
                        }
                        else
                        {
                          flag8 = false;
                        }
                        if (flag8)
                        {
                          num = WarmupRatio;
                          other2 = other.WarmupRatio;
                          bool flag6;
                          if (num == other2)
                          {
                            flag6 = true;
                          }
                          else if (num != num)
                          {
                            flag6 = !(other2 == other2);
                          }
                          else
                          {
                            flag6 = false;
                          }
                          if (flag6)
                          {
                            // Int members need no NaN handling and use plain ==.
                            if (Epochs == other.Epochs)
                            {
                              if (GradientAccumulationSteps == other.GradientAccumulationSteps)
                              {
                                MixedPrecisionMode mixedPrecision = MixedPrecision;
                                // Nested members call their own comparer-free Equals, so their NaN
                                // rules come from those types.
                                if (mixedPrecision.Equals(other.MixedPrecision))
                                {
                                  num = ValidationSplit;
                                  other2 = other.ValidationSplit;
                                  bool flag7;
                                  if (num == other2)
                                  {
                                    flag7 = true;
                                  }
                                  else if (num != num)
                                  {
                                    flag7 = !(other2 == other2);
                                  }
                                  else
                                  {
                                    flag7 = false;
                                  }
                                  if (flag7)
                                  {
                                    if (Seed == other.Seed)
                                    {
                                      TrainInterval interval = LogInterval;
                                      if (interval.Equals(other.LogInterval))
                                      {
                                        interval = CheckpointInterval;
                                        if (interval.Equals(other.CheckpointInterval))
                                        {
                                          interval = EvalInterval;
                                          if (interval.Equals(other.EvalInterval))
                                          {
                                            // These equivalence-relation intrinsics carry the
                                            // NaN-equals-NaN rule into nested values: ResumeFrom,
                                            // MaxSteps, Offload and the two optional configs.
                                            if (HashCompare.GenericEqualityERIntrinsic(ResumeFrom, other.ResumeFrom))
                                            {
                                              if (GradientCheckpointing == other.GradientCheckpointing)
                                              {
                                                if (HashCompare.GenericEqualityERIntrinsic(MaxSteps, other.MaxSteps))
                                                {
                                                  if (HashCompare.GenericEqualityERIntrinsic(Offload, other.Offload))
                                                  {
                                                    if (HashCompare.GenericEqualityERIntrinsic(Mtp, other.Mtp))
                                                    {
                                                      if (HashCompare.GenericEqualityERIntrinsic(Parallelism, other.Parallelism))
                                                      {
                                                        // Optimizer, MomentQuantization, Ste and
                                                        // MemoryStrategy are checked last, after every
                                                        // scalar and optional member has matched.
                                                        if (Optimizer.Equals(other.Optimizer))
                                                        {
                                                          MomentQuantization quantization = MomentQuantization;
                                                          if (quantization.Equals(other.MomentQuantization))
                                                          {
                                                            SteConfig ste = Ste;
                                                            SteConfig other3 = other.Ste;
                                                            if (ste.Equals(other3))
                                                            {
                                                              // MemoryStrategy's result is returned directly, so
                                                              // true here means all 26 members matched.
                                                              return MemoryStrategy.Equals(other.MemoryStrategy);
                                                            }
                                                            return false;
                                                          }
                                                          return false;
                                                        }
                                                        return false;
                                                      }
                                                      return false;
                                                    }
                                                    return false;
                                                  }
                                                  return false;
                                                }
                                                return false;
                                              }
                                              return false;
                                            }
                                            return false;
                                          }
                                          return false;
                                        }
                                        return false;
                                      }
                                      return false;
                                    }
                                    return false;
                                  }
                                  return false;
                                }
                                return false;
                              }
                              return false;
                            }
                            return false;
                          }
                          return false;
                        }
                        return false;
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        // As in the comparer overload, a null receiver equals only a null other.
        return !((object)other != null);
      }

      /// <summary>
      /// Delegates to the typed overload after a type test, so null or another type gives false,
      /// and NaN members compare equal as they do there.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        if (obj is TrainingConfig other)
        {
          return Equals(other);
        }
        return false;
      }
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto), CompilationMapping(SourceConstructFlags.SumType)]
    public partial struct FineTuningStage : IEquatable<FineTuningStage>, IStructuralEquatable, IComparable<FineTuningStage>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Discriminator of a fieldless union: 0 Pretrained, 1 Sft, 2 Dpo, 3 Rl, 4 PromptTuned. The
      /// struct holds no other state, and the attribute hides the tag from the debugger's variable
      /// view.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _tag;

      /// <summary>
      /// Each case property returns a fresh value built with its tag, and each Is property only
      /// tests that tag. A default FineTuningStage, whose tag is 0, therefore reads as Pretrained.
      /// </summary>
      public static FineTuningStage Pretrained => new FineTuningStage(0);

      public bool IsPretrained => _tag == 0;

      public static FineTuningStage Sft => new FineTuningStage(1);

      public bool IsSft => _tag == 1;

      public static FineTuningStage Dpo => new FineTuningStage(2);

      public bool IsDpo => _tag == 2;

      public static FineTuningStage Rl => new FineTuningStage(3);

      public bool IsRl => _tag == 3;

      public static FineTuningStage PromptTuned => new FineTuningStage(4);

      /// <summary>
      /// The case properties shown produce only tags 0 to 4, and a tag outside that range would
      /// make every Is property false.
      /// </summary>
      public bool IsPromptTuned => _tag == 4;
    }
  }
}
