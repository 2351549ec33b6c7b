using System;
using System.Linq;

namespace GameModel.Drawing
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Returns relative value from a double.
        /// </summary>
        /// <param name="value">Value in pixels.</param>
        /// <param name="width">Width of plane.</param>
        /// <param name="height">Height of plane.</param>
        /// <returns>relative value from a double</returns>
        public static RelativeValue RelativeValue(this double value, double width, double height)
        {
            return new RelativeValue(value / Math.Min(width, height));
        }
    }
}
