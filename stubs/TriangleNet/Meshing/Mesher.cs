// Own stand-in for the Triangle.NET library: meshes a polygon (constrained, refined Delaunay).
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    public static class Mesher
    {
        public static IMesh Triangulate(this Polygon polygon, ConstraintOptions options, QualityOptions quality)
        {
            throw new NotImplementedException();
        }
    }
}
