/*
 * Builds and checks a tree of candidate tokens. buildSubtree grows the tree depth first from a
 * callback that yields candidates for a token and depth, sharing one node counter so that maxDepth
 * and maxNodes bound its size. The other functions work on a flat array of nodes in which each
 * node names its parent by index and a negative parent marks a root. The ancestor and path
 * functions read a parent's result while walking forward, so they assume every parent sits before
 * its children. buildVerificationSequence lists the tokens in flat order, computeAncestorSets
 * gives each node its own and its ancestors' indices, and longestAcceptedPath keeps the deepest
 * chain whose tokens match the verified tokens at their parents' positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class TreeSpeculation
    {
        /// <summary>
        /// One node of the candidate tree: its token, its depth, its position in the flat array and
        /// its parent's, and its child nodes. Equality and hashing cover all five values, children
        /// included.
        /// </summary>
        [Serializable]
        public sealed class TreeNode : IEquatable<TreeNode>, System.Collections.IStructuralEquatable, IComparable<TreeNode>, IComparable, System.Collections.IStructuralComparable
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int tokenId;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int depth;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int flatIndex;

            /// <summary>
            /// A negative value marks a node with no parent; computeAncestorSets starts a chain
            /// there and longestAcceptedPath stops its upward walk there.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int parentFlatIndex;

            /// <summary>
            /// Immutable list of child nodes; buildSubtree keeps them in the order the candidates
            /// were returned.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal FSharpList<TreeNode> children;
            public int TokenId { [System.Diagnostics.DebuggerNonUserCode] get { return tokenId; } }
            public int Depth { [System.Diagnostics.DebuggerNonUserCode] get { return depth; } }
            public int FlatIndex { [System.Diagnostics.DebuggerNonUserCode] get { return flatIndex; } }
            public int ParentFlatIndex { [System.Diagnostics.DebuggerNonUserCode] get { return parentFlatIndex; } }
            public FSharpList<TreeNode> Children { [System.Diagnostics.DebuggerNonUserCode] get { return children; } }

            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.AllFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.AllProperties, typeof(Cyvivex.TreeSpeculation.TreeNode))]
            public TreeNode(int tokenId, int depth, int flatIndex, int parentFlatIndex, FSharpList<TreeNode> children)
            {
                this.tokenId = tokenId;
                this.depth = depth;
                this.flatIndex = flatIndex;
                this.parentFlatIndex = parentFlatIndex;
                this.children = children;
            }

            /// <summary>
            /// Renders the node with F#'s %+A structured formatting, which prints the nested
            /// children as well.
            /// </summary>
            public override string ToString() { return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<TreeNode, string>>((Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<TreeNode, string>, Microsoft.FSharp.Core.Unit, string, string>)new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<TreeNode, string>, Microsoft.FSharp.Core.Unit, string, string, TreeNode>("%+A")).Invoke(this); }

            /// <summary>
            /// A null argument sorts below any node. Ties on tokenId are passed on to compareTreeNodeRest.
            /// </summary>
            public int CompareTo(TreeNode obj)
            {
                if (obj == null)
                {
                    return 1;
                }
                // Yields -1, 0 or 1 from two comparisons, so extreme token ids cannot overflow the
                // way a plain subtraction could.
                int result = (tokenId > obj.tokenId ? 1 : 0) - (tokenId < obj.tokenId ? 1 : 0);
                if (result != 0)
                {
                    return result;
                }
                return TreeSpeculation.compareTreeNodeRest(this, obj, null);
            }

            /// <summary>
            /// A non-null argument that is not a TreeNode makes the cast throw
            /// InvalidCastException; a null argument reaches the null check and gives 1.
            /// </summary>
            public int CompareTo(object obj) { return CompareTo((TreeNode)obj); }

            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                TreeNode other = (TreeNode)obj;
                if (other == null)
                {
                    return 1;
                }
                int result = (tokenId > other.tokenId ? 1 : 0) - (tokenId < other.tokenId ? 1 : 0);
                if (result != 0)
                {
                    return result;
                }
                return TreeSpeculation.compareTreeNodeRestWith(comp, this, other, null);
            }

            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int hash = 0;
                // Children are mixed in first and tokenId last, each step shifting the running
                // value. These are the same fields Equals compares, so equal nodes hash alike.
                hash = -1640531527 + (children.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (parentFlatIndex + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (flatIndex + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (depth + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (tokenId + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override sealed int GetHashCode() { return GetHashCode((System.Collections.IEqualityComparer)Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer); }

            /// <summary>
            /// Compares all five fields, the child lists element by element through comp, so two
            /// nodes are equal only if their whole subtrees are.
            /// </summary>
            public bool Equals(TreeNode obj, System.Collections.IEqualityComparer comp)
            {
                if (obj == null)
                {
                    return false;
                }
                return tokenId == obj.tokenId
                    && depth == obj.depth
                    && flatIndex == obj.flatIndex
                    && parentFlatIndex == obj.parentFlatIndex
                    && ((System.Collections.IStructuralEquatable)children).Equals((object)obj.children, comp);
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                TreeNode other = obj as TreeNode;
                if (other != null)
                {
                    return Equals(other, comp);
                }
                return false;
            }

            public bool Equals(TreeNode obj)
            {
                if (obj == null)
                {
                    return false;
                }
                // Same field checks as the comparer overload, with F# generic equality used for
                // the child lists.
                return tokenId == obj.tokenId
                    && depth == obj.depth
                    && flatIndex == obj.flatIndex
                    && parentFlatIndex == obj.parentFlatIndex
                    && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<TreeNode>>(children, obj.children);
            }

            public override sealed bool Equals(object obj)
            {
                TreeNode other = obj as TreeNode;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Each entry holds the node's own index plus its ancestors' indices. Example: parents [-1,
        /// 0, 0, 1] give {0}, {0,1}, {0,2}, {0,1,3}.
        /// </summary>
        public static FSharpSet<int>[] computeAncestorSets(TreeNode[] flatNodes)
        {
            int count = flatNodes.Length;
            // Every slot starts as the same empty set; sets are immutable, so each slot is
            // replaced rather than changed.
            FSharpSet<int>[] ancestors = ArrayModule.Create<FSharpSet<int>>(count, SetModule.Empty<int>());
            for (int i = 0; i < count; i++)
            {
                TreeNode node = flatNodes[i];
                if (node.parentFlatIndex < 0)
                {
                    ancestors[i] = SetModule.Singleton<int>(i);
                }
                else
                {
                    // Reads the parent's set filled earlier in this pass, so the parent must sit
                    // at a lower index; otherwise it still holds the initial empty set. Add
                    // returns a new set and leaves the parent's unchanged.
                    ancestors[i] = ancestors[node.parentFlatIndex].Add(i);
                }
            }
            return ancestors;
        }

        public static int[] extractAcceptedTokens(TreeNode[] flatNodes, int[] verifiedTokens)
        {
            int[] path = extractLongestPath(flatNodes, verifiedTokens);
            // The first path entry is dropped, so only the nodes after it contribute their tokens.
            int[] accepted = ArrayModule.Skip<int>(1, path);
            return accepted.Select(index => flatNodes[index].tokenId).ToArray();
        }

        public static int[] buildVerificationSequence(TreeNode[] flatNodes)
        {
            if (flatNodes == null) { throw new ArgumentNullException("array"); }
            // One token per node in flat order, so position i of the sequence belongs to node i;
            // longestAcceptedPath also reads verifiedTokens by node index.
            return flatNodes.Select(node => node.tokenId).ToArray();
        }

        /// <summary>
        /// Builds the node for token at depth, recursing depth first into its candidates.
        /// totalNodes is shared by all calls and counts the children created, not the node this
        /// call returns. Every node gets -1 for both flat indices; this method assigns no
        /// positions.
        /// </summary>
        internal static TreeNode buildSubtree(Types.TreeConfig config, FSharpFunc<int, FSharpFunc<int, int[]>> getCandidates, FSharpRef<int> totalNodes, int token, int depth)
        {
            FSharpList<TreeNode> children;
            // A node at maxDepth or deeper, or any node once the budget is spent, becomes a leaf,
            // and getCandidates is not called for it.
            if (depth >= config.maxDepth || totalNodes.contents >= config.maxNodes)
            {
                children = FSharpList<TreeNode>.Empty;
            }
            else
            {
                // Only the first branchingFactor candidates are kept, in the order getCandidates returns them.
                int[] candidates = FSharpFunc<int, int>.InvokeFast<int[]>(getCandidates, token, depth);
                int count = Math.Min(config.branchingFactor, candidates.Length);
                FSharpList<TreeNode> built = FSharpList<TreeNode>.Empty;
                for (int i = 0; i < count; i++)
                {
                    // Rechecked on each iteration because the previous child's subtree may have
                    // used up the budget. Example with branchingFactor 2, maxDepth 2, maxNodes 3: the first child takes
                    // 1, its two children take 2 and 3, and the root's second candidate is
                    // skipped.
                    if (totalNodes.contents < config.maxNodes)
                    {
                        // Counted before recursing, so the child's own descendants see the budget
                        // this child has used.
                        totalNodes.contents = totalNodes.contents + 1;
                        TreeNode child = buildSubtree(config, getCandidates, totalNodes, candidates[i], depth + 1);
                        built = FSharpList<TreeNode>.Cons(child, built);
                    }
                }
                // Cons builds the list backwards, so reversing it restores candidate order.
                children = ListModule.Reverse<TreeNode>(built);
            }
            return new TreeNode(token, depth, -1, -1, children);
        }

        /// <summary>
        /// Returns flat indices from node 0 down to the deepest accepted node. n must be at least
        /// 1, since index 0 is set unconditionally, and node 0 always counts as accepted.
        /// </summary>
        internal static int[] longestAcceptedPath(TreeNode[] flatNodes, int[] verifiedTokens, int n, Unit unitVar)
        {
            bool[] accepted = ArrayModule.Create<bool>(n, false);
            accepted[0] = true;
            for (int i = 1; i < n; i++)
            {
                TreeNode node = flatNodes[i];
                int parent = node.parentFlatIndex;
                // A node is accepted when its parent is accepted and the verified token at the
                // parent's index equals this node's token. Example: nodes 1 (token 5) and 2 (token
                // 7) under root 0, with verifiedTokens[0] = 7, give only node 2. A parent placed
                // after its child is still unset here and blocks the child.
                if (parent >= 0 && accepted[parent] && verifiedTokens[parent] == node.tokenId)
                {
                    accepted[i] = true;
                }
            }

            int bestIndex = 0;
            int bestDepth = 0;
            for (int i = 0; i < n; i++)
            {
                // Strict > keeps the lowest index among equally deep nodes; if no accepted node
                // has depth above 0, bestIndex stays 0.
                if (accepted[i] && flatNodes[i].depth > bestDepth)
                {
                    bestDepth = flatNodes[i].depth;
                    bestIndex = i;
                }
            }

            List<int> path = new List<int>();
            // Walks parent links up until a negative index, then reverses into root-first order;
            // the example above gives [0, 2].
            for (int index = bestIndex; index >= 0; index = flatNodes[index].parentFlatIndex)
            {
                path.Add(index);
            }
            return ArrayModule.Reverse<int>(path.ToArray());
        }
    }
}
