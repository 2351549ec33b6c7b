/*
 * Converts a drawing vertex to a TriangleNet vertex by copying only its point's X and Y
 * coordinates.
 */
using GameModel.Drawing;
using GameModel;
using TriangleNet.Geometry;

namespace GameModel
{
    static class DrawingVertexExtesions
    {
        public static TriangleNet.Geometry.Vertex ToTriangulationVertex(this Drawing.Vertex vertex)
        {
            return new TriangleNet.Geometry.Vertex(vertex.Point.X, vertex.Point.Y);
        }
    }
}
