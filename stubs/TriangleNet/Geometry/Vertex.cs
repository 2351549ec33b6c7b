// Own stand-in for the Triangle.NET library (not served by the package registry): only the members
// that GameModel calls. A point of the plane that the mesh keeps as the very instance it was given.
namespace TriangleNet.Geometry
{
    public class Vertex
    {
        public double X { get; }

        public double Y { get; }

        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
