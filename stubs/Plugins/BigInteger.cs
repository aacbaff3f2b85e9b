// Stands in for ScottGarland.BigInteger (an arbitrary-precision integer class) together with the
// game's own additions to it (MultiplyFloat, MultiplyDouble, DivideToFloat, ToStringFormat,
// ToStringFormatComma, IsZero, IsNegative, ToInt64). The arithmetic is handed on to
// System.Numerics.BigInteger. It is a class: the game compares values with null.
//
// Rounding: MultiplyFloat/MultiplyDouble take the factor as the decimal the float/double prints
// as (0.7f is 0.7, not 0.69999998), multiply exactly and truncate toward zero.
// Display formats:
//   ToString()            plain decimal digits, "-" for negatives ("1234567"); parsed back by new BigInteger(string).
//   ToStringFormatComma() digits grouped by "," in threes, whatever the culture ("1,234,567").
//   ToStringFormat()      below 1000 the plain digits ("999"); from 1000 on three significant digits,
//                         truncated, with a unit letter per power of 1000: A = 10^3, B = 10^6, ...,
//                         Z = 10^78, then AA = 10^81, AB, ... ("1.23A" for 1234, "12.3B" for 12 345 678,
//                         "123C" for 123 456 789 012).
using System;
using System.Globalization;
using System.Text;
using Num = System.Numerics.BigInteger;

namespace ScottGarland
{
    public class BigInteger : IComparable, IComparable<BigInteger>, IEquatable<BigInteger>
    {
        private readonly Num value;

        public BigInteger() { value = Num.Zero; }
        public BigInteger(long number) { value = number; }
        public BigInteger(ulong number) { value = number; }
        public BigInteger(BigInteger other) { value = other == null ? Num.Zero : other.value; }
        private BigInteger(Num v) { value = v; }

        /// <summary>From decimal digits, an optional leading '-' or '+'; surrounding blanks are ignored.</summary>
        public BigInteger(string digits)
        {
            if (digits == null) throw new ArgumentNullException(nameof(digits));
            string s = digits.Trim();
            if (!Num.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                throw new FormatException("Invalid BigInteger digits: \"" + digits + "\"");
        }

        public bool IsZero => value.IsZero;
        public bool IsNegative => value.Sign < 0;

        public static implicit operator BigInteger(int v) => new BigInteger((long)v);
        public static implicit operator BigInteger(long v) => new BigInteger(v);
        public static implicit operator BigInteger(ulong v) => new BigInteger(v);

        private static Num V(BigInteger b) => b == null ? throw new ArgumentNullException(nameof(b)) : b.value;

        public static BigInteger operator +(BigInteger a, BigInteger b) => new BigInteger(V(a) + V(b));
        public static BigInteger operator -(BigInteger a, BigInteger b) => new BigInteger(V(a) - V(b));
        public static BigInteger operator *(BigInteger a, BigInteger b) => new BigInteger(V(a) * V(b));
        /// <summary>Integer division, truncated toward zero.</summary>
        public static BigInteger operator /(BigInteger a, BigInteger b) => new BigInteger(Num.Divide(V(a), V(b)));
        public static BigInteger operator %(BigInteger a, BigInteger b) => new BigInteger(Num.Remainder(V(a), V(b)));
        public static BigInteger operator -(BigInteger a) => new BigInteger(-V(a));
        public static BigInteger operator ++(BigInteger a) => new BigInteger(V(a) + 1);
        public static BigInteger operator --(BigInteger a) => new BigInteger(V(a) - 1);

        public static bool operator ==(BigInteger a, BigInteger b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.value == b.value;
        }
        public static bool operator !=(BigInteger a, BigInteger b) => !(a == b);
        public static bool operator <(BigInteger a, BigInteger b) => V(a) < V(b);
        public static bool operator >(BigInteger a, BigInteger b) => V(a) > V(b);
        public static bool operator <=(BigInteger a, BigInteger b) => V(a) <= V(b);
        public static bool operator >=(BigInteger a, BigInteger b) => V(a) >= V(b);

        public override bool Equals(object obj) => obj is BigInteger b && b.value == value;
        public bool Equals(BigInteger other) => !(other is null) && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(BigInteger other) => other is null ? 1 : value.CompareTo(other.value);
        public int CompareTo(object obj) => obj is BigInteger b ? CompareTo(b) : (obj == null ? 1 : throw new ArgumentException("Not a BigInteger"));

        /// <summary>a × f, f read as the decimal the float prints as; truncated toward zero.</summary>
        public static BigInteger MultiplyFloat(BigInteger a, float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f)) throw new OverflowException("MultiplyFloat by " + f);
            decimal d;
            try { d = (decimal)f; } catch (OverflowException) { return MultiplyExact(V(a), f); }
            return MultiplyDecimal(V(a), d);
        }

