/*
 * Defines a three-case mixing strategy and two records, a data mixture and a model reference, each
 * with structural equality, hashing and ordering. Each strategy case passes a fixed tag to the
 * base constructor, and comparison, hashing and equality branch on that tag before they look at
 * the case's single payload. DataMixture compares its fields lexicographically: Sources, then
 * Strategy, then TotalTokenBudget, then Seed. It hashes the same fields in reverse order with a
 * shift-and-add mix. ModelRef orders by ordinal comparison of Path, then Label.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Cyvivex;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex;

public static partial class Types
{
    /// <summary>Strategy for combining multiple <see cref="DataSource" />s into one stream.</summary>
    public partial class MixStrategy : IEquatable<MixStrategy>, IStructuralEquatable, IComparable<MixStrategy>, IComparable, IStructuralComparable
    {
        /// <summary>DoReMi strategy that grades mixture weights via a small proxy model.</summary>
        [Serializable]
        public class DoReMi : MixStrategy
        {
            /// <summary>
            /// Set once by the internal constructor. Equality, hashing and ordering of this case
            /// rest entirely on this value.
            /// </summary>
            internal readonly DoReMiConfig _proxyConfig;

            /// <summary>
            /// Tag 1 marks this case. Because CompareTo subtracts tags, a DoReMi sorts before
            /// Curriculum (2) and SelfPaced (3).
            /// </summary>
            [DebuggerNonUserCode]
            internal DoReMi(DoReMiConfig _proxyConfig) : base(1)
            {
                this._proxyConfig = _proxyConfig;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public DoReMiConfig proxyConfig => _proxyConfig;
        }

        /// <summary>Curriculum that follows a schedule of mixture phases.</summary>
        [Serializable]
        public class Curriculum : MixStrategy
        {
            internal readonly CurriculumSchedule _schedule;

            /// <summary>
            /// Tag 2 sits between DoReMi and SelfPaced in the ordering.
            /// </summary>
            [DebuggerNonUserCode]
            internal Curriculum(CurriculumSchedule _schedule) : base(2)
            {
                this._schedule = _schedule;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public CurriculumSchedule schedule => _schedule;
        }

        /// <summary>Self-paced mixing driven by its configuration.</summary>
        [Serializable]
        public class SelfPaced : MixStrategy
        {
            internal readonly SelfPacedConfig _config;

            /// <summary>
            /// Tag 3 makes this case sort after the other two.
            /// </summary>
            [DebuggerNonUserCode]
            internal SelfPaced(SelfPacedConfig _config) : base(3)
            {
                this._config = _config;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            [DebuggerNonUserCode]
            public SelfPacedConfig config => _config;
        }

        /// <summary>
        /// Throws InvalidCastException for a non-MixStrategy argument, and returns 1 for null, so
        /// any instance sorts after null. When the cases differ, the tag difference decides, e.g.
        /// DoReMi against SelfPaced gives 1 - 3 = -2. When they match, the payloads are compared
        /// with the same comparer. An unmatched tag yields 0.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (MixStrategy)obj;
            if (other is null)
            {
                return 1;
            }
            if (_tag != other._tag)
            {
                return _tag - other._tag;
            }
            return Tag switch
            {
                1 => ((DoReMi)this)._proxyConfig.CompareTo(((DoReMi)other)._proxyConfig, comp),
                2 => ((Curriculum)this)._schedule.CompareTo(((Curriculum)other)._schedule, comp),
                3 => ((SelfPaced)this)._config.CompareTo(((SelfPaced)other)._config, comp),
                _ => 0,
            };
        }

        /// <summary>
        /// The tag mix differs per case: tag 1 gives (1&lt;&lt;6)+(1&gt;&gt;2) = 64, tag 2 gives
        /// 128, tag 3 gives 192. This is added with the constant to the payload hash, so equal
        /// payloads in different cases rarely collide. The unchecked context lets the sum wrap
        /// instead of throwing.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int tag = Tag;
            int mixed = unchecked((tag << 6) + (tag >> 2));
            return Tag switch
            {
                1 => unchecked(-1640531527 + (((DoReMi)this)._proxyConfig.GetHashCode(comp) + mixed)),
                2 => unchecked(-1640531527 + (((Curriculum)this)._schedule.GetHashCode(comp) + mixed)),
                3 => unchecked(-1640531527 + (((SelfPaced)this)._config.GetHashCode(comp) + mixed)),
                _ => _tag,
            };
        }

        /// <summary>
        /// Sealed so every case hashes through the comparer-based overload with F#'s generic
        /// equality comparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The tag check runs first, so the casts in the switch only ever see two objects of the
        /// same case.
        /// </summary>
        public bool Equals(MixStrategy obj, IEqualityComparer comp)
        {
            if (obj is null || _tag != obj._tag)
            {
                return false;
            }
            return Tag switch
            {
                1 => ((DoReMi)this)._proxyConfig.Equals(((DoReMi)obj)._proxyConfig, comp),
                2 => ((Curriculum)this)._schedule.Equals(((Curriculum)obj)._schedule, comp),
                3 => ((SelfPaced)this)._config.Equals(((SelfPaced)obj)._config, comp),
                _ => true,
            };
        }

        /// <summary>
        /// A non-MixStrategy argument gives false rather than an exception.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is MixStrategy other && Equals(other, comp);
        }

        /// <summary>
        /// Unlike the comparer overload, this compares payloads with their own Equals.
        /// </summary>
        public bool Equals(MixStrategy obj)
        {
            if (obj is null || _tag != obj._tag)
            {
                return false;
            }
            return Tag switch
            {
                1 => ((DoReMi)this)._proxyConfig.Equals(((DoReMi)obj)._proxyConfig),
                2 => ((Curriculum)this)._schedule.Equals(((Curriculum)obj)._schedule),
                3 => ((SelfPaced)this)._config.Equals(((SelfPaced)obj)._config),
                _ => true,
            };
        }

        public sealed override bool Equals(object obj)
        {
            return obj is MixStrategy other && Equals(other);
        }
    }

    /// <summary>Mixture over <see cref="DataSource" />s with a strategy, an optional total token budget and a seed.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DataMixture(FSharpList<DataSource> sources, MixStrategy strategy, FSharpValueOption<long> totalTokenBudget, int seed) : IEquatable<DataMixture>, IStructuralEquatable, IComparable<DataMixture>, IComparable, IStructuralComparable
    {
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpList<DataSource> Sources {
            [DebuggerNonUserCode]
            get {
                return sources;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public MixStrategy Strategy {
            [DebuggerNonUserCode]
            get {
                return strategy;
            }
        }

        /// <summary>
        /// ValueNone when no total budget is given. Comparison and equality treat it like any other
        /// value.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpValueOption<long> TotalTokenBudget {
            [DebuggerNonUserCode]
            get {
                return totalTokenBudget;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int Seed {
            [DebuggerNonUserCode]
            get {
                return seed;
            }
        }

        public override string ToString()
        {
            // Formats with F#'s %+A, so the text reflects every field through the structured
            // printer.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<DataMixture, string>, Unit, string, string, DataMixture>("%+A")).Invoke(this);
        }

        public int CompareTo(DataMixture obj)
        {
            return CompareTo(obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((DataMixture)obj);
        }

        /// <summary>
        /// Casts, so a non-DataMixture argument throws, and null returns 1. Fields are compared in
        /// order and the first nonzero result wins. A later field matters only when all earlier
        /// ones tie. Seed uses int.CompareTo and does not use the comparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (DataMixture)obj;
            if (other is null)
            {
                return 1;
            }
            int result = Sources.CompareTo(other.Sources, comp);
            if (result != 0)
            {
                return result;
            }
            result = Strategy.CompareTo(other.Strategy, comp);
            if (result != 0)
            {
                return result;
            }
            result = TotalTokenBudget.CompareTo(other.TotalTokenBudget, comp);
            if (result != 0)
            {
                return result;
            }
            return Seed.CompareTo(other.Seed);
        }

        /// <summary>
        /// Starts from 0 and folds Seed first. With Seed = 5 the first step gives -1640531527 + 5 +
        /// 0 = -1640531522, which the next step shifts and adds. The fold order is the reverse of
        /// the comparison order. Reordering these lines changes every hash value, though equality
        /// is unaffected. Arithmetic wraps inside unchecked.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            unchecked
            {
                int hash = 0;
                hash = -1640531527 + (Seed + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (TotalTokenBudget.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (Strategy.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (Sources.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Short-circuits on the first mismatch. The comparer is passed to Sources, Strategy and
        /// the budget, while Seed is checked with plain ==.
        /// </summary>
        public bool Equals(DataMixture obj, IEqualityComparer comp)
        {
            return obj is not null
                && Sources.Equals((object)obj.Sources, comp)
                && Strategy.Equals(obj.Strategy, comp)
                && TotalTokenBudget.Equals((object)obj.TotalTokenBudget, comp)
                && Seed == obj.Seed;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is DataMixture other && Equals(other, comp);
        }

        /// <summary>
        /// Sources and budget use F#'s generic ER equality, Strategy uses its own Equals, and Seed
        /// uses ==.
        /// </summary>
        public bool Equals(DataMixture obj)
        {
            return obj is not null
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Sources, obj.Sources)
                && Strategy.Equals(obj.Strategy)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(TotalTokenBudget, obj.TotalTokenBudget)
                && Seed == obj.Seed;
        }

        /// <summary>
        /// Any non-DataMixture, including null, returns false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            return obj is DataMixture other && Equals(other);
        }
    }

    /// <summary>A model addressed by a path string and a display label.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class ModelRef(string path, string label) : IEquatable<ModelRef>, IStructuralEquatable, IComparable<ModelRef>, IComparable, IStructuralComparable
    {
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Path => path;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Label => label;

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ModelRef, string>, Unit, string, string, ModelRef>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Null sorts before any instance. Ordinal comparison orders by UTF-16 code units, so "B"
        /// precedes "a". Label only breaks ties on Path.
        /// </summary>
        public int CompareTo(ModelRef obj)
        {
            if (obj is null)
            {
                return 1;
            }
            int result = string.CompareOrdinal(Path, obj.Path);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(Label, obj.Label);
        }

        /// <summary>
        /// The cast throws for a non-ModelRef argument.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ModelRef)obj);
        }

        /// <summary>
        /// The supplied comparer is ignored, and ordering is always the ordinal one above.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((ModelRef)obj);
        }
    }
}
