/*
 * Lays out a position's drawing by a force-directed method inside the unit square. Each Redraw
 * pass resets every vertex's RedrawingInfo and builds fresh per-edge vertex and per-region
 * small-edge quad trees. It then adds up attraction along small edges, vertex repulsion, and
 * vertex-to-edge repulsion, the last also filling each vertex's Surroundings; only then is every
 * vertex moved, after which edges are shortened and subdivided. When the loop ends, the whole
 * drawing is rescaled and centred on 0.5. RedrawEdge runs a similar loop that moves only one
 * edge's inner vertices, against the other vertices and fixed points along the square's sides.
 * Force and Surroundings are shared through each vertex, so resets must come before the compute
 * steps and the move after them.
 */
using System.Linq;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using GameModel.Drawing;
using GameModel;


namespace GameModel
{
    /// <summary>
    /// Json.NET writes instance fields here, so only the position reference is serialised;
    /// constants and static fields are not.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    class PositionRedrawer
    {
        public static readonly RelativeValue MinimumVerticesDistance = new RelativeValue(0.00001);

        public static readonly RelativeValue MaximumMoveDistance = new RelativeValue(0.01);
        
        /// <summary>
        /// Scales delta for repulsion around game vertices, giving a radius of 2 × delta.
        /// </summary>
        private const int gameVertexVertexEmpowerement = 2;

        /// <summary>
        /// Scales delta for the push between an edge's two ends: 3 × delta normally, and 4 × delta
        /// (next constant) when the edge borders the outer region.
        /// </summary>
        private const int gameVerticesOnEdgeEmpowerement = 3;

        private const int gameVerticesOnEdgeHighEmpowerement = 4;

        /// <summary>
        /// The edge quad-tree search radius is max(gamma, 2.001 × 0.01); with gamma below 0.02001,
        /// the radius is 0.02001.
        /// </summary>
        private const double maxDistanceQTCoeff = 2.001;

        /// <summary>
        /// Redraw defaults to 30 passes within 1000 ms, and RedrawEdge to 90 passes within 500 ms.
        /// </summary>
        private const int defaultIterationsNumber = 30;

        private const int defaultEdgeIterationsNumber = 90;

        /// <summary>
        /// In the default overloads, delta = 1 × EdgeLength and gamma = 10 × EdgeWidth.
        /// </summary>
        private const int edgeLengthToDeltaRatio = 1;

        private const int edgeWidthToGammaRatio = 10;

        private const double defaultMaxComputationTime = 1000;

        private const double defaultMaxEdgeComputationTime = 500;

        /// <summary>
        /// StretchDrawing limits: a span above 0.92 is cut to 0.92, a span above 0.8 is kept, and a
        /// smaller span grows by 0.02.
        /// </summary>
        private const double spreadingMaximumSize = .92;

        private const double spreadingPreferredSize = .8;

        private const double defaultExpandingValue = .02;

        private readonly Position position;

        public PositionRedrawer(Position position)
        {
            this.position = position;
        }

        public void Redraw()
        {
            Redraw(defaultIterationsNumber, defaultMaxComputationTime,
                edgeLengthToDeltaRatio * position.EdgeLength, edgeWidthToGammaRatio * position.EdgeWidth);
        }

        /// <summary>
        /// Runs up to iterationsNumber passes, and a null maximumComputationTime removes the time
        /// limit. delta scales attraction and sets the vertex repulsion radii, while gamma sets the
        /// range of vertex-to-edge repulsion.
        /// </summary>
        public void Redraw(int iterationsNumber, double? maximumComputationTime, RelativeValue delta,
            RelativeValue gamma)
        {
            DateTime startingTime = DateTime.Now;
            for (int index = 0; index < iterationsNumber; index++)
            {
                // The clock is checked only at the start of a pass, so a pass begun before the
                // limit still finishes, and the final stretch runs either way.
                if (maximumComputationTime.HasValue && (DateTime.Now - startingTime).TotalMilliseconds > maximumComputationTime)
                    break;

                // Both tree sets are rebuilt every pass, because vertices moved and shortening or
                // subdividing changed which vertices exist.
                RegionEdgesQuadTrees regionsQuadTrees = new RegionEdgesQuadTrees(position);
                EdgesVerticesQuadTrees edgesVerticesQuadTrees = new EdgesVerticesQuadTrees(position);

                // Forces and surroundings are accumulated by adding, so each pass must start them
                // from a reset.
                foreach (Drawing.Vertex vertex in position.Vertices)
                {
                    vertex.ResetRedrawingInfo();
                }

                // All three steps read positions as they were at the start of the pass, since no
                // vertex moves until every force is in.
                ComputeAttractionForces(delta);
                ComputeRepulsionForces(delta, edgesVerticesQuadTrees);
                ComputeEdgeForcesAndSurroundings(gamma, regionsQuadTrees);

                foreach (Drawing.Vertex vertex in position.Vertices)
                {
                    // The move is limited by the surroundings gathered in the edge step, so that
                    // step must run before this loop.
                    vertex.Point = vertex.RedrawingInfo.Surroundings.GetMovedVertex(vertex.RedrawingInfo.Force);
                }

                // Shortening comes before subdividing, so segments that are too long after the
                // merge are split again, up to 1.8 edge lengths.
                position.ShortenEdges();
                double maximumSegmentLengthRatio = 1.8;
                position.SubdivideEdges(maximumSegmentLengthRatio);

                regionsQuadTrees.Clear();
                edgesVerticesQuadTrees.Clear();
            }

            StretchDrawing(spreadingMaximumSize, spreadingPreferredSize, defaultExpandingValue);
        }

        /// <summary>
        /// Each small edge pulls its two ends together with equal and opposite forces: the first
        /// end gets +F toward the second, and the second end gets -F.
        /// </summary>
        private void ComputeAttractionForces(RelativeValue delta)
        {
            foreach (var smallEdge in position.GetSmallEdges())
            {
                var edgeAttractionForceValue =
                    ComputeAttractionForce(smallEdge.First.Point, smallEdge.Second.Point, delta);
                smallEdge.First.RedrawingInfo.Force = smallEdge.First.RedrawingInfo.Force.Add(edgeAttractionForceValue);
                smallEdge.Second.RedrawingInfo.Force =
                    smallEdge.Second.RedrawingInfo.Force.Subtract(edgeAttractionForceValue);
            }
        }

        private void ComputeRepulsionForces(RelativeValue delta, EdgesVerticesQuadTrees edgesVerticesQTrees)
        {
            foreach (var edge in position.Edges)
            {
                // Edges for which IsEmptyEdge is true get no end-to-end push.
                if (!edge.IsEmptyEdge())
                {
                    // Finds the first two regions whose boundaries hold the edge in either
                    // direction, and stops once the second is found.
                    Region firstRegion = null;
                    Region secondRegion = null;
                    foreach (var region in position.GetRegions())
                    {
                        if (region.Boundaries.Any(boundary => boundary.ContainsEdgeOrItsReverse(edge)))
                        {
                            if (firstRegion == null)
                            {
                                firstRegion = region;
                            }
                            else
                            {
                                secondRegion = region;
                                break;
                            }
                        }
                    }

                    // An edge touching the outer region pushes its ends apart over 4 × delta
                    // instead of 3 × delta.
                    int k = firstRegion == position.OuterRegion || secondRegion == position.OuterRegion
                        ? gameVerticesOnEdgeHighEmpowerement
                        : gameVerticesOnEdgeEmpowerement;
                    // The start gets the push away from the end and the end gets the opposite
                    // push, so the two ends separate when closer than k × delta.
                    var repulsionForce = ComputeRepulsionForce(edge.StartingVertex.Point, edge.EndingVertex.Point, k*delta);
                    edge.StartingVertex.RedrawingInfo.Force = edge.StartingVertex.RedrawingInfo.Force.Add(repulsionForce);
                    edge.EndingVertex.RedrawingInfo.Force = edge.EndingVertex.RedrawingInfo.Force.Subtract(repulsionForce);
                }
            }

            // Each game vertex is pushed away from vertices of the edges it does not end, found
            // within 2 × delta through each edge's quad tree.
            var twoDelta = gameVertexVertexEmpowerement * delta;
            foreach (var gameVertex in position.GameVertices)
            {
                foreach (var (edge, quadTree) in edgesVerticesQTrees.QuadTrees)
                {
                    if (gameVertex != edge.StartingVertex && gameVertex != edge.EndingVertex)
                    {
                        foreach (QTVertex nearbyQTVertex in quadTree.GetNearbyItems(gameVertex.Point, twoDelta))
                        {
                            Drawing.Vertex nearbyVertex = nearbyQTVertex.Vertex;
                            var repulsionForceValue =
                                ComputeRepulsionForce(gameVertex.Point, nearbyVertex.Point, twoDelta);
                            gameVertex.RedrawingInfo.Force = gameVertex.RedrawingInfo.Force.Add(repulsionForceValue);
                            // Non-game vertices take the equal and opposite push. A nearby game
                            // vertex gets no reaction here and is pushed only when it is the outer
                            // loop's own game vertex.
                            if (!(nearbyVertex is GameVertex))
                            {
                                nearbyVertex.RedrawingInfo.Force =
                                    nearbyVertex.RedrawingInfo.Force.Subtract(repulsionForceValue);
                            }
                        }
                    }
                }
            }

            // Inner vertices of each edge are pushed away from non-game vertices of every other
            // edge within delta. Only the inner vertex gets a force; the other edge's vertex gets
            // its own when that edge is the outer loop.
            foreach (var edge in position.Edges)
            {
                foreach (var (secondEdge, quadTree) in edgesVerticesQTrees.QuadTrees)
                {
                    // An edge is never tested against its own tree, which would pair an inner
                    // vertex with itself at distance zero.
                    if (edge != secondEdge)
                    {
                        foreach (var innerVertex in edge.InnerVertices)
                        {
                            foreach (QTVertex nearbyQTVertex in quadTree.GetNearbyItems(innerVertex.Point, delta))
                            {
                                if (!(nearbyQTVertex.Vertex is GameVertex))
                                {
                                    Drawing.Vertex nearbyVertex = nearbyQTVertex.Vertex;
                                    var repulsionForceValue =
                                        ComputeRepulsionForce(innerVertex.Point, nearbyVertex.Point, delta);
                                    innerVertex.RedrawingInfo.Force =
                                        innerVertex.RedrawingInfo.Force.Add(repulsionForceValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each region, every vertex is tested against nearby small edges of that same region,
        /// so a vertex on the boundaries of several regions is tested once per region.
        /// </summary>
        private void ComputeEdgeForcesAndSurroundings(RelativeValue gamma, RegionEdgesQuadTrees regionQTrees)
        {
            LineSegment[] drawingFrameSides = GetSides();

            foreach (var (region, edgeQuadTree) in regionQTrees.QuadTrees)
            {
                foreach (Drawing.Vertex vertex in region.GetVertices())
                {
                    // The search radius never falls below 0.02001, even when gamma is smaller.
                    foreach (QTEdge nearbyQTSmallEdge in edgeQuadTree.GetNearbyItems(vertex.Point,
                        new RelativeValue(Math.Max(gamma.Value, maxDistanceQTCoeff * MaximumMoveDistance.Value))))
                    {
                        SmallEdge smallEdge = nearbyQTSmallEdge.Edge;
                        // A small edge is skipped when the vertex is one of its ends.
                        if (vertex != smallEdge.First && vertex != smallEdge.Second)
                        {
                            // A null projection gives zero force in
                            // ComputeEdgeVertexRepulsionForce but is still passed to
                            // Surroundings.Update.
                            RelativePoint? vertexProjection =
                                ((LineSegment) smallEdge).GetProjectedPointOntoLine(vertex.Point);
                            Force edgeRepulsionForce = ComputeEdgeVertexRepulsionForce(vertex, vertexProjection, gamma);
                            vertex.RedrawingInfo.Force = vertex.RedrawingInfo.Force.Add(edgeRepulsionForce);
                            // Each end of the small edge takes the full opposite force, not half
                            // of it.
                            smallEdge.First.RedrawingInfo.Force =
                                smallEdge.First.RedrawingInfo.Force.Subtract(edgeRepulsionForce);
                            smallEdge.Second.RedrawingInfo.Force =
                                smallEdge.Second.RedrawingInfo.Force.Subtract(edgeRepulsionForce);
                            // The ends' surroundings are passed by ref, so this one call can
                            // change the vertex's surroundings and those of both ends.
                            vertex.RedrawingInfo.Surroundings.Update(ref smallEdge.First.RedrawingInfo.Surroundings,
                                ref smallEdge.Second.RedrawingInfo.Surroundings, vertexProjection);
                        }
                    }

                    // Vertices of the outer region are also pushed off the four sides of the unit
                    // square, and then their surroundings get the parameterless update.
                    if (region.IsOuterRegion())
                    {
                        foreach (LineSegment side in drawingFrameSides)
                        {
                            RelativePoint? vertexProjection = side.GetProjectedPointOntoLine(vertex.Point);
                            vertex.RedrawingInfo.Force = vertex.RedrawingInfo.Force.Add(
                                ComputeEdgeVertexRepulsionForce(vertex, vertexProjection, gamma));
                        }

                        vertex.RedrawingInfo.Surroundings.Update();
                    }
                }
            }
        }


        /// <summary>
        /// Same pull as ComputeAttractionForces, but only along this edge's small edges.
        /// </summary>
        private void ComputeSingleEdgeAttractionForces(Edge edge, RelativeValue delta)
        {
            foreach (var smallEdge in edge.GetSmallEdges())
            {
                var edgeAttractionForceValue =
                    ComputeAttractionForce(smallEdge.First.Point, smallEdge.Second.Point, delta);
                smallEdge.First.RedrawingInfo.Force = smallEdge.First.RedrawingInfo.Force.Add(edgeAttractionForceValue);
                smallEdge.Second.RedrawingInfo.Force =
                    smallEdge.Second.RedrawingInfo.Force.Subtract(edgeAttractionForceValue);
            }
        }

        /// <summary>
        /// Applies three pushes to this edge's inner vertices only. The first two use no quad tree:
        /// all pairs are tested, and ComputeRepulsionForce returns zero beyond its radius.
        /// </summary>
        private void ComputeSingleEdgeRepulsionForces(Edge edge, RelativeValue delta, QuadTree<QTPoint> sideVerticesQTree)
        {
            var twoDelta = gameVertexVertexEmpowerement * delta;
            foreach (var gameVertex in position.GameVertices)
            {
                if (gameVertex != edge.StartingVertex && gameVertex != edge.EndingVertex)
                {
                    foreach (var innerVertex in edge.InnerVertices)
                    {
                        var repulsionForceValue =
                            ComputeRepulsionForce(gameVertex.Point, innerVertex.Point, twoDelta);
                        // The computed force points the game vertex away from the inner vertex, so
                        // subtracting it pushes the inner vertex away from the game vertex.
                        innerVertex.RedrawingInfo.Force = innerVertex.RedrawingInfo.Force.Subtract(repulsionForceValue);
                    }
                }
            }

            foreach (var secondEdge in position.Edges)
            {
                // The edge's own inner vertices are left out, as in the whole-picture pass; a
                // vertex against itself would give a non-finite force.
                if (secondEdge == edge)
                    continue;
                foreach (var secondInnerVertex in secondEdge.InnerVertices)
                {
                    foreach (var innerVertex in edge.InnerVertices)
                    {
                        var repulsionForceValue =
                            ComputeRepulsionForce(innerVertex.Point, secondInnerVertex.Point, delta);
                        innerVertex.RedrawingInfo.Force =
                            innerVertex.RedrawingInfo.Force.Add(repulsionForceValue);
                    }
                }
            }

            // Last, inner vertices are pushed away from side points within delta, which pushes
            // them in from the square's border.
            foreach (var innerVertex in edge.InnerVertices)
            {
                foreach (QTPoint nearSidePoint in sideVerticesQTree.GetNearbyItems(innerVertex.Point, delta))
                {
                    var repulsionForceValue = ComputeRepulsionForce(innerVertex.Point, nearSidePoint.Point, delta);
                    innerVertex.RedrawingInfo.Force = innerVertex.RedrawingInfo.Force.Add(repulsionForceValue);
                }
            }
        }

        /// <summary>
        /// Vertices of the surrounding region push only on this edge's small edges and get no force
        /// themselves, since only inner vertices are moved; their surroundings are still updated.
        /// </summary>
        private void ComputeSingleEdgeEdgeForcesAndSurroundings(Edge edge, Region edgeSurroundingRegion,
            RelativeValue gamma)
        {
            LineSegment[] drawingFrameSides = GetSides();

            foreach (Drawing.Vertex vertex in edgeSurroundingRegion.GetVertices())
            {
                foreach (var smallEdge in edge.GetSmallEdges())
                {
                    if (vertex != smallEdge.First && vertex != smallEdge.Second)
                    {
                        LineSegment segment = smallEdge;
                        RelativePoint? vertexProjection = segment.GetProjectedPointOntoLine(vertex.Point);
                        Force edgeRepulsionForce = ComputeEdgeVertexRepulsionForce(vertex, vertexProjection, gamma);

                        smallEdge.First.RedrawingInfo.Force =
                            smallEdge.First.RedrawingInfo.Force.Subtract(edgeRepulsionForce);
                        smallEdge.Second.RedrawingInfo.Force =
                            smallEdge.Second.RedrawingInfo.Force.Subtract(edgeRepulsionForce);
                        vertex.RedrawingInfo.Surroundings.Update(ref smallEdge.First.RedrawingInfo.Surroundings,
                            ref smallEdge.Second.RedrawingInfo.Surroundings, vertexProjection);
                    }
                }
            }

            foreach (var innerVertex in edge.InnerVertices)
            {
                // Each inner vertex is tested against every small edge of the position, plus this
                // edge's own, except the two small edges it ends, whatever region they lie in.
                foreach (var smallEdge in position.GetSmallEdges().Union(edge.GetSmallEdges()))
                {
                    if (innerVertex != smallEdge.First && innerVertex != smallEdge.Second)
                    {
                        LineSegment segment = smallEdge;
                        RelativePoint? vertexProjection = segment.GetProjectedPointOntoLine(innerVertex.Point);
                        Force edgeRepulsionForce =
                            ComputeEdgeVertexRepulsionForce(innerVertex, vertexProjection, gamma);

                        innerVertex.RedrawingInfo.Force = innerVertex.RedrawingInfo.Force.Add(edgeRepulsionForce);
                        smallEdge.First.RedrawingInfo.Force =
                            smallEdge.First.RedrawingInfo.Force.Subtract(edgeRepulsionForce);
                        smallEdge.Second.RedrawingInfo.Force =
                            smallEdge.Second.RedrawingInfo.Force.Subtract(edgeRepulsionForce);
                        innerVertex.RedrawingInfo.Surroundings.Update(ref smallEdge.First.RedrawingInfo.Surroundings,
                            ref smallEdge.Second.RedrawingInfo.Surroundings, vertexProjection);
                    }
                }

                // The frame-side push applies only when the surrounding region is the outer one.
                if (edgeSurroundingRegion.IsOuterRegion())
                {
                    foreach (LineSegment side in drawingFrameSides)
                    {
                        RelativePoint? vertexProjection = side.GetProjectedPointOntoLine(innerVertex.Point);
                        innerVertex.RedrawingInfo.Force = innerVertex.RedrawingInfo.Force.Add(
                            ComputeEdgeVertexRepulsionForce(innerVertex, vertexProjection, gamma));
                    }

                    innerVertex.RedrawingInfo.Surroundings.Update();
                }
            }
        }

        /// <summary>
        /// The region is found from a point on the edge. With 5 inner vertices the index is (5 - 1)
        /// / 2 = 2, the true middle; with 4 it is index 1, the lower of the two middles; with none,
        /// the point is the midpoint of the two ends.
        /// </summary>
        private Region GetEdgeSurroundingRegion(Edge edge)
        {
            RelativePoint middle;
            if (edge.InnerVertices.Count != 0)
            {
                middle = edge.InnerVertices[(edge.InnerVertices.Count - 1) / 2].Point;
            }
            else
            {
                middle = RelativePoint.GetMiddlePoint(edge.StartingVertex.Point, edge.EndingVertex.Point);
            }

            return position.GetPointsRegion(middle);
        }

        public void RedrawEdge(Edge edge)
        {
            RedrawEdge(edge, defaultEdgeIterationsNumber, defaultMaxEdgeComputationTime,
                edgeLengthToDeltaRatio * position.EdgeLength, edgeWidthToGammaRatio * position.EdgeWidth);
        }

        public void RedrawEdge(Edge edge, int iterationsNumber, double? maximumComputationTime, RelativeValue delta,
            RelativeValue gamma)
        {
            // Every vertex is reset once here, so forces and surroundings on vertices outside the
            // edge carry over between passes; inside the loop only the edge's inner vertices are
            // reset.
            DateTime startingTime = DateTime.Now;

            foreach (Drawing.Vertex vertex in position.Vertices)
            {
                vertex.ResetRedrawingInfo();
            }

            // Side points are spaced delta apart, and the region is chosen once, before any inner
            // vertex moves.
            QuadTree<QTPoint> sidePointsQT = CreateSidePointsQT(delta);
            Region edgeSurroundingRegion = GetEdgeSurroundingRegion(edge);

            for (int index = 0; index < iterationsNumber; index++)
            {
                if (maximumComputationTime.HasValue && (DateTime.Now - startingTime).TotalMilliseconds > maximumComputationTime)
                    break;

                // The list is read again on each pass, so vertices added by SubdivideEdge are
                // reset and moved from the next pass on.
                foreach (Drawing.Vertex vertex in edge.InnerVertices)
                    vertex.ResetRedrawingInfo();

                ComputeSingleEdgeAttractionForces(edge, delta);
                ComputeSingleEdgeRepulsionForces(edge, delta, sidePointsQT);
                ComputeSingleEdgeEdgeForcesAndSurroundings(edge, edgeSurroundingRegion, gamma);

                foreach (Drawing.Vertex vertex in edge.InnerVertices)
                    vertex.Point = vertex.RedrawingInfo.Surroundings.GetMovedVertex(vertex.RedrawingInfo.Force);

                // Only this edge is shortened and subdivided, and no StretchDrawing follows, so
                // the rest of the drawing keeps its scale.
                position.ShortenEdge(edge);
                double maximumSegmentLengthRatio = 1.8;
                position.SubdivideEdge(edge, maximumSegmentLengthRatio);
            }

            sidePointsQT.Clear();
        }

        /// <summary>
        /// Gives the force on u toward v as (d / delta) × (v - u), of size d² / delta: d = 0.1 and
        /// delta = 0.05 give m = 2 and a force of length 0.2.
        /// </summary>
        private Force ComputeAttractionForce(RelativePoint u, RelativePoint v, RelativeValue delta)
        {
            var uvDistance = u.DistanceFrom(v);
            double m = uvDistance.Value / delta.Value;
            double x = m * (v.X - u.X);
            double y = m * (v.Y - u.Y);
            return new Force(x, y);
        }

        /// <summary>
        /// Gives the force on u away from v as -(beta / d)² × (v - u), of size beta² / d, and zero
        /// once d reaches beta: beta = 0.1 and d = 0.05 give m = -4 and length 0.2.
        /// </summary>
        private Force ComputeRepulsionForce(RelativePoint u, RelativePoint v, RelativeValue beta)
        {
            var uvDistance = v.DistanceFrom(u);
            if (uvDistance >= beta)
                return new Force(0, 0);

            double m = -Math.Pow(beta.Value / uvDistance.Value, 2);
            double x = m * (v.X - u.X);
            double y = m * (v.Y - u.Y);

            return new Force(x, y);
        }

        /// <summary>
        /// Pushes the vertex away from its projection with size (gamma - p)², where p is the
        /// distance to the projection: gamma = 0.01 and p = 0.004 give 0.000036, and the force is
        /// zero when p ≥ gamma.
        /// </summary>
        private Force ComputeEdgeVertexRepulsionForce(Drawing.Vertex vertex, RelativePoint? vertexProjection,
            RelativeValue gamma)
        {
            //If there is no projection on line segment, returns zero force
            if (!vertexProjection.HasValue)
                return new Force(0, 0);

            var projectionDistance = vertex.Point.DistanceFrom(vertexProjection.Value);
            if (projectionDistance >= gamma)
                return new Force(0, 0);

            double m = Math.Pow(Math.Abs(gamma.Value - projectionDistance.Value), 2) / projectionDistance.Value;
            double x = m * (vertex.Point.X - vertexProjection.Value.X);
            double y = m * (vertex.Point.Y - vertexProjection.Value.Y);

            return new Force(x, y);
        }

        /// <summary>
        /// Rescales each axis of the bounding box independently and centres it on 0.5, so the
        /// aspect ratio can change.
        /// </summary>
        private void StretchDrawing(double maximumSize = spreadingMaximumSize, double preferredSize = spreadingPreferredSize, double expandingValue = defaultExpandingValue)
        {
            //Computing the extreme points of the points
            double minX = double.PositiveInfinity, maxX = double.NegativeInfinity;
            double minY = double.PositiveInfinity, maxY = double.NegativeInfinity;
            foreach (var vertex in position.Vertices)
            {
                if (vertex.Point.X < minX)
                    minX = vertex.Point.X;
                if (vertex.Point.X > maxX)
                    maxX = vertex.Point.X;
                if (vertex.Point.Y < minY)
                    minY = vertex.Point.Y;
                if (vertex.Point.Y > maxY)
                    maxY = vertex.Point.Y;
            }

            //Computing size of the drawing
            var width = maxX - minX;
            var height = maxY - minY;
            var newWidth = GetNewSizeInDirection(maximumSize, preferredSize, expandingValue, width);
            var newHeight = GetNewSizeInDirection(maximumSize, preferredSize, expandingValue, height);
            //Computing the positions
            foreach (var vertex in position.Vertices)
            {
                RelativePoint newPoint = new RelativePoint();
                // A zero span on an axis, such as a single vertex, puts every vertex at 0.5 on
                // that axis.
                if (width != 0)
                    newPoint = newPoint.WithX(.5 - newWidth / 2 + (vertex.Point.X - minX) * (newWidth / width));
                else
                    newPoint = newPoint.WithX(.5);

                if (height != 0)
                    newPoint = newPoint.WithY(.5 - newHeight / 2 + (vertex.Point.Y - minY) * (newHeight / height));
                else
                    newPoint = newPoint.WithY(.5);

                vertex.Point = newPoint;
            }
        }

        /// <summary>
        /// Width 0.95 gives 0.92, width 0.85 stays 0.85, and width 0.5 becomes 0.52.
        /// </summary>
        private double GetNewSizeInDirection(double maximumSizeInDirection, double preferredSizeInDirection,
            double expandingSizeInDirection, double currentSizeInDirection)
        {
            if (currentSizeInDirection > maximumSizeInDirection)
            {
                return maximumSizeInDirection;
            }

            if (currentSizeInDirection > preferredSizeInDirection)
            {
                return currentSizeInDirection;
            }

            return currentSizeInDirection + expandingSizeInDirection;
        }

        private static RelativePoint[] GetCorners()
        {
            return new[]
            {
                new RelativePoint(0, 0), 
                new RelativePoint(1, 0),
                new RelativePoint(0, 1), 
                new RelativePoint(1, 1)
            };
        }

        /// <summary>
        /// Returns the sides in order y = 0, y = 1, x = 0 and x = 1, each spanning 0 to 1.
        /// </summary>
        internal static LineSegment[] GetSides()
        {
            var corners = GetCorners();
            return new[]
            {
                new LineSegment(corners[0], corners[1]),
                new LineSegment(corners[2], corners[3]),
                new LineSegment(corners[0], corners[2]),
                new LineSegment(corners[1], corners[3]),
            };
        }

        /// <summary>
        /// Builds points along the square's border spaced by verticesDensity. First come the x = 0
        /// and x = 1 columns from y = 0 through y = 1, then the y = 0 and y = 1 rows without their
        /// end points, which the columns already hold; a density of 0.25 gives 5 + 5 + 3 + 3 = 16
        /// points.
        /// </summary>
        static List<RelativePoint> GetSidePoints(RelativeValue verticesDensity)
        {
            List<RelativePoint> points = new List<RelativePoint>();
            for (int i = 0; i < 2; i++)
            {
                for (double j = 0; j < 1; j += verticesDensity.Value)
                {
                    points.Add(new RelativePoint(i, j));
                }

                points.Add(new RelativePoint(i, 1));
            }

            for (int i = 0; i < 2; i++)
            {
                for (double j = verticesDensity.Value; j < 1; j += verticesDensity.Value)
                {
                    points.Add(new RelativePoint(j, i));
                }
            }

            return points;
        }

        /// <summary>
        /// Built once per RedrawEdge call and searched by distance in
        /// ComputeSingleEdgeRepulsionForces.
        /// </summary>
        private QuadTree<QTPoint> CreateSidePointsQT(RelativeValue verticesDensity)
        {
            QuadTree<QTPoint> quadTree = new QuadTree<QTPoint>();

            foreach (RelativePoint point in GetSidePoints(verticesDensity))
            {
                quadTree.Insert(new QTPoint(point));
            }

            return quadTree;
        }
    }
}
