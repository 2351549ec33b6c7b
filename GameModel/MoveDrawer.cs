/*
 * Draws a move as an Edge whose inner points run through the inside of a region. It triangulates
 * polygons built from the region's boundaries with TriangleNet, then searches the triangles
 * breadth-first from vertices marked as possible starts to vertices marked as possible ends. The
 * path is the sequence of midpoints of the triangle sides it crosses, rebuilt by walking the
 * search nodes back to their root. A double-boundary move needs one search over the whole region;
 * a single-boundary move first builds a spindle, a chain of sections linking the region's other
 * boundaries, splits the region along it into two polygons, and joins several searches that
 * alternate between them. Triangle IDs act as visited flags and are reset at the start of every
 * search, while check delegates write MeshVertex.BoundaryIndex during a search for callers to read
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameModel.Drawing;
using Newtonsoft.Json;
using Contour = TriangleNet.Geometry.Contour;
using ITriangle = TriangleNet.Geometry.ITriangle;
using TriangleNet.Meshing;
using TriangleNet.Topology;

namespace GameModel
{
    public partial class MoveDrawer
    {
        /// <summary>
        /// Root of a search chain, made for the starting vertex a branch leaves from. It copies
        /// BoundaryIndex when created because check delegates may overwrite BoundaryIndex on this
        /// same shared vertex while other triangles around it are tested; GetPath writes the copy
        /// back, so the returned vertex carries the index of the branch that reached the end.
        /// </summary>
        private class StartingBFSNode : IBFSNode
        {
            public MeshVertex StartingVertex { get; }

            public int StoredBoundaryIndex { get; }

            public StartingBFSNode(MeshVertex startingVertex)
            {
                StartingVertex = startingVertex;
                StoredBoundaryIndex = startingVertex.BoundaryIndex;
            }
        }

        /// <summary>
        /// One triangle reached by the search, holding the two vertices of the side it was entered
        /// through and a link to the node it was entered from. Following the links ends at a
        /// StartingBFSNode because FindPathInMesh seeds every chain with one.
        /// </summary>
        private class InnerBFSNode : IBFSNode
        {
            public ITriangle Triangle { get; }

            public (TriangleNet.Geometry.Vertex, TriangleNet.Geometry.Vertex) IncomingEdge { get; }

            private readonly IBFSNode previousNode;

            public InnerBFSNode(ITriangle triangle, (TriangleNet.Geometry.Vertex, TriangleNet.Geometry.Vertex) incomingEdge, IBFSNode previousNode)
            {
                Triangle = triangle;
                IncomingEdge = incomingEdge;
                this.previousNode = previousNode;
            }

            /// <summary>
            /// Walks the links back to the root, taking the midpoint of each entry side, so points
            /// are gathered from the end backwards and then reversed. Example: a start followed by
            /// triangles entered through sides e1, e2, e3 gathers m3, m2, m1 and returns m1, m2,
            /// m3.
            /// </summary>
            public (MeshVertex, List<RelativePoint>) GetPath()
            {
                List<RelativePoint> innerPoints = new List<RelativePoint>();
                IBFSNode currentNode = this;
                while (currentNode is InnerBFSNode inner)
                {
                    innerPoints.Add(GetMiddlePoint(inner.IncomingEdge.Item1, inner.IncomingEdge.Item2));
                    currentNode = inner.previousNode;
                }
                StartingBFSNode startingNode = (StartingBFSNode)currentNode;
                innerPoints.Reverse();
                // The restore matters because callers read BoundaryIndex from the returned vertex
                // to connect or split polygons.
                startingNode.StartingVertex.BoundaryIndex = startingNode.StoredBoundaryIndex;
                return (startingNode.StartingVertex, innerPoints);
            }
        }

        /// <summary>
        /// Triangulation vertex that keeps a link back to its drawing vertex. PathType tells the path
        /// search whether the vertex may begin or end a path. Vertices without this type are plain
        /// triangulation vertices and are never endpoints.
        /// </summary>
        internal class MeshVertex : TriangleNet.Geometry.Vertex
        {
            public Drawing.Vertex DrawingVertex { get; set; }
            /// <summary>
            /// Set only by the four-argument constructor, used by the spindle mesh and the
            /// double-boundary mesh so a reached vertex tells which boundary it lies on; null
            /// otherwise.
            /// </summary>
            public Boundary Boundary { get; set; }
            /// <summary>
            /// Position of the vertex on its boundary or polygon. The four-argument constructor
            /// sets it; the spindle and splitting-curve checks overwrite it during a search with
            /// the polygon index at which the path leaves or reaches the vertex.
            /// </summary>
            public int BoundaryIndex { get; set; }
            public VertexType PathType { get; }

            public MeshVertex(Drawing.Vertex vertex, VertexType type) : base(vertex.Point.X, vertex.Point.Y)
            {
                DrawingVertex = vertex;
                PathType = type;
            }

            public MeshVertex(Drawing.Vertex vertex, Boundary boundary, int vertexIndex, VertexType type) : base(vertex.Point.X, vertex.Point.Y)
            {
                DrawingVertex = vertex;
                Boundary = boundary;
                BoundaryIndex = vertexIndex;
                PathType = type;
            }

            /// <summary>
            /// PathStartingEndingVertex answers true both here and in IsEndingVertex, so a closed
            /// move can begin and end at one triangulation vertex.
            /// </summary>
            public bool IsStartingVertex()
            {
                return PathType == VertexType.PathStartingVertex || PathType == VertexType.PathStartingEndingVertex;
            }

            public bool IsEndingVertex()
            {
                return PathType == VertexType.PathEndingVertex || PathType == VertexType.PathStartingEndingVertex;
            }

            public enum VertexType
            {
                // not necesserily end of curve - boundry edge can separate region to more regions
                // if an edge is a part of multiple regions, then it has to be the starting vertex in all of them
                PathStartingVertex,

                // if an edge is a part of multiple regions, then it has to be the ending vertex in all of them
                PathEndingVertex,

                // if the starting and ending vertex of a curve coincide
                PathStartingEndingVertex
            }
        }

        /// <summary>
        /// Chain of sections, each a list of drawing vertices crossing the region, where
        /// Boundaries[i] is the boundary reached at the end of Sections[i]. GetSpindle adds one
        /// boundary per section except the final one, so Boundaries holds one entry fewer than
        /// Sections. As a struct holding list references, its copies share the same lists, so
        /// Reverse through any copy is seen by all of them.
        /// </summary>
        public struct Spindle
        {
            public List<List<Vertex>> Sections;
            internal List<Boundary> Boundaries;

            /// <summary>
            /// Smallest vertex count CreateSectionInnerVertices returns, so every section has a
            /// middle vertex for SB_GetSectionEndingVertex to pick.
            /// </summary>
            private const int sectionVerticesMininimumNumber = 1;

            public void AddSection(List<Vertex> innerVertices)
            {
                // The copy keeps later changes to the caller's list, such as Clear or further Add
                // calls, out of the stored section.
                List<Vertex> innerVerticesCopy = new List<Vertex>(innerVertices);
                Sections.Add(innerVerticesCopy);
            }

            /// <summary>
            /// Reversing both lists keeps Boundaries[j] between Sections[j] and Sections[j+1]:
            /// sections S0, S1, S2 with boundaries B0, B1 become S2, S1, S0 with B1, B0, and B1
            /// still separates the new first and second sections. Each section is also reversed so
            /// its vertices run in the new direction.
            /// </summary>
            public void Reverse()
            {
                Boundaries.Reverse();
                Sections.Reverse();
                foreach (List<Vertex> section in Sections) section.Reverse();
            }

            /// <summary>
            /// Turns each path point into a new drawing vertex; if there are fewer than the
            /// minimum, it pads towards the ending vertex with midpoints. Example: no points, start
            /// (0,0), end (1,0) gives one vertex at (0.5,0).
            /// </summary>
            public static List<Vertex> CreateSectionInnerVertices(Vertex startingVertex, List<RelativePoint> innerPoints, Vertex endingVertex)
            {
                List<Vertex> sectionVertices = new List<Vertex>(Math.Max(innerPoints.Count, sectionVerticesMininimumNumber));
                foreach (RelativePoint point in innerPoints)
                    sectionVertices.Add(new Vertex(point));
                // The bound is recomputed on each pass while Count grows; with a minimum of one,
                // at most one vertex is added.
                for (int i = 0; i < sectionVerticesMininimumNumber - sectionVertices.Count; i++)
                    if (sectionVertices.Count == 0)
                        sectionVertices.Add(new Vertex(RelativePoint.GetMiddlePoint(startingVertex.Point, endingVertex.Point)));
                    else sectionVertices.Add(new Vertex(RelativePoint
                        .GetMiddlePoint(sectionVertices[^1].Point, endingVertex.Point)));

                return sectionVertices;
            }
        }

        /// <summary>
        /// Visited markers stored in the TriangleNet triangle ID field. FindStartingTriangles
        /// resets every triangle to opened before a search, and the search marks a triangle closed
        /// when it is queued, so a triangle is entered at most once per search.
        /// </summary>
        private const int openedTriangleID = 0;
        private const int closedTriangleID = 1;

        internal const double MaximumArea = 0.005;
        internal const int MinimumAngle = 30;
        internal const int SteinerPoints = 0;
        public readonly Position position;

        /// <summary>
        /// Decides whether a candidate start or end vertex is accepted, given a point inside the
        /// triangle the path would use there: the midpoint of the side opposite the start, the
        /// triangle's centroid, or the midpoint of the entry side. Several implementations also
        /// store the matched polygon index in BoundaryIndex as a side effect.
        /// </summary>
        private delegate bool VertexIndexCheck(MeshVertex meshVertex, RelativePoint edgePoint);
        /// <summary>
        /// Builds the triangulation vertex for a drawing vertex the first time that vertex is added
        /// to a mesh polygon, which is where its PathType is chosen.
        /// </summary>
        private delegate TriangleNet.Geometry.Vertex VertexFactor(Vertex vertex);

        public MoveDrawer(Position position)
        {
            this.position = position;
        }

        /// <summary>
        /// Dispatches on the move's runtime type. The spindle is non-null only for single-boundary
        /// moves, and any other move type throws ArgumentException.
        /// </summary>
        public (Edge, IMesh, Spindle?) DrawMove(Move move)
        {
            Region surroundingRegion = move.SurroundingRegion;
            if (move is SingleBoundaryMove sbMove) return DrawMove(sbMove, surroundingRegion);
            if (move is DoubleBoundaryMove dbMove) return DrawMove(dbMove, surroundingRegion);
            throw new ArgumentException("Invalid move type.");
        }

        /// <summary>
        /// Builds the spindle, which splits the region into a primary and a secondary polygon. With
        /// enfolded boundaries, the curve is built piecewise: from the move's start to the middle
        /// vertex of the first section whose boundary qualifies, then crossing to later sections on
        /// alternating polygons, and finally from the last reached section vertex to the move's
        /// end. Each piece is found by a fresh mesh and search, and the polygon just used is cut
        /// along the piece so later searches stay on one side of it.
        /// </summary>
        private (Edge, IMesh, Spindle?) DrawMove(SingleBoundaryMove move, Region surroundingRegion)
        {
            (List<Boundary> enfolded, bool isMajorSurrounded) = move.GetEnfoldedBoundaries();
            // Compared only with the move's boundary below, to decide whether that boundary must
            // be added to the first mesh as a hole contour.
            Boundary borderBoundary = surroundingRegion.GetBorderBoundary();
            (Polygon primary, Spindle spindle, Polygon secondary) = GetSpindle(move, move.First.ParentBoundary, surroundingRegion);

            // With nothing enfolded, one of the empty-move routines draws the whole curve in the
            // primary polygon, and the spindle is returned as GetSpindle oriented it.
            if (enfolded.Count == 0)
            {
                var (edgeEmptySB, meshEmptySB) = DrawEmptySBMove(move, surroundingRegion, primary, isMajorSurrounded);
                return (edgeEmptySB, meshEmptySB, spindle);
            }

            List<Vertex> moveInnerVertices = new List<Vertex>();
            Boundary moveBoundary = move.First.ParentBoundary;
            int moveStartingBoundaryIndex = move.First.Index;
            int moveEndingBoundaryIndex = move.Second.Index;
            GameVertex moveStartingVertex = moveBoundary.GameVerticesChain[moveStartingBoundaryIndex];
            GameVertex moveEndingVertex = moveBoundary.GameVerticesChain[moveEndingBoundaryIndex];
            bool borderBoundaryMove = borderBoundary == moveBoundary;
            // Reversal happens when isMajorSurrounded is false; it changes which section
            // FindNextSpindleSectionToIntersect returns first and which vertex
            // lastSectionLastVertex picks below.
            if (!isMajorSurrounded)
                spindle.Reverse();
            bool primaryPolygonSide = true;
            IMesh? mesh = null;
            // Read after the possible reversal; every UpdateBorderPolygon call below keeps
            // whichever split half contains this vertex.
            Vertex lastSectionLastVertex = spindle.Sections[^1][^1];

            // while there is a curve to be drawn between borderPolygon and spindle
            // first intersected spindle section from the beginning
            int section = FindNextSpindleSectionToIntersect(spindle, 0, enfolded, primaryPolygonSide);

            // first mesh for the first section
            Vertex thisStartingVertex = moveStartingVertex;
            // The piece's target is the middle vertex of the chosen section, index Count/2: index
            // 2 of a five-vertex section, index 0 of a one-vertex section.
            Vertex thisEndingVertex = SB_GetSectionEndingVertex(spindle, section);
            // The move boundary is added as an inner contour only when it is not the region's
            // border boundary; otherwise its vertices already lie on the primary polygon.
            mesh = SB_GetMesh(primary,
                borderBoundaryMove ? null : moveBoundary,
                thisStartingVertex,
                thisEndingVertex);
            // Only this first mesh goes back to the caller; the meshes built later stay local.
            IMesh resultMesh = mesh;

            // A start is accepted only when the region maps the move's starting vertex, seen from
            // this edge point, to move.First.Index, so the path leaves that vertex on the side
            // belonging to the move's own occurrence.
            VertexIndexCheck startingIndexCheck = (_, edgePoint) =>
                moveStartingBoundaryIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(moveBoundary, moveStartingVertex, edgePoint);

            (_, List<RelativePoint>? innerPointsList, MeshVertex pathEndingVertex) = FindPathInMesh(mesh, startingIndexCheck);

            List<Vertex>? verticesList = innerPointsList.ToDrawingVertices();
            // Extend receives both the converted path points and the section vertex the path
            // reached.
            moveInnerVertices.Extend(verticesList, pathEndingVertex);
            // With an inner move boundary, UpdateBorderPolygon joins that boundary into the
            // primary polygon along the new piece; otherwise it splits the primary polygon along
            // the piece and keeps the half holding lastSectionLastVertex.
            primary = UpdateBorderPolygon(
                primary,
                borderBoundaryMove ? null : moveBoundary,
                thisStartingVertex,
                verticesList,
                thisEndingVertex,
                lastSectionLastVertex);

            // The next piece starts at the section vertex just reached and runs on the other side
            // of the spindle.
            primaryPolygonSide = !primaryPolygonSide;

            // while there is not a curve in between the last and the first section
            int firstToIgnore = section + 1;

            // The lambda captures primaryPolygonSide, primary and secondary as variables, so each
            // call uses the side and polygon current at search time, not at creation.
            VertexIndexCheck sectionStartingIndexCheck = (vertex, edgePoint) =>
                // this call can return -1, but in that case the other polygon returns its index
                (primaryPolygonSide ? primary : secondary).GetCorrespondingIndex(vertex.DrawingVertex, edgePoint) != -1;

            // Searching resumes past the last used section, so each section is used at most once
            // and in increasing index order. On the secondary side the search falls back to the
            // last section; the following primary-side search then starts past it and returns -1,
            // which ends the loop.
            section = FindNextSpindleSectionToIntersect(spindle, firstToIgnore, enfolded, primaryPolygonSide);
            while (section != -1)
            {
                thisStartingVertex = thisEndingVertex;
                thisEndingVertex = SB_GetSectionEndingVertex(spindle, section);
                // Each middle piece triangulates the current side's polygon without a hole, from
                // the previous section vertex to the next one.
                mesh = SB_GetMesh(primaryPolygonSide ? primary : secondary,
                    null,
                    thisStartingVertex,
                    thisEndingVertex);
                (_, innerPointsList, pathEndingVertex) = FindPathInMesh(mesh, sectionStartingIndexCheck);

                verticesList = innerPointsList.ToDrawingVertices();
                moveInnerVertices.Extend(verticesList, pathEndingVertex);
                // The polygon that was just searched is cut along the piece; the other one is kept
                // for the next alternate step.
                if (primaryPolygonSide)
                    primary = UpdateBorderPolygon(primary, null, thisStartingVertex, verticesList, thisEndingVertex, lastSectionLastVertex);
                else
                    secondary = UpdateBorderPolygon(secondary, null, thisStartingVertex, verticesList, thisEndingVertex, lastSectionLastVertex);
                primaryPolygonSide = !primaryPolygonSide;
                firstToIgnore = section + 1;
                section = FindNextSpindleSectionToIntersect(spindle, firstToIgnore, enfolded, primaryPolygonSide);
            }

            // handle the last part that is still not calculated - from the end of teh spindle
            // to the end of the move curve, the answer lies on the same side where the last
            // thisEndingVertex lies, that is still considered here a primaryPolygonSide
            thisStartingVertex = thisEndingVertex;
            thisEndingVertex = moveEndingVertex;
            // The closing piece is searched in the primary polygon, from the last section vertex
            // reached to the move's ending vertex.
            mesh = SB_GetMesh(primary, null, thisStartingVertex, thisEndingVertex);

            // The special case covers a move that starts and ends at the same index of an inner
            // boundary with more than one game vertex. There the index lookup would accept both
            // sides of the vertex, so the side is instead chosen by the position relative to the
            // curve's own start.
            VertexIndexCheck endIndexCheck = (_, edgePoint) =>
            {
                if (!borderBoundaryMove && moveBoundary.GameVerticesChain.Count != 1 && moveStartingBoundaryIndex == moveEndingBoundaryIndex)
                {
                    // (end − 1 + Count) % Count picks the drawing edge just before the ending
                    // vertex, wrapping around: an ending index of 0 with 4 edges gives edge 3. The
                    // first point of that edge's last small edge lies on the boundary next to the
                    // vertex.
                    RelativePoint pointOnBoundary = moveBoundary
                        .DrawingEdgesChain[(moveEndingBoundaryIndex - 1 + moveBoundary.DrawingEdgesChain.Count) % moveBoundary.DrawingEdgesChain.Count]
                        .GetLastSmallEdge().First.Point;
                    RelativePoint movePointLastEnding = moveEndingVertex.Point;
                    RelativePoint movePointSecondOfFirstInner = moveInnerVertices[0].Point;
                    // The edge point is accepted only when it lies to the right of the triplet
                    // formed by that boundary point, the shared start and end vertex, and the
                    // first inner vertex of the curve.
                    return RelativePoint.GetPointPositionToTriplet(pointOnBoundary, movePointLastEnding, movePointSecondOfFirstInner, edgePoint)
                           == RelativePoint.PointTripletPosition.PointOnTheRight;
                }
                return moveEndingBoundaryIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(moveBoundary, moveEndingVertex, edgePoint);
            };
            (_, innerPointsList, _) = FindPathInMesh(mesh, sectionStartingIndexCheck, endIndexCheck);

            // The closing piece has no reached section vertex to add, so only its path points are
            // appended.
            foreach (RelativePoint innerPoint in innerPointsList)
                moveInnerVertices.Add(new Vertex(innerPoint));
            // The edge runs from the move's start through every collected vertex to its end; the
            // mesh returned is the first one built.
            return (new Edge(moveStartingVertex, moveInnerVertices.ToArray(), moveEndingVertex), resultMesh, spindle);
        }

        // there exists only one way, how to draw an inner move around a single border point - simply
        // two middle points of triangle sides
        private (Edge, IMesh) DrawEmptySBMove(SingleBoundaryMove move, Region surroundingRegion, Polygon primaryPolygon, bool useUnreversedEnfolding)
        {
            // Chooses among three drawers for a move whose region holds no enfolded boundaries.
            Boundary parentBoundary = move.First.ParentBoundary;

            // Null means the move lies on the region's border boundary, so no inner contour is
            // needed.
            Boundary? innerMoveBoundary = surroundingRegion.IsBorderBoundary(parentBoundary) ? null : parentBoundary;

            // A same-index move goes to the two-point drawer when on the border, on a singleton
            // boundary, or with unreversed enfolding; other same-index moves on inner boundaries
            // use the splitting-curve path.
            if (move.First.Index == move.Second.Index)
            {
                if (innerMoveBoundary == null || parentBoundary.IsSingleton() || useUnreversedEnfolding)
                    return DrawSimpleEmptySBMove(move, primaryPolygon, innerMoveBoundary);
            }

            if (innerMoveBoundary == null)
                return DrawBorderBoundaryEmptySBMove(move, surroundingRegion, primaryPolygon);

            return DrawInnerBoundaryEmptySBMove(move, surroundingRegion, primaryPolygon, useUnreversedEnfolding);
        }

        /// <summary>
        /// Joins the inner move boundary to the border polygon with a splitting curve so the region
        /// becomes one polygon, then searches that polygon from the move's start to its end.
        /// </summary>
        private (Edge, IMesh) DrawInnerBoundaryEmptySBMove(SingleBoundaryMove move, Region surroundingRegion, Polygon borderPolygon, bool enfoldedCorrespondsWithMajorBoundaries)
        {
            #region Step 1. - Prepare data for mesh creation

            Boundary moveBoundary = move.First.ParentBoundary;
            GameVertex movePointStarting = move.First.ParentBoundary.GameVerticesChain[move.First.Index];
            GameVertex movePointEnding = move.Second.ParentBoundary.GameVerticesChain[move.Second.Index];
            int startingIndex = move.First.Index;
            int endingIndex = move.Second.Index;

            #endregion Step 1. - Prepare data for mesh creation

            #region Step 2. - Modify border polygon according to the move

            // innerPolygonConnectionIndices is the index range that the inner boundary occupies in
            // connectedPolygon, as computed by GetPolygonWithSplittingCurve.
            var (connectedPolygon, innerPolygonConnectionIndices)
                = GetPolygonWithSplittingCurve(move, borderPolygon, enfoldedCorrespondsWithMajorBoundaries);

            #endregion Step 2. - Modify border polygon according to the move

            #region Step 3. - Get the inner polygon correspondingly to the move and connect it into the Polygon

            // Passing null for the inner boundary relies on it already being part of
            // connectedPolygon's outline.
            IMesh mesh = SB_GetMesh(connectedPolygon, null, movePointStarting, movePointEnding);

            VertexIndexCheck startingIndexCheck;
            VertexIndexCheck endingIndexCheck;
            // For a loop the start and end are one vertex, so the two checks tell its occurrences
            // apart by their index in the connected polygon (the range's two ends); otherwise the
            // region's index lookup on the move boundary is enough.
            if (move.First.Index == move.Second.Index)
            {
                startingIndexCheck = (startingVertex, edgePoint) =>
                    innerPolygonConnectionIndices.Item1 == connectedPolygon.GetCorrespondingIndex(startingVertex.DrawingVertex, edgePoint);
                endingIndexCheck = (endingVertex, edgePoint) =>
                    innerPolygonConnectionIndices.Item2 == connectedPolygon.GetCorrespondingIndex(endingVertex.DrawingVertex, edgePoint);
            }
            else
            {
                startingIndexCheck = (startingVertex, edgePoint) =>
                    startingIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(moveBoundary, startingVertex.DrawingVertex, edgePoint);
                endingIndexCheck = (endingVertex, edgePoint) =>
                    endingIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(moveBoundary, endingVertex.DrawingVertex, edgePoint);
            }

            // The reached vertices are not used; only the path points are, because the edge ends
            // are the move's game vertices.
            var (_, innerPointsList, _) = FindPathInMesh(mesh, startingIndexCheck, endingIndexCheck);

            #endregion Step 3. - Get the inner polygon correspondingly to the move and connect it into the Polygon

            Edge movePathEdge = new Edge(movePointStarting, innerPointsList.ToDrawingVerticesArray(), movePointEnding);

            return (movePathEdge, mesh);
        }

        /// <summary>
        /// Finds a path from the border polygon to an allowed part of the inner boundary, joins the
        /// two polygons along it, and returns the joined polygon with the index range the inner
        /// boundary takes in it.
        /// </summary>
        private (Polygon, (int, int)) GetPolygonWithSplittingCurve(SingleBoundaryMove move, Polygon borderPolygon, bool enfoldedCorrespondsWithMajorBoundaries)
        {
            (int, int) finalStartingIndicesRange = default((int, int));
            Boundary innerBoundary = move.First.ParentBoundary;
            var (innerMoveBoundaryMesh, innerPolygon, endingIndicesRange)
                = GetSplittingCurveMesh(move, borderPolygon, innerBoundary, enfoldedCorrespondsWithMajorBoundaries);

            // Every border vertex is acceptable as a start; the check only records the border
            // index the path leaves from, which ConnectPolygons needs.
            VertexIndexCheck startingIndexCheck = (startingVertex, edgePoint) =>
            {
                startingVertex.BoundaryIndex = borderPolygon.GetCorrespondingIndex(startingVertex.DrawingVertex, edgePoint);
                return true;
            };

            // Accepts an inner-polygon index inside endIndicesRange, wrapping when the range
            // wraps. A degenerate range (3,3) accepts only 3; (1,4) accepts 2 and 3 and excludes
            // both ends; (5,2) accepts indices below 2 or above 5. The accepted index is stored
            // for ConnectPolygons.
            VertexIndexCheck endingIndexCheck = (endingVertex, edgePoint) =>
            {
                int index = innerPolygon.GetCorrespondingIndex(endingVertex.DrawingVertex, edgePoint);
                bool isValid = false;
                if (endingIndicesRange.Item1 == endingIndicesRange.Item2 && endingIndicesRange.Item1 == index)
                    isValid = true;
                else if (endingIndicesRange.Item1 < endingIndicesRange.Item2
                         && endingIndicesRange.Item1 < index && index < endingIndicesRange.Item2)
                    isValid = true;
                else if (endingIndicesRange.Item1 > endingIndicesRange.Item2 && (index < endingIndicesRange.Item2 || endingIndicesRange.Item1 < index))
                    isValid = true;
                if (isValid)
                {
                    endingVertex.BoundaryIndex = index;
                    return true;
                }
                return false;
            };

            var (startingPoint, innerPointsList, endingPoint)
                = FindPathInMesh(innerMoveBoundaryMesh, startingIndexCheck, endingIndexCheck);
            // ConnectPolygons takes the two recorded indices and the path vertices between them.
            Polygon connectedPolygon = Polygon.ConnectPolygons(
                borderPolygon,
                startingPoint.BoundaryIndex,
                innerPolygon,
                endingPoint.BoundaryIndex,
                innerPointsList.ToDrawingVertices());

            // The range is the start index plus the path length plus one, extended by the inner
            // polygon's length. Example: start index 3, two path points, inner polygon of 5
            // vertices gives (6, 11); a one-vertex inner polygon gives (6, 6) after the decrement.
            finalStartingIndicesRange.Item1 = startingPoint.BoundaryIndex + innerPointsList.Count + 1;
            finalStartingIndicesRange.Item2 = startingPoint.BoundaryIndex + innerPointsList.Count + 1 + innerPolygon.Length;
            if (innerPolygon.Length == 1) finalStartingIndicesRange.Item2--;
            return (connectedPolygon, finalStartingIndicesRange);
        }

        /// <summary>
        /// Builds a mesh whose outer contour is the border polygon, with every vertex a possible
        /// start, and whose inner contour is the move boundary, with the allowed endpoints marked
        /// as ending vertices. It also returns the inner polygon and the range of inner indices
        /// where the path may end.
        /// </summary>
        private (IMesh, Polygon, (int, int)) GetSplittingCurveMesh(
            SingleBoundaryMove move,
            Polygon borderPolygon,
            Boundary innerBoundary,
            bool enfoldedCorrespondsWithMajorBoundaries)
        {
            Polygon innerPolygon;
            // One mapping covers both contours, so a drawing vertex on both becomes one
            // triangulation vertex, typed by whichever contour added it first.
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> polygonVertexMapping = new Dictionary<Vertex, TriangleNet.Geometry.Vertex>();

            (int, int) endIndicesRange = (-1, -1);
            TriangleNet.Geometry.Polygon meshPolygon = new TriangleNet.Geometry.Polygon();
            List<TriangleNet.Geometry.Vertex> verticesSequence = new List<TriangleNet.Geometry.Vertex>();

            foreach (Vertex polygonVertex in borderPolygon)
            {
                AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, polygonVertex,
                    vertex => new MeshVertex(vertex, MeshVertex.VertexType.PathStartingVertex));
            }

            // Contours are added with the hole flag false, so they only constrain the
            // triangulation with segments; the search stops at them because it crosses only sides
            // where GetSegment is null.
            meshPolygon.Add(new Contour(verticesSequence), false);
            verticesSequence.Clear();

            // For a loop, only the move's double point is an ending vertex, and the range
            // collapses to that vertex's position in the sequence.
            if (move.First.Index == move.Second.Index)
            {
                innerPolygon = (Polygon)innerBoundary;
                GameVertex pathDoublePoint = move.First.ParentBoundary.GameVerticesChain[move.First.Index];
                for (int i = 0; i < innerBoundary.DrawingEdgesChain.Count; i++)
                {
                    #region Add data at indices where the split occurs

                    // The position is taken before edge i's starting vertex is added, so it is the
                    // double point's index in the inner contour.
                    if (i == move.First.Index)
                        endIndicesRange = (verticesSequence.Count, verticesSequence.Count);

                    #endregion Add data at indices where the split occurs

                    GameVertex edgeStartingPoint = innerBoundary.DrawingEdgesChain[i].StartingVertex;
                    if (edgeStartingPoint == pathDoublePoint)
                        AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, edgeStartingPoint,
                            vertex => new MeshVertex(vertex, MeshVertex.VertexType.PathEndingVertex));
                    else
                        AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, edgeStartingPoint, DrawingVertexExtesions.ToTriangulationVertex);

                    foreach (Vertex innerEdgeVertex in innerBoundary.DrawingEdgesChain[i].InnerVertices)
                        AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, innerEdgeVertex, DrawingVertexExtesions.ToTriangulationVertex);
                }
            }
            else
            {
                // For two distinct indices, every inner boundary vertex is an ending vertex, and
                // the check later restricts the end to the stretch between the move's two
                // vertices.
                List<Vertex> polygonPoints = new List<Vertex>();
                int startingBoundaryIndex = -1;
                int endingBoundaryIndex = -1;

                for (int i = 0; i < innerBoundary.DrawingEdgesChain.Count; i++)
                {
                    #region Add data at indices where the split occurs

                    if (i == move.First.Index)
                        startingBoundaryIndex = verticesSequence.Count;
                    else if (i == move.Second.Index)
                        endingBoundaryIndex = verticesSequence.Count;

                    #endregion Add data at indices where the split occurs

                    GameVertex edgeStartingPoint = innerBoundary.DrawingEdgesChain[i].StartingVertex;
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, edgeStartingPoint,
                        vertex => new MeshVertex(vertex, MeshVertex.VertexType.PathEndingVertex));
                    polygonPoints.Add(edgeStartingPoint);

                    foreach (Vertex innerEdgeVertex in innerBoundary.DrawingEdgesChain[i].InnerVertices)
                    {
                        AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, innerEdgeVertex,
                            vertex => new MeshVertex(vertex, MeshVertex.VertexType.PathEndingVertex));
                        polygonPoints.Add(innerEdgeVertex);
                    }
                }

                GameVertex pathStartingVertex = move.First.ParentBoundary.GameVerticesChain[move.First.Index];
                GameVertex pathEndingVertex = move.Second.ParentBoundary.GameVerticesChain[move.Second.Index];
                // The end check uses strict inequalities, so two adjacent indices leave no valid
                // index: (s, s+1) when not enfolded, or (last, 0) after the swap below when
                // enfolded. Inserting a middle vertex between the move's vertices gives the range
                // one admissible index.
                if ((!enfoldedCorrespondsWithMajorBoundaries && endingBoundaryIndex - startingBoundaryIndex == 1)
                    || (enfoldedCorrespondsWithMajorBoundaries && startingBoundaryIndex == 0 && endingBoundaryIndex == polygonPoints.Count - 1))
                {
                    InsertNewMiddleVertex(verticesSequence, polygonVertexMapping, polygonPoints, pathStartingVertex, pathEndingVertex,
                        ref startingBoundaryIndex, ref endingBoundaryIndex);
                }

                innerPolygon = new Polygon(polygonPoints.ToArray());
                // With enfolded major boundaries the range is swapped, so the check accepts the
                // wrapped stretch outside the move's vertices instead of the one between them.
                endIndicesRange = enfoldedCorrespondsWithMajorBoundaries
                    ? (endingBoundaryIndex, startingBoundaryIndex)
                    : (startingBoundaryIndex, endingBoundaryIndex);
            }

            // A one-vertex boundary is added as a lone point, since a single vertex cannot form a
            // contour.
            if (verticesSequence.Count == 1)
                meshPolygon.Add(verticesSequence[0]);
            else
                meshPolygon.Add(new Contour(verticesSequence), false);
            verticesSequence.Clear();
            return (TrianglePolygonExtensions.Triangulate(meshPolygon), innerPolygon, endIndicesRange);
        }

        /// <summary>
        /// The factory runs only for the first occurrence of a drawing vertex in a mapping, so the
        /// first caller's choice of PathType sticks for every later occurrence.
        /// </summary>
        private void AddVertexToPolygonSequence(
            List<TriangleNet.Geometry.Vertex> verticesSequence,
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> mapping,
            Vertex vertexToAdd,
            VertexFactor factory)
        {
            // for triangulation vertices storing, the end of one curve and the start of the other are not
            // differentiated - the difference is made when adding the vertex to the current vertex sequence
            if (mapping.TryGetValue(vertexToAdd, out TriangleNet.Geometry.Vertex vertex))
            {
                verticesSequence.Add(vertex);
            }
            else
            {
                vertex = factory(vertexToAdd);
                mapping.Add(vertexToAdd, vertex);
                verticesSequence.Add(vertex);
            }
        }

        /// <summary>
        /// Same reuse rule as AddVertexToPolygonSequence, but places the vertex at a given position
        /// instead of appending it.
        /// </summary>
        private void InsertVertexToPolygonSequence(
            List<TriangleNet.Geometry.Vertex> verticesSequence,
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> mapping,
            int index,
            Vertex vertexToInsert,
            VertexFactor factory)
        {
            // for triangulation vertices storing, the end of one curve and the start of the other are not
            // differentiated - the difference is made when adding the vertex to the current vertex sequence
            if (mapping.TryGetValue(vertexToInsert, out TriangleNet.Geometry.Vertex vertex))
            {
                verticesSequence.Insert(index, vertex);
            }
            else
            {
                vertex = factory(vertexToInsert);
                mapping.Add(vertexToInsert, vertex);
                verticesSequence.Insert(index, vertex);
            }
        }

        /// <summary>
        /// Searches the border polygon from the move's start to its end, using the region's index
        /// lookup at both ends so each path touches the intended occurrence of the vertex.
        /// </summary>
        private (Edge, IMesh) DrawBorderBoundaryEmptySBMove(SingleBoundaryMove move, Region surroundingRegion, Polygon borderPolygon)
        {
            GameVertex movePointStarting = move.First.ParentBoundary.GameVerticesChain[move.First.Index];
            GameVertex movePointEnding = move.Second.ParentBoundary.GameVerticesChain[move.Second.Index];

            IMesh mesh = SB_GetMesh(borderPolygon, null, movePointStarting, movePointEnding);

            Boundary moveBoundary = move.First.ParentBoundary;
            int startingVertexIndex = move.First.Index;
            int endingVertexIndex = move.Second.Index;
            VertexIndexCheck startIndexCheck = (_, edgePoint) =>
                startingVertexIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(moveBoundary, movePointStarting, edgePoint);
            VertexIndexCheck endIndexCheck = (_, edgePoint) =>
                endingVertexIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(moveBoundary, movePointEnding, edgePoint);
            (_, List<RelativePoint>? innerPointsList, _) = FindPathInMesh(mesh, startIndexCheck, endIndexCheck);
            Edge movePathEdge = new Edge(movePointStarting, innerPointsList.ToDrawingVerticesArray(), movePointEnding);

            return (movePathEdge, mesh);
        }

        /// <summary>
        /// A move whose start and end are one point needs no search: the point is typed
        /// PathStartingEndingVertex, and the curve is two points inside the first triangle that
        /// touches it.
        /// </summary>
        private (Edge, IMesh) DrawSimpleEmptySBMove(SingleBoundaryMove move, Polygon borderPolygon, Boundary? innerMoveBoundary)
        {
            GameVertex movePoint = move.First.ParentBoundary.GameVerticesChain[move.First.Index];

            IMesh mesh = SB_GetMesh(borderPolygon, innerMoveBoundary, movePoint, movePoint);

            Triangle trg = GetTriangleWithStartingVertex(mesh);
            (RelativePoint virtualFirst, RelativePoint virtualSecond) = GetTwoInnerVerticesOfTriangle(trg);

            Vertex[] innerVertices = new Vertex[] { new Vertex(virtualFirst), new Vertex(virtualSecond) };

            Edge movePathEdge = new Edge(movePoint, innerVertices, movePoint);
            return (movePathEdge, mesh);
        }

        /// <summary>
        /// Each inner point is the midpoint between the centroid and one of the two vertices other
        /// than the starting one. Example: start (0,0), others (1,0) and (0,1), centroid (1/3,1/3),
        /// giving (2/3,1/6) and (1/6,2/3).
        /// </summary>
        private (RelativePoint, RelativePoint) GetTwoInnerVerticesOfTriangle(Triangle triangle)
        {
            // triangle verteces are not given in particular order, in that case the inner vertex is not necessarily inside the used region
            // triangleCenterOfGravity is always inside the used region
            RelativePoint triangleCenterOfGravity = triangle.GetCenterOfGravity();

            RelativePoint first;
            RelativePoint second;
            int startIndex = triangle.GetStartingVertexIndex();

            RelativePoint firstOtherVertex = triangle.GetVertex((startIndex + 1) % 3).ToRelativePoint();
            RelativePoint secondOtherVertex = triangle.GetVertex((startIndex + 2) % 3).ToRelativePoint();

            first = RelativePoint.GetMiddlePoint(triangleCenterOfGravity, firstOtherVertex);
            second = RelativePoint.GetMiddlePoint(triangleCenterOfGravity, secondOtherVertex);

            return (first, second);
        }

        /// <summary>
        /// Returns the first triangle in the mesh's enumeration that has a starting vertex, or null
        /// when there is none.
        /// </summary>
        private Triangle GetTriangleWithStartingVertex(IMesh mesh)
        {
            foreach (Triangle triangle in mesh.Triangles)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (triangle.GetVertex(i).IsStartingVertex()) return triangle;
                }
            }
            return null;
        }

        /// <summary>
        /// The end index is found on the border polygon from the last path point, and the start
        /// index from the first one. With an inner boundary, the two polygons are joined along the
        /// path; without one, the border polygon is split and the half containing choosingVertex is
        /// kept.
        /// </summary>
        private Polygon UpdateBorderPolygon(Polygon borderPolygon, Boundary? innerBoundary, Vertex startingVertex, IList<Vertex> innerVertices, Vertex endingVertex, Vertex choosingVertex)
        {
            int endingIndexOnPolygon = borderPolygon.GetCorrespondingIndex(endingVertex, innerVertices[^1].Point);
            if (innerBoundary != null)
            {
                int startingIndexOnPolygon = ((Polygon)innerBoundary).GetCorrespondingIndex(startingVertex, innerVertices[0].Point);
                return Polygon.ConnectPolygons((Polygon)innerBoundary, startingIndexOnPolygon, borderPolygon, endingIndexOnPolygon, innerVertices);
            }
            else
            {
                int startIndexOnPolygon = borderPolygon.GetCorrespondingIndex(startingVertex, innerVertices[0].Point);
                var (p1, p2, _) = Polygon.SplitPolygon(borderPolygon, startIndexOnPolygon, endingIndexOnPolygon, innerVertices);
                return p1.Contains(choosingVertex) ? p1 : p2;
            }
        }

        /// <summary>
        /// The middle vertex is taken at Count/2, which exists because CreateSectionInnerVertices
        /// returns at least one vertex.
        /// </summary>
        private Vertex SB_GetSectionEndingVertex(Spindle spindle, int sectionIndex)
        {
            List<Vertex> section = spindle.Sections[sectionIndex];
            return section[section.Count / 2];
        }

        /// <summary>
        /// Outer contour from the border polygon and an optional inner contour from the move
        /// boundary, with only startingVertex and endingVertex typed for the search.
        /// </summary>
        private IMesh SB_GetMesh(Polygon borderPolygon, Boundary? innerMoveBoundary, Vertex startingVertex, Vertex endingVertex)
        {
            TriangleNet.Geometry.Polygon meshPolygon = new TriangleNet.Geometry.Polygon();
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> polygonVertexMapping = new Dictionary<Vertex, TriangleNet.Geometry.Vertex>();
            List<TriangleNet.Geometry.Vertex> verticesSequence = new List<TriangleNet.Geometry.Vertex>();

            foreach (Vertex polygonVertex in borderPolygon)
                AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, polygonVertex,
                    vertex => SB_GetPolygonVertexType(vertex, startingVertex, endingVertex));
            meshPolygon.Add(new Contour(verticesSequence), false);
            verticesSequence.Clear();
            if (innerMoveBoundary != null)
            {
                foreach (Vertex polygonVertex in (Polygon)innerMoveBoundary)
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, polygonVertex,
                        vertex => SB_GetPolygonVertexType(vertex, startingVertex, endingVertex));

                if (verticesSequence.Count == 1)
                    meshPolygon.Add(verticesSequence[0]);
                else
                    meshPolygon.Add(new Contour(verticesSequence), false);
                verticesSequence.Clear();
            }
            return TrianglePolygonExtensions.Triangulate(meshPolygon);
        }

        /// <summary>
        /// Equal start and end yield a single PathStartingEndingVertex; otherwise the start and end
        /// vertices get their own types and every other vertex stays plain.
        /// </summary>
        private TriangleNet.Geometry.Vertex SB_GetPolygonVertexType(Vertex vertex, Vertex startingVertex, Vertex endingVertex)
        {
            if (startingVertex == endingVertex && vertex == startingVertex)
                return new MeshVertex(startingVertex, MeshVertex.VertexType.PathStartingEndingVertex);
            if (vertex == startingVertex)
                return new MeshVertex(startingVertex, MeshVertex.VertexType.PathStartingVertex);
            if (vertex == endingVertex)
                return new MeshVertex(endingVertex, MeshVertex.VertexType.PathEndingVertex);
            return vertex.ToTriangulationVertex();
        }

        /// <summary>
        /// Returns the first section from sectionToStartFrom whose boundary is alive and whose
        /// enfolded status equals the side flag: enfolded boundaries on the primary side, others on
        /// the secondary side. The last section has no boundary and is never tested; the secondary
        /// side falls back to it, while the primary side returns -1.
        /// </summary>
        private int FindNextSpindleSectionToIntersect(Spindle spindle, int sectionToStartFrom, IList<Boundary> enfolded, bool primaryPolygonSide)
        {
            bool sectionFromEnfolded = primaryPolygonSide;
            for (int i = sectionToStartFrom; i < spindle.Sections.Count - 1; i++)
            {
                Boundary boundary = spindle.Boundaries[i];
                bool isEnfolded = enfolded.Contains(boundary);
                if (boundary.IsAlive() && isEnfolded == sectionFromEnfolded) return i;
            }
            if (!primaryPolygonSide) return spindle.Sections.Count - 1;
            return -1;
        }

        /// <summary>
        /// Repeatedly links the border polygon to the nearest remaining boundary with a section,
        /// merging that boundary into the polygon so the next section starts from it. It then draws
        /// a final section back to the border and splits the grown polygon along it. The returned
        /// polygons and spindle are ordered by where the move's starting vertex lies.
        /// </summary>
        private (Polygon, Spindle, Polygon) GetSpindle(SingleBoundaryMove move, Boundary moveBoundary, Region surroundingRegion)
        {
            Polygon? lastConnectedPolygon = null;
            var (borderBoundary, borderPolygon, startingIndicesRange) = GetBorderPolygonAndStartingVertices(move, surroundingRegion, moveBoundary);
            bool moveFormsBorder = borderBoundary == moveBoundary;
            Polygon? innerMovePolygon = moveFormsBorder ? null : (Polygon)moveBoundary;
            // The move's own boundary and the border boundary are excluded; the others become
            // targets, and each is removed when a section reaches it, so the loop runs once per
            // target.
            List<Boundary> boundariesToIntersect = surroundingRegion.Boundaries.ToList();
            boundariesToIntersect.Remove(moveBoundary);
            if (borderBoundary != null && !moveFormsBorder) boundariesToIntersect.Remove(borderBoundary);

            (int, int) finalEndingIndicesRange = startingIndicesRange;

            int firstStartingIndexFromBeginning = -1;
            int firstStartingIndexFromEnd = -1;

            int startingIndex = -1;
            int endingIndex = -1;
            // Before any connection, indices outside the move's span are accepted: with range
            // (-1,-1) any index passes, and with (4,1) on a border move, indices 0 and 5 onward
            // pass. After a connection, only the inclusive range of the last joined polygon
            // passes. The matched index is stored for ConnectPolygons.
            VertexIndexCheck startingIndexCheck = (startingVertex, edgePoint) =>
            {
                int foundIndex = borderPolygon.GetCorrespondingIndex(startingVertex.DrawingVertex, edgePoint);
                if (foundIndex == -1) return false;
                if (lastConnectedPolygon == null)
                {
                    if (foundIndex < startingIndicesRange.Item2 || foundIndex > startingIndicesRange.Item1)
                    {
                        startingVertex.BoundaryIndex = foundIndex;
                        return true;
                    }
                }
                else
                {
                    if (foundIndex >= startingIndicesRange.Item1 && foundIndex <= startingIndicesRange.Item2)
                    {
                        startingVertex.BoundaryIndex = foundIndex;
                        return true;
                    }
                }
                return false;
            };

            Spindle spindle = new Spindle
            {
                Sections = new List<List<Vertex>>(),
                Boundaries = new List<Boundary>()
            };
            while (boundariesToIntersect.Count != 0)
            {
                bool firstSection = lastConnectedPolygon == null;
                // After the first section, starting vertices are marked one index wider on each
                // side than the check allows.
                TriangleNet.Meshing.IMesh mesh = SB_GetSpindleMesh(borderPolygon, innerMovePolygon, firstSection ? null : (startingIndicesRange.Item1 - 1, startingIndicesRange.Item2 + 1), boundariesToIntersect);
                // The first boundary vertex the search reaches decides which boundary the section
                // ends at.
                var (startingPoint, innerPointsList, endingPoint) = FindPathInMesh(mesh, startingIndexCheck);

                // stope the current spindle section at the first boundary in the way
                List<Vertex> innerVertices = Spindle.CreateSectionInnerVertices(startingPoint.DrawingVertex, innerPointsList, endingPoint.DrawingVertex);
                spindle.AddSection(innerVertices);
                spindle.Boundaries.Add(endingPoint.Boundary);
                boundariesToIntersect.Remove(endingPoint.Boundary);

                // connect the two polygons
                lastConnectedPolygon = (Polygon)endingPoint.Boundary;
                startingIndex = startingPoint.BoundaryIndex;
                // The index on the reached polygon is found from the last path point, which is
                // where the section meets it.
                endingIndex = lastConnectedPolygon.Value.GetCorrespondingIndex(endingPoint.DrawingVertex, innerPointsList[^1]);

                // Example: start index 3 and a section of 2 vertices give firstIndex 6; a reached
                // polygon of 5 vertices then gives range (6, 11), and a one-vertex polygon gives
                // (6, 6).
                int firstIndex = startingIndex + innerVertices.Count + 1;
                if (firstSection)
                {
                    firstStartingIndexFromBeginning = startingIndex;
                    // These two values from the first section let later checks convert indices of
                    // the grown polygon back to indices of the original border polygon.
                    firstStartingIndexFromEnd = borderPolygon.Length - startingIndex;
                }
                if (lastConnectedPolygon.Value.Length != 1)
                {
                    startingIndicesRange = (firstIndex, firstIndex + lastConnectedPolygon.Value.Length);
                }
                else
                {
                    startingIndicesRange = (firstIndex, firstIndex);
                }
                // The border polygon now includes the section and the reached boundary, so the
                // next iteration starts from it.
                borderPolygon = Polygon.ConnectPolygons(borderPolygon, startingIndex, lastConnectedPolygon.Value, endingIndex, innerVertices);
            }

            #region Draw the final part of the spindle

            Vertex? finalStartingPoint = null;
            Vertex? finalEndingPoint = null;
            (int, int)? finalStartingIndicesRange = null;
            // Without connections, the final section runs between two border vertices chosen about
            // a third of the way from each end of the allowed stretch. With connections, it starts
            // from the last joined polygon's range.
            if (lastConnectedPolygon == null)
            {
                int offset;
                if (startingIndicesRange != (-1, -1))
                {
                    // The numerator counts the vertices outside the move's span, minus two.
                    // Example: length 8 and range (5,1) leave 1 + 2 = 3 outside vertices; offset
                    // (3−2)/3 = 0, start (5+0+1)%8 = 6, end (1−0−1+8)%8 = 0.
                    offset = (startingIndicesRange.Item2 + (borderPolygon.Length - startingIndicesRange.Item1 - 1) - 2) / 3;
                    startingIndex = (startingIndicesRange.Item1 + offset + 1) % borderPolygon.Length;
                    endingIndex = (startingIndicesRange.Item2 - offset - 1 + borderPolygon.Length) % borderPolygon.Length;
                }
                else
                {
                    // Example: 16 vertices give offset 4, start index 4 and end index 11.
                    offset = (borderPolygon.Length - 2) / 3;
                    startingIndex = offset;
                    endingIndex = borderPolygon.Length - 1 - offset;
                }
                finalStartingPoint = borderPolygon[startingIndex];
                finalEndingPoint = borderPolygon[endingIndex];
                // If both picks land on the same vertex, the start moves back one index, wrapping
                // around.
                if (finalStartingPoint == finalEndingPoint)
                {
                    startingIndex = (startingIndex - 1 + borderPolygon.Length) % borderPolygon.Length;
                    finalStartingPoint = borderPolygon[startingIndex];
                }
            }
            else
            {
                finalStartingIndicesRange = startingIndicesRange;
            }
            // Without connections, only the chosen start index is accepted; otherwise any index in
            // the last joined polygon's inclusive range is accepted.
            VertexIndexCheck finalStartingPointCheck = (startingVertex, edgePoint) =>
            {
                int foundIndex = borderPolygon.GetCorrespondingIndex(startingVertex.DrawingVertex, edgePoint);
                if (foundIndex == -1) return false;
                if (lastConnectedPolygon == null)
                {
                    if (foundIndex == startingIndex)
                    {
                        startingVertex.BoundaryIndex = foundIndex;
                        return true;
                    }
                }
                else if (foundIndex >= finalStartingIndicesRange!.Value.Item1 && foundIndex <= finalStartingIndicesRange.Value.Item2)
                {
                    startingVertex.BoundaryIndex = foundIndex;
                    return true;
                }
                return false;
            };
            VertexIndexCheck finalEndingPointCheck = (endingVertex, edgePoint) =>
            {
                int foundIndex = borderPolygon.GetCorrespondingIndex(endingVertex.DrawingVertex, edgePoint);
                if (foundIndex == -1) return false;
                if (lastConnectedPolygon == null)
                {
                    if (foundIndex == endingIndex)
                    {
                        endingVertex.BoundaryIndex = foundIndex;
                        return true;
                    }
                }
                else
                {
                    // secondPartEnd is the first starting index plus the number of vertices the
                    // polygon has grown by. Example: the first section started at 3 on 10 vertices
                    // (from end 7) and the polygon now has 25, so secondPartEnd is 18, indices 3
                    // to 18 are rejected, and 20 converts to 20 − 15 = 5. The converted index is
                    // then tested like the first section's start; a range of (-1,-1) accepts any
                    // index.
                    int secondPartEnd = borderPolygon.Length - firstStartingIndexFromEnd;
                    if (foundIndex >= firstStartingIndexFromBeginning && foundIndex <= secondPartEnd) return false;
                    int indexConverted = foundIndex;
                    if (foundIndex > firstStartingIndexFromBeginning)
                    {
                        indexConverted -= secondPartEnd - firstStartingIndexFromBeginning;
                    }
                    if (indexConverted < finalEndingIndicesRange.Item2 || indexConverted > finalEndingIndicesRange.Item1)
                    {
                        endingVertex.BoundaryIndex = foundIndex;
                        return true;
                    }
                }
                return false;
            };

            Vertex secondStartingVertex = finalStartingPoint!;
            Vertex secondEndingVertex = finalEndingPoint!;

            TriangleNet.Meshing.IMesh secondMesh = SB_GetSpindleMesh(borderPolygon, innerMovePolygon,
                secondStartingVertex, secondEndingVertex, finalStartingIndicesRange);
            var (startPoint, innerPoints, endPoint) = FindPathInMesh(secondMesh, finalStartingPointCheck, finalEndingPointCheck);

            List<Vertex> vertices = Spindle.CreateSectionInnerVertices(startPoint.DrawingVertex, innerPoints, endPoint.DrawingVertex);

            spindle.AddSection(vertices);

            // Only when the move forms the border does SplitPolygon get the move's index in the
            // grown polygon; otherwise -1 is passed and the move's vertex is used below to choose
            // the primary half.
            int moveStartingVertexIndex = moveFormsBorder
                ? Spindle_GetMoveStartingVertexIndex(borderPolygon, firstStartingIndexFromBeginning, firstStartingIndexFromEnd,
                    moveBoundary, move)
                : -1;

            var (split1, split2, isReversed) = Polygon.SplitPolygon(borderPolygon,
                startPoint.BoundaryIndex, endPoint.BoundaryIndex, vertices, moveStartingVertexIndex);

            GameVertex? moveStartingVertex = moveStartingVertexIndex == -1 ? moveBoundary.GameVerticesChain[move.First.Index] : null;
            return MarkPolygonsAndOrientSpindle(split1, split2, isReversed, spindle, moveStartingVertex);

            #endregion Draw the final part of the spindle
        }

        /// <summary>
        /// Counts each drawing edge's starting vertex and inner vertices before move.First.Index.
        /// Example: index 2 with edges of 2 and 1 inner vertices gives 1+2+1+1 = 5. If that lies
        /// after the first section's start, it is shifted by the polygon's growth; with first start
        /// 3, from end 7 and 25 vertices, 5 becomes 20.
        /// </summary>
        private int Spindle_GetMoveStartingVertexIndex(Polygon borderPolygon,
            int firstStartingIndexFromBeginning, int firstStartingIndexFromEnd,
            Boundary moveBoundary, SingleBoundaryMove move)
        {
            int index = 0;
            for (int i = 0; i < move.First.Index; i++)
            {
                index++;
                foreach (Vertex innerVertex in moveBoundary.DrawingEdgesChain[i].InnerVertices)
                    index++;
            }

            int moveFirstStartingIndexFromBeginning = index;
            if (firstStartingIndexFromBeginning != -1)
            {
                int secondPartEnd = borderPolygon.Length - firstStartingIndexFromEnd;
                if (moveFirstStartingIndexFromBeginning > firstStartingIndexFromBeginning)
                {
                    int diff = secondPartEnd - firstStartingIndexFromBeginning;
                    moveFirstStartingIndexFromBeginning += diff;
                }
            }

            return moveFirstStartingIndexFromBeginning;
        }

        /// <summary>
        /// Primary is the polygon holding the move's starting vertex, or polygon1 when no vertex is
        /// given. The spindle is reversed when polygon1 is primary and the path is not reversed in
        /// it, or when polygon2 is primary and the path is reversed in polygon1.
        /// </summary>
        private (Polygon, Spindle, Polygon) MarkPolygonsAndOrientSpindle(Polygon polygon1, Polygon polygon2, bool pathReversedInPolygon1, Spindle spindle, GameVertex? startingVertex)
        {
            Polygon primaryOne;
            Polygon secondaryOne;

            bool reverseOrientation = false;
            if (startingVertex == null || polygon1.ContainsPoint(startingVertex.Point))
            {
                primaryOne = polygon1;
                secondaryOne = polygon2;
                if (!pathReversedInPolygon1) reverseOrientation = true;
            }
            else
            {
                primaryOne = polygon2;
                secondaryOne = polygon1;
                if (pathReversedInPolygon1) reverseOrientation = true;
            }

            if (reverseOrientation) spindle.Reverse();
            return (primaryOne, spindle, secondaryOne);
        }

        /// <summary>
        /// Mesh for one spindle section: border vertices in the range, or all of them when there is
        /// no range, are starts; the move polygon is a plain inner contour; every vertex of the
        /// target boundaries is an ending vertex carrying its boundary and position.
        /// </summary>
        private IMesh SB_GetSpindleMesh(
            Polygon borderBoundary,
            Polygon? innerMoveBoundaryPolygon,
            (int, int)? startingIndicesRangeToMark,
            IList<Boundary> boundariesToConnect)
        {
            TriangleNet.Geometry.Polygon meshPolygon = new TriangleNet.Geometry.Polygon();
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> polygonVertexMapping = new Dictionary<Vertex, TriangleNet.Geometry.Vertex>();

            List<TriangleNet.Geometry.Vertex> verticesSequence = new List<TriangleNet.Geometry.Vertex>();
            for (int i = 0; i < borderBoundary.Length; i++)
            {
                Vertex point = borderBoundary[i];
                if (startingIndicesRangeToMark == null || (i >= startingIndicesRangeToMark.Value.Item1 && i <= startingIndicesRangeToMark.Value.Item2))
                {
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, point,
                        vertex => new MeshVertex(vertex, MeshVertex.VertexType.PathStartingVertex));
                }
                else
                {
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, point, DrawingVertexExtesions.ToTriangulationVertex);
                }
            }
            meshPolygon.Add(new Contour(verticesSequence), false);
            verticesSequence.Clear();
            if (innerMoveBoundaryPolygon != null)
            {
                foreach (Vertex point in innerMoveBoundaryPolygon.Value)
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, point, DrawingVertexExtesions.ToTriangulationVertex);

                if (verticesSequence.Count == 1)
                    meshPolygon.Add(verticesSequence[0]);
                else
                    meshPolygon.Add(new Contour(verticesSequence), false);
                verticesSequence.Clear();
            }
            foreach (Boundary boundary in boundariesToConnect)
            {
                foreach (IEdge edge in boundary.DrawingEdgesChain)
                {
                    // verticesSequence.Count is read when the factory runs, before the add, so it
                    // is the vertex's position within its boundary's contour.
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, edge.StartingVertex,
                        vertex => new MeshVertex(vertex, boundary, verticesSequence.Count, MeshVertex.VertexType.PathEndingVertex));
                    foreach (Vertex vertex in edge.InnerVertices)
                    {
                        AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, vertex,
                            v => new MeshVertex(v, boundary, verticesSequence.Count, MeshVertex.VertexType.PathEndingVertex));
                    }
                }
                if (verticesSequence.Count == 1)
                    meshPolygon.Add(verticesSequence[0]);
                else
                    meshPolygon.Add(new Contour(verticesSequence), false);
                verticesSequence.Clear();
            }

            return TrianglePolygonExtensions.Triangulate(meshPolygon);
        }

        /// <summary>
        /// Mesh for the final section. With a range, border vertices inside it are starts and all
        /// the others are ends; without one, only startingVertex and endingVertex are typed, as
        /// start and end.
        /// </summary>
        private IMesh SB_GetSpindleMesh(
            Polygon borderBoundary,
            Polygon? innerMoveBoundaryPolygon,
            Vertex? startingVertex,
            Vertex? endingVertex,
            (int, int)? startingIndicesRange)
        {
            TriangleNet.Geometry.Polygon meshPolygon = new TriangleNet.Geometry.Polygon();
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> polygonVertexMapping = new Dictionary<Vertex, TriangleNet.Geometry.Vertex>();

            List<TriangleNet.Geometry.Vertex> verticesSequence = new List<TriangleNet.Geometry.Vertex>();
            for (int i = 0; i < borderBoundary.Length; i++)
            {
                Vertex point = borderBoundary[i];
                if (point == startingVertex || (startingIndicesRange != null && (i >= startingIndicesRange!.Value.Item1 && i <= startingIndicesRange.Value.Item2)))
                {
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, point,
                        vertex => new MeshVertex(vertex, MeshVertex.VertexType.PathStartingVertex));
                }
                else if (point == endingVertex || startingIndicesRange != null)
                {
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, point,
                        vertex => new MeshVertex(vertex, MeshVertex.VertexType.PathEndingVertex));
                }
                else
                {
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, point, DrawingVertexExtesions.ToTriangulationVertex);
                }
            }
            meshPolygon.Add(new Contour(verticesSequence), false);
            verticesSequence.Clear();
            if (innerMoveBoundaryPolygon != null)
            {
                foreach (Vertex point in innerMoveBoundaryPolygon.Value)
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, point, DrawingVertexExtesions.ToTriangulationVertex);

                if (verticesSequence.Count == 1)
                {
                    meshPolygon.Add(verticesSequence[0]);
                }
                else
                {
                    meshPolygon.Add(new Contour(verticesSequence), false);
                }
                verticesSequence.Clear();
            }
            return TrianglePolygonExtensions.Triangulate(meshPolygon);
        }

        /// <summary>
        /// Returns the outer polygon for the spindle, the boundary it came from (null for the game
        /// area), and the move's index span. The span is (-1,-1) unless the move lies on the border
        /// boundary, where it holds the positions of Second and First.
        /// </summary>
        private (Boundary? border, Polygon borderPolygon, (int, int) startingIndicesRange) GetBorderPolygonAndStartingVertices(
            SingleBoundaryMove move,
            Region surroundingRegion,
            Boundary moveBoundary)
        {
            Polygon borderPolygon;
            Boundary? borderBoundary;
            (int, int) startingIndicesRange;
            if (surroundingRegion.IsBorderBoundary(moveBoundary))
            {
                startingIndicesRange = (-1, -1);
                borderBoundary = moveBoundary;
                List<Vertex> vertices = new List<Vertex>();
                for (int i = 0; i < moveBoundary.DrawingEdgesChain.Count; i++)
                {
                    // Item2 records the flattened position of the move's first vertex and Item1
                    // the position of its second vertex.
                    if (i == move.First.Index) startingIndicesRange.Item2 = vertices.Count;
                    if (i == move.Second.Index) startingIndicesRange.Item1 = vertices.Count;
                    vertices.Add(moveBoundary.DrawingEdgesChain[i].StartingVertex);
                    foreach (Vertex vertex in moveBoundary.DrawingEdgesChain[i].InnerVertices)
                    {
                        vertices.Add(vertex);
                    }
                }
                // Counts vertices before the first move vertex plus those after the second.
                // Example: 6 vertices with positions 1 and 4 give 1 + 1 = 2, so nothing is added;
                // positions 0 and 5 give 0, so two middle vertices are inserted between the last
                // and the first vertex.
                int borderPolygonPointsCount = startingIndicesRange.Item2 + (vertices.Count - startingIndicesRange.Item1 - 1);
                // ensure that there will be no border polygon with only 2 points
                const int specialPolygonLength = 2;
                int pointsToAddCount = specialPolygonLength - borderPolygonPointsCount;
                for (int i = 0; i < pointsToAddCount; i++)
                {
                    // find the middle point between the first and the last boundary point and insert it
                    InsertNewMiddleVertex(vertices, vertices[^1], vertices[0], ref startingIndicesRange);
                    // ensuring that in the future there will be a problem-free polygon with only one point, it is enough to ensure that it will have and use at least three points here
                }
                borderPolygon = new Polygon(vertices.ToArray());
            }
            else if (surroundingRegion.IsOuterRegion())
            {
                borderBoundary = null;
                // The outer region has no border boundary, so the square game area with its vertex
                // spacing serves as the border polygon.
                borderPolygon = GetGameAreaPolygon(surroundingRegion.parentPosition.EdgeLength);
                startingIndicesRange = (-1, -1);
            }
            else
            {
                borderBoundary = surroundingRegion.GetBorderBoundary();
                borderPolygon = (Polygon)borderBoundary;
                startingIndicesRange = (-1, -1);
            }

            return (borderBoundary, borderPolygon, startingIndicesRange);
        }

        /// <summary>
        /// Inserts the midpoint after each cyclically adjacent pair made of the two vertices, in
        /// either order, and shifts range indices that lie above the insertion point. Consecutive
        /// duplicates are skipped.
        /// </summary>
        private void InsertNewMiddleVertex(List<Vertex> drawingVertices, Vertex firstVertex, Vertex secondVertex,
            ref (int, int) startingIndicesRange)
        {
            Vertex middlePoint = new Vertex(RelativePoint.GetMiddlePoint(firstVertex.Point, secondVertex.Point));
            for (int i = 0; i < drawingVertices.Count; i++)
            {
                Vertex vertex = drawingVertices[i];
                Vertex nextVertex = drawingVertices[(i + 1) % drawingVertices.Count];
                if (vertex == nextVertex) continue;
                if (vertex == firstVertex || vertex == secondVertex)
                {
                    if (nextVertex == firstVertex || nextVertex == secondVertex)
                    {
                        if (i < startingIndicesRange.Item2) startingIndicesRange.Item2++;
                        if (i < startingIndicesRange.Item1) startingIndicesRange.Item1++;
                        drawingVertices.Insert(i + 1, middlePoint);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps three structures in step: the inserted midpoint goes into the polygon points and
        /// at the same position in the mesh sequence as an ending vertex, and both indices shift
        /// when they lie above it.
        /// </summary>
        private void InsertNewMiddleVertex(
            List<TriangleNet.Geometry.Vertex> verticesSequence,
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> polygonVerticesMapping,
            List<Vertex> polygonVertices,
            Vertex startingVertex,
            Vertex endingVertex,
            ref int startingVertexIndex,
            ref int endingVertexIndex)
        {
            Vertex middlePoint = new Vertex(RelativePoint.GetMiddlePoint(startingVertex.Point, endingVertex.Point));
            for (int i = 0; i < polygonVertices.Count; i++)
            {
                Vertex vertex = polygonVertices[i];
                Vertex nextVertex = polygonVertices[(i + 1) % polygonVertices.Count];
                if (vertex == nextVertex) continue;
                if (vertex == startingVertex || vertex == endingVertex)
                {
                    if (nextVertex == startingVertex || nextVertex == endingVertex)
                    {
                        if (i < startingVertexIndex) startingVertexIndex++;
                        if (i < endingVertexIndex) endingVertexIndex++;
                        polygonVertices.Insert(i + 1, middlePoint);
                        InsertVertexToPolygonSequence(verticesSequence, polygonVerticesMapping, i + 1, middlePoint,
                            v => new MeshVertex(v, MeshVertex.VertexType.PathEndingVertex));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the unit square's border counter-clockwise in steps of the given value, each side
        /// excluding its final corner. Example: a step of 0.25 gives 16 vertices, with each corner
        /// appearing once.
        /// </summary>
        private Polygon GetGameAreaPolygon(RelativeValue verticesDensity)
        {
            List<Vertex> points = new List<Vertex>();
            for (double x = 0; x < 1; x += verticesDensity.Value)
                points.Add(new Vertex(new RelativePoint(0, x)));
            for (double x = 0; x < 1; x += verticesDensity.Value)
                points.Add(new Vertex(new RelativePoint(x, 1)));
            for (double x = 1; x > 0; x -= verticesDensity.Value)
                points.Add(new Vertex(new RelativePoint(1, x)));
            for (double x = 1; x > 0; x -= verticesDensity.Value)
                points.Add(new Vertex(new RelativePoint(x, 0)));

            return new Polygon(points.ToArray());
        }

        /// <summary>
        /// One mesh over the whole region; the move's two vertices are the only typed vertices, and
        /// each carries its boundary and index for the checks.
        /// </summary>
        private (Edge, IMesh, Spindle?) DrawMove(DoubleBoundaryMove move, Region surroundingRegion)
        {
            IMesh mesh = DB_GetMesh(move, surroundingRegion);

            // A start or end is accepted only when the region maps the vertex, seen from this
            // point, to the index stored at mesh creation.
            VertexIndexCheck startingIndexCheck = (startingVertex, edgePoint) =>
                startingVertex.BoundaryIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(startingVertex.Boundary, startingVertex.DrawingVertex, edgePoint);
            VertexIndexCheck endingIndexCheck = (endingVertex, edgePoint) =>
                endingVertex.BoundaryIndex == surroundingRegion.GetBoundaryVertexIndexWithPossibleEdge(endingVertex.Boundary, endingVertex.DrawingVertex, edgePoint);
            (MeshVertex startingPoint, List<RelativePoint>? innerPointsList, MeshVertex endingPoint) =
                FindPathInMesh(mesh, startingIndexCheck, endingIndexCheck);

            if (startingPoint == null || innerPointsList == null || endingPoint == null) throw new Exception("No valid path found.");

            Drawing.Vertex[] innerVertices = new Drawing.Vertex[innerPointsList.Count];
            for (int i = 0; i < innerPointsList.Count; i++)
                innerVertices[i] = new Drawing.Vertex(innerPointsList[i]);
            // The endpoints come from the reached MeshVertices' drawing vertices, cast to
            // GameVertex.
            Edge moveEdge = new Edge((GameVertex)startingPoint.DrawingVertex, innerVertices, (GameVertex)endingPoint.DrawingVertex);

            return (moveEdge, mesh, null);
        }

        /// <summary>
        /// Seeds the search from every starting triangle: a start passing its check either meets an
        /// ending vertex in the same triangle, giving a one-point path through the centroid, or
        /// enters the triangle across the side opposite it. The queue is processed first in, first
        /// out, so paths crossing fewer triangles are examined first, and the first accepted ending
        /// vertex is returned. It throws when the queue empties.
        /// </summary>
        private (MeshVertex, List<RelativePoint>, MeshVertex) FindPathInMesh(IMesh mesh, VertexIndexCheck? startingIndexCheck, VertexIndexCheck? endingIndexCheck = null)
        {
            List<Triangle> startingTriangles = FindStartingTriangles(mesh);

            Queue<InnerBFSNode> innerEdgesToProcess = new Queue<InnerBFSNode>();
            foreach (Triangle trg in startingTriangles)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Only MeshVertex starts count; the side opposite the start is the one the
                    // path would cross.
                    if (trg.GetVertex(i) is not MeshVertex v || !v.IsStartingVertex()) continue;
                    int haveToBeLeftOutIndex = i;
                    TriangleNet.Geometry.Vertex firstFromStarting = trg.GetVertex((haveToBeLeftOutIndex + 1) % 3);
                    TriangleNet.Geometry.Vertex secondFromStarting = trg.GetVertex((haveToBeLeftOutIndex + 2) % 3);
                    // The check sees the midpoint of the side opposite the start, a point inside
                    // the triangle the path uses.
                    RelativePoint relativePoint = GetMiddlePoint(firstFromStarting, secondFromStarting);
                    if (startingIndexCheck == null || startingIndexCheck(v, relativePoint))
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            TriangleNet.Geometry.Vertex vertex;
                            if (j == 0)
                                vertex = firstFromStarting;
                            else
                                vertex = secondFromStarting;
                            if (vertex is MeshVertex meshVertex && meshVertex.IsEndingVertex())
                            {
                                // A direct hit inside one triangle uses its centroid as the only
                                // path point, since no side is crossed.
                                RelativePoint centerOfGravity = trg.GetCenterOfGravity();
                                if (endingIndexCheck != null && !endingIndexCheck(meshVertex, centerOfGravity)) continue;
                                List<RelativePoint> path = new List<RelativePoint> { centerOfGravity };
                                return (v, path, meshVertex);
                            }
                        }
                        // A side that is a segment belongs to a contour and is not crossed.
                        if (trg.GetSegment(haveToBeLeftOutIndex) == null)
                        {
                            ITriangle neighbor = trg.GetNeighbor(haveToBeLeftOutIndex);
                            if (neighbor.ID == openedTriangleID)
                            {
                                // The seed triangle is closed too, so no later branch re-enters
                                // it.
                                neighbor.ID = closedTriangleID;
                                trg.ID = closedTriangleID;
                                innerEdgesToProcess.Enqueue(new InnerBFSNode(neighbor,
                                    trg.GetOppositeSide(haveToBeLeftOutIndex), new StartingBFSNode(v)));
                            }
                        }
                    }
                }
            }
            while (innerEdgesToProcess.Count != 0)
            {
                InnerBFSNode currentNode = innerEdgesToProcess.Dequeue();
                for (int i = 0; i < 3; i++)
                {
                    TriangleNet.Geometry.Vertex vertex = currentNode.Triangle.GetVertex(i);
                    // For a vertex on the entry side, the side opposite it is one of the two other
                    // sides, so the search spreads through those; the continue skips the ending
                    // check unless that side is a segment.
                    if (vertex == currentNode.IncomingEdge.Item1 || vertex == currentNode.IncomingEdge.Item2)
                    {
                        if (currentNode.Triangle.GetSegment(i) == null)
                        {
                            ITriangle next = currentNode.Triangle.GetNeighbor(i);
                            if (next.ID != openedTriangleID) continue;
                            next.ID = closedTriangleID;
                            innerEdgesToProcess.Enqueue(new InnerBFSNode(next, currentNode.Triangle.GetOppositeSide(i), currentNode));
                            continue;
                        }
                    }
                    if (vertex is MeshVertex meshVertex && meshVertex.IsEndingVertex())
                    {
                        // The ending check sees the midpoint of the side the triangle was entered
                        // through.
                        if (endingIndexCheck != null && !endingIndexCheck(meshVertex, GetMiddlePoint(currentNode.IncomingEdge.Item1, currentNode.IncomingEdge.Item2))) continue;
                        var (startingVertex, innerPoints) = currentNode.GetPath();
                        return (startingVertex, innerPoints, meshVertex);
                    }
                }
            }
            throw new Exception("No path found.");
        }

        /// <summary>
        /// The game area of an outer region becomes an untyped outer contour, and each region
        /// boundary is added as its own contour or lone point.
        /// </summary>
        private IMesh DB_GetMesh(DoubleBoundaryMove move, Region surroundingRegion)
        {
            TriangleNet.Geometry.Polygon meshPolygon = new TriangleNet.Geometry.Polygon();

            Boundary firstParent = move.First.ParentBoundary;
            Boundary secondParent = move.Second.ParentBoundary;

            List<TriangleNet.Geometry.Vertex> verticesSequence = new List<TriangleNet.Geometry.Vertex>();
            if (surroundingRegion.IsOuterRegion())
            {
                Polygon regionPoints = GetGameAreaPolygon(surroundingRegion.parentPosition.EdgeLength);
                foreach (Vertex point in regionPoints)
                {
                    verticesSequence.Add(point.ToTriangulationVertex());
                }
                meshPolygon.Add(new Contour(verticesSequence), false);
            }

            IReadOnlyList<Boundary> regionBoundaries = surroundingRegion.Boundaries;
            for (int i = 0; i < regionBoundaries.Count; i++)
            {
                verticesSequence = DB_GetBoundaryVerticesSequence(regionBoundaries[i], move, firstParent, secondParent);
                if (verticesSequence.Count == 1)
                    meshPolygon.Add(verticesSequence[0]);
                else
                    meshPolygon.Add(new Contour(verticesSequence), false);
            }
            return TrianglePolygonExtensions.Triangulate(meshPolygon);
        }

        /// <summary>
        /// A new mapping is made per boundary, so vertices shared across boundaries become separate
        /// triangulation vertices. Only edge starting vertices can become path endpoints; inner
        /// vertices stay plain.
        /// </summary>
        private List<TriangleNet.Geometry.Vertex> DB_GetBoundaryVerticesSequence(Boundary boundary, DoubleBoundaryMove move, Boundary startingBoundary, Boundary endingBoundary)
        {
            List<TriangleNet.Geometry.Vertex> verticesSequence = new List<TriangleNet.Geometry.Vertex>();
            Dictionary<Vertex, TriangleNet.Geometry.Vertex> polygonVertexMapping = new Dictionary<Vertex, TriangleNet.Geometry.Vertex>();
            foreach (IEdge edge in boundary.DrawingEdgesChain)
            {
                AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, edge.StartingVertex,
                    drawingVertex => DB_GetPolygonVertex(drawingVertex, boundary, move, startingBoundary, endingBoundary));
                foreach (Vertex vertex in edge.InnerVertices)
                {
                    AddVertexToPolygonSequence(verticesSequence, polygonVertexMapping, vertex, DrawingVertexExtesions.ToTriangulationVertex);
                }
            }
            return verticesSequence;
        }

        /// <summary>
        /// If both move vertices are the same drawing vertex, the starting branch wins and the
        /// vertex becomes a start only.
        /// </summary>
        private TriangleNet.Geometry.Vertex DB_GetPolygonVertex(Vertex vertex, Boundary vertexBoundary, DoubleBoundaryMove move, Boundary startingBoundary, Boundary endingBoundary)
        {
            GameVertex firstBorderVertex = startingBoundary.GameVerticesChain[move.First.Index];
            GameVertex secondBorderVertex = endingBoundary.GameVerticesChain[move.Second.Index];
            if (vertex == firstBorderVertex)
            {
                return new MeshVertex(vertex, vertexBoundary, move.First.Index, MeshVertex.VertexType.PathStartingVertex);
            }
            if (vertex == secondBorderVertex)
            {
                return new MeshVertex(vertex, vertexBoundary, move.Second.Index, MeshVertex.VertexType.PathEndingVertex);
            }
            return vertex.ToTriangulationVertex();
        }

        /// <summary>
        /// Resets every triangle to opened, so each search starts with fresh flags, and collects
        /// those with at least one starting vertex.
        /// </summary>
        private List<Triangle> FindStartingTriangles(IMesh mesh)
        {
            List<Triangle> startingTriangles = new List<Triangle>();

            foreach (Triangle triangle in mesh.Triangles)
            {
                triangle.ID = openedTriangleID;

                for (int i = 0; i < 3; i++)
                {
                    if (triangle.GetVertex(i).IsStartingVertex())
                    {
                        startingTriangles.Add(triangle);
                        break;
                    }
                }
            }
            return startingTriangles;
        }

        /// <summary>
        /// Plain average of both coordinates, e.g. (0,0) and (1,2) give (0.5,1).
        /// </summary>
        private static RelativePoint GetMiddlePoint(TriangleNet.Geometry.Vertex first, TriangleNet.Geometry.Vertex second)
        {
            return new RelativePoint((first.X + second.X) / 2, (first.Y + second.Y) / 2);
        }
    }
}
