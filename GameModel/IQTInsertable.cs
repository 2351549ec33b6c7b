using GameModel.Drawing;

namespace GameModel {
    /// <remarks>
    /// If object A has property ItemsInInnerNodes set to true, it means that it may be required to insert object A
    /// to inner nodes of multi-level quad trees. Otherwise, object A will be inserted only to its leaf.
    /// </remarks>
    internal interface IQTInsertable {
        /// <summary>
        /// Decides whether the object may also be stored in inner quad-tree nodes rather than only
        /// in its leaf.
        /// </summary>
        bool ItemsInInnerNodes { get; }
        bool IsInsideRectangle(Rectangle rect);
        bool IsIntersectingRectangle(Rectangle rect);
    }
}
