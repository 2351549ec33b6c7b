// Own stand-in for the Triangle.NET library: a constraint segment of the mesh.
namespace TriangleNet.Geometry
{
    public interface ISegment
    {
        Vertex GetVertex(int index);
    }
}
