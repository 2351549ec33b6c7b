/*
 * Builds the child states that result from one move. SingleBoundaryChild splits one boundary at
 * two vertex positions into a major and a minor boundary. RegionSingleBoundaryChild turns that
 * pair into two regions, or RegionDoubleBoundaryChild joins two boundary fragments into one
 * region. LandChild and PositionChild then wrap the new regions with the untouched regions and
 * lands. When the source boundary or region is connected to a drawing, each level builds a
 * "Connected" subclass that carries a Move in drawing terms, and CorrespondingMove passes that
 * move up to the finished PositionChild.
 */
using GameModel.Drawing;
using System.Collections.Generic;

namespace GameModel.Canonic
{
    public class PositionChild : Position
    {
        /// <summary>
        /// Equals walks both enumerators in step and stops at the first name that differs. For
        /// names A,B against A,B,C, both match twice, then gotNext1 is false while gotNext2 is
        /// true, so the result is false; two empty children are equal.
        /// </summary>
        public class DefaultPositionComparer : IEqualityComparer<PositionChild>
        {
            /// <summary>
            /// Children are equal when their enumerated vertex names match in order and both end
            /// together.
            /// </summary>
            public bool Equals(PositionChild child1, PositionChild child2)
            {
                IEnumerator<Vertex> enumerator1 = child1.GetEnumerator();
                IEnumerator<Vertex> enumerator2 = child2.GetEnumerator();
                bool gotNext1 = enumerator1.MoveNext();
                bool gotNext2 = enumerator2.MoveNext();
                while (gotNext1 && gotNext2)
                {
                    if (enumerator1.Current.Name != enumerator2.Current.Name)
                    {
                        return false;
                    }
                    gotNext1 = enumerator1.MoveNext();
                    gotNext2 = enumerator2.MoveNext();
                }
                // Reached only when one or both sequences have run out, so true means both ended
                // on the same step.
                return gotNext1 == gotNext2;
            }

            public int GetHashCode(PositionChild child)
            {
                // The hash comes from the text form, which has to agree with name-wise equality
                // for the comparer to work.
                return child.ToString().GetHashCode();
            }
        }

        /// <summary>
        /// The base class has no move; only ConnectedPositionChild overrides this with the move it
        /// was built with.
        /// </summary>
        public virtual Move CorrespondingMove => null;

        /// <summary>
        /// Private, so instances come only from CreateChild, CreateDeepCopy or the nested subclass
        /// that chains to it.
        /// </summary>
        private PositionChild(List<Land> positionLands) : base(positionLands)
        {
        }

        /// <summary>
        /// The new land goes after the unused ones; a move is attached only when the land child
        /// carries one.
        /// </summary>
        internal static PositionChild CreateChild(LandChild child, List<Land> unusedLands)
        {
            // Copying first keeps the Add below from changing the caller's unusedLands list.
            List<Land> landList = new List<Land>(unusedLands);
            landList.Add(child);
            if (child.CorrespondingMove == null)
            {
                return new PositionChild(landList);
            }
            return new ConnectedPositionChild(landList, child.CorrespondingMove);
        }

        /// <summary>
        /// The base copy always yields a plain PositionChild without a move; ConnectedPositionChild
        /// overrides this so the move survives copying.
        /// </summary>
        public virtual PositionChild CreateDeepCopy(bool copyWithConnections = false)
        {
            return new PositionChild(Lands.CreateDeepCopy(copyWithConnections));
        }

        public sealed class ConnectedPositionChild : PositionChild
        {
            public override Move CorrespondingMove { get; }

            public ConnectedPositionChild(List<Land> positionLands, Move correspondingMove) : base(positionLands)
            {
                CorrespondingMove = correspondingMove;
            }

            public override PositionChild CreateDeepCopy(bool copyWithConnections = false)
            {
                // The same Move reference is handed to the copy; only the lands are deep-copied.
                return new ConnectedPositionChild(Lands.CreateDeepCopy(copyWithConnections), CorrespondingMove);
            }
        }
    }

    /// <summary>
    /// Middle layer between regions and positions: the new regions come after the untouched ones,
    /// and any move from the region child is carried along.
    /// </summary>
    internal class LandChild : Land
    {
        public virtual Move CorrespondingMove => null;

