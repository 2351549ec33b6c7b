using System.Collections.Generic;
using System.Linq;
using GameModel.Drawing;

namespace UserInterface
{
    internal class EdgeDrawer
    {
        #region Constant angles
        /// <summary>
        /// If two segments make an angle of less then this value, they are considered half-parallel and overlaping.<br />
        /// Half-parallel means that if there is a starting vertex of an edge between two edges, then these two edges will be considered as half-parallel.<br />
        /// The constant is in rad.
        /// </summary>
        private const double startEndAngleTolerance = 1 * System.Math.PI / 180;

        private const double drawingAngleTolerance = System.Math.PI / 4;
        #endregion

        #region Fields

        private Edge drawnEdge;

        private Region surroundingRegion;
        #endregion

        #region Properties
        /// <summary>
        /// For example, an EdgeWidth of 10 gives a minimum gap of 0.5.
        /// </summary>
        private RelativeValue minimunEdgeDistance => position.EdgeWidth / 20;

        private Position position { get; set; }
        #endregion

        #region Public methods
        public void ChangePosition(Position position)
        {
            // A pending drawing belongs to the old position, so it is cancelled there before the
            // switch.
            if (drawnEdge != null)
                CancelDrawing();

            this.position = position;
        }

        /// <summary>
        /// Starts drawing the edge.
        /// </summary>
        /// <param name="startingPoint">The relative value of the point from which the edge will be starting.</param>
        /// <param name="edgeType">Type of the starting edge.</param>
        /// <returns>True if it is possible to detect starting vertex in the starting point, false otherwise.</returns>
        public bool StartDrawing(RelativePoint startingPoint, Edge.EdgeType edgeType)
        {
            var startingVertex = FindClosestGameVertex(startingPoint, position.GameVertexRadius);

            if (startingVertex == null)
                return false;

            try
            {
                // The position's own edge drawing state is the source of truth; drawnEdge mirrors
                // it and must be cleared with it.
                drawnEdge = position.StartEdgeDrawing(startingVertex, edgeType);
            }
            catch (System.InvalidCastException e)
            {
                throw new System.InvalidCastException("There is already another edge drawing in process.");
            }

            return true;
        }

        public void CancelDrawing()
        {
            if (drawnEdge == null)
                throw new System.InvalidOperationException("Edge drawing was not started.");

            position.CancelEdgeDrawing();
            drawnEdge = null;
            surroundingRegion = null;
        }

        /// <summary>
        /// Finishes the edge drawing.
        /// </summary>
        /// <param name="endingPoint">The point in which the edge will be ending.</param>
        /// <returns>List of the drawn edges. Null if it is not possible to detect edge ending vertex in the second point, or if the edge overlaps each other or some other edge found on to draw.</returns>
        public IEnumerable<SmallEdge>? FinishDrawing(RelativePoint endingPoint, bool insertNewVertex)
        {
            if (drawnEdge == null)
                throw new System.InvalidOperationException("Edge drawing was not started.");

            var endingVertex = FindClosestGameVertex(endingPoint, position.GameVertexRadius);

            if (endingVertex == null)
                return null;

            // A line that loops back to its own start needs at least three inner vertices, not all
            // on one line with the start, to enclose anything.
            if (drawnEdge.StartingVertex == endingVertex && (drawnEdge.InnerVertices.Count < 3 ||
                new Polygon(drawnEdge.InnerVertices.Prepend(drawnEdge.StartingVertex).ToArray()).GetOrientation() == Polygon.Orientation.Unknown))
                return null;

            // The region is taken from the midpoint when no segment has fixed it yet, for example
            // when the end is released right next to the start.
            if (surroundingRegion == null)
            {
                var middlePoint = new RelativePoint(
                    (drawnEdge.StartingVertex.Point.X + endingVertex.Point.X) / 2, (drawnEdge.StartingVertex.Point.Y + endingVertex.Point.Y) / 2);

                surroundingRegion = position.GetPointsRegion(middlePoint);
            }

            // Here the closing segment is checked only against the board. Unlike MoveTo, a failure
            // keeps the drawn line unchanged.
            if (NextSmallEdgeIntersectsBoundary(endingVertex, true))
                return null;

            var lastSmallEdge = new SmallEdge(GetLastVertex(), endingVertex);

            var vertexToCutBackTo = IntersectsDrawnLine(lastSmallEdge, true);
            if (vertexToCutBackTo != null)
            {
                // A closing segment that crosses the line cuts it back, and drawing stays in
                // progress.
                RemoveAllFromDrawnEdgeToVertex(vertexToCutBackTo);
                return null;
            }

            // Drawing state is cleared only after a successful finish. Every null return leaves
            // drawing open so the player can continue or cancel.
            var drawnSmallEdges = position.FinishEdgeDrawing(surroundingRegion, endingVertex, insertNewVertex);

            drawnEdge = null;
            surroundingRegion = null;

            return drawnSmallEdges;
        }

