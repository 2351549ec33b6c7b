/*
 * Pairs each region of a position with a quad tree of that region's small edges, so vertex-to-edge
 * checks search only the edges of the region being processed.
 */
using System.Collections.Generic;
using GameModel.Drawing;


namespace GameModel
{
    class RegionEdgesQuadTrees
    {
        public List<(Region, QuadTree<QTEdge>)> QuadTrees { get; } = new List<(Region, QuadTree<QTEdge>)>();

        public RegionEdgesQuadTrees(Position position)
        {
            foreach (Region region in position.GetRegions())
            {
                QuadTree<QTEdge> edgeQuadTree = new QuadTree<QTEdge>();

                foreach (SmallEdge smallEdge in region.GetSmallEdges())
                {
                    edgeQuadTree.Insert(new QTEdge(smallEdge));
                }

                QuadTrees.Add((region, edgeQuadTree));
            }
        }

        /// <summary>
        /// The trees hold edges as placed at construction, so a set is emptied once vertices move
        /// and is rebuilt rather than updated.
        /// </summary>
        public void Clear()
        {
            foreach (var pair in QuadTrees)
            {
                pair.Item2.Clear();
            }

            QuadTrees.Clear();
        }
    }
}