        private LandChild(List<Region> landRegions) : base(landRegions)
        {
        }

        /// <summary>
        /// The minor region is added before the major one.
        /// </summary>
        public static LandChild CreateChild(RegionSingleBoundaryChild child, List<Region> unusedRegions)
        {
            // A copy, so the caller's unusedRegions list is left unchanged.
            List<Region> regionList = new List<Region>(unusedRegions);
            regionList.Add(child.NewMinorRegion);
            regionList.Add(child.NewMajorRegion);
            if (child.CorrespondingMove == null)
            {
                return new LandChild(regionList);
            }
            return new ConnectedLandChild(regionList, child.CorrespondingMove);
        }

        /// <summary>
        /// A double-boundary move yields a single merged region, so only one region is appended.
        /// </summary>
        public static LandChild CreateChild(RegionDoubleBoundaryChild child, List<Region> unusedRegions)
        {
            List<Region> regionList = new List<Region>(unusedRegions);
            regionList.Add(child.NewRegion);
            if (child.CorrespondingMove == null)
            {
                return new LandChild(regionList);
            }
            return new ConnectedLandChild(regionList, child.CorrespondingMove);
        }

        /// <summary>
        /// Private, so callers can tell a connected land only by a non-null CorrespondingMove.
        /// </summary>
        private sealed class ConnectedLandChild : LandChild
        {
            public override Move CorrespondingMove { get; }

            public ConnectedLandChild(List<Region> landRegions, Move correspondingMove) : base(landRegions)
            {
                CorrespondingMove = correspondingMove;
            }
        }
    }

    /// <summary>
    /// Turns a SingleBoundaryChild plus a split of the region's other boundaries into the two
    /// regions on either side of the new boundary.
    /// </summary>
    internal class RegionSingleBoundaryChild
    {
        public Region NewMajorRegion { get; }
        public Region NewMinorRegion { get; }

        public virtual Move CorrespondingMove => null;

        /// <summary>
        /// When the partitions do not correspond, the marker types are swapped so the marks follow
        /// the drawn sides and not the canonical ones.
        /// </summary>
        private RegionSingleBoundaryChild(List<Boundary> majorRegionBoundaries, List<Boundary> minorRegionBoundaries, bool majorPartitionsCorrespond, bool reversedOrientation, bool markNewRegions)
        {
            // Only the connected path passes markNewRegions as true; the plain path passes false
            // and true for correspondence, so plain regions are never swapped or marked.
            if (markNewRegions)
            {
                if (majorPartitionsCorrespond)
                {
                    NewMajorRegion = new NewMajorRegion(majorRegionBoundaries, reversedOrientation);
                    NewMinorRegion = new NewMinorRegion(minorRegionBoundaries, reversedOrientation);
                }
                else
                {
                    NewMajorRegion = new NewMinorRegion(majorRegionBoundaries, reversedOrientation);
                    NewMinorRegion = new NewMajorRegion(minorRegionBoundaries, reversedOrientation);
                }
            }
            else
            {
                NewMajorRegion = new Region(majorRegionBoundaries, reversedOrientation);
                NewMinorRegion = new Region(minorRegionBoundaries, reversedOrientation);
            }
        }

        /// <summary>
        /// Each side gets its new boundary first, then its share of the remaining boundaries. For
        /// example, a partition ([b1], [b2, b3]) gives the major region [Major, b1] and the minor
        /// region [Minor, b2, b3].
        /// </summary>
        public static RegionSingleBoundaryChild CreateChild(Region region, SingleBoundaryChild child, (List<Boundary> majorRegionPartition, List<Boundary> minorRegionPartition) partitionCouple)
        {
            List<Boundary> majorBoundaryList = new List<Boundary>();
            majorBoundaryList.Add(child.MajorBoundary);
            majorBoundaryList.AddRange(partitionCouple.majorRegionPartition);

            List<Boundary> minorBoundaryList = new List<Boundary>();
            minorBoundaryList.Add(child.MinorBoundary);
            minorBoundaryList.AddRange(partitionCouple.minorRegionPartition);
            // Only a region linked to a drawing region can produce a Move; otherwise a plain child
            // is returned.
            if (region is ConnectedRegion connectedRegion)
            {
                return new ConnectedRegionSingleBoundaryChild(majorBoundaryList, minorBoundaryList, connectedRegion.ConnectedDrawingRegion, child, partitionCouple.majorRegionPartition, partitionCouple.minorRegionPartition, region.ReversedOrientation);
            }
            else
            {
                return new RegionSingleBoundaryChild(majorBoundaryList, minorBoundaryList, true, region.ReversedOrientation, false);
            }
        }

