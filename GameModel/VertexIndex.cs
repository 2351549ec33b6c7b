using System;
using System.Linq;

namespace GameModel
{
    /// <summary>
    /// A structure representing a game vertex belonging to a boundary.
    /// </summary>
    public struct VertexIndex : IEquatable<VertexIndex>
    {
        /// <summary>
        /// The parent boundary of the vertex.
        /// </summary>
        public Drawing.Boundary ParentBoundary { get; }

        /// <summary>
        /// The index of the vertex in the list of vertices of the boundary.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// A constructor of VertexIndex structures.
        /// </summary>
        /// <param name="parentBoundary">The parent boundary of the vertex</param>
        /// <param name="index">The index of the vertex in the list of vertices of the boundary</param>
        public VertexIndex(Drawing.Boundary parentBoundary, int index)
        {
            ParentBoundary = parentBoundary;
            Index = index;
        }

        /// <summary>
        /// A method creating a new instance of VertexIndex with a new boundary.
        /// </summary>
        /// <param name="newParentBoundary">A new parent boundary</param>
        /// <returns>A new instance of VertexIndex with <em>index</em> index and <em>parentBoundary</em> as <paramref name="newParentBoundary"/></returns>
        public VertexIndex WithParentBoundary(Drawing.Boundary newParentBoundary)
        {
            return new VertexIndex(newParentBoundary, Index);
        }

        /// <summary>
        /// A method checking whether two indices correspond; that is, if they have the same index and 
        /// lie on the same boundary or on a singleton at the same time. 
        /// </summary>
        /// <param name="v">The other vertex index</param>
        /// <returns><strong>true</strong> if the vertices correspond, <strong>false</strong> otherwise</returns>
        public bool CorrespondsTo(VertexIndex v)
        {
            // Singletons of the same kind are treated as interchangeable, so vertices on two
            // different singletons still correspond.
            if (Index != v.Index)
            {
                return false;
            }

            return ParentBoundary.IsSingleton() && v.ParentBoundary.IsSingleton() ||
                   ParentBoundary == v.ParentBoundary; // check for reference equality
        }


        /// <summary>
        /// Implementation of the <see cref="IEquatable{T}"/>.
        /// </summary>
        /// <param name="other">The other vertex index</param>
        /// <returns><strong>true</strong> if both have the same parent boundary and index, <strong>false</strong> otherwise</returns>
        public bool Equals(VertexIndex other)
        {
            // Boundary is compared by reference here, not by content.
            return ParentBoundary == other.ParentBoundary && Index == other.Index;
        }
    }
}
