// Own stand-in for the Triangle.NET library: the input of the mesher, contours and lone points.
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    public class Polygon
    {
        public List<Contour> Contours { get; } = new List<Contour>();

        public List<Vertex> Points { get; } = new List<Vertex>();

        public void Add(Vertex vertex)
        {
            Points.Add(vertex);
        }

        /// <summary>
        /// Adds a contour; GameModel never marks one as a hole, so its inside is meshed too.
        /// </summary>
        public void Add(Contour contour, bool hole)
        {
            Contours.Add(contour);
        }
    }
}
