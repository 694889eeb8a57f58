using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Forum.Positioning
{
    public static class ExtensionsDouble
    {
        #region Double related
        // relative precision used when comparing or nudging doubles
        private const double relEps = 1e-6;

        /// <summary>
        /// Relative tolerance of one millionth of |x|, but never smaller than float.Epsilon: 2000
        /// gives 0.002, and 0 gives float.Epsilon rather than zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RelEps(this double x)
        {
            return Math.Max(float.Epsilon, Math.Abs(x * relEps));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ToSingleCeil(this double x)
        {
            // The cast rounds to the nearest float, which may fall below x. In that case x is
            // raised by its relative tolerance, which is larger than a float's relative spacing at
            // normal magnitudes, and cast again so the result is not below x.
            var nearestSingle = (float)x;
            if (nearestSingle < x)
                nearestSingle = (float)(x + RelEps(x) + float.Epsilon);
            return nearestSingle;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ToSingleFloor(this double x)
        {
            // Mirror of ToSingleCeil: if the nearest float lies above x, x is lowered by its
            // relative tolerance before casting again, so the result is not above x.
            var nearestSingle = (float)x;
            if (nearestSingle > x)
                nearestSingle = (float)(x - RelEps(x) - float.Epsilon);
            return nearestSingle;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RoundDynamic(this double x, double error)
        {
            // Decimal places are ceil(-log10(min(|x|, error))), clamped to 0..15. The integer
            // digit count ceil(log10 x) is added, and when the two together are fewer than 3, more
            // decimals are used to keep about three digits.
            var eps = Math.Min(Math.Abs(x), error);
            var rndNum = Math.Ceiling(-Math.Log10(eps));
            var nDecimal = (int)Math.Min(15, Math.Max(0, rndNum));
            var integerStuff = (int)Math.Max(0, Math.Ceiling(Math.Log10(x)));
            // Example: x = 1.234 and error = 0.5 give 1 decimal and 1 integer digit, 2 in total,
            // so this raises nDecimal to 2 and the result is 1.23. For x = 123.456 and error =
            // 0.05 the counts are 2 and 3, so the result is 123.46.
            if (nDecimal + integerStuff < 3)
                nDecimal = Math.Max(0, 3 - integerStuff);
            return Math.Round(x, nDecimal);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsZero(this double x, double precision = 1e-6)
        {
            // Open interval: a value exactly equal to ±precision is not zero.
            return x < precision && x > -precision;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool NearEqual(this double a, double b, double eps = 1e-11)
        {
            // The tolerance is the larger of the absolute eps and the smaller of the two relative
            // tolerances. Example: 1000 and 1000.0005 differ by 0.0005, which is within 0.001, so
            // they are equal.
            return Math.Abs(a - b) <= Math.Max(eps, Math.Min(RelEps(a), RelEps(b)));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Sqrt(this double x, double eps = 1e-12)
        {
            // Negatives down to -eps are treated as rounding noise. Anything in [-eps, eps]
            // returns exactly 0, so 1e-13 gives 0, not about 3e-7. NaN, infinity and values below
            // -eps throw.
            if (double.IsNaN(x) || double.IsInfinity(x) || x < (-eps))
                throw new ArgumentException($"Attempted square root of {x}");
            double y = x <= eps ? 0 : Math.Sqrt(x);
            return y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ModuloSymmetric(this double dividend, double divisor)
        {
            var mod = dividend % divisor;
            var absDivisor = Math.Abs(divisor);
            // C# % keeps the dividend's sign, and this maps the remainder into [-|d|/2, |d|/2).
            // With divisor 360, 350 becomes -10, -190 becomes 170, and exactly 180 becomes -180.
            var normalized = mod >= absDivisor / 2 ? mod - absDivisor
                            : mod < -absDivisor / 2 ? mod + absDivisor
                            : mod;
            return normalized;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ModuloPositive(this double dividend, double divisor)
        {
            var mod = dividend % divisor;
            // Shifts a negative remainder up by |divisor| into [0, |divisor|). Example: -30 with
            // 360 gives 330.
            var normalized = mod < 0 ? mod + Math.Abs(divisor) : mod;
            return normalized;
        }


        public static double Log1p(this double x, double newBase = Math.E)
        {
            double result;
            double ax = Math.Abs(x); // Only accurate for small x
            // Here ln(1 + x) ≈ x. For other bases the result is scaled by Math.Log(e, newBase),
            // which is 1 / ln(newBase).
            if (ax <= 1.5e-8)
                return newBase != Math.E ? x * Math.Log(Math.E, newBase) : x;
            // lb is x after the rounding of forming 1 + x; dividing by it cancels that
            // rounding error.
            double lb = 1 + x - 1;
            // Above the small-x threshold, 1 + x differs from 1 in double precision, so lb is
            // never zero and the ratio ln(1 + lb) / lb is defined.
            result = x * (Math.Log(lb + 1, newBase) / lb);
            return result;
        }

        public static double Log1p(this float x, double newBase = Math.E)
        {
            return Log1p((double)x, newBase);
        }

        public static double Log1p(this long x, double newBase = Math.E)
        {
            // For integer arguments x + 1 is computed exactly in integer arithmetic, so the
            // rounding correction used for doubles is not needed. The long, int and byte overloads
            // all work this way.
            return Math.Log(x + 1, newBase);
        }

        public static double Log1p(this int x, double newBase = Math.E)
        {
            return Math.Log(x + 1, newBase);
        }

        public static double Log1p(this byte x, double newBase = Math.E)
        {
            return Math.Log(x + 1, newBase);
        }

        /// <summary>
        /// Floor of the base 2 logarithm, computed without branches
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Log2Floor(this byte v)
        {
            // (15 - v) is negative only when v > 15. The arithmetic shift then yields a negative
            // number with bit 2 set, so r becomes 4 and the high nibble is shifted down.
            int r = (((15 - v) >> 7) & 4); // r = (v > 0xF) << 2;
            v >>= r;
            // The same trick splits the remaining 0..15 at 3, and the last v >> 1 adds the lowest
            // bit of the answer. Example: v = 200 → r = 4, v = 12 → shift 2, v = 3 → r = 6, and 6
            // | 1 = 7.
            int shift = (((3 - v) >> 7) & 2);
            v >>= shift;
            r |= shift;
            return r | (v >> 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Log2Floor(this short v)
        {
            // Adds 8 when v exceeds 255, then finishes on the low byte with the byte overload.
            int r = (((255 - v) >> 15) & 8);
            return r | Log2Floor((byte)(v >> r));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Log2Floor(this int v)
        {
            // Adds 16 when v exceeds 65535, then 8 when what remains exceeds 255. Example: 100000
            // → r = 16, v = 1, shift 0, byte result 0, total 16.
            int r = (((65535 - v) >> 31) & 16);
            v >>= r;
            int shift = (((255 - v) >> 31) & 8);
            return r | shift | Log2Floor((byte)(v >> shift));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Log2Floor(this long v)
        {
            // Adds 32 when v exceeds the 32-bit unsigned range; the remaining bits are split once
            // more at 16 before going to the int overload.
            int r = (int)(((4294967295L - v) >> 63) & 32);
            v >>= r;
            int shift = (int)(((65535L - v) >> 63) & 16);
            // After these two shifts the value fits in 16 bits, so the int overload only performs
            // its 8-bit split.
            return r | shift | Log2Floor((int)(v >> shift));
        }


        /// <summary>
        /// Converts power to RSSI dBm scale
        /// </summary>
        /// <param name="power">Power measured in linear scale with 1 being a reference</param>
        /// <returns></returns>
        public static double ToDeciBel(this double power, double ref_dB = 0.0, double refPower = 1)
        {
            // Power ratio to decibels minus ref_dB. Example: power 0.001 with the defaults gives
            // -30.
            return 10 * Math.Log10(power / refPower) - ref_dB;

        }


        /// <summary>
        /// Converts RSSI dBm scale to linear scale where 1 is a reference
        /// </summary>
        /// <param name="power_dB"></param>
        /// <returns></returns>
        public static double FromDeciBel(this double power_dB, double ref_dB = 0.0, double refPower = 1)
        {
            // Exact inverse of ToDeciBel for the same ref_dB and refPower: -30 gives 0.001.
            return Math.Pow(10, (power_dB + ref_dB) / 10) * refPower;

        }

        /// <summary>
        /// Distance = 10^(phoneCalibration · (rssi / ref_tx - 1)) - waveLength. When rssi equals
        /// ref_tx this is 10^0 - 0.124 = 0.876.
        /// </summary>
        public static double RssiToAccuracy(this double rssi, double ref_tx, double phoneCalibration = Math.E, double waveLength = 0.124)
        {
            // estimate distance to another phone
            return Math.Pow(10, phoneCalibration * (rssi / ref_tx - 1)) - waveLength;
        }

        /// <summary>
        /// Algebraic inverse of RssiToAccuracy for the same ref_tx, calibration and wavelength.
        /// </summary>
        public static double AccuracyToRssi(this double accuracy, double ref_tx, double phoneCalibration = Math.E, double waveLength = 0.124)
        {
            // estimate rssi from distance to another phone
            return (Math.Log10(accuracy + waveLength) / phoneCalibration + 1) * ref_tx;
        }

        public static bool TryParseDouble(this string dTxt, out double distance)
        {
            // The first attempt uses the current culture's default parsing. Only if it fails are
            // the separators swapped: every comma becomes a dot, or, when there is no comma, every
            // dot becomes a comma. The method then retries once.
            var success = double.TryParse(dTxt, out distance);
            if (!success)
            {
                if (dTxt.Contains(","))
                    dTxt = dTxt.Replace(',', '.');
                else if (dTxt.Contains("."))
                    dTxt = dTxt.Replace('.', ',');
                success = double.TryParse(dTxt, out distance);
            }
            return success;
        }

        /// <summary>
        /// Clamps outside of long range numbers to either long.Max or long.Min
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long ToLong(this double x)
        {
            // long.MaxValue converts to 2^63 as a double, so the >= test also catches 2^63, which
            // would not fit in a long. Values in range truncate toward zero.
            return x >= long.MaxValue ? long.MaxValue : x <= long.MinValue ? long.MinValue : (long)x;
        }

        /// <summary>
        /// Specially crafted to handle NaNs (to fallBack) & outside of int range numbers to either int.Max or int.Min - ready to be used in a Random instance
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ToInt(this double x, int fallBack = int.MinValue)
        {
            // NaN fails both range comparisons, so it is tested last and mapped to fallBack. Other
            // values truncate toward zero: 2.9 gives 2 and -2.9 gives -2.
            return x >= int.MaxValue ? int.MaxValue : x <= int.MinValue ? int.MinValue :
                   double.IsNaN(x) ? fallBack : (int)x;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static sbyte ToSbyte(this double x)
        {
            return x >= sbyte.MaxValue ? sbyte.MaxValue : x <= sbyte.MinValue ? sbyte.MinValue : (sbyte)x;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte ToUbyte(this double x)
        {
            // Clamps to 0..255 before truncating: 300 gives 255, -5 gives 0, and 1.7 gives 1.
            return x >= byte.MaxValue ? byte.MaxValue : x <= byte.MinValue ? byte.MinValue : (byte)x;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Interpolate(this double a, double b, double weightB)
        {
            // f(0) = a = 0 * (b - a)   + a
            // f(1) = b = 1 * (b - a)   + a

            var difference = weightB * (b - a);     // = f(t) - a
            // Example: a = 10, b = 20, weightB = 0.25 gives 12.5. Weights outside 0..1
            // extrapolate.
            return difference + a;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetInterpolationWeight(this double a, double b, double wanted)
        {
            var difference = wanted - a;         // = f(t) - f(a)
            // Inverse of Interpolate: a = 10, b = 20, wanted = 15 gives 0.5. When a equals b the
            // division is by zero.
            return difference / (b - a);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long Interpolate(this long a, long b, double weightB)
        {
            // f(0) = a = 0 * (b - a)   + a
            // f(1) = b = 1 * (b - a)   + a

            var difference = (long)(weightB * (b - a));     // = f(t) - a
            // The offset is truncated toward zero before it is added. Example: a = 0, b = 3,
            // weight 0.5 gives 1.
            return difference + a;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetInterpolationWeight(this long a, long b, long wanted)
        {
            double difference = wanted - a;         // = f(t) - f(a)
            return difference / (b - a);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime Interpolate(this DateTime t0, DateTime t1, double w1)
        {
            long difference = (long)(w1 * (t1.Ticks - t0.Ticks));     // = f(t) - a
            // Interpolates on ticks and always returns Utc kind, whatever the kinds of t0 and t1.
            return ToUtcTime(difference + t0.Ticks);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TimeSpan Interpolate(this TimeSpan t0, TimeSpan t1, double w1)
        {
            long difference = (long)(w1 * (t1.Ticks - t0.Ticks));     // = f(t) - a
            return new TimeSpan(difference + t0.Ticks);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetInterpolationWeight(this DateTime t0, DateTime t1, DateTime wanted)
        {
            double difference = wanted.Ticks - t0.Ticks;         // = f(t) - f(a)
            return difference / (t1.Ticks - t0.Ticks);
        }

        /// <summary>
        /// Captured once at class initialization. Offsets from it stay far below 2^53 for any
        /// realistic time span, so they are held exactly in a double, whereas raw tick counts are
        /// larger than that.
        /// </summary>
        static readonly long refTicks = DateTime.UtcNow.Ticks;

        public static double ToDouble(this DateTime utc)
        {
            // Uses Ticks as given without consulting Kind. Times before class initialization give
            // negative values.
            return utc.Ticks - refTicks;
        }

        public static DateTime ToDateTime(this double tickDiff)
        {
            // Any fractional tick is truncated, and the result is marked Utc.
            return new DateTime((long)tickDiff + refTicks, DateTimeKind.Utc);
        }

        public static DateTime ToUtcTime(this long ticks)
        {
            return new DateTime(ticks, DateTimeKind.Utc);
        }


        #endregion Double related
    }
}
