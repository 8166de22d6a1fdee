// The game's big number: numerator × 10^exponent, so amounts far beyond double's range still add up.
using System;
using System.Globalization;

namespace Big
{
    /// <summary>
    /// A number of any magnitude: numerator (1 &lt;= |numerator| &lt; 10, or 0) times 10^exponent.
    /// While the value fits a double it is also kept, and computed, as that double, so sums and
    /// products of whole numbers stay exact as they would with plain doubles; only beyond double's
    /// range does the arithmetic work on numerator and exponent.
    /// </summary>
    public struct BigDouble : IComparable<BigDouble>, IComparable, IEquatable<BigDouble>
    {
        /// <summary>More decimal digits than a double holds: adding a number this many orders of
        /// magnitude smaller changes nothing.</summary>
        const int Digits = 17;

        public readonly double numerator;
        public readonly long exponent;

        /// <summary>The value itself, while it fits a double (outside is false).</summary>
        readonly double value;
        /// <summary>True when the magnitude is beyond double's range: only numerator and exponent hold it.</summary>
        readonly bool outside;

        public static readonly BigDouble ZERO = new BigDouble(0);
        public static readonly BigDouble One = new BigDouble(1);
        /// <summary>The largest BigDouble: more than any amount the game can reach (a price nobody can pay).</summary>
        public static readonly BigDouble MaxDouble = new BigDouble(9.999999999999998, long.MaxValue / 2, true);

        public BigDouble(double value)
        {
            this.value = value;
            outside = false;
            if (Special(value))
            {
                numerator = value;
                exponent = 0;
                return;
            }
            long e = (long)Math.Floor(Math.Log10(Math.Abs(value)));
            double n = Scale(value, -e);
            if (Math.Abs(n) >= 10) { n /= 10; e++; }
            else if (Math.Abs(n) < 1) { n *= 10; e--; }
            numerator = n;
            exponent = e;
        }

        BigDouble(double numerator, long exponent, bool outside)
        {
            this.numerator = numerator;
            this.exponent = exponent;
            this.outside = outside;
            value = 0;
        }

        /// <summary>numerator × 10^exponent for any numerator: normalized, and kept as a double when it fits one.</summary>
        static BigDouble Make(double numerator, long exponent)
        {
            if (Special(numerator)) return new BigDouble(numerator);
            long shift = (long)Math.Floor(Math.Log10(Math.Abs(numerator)));
            long e = exponent + shift;
            if (e > -300 && e <= 308)
            {
                double d = Scale(numerator, exponent);
                if (!double.IsInfinity(d)) return new BigDouble(d);
            }
            double n = Scale(numerator, -shift);
            if (Math.Abs(n) >= 10) { n /= 10; e++; }
            else if (Math.Abs(n) < 1) { n *= 10; e--; }
            return new BigDouble(n, e, true);
        }

        /// <summary>0, NaN or an infinity: a number with no power of ten to take out.</summary>
        internal static bool Special(double n) => n == 0 || !double.IsFinite(n);

        /// <summary>v × 10^e, in steps so the power of ten itself never overflows.</summary>
        static double Scale(double v, long e)
        {
            while (e > 300) { v *= 1e300; e -= 300; }
            while (e < -300) { v /= 1e300; e += 300; }
            return e >= 0 ? v * Math.Pow(10, e) : v / Math.Pow(10, -e);
        }

        // ---- conversions ----

        public static implicit operator BigDouble(int value) => new BigDouble(value);
        public static implicit operator BigDouble(long value) => new BigDouble(value);
        public static implicit operator BigDouble(float value) => new BigDouble(value);
        public static implicit operator BigDouble(double value) => new BigDouble(value);

        /// <summary>The value as a double: infinite beyond double's range, 0 below it.</summary>
        public double ToDouble()
        {
            if (!outside) return value;
            return exponent > 0 ? (numerator > 0 ? double.PositiveInfinity : double.NegativeInfinity) : 0;
        }

        public float ToFloat() => (float)ToDouble();

