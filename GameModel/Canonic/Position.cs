/*
 * Builds a canonical position from a drawing and generates its child positions. CreatePosition
 * turns drawing vertices into canonic vertices, puts every region into one land and calls
 * Simplify, which reduces each land, splits lands whose regions are not linked, canonizes, drops
 * dead lands and sorts. ComputeChildren works on a connected deep copy, combines each land's
 * children with the remaining lands, and optionally simplifies and deduplicates the results.
 * BuildString and the enumerator render the same nesting with end markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace GameModel.Canonic
{
    [JsonObject(MemberSerialization = MemberSerialization.Fields)]
    public class Position : Structure<Land>, IDeepCopyable<Position>
    {
        internal override Vertex StructureEndVertex => Vertex.PositionEndVertex;

        public List<Land> Lands { get => SubStructs; set => SubStructs = value;}

        public Position(List<Land> lands) : base(lands) { }
        internal Position(List<Region> regions) : this(new List<Land>{new Land(regions)}) { }

        /// <summary>
        /// Vertices are classified by lives: SingletonVertexInitialLives gives a 0Vertex, 2 gives a
        /// 1Vertex, any other positive count a 2Reg vertex, and non-positive vertices are skipped.
        /// 2Reg names are numbered by first appearance, so a chain X, Y, X of such vertices becomes
        /// 0, 1, 0. The chain index i is still passed to ToConnected even after skipped vertices.
        /// </summary>
        public static Position CreatePosition(Drawing.Position drawingPosition)
        {
            // Maps each drawing vertex to its assigned name so that repeated appearances, in any
            // boundary or region, share a name.
            Dictionary<Drawing.Vertex, int> gameVertices = new Dictionary<Drawing.Vertex, int>();
            int nextVertexName = 0;

            List<Region> result = new List<Region>();
            foreach (Drawing.Region drawingRegion in drawingPosition.GetRegions())
            {
                List<Boundary> region = new List<Boundary>();
                foreach (Drawing.Boundary drawingBoundary in drawingRegion.Boundaries)
                {
                    List<Vertex> boundary = new List<Vertex>();
                    for (int i = 0; i < drawingBoundary.GameVerticesChain.Count; i++)
                    {
                        Drawing.GameVertex drawingVertex = drawingBoundary.GameVerticesChain[i];
                        if (drawingVertex.Lives == Drawing.GameVertex.SingletonVertexInitialLives)
                            boundary.Add(Vertex.Create_0Vertex().ToConnected(i, drawingBoundary));
                        else if (drawingVertex.Lives == 2)
                            boundary.Add(Vertex.Create_1Vertex().ToConnected(i, drawingBoundary));
                        else if (drawingVertex.Lives > 0)
                        {
                            if (gameVertices.TryGetValue(drawingVertex, out int value))
                                boundary.Add(Vertex.Create_2RegVertex(value).ToConnected(i, drawingBoundary));
                            else
                            {
                                boundary.Add(Vertex.Create_2RegVertex(nextVertexName).ToConnected(i, drawingBoundary));
                                gameVertices.Add(drawingVertex, nextVertexName);
                                nextVertexName++;
                            }
                        }
                    }
                    // Boundaries and regions left empty by skipped vertices are dropped.
                    if (boundary.Count != 0)
                        region.Add(new Boundary(boundary));
                }
                if (region.Count != 0)
                    result.Add(new Region(region, false).ToConnected(drawingRegion));
            }
            // Without any regions the result is a position with no lands, and Simplify is not run.
            if (result.Count != 0)
            {
                Position resultPosition = new Position(result);
                resultPosition.Simplify();
                return resultPosition;
            }
            return new Position(new List<Land>());
        }

        /// <summary>
        /// Replaces the land list only when some land actually split; unsplit lands stay as the
        /// same objects, and each split land's groups take its place in order.
        /// </summary>
        private void SplitLands()
        {
            List<Land> newLands = new List<Land>();
            bool modified = false;
            foreach (Land land in Lands)
            {
                List<Land> children = land.Split();
                if (children != null)
                {
                    modified = true;
                    foreach (Land child in children)
                        newLands.Add(child);
                }
                else
                    newLands.Add(land);
            }

            if (modified)
            {
                Lands.Clear();
                Lands = newLands;
            }
        }

        /// <summary>
        /// Reduce must precede SplitLands so that links are judged on the reduced vertices, and
        /// canonizing follows splitting so each new land is renamed and sorted on its own. Dead
        /// lands are removed before the final sort.
        /// </summary>
        public void Simplify()
        {
            foreach (Land land in Lands)
                land.Reduce();

            SplitLands();

            foreach (Land land in Lands)
                land.Canonize();

            Lands.RemoveAll(l => l.IsDead());

            Lands.Sort();
        }

        private static void SimplifyChildren(List<PositionChild> children)
        {
            foreach (PositionChild child in children)
                child.Simplify();
        }

        /// <summary>
        /// Keeps one child for each group that DefaultPositionComparer treats as equal; the
        /// surviving order is the HashSet's enumeration order, which need not match the input.
        /// </summary>
        private static void FilterEqualChildren(List<PositionChild> children)
        {
            HashSet<PositionChild> childrenSet = new HashSet<PositionChild>(new PositionChild.DefaultPositionComparer());
            foreach (PositionChild child in children)
                childrenSet.Add(child);
            children.Clear();
            children.AddRange(childrenSet);
        }

        /// <summary>
        /// Each land appends to the builder; then a trailing character is removed, or the
        /// PositionEndVertex is written when nothing was appended.
        /// </summary>
        internal override void BuildString(StringBuilder builder, bool useCompact1Reg, bool useCompact2Reg)
        {
            foreach (Land land in Lands)
                land.BuildString(builder, useCompact1Reg, useCompact2Reg);
            if (builder.Length == 0)
                StructureEndVertex.AddToBuilder(builder, useCompact1Reg, useCompact2Reg);
            else
                builder.Length--;
        }

        public ulong EstimateChildrenNumber()
        {
            ulong count = 0;
            foreach (Land land in Lands)
                count += land.EstimateChildrenNumber();
            return count;
        }

        /// <summary>
        /// The deep copy with connections absorbs the 1Reg renaming done by Land.ComputeChildren,
        /// leaving this position unchanged. Each land's children are combined with the other lands,
        /// then every child is deep-copied with copyWithConnections, simplified and deduplicated
        /// unless disabled. Deduplication runs after simplification, so children that are equal
        /// only in simplified form collapse.
        /// </summary>
        public List<PositionChild> ComputeChildren(bool copyWithConnections=false, bool simplifyChildren=true, bool filterEqualChildren=true)
        {
            Position workingCopy = CreateDeepCopy(true);
            List<PositionChild> children = new List<PositionChild>();

            List<List<LandChild>> landChildren = new List<List<LandChild>>();
            foreach (Land land in workingCopy.Lands)
                landChildren.Add(land.ComputeChildren());

            // Refilled for each land with every other land of the working copy before that land's
            // children are wrapped.
            List<Land> overflowLands = new List<Land>();
            for (int i = 0; i < workingCopy.Lands.Count; i++)
            {
                Land currentLand = workingCopy.Lands[i];
                overflowLands.Clear();
                foreach (Land overflowLand in workingCopy.Lands)
                    if (overflowLand != currentLand)
                        overflowLands.Add(overflowLand);

                foreach (LandChild child in landChildren[i])
                    children.Add(PositionChild.CreateChild(child, overflowLands));
            }

            for (int i = 0; i < children.Count; i++)
                children[i] = children[i].CreateDeepCopy(copyWithConnections);
            if (simplifyChildren)
                SimplifyChildren(children);
            if (filterEqualChildren)
                FilterEqualChildren(children);

            return children;
        }

        /// <summary>
        /// Each land becomes its own one-land position; the Land objects are shared with this
        /// position, not copied.
        /// </summary>
        public List<Position> ToIndependentPositions()
        {
            List<Position> result = new List<Position>();

            foreach (Land land in Lands)
                result.Add(new Position(new List<Land>{land}));

            return result;
        }

        /// <summary>
        /// Same nesting as Land's enumerator, adding LandEndVertex after each land and
        /// PositionEndVertex at the end.
        /// </summary>
        public override IEnumerator<Vertex> GetEnumerator()
        {
            foreach (Land land in Lands)
            {
                foreach (Region region in land.Regions)
                {
                    foreach (Boundary boundary in region.Boundaries)
                    {
                        foreach (Vertex vertex in boundary.Vertices)
                            yield return vertex;
                        yield return Vertex.BoundaryEndVertex;
                    }
                    yield return Vertex.RegionEndVertex;
                }
                yield return Vertex.LandEndVertex;
            }
            yield return Vertex.PositionEndVertex;
        }

        public Position CreateDeepCopy(bool copyWithConnections=false)
        {
            return new Position(Lands.CreateDeepCopy(copyWithConnections));
        }
    }
}