        /// <summary>
        /// Moves the drawn edge to the specified point.
        /// </summary>
        /// <param name="point">The point of the end of the drawn edge.</param>
        public void MoveTo(RelativePoint point)
        {
            if (drawnEdge == null)
                throw new System.InvalidOperationException("Edge drawing hassn't started yet.");

            var lastVertex = GetLastVertex();

            // Each pass appends one segment of exactly EdgeLength toward the pointer, so a fast
            // move adds several segments at once. The loop stops once the pointer is within one
            // EdgeLength, or returns early when a segment is rejected or undone.
            while (lastVertex.Point.DistanceFrom(point) > position.EdgeLength)
            {
                bool regionWasNotDeterminedBefore = false;

                var direction = new RelativePoint(point.X - lastVertex.Point.X, point.Y - lastVertex.Point.Y);
                var nextVertex = new Vertex(lastVertex.Point.MovePointInDirection(direction, position.EdgeLength));

                if (surroundingRegion == null)
                {
                    surroundingRegion = position.GetPointsRegion(nextVertex.Point);
                    regionWasNotDeterminedBefore = true;
                }


                if (NextSmallEdgeIntersectsBoundary(nextVertex, false))
                {
                    // The region is cleared only if this pass set it, so a rejected first segment
                    // does not fix the region for later attempts.
                    if (regionWasNotDeterminedBefore)
                        surroundingRegion = null;
                    return;
                }

                var nextSmallEdge = new SmallEdge(lastVertex, nextVertex);

                var vertexToCutBackTo = IntersectsDrawnLine(nextSmallEdge, false);
                if (vertexToCutBackTo != null)
                {
                    // On a crossing or too sharp a turn, the line is cut back to the returned
                    // vertex and the rest of this move is dropped.
                    RemoveAllFromDrawnEdgeToVertex(vertexToCutBackTo);
                    return;
                }

                position.AddVertexToDrawnEdge(nextVertex);

                lastVertex = GetLastVertex();
            }
        }
        #endregion
        public EdgeDrawer(Position position)
        {
            this.position = position;
        }

        /// <summary>
        /// Finds the closest game vertex with remaining lives to the given point.
        /// Returns null if there is no such vertex or it is farther than the maximal distance.
        /// </summary>
        private GameVertex? FindClosestGameVertex(RelativePoint point, RelativeValue maxDistance)
        {
            GameVertex? closestVertex = null;
            var closestDistance = new RelativeValue(double.MaxValue);

            foreach (GameVertex vertex in position.GameVertices)
            {
                // Vertices with no lives left can be neither start nor end of a line.
                if (vertex.Lives <= 0)
                    continue;

                var distance = vertex.Point.DistanceFrom(point);
                if (closestVertex == null || distance < closestDistance)
                {
                    closestVertex = vertex;
                    closestDistance = distance;
                }
            }

            // Only the nearest live vertex is checked against the radius. If it is too far, null
            // is returned even though no other vertex is closer.
            if (closestVertex == null || closestDistance > maxDistance)
                return null;

            return closestVertex;
        }

        private Vertex GetLastVertex()
        {
            // With no inner vertices the line's tip is its starting vertex.
            if (drawnEdge.InnerVertices.Count > 0)
                return drawnEdge.InnerVertices[drawnEdge.InnerVertices.Count - 1];

            return drawnEdge.StartingVertex;
        }

        /// <summary>
        /// If new small edge intersects some other edge of the drawing (which means that this edge should not be added to the drawing). <br />
        /// If it intersects, it returns the ending vertex of previous small edge, otherwise it returns null.
        /// </summary>
        private Vertex? IntersectsDrawnLine(SmallEdge smallEdge, bool isFinalSegment)
        {
            var lineSegment = (LineSegment)smallEdge;
            Vertex previousVertex = drawnEdge.StartingVertex;

            // The newest segment is not tested here, because it shares its end vertex with the new
            // segment and would always count as crossing it.
            for (int i = 0; i < drawnEdge.InnerVertices.Count - 1; i++)
            {
                // When a closing segment returns to the starting vertex, it always touches the
                // first segment there. That first segment is skipped so the loop can still be
                // closed.
                if (!(i == 0 && isFinalSegment && drawnEdge.StartingVertex == smallEdge.Second))
                {
                    var line = new LineSegment(previousVertex.Point, drawnEdge.InnerVertices[i].Point);

                    if (lineSegment.Intersects(line))
                    {
                        return previousVertex;
                    }
                }

                previousVertex = drawnEdge.InnerVertices[i];
            }

            // After the loop, previousVertex is the second-to-last inner vertex, or the start
            // vertex when only one inner vertex exists. So previousSmallEdge runs from the last
            // vertex back along the newest segment.
            if (drawnEdge.InnerVertices.Count > 0 && !isFinalSegment)
            {
                var previousSmallEdge = new LineSegment(drawnEdge.InnerVertices[drawnEdge.InnerVertices.Count - 1].Point, previousVertex.Point);

                // The angle between the new segment and the reversed newest segment is small when
                // the line folds back on itself. Below 45 degrees the turn counts as too sharp and
                // the newest segment is undone.
                if (lineSegment.AngleBetween(previousSmallEdge) < drawingAngleTolerance)
                {
                    return previousVertex;
                }
            }

            return null;
        }