        private class ConnectedRegionSingleBoundaryChild : RegionSingleBoundaryChild
        {
            public override Move CorrespondingMove { get; }

            /// <summary>
            /// The correspondence flag from the boundary child goes to the base constructor, which
            /// decides whether the region marker types are swapped.
            /// </summary>
            public ConnectedRegionSingleBoundaryChild(List<Boundary> majorRegionBoundaries, List<Boundary> minorRegionBoundaries, GameModel.Drawing.Region connectedRegion, SingleBoundaryChild child, List<Boundary> majorBoundariesPartition, List<Boundary> minorBoundariesPartition, bool reversedOrientation) : base(majorRegionBoundaries, minorRegionBoundaries, child.MajorPartitionsCorrespond, reversedOrientation, true)
            {
                // End points on different drawn boundaries make a move that joins two boundaries.
                // Otherwise a single boundary is split and the other boundaries are shared between
                // the two sides.
                if (child.FirstConnectedVertex.Value.ParentBoundary != child.SecondConnectedVertex.Value.ParentBoundary)
                {
                    // Value requires both connected vertices to be set, which only the connected
                    // boundary child supplies; a nullable without a value throws
                    // InvalidOperationException here.
                    CorrespondingMove = new DoubleBoundaryMove(connectedRegion, child.FirstConnectedVertex.Value, child.SecondConnectedVertex.Value);
                }
                else
                {
                    List<GameModel.Drawing.Boundary> majorPartitionBoundaries = new List<GameModel.Drawing.Boundary>();
                    List<GameModel.Drawing.Boundary> minorPartitionBoundaries = new List<GameModel.Drawing.Boundary>();
                    List<Boundary> majorBoundariesList, minorBoundariesList;
                    // The partition lists are swapped so that they match the drawn major and minor
                    // sides.
                    if (child.MajorPartitionsCorrespond)
                    {
                        majorBoundariesList = majorBoundariesPartition;
                        minorBoundariesList = minorBoundariesPartition;
                    }
                    else
                    {
                        majorBoundariesList = minorBoundariesPartition;
                        minorBoundariesList = majorBoundariesPartition;
                    }
                    // Each boundary is mapped to its drawing boundary so that the move refers to
                    // the drawing and not to the canonical form.
                    foreach (Boundary majorBoundary in majorBoundariesList)
                    {
                        majorPartitionBoundaries.Add(majorBoundary.GetConnectedBoundary());
                    }
                    foreach (Boundary minorBoundary in minorBoundariesList)
                    {
                        minorPartitionBoundaries.Add(minorBoundary.GetConnectedBoundary());
                    }
                    CorrespondingMove = new SingleBoundaryMove(connectedRegion, child.FirstConnectedVertex.Value, child.SecondConnectedVertex.Value, majorPartitionBoundaries, minorPartitionBoundaries);
                }
            }
        }
    }

    /// <summary>
    /// Builds the single region that results when two boundaries are joined by one new boundary
    /// made from two fragments.
    /// </summary>
    internal class RegionDoubleBoundaryChild
    {
        public Region NewRegion { get; }

        /// <summary>
        /// Typed as DoubleBoundaryMove rather than Move, because this child can only come from
        /// joining two boundaries.
        /// </summary>
        public virtual DoubleBoundaryMove CorrespondingMove => null;

        private RegionDoubleBoundaryChild(List<Boundary> boundaries, bool reversedOrientation, bool markNewRegion)
        {
            if (markNewRegion)
            {
                this.NewRegion = new NewRegion(boundaries, reversedOrientation);
            }
            else
            {
                this.NewRegion = new Region(boundaries, reversedOrientation);
            }
        }