        /// <summary>The whole part (towards zero), held at long's limits.</summary>
        public long ToLong()
        {
            double d = Math.Truncate(ToDouble());
            if (double.IsNaN(d)) return 0;
            if (d >= long.MaxValue) return long.MaxValue;
            if (d <= long.MinValue) return long.MinValue;
            return (long)d;
        }

        /// <summary>The whole part (towards zero), held at int's limits.</summary>
        public int ToInt()
        {
            long l = ToLong();
            return l > int.MaxValue ? int.MaxValue : l < int.MinValue ? int.MinValue : (int)l;
        }

        // ---- arithmetic ----

        public static BigDouble operator -(BigDouble a) => a.outside ? new BigDouble(-a.numerator, a.exponent, true) : new BigDouble(-a.value);

        public static BigDouble operator +(BigDouble a, BigDouble b)
        {
            if (!a.outside && !b.outside)
            {
                double sum = a.value + b.value;
                if (!double.IsInfinity(sum) || double.IsInfinity(a.value) || double.IsInfinity(b.value)) return new BigDouble(sum);
            }
            if (a.numerator == 0) return b;
            if (b.numerator == 0) return a;
            if (a.exponent < b.exponent) { var t = a; a = b; b = t; }
            double gap = (double)a.exponent - b.exponent;
            if (gap > Digits) return a;
            return Make(a.numerator + Scale(b.numerator, -(long)gap), a.exponent);
        }

        public static BigDouble operator -(BigDouble a, BigDouble b) => a + -b;

        public static BigDouble operator *(BigDouble a, BigDouble b)
        {
            if (!a.outside && !b.outside)
            {
                double product = a.value * b.value;
                bool overflow = double.IsInfinity(product) && !double.IsInfinity(a.value) && !double.IsInfinity(b.value);
                bool underflow = product == 0 && a.value != 0 && b.value != 0;
                if (!overflow && !underflow) return new BigDouble(product);
            }
            if (a.numerator == 0 || b.numerator == 0) return ZERO;
            return Make(a.numerator * b.numerator, a.exponent + b.exponent);
        }

        /// <summary>Dividing by zero gives what a double gives (infinity, or NaN for 0/0).</summary>
        public static BigDouble operator /(BigDouble a, BigDouble b)
        {
            if (b.numerator == 0) return new BigDouble(a.ToDouble() / b.numerator);
            if (!a.outside && !b.outside)
            {
                double quotient = a.value / b.value;
                bool overflow = double.IsInfinity(quotient) && !double.IsInfinity(a.value);
                bool underflow = quotient == 0 && a.value != 0 && !double.IsInfinity(b.value);
                if (!overflow && !underflow) return new BigDouble(quotient);
            }
            if (a.numerator == 0) return ZERO;
            return Make(a.numerator / b.numerator, a.exponent - b.exponent);
        }

        public static BigDouble Pow(float value, long power)
        {
            if (value == 0 || value == 1 || power == 0) return new BigDouble(Math.Pow(value, power));
            double log = power * Math.Log10(Math.Abs(value));
            if (Math.Abs(log) < 300) return new BigDouble(Math.Pow(value, power));
            double whole = Math.Floor(log);
            double sign = value < 0 && power % 2 != 0 ? -1 : 1;
            return Make(sign * Math.Pow(10, log - whole), (long)whole);
        }

        public static BigDouble Min(BigDouble a, BigDouble b) => b < a ? b : a;

        public static BigDouble Max(BigDouble a, BigDouble b) => b > a ? b : a;

        /// <summary>
        /// Rounds down to that many decimals of the short form BigString shows: decimals of the
        /// thousands, millions, … unit, or of the number itself below a thousand. Shown with as many
        /// decimals, the text then never rounds up past the real amount (1.2399M shows 1.23M).
        /// </summary>
        public BigDouble Floor(int decimals)
        {
            if (Special(numerator)) return this;
            long unit = exponent >= 3 ? exponent / 3 * 3 : 0;
            long step = unit - decimals;
            if (exponent - step >= Digits - 1) return this;
            double steps = outside ? Scale(numerator, exponent - step) : Scale(value, -step);
            // A hair of slack so 1.23 stored as 1.2299999… still floors to 1.23.
            steps = Math.Floor(steps + Math.Abs(steps) * 1e-12);
            return Make(steps, step);
        }