        /// <summary>a × d, d read as the decimal the double prints as (15 digits); truncated toward zero.</summary>
        public static BigInteger MultiplyDouble(BigInteger a, double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) throw new OverflowException("MultiplyDouble by " + d);
            decimal m;
            try { m = (decimal)d; } catch (OverflowException) { return MultiplyExact(V(a), d); }
            return MultiplyDecimal(V(a), m);
        }

        private static BigInteger MultiplyDecimal(Num a, decimal d)
        {
            int[] bits = decimal.GetBits(d);
            Num mant = ((Num)(uint)bits[2] << 64) | ((Num)(uint)bits[1] << 32) | (uint)bits[0];
            int scale = (bits[3] >> 16) & 0xFF;
            if (bits[3] < 0) mant = -mant;
            return new BigInteger(Num.Divide(a * mant, Num.Pow(10, scale)));
        }

        // For factors beyond decimal's range: the exact binary value of the double.
        private static BigInteger MultiplyExact(Num a, double d)
        {
            long bits = BitConverter.DoubleToInt64Bits(d);
            bool neg = bits < 0;
            int exp = (int)((bits >> 52) & 0x7FF);
            long frac = bits & 0xFFFFFFFFFFFFFL;
            if (exp == 0) exp++; else frac |= 1L << 52;
            exp -= 1075;
            Num r = a * frac;
            r = exp >= 0 ? r << exp : Num.Divide(r, Num.One << -exp);
            return new BigInteger(neg ? -r : r);
        }

        /// <summary>a / b as a float; 0 when b is zero.</summary>
        public static float DivideToFloat(BigInteger a, BigInteger b)
        {
            Num x = V(a), y = V(b);
            if (y.IsZero) return 0f;
            long bitsX = (long)Num.Abs(x).GetBitLength(), bitsY = (long)Num.Abs(y).GetBitLength();
            long shift = Math.Max(bitsX, bitsY) - 1000;
            if (shift > 0) { x >>= (int)shift; y >>= (int)shift; if (y.IsZero) return x.Sign >= 0 ? float.PositiveInfinity : float.NegativeInfinity; }
            return (float)((double)x / (double)y);
        }

        /// <summary>The value as a long, clamped to long's range.</summary>
        public static long ToInt64(BigInteger b)
        {
            Num v = V(b);
            if (v > long.MaxValue) return long.MaxValue;
            if (v < long.MinValue) return long.MinValue;
            return (long)v;
        }

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);

        public string ToStringFormatComma() => value.ToString("#,0", CultureInfo.InvariantCulture);

        public string ToStringFormat()
        {
            Num abs = Num.Abs(value);
            string sign = value.Sign < 0 ? "-" : "";
            if (abs < 1000) return sign + abs.ToString(CultureInfo.InvariantCulture);
            string digits = abs.ToString(CultureInfo.InvariantCulture);
            int group = (digits.Length - 1) / 3;          // power of 1000: 1 = A
            int intLen = digits.Length - group * 3;        // 1..3 digits before the point
            string intPart = digits.Substring(0, intLen);
            string frac = digits.Substring(intLen, 3 - intLen).TrimEnd('0');
            return sign + intPart + (frac.Length > 0 ? "." + frac : "") + Unit(group);
        }

        // 1 → "A", 26 → "Z", 27 → "AA", 28 → "AB", ...
        private static string Unit(int group)
        {
            var sb = new StringBuilder();
            int n = group;
            while (n > 0) { n--; sb.Insert(0, (char)('A' + n % 26)); n /= 26; }
            return sb.ToString();
        }
    }
}
