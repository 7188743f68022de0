/*
 * Defines three value types that describe a donor model. ModelRef is identified by a Path and a
 * Label string. LayerFilter is a closed choice of AllLayers, NonEmbedding, or Custom carrying a
 * list of strings. DonorSpec bundles a model, an optional baseline model, a float weight and a
 * layer filter. Each type supplies value equality, hashing and ordering, so instances can be
 * compared, hashed and sorted by content. LayerFilter decides by case tag first and only then by
 * the Custom list. DonorSpec orders by its four fields in declaration order and hands the nested
 * comparisons to ModelRef and LayerFilter.
 */
namespace Cyvivex;

/// <summary>Core value types.</summary>
public static partial class Types
{
    /// <summary>Reference to a model.</summary>
    public sealed partial class ModelRef : System.IEquatable<ModelRef>, System.Collections.IStructuralEquatable, System.IComparable<ModelRef>, System.IComparable, System.Collections.IStructuralComparable
    {
        /// <summary><c>hash comp obj</c> 関数の C# 実装です。</summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                var _ = 0;
                // Each hash step adds the fixed constant, the field's hash, and the running value
                // shifted left 6 plus shifted right 2. The first step starts from 0, so it reduces
                // to the constant plus the hash of Label, and a null field contributes 0. unchecked
                // lets the sum wrap instead of throwing in a checked context.
                _ = unchecked(-1640531527 + ((this.Label == null ? 0 : (this.Label).GetHashCode()) + ((_ << 6) + (_ >> 2))));
                // Path is mixed in after Label, so the order matters: swapping the two steps gives a
                // different hash for the same value. The result only has to agree with Equals,
                // which compares the same two strings. comp is not used for either field.
                _ = unchecked(-1640531527 + ((this.Path == null ? 0 : (this.Path).GetHashCode()) + ((_ << 6) + (_ >> 2))));
                return _;
            }
            return 0;
        }

        /// <summary><c>hash this</c> 関数の C# 実装です。</summary>
        public override sealed int GetHashCode()
        {
            // Delegates to the comparer overload using the F# generic equality comparer. That
            // overload never reads its comparer, so this gives the same number as GetHashCode with
            // any comparer, and it stays consistent with both Equals forms.
            return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary><c>eq this obj comp</c> 関数の C# 実装です。</summary>
        public bool Equals(ModelRef obj, System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Ordinal, case-sensitive comparison of Path and then Label, where null equals
                    // only null. This stays consistent with GetHashCode, which hashes the same two
                    // fields.
                    if (string.Equals(this.Path, obj.Path))
                    {
                        return string.Equals(this.Label, obj.Label);
                    }
                    return false;
                }
                return false;
            }
            // Reached only when this is null. The result is then true exactly when obj is also
            // null, so two nulls count as equal and null never equals an instance.
            return !(obj != null);
        }

        /// <summary><c>eq this obj comp</c> 関数の C# 実装です。</summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            var _this = this;
            // A non-ModelRef argument becomes null through the as conversion, so comparing with an
            // object of any other type returns false rather than throwing. The typed overload
            // receives comp but does not use it.
            return _this.Equals(obj as ModelRef, comp);
        }

        /// <summary><c>eq this obj</c> 関数の C# 実装です。</summary>
        public bool Equals(ModelRef obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Uses the same ordinal Path-then-Label test as the comparer overload, so the
                    // two Equals forms agree on every pair. Any change to the compared fields must
                    // also be made there and in GetHashCode.
                    if (string.Equals(this.Path, obj.Path))
                    {
                        return string.Equals(this.Label, obj.Label);
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        /// <summary><c>eq this obj</c> 関数の C# 実装です。</summary>
        public override sealed bool Equals(object obj)
        {
            // Routes object equality through the typed overload. An argument of another type turns
            // into null and yields false.
            return Equals(obj as ModelRef);
        }
    }

    /// <summary>Selects the layers a donor applies to.</summary>
    [System.Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class LayerFilter : System.IEquatable<LayerFilter>, System.Collections.IStructuralEquatable, System.IComparable<LayerFilter>, System.IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// The single shared AllLayers instance, created once when the type is initialised. Every
        /// read of the AllLayers property returns this object, so two values obtained that way are
        /// also reference-equal.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly LayerFilter _unique_AllLayers = new _AllLayers();

        /// <summary>
        /// The single shared NonEmbedding instance, handed out by the NonEmbedding property in the
        /// same way as the AllLayers one above.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly LayerFilter _unique_NonEmbedding = new _NonEmbedding();

        /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
        [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerFilter))]
        [System.Diagnostics.DebuggerNonUserCode]
        internal LayerFilter()
        {
        }

        /// <summary>Creates the AllLayers case value.</summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static LayerFilter AllLayers
        {
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // Returns the cached instance instead of allocating one, so repeated reads are
                // cheap and identical.
                return _unique_AllLayers;
            }
        }

        /// <summary>Returns whether the value matches the AllLayers case.</summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsAllLayers
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // A type test against the nested case class, so it holds for any _AllLayers
                // instance, not only the cached one.
                return this is _AllLayers;
            }
        }

        /// <summary>Creates the NonEmbedding case value.</summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public static LayerFilter NonEmbedding
        {
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // Returns the cached NonEmbedding instance; no allocation happens per read.
                return _unique_NonEmbedding;
            }
        }

        /// <summary>Returns whether the value matches the NonEmbedding case.</summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsNonEmbedding
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this is _NonEmbedding;
            }
        }

        /// <summary><c>Custom</c> 関数の C# 実装です。</summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
        [System.Diagnostics.DebuggerNonUserCode]
        public static LayerFilter NewCustom(Microsoft.FSharp.Collections.FSharpList<string> _include)
        {
            // Builds a new Custom on every call, with no caching and no check of the list. A null
            // or empty list is stored as given. Two calls with equal lists give distinct objects
            // that still compare and test equal by content.
            return new Custom(_include);
        }

        /// <summary>Returns whether the value matches the Custom case.</summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsCustom
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this is Custom;
            }
        }

        /// <summary>Returns the DU case tag.</summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // Maps each case to its position: Custom is 2, NonEmbedding is 1, and anything
                // else, which is AllLayers, is 0. CompareTo, Equals and GetHashCode repeat this
                // same mapping inline, so renumbering a case means changing every copy.
                return this is Custom ? 2 : this is _NonEmbedding ? 1 : 0;
            }
        }

        /// <summary><c>__DebugDisplay</c> 関数の C# 実装です。</summary>
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Debugger text comes from F# structured "%A" formatting of this value, which shows
            // the case name and any payload.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<LayerFilter, string>, Microsoft.FSharp.Core.Unit, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary><c>ToString</c> 関数の C# 実装です。</summary>
        public override string ToString()
        {
            // Uses F# "%+A" structured formatting, so the text names the case and, for Custom,
            // lists its strings.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<LayerFilter, string>, Microsoft.FSharp.Core.Unit, string, string, LayerFilter>("%+A")).Invoke(this);
        }

        /// <summary><c>compare this obj</c> 関数の C# 実装です。</summary>
        public int CompareTo(LayerFilter obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // The case tags are compared first. Different cases order by the difference of
                    // their tags. For example, AllLayers against Custom gives 0 - 2 = -2. So
                    // AllLayers < NonEmbedding < Custom whatever the list contents are.
                    var _ = this is Custom ? 2 : this is _NonEmbedding ? 1 : 0;
                    var _2 = obj is Custom ? 2 : obj is _NonEmbedding ? 1 : 0;
                    if (_ == _2)
                    {
                        if (this is Custom c)
                        {
                            var anon = (Custom)(object)obj;
                            // Within Custom, the include lists decide the order, compared element
                            // by element with the F# generic comparer. A shorter list that is a
                            // prefix of a longer one sorts first.
                            return c._include.CompareTo(anon._include, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                        }
                        // Two AllLayers or two NonEmbedding values carry no payload, so they
                        // compare as equal.
                        return 0;
                    }
                    return _ - _2;
                }
                // Any non-null value sorts after null. The branch below gives the mirror case, -1,
                // when only obj is non-null.
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary><c>compare this obj</c> 関数の C# 実装です。</summary>
        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for an object that is not a LayerFilter. A null
            // argument passes through and gives 1.
            return CompareTo((LayerFilter)obj);
        }

        /// <summary><c>compare this obj comp</c> 関数の C# 実装です。</summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            // Runs the same tag-then-list algorithm as the typed CompareTo, but threads the
            // supplied comp into the Custom list comparison instead of the default generic
            // comparer. The cast at the start throws for an argument of another type.
            LayerFilter _this = (LayerFilter)obj;
            if (this != null)
            {
                if ((LayerFilter)obj != null)
                {
                    var _ = this is Custom ? 2 : this is _NonEmbedding ? 1 : 0;
                    var _2 = _this is Custom ? 2 : _this is _NonEmbedding ? 1 : 0;
                    if (_ == _2)
                    {
                        if (this is Custom c)
                        {
                            var anon = (Custom)(object)_this;
                            // Here comp alone decides the order of the two lists' elements.
                            return c._include.CompareTo(anon._include, comp);
                        }
                        return 0;
                    }
                    return _ - _2;
                }
                return 1;
            }
            if ((LayerFilter)obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary><c>hash this comp</c> 関数の C# 実装です。</summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                int _ = 0;
                // Only Custom mixes a payload into the hash. Trace: _ is 2, so (2 << 6) + (2 >> 2)
                // = 128 + 0, and the hash is -1640531527 + 128 + listHash, which is -1640531399 +
                // listHash. The unchecked sum wraps on overflow.
                if (this is Custom c)
                {
                    _ = 2;
                    return unchecked(-1640531527 + (c._include.GetHashCode(comp) + ((_ << 6) + (_ >> 2))));
                }
                // Here this is never Custom, so the expression yields the bare tag: 1 for
                // NonEmbedding and 0 for AllLayers. All values of a payload-free case therefore
                // share one hash, which matches Equals treating them as equal.
                return this is Custom ? 2 : this is _NonEmbedding ? 1 : 0;
            }
            return 0;
        }

        /// <summary><c>hash this</c> 関数の C# 実装です。</summary>
        public override sealed int GetHashCode()
        {
            // The default hash passes the F# generic equality comparer to the list hash. It
            // therefore matches the comparer overload whenever that same comparer is supplied.
            return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary><c>eq this obj comp</c> 関数の C# 実装です。</summary>
        public bool Equals(LayerFilter obj, System.Collections.IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Equality first requires matching case tags. Payload-free cases with the same
                    // tag are equal, and different tags are never equal.
                    var _ = this is Custom ? 2 : this is _NonEmbedding ? 1 : 0;
                    var _2 = obj is Custom ? 2 : obj is _NonEmbedding ? 1 : 0;
                    if (_ == _2)
                    {
                        if (this is Custom c)
                        {
                            var anon = (Custom)(object)obj;
                            // Custom payloads are compared through comp, so a caller-supplied
                            // equality decides whether two string lists match.
                            return c._include.Equals(anon._include, comp);
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        /// <summary><c>eq this obj comp</c> 関数の C# 実装です。</summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            var _this = this;
            // The as conversion turns an argument of another type into null, which makes the typed
            // overload return false.
            return _this.Equals(obj as LayerFilter, comp);
        }

        /// <summary><c>eq this obj</c> 関数の C# 実装です。</summary>
        public bool Equals(LayerFilter obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    var _ = this is Custom ? 2 : this is _NonEmbedding ? 1 : 0;
                    var _2 = obj is Custom ? 2 : obj is _NonEmbedding ? 1 : 0;
                    if (_ == _2)
                    {
                        if (this is Custom c)
                        {
                            var anon = (Custom)(object)obj;
                            // Without a comparer, the lists use F# structural equality. They must
                            // have the same length and hold equal strings in the same order.
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Collections.FSharpList<string>>(c._include, anon._include);
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        /// <summary><c>eq this obj</c> 関数の C# 実装です。</summary>
        public override sealed bool Equals(object obj)
        {
            // Object equality goes through the typed overload; a non-LayerFilter argument becomes
            // null and yields false.
            return Equals(obj as LayerFilter);
        }

        /// <summary>Union case AllLayers.</summary>
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxy(typeof(_AllLayersDebugTypeProxy))]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _AllLayers : LayerFilter
        {
            /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerFilter))]
            [System.Diagnostics.DebuggerNonUserCode]
            internal _AllLayers() : base()
            {
            }
        }

        /// <summary>Union case NonEmbedding.</summary>
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxy(typeof(_NonEmbeddingDebugTypeProxy))]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _NonEmbedding : LayerFilter
        {
            /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerFilter))]
            [System.Diagnostics.DebuggerNonUserCode]
            internal _NonEmbedding() : base()
            {
            }
        }

        /// <summary>Union case Custom.</summary>
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxy(typeof(CustomDebugTypeProxy))]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Custom : LayerFilter
        {
            /// <summary>Backing field for the union case payload.</summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly Microsoft.FSharp.Collections.FSharpList<string> _include;

            /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerFilter))]
            [System.Diagnostics.DebuggerNonUserCode]
            internal Custom(Microsoft.FSharp.Collections.FSharpList<string> _include) : base()
            {
                // Keeps the given list reference without copying it. F# lists are immutable, so
                // sharing the reference cannot change this value later.
                this._include = _include;
            }

            /// <summary>Gets the include field of the Custom case.</summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public Microsoft.FSharp.Collections.FSharpList<string> include
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return _include;
                }
            }
        }

        /// <summary>Debug type proxy for the AllLayers union case.</summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class _AllLayersDebugTypeProxy
        {
            /// <summary>
            /// The debugger shows this proxy's members instead of the case object. This field is
            /// hidden and the proxy has no other members, so an AllLayers value shows nothing to
            /// expand.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal _AllLayers _obj;

            /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerFilter))]
            [System.Diagnostics.DebuggerNonUserCode]
            public _AllLayersDebugTypeProxy(_AllLayers obj)
            {
                _obj = obj;
            }
        }

        /// <summary>Debug type proxy for the NonEmbedding union case.</summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class _NonEmbeddingDebugTypeProxy
        {
            /// <summary>
            /// Hidden field for the wrapped case, which has no payload to display.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal _NonEmbedding _obj;

            /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerFilter))]
            [System.Diagnostics.DebuggerNonUserCode]
            public _NonEmbeddingDebugTypeProxy(_NonEmbedding obj)
            {
                _obj = obj;
            }
        }

        /// <summary>Debug type proxy for the Custom union case.</summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class CustomDebugTypeProxy
        {
            /// <summary>
            /// The wrapped Custom value, hidden so that only the include property below is
            /// displayed.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Custom _obj;

            /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(LayerFilter))]
            [System.Diagnostics.DebuggerNonUserCode]
            public CustomDebugTypeProxy(Custom obj)
            {
                _obj = obj;
            }

            /// <summary>Gets the include field of the Custom case.</summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public Microsoft.FSharp.Collections.FSharpList<string> include
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    // Reads the payload straight from the wrapped case, so the debugger shows the
                    // same list the value holds.
                    return _obj._include;
                }
            }
        }
    }

    /// <summary>Donor model with an optional baseline, a weight and a layer filter.</summary>
    [System.Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed partial class DonorSpec : System.IEquatable<DonorSpec>, System.Collections.IStructuralEquatable, System.IComparable<DonorSpec>, System.IComparable, System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Key fields of the record. Only the constructor in this file assigns them.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal ModelRef _model;

        /// <summary>
        /// Optional baseline model. In CompareTo, None sorts before any Some, and two Some values
        /// compare their ModelRefs.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal Microsoft.FSharp.Core.FSharpOption<ModelRef> _baseLine;

        /// <summary>
        /// Third ordering key, compared numerically.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal float _weight;

        /// <summary>
        /// Fourth and last ordering key; it is consulted only when the other three tie.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal LayerFilter _layerFilter;

        /// <summary>Gets the Model field.</summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public ModelRef Model
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return _model;
            }
        }

        /// <summary>Gets the BaseLine field.</summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public Microsoft.FSharp.Core.FSharpOption<ModelRef> BaseLine
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return _baseLine;
            }
        }

        /// <summary>Gets the Weight field.</summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public float Weight
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return _weight;
            }
        }

        /// <summary>Gets the LayerFilter field.</summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public LayerFilter LayerFilter
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return _layerFilter;
            }
        }

        /// <summary><c>.ctor</c> 関数の C# 実装です。</summary>
        [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DonorSpec))]
        public DonorSpec(ModelRef model, Microsoft.FSharp.Core.FSharpOption<ModelRef> baseLine, float weight, LayerFilter layerFilter)
        {
            // Stores the arguments as given with no null or range check. A null model or filter,
            // and any float weight, negative values included, are accepted.
            _model = model;
            _baseLine = baseLine;
            _weight = weight;
            _layerFilter = layerFilter;
        }

        /// <summary><c>ToString</c> 関数の C# 実装です。</summary>
        public override string ToString()
        {
            // Uses F# "%+A" structured formatting, which prints the record's field names with
            // their values.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<DonorSpec, string>, Microsoft.FSharp.Core.Unit, string, string, DonorSpec>("%+A")).Invoke(this);
        }

        /// <summary><c>compare this obj</c> 関数の C# 実装です。</summary>
        public int CompareTo(DonorSpec obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // The order is lexicographic over Model, BaseLine, Weight and LayerFilter, and
                    // the first nonzero result is returned at once. Model comes first and is
                    // decided by ModelRef's own comparer overload. That call is made on this
                    // side's Model, so this Model must be non-null here.
                    int num = this._model.CompareTo(obj._model, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                    if (num < 0)
                    {
                        return num;
                    }
                    if (num > 0)
                    {
                        return num;
                    }
                    // BaseLine is the second key. F# option comparison puts None before Some and
                    // otherwise compares the wrapped ModelRefs.
                    int num2 = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer.Compare(this._baseLine, obj._baseLine);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    if (num2 > 0)
                    {
                        return num2;
                    }
                    // Weight is the third key. For example, with the same model and baseline,
                    // weights 0.5 and 1.0 give a negative result here, and the layer filter is
                    // never examined.
                    int num3 = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer.Compare(this._weight, obj._weight);
                    if (num3 < 0)
                    {
                        return num3;
                    }
                    if (num3 > 0)
                    {
                        return num3;
                    }
                    // The layer filter decides only when the first three keys tie, using
                    // LayerFilter's tag-then-list order. It is called on this side's filter, so
                    // that filter must be non-null.
                    return this._layerFilter.CompareTo(obj._layerFilter, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
                }
                // A non-null spec sorts after null; when only obj is non-null, the result is -1
                // instead.
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary><c>compare this obj</c> 関数の C# 実装です。</summary>
        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for an object of another type; null passes
            // through and gives 1.
            return CompareTo((DonorSpec)obj);
        }

        /// <summary><c>compare this obj comp</c> 関数の C# 実装です。</summary>
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            // Uses the same four-key order as the typed CompareTo, but comp flows into every field
            // comparison, including the nested ModelRef and LayerFilter ones. A caller-supplied
            // comparer therefore governs the whole structure. The cast here throws for an argument
            // of another type.
            DonorSpec _this = (DonorSpec)obj;
            if (this != null)
            {
                if ((DonorSpec)obj != null)
                {
                    int num = this._model.CompareTo(_this._model, comp);
                    if (num < 0)
                    {
                        return num;
                    }
                    if (num > 0)
                    {
                        return num;
                    }
                    // BaseLine is compared through comp as well. None still sorts before Some
                    // under F# generic comparison.
                    int num2 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<ModelRef>>(comp, this._baseLine, _this._baseLine);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    if (num2 > 0)
                    {
                        return num2;
                    }
                    // Weight goes through comp too, so a custom comparer can change how the floats
                    // order.
                    int num3 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, this._weight, _this._weight);
                    if (num3 < 0)
                    {
                        return num3;
                    }
                    if (num3 > 0)
                    {
                        return num3;
                    }
                    // The last key passes comp down to LayerFilter, where it reaches the Custom
                    // list elements.
                    return this._layerFilter.CompareTo(_this._layerFilter, comp);
                }
                return 1;
            }
            if ((DonorSpec)obj != null)
            {
                return -1;
            }
            return 0;
        }
    }
}
