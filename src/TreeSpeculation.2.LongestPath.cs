using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Cyvivex
{
    public static partial class TreeSpeculation
    {
        /// Rest of TreeNode ordering after tokenId: depth, flatIndex, parentFlatIndex, then children.
        internal static int compareTreeNodeRest(TreeNode @this, TreeNode obj, Unit unitVar)
        {
            return compareTreeNodeRestWith(LanguagePrimitives.GenericComparer, @this, obj, unitVar);
        }

        /// Same as compareTreeNodeRest, with the children compared through comp.
        internal static int compareTreeNodeRestWith(IComparer comp, TreeNode @this, TreeNode obj, Unit unitVar)
        {
            int c = (@this.depth > obj.depth ? 1 : 0) - (@this.depth < obj.depth ? 1 : 0);
            if (c != 0) return c;
            c = (@this.flatIndex > obj.flatIndex ? 1 : 0) - (@this.flatIndex < obj.flatIndex ? 1 : 0);
            if (c != 0) return c;
            c = (@this.parentFlatIndex > obj.parentFlatIndex ? 1 : 0) - (@this.parentFlatIndex < obj.parentFlatIndex ? 1 : 0);
            if (c != 0) return c;
            return ((IStructuralComparable)@this.children).CompareTo(obj.children, comp);
        }

        /// Flat indices of the longest accepted root-to-node path, root first. An empty tree gives
        /// an empty path.
        public static int[] extractLongestPath(TreeNode[] flatNodes, int[] verifiedTokens)
        {
            int n = flatNodes.Length;
            if (n == 0)
                return new int[0];
            return longestAcceptedPath(flatNodes, verifiedTokens, n, null);
        }
    }
}
