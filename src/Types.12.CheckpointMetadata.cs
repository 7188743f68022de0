/*
 * Defines two immutable record types marked as F# records, each with structural ordering, hashing
 * and equality: a document made of a source string and a text string, and checkpoint metadata that
 * bundles sixteen values describing a training snapshot, such as model configuration, step, epoch,
 * losses, corpus and tokenizer hashes, versions, a timestamp and benchmark results. Each instance
 * is filled through its constructor and read through getter-only properties. Ordering walks the
 * fields in declaration order and returns at the first non-zero result. Hashing folds the same
 * fields into one int in reverse order. Equality checks them in declaration order and stops at the
 * first mismatch. Plain string fields are always handled ordinally and ignore any comparer
 * argument, while nested values use the comparer passed in.
 */
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed partial class Document : global::System.IEquatable<global::Cyvivex.Types.Document>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.Document>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// No null check is made. A null Source sorts before any non-null one under
        /// string.CompareOrdinal and adds 0 to the hash.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string Source { [global::System.Diagnostics.DebuggerNonUserCode] get; }

        /// <summary>
        /// Second ordering key, consulted only when two Source values are ordinally equal.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public string Text { [global::System.Diagnostics.DebuggerNonUserCode] get; }

        /// <summary>
        /// Stores both arguments as given with no validation, so null and empty strings are both
        /// kept and treated as distinct values.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.Document))]
        public Document(string source, string text)
        {
            Source = source;
            Text = text;
        }

        /// <summary>
        /// Produced by F# %+A structured printing of the record, so the text depends on that
        /// formatter rather than on code here. Each call builds a new format object.
        /// </summary>
        public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.Document, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.Document, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.Document>("%+A")).Invoke(this);

        public int CompareTo(global::Cyvivex.Types.Document obj)
        {
            // A null argument makes this instance sort after it. CompareTo(object) with null also
            // lands here, because casting null to Document yields null.
            if (object.ReferenceEquals(obj, null)) { return 1; }
            int num = string.CompareOrdinal(Source, obj.Source);
            // The conditional leaves num unchanged. Any non-zero Source difference ends the
            // comparison, e.g. "a" against "b" returns a negative value without reading Text.
            int num2 = (num != 0) ? num : 0;
            if (num2 != 0) { return num2; }
            // Reached only when Source values match, e.g. ("x","a") against ("x","b") takes its
            // negative result from Text alone.
            return string.CompareOrdinal(Text, obj.Text);
        }

        public int CompareTo(object obj)
        {
            // A non-null argument of another type makes this cast throw InvalidCastException
            // instead of returning a value.
            return CompareTo((global::Cyvivex.Types.Document)obj);
        }

        /// <summary>
        /// The comparer is never consulted, because both keys are strings compared ordinally, so
        /// the result always matches CompareTo(Document).
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            global::Cyvivex.Types.Document obj2 = (global::Cyvivex.Types.Document)obj;
            // Same null rule as the typed overload. A non-Document argument throws at the cast
            // before this check runs.
            if (object.ReferenceEquals(obj2, null)) { return 1; }
            int num = string.CompareOrdinal(Source, obj2.Source);
            int num2 = (num != 0) ? num : 0;
            if (num2 != 0) { return num2; }
            return string.CompareOrdinal(Text, obj2.Text);
        }

        /// <summary>
        /// comp is ignored and string.GetHashCode is used, which agrees with the ordinal string
        /// equality in Equals, so equal documents get equal hashes.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            int num = 0;

            // Text is folded before Source, the reverse of the ordering keys. A null string
            // contributes 0. Because num starts at 0, the mixing term is 0 here, so this step
            // yields the constant plus Text's hash. With both strings null, it yields -1640531527.
            num = -1640531527 + ((Text?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            // Source is mixed with the running value. Overflow wraps silently in the default
            // unchecked context.
            num = -1640531527 + ((Source?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode()
        {
            // Passes F#'s GenericEqualityComparer, which the overload above never reads, so both
            // overloads return the same number.
            return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// comp is ignored. Source is checked first and Text only when Source matches. Ordinal
        /// string equality treats two nulls as equal and never matches null with a non-null string.
        /// </summary>
        public bool Equals(global::Cyvivex.Types.Document obj, global::System.Collections.IEqualityComparer comp)
        {
            // A null argument is never equal to this instance.
            if ((object)obj != null)
            {
                if (string.Equals(Source, obj.Source))
                {
                    return string.Equals(Text, obj.Text);
                }
                return false;
            }
            return false;
        }
    }

    public sealed partial class CheckpointMetadata : global::System.IEquatable<global::Cyvivex.Types.CheckpointMetadata>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Cyvivex.Types.CheckpointMetadata>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// These getters read private backing fields assigned once in the constructor. Each mapping
        /// index equals the value's zero-based position among the sixteen constructor parameters,
        /// e.g. corpusHash is the seventh parameter and carries index 6.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public string CorpusHash { [global::System.Diagnostics.DebuggerNonUserCode] get { return _corpusHash; } }

        /// <summary>
        /// Compared numerically with &gt; and &lt; and hashed with long.GetHashCode. It is ordered
        /// after CorpusHash, so it only ranks entries whose corpus hashes match.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
        public long CorpusPosition { [global::System.Diagnostics.DebuggerNonUserCode] get { return _corpusPosition; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
        public string TokenizerHash { [global::System.Diagnostics.DebuggerNonUserCode] get { return _tokenizerHash; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
        public string RuntimeVersion { [global::System.Diagnostics.DebuggerNonUserCode] get { return _runtimeVersion; } }

        /// <summary>
        /// Compared and equated through F# generic operations, which for DateTimeOffset rely on its
        /// own CompareTo and Equals. These look at the UTC instant, so the same moment written with
        /// two different offsets counts as equal.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
        public global::System.DateTimeOffset Timestamp { [global::System.Diagnostics.DebuggerNonUserCode] get { return _timestamp; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
        public string CyvivexVersion { [global::System.Diagnostics.DebuggerNonUserCode] get { return _cyvivexVersion; } }

        /// <summary>
        /// A nested structural type whose own CompareTo, GetHashCode and Equals overloads receive
        /// the comparer in use.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 12)]
        public global::Cyvivex.Types.FineTuningStage FineTuningStage { [global::System.Diagnostics.DebuggerNonUserCode] get { return _fineTuningStage; } }

        /// <summary>
        /// An F# option, so comparison, hashing and equality go through F# generic routines rather
        /// than string methods. These routines handle None and Some themselves.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13)]
        public global::Microsoft.FSharp.Core.FSharpOption<string> BaseCheckpointPath { [global::System.Diagnostics.DebuggerNonUserCode] get { return _baseCheckpointPath; } }

        /// <summary>
        /// An F# list. Its structural CompareTo, GetHashCode and Equals walk the elements with the
        /// comparer they are given. A list that is a prefix of a longer one sorts first.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 14)]
        public global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.BenchmarkResult> BenchmarkResults { [global::System.Diagnostics.DebuggerNonUserCode] get { return _benchmarkResults; } }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 15)]
        public global::Cyvivex.Types.MixedPrecisionMode EffectiveMixedPrecision { [global::System.Diagnostics.DebuggerNonUserCode] get { return _effectiveMixedPrecision; } }

        /// <summary>
        /// Assigns all sixteen values to their backing fields in parameter order without any
        /// checks. Null strings, NaN losses and negative counts are stored exactly as given.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.CheckpointMetadata))]
        public CheckpointMetadata(global::Cyvivex.Types.ModelConfig modelConfig, int trainingStep, int epoch, float learningRate, float trainLoss, global::Microsoft.FSharp.Core.FSharpValueOption<float> validLoss, string corpusHash, long corpusPosition, string tokenizerHash, string runtimeVersion, global::System.DateTimeOffset timestamp, string cyvivexVersion, global::Cyvivex.Types.FineTuningStage fineTuningStage, global::Microsoft.FSharp.Core.FSharpOption<string> baseCheckpointPath, global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.BenchmarkResult> benchmarkResults, global::Cyvivex.Types.MixedPrecisionMode effectiveMixedPrecision)
        {
            _modelConfig = modelConfig;
            _trainingStep = trainingStep;
            _epoch = epoch;
            _learningRate = learningRate;
            _trainLoss = trainLoss;
            _validLoss = validLoss;
            _corpusHash = corpusHash;
            _corpusPosition = corpusPosition;
            _tokenizerHash = tokenizerHash;
            _runtimeVersion = runtimeVersion;
            _timestamp = timestamp;
            _cyvivexVersion = cyvivexVersion;
            _fineTuningStage = fineTuningStage;
            _baseCheckpointPath = baseCheckpointPath;
            _benchmarkResults = benchmarkResults;
            _effectiveMixedPrecision = effectiveMixedPrecision;
        }

        /// <summary>
        /// Uses F# %+A structured printing, so the text comes from that formatter walking the
        /// record, not from code here.
        /// </summary>
        public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.CheckpointMetadata, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Cyvivex.Types.CheckpointMetadata, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Cyvivex.Types.CheckpointMetadata>("%+A")).Invoke(this);

        /// <summary>
        /// Fields are compared in declaration order and the first difference decides. Checkpoints
        /// are ordered by _modelConfig before the training step, so the step only orders entries whose _modelConfig
        /// values compare equal.
        /// </summary>
        public int CompareTo(global::Cyvivex.Types.CheckpointMetadata obj)
        {
            // A null argument sorts before this instance, so the result is 1.
            if (object.ReferenceEquals(obj, null)) { return 1; }
            // This overload nests with F#'s GenericComparer. The overload that takes an IComparer
            // passes its own comparer instead.
            global::System.Collections.IComparer comparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int num = _modelConfig.CompareTo((object)obj._modelConfig, comparer);
            int num2 = (num != 0) ? num : 0;
            if (num2 != 0) { return num2; }
            // The explicit > and < tests give -1, 0 or 1 without subtracting, so int.MinValue
            // against int.MaxValue still yields -1 rather than an overflowed sign.
            int num3 = (_trainingStep > obj._trainingStep) ? 1 : ((_trainingStep < obj._trainingStep) ? (-1) : 0);
            int num4 = (num3 != 0) ? num3 : 0;
            if (num4 != 0) { return num4; }
            int num5 = (_epoch > obj._epoch) ? 1 : ((_epoch < obj._epoch) ? (-1) : 0);
            int num6 = (num5 != 0) ? num5 : 0;
            if (num6 != 0) { return num6; }
            float num7 = _learningRate;
            float num8 = obj._learningRate;
            // The F# generic fallback runs only when none of <, > and == hold. For floats that
            // happens only when at least one value is NaN.
            int num9 = ((num7 < num8) ? (-1) : ((num7 > num8) ? 1 : ((num7 == num8) ? 0 : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, num7, num8))));
            int num10 = (num9 != 0) ? num9 : 0;
            if (num10 != 0) { return num10; }
            float num11 = _trainLoss;
            float num12 = obj._trainLoss;
            // Same NaN-only fallback for the training loss. For example, 0.5 against 0.7 returns
            // -1 directly from the < test.
            int num13 = ((num11 < num12) ? (-1) : ((num11 > num12) ? 1 : ((num11 == num12) ? 0 : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, num11, num12))));
            int num14 = (num13 != 0) ? num13 : 0;
            if (num14 != 0) { return num14; }
            // _validLoss is a value-option struct and is never null, so calling its method directly needs
            // no null check.
            int num15 = _validLoss.CompareTo((object)obj._validLoss, comparer);
            int num16 = (num15 != 0) ? num15 : 0;
            if (num16 != 0) { return num16; }
            // From here on, plain strings are compared by UTF-16 code units regardless of culture,
            // and a null string sorts before any non-null one.
            int num17 = string.CompareOrdinal(CorpusHash, obj.CorpusHash);
            int num18 = (num17 != 0) ? num17 : 0;
            if (num18 != 0) { return num18; }
            // The long is compared with > and < for the same overflow-free -1, 0 or 1 result used
            // for the int fields.
            int num19 = (CorpusPosition > obj.CorpusPosition) ? 1 : ((CorpusPosition < obj.CorpusPosition) ? (-1) : 0);
            int num20 = (num19 != 0) ? num19 : 0;
            if (num20 != 0) { return num20; }
            int num21 = string.CompareOrdinal(TokenizerHash, obj.TokenizerHash);
            int num22 = (num21 != 0) ? num21 : 0;
            if (num22 != 0) { return num22; }
            int num23 = string.CompareOrdinal(RuntimeVersion, obj.RuntimeVersion);
            int num24 = (num23 != 0) ? num23 : 0;
            if (num24 != 0) { return num24; }
            // This step names GenericComparer directly instead of the local comparer. Both values
            // come from the same property, so the ordering is unaffected.
            int num25 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.DateTimeOffset>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, Timestamp, obj.Timestamp);
            int num26 = (num25 != 0) ? num25 : 0;
            if (num26 != 0) { return num26; }
            int num27 = string.CompareOrdinal(CyvivexVersion, obj.CyvivexVersion);
            int num28 = (num27 != 0) ? num27 : 0;
            if (num28 != 0) { return num28; }
            // The stage's own structural comparison decides when every earlier field is equal.
            int num29 = FineTuningStage.CompareTo((object)obj.FineTuningStage, comparer);
            int num30 = (num29 != 0) ? num29 : 0;
            if (num30 != 0) { return num30; }
            int num31 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, BaseCheckpointPath, obj.BaseCheckpointPath);
            int num32 = (num31 != 0) ? num31 : 0;
            if (num32 != 0) { return num32; }
            // The benchmark list is compared element by element, and the first element that
            // differs decides.
            int num33 = BenchmarkResults.CompareTo((object)obj.BenchmarkResults, comparer);
            int num34 = (num33 != 0) ? num33 : 0;
            if (num34 != 0) { return num34; }
            // The precision mode is the final tie-breaker. Its result is returned as is, so 0 here
            // means every field compared equal.
            return EffectiveMixedPrecision.CompareTo((object)obj.EffectiveMixedPrecision, comparer);
        }

        public int CompareTo(object obj)
        {
            // A null argument reaches the typed overload and returns 1. Any other type throws
            // InvalidCastException at this cast.
            return CompareTo((global::Cyvivex.Types.CheckpointMetadata)obj);
        }

        /// <summary>
        /// Follows the same field order as CompareTo(CheckpointMetadata), but every nested
        /// comparison, including Timestamp, uses comp. The integer and ordinal string steps never
        /// consult it.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            global::Cyvivex.Types.CheckpointMetadata obj2 = (global::Cyvivex.Types.CheckpointMetadata)obj;
            // A null argument returns 1. An argument of another type throws at the cast above.
            if (object.ReferenceEquals(obj2, null)) { return 1; }
            int num = _modelConfig.CompareTo((object)obj2._modelConfig, comp);
            int num2 = (num != 0) ? num : 0;
            if (num2 != 0) { return num2; }
            int num3 = (_trainingStep > obj2._trainingStep) ? 1 : ((_trainingStep < obj2._trainingStep) ? (-1) : 0);
            int num4 = (num3 != 0) ? num3 : 0;
            if (num4 != 0) { return num4; }
            int num5 = (_epoch > obj2._epoch) ? 1 : ((_epoch < obj2._epoch) ? (-1) : 0);
            int num6 = (num5 != 0) ? num5 : 0;
            if (num6 != 0) { return num6; }
            float num7 = _learningRate;
            float num8 = obj2._learningRate;
            // When a NaN is involved, comp decides how it ranks, so the caller's comparer can
            // order a NaN learning rate differently than the typed overload does.
            int num9 = ((num7 < num8) ? (-1) : ((num7 > num8) ? 1 : ((num7 == num8) ? 0 : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num7, num8))));
            int num10 = (num9 != 0) ? num9 : 0;
            if (num10 != 0) { return num10; }
            float num11 = _trainLoss;
            float num12 = obj2._trainLoss;
            int num13 = ((num11 < num12) ? (-1) : ((num11 > num12) ? 1 : ((num11 == num12) ? 0 : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, num11, num12))));
            int num14 = (num13 != 0) ? num13 : 0;
            if (num14 != 0) { return num14; }
            // The value option's own comparison receives comp, so an absent validation loss and a
            // present one are ranked by that routine.
            int num15 = _validLoss.CompareTo((object)obj2._validLoss, comp);
            int num16 = (num15 != 0) ? num15 : 0;
            if (num16 != 0) { return num16; }
            int num17 = string.CompareOrdinal(CorpusHash, obj2.CorpusHash);
            int num18 = (num17 != 0) ? num17 : 0;
            if (num18 != 0) { return num18; }
            int num19 = (CorpusPosition > obj2.CorpusPosition) ? 1 : ((CorpusPosition < obj2.CorpusPosition) ? (-1) : 0);
            int num20 = (num19 != 0) ? num19 : 0;
            if (num20 != 0) { return num20; }
            int num21 = string.CompareOrdinal(TokenizerHash, obj2.TokenizerHash);
            int num22 = (num21 != 0) ? num21 : 0;
            if (num22 != 0) { return num22; }
            int num23 = string.CompareOrdinal(RuntimeVersion, obj2.RuntimeVersion);
            int num24 = (num23 != 0) ? num23 : 0;
            if (num24 != 0) { return num24; }
            // Here the timestamp comparison uses the caller's comparer rather than
            // GenericComparer.
            int num25 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.DateTimeOffset>(comp, Timestamp, obj2.Timestamp);
            int num26 = (num25 != 0) ? num25 : 0;
            if (num26 != 0) { return num26; }
            int num27 = string.CompareOrdinal(CyvivexVersion, obj2.CyvivexVersion);
            int num28 = (num27 != 0) ? num27 : 0;
            if (num28 != 0) { return num28; }
            int num29 = FineTuningStage.CompareTo((object)obj2.FineTuningStage, comp);
            int num30 = (num29 != 0) ? num29 : 0;
            if (num30 != 0) { return num30; }
            int num31 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, BaseCheckpointPath, obj2.BaseCheckpointPath);
            int num32 = (num31 != 0) ? num31 : 0;
            if (num32 != 0) { return num32; }
            int num33 = BenchmarkResults.CompareTo((object)obj2.BenchmarkResults, comp);
            int num34 = (num33 != 0) ? num33 : 0;
            if (num34 != 0) { return num34; }
            return EffectiveMixedPrecision.CompareTo((object)obj2.EffectiveMixedPrecision, comp);
        }

        /// <summary>
        /// Strings and CorpusPosition use their own GetHashCode and ignore comp. Floats, options,
        /// lists and nested structural values hash through comp.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            int num = 0;

            // Fields are folded in reverse declaration order, EffectiveMixedPrecision first and
            // _modelConfig last. Moving any of these lines changes every hash value. Each step adds a
            // constant and the running value mixed as (num << 6) + (num >> 2). Overflow wraps in
            // C#'s default unchecked context and would throw if checked arithmetic were turned on.
            num = -1640531527 + (EffectiveMixedPrecision.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (BenchmarkResults.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, BaseCheckpointPath) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (FineTuningStage.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            // A null version string contributes 0, matching how null strings compare equal in
            // Equals.
            num = -1640531527 + ((CyvivexVersion?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.DateTimeOffset>(comp, Timestamp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((RuntimeVersion?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((TokenizerHash?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            // long.GetHashCode folds the 64-bit position into 32 bits, so distinct positions can
            // share a hash.
            num = -1640531527 + (CorpusPosition.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((CorpusHash?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_validLoss.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            // Floats are hashed through comp, so the comparer governs how values such as NaN hash.
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _trainLoss) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, _learningRate) + ((num << 6) + (num >> 2)));
            // _epoch and _trainingStep are added as their own int values rather than through a
            // hash call.
            num = -1640531527 + (_epoch + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_trainingStep + ((num << 6) + (num >> 2)));
            // _modelConfig is folded last, so it passes through the fewest mixing steps before the
            // result is returned.
            num = -1640531527 + (_modelConfig.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override int GetHashCode()
        {
            // Delegates with F#'s GenericEqualityComparer, so this matches the comparer-taking
            // overload when it is called with that comparer.
            return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks fields in the same order as CompareTo and returns false at the first mismatch.
        /// Plain strings and integers ignore comp.
        /// </summary>
        public bool Equals(global::Cyvivex.Types.CheckpointMetadata obj, global::System.Collections.IEqualityComparer comp)
        {
            if ((object)obj != null)
            {
                // Structural equality of the model configuration is checked first, so differing
                // configurations exit before any other field is read.
                if (_modelConfig.Equals(obj._modelConfig, comp))
                {
                    if (_trainingStep == obj._trainingStep)
                    {
                        if (_epoch == obj._epoch)
                        {
                            // Plain == is used, so a NaN learning rate fails here even against
                            // NaN. Two records that differ only by both holding NaN are therefore
                            // unequal under this overload.
                            if (_learningRate == obj._learningRate)
                            {
                                // The training loss uses the same plain == test, so NaN also fails
                                // here.
                                if (_trainLoss == obj._trainLoss)
                                {
                                    // The value option's equality receives comp, so the comparer
                                    // decides how the optional validation losses match.
                                    if (_validLoss.Equals((object)obj._validLoss, comp))
                                    {
                                        // Ordinal string equality. Two nulls match, and null never
                                        // matches a non-null string.
                                        if (string.Equals(CorpusHash, obj.CorpusHash))
                                        {
                                            if (CorpusPosition == obj.CorpusPosition)
                                            {
                                                if (string.Equals(TokenizerHash, obj.TokenizerHash))
                                                {
                                                    if (string.Equals(RuntimeVersion, obj.RuntimeVersion))
                                                    {
                                                        // The timestamp is equated through comp via F#
                                                        // generic equality.
                                                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.DateTimeOffset>(comp, Timestamp, obj.Timestamp))
                                                        {
                                                            if (string.Equals(CyvivexVersion, obj.CyvivexVersion))
                                                            {
                                                                if (FineTuningStage.Equals(obj.FineTuningStage, comp))
                                                                {
                                                                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, BaseCheckpointPath, obj.BaseCheckpointPath))
                                                                    {
                                                                        // The benchmark lists must match element by element
                                                                        // under comp, including their length.
                                                                        if (BenchmarkResults.Equals((object)obj.BenchmarkResults, comp))
                                                                        {
                                                                            return EffectiveMixedPrecision.Equals(obj.EffectiveMixedPrecision, comp);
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

        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            // as yields null for null arguments and for other types, so those cases return false
            // instead of throwing.
            global::Cyvivex.Types.CheckpointMetadata obj2 = obj as global::Cyvivex.Types.CheckpointMetadata;
            if ((object)obj2 != null)
            {
                return Equals(obj2, comp);
            }
            return false;
        }

        /// <summary>
        /// Uses F# ER equality intrinsics and the parameterless Equals of nested values, under
        /// which NaN equals NaN. This differs from the comparer-taking overload above.
        /// </summary>
        public bool Equals(global::Cyvivex.Types.CheckpointMetadata obj)
        {
            if ((object)obj != null)
            {
                if (_modelConfig.Equals(obj._modelConfig))
                {
                    if (_trainingStep == obj._trainingStep)
                    {
                        if (_epoch == obj._epoch)
                        {
                            float num = _learningRate;
                            float num2 = obj._learningRate;
                            // Worked cases: with both values NaN, num == num2 is false but num !=
                            // num is true, so the result is num2 != num2, which is true (equal).
                            // With NaN against 1.0, num2 != num2 is false (unequal). With 1.0
                            // against NaN, num != num is false (unequal).
                            if (((num == num2) ? true : (num != num) ? (num2 != num2) : false))
                            {
                                // The same NaN-aware test, written inline for the training loss.
                                if (((_trainLoss == obj._trainLoss) ? true : ((_trainLoss != _trainLoss) ? (obj._trainLoss != obj._trainLoss) : false)))
                                {
                                    // The value options are compared with ER semantics, so present
                                    // NaN validation losses on both sides match.
                                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpValueOption<float>>(_validLoss, obj._validLoss))
                                    {
                                        if (string.Equals(CorpusHash, obj.CorpusHash))
                                        {
                                            if (CorpusPosition == obj.CorpusPosition)
                                            {
                                                if (string.Equals(TokenizerHash, obj.TokenizerHash))
                                                {
                                                    if (string.Equals(RuntimeVersion, obj.RuntimeVersion))
                                                    {
                                                        // The timestamps are compared with ER generic
                                                        // equality, which relies on DateTimeOffset's own
                                                        // Equals.
                                                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.DateTimeOffset>(Timestamp, obj.Timestamp))
                                                        {
                                                            if (string.Equals(CyvivexVersion, obj.CyvivexVersion))
                                                            {
                                                                if (FineTuningStage.Equals(obj.FineTuningStage))
                                                                {
                                                                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(BaseCheckpointPath, obj.BaseCheckpointPath))
                                                                    {
                                                                        // The lists are equated element by element with ER
                                                                        // semantics and must have the same length.
                                                                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpList<global::Cyvivex.Types.BenchmarkResult>>(BenchmarkResults, obj.BenchmarkResults))
                                                                        {
                                                                            // The precision mode decides only once every earlier
                                                                            // field has matched.
                                                                            return EffectiveMixedPrecision.Equals(obj.EffectiveMixedPrecision);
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

        public override bool Equals(object obj)
        {
            // as gives null for null or foreign arguments, and the typed Equals returns false for
            // null, so this never throws.
            return Equals(obj as global::Cyvivex.Types.CheckpointMetadata);
        }
    }
}