        /// <summary>
        /// Keeps at most this many leading (significant) digits, so a long calculation carries no
        /// more precision than it needs (the game passes 200: "enough precision for display"). A
        /// double holds fewer than Digits, so only a smaller count changes the value.
        /// </summary>
        public BigDouble RoundSmall(int digits = 1000)
        {
            if (digits >= Digits || Special(numerator)) return this;
            long step = exponent - Math.Max(1, digits) + 1;
            return Make(Math.Round(Scale(numerator, exponent - step), MidpointRounding.AwayFromZero), step);
        }

        // ---- comparison ----

        public int CompareTo(BigDouble other)
        {
            if (!outside && !other.outside) return value.CompareTo(other.value);
            if (double.IsNaN(numerator) || double.IsNaN(other.numerator)) return ToDouble().CompareTo(other.ToDouble());
            int sign = Math.Sign(numerator), otherSign = Math.Sign(other.numerator);
            if (sign != otherSign) return sign.CompareTo(otherSign);
            if (exponent != other.exponent) return sign * exponent.CompareTo(other.exponent);
            return numerator.CompareTo(other.numerator);
        }

        public int CompareTo(object obj) => obj is BigDouble other ? CompareTo(other) : 1;

        public bool Equals(BigDouble other) =>
            !outside && !other.outside ? value.Equals(other.value)
            : outside == other.outside && numerator.Equals(other.numerator) && exponent == other.exponent;

        public override bool Equals(object obj) => obj is BigDouble other && Equals(other);

        public override int GetHashCode() => outside ? (numerator, exponent).GetHashCode() : value.GetHashCode();

        public static bool operator ==(BigDouble a, BigDouble b) => !a.outside && !b.outside ? a.value == b.value : a.CompareTo(b) == 0;
        public static bool operator !=(BigDouble a, BigDouble b) => !(a == b);
        public static bool operator <(BigDouble a, BigDouble b) => !a.outside && !b.outside ? a.value < b.value : a.CompareTo(b) < 0;
        public static bool operator >(BigDouble a, BigDouble b) => !a.outside && !b.outside ? a.value > b.value : a.CompareTo(b) > 0;
        public static bool operator <=(BigDouble a, BigDouble b) => !a.outside && !b.outside ? a.value <= b.value : a.CompareTo(b) <= 0;
        public static bool operator >=(BigDouble a, BigDouble b) => !a.outside && !b.outside ? a.value >= b.value : a.CompareTo(b) >= 0;

        // ---- text ----

        /// <summary>
        /// Reads what ToString writes, and table numbers such as "2.10E+07" or "1.5E+400" (beyond
        /// double's range). Throws FormatException on anything else.
        /// </summary>
        public static BigDouble Parse(string text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            text = text.Trim();
            double d = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            int e = text.IndexOfAny(new[] { 'e', 'E' });
            if (e < 0 || (!double.IsInfinity(d) && d != 0)) return new BigDouble(d);
            double mantissa = double.Parse(text.Substring(0, e), NumberStyles.Float, CultureInfo.InvariantCulture);
            if (mantissa == 0) return ZERO;
            long power = long.Parse(text.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return Make(mantissa, power);
        }

        /// <summary>The exact value, in a form Parse reads back unchanged ("1234.5", "1.5E+400").</summary>
        public override string ToString()
        {
            if (!outside) return value.ToString("R", CultureInfo.InvariantCulture);
            return numerator.ToString("R", CultureInfo.InvariantCulture) + "E" + (exponent >= 0 ? "+" : "") + exponent.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The short form the HUD shows, with up to that many decimals (see BigString).</summary>
        public string ToString(int decimals) => BigString.ToString(this, decimals);
    }
}
