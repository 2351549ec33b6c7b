/*
 * Wraps each point of a list in a new drawing vertex, keeping the order, either as a list presized
 * to the input count or as an array of the same length. Each call makes fresh vertex objects, so
 * repeated points become separate vertices.
 */
using System.Collections.Generic;
using GameModel.Drawing;


namespace GameModel
{
    static class RelativePointsListExtensions
    {
        public static List<Vertex> ToDrawingVertices(this IList<RelativePoint> points)
        {
            List<Vertex> verticesList = new List<Vertex>(points.Count);
            foreach (var point in points)
            {
                verticesList.Add(new Vertex(point));
            }

            return verticesList;
        }

        public static Vertex[] ToDrawingVerticesArray(this IList<RelativePoint> points)
        {
            Vertex[] verticesArray = new Vertex[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                verticesArray[i] = new Vertex(points[i]);
            }

            return verticesArray;
        }
    }
}
