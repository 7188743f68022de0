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
      /// Orders field by field in declaration order. The first field that differs decides the
      /// result, and later fields are not read. Reordering these blocks changes the sort order of
      /// configs.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        // A null obj becomes a null other and yields 1. An object of another type throws
        // InvalidCastException from this cast.
        TrainingConfig other = (TrainingConfig)obj;
        if (this == null)
        {
          return (object)other == null ? 0 : -1;
        }
        if ((object)other == null)
        {
          return 1;
        }
        int num = Epochs;
        int num2 = other.Epochs;
        // Yields -1, 0 or 1 from two comparisons rather than a subtraction, so values near
        // int.MinValue and int.MaxValue cannot overflow the result.
        int num3 = ((num > num2) ? 1 : 0) - ((num < num2) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        float num4 = LearningRate;
        float other2 = other.LearningRate;
        // When none of <, > or == holds, at least one side is NaN. Only then is the comparer
        // consulted, so how NaN sorts depends on the comparer passed in.
        int num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = ExpertLearningRateScale;
        other2 = other.ExpertLearningRateScale;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = ExpertDecayMultiplier;
        other2 = other.ExpertDecayMultiplier;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = RouterLearningRateScale;
        other2 = other.RouterLearningRateScale;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        num4 = GradientClipNorm;
        other2 = other.GradientClipNorm;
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
        num4 = EarlyStoppingMinDelta;
        other2 = other.EarlyStoppingMinDelta;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        int num6 = EarlyStoppingPatienceEpochs;
        int num7 = other.EarlyStoppingPatienceEpochs;
        num3 = ((num6 > num7) ? 1 : 0) - ((num6 < num7) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        int label = EarlyStoppingPatienceBatches;
        int objB = other.EarlyStoppingPatienceBatches;
        num3 = ((label > objB) ? 1 : 0) - ((label < objB) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        // MixedPrecision is compared through its own CompareTo with the same comparer, so its case
        // order decides here.
        MixedPrecisionMode mixedPrecisionMode = MixedPrecision;
        MixedPrecisionMode other3 = other.MixedPrecision;
        num3 = mixedPrecisionMode.CompareTo((object)other3, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num4 = ResonanceMultiplier;
        other2 = other.ResonanceMultiplier;
        num5 = ((num4 < other2) ? (-1) : ((num4 > other2) ? 1 : ((num4 == other2) ? 0 : HashCompare.GenericComparisonWithComparerIntrinsic(comp, num4, other2))));
        num3 = num5;
        if (num3 != 0)
        {
          return num3;
        }
        int num8 = BatchSize;
        int num9 = other.BatchSize;
        num3 = ((num8 > num9) ? 1 : 0) - ((num8 < num9) ? 1 : 0);
        if (num3 != 0)
        {
          return num3;
        }
        // The three intervals are compared in the order Eval, Log, Save. That order is part of the
        // overall sort order.
        TrainInterval trainInterval = EvalInterval;
        TrainInterval other4 = other.EvalInterval;
        int num10 = trainInterval.CompareTo((object)other4, comp);
        if (num10 != 0)
        {
          return num10;
        }
        trainInterval = LogInterval;
        other4 = other.LogInterval;
        num9 = trainInterval.CompareTo((object)other4, comp);
        if (num9 != 0)
        {
          return num9;
        }
        trainInterval = SaveInterval;
        other4 = other.SaveInterval;
        num8 = trainInterval.CompareTo((object)other4, comp);
        if (num8 != 0)
        {
          return num8;
        }
        // DataMixture goes through F# generic comparison with the given comparer, so its element
        // type decides the ordering. Offload further down is handled the same way.
        num3 = HashCompare.GenericComparisonWithComparerIntrinsic(comp, DataMixture, other.DataMixture);
        if (num3 != 0)
        {
          return num3;
        }
        // A false AutoScale sorts before a true one.
        int num11 = (AutoScale ? 1 : 0) - (other.AutoScale ? 1 : 0);
        if (num11 != 0)
        {
          return num11;
        }
        // Optional and nested configs defer to their own structural CompareTo with the same
        // comparer. The outcome follows their rules, not this method's.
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
        num3 = MtpConfig.CompareTo((object)other.MtpConfig, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = ParallelismConfig.CompareTo((object)other.ParallelismConfig, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = OptimizerConfig.CompareTo(other.OptimizerConfig, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = Quantization.CompareTo(other.Quantization, comp);
        if (num3 != 0)
        {
          return num3;
        }
        num3 = Ste.CompareTo(other.Ste, comp);
        if (num3 != 0)
        {
          return num3;
        }
        return MemoryStrategy.CompareTo(other.MemoryStrategy, comp);
      }

      /// <summary>
      /// Hashes every field that Equals and CompareTo inspect. The comparer is passed through so
      /// nested values hash under the same rules.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          // Fields are folded in reverse declaration order. Each step adds the fixed constant, the
          // field hash, and the running value shifted left by 6 and right by 2. Starting from 0
          // with a first field hash of 5, num becomes -1640531527 + 5 = -1640531522. Sums wrap on
          // overflow in an unchecked context, and >> on int keeps the sign.
          num = -1640531527 + (MemoryStrategy.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          SteConfig ste = Ste;
          num = -1640531527 + (ste.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          MomentQuantization quantization = Quantization;
          num = -1640531527 + (quantization.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (OptimizerConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          FSharpValueOption<ParallelismConfig> parallelismConfig = ParallelismConfig;
          num = -1640531527 + (parallelismConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          FSharpValueOption<MtpConfig> mtpConfig = MtpConfig;
          num = -1640531527 + (mtpConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, Offload) + ((num << 6) + (num >> 2)));
          FSharpValueOption<int> maxSteps = MaxSteps;
          num = -1640531527 + (maxSteps.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          // AutoScale contributes 0 or 1 before mixing.
          num = -1640531527 + ((AutoScale ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, DataMixture) + ((num << 6) + (num >> 2)));
          TrainInterval saveInterval = SaveInterval;
          num = -1640531527 + (saveInterval.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          saveInterval = LogInterval;
          num = -1640531527 + (saveInterval.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          saveInterval = EvalInterval;
          num = -1640531527 + (saveInterval.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          // Int fields enter the mix as their raw value. A BatchSize of 32 adds 32 at this step.
          num = -1640531527 + (BatchSize + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, ResonanceMultiplier) + ((num << 6) + (num >> 2)));
          MixedPrecisionMode mixedPrecision = MixedPrecision;
          num = -1640531527 + (mixedPrecision.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (EarlyStoppingPatienceBatches + ((num << 6) + (num >> 2)));
          num = -1640531527 + (EarlyStoppingPatienceEpochs + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, EarlyStoppingMinDelta) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, WeightDecay) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, GradientClipNorm) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, RouterLearningRateScale) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, ExpertDecayMultiplier) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, ExpertLearningRateScale) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, LearningRate) + ((num << 6) + (num >> 2)));
          // Epochs is folded in last and is not shifted afterwards. Moving any step changes every
          // hash this produces.
          num = -1640531527 + (Epochs + ((num << 6) + (num >> 2)));
          return num;
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        // Hashes through F#'s generic equality comparer, so nested records, options and
        // collections hash by content rather than by reference.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Equality under a supplied comparer. Fields are checked in declaration order, and the first
      /// mismatch returns false.
      /// </summary>
      public bool Equals(TrainingConfig other, IEqualityComparer comp)
      {
        object thisv = this;
        if (thisv != null)
        {
          if ((object)other != null)
          {
            if (Epochs == other.Epochs)
            {
              // Floats are compared with plain ==, so a NaN in any float field makes two configs
              // unequal even when both hold NaN. The parameterless Equals below treats two NaNs as
              // equal instead.
              if (LearningRate == other.LearningRate)
              {
                if (ExpertLearningRateScale == other.ExpertLearningRateScale)
                {
                  if (ExpertDecayMultiplier == other.ExpertDecayMultiplier)
                  {
                    if (RouterLearningRateScale == other.RouterLearningRateScale)
                    {
                      if (GradientClipNorm == other.GradientClipNorm)
                      {
                        if (WeightDecay == other.WeightDecay)
                        {
                          if (EarlyStoppingMinDelta == other.EarlyStoppingMinDelta)
                          {
                            if (EarlyStoppingPatienceEpochs == other.EarlyStoppingPatienceEpochs)
                            {
                              if (EarlyStoppingPatienceBatches == other.EarlyStoppingPatienceBatches)
                              {
                                MixedPrecisionMode mixedPrecision = MixedPrecision;
                                if (mixedPrecision.Equals(other.MixedPrecision, comp))
                                {
                                  if (ResonanceMultiplier == other.ResonanceMultiplier)
                                  {
                                    if (BatchSize == other.BatchSize)
                                    {
                                      TrainInterval interval = EvalInterval;
                                      if (interval.Equals(other.EvalInterval, comp))
                                      {
                                        interval = LogInterval;
                                        if (interval.Equals(other.LogInterval, comp))
                                        {
                                          interval = SaveInterval;
                                          if (interval.Equals(other.SaveInterval, comp))
                                          {
                                            // DataMixture is compared structurally through comp
                                            // rather than by reference.
                                            if (HashCompare.GenericEqualityWithComparerIntrinsic(comp, DataMixture, other.DataMixture))
                                            {
                                              if (AutoScale == other.AutoScale)
                                              {
                                                FSharpValueOption<int> maxSteps = MaxSteps;
                                                if (maxSteps.Equals((object)other.MaxSteps, comp))
                                                {
                                                  if (HashCompare.GenericEqualityWithComparerIntrinsic(comp, Offload, other.Offload))
                                                  {
                                                    FSharpValueOption<MtpConfig> mtpConfig = MtpConfig;
                                                    if (mtpConfig.Equals((object)other.MtpConfig, comp))
                                                    {
                                                      FSharpValueOption<ParallelismConfig> parallelismConfig = ParallelismConfig;
                                                      if (parallelismConfig.Equals((object)other.ParallelismConfig, comp))
                                                      {
                                                        if (OptimizerConfig.Equals(other.OptimizerConfig, comp))
                                                        {
                                                          MomentQuantization quantization = Quantization;
                                                          if (quantization.Equals(other.Quantization, comp))
                                                          {
                                                            SteConfig ste = Ste;
                                                            SteConfig other3 = other.Ste;
                                                            // Ste counts as equal when its Estimator matches. No
                                                            // other SteConfig member is read here.
                                                            if (ste.Estimator == other3.Estimator)
                                                            {
                                                              // MemoryStrategy is the last field checked. Its
                                                              // result is the result of the whole comparison.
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
        // Two null references count as equal.
        return !((object)other != null);
      }

      /// <summary>
      /// Anything that is not a TrainingConfig, including null, is unequal.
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
      /// This is the equality the Equals(object) override uses. It keeps the same field order as
      /// the comparer overload, but every float here treats NaN as equal to NaN.
      /// </summary>
      public bool Equals(TrainingConfig other)
      {
        object thisv = this;
        if (thisv != null)
        {
          if ((object)other != null)
          {
            if (Epochs == other.Epochs)
            {
              float num = LearningRate;
              float other2 = other.LearningRate;
              bool flag;
              if (num == other2)
              {
                flag = true;
              }
              else if (num != num)
              {
                // A value that is not equal to itself is NaN. Here two NaNs count as equal, so a
                // config holding NaN still equals itself under this overload. That keeps it usable
                // as a dictionary key.
                flag = !(other2 == other2);
              }
              else
              {
                flag = false;
              }
              if (flag)
              {
                num = ExpertLearningRateScale;
                other2 = other.ExpertLearningRateScale;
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
                  num = ExpertDecayMultiplier;
                  other2 = other.ExpertDecayMultiplier;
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
                    num = RouterLearningRateScale;
                    other2 = other.RouterLearningRateScale;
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
                      num = GradientClipNorm;
                      other2 = other.GradientClipNorm;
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
                        num = WeightDecay;
                        other2 = other.WeightDecay;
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
                          num = EarlyStoppingMinDelta;
                          other2 = other.EarlyStoppingMinDelta;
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
                            if (EarlyStoppingPatienceEpochs == other.EarlyStoppingPatienceEpochs)
                            {
                              if (EarlyStoppingPatienceBatches == other.EarlyStoppingPatienceBatches)
                              {
                                MixedPrecisionMode mixedPrecision = MixedPrecision;
                                if (mixedPrecision.Equals(other.MixedPrecision))
                                {
                                  num = ResonanceMultiplier;
                                  other2 = other.ResonanceMultiplier;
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
                                    if (BatchSize == other.BatchSize)
                                    {
                                      TrainInterval interval = EvalInterval;
                                      if (interval.Equals(other.EvalInterval))
                                      {
                                        interval = LogInterval;
                                        if (interval.Equals(other.LogInterval))
                                        {
                                          interval = SaveInterval;
                                          if (interval.Equals(other.SaveInterval))
                                          {
                                            // These equivalence-relation intrinsics carry the
                                            // NaN-equals-NaN rule into nested values: DataMixture,
                                            // MaxSteps, Offload and the two optional configs.
                                            if (HashCompare.GenericEqualityERIntrinsic(DataMixture, other.DataMixture))
                                            {
                                              if (AutoScale == other.AutoScale)
                                              {
                                                if (HashCompare.GenericEqualityERIntrinsic(MaxSteps, other.MaxSteps))
                                                {
                                                  if (HashCompare.GenericEqualityERIntrinsic(Offload, other.Offload))
                                                  {
                                                    if (HashCompare.GenericEqualityERIntrinsic(MtpConfig, other.MtpConfig))
                                                    {
                                                      if (HashCompare.GenericEqualityERIntrinsic(ParallelismConfig, other.ParallelismConfig))
                                                      {
                                                        if (OptimizerConfig.Equals(other.OptimizerConfig))
                                                        {
                                                          MomentQuantization quantization = Quantization;
                                                          if (quantization.Equals(other.Quantization))
                                                          {
                                                            SteConfig ste = Ste;
                                                            SteConfig other3 = other.Ste;
                                                            if (ste.Estimator == other3.Estimator)
                                                            {
                                                              // As in the comparer overload, the result of the
                                                              // MemoryStrategy check is the result of the whole
                                                              // comparison.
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
        return !((object)other != null);
      }

      /// <summary>
      /// Routes through the typed Equals, so NaN handling matches it. Null or any other type is
      /// unequal.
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
      /// The tag selects the case: 0 Pretrained, 1 Sft, 2 Dpo, 3 Rl, 4 PromptTuned. A
      /// default-initialised FineTuningStage has tag 0 and so reads as Pretrained.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _tag;

      /// <summary>
      /// Each case property builds a fresh value. These cases carry nothing but the tag.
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

      public bool IsPromptTuned => _tag == 4;
    }
  }
}