        /// <summary>
        /// The merged boundary is fragment 1, a child-3 vertex, fragment 2 and another child-3. For
        /// fragments [a, b] and [c, d, e] the result is [a, b, C3, c, d, e, C3], with c and e
        /// renamed when the special case holds. Unused boundaries come first and the merged one is
        /// added last.
        /// </summary>
        public static RegionDoubleBoundaryChild CreateChild(Region region, DoubleBoundaryChild child1, DoubleBoundaryChild child2, List<Boundary> unusedBoundaries)
        {
            RotatableList<Vertex> vertices1 = child1.BoundaryFragment.Vertices;
            RotatableList<Vertex> vertices2 = child2.BoundaryFragment.Vertices;
            // When both fragments start with a child-1 vertex, the first and last of the second
            // fragment are renamed to child-2 so that the two ends stay distinct.
            bool specialCase = vertices1[0].IsChild1Vertex() && vertices2[0].IsChild1Vertex();

            List<Boundary> newRegionBoundaries = new List<Boundary>();
            List<Vertex> boundaryVertices = new List<Vertex>();
            for (int i = 0; i < vertices1.Count; i++)
            {
                boundaryVertices.Add(vertices1[i]);
            }
            // A child-3 vertex follows each fragment in the merged boundary.
            boundaryVertices.Add(Vertex.Create_Child3Vertex());
            for (int i = 0; i < vertices2.Count; i++)
            {
                Vertex vertex = vertices2[i];
                if (specialCase)
                {
                    // With a one-vertex second fragment, index 0 is also the last index, so that
                    // vertex is renamed only once.
                    if (i == 0 || i + 1 == vertices2.Count)
                    {
                        vertex = vertex.RenameTo_Child2Vertex();
                    }
                    
                }
                boundaryVertices.Add(vertex);
            }
            boundaryVertices.Add(Vertex.Create_Child3Vertex());

            foreach (Boundary boundary in unusedBoundaries)
            {
                newRegionBoundaries.Add(boundary);
            }
            // Connected regions get a NewBoundary and a marked region plus a move; plain regions
            // get an ordinary Boundary and no marking.
            if (region is ConnectedRegion connectedRegion)
            {
                newRegionBoundaries.Add(new NewBoundary(boundaryVertices));
                return new ConnectedRegionDoubleBoundaryChild(newRegionBoundaries, region.ReversedOrientation, connectedRegion.ConnectedDrawingRegion, child1, child2);
            }
            newRegionBoundaries.Add(new Boundary(boundaryVertices));
            return new RegionDoubleBoundaryChild(newRegionBoundaries, region.ReversedOrientation, false);
        }

        class ConnectedRegionDoubleBoundaryChild : RegionDoubleBoundaryChild
        {
            public override DoubleBoundaryMove CorrespondingMove { get; }

            public ConnectedRegionDoubleBoundaryChild(List<Boundary> boundaries, bool reversedOrientaion, GameModel.Drawing.Region connectedRegion, DoubleBoundaryChild child1, DoubleBoundaryChild child2) : base(boundaries, reversedOrientaion, true)
            {
                // Each fragment's ConnectedVertex is cast to VertexIndex to name the two drawing
                // end points joined by the move.
                CorrespondingMove = new DoubleBoundaryMove(connectedRegion, (VertexIndex)child1.ConnectedVertex, (VertexIndex)child2.ConnectedVertex);
            }
        }
    }

    /// <summary>
    /// Splits one boundary into two new boundaries; the virtual members give the defaults of a
    /// child with no drawing link.
    /// </summary>
    internal class SingleBoundaryChild
    {
        public Boundary MajorBoundary { get; }
        public Boundary MinorBoundary { get; }

        public virtual VertexIndex? FirstConnectedVertex => null;
        public virtual VertexIndex? SecondConnectedVertex => null;
        public virtual bool MajorPartitionsCorrespond => true;

        /// <summary>
        /// Private, so children come only from the static factories; markNewBoundaries is true only
        /// when the connected subclass chains here.
        /// </summary>
        private SingleBoundaryChild(List<Vertex> majorBoundaryVertices, List<Vertex> minorBoundaryVertices, bool markNewBoundaries = false)
        {
            if (markNewBoundaries)
            {
                MajorBoundary = new NewBoundary(majorBoundaryVertices);
                MinorBoundary = new NewBoundary(minorBoundaryVertices);
            }
            else
            {
                MajorBoundary = new Boundary(majorBoundaryVertices);
                MinorBoundary = new Boundary(minorBoundaryVertices);
            }
        }

