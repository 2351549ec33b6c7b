/*
 * Builds the boundary fragment of a double-boundary child from one rotation of a boundary. For
 * connected boundaries it also records where the fragment's end vertex is connected.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameModel.Canonic
{
    class DoubleBoundaryChild
    {
        public Boundary BoundaryFragment { get; }
        /// <summary>
        /// Null in the base class; only the connected subclass overrides it.
        /// </summary>
        public virtual VertexIndex? ConnectedVertex => null;

        private DoubleBoundaryChild(List<Vertex> boundaryVertices)
        {
            BoundaryFragment = new Boundary(boundaryVertices);
        }

        /// <summary>
        /// The rotation's first vertex is renamed by kind and, except for a 0Vertex, also appended
        /// at the end. For example, rotation [a, b, c] with a 1Vertex a becomes [a', b, c, a'],
        /// where a' comes from RenameTo_Child1Vertex, while a 0Vertex a becomes [a', b, c] with
        /// only the front renamed to a 1Vertex.
        /// </summary>
        public static DoubleBoundaryChild CreateChild(Boundary boundary, int rotationShift)
        {
            List<Vertex> rotationVertices = boundary.Vertices.GetRotation(rotationShift).ToList();

            Vertex endVertex = rotationVertices[0];
            if (endVertex.Is_0Vertex())
                endVertex = endVertex.RenameTo_1Vertex();
            else if (endVertex.Is_1Vertex())
            {
                endVertex = endVertex.RenameTo_Child1Vertex();
                rotationVertices.Add(endVertex);
            }
            else if (endVertex.Is_2Vertex())
            {
                endVertex = endVertex.RenameTo_3Vertex();
                rotationVertices.Add(endVertex);
            }
            else
                rotationVertices.Add(endVertex);
            rotationVertices[0] = endVertex;

            // A connected boundary yields the subclass, which reads ConnectedBoundary and
            // ConnectedIndex from the renamed end vertex rather than the original one.
            if (boundary.IsConnected())
                return new ConnectedDoubleBoundaryChild(rotationVertices, endVertex);
            else
                return new DoubleBoundaryChild(rotationVertices);
        }

        class ConnectedDoubleBoundaryChild : DoubleBoundaryChild
        {
            public override VertexIndex? ConnectedVertex { get; }

            public ConnectedDoubleBoundaryChild(List<Vertex> boundaryVertices, Vertex connectedVertex) : base(boundaryVertices)
            {
                ConnectedVertex = new VertexIndex(connectedVertex.ConnectedBoundary,
                                                  connectedVertex.ConnectedIndex);
            }
        }
    }
}
