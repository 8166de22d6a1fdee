// The game's display form of big numbers: "950", "1.5K", "12.34M", "7.1Dc", then "1.23e36".
using System;
using System.Globalization;

namespace Big
{
    public static class BigString
    {
        /// <summary>Suffixes of the thousands, millions, … units, one per three orders of magnitude.</summary>
        static readonly string[] Units = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };

        /// <summary>
        /// The short form: below a thousand the number itself, then the amount in the largest unit
        /// it reaches (K, M, B, T, Qa … Dc), beyond the named units a mantissa and power of ten
        /// ("1.23e36"). At most that many decimals, rounded, trailing zeros dropped.
        /// </summary>
        public static string ToString(BigDouble value, int decimals = 2)
        {
            double n = value.numerator;
            if (BigDouble.Special(n)) return n.ToString(CultureInfo.InvariantCulture);
            int digits = Math.Max(0, Math.Min(decimals, 15));
            string format = digits > 0 ? "0." + new string('#', digits) : "0";
            long exponent = value.exponent;
            long unit = exponent < 3 ? 0 : exponent / 3;
            double amount = unit == 0 ? value.ToDouble() : n * Math.Pow(10, exponent - unit * 3);
            amount = Math.Round(amount, digits, MidpointRounding.AwayFromZero);
            if (Math.Abs(amount) >= 1000) { amount /= 1000; unit++; }
            if (unit < Units.Length) return amount.ToString(format, CultureInfo.InvariantCulture) + Units[unit];

            double mantissa = Math.Round(n, digits, MidpointRounding.AwayFromZero);
            if (Math.Abs(mantissa) >= 10) { mantissa /= 10; exponent++; }
            return mantissa.ToString(format, CultureInfo.InvariantCulture) + "e" + exponent.ToString(CultureInfo.InvariantCulture);
        }
    }
}
