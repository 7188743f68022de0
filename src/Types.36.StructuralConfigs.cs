/*
 * Declares the configuration choices for model architecture, speculative drafting, offloading,
 * parallelism, training intervals and optimizers as F#-style unions and records, together with the
 * base class that gives them structural equality, ordering and hashing. Every type supplies a
 * Parts array: records list their fields, and unions list their tag followed by the fields of
 * their case. StructuralValue then compares, tests and hashes those arrays element by element with
 * the F# generic comparers. Union cases without data are singleton static properties, while cases
 * with data are nested sealed subclasses built through New* factories. Module classes hand out
 * preset values kept in StartupCode.Types.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
  public static partial class Types
  {
    // ---------------------------------------------------------------------
    // Structural equality and ordering shared by the records and unions below.
    // Each type lists its parts (the tag first for unions, then the fields in
    // declaration order); parts are compared, tested and hashed in that order
    // with the F# generic comparers, as F# does for its records and unions.
    // ---------------------------------------------------------------------

    [Serializable]
    public abstract class StructuralValue<T> : IEquatable<T>, IStructuralEquatable, IComparable<T>, IComparable, IStructuralComparable
      where T : StructuralValue<T>
    {
      /// <summary>
      /// The array every comparison, equality test and hash walks. For a given type, or for a given
      /// union tag, it must always have the same length and order, because the loops below index
      /// both sides by the receiver's length.
      /// </summary>
      internal abstract object[] Parts();

      /// <summary>
      /// Routes through the object overload with the default F# comparer, so a null argument yields
      /// 1 there.
      /// </summary>
      public int CompareTo(T obj) => CompareTo((object)obj, LanguagePrimitives.GenericComparer);

      public int CompareTo(object obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

      /// <summary>
      /// Lexicographic over Parts: the first unequal part decides, so the tag (index 0 for unions)
      /// ranks cases before any field is looked at. A null argument sorts below this value, and an
      /// argument that is not a T throws InvalidCastException at the cast.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        if (obj is null) return 1;
        object[] a = Parts(), b = ((T)obj).Parts();
        // Uses a.Length for both arrays. This is in bounds because equal tags give equal field
        // counts, and differing tags return at index 0 before any longer array is reached.
        for (int i = 0; i < a.Length; i++)
        {
          int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<object>(comp, a[i], b[i]);
          if (c != 0) return c;
        }
        return 0;
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        // Null or a value of another type gives false rather than throwing, unlike CompareTo.
        // Instances of nested case subclasses still pass, because they are T.
        if (!(obj is T other)) return false;
        object[] a = Parts(), b = other.Parts();
        for (int i = 0; i < a.Length; i++)
          if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<object>(comp, a[i], b[i])) return false;
        return true;
      }

      /// <summary>
      /// Uses the ER (equivalence-relation) comparer, under which a float NaN equals itself. A
      /// DifferentialLRConfig holding NaN therefore equals a copy of itself here, even though a PER
      /// comparer passed to the overload above would say otherwise.
      /// </summary>
      public bool Equals(T obj) => Equals((object)obj, LanguagePrimitives.GenericEqualityERComparer);

      /// <summary>
      /// Sealed together with GetHashCode so that no subclass can make equality disagree with Parts
      /// and with the hash.
      /// </summary>
      public sealed override bool Equals(object obj) => obj is T other && Equals(other);

      public int GetHashCode(IEqualityComparer comp)
      {
        // Folded from the last part to the first with the golden-ratio constant, as F# does.
        object[] a = Parts();
        // Seed 0. The arithmetic runs unchecked, so large part hashes wrap around instead of
        // throwing.
        int h = 0;
        // Worked example: SwiGLU has the single part [1], so h = -1640531527 + (hash(1) + 0) =
        // -1640531526, since the generic hash of an int is the int. With more parts, the hash of
        // the first part is mixed in last.
        for (int i = a.Length - 1; i >= 0; i--)
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<object>(comp, a[i]) + ((h << 6) + (h >> 2)));
        return h;
      }

      /// <summary>
      /// The hash dictionaries and hash sets see. Equal Parts give equal hashes, so a union value
      /// works as a key regardless of which instance is used.
      /// </summary>
      public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>Base of the unions below: a tag, a case name and the case fields.</summary>
    [Serializable]
    public abstract class StructuralUnion<T> : StructuralValue<T> where T : StructuralUnion<T>
    {
      /// <summary>
      /// Set once by the constructor. It is read by every Is* property, by CaseName and by Parts.
      /// </summary>
      internal readonly int _tag;

      internal StructuralUnion(int tag) { _tag = tag; }

      public int Tag => _tag;

      internal abstract string CaseName { get; }

      /// <summary>
      /// Default for cases without data. Unions with data override it so that it returns only the
      /// fields of the current case.
      /// </summary>
      internal virtual object[] Fields() => Array.Empty<object>();

      internal override object[] Parts()
      {
        // Builds a new array on each call, so every comparison, equality test and hash allocates.
        // Example: ChunkPooling StrideSelection 4 yields [1, 4].
        object[] f = Fields();
        object[] p = new object[f.Length + 1];
        // Boxing the tag first makes case order dominate. Any FullCausal (tag 0) sorts before any
        // SlidingWindowWithGlobal (tag 1), whatever the window size.
        p[0] = _tag;
        f.CopyTo(p, 1);
        return p;
      }

      public override string ToString()
      {
        object[] f = Fields();
        // Mimics F# printing: no fields gives "Auto", one field gives "StrideSelection 4", and
        // several fields give "SlidingWindowWithGlobal (512, 64)".
        return f.Length == 0 ? CaseName : f.Length == 1 ? $"{CaseName} {f[0]}" : $"{CaseName} ({string.Join(", ", f)})";
      }
    }

    // ---------------------------------------------------------------------
    // Model architecture choices
    // ---------------------------------------------------------------------

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class ActivationType : StructuralUnion<ActivationType>
    {
      public static class Tags
      {
        public const int GELU = 0;
        public const int SwiGLU = 1;
        public const int Auto = 2;
      }

      /// <summary>
      /// Indexed by tag in CaseName, so its order must match the Tags constants. Otherwise ToString
      /// prints the wrong case name.
      /// </summary>
      private static readonly string[] names = { "GELU", "SwiGLU", "Auto" };

      /// <summary>
      /// Private, so the three static instances are the only ActivationType values. Their tags
      /// always lie in range for the names array.
      /// </summary>
      private ActivationType(int tag) : base(tag) { }

      internal override string CaseName => names[_tag];

      public static ActivationType GELU { get; } = new ActivationType(Tags.GELU);
      public static ActivationType SwiGLU { get; } = new ActivationType(Tags.SwiGLU);
      public static ActivationType Auto { get; } = new ActivationType(Tags.Auto);

      public bool IsGELU => _tag == Tags.GELU;
      public bool IsSwiGLU => _tag == Tags.SwiGLU;
      public bool IsAuto => _tag == Tags.Auto;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class AttentionPattern : StructuralUnion<AttentionPattern>
    {
      public static class Tags
      {
        public const int FullCausal = 0;
        public const int SlidingWindowWithGlobal = 1;
        public const int Auto = 2;
      }

      /// <summary>
      /// Hold zeros for FullCausal and Auto. Fields leaves them out for those cases, so the zeros
      /// never affect equality, ordering, hashing or printing.
      /// </summary>
      internal readonly int _windowSize;
      internal readonly int _globalStride;

      /// <summary>
      /// Internal, so outside code builds values only through the static properties and
      /// NewSlidingWindowWithGlobal.
      /// </summary>
      internal AttentionPattern(int tag, int windowSize, int globalStride) : base(tag)
      {
        _windowSize = windowSize;
        _globalStride = globalStride;
      }

      internal override string CaseName => _tag == Tags.FullCausal ? "FullCausal" : _tag == Tags.SlidingWindowWithGlobal ? "SlidingWindowWithGlobal" : "Auto";

      /// <summary>
      /// Only SlidingWindowWithGlobal contributes fields, in the order window size then global
      /// stride. Example: NewSlidingWindowWithGlobal(512, 64) gives Parts [1, 512, 64].
      /// </summary>
      internal override object[] Fields() => _tag == Tags.SlidingWindowWithGlobal ? new object[] { _windowSize, _globalStride } : Array.Empty<object>();

      /// <summary>
      /// Shared instances built once. The payload-carrying case is created fresh on each factory
      /// call instead.
      /// </summary>
      public static AttentionPattern FullCausal { get; } = new AttentionPattern(Tags.FullCausal, 0, 0);
      public static AttentionPattern Auto { get; } = new AttentionPattern(Tags.Auto, 0, 0);

      /// <summary>
      /// Two calls with the same arguments return distinct objects that still compare equal and
      /// hash alike through Parts.
      /// </summary>
      public static AttentionPattern NewSlidingWindowWithGlobal(int windowSize, int globalStride) => new SlidingWindowWithGlobal(windowSize, globalStride);

      public bool IsFullCausal => _tag == Tags.FullCausal;
      public bool IsSlidingWindowWithGlobal => _tag == Tags.SlidingWindowWithGlobal;
      public bool IsAuto => _tag == Tags.Auto;

      /// <summary>
      /// Marks the property as field 0 of union case 1 for F# reflection. Read on FullCausal or
      /// Auto, it returns the stored 0.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public int windowSize => _windowSize;
      [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
      public int globalStride => _globalStride;

      /// <summary>
      /// Carries no state of its own. It exists so that values of this case are distinguishable by
      /// runtime type as well as by Tag.
      /// </summary>
      [Serializable]
      public sealed class SlidingWindowWithGlobal : AttentionPattern
      {
        internal SlidingWindowWithGlobal(int windowSize, int globalStride) : base(Tags.SlidingWindowWithGlobal, windowSize, globalStride) { }
      }
    }

    /// <summary>How the coarse branch of multi-resolution attention shortens a chunk.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class ChunkPooling : StructuralUnion<ChunkPooling>
    {
      public static class Tags
      {
        public const int MeanPooling = 0;
        public const int StrideSelection = 1;
        public const int AttentivePooling = 2;
      }

      /// <summary>
      /// Meaningful only for StrideSelection. MeanPooling and AttentivePooling store 0, which
      /// Fields ignores.
      /// </summary>
      internal readonly int _stride;

      internal ChunkPooling(int tag, int stride) : base(tag) { _stride = stride; }

      internal override string CaseName => _tag == Tags.MeanPooling ? "MeanPooling" : _tag == Tags.StrideSelection ? "StrideSelection" : "AttentivePooling";

      /// <summary>
      /// Example: NewStrideSelection(4) gives Parts [1, 4] and prints "StrideSelection 4".
      /// </summary>
      internal override object[] Fields() => _tag == Tags.StrideSelection ? new object[] { _stride } : Array.Empty<object>();

      public static ChunkPooling MeanPooling { get; } = new ChunkPooling(Tags.MeanPooling, 0);
      public static ChunkPooling AttentivePooling { get; } = new ChunkPooling(Tags.AttentivePooling, 0);

      /// <summary>
      /// Does not check the stride; any int, including 0 or a negative value, is stored as given.
      /// </summary>
      public static ChunkPooling NewStrideSelection(int stride) => new StrideSelection(stride);

      public bool IsMeanPooling => _tag == Tags.MeanPooling;
      public bool IsStrideSelection => _tag == Tags.StrideSelection;
      public bool IsAttentivePooling => _tag == Tags.AttentivePooling;

      /// <summary>
      /// Field 0 of case 1 for F# reflection. It returns 0 on the other two cases.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public int stride => _stride;

      [Serializable]
      public sealed class StrideSelection : ChunkPooling
      {
        internal StrideSelection(int stride) : base(Tags.StrideSelection, stride) { }
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MultiResolutionConfig : StructuralValue<MultiResolutionConfig>
    {
      /// <summary>
      /// Stores its arguments without checks. Pooling is kept as given and can be null, which the
      /// generic comparers handle.
      /// </summary>
      public MultiResolutionConfig(bool enabled, int chunkSize, int numGlobalTokens, ChunkPooling pooling)
      {
        Enabled = enabled;
        ChunkSize = chunkSize;
        NumGlobalTokens = numGlobalTokens;
        Pooling = pooling;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public bool Enabled { get; }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int ChunkSize { get; }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int NumGlobalTokens { get; }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public ChunkPooling Pooling { get; }

      /// <summary>
      /// Declaration order decides ordering. Enabled comes first, so every disabled configuration
      /// (false) sorts before any enabled one, and ChunkSize breaks ties after that.
      /// </summary>
      internal override object[] Parts() => new object[] { Enabled, ChunkSize, NumGlobalTokens, Pooling };

      /// <summary>
      /// The doubled braces print literal braces, giving the F# record form, for example "{ Enabled
      /// = True; ChunkSize = 512; ... }".
      /// </summary>
      public override string ToString() => $"{{ Enabled = {Enabled}; ChunkSize = {ChunkSize}; NumGlobalTokens = {NumGlobalTokens}; Pooling = {Pooling} }}";
    }

    // ---------------------------------------------------------------------
    // Inference choices
    // ---------------------------------------------------------------------

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class DraftSource : StructuralUnion<DraftSource>
    {
      public static class Tags
      {
        public const int EarlyExit = 0;
        public const int MtpHead = 1;
        public const int TreeDraft = 2;
        public const int Combined = 3;
        public const int DraftAuto = 4;
      }

      /// <summary>
      /// Indexed by tag in CaseName, so its order must stay aligned with the five Tags constants.
      /// </summary>
      private static readonly string[] names = { "EarlyExit", "MtpHead", "TreeDraft", "Combined", "DraftAuto" };

      /// <summary>
      /// Private, so the five static properties are the only DraftSource values.
      /// </summary>
      private DraftSource(int tag) : base(tag) { }

      internal override string CaseName => names[_tag];

      public static DraftSource EarlyExit { get; } = new DraftSource(Tags.EarlyExit);
      public static DraftSource MtpHead { get; } = new DraftSource(Tags.MtpHead);
      public static DraftSource TreeDraft { get; } = new DraftSource(Tags.TreeDraft);
      public static DraftSource Combined { get; } = new DraftSource(Tags.Combined);
      public static DraftSource DraftAuto { get; } = new DraftSource(Tags.DraftAuto);

      public bool IsEarlyExit => _tag == Tags.EarlyExit;
      public bool IsMtpHead => _tag == Tags.MtpHead;
      public bool IsTreeDraft => _tag == Tags.TreeDraft;
      public bool IsCombined => _tag == Tags.Combined;
      public bool IsDraftAuto => _tag == Tags.DraftAuto;
    }

    // ---------------------------------------------------------------------
    // Offloading
    // ---------------------------------------------------------------------

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class OffloadStrategy : StructuralUnion<OffloadStrategy>
    {
      public static class Tags
      {
        public const int AllGpu = 0;
        public const int LayerOffload = 1;
        public const int FullOffload = 2;
        public const int OptimizerOffload = 3;
        public const int AutoOffload = 4;
        public const int CpuOffload = 5;
      }

      /// <summary>
      /// Six names in tag order; CaseName relies on this alignment with Tags.
      /// </summary>
      private static readonly string[] names = { "AllGpu", "LayerOffload", "FullOffload", "OptimizerOffload", "AutoOffload", "CpuOffload" };

      /// <summary>
      /// Used only by LayerOffload. The five cases without data store 0 here.
      /// </summary>
      internal readonly int _gpuLayers;

      internal OffloadStrategy(int tag, int gpuLayers) : base(tag) { _gpuLayers = gpuLayers; }

      internal override string CaseName => names[_tag];

      /// <summary>
      /// Only LayerOffload adds a field. Example: NewLayerOffload(20) gives Parts [1, 20] and
      /// prints "LayerOffload 20".
      /// </summary>
      internal override object[] Fields() => _tag == Tags.LayerOffload ? new object[] { _gpuLayers } : Array.Empty<object>();

      /// <summary>
      /// Singletons for the five cases without data. LayerOffload values are created per call.
      /// </summary>
      public static OffloadStrategy AllGpu { get; } = new OffloadStrategy(Tags.AllGpu, 0);
      public static OffloadStrategy FullOffload { get; } = new OffloadStrategy(Tags.FullOffload, 0);
      public static OffloadStrategy OptimizerOffload { get; } = new OffloadStrategy(Tags.OptimizerOffload, 0);
      public static OffloadStrategy AutoOffload { get; } = new OffloadStrategy(Tags.AutoOffload, 0);
      public static OffloadStrategy CpuOffload { get; } = new OffloadStrategy(Tags.CpuOffload, 0);

      /// <summary>The first gpuLayers layers stay on the GPU; the rest are offloaded.</summary>
      public static OffloadStrategy NewLayerOffload(int gpuLayers) => new LayerOffload(gpuLayers);

      public bool IsAllGpu => _tag == Tags.AllGpu;
      public bool IsLayerOffload => _tag == Tags.LayerOffload;
      public bool IsFullOffload => _tag == Tags.FullOffload;
      public bool IsOptimizerOffload => _tag == Tags.OptimizerOffload;
      public bool IsAutoOffload => _tag == Tags.AutoOffload;
      public bool IsCpuOffload => _tag == Tags.CpuOffload;

      /// <summary>
      /// Field 0 of case 1 for F# reflection. It returns 0 on every other case.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public int gpuLayers => _gpuLayers;

      [Serializable]
      public sealed class LayerOffload : OffloadStrategy
      {
        internal LayerOffload(int gpuLayers) : base(Tags.LayerOffload, gpuLayers) { }
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class OffloadConfig : StructuralValue<OffloadConfig>
    {
      /// <summary>
      /// The backing fields have names that differ from both the constructor parameters and the
      /// public properties. Parts reads these fields directly.
      /// </summary>
      internal readonly OffloadStrategy strategy;
      internal readonly bool enablePrefetch;
      internal readonly bool enablePinning;
      internal readonly FSharpOption<string> nvmeSwapPath;

      /// <summary>
      /// The prefetch and pinMemory parameters go to enablePrefetch and enablePinning. A null
      /// nvmeSwapPath is F# None.
      /// </summary>
      public OffloadConfig(OffloadStrategy strategy, bool prefetch, bool pinMemory, FSharpOption<string> nvmeSwapPath)
      {
        this.strategy = strategy;
        this.enablePrefetch = prefetch;
        this.enablePinning = pinMemory;
        this.nvmeSwapPath = nvmeSwapPath;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public OffloadStrategy Strategy => strategy;
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public bool Prefetch => enablePrefetch;
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public bool PinMemory => enablePinning;
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public FSharpOption<string> NvmeSwapPath => nvmeSwapPath;

      /// <summary>
      /// Ordered as the properties are declared. Strategy is compared first, so configurations
      /// group by offload case before the flags matter.
      /// </summary>
      internal override object[] Parts() => new object[] { strategy, enablePrefetch, enablePinning, nvmeSwapPath };

      /// <summary>
      /// NvmeSwapPath prints through the option's own ToString, and None (null) prints as empty.
      /// </summary>
      public override string ToString() => $"{{ Strategy = {Strategy}; Prefetch = {Prefetch}; PinMemory = {PinMemory}; NvmeSwapPath = {NvmeSwapPath} }}";
    }

    /// <summary>
    /// The first five presets return the instances stored in StartupCode.Types on each read.
    /// cpuOffload is built once when the class is initialised, and its null path argument is None.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class OffloadConfigs
    {
      public static OffloadConfig allGpu => StartupCode.Types.offloadAllGpu;
      public static OffloadConfig fullOffload => StartupCode.Types.offloadFull;
      public static OffloadConfig fullOffloadPinned => StartupCode.Types.offloadFullPinned;
      public static OffloadConfig optimizerOnly => StartupCode.Types.offloadOptimizerOnly;
      public static OffloadConfig aggressive => StartupCode.Types.offloadAggressive;

      /// <summary>Every layer on the CPU, with prefetch and without pinning (the --offload cpu default).</summary>
      public static OffloadConfig cpuOffload { get; } = new OffloadConfig(OffloadStrategy.CpuOffload, true, false, null);
    }

    // ---------------------------------------------------------------------
    // Parallelism
    // ---------------------------------------------------------------------

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class ParallelismStrategy : StructuralUnion<ParallelismStrategy>
    {
      public static class Tags
      {
        public const int DataParallel = 0;
        public const int TensorParallel = 1;
        public const int PipelineParallel = 2;
        public const int Hybrid = 3;
        public const int AutoParallel = 4;
      }

      private static readonly string[] names = { "DataParallel", "TensorParallel", "PipelineParallel", "Hybrid", "AutoParallel" };

      /// <summary>
      /// Each case uses only its own fields and leaves the rest at 0: TensorParallel uses
      /// _gpuCount, PipelineParallel uses _stages, and Hybrid uses _tensor and _pipeline.
      /// </summary>
      internal readonly int _gpuCount;
      internal readonly int _stages;
      internal readonly int _tensor;
      internal readonly int _pipeline;

      /// <summary>
      /// Internal, so values come only from the two singletons and the three New* factories, which
      /// fill each case's fields and zero the others.
      /// </summary>
      internal ParallelismStrategy(int tag, int gpuCount, int stages, int tensor, int pipeline) : base(tag)
      {
        _gpuCount = gpuCount;
        _stages = stages;
        _tensor = tensor;
        _pipeline = pipeline;
      }

      internal override string CaseName => names[_tag];

      /// <summary>
      /// Selects the fields of the current case, so the zeros in unused fields never reach equality
      /// or hashing. Example: NewHybrid(2, 4) gives Parts [3, 2, 4] and prints "Hybrid (2, 4)".
      /// </summary>
      internal override object[] Fields() =>
        _tag == Tags.TensorParallel ? new object[] { _gpuCount }
        : _tag == Tags.PipelineParallel ? new object[] { _stages }
        : _tag == Tags.Hybrid ? new object[] { _tensor, _pipeline }
        : Array.Empty<object>();

      /// <summary>
      /// Singletons for the two cases without data. The cases with data are allocated per factory
      /// call.
      /// </summary>
      public static ParallelismStrategy DataParallel { get; } = new ParallelismStrategy(Tags.DataParallel, 0, 0, 0, 0);
      public static ParallelismStrategy AutoParallel { get; } = new ParallelismStrategy(Tags.AutoParallel, 0, 0, 0, 0);

      /// <summary>
      /// No argument checks: a GPU count, stage count or split of 0 or less is stored as given.
      /// </summary>
      public static ParallelismStrategy NewTensorParallel(int gpuCount) => new TensorParallel(gpuCount);
      public static ParallelismStrategy NewPipelineParallel(int stages) => new PipelineParallel(stages);
      public static ParallelismStrategy NewHybrid(int tensor, int pipeline) => new Hybrid(tensor, pipeline);

      public bool IsDataParallel => _tag == Tags.DataParallel;
      public bool IsTensorParallel => _tag == Tags.TensorParallel;
      public bool IsPipelineParallel => _tag == Tags.PipelineParallel;
      public bool IsHybrid => _tag == Tags.Hybrid;
      public bool IsAutoParallel => _tag == Tags.AutoParallel;

      /// <summary>
      /// The attribute arguments give case and field index for F# reflection. For example, pipeline
      /// is field 1 of case 3. Reading a property on another case returns 0.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public int gpuCount => _gpuCount;
      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      public int stages => _stages;
      [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
      public int tensor => _tensor;
      [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
      public int pipeline => _pipeline;

      /// <summary>
      /// The nested case classes only forward to the base constructor with their tag, so instances
      /// can also be matched by type.
      /// </summary>
      [Serializable]
      public sealed class TensorParallel : ParallelismStrategy
      {
        internal TensorParallel(int gpuCount) : base(Tags.TensorParallel, gpuCount, 0, 0, 0) { }
      }

      [Serializable]
      public sealed class PipelineParallel : ParallelismStrategy
      {
        internal PipelineParallel(int stages) : base(Tags.PipelineParallel, 0, stages, 0, 0) { }
      }

      [Serializable]
      public sealed class Hybrid : ParallelismStrategy
      {
        internal Hybrid(int tensor, int pipeline) : base(Tags.Hybrid, 0, 0, tensor, pipeline) { }
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class CommBackend : StructuralUnion<CommBackend>
    {
      public static class Tags
      {
        public const int NCCL = 0;
        public const int Gloo = 1;
        public const int AutoComm = 2;
      }

      /// <summary>
      /// Tag-ordered names for CaseName; the order must match Tags.
      /// </summary>
      private static readonly string[] names = { "NCCL", "Gloo", "AutoComm" };

      private CommBackend(int tag) : base(tag) { }

      internal override string CaseName => names[_tag];

      public static CommBackend NCCL { get; } = new CommBackend(Tags.NCCL);
      public static CommBackend Gloo { get; } = new CommBackend(Tags.Gloo);
      public static CommBackend AutoComm { get; } = new CommBackend(Tags.AutoComm);

      public bool IsNCCL => _tag == Tags.NCCL;
      public bool IsGloo => _tag == Tags.Gloo;
      public bool IsAutoComm => _tag == Tags.AutoComm;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ParallelismConfig : StructuralValue<ParallelismConfig>
    {
      /// <summary>
      /// Stores its arguments as given. MicroBatchCount is not checked against the chosen strategy.
      /// </summary>
      public ParallelismConfig(ParallelismStrategy strategy, CommBackend backend, int microBatchCount)
      {
        Strategy = strategy;
        Backend = backend;
        MicroBatchCount = microBatchCount;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public ParallelismStrategy Strategy { get; }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public CommBackend Backend { get; }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int MicroBatchCount { get; }

      /// <summary>
      /// Strategy comes first, then Backend, then MicroBatchCount. For example, every DataParallel
      /// configuration sorts before every TensorParallel one.
      /// </summary>
      internal override object[] Parts() => new object[] { Strategy, Backend, MicroBatchCount };

      public override string ToString() => $"{{ Strategy = {Strategy}; Backend = {Backend}; MicroBatchCount = {MicroBatchCount} }}";
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ParallelismConfigs
    {
      /// <summary>
      /// Each read returns the shared preset held in StartupCode.Types, not a new copy.
      /// </summary>
      public static ParallelismConfig dataParallel => StartupCode.Types.parallelismData;
      public static ParallelismConfig tensorParallel => StartupCode.Types.parallelismTensor;
    }

    // ---------------------------------------------------------------------
    // Training
    // ---------------------------------------------------------------------

    /// <summary>When a periodic action (logging, evaluation, saving) fires.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class TrainInterval : StructuralUnion<TrainInterval>
    {
      public static class Tags
      {
        public const int ByStep = 0;
        public const int ByTime = 1;
      }

      /// <summary>
      /// _n is used by ByStep and _t by ByTime. The other field stays 0 or TimeSpan.Zero and is
      /// left out of Parts.
      /// </summary>
      internal readonly int _n;
      internal readonly TimeSpan _t;

      internal TrainInterval(int tag, int n, TimeSpan t) : base(tag)
      {
        _n = n;
        _t = t;
      }

      internal override string CaseName => _tag == Tags.ByStep ? "ByStep" : "ByTime";

      /// <summary>
      /// Any tag other than ByStep is treated as ByTime. Example: ByStep 100 gives [0, 100] and
      /// ByTime 00:05:00 gives [1, 00:05:00], so every step interval sorts before every time
      /// interval.
      /// </summary>
      internal override object[] Fields() => _tag == Tags.ByStep ? new object[] { _n } : new object[] { _t };

      /// <summary>Every n optimizer steps.</summary>
      public static TrainInterval NewEveryNSteps(int n) => new ByStep(n);

      /// <summary>The case constructor by its case name, as F# reflection (JSON) looks it up.</summary>
      public static TrainInterval NewByStep(int n) => new ByStep(n);

      /// <summary>
      /// Keeps the TimeSpan as given, with no check for zero or negative spans.
      /// </summary>
      public static TrainInterval NewByTime(TimeSpan t) => new ByTime(t);

      public bool IsByStep => _tag == Tags.ByStep;
      public bool IsByTime => _tag == Tags.ByTime;

      /// <summary>
      /// Field 0 of case 0 and field 0 of case 1 for F# reflection. Each returns its default on the
      /// other case.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      public int n => _n;
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public TimeSpan t => _t;

      [Serializable]
      public sealed class ByStep : TrainInterval
      {
        /// <summary>
        /// NewEveryNSteps and NewByStep both end here, so values built either way are equal and
        /// hash alike.
        /// </summary>
        internal ByStep(int n) : base(Tags.ByStep, n, TimeSpan.Zero) { }
      }

      [Serializable]
      public sealed class ByTime : TrainInterval
      {
        internal ByTime(TimeSpan t) : base(Tags.ByTime, 0, t) { }
      }
    }

    /// <summary>Which learning-rate multiplier a parameter gets under differential learning rates.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class ParameterGroup : StructuralUnion<ParameterGroup>
    {
      public static class Tags
      {
        public const int Transferred = 0;
        public const int TransferredNorm = 1;
        public const int WechselInitialized = 2;
        public const int NewLayer = 3;
      }

      /// <summary>
      /// Tag-ordered names read by CaseName; the order must stay in line with Tags.
      /// </summary>
      private static readonly string[] names = { "Transferred", "TransferredNorm", "WechselInitialized", "NewLayer" };

      private ParameterGroup(int tag) : base(tag) { }

      internal override string CaseName => names[_tag];

      public static ParameterGroup Transferred { get; } = new ParameterGroup(Tags.Transferred);
      public static ParameterGroup TransferredNorm { get; } = new ParameterGroup(Tags.TransferredNorm);
      public static ParameterGroup WechselInitialized { get; } = new ParameterGroup(Tags.WechselInitialized);
      public static ParameterGroup NewLayer { get; } = new ParameterGroup(Tags.NewLayer);

      public bool IsTransferred => _tag == Tags.Transferred;
      public bool IsTransferredNorm => _tag == Tags.TransferredNorm;
      public bool IsWechselInitialized => _tag == Tags.WechselInitialized;
      public bool IsNewLayer => _tag == Tags.NewLayer;
    }

    /// <summary>
    /// Learning-rate multipliers per parameter group, and the absolute rates used when weights are
    /// transferred from a donor model.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DifferentialLRConfig : StructuralValue<DifferentialLRConfig>
    {
      /// <summary>
      /// The seven values are stored in declaration order without range checks. Ratios and absolute
      /// rates share the float type, so swapping arguments compiles silently.
      /// </summary>
      public DifferentialLRConfig(float embeddingRatio, float embeddingProjectionRatio, float normRatio, float newLayerRatio, float transferredLR, float additionalLR, float visualLR)
      {
        EmbeddingRatio = embeddingRatio;
        EmbeddingProjectionRatio = embeddingProjectionRatio;
        NormRatio = normRatio;
        NewLayerRatio = newLayerRatio;
        TransferredLR = transferredLR;
        AdditionalLR = additionalLR;
        VisualLR = visualLR;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public float EmbeddingRatio { get; }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public float EmbeddingProjectionRatio { get; }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public float NormRatio { get; }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public float NewLayerRatio { get; }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public float TransferredLR { get; }
      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public float AdditionalLR { get; }
      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public float VisualLR { get; }

      /// <summary>
      /// All seven floats take part in comparison, equality and hashing, in declaration order. The
      /// first differing value, starting with EmbeddingRatio, decides the order.
      /// </summary>
      internal override object[] Parts() => new object[] { EmbeddingRatio, EmbeddingProjectionRatio, NormRatio, NewLayerRatio, TransferredLR, AdditionalLR, VisualLR };

      public override string ToString() =>
        $"{{ EmbeddingRatio = {EmbeddingRatio}; EmbeddingProjectionRatio = {EmbeddingProjectionRatio}; NormRatio = {NormRatio}; NewLayerRatio = {NewLayerRatio}; TransferredLR = {TransferredLR}; AdditionalLR = {AdditionalLR}; VisualLR = {VisualLR} }}";
    }

    /// <summary>Block-wise int8 storage of the AdamW moments: one scale per BlockSize values.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Int8MomentConfig : StructuralValue<Int8MomentConfig>
    {
      /// <summary>
      /// BlockSize and Epsilon are stored unchecked, including zero or negative values.
      /// </summary>
      public Int8MomentConfig(int blockSize, float epsilon)
      {
        BlockSize = blockSize;
        Epsilon = epsilon;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int BlockSize { get; }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public float Epsilon { get; }

      internal override object[] Parts() => new object[] { BlockSize, Epsilon };

      public override string ToString() => $"{{ BlockSize = {BlockSize}; Epsilon = {Epsilon} }}";
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Int8MomentConfigModule
    {
      /// <summary>
      /// Returns the shared instance from StartupCode.Types on each read.
      /// </summary>
      public static Int8MomentConfig defaults => StartupCode.Types.int8MomentDefault;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class OptimizerConfig : StructuralUnion<OptimizerConfig>
    {
      public static class Tags
      {
        public const int AdamW = 0;
        public const int SAM = 1;
        public const int SWA = 2;
        public const int Lookahead = 3;
      }

      private static readonly string[] names = { "AdamW", "SAM", "SWA", "Lookahead" };

      /// <summary>
      /// A single untyped slot for the case parameters. Each nested case class casts it back to its
      /// own parameter type in Item.
      /// </summary>
      internal readonly object _item;

      internal OptimizerConfig(int tag, object item) : base(tag) { _item = item; }

      internal override string CaseName => names[_tag];

      /// <summary>
      /// Every case has exactly one field, so Parts is always [tag, item]. Items of different cases
      /// are never compared, because the tags already differ at index 0.
      /// </summary>
      internal override object[] Fields() => new object[] { _item };

      /// <summary>
      /// Each factory wraps its parameter object in a new case instance. The item is passed in as
      /// given; no copy is made.
      /// </summary>
      public static OptimizerConfig NewAdamW(AdamWParams item) => new AdamW(item);
      public static OptimizerConfig NewSAM(SamParams item) => new SAM(item);
      public static OptimizerConfig NewSWA(SwaParams item) => new SWA(item);
      public static OptimizerConfig NewLookahead(LookaheadParams item) => new Lookahead(item);

      public bool IsAdamW => _tag == Tags.AdamW;
      public bool IsSAM => _tag == Tags.SAM;
      public bool IsSWA => _tag == Tags.SWA;
      public bool IsLookahead => _tag == Tags.Lookahead;

      [Serializable]
      public sealed class AdamW : OptimizerConfig
      {
        internal AdamW(AdamWParams item) : base(Tags.AdamW, item) { }
        /// <summary>
        /// The attribute marks Item as field 0 of case 0 for F# reflection; the other case classes
        /// use their own tag numbers.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public AdamWParams Item => (AdamWParams)_item;
      }

      [Serializable]
      public sealed class SAM : OptimizerConfig
      {
        internal SAM(SamParams item) : base(Tags.SAM, item) { }
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public SamParams Item => (SamParams)_item;
      }

      [Serializable]
      public sealed class SWA : OptimizerConfig
      {
        internal SWA(SwaParams item) : base(Tags.SWA, item) { }
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        public SwaParams Item => (SwaParams)_item;
      }

      [Serializable]
      public sealed class Lookahead : OptimizerConfig
      {
        internal Lookahead(LookaheadParams item) : base(Tags.Lookahead, item) { }
        [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
        public LookaheadParams Item => (LookaheadParams)_item;
      }
    }

    /// <summary>Sharpness-aware minimisation around a base optimizer: neighbourhood radius Rho.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SamParams : StructuralValue<SamParams>
    {
      /// <summary>
      /// BaseOptimizer is itself an OptimizerConfig, so SAM can wrap any case, SAM included.
      /// Comparison, equality and printing recurse through the nesting.
      /// </summary>
      public SamParams(float rho, OptimizerConfig baseOptimizer, bool adaptive)
      {
        Rho = rho;
        BaseOptimizer = baseOptimizer;
        Adaptive = adaptive;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public float Rho { get; }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public OptimizerConfig BaseOptimizer { get; }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public bool Adaptive { get; }

      /// <summary>
      /// Rho is compared before BaseOptimizer. Two SAM setups with different radii therefore order
      /// by radius, whatever optimizers they wrap.
      /// </summary>
      internal override object[] Parts() => new object[] { Rho, BaseOptimizer, Adaptive };

      public override string ToString() => $"{{ Rho = {Rho}; BaseOptimizer = {BaseOptimizer}; Adaptive = {Adaptive} }}";
    }

    /// <summary>How the SWA learning rate moves to its target over the anneal epochs.</summary>
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial struct AnnealStrategy
    {
      public static class Tags
      {
        public const int CosineAnnealing = 0;
        public const int LinearAnnealing = 1;
      }

      /// <summary>
      /// A struct, so it cannot derive from StructuralValue. default(AnnealStrategy) has tag 0 and
      /// therefore reads as CosineAnnealing.
      /// </summary>
      internal readonly int _tag;

      /// <summary>
      /// Private, so besides the two static properties only default(AnnealStrategy) yields a value.
      /// </summary>
      private AnnealStrategy(int tag) { _tag = tag; }

      public int Tag => _tag;

      /// <summary>
      /// Each read builds a new struct value. Being a value type, it needs no shared instance.
      /// </summary>
      public static AnnealStrategy CosineAnnealing => new AnnealStrategy(Tags.CosineAnnealing);
      public static AnnealStrategy LinearAnnealing => new AnnealStrategy(Tags.LinearAnnealing);

      public bool IsCosineAnnealing => _tag == Tags.CosineAnnealing;
      public bool IsLinearAnnealing => _tag == Tags.LinearAnnealing;

      /// <summary>
      /// Any tag other than 0 prints as "LinearAnnealing".
      /// </summary>
      public override string ToString() => _tag == Tags.CosineAnnealing ? "CosineAnnealing" : "LinearAnnealing";
    }

    /// <summary>The Auto case of MixedPrecisionMode, resolved by AutoConfig.resolveMixedPrecision.</summary>
    public partial struct MixedPrecisionMode
    {
      /// <summary>
      /// The attribute ties this property to union case 3 for F# reflection, so the tag passed to
      /// the constructor must stay 3 to match.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      public static MixedPrecisionMode Auto => new MixedPrecisionMode(3);

      /// <summary>
      /// Compares against the literal 3 used in Auto above; the two must change together.
      /// </summary>
      public bool IsAuto => _tag == 3;
    }

    /// <summary>The Auto case of NormType, resolved by AutoConfig.resolveNormType.</summary>
    public partial struct NormType
    {
      /// <summary>
      /// Marks union case 2 for F# reflection. The value 2 here must match both the constructor
      /// argument and the test in IsAuto.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static NormType Auto => new NormType(2);

      public bool IsAuto => _tag == 2;
    }

    // ---------------------------------------------------------------------
    // Batches (tensor holders; compared by reference like the tensors they hold)
    // ---------------------------------------------------------------------

    /// <summary>Token ids and next-token targets, both [batch, seq].</summary>
    public sealed record TrainingBatch(torch.Tensor InputIds, torch.Tensor Targets);

    /// <summary>
    /// Token ids and targets [batch, seq], the stacked images and the mask of image placeholder
    /// positions [batch, seq].
    /// </summary>
    public sealed record MultimodalBatch(torch.Tensor InputIds, torch.Tensor Targets, FSharpOption<torch.Tensor> Images, FSharpOption<torch.Tensor> ImageMask);

    /// <summary>One instruction-tuning example: an image, the prompt tokens and the response tokens.</summary>
    public sealed record InstructSample(torch.Tensor Image, int[] PromptTokens, int[] ResponseTokens);
  }
}
