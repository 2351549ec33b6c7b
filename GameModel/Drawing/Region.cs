using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Newtonsoft.Json;

namespace GameModel.Drawing
{
    /// <summary>
    /// Represents the region on the position.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class Region
    {
        /// <summary>
        /// The parent region containing this region.
        /// </summary>
        Region parentRegion;





        /// <summary>
        /// The <c>Position</c> instance that contains this <c>Region</c>.
        /// </summary>
        internal Position parentPosition { get; }

        /// <summary>
        /// The <c>IReadOnlyList</c> containing the boundaries that define the <c>Region</c> object.<br/>
        /// The first is the exterior boundary(could be the normal boundary), other are holes.
        /// </summary>
        public IReadOnlyList<Boundary> Boundaries { get { return boundaries; } }

        /// <summary>
        /// The <c>IReadOnlyList</c> containing the <c>Boundary</c> objects that are required to compose the <c>Region</c>.<br/>
        /// The first boundary in the list is the border boundary(see <see cref="GetBorderBoundary"/>)
        /// </summary>
        List<Boundary> boundaries { get; } = new List<Boundary>();


        /// <summary>
        /// The list of regions that are in the <c>Region</c> object.
        /// </summary>
        List<Region> regions { get; } = new List<Region>();



        /// <summary>
        /// Initializes a new instance of the <c>Region</c> class.
        /// </summary>
        /// <param name="parentPosition">The position to which this region belongs.</param>
        /// <param name="parentRegion">The outer region in which this region lies.</param>
        /// <param name="borderBoundary">The boundary that's inside the parent region that forms this region's border.</param>
        internal Region(Position parentPosition, Region parentRegion, Boundary borderBoundary)
        {
            this.parentPosition = parentPosition;
            this.parentRegion = parentRegion;
            boundaries.Add(borderBoundary);
        }

        /// <summary>
        /// Initializes a new instance of the <c>Region</c> class with a <c>null</c> parent region and border boundary.
        /// </summary>
        /// <param name="parentPosition">The position to which this region belongs.</param>
        internal Region(Position parentPosition)
        {
            this.parentPosition = parentPosition;
        }

        /// <summary>
        /// Adds the boundary to the list of boundaries.
        /// </summary>
        /// <param name="boundary">The boundary to add.</param>
        internal void AddBoundary(Boundary boundary)
        {
            boundaries.Add(boundary);
        }

        /// <summary>
        /// Adds an inner region to the collection of inner regions.
        /// </summary>
        /// <param name="region">The region to add.</param>
        internal void AddInnerRegion(Region region)
        {
            regions.Add(region);
            region.parentRegion = this;
        }

        /// <summary>
        /// Removes an inner region from the collection of inner regions. The inner region's parent reference isn't adjusted.
        /// </summary>
        /// <param name="region">The region to remove.</param>
        internal void RemoveInnerRegion(Region region)
        {
            regions.Remove(region);
        }

        /// <summary>
        /// Checks whether the <c>Region</c> is an outer region (doesn't have a parent) or not.
        /// </summary>
        /// <returns>Whether the region is an outer region.</returns>
        internal bool IsOuterRegion()
        {
            return parentRegion == null;
        }

        /// <summary>
        /// Checks whether the given boundary is the border boundary for this region.
        /// </summary>
        /// <param name="boundary">The boundary to check whether it's the border boundary.</param>
        /// <returns>Whether the given boundary is the border boundary.</returns>
        internal bool IsBorderBoundary(Boundary boundary)
        {
            return !IsOuterRegion() && boundary == boundaries[0];
        }

        /// <summary>
        /// Returns the region's border boundary.
        /// </summary>
        /// <returns>The region's border boundary, or <c>null</c> if there's neither the parent region.</returns>
        internal Boundary GetBorderBoundary()
        {
            if (IsOuterRegion())
                return null;
            return boundaries[0];
        }


        /// <summary>
        /// Returns the collection of inner regions.
        /// </summary>
        /// <returns>The collection of inner regions.</returns>
        internal IEnumerable<Region> GetRegions()
        {
            foreach (Region region in regions)
            {
                yield return region;
                foreach (Region innerRegion in region.GetRegions())
                {
                    yield return innerRegion;
                }
            }
        }

        /// <summary>
        /// Returns the collection of inner vertices.
        /// </summary>
        /// <returns>The collection of inner vertices.</returns>
        internal IEnumerable<Vertex> GetVertices()
        {
            foreach (Boundary boundary in boundaries)
            {
                foreach (Vertex vertex in boundary.Vertices)
                {
                    yield return vertex;
                }
            }
        }

        /// <summary>
        /// Returns the collection of inner game vertices.
        /// </summary>
        /// <returns>The collection of inner game vertices.</returns>
        public IEnumerable<GameVertex> GetGameVertices()
        {
            foreach (Boundary boundary in boundaries)
            {
                foreach (GameVertex gameVertex in boundary.GameVertices)
                {
                    yield return gameVertex;
                }
            }
        }

        public IEnumerable<SmallEdge> GetSmallEdges()
        {
            foreach (Boundary boundary in boundaries)
            {
                foreach (SmallEdge smallEdge in boundary.SmallEdges)
                {
                    yield return smallEdge;
                }
            }
        }





        /// <summary>
        /// Adds an <c>Edge</c> object to the region.<br/>
        /// An <c>Edge</c> may lie within a single <c>Boundary</c> or incorporate two different boundaries.<br/>
        /// Uniting two different boundaries through an edge may cause the boundaries to unite into a single boundary.<br/>
        /// Also, splitting a boundary through an edge causes that new regions are created.
        /// </summary>
        /// <param name="edge">The object that depicts the edge.</param>
        /// <param name="insertMiddleVertex">Whether the middle <c>GameVertex</c> should be inserted into the vertices chain of the boundary or boundaries.</param>
        internal void AddDrawingEdge(Edge edge, bool insertMiddleVertex)
        {
            Boundary startingBoundary = FindBoundaryWithVertex(edge.StartingVertex);
            Boundary endingBoundary = FindBoundaryWithVertex(edge.EndingVertex);
            Edge firstNewEdge;
            Edge secondNewEdge;
            GameVertex middleVertex;
            // Without a middle vertex there is a single edge. With one, the edge is split into two
            // edges joined at the middle game vertex.
            if(!insertMiddleVertex)
            {
                firstNewEdge = edge;
                middleVertex = null;
                secondNewEdge = null;
            }
            else
            {
                (firstNewEdge, middleVertex, secondNewEdge) = edge.SplitEdgeByGameVertex();
            }

            // Both ends lying on one boundary means the line splits an area. Otherwise it joins
            // two outlines into one.
            if (startingBoundary == endingBoundary)
            {
                AddSingleBoundaryEdge(startingBoundary, firstNewEdge, secondNewEdge);
                parentPosition.SBMoveAdded();
            }
            else
            {
                AddDoubleBoundaryEdge(startingBoundary, endingBoundary, firstNewEdge, secondNewEdge);
                parentPosition.DBMoveAdded();
            }
            // The position's edge and vertex lists are updated only after the region structure and
            // the sync have finished.
            parentPosition.AddEdge(firstNewEdge);
            foreach (Vertex vertex in firstNewEdge.InnerVertices)
            {
                parentPosition.AddVertex(vertex);
            }
            if (insertMiddleVertex)
            {
                parentPosition.AddVertex(middleVertex);
                parentPosition.AddEdge(secondNewEdge);
                foreach (Vertex vertex in secondNewEdge.InnerVertices)
                {
                    parentPosition.AddVertex(vertex);
                }
            }
            // This runs last, because the counting depends on the final edges and vertices.
            parentPosition.RecountDeadVertices();
        }

        /// <summary>
        /// Adds the edge to the current boundary, splitting it and creating new regions.
        /// </summary>
        /// <param name="boundary">The current boundary to which the edge is drawn.</param>
        private void AddSingleBoundaryEdge(Boundary boundary, Edge edge1, Edge edge2)
        {
            // The two new boundaries reuse the old chain's edges: one takes the edges between the
            // two cut indices, the other takes the rest, and each gets the new edge or edges in a
            // direction that fits its orientation.
            var (newBoundary1, newBoundary2, index1, index2, info) = CreateSBBoundaries(boundary, edge1, edge2);

            Boundary borderBoundary;
            Boundary outerBoundary;
            Boundary innerBoundary;
            // A boundary counted as a border encloses an area. When both new boundaries are
            // borders, the second becomes the border of a sibling region. Otherwise the second one
            // is a hole that stays in this region.
            if(newBoundary1.IsBorderBoundary())
            {
                borderBoundary = newBoundary1;
                if(newBoundary2.IsBorderBoundary())
                {
                    outerBoundary = newBoundary2;
                    innerBoundary = null;
                }
                else
                {
                    outerBoundary = null;
                    innerBoundary = newBoundary2;
                }
            }
            else
            {
                borderBoundary = newBoundary2;
                outerBoundary = null;
                innerBoundary = newBoundary1;
            }

            // This check must run before the old boundary is removed, because IsBorderBoundary
            // compares against boundaries[0].
            bool cuttingSelfBoundary = IsBorderBoundary(boundary);
            boundaries.Remove(boundary);

            Region newRegion1;
            Region newRegion2;
            
            // When this region's own border is cut, this region is replaced by two sibling regions
            // under the same parent. When a hole is cut, one new child region is created inside
            // this region, and this region keeps the other boundary as a hole.
            if(cuttingSelfBoundary)
            {
                newRegion1 = new Region(parentPosition, parentRegion, borderBoundary);
                newRegion2 = new Region(parentPosition, parentRegion, outerBoundary);
            }
            else
            {
                newRegion1 = new Region(parentPosition, this, borderBoundary);
                newRegion2 = null;
            }

            List<Boundary> containedBoundaries = new List<Boundary>();
            // Each remaining hole is assigned by testing its first game vertex against
            // newRegion1's border. When this region is being replaced, any hole not inside
            // newRegion1 goes to newRegion2. Otherwise it simply stays here.
            foreach (Boundary boundaryToCheck in boundaries)
            {
                if(newRegion1.IsPointInside(boundaryToCheck.GameVerticesChain[0].Point))
                {
                    newRegion1.AddBoundary(boundaryToCheck);
                    containedBoundaries.Add(boundaryToCheck);
                }
                else if(newRegion2 != null)
                {
                    newRegion2.AddBoundary(boundaryToCheck);
                }
            }
            // When this region survives, holes moved into newRegion1 must leave this list so that
            // no boundary belongs to two regions. When this region is being replaced, it is
            // dropped as a whole, so its lists are left as they are.
            if(!cuttingSelfBoundary)
            {
                foreach (Boundary containedBoundary in containedBoundaries)
                {
                    boundaries.Remove(containedBoundary);
                }
            }

            List<Region> containedRegions = new List<Region>();
            foreach(Region region in regions)
            {
                // An inner region is placed by the first game vertex of its first boundary.
                // AddInnerRegion also resets that region's parent to the new region.
                if(newRegion1.IsPointInside(region.boundaries[0].GameVerticesChain[0].Point))
                {
                    newRegion1.AddInnerRegion(region);
                    containedRegions.Add(region);
                }
                else if(newRegion2 != null)
                {
                    newRegion2.AddInnerRegion(region);
                }
            }
            if(!cuttingSelfBoundary)
            {
                foreach (Region containedRegion in containedRegions)
                {
                    regions.Remove(containedRegion);
                }
            }

            if(cuttingSelfBoundary) // if self gets cut, it simply swaps it for the two new regions.
            {
                // This runs only when cuttingSelfBoundary is true, and that is only when
                // IsOuterRegion() is false, so parentRegion is set here.
                parentRegion.RemoveInnerRegion(this); // for cuttingSelfBoundary == true this parentRegion cannot be null
                parentRegion.AddInnerRegion(newRegion1);
                parentRegion.AddInnerRegion(newRegion2);
            }
            else
            {
                regions.Add(newRegion1);
                boundaries.Add(innerBoundary);
            }
            // If there is no second new region, this region acts as the other side of the split.
            // The major region is whichever side holds newBoundary1, the boundary that takes the
            // vertices between the two cut indices.
            var (majorRegion, minorRegion) = MarkRegions(newRegion1, newRegion2 != null ? newRegion2 : this, newBoundary1);
            var moveRepresentation = GetMoveRepresentation(index1, index2, majorRegion, minorRegion, newBoundary1, newBoundary2);
            // The move is sent only after the hierarchy has been rebuilt, because the sync info
            // carries the final major and minor regions.
            SynchronizeSBMove(info, majorRegion, minorRegion, moveRepresentation);
        }

        /// <summary>
        /// Splits the boundary by the edge, creating new objects that will replace the ones provided.<br/>
        /// Will not work properly if the boundary is a circle.
        /// </summary>
        /// <param name="boundary">The boundary to split.</param>
        /// <param name="edge1">The edge that will split the boundary.</param>
        /// <param name="edge2">The second edge in case when the first part of the double edge is drawn. This parameter is optional.</param>
        private (Boundary newBoundary1, Boundary newBoundary2, VertexIndex index1, VertexIndex index2, SBSyncInfo info) CreateSBBoundaries(Boundary boundary, Edge edge1, Edge edge2)
        {
            // For a single-boundary cut, both ends lie on the same boundary. If both ends resolve
            // to the same vertex, index1 == index2, and the cut forms a loop from that vertex.
            var (index1, index2) = GetEdgeOuterVerticesIndices(boundary, boundary, edge1, edge2);
            Boundary newBoundary1;
            Boundary newBoundary2;

            int smallerIndex = Math.Min(index1, index2);
            int greaterIndex = Math.Max(index1, index2);

            // The drawn edge or edges are treated as a polygon of their own, so that their
            // orientation and containment can be tested.
            Polygon edgeCuttingBoundary = edge2 != null ? (Polygon)new Boundary(new List<IEdge>() { edge1, edge2 }) : (Polygon)new Boundary(new List<IEdge>() { edge1});
            Polygon.Orientation edgesOrientation = edgeCuttingBoundary.GetOrientation();

            List<IEdge> newEdges = new List<IEdge>();


            Polygon.Orientation newBoundary1Orientation;

            // The first new boundary takes the drawing edges from smallerIndex up to, but not
            // including, greaterIndex. For example, with indices 1 and 4 it takes edges 1, 2 and
            // 3.
            for (int i = smallerIndex; i < greaterIndex; i++)
                newEdges.Add(boundary.DrawingEdgesChain[i]);

            // When the indices differ, the orientation follows from whether the edge runs forward
            // or backward along the chain. When they match, the edge is a loop from one vertex, so
            // its orientation is decided by whether the next boundary vertex lies inside the loop.
            if (index1 != index2)
            {
                if (greaterIndex == index1)
                    newBoundary1Orientation = edgesOrientation;
                else if (edgesOrientation == Polygon.Orientation.Clockwise)
                    newBoundary1Orientation = Polygon.Orientation.Counterclockwise;
                else
                    newBoundary1Orientation = Polygon.Orientation.Clockwise;
            }
            else
            {
                // A one-vertex boundary and the region's own border always give counterclockwise
                // here. Note that the second boundary in the next block uses the opposite choice
                // in the same cases.
                if (boundary.GameVerticesChain.Count == 1
                    || IsBorderBoundary(boundary)
                    || !edgeCuttingBoundary.ContainsPoint(boundary.GameVerticesChain[(smallerIndex + 1) % boundary.GameVerticesChain.Count].Point))
                {
                    newBoundary1Orientation = Polygon.Orientation.Counterclockwise;
                }
                else
                {
                    newBoundary1Orientation = Polygon.Orientation.Clockwise;
                }
            }

            // The drawn edges are appended as they are when the orientations agree. Otherwise they
            // are appended reversed and in reverse order, so that the chain stays continuous.
            if (newBoundary1Orientation == edgesOrientation)
            {
                newEdges.Add(edge1);
                if (edge2 != null)
                {
                    newEdges.Add(edge2);
                }
            }
            else
            {
                if (edge2 != null)
                    newEdges.Add(edge2.Reverse());
                newEdges.Add(edge1.Reverse());
            }

            newBoundary1 = new Boundary(newEdges);


            newEdges = new List<IEdge>();
            Polygon.Orientation newBoundary2Orientation;

            // The second boundary takes the edges before smallerIndex, then the drawn edges, then
            // the edges from greaterIndex to the end of the chain.
            for (int i = 0; i < smallerIndex; i++)
                newEdges.Add(boundary.DrawingEdgesChain[i]);

            if (smallerIndex != greaterIndex)
            {
                if (smallerIndex == index1)
                    newBoundary2Orientation = edgesOrientation;
                else if (edgesOrientation == Polygon.Orientation.Clockwise)
                    newBoundary2Orientation = Polygon.Orientation.Counterclockwise;
                else
                    newBoundary2Orientation = Polygon.Orientation.Clockwise;
            }
            else
            {
                if (boundary.GameVerticesChain.Count == 1
                    || IsBorderBoundary(boundary)
                    || !edgeCuttingBoundary.ContainsPoint(boundary.GameVerticesChain[(smallerIndex + 1) % boundary.GameVerticesChain.Count].Point))
                {
                    newBoundary2Orientation = Polygon.Orientation.Clockwise;
                }
                else
                {
                    newBoundary2Orientation = Polygon.Orientation.Counterclockwise;
                }
            }

            if (newBoundary2Orientation == edgesOrientation)
            {
                newEdges.Add(edge1);
                if (edge2 != null)
                {
                    newEdges.Add(edge2);
                }
            }
            else
            {
                if (edge2 != null)
                    newEdges.Add(edge2.Reverse());
                newEdges.Add(edge1.Reverse());
            }

            // A singleton boundary has no tail edges to add after the drawn edges.
            if (!boundary.IsSingleton())
            {
                for (int i = greaterIndex; i < boundary.DrawingEdgesChain.Count; i++)
                    newEdges.Add(boundary.DrawingEdgesChain[i]);
            }

            newBoundary2 = new Boundary(newEdges);



            // The sync info records how each old vertex index maps into the two new boundaries, so
            // that other copies of the board can remap their indices.
            SBSyncInfo info = GetSBSyncInfo(boundary, newBoundary1, newBoundary2, smallerIndex, greaterIndex);

            return (newBoundary1, newBoundary2, new VertexIndex(boundary, smallerIndex), new VertexIndex(boundary, greaterIndex), info);
        }

        /// <summary>
        /// Returns the <c>SBSyncInfo</c> object to send for synchronization.
        /// </summary>
        /// <param name="originalBoundary">The original boundary that is being cut.</param>
        /// <param name="majorBoundary">The boundary with index transformations that the original one donated the vertices to.</param>
        /// <param name="minorBoundary">The boundary with index transformations that the original one donated the edges to.</param>
        /// <param name="lesserIndex">The index where the first boundary is being split by the new edges.</param>
        /// <param name="greaterIndex">The index where the second boundary is being split by the new edges.</param>
        private SBSyncInfo GetSBSyncInfo(
            Boundary originalBoundary,
            Boundary majorBoundary,
            Boundary minorBoundary,
            int lesserIndex,
            int greaterIndex)
        {
            List<VertexIndexTransformation> majorTransformationIndices = new List<VertexIndexTransformation>();
            List<VertexIndexTransformation> minorTransformationIndices = new List<VertexIndexTransformation>();

            // Old indices lesserIndex through greaterIndex map to 0 through (greaterIndex -
            // lesserIndex) in the major boundary. For example, with indices 2 and 5, old 2..5
            // become 0..3, and the new middle vertex takes index 4.
            for (int i = lesserIndex; i <= greaterIndex; i++)
            {
                VertexIndex originalVertexIndex = new VertexIndex(originalBoundary, i);
                VertexIndex newVertexIndex = new VertexIndex(majorBoundary, i - lesserIndex);
                majorTransformationIndices.Add(new VertexIndexTransformation(originalVertexIndex, newVertexIndex));
            }
            VertexIndex majorNewVertexIndex = new VertexIndex(majorBoundary, greaterIndex - lesserIndex + 1);
            // Old indices 0 through lesserIndex keep their index in the minor boundary. The middle
            // vertex then takes lesserIndex + 1, and the old tail from greaterIndex onward starts
            // at lesserIndex + 2.
            for (int i = 0; i <= lesserIndex; i++)
            {
                VertexIndex originalVertexIndex = new VertexIndex(originalBoundary, i);
                VertexIndex newVertexIndex = new VertexIndex(minorBoundary, i);
                minorTransformationIndices.Add(new VertexIndexTransformation(originalVertexIndex, newVertexIndex));
            }
            VertexIndex minorNewVertexIndex = new VertexIndex(minorBoundary, lesserIndex + 1);
            if (!originalBoundary.IsSingleton())
            {
                for (int i1 = greaterIndex, i2 = lesserIndex + 2; i1 < originalBoundary.GameVerticesChain.Count; i1++, i2++)
                {
                    VertexIndex originalVertexIndex = new VertexIndex(originalBoundary, i1);
                    VertexIndex newVertexIndex = new VertexIndex(minorBoundary, i2);
                    minorTransformationIndices.Add(new VertexIndexTransformation(originalVertexIndex, newVertexIndex));
                }
            }


            VertexIndex? majorSingleton = null;
            VertexIndex? minorSingleton = null;
            // A one-vertex boundary's only vertex appears in both new boundaries at index 0. This
            // is reported separately because the loops above map it only once to each side.
            if (originalBoundary.IsSingleton())
            {
                majorSingleton = new VertexIndex(majorBoundary, 0);
                minorSingleton = new VertexIndex(minorBoundary, 0);
            }



            return new SBSyncInfo
            {
                Move = null,
                MajorRegion = null,
                MinorRegion = null,
                MajorBoundary = majorBoundary,
                MinorBoundary = minorBoundary,
                MajorSingleton = majorSingleton,
                MinorSingleton = minorSingleton,
                MajorNewVertex = majorNewVertexIndex,
                MinorNewVertex = minorNewVertexIndex,
                MajorIndicesTransformations = majorTransformationIndices,
                MinorIndicesTransformations = minorTransformationIndices
            };
        }

        /// <summary>
        /// Adds the edge that crosses two boundaries to the current region.
        /// </summary>
        /// <param name="startingBoundary">The starting boundary (the edge's initial point lies within this boundary)</param>
        /// <param name="endingBoundary">The ending boundary (the edge's terminating point lies within this boundary)</param>
        private void AddDoubleBoundaryEdge(Boundary startingBoundary, Boundary endingBoundary, Edge edge1, Edge edge2)
        {
            // If either end lies on this region's border, the merged boundary becomes the new
            // border and is inserted at index 0. The boundary that was a hole then no longer
            // separates anything from the parent's side.
            bool changeBorderBoundary = IsBorderBoundary(startingBoundary) || IsBorderBoundary(endingBoundary);
            Boundary oldBorderBoundary = null;
            Boundary innerBoundary = null;
            if(IsBorderBoundary(startingBoundary))
            {
                oldBorderBoundary = startingBoundary;
                innerBoundary = endingBoundary;
            }
            else if(IsBorderBoundary(endingBoundary))
            {
                oldBorderBoundary = endingBoundary;
                innerBoundary = startingBoundary;
            }

            // The two old boundaries are removed before the merged one is added, so each vertex
            // belongs to only one boundary of this region.
            boundaries.Remove(startingBoundary);
            boundaries.Remove(endingBoundary);

            List<IEdge> newEdges = new List<IEdge>();
            var (startingIndex, endingIndex) = GetEdgeOuterVerticesIndices(startingBoundary, endingBoundary, edge1, edge2);

            // The merged chain is built as: the starting boundary's edges before startingIndex,
            // the drawn edges, the whole ending boundary rotated to start at endingIndex, the
            // drawn edges reversed, and then the rest of the starting boundary.
            for (int i = 0; i < startingIndex; i++)
            {
                newEdges.Add(startingBoundary.DrawingEdgesChain[i]);
            }
            newEdges.Add(edge1);
            if (edge2 != null)
            {
                newEdges.Add(edge2);
            }
            // A one-vertex boundary has only a degenerate edge chain. For this reason its edges
            // are skipped here and only the loop before endingIndex is kept.
            if (endingBoundary.GameVerticesChain.Count != 1)
            {
                for (int i = endingIndex; i < endingBoundary.DrawingEdgesChain.Count; i++)
                {
                    newEdges.Add(endingBoundary.DrawingEdgesChain[i]);
                }
            }
            for (int i = 0; i < endingIndex; i++)
            {
                newEdges.Add(endingBoundary.DrawingEdgesChain[i]);
            }
            if (edge2 != null)
            {
                newEdges.Add(edge2.Reverse());
            }
            newEdges.Add(edge1.Reverse());
            if (startingBoundary.GameVerticesChain.Count != 1)
            {
                for (int i = startingIndex; i < startingBoundary.DrawingEdgesChain.Count; i++)
                {
                    newEdges.Add(startingBoundary.DrawingEdgesChain[i]);
                }
            }
            Boundary newBoundary = new Boundary(newEdges);
            
            if(changeBorderBoundary)
            {
                boundaries.Insert(0, newBoundary);
            }
            else
            {
                boundaries.Add(newBoundary);
            }
            // This runs only when the border changed. Inner regions that touched or lay inside the
            // former hole now sit outside the new border, so they are moved up to the parent
            // region.
            UpdateRegionsHierarchy(oldBorderBoundary, innerBoundary);
            DBSyncInfo info = GetDBSyncInfo(this, startingBoundary, startingIndex, endingBoundary, endingIndex, newBoundary);
            parentPosition.Synchronize(info);
        }

        /// <summary>
        /// Returns the <c>DBSyncInfo</c> object that will be sent for synchronization.
        /// </summary>
        /// <param name="surroundingRegion">The actual region that was extended with the new boundary.</param>
        /// <param name="startingBoundary">The boundary that the edge starts in.</param>
        /// <param name="startingIndex">The index where the <c>Edge</c> starts.</param>
        /// <param name="endingBoundary">The boundary that the edge ends in.</param>
        /// <param name="endingIndex">The index where the <c>Edge</c> ends.</param>
        /// <param name="newBoundary">The boundary that was created using both edges.</param>
        private DBSyncInfo GetDBSyncInfo(Region surroundingRegion, Boundary startingBoundary, int startingIndex, Boundary endingBoundary, int endingIndex, Boundary newBoundary)
        {
            // The counter walks the merged vertex chain in the same order it was built above.
            // Every push here must stay in step with the edge order in AddDoubleBoundaryEdge.
            List<VertexIndexTransformation> transformationIndices = new List<VertexIndexTransformation>();
            (VertexIndex, VertexIndex?) firstConnectedVertexIndices = default;
            (VertexIndex, VertexIndex?) secondConnectedVertexIndices = default;
            (VertexIndex, VertexIndex) newVertexIndices = default;

            int transformationCounter = 0;
            for (int j1 = 0; j1 < startingIndex; j1++)
            {
                VertexIndex originalVertexIndex = new VertexIndex(startingBoundary, j1);
                VertexIndex newVertexIndex = new VertexIndex(newBoundary, transformationCounter);
                transformationIndices.Add(new VertexIndexTransformation(originalVertexIndex, newVertexIndex));
                transformationCounter++;
            }
            // The first connection vertex, the middle vertex and the second connection vertex take
            // three consecutive indices. For example, with startingIndex 2, they become 2, 3 and
            // 4.
            firstConnectedVertexIndices.Item1 = new VertexIndex(newBoundary, transformationCounter);
            transformationCounter++;
            newVertexIndices.Item1 = new VertexIndex(newBoundary, transformationCounter);
            transformationCounter++;
            secondConnectedVertexIndices.Item1 = new VertexIndex(newBoundary, transformationCounter);
            transformationCounter++;
            for (int j2 = endingIndex + 1; j2 < endingBoundary.GameVerticesChain.Count; j2++)
            {
                VertexIndex originalVertexIndex = new VertexIndex(endingBoundary, j2);
                VertexIndex newVertexIndex = new VertexIndex(newBoundary, transformationCounter);
                transformationIndices.Add(new VertexIndexTransformation(originalVertexIndex, newVertexIndex));
                transformationCounter++;
            }
            for (int j2 = 0; j2 < endingIndex; j2++)
            {
                VertexIndex originalVertexIndex = new VertexIndex(endingBoundary, j2);
                VertexIndex newVertexIndex = new VertexIndex(newBoundary, transformationCounter);
                transformationIndices.Add(new VertexIndexTransformation(originalVertexIndex, newVertexIndex));
                transformationCounter++;
            }
            // A singleton boundary's vertex appears only once in the merged chain, so it has no
            // second occurrence to report and null is stored.
            if (!endingBoundary.IsSingleton())
            {
                secondConnectedVertexIndices.Item2 = new VertexIndex(newBoundary, transformationCounter);
                transformationCounter++;
            }
            else
            {
                secondConnectedVertexIndices.Item2 = null;
            }
            newVertexIndices.Item2 = new VertexIndex(newBoundary, transformationCounter);
            transformationCounter++;
            if (!startingBoundary.IsSingleton())
            {
                firstConnectedVertexIndices.Item2 = new VertexIndex(newBoundary, transformationCounter);
                transformationCounter++;
            }
            else
            {
                firstConnectedVertexIndices.Item2 = null;
            }
            for (int j1 = startingIndex + 1; j1 < startingBoundary.GameVerticesChain.Count; j1++)
            {
                VertexIndex originalVertexIndex = new VertexIndex(startingBoundary, j1);
                VertexIndex newVertexIndex = new VertexIndex(newBoundary, transformationCounter);
                transformationIndices.Add(new VertexIndexTransformation(originalVertexIndex, newVertexIndex));
                transformationCounter++;
            }

            // The move records the original boundaries and indices from before the merge, not
            // indices into the new boundary.
            DoubleBoundaryMove move = new DoubleBoundaryMove(this, new VertexIndex(startingBoundary, startingIndex), new VertexIndex(endingBoundary, endingIndex));

            return new DBSyncInfo {
                Move = move,
                SurroundingRegion = surroundingRegion,
                NewBoundary = newBoundary,
                FirstConnectedVertexIndices = firstConnectedVertexIndices,
                SecondConnectedVertexIndices = secondConnectedVertexIndices,
                NewVertexIndices = newVertexIndices,
                IndicesTransformations = transformationIndices
            };
        }

        /// <summary>
        /// Returns the pair of regions where the first one indicates the region that did not lose its boundary in the process.
        /// </summary>
        /// <param name="newRegion1">The first region.</param>
        /// <param name="newRegion2">The second region.</param>
        /// <returns>the pair of regions where the first one indicates the region that did not lose its boundary in the process.</returns>
        private (Region majorRegion, Region minorRegion) MarkRegions(Region newRegion1, Region newRegion2, Boundary majorBoundary)
        {
            // The major region is the one that holds the boundary built from the cut's middle
            // span.
            if (newRegion1.boundaries.Contains(majorBoundary))
                return (newRegion1, newRegion2);
            return (newRegion2, newRegion1);
        }

        /// <summary>
        /// Returns the <c>SingleBoundaryMove</c> instance representing the move.
        /// </summary>
        /// <param name="majorRegion">The region that's donating its vertices.</param>
        /// <param name="minorRegion">The region that's donating the edges.</param>
        /// <param name="majorBoundary">The boundary that's donating the vertices.</param>
        /// <param name="minorBoundary">The boundary that's donating its edges.</param>
        /// <returns>The move that's representing this move. Can be used for receiving the game object if the move is wrong and disabling wrong moves in the synchronized method.</returns>
        private SingleBoundaryMove GetMoveRepresentation(VertexIndex lesserIndex, VertexIndex greaterIndex, Region majorRegion, Region minorRegion, Boundary majorBoundary, Boundary minorBoundary)
        {
            // Copies are made so that the new boundaries themselves can be left out of the lists
            // without changing the regions.
            List<Boundary> majorRegionBoundaries = new List<Boundary>(majorRegion.Boundaries);
            majorRegionBoundaries.Remove(majorBoundary);

            List<Boundary> minorRegionBoundaries = new List<Boundary>(minorRegion.Boundaries);
            minorRegionBoundaries.Remove(minorBoundary);

            return new SingleBoundaryMove(this, lesserIndex, greaterIndex, majorRegionBoundaries, minorRegionBoundaries);
        }

        /// <summary>
        /// Synchronizes the move with other positions.
        /// </summary>
        /// <param name="info">The instance containing all the necessary data to send to other positions.</param>
        ///<param name="majorRegion">The region that's donating its vertices.</param>
        ///<param name="minorRegion">The region that's donating the edges.</param>
        ///<param name="moveRepresentation">The move synchronized between positions.</param>
        private void SynchronizeSBMove(SBSyncInfo info, Region majorRegion, Region minorRegion, SingleBoundaryMove moveRepresentation)
        {
            info.MajorRegion = majorRegion;
            info.MinorRegion = minorRegion;
            info.Move = moveRepresentation;

            parentPosition.Synchronize(info);
        }

        /// <summary>
        /// Replaces the given boundary as the region's border boundary.
        /// </summary>
        /// <param name="oldBorderBoundary">The border boundary that the new boundary replaced, or null when the border did not change.</param>
        /// <param name="innerBoundary">The boundary from which the new boundary was created.</param>
        private void UpdateRegionsHierarchy(Boundary oldBorderBoundary, Boundary innerBoundary)
        {
            if(oldBorderBoundary != null)
            {
                List<Region> newInnerRegions = new List<Region>();
                foreach (Region innerRegion in regions)
                {
                    if (IsBorderOfRegion(innerBoundary, innerRegion))
                    {
                        newInnerRegions.Add(innerRegion);
                    }
                }
                foreach (Region newInnerRegion in newInnerRegions)
                {
                    // parentRegion is not null here, because a border boundary exists only when
                    // the region is not an outer one. AddInnerRegion also updates each moved
                    // region's parent reference.
                    parentRegion.AddInnerRegion(newInnerRegion);
                    // Removals run in a separate loop because the list cannot be changed while it
                    // is being enumerated.
                    regions.Remove(newInnerRegion);
                }
            }
        }

        /// <summary>
        /// Checks whether the given boundary is a border boundary of the given inner region.
        /// </summary>
        /// <param name="borderBoundary">The boundary to check.</param>
        /// <param name="innerRegion">The region to check.</param>
        /// <returns>True if the <c>innerRegion</c> ought to have the <c>borderBoundary</c> as its border boundary moved to it.</returns>
        private static bool IsBorderOfRegion(Boundary borderBoundary, Region innerRegion)
        {
            if (innerRegion.IsOuterRegion())
                return false;
            // Sharing a vertex with the old hole counts as being its border, because such a region
            // has no interior point that a containment test could use.
            if(HasCommonVertex(borderBoundary, innerRegion))
            {
                return true;
            }
            if(((Polygon)borderBoundary).ContainsPoint(innerRegion.boundaries[0].GameVerticesChain[0].Point))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the regions has common vertices with the given boundary.
        /// </summary>
        /// <param name="borderBoundary">The boundary to check the common vertices with.</param>
        /// <param name="innerRegion">The region to check.</param>
        /// <returns>True if the boundaries have common vertices.</returns>
        private static bool HasCommonVertex(Boundary borderBoundary, Region innerRegion)
        {
            Boundary innerBorderBoundary = innerRegion.GetBorderBoundary();
            if(innerBorderBoundary != null)
            {
                foreach (GameVertex vertex in innerBorderBoundary.GameVertices)
                {
                    if(borderBoundary.GameVertices.Contains(vertex))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds a boundary that contains the given vertex inside its vertices chain.
        /// </summary>
        /// <param name="vertex">The vertex to check for being in the list.</param>
        /// <returns>The first boundary that contained the vertex if everything was ok, or<c>null</c> otherwise.</returns>
        private Boundary FindBoundaryWithVertex(GameVertex vertex)
        {
            // Only the first boundary found is returned, so this relies on each game vertex
            // belonging to just one boundary of the region.
            foreach (Boundary boundary in boundaries)
                if (boundary.GameVerticesChain.Contains(vertex))
                    return boundary;
            return null;
        }
        
        /// <summary>
        /// Checks whether the given game vertex is in the game region.
        /// </summary>
        /// <param name="vertex">The vertex to check.</param>
        /// <returns>Whether the given vertex is in the game region.</returns>
        [Pure]
        public bool ContainsGameVertex(GameVertex vertex)
        {
            foreach (Boundary boundary in boundaries)
                foreach (GameVertex currentVertex in boundary.GameVerticesChain)
                    if (currentVertex == vertex)
                        return true;
            return false;
            
        }

        [Pure]
        internal Region GetPointsRegion(RelativePoint point)
        {
            // The search goes depth-first and returns the deepest region whose border contains the
            // point. An outer region contains every point, so it acts as the fallback.
            if(IsPointInside(point))
            {
                foreach (Region region in regions)
                {
                    Region result = region.GetPointsRegion(point);
                    if (result != null)
                        return result;
                }
                return this;
            }
            return null;
        }

        /// <summary>
        /// Checks whether the given points is inside this region (the border boundary or whether this region is an outer one containing the given point).
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <returns>Whether the point is inside this region.</returns>
        bool IsPointInside(RelativePoint point)
        {
            // An outer region has no border boundary, so it is treated as unbounded.
            if (IsOuterRegion())
                return true;
            return ((Polygon)boundaries[0]).ContainsPoint(point);
        }

        /// <summary>
        /// Calculates indices of two smallest boundary vertices that lie on both sides of the edge
        /// (outer vertices that have the edge's vertices between them in outer direction).
        /// </summary>
        /// <param name="startingBoundary">The boundary where the first edge starts.</param>
        /// <param name="endingBoundary">The boundary where the second edge ends.</param>
        /// <param name="edge1">The first part of the edge that we are drawing.</param>
        /// <param name="edge2">The second part of the edge if the edge have the middle point. Is optional.</param>
        /// <returns>indices of two smallest boundary vertices that lie on both sides of the edge.</returns>
        (int, int) GetEdgeOuterVerticesIndices(Boundary startingBoundary, Boundary endingBoundary, Edge edge1, Edge edge2)
        {
            SmallEdge firstEdgeSmallEdge = edge1.GetFirstSmallEdge();
            // The last small edge is reversed so that its First is the end vertex on the ending
            // boundary, which matches how the start is looked up.
            SmallEdge lastEdgeSmallEdge = (edge2 != null ? edge2.GetLastSmallEdge() : edge1.GetLastSmallEdge()).Reverse();
            int startingIndex = GetBoundaryVertexIndexWithPossibleEdge(startingBoundary, firstEdgeSmallEdge.First, firstEdgeSmallEdge.Second.Point);
            int endingIndex = GetBoundaryVertexIndexWithPossibleEdge(endingBoundary, lastEdgeSmallEdge.First, lastEdgeSmallEdge.Second.Point);
            return (startingIndex, endingIndex);
        }

        /// <summary>
        /// Returns the index of the <c>Vertex</c> in the boundary's vertices chain which can have an edge from this <c>Vertex</c>,
        /// defined by its first point.<br/>
        /// The index of the vertex whose edge exists and makes the given edge full circle will be returned.
        /// </summary>
        /// <param name="boundary">The boundary that's checked.</param>
        /// <param name="boundaryVertex">The vertex that needs to have the vertex index found.</param>
        /// <param name="edgePoint">The second point of the edge.</param>
        /// <returns>The index of the vertex in the chain or <c>-1</c> if there wasn't a vertex that had the given point.</returns>
        internal int GetBoundaryVertexIndexWithPossibleEdge(Boundary boundary, Vertex boundaryVertex, RelativePoint edgePoint)
        {
            if (boundary.GameVerticesChain.Count == 0)
                throw new ArgumentException("Given boundary is empty.");

            // A single-vertex boundary has no neighbouring edges to test against, so a match on
            // the vertex is enough.
            if (boundary.GameVerticesChain.Count == 1)
            {
                if (boundary.GameVerticesChain[0] != boundaryVertex)
                    return -1;
                return 0;
            }

            // A vertex can appear more than once in a chain, for example where a boundary touches
            // itself. The wedge test picks the occurrence whose angle between the previous and
            // next small edges holds the outgoing edge point.
            for (int i = 0; i < boundary.GameVerticesChain.Count; i++)
            {
                Vertex vertex = boundary.GameVerticesChain[i];
                if (vertex == boundaryVertex)
                {
                    // The previous index wraps around. For example, with 5 vertices and i = 0, the
                    // edge at index 4 is used.
                    RelativePoint boundaryPreviousPoint = boundary.DrawingEdgesChain[(i - 1 + boundary.GameVerticesChain.Count) % boundary.GameVerticesChain.Count].GetLastSmallEdge().First.Point;
                    RelativePoint boundaryNextPoint = boundary.DrawingEdgesChain[i].GetFirstSmallEdge().Second.Point;

                    var position = RelativePoint.GetPointPositionToTriplet(boundaryPreviousPoint, vertex.Point, boundaryNextPoint, edgePoint);
                    // Undetermined positions are accepted too, so a degenerate wedge still yields
                    // the first matching occurrence.
                    if (position == RelativePoint.PointTripletPosition.PointOnTheLeft || position == RelativePoint.PointTripletPosition.NotDetermined)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns the human-readable string representation of an instance.
        /// </summary>
        /// <returns>The elements contained in the region.</returns>
        public override string ToString()
        {
            string result = "Region: \n";
            result += "\t Boundaries: \n";
            foreach (var element in boundaries)
            {
                result += "\t" + element + "\n";
            }
            result += "\t Regions: \n";
            foreach (var element in regions)
            {
                result += "\t" + element + "\n";
            }
            return result;
        }
    }
}
