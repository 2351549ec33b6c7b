// Own stand-in for the Triangle.NET library: orientation and in-circle signs. A floating point
// filter with a bound on its rounding error, and when that cannot decide, exact integer arithmetic.
using System;
using System.Numerics;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// Triangle.NET's robust predicates return the determinant itself, which also roughly gives
    /// twice the triangle's signed area. Orient and InCircle here return only its sign: -1, 0 or 1.
    /// </summary>
    internal static class Predicates
    {
        private const double Epsilon = 1.1102230246251565e-16; // 2^-53
        private const double OrientBound = (3.0 + 16.0 * Epsilon) * Epsilon;
        private const double InCircleBound = (10.0 + 96.0 * Epsilon) * Epsilon;

        /// <summary>
        /// 1 when a, b, c turn counterclockwise, -1 when clockwise, 0 when collinear.
        /// </summary>
        public static int Orient(double ax, double ay, double bx, double by, double cx, double cy)
        {
            double left = (bx - ax) * (cy - ay);
            double right = (by - ay) * (cx - ax);
            double det = left - right;
            double sum;
            if (left > 0)
            {
                if (right <= 0)
                {
                    return Math.Sign(det);
                }
                sum = left + right;
            }
            else if (left < 0)
            {
                if (right >= 0)
                {
                    return Math.Sign(det);
                }
                sum = -left - right;
            }
            else
            {
                return Math.Sign(det);
            }
            if (Math.Abs(det) > OrientBound * sum)
            {
                return Math.Sign(det);
            }

            BigInteger[] v = ToIntegers(ax, ay, bx, by, cx, cy);
            return ((v[2] - v[0]) * (v[5] - v[1]) - (v[3] - v[1]) * (v[4] - v[0])).Sign;
        }

        /// <summary>
        /// 1 when d lies inside the circle through the counterclockwise a, b, c, -1 when outside, 0 on it.
        /// </summary>
        public static int InCircle(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy)
        {
            double adx = ax - dx, ady = ay - dy, bdx = bx - dx, bdy = by - dy, cdx = cx - dx, cdy = cy - dy;
            double bdxcdy = bdx * cdy, cdxbdy = cdx * bdy, cdxady = cdx * ady;
            double adxcdy = adx * cdy, adxbdy = adx * bdy, bdxady = bdx * ady;
            double alift = adx * adx + ady * ady, blift = bdx * bdx + bdy * bdy, clift = cdx * cdx + cdy * cdy;
            double det = alift * (bdxcdy - cdxbdy) + blift * (cdxady - adxcdy) + clift * (adxbdy - bdxady);
            double permanent = (Math.Abs(bdxcdy) + Math.Abs(cdxbdy)) * alift
                + (Math.Abs(cdxady) + Math.Abs(adxcdy)) * blift
                + (Math.Abs(adxbdy) + Math.Abs(bdxady)) * clift;
            if (Math.Abs(det) > InCircleBound * permanent)
            {
                return Math.Sign(det);
            }

            BigInteger[] v = ToIntegers(ax, ay, bx, by, cx, cy, dx, dy);
            BigInteger eax = v[0] - v[6], eay = v[1] - v[7], ebx = v[2] - v[6], eby = v[3] - v[7];
            BigInteger ecx = v[4] - v[6], ecy = v[5] - v[7];
            BigInteger exact = (eax * eax + eay * eay) * (ebx * ecy - ecx * eby)
                + (ebx * ebx + eby * eby) * (ecx * eay - eax * ecy)
                + (ecx * ecx + ecy * ecy) * (eax * eby - ebx * eay);
            return exact.Sign;
        }

        /// <summary>
        /// The doubles as integers on one common scale: each double is mantissa * 2^exponent
        /// exactly, so shifting the mantissas to the smallest exponent loses nothing.
        /// </summary>
        private static BigInteger[] ToIntegers(params double[] values)
        {
            long[] mantissas = new long[values.Length];
            int[] exponents = new int[values.Length];
            int smallest = int.MaxValue;
            for (int i = 0; i < values.Length; i++)
            {
                long bits = BitConverter.DoubleToInt64Bits(values[i]);
                int exponent = (int)((bits >> 52) & 0x7FF);
                long fraction = bits & 0xFFFFFFFFFFFFFL;
                if (exponent == 0)
                {
                    exponent = 1;
                }
                else
                {
                    fraction |= 1L << 52;
                }
                mantissas[i] = bits < 0 ? -fraction : fraction;
                exponents[i] = exponent - 1075;
                if (fraction != 0)
                {
                    smallest = Math.Min(smallest, exponents[i]);
                }
            }

            BigInteger[] result = new BigInteger[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = mantissas[i] == 0 ? BigInteger.Zero : new BigInteger(mantissas[i]) << (exponents[i] - smallest);
            }
            return result;
        }
    }
}
