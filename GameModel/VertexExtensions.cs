/*
 * Extension methods on Triangle.NET vertices (the Vertex alias overrides the GameModel.Drawing
 * one) that copy a vertex's coordinates into a RelativePoint and pass starting and ending checks
 * to MeshVertex.
 */
using GameModel.Drawing;
using GameModel;
using TriangleNet.Geometry;
using static GameModel.MoveDrawer;
using Vertex = TriangleNet.Geometry.Vertex;


namespace GameModel
{
    static class VertexExtensions
    {
        public static RelativePoint ToRelativePoint(this Vertex vertex)
        {
            // Only X and Y are carried over.
            return new RelativePoint(vertex.X, vertex.Y);
        }

        /// <summary>
        /// Only mesh vertices can be starting vertices; any other vertex type gives false.
        /// </summary>
        public static bool IsStartingVertex(this Vertex vertex)
        {
            return vertex is MeshVertex meshVertex && meshVertex.IsStartingVertex();
        }

        public static bool IsEndingVertex(this Vertex vertex)
        {
            // As with starting checks, any vertex that is not a MeshVertex gives false.
            return vertex is MeshVertex meshVertex && meshVertex.IsEndingVertex();
        }
    }
}
