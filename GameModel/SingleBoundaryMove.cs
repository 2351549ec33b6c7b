using System;
using System.Collections.Generic;
using System.Linq;
using GameModel.Drawing;

namespace GameModel
{
    /// <summary>
    /// This class represents a move that divides a boundary into exactly two boundaries from differently colored paths. 
    /// Such a move may occur if a two paths of the same color have a common boundary and
    /// both vertices to be connected by paths belong to that boundary. 
    /// In such a case, if boundary B is contained in a red region R and a new red path is drawn 
    /// between a and b coinciding with another path between a and b, 
    /// that boundary will be divided into two boundaries from blue paths (see move 16. in figure 12. of the article).    
    /// </summary>
    public class SingleBoundaryMove : Move
    {
        /// <summary>
        /// The major boundaries partition is a list of boundaries ordered anticlockwise starting from the boundary containing the first vertex.
        /// The last boundary is the boundary containing the second vertex.
        /// </summary>
        public List<Boundary> MajorBoundariesPartition { get; }

        /// <summary>
        /// The minor boundaries partition is a list of boundaries ordered clockwise starting from the boundary containing the first vertex.
        /// The last boundary is the boundary containing the second vertex.
        /// </summary>
        public List<Boundary> MinorBoundariesPartition { get; }

        /// <summary>
        /// A constructor of SingleBoundaryMove instances.
        /// </summary>
        /// <param name="surroundingRegion">The region, where the move is drawn.</param>
        /// <param name="first">The first vertex of the legal path needed for the move.</param>
        /// <param name="second">The second vertex of the legal path needed for the move.</param>
        /// <param name="majorBoundariesPartition">The part of the boundary containing both vertices, which is anticlockwise from the path.</param>
        /// <param name="minorBoundariesPartition">The part of the boundary containing both vertices, which is clockwise from the path.</param>
        public SingleBoundaryMove(Region surroundingRegion, VertexIndex first, VertexIndex second,
            List<Boundary> majorBoundariesPartition, List<Boundary> minorBoundariesPartition)
            : base(surroundingRegion, first, second)
        {
            // The lists are stored by reference, so later changes to the caller's lists show
            // through here; every method below that filters them works on a copy.
            this.MajorBoundariesPartition = majorBoundariesPartition;
            this.MinorBoundariesPartition = minorBoundariesPartition;
        }

        /// <summary>
        /// A method that accesses the part of the boundary partition enfolded by the path.
        /// </summary>
        /// <returns>A part of the boundary containing <strong>First</strong> and <strong>Second</strong> included by the move.</returns>
        public (List<Boundary>, bool) GetEnfoldedBoundaries()
        {
            // When the border boundary is alive, the side that does not contain it is the enfolded
            // one; otherwise the smaller side by weighted count is taken.
            var isMajorSurrounded = false; // Is the major part of the boundary surrounded by the added path?

            // Copy of the major boundaries partition.
            List<Boundary> majorBoundaries = new List<Boundary>(MajorBoundariesPartition);

            // Copy of the minor boundaries partition.
            List<Boundary> minorBoundaries = new List<Boundary>(MinorBoundariesPartition);

            // Remove destroyed boundaries from copies.
            majorBoundaries.RemoveAll(b => !b.IsAlive());
            // Dead boundaries are dropped first so neither the side choice nor the singleton count
            // includes boundaries that no longer exist.
            minorBoundaries.RemoveAll(b => !b.IsAlive());

            // Check for special case of outer boundary.
            var borderBoundary = SurroundingRegion.GetBorderBoundary();
            // Without a live border boundary there is no fixed outside, so the path encloses
            // whichever side is smaller.
            if (borderBoundary == null || !borderBoundary.IsAlive())
            {
                isMajorSurrounded = IsMajorPartitionSmaller(majorBoundaries, minorBoundaries);
            }
            else
            {
                isMajorSurrounded = !majorBoundaries.Contains(SurroundingRegion.GetBorderBoundary());
            }

            // Add "new" singletons to the smaller partition.
            var enfoldedSingletons = GetClosestSingletons(
                GetEnfoldedSingletonsNumber(isMajorSurrounded ? majorBoundaries : minorBoundaries),
                majorBoundaries, minorBoundaries, First.ParentBoundary.GameVerticesChain[First.Index],
                Second.ParentBoundary.GameVerticesChain[Second.Index]);

            // Remove old singletons.
            var enfoldedBoundarySegments = isMajorSurrounded ? majorBoundaries : minorBoundaries;
            // Singletons are taken out of the enfolded side and replaced with the same number of
            // singletons chosen by distance, so the count stays the same but the nearest ones are
            // picked from both sides.
            enfoldedBoundarySegments.RemoveAll(b => b.IsSingleton());

            enfoldedBoundarySegments.AddRange(enfoldedSingletons);

            return (enfoldedBoundarySegments, isMajorSurrounded);
        }

