/*
 * Validates pruning configurations, picks which attention heads or layers to remove, and defines
 * the value types that carry pruning settings, importance scores and results.
 * validatePruningConfig checks a PruningConfig's targets against a ModelConfig before any pruning
 * runs. selectHeadsForPruning and selectLayersForPruning turn importance lists into removal lists,
 * optionally shielding the top Fisher-ranked entries. PruningResult owns the pruned tensors until
 * disposePruningResult releases them. findWeight and findOptionalBias locate projection parameters
 * inside an attention module by name suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using static TorchSharp.torch;
using static Cyvivex.Types;

namespace Cyvivex;

public static partial class Pruning
{
    /// <summary>
    /// Disposes every tensor held in the result's PrunedStateDict, walking the map with an F#
    /// iterator whose key argument is ignored. After this call the result's tensors can no longer
    /// be used, though the map and the rest of the result stay reachable.
    /// </summary>
    public static void disposePruningResult(PruningResult result)
    {
        MapModule.Iterate(
            FSharpFunc<string, FSharpFunc<torch.Tensor, Unit>>.FromConverter(_ =>
                FSharpFunc<torch.Tensor, Unit>.FromConverter(tensor =>
                {
                    // The inner lambda must return Unit, and null is how F# Unit appears from C#.
                    tensor.Dispose();
                    return null;
                })),
            result.PrunedStateDict);
    }

    /// <summary>
    /// Read-only views of static serializer options held in backing fields of this partial class.
    /// </summary>
    internal static JsonSerializerOptions jsonOptions => _jsonOptions;
    internal static JsonSerializerOptions secondaryJsonOptions => _secondaryJsonOptions;
    /// <summary>
    /// The setter replaces a static field, so a new value is seen by every caller in the process,
    /// not just the one that set it.
    /// </summary>
    internal static JsonSerializerOptions activeJsonOptions
    {
        get => _activeJsonOptions;
        set => _activeJsonOptions = value;
    }

    /// <summary>
    /// Returns Ok(unit) when every target fits the model, or Error with the first problem found, in
    /// the order the targets appear.
    /// </summary>
    public static FSharpResult<Unit, CyvivexError> validatePruningConfig(
        ModelConfig modelConfig, PruningConfig pruningConfig)
    {
        // Choose maps each target to an optional error and keeps only the Some values; returning
        // null from the lambda is None, meaning the target passed.
        var issues = ListModule.Choose(
            FSharpFunc<PruningTarget, FSharpOption<CyvivexError>>.FromConverter(target =>
            {
                // A Heads target must remove at least one head and must leave at least one head,
                // so the valid range is 1 to NumHeads - 1.
                if (target is PruningTarget.Heads heads)
                {
                    var n = heads.headsToRemove;
                    if (n <= 0)
                        return FSharpOption<CyvivexError>.Some(CyvivexError.NewInvalidConfig("Heads", "headsToRemove must be positive"));
                    // Example: with NumHeads = 12, headsToRemove = 12 is rejected and 11 is
                    // accepted.
                    if (n >= modelConfig.NumHeads)
                        return FSharpOption<CyvivexError>.Some(CyvivexError.NewInvalidConfig("Heads", $"Cannot remove {n} heads from a model with {modelConfig.NumHeads} heads \u2014 at least one must remain"));
                    return null;
                }

                // Every target that is not Heads is cast to Layers, the only other case declared
                // in PruningTarget.
                var layers = ((PruningTarget.Layers)target).layersToRemove;
                // An empty F# list has a null tail, so this test is the emptiness check.
                if (layers.TailOrNull == null)
                    return FSharpOption<CyvivexError>.Some(CyvivexError.NewInvalidConfig("Layers", "layersToRemove must not be empty"));

                // Valid layer indices are 0 to NumLayers - 1; every index outside that range is
                // collected so the error message can list them all.
                var outOfRange = ListModule.Filter(
                    FSharpFunc<int, bool>.FromConverter(i => i < 0 || i >= modelConfig.NumLayers),
                    layers);
                if (outOfRange.TailOrNull != null)
                    return FSharpOption<CyvivexError>.Some(CyvivexError.NewInvalidConfig("Layers", $"Layer indices out of range: {outOfRange}. Model has {modelConfig.NumLayers} layers."));

                // Length counts duplicate indices, so with NumLayers = 2 the list [1; 1] is
                // rejected here even though it names only one layer.
                if (layers.Length >= modelConfig.NumLayers)
                    return FSharpOption<CyvivexError>.Some(CyvivexError.NewInvalidConfig("Layers", "Cannot remove all layers \u2014 at least one must remain"));

                return null;
            }),
            pruningConfig.Targets);

        // Only the first error is returned; the others are dropped.
        if (issues.TailOrNull != null)
            return FSharpResult<Unit, CyvivexError>.NewError((CyvivexError)issues.HeadOrDefault);

        return FSharpResult<Unit, CyvivexError>.NewOk(null);
    }

    /// <summary>
    /// Builds the list of (layer, head) pairs to remove, taking heads from the end of magScores
    /// first and skipping any that are protected. The result holds at most numToRemove pairs and
    /// can be shorter when protected heads or a short magScores leave too few candidates.
    /// </summary>
    public static FSharpList<Tuple<int, int>> selectHeadsForPruning(
        FSharpList<HeadImportance> magScores,
        FSharpOption<Tuple<FSharpList<HeadImportance>, float>> fisherProtection,
        int numToRemove)
    {
        FSharpSet<Tuple<int, int>> protectedSet;
        // A null option is None: no Fisher protection, so every head is a candidate.
        if (fisherProtection == null)
        {
            protectedSet = SetModule.Empty<Tuple<int, int>>();
        }
        else
        {
            var fisherScores = fisherProtection.Value.Item1;
            var protectFraction = fisherProtection.Value.Item2;
            // The protected count rounds up; for example a fraction of 0.25 over 10 Fisher scores
            // gives ceil(2.5) = 3 protected heads.
            var numProtected = (int)Math.Ceiling((double)protectFraction * (double)fisherScores.Length);
            // The first entries of fisherScores are protected, so that list's order decides which
            // heads survive. Math.Min caps the count when the fraction exceeds 1, e.g. 1.5 over 4
            // scores gives 6, capped to 4.
            var protectedHeads = ListModule.Map(
                FSharpFunc<HeadImportance, Tuple<int, int>>.FromConverter(h => Tuple.Create(h.LayerIndex, h.HeadIndex)),
                ListModule.Take(Math.Min(numProtected, fisherScores.Length), fisherScores));
            protectedSet = new FSharpSet<Tuple<int, int>>(protectedHeads);
        }

        // Reversing magScores puts its last entries first; Choose drops protected pairs, and
        // Truncate keeps up to numToRemove without failing when fewer remain. Example: magScores
        // [A; B; C; D] with D protected and numToRemove = 2 yields [C; B].
        return ListModule.Truncate(
            numToRemove,
            ListModule.Choose(
                FSharpFunc<HeadImportance, FSharpOption<Tuple<int, int>>>.FromConverter(h =>
                {
                    var key = Tuple.Create(h.LayerIndex, h.HeadIndex);
                    return SetModule.Contains(key, protectedSet) ? null : FSharpOption<Tuple<int, int>>.Some(key);
                }),
                ListModule.Reverse(magScores)));
    }

    /// <summary>
    /// Same selection as selectHeadsForPruning but keyed by layer index alone: protection covers
    /// the first ceil(fraction × count) Fisher entries, candidates are taken from the end of
    /// magScores, and at most numToRemove indices are returned.
    /// </summary>
    public static FSharpList<int> selectLayersForPruning(
        FSharpList<LayerImportance> magScores,
        FSharpOption<Tuple<FSharpList<LayerImportance>, float>> fisherProtection,
        int numToRemove)
    {
        FSharpSet<int> protectedSet;
        if (fisherProtection == null)
        {
            protectedSet = SetModule.Empty<int>();
        }
        else
        {
            var fisherScores = fisherProtection.Value.Item1;
            var protectFraction = fisherProtection.Value.Item2;
            // Example: fraction 0.5 over 5 layer scores gives ceil(2.5) = 3 protected layers.
            var numProtected = (int)Math.Ceiling((double)protectFraction * (double)fisherScores.Length);
            var protectedLayers = ListModule.Map(
                FSharpFunc<LayerImportance, int>.FromConverter(s => s.LayerIndex),
                ListModule.Take(Math.Min(numProtected, fisherScores.Length), fisherScores));
            protectedSet = new FSharpSet<int>(protectedLayers);
        }

        // A layer index appearing twice in magScores can appear twice in the output, since nothing
        // removes duplicates.
        return ListModule.Truncate(
            numToRemove,
            ListModule.Choose(
                FSharpFunc<LayerImportance, FSharpOption<int>>.FromConverter(s =>
                    SetModule.Contains(s.LayerIndex, protectedSet) ? null : FSharpOption<int>.Some(s.LayerIndex)),
                ListModule.Reverse(magScores)));
    }

    /// <summary>
    /// Settings for one pruning run: how importance is measured, what to remove, and optional
    /// fine-tuning afterward. Equality, hashing and ordering are structural over all five fields.
    /// </summary>
    [Serializable]
    public sealed class PruningConfig : IEquatable<PruningConfig>, System.Collections.IStructuralEquatable, IComparable<PruningConfig>, IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Fields are internal and not readonly, so code in this assembly can change them after
        /// construction, which would change the hash of an instance already stored in a set or
        /// dictionary.
        /// </summary>
        internal PruningCriterion _criterion;

        internal FSharpList<PruningTarget> _targets;

        internal bool _fineTuneAfter;

        internal float _fineTuneLR;

        internal int _fineTuneEpochs;

        public PruningCriterion Criterion => _criterion;

        public FSharpList<PruningTarget> Targets => _targets;

        public bool FineTuneAfter => _fineTuneAfter;

        public float FineTuneLR => _fineTuneLR;

        public int FineTuneEpochs => _fineTuneEpochs;

        /// <summary>
        /// The constructor stores values as given; range checks on targets happen in
        /// validatePruningConfig, not here.
        /// </summary>
        public PruningConfig(PruningCriterion criterion, FSharpList<PruningTarget> targets, bool fineTuneAfter, float fineTuneLR, int fineTuneEpochs)
        {
            _criterion = criterion;

            _targets = targets;

            _fineTuneAfter = fineTuneAfter;

            _fineTuneLR = fineTuneLR;

            _fineTuneEpochs = fineTuneEpochs;
        }

        /// <summary>
        /// Formats the record with the F# "%+A" printer, which includes field names.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<PruningConfig, string>, Unit, string, string, PruningConfig>("%+A")).Invoke(this);

        public int CompareTo(PruningConfig obj) => this.CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => this.CompareTo((PruningConfig)obj);

        /// <summary>
        /// Orders by criterion, then targets, then fineTuneAfter, then learning rate, then epochs;
        /// the first field that differs decides. A non-PruningConfig argument makes the cast throw.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var other = (PruningConfig)obj;
            // Any instance sorts after null.
            if (other is null)
                return 1;

            var result = _criterion.CompareTo((object)other._criterion, comp);
            if (result != 0)
                return result;

            result = _targets.CompareTo(other._targets, comp);
            if (result != 0)
                return result;

            result = _fineTuneAfter.CompareTo(other._fineTuneAfter);
            if (result != 0)
                return result;

            // The learning rate goes through the supplied comparer, so the handling of NaN depends
            // on that comparer.
            result = comp.Compare(_fineTuneLR, other._fineTuneLR);
            if (result != 0)
                return result;

            return _fineTuneEpochs.CompareTo(other._fineTuneEpochs);
        }

        /// <summary>
        /// Combines all five fields, passing the comparer down to the float, the target list and
        /// the criterion so hashes stay consistent with Equals under that comparer.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) =>
            System.HashCode.Combine(_fineTuneEpochs, comp.GetHashCode(_fineTuneLR), _fineTuneAfter, _targets.GetHashCode(comp), _criterion.GetHashCode(comp));

        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Uses == on the learning rate, so under this overload two configs with a NaN rate are
        /// never equal.
        /// </summary>
        public bool Equals(PruningConfig obj, System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ => _criterion.Equals(obj._criterion, comp)
                 && _targets.Equals(obj._targets, comp)
                 && _fineTuneAfter == obj._fineTuneAfter
                 && _fineTuneLR == obj._fineTuneLR
                 && _fineTuneEpochs == obj._fineTuneEpochs,
        };

        public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
            obj is PruningConfig r && this.Equals(r, comp);

        /// <summary>
        /// Uses float.Equals on the learning rate, which treats NaN as equal to NaN, and the ER
        /// comparer on targets for the same reason; this differs from the comparer overload above.
        /// </summary>
        public bool Equals(PruningConfig obj) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ => _criterion.Equals(obj._criterion)
                 && _targets.Equals(obj._targets, LanguagePrimitives.GenericEqualityERComparer)
                 && _fineTuneAfter == obj._fineTuneAfter
                 && _fineTuneLR.Equals(obj._fineTuneLR)
                 && _fineTuneEpochs == obj._fineTuneEpochs,
        };

        public sealed override bool Equals(object obj) => this.Equals(obj as PruningConfig);
    }

    /// <summary>
    /// Union of three ways to score importance: Magnitude with no data, FisherImportance with a
    /// path string, and ActivationBased with a calibration string. Constructors are internal, so
    /// cases are created only through the static members.
    /// </summary>
    [Serializable]
    public abstract class PruningCriterion : IEquatable<PruningCriterion>, System.Collections.IStructuralEquatable, IComparable<PruningCriterion>, IComparable, System.Collections.IStructuralComparable
    {
        internal PruningCriterion() { }
        /// <summary>
        /// Magnitude carries no data, so a single shared instance serves every use.
        /// </summary>
        internal static readonly PruningCriterion _unique_Magnitude = new _Magnitude();

        public static PruningCriterion Magnitude => _unique_Magnitude;
        public bool IsMagnitude => this is _Magnitude;

        public static PruningCriterion NewFisherImportance(string _fisherPath) => new FisherImportance(_fisherPath);
        public bool IsFisherImportance => this is FisherImportance;

        public static PruningCriterion NewActivationBased(string _calibrationData) => new ActivationBased(_calibrationData);
        public bool IsActivationBased => this is ActivationBased;

        /// <summary>
        /// Case number used for ordering and equality: Magnitude 0, FisherImportance 1,
        /// ActivationBased 2.
        /// </summary>
        public int Tag => this switch
        {
            FisherImportance => 1,
            ActivationBased => 2,
            _ => 0,
        };

        internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<PruningCriterion, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

        /// <summary>
        /// Prints the case name, followed by the quoted payload for the two cases that carry one.
        /// </summary>
        public override string ToString() => this switch
        {
            FisherImportance f => $"FisherImportance \"{f._fisherPath}\"",
            ActivationBased a => $"ActivationBased \"{a._calibrationData}\"",
            _ => "Magnitude",
        };

        /// <summary>
        /// Different cases order by Tag, so Magnitude &lt; FisherImportance &lt; ActivationBased;
        /// the same case compares payload strings ordinally; two Magnitude values compare equal.
        /// </summary>
        public int CompareTo(PruningCriterion obj) => this switch
        {
            _ when ReferenceEquals(this, obj) => 0,
            _ when obj is null => 1,
            _ => (this, obj) switch
            {
                var (lhs, _) when lhs.Tag != obj.Tag => lhs.Tag - obj.Tag,
                (FisherImportance lhs, FisherImportance rhs) => string.CompareOrdinal(lhs._fisherPath, rhs._fisherPath),
                (ActivationBased lhs, ActivationBased rhs) => string.CompareOrdinal(lhs._calibrationData, rhs._calibrationData),
                _ => 0
            }
        };

        public int CompareTo(object obj) => this.CompareTo((PruningCriterion)obj);

        /// <summary>
        /// Same ordering as the typed overload; the comparer argument is not used because both
        /// payloads are strings compared ordinally.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var objTyped = (PruningCriterion)obj;
            return (this, objTyped) switch
            {
                _ when ReferenceEquals(this, objTyped) => 0,
                _ when objTyped is null => 1,
                _ => (this, objTyped) switch
                {
                    var (lhs, _) when lhs.Tag != objTyped.Tag => lhs.Tag - objTyped.Tag,
                    (FisherImportance lhs, FisherImportance rhs) => string.CompareOrdinal(lhs._fisherPath, rhs._fisherPath),
                    (ActivationBased lhs, ActivationBased rhs) => string.CompareOrdinal(lhs._calibrationData, rhs._calibrationData),
                    _ => 0
                }
            };
        }

        /// <summary>
        /// Seeds the hash with 2 for FisherImportance and 3 for ActivationBased, combined with the
        /// payload; Magnitude hashes to its Tag, which is 0.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, null) => 0,
            FisherImportance i => System.HashCode.Combine(2, i._fisherPath),
            ActivationBased i => System.HashCode.Combine(3, i._calibrationData),
            _ => this.Tag
        };

        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Values of different cases are never equal; the same case compares payload strings, and
        /// two Magnitude values are always equal.
        /// </summary>
        public bool Equals(PruningCriterion obj, System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ => (this, obj) switch
            {
                var (lhs, _) when lhs.Tag != obj.Tag => false,
                (FisherImportance lhs, FisherImportance rhs) => lhs._fisherPath == rhs._fisherPath,
                (ActivationBased lhs, ActivationBased rhs) => lhs._calibrationData == rhs._calibrationData,
                _ => true
            }
        };

        public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
            obj is PruningCriterion other && this.Equals(other, comp);

        public bool Equals(PruningCriterion obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public sealed override bool Equals(object obj) => this.Equals(obj as PruningCriterion);

        /// <summary>
        /// Hidden class behind the Magnitude singleton; IsMagnitude tests for this type.
        /// </summary>
        [Serializable]
        internal class _Magnitude : PruningCriterion
        {
            internal _Magnitude() : base() { }
        }

        /// <summary>
        /// Case that carries a path string, exposed through fisherPath.
        /// </summary>
        [Serializable]
        public class FisherImportance : PruningCriterion
        {
            internal readonly string _fisherPath;

            internal FisherImportance(string _fisherPath) : base()
            {
                this._fisherPath = _fisherPath;
            }

            public string fisherPath => _fisherPath;
        }

        /// <summary>
        /// Case that carries a calibration data string, exposed through calibrationData.
        /// </summary>
        [Serializable]
        public class ActivationBased : PruningCriterion
        {
            internal readonly string _calibrationData;

            internal ActivationBased(string _calibrationData) : base()
            {
                this._calibrationData = _calibrationData;
            }

            public string calibrationData => _calibrationData;
        }
    }

    /// <summary>
    /// Union of what to prune: Heads with a count, or Layers with an explicit list of layer
    /// indices. Constructors are internal, so instances come from NewHeads and NewLayers.
    /// </summary>
    [Serializable]
    public abstract class PruningTarget : IEquatable<PruningTarget>, System.Collections.IStructuralEquatable, IComparable<PruningTarget>, IComparable, System.Collections.IStructuralComparable
    {
        internal PruningTarget() { }

        public static PruningTarget NewHeads(int _headsToRemove) => new Heads(_headsToRemove);
        public bool IsHeads => this is Heads;

        public static PruningTarget NewLayers(FSharpList<int> _layersToRemove) => new Layers(_layersToRemove);
        public bool IsLayers => this is Layers;

        /// <summary>
        /// Heads is 0 and Layers is 1, so all Heads targets order before any Layers target.
        /// </summary>
        public int Tag => this switch
        {
            Layers => 1,
            _ => 0,
        };

        internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<PruningTarget, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

        /// <summary>
        /// Any non-Heads target is cast to Layers, the only other case declared here.
        /// </summary>
        public override string ToString() => this is Heads h ? $"Heads {h._headsToRemove}" : $"Layers {((Layers)this)._layersToRemove}";

        /// <summary>
        /// Heads targets compare by count; Layers targets compare their index lists element by
        /// element with the generic F# comparer.
        /// </summary>
        public int CompareTo(PruningTarget obj) => this switch
        {
            _ when ReferenceEquals(this, obj) => 0,
            _ when obj is null => 1,
            _ => (this, obj) switch
            {
                var (lhs, _) when lhs.Tag != obj.Tag => lhs.Tag - obj.Tag,
                (Heads lhs, Heads rhs) => lhs._headsToRemove.CompareTo(rhs._headsToRemove),
                (Layers lhs, Layers rhs) => lhs._layersToRemove.CompareTo(rhs._layersToRemove, LanguagePrimitives.GenericComparer),
                _ => 0
            }
        };

        public int CompareTo(object obj) => this.CompareTo((PruningTarget)obj);

        /// <summary>
        /// Same as the typed overload except that the supplied comparer is passed to the list
        /// comparison of Layers targets.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var objTyped = (PruningTarget)obj;
            return (this, objTyped) switch
            {
                _ when ReferenceEquals(this, objTyped) => 0,
                _ when objTyped is null => 1,
                _ => (this, objTyped) switch
                {
                    var (lhs, _) when lhs.Tag != objTyped.Tag => lhs.Tag - objTyped.Tag,
                    (Heads lhs, Heads rhs) => lhs._headsToRemove.CompareTo(rhs._headsToRemove),
                    (Layers lhs, Layers rhs) => lhs._layersToRemove.CompareTo(rhs._layersToRemove, comp),
                    _ => 0
                }
            };
        }

        /// <summary>
        /// Heads seeds its hash with 2 and Layers with 1, each combined with its payload; the list
        /// hash uses the supplied comparer.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, null) => 0,
            Heads i => System.HashCode.Combine(2, i._headsToRemove),
            Layers i => System.HashCode.Combine(1, i._layersToRemove.GetHashCode(comp)),
            _ => 0
        };

        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Different cases are never equal; Heads compare counts and Layers compare lists with the
        /// supplied comparer.
        /// </summary>
        public bool Equals(PruningTarget obj, System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ => (this, obj) switch
            {
                var (lhs, _) when lhs.Tag != obj.Tag => false,
                (Heads lhs, Heads rhs) => lhs._headsToRemove == rhs._headsToRemove,
                (Layers lhs, Layers rhs) => lhs._layersToRemove.Equals(rhs._layersToRemove, comp),
                _ => true
            }
        };

        public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
            obj is PruningTarget other && this.Equals(other, comp);

        /// <summary>
        /// Uses the ER comparer, under which the structural comparison of the lists uses
        /// equivalence-relation semantics.
        /// </summary>
        public bool Equals(PruningTarget obj) =>
            this.Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

        public sealed override bool Equals(object obj) => this.Equals(obj as PruningTarget);

        [Serializable]
        public class Heads : PruningTarget
        {
            internal readonly int _headsToRemove;

            internal Heads(int _headsToRemove) : base()
            {
                this._headsToRemove = _headsToRemove;
            }

            public int headsToRemove => _headsToRemove;
        }

        [Serializable]
        public class Layers : PruningTarget
        {
            internal readonly FSharpList<int> _layersToRemove;

            internal Layers(FSharpList<int> _layersToRemove) : base()
            {
                this._layersToRemove = _layersToRemove;
            }

            public FSharpList<int> layersToRemove => _layersToRemove;
        }
    }


    /// <summary>
    /// Importance score for one attention head, identified by its layer and head index; lists of
    /// these feed selectHeadsForPruning.
    /// </summary>
    [Serializable]
    public sealed class HeadImportance : IEquatable<HeadImportance>, System.Collections.IStructuralEquatable, IComparable<HeadImportance>, IComparable, System.Collections.IStructuralComparable
    {
        internal int _layerIndex;

        internal int _headIndex;

        internal float _score;


        public int LayerIndex => _layerIndex;

        public int HeadIndex => _headIndex;

        public float Score => _score;

        public HeadImportance(int layerIndex, int headIndex, float score)
        {
            _layerIndex = layerIndex;

            _headIndex = headIndex;

            _score = score;
        }

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<HeadImportance, string>, Unit, string, string, HeadImportance>("%+A")).Invoke(this);

        /// <summary>
        /// Orders by layer index, then head index, then score; it does not rank by score first, so
        /// sorting these objects does not sort by importance. Scores involving NaN fall through to
        /// the F# generic comparer.
        /// </summary>
        public int CompareTo(HeadImportance obj) => this switch
        {
            _ when ReferenceEquals(this, obj) => 0,
            _ when obj is null => 1,
            _ => (this, obj) switch
            {
                var (lhs, rhs) when lhs._layerIndex.CompareTo(rhs._layerIndex) != 0 =>
                    lhs._layerIndex.CompareTo(rhs._layerIndex),
                var (lhs, rhs) when lhs._headIndex.CompareTo(rhs._headIndex) != 0 =>
                    lhs._headIndex.CompareTo(rhs._headIndex),
                var (lhs, rhs) when lhs._score < rhs._score => -1,
                var (lhs, rhs) when lhs._score > rhs._score => +1,
                var (lhs, rhs) when lhs._score == rhs._score => 0,
                var (lhs, rhs) => LanguagePrimitives.GenericComparer.Compare(lhs._score, rhs._score)
            }
        };

        public int CompareTo(object obj) => this.CompareTo((HeadImportance)obj);

        /// <summary>
        /// Same ordering as the typed overload, with the supplied comparer handling NaN scores. A
        /// non-HeadImportance argument makes the cast throw.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var tmp = (HeadImportance)obj;
            return (this, tmp) switch
            {
                _ when ReferenceEquals(this, obj) => 0,
                _ when obj is null => 1,
                var (lhs, rhs) when lhs._layerIndex.CompareTo(rhs._layerIndex) != 0 =>
                    lhs._layerIndex.CompareTo(rhs._layerIndex),
                var (lhs, rhs) when lhs._headIndex.CompareTo(rhs._headIndex) != 0 =>
                    lhs._headIndex.CompareTo(rhs._headIndex),
                var (lhs, rhs) when lhs._score < rhs._score => -1,
                var (lhs, rhs) when lhs._score > rhs._score => +1,
                var (lhs, rhs) when lhs._score == rhs._score => 0,
                var (lhs, rhs) => comp.Compare(lhs._score, rhs._score),
            };
        }

        /// <summary>
        /// Hashes the score through the comparer along with both indices.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, null) => 0,
            var i => System.HashCode.Combine(comp.GetHashCode(i._score), i._headIndex, i._layerIndex),
        };

        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Compares scores with !=, so a NaN score never equals anything under this overload.
        /// </summary>
        public bool Equals(HeadImportance obj, System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ when _layerIndex != obj._layerIndex => false,
            _ when _headIndex != obj._headIndex => false,
            _ when _score != obj._score => false,
            _ => true,
        };

        public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
            obj is HeadImportance r && this.Equals(r, comp);

        /// <summary>
        /// Compares scores with float.Equals, so NaN equals NaN here, unlike the comparer overload.
        /// </summary>
        public bool Equals(HeadImportance obj) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ when _layerIndex != obj._layerIndex => false,
            _ when _headIndex != obj._headIndex => false,
            _ => _score.Equals(obj._score),
        };

        public sealed override bool Equals(object obj) => this.Equals(obj as HeadImportance);
    }


    /// <summary>
    /// Importance score for one layer; lists of these feed selectLayersForPruning.
    /// </summary>
    [Serializable]
    public sealed class LayerImportance : IEquatable<LayerImportance>, System.Collections.IStructuralEquatable, IComparable<LayerImportance>, IComparable, System.Collections.IStructuralComparable
    {
        internal int _layerIndex;

        internal float _score;


        public int LayerIndex => _layerIndex;

        public float Score => _score;

        public LayerImportance(int layerIndex, float score)
        {
            _layerIndex = layerIndex;

            _score = score;
        }

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<LayerImportance, string>, Unit, string, string, LayerImportance>("%+A")).Invoke(this);

        /// <summary>
        /// Orders by layer index first and score second, with NaN scores passed to the F# generic
        /// comparer.
        /// </summary>
        public int CompareTo(LayerImportance obj) => this switch
        {
            _ when ReferenceEquals(this, obj) => 0,
            _ when obj is null => 1,
            _ => (this, obj) switch
            {
                var (lhs, rhs) when lhs._layerIndex.CompareTo(rhs._layerIndex) != 0 =>
                    lhs._layerIndex.CompareTo(rhs._layerIndex),
                var (lhs, rhs) when lhs._score < rhs._score => -1,
                var (lhs, rhs) when lhs._score > rhs._score => +1,
                var (lhs, rhs) when lhs._score == rhs._score => 0,
                var (lhs, rhs) => LanguagePrimitives.GenericComparer.Compare(lhs._score, rhs._score)
            }
        };

        public int CompareTo(object obj) => this.CompareTo((LayerImportance)obj);

        /// <summary>
        /// Same ordering as the typed overload, with the supplied comparer deciding NaN cases; the
        /// cast throws for a non-LayerImportance argument.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            var tmp = (LayerImportance)obj;
            return (this, tmp) switch
            {
                _ when ReferenceEquals(this, obj) => 0,
                _ when obj is null => 1,
                var (lhs, rhs) when lhs._layerIndex.CompareTo(rhs._layerIndex) != 0 =>
                    lhs._layerIndex.CompareTo(rhs._layerIndex),
                var (lhs, rhs) when lhs._score < rhs._score => -1,
                var (lhs, rhs) when lhs._score > rhs._score => +1,
                var (lhs, rhs) when lhs._score == rhs._score => 0,
                var (lhs, rhs) => comp.Compare(lhs._score, rhs._score),
            };
        }

        public int GetHashCode(System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, null) => 0,
            var i => System.HashCode.Combine(comp.GetHashCode(i._score), i._layerIndex),
        };

        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Score comparison uses !=, so NaN scores make two instances unequal.
        /// </summary>
        public bool Equals(LayerImportance obj, System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ when _layerIndex != obj._layerIndex => false,
            _ when _score != obj._score => false,
            _ => true,
        };

        public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
            obj is LayerImportance r && this.Equals(r, comp);

        /// <summary>
        /// float.Equals makes NaN scores equal here.
        /// </summary>
        public bool Equals(LayerImportance obj) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ when _layerIndex != obj._layerIndex => false,
            _ => _score.Equals(obj._score),
        };

        public sealed override bool Equals(object obj) => this.Equals(obj as LayerImportance);
    }

    /// <summary>
    /// Output of a pruning run: the model configuration before and after, the removed heads as
    /// (layer, head) pairs, the removed layer indices, and the pruned weights. It supports equality
    /// but not ordering.
    /// </summary>
    [Serializable]
    public sealed class PruningResult : IEquatable<PruningResult>, System.Collections.IStructuralEquatable
    {
        internal ModelConfig _originalConfig;

        internal ModelConfig _prunedConfig;

        internal FSharpList<Tuple<int, int>> _removedHeads;

        internal FSharpList<int> _removedLayers;

        /// <summary>
        /// The tensors in this map are released by disposePruningResult; after that they must not
        /// be read.
        /// </summary>
        internal FSharpMap<string, torch.Tensor> _prunedStateDict;

        public ModelConfig OriginalConfig => _originalConfig;

        public ModelConfig PrunedConfig => _prunedConfig;

        public FSharpList<Tuple<int, int>> RemovedHeads => _removedHeads;

        public FSharpList<int> RemovedLayers => _removedLayers;

        public FSharpMap<string, torch.Tensor> PrunedStateDict => _prunedStateDict;

        public PruningResult(ModelConfig originalConfig, ModelConfig prunedConfig, FSharpList<Tuple<int, int>> removedHeads, FSharpList<int> removedLayers, FSharpMap<string, torch.Tensor> prunedStateDict)
        {
            _originalConfig = originalConfig;

            _prunedConfig = prunedConfig;

            _removedHeads = removedHeads;

            _removedLayers = removedLayers;

            _prunedStateDict = prunedStateDict;
        }

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(
            new PrintfFormat<FSharpFunc<PruningResult, string>, Unit, string, string, PruningResult>("%+A")).Invoke(this);

        /// <summary>
        /// Hashes the state dict map through the comparer together with both lists and both
        /// configs.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, null) => 0,
            var i => System.HashCode.Combine(comp.GetHashCode(i._prunedStateDict), i._removedLayers.GetHashCode(comp), i._removedHeads.GetHashCode(comp), i._prunedConfig.GetHashCode(comp), i._originalConfig.GetHashCode(comp)),
        };

        public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// The two configs use their own Equals and ignore the comparer, while the lists and the
        /// state dict map use it.
        /// </summary>
        public bool Equals(PruningResult obj, System.Collections.IEqualityComparer comp) => this switch
        {
            _ when ReferenceEquals(this, obj) => true,
            _ when obj is null => false,
            _ when !_originalConfig.Equals(obj._originalConfig) => false,
            _ when !_prunedConfig.Equals(obj._prunedConfig) => false,
            _ when !_removedHeads.Equals(obj._removedHeads, comp) => false,
            _ when !_removedLayers.Equals(obj._removedLayers, comp) => false,
            _ when !(LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _prunedStateDict, obj._prunedStateDict)) => false,
            _ => true,
        };

        public bool Equals(object obj, System.Collections.IEqualityComparer comp) =>
            obj is PruningResult r && this.Equals(r, comp);

        /// <summary>
        /// The typed and object overloads route through the ER comparer.
        /// </summary>
        public bool Equals(PruningResult obj) =>
            this.Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

        public sealed override bool Equals(object obj) => this.Equals(obj as PruningResult);
    }

    /// <summary>
    /// Returns the weight parameter whose full name ends with projName + ".weight", searching the
    /// module and all its submodules. Suffix matching means a projName that ends another
    /// projection's name can match that projection; the first match in enumeration order wins.
    /// </summary>
    internal static TorchSharp.Modules.Parameter findWeight(Model.MultiHeadAttention attnModule, string projName)
    {
        var parameters = attnModule.named_parameters(recurse: true);

        // SeqModule.Find throws KeyNotFoundException when no parameter name matches.
        var match = SeqModule.Find(
            FSharpFunc<ValueTuple<string, TorchSharp.Modules.Parameter>, bool>.FromConverter((entry) =>
            {
                return entry.Item1.EndsWith((projName + ".weight"));
            }),
            parameters);

        return match.Item2;
    }

    /// <summary>
    /// Like findWeight but for the bias, returning None, as null, when the projection has no
    /// parameter ending in projName + ".bias".
    /// </summary>
    internal static FSharpOption<TorchSharp.Modules.Parameter> findOptionalBias(Model.MultiHeadAttention attnModule, string projName)
    {
        var parameters = attnModule.named_parameters(recurse: true);

        // TryFind returns null for None, so a missing bias is not an error here.
        var matchValue = SeqModule.TryFind(
            FSharpFunc<ValueTuple<string, TorchSharp.Modules.Parameter>, bool>.FromConverter((entry) =>
            {
                return entry.Item1.EndsWith((projName + ".bias"));
            }),
            parameters);

        if (matchValue is not null)
        {
            var bias = matchValue.Value;

            return FSharpOption<TorchSharp.Modules.Parameter>.Some(bias.Item2);
        }

        return null;
    }
}