        private bool NextSmallEdgeIntersectsBoundary(Vertex nextVertex, bool isFinalSegment)
        {
            if (surroundingRegion == null)
                throw new System.InvalidOperationException("Surrounding region has not been determined yet.");

            var startingVertex = GetLastVertex();
            bool startingVertexIsGameVertex = startingVertex is GameVertex;

            var nextSmallEdge = new SmallEdge(startingVertex, nextVertex);
            var lineSegment = (LineSegment)nextSmallEdge;

            if (!isFinalSegment)
            {
                // Only intermediate segments are kept away from other game vertices. The closing
                // segment necessarily ends at one.
                foreach (var vertex in surroundingRegion.GetGameVertices())
                {
                    if (vertex != nextSmallEdge.First && vertex != nextSmallEdge.Second)
                    {
                        var projectedPoint = lineSegment.GetProjectedPointOntoLine(vertex.Point);

                        if (projectedPoint != null)
                        {
                            // A projection of null means the vertex lies beyond the segment's
                            // ends, so the distance to the nearer endpoint is used instead.
                            if (vertex.Point.DistanceFrom(projectedPoint.Value) < position.GameVertexRadius / 2)
                                return true;
                        }
                        else if (vertex.Point.DistanceFrom(lineSegment.First) < position.GameVertexRadius / 2 || vertex.Point.DistanceFrom(lineSegment.Second) < position.GameVertexRadius / 2)
                            return true;
                    }
                }
            }

            foreach (var smallEdge in surroundingRegion.GetSmallEdges())
            {
                // Keeps each new inner vertex at least EdgeWidth / 20 away from existing edges.
                // This is skipped for the first segment, whose start lies on a game vertex that
                // existing edges may already touch.
                if (!isFinalSegment && !startingVertexIsGameVertex)
                {
                    RelativePoint? projection = ((LineSegment)smallEdge).GetProjectedPointOntoLine(nextVertex.Point);

                    if (projection != null)
                    {
                        if (projection.Value.DistanceFrom(nextVertex.Point) < minimunEdgeDistance)
                            return true;
                    }
                    else if (smallEdge.First.Point.DistanceFrom(nextVertex.Point) < minimunEdgeDistance || smallEdge.Second.Point.DistanceFrom(nextVertex.Point) < minimunEdgeDistance)
                        return true;
                }

                // Once inner vertices exist, intermediate segments only need a plain crossing
                // test. The angle tests below apply to the first segment and the closing segment,
                // which touch a game vertex.
                if (drawnEdge.InnerVertices.Count != 0 && !isFinalSegment)
                {
                    if (lineSegment.Intersects(smallEdge))
                        return true;

                    continue;
                }

                // The game vertex shared with existing edges is the start for the first segment
                // and the end for the closing one.
                var vertex = isFinalSegment ? nextSmallEdge.Second : nextSmallEdge.First;

                bool smallEdgeStartsWithVertex = smallEdge.First == vertex;
                bool smallEdgeEndsWithVertex = smallEdge.Second == vertex;

                var edgeToDraw = lineSegment;
                // The closing segment is reversed so it also points away from the shared vertex,
                // keeping the angle comparison direction-consistent.
                if (isFinalSegment)
                    edgeToDraw = edgeToDraw.Reverse();

                if (smallEdgeStartsWithVertex)
                {
                    if (edgeToDraw.AngleBetween(smallEdge) < startEndAngleTolerance)
                        return true;
                }
                else if (smallEdgeEndsWithVertex)
                {
                    if (edgeToDraw.AngleBetween(smallEdge.Reverse()) < startEndAngleTolerance)
                        return true;
                }
                else if (edgeToDraw.Intersects(smallEdge))
                    return true;
            }

            return false;
        }

        private void RemoveAllFromDrawnEdgeToVertex(Vertex vertex)
        {
            position.RemoveAllFromDrawnEdgeToVertex(vertex);

            // When everything is undone, the region is released so the next segment determines it
            // afresh.
            if (drawnEdge.InnerVertices.Count == 0)
                surroundingRegion = null;
        }
    }
}
