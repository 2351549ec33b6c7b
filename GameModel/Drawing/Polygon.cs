/*
 * Holds a closed ring of vertices, with the last vertex joined back to the first. It tests whether
 * a point lies inside, finds the ring's winding direction from its signed area, and either merges
 * two rings or cuts one ring in two along a path of vertices. The struct keeps the array it is
 * given without copying it, and none of its methods change that array. ConnectPolygons and
 * SplitPolygon build new arrays for their results.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GameModel.Drawing
{
    public struct Polygon : IEnumerable<Vertex>
    {      
        /// <summary>
        /// A default Polygon has no array, so a polygon has to come from the constructor before
        /// use.
        /// </summary>
        private readonly Vertex[] vertices;

        public Vertex this[int i]
        {
            get => this.vertices[i];
        }
        
        public int Length
        {
            get => this.vertices.Length;
        }

        public Polygon(Vertex[] vertices)
        {
            this.vertices = vertices;
        }

        public IEnumerator<Vertex> GetEnumerator()
        {
            for (var i = 0; i < this.vertices.Length; i++)
            {
                yield return this.vertices[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Uses ray casting: counts how often a horizontal ray running right from point crosses the
        /// ring, and reports inside on an odd count. Rings of fewer than three vertices, and points
        /// lying on an edge, count as outside.
        /// </summary>
        public bool ContainsPoint(RelativePoint point)
        {
            if (this.vertices.Length < 3)
            {
                return false;
            }

            var pointEnd = point;

            // The ray ends at the largest vertex X, which is far enough to reach every edge. If no
            // vertex lies to the right of point, the ray has zero length.
            foreach (var vertex in this.vertices)
            {
                if (vertex.Point.X > pointEnd.X)
                {
                    pointEnd = pointEnd.WithX(vertex.Point.X);
                }
            }

            var ray = new LineSegment(point, pointEnd);

            var inter = 0;

            for (var i = 0; i < this.vertices.Length; i++)
            {
                // The modulo closes the ring with the edge from the last vertex back to the first.
                var ls = new LineSegment(this.vertices[i].Point, this.vertices[(i + 1) % this.vertices.Length].Point);

                if (ray.Intersects(ls))
                {
                    if (ls.ContainsPoint(point))
                    {
                        return false;
                    }
                    
                    // Where the ray passes exactly through this edge's first vertex, that crossing
                    // is counted only when the neighbouring vertices lie on opposite sides of the
                    // ray. This keeps a touching vertex from adding a crossing. The previous
                    // neighbour is the last vertex before any run of vertices on the ray's line.
                    if (LineSegment.GetTripletOrientation(ray.First, ray.Second, ls.First) == LineSegment.Orientation.Collinear)
                    { 
                        var previous = (i - 1 + this.vertices.Length) % this.vertices.Length;
                        while (previous != i && LineSegment.GetTripletOrientation(ray.First, ray.Second, this.vertices[previous].Point) == LineSegment.Orientation.Collinear)
                        {
                            previous = (previous - 1 + this.vertices.Length) % this.vertices.Length;
                        }
                        var orientation1 = LineSegment.GetTripletOrientation(ray.First, ray.Second, this.vertices[previous].Point);
                        var orientation2 = LineSegment.GetTripletOrientation(ray.First, ray.Second, ls.Second);
                        
                        // only a previous vertex on a different side than the following one counts
                        if (orientation1 == orientation2 || orientation1 == LineSegment.Orientation.Collinear || orientation2 == LineSegment.Orientation.Collinear)
                        {
                            continue;
                        }
                    }
                    
                    // The second neighbour tested here is ls.Second itself, which is always
                    // collinear with the ray, so this branch always skips. A vertex on the ray is
                    // therefore decided once, by the block above, when the next edge starts at it.
                    if (LineSegment.GetTripletOrientation(ray.First, ray.Second, ls.Second) == LineSegment.Orientation.Collinear)
                    {
                        var orientation1 = LineSegment.GetTripletOrientation(ray.First, ray.Second, ls.First);
                        var orientation2 = LineSegment.GetTripletOrientation(ray.First, ray.Second, this.vertices[(i + 1) % this.vertices.Length].Point);
                        
                        if (orientation1 == orientation2 || orientation1 == LineSegment.Orientation.Collinear || orientation2 == LineSegment.Orientation.Collinear || i % 2 == 0)
                        {
                            continue;
                        }
                    }

                    inter++;
                }
            }

            // For example, a point inside a square crosses only the right-hand edge, giving 1,
            // which is odd, so it is inside.
            return inter % 2 == 1;
        }
        
        /// <summary>
        /// Sums (x2 − x1)(y2 + y1) over every ring edge, which is minus twice the shoelace signed
        /// area. For (0,0), (1,0), (1,1), (0,1) the terms are 0, 0, −2 and a closing 0, for a total
        /// of −2, which gives Clockwise. A positive total gives Counterclockwise. Totals within
        /// ±10E-16 (that is, 1e-15), as with collinear rings, give Unknown.
        /// </summary>
        public Orientation GetOrientation()
        {
            if (this.vertices.Length < 3)
            {
                return Orientation.Unknown;
            }

            var value = 0.0;

            for (var i = 0; i < this.vertices.Length - 1; i++)
            {
                value += (this.vertices[i + 1].Point.X - this.vertices[i].Point.X) * (this.vertices[i + 1].Point.Y + this.vertices[i].Point.Y);
            }

            value += (this.vertices[0].Point.X - this.vertices[this.vertices.Length - 1].Point.X) * (this.vertices[0].Point.Y + this.vertices[this.vertices.Length - 1].Point.Y);

            var limit = 10E-16;

            if (value > limit)
            {
                return Orientation.Counterclockwise;
            }
            else if (value < (-1 * limit))
            {
                return Orientation.Clockwise;
            }

            return Orientation.Unknown;
        }
        
        /// <summary>
        /// Walks first up to startingIndex, out along path to second[endingIndex], all the way
        /// round second back to that vertex, back along the reversed path, then through the rest of
        /// first. With first A0 A1 A2, startingIndex 1, second B0 B1 B2, endingIndex 2 and path P
        /// Q, the result is A0 A1 P Q B2 B0 B1 B2 Q P A1 A2.
        /// </summary>
        public static Polygon ConnectPolygons(
            Polygon first,
            int startingIndex,
            Polygon second,
            int endingIndex,
            IList<Vertex> path)
        {
            var vertices = new List<Vertex>();

            for (var i = 0; i <= startingIndex; i++)
            {
                vertices.Add(first[i]);
            }

            for (var i = 0; i < path.Count; i++)
            {
                vertices.Add(path[i]);
            }

            for (var i = endingIndex; i < second.Length; i++)
            {
                vertices.Add(second[i]);
            }

            for (var i = 0; i < endingIndex; i++)
            {
                vertices.Add(second[i]);
            }

            // A single-vertex polygon is not repeated, so the bridge goes out to it and straight
            // back. Otherwise the vertex is repeated to close the walk around second.
            if (second.Length != 1)
            {
                vertices.Add(second[endingIndex]);
            }

            for (var i = path.Count - 1; i >= 0; i--)
            {
                vertices.Add(path[i]);
            }

            if (first.Length != 1)
            {
                vertices.Add(first[startingIndex]);
            }

            for (var i = startingIndex + 1; i < first.Length; i++)
            {
                vertices.Add(first[i]);
            }

            return new Polygon(vertices.ToArray());
        }

        /// <summary>
        /// Cuts the ring along path into two rings that both contain the two index vertices and the
        /// path. With six vertices, startingIndex 1, endingIndex 4 and path P Q, the inner ring is
        /// v1 v2 v3 v4 Q P and the outer ring is v0 v1 P Q v4 v5.
        /// </summary>
        public static (Polygon polygon1, Polygon polygon2, bool pathReversedInPolygon1) SplitPolygon(
            Polygon polygon,
            int startingIndex,
            int endingIndex,
            IList<Vertex> path,
            int polygon1Index = -1)
        {
            var ringBetweenIndices = new List<Vertex>();
            var ringOutsideIndices = new List<Vertex>();

            var reversePath = new Vertex[path.Count];

            for (var i = 0; i < path.Count; i++)
            {
                reversePath[i] = path[path.Count - 1 - i];
            }

            // True when the indices were given high to low.
            var direction = startingIndex > endingIndex;
            var smallerIndex = direction ? endingIndex : startingIndex;
            var largerIndex = direction ? startingIndex : endingIndex;

            for (var i = smallerIndex; i <= largerIndex; i++)
            {
                ringBetweenIndices.Add(polygon[i]);
            }

            // The inner ring runs from the smaller index to the larger one, so it closes with the
            // path back from the larger index. It takes path as given when the indices came high
            // to low, and reversed otherwise. The outer ring takes the other order.
            var pathToUse = direction ? path : reversePath;

            for (var i = 0; i < pathToUse.Count; i++)
            {
                ringBetweenIndices.Add(pathToUse[i]);
            }

            for (var i = 0; i <= smallerIndex; i++)
            {
                ringOutsideIndices.Add(polygon[i]);
            }

            pathToUse = !direction ? path : reversePath;
            for (var i = 0; i < pathToUse.Count; i++)
            {
                ringOutsideIndices.Add(pathToUse[i]);
            }

            for (var i = largerIndex; i < polygon.Length; i++)
            {
                ringOutsideIndices.Add(polygon[i]);
            }

            Polygon polygonFirst;
            Polygon polygonSecond;
            bool pathReversedInPolygon1;

            // The piece holding polygon1Index becomes polygon1. Without an index, or with one
            // outside [smallerIndex, largerIndex], the outer ring goes first. The returned flag
            // follows that choice.
            if (polygon1Index == -1 || polygon1Index < smallerIndex || polygon1Index > largerIndex)
            {
                polygonFirst = new Polygon(ringOutsideIndices.ToArray());
                polygonSecond = new Polygon(ringBetweenIndices.ToArray());
                pathReversedInPolygon1 = direction;
            }
            else
            {
                polygonFirst = new Polygon(ringBetweenIndices.ToArray());
                polygonSecond = new Polygon(ringOutsideIndices.ToArray());
                pathReversedInPolygon1 = !direction;
            }

            return (polygonFirst, polygonSecond, pathReversedInPolygon1);
        }


        public enum Orientation
        {
            Clockwise,
            Counterclockwise,
            Unknown
        }
        
        /// <summary>
        /// Writes each vertex as [x, y] followed by "; ", including after the last one; an empty
        /// ring gives an empty string.
        /// </summary>
        public override string ToString()
        {
            var result = "";
            foreach (var vertex in this)
            {
                result += "[" + vertex.Point.X + ", " + vertex.Point.Y + "]";
                result += "; ";
            }

            return result;
        }
    }
}
