/*
 * Defines immutable value records for a training data mix: a data source with a path, domain,
 * weight, format and optional token budget, a proxy-model configuration, a self-paced threshold
 * schedule, and a curriculum stage that maps source names to weights over a step range. Each type
 * stores its constructor arguments in fields and gives structural equality, hashing and ordering.
 * Where ordering is written out here, it compares fields in declaration order and stops at the
 * first difference, while hashing folds the same fields in reverse order into one integer. The
 * comparer-taking overloads pass a caller's IComparer or IEqualityComparer down to nested fields,
 * and the parameterless ones use F#'s generic comparer instead.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Cyvivex;

public static partial class Types
{
	public sealed partial class DataSource : global::System.IEquatable<DataSource?>, IStructuralEquatable, global::System.IComparable<DataSource?>, IComparable, IStructuralComparable
	{
		/// <summary>
		/// Stores the five arguments unchanged, with no validation, so a negative weight or a null
		/// string is kept as given; null strings then sort before non-null ones and hash as 0.
		/// </summary>
		[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DataSource))]
		public DataSource(string path, string domain, float weight, DataFormat format, FSharpValueOption<long> maxTokens)
		{
			_path = path;
			_domain = domain;
			_weight = weight;
			_format = format;
			// The budget is a value option, so an absent budget is ValueNone rather than null; it
			// is the last tiebreaker in ordering and the first value folded into the hash.
			_tokenBudget = maxTokens;
		}

		public override string ToString()
		{
			// Renders the whole instance through F#'s %A structured formatting rather than
			// printing only the type name.
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DataSource, string>>(new PrintfFormat<FSharpFunc<DataSource, string>, Unit, string, string, DataSource>("%+A")).Invoke(this);
		}

		/// <summary>
		/// Orders by path, then domain, then weight, then format, then token budget, returning at
		/// the first nonzero result; two sources with equal paths and domains and weights 0.3 and
		/// 0.7 return -1 without looking at format or budget.
		/// </summary>
		public int CompareTo(DataSource? obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int num = 0;
					IComparer genericComparer = LanguagePrimitives.GenericComparer;
					// Ordinal comparison is culture-insensitive and goes by UTF-16 code units, so
					// "B" sorts before "a"; its raw result is returned unchanged and may be any
					// negative or positive value, so callers should rely only on the sign.
					num = string.CompareOrdinal(_path, obj._path);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					genericComparer = LanguagePrimitives.GenericComparer;
					int num2 = string.CompareOrdinal(_domain, obj._domain);
					if (num2 < 0)
					{
						return num2;
					}
					if (num2 > 0)
					{
						return num2;
					}
					genericComparer = LanguagePrimitives.GenericComparer;
					int num3 = 0;
					// The three direct tests cover ordinary floats; the generic comparer is
					// reached only when neither <, > nor == holds, which happens only when at
					// least one weight is NaN.
					num3 = (_weight < obj._weight) ? (-1) : ((_weight > obj._weight) ? 1 : ((_weight == obj._weight) ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(genericComparer, _weight, obj._weight)));
					if (num3 < 0)
					{
						return num3;
					}
					if (num3 > 0)
					{
						return num3;
					}
					genericComparer = LanguagePrimitives.GenericComparer;
					int num4 = 0;
					// Format and budget take a comparer, so nested values are ordered by the F#
					// generic comparer in this overload.
					num4 = _format.CompareTo((object)obj._format, genericComparer);
					if (num4 < 0)
					{
						return num4;
					}
					if (num4 > 0)
					{
						return num4;
					}
					genericComparer = LanguagePrimitives.GenericComparer;
					return _tokenBudget.CompareTo((object)obj._tokenBudget, genericComparer);
				}
				// A non-null instance sorts after null.
				return 1;
			}
			// Reached only when the receiver itself is null: two nulls compare equal and null
			// sorts before an instance.
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		public int CompareTo(object? obj)
		{
			// Casting an object of another type throws InvalidCastException; null passes through
			// and sorts before this instance.
			return CompareTo((DataSource?)obj);
		}

		public int CompareTo(object? obj, IComparer? comp)
		{
			// Same cast rule as above: an argument of another type throws, and null becomes a null
			// reference handled by the branches below.
			DataSource dataSource = (DataSource)obj!;
			if (this != null)
			{
				if (dataSource != null)
				{
					int num = 0;
					num = string.CompareOrdinal(_path, dataSource._path);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					num = string.CompareOrdinal(_domain, dataSource._domain);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					int num2 = 0;
					// Same float rule as the parameterless overload, but the NaN fallback uses the
					// caller's comparer instead of the generic one.
					num2 = (_weight < dataSource._weight) ? (-1) : ((_weight > dataSource._weight) ? 1 : ((_weight == dataSource._weight) ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _weight, dataSource._weight)));
					if (num2 < 0)
					{
						return num2;
					}
					if (num2 > 0)
					{
						return num2;
					}
					int num3 = 0;
					num3 = _format.CompareTo((object)dataSource._format, comp);
					if (num3 < 0)
					{
						return num3;
					}
					if (num3 > 0)
					{
						return num3;
					}
					return _tokenBudget.CompareTo((object)dataSource._tokenBudget, comp);
				}
				return 1;
			}
			if (dataSource != null)
			{
				return -1;
			}
			return 0;
		}

		public int GetHashCode(IEqualityComparer? comp)
		{
			if (this != null)
			{
				int num = 0;
				// Folds fields in reverse of their comparison order; each step adds a constant,
				// the field's hash and the running value shifted left by 6 and right by 2.
				// Starting from zero, the first step yields the constant plus the budget's hash.
				num = -1640531527 + (_tokenBudget.GetHashCode(comp) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (_format.GetHashCode(comp) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _weight) + ((num << 6) + (num >> 2)));
				// String hashes ignore comp and a null string contributes 0; string.GetHashCode is
				// randomized per process on .NET Core, so these hashes differ between runs and
				// should not be persisted.
				num = -1640531527 + ((_domain?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
				return -1640531527 + ((_path?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			// Delegates to the structural overload with F#'s generic equality comparer.
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		/// <summary>
		/// Checks fields in the same order as ordering and stops at the first mismatch; the weight
		/// uses plain ==, so in this overload two NaN weights are unequal, unlike in the
		/// parameterless Equals.
		/// </summary>
		public bool Equals(DataSource? obj, IEqualityComparer? comp)
		{
			if (this != null)
			{
				if (obj != null)
				{
					// string.Equals is ordinal and case-sensitive, and two null strings are equal.
					if (string.Equals(_path, obj._path))
					{
						if (string.Equals(_domain, obj._domain))
						{
							if (_weight == obj._weight)
							{
								if (_format.Equals(obj._format, comp))
								{
									return _tokenBudget.Equals((object)obj._tokenBudget, comp);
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
			return obj == null;
		}

		public bool Equals(object? obj, IEqualityComparer? comp)
		{
			// The as cast yields null both for null and for objects of other types, so both return
			// false rather than throwing.
			DataSource? dataSource = obj as DataSource;
			if (dataSource != null)
			{
				return Equals(dataSource, comp);
			}
			return false;
		}

		public bool Equals(DataSource? obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					if (string.Equals(_path, obj._path))
					{
						if (string.Equals(_domain, obj._domain))
						{
							float weight = _weight;
							float weight2 = obj._weight;
							// True when the weights are ==, or when both are NaN, since NaN is the
							// only float unequal to itself: NaN against NaN is true, NaN against
							// 0.5 is false.
							if ((weight == weight2) ? true : ((weight != weight) ? (!(weight2 == weight2)) : false))
							{
								if (_format.Equals(obj._format))
								{
									// Budget equality uses F#'s equivalence-relation equality, in
									// line with the NaN rule applied to the weight above.
									return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_tokenBudget, obj._tokenBudget);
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
			return obj == null;
		}

		public sealed override bool Equals(object? obj)
		{
			DataSource? dataSource = obj as DataSource;
			if (dataSource != null)
			{
				return Equals(dataSource);
			}
			return false;
		}
	}

	/// <summary>
	/// Immutable record of a string, an integer step count and an optional string; equality,
	/// ordering and hashing cover all three.
	/// </summary>
	[System.Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	public sealed class DoReMiConfig : global::System.IEquatable<DoReMiConfig?>, IStructuralEquatable, global::System.IComparable<DoReMiConfig?>, IComparable, IStructuralComparable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string _proxyModelConfig;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int _proxyTrainingSteps;

		/// <summary>
		/// F# options go through the generic comparison, hashing and equality helpers rather than
		/// being compared directly.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpOption<string> _referenceModelPath;

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public string ProxyModelConfig
		{
			[DebuggerNonUserCode]
			get
			{
				return _proxyModelConfig;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public int ProxyTrainingSteps
		{
			[DebuggerNonUserCode]
			get
			{
				return _proxyTrainingSteps;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 2)]
		public FSharpOption<string> ReferenceModelPath
		{
			[DebuggerNonUserCode]
			get
			{
				return _referenceModelPath;
			}
		}

		[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DoReMiConfig))]
		public DoReMiConfig(string proxyModelConfig, int proxyTrainingSteps, FSharpOption<string> referenceModelPath)
		{
			// Stored as given; F# represents None as null, so a null reference here is the absent
			// case.
			_proxyModelConfig = proxyModelConfig;
			_proxyTrainingSteps = proxyTrainingSteps;
			_referenceModelPath = referenceModelPath;
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DoReMiConfig, string>>(new PrintfFormat<FSharpFunc<DoReMiConfig, string>, Unit, string, string, DoReMiConfig>("%+A")).Invoke(this);
		}

		/// <summary>
		/// Orders by the config string ordinally, then the step count, then the optional path;
		/// equal strings with steps 100 and 200 give -1.
		/// </summary>
		public int CompareTo(DoReMiConfig? obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int num = 0;
					IComparer genericComparer = LanguagePrimitives.GenericComparer;
					num = string.CompareOrdinal(_proxyModelConfig, obj._proxyModelConfig);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					genericComparer = LanguagePrimitives.GenericComparer;
					int num2 = 0;
					// An explicit three-way test rather than subtraction, which could overflow for
					// step counts near int.MinValue and int.MaxValue.
					num2 = ((_proxyTrainingSteps < obj._proxyTrainingSteps) ? (-1) : ((_proxyTrainingSteps > obj._proxyTrainingSteps) ? 1 : 0));
					if (num2 < 0)
					{
						return num2;
					}
					if (num2 > 0)
					{
						return num2;
					}
					// Uses F#'s generic comparison on the option, under which an absent value
					// sorts before any present one.
					return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, _referenceModelPath, obj._referenceModelPath);
				}
				return 1;
			}
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		public int CompareTo(object? obj)
		{
			return CompareTo((DoReMiConfig?)obj);
		}

		public int CompareTo(object? obj, IComparer? comp)
		{
			// A non-DoReMiConfig argument throws InvalidCastException here; null passes through to
			// the null branches.
			DoReMiConfig doReMiConfig = (DoReMiConfig)obj!;
			if (this != null)
			{
				if (doReMiConfig != null)
				{
					int num = 0;
					num = string.CompareOrdinal(_proxyModelConfig, doReMiConfig._proxyModelConfig);
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					int num2 = 0;
					num2 = ((_proxyTrainingSteps < doReMiConfig._proxyTrainingSteps) ? (-1) : ((_proxyTrainingSteps > doReMiConfig._proxyTrainingSteps) ? 1 : 0));
					if (num2 < 0)
					{
						return num2;
					}
					if (num2 > 0)
					{
						return num2;
					}
					// Only the optional path sees the caller's comparer; the string and step count
					// are compared directly.
					return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _referenceModelPath, doReMiConfig._referenceModelPath);
				}
				return 1;
			}
			if (doReMiConfig != null)
			{
				return -1;
			}
			return 0;
		}

		public int GetHashCode(IEqualityComparer? comp)
		{
			if (this != null)
			{
				int num = 0;
				// Hash order is path, steps, config string, the reverse of the ordering; the step
				// count enters as its raw integer value.
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _referenceModelPath) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (_proxyTrainingSteps + ((num << 6) + (num >> 2)));
				return -1640531527 + ((_proxyModelConfig?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		/// <summary>
		/// Strings and steps are compared directly, and only the optional path uses the caller's
		/// equality comparer.
		/// </summary>
		public bool Equals(DoReMiConfig? obj, IEqualityComparer? comp)
		{
			if (this != null)
			{
				if (obj != null)
				{
					if (string.Equals(_proxyModelConfig, obj._proxyModelConfig))
					{
						if (_proxyTrainingSteps == obj._proxyTrainingSteps)
						{
							return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _referenceModelPath, obj._referenceModelPath);
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return obj == null;
		}

		public bool Equals(object? obj, IEqualityComparer? comp)
		{
			DoReMiConfig? doReMiConfig = obj as DoReMiConfig;
			if (doReMiConfig != null)
			{
				return Equals(doReMiConfig, comp);
			}
			return false;
		}

		public bool Equals(DoReMiConfig? obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					if (string.Equals(_proxyModelConfig, obj._proxyModelConfig))
					{
						if (_proxyTrainingSteps == obj._proxyTrainingSteps)
						{
							// Uses F#'s equivalence-relation equality for the option, so two
							// absent paths are equal.
							return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_referenceModelPath, obj._referenceModelPath);
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return obj == null;
		}

		public sealed override bool Equals(object? obj)
		{
			DoReMiConfig? doReMiConfig = obj as DoReMiConfig;
			if (doReMiConfig != null)
			{
				return Equals(doReMiConfig);
			}
			return false;
		}
	}

	/// <summary>
	/// Immutable record of two floats and an integer interval; ordering is delegated to helpers on
	/// Types, while equality and hashing are written out here.
	/// </summary>
	[System.Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	public sealed class SelfPacedConfig : global::System.IEquatable<SelfPacedConfig?>, IStructuralEquatable, global::System.IComparable<SelfPacedConfig?>, IComparable, IStructuralComparable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal float _initialThreshold;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal float _growthRate;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int _updateInterval;

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public float InitialThreshold
		{
			[DebuggerNonUserCode]
			get
			{
				return _initialThreshold;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public float GrowthRate
		{
			[DebuggerNonUserCode]
			get
			{
				return _growthRate;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 2)]
		public int UpdateInterval
		{
			[DebuggerNonUserCode]
			get
			{
				return _updateInterval;
			}
		}

		[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SelfPacedConfig))]
		public SelfPacedConfig(float initialThreshold, float growthRate, int updateInterval)
		{
			// Stored without range checks, so zero, negative or NaN values are kept as given.
			_initialThreshold = initialThreshold;
			_growthRate = growthRate;
			_updateInterval = updateInterval;
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SelfPacedConfig, string>>(new PrintfFormat<FSharpFunc<SelfPacedConfig, string>, Unit, string, string, SelfPacedConfig>("%+A")).Invoke(this);
		}

		public int CompareTo(SelfPacedConfig? obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					// The pairwise comparison lives in Types.CompareSelfPacedConfig; this method
					// only handles the null cases around it.
					return Types.CompareSelfPacedConfig(this, obj, null);
				}
				return 1;
			}
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		public int CompareTo(object? obj)
		{
			return CompareTo((SelfPacedConfig?)obj);
		}

		public int CompareTo(object? obj, IComparer? comp)
		{
			SelfPacedConfig selfPacedConfig = (SelfPacedConfig)obj!;
			if (this != null)
			{
				if (selfPacedConfig != null)
				{
					// Passes the caller's comparer on to the shared helper, so nested float
					// comparison follows that comparer.
					return Types.CompareSelfPacedConfigWithComparer(comp, this, selfPacedConfig, null);
				}
				return 1;
			}
			if (selfPacedConfig != null)
			{
				return -1;
			}
			return 0;
		}

		public int GetHashCode(IEqualityComparer? comp)
		{
			if (this != null)
			{
				int num = 0;
				// With updateInterval 3 the first step gives -1640531527 + (3 + 0) = -1640531524,
				// because the running value starts at 0; the two floats are then folded in with
				// the same formula.
				num = -1640531527 + (_updateInterval + ((num << 6) + (num >> 2)));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _growthRate) + ((num << 6) + (num >> 2)));
				return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _initialThreshold) + ((num << 6) + (num >> 2)));
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		public bool Equals(SelfPacedConfig? obj, IEqualityComparer? comp)
		{
			if (this != null)
			{
				if (obj != null)
				{
					// Plain == on both floats, so a NaN threshold or rate makes this overload
					// return false even against an identical instance.
					if (_initialThreshold == obj._initialThreshold)
					{
						if (_growthRate == obj._growthRate)
						{
							return _updateInterval == obj._updateInterval;
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return obj == null;
		}

		public bool Equals(object? obj, IEqualityComparer? comp)
		{
			SelfPacedConfig selfPacedConfig = this;
			SelfPacedConfig? selfPacedConfig2 = obj as SelfPacedConfig;
			if (selfPacedConfig2 != null)
			{
				return selfPacedConfig.Equals(selfPacedConfig2, comp);
			}
			return false;
		}

		public bool Equals(SelfPacedConfig? obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					float initialThreshold = _initialThreshold;
					float initialThreshold2 = obj._initialThreshold;
					// Equal when == holds or when both values are NaN; the same test is then
					// reused for the growth rate through the same two locals.
					if ((initialThreshold == initialThreshold2) ? true : ((initialThreshold != initialThreshold) ? (!(initialThreshold2 == initialThreshold2)) : false))
					{
						initialThreshold = _growthRate;
						initialThreshold2 = obj._growthRate;
						if ((initialThreshold == initialThreshold2) ? true : ((initialThreshold != initialThreshold) ? (!(initialThreshold2 == initialThreshold2)) : false))
						{
							// The interval is an int, so ordinary equality is exact here.
							return _updateInterval == obj._updateInterval;
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return obj == null;
		}

		public sealed override bool Equals(object? obj)
		{
			SelfPacedConfig? selfPacedConfig = obj as SelfPacedConfig;
			if (selfPacedConfig != null)
			{
				return Equals(selfPacedConfig);
			}
			return false;
		}
	}

	[System.Serializable]
	[CompilationMapping(SourceConstructFlags.RecordType)]
	public sealed partial class CurriculumStage : global::System.IEquatable<CurriculumStage?>, IStructuralEquatable, global::System.IComparable<CurriculumStage?>, IComparable, IStructuralComparable
	{
		/// <summary>
		/// The start and end steps are stored as given and lead the ordering, start first.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int _startStep;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal int _endStep;

		/// <summary>
		/// An immutable F# map from source name to weight; it keeps its keys sorted, so maps built
		/// in different insertion orders compare and hash alike.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal FSharpMap<string, float> _sourceWeights;

		[CompilationMapping(SourceConstructFlags.Field, 0)]
		public int StartStep
		{
			[DebuggerNonUserCode]
			get
			{
				return _startStep;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 1)]
		public int EndStep
		{
			[DebuggerNonUserCode]
			get
			{
				return _endStep;
			}
		}

		[CompilationMapping(SourceConstructFlags.Field, 2)]
		public FSharpMap<string, float> SourceWeights
		{
			[DebuggerNonUserCode]
			get
			{
				return _sourceWeights;
			}
		}

		[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CurriculumStage))]
		public CurriculumStage(int startStep, int endStep, FSharpMap<string, float> sourceWeights)
		{
			// The constructor does not check that the start step is at or below the end step or
			// that the weights sum to any total.
			_startStep = startStep;
			_endStep = endStep;
			_sourceWeights = sourceWeights;
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CurriculumStage, string>>(new PrintfFormat<FSharpFunc<CurriculumStage, string>, Unit, string, string, CurriculumStage>("%+A")).Invoke(this);
		}

		/// <summary>
		/// Orders by start step, then end step, then the weight map; stages starting at 0 and at
		/// 1000 give -1 whatever their end steps.
		/// </summary>
		public int CompareTo(CurriculumStage? obj)
		{
			if (this != null)
			{
				if (obj != null)
				{
					int num = 0;
					IComparer genericComparer = LanguagePrimitives.GenericComparer;
					// An explicit three-way test rather than subtraction, so extreme step values
					// cannot overflow the result.
					num = ((_startStep < obj._startStep) ? (-1) : ((_startStep > obj._startStep) ? 1 : 0));
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					genericComparer = LanguagePrimitives.GenericComparer;
					num = ((_endStep < obj._endStep) ? (-1) : ((_endStep > obj._endStep) ? 1 : 0));
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					// The map is compared with F#'s generic comparison over its sorted key-value
					// pairs.
					return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, _sourceWeights, obj._sourceWeights);
				}
				return 1;
			}
			if (obj != null)
			{
				return -1;
			}
			return 0;
		}

		public int CompareTo(object? obj)
		{
			return CompareTo((CurriculumStage?)obj);
		}

		public int CompareTo(object? obj, IComparer? comp)
		{
			// An argument of another type throws InvalidCastException; null passes through to the
			// null branches.
			CurriculumStage curriculumStage = (CurriculumStage)obj!;
			if (this != null)
			{
				if (curriculumStage != null)
				{
					int num = 0;
					num = ((_startStep < curriculumStage._startStep) ? (-1) : ((_startStep > curriculumStage._startStep) ? 1 : 0));
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					num = ((_endStep < curriculumStage._endStep) ? (-1) : ((_endStep > curriculumStage._endStep) ? 1 : 0));
					if (num < 0)
					{
						return num;
					}
					if (num > 0)
					{
						return num;
					}
					// Only the map comparison sees the caller's comparer; both step values are
					// compared directly.
					return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _sourceWeights, curriculumStage._sourceWeights);
				}
				return 1;
			}
			if (curriculumStage != null)
			{
				return -1;
			}
			return 0;
		}

		public int GetHashCode(IEqualityComparer? comp)
		{
			if (this != null)
			{
				int num = 0;
				// Folds the map first, then the end step, then the start step, each through the
				// same shift-and-add formula used by the other records.
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _sourceWeights) + ((num << 6) + (num >> 2)));
				num = -1640531527 + (_endStep + ((num << 6) + (num >> 2)));
				return -1640531527 + (_startStep + ((num << 6) + (num >> 2)));
			}
			return 0;
		}

		public sealed override int GetHashCode()
		{
			// Delegates to the structural overload with F#'s generic equality comparer.
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}
	}
}
