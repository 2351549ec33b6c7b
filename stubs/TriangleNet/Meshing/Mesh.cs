// Own stand-in for the Triangle.NET library: a finished mesh, the triangles of the meshed domain.
using System.Collections.Generic;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    internal sealed class Mesh : IMesh
    {
        public ICollection<Triangle> Triangles { get; } = new List<Triangle>();
    }
}
