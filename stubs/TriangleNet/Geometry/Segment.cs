// Own stand-in for the Triangle.NET library: the constraint segment that a mesh triangle side lies on.
namespace TriangleNet.Geometry
{
    internal sealed class Segment : ISegment
    {
        private readonly Vertex first;
        private readonly Vertex second;

        public Segment(Vertex first, Vertex second)
        {
            this.first = first;
            this.second = second;
        }

        public Vertex GetVertex(int index) => index == 0 ? first : second;
    }
}
