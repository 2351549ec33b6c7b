/*
 * Holds a group of regions and runs their reduction, splitting, canonical renaming and child
 * generation. Position drives it: Reduce prunes vertices, boundaries and regions, Split divides
 * the regions into groups linked by shared 2Reg or Temp vertex names, and Canonize renames and
 * sorts. ComputeChildren pairs each region's children with the land's other regions. The
 * enumerator flattens the land into vertices with end markers, and the name-counting passes walk
 * that flat sequence.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameModel.Canonic
{
    [JsonObject(MemberSerialization = MemberSerialization.Fields)]
    public class Land : Structure<Region>, IDeepCopyable<Land>
    {
        internal override Vertex StructureEndVertex => Vertex.LandEndVertex;
        /// <summary>
        /// Regions is the base's SubStructs under another name; reading and assigning both go to
        /// the same list.
        /// </summary>
        internal List<Region> Regions { get => SubStructs; set => SubStructs = value; }

        internal Land(List<Region> regions) : base(regions) {}

        /// <summary>
        /// Moves every region of the given land into this one and empties the source, so a land
        /// absorbed during Split keeps no regions of its own.
        /// </summary>
        private void MergeLand(Land land)
        {
            foreach (Region region in land.Regions)
                Regions.Add(region);
            land.Regions.Clear();
        }

        /// <summary>
        /// True when some 2Reg or Temp vertex of the first sequence has the same Name as any vertex
        /// of the second; only the first sequence's vertices are filtered by kind.
        /// </summary>
        private static bool IsLinked(VerticesSequence sequence1, VerticesSequence sequence2)
        {
            foreach (Vertex v1 in sequence1)
                if (v1.Is2RegVertex() || v1.IsTempVertex())
                    foreach (Vertex v2 in sequence2)
                        if (v1.Name == v2.Name)
                            return true;
            return false;
        }

        /// <summary>
        /// Each region is joined with every existing group it links to, and those groups fuse into
        /// the first one found. For regions A{1,2}, B{3}, C{2,3} by shared names: A gives [{A}], B
        /// gives [{A},{B}], and C links both, so B folds into {A} and C joins, leaving one group.
        /// Groups are returned only when there are two or more; otherwise the result is null and
        /// this land keeps its region list.
        /// </summary>
        internal List<Land> Split()
        {
            List<Region> regionsBackup = new List<Region>(Regions);
            List<Land> lands = new List<Land>();
            List<Land> newLands = new List<Land>();
            foreach (Region region in Regions)
            {
                newLands.Clear();
                Land newMergedLand = null;
                foreach (Land land in lands)
                {
                    if (IsLinked(region, land))
                    {
                        // The first linked land collects the region; later linked lands are
                        // emptied into it and left out of newLands.
                        if (newMergedLand == null)
                            newMergedLand = land;
                        else
                            newMergedLand.MergeLand(land);
                    }
                    else
                        newLands.Add(land);
                }
                if (newMergedLand == null)
                    newLands.Add(new Land(new List<Region>{ region }));
                else
                {
                    newLands.Add(newMergedLand);
                    newMergedLand.Regions.Add(region);
                }

                // lands is rebuilt as a separate list because newLands is cleared at the start of
                // the next region.
                lands.Clear();
                foreach (Land l in newLands)
                    lands.Add(l);
            }
            if (lands.Count > 1)
                return lands;
            else
                Regions = regionsBackup;
            return null;
        }

        internal void ApplyGenericVertex()
        {
            // Counts how often each 2Reg or Temp name occurs across the whole land. Every
            // occurrence whose name occurs exactly once is then renamed with RenameTo_2Vertex;
            // names seen twice or more keep their kind.
            Dictionary<int, int> overallLivesCount = new Dictionary<int, int>();

            foreach (Vertex vertex in this)
                if (vertex.Is2RegVertex() || vertex.IsTempVertex())
                    if (overallLivesCount.TryGetValue(vertex.Name, out int currentLivesCount))
                        overallLivesCount[vertex.Name] = currentLivesCount + 1;
                    else
                        overallLivesCount.Add(vertex.Name, 1);

            foreach (Region region in Regions)
                foreach (Boundary boundary in region.Boundaries)
                    for (int i = 0; i < boundary.Vertices.Count; i++)
                    {
                        Vertex currentVertex = boundary.Vertices[i];
                        if (currentVertex.Is2RegVertex() || currentVertex.IsTempVertex())
                            if (overallLivesCount.TryGetValue(currentVertex.Name, out int overallLivesCountValue) &&
                                overallLivesCountValue == 1)
                                boundary.Vertices[i] = currentVertex.RenameTo_2Vertex();
                    }
        }

        /// <summary>
        /// Vertices are deleted before empty boundaries and dead regions are pruned, so boundaries
        /// emptied by the deletions are removed in the same call. DistinguishVertices and
        /// MergeBoundaries then work on the pruned regions, and ApplyGenericVertex counts names
        /// last, after all removals.
        /// </summary>
        internal void Reduce()
        {
            DeleteDeadVertices();
            DeleteAdjacentVertices();

            DeleteEmptyBoudaries();
            DeleteDeadRegions();

            DistinguishVertices();

            MergeBoundaries();

            ApplyGenericVertex();
        }

        internal void Sort()
        {
            foreach (Region region in Regions)
                region.Sort();
            Regions.Sort();
        }

        private void Rename2RegVertices()
        {
            Vertex.RenameLandVertices(this, Vertex.RenamingType.Rename2RegionVertices);
        }

        /// <summary>
        /// Renames and sorts, renames 1Reg vertices only if some exist, then renames and sorts
        /// again, so the final names and order are computed after any 1Reg renaming.
        /// </summary>
        internal void Canonize()
        {
            Rename2RegVertices();
            Sort();

            if (Contains_1RegVertex())
                Rename1RegVertices();

            Rename2RegVertices();
            Sort();
        }

        /// <summary>
        /// Counts occurrences of each 2Reg name over the whole land; names occurring exactly three
        /// times are handed to every region for deletion. For example, name 4 seen three times is
        /// removed, while a name seen twice stays.
        /// </summary>
        internal void DeleteDeadVertices()
        {
            Dictionary<int, int> overallLivesCount = new Dictionary<int, int>();

            foreach (Vertex vertex in this)
                if (vertex.Is2RegVertex())
                    if (overallLivesCount.TryGetValue(vertex.Name, out int currentLivesCount))
                        overallLivesCount[vertex.Name] = currentLivesCount + 1;
                    else
                        overallLivesCount.Add(vertex.Name, 1);


            List<int> deletedVertexNames = new List<int>();
            foreach (KeyValuePair<int, int> pair in overallLivesCount)
                if (pair.Value == 3)
                    deletedVertexNames.Add(pair.Key);

            foreach (Region region in Regions)
                region.DeleteDeadVertices(deletedVertexNames);
        }

        internal void DeleteEmptyBoudaries()
        {
            Regions.ForEach(r => r.DeleteEmptyBoundaries());
        }

        internal void DeleteDeadRegions()
        {
            Regions.RemoveAll(r => r.IsDead());
        }

        internal void MergeBoundaries()
        {
            Regions.ForEach(r => r.MergeBoundaries());
        }

        /// <summary>
        /// A land with no regions left is dead; Position removes such lands after canonizing.
        /// </summary>
        internal bool IsDead()
        {
            return Regions.Count == 0;
        }

        internal void DistinguishVertices()
        {
            foreach (Region region in Regions)
                region.DistinguishVertices();
        }

        internal void Rename1RegVertices()
        {
            Regions.ForEach(r => r.Rename1RegVertices());
        }

        /// <summary>
        /// Sum of each region's estimate.
        /// </summary>
        internal ulong EstimateChildrenNumber()
        {
            ulong count = 0;
            foreach (Region region in Regions)
                count += region.EstimateChildrenNumber();
            return count;
        }

        /// <summary>
        /// Strips the last character of the ToString output, or uses the PositionEndVertex text
        /// when that output is empty.
        /// </summary>
        public string ToPositionString()
        {
            string result = ToString();
            if (result.Length == 0)
                result = Vertex.PositionEndVertex.ToString();
            else
                result = result.Remove(result.Length - 1);
            return result;
        }

        private void Rename1RegVerticesTo2Reg()
        {
            Vertex.Rename1RegTo2RegVertices(this);
        }

        /// <summary>
        /// Mutates this land: any 1Reg vertices are first renamed to 2Reg, which is why Position
        /// calls this on a working copy. Each region's single- and double-boundary children are
        /// combined with all other regions of the land, giving one LandChild per region child, in
        /// region order.
        /// </summary>
        internal List<LandChild> ComputeChildren()
        {
            List<LandChild> children = new List<LandChild>();
            if (Contains_1RegVertex())
                Rename1RegVerticesTo2Reg();
            List<(List<RegionSingleBoundaryChild> regionSingleBoundaryChildren,
                  List<RegionDoubleBoundaryChild> regionDoubleBoundaryChildren)> regionChildren = new List<(List<RegionSingleBoundaryChild>, List<RegionDoubleBoundaryChild>)>();
            foreach (Region region in Regions)
                regionChildren.Add(region.ComputeChildren());

            // Refilled for each region with every region except the current one before that
            // region's children are built.
            List<Region> overflowRegions = new List<Region>();
            for (int i = 0; i < Regions.Count; i++)
            {
                Region currentRegion = Regions[i];
                overflowRegions.Clear();
                foreach (Region overflowRegion in Regions)
                    if (overflowRegion != currentRegion)
                        overflowRegions.Add(overflowRegion);

                foreach (RegionSingleBoundaryChild singleBoundaryChild in regionChildren[i].regionSingleBoundaryChildren)
                    children.Add(LandChild.CreateChild(singleBoundaryChild, overflowRegions));
                foreach (RegionDoubleBoundaryChild doubleBoundaryChild in regionChildren[i].regionDoubleBoundaryChildren)
                    children.Add(LandChild.CreateChild(doubleBoundaryChild, overflowRegions));
            }
            return children;
        }

        /// <summary>
        /// Yields BoundaryEndVertex after each boundary, RegionEndVertex after each region and
        /// LandEndVertex at the end; the name-counting passes iterate this sequence.
        /// </summary>
        public override IEnumerator<Vertex> GetEnumerator()
        {
            foreach (Region region in Regions)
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

        /// <summary>
        /// Copies through the region list's CreateDeepCopy, passing copyWithConnections on.
        /// </summary>
        public Land CreateDeepCopy(bool copyWithConnections=false)
        {
            return new Land(Regions.CreateDeepCopy(copyWithConnections));
        }
    }
}
