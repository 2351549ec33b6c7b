using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameModel.Drawing
{

    /// <summary>
    /// Represents a small edge of the polygon in the game.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.Fields)]
    public struct SmallEdge
    {

        /// <summary>
        /// The first vertex of the small edge.
        /// </summary>
        public Vertex First { get; }

        /// <summary>
        /// The second vertex of the small edge.
        /// </summary>
        public Vertex Second { get; }

        /// <summary>
        /// Constructor of the small edge.
        /// </summary>
        /// <param name="first">The first vertex of the small edge.</param>
        /// <param name="second">The second vertex of the small edge.</param>
        public SmallEdge(Vertex first, Vertex second)
        {
            First = first;
            Second = second;
        }

        /// <summary>
        /// Reverses the edge. The first is the second and vice-versa.
        /// </summary>
        public SmallEdge Reverse()
        {
            // A new edge is returned and this one is left as it was, so both directions can be
            // held at once.
            return new SmallEdge(Second, First);
        }

        /// <summary>
        /// Performs a deep copy of a sequence of SmallEdge.
        /// </summary>
        /// <param name="smallEdges">The sequence of SmallEdge.</param>
        /// <returns>The list of deep-copied small edges wrapped in List</returns>
        public static List<SmallEdge> DeepCopy(IEnumerable<SmallEdge> smallEdges)
        {
            var result = new List<SmallEdge>();
            foreach (var edge in smallEdges)
            {
                // Each vertex is cloned through CreateDeepCopy, so the returned edges can be
                // changed without touching the vertices of the input edges. Order and duplicates
                // are kept, an empty sequence gives an empty list, and a null sequence throws at
                // the foreach.
                result.Add(new SmallEdge(edge.First.CreateDeepCopy(), edge.Second.CreateDeepCopy()));
            }
            return result;
        }

        /// <summary>
        /// Implicitly converts a SmallEdge into LineSegment.
        /// </summary>
        /// <param name="edge">The edge to cast</param>
        public static implicit operator LineSegment(SmallEdge edge)
        {
            // Only the vertex points are carried over, and the segment keeps the direction from
            // First to Second.
            return new LineSegment(edge.First.Point, edge.Second.Point);
        }
    }
}