        /// <summary>
        /// Only a lone vertex of type 0 or 1 gives a child; anything else returns null. Both sides
        /// share one vertex list.
        /// </summary>
        public static SingleBoundaryChild CreateSimpleChild(Boundary boundary)
        {
            // Only the first vertex is examined. A type-0 vertex v gives [child1(v), C3], a type-1
            // vertex gives [3(v), C3], and any other type gives null.
            List<Vertex> vertices = new List<Vertex>();
            Vertex vertex = boundary.Vertices[0];
            if (vertex.Is_0Vertex() || vertex.Is_1Vertex()) //[1X] case
            {
                if (vertex.Is_0Vertex())
                {
                    vertices.Add(vertex.RenameTo_Child1Vertex());
                }
                else
                {
                    vertices.Add(vertex.RenameTo_3Vertex());
                }
                vertices.Add(Vertex.Create_Child3Vertex());
                if (boundary.IsConnected())
                {
                    // The original, unrenamed vertex is passed as both end points, and
                    // correspondence is fixed at true.
                    return new ConnectedSingleBoundaryChild(vertices, vertices, vertex, vertex, true);
                }
                return new SingleBoundaryChild(vertices, vertices, false);
            }
            return null;
        }

        /// <summary>
        /// Compares the positions on the drawing against the orientation of the region; equal
        /// indices always correspond.
        /// </summary>
        static bool DoesMajorPartitionsCorrespond(Region parentRegion, Boundary boundary, int firstVertexIndex, int secondVertexIndex)
        {
            // A loop from a vertex back to itself has no ordering, so it is treated as
            // corresponding.
            if (firstVertexIndex == secondVertexIndex)
            {
                return true;
            }
            Vertex firstConnectedVertex = boundary.Vertices[firstVertexIndex];
            Vertex secondConnectedVertex = boundary.Vertices[secondVertexIndex];
            bool reversedOrientation = parentRegion.ReversedOrientation;
            // For example, drawn indices 2 and 5 give true when the orientation is not reversed
            // and false when it is; equal drawn indices give false either way.
            return (!reversedOrientation && firstConnectedVertex.ConnectedIndex < secondConnectedVertex.ConnectedIndex) || (reversedOrientation && secondConnectedVertex.ConnectedIndex < firstConnectedVertex.ConnectedIndex);
        }

