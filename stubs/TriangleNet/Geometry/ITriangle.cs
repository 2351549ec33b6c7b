// Own stand-in for the Triangle.NET library: a triangle of the mesh. Neighbour and segment i lie
// opposite vertex i; the segment is null where the side is not a constraint segment.
namespace TriangleNet.Geometry
{
    public interface ITriangle
    {
        int ID { get; set; }

        Vertex GetVertex(int index);

        ITriangle GetNeighbor(int index);

        ISegment GetSegment(int index);
    }
}
