/*
 * Helpers over TriangleNet triangles, whose three vertices are read by index 0 to 2 through
 * GetVertex; each lookup returns the first matching index, or -1.
 */
using GameModel.Drawing;
using TriangleNet.Geometry;
using Vertex = TriangleNet.Geometry.Vertex;

namespace GameModel
{
    static class TriangleExtensions
    {
        public static int GetVertexIndex(this ITriangle triangle, Vertex vertex)
        {
            for (int i = 0; i < 3; i++)
            {
                if (triangle.GetVertex(i) == vertex)
                {
                    return i;
                }
            }

            return -1;
        }

        public static int GetStartingVertexIndex(this ITriangle triangle)
        {
            for (var i = 0; i < 3; i++)
            {
                // Returns the first corner for which IsStartingVertex holds.
                if (triangle.GetVertex(i).IsStartingVertex())
                {
                    return i;
                }
            }

            return -1;
        }

        //Returns the middle point
        public static RelativePoint GetCenterOfGravity(this ITriangle triangle)
        {
            double x = 0;
            double y = 0;
            for (int i = 0; i < 3; i++)
            {
                x += triangle.GetVertex(i).X;
                y += triangle.GetVertex(i).Y;
            }

            // Averages the three corners: (0,0), (3,0) and (0,3) give (1,1).
            return new RelativePoint(x / 3, y / 3);
        }

        //Returns the two vertices of the side opposite to the vertex at the given index
        public static (Vertex, Vertex) GetOppositeSide(this ITriangle triangle, int index)
        {
            // Keeps cyclic order: index 1 gives vertices 2 and 0, and index 2 gives vertices 0 and
            // 1.
            return (triangle.GetVertex((index + 1) % 3), triangle.GetVertex((index + 2) % 3));
        }
    }
}
