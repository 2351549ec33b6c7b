/*
 * Holds one closed boundary of a drawing as a chain of edges, and derives every other collection
 * from that chain once, in the constructor. The constructor passes itself to AddParent on each
 * edge. It then records each edge's starting game vertex in chain order, a duplicate-free set of
 * those game vertices, every distinct vertex, game or inner, and the small edges, storing an edge
 * and its reverse only once. Later edits go through the add and remove methods, which change the
 * vertex and small-edge lists in place. The explicit Polygon conversion rebuilds the full vertex
 * ring so that orientation can be tested.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameModel.Drawing
{
    /// <summary>
    /// MemberSerialization.Fields makes Newtonsoft serialize every field, public or private,
    /// including property backing fields, instead of the public properties.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class Boundary
    {
        private readonly List<Vertex> vertices = new List<Vertex>();
        internal IReadOnlyCollection<Vertex> Vertices => this.vertices;
        /// <summary>
        /// This is the caller's list itself, not a copy. Entry i is the edge that starts at
        /// GameVerticesChain[i], because the constructor adds exactly one starting vertex per edge.
        /// </summary>
        internal List<IEdge> DrawingEdgesChain { get; }

        /// <summary>
        /// Keeps repeats: a game vertex the chain passes twice appears twice here, but only once in
        /// GameVertices.
        /// </summary>
        public List<GameVertex> GameVerticesChain { get; } = new List<GameVertex>();
        internal List<GameVertex> GameVertices { get; } = new List<GameVertex>();

        private readonly List<SmallEdge> smallEdges = new List<SmallEdge>();
        internal IReadOnlyCollection<SmallEdge> SmallEdges => this.smallEdges;

        internal Boundary(List<IEdge> drawingEdgesChain)
        {
            DrawingEdgesChain = drawingEdgesChain;

            foreach (IEdge edge in drawingEdgesChain)
            {
                edge.AddParent(this);
                // The vertex is added without a duplicate check so that the chain count always
                // equals the edge count; the Polygon conversion indexes both lists with the same
                // index.
                GameVerticesChain.Add(edge.StartingVertex);
                if (!GameVertices.Contains(edge.StartingVertex))
                {
                    GameVertices.Add(edge.StartingVertex);
                    vertices.Add(edge.StartingVertex);
                }
                foreach (Vertex innerVertex in edge.InnerVertices)
                {
                    if (!vertices.Contains(innerVertex))
                    {
                        vertices.Add(innerVertex);
                    }
                }
                foreach (SmallEdge smallEdge in edge.GetSmallEdges())
                {
                    // A small edge is skipped when either it or its reversed form is already
                    // stored, so a boundary that runs along the same small edge in both directions
                    // keeps one entry.
                    if (!smallEdges.Contains(smallEdge) && !smallEdges.Contains(smallEdge.Reverse()))
                    {
                        smallEdges.Add(smallEdge);
                    }
                }
            }
        }

        /// <summary>
        /// True when the chain has exactly one edge, and therefore exactly one starting game
        /// vertex.
        /// </summary>
        internal bool IsSingleton()
        {
            return GameVerticesChain.Count == 1;
        }

        /// <summary>
        /// Returns on the first game vertex with lives left. A boundary with no game vertices
        /// counts as dead.
        /// </summary>
        internal bool IsAlive()
        {
            foreach (GameVertex vertex in GameVertices)
            {
                if (vertex.Lives > 0)
                {
                    return true;
                }
            }
            return false;
        }

        internal void AddVertex(Vertex vertex)
        {
            this.vertices.Add(vertex);
        }

        internal void RemoveVertex(Vertex vertex)
        {
            this.vertices.Remove(vertex);
        }

        internal void AddSmallEdge(SmallEdge smallEdge)
        {
            this.smallEdges.Add(smallEdge);
        }

        /// <summary>
        /// Both directions are removed because the constructor may have kept either orientation of
        /// a small edge.
        /// </summary>
        internal void RemoveSmallEdge(SmallEdge smallEdge)
        {
            this.smallEdges.Remove(smallEdge);
            this.smallEdges.Remove(smallEdge.Reverse());
        }

        /// <summary>
        /// Builds a new Polygon on every call and treats a counterclockwise ring as the border
        /// boundary.
        /// </summary>
        internal bool IsBorderBoundary() => ((Polygon)this).GetOrientation() == Polygon.Orientation.Counterclockwise;

        /// <summary>
        /// Linear scan of the chain that returns true on the first edge for which
        /// ReverseIgnoringEquals holds; an empty chain gives false.
        /// </summary>
        internal bool ContainsEdgeOrItsReverse(IEdge edge)
        {
            foreach (IEdge iEdge in DrawingEdgesChain)
            {
                if (iEdge.ReverseIgnoringEquals(edge))
                {
                    return true;
                }
            }

            return false;
        }

        public static explicit operator Polygon(Boundary boundary)
        {
            // An empty chain maps to an empty polygon before DrawingEdgesChain is indexed.
            if (boundary.GameVerticesChain.Count == 0)
            {
                return new Polygon(new Vertex[0]);
            }
            // Array size is one slot per game vertex plus every edge's inner vertices. Example:
            // three edges with 2, 0 and 1 inner vertices give 3 + 3 = 6 slots, filled as start0,
            // inner, inner, start1, start2, inner.
            int numberOfVertices = boundary.GameVerticesChain.Count;
            foreach (IEdge edge in boundary.DrawingEdgesChain)
            {
                numberOfVertices += edge.InnerVertices.Count;
            }
            Vertex[] vertices = new Vertex[numberOfVertices];
            int index = 0;
            for (int edgeIndex = 0; edgeIndex < boundary.GameVerticesChain.Count; edgeIndex++)
            {
                vertices[index] = boundary.GameVerticesChain[edgeIndex];
                index++;
                foreach (Vertex vertex in boundary.DrawingEdgesChain[edgeIndex].InnerVertices)
                {
                    vertices[index] = vertex;
                    index++;
                }
            }
            return new Polygon(vertices);
        }

        /// <summary>
        /// Output lists game vertices in chain order, repeats included, each followed by "; ", for
        /// example "{p; q; }".
        /// </summary>
        public override string ToString()
        {
            string str = "{";
            foreach (Vertex vertex in GameVerticesChain)
            {
                str += vertex.Point.ToString() + "; ";
            }
            str += "}";
            return str;
        }
    }
}
