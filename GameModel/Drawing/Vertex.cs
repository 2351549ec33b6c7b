/*
 * Wraps a relative point for drawing, together with per-vertex redrawing state that is not
 * serialized, and a Copy hook that subclasses override to deep copy.
 */
using Newtonsoft.Json;

namespace GameModel.Drawing
{
    [JsonObject(MemberSerialization.Fields)]
    public class Vertex : IDeepCopyable<Vertex>
    {
        [JsonIgnore]
        internal RedrawingInfo RedrawingInfo;

        public RelativePoint Point { get; set; }

        public Vertex(RelativePoint point) => Point = point;

        public Vertex CreateDeepCopy()
        {
            return Copy();
        }

        protected virtual Vertex Copy()
        {
            // RedrawingInfo is a struct and is copied by value, but its Surroundings still refer
            // to the same zones array and center vertex.
            return new Vertex(Point)
            {
                RedrawingInfo = RedrawingInfo
            };
        }

        internal void ResetRedrawingInfo()
        {
            RedrawingInfo = new RedrawingInfo(this);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int hash = 27;
            hash = 13 * hash + Point.X.GetHashCode();
            hash = 13 * hash + Point.Y.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return $"{Point}";
        }
    }
}
