/*
 * Appends vertices to an existing list in place: first each given inner vertex in order, then the
 * drawing vertex of the ending mesh vertex.
 */
using System.Collections.Generic;
using GameModel.Drawing;
using static GameModel.MoveDrawer;
using Polygon = GameModel.Drawing.Polygon;


namespace GameModel
{
    static class DrawingVerticesListExtenstion
    {
        public static void Extend(this List<Vertex> innerVerticesToExtend, IList<Vertex> innerVertices,
            MeshVertex endingVertex)
        {
            foreach (var vertex in innerVertices)
            {
                innerVerticesToExtend.Add(vertex);
            }

            // A null ending vertex only skips the last append, so just the inner vertices are
            // added.
            if (endingVertex != null)
            {
                innerVerticesToExtend.Add(endingVertex.DrawingVertex);
            }
        }
    }
}
