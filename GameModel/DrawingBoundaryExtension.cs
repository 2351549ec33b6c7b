/*
 * Flattens a boundary into a TriangleNet contour by walking its edge chain in order and, for each
 * edge, adding its starting vertex and then its inner vertices, each converted to a triangulation
 * vertex.
 */
using System.Collections.Generic;
using GameModel.Drawing;
using TriangleNet.Geometry;
using Polygon = GameModel.Drawing.Polygon;
using Vertex = TriangleNet.Geometry.Vertex;


namespace GameModel
{
    static class DrawingBoundaryExtension
    {
        public static Contour GetBoundariesPlainContour(this Boundary boundary)
        {
            List<Vertex> listVertices = new List<Vertex>();
            foreach (var edge in boundary.DrawingEdgesChain)
            {
                listVertices.Add(edge.StartingVertex.ToTriangulationVertex());
                foreach (var innerVertex in edge.InnerVertices)
                {
                    listVertices.Add(innerVertex.ToTriangulationVertex());
                }
            }

            return new Contour(listVertices);
        }
    }
}