        /// <summary>
        /// The range loops read from firstVertexIndex up to secondVertexIndex, so the lower index
        /// is expected first. Returns null when the pair is rejected by the check below.
        /// </summary>
        public static SingleBoundaryChild CreateChild(Region parentRegion, Boundary boundary, int firstVertexIndex, int secondVertexIndex)
        {
            RotatableList<Vertex> vertexList = boundary.Vertices;
            List<Vertex> majorBoundaryVertices = new List<Vertex>();
            List<Vertex> minorBoundaryVertices = new List<Vertex>();
            Vertex vertex1 = vertexList[firstVertexIndex];
            Vertex vertex2 = vertexList[secondVertexIndex];
            // Skips a self-loop on a type-2 vertex and a pair of distinct letter occurrences that
            // share one name.
            if ((firstVertexIndex != secondVertexIndex || !vertex1.Is_2Vertex()) && (vertex1.Name != vertex2.Name || !vertex1.IsLetterVertex()))
            {
                // For distinct indices, a type-1 first end becomes child-1 and a type-1 second end
                // becomes child-2, while type-2 ends become type 3; other types keep their names.
                if (firstVertexIndex != secondVertexIndex)
                {
                    if (vertex1.Is_1Vertex())
                    {
                        vertex1 = vertex1.RenameTo_Child1Vertex();
                    }
                    else if (vertex1.Is_2Vertex())
                    {
                        vertex1 = vertex1.RenameTo_3Vertex();
                    }
                    if (vertex2.Is_1Vertex())
                    {
                        vertex2 = vertex2.RenameTo_Child2Vertex();
                    }
                    else if (vertex2.Is_2Vertex())
                    {
                        vertex2 = vertex2.RenameTo_3Vertex();
                    }
                }
                else
                {
                    // The type-2 self-loop was rejected above, so a self-loop here is on some
                    // other vertex type, and both copies become type 3.
                    vertex1 = vertex1.RenameTo_3Vertex();
                    vertex2 = vertex2.RenameTo_3Vertex();
                }
                // The major side runs from the first vertex through the vertices between to the
                // second, closed by child-3. The minor side wraps around from the second vertex
                // back to the first.
                if (firstVertexIndex != secondVertexIndex) //[_____X____||__________2_________||_________X]
                {
                    majorBoundaryVertices.Add(vertex1);
                }
                // Example: for [v0..v4], first 1 and second 3, the major side is [v1', v2, v3',
                // C3] and the minor side is [v3', v4, v0, v1', C3]. With equal indices 2, the
                // major side is [v2', C3] and the minor side goes right round: [v2', v3, v4, v0,
                // v1, v2', C3].
                for (int i = firstVertexIndex + 1; i < secondVertexIndex; i++) //[_____x____X_||__________x_________||_________x]
                {
                    majorBoundaryVertices.Add(vertexList[i]);
                }
                majorBoundaryVertices.Add(vertex2);
                majorBoundaryVertices.Add(Vertex.Create_Child3Vertex());
                minorBoundaryVertices.Add(vertex2);
                for (int i = secondVertexIndex + 1; i < vertexList.Count; i++) //[x__________|_____x_____X|X______x_____]
                {
                    minorBoundaryVertices.Add(vertexList[i]);
                }
                for (int i = 0; i < firstVertexIndex; i++) //[x__x______2________|_________x____|__x______________x]
                {
                    minorBoundaryVertices.Add(vertexList[i]);
                }
                minorBoundaryVertices.Add(vertex1);
                minorBoundaryVertices.Add(Vertex.Create_Child3Vertex());
                if (boundary.IsConnected())
                {
                    // Correspondence is computed from the unrenamed vertices still in the
                    // boundary, while the renamed ends are passed on for their drawn positions.
                    bool majorPartitionsCorrespond = DoesMajorPartitionsCorrespond(parentRegion, boundary, firstVertexIndex, secondVertexIndex);
                    return new ConnectedSingleBoundaryChild(majorBoundaryVertices, minorBoundaryVertices, vertex1, vertex2, majorPartitionsCorrespond);
                }
                return new SingleBoundaryChild(majorBoundaryVertices, minorBoundaryVertices, false);
            }
            return null;
        }

        /// <summary>
        /// Private, so only the factories above create it; it supplies the drawing end points that
        /// the region child needs to build the move.
        /// </summary>
        private class ConnectedSingleBoundaryChild : SingleBoundaryChild
        {
            public override VertexIndex? FirstConnectedVertex { get; }
            public override VertexIndex? SecondConnectedVertex { get; }
            public override bool MajorPartitionsCorrespond { get; }

            public ConnectedSingleBoundaryChild(List<Vertex> majorBoundaryVertices, List<Vertex> minorBoundaryVertices, Vertex firstConnectedVertex, Vertex secondConnectedVertex, bool majorPartitionsCorrespond) : base(majorBoundaryVertices, minorBoundaryVertices, true)
            {
                MajorPartitionsCorrespond = majorPartitionsCorrespond;

                // The connected end points are stored in ascending order of drawn index.
                if (firstConnectedVertex.ConnectedIndex <= secondConnectedVertex.ConnectedIndex)
                {
                    // When the drawn indices are equal, the arguments keep their given order.
                    FirstConnectedVertex = new VertexIndex(firstConnectedVertex.ConnectedBoundary, firstConnectedVertex.ConnectedIndex);
                    SecondConnectedVertex = new VertexIndex(secondConnectedVertex.ConnectedBoundary, secondConnectedVertex.ConnectedIndex);
                }
                else
                {
                    FirstConnectedVertex = new VertexIndex(secondConnectedVertex.ConnectedBoundary, secondConnectedVertex.ConnectedIndex);
                    SecondConnectedVertex = new VertexIndex(firstConnectedVertex.ConnectedBoundary, firstConnectedVertex.ConnectedIndex);
                }
            }
        }

    }
}
