// Own stand-in for the Triangle.NET library: a closed chain of vertices whose sides are constraint segments.
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    public class Contour
    {
        public List<Vertex> Points { get; }

        public Contour(IEnumerable<Vertex> points)
        {
            Points = new List<Vertex>(points);
        }
    }
}
