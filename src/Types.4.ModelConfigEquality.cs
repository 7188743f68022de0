using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Cyvivex {
  public static partial class Types
  {
    [Serializable()]
    public partial struct MixedPrecisionMode : IEquatable<MixedPrecisionMode>, IStructuralEquatable, IComparable<MixedPrecisionMode>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Off is tag 0 and BFloat16 is tag 1.
      /// </summary>
      internal int _tag;

      /// <summary>
      /// Each access builds a new value with tag 0.
      /// </summary>
      public static MixedPrecisionMode Off
      {
        get
        {
          return new MixedPrecisionMode(0);
        }
      }

      /// <summary>
      /// Only Off is built with tag 0, so this is true exactly for Off.
      /// </summary>
      public bool IsOff
      {
        get
        {
          return Tag == 0;
        }
      }

      /// <summary>
      /// Each access builds a new value with tag 1.
      /// </summary>
      public static MixedPrecisionMode BFloat16
      {
        get
        {
          return new MixedPrecisionMode(1);
        }
      }
    }

    public sealed partial class ModelConfig : IEquatable<ModelConfig>, IStructuralEquatable, IComparable<ModelConfig>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// A null config sorts before any non-null one, and two nulls compare equal.
      /// </summary>
      public int CompareTo(ModelConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Fields are compared in a fixed order, ene first and enz last, and the first
            // difference decides the result. Equals, both CompareTo bodies and the hash all cover
            // the same fields. A field added to one must be added to all of them, and moving a
            // field changes how configs sort.
            int num = ene;
            int num1 = obj.ene;
            if (num < num1)
            {
              return -1;
            }
            if (num > num1)
            {
              return 1;
            }
            int num2 = enf;
            int num3 = obj.enf;
            if (num2 < num3)
            {
              return -1;
            }
            if (num2 > num3)
            {
              return 1;
            }
            int num4 = eng;
            int num5 = obj.eng;
            if (num4 < num5)
            {
              return -1;
            }
            if (num4 > num5)
            {
              return 1;
            }
            int num6 = enh;
            int num7 = obj.enh;
            if (num6 < num7)
            {
              return -1;
            }
            if (num6 > num7)
            {
              return 1;
            }
            int num8 = eni;
            int num9 = obj.eni;
            if (num8 < num9)
            {
              return -1;
            }
            if (num8 > num9)
            {
              return 1;
            }
            int num10 = enj;
            int num11 = obj.enj;
            if (num10 < num11)
            {
              return -1;
            }
            if (num10 > num11)
            {
              return 1;
            }
            float num12 = enk;
            float num13 = obj.enk;
            // When none of <, > or == holds, at least one side is NaN, and the ordering is left to
            // GenericComparer. Ordinary numbers never reach that call.
            int num14 = num12 < num13 ? -1 : num12 > num13 ? 1 : num12 == num13 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, enk, obj.enk);
            if (num14 < 0)
            {
              return -1;
            }
            if (num14 > 0)
            {
              return 1;
            }
            bool flag = enl;
            // Booleans compare as 0 and 1, so a config with false sorts before one with true.
            int flag1 = flag ? 1 : 0;
            bool flag2 = obj.enl;
            int flag2h;
            if (flag1 < (flag2h = flag2 ? 1 : 0))
            {
              return -1;
            }
            if (flag1 > flag2h)
            {
              return 1;
            }
            float num16 = enm;
            float num17 = obj.enm;
            int num18 = num16 < num17 ? -1 : num16 > num17 ? 1 : num16 == num17 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(LanguagePrimitives.GenericComparer, enm, obj.enm);
            if (num18 < 0)
            {
              return -1;
            }
            if (num18 > 0)
            {
              return 1;
            }
            bool flag3 = enn;
            int num20;
            // The difference of the two 0/1 values is already -1, 0 or 1, so it is returned
            // directly.
            if ((num20 = (flag3 ? 1 : 0) - (obj.enn ? 1 : 0)) < 0)
            {
              return num20;
            }
            if (num20 > 0)
            {
              return num20;
            }
            int num22 = eno;
            int num23 = obj.eno;
            int num24;
            if ((num24 = (num22 < num23 ? -1 : num22 > num23 ? 1 : 0)) < 0)
            {
              return num24;
            }
            if (num24 > 0)
            {
              return num24;
            }
            // Nested values compare through their own CompareTo with GenericComparer, so their
            // ordering is defined by those types.
            NormType num25 = enp;
            NormType num26 = obj.enp;
            int num27;
            if ((num27 = num25.CompareTo((object) num26, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num27;
            }
            if (num27 > 0)
            {
              return num27;
            }
            ActivationType num28 = enq;
            ActivationType num29 = obj.enq;
            int num30;
            if ((num30 = num28.CompareTo((object) num29, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num30;
            }
            if (num30 > 0)
            {
              return num30;
            }
            // For option fields, None and ValueNone sort before any Some value, following F# union
            // ordering.
            FSharpValueOption<MoeConfig> num31 = enr;
            FSharpValueOption<MoeConfig> num32 = obj.enr;
            int num33;
            if ((num33 = num31.CompareTo((object) num32, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num33;
            }
            if (num33 > 0)
            {
              return num33;
            }
            FSharpOption<AdaptiveComputeConfig> num34 = ens;
            FSharpOption<AdaptiveComputeConfig> num35 = obj.ens;
            int num36;
            if ((num36 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(LanguagePrimitives.GenericComparer, num34, num35)) < 0)
            {
              return num36;
            }
            if (num36 > 0)
            {
              return num36;
            }
            FSharpOption<QuantizationConfig> num37 = ent;
            FSharpOption<QuantizationConfig> num38 = obj.ent;
            int num39;
            if ((num39 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(LanguagePrimitives.GenericComparer, num37, num38)) < 0)
            {
              return num39;
            }
            if (num39 > 0)
            {
              return num39;
            }
            FSharpOption<EvictionConfig> num40 = enu;
            FSharpOption<EvictionConfig> num41 = obj.enu;
            int num42;
            if ((num42 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<EvictionConfig>>(LanguagePrimitives.GenericComparer, num40, num41)) < 0)
            {
              return num42;
            }
            if (num42 > 0)
            {
              return num42;
            }
            AttentionPattern num43 = env;
            AttentionPattern num44 = obj.env;
            int num45;
            if ((num45 = num43.CompareTo((object) num44, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num45;
            }
            if (num45 > 0)
            {
              return num45;
            }
            FSharpValueOption<RopeScalingType> num46 = enw;
            FSharpValueOption<RopeScalingType> num47 = obj.enw;
            int num48;
            if ((num48 = num46.CompareTo((object) num47, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num48;
            }
            if (num48 > 0)
            {
              return num48;
            }
            AttentionType num49 = enx;
            AttentionType num50 = obj.enx;
            int num51;
            if ((num51 = num49.CompareTo((object) num50, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num51;
            }
            if (num51 > 0)
            {
              return num51;
            }
            FSharpValueOption<MtpConfig> num52 = eny;
            FSharpValueOption<MtpConfig> num53 = obj.eny;
            int num54;
            if ((num54 = num52.CompareTo((object) num53, LanguagePrimitives.GenericComparer)) < 0)
            {
              return num54;
            }
            if (num54 > 0)
            {
              return num54;
            }
            FSharpValueOption<MultiResolutionConfig> num55 = enz;
            FSharpValueOption<MultiResolutionConfig> num56 = obj.enz;
            // The last field's result is returned unchanged, so configs that tie on every field
            // give 0.
            return num55.CompareTo((object) num56, LanguagePrimitives.GenericComparer);
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }
      /// <summary>
      /// A null obj compares as a null config. Any object that is not a ModelConfig throws
      /// InvalidCastException at the cast.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((ModelConfig) obj);
      }
      /// <summary>
      /// This keeps the same field order as CompareTo(ModelConfig), but the given comparer decides
      /// NaN floats and nested values. Results can differ from the single-argument form only in
      /// those places.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        ModelConfig @this = (ModelConfig) obj;
        if (this != null)
        {
          if (@this != null)
          {
            int num2;
            if ((num2 = (ene < @this.ene ? -1 : ene > @this.ene ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (enf < @this.enf ? -1 : enf > @this.enf ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (eng < @this.eng ? -1 : eng > @this.eng ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (enh < @this.enh ? -1 : enh > @this.enh ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (eni < @this.eni ? -1 : eni > @this.eni ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (enj < @this.enj ? -1 : enj > @this.enj ? 1 : 0)) != 0)
            {
              return num2;
            }
            float num3 = enk;
            float num4 = @this.enk;
            // The supplied comparer, not GenericComparer, settles the NaN case here.
            int num5 = num3 < num4 ? -1 : num3 > num4 ? 1 : num3 == num4 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, enk, @this.enk);
            if (num5 != 0)
            {
              return num5;
            }
            if ((num2 = (enl ? 1 : 0) - (@this.enl ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num5 = (enm < @this.enm ? -1 : enm > @this.enm ? 1 : enm == @this.enm ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, enm, @this.enm))) != 0)
            {
              return num5;
            }
            if ((num2 = (enn ? 1 : 0) - (@this.enn ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = (eno < @this.eno ? -1 : eno > @this.eno ? 1 : 0)) != 0)
            {
              return num2;
            }
            if ((num2 = enp.CompareTo(@this.enp, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = enq.CompareTo(@this.enq, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = enr.CompareTo(@this.enr, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(comp, ens, @this.ens)) != 0)
            {
              return num2;
            }
            if ((num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(comp, ent, @this.ent)) != 0)
            {
              return num2;
            }
            if ((num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<EvictionConfig>>(comp, enu, @this.enu)) != 0)
            {
              return num2;
            }
            if ((num2 = env.CompareTo(@this.env, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = enw.CompareTo(@this.enw, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = enx.CompareTo(@this.enx, comp)) != 0)
            {
              return num2;
            }
            if ((num2 = eny.CompareTo(@this.eny, comp)) != 0)
            {
              return num2;
            }
            return enz.CompareTo(@this.enz, comp);
          }
          return 1;
        }
        if (@this != null)
        {
          return -1;
        }
        return 0;
      }
      /// <summary>
      /// Configs that are equal must hash alike, so this covers exactly the fields Equals checks. A
      /// null config hashes to 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          // The hash is a fold that starts at zero and mixes fields from enz back to ene, so ene
          // goes in last. Each step is -1640531527 + (fieldHash + (num << 6) + (num >> 2)). With
          // num = 0 and a field hash of 5, the first step gives -1640531522. The additions wrap
          // silently on overflow, and >> is an arithmetic shift, so negative intermediate values
          // stay negative. Reordering these lines changes every hash.
          num = -1640531527 + (enz.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (eny.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enx.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enw.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (env.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<EvictionConfig>>(comp, enu) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(comp, ent) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(comp, ens) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enr.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enq.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enp.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (eno + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((enn ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, enm) + ((num << 6) + (num >> 2)));
          num = -1640531527 + ((enl ? 1 : 0) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, enk) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enj + ((num << 6) + (num >> 2)));
          num = -1640531527 + (eni + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enh + ((num << 6) + (num >> 2)));
          num = -1640531527 + (eng + ((num << 6) + (num >> 2)));
          num = -1640531527 + (enf + ((num << 6) + (num >> 2)));
          // ene, the first field in the sort order, is the last one mixed in.
          return -1640531527 + (ene + ((num << 6) + (num >> 2)));
        }
        return 0;
      }
      /// <summary>
      /// Hashes with GenericEqualityComparer, so dictionary and set keys use the same per-field
      /// rules as the comparer overload.
      /// </summary>
      [CompilerGenerated]
      [DebuggerNonUserCode]
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Fields are checked in the same order as CompareTo, stopping at the first mismatch. Floats
      /// use plain ==, so a NaN in enk or enm makes a config unequal even to a copy of itself. A
      /// null config equals only null.
      /// </summary>
      public bool Equals(ModelConfig obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (ene == obj.ene)
            {
              if (enf == obj.enf)
              {
                if (eng == obj.eng)
                {
                  if (enh == obj.enh)
                  {
                    if (eni == obj.eni)
                    {
                      if (enj == obj.enj)
                      {
                        if (enk == obj.enk)
                        {
                          if (enl == obj.enl)
                          {
                            if (enm == obj.enm)
                            {
                              if (enn == obj.enn)
                              {
                                if (eno == obj.eno)
                                {
                                  if (enp.Equals(obj.enp, comp))
                                  {
                                    if (enq.Equals(obj.enq, comp))
                                    {
                                      if (enr.Equals(obj.enr, comp))
                                      {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<AdaptiveComputeConfig>>(comp, ens, obj.ens))
                                        {
                                          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<QuantizationConfig>>(comp, ent, obj.ent))
                                          {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<EvictionConfig>>(comp, enu, obj.enu))
                                            {
                                              if (env.Equals(obj.env, comp))
                                              {
                                                if (enw.Equals(obj.enw, comp))
                                                {
                                                  if (enx.Equals(obj.enx, comp))
                                                  {
                                                    if (eny.Equals(obj.eny, comp))
                                                    {
                                                      return enz.Equals(obj.enz, comp);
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
        if (obj != null)
        {
          return false;
        }
        return true;
      }
      /// <summary>
      /// Anything that is not a ModelConfig, including null, gives false without reaching the field
      /// checks.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        ModelConfig y = obj as ModelConfig;
        if (y != null)
        {
          return this.Equals(y, comp);
        }
        return false;
      }
      /// <summary>
      /// This overload is the one that treats two NaN floats as equal. A null config equals only
      /// another null.
      /// </summary>
      public bool Equals(ModelConfig obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (ene == obj.ene)
            {
              if (enf == obj.enf)
              {
                if (eng == obj.eng)
                {
                  if (enh == obj.enh)
                  {
                    if (eni == obj.eni)
                    {
                      if (enj == obj.enj)
                      {
                        float num = enk;
                        float num2 = obj.enk;
                        // num != num is true only for NaN. So two NaN values count as equal here,
                        // while NaN against any number does not. Equals(ModelConfig,
                        // IEqualityComparer) uses plain == instead and never finds two NaNs equal.
                        if (num == num2 || (num != num ? num2 != num2 : false))
                        {
                          if (enl == obj.enl)
                          {
                            float num3 = enm;
                            float num4 = obj.enm;
                            if (num3 == num4 || (num3 != num3 ? num4 != num4 : false))
                            {
                              if (enn == obj.enn)
                              {
                                if (eno == obj.eno)
                                {
                                  if (enp.Equals(obj.enp))
                                  {
                                    if (enq.Equals(obj.enq))
                                    {
                                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<MoeConfig>>(enr, obj.enr))
                                      {
                                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<AdaptiveComputeConfig>>(ens, obj.ens))
                                        {
                                          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<QuantizationConfig>>(ent, obj.ent))
                                          {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<EvictionConfig>>(enu, obj.enu))
                                            {
                                              if (env.Equals(obj.env))
                                              {
                                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<RopeScalingType>>(enw, obj.enw))
                                                {
                                                  if (enx.Equals(obj.enx))
                                                  {
                                                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<MtpConfig>>(eny, obj.eny))
                                                    {
                                                      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<MultiResolutionConfig>>(enz, obj.enz);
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
        if (obj != null)
        {
          return false;
        }
        return true;
      }
      /// <summary>
      /// A non-ModelConfig obj becomes null through as, and a non-null config never equals null.
      /// </summary>
      [CompilerGenerated]
      [DebuggerNonUserCode]
      public sealed override bool Equals(object obj)
      {
        return this.Equals(obj as ModelConfig);
      }
    }

  }
}
