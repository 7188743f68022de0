/*
 * Defines the case table and factory methods of the error union, and the structural equality and
 * hashing of the generation configuration. CyvivexError stores an integer tag from 0 to 16. Cases
 * without data reuse one cached instance each, while cases with data get a new nested-case object
 * from their New… factory, and every Is… property tests the tag. GenerationConfig has two equality
 * paths: the comparer-taking overloads used by F# structural equality, and the plain Equals
 * overloads that treat NaN as equal to NaN. Hashing and both equality paths cover the same
 * twenty-one fields.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Collections.Generic;
using TorchSharp;
using TorchSharp.PyBridge;

namespace Cyvivex
{
	public static partial class Types
	{
		/// <summary>Error cases reported by Cyvivex public APIs.</summary>
		[System.Serializable]
		public partial class CyvivexError : IEquatable<CyvivexError>, IStructuralEquatable, IComparable<CyvivexError>, IComparable, IStructuralComparable
		{
			/// <summary>
			/// Case number that every Is… property compares against; it is fixed at construction
			/// and never changes, so an instance keeps one case for its whole life.
			/// </summary>
			internal readonly int _tag;

			/// <summary>
			/// One shared instance per payload-free case (tags 0, 2, 7, 8, 9), so repeated requests
			/// for such a case return the same object instead of allocating.
			/// </summary>
			internal static readonly CyvivexError _unique_CorpusEmpty = new CyvivexError(0);
			internal static readonly CyvivexError _unique_TokenizerNotTrained = new CyvivexError(2);
			internal static readonly CyvivexError _unique_SftDataEmpty = new CyvivexError(7);
			internal static readonly CyvivexError _unique_DpoDataEmpty = new CyvivexError(8);
			internal static readonly CyvivexError _unique_RlDataEmpty = new CyvivexError(9);

			/// <summary>
			/// Internal so that only this assembly's factories and nested case types can pick a
			/// tag; a tag outside 0 to 16 would make every Is… property false.
			/// </summary>
			internal CyvivexError(int _tag)
			{
				this._tag = _tag;
			}

			/// <summary>
			/// Returns the cached singleton; tag 1 is taken by CorpusFileMissing, which needs a
			/// path and is built fresh by its factory.
			/// </summary>
			public static CyvivexError CorpusEmpty => _unique_CorpusEmpty;
			public bool IsCorpusEmpty => Tag == 0;

			/// <summary>
			/// Cases that carry data allocate a new nested-case object per call, so two calls with
			/// the same path give distinct instances.
			/// </summary>
			public static CyvivexError NewCorpusFileMissing(string _path) => new CyvivexError.CorpusFileMissing(_path);
			public bool IsCorpusFileMissing => Tag == 1;

			public static CyvivexError TokenizerNotTrained => _unique_TokenizerNotTrained;
			public bool IsTokenizerNotTrained => Tag == 2;

			public static CyvivexError NewCheckpointNotFound(string _path) => new CyvivexError.CheckpointNotFound(_path);
			public bool IsCheckpointNotFound => Tag == 3;

			public static CyvivexError NewCheckpointIncompatible(string _reason) => new CyvivexError.CheckpointIncompatible(_reason);
			public bool IsCheckpointIncompatible => Tag == 4;

			/// <summary>
			/// Both byte counts are passed through as given; nothing here checks that required
			/// exceeds available.
			/// </summary>
			public static CyvivexError NewInsufficientVRAM(long _required, long _available) => new CyvivexError.InsufficientVRAM(_required, _available);
			public bool IsInsufficientVRAM => Tag == 5;

			public static CyvivexError NewInvalidConfig(string _field, string _reason) => new CyvivexError.InvalidConfig(_field, _reason);
			public bool IsInvalidConfig => Tag == 6;

			public static CyvivexError SftDataEmpty => _unique_SftDataEmpty;
			public bool IsSftDataEmpty => Tag == 7;

			public static CyvivexError DpoDataEmpty => _unique_DpoDataEmpty;
			public bool IsDpoDataEmpty => Tag == 8;

			public static CyvivexError RlDataEmpty => _unique_RlDataEmpty;
			public bool IsRlDataEmpty => Tag == 9;

			public static CyvivexError NewFineTuningStageInvalid(FineTuningStage _expected, FineTuningStage _actual) => new CyvivexError.FineTuningStageInvalid(_expected, _actual);
			public bool IsFineTuningStageInvalid => Tag == 10;

			public static CyvivexError NewLoraTargetMismatch(string _target, string _reason) => new CyvivexError.LoraTargetMismatch(_target, _reason);
			public bool IsLoraTargetMismatch => Tag == 11;

			public static CyvivexError NewDonorDimensionMismatch(string _donor, int _expected, int _actual) => new CyvivexError.DonorDimensionMismatch(_donor, _expected, _actual);
			public bool IsDonorDimensionMismatch => Tag == 12;

			public static CyvivexError NewDonorKeyNotFound(string _donor, string _key) => new CyvivexError.DonorKeyNotFound(_donor, _key);
			public bool IsDonorKeyNotFound => Tag == 13;

			/// <summary>
			/// The two shape arrays are passed by reference, so changing them afterwards also
			/// changes what the error holds.
			/// </summary>
			public static CyvivexError NewDonorShapeMismatch(string _parameterName, long[] _expectedShape, long[] _actualShape) =>
				new CyvivexError.DonorShapeMismatch(_parameterName, _expectedShape, _actualShape);
			public bool IsDonorShapeMismatch => Tag == 14;

			public static CyvivexError NewDonorLoadFailed(string _path, string _reason) =>
				new CyvivexError.DonorLoadFailed(_path, _reason);
			public bool IsDonorLoadFailed => Tag == 15;

			public static CyvivexError NewFastTextLoadFailed(string _language, string _reason) =>
				new CyvivexError.FastTextLoadFailed(_language, _reason);
			public bool IsFastTextLoadFailed => Tag == 16;
		}

		/// <summary>Generation/sampling configuration.</summary>
		public sealed partial class GenerationConfig : IEquatable<GenerationConfig>, IStructuralEquatable
		{
			/// <summary>
			/// Folds one field into the running hash: the constant, plus the value, plus the hash
			/// shifted left 6, plus the hash shifted right 2, with wraparound on overflow. For
			/// example, Mix(0, 5) gives -1640531527 + 5 = -1640531522. Because the step depends on
			/// its order, moving a field to another position changes the resulting hash.
			/// </summary>
			private static int Mix(int hash, int value) => -1640531527 + (value + ((hash << 6) + (hash >> 2)));

			/// <summary>
			/// Treats two NaNs as equal so the plain Equals stays reflexive; 0f and -0f still
			/// compare equal through ==.
			/// </summary>
			private static bool FloatEqualsER(float left, float right) =>
				left == right || (float.IsNaN(left) && float.IsNaN(right));

			/// <summary>
			/// Hashes the fields in reverse of the order that Equals tests them, beginning from
			/// zero and ending with MaxTokens.
			/// </summary>
			public int GetHashCode(IEqualityComparer comp)
			{
				int hash = 0;
				hash = Mix(hash, this.CodeSampling.GetHashCode(comp));
				hash = Mix(hash, this.TreeConfig.GetHashCode(comp));
				hash = Mix(hash, this.DraftSource.GetHashCode(comp));
				hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.ConfidenceThreshold));
				hash = Mix(hash, this.MaxDraftTokens);
				// Booleans enter the hash as 1 or 0 so they can be mixed like integers.
				hash = Mix(hash, this.SpeculativeDecoding ? 1 : 0);
				hash = Mix(hash, this.MmapLoading ? 1 : 0);
				hash = Mix(hash, this.PagedAttention ? 1 : 0);
				hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<OffloadConfig>>(comp, this.Offload));
				hash = Mix(hash, this.MaxToolCalls);
				hash = Mix(hash, this.ToolsEnabled ? 1 : 0);
				hash = Mix(hash, this.HideThinking ? 1 : 0);
				hash = Mix(hash, this.ThinkingEnabled ? 1 : 0);
				hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.StructuredSchema));
				// Mode is hashed through the F# generic path so the comparer passed in decides how
				// its value contributes.
				hash = Mix(hash, global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.Mode));
				hash = Mix(hash, this.StopSequences.GetHashCode(comp));
				hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.RepetitionPenalty));
				hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.TopP));
				hash = Mix(hash, this.TopK);
				hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.Temperature));
				hash = Mix(hash, this.MaxTokens);
				return hash;
			}

			/// <summary>
			/// Uses the F# generic equality comparer, so the parameterless hash matches the
			/// structural hashing F# code expects.
			/// </summary>
			public override int GetHashCode()
			{
				return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			/// <summary>
			/// Floats are compared with plain ==, so a NaN field makes this overload return false
			/// even against the same instance, unlike Equals(GenerationConfig).
			/// </summary>
			public bool Equals(GenerationConfig obj, IEqualityComparer comp)
			{
				if (obj == null)
				{
					return false;
				}

				// Short-circuits at the first mismatch; cheap scalar fields come first, and lists,
				// options and nested configs come after them.
				return this.MaxTokens == obj.MaxTokens
					&& this.Temperature == obj.Temperature
					&& this.TopK == obj.TopK
					&& this.TopP == obj.TopP
					&& this.RepetitionPenalty == obj.RepetitionPenalty
					&& this.StopSequences.Equals((object)obj.StopSequences, comp)
					&& global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.Mode, obj.Mode)
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.StructuredSchema, obj.StructuredSchema)
					&& this.ThinkingEnabled == obj.ThinkingEnabled
					&& this.HideThinking == obj.HideThinking
					&& this.ToolsEnabled == obj.ToolsEnabled
					&& this.MaxToolCalls == obj.MaxToolCalls
					&& LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<OffloadConfig>>(comp, this.Offload, obj.Offload)
					&& this.PagedAttention == obj.PagedAttention
					&& this.MmapLoading == obj.MmapLoading
					&& this.SpeculativeDecoding == obj.SpeculativeDecoding
					&& this.MaxDraftTokens == obj.MaxDraftTokens
					&& this.ConfidenceThreshold == obj.ConfidenceThreshold
					&& this.DraftSource.Equals(obj.DraftSource, comp)
					&& this.TreeConfig.Equals((object)obj.TreeConfig, comp)
					&& this.CodeSampling.Equals((object)obj.CodeSampling, comp);
			}

			/// <summary>
			/// The type pattern rejects null and other types before the typed overload runs.
			/// </summary>
			public bool Equals(object obj, IEqualityComparer comp)
			{
				return obj is GenerationConfig other && Equals(other, comp);
			}

			/// <summary>
			/// Equivalence-relation variant: NaN equals NaN for every float field, and the lists,
			/// options and value options are compared with F# ER equality.
			/// </summary>
			public bool Equals(GenerationConfig obj)
			{
				if (obj == null)
				{
					return false;
				}

				// Each field is checked in the same order as the comparer overload; only the float
				// and container comparisons differ between the two.
				return this.MaxTokens == obj.MaxTokens
					&& FloatEqualsER(this.Temperature, obj.Temperature)
					&& this.TopK == obj.TopK
					&& FloatEqualsER(this.TopP, obj.TopP)
					&& FloatEqualsER(this.RepetitionPenalty, obj.RepetitionPenalty)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<string>>(this.StopSequences, obj.StopSequences)
					&& this.Mode.Equals(obj.Mode)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.StructuredSchema, obj.StructuredSchema)
					&& this.ThinkingEnabled == obj.ThinkingEnabled
					&& this.HideThinking == obj.HideThinking
					&& this.ToolsEnabled == obj.ToolsEnabled
					&& this.MaxToolCalls == obj.MaxToolCalls
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<OffloadConfig>>(this.Offload, obj.Offload)
					&& this.PagedAttention == obj.PagedAttention
					&& this.MmapLoading == obj.MmapLoading
					&& this.SpeculativeDecoding == obj.SpeculativeDecoding
					&& this.MaxDraftTokens == obj.MaxDraftTokens
					&& FloatEqualsER(this.ConfidenceThreshold, obj.ConfidenceThreshold)
					&& this.DraftSource.Equals(obj.DraftSource)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<TreeConfig>>(this.TreeConfig, obj.TreeConfig)
					&& LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<CodeSamplingConfig>>(this.CodeSampling, obj.CodeSampling);
			}

			/// <summary>
			/// Delegates to the typed ER overload, so dictionary and set lookups keyed on a config
			/// treat NaN fields as equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj is GenerationConfig other && Equals(other);
			}
		}
	}
}
