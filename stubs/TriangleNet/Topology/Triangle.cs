// Own stand-in for the Triangle.NET library: a triangle of a finished mesh.
using TriangleNet.Geometry;

namespace TriangleNet.Topology
{
    public class Triangle : ITriangle
    {
        internal readonly Vertex[] vertices = new Vertex[3];
        internal readonly Triangle[] neighbors = new Triangle[3];
        internal readonly ISegment[] segments = new ISegment[3];

        public int ID { get; set; }

        public Vertex GetVertex(int index) => vertices[index];

        public ITriangle GetNeighbor(int index) => neighbors[index];

        public ISegment GetSegment(int index) => segments[index];
    }
}
