using System;
using System.Linq;

namespace GameModel.Drawing
{
    /// <summary>
    /// Value representing relatively size of some object from the plane width and height.
    /// </summary>
    public struct RelativeValue
    {
        /// <summary>
        /// Mutable auto-property on a struct: setting Value on a copy does not change the original.
        /// </summary>
        public double Value { get; set; }

        public RelativeValue(double value)
        {
            this.Value = value;
        }

        public RelativeValue(RelativeValue value)
        {
            this.Value = value.Value;
        }

        /// <summary>
        /// Returns real size of the value from the plane width and height.
        /// </summary>
        /// <param name="width">Plane width.</param>
        /// <param name="height">Plane height.</param>
        /// <returns>real size of the value from the plane width and height</returns>
        public double AbsoluteValue(double width, double height)
        {
            return this.Value * Math.Min(width, height);
        }

        public static bool operator <(RelativeValue a, RelativeValue b)
        {
            return a.Value < b.Value;
        }

        public static bool operator >(RelativeValue a, RelativeValue b)
        {
            return a.Value > b.Value;
        }

        public static bool operator >=(RelativeValue a, RelativeValue b)
        {

            return a.Value >= b.Value;
        }

        public static bool operator <=(RelativeValue a, RelativeValue b)
        {
            return a.Value <= b.Value;
        }

        /// <summary>
        /// Integer division by zero does not throw here, because the double division yields
        /// infinity or NaN.
        /// </summary>
        public static RelativeValue operator /(RelativeValue a, int b)
        {
            return new RelativeValue(a.Value / b);
        }

        public static RelativeValue operator /(RelativeValue a, RelativeValue b)
        {
            return new RelativeValue(a.Value / b.Value);
        }

        public static RelativeValue operator *(int a, RelativeValue b)
        {
            return new RelativeValue(a * b.Value);
        }

        public static RelativeValue operator *(double a, RelativeValue b)
        {
            return new RelativeValue(a * b.Value);
        }
    }
}
