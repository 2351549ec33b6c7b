/*
 * Models a drawn path between two game vertices as a chain of inner vertices, where each pair of
 * neighbouring vertices forms a small edge. Subdivide puts midpoints into long small edges and
 * Shorten removes inner vertices that can be skipped. Both pass each added or removed vertex and
 * small edge on to every registered parent boundary, so those boundaries stay in step with the
 * inner list. SplitEdgeByGameVertex cuts the path at its middle into two new edges joined by a new
 * middle game vertex. ReversedEdge wraps the same edge in the opposite direction and reads its
 * ends and inner vertices from it on each access.
 */
using GameModel.Drawing;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GameModel.Drawing
{
    /// <summary>
    /// Json.NET serializes this type by its fields, private ones included, instead of by its public
    /// properties.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class Edge : IEdge
    {
        #region Properties

        /// <summary>
        /// Starting vertex of this edge.
        /// </summary>
        public GameVertex StartingVertex { get; internal set; }

        /// <summary>
        /// Ending vertex of this edge.
        /// </summary>
        public GameVertex EndingVertex { get; internal set; }

        private EdgeType type = EdgeType.Universal;
        /// <summary>
        /// Type of this edge.
        /// </summary>
        public EdgeType Type { get => type; set => type = value; }

        /// <summary>
        /// This is the list behind InnerVertices, in order from the starting vertex toward the
        /// ending vertex. It is set once in the constructor and then changed in place, so
        /// InnerVertices always shows the current contents.
        /// </summary>
        private List<Vertex> innerVertices { get; }
        /// <summary>
        /// Collection of inner vertices.
        /// </summary>
        public IReadOnlyList<Vertex> InnerVertices { get => innerVertices; }

        /// <summary>
        /// These are the boundaries this edge belongs to, added through IEdge.AddParent.
        /// SubdivideSmallEdge and ShortenSmallEdges repeat every vertex and small-edge change on
        /// each of them.
        /// </summary>
        private List<Boundary> ParentBoundaries { get; } = new List<Boundary>();

        #endregion


        #region Constructors

        /// <summary>
        /// Creates new edge between two vertices with inner vertices that form this edge.
        /// </summary>
        /// <param name="startingVertex">Starting vertex.</param>
        /// <param name="innerVertices">Collection of inner vertices.</param>
        /// <param name="endingVertex">Ending vertex.</param>
        public Edge(GameVertex startingVertex, Vertex[] innerVertices, GameVertex endingVertex)
        {
            StartingVertex = startingVertex;
            EndingVertex = endingVertex;
            // The array is copied into a new list, so later inserts and removals don't write
            // through to the caller's array.
            this.innerVertices = new List<Vertex>(innerVertices);
        }

        /// <summary>
        /// Creates new edge between two vertices with inner vertices that form this edge.
        /// </summary>
        /// <param name="startingVertex">Starting vertex.</param>
        /// <param name="innerVertices">Collection of inner vertices.</param>
        /// <param name="endingVertex">Ending vertex.</param>
        /// <param name="type">Type of this edge.</param>
        public Edge(GameVertex startingVertex, Vertex[] innerVertices, GameVertex endingVertex, EdgeType type) 
            : this(startingVertex, innerVertices, endingVertex)
        {
            Type = type;
        }

        #endregion

        /// <summary>
        /// Registering the same boundary again has no effect, so each boundary gets each update
        /// only once.
        /// </summary>
        void IEdge.AddParent(Boundary boundary)
        {
            if (!ParentBoundaries.Contains(boundary))
            {
                ParentBoundaries.Add(boundary);
            }
        }

        /// <summary>
        /// Returns the first small edge of this edge.
        /// </summary>
        /// <returns>first small edge of this edge</returns>
        public SmallEdge GetFirstSmallEdge()
        {
            // Both ends must be set; an edge without an ending vertex has no first small edge.
            if (EndingVertex == null) throw new InvalidOperationException("EndingVertex is null.");

            // With no inner vertices, the only small edge joins the two game vertices directly.
            return new SmallEdge(StartingVertex, this.InnerVertices.Count != 0 ? this.InnerVertices[0] : this.EndingVertex);
        }

        /// <summary>
        /// Returns the last small edge of this edge.
        /// </summary>
        /// <returns>last small edge of this edge</returns>
        public SmallEdge GetLastSmallEdge()
        {
            if (EndingVertex == null) throw new InvalidOperationException("EndingVertex is null.");

            return new SmallEdge(this.InnerVertices.Count != 0 ? this.InnerVertices[this.InnerVertices.Count - 1] : this.StartingVertex, this.EndingVertex);
        }

        /// <summary>
        /// The vertex is appended next to the ending vertex, and parent boundaries are not told
        /// about it.
        /// </summary>
        internal void AddInnerVertex(Vertex vertex)
        {
            innerVertices.Add(vertex);
        }

        /// <summary>
        /// Inner vertices are dropped from the end until the last one is vertex, which is kept: A B
        /// C D with vertex B leaves A B. If vertex is not in the list, the list ends up empty.
        /// Parent boundaries are not updated.
        /// </summary>
        internal void RemoveAllToVertex(Vertex vertex)
        {
            while (innerVertices.Count != 0 && innerVertices[innerVertices.Count - 1] != vertex)
            {
                innerVertices.RemoveAt(innerVertices.Count - 1);
            }
        }

        /// <summary>
        /// Builds two new edges and a new MiddleVertex game vertex, and leaves this edge unchanged.
        /// Both halves keep this edge's Type but start with no parent boundaries.
        /// </summary>
        internal (Edge firstEdge, GameVertex gameVertex, Edge secondEdge) SplitEdgeByGameVertex()
        {
            Edge firstEdge;
            GameVertex gameVertex;
            Edge secondEdge;

            if (this.innerVertices.Count == 0)
            {
                // For a straight edge the cut is at the midpoint of the ends: (0.2, 0.4) and (0.6,
                // 0.8) give (0.4, 0.6).
                var middlePointX = (this.StartingVertex.Point.X + this.EndingVertex.Point.X) / 2;
                var middlePointY = (this.StartingVertex.Point.Y + this.EndingVertex.Point.Y) / 2;

                gameVertex = new GameVertex(new RelativePoint(middlePointX, middlePointY), GameVertex.VertexType.MiddleVertex);

                firstEdge = new Edge(this.StartingVertex, new Vertex[0], gameVertex, this.Type);
                secondEdge = new Edge(gameVertex, new Vertex[0], this.EndingVertex, this.Type);
            }
            else
            {
                // The middle inner vertex is replaced by a new game vertex at the same point and
                // belongs to neither half. With 5 inner vertices middleIndex is 2, so the halves
                // get inner vertices 0 and 1, and 3 and 4. With 4 it is also 2, giving 0 and 1,
                // and 3.
                var middleIndex = this.innerVertices.Count / 2;
                gameVertex = new GameVertex(this.innerVertices[middleIndex].Point, GameVertex.VertexType.MiddleVertex);

                var firstEdgeVertices = new Vertex[middleIndex];
                var secondEdgeVertices = new Vertex[this.innerVertices.Count - middleIndex - 1];

                for (int i = 0; i < middleIndex; i++)
                {
                    firstEdgeVertices[i] = this.innerVertices[i];
                }

                for (int i = middleIndex + 1, j = 0; i < this.innerVertices.Count; i++, j++)
                {
                    secondEdgeVertices[j] = this.innerVertices[i];
                }

                firstEdge = new Edge(this.StartingVertex, firstEdgeVertices, gameVertex, this.Type);
                secondEdge = new Edge(gameVertex, secondEdgeVertices, this.EndingVertex, this.Type);
            }

            return (firstEdge, gameVertex, secondEdge);
        }
        
        /// <summary>
        /// Yields the small edges lazily, from start to end. The closing one to the ending vertex
        /// is left out when there is no ending vertex, and for a one-point edge, which therefore
        /// yields nothing.
        /// </summary>
        public IEnumerable<SmallEdge> GetSmallEdges()
        {
            Vertex previousVertex = StartingVertex;

            for (int i = 0; i < innerVertices.Count; i++)
            {
                yield return new SmallEdge(previousVertex, innerVertices[i]);
                previousVertex = innerVertices[i];
            }

            if (EndingVertex != null && (StartingVertex != EndingVertex || previousVertex != StartingVertex))
            {
                yield return new SmallEdge(previousVertex, EndingVertex);
            }
        }

        /// <summary>
        /// Halves every small edge at least lengthToDivide long, once per call. With a limit of
        /// 0.1, a segment of 0.25 becomes two of 0.125, which are not split again until the next
        /// call. Each new vertex also goes into graphVertices when that is not null.
        /// </summary>
        internal void Subdivide(List<Vertex> graphVertices, RelativeValue lengthToDivide)
        {
            Vertex previousVertex = StartingVertex;

            for (int i = 0; i < innerVertices.Count; i++)
            {
                if (previousVertex.Point.DistanceFrom(innerVertices[i].Point).Value >= lengthToDivide.Value)
                {
                    var newVertex = SubdivideSmallEdge(previousVertex, innerVertices[i], i);

                    // The midpoint was inserted at i and pushed the old vertex to i+1. Stepping
                    // over it makes innerVertices[i] the old following vertex again, so it becomes
                    // previousVertex and the new halves are not tested again.
                    i++;
                    if (graphVertices != null) graphVertices.Add(newVertex);
                }

                previousVertex = innerVertices[i];
            }

            // The last small edge, ending at EndingVertex, is tested here; its midpoint goes at
            // the end of the list.
            if (EndingVertex != null &&
                previousVertex.Point.DistanceFrom(EndingVertex.Point).Value >= lengthToDivide.Value)
            {
                var newVertex = SubdivideSmallEdge(previousVertex, EndingVertex);
                if (graphVertices != null) graphVertices.Add(newVertex);
            }
        }

        /// <summary>
        /// Index -1 means append, which is used for the segment that ends at EndingVertex. In each
        /// parent the new vertex is added and the one small edge is replaced by two.
        /// </summary>
        private Vertex SubdivideSmallEdge(Vertex previousVertex, Vertex followingVertex, int indexToInsertNewVertex = -1)
        {
            var x = (previousVertex.Point.X + followingVertex.Point.X) / 2;
            var y = (previousVertex.Point.Y + followingVertex.Point.Y) / 2;

            var newVertex = new Vertex(new RelativePoint(x, y));

            foreach (var boundary in ParentBoundaries)
            {
                boundary.AddVertex(newVertex);
                boundary.RemoveSmallEdge(new SmallEdge(previousVertex, followingVertex));

                boundary.AddSmallEdge(new SmallEdge(previousVertex, newVertex));
                boundary.AddSmallEdge(new SmallEdge(newVertex, followingVertex));
            }

            if (indexToInsertNewVertex != -1)
            {
                innerVertices.Insert(indexToInsertNewVertex, newVertex);
            }
            else
            {
                innerVertices.Add(newVertex);
            }

            return newVertex;
        }

        /// <summary>
        /// An inner vertex is removed when the vertex before it (the start or the last kept vertex)
        /// and the vertex after it are at most defaultLength apart, and CanBeShorten allows it.
        /// Removal stops once the list holds minimumInnerVerticesNumber vertices or fewer.
        /// graphVertices is enumerated whenever a candidate is tested.
        /// </summary>
        internal void Shorten(List<Vertex> graphVertices, 
                              bool removeVerticesFromList, 
                              RelativeValue defaultLength, 
                              int minimumInnerVerticesNumber)
        {
            Vertex previousVertex = StartingVertex;

            // The bound Count - 1 keeps innerVertices[i + 1] valid, and Count is read again after
            // each removal. The last inner vertex, followed by EndingVertex, is tested after the
            // loop.
            for (int i = 0; i < innerVertices.Count - 1; i++)
            {
                if (innerVertices.Count <= minimumInnerVerticesNumber) break;

                if (previousVertex.Point.DistanceFrom(innerVertices[i + 1].Point).Value <= defaultLength.Value && 
                    CanBeShorten(previousVertex, innerVertices[i], innerVertices[i + 1], graphVertices))
                {
                    if (removeVerticesFromList) graphVertices.Remove(innerVertices[i]);

                    ShortenSmallEdges(previousVertex, innerVertices[i], innerVertices[i + 1], i);
                    // The next vertex has moved down into slot i, so the index is stepped back and
                    // the same slot is tested again against the same previous vertex.
                    i--;
                }
                else
                {
                    previousVertex = innerVertices[i];
                }           
            }

            if (EndingVertex != null)
            {
                // The last inner vertex stays when it is the only one, even with a minimum of 0,
                // or when the minimum has been reached.
                if (innerVertices.Count <= 1 || innerVertices.Count <= minimumInnerVerticesNumber) return;

                if (previousVertex.Point.DistanceFrom(EndingVertex.Point).Value <= defaultLength.Value && 
                    CanBeShorten(previousVertex, innerVertices[innerVertices.Count - 1], EndingVertex, graphVertices))
                {
                    if (removeVerticesFromList && graphVertices != null) graphVertices.Remove(innerVertices[innerVertices.Count - 1]);
                    ShortenSmallEdges(previousVertex, innerVertices[innerVertices.Count - 1], EndingVertex, innerVertices.Count - 1);
                }
            }
        }

        /// <summary>
        /// In each parent the vertex is removed and its two small edges are replaced by the direct
        /// one. The list entry is removed last, by index.
        /// </summary>
        private void ShortenSmallEdges(Vertex previousVertex, Vertex middleVertex, Vertex followingVertex, int indexAtRemoveMiddleVertex)
        {
            foreach (var parent in ParentBoundaries)
            {
                parent.RemoveVertex(middleVertex);

                parent.RemoveSmallEdge(new SmallEdge(previousVertex, middleVertex));
                parent.RemoveSmallEdge(new SmallEdge(middleVertex, followingVertex));

                parent.AddSmallEdge(new SmallEdge(previousVertex, followingVertex));
            }
            innerVertices.RemoveAt(indexAtRemoveMiddleVertex);
        }

        /// <summary>
        /// Gives true only when no other vertex in vertices lies in the triangle
        /// previous-middle-following, or within PositionRedrawer.MinimumVerticesDistance of the
        /// straight segment that would replace the two small edges. An empty list allows the
        /// removal.
        /// </summary>
        private static bool CanBeShorten(Vertex previousVertex, Vertex middleVertex, Vertex followingVertex, IList<Vertex> vertices)
        {
            foreach (var vertex in vertices)
            {
                if (previousVertex == vertex || middleVertex == vertex || followingVertex == vertex)
                {
                    continue;
                }

                if (LineSegment.VertexInTriangle(previousVertex.Point, middleVertex.Point, followingVertex.Point, vertex))
                {
                    return false;
                }

                var segment = new LineSegment(previousVertex.Point, followingVertex.Point);
                if (segment.DistanceFromPoint(vertex.Point) <= PositionRedrawer.MinimumVerticesDistance)
                {
                    return false;
                }
            }

            return true;
        }

        IEdge IEdge.Reverse()
        {
            return this.Reverse();
        }

        /// <summary>
        /// Each call makes a new wrapper whose Image is this instance, so reversing twice gives
        /// back this same edge.
        /// </summary>
        internal ReversedEdge Reverse()
        {
            return new ReversedEdge(this);
        }

        /// <summary>
        /// Matches this very instance or any reversed wrapper of it, so an edge equals itself in
        /// either direction.
        /// </summary>
        bool IEdge.ReverseIgnoringEquals(IEdge edge)
        {
            return edge is Edge edg && edg == this
                || edge is ReversedEdge rev && rev.Image == this;
        }

        /// <summary>
        /// A reversed view over an Edge: the two ends are swapped and the inner vertices are read
        /// in reverse order, all taken from Image each time they are used.
        /// </summary>
        [JsonObject(MemberSerialization.Fields)]
        public class ReversedEdge : IEdge
        {
            public Edge Image { get; }
            public GameVertex StartingVertex => Image.EndingVertex;
            public GameVertex EndingVertex => Image.StartingVertex;
            public IReadOnlyList<Vertex> InnerVertices => new ReverseReadOnlyListView<Vertex>(Image.InnerVertices);

            public ReversedEdge(Edge image)
            {
                Image = image;
            }

            /// <summary>
            /// The boundary is registered on the underlying edge, so later subdivide and shorten
            /// updates reach it whichever direction it was added through.
            /// </summary>
            void IEdge.AddParent(Boundary boundary)
            {
                ((IEdge)Image).AddParent(boundary);
            }

            public SmallEdge GetFirstSmallEdge()
            {
                // This view's ending vertex is the image's starting vertex, and the image's own
                // call checks the other end, so both ends must be set.
                if (EndingVertex == null) throw new InvalidOperationException("EndingVertex is null.");

                return Image.GetLastSmallEdge().Reverse();
            }

            public SmallEdge GetLastSmallEdge()
            {
                if (EndingVertex == null) throw new InvalidOperationException("EndingVertex is null.");

                return Image.GetFirstSmallEdge().Reverse();
            }

            /// <summary>
            /// Returns the image's small edges in reverse order, each one reversed.
            /// </summary>
            public IEnumerable<SmallEdge> GetSmallEdges()
            {
                return Image.GetSmallEdges().Reverse().Select(smallEdge => smallEdge.Reverse());
            }

            IEdge IEdge.Reverse()
            {
                return this.Reverse();
            }

            internal Edge Reverse()
            {
                return Image;
            }

            bool IEdge.ReverseIgnoringEquals(IEdge edge)
            {
                return edge is ReversedEdge rev && rev.Image == Image
                    || edge is Edge edg && edg == Image;
            }

            public IEnumerator<Vertex> GetEnumerator()
            {
                yield return StartingVertex;
                foreach (var item in InnerVertices)
                {
                    yield return item;
                }
                if (StartingVertex != EndingVertex || InnerVertices.Count != 0)
                {
                    yield return EndingVertex;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public bool IsEmptyEdge()
            {
                return Image.IsEmptyEdge();
            }
        }

        #region Interfaces

        public IEnumerator<Vertex> GetEnumerator()
        {
            yield return StartingVertex;
            foreach (var item in InnerVertices)
            {
                yield return item;
            }
            // The ending vertex is left out only for a one-point edge, which yields a single
            // vertex. A closed edge with inner vertices yields its start again at the end.
            if (StartingVertex != EndingVertex || InnerVertices.Count != 0)
            {
                yield return EndingVertex;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Help methods

        /// <summary>
        /// True when both ends are the same vertex and there are no inner vertices.
        /// </summary>
        public bool IsEmptyEdge()
        {
            return StartingVertex == EndingVertex && InnerVertices.Count == 0;
        }

        public enum EdgeType
        {
            FirstPlayerEdge,
            SecondPlayerEdge,
            Universal
        }

        #endregion
    }
}
