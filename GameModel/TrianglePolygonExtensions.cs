using TriangleNet.Geometry;
using TriangleNet.Meshing;


namespace GameModel
{
    static class TrianglePolygonExtensions
    {
        public static IMesh Triangulate(this Polygon polygon)
        {
            // Conforming Delaunay with the quality bounds on area and angle; SteinerPoints = 0
            // means no limit on how many points the mesher may add.
            return polygon.Triangulate(new ConstraintOptions {ConformingDelaunay = true, SegmentSplitting = 2},
                new QualityOptions {SteinerPoints = 0, MaximumArea = .005, MinimumAngle = 30});
        }
    }
}
