/*
 * Holds the result of one dataset check: total, valid and invalid line counts plus per-pattern
 * counts, exposed through read-only properties. The dataset checks in DataValidation create it
 * through the constructor. Equality and hashing cover all four values.
 */
namespace Cyvivex
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    
    public static partial class DataValidation
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class DatasetStats : IEquatable<DatasetStats>, IStructuralEquatable
        {
            internal int totalLines;
            
            internal int validLines;
            
            internal int invalidLines;
            
            internal IReadOnlyDictionary<string, int> patternCounts;
            
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int TotalLines {
                get {
                    return totalLines;
                }
            }
            
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int ValidLines {
                get {
                    return validLines;
                }
            }
            
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public int InvalidLines {
                get {
                    return invalidLines;
                }
            }
            
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public IReadOnlyDictionary<string, int> PatternCounts {
                get {
                    return patternCounts;
                }
            }
            
            /// <summary>
            /// Stores the given dictionary reference without copying it and checks nothing, so
            /// counts that don't add up are kept exactly as given.
            /// </summary>
            public DatasetStats(int totalLines, int validLines, int invalidLines, IReadOnlyDictionary<string, int> patternCounts) {
                this.totalLines = totalLines;
                this.validLines = validLines;
                this.invalidLines = invalidLines;
                this.patternCounts = patternCounts;
            }
            
            /// <summary>
            /// Uses the F# "%+A" structural printer, which prints field names with their values.
            /// </summary>
            public override string ToString() {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetStats, string>>(new PrintfFormat<FSharpFunc<DatasetStats, string>, Microsoft.FSharp.Core.Unit, string, string, DatasetStats>("%+A")).Invoke(this);
            }
            
            /// <summary>
            /// Mixes the fields in reverse order, patternCounts first and totalLines last. Each
            /// step adds a constant and the previous hash shifted left by 6 and right by 2. The
            /// dictionary's share comes from comp.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                if (this != null) {
                    int hashValue = 0;
                    hashValue = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IReadOnlyDictionary<string, int>>(comp, this.patternCounts) + ((hashValue << 6) + (hashValue >> 2)));
                    hashValue = -1640531527 + (this.invalidLines + ((hashValue << 6) + (hashValue >> 2)));
                    hashValue = -1640531527 + (this.validLines + ((hashValue << 6) + (hashValue >> 2)));
                    return -1640531527 + (this.totalLines + ((hashValue << 6) + (hashValue >> 2)));
                }
                return 0;
            }
            
            public sealed override int GetHashCode() {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            
            /// <summary>
            /// Compares the three counts first and only reaches the dictionaries when all three
            /// match. patternCounts goes through F# generic equality, which for a Dictionary falls
            /// back to Dictionary's own Equals.
            /// </summary>
            public bool Equals(DatasetStats obj, IEqualityComparer comp) {
                return this == obj ? true : (obj == null ? false : (this.totalLines == obj.totalLines ? (this.validLines == obj.validLines ? (this.invalidLines == obj.invalidLines ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IReadOnlyDictionary<string, int>>(comp, this.patternCounts, obj.patternCounts) : false) : false) : false));
            }
            
            public bool Equals(object obj, IEqualityComparer comp) {
                return !object.ReferenceEquals(obj, null) && obj is DatasetStats ? this.Equals((DatasetStats)obj, comp) : false;
            }
            
            /// <summary>
            /// The same comparison, but with F#'s default equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(DatasetStats obj) {
                return this == obj ? true : (obj == null ? false : (this.totalLines == obj.totalLines ? (this.validLines == obj.validLines ? (this.invalidLines == obj.invalidLines ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IReadOnlyDictionary<string, int>>(this.patternCounts, obj.patternCounts) : false) : false) : false));
            }
            
            public sealed override bool Equals(object obj) {
                return !object.ReferenceEquals(obj, null) && obj is DatasetStats ? this.Equals((DatasetStats)obj) : false;
            }
        }
    }
}
