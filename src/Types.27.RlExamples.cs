namespace Cyvivex;

using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

public static partial class Types
{
    public partial struct ExecutionTarget : IEquatable<ExecutionTarget>, IStructuralEquatable, IComparable<ExecutionTarget>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Any object that is not an ExecutionTarget, null included, is unequal rather than an
        /// error.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is ExecutionTarget)
            {
                var other = (ExecutionTarget)obj;
                return Equals(other, comp);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Equal only when the case tags match. Only case 0 carries a CodeLanguage, so it is the
        /// only case that compares further; two values of any other case with the same tag are
        /// equal.
        /// </summary>
        public bool Equals(ExecutionTarget obj)
        {
            int tag = _tag;
            int otherTag = obj._tag;
            if (tag == otherTag)
            {
                if (Tag == 0)
                {
                    CodeLanguage language = item;
                    return language.Equals(obj.item);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        public override bool Equals(object obj)
        {
            if (obj is ExecutionTarget)
            {
                return Equals((ExecutionTarget)obj);
            }
            else
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Settings for one run. This type defines no equality or comparison members, so two configs
    /// holding the same settings are still unequal under Equals unless they are the same object.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RlConfig
    {
        internal LoraConfig _loraConfig;

        internal TrainingConfig _trainingConfig;

        internal RlAlgorithm _algorithm;

        internal int _groupSize;

        internal float _clipEpsilon;

        internal float _klCoefficient;

        internal int _maxCompletionLength;

        internal float _temperature;

        internal int _miniBatchIterations;

        internal int _maxSequenceLength;

        internal FSharpOption<string> _referenceModelPath;

        internal FSharpList<WeightedReward> _rewardFunctions;

        /// <summary>
        /// The CompilationMapping index fixes the record field order that F# reflection and the %+A
        /// printer follow. Keep the indices unique and in the constructor's parameter order when
        /// adding a field.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public LoraConfig LoraConfig
        {
            [DebuggerNonUserCode]
            get { return _loraConfig; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public TrainingConfig TrainingConfig
        {
            [DebuggerNonUserCode]
            get { return _trainingConfig; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public RlAlgorithm Algorithm
        {
            [DebuggerNonUserCode]
            get { return _algorithm; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int GroupSize
        {
            [DebuggerNonUserCode]
            get { return _groupSize; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public float ClipEpsilon
        {
            [DebuggerNonUserCode]
            get { return _clipEpsilon; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public float KlCoefficient
        {
            [DebuggerNonUserCode]
            get { return _klCoefficient; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public int MaxCompletionLength
        {
            [DebuggerNonUserCode]
            get { return _maxCompletionLength; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public float Temperature
        {
            [DebuggerNonUserCode]
            get { return _temperature; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public int MiniBatchIterations
        {
            [DebuggerNonUserCode]
            get { return _miniBatchIterations; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public int MaxSequenceLength
        {
            [DebuggerNonUserCode]
            get { return _maxSequenceLength; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 10)]
        public FSharpOption<string> ReferenceModelPath
        {
            [DebuggerNonUserCode]
            get { return _referenceModelPath; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 11)]
        public FSharpList<WeightedReward> RewardFunctions
        {
            [DebuggerNonUserCode]
            get { return _rewardFunctions; }
        }

        /// <summary>
        /// DynamicDependency keeps every field and property of this type when trimming, because the
        /// %+A printer reads them by reflection.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RlConfig))]
        public RlConfig(LoraConfig loraConfig, TrainingConfig trainingConfig, RlAlgorithm algorithm, int groupSize, float clipEpsilon, float klCoefficient, int maxCompletionLength, float temperature, int miniBatchIterations, int maxSequenceLength, FSharpOption<string> referenceModelPath, FSharpList<WeightedReward> rewardFunctions)
        {
            // Arguments are stored as given, with no range or null checks here. Validation of
            // group size, lengths and weights is up to the callers.
            _loraConfig = loraConfig;
            _trainingConfig = trainingConfig;
            _algorithm = algorithm;
            _groupSize = groupSize;
            _clipEpsilon = clipEpsilon;
            _klCoefficient = klCoefficient;
            _maxCompletionLength = maxCompletionLength;
            _temperature = temperature;
            _miniBatchIterations = miniBatchIterations;
            _maxSequenceLength = maxSequenceLength;
            _referenceModelPath = referenceModelPath;
            _rewardFunctions = rewardFunctions;
        }

        public override string ToString()
        {
            // %+A prints every field, including nested records and each entry of the reward list,
            // so the string grows with that list.
            return PrintFormatToString<FSharpFunc<RlConfig, string>>(new PrintfFormat<FSharpFunc<RlConfig, string>, Unit, string, string, RlConfig>("%+A")).Invoke(this);
        }
    }


    /// <summary>
    /// A prompt and its expected answer. Equality, ordering and hashing all run by value over
    /// System, User and Answer.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RlExample : IEquatable<RlExample>, IStructuralEquatable, IComparable<RlExample>, IComparable, IStructuralComparable
    {
        internal FSharpOption<string> _system;

        internal string _user;

        internal string _answer;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpOption<string> System
        {
            [DebuggerNonUserCode]
            get { return _system; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string User
        {
            [DebuggerNonUserCode]
            get { return _user; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Answer
        {
            [DebuggerNonUserCode]
            get { return _answer; }
        }

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RlExample))]
        public RlExample(FSharpOption<string> system, string user, string answer)
        {
            _system = system;
            _user = user;
            _answer = answer;
        }

        public override string ToString()
        {
            return PrintFormatToString<FSharpFunc<RlExample, string>>(new PrintfFormat<FSharpFunc<RlExample, string>, Unit, string, string, RlExample>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Order is System, then User, then Answer. Strings compare ordinally by UTF-16 code unit,
        /// independent of culture. A null sorts before any non-null value, so a System of None
        /// sorts before any Some.
        /// </summary>
        public int CompareTo(RlExample obj)
        {
            if (this != null)
            {
                var immediateCompareTo = obj;
                if (immediateCompareTo != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, _system, obj._system);
                    if (num != 0)
                    {
                        return num;
                    }
                    else
                    {
                        var c2 = string.CompareOrdinal(_user, obj._user);
                        if (c2 != 0)
                        {
                            return c2;
                        }
                        else
                        {
                            return string.CompareOrdinal(_answer, obj._answer);
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                var immediateCompareTo2 = obj;
                if (immediateCompareTo2 != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// A non-RlExample argument throws InvalidCastException from the cast. A null argument
        /// passes the cast, and this instance then compares greater (1).
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((RlExample)obj);
        }

        /// <summary>
        /// Only System goes through comp. User and Answer always compare ordinally, whatever
        /// comparer is passed.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var immediateThat = (RlExample)obj;
            if (this != null)
            {
                if ((object)(RlExample)obj != null)
                {
                    int num = comp.Compare(_system, immediateThat._system);
                    if (num != 0)
                    {
                        return num;
                    }
                    else
                    {
                        var c = string.CompareOrdinal(_user, immediateThat._user);
                        if (c != 0)
                        {
                            return c;
                        }
                        else
                        {
                            return string.CompareOrdinal(_answer, immediateThat._answer);
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if ((object)(RlExample)obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Fields are folded in reverse declaration order: Answer, then User, then System. Each
        /// step is h = -1640531527 + fieldHash + (h &lt;&lt; 6) + (h &gt;&gt; 2). Starting from h =
        /// 0, the first step gives -1640531527 + hash(Answer), and a null string adds 0. Equal
        /// records must hash alike, so a field added to Equals must be folded in here too. String
        /// hashes differ between processes, so these values should not be stored.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                var combinedHash = 0;
                combinedHash = -1640531527 + ((object)_answer == null ? 0 : ((object)_answer).GetHashCode()) + ((combinedHash << 6) + (combinedHash >> 2));
                combinedHash = -1640531527 + ((object)_user == null ? 0 : ((object)_user).GetHashCode()) + ((combinedHash << 6) + (combinedHash >> 2));
                combinedHash = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _system) + ((combinedHash << 6) + (combinedHash >> 2));
                return combinedHash;
            }
            else
            {
                return 0;
            }
        }

        public override sealed int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Only System goes through comp. User and Answer use ordinal string equality.
        /// </summary>
        public bool Equals(RlExample obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if ((object)obj != null)
                {
                    if (comp.Equals(_system, obj._system))
                    {
                        if (string.Equals(_user, obj._user))
                        {
                            return string.Equals(_answer, obj._answer);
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
                return !((object)obj != null);
            }
        }

        /// <summary>
        /// Any object that is not an RlExample, null included, is unequal rather than an error.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            var immediateThis = this;
            if (obj is RlExample)
            {
                var immediateOther = (RlExample)obj;
                return immediateThis.Equals(immediateOther, comp);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Null equals only null. System compares structurally, so Some "x" equals another Some "x"
        /// held in a different object.
        /// </summary>
        public bool Equals(RlExample obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_system, obj._system))
                    {
                        if (string.Equals(_user, obj._user))
                        {
                            return string.Equals(_answer, obj._answer);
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

        public override sealed bool Equals(object obj)
        {
            var immediateThis = this;
            if (obj is RlExample)
            {
                var immediateOther = (RlExample)obj;
                return immediateThis.Equals(immediateOther);
            }
            else
            {
                return false;
            }
        }
    }


    /// <summary>
    /// The ids array is kept by reference. Changing its contents after construction changes
    /// equality, ordering and hash, and can leave the prompt unreachable in a dictionary or set it
    /// was already added to.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class TokenizedRlPrompt : IEquatable<TokenizedRlPrompt>, IStructuralEquatable, IComparable<TokenizedRlPrompt>, IComparable, IStructuralComparable
    {
        internal int[] _promptIds;

        internal int _promptLength;

        internal string _groundTruthAnswer;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int[] PromptIds
        {
            [DebuggerNonUserCode]
            get { return _promptIds; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int PromptLength
        {
            [DebuggerNonUserCode]
            get { return _promptLength; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string GroundTruthAnswer
        {
            [DebuggerNonUserCode]
            get { return _groundTruthAnswer; }
        }

        /// <summary>
        /// PromptLength is stored apart from PromptIds.Length and not checked against it. Both take
        /// part in equality, ordering and hashing.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(TokenizedRlPrompt))]
        public TokenizedRlPrompt(int[] promptIds, int promptLength, string groundTruthAnswer)
        {
            _promptIds = promptIds;
            _promptLength = promptLength;
            _groundTruthAnswer = groundTruthAnswer;
        }

        public override string ToString()
        {
            return PrintFormatToString<FSharpFunc<TokenizedRlPrompt, string>>(new PrintfFormat<FSharpFunc<TokenizedRlPrompt, string>, Unit, string, string, TokenizedRlPrompt>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Order is ids, then PromptLength, then answer. F# generic comparison of arrays compares
        /// lengths before elements, so a shorter id array sorts first: [5] comes before [1; 2].
        /// </summary>
        public int CompareTo(TokenizedRlPrompt obj)
        {
            if (this != null)
            {
                var immediateCompareTo = obj;
                if (immediateCompareTo != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, _promptIds, obj._promptIds);
                    if (num != 0)
                    {
                        return num;
                    }
                    else
                    {
                        int num2 = _promptLength.CompareTo(obj._promptLength);
                        if (num2 != 0)
                        {
                            return num2;
                        }
                        else
                        {
                            return string.CompareOrdinal(_groundTruthAnswer, obj._groundTruthAnswer);
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                var immediateCompareTo2 = obj;
                if (immediateCompareTo2 != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// A non-TokenizedRlPrompt argument throws InvalidCastException from the cast. A null
        /// argument passes the cast, and this instance then compares greater (1).
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((TokenizedRlPrompt)obj);
        }

        /// <summary>
        /// Only the ids array goes through comp. PromptLength compares as an int and the answer
        /// ordinally.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var immediateThat = (TokenizedRlPrompt)obj;
            if (this != null)
            {
                if ((object)(TokenizedRlPrompt)obj != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _promptIds, immediateThat._promptIds);
                    if (num != 0)
                    {
                        return num;
                    }
                    else
                    {
                        var c = _promptLength.CompareTo(immediateThat._promptLength);
                        if (c != 0)
                        {
                            return c;
                        }
                        else
                        {
                            return string.CompareOrdinal(_groundTruthAnswer, immediateThat._groundTruthAnswer);
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if ((object)(TokenizedRlPrompt)obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// This is the same fold as for RlExample, in reverse field order: answer, then
        /// PromptLength added as its raw int, then the hash of the ids array.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                var combinedHash = 0;
                combinedHash = -1640531527 + ((object)_groundTruthAnswer == null ? 0 : ((object)_groundTruthAnswer).GetHashCode()) + ((combinedHash << 6) + (combinedHash >> 2));
                combinedHash = -1640531527 + _promptLength + ((combinedHash << 6) + (combinedHash >> 2));
                combinedHash = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _promptIds) + ((combinedHash << 6) + (combinedHash >> 2));
                return combinedHash;
            }
            else
            {
                return 0;
            }
        }

        public override sealed int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Only the ids array goes through comp. PromptLength compares as an int and the answer by
        /// ordinal string equality.
        /// </summary>
        public bool Equals(TokenizedRlPrompt obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if ((object)obj != null)
                {
                    if (comp.Equals(_promptIds, obj._promptIds))
                    {
                        if (_promptLength == obj._promptLength)
                        {
                            return string.Equals(_groundTruthAnswer, obj._groundTruthAnswer);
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
                return !((object)obj != null);
            }
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            var immediateThis = this;
            if (obj is TokenizedRlPrompt)
            {
                var immediateOther = (TokenizedRlPrompt)obj;
                return immediateThis.Equals(immediateOther, comp);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(TokenizedRlPrompt obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Ids are equal element by element, not by reference, so two distinct arrays
                    // holding the same ints are equal.
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_promptIds, obj._promptIds))
                    {
                        if (_promptLength == obj._promptLength)
                        {
                            return string.Equals(_groundTruthAnswer, obj._groundTruthAnswer);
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

        public override sealed bool Equals(object obj)
        {
            var immediateThis = this;
            if (obj is TokenizedRlPrompt)
            {
                var immediateOther = (TokenizedRlPrompt)obj;
                return immediateThis.Equals(immediateOther);
            }
            else
            {
                return false;
            }
        }
    }


#if REPEATED_COPY // repeats Observability.ObservabilityConfig (Observability.cs), the fuller copy that is built
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class ObservabilityConfig : IEquatable<ObservabilityConfig>, IStructuralEquatable, IComparable<ObservabilityConfig>, IComparable, IStructuralComparable
    {
        internal bool _enabled;

        internal string _otlpEndpoint;

        internal Microsoft.Extensions.Logging.LogLevel _logLevel;

        internal bool _traceBlocks;

        internal bool _traceSteps;

        internal FSharpOption<string> _metricsFilePath;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public bool Enabled
        {
            [DebuggerNonUserCode]
            get { return _enabled; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string OtlpEndpoint
        {
            [DebuggerNonUserCode]
            get { return _otlpEndpoint; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public Microsoft.Extensions.Logging.LogLevel LogLevel
        {
            [DebuggerNonUserCode]
            get { return _logLevel; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool TraceBlocks
        {
            [DebuggerNonUserCode]
            get { return _traceBlocks; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public bool TraceSteps
        {
            [DebuggerNonUserCode]
            get { return _traceSteps; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<string> MetricsFilePath
        {
            [DebuggerNonUserCode]
            get { return _metricsFilePath; }
        }
    }
#endif
}
