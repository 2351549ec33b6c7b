// Own stand-in for the Triangle.NET library: how the mesher treats the constraint segments.
namespace TriangleNet.Meshing
{
    public class ConstraintOptions
    {
        public bool ConformingDelaunay { get; set; }

        /// <summary>
        /// 2: no point is ever added on a segment.
        /// </summary>
        public int SegmentSplitting { get; set; }
    }
}
