/*
 * Pairs a vertex index from before a move with the index it maps to afterwards; the synchronizer
 * reconnects canonic vertices found at OriginalIndex to UpdatedIndex.
 */
namespace GameModel
{
    /// <summary>
    /// Describes how a vertex index changed after a move.
    /// </summary>
    internal struct VertexIndexTransformation
    {
        public VertexIndex OriginalIndex { get; }
        public VertexIndex UpdatedIndex { get; }

        public VertexIndexTransformation(VertexIndex originalIndex, VertexIndex updatedIndex)
        {
            OriginalIndex = originalIndex;
            UpdatedIndex = updatedIndex;
        }

        public VertexIndexTransformation WithUpdatedIndex(VertexIndex newUpdatedIndex)
        {
            return new VertexIndexTransformation(OriginalIndex, newUpdatedIndex);
        }
    }
}
