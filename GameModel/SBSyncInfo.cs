/*
 * Carries what the synchronizer needs after one single boundary move on the drawing. That is the
 * move, the two resulting drawing regions and boundaries labelled major and minor, optional
 * singleton indices, each side's new vertex index, and per-side lists that map old vertex indices
 * to new ones. A move is a singleton move only when both sides have a singleton. In that case the
 * drawing's major/minor labels may not line up with those of the canonic child.
 * SyncNewRegionsAfterSingletonMove tests the pairing by singleton count and by connected
 * boundaries, and swaps every paired field when it fails. As a struct, the swap changes only the
 * copy it is called on.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameModel
{
    /// <summary>
    /// Information about the change in the drawing structures after a single boundary move.
    /// </summary>
    internal struct SBSyncInfo
    {
        public SingleBoundaryMove Move;
        public Drawing.Region MajorRegion;
        public Drawing.Region MinorRegion;
        public Drawing.Boundary MajorBoundary;
        public Drawing.Boundary MinorBoundary;
        public VertexIndex? MajorSingleton;
        public VertexIndex? MinorSingleton;
        public VertexIndex MajorNewVertex;
        public VertexIndex MinorNewVertex;
        public List<VertexIndexTransformation> MajorIndicesTransformations;
        public List<VertexIndexTransformation> MinorIndicesTransformations;

        /// <summary>
        /// Needs both sides; a singleton on only one side does not count.
        /// </summary>
        public bool IsSingletonMove => MajorSingleton.HasValue && MinorSingleton.HasValue;

        /// <summary>
        /// After a singleton move, makes sure the major and minor drawing regions correspond to the new canonic regions, swapping them otherwise.
        /// </summary>
        public void SyncNewRegionsAfterSingletonMove(Canonic.Region majorRegion, Canonic.Region minorRegion)
        {
            // Does nothing for non-singleton moves, and swaps only when the current major/minor
            // pairing fails the check.
            if (IsSingletonMove && !DoesNewRegionsCorrespond(majorRegion, minorRegion))
            {
                SwapRegions();
            }
        }

        /// <summary>
        /// Swaps all major and minor information.
        /// </summary>
        private void SwapRegions()
        {
            Drawing.Region region = MajorRegion;
            MajorRegion = MinorRegion;
            MinorRegion = region;

            Drawing.Boundary boundary = MajorBoundary;
            MajorBoundary = MinorBoundary;
            MinorBoundary = boundary;

            VertexIndex? singleton = MajorSingleton;
            MajorSingleton = MinorSingleton;
            MinorSingleton = singleton;

            VertexIndex newVertex = MajorNewVertex;
            MajorNewVertex = MinorNewVertex;
            MinorNewVertex = newVertex;

            List<VertexIndexTransformation> transformations = MajorIndicesTransformations;
            MajorIndicesTransformations = MinorIndicesTransformations;
            MinorIndicesTransformations = transformations;

            // The transformation lists moved with their side, but their updated indices still name
            // the boundary of the side they came from. Each one is rebuilt with the boundary now
            // stored on its side and written back through the indexer, because List<T> returns
            // struct elements by value.
            for (int i = 0; i < MajorIndicesTransformations.Count; i++)
            {
                VertexIndex updatedIndex = MajorIndicesTransformations[i].UpdatedIndex;
                MajorIndicesTransformations[i] = MajorIndicesTransformations[i].WithUpdatedIndex(updatedIndex.WithParentBoundary(MajorBoundary));
            }
            for (int i = 0; i < MinorIndicesTransformations.Count; i++)
            {
                VertexIndex updatedIndex = MinorIndicesTransformations[i].UpdatedIndex;
                MinorIndicesTransformations[i] = MinorIndicesTransformations[i].WithUpdatedIndex(updatedIndex.WithParentBoundary(MinorBoundary));
            }
        }

        private bool DoesNewRegionsCorrespond(Canonic.Region majorRegion, Canonic.Region minorRegion)
        {
            // Both pairs must match; a mismatch on either side means the labels are crossed.
            return CanonicRepresentsDrawingRegion(MajorRegion, majorRegion) && CanonicRepresentsDrawingRegion(MinorRegion, minorRegion);
        }

        /// <summary>
        /// Checks whether the canonic region has the same number of singletons as the drawing region and all its other boundaries are connected to the drawing region's boundaries.
        /// </summary>
        private static bool CanonicRepresentsDrawingRegion(Drawing.Region drawingRegion, Canonic.Region canonicRegion)
        {
            // Copies are taken so that the RemoveAll calls below leave the regions' own boundary
            // lists untouched.
            List<Drawing.Boundary> drawingBoundaries = new List<Drawing.Boundary>(drawingRegion.Boundaries);
            List<Canonic.Boundary> canonicBoundaries = new List<Canonic.Boundary>(canonicRegion.Boundaries);
            int drawingSingletonsNumber = 0;
            int canonicSingletonsNumber = 0;

            // The predicate both counts and removes singletons, so after this only non-singleton
            // boundaries remain to be matched.
            drawingBoundaries.RemoveAll(boundary =>
            {
                if (boundary.IsSingleton())
                {
                    drawingSingletonsNumber++;
                    return true;
                }
                return false;
            });
            canonicBoundaries.RemoveAll(boundary =>
            {
                if (boundary.IsSingleton())
                {
                    canonicSingletonsNumber++;
                    return true;
                }
                return false;
            });

            if (drawingSingletonsNumber != canonicSingletonsNumber)
            {
                return false;
            }

            // Each remaining canonic boundary is tied to a drawing boundary through the connected
            // boundary of its first vertex. NewBoundary entries and empty boundaries are skipped.
            // Example: if the drawing region has two singletons and boundary B, the canonic region
            // must also have two singletons, and each of its other checked boundaries must start
            // at a vertex connected to B.
            foreach (Canonic.Boundary canonicBoundary in canonicBoundaries)
            {
                if (!(canonicBoundary is Canonic.NewBoundary) && canonicBoundary.Vertices.Count > 0)
                {
                    Drawing.Boundary connectedBoundary = canonicBoundary.Vertices[0].ConnectedBoundary;
                    // Boundary declares no equality operator, so this compares references.
                    if (!drawingBoundaries.Any(boundary => boundary == connectedBoundary))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
