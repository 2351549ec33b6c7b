/*
 * Limits how far a vertex may move during redrawing. The circle around the vertex is split into
 * eight 45-degree zones, each holding a maximum move distance that starts at PositionRedrawer's
 * maximum and only shrinks. Update narrows zones to a third of the distance to each side or to
 * nearby vertices and projections, and drops a zone to zero once that third is at or below the
 * minimum vertex distance. GetMovedVertex picks the zone the force points into and caps the move
 * by that zone's limit. RedrawingInfo ties a vertex's accumulated Force to these surroundings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace GameModel.Drawing
{
    /// <summary>
    /// Immutable 2D vector; Add and Subtract return new values instead of changing this one.
    /// </summary>
    internal struct Force
    {
        public double X { get; }
        public double Y { get; }

        public Force(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Force Add(Force f) => new Force(X + f.X, Y + f.Y);

        public Force Subtract(Force f) => new Force(X - f.X, Y - f.Y);
    }

    internal struct VertexSurroundings
    {
        /// <summary>
        /// Because zones is an array, copies of this struct share it, so a write through any copy
        /// is seen by all of them.
        /// </summary>
        private readonly double[] zones;
        private readonly Vertex center;

        public VertexSurroundings(Vertex center)
        {
            this.center = center;
            zones = new double[8];
            for (int i = 0; i < zones.Length; i++)
            {
                zones[i] = PositionRedrawer.MaximumMoveDistance.Value;
            }
        }

        public void Update()
        {
            LineSegment[] sides = PositionRedrawer.GetSides();
            for (int i = 0; i < 4; i++)
            {
                RelativePoint projection = sides[i].GetProjectedPointOntoLine(center.Point).Value;
                // A third of the gap to the side becomes the limit; at or below the minimum vertex
                // distance it is zeroed, which blocks movement in those zones.
                double surroundingZoneForSide = (center.Point.DistanceFrom(projection) / 3).Value;
                if (surroundingZoneForSide <= PositionRedrawer.MinimumVerticesDistance.Value)
                {
                    surroundingZoneForSide = 0;
                }

                int UpdatingBaseZoneIndex;
                switch (i)
                {
                    case 0: //Left
                        UpdatingBaseZoneIndex = 4;
                        break;
                    case 1: //Top
                        UpdatingBaseZoneIndex = 0;
                        break;
                    case 2: //Right
                        UpdatingBaseZoneIndex = 2;
                        break;
                    case 3: //Bottom
                        UpdatingBaseZoneIndex = 6;
                        break;
                    default:
                        throw new InvalidEnumArgumentException();
                }
                // Four consecutive zones, half of the circle, face each side; the index wraps
                // through WrapZoneIndex.
                for (int j = 0; j < 4; j++)
                {
                    // Example: base 6 updates zones 6, 7, 0 and 1 after wrapping.
                    zones[WrapZoneIndex(UpdatingBaseZoneIndex + j)] = Math.Min(zones[WrapZoneIndex(UpdatingBaseZoneIndex + j)], surroundingZoneForSide);
                }
            }
        }

        /// <summary>
        /// With a projection, the distance from this vertex to that point caps five zones around
        /// the projection's direction here, and the opposite five zones of first and second.
        /// Example: a projection in zone 1 caps zones 7, 0, 1, 2 and 3 here, and zones 3 to 7 in
        /// first and second. Without a projection, the distance of each pair caps all zones of both
        /// vertices.
        /// </summary>
        public void Update(ref VertexSurroundings first, ref VertexSurroundings second, RelativePoint? vertexProjection)
        {
            if (vertexProjection != null)
            {
                double surroundingZoneForLine = (center.Point.DistanceFrom((RelativePoint)vertexProjection).Value / 3);
                if (surroundingZoneForLine <= PositionRedrawer.MinimumVerticesDistance.Value)
                {
                    surroundingZoneForLine = 0;
                }

                int zoneIndex = GetZoneIndexWithPoint((RelativePoint)vertexProjection);
                //Middle Zone, applied to all three VertexSurroundings
                for (int j = 0; j < 5; j++)
                {
                    zones[WrapZoneIndex(zoneIndex - 2 + j)] = Math.Min(zones[WrapZoneIndex(zoneIndex - 2 + j)], surroundingZoneForLine);
                    first.zones[WrapZoneIndex(zoneIndex + 2 + j)] = Math.Min(first.zones[WrapZoneIndex(zoneIndex + 2 + j)], surroundingZoneForLine);
                    second.zones[WrapZoneIndex(zoneIndex + 2 + j)] = Math.Min(second.zones[WrapZoneIndex(zoneIndex + 2 + j)], surroundingZoneForLine);
                }
                return;
            }
            //Middle zone, applied to the main vertex
            double surroundingZoneForMiddleVertex = (center.Point.DistanceFrom(first.center.Point).Value / 3);
            if (surroundingZoneForMiddleVertex <= PositionRedrawer.MinimumVerticesDistance.Value)
            {
                surroundingZoneForMiddleVertex = 0;
            }

            //Middle zone, applied to the other singleton vertex
            double surroundingZoneForIntersectingSingletonVertex = (center.Point.DistanceFrom(second.center.Point).Value / 3);
            if (surroundingZoneForIntersectingSingletonVertex <= PositionRedrawer.MinimumVerticesDistance.Value)
            {
                surroundingZoneForIntersectingSingletonVertex = 0;
            }

            //Applying correct value to all zones
            for (int i = 0; i < zones.Length; i++)
            {
                // Example: distances 9 and 30 give limits 3 and 10 when both exceed the minimum;
                // this vertex is then capped at 3 everywhere, first at 3 and second at 10.
                zones[i] = Math.Min(zones[i], Math.Min(surroundingZoneForMiddleVertex, surroundingZoneForIntersectingSingletonVertex));
                first.zones[i] = Math.Min(first.zones[i], surroundingZoneForMiddleVertex);
                second.zones[i] = Math.Min(second.zones[i], surroundingZoneForIntersectingSingletonVertex);
            }
        }

        public RelativePoint GetMovedVertex(Force force)
        {
            RelativePoint moveVector = new RelativePoint(force.X, force.Y);
            int zoneIndex = GetZoneIndexWithPoint(new RelativePoint(center.Point.X + force.X, center.Point.Y + force.Y));
            // A zero zone or a zero force leaves the vertex where it is.
            if (zones[zoneIndex] == 0 || (force.X == 0 && force.Y == 0))
            {
                return center.Point;
            }
            // Example: force (3, 4) has length 5; with a zone limit of 2, the vertex moves 2 units
            // along that direction.
            double moveDistance = Math.Min(zones[zoneIndex], moveVector.DistanceFrom(new RelativePoint(0, 0)).Value);
            return center.Point.MovePointInDirection(moveVector, new RelativeValue(moveDistance));
        }

        /// <summary>
        /// Angles start at +X and grow toward +Y: 0 is +X, π/2 is +Y and π is -X. A point on the
        /// center gives NaN and zone 0. A point along +X with equal Y gives 2π, which fails every
        /// zone bound and also falls back to 0.
        /// </summary>
        private int GetZoneIndexWithPoint(RelativePoint point)
        {
            double angle = Math.Atan(Math.Abs(point.Y - center.Point.Y) / Math.Abs(point.X - center.Point.X));
            if (point.Y > center.Point.Y) //DOWN
            {
                if (point.X < center.Point.X) //LEFT
                {
                    angle = Math.PI - angle;
                }
            }
            else if (point.X > center.Point.X) //UP RIGHT
            {
                angle = 2 * Math.PI - angle;
            }
            else //UP LEFT
            {
                angle = Math.PI + angle;
            }

            if (double.IsNaN(angle))
            {
                return 0;
            }

            double arc = 2 * Math.PI / zones.Length;
            double zoneEndAngle = arc;
            for (int i = 0; i < zones.Length; i++)
            {
                if (angle < zoneEndAngle)
                {
                    return i;
                }
                zoneEndAngle += arc;
            }
            return 0;
        }

        /// <summary>
        /// Valid for indices from -8 upward; e.g. -1 maps to 7 and 9 maps to 1.
        /// </summary>
        private int WrapZoneIndex(int index) => (index + zones.Length) % zones.Length;
    }

    internal struct RedrawingInfo
    {
        public Force Force;
        public VertexSurroundings Surroundings;

        /// <summary>
        /// Starts with zero force and with every zone at the maximum move distance.
        /// </summary>
        public RedrawingInfo(Vertex vertex)
        {
            this.Force = new Force(0, 0);
            this.Surroundings = new VertexSurroundings(vertex);
        }
    }
}
