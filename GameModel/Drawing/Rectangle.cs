using System;
using System.Linq;

namespace GameModel.Drawing
{
    /// <summary>
    /// Rectangle.
    /// </summary>
    struct Rectangle
    {
        /// <summary>
        /// Left-bottom point.
        /// </summary>
        public RelativePoint Left { get; }

        /// <summary>
        /// Right-top point.
        /// </summary>
        public RelativePoint Right { get; }

        /// <summary>
        /// Creates rectangle from two points.
        /// Points don't need to be left-bottom and right-top.
        /// </summary>
        /// <param name="first">First point.</param>
        /// <param name="second">Second point.</param>
        public Rectangle(RelativePoint first, RelativePoint second)
        {
            Left = new RelativePoint(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y));
            Right = new RelativePoint(Math.Max(first.X, second.X), Math.Max(first.Y, second.Y));
        }

        /// <summary>
        /// Determines whether point is in this rectangle or not.
        /// </summary>
        /// <param name="point">Tested point.</param>
        public bool ContainsPoint(RelativePoint point)
        {
            if (point.X >= Left.X && point.X <= Right.X)
            {
                if (point.Y >= Left.Y && point.Y <= Right.Y)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
