/*
 * Models a fixed segment between two RelativePoint endpoints and the geometry tests built on it.
 * GetTripletOrientation is the shared primitive: Intersects, ContainsPoint and VertexInTriangle
 * all work by comparing its results, and CollinearPointOnLineSegment settles the collinear cases.
 * DistanceFromPoint uses GetProjectedPointOntoLine and falls back to the nearer endpoint when the
 * perpendicular foot is off the segment. The two endpoints are the only state.
 */
namespace GameModel.Drawing
{
    public struct LineSegment
    {
        public enum Orientation
        {
            Clockwise,
            Counterclockwise,
            Collinear
        }

        public RelativePoint First { get; }
        public RelativePoint Second { get; }

        public LineSegment(RelativePoint p, RelativePoint q)
        {
            First = p;
            Second = q;
        }

        /// <summary>
        /// Swapping the endpoints flips the sign of any orientation taken against this segment, but
        /// intersection and containment results stay the same.
        /// </summary>
        public LineSegment Reverse()
        {
            return new LineSegment(Second, First);
        }

        /// <summary>
        /// With First (0,0), Second (2,0) and point (3,1), the projection is null, so the result is
        /// the distance to (2,0), about 1.414.
        /// </summary>
        public RelativeValue DistanceFromPoint(RelativePoint point)
        {
            var projectedPoint = GetProjectedPointOntoLine(point);
            if (projectedPoint != null)
            {
                return point.DistanceFrom(projectedPoint.Value);
            }

            var distanceFromFirst = point.DistanceFrom(First);
            var distanceFromSecond = point.DistanceFrom(Second);

            return new RelativeValue(System.Math.Min(distanceFromFirst.Value, distanceFromSecond.Value));
        }

        /// <summary>
        /// Only compares against the bounding box of first and second, so a true result means the
        /// point is on the segment only when the three points are already known to be collinear.
        /// </summary>
        private static bool CollinearPointOnLineSegment(RelativePoint first, RelativePoint point, RelativePoint second)
        {
            return 
                System.Math.Min(first.X, second.X) <= point.X && point.X <= System.Math.Max(first.X, second.X) &&
                System.Math.Min(first.Y, second.Y) <= point.Y && point.Y <= System.Math.Max(first.Y, second.Y);
        }

        /// <summary>
        /// The value is the sign of a cross product of p1→p2 and p2→p3. For (0,0), (1,0), (1,1) it
        /// is 0*0 - 1*1 = -1, which gives Clockwise. Collinear needs an exact zero.
        /// </summary>
        public static Orientation GetTripletOrientation(RelativePoint p1, RelativePoint p2, RelativePoint p3)
        {
            var value = (p2.Y - p1.Y) * (p3.X - p2.X) - (p3.Y - p2.Y) * (p2.X - p1.X);
            
            if (value == 0) return Orientation.Collinear;
            
            return (value > 0) ? Orientation.Counterclockwise : Orientation.Clockwise;
        }

        /// <summary>
        /// The general case holds when each segment's endpoints lie on different sides of the
        /// other. For (0,0)-(2,0) against (1,-1)-(1,1), o1 to o4 are Counterclockwise, Clockwise,
        /// Clockwise and Counterclockwise, so the result is true.
        /// </summary>
        public bool Intersects(LineSegment segment)
        {
            Orientation o1 = GetTripletOrientation(First, Second, segment.First);
            Orientation o2 = GetTripletOrientation(First, Second, segment.Second);
            Orientation o3 = GetTripletOrientation(segment.First, segment.Second, First);
            Orientation o4 = GetTripletOrientation(segment.First, segment.Second, Second);

            if (o1 != o2 && o3 != o4) return true;

            // These checks catch segments that touch or overlap along a line, so segments that
            // only share an endpoint count as intersecting.
            if (o1 == Orientation.Collinear && CollinearPointOnLineSegment(First, segment.First, Second)) return true;
            if (o2 == Orientation.Collinear && CollinearPointOnLineSegment(First, segment.Second, Second)) return true;
            if (o3 == Orientation.Collinear && CollinearPointOnLineSegment(segment.First, First, segment.Second)) return true;
            if (o4 == Orientation.Collinear && CollinearPointOnLineSegment(segment.First, Second, segment.Second)) return true;

            return false;
        }

        /// <summary>
        /// Returns at the first hit, and an empty array gives false.
        /// </summary>
        public bool IntersectsAny(LineSegment[] lineSegments)
        {
            foreach (var preexistingLineSegment in lineSegments)
            {
                if (Intersects(preexistingLineSegment)) return true;
            }

            return false;
        }

        /// <summary>
        /// A point equal to either endpoint counts as contained.
        /// </summary>
        public bool ContainsPoint(RelativePoint point)
        {
            var orientation = GetTripletOrientation(First, Second, point);
            return orientation == Orientation.Collinear && CollinearPointOnLineSegment(First, point, Second);
        }

        public double AngleBetween(LineSegment segment)
        {
            var a = new RelativePoint(Second.X - First.X, Second.Y - First.Y);
            var b = new RelativePoint(segment.Second.X - segment.First.X, segment.Second.Y - segment.First.Y);

            var distanceA = a.DistanceFrom(new RelativePoint(0, 0));
            var distanceB = b.DistanceFrom(new RelativePoint(0, 0));

            // Result is in radians, between 0 and pi, with no sign. The cosine is clamped, as
            // rounding can take it past 1 for parallel segments. A zero-length segment makes the
            // divisor zero.
            return System.Math.Acos(System.Math.Clamp((a.X * b.X + a.Y * b.Y) / (distanceA.Value * distanceB.Value), -1, 1));
        }

        /// <summary>
        /// Equal orientations mean the vertex lies on the same side of all three edges, which holds
        /// for either winding order. For a non-degenerate triangle, a vertex on an edge or corner
        /// gets a Collinear result next to non-collinear ones, so it is reported as outside.
        /// </summary>
        public static bool VertexInTriangle(RelativePoint a, RelativePoint b, RelativePoint c, Vertex vertex)
        {
            var orientation1 = GetTripletOrientation(a, b, vertex.Point);
            var orientation2 = GetTripletOrientation(b, c, vertex.Point);
            var orientation3 = GetTripletOrientation(c, a, vertex.Point);

            return orientation1 == orientation2 && orientation2 == orientation3;
        }
        
        public RelativePoint? GetProjectedPointOntoLine(RelativePoint point)
        {
            // To find projection of point p onto a line.
            if (First.X == Second.X && First.Y == Second.Y)
            {
                return First;
            }

            var lineVector = new RelativePoint(Second.X - First.X, Second.Y - First.Y);
            var pointVector = new RelativePoint(point.X - First.X, point.Y - First.Y);

            double dotProduct = lineVector.X * pointVector.X + lineVector.Y * pointVector.Y;
            double lineVectorSquaredLength = lineVector.X * lineVector.X + lineVector.Y * lineVector.Y;

            // The projection parameter t is dotProduct / lineVectorSquaredLength. It must lie in [0,
            // 1] for the foot to be on the segment. With First (0,0), Second (2,0) and point
            // (3,1), dot is 6 and the squared length is 4, so the result is null.
            if (dotProduct < 0 || dotProduct > lineVectorSquaredLength)
            {
                return null;
            }

            // The foot is First plus the line vector scaled by t.
            return new RelativePoint(First.X + dotProduct * lineVector.X / lineVectorSquaredLength, First.Y + dotProduct * lineVector.Y / lineVectorSquaredLength);
        }

        public override string ToString()
        {
            return $"({First.ToString()}, {Second.ToString()})";
        }
    }
}
