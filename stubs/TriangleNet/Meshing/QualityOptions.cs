// Own stand-in for the Triangle.NET library: the bounds that refinement brings the triangles to.
namespace TriangleNet.Meshing
{
    public class QualityOptions
    {
        public double MaximumArea { get; set; }

        public double MinimumAngle { get; set; }

        /// <summary>
        /// The most points that refinement may add; 0 means no limit.
        /// </summary>
        public int SteinerPoints { get; set; }
    }
}
