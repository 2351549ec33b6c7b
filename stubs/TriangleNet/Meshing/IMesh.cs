// Own stand-in for the Triangle.NET library: the result of a triangulation.
using System.Collections.Generic;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    public interface IMesh
    {
        ICollection<Triangle> Triangles { get; }
    }
}
