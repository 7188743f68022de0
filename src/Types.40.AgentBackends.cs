/*
 * Defines the data types for model backends, routing, agent tasks and fan-out orchestration, as
 * hand-written tagged unions and records built on F# collections. Each union stores an integer Tag
 * from its nested Tags class. Cases without data are shared singletons, and cases with data are
 * nested classes built through the New* factories. AgentTaskStatus and AggregationStrategy order
 * values by tag and then ordinally by their one string, the data-free unions order by tag alone,
 * and ModelProvider hands ordering, equality and hashing to helper methods.
 * ReasoningPipelineExtended and RoutingStrategy define equality but no ordering, and the records
 * nest these unions and get value equality from record rules.
 */
namespace Cyvivex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    public static partial class Types
    {
        /// <summary>
        /// Status of a delegated agent task. Completed has tag 2, the value the fan-out waves test.
        /// </summary>
        [Serializable]
        public abstract class AgentTaskStatus : IEquatable<AgentTaskStatus>, IStructuralEquatable, IComparable<AgentTaskStatus>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Tag values are both the sort key in CompareTo and the index into the name array in
            /// ToString, so they must stay contiguous from 0 and in the same order as that array;
            /// renumbering them changes how any stored or sorted status compares.
            /// </summary>
            public static class Tags
            {
                public const int Pending = 0;
                public const int InProgress = 1;
                public const int Completed = 2;
                public const int Failed = 3;
                public const int Cancelled = 4;
                public const int TimedOut = 5;
            }

            /// <summary>
            /// The internal constructor keeps code outside this assembly from deriving new cases,
            /// so the nested Simple and Failed classes are the cases this type knows about.
            /// </summary>
            internal AgentTaskStatus() { }

            public abstract int Tag { get; }

            /// <summary>
            /// Shared class for the five statuses that carry no data; each is built once below, yet
            /// equality still goes through Tag rather than object identity.
            /// </summary>
            private sealed class Simple : AgentTaskStatus
            {
                private readonly int _tag;
                internal Simple(int tag) { _tag = tag; }
                public override int Tag => _tag;
            }

            /// <summary>
            /// The only status with data. Its reason may be null, and comparison, hashing and
            /// ToString all accept a null reason without throwing.
            /// </summary>
            public sealed class Failed : AgentTaskStatus
            {
                internal readonly string _reason;
                internal Failed(string reason) { _reason = reason; }
                public override int Tag => Tags.Failed;
                public string reason => _reason;
            }

            /// <summary>
            /// Built once at type initialisation, so callers can compare against these instances or
            /// use the Is* properties; only NewFailed allocates a fresh object per call.
            /// </summary>
            public static AgentTaskStatus Pending { get; } = new Simple(Tags.Pending);
            public static AgentTaskStatus InProgress { get; } = new Simple(Tags.InProgress);
            public static AgentTaskStatus Completed { get; } = new Simple(Tags.Completed);
            public static AgentTaskStatus Cancelled { get; } = new Simple(Tags.Cancelled);
            public static AgentTaskStatus TimedOut { get; } = new Simple(Tags.TimedOut);
            /// <summary>
            /// Each call creates a new Failed with the reason as given; nothing here checks, trims
            /// or limits the text.
            /// </summary>
            public static AgentTaskStatus NewFailed(string reason) => new Failed(reason);

            /// <summary>
            /// The Is* tests read Tag only, so a Failed built with any reason, null included,
            /// reports IsFailed.
            /// </summary>
            public bool IsPending => Tag == Tags.Pending;
            public bool IsInProgress => Tag == Tags.InProgress;
            public bool IsCompleted => Tag == Tags.Completed;
            public bool IsFailed => Tag == Tags.Failed;
            public bool IsCancelled => Tag == Tags.Cancelled;
            public bool IsTimedOut => Tag == Tags.TimedOut;

            /// <summary>
            /// Failed is matched first because its text needs the reason; every other case picks
            /// its name from the array by Tag. NewFailed("timeout") prints Failed "timeout", and a
            /// null reason prints Failed "".
            /// </summary>
            public override string ToString() => this is Failed f ? $"Failed \"{f._reason}\"" : new[] { "Pending", "InProgress", "Completed", "Failed", "Cancelled", "TimedOut" }[Tag];

            /// <summary>
            /// Orders by tag first, then for two Failed values by ordinal order of their reasons.
            /// Example: Pending against Completed returns 0 - 2 = -2; Failed "a" against Failed "b"
            /// is negative; any status against null returns 1, so null sorts first.
            /// </summary>
            public int CompareTo(AgentTaskStatus obj)
            {
                if (obj == null) return 1;
                if (Tag != obj.Tag) return Tag - obj.Tag;
                // Equal tags mean obj is the same case, so the cast to Failed holds;
                // CompareOrdinal puts a null reason before any string and treats two null reasons
                // as equal.
                return this is Failed f ? string.CompareOrdinal(f._reason, ((Failed)obj)._reason) : 0;
            }
            /// <summary>
            /// The object overload casts, so an argument of another type throws
            /// InvalidCastException, while null passes through the cast and yields 1.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((AgentTaskStatus)obj);
            /// <summary>
            /// The comparer argument is ignored; structural comparison gives the same result as
            /// CompareTo.
            /// </summary>
            public int CompareTo(object obj, IComparer comp) => CompareTo((AgentTaskStatus)obj);
            /// <summary>
            /// Equality is defined as CompareTo returning 0, so two Failed values are equal exactly
            /// when their reasons match ordinally, and Equals stays consistent with sorting.
            /// </summary>
            public bool Equals(AgentTaskStatus obj) => obj != null && CompareTo(obj) == 0;
            public override bool Equals(object obj) => obj is AgentTaskStatus s && Equals(s);
            /// <summary>
            /// The IEqualityComparer argument is not used; structural equality and structural
            /// hashing fall back to Equals and GetHashCode.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            /// <summary>
            /// Data-free statuses hash to their tag, so Completed hashes to 2. Failed adds the
            /// reason's hash, the tag shifted left by 6 and a fixed offset; a null reason gives
            /// -1640531527 + (0 + 192) = -1640531335.
            /// </summary>
            public override int GetHashCode() => this is Failed f ? -1640531527 + ((f._reason?.GetHashCode() ?? 0) + (Tag << 6)) : Tag;
            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>
        /// How the outputs of the sub-instances of a plan are joined into one answer.
        /// </summary>
        [Serializable]
        public abstract class AggregationStrategy : IEquatable<AggregationStrategy>, IStructuralEquatable, IComparable<AggregationStrategy>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Merge is the only case with data and has the highest tag, so ordering puts every
            /// Merge value after Concatenate, Summarize and SelectBest.
            /// </summary>
            public static class Tags
            {
                public const int Concatenate = 0;
                public const int Summarize = 1;
                public const int SelectBest = 2;
                public const int Merge = 3;
            }

            /// <summary>
            /// Internal constructor: outside code cannot add strategies, so Simple and Merge are
            /// the cases.
            /// </summary>
            internal AggregationStrategy() { }

            public abstract int Tag { get; }

            /// <summary>
            /// Shared class for the three data-free strategies, each created once below.
            /// </summary>
            private sealed class Simple : AggregationStrategy
            {
                private readonly int _tag;
                internal Simple(int tag) { _tag = tag; }
                public override int Tag => _tag;
            }

            /// <summary>
            /// Holds a free-form strategy string that nothing here validates; a null string is
            /// accepted by comparison, hashing and ToString.
            /// </summary>
            public sealed class Merge : AggregationStrategy
            {
                internal readonly string _strategy;
                internal Merge(string strategy) { _strategy = strategy; }
                public override int Tag => Tags.Merge;
                public string strategy => _strategy;
            }

            /// <summary>
            /// Concatenate, Summarize and SelectBest are shared instances created at type
            /// initialisation; only NewMerge allocates.
            /// </summary>
            public static AggregationStrategy Concatenate { get; } = new Simple(Tags.Concatenate);
            public static AggregationStrategy Summarize { get; } = new Simple(Tags.Summarize);
            public static AggregationStrategy SelectBest { get; } = new Simple(Tags.SelectBest);
            public static AggregationStrategy NewMerge(string strategy) => new Merge(strategy);

            public bool IsConcatenate => Tag == Tags.Concatenate;
            public bool IsSummarize => Tag == Tags.Summarize;
            public bool IsSelectBest => Tag == Tags.SelectBest;
            public bool IsMerge => Tag == Tags.Merge;

            /// <summary>
            /// The name array has only three entries, so Merge must be matched before indexing,
            /// since its tag 3 would run past the end. NewMerge("union") prints Merge "union".
            /// </summary>
            public override string ToString() => this is Merge m ? $"Merge \"{m._strategy}\"" : new[] { "Concatenate", "Summarize", "SelectBest" }[Tag];

            /// <summary>
            /// Tag difference first, then ordinal comparison of the two Merge strings. Example:
            /// Summarize against NewMerge("x") gives 1 - 3 = -2.
            /// </summary>
            public int CompareTo(AggregationStrategy obj)
            {
                if (obj == null) return 1;
                if (Tag != obj.Tag) return Tag - obj.Tag;
                return this is Merge m ? string.CompareOrdinal(m._strategy, ((Merge)obj)._strategy) : 0;
            }
            public int CompareTo(object obj) => CompareTo((AggregationStrategy)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((AggregationStrategy)obj);
            /// <summary>
            /// Equal only when CompareTo returns 0, so two Merge values built separately with the
            /// same string are equal.
            /// </summary>
            public bool Equals(AggregationStrategy obj) => obj != null && CompareTo(obj) == 0;
            public override bool Equals(object obj) => obj is AggregationStrategy s && Equals(s);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            /// <summary>
            /// Data-free strategies hash to their tag; Merge adds its string's hash, 3 &lt;&lt; 6 =
            /// 192 and the fixed offset, with a null string counting as 0.
            /// </summary>
            public override int GetHashCode() => this is Merge m ? -1640531527 + ((m._strategy?.GetHashCode() ?? 0) + (Tag << 6)) : Tag;
            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>
        /// Outcome of one attempt, as recorded in the experience store.
        /// </summary>
        [Serializable]
        public sealed class AttemptOutcome : IEquatable<AttemptOutcome>, IStructuralEquatable, IComparable<AttemptOutcome>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Outcomes are ordered from Success (0) to NeedsHuman (4); CompareTo uses this order,
            /// so sorting puts Success first.
            /// </summary>
            public static class Tags
            {
                public const int Success = 0;
                public const int PartialSuccess = 1;
                public const int Failure = 2;
                public const int Exhausted = 3;
                public const int NeedsHuman = 4;
            }

            /// <summary>
            /// The tag is the whole state of this sealed class; the constructor is internal, and
            /// the five outcomes below are the instances built here.
            /// </summary>
            internal readonly int _tag;
            internal AttemptOutcome(int tag) { _tag = tag; }
            public int Tag => _tag;

            public static AttemptOutcome Success { get; } = new AttemptOutcome(Tags.Success);
            public static AttemptOutcome PartialSuccess { get; } = new AttemptOutcome(Tags.PartialSuccess);
            public static AttemptOutcome Failure { get; } = new AttemptOutcome(Tags.Failure);
            public static AttemptOutcome Exhausted { get; } = new AttemptOutcome(Tags.Exhausted);
            public static AttemptOutcome NeedsHuman { get; } = new AttemptOutcome(Tags.NeedsHuman);

            public bool IsSuccess => _tag == Tags.Success;
            public bool IsPartialSuccess => _tag == Tags.PartialSuccess;
            public bool IsFailure => _tag == Tags.Failure;
            public bool IsExhausted => _tag == Tags.Exhausted;
            public bool IsNeedsHuman => _tag == Tags.NeedsHuman;

            /// <summary>
            /// Looks the name up by tag, so the array must list names in tag order.
            /// </summary>
            public override string ToString() => new[] { "Success", "PartialSuccess", "Failure", "Exhausted", "NeedsHuman" }[_tag];
            /// <summary>
            /// Example: Failure against Success returns 2 - 0 = 2; any outcome against null returns
            /// 1.
            /// </summary>
            public int CompareTo(AttemptOutcome obj) => obj == null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((AttemptOutcome)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((AttemptOutcome)obj);
            public bool Equals(AttemptOutcome obj) => obj != null && _tag == obj._tag;
            public override bool Equals(object obj) => obj is AttemptOutcome o && Equals(o);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            /// <summary>
            /// The hash is the tag itself, matching Equals, which compares tags alone.
            /// </summary>
            public override int GetHashCode() => _tag;
            public int GetHashCode(IEqualityComparer comp) => _tag;
        }

        /// <summary>
        /// Extended reasoning pipelines chosen under an adaptive budget.
        /// </summary>
        [Serializable]
        public abstract class ReasoningPipelineExtended : IEquatable<ReasoningPipelineExtended>, IStructuralEquatable
        {
            /// <summary>
            /// Both cases carry numbers. This type implements equality but not IComparable, so
            /// pipelines cannot be sorted without a separate comparer.
            /// </summary>
            public static class Tags
            {
                public const int TreeOfThoughts = 0;
                public const int BestOfN = 1;
            }

            internal ReasoningPipelineExtended() { }

            public abstract int Tag { get; }

            public sealed class TreeOfThoughts : ReasoningPipelineExtended
            {
                /// <summary>
                /// No range checks: any int is accepted for branch factor, beam width and depth.
                /// </summary>
                internal readonly int _branchFactor;
                internal readonly int _beamWidth;
                internal readonly int _maxDepth;
                internal TreeOfThoughts(int branchFactor, int beamWidth, int maxDepth)
                {
                    _branchFactor = branchFactor;
                    _beamWidth = beamWidth;
                    _maxDepth = maxDepth;
                }
                public override int Tag => Tags.TreeOfThoughts;
                public int branchFactor => _branchFactor;
                public int beamWidth => _beamWidth;
                public int maxDepth => _maxDepth;
            }

            /// <summary>
            /// Holds a cap on candidates and a verifier threshold; neither is validated here.
            /// </summary>
            public sealed class BestOfN : ReasoningPipelineExtended
            {
                internal readonly int _maxCandidates;
                internal readonly float _verifierThreshold;
                internal BestOfN(int maxCandidates, float verifierThreshold)
                {
                    _maxCandidates = maxCandidates;
                    _verifierThreshold = verifierThreshold;
                }
                public override int Tag => Tags.BestOfN;
                public int maxCandidates => _maxCandidates;
                public float verifierThreshold => _verifierThreshold;
            }

            /// <summary>
            /// Factories return the base type; callers test IsTreeOfThoughts or IsBestOfN, or match
            /// the nested class, to reach the fields.
            /// </summary>
            public static ReasoningPipelineExtended NewTreeOfThoughts(int branchFactor, int beamWidth, int maxDepth) => new TreeOfThoughts(branchFactor, beamWidth, maxDepth);
            public static ReasoningPipelineExtended NewBestOfN(int maxCandidates, float verifierThreshold) => new BestOfN(maxCandidates, verifierThreshold);
            public bool IsTreeOfThoughts => Tag == Tags.TreeOfThoughts;
            public bool IsBestOfN => Tag == Tags.BestOfN;

            /// <summary>
            /// Anything that is not TreeOfThoughts is cast to BestOfN, as these are the two nested
            /// cases. NewTreeOfThoughts(3, 2, 4) prints TreeOfThoughts (3, 2, 4).
            /// </summary>
            public override string ToString() => this is TreeOfThoughts t
                ? $"TreeOfThoughts ({t._branchFactor}, {t._beamWidth}, {t._maxDepth})"
                : $"BestOfN ({((BestOfN)this)._maxCandidates}, {((BestOfN)this)._verifierThreshold})";
            /// <summary>
            /// Tags are checked first so the casts below only see matching cases; then every field
            /// is compared, so two pipelines are equal only when all their numbers match.
            /// </summary>
            public bool Equals(ReasoningPipelineExtended obj)
            {
                if (obj == null || Tag != obj.Tag) return false;
                if (this is TreeOfThoughts t)
                {
                    var o = (TreeOfThoughts)obj;
                    return t._branchFactor == o._branchFactor && t._beamWidth == o._beamWidth && t._maxDepth == o._maxDepth;
                }
                var b = (BestOfN)this;
                var ob = (BestOfN)obj;
                return b._maxCandidates == ob._maxCandidates && b._verifierThreshold == ob._verifierThreshold;
            }
            public override bool Equals(object obj) => obj is ReasoningPipelineExtended p && Equals(p);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            /// <summary>
            /// HashCode.Combine takes the tag and the same fields Equals compares, so equal
            /// pipelines hash alike; HashCode is seeded randomly per process, so these values
            /// differ between runs and should not be stored.
            /// </summary>
            public override int GetHashCode() => this is TreeOfThoughts t
                ? HashCode.Combine(Tag, t._branchFactor, t._beamWidth, t._maxDepth)
                : HashCode.Combine(Tag, ((BestOfN)this)._maxCandidates, ((BestOfN)this)._verifierThreshold);
            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>
        /// Where a backend runs. Tags follow the order the comparison helpers in Types.2.ComparisonHelpers.cs use:
        /// Local 0, OpenAICompatible 1, Anthropic 2, Custom 3.
        /// </summary>
        [Serializable]
        public abstract class ModelProvider : IEquatable<ModelProvider>, IStructuralEquatable, IComparable<ModelProvider>, IComparable, IStructuralComparable
        {
            public static class Tags
            {
                public const int Local = 0;
                public const int OpenAICompatible = 1;
                public const int Anthropic = 2;
                public const int Custom = 3;
            }

            /// <summary>
            /// Internal constructor: the four nested classes below are the provider cases.
            /// </summary>
            internal ModelProvider() { }

            public abstract int Tag { get; }

            /// <summary>
            /// Each provider case is its own public nested class with its own fields; unlike the
            /// other unions here, no case is data-free.
            /// </summary>
            public sealed class Local : ModelProvider
            {
                internal readonly string _checkpointPath;
                internal Local(string checkpointPath) { _checkpointPath = checkpointPath; }
                public override int Tag => Tags.Local;
                public string checkpointPath => _checkpointPath;
            }

            public sealed class OpenAICompatible : ModelProvider
            {
                internal readonly string _endpoint;
                internal readonly string _apiKey;
                internal OpenAICompatible(string endpoint, string apiKey) { _endpoint = endpoint; _apiKey = apiKey; }
                public override int Tag => Tags.OpenAICompatible;
                public string endpoint => _endpoint;
                public string apiKey => _apiKey;
            }

            public sealed class Anthropic : ModelProvider
            {
                internal readonly string _apiKey;
                internal Anthropic(string apiKey) { _apiKey = apiKey; }
                public override int Tag => Tags.Anthropic;
                public string apiKey => _apiKey;
            }

            public sealed class Custom : ModelProvider
            {
                internal readonly string _providerId;
                internal Custom(string providerId) { _providerId = providerId; }
                public override int Tag => Tags.Custom;
                public string providerId => _providerId;
            }

            /// <summary>
            /// Each factory allocates a new provider and stores its arguments as given, with no
            /// checks on paths, endpoints or identifiers.
            /// </summary>
            public static ModelProvider NewLocal(string checkpointPath) => new Local(checkpointPath);
            public static ModelProvider NewOpenAICompatible(string endpoint, string apiKey) => new OpenAICompatible(endpoint, apiKey);
            public static ModelProvider NewAnthropic(string apiKey) => new Anthropic(apiKey);
            public static ModelProvider NewCustom(string providerId) => new Custom(providerId);
            public bool IsLocal => Tag == Tags.Local;
            public bool IsOpenAICompatible => Tag == Tags.OpenAICompatible;
            public bool IsAnthropic => Tag == Tags.Anthropic;
            public bool IsCustom => Tag == Tags.Custom;

            /// <summary>
            /// Each case prints its fields in quotes; the last arm casts to Custom, since the other
            /// three cases are matched above it.
            /// </summary>
            public override string ToString() => this switch
            {
                Local l => $"Local \"{l._checkpointPath}\"",
                OpenAICompatible o => $"OpenAICompatible (\"{o._endpoint}\", \"{o._apiKey}\")",
                Anthropic a => $"Anthropic \"{a._apiKey}\"",
                _ => $"Custom \"{((Custom)this)._providerId}\"",
            };
            /// <summary>
            /// Ordering, equality and both hash methods go through CompareModelProviders and
            /// HashModelProvider with a null comparer, so Equals agrees with CompareTo.
            /// </summary>
            public int CompareTo(ModelProvider obj) => obj == null ? 1 : CompareModelProviders(this, obj, null);
            public int CompareTo(object obj) => CompareTo((ModelProvider)obj);
            /// <summary>
            /// The cast in the argument list runs before the call, so an argument of another type
            /// throws InvalidCastException here; otherwise both the raw and the cast argument are
            /// passed on.
            /// </summary>
            public int CompareTo(object obj, IComparer comp) => CompareModelProviderObject(this, obj, (ModelProvider)obj, null);
            /// <summary>
            /// A null argument is rejected here and never reaches CompareModelProviders, so it is
            /// simply unequal.
            /// </summary>
            public bool Equals(ModelProvider obj) => obj != null && CompareModelProviders(this, obj, null) == 0;
            public override bool Equals(object obj) => obj is ModelProvider p && Equals(p);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            public override int GetHashCode() => HashModelProvider(this, null);
            public int GetHashCode(IEqualityComparer comp) => HashModelProvider(this, null);
        }

        /// <summary>
        /// Rates and budget of a backend. Missing rates count as zero.
        /// </summary>
        [Serializable]
        public sealed record CostProfile(
            FSharpValueOption<double> InputPer1K,
            FSharpValueOption<double> OutputPer1K,
            FSharpValueOption<int> RequestCost,
            FSharpValueOption<double> MonthlyBudget,
            double CurrentSpend);

        /// <summary>
        /// A model backend that requests can be routed to.
        /// </summary>
        [Serializable]
        public sealed record ModelBackend(
            string Id,
            string Model,
            ModelProvider Provider,
            ModelCapabilities Capabilities,
            CostProfile Cost,
            BackendStatus Status)
        {
            /// <summary>
            /// Both lowercase properties return Model unchanged; record equality still covers all
            /// six positional components, including Provider, Cost and Status.
            /// </summary>
            public string model => Model;
            internal string modelName => Model;
        }

        /// <summary>
        /// How requests are routed to backends. The fan-out planner tests tag 0 (Fixed) and tag 2
        /// (CostCascade).
        /// </summary>
        [Serializable]
        public abstract class RoutingStrategy : IEquatable<RoutingStrategy>, IStructuralEquatable
        {
            /// <summary>
            /// Tags also index the name array in ToString, so they must stay in this order.
            /// </summary>
            public static class Tags
            {
                public const int Fixed = 0;
                public const int TaskBased = 1;
                public const int CostCascade = 2;
                public const int ParallelVote = 3;
                public const int Adaptive = 4;
            }

            internal RoutingStrategy() { }

            public abstract int Tag { get; }

            public sealed class Fixed : RoutingStrategy
            {
                internal readonly string _backendId;
                internal Fixed(string backendId) { _backendId = backendId; }
                public override int Tag => Tags.Fixed;
                public string backendId => _backendId;
            }

            /// <summary>
            /// Holds the rules as an F# list; two TaskBased values are equal only if their lists
            /// are equal element by element, in order.
            /// </summary>
            public sealed class TaskBased : RoutingStrategy
            {
                internal readonly FSharpList<RoutingRule> _rules;
                internal TaskBased(FSharpList<RoutingRule> rules) { _rules = rules; }
                public override int Tag => Tags.TaskBased;
                public FSharpList<RoutingRule> rules => _rules;
            }

            public sealed class CostCascade : RoutingStrategy
            {
                internal readonly string _preferred;
                internal readonly string _fallback;
                /// <summary>
                /// The threshold is kept as a float and boxed into Items, which ToString, Equals
                /// and GetHashCode all read.
                /// </summary>
                internal readonly float _confidenceThreshold;
                internal CostCascade(string preferred, string fallback, float confidenceThreshold)
                {
                    _preferred = preferred;
                    _fallback = fallback;
                    _confidenceThreshold = confidenceThreshold;
                }
                public override int Tag => Tags.CostCascade;
                public string preferred => _preferred;
                public string fallback => _fallback;
                public float confidenceThreshold => _confidenceThreshold;
            }

            public sealed class ParallelVote : RoutingStrategy
            {
                internal readonly FSharpList<string> _backends;
                internal ParallelVote(FSharpList<string> backends) { _backends = backends; }
                public override int Tag => Tags.ParallelVote;
                public FSharpList<string> backends => _backends;
            }

            /// <summary>
            /// Adaptive has no data, so one private instance, exposed through Adaptive, stands for
            /// it.
            /// </summary>
            private sealed class AdaptiveCase : RoutingStrategy
            {
                public override int Tag => Tags.Adaptive;
            }

            public static RoutingStrategy NewFixed(string backendId) => new Fixed(backendId);
            public static RoutingStrategy NewTaskBased(FSharpList<RoutingRule> rules) => new TaskBased(rules);
            public static RoutingStrategy NewCostCascade(string preferred, string fallback, float confidenceThreshold) => new CostCascade(preferred, fallback, confidenceThreshold);
            public static RoutingStrategy NewParallelVote(FSharpList<string> backends) => new ParallelVote(backends);
            public static RoutingStrategy Adaptive { get; } = new AdaptiveCase();
            public bool IsFixed => Tag == Tags.Fixed;
            public bool IsTaskBased => Tag == Tags.TaskBased;
            public bool IsCostCascade => Tag == Tags.CostCascade;
            public bool IsParallelVote => Tag == Tags.ParallelVote;
            public bool IsAdaptive => Tag == Tags.Adaptive;

            /// <summary>
            /// Lists each case's payload in field order and builds a new array on every read.
            /// ToString, Equals and GetHashCode all depend on it, so a field left out here is
            /// ignored by all three.
            /// </summary>
            private object[] Items => this switch
            {
                Fixed f => new object[] { f._backendId },
                TaskBased t => new object[] { t._rules },
                CostCascade c => new object[] { c._preferred, c._fallback, c._confidenceThreshold },
                ParallelVote p => new object[] { p._backends },
                _ => Array.Empty<object>(),
            };
            /// <summary>
            /// Name by tag, then the payload joined with commas in parentheses when there is any.
            /// NewFixed("local") prints Fixed (local), without quotes, and Adaptive prints just
            /// Adaptive.
            /// </summary>
            public override string ToString() => new[] { "Fixed", "TaskBased", "CostCascade", "ParallelVote", "Adaptive" }[Tag] + (Items.Length > 0 ? " (" + string.Join(", ", Items) + ")" : "");
            /// <summary>
            /// Tags must match first; then the payload arrays are compared element by element
            /// through each item's Equals, so boxed floats and strings compare by value and F#
            /// lists structurally.
            /// </summary>
            public bool Equals(RoutingStrategy obj) => obj != null && Tag == obj.Tag && Items.AsSpan().SequenceEqual(obj.Items);
            public override bool Equals(object obj) => obj is RoutingStrategy r && Equals(r);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            /// <summary>
            /// Starts from the tag and folds in each payload item, mixing the running value through
            /// num &lt;&lt; 6 and num &gt;&gt; 2 plus the fixed offset; a null item counts as 0.
            /// Adaptive has no items and hashes to 4; Fixed with a null id hashes to -1640531527 +
            /// (0 + (0 + 0)) = -1640531527.
            /// </summary>
            public override int GetHashCode()
            {
                int num = Tag;
                foreach (var item in Items) num = -1640531527 + ((item?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
                return num;
            }
            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>
        /// One sub-instance of an orchestration plan: a task, the backend that runs it and its
        /// settings.
        /// </summary>
        [Serializable]
        public sealed record SubInstance(string id, AgentTask agent, ModelBackend backend, FSharpMap<string, string> settings)
        {
            /// <summary>
            /// Internal aliases return agent and backend unchanged; record equality compares all
            /// four components, the settings map included.
            /// </summary>
            internal AgentTask agentTask => agent;
            internal ModelBackend modelBackend => backend;
        }

        /// <summary>
        /// Phase of the tool-call token scanner: tag 1 accumulates, tag 2 holds a completed call.
        /// </summary>
        [Serializable]
        public sealed class ToolCallPhase : IEquatable<ToolCallPhase>, IStructuralEquatable, IComparable<ToolCallPhase>, IComparable, IStructuralComparable
        {
            public static class Tags
            {
                public const int NoToolCall = 0;
                public const int AccumulatingToolCall = 1;
                public const int ToolCallComplete = 2;
            }

            /// <summary>
            /// The tag is the whole state; the three phases below are the instances built here,
            /// since the constructor is internal.
            /// </summary>
            internal readonly int _tag;
            internal ToolCallPhase(int tag) { _tag = tag; }
            public int Tag => _tag;

            public static ToolCallPhase NoToolCall { get; } = new ToolCallPhase(Tags.NoToolCall);
            public static ToolCallPhase AccumulatingToolCall { get; } = new ToolCallPhase(Tags.AccumulatingToolCall);
            public static ToolCallPhase ToolCallComplete { get; } = new ToolCallPhase(Tags.ToolCallComplete);
            public bool IsNoToolCall => _tag == Tags.NoToolCall;
            public bool IsAccumulatingToolCall => _tag == Tags.AccumulatingToolCall;
            public bool IsToolCallComplete => _tag == Tags.ToolCallComplete;

            public override string ToString() => new[] { "NoToolCall", "AccumulatingToolCall", "ToolCallComplete" }[_tag];
            /// <summary>
            /// Tag difference: ToolCallComplete against NoToolCall gives 2 - 0 = 2; any phase
            /// against null gives 1.
            /// </summary>
            public int CompareTo(ToolCallPhase obj) => obj == null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((ToolCallPhase)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((ToolCallPhase)obj);
            public bool Equals(ToolCallPhase obj) => obj != null && _tag == obj._tag;
            public override bool Equals(object obj) => obj is ToolCallPhase o && Equals(o);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            public override int GetHashCode() => _tag;
            public int GetHashCode(IEqualityComparer comp) => _tag;
        }

        /// <summary>
        /// State of the tool-call scanner during generation. ToolCallTokens is a mutable buffer
        /// that accumulateToken appends to in place.
        /// </summary>
        [Serializable]
        public sealed record ToolCallState(
            ToolCallPhase Phase,
            List<int> ToolCallTokens,
            FSharpList<ToolCallInfo> parsedToolCalls,
            int CurrentIteration,
            int MaxIterations);

        /// <summary>
        /// A resumable agent session: the goal, the steps done and the steps still planned.
        /// </summary>
        [Serializable]
        public sealed record AgentSessionState(
            string sessionId,
            string goal,
            SessionPhase phase,
            FSharpList<Tuple<string, string>> steps,
            FSharpList<string> remainingSteps,
            int iteration,
            int maxIterations,
            DateTimeOffset createdAt,
            DateTimeOffset updatedAt)
        {
            /// <summary>
            /// These internal properties return the positional components unchanged; phase and
            /// updatedAt have no alias.
            /// </summary>
            internal string sessionIdentifier => sessionId;
            internal string sessionGoal => goal;
            internal FSharpList<Tuple<string, string>> completedSteps => steps;
            internal FSharpList<string> plannedSteps => remainingSteps;
            internal int iterationCount => iteration;
            internal int iterationLimit => maxIterations;
            internal DateTimeOffset startedAt => createdAt;
        }

        /// <summary>
        /// What a backend can do: the task categories it serves, its context size, feature flags,
        /// languages and speed.
        /// </summary>
        [Serializable]
        public sealed record ModelCapabilities(
            FSharpList<TaskCategory> Categories,
            int MaxContextTokens,
            bool SupportsTools,
            bool SupportsVision,
            bool SupportsStreaming,
            FSharpList<string> Languages,
            SpeedTier Speed);

        /// <summary>
        /// Relative speed of a backend.
        /// </summary>
        [Serializable]
        public sealed class SpeedTier : IEquatable<SpeedTier>, IStructuralEquatable, IComparable<SpeedTier>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Fast is 0 and Slow is 2, so CompareTo sorts faster tiers first: Fast against Slow
            /// gives -2.
            /// </summary>
            public static class Tags
            {
                public const int Fast = 0;
                public const int Medium = 1;
                public const int Slow = 2;
            }

            internal readonly int _tag;
            internal SpeedTier(int tag) { _tag = tag; }
            public int Tag => _tag;

            public static SpeedTier Fast { get; } = new SpeedTier(Tags.Fast);
            public static SpeedTier Medium { get; } = new SpeedTier(Tags.Medium);
            public static SpeedTier Slow { get; } = new SpeedTier(Tags.Slow);
            public bool IsFast => _tag == Tags.Fast;
            public bool IsMedium => _tag == Tags.Medium;
            public bool IsSlow => _tag == Tags.Slow;

            public override string ToString() => new[] { "Fast", "Medium", "Slow" }[_tag];
            public int CompareTo(SpeedTier obj) => obj == null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((SpeedTier)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((SpeedTier)obj);
            public bool Equals(SpeedTier obj) => obj != null && _tag == obj._tag;
            public override bool Equals(object obj) => obj is SpeedTier o && Equals(o);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            public override int GetHashCode() => _tag;
            public int GetHashCode(IEqualityComparer comp) => _tag;
        }

        /// <summary>
        /// Whether a backend can take requests. Only Available backends are routed to.
        /// </summary>
        [Serializable]
        public sealed class BackendStatus : IEquatable<BackendStatus>, IStructuralEquatable, IComparable<BackendStatus>, IComparable, IStructuralComparable
        {
            public static class Tags
            {
                public const int Available = 0;
                public const int Unavailable = 1;
            }

            internal readonly int _tag;
            internal BackendStatus(int tag) { _tag = tag; }
            public int Tag => _tag;

            /// <summary>
            /// Available has tag 0, so CompareTo sorts it before Unavailable.
            /// </summary>
            public static BackendStatus Available { get; } = new BackendStatus(Tags.Available);
            public static BackendStatus Unavailable { get; } = new BackendStatus(Tags.Unavailable);
            public bool IsAvailable => _tag == Tags.Available;
            public bool IsUnavailable => _tag == Tags.Unavailable;

            /// <summary>
            /// Any tag other than 0 prints Unavailable; only the two singletons above are built
            /// here.
            /// </summary>
            public override string ToString() => _tag == Tags.Available ? "Available" : "Unavailable";
            public int CompareTo(BackendStatus obj) => obj == null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((BackendStatus)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((BackendStatus)obj);
            public bool Equals(BackendStatus obj) => obj != null && _tag == obj._tag;
            public override bool Equals(object obj) => obj is BackendStatus o && Equals(o);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            public override int GetHashCode() => _tag;
            public int GetHashCode(IEqualityComparer comp) => _tag;
        }

        /// <summary>
        /// Task-based routing rule: the backend for a category, with an optional fallback id.
        /// </summary>
        [Serializable]
        public sealed record RoutingRule(TaskCategory Category, string BackendId, FSharpOption<string> Fallback);

        /// <summary>
        /// The task a sub-instance runs: its id, its description (the node name in the dependency
        /// graph) and an optional time limit.
        /// </summary>
        [Serializable]
        public sealed record AgentTask(string id, string description, FSharpValueOption<TimeSpan> timeout)
        {
            /// <summary>
            /// These aliases return the components unchanged; timeout is a value option, so a
            /// missing limit is ValueNone rather than null.
            /// </summary>
            internal string taskId => id;
            internal string taskDescription => description;
            internal FSharpValueOption<TimeSpan> timeLimit => timeout;
        }

        /// <summary>
        /// Saved progress of a resumable orchestration: the outputs of the sub-tasks already
        /// completed (keyed by task description), the tasks still to run and the aggregation.
        /// </summary>
        [Serializable]
        public sealed record OrchestrationCheckpoint(
            string PlanId,
            string Goal,
            FSharpMap<string, string> CompletedTasks,
            FSharpList<string> RemainingTasks,
            AggregationStrategy Aggregation,
            DateTimeOffset UpdatedAt)
        {
            /// <summary>
            /// Returns CompletedTasks unchanged; as an F# map it holds at most one output per task
            /// description.
            /// </summary>
            internal FSharpMap<string, string> completedTaskOutputs => CompletedTasks;
        }
    }

    public static partial class FanOutOrchestration
    {
        /// <summary>
        /// Shape of a complex task. Tag 1 splits on "and" words, tag 2 on "then" words and tag 3
        /// on conditional words; SimplePattern (tag 0) keeps the task whole.
        /// </summary>
        [Serializable]
        public sealed class SubtaskPattern : IEquatable<SubtaskPattern>, IStructuralEquatable, IComparable<SubtaskPattern>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Patterns are ordered from SimplePattern to ConditionalPattern; ToString indexes its
            /// name array with these tags.
            /// </summary>
            public static class Tags
            {
                public const int SimplePattern = 0;
                public const int ParallelPattern = 1;
                public const int SequentialPattern = 2;
                public const int ConditionalPattern = 3;
            }

            internal readonly int _tag;
            internal SubtaskPattern(int tag) { _tag = tag; }
            public int Tag => _tag;

            public static SubtaskPattern SimplePattern { get; } = new SubtaskPattern(Tags.SimplePattern);
            public static SubtaskPattern ParallelPattern { get; } = new SubtaskPattern(Tags.ParallelPattern);
            public static SubtaskPattern SequentialPattern { get; } = new SubtaskPattern(Tags.SequentialPattern);
            public static SubtaskPattern ConditionalPattern { get; } = new SubtaskPattern(Tags.ConditionalPattern);
            public bool IsSimplePattern => _tag == Tags.SimplePattern;
            public bool IsParallelPattern => _tag == Tags.ParallelPattern;
            public bool IsSequentialPattern => _tag == Tags.SequentialPattern;
            public bool IsConditionalPattern => _tag == Tags.ConditionalPattern;

            public override string ToString() => new[] { "SimplePattern", "ParallelPattern", "SequentialPattern", "ConditionalPattern" }[_tag];
            public int CompareTo(SubtaskPattern obj) => obj == null ? 1 : _tag - obj._tag;
            public int CompareTo(object obj) => CompareTo((SubtaskPattern)obj);
            public int CompareTo(object obj, IComparer comp) => CompareTo((SubtaskPattern)obj);
            public bool Equals(SubtaskPattern obj) => obj != null && _tag == obj._tag;
            public override bool Equals(object obj) => obj is SubtaskPattern o && Equals(o);
            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);
            public override int GetHashCode() => _tag;
            public int GetHashCode(IEqualityComparer comp) => _tag;
        }

        /// <summary>
        /// Subtasks as nodes and (prerequisite, dependent) edges between them.
        /// </summary>
        [Serializable]
        public sealed record DependencyGraph(FSharpList<string> Nodes, FSharpList<Tuple<string, string>> Edges)
        {
            /// <summary>
            /// Aliases return Nodes and Edges unchanged. Record equality compares both F# lists
            /// element by element and in order, so the same graph listed in another order is not
            /// equal.
            /// </summary>
            internal FSharpList<string> nodes => Nodes;
            internal FSharpList<Tuple<string, string>> edges => Edges;
        }

        /// <summary>
        /// Result of one orchestration run: the aggregated output, every sub-task result, the cost,
        /// the elapsed time and the run metrics.
        /// </summary>
        [Serializable]
        public sealed record OrchestrationResult(
            string Output,
            FSharpList<Types.AgentTaskResult> Results,
            double TotalCost,
            TimeSpan Elapsed,
            Types.OrchestrationMetrics Metrics);
    }
}
