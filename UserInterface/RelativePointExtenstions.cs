/*
 * Reverses RelativePoint by multiplying by width and height, so (0.25,0.2) in a 200×100 area
 * becomes (50,20).
 */
using System.Windows;
using GameModel.Drawing;

namespace UserInterface
{
    public static class RelativePointExtenstions
    {
        public static Point AbsolutePoint(this RelativePoint point, double width, double height)
        {
            return new Point(point.X * width, point.Y * height);
        }

    }
}
