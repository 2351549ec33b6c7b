using System;
using System.ComponentModel;
using System.Linq;

namespace GameModel.Drawing
{
    /// <summary>
    /// Point that is described relatively from the plane width and height.
    /// The coordinates are in the range from 0 to 1.
    /// </summary>
    public struct RelativePoint
    {
        internal enum PointTripletPosition
        {
            PointOnTheLeft,
            PointOnTheRight,
            NotDetermined
        }

        /// <summary>
        /// X coordinate.
        /// </summary>
        public double X { get; }

        /// <summary>
        /// Y coordinate.
        /// </summary>
        public double Y { get; }

        /// <summary>
        /// Create new point with relative X and Y coordinates.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        public RelativePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Returns new relative point with custom X coordinate.
        /// </summary>
        /// <param name="x">Relative X coordinate.</param>
        /// <returns>new relative point with custom X coordinate</returns>
        public RelativePoint WithX(double x)
        {
            return new RelativePoint(x, Y);
        }

        /// <summary>
        /// Returns new relative point with custom Y coordinate.
        /// </summary>
        /// <param name="y">Relative Y coordinate.</param>
        /// <returns>new relative point with custom Y coordinate</returns>
        public RelativePoint WithY(double y)
        {
            return new RelativePoint(X, y);
        }

        /// <summary>
        /// Computes the distance between this and other relative point.
        /// </summary>
        /// <param name="point">Other point.</param>
        /// <returns>distance between points</returns>
        public RelativeValue DistanceFrom(RelativePoint point)
        {
            var distance = Math.Sqrt(Math.Pow(X - point.X, 2) + Math.Pow(Y - point.Y, 2));

            return new RelativeValue(distance);
        }

        /// <summary>
        /// Moves point in the specified direction by the specified length.
        /// </summary>
        /// <param name="direction">Direction.</param>
        /// <param name="translationSize">Translation length.</param>
        /// <returns>new relative point moved by the specified length in the specified direction</returns>
        public RelativePoint MovePointInDirection(RelativePoint direction, RelativeValue translationSize)
        {
            var directionDistance = direction.DistanceFrom(new RelativePoint(0, 0));

            if (directionDistance.Value == 0) return this;

            var x = this.X + (translationSize.Value / directionDistance.Value) * direction.X;
            var y = this.Y + (translationSize.Value / directionDistance.Value) * direction.Y;

            return new RelativePoint(x, y);
        }

        /// <summary>
        /// Computes the middle point between these two relative points.
        /// </summary>
        /// <param name="first">First point.</param>
        /// <param name="second">Second point.</param>
        /// <returns>middle point between these two relative point</returns>
        public static RelativePoint GetMiddlePoint(RelativePoint first, RelativePoint second)
        {
            return new RelativePoint((first.X + second.X) / 2, (first.Y + second.Y) / 2);
        }

        /// <summary>
        /// Tells whether testedPoint lies left of the polyline previous -&gt; middle -&gt;
        /// following. At a left (counterclockwise) turn it must be left of both segments. At a
        /// right turn it only has to be left of one of them.
        /// </summary>
        internal static PointTripletPosition GetPointPositionToTriplet(
            RelativePoint previousPoint,
            RelativePoint middlePoint,
            RelativePoint followingPoint,
            RelativePoint testedPoint)
        {
            var orientation = LineSegment.GetTripletOrientation(previousPoint, middlePoint, followingPoint);
            var testOrientationPrevious = LineSegment.GetTripletOrientation(previousPoint, middlePoint, testedPoint);
            var testOrientationFollowing = LineSegment.GetTripletOrientation(middlePoint, followingPoint, testedPoint);


            switch (orientation)
            {
                case LineSegment.Orientation.Collinear:
                    // Straight continuation: treated like a left turn. If the polyline doubles
                    // back on itself (middle not between the other two), there is no defined side.
                    if (new LineSegment(previousPoint, followingPoint).ContainsPoint(middlePoint))
                    {
                        if (testOrientationPrevious == LineSegment.Orientation.Counterclockwise
                            && testOrientationFollowing == LineSegment.Orientation.Counterclockwise)
                        {
                            return PointTripletPosition.PointOnTheLeft;
                        }
                    }
                    else
                    {
                        return PointTripletPosition.NotDetermined;
                    }
                    break;
                case LineSegment.Orientation.Counterclockwise:
                    if (testOrientationPrevious == LineSegment.Orientation.Counterclockwise
                        && testOrientationFollowing == LineSegment.Orientation.Counterclockwise)
                    {
                        return PointTripletPosition.PointOnTheLeft;
                    }
                    break;
                case LineSegment.Orientation.Clockwise:
                    if (!(testOrientationPrevious == LineSegment.Orientation.Clockwise
                        && testOrientationFollowing == LineSegment.Orientation.Clockwise))
                    {
                        return PointTripletPosition.PointOnTheLeft;
                    }
                    break;
                default:
                    // Only reachable if LineSegment.Orientation gains another value.
                    throw new InvalidEnumArgumentException();
            }

            return PointTripletPosition.PointOnTheRight;
        }

        public override string ToString()
        {
            return "[" + this.X.ToString() + ", " + this.Y.ToString() + "]";
        }
    }
}