        /// <summary>
        /// A method comparing major boundaries partition and minor boundaries partition
        /// according to the number of vertices and edges on each side of the path.
        /// </summary>
        /// <param name="majorBoundariesPartition">The partition anticlockwise from the path.</param>
        /// <param name="minorBoundariesPartition">The partition clockwise from the path.</param>
        /// <returns><strong>True</strong> if the count of the major side is less than or equal to the count of the minor side,
        /// <strong>False</strong> otherwise</returns> 
        private bool IsMajorPartitionSmaller(List<Boundary> majorBoundariesPartition, List<Boundary> minorBoundariesPartition)
        {
            // The edge index i lies on the major side when First.Index <= i < Second.Index, so
            // this assumes First.Index is below Second.Index on the parent boundary.
            int firstIndex = First.Index;
            int secondIndex = Second.Index;

            var majorCount = 0;
            var minorCount = 0;

            var innerEdges = First.ParentBoundary.DrawingEdgesChain;
            for (int i = 0; i < innerEdges.Count; i++)
            {
                // For example, with First.Index 2, Second.Index 5 and 8 edges, edges 2 to 4 count
                // as major and edges 0, 1 and 5 to 7 count as minor.
                bool isMajor = i >= firstIndex && i < secondIndex;

                // The two endpoint vertices themselves are shared by both sides, so they are added
                // to neither count.
                if (i != firstIndex && i != secondIndex)
                {
                    if (isMajor)
                    {
                        majorCount++;
                    }
                    else
                    {
                        minorCount++;
                    }
                }
                
                var edge = innerEdges[i];
                if (isMajor)
                {
                    majorCount += edge.InnerVertices.Count;
                }
                else
                {
                    minorCount += edge.InnerVertices.Count;
                }
            }

            // Add a fixed weight for each boundary of the partitions.
            majorCount += majorBoundariesPartition.Count * 8;
            // Each whole boundary adds a flat 8, so a side holding an extra boundary outweighs a
            // few extra vertices on the edge chain.
            minorCount += minorBoundariesPartition.Count * 8;

            //Count auxiliary edges + inner vertices
            for (int k = 0; k < 2; k++)
            {
                var count = 0;
                // k selects the side, 0 for major and 1 for minor; each edge counts once, plus its
                // inner vertices.
                foreach (var boundary in k == 0 ? majorBoundariesPartition : minorBoundariesPartition)
                {
                    foreach (var edge in boundary.DrawingEdgesChain)
                    {
                        count++;
                        count += edge.InnerVertices.Count;
                    }
                }

                if (k == 0)
                {
                    majorCount += count;
                }
                else
                {
                    minorCount += count;
                }
            }
            
            // Ties go to the major side.
            return majorCount <= minorCount;
        }

        /// <summary>
        /// This counts only singleton boundaries; the list is not changed.
        /// </summary>
        private static int GetEnfoldedSingletonsNumber(IList<Boundary> boundaries)
        {
            var result = 0;
            foreach (var boundary in boundaries)
            {
                if (boundary.IsSingleton())
                {
                    result++;
                }
            }

            return result;

        }

