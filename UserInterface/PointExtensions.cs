/*
 * Divides a point by width and height, so (50,20) in a 200×100 area becomes (0.25,0.2).
 */
using System.Windows;
using GameModel.Drawing;

namespace UserInterface
{
    public static class PointExtensions
    {
        public static RelativePoint RelativePoint(this Point point, double width, double height)
        {
            return new (point.X / width, point.Y / height);
        }
    }
}
