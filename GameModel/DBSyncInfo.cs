/*
 * Groups, in one struct with public fields, a DoubleBoundaryMove with its surrounding region, new
 * boundary, pairs of vertex indices (some with an optional second index) and a list of index
 * transformations.
 */
using System.Collections.Generic;
using GameModel.Canonic;
using GameModel.Drawing;

namespace GameModel {
    internal struct DBSyncInfo {
        public DoubleBoundaryMove Move;
        public Drawing.Region SurroundingRegion;
        public Drawing.Boundary NewBoundary;
        public (VertexIndex Pos, VertexIndex? Neg) FirstConnectedVertexIndices;
        public (VertexIndex Pos, VertexIndex? Neg) SecondConnectedVertexIndices;
        public (VertexIndex Pos, VertexIndex Neg) NewVertexIndices;
        public List<VertexIndexTransformation> IndicesTransformations;
    }
}
