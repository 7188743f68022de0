/*
 * Checks a requested flash-attention setup against a description of the GPU, and defines records
 * for hardware, attention settings, backend status, benchmark settings and benchmark results.
 * validateConfig takes a HardwareCapability and a FlashAttentionConfig and returns either Ok or an
 * F# list of readable problems, so callers can report several at once. Each record exposes its
 * values through read-only properties and carries value equality, hashing and ordering over its
 * fields; some ordering work is handed to helper methods on the outer class. randomInput builds
 * normally distributed four-dimensional tensors of a chosen shape and element type. Default
 * configurations and the object behind sdpaLock are read from Startup.AttentionConfig.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;

namespace Cyvivex
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class AttentionConfig
    {
        /// <summary>
        /// Checks a flash-attention config against a hardware description and gathers every
        /// mismatch as a message instead of stopping at the first. The hardware checks run only
        /// when cfg.Enabled is true. No CUDA gives one message, and CUDA without Ampere gives
        /// another; the two are exclusive. The BFloat16 check runs regardless of Enabled, so the
        /// result holds zero to two messages, in that order. Ok carries unit when nothing was
        /// found; otherwise Error carries the messages. Neither argument is changed.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpResult<Unit, FSharpList<string>> validateConfig(Cyvivex.AttentionConfig.HardwareCapability hw, Cyvivex.AttentionConfig.FlashAttentionConfig cfg)
        {
            // Mutable buffer for the messages. The order of the Add calls is the order callers see
            // in the Error list.
            List<string> issues = new List<string>();

            if (cfg.Enabled)
            {
                // The architecture check in the else branch is reached only with a CUDA device, so
                // a machine without one never also gets the pre-Ampere message.
                if (!hw.HasCuda)
                {
                    issues.Add("FlashAttention enabled but no CUDA device detected. " + "Flash SDPA requires a CUDA GPU. Falling back to Math kernel.");
                }
                else
                {
                    // Builds a readable GPU label for the message. An F# None is null at runtime,
                    // so the null tests below select the Some cases.
                    if (!hw.IsAmpereOrNewer)
                    {
                        string arg;
                        FSharpOption<Tuple<int, int>> computeCapability = hw.ComputeCapability;
                        FSharpOption<string> deviceName = hw.DeviceName;
                        string label;
                        // The device name is used only together with a compute capability. With a
                        // name but no capability, the label still reads unknown.
                        if (computeCapability != null)
                        {
                            FSharpOption<Tuple<int, int>> computeCapability2 = computeCapability;
                            int minor;
                            int major;
                            if (deviceName != null)
                            {
                                FSharpOption<string> deviceName2 = deviceName;
                                string value = deviceName2.Value;
                                minor = computeCapability2.Value.Item2;
                                major = computeCapability2.Value.Item1;
                                // A device name n with capability (7, 5) gives the label "n (SM
                                // 7.5)".
                                label = $"{value} (SM {major}.{minor})";
                            }
                            else
                            {
                                minor = computeCapability2.Value.Item2;
                                major = computeCapability2.Value.Item1;
                                // Capability (6, 1) with no device name gives "SM 6.1".
                                label = $"SM {major}.{minor}";
                            }
                        }
                        else
                        {
                            // Covers a missing capability whether or not a device name is present.
                            label = "unknown";
                        }

                        arg = label;
                        // The label is spliced into the text. For example, capability (7, 5) alone
                        // yields "GPU SM 7.5 is pre-Ampere (SM < 8.0)" followed by the requirement
                        // sentence.
                        issues.Add("FlashAttention enabled but GPU " + arg + " is pre-Ampere (SM < 8.0). " + "Flash SDPA requires Ampere or newer architecture.");
                    }
                }
            }

            // This check is independent of Enabled: a BFloat16 preference on hardware flagged as
            // lacking it is reported even when flash attention is off. No other dtype triggers
            // this check.
            if (cfg.PreferredDtype == global::TorchSharp.torch.ScalarType.BFloat16 && !hw.SupportsBFloat16)
            {
                issues.Add("bf16 (BFloat16) selected but hardware does not support it natively. " + "Consider using Float16 instead for this GPU.");
            }

            // An empty buffer means every check passed.
            if (issues.Count == 0)
            {
                // Unit is represented by null at runtime, so NewOk(null) is the F# value Ok ().
                return FSharpResult<Unit, FSharpList<string>>.NewOk(null);
            }

            // Copies the buffer into an F# list and keeps insertion order, so a config failing
            // both checks yields the hardware message first and the BFloat16 message second.
            return FSharpResult<Unit, FSharpList<string>>.NewError(SeqModule.ToList<string>(issues));
        }

        /// <summary>
        /// Hands out the object stored in Startup.AttentionConfig.SyncRoot and reads it again on
        /// every access. This member only returns that object and takes no lock itself.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static object sdpaLock
        {
            get
            {
                return Startup.AttentionConfig.SyncRoot;
            }
        }

        /// <summary>
        /// Second half of the default ordering of AttentionBenchmarkResult, called by CompareTo
        /// after latency and peak memory. n is the peak-memory result. CompareTo has already
        /// returned on a negative n, so here n is 0 or 1, and a 1 is passed straight back. On a tie
        /// the method goes on to sequence length, then the flash flag, then the pattern through the
        /// F# generic comparer, then the device string. unitVar is ignored.
        /// </summary>
        internal static int compareBenchmarkResultRest(AttentionBenchmarkResult @this, AttentionBenchmarkResult obj, int n, Unit unitVar)
        {
            if (n > 0)
            {
                return n;
            }

            // The generic comparer is needed only for the pattern step further down.
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            int thisSeq = @this.seqLength;
            int objSeq = obj.seqLength;
            // The (a > b) - (a < b) form yields -1, 0 or 1 without subtracting the values, which
            // could overflow. For example, int.MaxValue minus -1 would wrap to a negative number
            // and reverse the order.
            int num = (thisSeq > objSeq ? 1 : 0) - (thisSeq < objSeq ? 1 : 0);
            if (num < 0)
            {
                return num;
            }

            if (num > 0)
            {
                return num;
            }

            // false sorts before true: false against true gives 0 - 1 = -1, so a run without flash
            // comes first on a tie.
            int num2 = (@this.flashEnabled ? 1 : 0) - (obj.flashEnabled ? 1 : 0);
            if (num2 < 0)
            {
                return num2;
            }

            if (num2 > 0)
            {
                return num2;
            }

            // The pattern is compared by its own structural CompareTo, using the generic comparer
            // read above.
            int num3 = @this.pattern.CompareTo((object)obj.pattern, genericComparer);
            if (num3 < 0)
            {
                return num3;
            }

            if (num3 > 0)
            {
                return num3;
            }

            // Final tie-breaker. Ordinal comparison goes by UTF-16 code units, not culture. A null
            // device sorts before any non-null string, and two nulls are equal.
            return string.CompareOrdinal(@this.device, obj.device);
        }

        /// <summary>
        /// Counterpart of the helper above for the IStructuralComparable path, called once
        /// latencies tie. It redoes peak memory itself and passes comp on to the pattern
        /// comparison. The field order therefore matches CompareTo(AttentionBenchmarkResult): peak
        /// memory, sequence length, flash flag, pattern, device.
        /// </summary>
        internal static int compareBenchmarkResultWith(IComparer comp, AttentionBenchmarkResult @this, AttentionBenchmarkResult objTemp, Unit unitVar)
        {
            long thisPeak = @this.peakMemoryBytes;
            long objPeak = objTemp.peakMemoryBytes;
            // The same three-way idiom on long values. Peak memory of 1024 bytes against 2048
            // gives 0 - 1 = -1.
            int num = (thisPeak > objPeak ? 1 : 0) - (thisPeak < objPeak ? 1 : 0);
            if (num < 0)
            {
                return num;
            }

            if (num > 0)
            {
                return num;
            }

            int thisSeq = @this.seqLength;
            int objSeq = objTemp.seqLength;
            int num2 = (thisSeq > objSeq ? 1 : 0) - (thisSeq < objSeq ? 1 : 0);
            if (num2 < 0)
            {
                return num2;
            }

            if (num2 > 0)
            {
                return num2;
            }

            // As in the default path, a run with flash disabled orders before an otherwise equal
            // run with it enabled.
            int num3 = (@this.flashEnabled ? 1 : 0) - (objTemp.flashEnabled ? 1 : 0);
            if (num3 < 0)
            {
                return num3;
            }

            if (num3 > 0)
            {
                return num3;
            }

            // On this path the caller's comparer, not the F# generic one, reaches the pattern
            // comparison.
            int num4 = @this.pattern.CompareTo((object)objTemp.pattern, comp);
            if (num4 < 0)
            {
                return num4;
            }

            if (num4 > 0)
            {
                return num4;
            }

            // Ordinal device comparison, with null ordering first, the same as in the default
            // path.
            return string.CompareOrdinal(@this.device, objTemp.device);
        }

        /// <summary>
        /// Builds a random tensor for attention benchmarking. The parameters come as batch,
        /// sequence, head dimension, dtype and heads, but the shape is [batch, heads, seq,
        /// headDim]. For example, batch 2, seqLen 128, headDim 64 and heads 8 give [2, 8, 128, 64],
        /// which is 131072 values. Values are drawn from a standard normal distribution on the
        /// target device and then converted to dtype, so a narrow dtype holds rounded samples. No
        /// gradient tracking is requested.
        /// </summary>
        internal static global::TorchSharp.torch.Tensor randomInput(global::TorchSharp.torch.Device device, long batchSize, long seqLen, long headDim, global::TorchSharp.torch.ScalarType dtype, long heads)
        {
            // A null dtype leaves randn on the default element type. The .to call on the next line
            // sets the final type.
            global::TorchSharp.torch.ScalarType? noDtype = null;
            return torch.randn(new long[] { batchSize, heads, seqLen, headDim }, noDtype, device, false, (global::TorchSharp.torch.Generator)null, (string[])null).to(dtype, false, false, false);
        }

        /// <summary>
        /// Record describing what the probed device can do. validateConfig reads HasCuda,
        /// IsAmpereOrNewer, SupportsBFloat16, ComputeCapability and DeviceName. Equality and
        /// hashing cover all six fields. Ordering starts with HasCuda and then calls
        /// compareHardwareCapability.
        /// </summary>
        [Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class HardwareCapability : IEquatable<HardwareCapability>, IStructuralEquatable, IComparable<HardwareCapability>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The backing fields are hidden from the debugger. The read-only properties below show
            /// the same values.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool hasCuda;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool isAmpereOrNewer;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool supportsFlashAttention;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool supportsBFloat16;

            /// <summary>
            /// Some (major, minor), or None (null at runtime) when unknown; validateConfig then
            /// labels the GPU unknown.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<Tuple<int, int>> computeCapability;

            /// <summary>
            /// Optional name. validateConfig puts it in its message only when a compute capability
            /// is also present.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<string> deviceName;

            /// <summary>
            /// The number after Field is this value's position in the record, 0 through 5 here,
            /// matching the constructor's parameter order.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public bool HasCuda
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.hasCuda;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public bool IsAmpereOrNewer
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.isAmpereOrNewer;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public bool SupportsFlashAttention
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.supportsFlashAttention;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public bool SupportsBFloat16
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.supportsBFloat16;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public FSharpOption<Tuple<int, int>> ComputeCapability
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.computeCapability;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public FSharpOption<string> DeviceName
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.deviceName;
                }
            }

            /// <summary>
            /// DynamicDependency keeps this type's fields and properties from being removed when
            /// the application is trimmed, so reflection over them still finds them.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Cyvivex.AttentionConfig.HardwareCapability))]
            public HardwareCapability(bool hasCuda, bool isAmpereOrNewer, bool supportsFlashAttention, bool supportsBFloat16, FSharpOption<Tuple<int, int>> computeCapability, FSharpOption<string> deviceName)
            {
                this.hasCuda = hasCuda;
                this.isAmpereOrNewer = isAmpereOrNewer;
                this.supportsFlashAttention = supportsFlashAttention;
                this.supportsBFloat16 = supportsBFloat16;
                this.computeCapability = computeCapability;
                this.deviceName = deviceName;
            }

            /// <summary>
            /// The %+A format prints the record with field names and values. The other records'
            /// ToString methods work the same way.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HardwareCapability, string>>(new PrintfFormat<FSharpFunc<HardwareCapability, string>, Unit, string, string, HardwareCapability>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by HasCuda first and hands any tie to compareHardwareCapability. A null sorts
            /// before any instance, and two nulls compare equal.
            /// </summary>
            public int CompareTo(HardwareCapability obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // false against true gives -1, so a capability without CUDA sorts before
                        // one with CUDA.
                        int num = (this.hasCuda ? 1 : 0) - (obj.hasCuda ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        return AttentionConfig.compareHardwareCapability(this, obj, null);
                    }

                    // A non-null instance compares greater than a null argument.
                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Uses a direct cast: an object of another type throws InvalidCastException instead of
            /// returning a value, while null passes through to the null rules.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((HardwareCapability)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo. The difference is that comp is forwarded to
            /// compareHardwareCapabilityWith for the fields after HasCuda. The cast throws on a
            /// foreign type just as above.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                HardwareCapability hardwareCapability = (HardwareCapability)obj;
                if (this != null)
                {
                    if ((HardwareCapability)obj != null)
                    {
                        int num = (this.hasCuda ? 1 : 0) - (hardwareCapability.hasCuda ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        return AttentionConfig.compareHardwareCapabilityWith(comp, this, hardwareCapability, null);
                    }

                    return 1;
                }

                if ((HardwareCapability)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Mixes the fields from last to first. Each step adds the field's hash, the running
            /// value shifted left 6 and the running value shifted right 2 to a fixed constant, with
            /// int arithmetic wrapping on overflow. The two option fields are hashed through comp,
            /// and booleans contribute 0 or 1. Starting from 0, the shift terms vanish on the first
            /// step, so it yields the constant plus the name's hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.deviceName) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Tuple<int, int>>>(comp, this.computeCapability) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.supportsBFloat16 ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.supportsFlashAttention ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.isAmpereOrNewer ? 1 : 0) + ((num << 6) + (num >> 2)));
                    return -1640531527 + ((this.hasCuda ? 1 : 0) + ((num << 6) + (num >> 2)));
                }

                return 0;
            }

            /// <summary>
            /// Hashing with the F# generic equality comparer keeps this hash consistent with
            /// Equals, so equal records land in the same dictionary bucket.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares field by field with &amp;&amp;, stopping at the first difference. The
            /// option fields go through comp; the booleans compare directly.
            /// </summary>
            public bool Equals(HardwareCapability obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null && this.hasCuda == obj.hasCuda && this.isAmpereOrNewer == obj.isAmpereOrNewer && this.supportsFlashAttention == obj.supportsFlashAttention && this.supportsBFloat16 == obj.supportsBFloat16 && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Tuple<int, int>>>(comp, this.computeCapability, obj.computeCapability) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.deviceName, obj.deviceName);
                }

                return obj == null;
            }

            /// <summary>
            /// The as cast makes an object of another type, or null, unequal instead of throwing.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                HardwareCapability hardwareCapability = obj as HardwareCapability;
                return hardwareCapability != null && this.Equals(hardwareCapability, comp);
            }

            /// <summary>
            /// Uses the equivalence-relation form of F# generic equality for the two option fields.
            /// None equals None, and Some values compare tuples and strings by value.
            /// </summary>
            public bool Equals(HardwareCapability obj)
            {
                if (this != null)
                {
                    return obj != null && this.hasCuda == obj.hasCuda && this.isAmpereOrNewer == obj.isAmpereOrNewer && this.supportsFlashAttention == obj.supportsFlashAttention && this.supportsBFloat16 == obj.supportsBFloat16 && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Tuple<int, int>>>(this.computeCapability, obj.computeCapability) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.deviceName, obj.deviceName);
                }

                return obj == null;
            }

            /// <summary>
            /// Object-level Equals routes through the typed overload, so both give the same answer
            /// for a HardwareCapability argument.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                HardwareCapability hardwareCapability = obj as HardwareCapability;
                return hardwareCapability != null && this.Equals(hardwareCapability);
            }
        }

        /// <summary>
        /// User choice for scaled dot-product attention: whether flash is on, the preferred element
        /// type, and two flags. validateConfig reads Enabled and PreferredDtype, and
        /// FlashAttentionConfigModule exposes two stock instances. Ordering follows field order:
        /// enabled, dtype, fallbackToMath, logBackendSelection.
        /// </summary>
        [Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class FlashAttentionConfig : IEquatable<FlashAttentionConfig>, IStructuralEquatable, IComparable<FlashAttentionConfig>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool enabled;

            /// <summary>
            /// The element type validateConfig inspects; only BFloat16 is tested against the
            /// hardware.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal global::TorchSharp.torch.ScalarType preferredDtype;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool fallbackToMath;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool logBackendSelection;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public bool Enabled
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.enabled;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public global::TorchSharp.torch.ScalarType PreferredDtype
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.preferredDtype;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public bool FallbackToMath
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.fallbackToMath;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public bool LogBackendSelection
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.logBackendSelection;
                }
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Cyvivex.AttentionConfig.FlashAttentionConfig))]
            public FlashAttentionConfig(bool enabled, global::TorchSharp.torch.ScalarType preferredDtype, bool fallbackToMath, bool logBackendSelection)
            {
                this.enabled = enabled;
                this.preferredDtype = preferredDtype;
                this.fallbackToMath = fallbackToMath;
                this.logBackendSelection = logBackendSelection;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FlashAttentionConfig, string>>(new PrintfFormat<FSharpFunc<FlashAttentionConfig, string>, Unit, string, string, FlashAttentionConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Compares enabled, then dtype, then the two flags, returning at the first difference.
            /// Two configs that differ only in enabled give -1 when this one has enabled false.
            /// </summary>
            public int CompareTo(FlashAttentionConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (this.enabled ? 1 : 0) - (obj.enabled ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        // Dtypes order by the numeric value of the ScalarType enum, not by name or
                        // precision.
                        int thisDtype = (int)this.preferredDtype;
                        int objDtype = (int)obj.preferredDtype;
                        int num2 = (thisDtype > objDtype ? 1 : 0) - (thisDtype < objDtype ? 1 : 0);
                        if (num2 < 0)
                        {
                            return num2;
                        }

                        if (num2 > 0)
                        {
                            return num2;
                        }

                        int num3 = (this.fallbackToMath ? 1 : 0) - (obj.fallbackToMath ? 1 : 0);
                        if (num3 < 0)
                        {
                            return num3;
                        }

                        if (num3 > 0)
                        {
                            return num3;
                        }

                        // The last flag's difference is returned as it is: -1, 0 or 1.
                        return (this.logBackendSelection ? 1 : 0) - (obj.logBackendSelection ? 1 : 0);
                    }

                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((FlashAttentionConfig)obj);
            }

            /// <summary>
            /// Gives the same result as the typed CompareTo. comp is never consulted, since every
            /// field is a boolean or an enum.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                FlashAttentionConfig flashAttentionConfig = (FlashAttentionConfig)obj;
                if (this != null)
                {
                    if ((FlashAttentionConfig)obj != null)
                    {
                        int num = (this.enabled ? 1 : 0) - (flashAttentionConfig.enabled ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        int thisDtype = (int)this.preferredDtype;
                        int objDtype = (int)flashAttentionConfig.preferredDtype;
                        int num2 = (thisDtype > objDtype ? 1 : 0) - (thisDtype < objDtype ? 1 : 0);
                        if (num2 < 0)
                        {
                            return num2;
                        }

                        if (num2 > 0)
                        {
                            return num2;
                        }

                        int num3 = (this.fallbackToMath ? 1 : 0) - (flashAttentionConfig.fallbackToMath ? 1 : 0);
                        if (num3 < 0)
                        {
                            return num3;
                        }

                        if (num3 > 0)
                        {
                            return num3;
                        }

                        return (this.logBackendSelection ? 1 : 0) - (flashAttentionConfig.logBackendSelection ? 1 : 0);
                    }

                    return 1;
                }

                if ((FlashAttentionConfig)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Mixes logBackendSelection, fallbackToMath, the dtype and enabled, in that order,
            /// using the same step as HardwareCapability.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + ((this.logBackendSelection ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.fallbackToMath ? 1 : 0) + ((num << 6) + (num >> 2)));
                    global::TorchSharp.torch.ScalarType scalarType = this.preferredDtype;
                    // The cast keeps the enum's low 8 bits as a signed byte. b << 8 ^ b then
                    // repeats those bits one byte higher: a value of 5 gives 1280 ^ 5 = 1285.
                    sbyte b = (sbyte)((int)scalarType);
                    num = -1640531527 + ((b << 8 ^ b) + ((num << 6) + (num >> 2)));
                    return -1640531527 + ((this.enabled ? 1 : 0) + ((num << 6) + (num >> 2)));
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// comp is not consulted here, because all four fields are booleans or an enum compared
            /// with ==.
            /// </summary>
            public bool Equals(FlashAttentionConfig obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null && this.enabled == obj.enabled && this.preferredDtype == obj.preferredDtype && this.fallbackToMath == obj.fallbackToMath && this.logBackendSelection == obj.logBackendSelection;
                }

                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                FlashAttentionConfig flashAttentionConfig = obj as FlashAttentionConfig;
                return flashAttentionConfig != null && this.Equals(flashAttentionConfig, comp);
            }

            /// <summary>
            /// Same field test as the comparer overload; a null argument is unequal to any
            /// instance.
            /// </summary>
            public bool Equals(FlashAttentionConfig obj)
            {
                if (this != null)
                {
                    return obj != null && this.enabled == obj.enabled && this.preferredDtype == obj.preferredDtype && this.fallbackToMath == obj.fallbackToMath && this.logBackendSelection == obj.logBackendSelection;
                }

                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                FlashAttentionConfig flashAttentionConfig = obj as FlashAttentionConfig;
                return flashAttentionConfig != null && this.Equals(flashAttentionConfig);
            }
        }

        /// <summary>
        /// Snapshot of which SDPA backends are switched on and whether the hardware could run
        /// flash. It holds three booleans, ordered flash, math, hardware. Two statuses that differ
        /// only in FlashEnabled order with the disabled one first.
        /// </summary>
        [Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class SdpaBackendStatus : IEquatable<SdpaBackendStatus>, IStructuralEquatable, IComparable<SdpaBackendStatus>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool flashEnabled;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool mathEnabled;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool hardwareSupportsFlash;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public bool FlashEnabled
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.flashEnabled;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public bool MathEnabled
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.mathEnabled;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public bool HardwareSupportsFlash
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.hardwareSupportsFlash;
                }
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Cyvivex.AttentionConfig.SdpaBackendStatus))]
            public SdpaBackendStatus(bool flashEnabled, bool mathEnabled, bool hardwareSupportsFlash)
            {
                this.flashEnabled = flashEnabled;
                this.mathEnabled = mathEnabled;
                this.hardwareSupportsFlash = hardwareSupportsFlash;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SdpaBackendStatus, string>>(new PrintfFormat<FSharpFunc<SdpaBackendStatus, string>, Unit, string, string, SdpaBackendStatus>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Each boolean difference decides in turn; the hardware flag's difference is returned
            /// directly.
            /// </summary>
            public int CompareTo(SdpaBackendStatus obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = (this.flashEnabled ? 1 : 0) - (obj.flashEnabled ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        int num2 = (this.mathEnabled ? 1 : 0) - (obj.mathEnabled ? 1 : 0);
                        if (num2 < 0)
                        {
                            return num2;
                        }

                        if (num2 > 0)
                        {
                            return num2;
                        }

                        return (this.hardwareSupportsFlash ? 1 : 0) - (obj.hardwareSupportsFlash ? 1 : 0);
                    }

                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((SdpaBackendStatus)obj);
            }

            /// <summary>
            /// Same ordering as the typed overload. comp is unused because all fields are booleans.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                SdpaBackendStatus sdpaBackendStatus = (SdpaBackendStatus)obj;
                if (this != null)
                {
                    if ((SdpaBackendStatus)obj != null)
                    {
                        int num = (this.flashEnabled ? 1 : 0) - (sdpaBackendStatus.flashEnabled ? 1 : 0);
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        int num2 = (this.mathEnabled ? 1 : 0) - (sdpaBackendStatus.mathEnabled ? 1 : 0);
                        if (num2 < 0)
                        {
                            return num2;
                        }

                        if (num2 > 0)
                        {
                            return num2;
                        }

                        return (this.hardwareSupportsFlash ? 1 : 0) - (sdpaBackendStatus.hardwareSupportsFlash ? 1 : 0);
                    }

                    return 1;
                }

                if ((SdpaBackendStatus)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Worked start: with hardwareSupportsFlash true, the first step gives the constant
            /// plus 1, which is -1640531526. The next two steps fold in the shifted previous value
            /// together with mathEnabled and flashEnabled.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + ((this.hardwareSupportsFlash ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.mathEnabled ? 1 : 0) + ((num << 6) + (num >> 2)));
                    return -1640531527 + ((this.flashEnabled ? 1 : 0) + ((num << 6) + (num >> 2)));
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Plain boolean comparisons; comp plays no part.
            /// </summary>
            public bool Equals(SdpaBackendStatus obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null && this.flashEnabled == obj.flashEnabled && this.mathEnabled == obj.mathEnabled && this.hardwareSupportsFlash == obj.hardwareSupportsFlash;
                }

                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                SdpaBackendStatus sdpaBackendStatus = obj as SdpaBackendStatus;
                return sdpaBackendStatus != null && this.Equals(sdpaBackendStatus, comp);
            }

            public bool Equals(SdpaBackendStatus obj)
            {
                if (this != null)
                {
                    return obj != null && this.flashEnabled == obj.flashEnabled && this.mathEnabled == obj.mathEnabled && this.hardwareSupportsFlash == obj.hardwareSupportsFlash;
                }

                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                SdpaBackendStatus sdpaBackendStatus = obj as SdpaBackendStatus;
                return sdpaBackendStatus != null && this.Equals(sdpaBackendStatus);
            }
        }

        /// <summary>
        /// Settings for an attention benchmark: batch size, sequence length, warm-up runs and
        /// measured runs. Stock values come from BenchmarkConfigModule.defaults. Equality and
        /// hashing use all four ints, while ordering is handed to compareBenchmarkConfig or
        /// compareBenchmarkConfigWith.
        /// </summary>
        [Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class BenchmarkConfig : IEquatable<BenchmarkConfig>, IStructuralEquatable, IComparable<BenchmarkConfig>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int batchSize;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int seqLength;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int warmupRuns;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int measureRuns;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public int BatchSize
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.batchSize;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public int SeqLength
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.seqLength;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public int WarmupRuns
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.warmupRuns;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public int MeasureRuns
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.measureRuns;
                }
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Cyvivex.AttentionConfig.BenchmarkConfig))]
            public BenchmarkConfig(int batchSize, int seqLength, int warmupRuns, int measureRuns)
            {
                this.batchSize = batchSize;
                this.seqLength = seqLength;
                this.warmupRuns = warmupRuns;
                this.measureRuns = measureRuns;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BenchmarkConfig, string>>(new PrintfFormat<FSharpFunc<BenchmarkConfig, string>, Unit, string, string, BenchmarkConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Delegates the whole non-null comparison to compareBenchmarkConfig. Nulls follow the
            /// same rules as in the other records.
            /// </summary>
            public int CompareTo(BenchmarkConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return AttentionConfig.compareBenchmarkConfig(this, obj, null);
                    }

                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((BenchmarkConfig)obj);
            }

            /// <summary>
            /// Passes both records to compareBenchmarkConfigWith; comp is not passed along. A
            /// foreign type throws at the cast.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                BenchmarkConfig benchmarkConfig = (BenchmarkConfig)obj;
                if (this != null)
                {
                    if ((BenchmarkConfig)obj != null)
                    {
                        return AttentionConfig.compareBenchmarkConfigWith(this, benchmarkConfig, null);
                    }

                    return 1;
                }

                if ((BenchmarkConfig)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// The ints feed the mix directly, measureRuns first and batchSize last. After the
            /// first step with measureRuns 10, num is the constant plus 10, which is -1640531517.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (this.measureRuns + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.warmupRuns + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.seqLength + ((num << 6) + (num >> 2)));
                    return -1640531527 + (this.batchSize + ((num << 6) + (num >> 2)));
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares all four ints with ==; comp is not consulted.
            /// </summary>
            public bool Equals(BenchmarkConfig obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null && this.batchSize == obj.batchSize && this.seqLength == obj.seqLength && this.warmupRuns == obj.warmupRuns && this.measureRuns == obj.measureRuns;
                }

                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                BenchmarkConfig benchmarkConfig = obj as BenchmarkConfig;
                return benchmarkConfig != null && this.Equals(benchmarkConfig, comp);
            }

            public bool Equals(BenchmarkConfig obj)
            {
                if (this != null)
                {
                    return obj != null && this.batchSize == obj.batchSize && this.seqLength == obj.seqLength && this.warmupRuns == obj.warmupRuns && this.measureRuns == obj.measureRuns;
                }

                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                BenchmarkConfig benchmarkConfig = obj as BenchmarkConfig;
                return benchmarkConfig != null && this.Equals(benchmarkConfig);
            }
        }

        /// <summary>
        /// One benchmark measurement: latency in milliseconds, peak memory in bytes, sequence
        /// length, whether flash was on, the attention pattern and a device string. The default
        /// ordering puts lower latency first, then lower peak memory, then sequence length, flash
        /// flag, pattern and device, so an ascending sort ranks the fastest runs first.
        /// </summary>
        [Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class AttentionBenchmarkResult : IEquatable<AttentionBenchmarkResult>, IStructuralEquatable, IComparable<AttentionBenchmarkResult>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double latencyMs;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long peakMemoryBytes;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int seqLength;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool flashEnabled;

            /// <summary>
            /// Pattern from Types. It is compared, hashed and tested for equality through its own
            /// structural members.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Types.AttentionPattern pattern;

            /// <summary>
            /// May be null; a null device hashes to 0 and sorts before any other value.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string device;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public double LatencyMs
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.latencyMs;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public long PeakMemoryBytes
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.peakMemoryBytes;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public int SeqLength
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.seqLength;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public bool FlashEnabled
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.flashEnabled;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public Types.AttentionPattern Pattern
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.pattern;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public string Device
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.device;
                }
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Cyvivex.AttentionConfig.AttentionBenchmarkResult))]
            public AttentionBenchmarkResult(double latencyMs, long peakMemoryBytes, int seqLength, bool flashEnabled, Types.AttentionPattern pattern, string device)
            {
                this.latencyMs = latencyMs;
                this.peakMemoryBytes = peakMemoryBytes;
                this.seqLength = seqLength;
                this.flashEnabled = flashEnabled;
                this.pattern = pattern;
                this.device = device;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AttentionBenchmarkResult, string>>(new PrintfFormat<FSharpFunc<AttentionBenchmarkResult, string>, Unit, string, string, AttentionBenchmarkResult>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Compares latency and peak memory itself, then hands the rest to
            /// compareBenchmarkResultRest together with the peak result.
            /// </summary>
            public int CompareTo(AttentionBenchmarkResult obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Used only for the NaN fallback on the next line. The helper reads the
                        // generic comparer again for the pattern step.
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        double x = this.latencyMs;
                        double y = obj.latencyMs;
                        // Ordinary latencies settle on one of the first three tests; 1.5 against
                        // 2.0 gives -1. Only when x or y is NaN do all three fail, and then the F#
                        // generic comparer decides.
                        int num = (x < y) ? -1 : ((x > y) ? 1 : ((x == y) ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(genericComparer, x, y)));
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        long thisPeak = this.peakMemoryBytes;
                        long objPeak = obj.peakMemoryBytes;
                        int num2 = (thisPeak > objPeak ? 1 : 0) - (thisPeak < objPeak ? 1 : 0);
                        // Only a negative result returns here. Zero or a positive value is passed
                        // on, and the helper returns a positive one unchanged.
                        if (num2 < 0)
                        {
                            return num2;
                        }

                        // The helper receives num2 so that a larger peak memory still ends the
                        // comparison before any later field is examined.
                        return AttentionConfig.compareBenchmarkResultRest(this, obj, num2, null);
                    }

                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((AttentionBenchmarkResult)obj);
            }

            /// <summary>
            /// Structural path: latency uses comp for the NaN case, then compareBenchmarkResultWith
            /// covers the remaining five fields in the same order as the default path.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                AttentionBenchmarkResult attentionBenchmarkResult = (AttentionBenchmarkResult)obj;
                if (this != null)
                {
                    if ((AttentionBenchmarkResult)obj != null)
                    {
                        double x = this.latencyMs;
                        double y = attentionBenchmarkResult.latencyMs;
                        int num = (x < y) ? -1 : ((x > y) ? 1 : ((x == y) ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, x, y)));
                        if (num < 0)
                        {
                            return num;
                        }

                        if (num > 0)
                        {
                            return num;
                        }

                        return AttentionConfig.compareBenchmarkResultWith(comp, this, attentionBenchmarkResult, null);
                    }

                    return 1;
                }

                if ((AttentionBenchmarkResult)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Mixes device, pattern, flash flag, sequence length, peak memory and latency, in the
            /// reverse of declaration order. Each step is the same one the other records use.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    string deviceValue = this.device;
                    // A null device contributes 0; otherwise the string's own hash is used.
                    int deviceHash = deviceValue == null ? 0 : deviceValue.GetHashCode();
                    num = -1640531527 + (deviceHash + ((num << 6) + (num >> 2)));
                    // The pattern hashes itself with the same comparer, so its contribution
                    // follows the structural rules of Types.AttentionPattern.
                    num = -1640531527 + (this.pattern.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((this.flashEnabled ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.seqLength + ((num << 6) + (num >> 2)));
                    long peak = this.peakMemoryBytes;
                    // Folds the 64-bit peak into 32 bits by XORing the low and high halves. For
                    // example, 4294967297 (2^32 + 1) gives 1 ^ 1 = 0.
                    num = -1640531527 + (((int)peak ^ (int)(peak >> 32)) + ((num << 6) + (num >> 2)));
                    // Latency is hashed through comp, so the chosen comparer decides how NaN and
                    // signed zeros hash.
                    return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.latencyMs) + ((num << 6) + (num >> 2)));
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Latency uses plain == here, so a NaN latency is never equal even to itself on this
            /// path. The single-argument Equals below treats two NaNs as equal. The device is
            /// compared with ordinal string equality.
            /// </summary>
            public bool Equals(AttentionBenchmarkResult obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    return obj != null && this.latencyMs == obj.latencyMs && this.peakMemoryBytes == obj.peakMemoryBytes && this.seqLength == obj.seqLength && this.flashEnabled == obj.flashEnabled && this.pattern.Equals(obj.pattern, comp) && string.Equals(this.device, obj.device);
                }

                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                AttentionBenchmarkResult attentionBenchmarkResult = obj as AttentionBenchmarkResult;
                return attentionBenchmarkResult != null && this.Equals(attentionBenchmarkResult, comp);
            }

            public bool Equals(AttentionBenchmarkResult obj)
            {
                if (this != null)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    double x = this.latencyMs;
                    double y = obj.latencyMs;
                    // x != x is true only for NaN, so two NaN latencies count as equal and Equals
                    // stays reflexive. 0.0 and -0.0 are equal through ==.
                    bool latencyEqual = x == y || (x != x && y != y);
                    return latencyEqual && this.peakMemoryBytes == obj.peakMemoryBytes && this.seqLength == obj.seqLength && this.flashEnabled == obj.flashEnabled && this.pattern.Equals(obj.pattern) && string.Equals(this.device, obj.device);
                }

                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                // A non-matching type or null yields false instead of an exception.
                AttentionBenchmarkResult attentionBenchmarkResult = obj as AttentionBenchmarkResult;
                return attentionBenchmarkResult != null && this.Equals(attentionBenchmarkResult);
            }
        }

        /// <summary>
        /// Holds the stock benchmark settings.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
        public static class BenchmarkConfigModule
        {
            /// <summary>
            /// Reads Startup.AttentionConfig.DefaultBenchmark on each access; the values themselves
            /// are stored there.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
            public static BenchmarkConfig defaults
            {
                get
                {
                    return Startup.AttentionConfig.DefaultBenchmark;
                }
            }
        }

        /// <summary>
        /// Holds the two stock FlashAttentionConfig values.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
        public static class FlashAttentionConfigModule
        {
            /// <summary>
            /// Returns Startup.AttentionConfig.FlashEnabled, so the stock config is the one stored
            /// under that name.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
            public static FlashAttentionConfig defaults
            {
                get
                {
                    return Startup.AttentionConfig.FlashEnabled;
                }
            }

            /// <summary>
            /// Returns Startup.AttentionConfig.FlashDisabled, read on each access like the default
            /// above.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
            public static FlashAttentionConfig disabled
            {
                get
                {
                    return Startup.AttentionConfig.FlashDisabled;
                }
            }
        }
    }
}
