/*
 * Pairs each edge of a position with a quad tree of every vertex the edge enumerates, so repulsion
 * code can find, edge by edge, the vertices near a point. The trees hold positions as they were at
 * construction; Clear empties each tree, then the list.
 */
using System.Collections.Generic;
using GameModel.Drawing;


namespace GameModel
{
    class EdgesVerticesQuadTrees
    {
        public List<(Edge, QuadTree<QTVertex>)> QuadTrees { get; } = new List<(Edge, QuadTree<QTVertex>)>();

        public EdgesVerticesQuadTrees(Position position)
        {
            foreach (Edge edge in position.Edges)
            {
                QuadTree<QTVertex> vertexQuadTree = new QuadTree<QTVertex>();

                foreach (Vertex vertex in edge)
                {
                    vertexQuadTree.Insert(new QTVertex(vertex));
                }

                QuadTrees.Add((edge, vertexQuadTree));
            }
        }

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
