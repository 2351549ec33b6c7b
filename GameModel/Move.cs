using GameModel.Drawing;

namespace GameModel
{
    /// <summary>
    /// A move of the game: a path drawn in a region between two vertices of its boundaries.
    /// </summary>
    public abstract class Move
    {
        /// <summary>
        /// The region, where the move is drawn.
        /// </summary>
        public Region SurroundingRegion { get; }

        /// <summary>
        /// The first vertex of the path.
        /// </summary>
        public VertexIndex First { get; }

        /// <summary>
        /// The second vertex of the path.
        /// </summary>
        public VertexIndex Second { get; }

        protected Move(Region surroundingRegion, VertexIndex first, VertexIndex second)
        {
            SurroundingRegion = surroundingRegion;
            First = first;
            Second = second;
        }

        /// <summary>
        /// Decides whether the other move gives the same position as this one.
        /// </summary>
        public abstract bool CorrespondsTo(Move move);
    }
}