        /// <summary>
        /// This returns the requested number of singletons from both partitions, ordered by the
        /// distance of their only vertex from the midpoint of the new path.
        /// </summary>
        private static List<Boundary> GetClosestSingletons(int nearestSingletonsNumber,
            IList<Boundary> majorBoundariesPartition, IList<Boundary> minorBoundariesPartition,
            Vertex first, Vertex second)
        {
            var singletonsWithDistance = new List<(Boundary, double)>();
            var referencePoint = RelativePoint.GetMiddlePoint(first.Point, second.Point);

            // Search for singletons in major boundary and minor boundaries.
            for (int i = 0; i < 2; i++)
            {
                foreach (var b in i == 0 ? majorBoundariesPartition : minorBoundariesPartition)
                {
                    if (b.IsSingleton())
                    {
                        // A singleton has exactly one game vertex, so index 0 is its position.
                        singletonsWithDistance.Add((b, b.GameVertices[0].Point.DistanceFrom(referencePoint).Value));
                    }
                }
            }

            // Sort the list by nearest singletons.
            singletonsWithDistance.Sort((x, y) => x.Item2.CompareTo(y.Item2));

            // Return first "nearestSingletonsNumber" singletons.
            var singletonBoundaries = new List<Boundary>(nearestSingletonsNumber);
            // This relies on there being at least nearestSingletonsNumber singletons across both
            // sides. That holds because the count is taken from one of these same lists.
            for (int i = 0; i < nearestSingletonsNumber; i++)
            {
                singletonBoundaries.Add(singletonsWithDistance[i].Item1);
            }

            return singletonBoundaries;
        }

        /// <inheritdoc />
        /// <summary>
        /// A method checking whether a move corresponds to another move.
        /// </summary>
        /// <param name="move">Another move.</param>
        /// <returns><strong>True</strong> if moves correspond, <strong>false</strong> otherwise.</returns>
        public override bool CorrespondsTo(Move move)
        {
            // Corresponding moves join equivalent vertices in the same region and enclose the same
            // live non-singleton boundaries and the same number of singletons.
            if (!(move is SingleBoundaryMove m))
            {
                // Other move is not a SingleBoundaryMove.
                return false;
            }

            if (SurroundingRegion != m.SurroundingRegion)
            {
                // Surrounding regions are different.
                return false;
            }

            if (!First.CorrespondsTo(m.First) || !Second.CorrespondsTo(m.Second))
            {
                // One of the vertices is different.
                return false;
            }

            // The partitions are copied because PartitionsCorrespond removes items from its
            // arguments.
            if (PartitionsCorrespond(
                new List<Boundary>(MajorBoundariesPartition),
                new List<Boundary>(m.MajorBoundariesPartition)))
            {
                return true;
            }

            // When the vertices lie on a singleton, major and minor cannot be told apart by
            // position, so this move's minor side is also compared with the other move's major
            // side.
            return First.ParentBoundary.IsSingleton() && PartitionsCorrespond(
                new List<Boundary>(MinorBoundariesPartition),
                new List<Boundary>(m.MajorBoundariesPartition));
        }

        /// <summary>
        /// Singletons are treated as interchangeable, so only their count is compared; other live
        /// boundaries must match as sets by reference. Both lists are changed in place.
        /// </summary>
        private static bool PartitionsCorrespond(List<Boundary> p1, List<Boundary> p2)
        {
            var p1SingletonsNumber = 0;
            var p2SingletonsNumber = 0;
            p1.RemoveAll(b =>
            {
                if (!b.IsAlive())
                {
                    return true;
                }

                if (b.IsSingleton())
                {
                    p1SingletonsNumber++;
                    return true;
                }

                return false;
            });
            p2.RemoveAll(b =>
            {
                if (!b.IsAlive())
                {
                    return true;
                }

                if (b.IsSingleton())
                {
                    p2SingletonsNumber++;
                    return true;
                }

                return false;
            });
            
            if (p1SingletonsNumber != p2SingletonsNumber)
            {
                return false;
            }

            foreach (var boundary in p1)
            {
                if (!p2.Contains(boundary))
                {
                    return false;
                }
            }

            foreach (var boundary in p2)
            {
                if (!p1.Contains(boundary))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
