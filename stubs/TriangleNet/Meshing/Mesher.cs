// Own stand-in for the Triangle.NET library: meshes a polygon (constrained, refined Delaunay).
using TriangleNet.Geometry;

namespace TriangleNet.Meshing
{
    public static class Mesher
    {
        /// <summary>
        /// Meshes what the contours enclose: every contour side is a segment, inner contours are
        /// meshed too, lone points become mesh vertices and no point is ever put on a segment (as
        /// with SegmentSplitting = 2, whatever the options say). The triangles hold the very
        /// vertex instances given; points that refinement adds are new plain vertices.
        /// </summary>
        public static IMesh Triangulate(this Polygon polygon, ConstraintOptions options, QualityOptions quality)
        {
            return new Triangulator(polygon).Run(quality);
        }
    }
}
