/*
 * Holds two eight-value settings records, QFormerConfig and PerceiverConfig, and the
 * VisionBridgeConfig union, whose three case types each wrap one payload: a
 * VisionProjectionConfig, a QFormerConfig or a PerceiverConfig. Each type supplies its own
 * equality, hashing and ordering. The records order by their first field inline and pass ties,
 * comparer-based comparisons, parameterless equality and hashing to static helpers on Types. The
 * union orders by Tag (0 linear, 1 QFormer, 2 Perceiver) and, on equal tags, by its payload,
 * routing record payloads through their IComparer overloads. Its hash mixes the tag into the
 * payload hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class Types
    {
        public sealed partial class QFormerConfig : IEquatable<QFormerConfig>, IStructuralEquatable, IComparable<QFormerConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The mapping index puts this property at position 3 of the record's fields (0 to 7),
            /// the order F# reflection and %A printing read them in.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public int NumHeads
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this._numHeads;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public int FeedForwardDim
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this._feedForwardDim;
                }
            }

            /// <summary>
            /// Only read back here; the constructor stores any int, including zero or negative
            /// values.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public int VisionInputDim
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this._visionInputDim;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
            public int OutputDim
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this._outputDim;
                }
            }

            /// <summary>
            /// Single-precision value that Equals compares with ==, so its float rules decide
            /// equality.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
            public float Dropout
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this._dropout;
                }
            }

            /// <summary>
            /// Asks the IL trimmer to keep every field and property of the type, since
            /// reflection-based %A printing reads them at run time.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.QFormerConfig))]
            public QFormerConfig(int numQueries, int queryDim, int numLayers, int numHeads, int feedForwardDim, int visionInputDim, int outputDim, float dropout) : base()
            {
                // All eight arguments are stored as given, with no range or consistency checks, in
                // the same order the properties are numbered.
                this._numQueries = numQueries;
                this._queryDim = queryDim;
                this._numLayers = numLayers;
                this._numHeads = numHeads;
                this._feedForwardDim = feedForwardDim;
                this._visionInputDim = visionInputDim;
                this._outputDim = outputDim;
                this._dropout = dropout;
            }

            public override string ToString()
            {
                // Builds the text through F# structured printing with "%+A", a reflection walk
                // over the fields on each call rather than a cached string.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<QFormerConfig, string>, Unit, string, string, QFormerConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by _numQueries (numQueries in the constructor) first. Only on a tie does CompareQFormerConfigRest decide.
            /// </summary>
            public int CompareTo(QFormerConfig obj)
            {
                // Null ordering: an instance sorts after null, and two nulls compare equal.
                if (this != null)
                {
                    if (obj != null)
                    {
                        int result;
                        int thisValue = _numQueries;
                        int thatValue = obj._numQueries;
                        // Yields -1, 0 or 1 without subtracting, so extreme values cannot
                        // overflow. For _numQueries 5 against 3 it gives 1 - 0 = 1.
                        result = ((thisValue > thatValue) ? 1 : 0) - ((thisValue < thatValue) ? 1 : 0);
                        if (result < 0)
                        {
                            return result;
                        }
                        if (result > 0)
                        {
                            return result;
                        }
                        // Reached only when _numQueries is equal on both sides.
                        return Types.CompareQFormerConfigRest(this, obj, null);
                    }

                    // A null obj sorts below any instance, so this instance reports itself as
                    // greater.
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
                // The cast throws InvalidCastException for an object of another type; a null obj
                // passes the cast and ends up returning 1.
                return CompareTo((global::Cyvivex.Types.QFormerConfig)obj);
            }

            /// <summary>
            /// Unlike CompareTo(QFormerConfig), this goes straight to CompareQFormerConfigWithComparer with the caller's
            /// comparer and has no _numQueries shortcut.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                global::Cyvivex.Types.QFormerConfig that;
                // The cast comes before any null test, so an argument of the wrong type throws
                // before anything is compared.
                that = (global::Cyvivex.Types.QFormerConfig)obj;
                if (this != null)
                {
                    if ((global::Cyvivex.Types.QFormerConfig)obj != null)
                    {
                        // The caller's comparer is handed on, so a structural comparer decides
                        // every field, not just the ones after _numQueries.
                        return Types.CompareQFormerConfigWithComparer(comp, this, that, null);
                    }

                    return 1;
                }
                if ((global::Cyvivex.Types.QFormerConfig)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    // Hashing goes to HashQFormerConfig with the caller's comparer; no hash is
                    // cached on the instance.
                    return Types.HashQFormerConfig(comp, this, null);
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // Uses F#'s GenericEqualityComparer as the default, so this gives the same value
                // as GetHashCode(LanguagePrimitives.GenericEqualityComparer).
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(QFormerConfig obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Fields are compared in constructor order and the first mismatch returns
                        // false. The comp argument is never consulted, so every field is compared
                        // with plain ==.
                        if (_numQueries == obj._numQueries)
                        {
                            if (_queryDim == obj._queryDim)
                            {
                                if (_numLayers == obj._numLayers)
                                {
                                    if (_numHeads == obj._numHeads)
                                    {
                                        if (_feedForwardDim == obj._feedForwardDim)
                                        {
                                            if (_visionInputDim == obj._visionInputDim)
                                            {
                                                if (_outputDim == obj._outputDim)
                                                {
                                                    // Float == makes a NaN dropout unequal even to
                                                    // itself, while 0.0f and -0.0f count as equal.
                                                    return _dropout == obj._dropout;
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
                // Reached only for a null this; the result is true only when obj is null too.
                return !((global::Cyvivex.Types.QFormerConfig)obj != null);
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                global::Cyvivex.Types.QFormerConfig self;
                global::Cyvivex.Types.QFormerConfig that;
                self = this;
                // Unlike CompareTo(object), an argument of another type or null yields false
                // through the as-cast instead of throwing.
                that = obj as global::Cyvivex.Types.QFormerConfig;
                if (that != null)
                {
                    return self.Equals(that, comp);
                }
                return false;
            }

            /// <summary>
            /// Delegates to EqualsQFormerConfig with no comparer. The IEqualityComparer overload compares the
            /// fields itself.
            /// </summary>
            public bool Equals(QFormerConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Both sides are known non-null here, so EqualsQFormerConfig never sees a
                        // null record.
                        return Types.EqualsQFormerConfig(this, obj, null);
                    }

                    return false;
                }
                return !((global::Cyvivex.Types.QFormerConfig)obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                global::Cyvivex.Types.QFormerConfig that;
                that = obj as global::Cyvivex.Types.QFormerConfig;
                if (that != null)
                {
                    // Calls the typed overload, so object equality and typed equality agree for
                    // QFormerConfig arguments.
                    return Equals(that);
                }
                return false;
            }
        }

        [global::System.Serializable, global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed partial class PerceiverConfig : IEquatable<PerceiverConfig>, IStructuralEquatable, IComparable<PerceiverConfig>, IComparable, IStructuralComparable
        {
            /// <summary> learnable latent vectors の個数。 </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int numLatents;

            /// <summary> learnable latent vectors の次元数。 </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int latentDim;

            /// <summary> latents から vision tokens を読む cross-attention 層数。 </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int numCrossAttentionLayers;

            /// <summary> latents 同士の self-attention 層数。 </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int numSelfAttentionLayers;

            /// <summary>
            /// Stored by the constructor without range checks; zero or negative values pass
            /// straight through.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int numHeads;

            /// <summary>
            /// Like every other field here it is internal and not readonly, so code in the same
            /// assembly can change it after construction.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int visionInputDim;

            /// <summary>
            /// Compared inline by the IEqualityComparer Equals overload and read through OutputDim.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int outputDim;

            /// <summary>
            /// Float value, so the inline equality check uses float == semantics.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal float dropout;

            /// <summary>
            /// The mapping indices 0 to 7 follow the constructor's parameter order; reflection and
            /// %A printing list the fields in that order.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public int NumLatents
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.numLatents;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public int LatentDim
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.latentDim;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public int NumCrossAttentionLayers
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.numCrossAttentionLayers;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public int NumSelfAttentionLayers
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.numSelfAttentionLayers;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public int NumHeads
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.numHeads;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public int VisionInputDim
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.visionInputDim;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
            public int OutputDim
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.outputDim;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
            public float Dropout
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this.dropout;
                }
            }

            /// <summary>
            /// Keeps all fields and properties through trimming so reflection-based printing can
            /// still read them.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.PerceiverConfig))]
            public PerceiverConfig(int numLatents, int latentDim, int numCrossAttentionLayers, int numSelfAttentionLayers, int numHeads, int visionInputDim, int outputDim, float dropout) : base()
            {
                // No validation: a PerceiverConfig can hold any combination of counts and
                // dimensions, including zeros.
                this.numLatents = numLatents;
                this.latentDim = latentDim;
                this.numCrossAttentionLayers = numCrossAttentionLayers;
                this.numSelfAttentionLayers = numSelfAttentionLayers;
                this.numHeads = numHeads;
                this.visionInputDim = visionInputDim;
                this.outputDim = outputDim;
                this.dropout = dropout;
            }

            public override string ToString()
            {
                // Formats with "%+A" through F# printing, which reflects over the eight fields
                // each time it is called.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PerceiverConfig, string>, Unit, string, string, PerceiverConfig>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by numLatents first with the same -1/0/1 step as QFormerConfig. Ties go to
            /// ComparePerceiverConfigRest.
            /// </summary>
            public int CompareTo(PerceiverConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int result;
                        int thisValue = numLatents;
                        int thatValue = obj.numLatents;
                        // Each comparison gives 1 or 0, so the difference is -1, 0 or 1 and cannot
                        // overflow. For numLatents 8 against 32: 0 - 1 = -1.
                        result = ((thisValue > thatValue) ? 1 : 0) - ((thisValue < thatValue) ? 1 : 0);
                        if (result < 0)
                        {
                            return result;
                        }
                        if (result > 0)
                        {
                            return result;
                        }
                        // Only reached when numLatents matches on both sides; the null third
                        // argument is passed to the helper as is.
                        return Types.ComparePerceiverConfigRest(this, obj, null);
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
                // A non-PerceiverConfig argument makes this cast throw InvalidCastException; null
                // goes through and compares as smaller.
                return CompareTo((global::Cyvivex.Types.PerceiverConfig)obj);
            }

            /// <summary>
            /// Goes straight to ComparePerceiverConfigWithComparer with the caller's comparer and has no numLatents shortcut.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                global::Cyvivex.Types.PerceiverConfig that;
                // The cast is done first, so a wrong-typed argument throws even though the null
                // checks come later.
                that = (global::Cyvivex.Types.PerceiverConfig)obj;
                if (this != null)
                {
                    if ((global::Cyvivex.Types.PerceiverConfig)obj != null)
                    {
                        // With this overload the ordering, numLatents included, is decided by
                        // ComparePerceiverConfigWithComparer using the supplied comparer.
                        return Types.ComparePerceiverConfigWithComparer(comp, this, that, null);
                    }

                    return 1;
                }
                if ((global::Cyvivex.Types.PerceiverConfig)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    // The comparer is passed into HashPerceiverConfig along with this instance and
                    // a null third argument.
                    return Types.HashPerceiverConfig(comp, this, null);
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // Parameterless hashing fixes the comparer to GenericEqualityComparer.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(PerceiverConfig obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Eight fields are checked in declaration order with early exit on the
                        // first mismatch; comp plays no part in the result.
                        if (numLatents == obj.numLatents)
                        {
                            if (latentDim == obj.latentDim)
                            {
                                if (numCrossAttentionLayers == obj.numCrossAttentionLayers)
                                {
                                    if (numSelfAttentionLayers == obj.numSelfAttentionLayers)
                                    {
                                        if (numHeads == obj.numHeads)
                                        {
                                            if (visionInputDim == obj.visionInputDim)
                                            {
                                                if (outputDim == obj.outputDim)
                                                {
                                                    // A NaN dropout makes two otherwise identical
                                                    // records unequal under this overload.
                                                    return dropout == obj.dropout;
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
                // Only a null this gets here; it equals only a null obj.
                return !((global::Cyvivex.Types.PerceiverConfig)obj != null);
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                global::Cyvivex.Types.PerceiverConfig self;
                global::Cyvivex.Types.PerceiverConfig that;
                self = this;
                // The as-cast turns a foreign type or null into false rather than an exception.
                that = obj as global::Cyvivex.Types.PerceiverConfig;
                if (that != null)
                {
                    return self.Equals(that, comp);
                }
                return false;
            }

            /// <summary>
            /// Delegates to EqualsPerceiverConfig with no comparer.
            /// </summary>
            public bool Equals(PerceiverConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Both references are non-null at this point, so EqualsPerceiverConfig
                        // always gets two instances.
                        return Types.EqualsPerceiverConfig(this, obj, null);
                    }

                    return false;
                }
                return !((global::Cyvivex.Types.PerceiverConfig)obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                // Routes through the typed Equals, so object and typed equality give the same
                // answer for PerceiverConfig arguments.
                global::Cyvivex.Types.PerceiverConfig that;
                that = obj as global::Cyvivex.Types.PerceiverConfig;
                if (that != null)
                {
                    return Equals(that);
                }
                return false;
            }
        }

        [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}"), global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType), global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto), global::System.Serializable]
        public abstract partial class VisionBridgeConfig : IEquatable<VisionBridgeConfig>, IStructuralEquatable, IComparable<VisionBridgeConfig>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The internal constructor limits subclasses to this assembly, which keeps the union's
            /// cases to those created by the New* factories.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Cyvivex.Types.VisionBridgeConfig))]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal VisionBridgeConfig() : base()
            {
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public static VisionBridgeConfig NewLinearBridge(VisionProjectionConfig item)
            {
                // Wraps item in a new LinearBridge on every call; item is not checked for null.
                return new global::Cyvivex.Types.VisionBridgeConfig.LinearBridge(item);
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsLinearBridge
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    // A plain type test; exactly one of the three Is* properties is true for a
                    // LinearBridge, QFormerBridge or PerceiverBridge instance.
                    return this is global::Cyvivex.Types.VisionBridgeConfig.LinearBridge;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public static VisionBridgeConfig NewQFormerBridge(QFormerConfig item)
            {
                // Builds a QFormerBridge case around the given QFormerConfig without copying or
                // validating it.
                return new global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge(item);
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsQFormerBridge
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this is global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge;
                }
            }

            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public static VisionBridgeConfig NewPerceiverBridge(PerceiverConfig item)
            {
                // Builds a PerceiverBridge case around the given PerceiverConfig; Tag reports it
                // as 2.
                return new global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge(item);
            }

            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsPerceiverBridge
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    return this is global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge;
                }
            }

            /// <summary>
            /// Tag numbers follow the union case indices: 0 LinearBridge, 1 QFormerBridge, 2
            /// PerceiverBridge. Ordering and hashing both rely on it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never), global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public int Tag
            {
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
                get
                {
                    int tag;
                    // Anything that is neither PerceiverBridge nor QFormerBridge falls to 0, the
                    // LinearBridge tag.
                    if (this is global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge)
                    {
                        tag = 2;
                    }
                    else if (this is global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge)
                    {
                        tag = 1;
                    }
                    else
                    {
                        tag = 0;
                    }
                    return tag;
                }
            }

            [global::System.Runtime.CompilerServices.SpecialName, global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal object __DebugDisplay()
            {
                // Called by the DebuggerDisplay attribute, whose nq option drops the quotes from
                // the string this returns.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VisionBridgeConfig, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Uses F# "%+A" printing, so the case name and its payload appear in the text.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<VisionBridgeConfig, string>, Unit, string, string, VisionBridgeConfig>("%+A")).Invoke(this);
            }

            public int CompareTo(VisionBridgeConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Cases order by tag first; payloads are compared only when both sides are
                        // the same case.
                        int thisTag = this.Tag;
                        int thatTag = obj.Tag;
                        if (thisTag == thatTag)
                        {
                            // Record payloads are compared through their IComparer overloads with
                            // GenericComparer, which skips the first-field shortcut of their typed
                            // CompareTo.
                            System.Collections.IComparer comparer = LanguagePrimitives.GenericComparer;
                            if (this is global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge qformerBridge)
                            {
                                return qformerBridge.item.CompareTo(((global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge)obj).item, comparer);
                            }
                            if (this is global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge perceiverBridge)
                            {
                                return perceiverBridge.item.CompareTo(((global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge)obj).item, comparer);
                            }
                            // Any case other than QFormerBridge or PerceiverBridge is treated as
                            // LinearBridge, which matches Tag's fallback to 0.
                            global::Cyvivex.Types.VisionBridgeConfig.LinearBridge linearBridge = (global::Cyvivex.Types.VisionBridgeConfig.LinearBridge)this;
                            // The VisionProjectionConfig payloads are compared with F# generic
                            // comparison, which handles nulls and IComparable types.
                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, linearBridge.item, ((global::Cyvivex.Types.VisionBridgeConfig.LinearBridge)obj).item);
                        }
                        // Tags run 0 to 2, so the result can be -2 to 2, not only -1 to 1.
                        // PerceiverBridge (2) against LinearBridge (0) gives 2.
                        return thisTag - thatTag;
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
                // The cast throws for a non-VisionBridgeConfig argument; null passes through and
                // gives 1.
                return CompareTo((global::Cyvivex.Types.VisionBridgeConfig)obj);
            }

            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                global::Cyvivex.Types.VisionBridgeConfig that;
                // A wrong-typed argument throws here, before the null checks run.
                that = (global::Cyvivex.Types.VisionBridgeConfig)obj;
                if (this != null)
                {
                    if (that != null)
                    {
                        int thisTag = this.Tag;
                        int thatTag = that.Tag;
                        if (thisTag == thatTag)
                        {
                            if (this is global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge qformerBridge)
                            {
                                // Unlike the typed overload, this one passes the caller's comparer
                                // down into the payload comparison.
                                return qformerBridge.item.CompareTo(((global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge)that).item, comp);
                            }
                            if (this is global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge perceiverBridge)
                            {
                                return perceiverBridge.item.CompareTo(((global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge)that).item, comp);
                            }
                            global::Cyvivex.Types.VisionBridgeConfig.LinearBridge linearBridge = (global::Cyvivex.Types.VisionBridgeConfig.LinearBridge)this;
                            // The linear payloads are compared with the caller's comparer rather
                            // than GenericComparer.
                            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, linearBridge.item, ((global::Cyvivex.Types.VisionBridgeConfig.LinearBridge)that).item);
                        }
                        // Same tag difference as the typed overload, so its range is -2 to 2.
                        return thisTag - thatTag;
                    }

                    return 1;
                }
                if (that != null)
                {
                    return -1;
                }
                return 0;
            }

            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int tag;
                    int itemHash;
                    // The tag values match Tag (1 and 2 here, 0 in the fallback) and are worked
                    // into the final hash, so equal payloads in different cases usually hash
                    // differently.
                    if (this is global::Cyvivex.Types.VisionBridgeConfig.QFormerBridge qformerBridge)
                    {
                        tag = 1;
                        itemHash = qformerBridge.item.GetHashCode(comp);
                    }
                    else if (this is global::Cyvivex.Types.VisionBridgeConfig.PerceiverBridge perceiverBridge)
                    {
                        tag = 2;
                        itemHash = perceiverBridge.item.GetHashCode(comp);
                    }
                    else
                    {
                        tag = 0;
                        // The fallback casts to LinearBridge and hashes its VisionProjectionConfig
                        // with F# generic hashing under the given comparer.
                        itemHash = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((global::Cyvivex.Types.VisionBridgeConfig.LinearBridge)this).item);
                    }
                    // With tag 1: (1 << 6) + (1 >> 2) = 64 + 0 = 64; tag 2 adds 128 and tag 0 adds
                    // 0. The sum runs unchecked, so overflow wraps instead of throwing.
                    return -1640531527 + (itemHash + ((tag << 6) + (tag >> 2)));
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // Default hashing uses GenericEqualityComparer, the same comparer the records'
                // parameterless GetHashCode uses.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }
    }
}
