// Working replacement for the BigInteger library class the game uses (outside code): a reference type, so
// it can be null, with radix-36 text. The arithmetic hands on to System.Numerics.BigInteger.
using System;
using System.Globalization;
using N = System.Numerics.BigInteger;

public class BigInteger : IComparable, IComparable<BigInteger>
{
    readonly N v;
    const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

    public static readonly BigInteger Zero = new BigInteger(0L);

    BigInteger(N value) { v = value; }
    public BigInteger(long value) { v = value; }
    public BigInteger(int value) { v = value; }
    /// <summary>Parses text in the given radix (2 to 36), with an optional leading minus sign.</summary>
    public BigInteger(string text, int radix)
    {
        if (text == null) throw new ArgumentNullException("text");
        text = text.Trim().ToLowerInvariant();
        bool neg = text.StartsWith("-");
        if (neg || text.StartsWith("+")) text = text.Substring(1);
        if (text.Length == 0) throw new FormatException("Empty number");
        N r = N.Zero;
        foreach (char c in text)
        {
            int d = Digits.IndexOf(c);
            if (d < 0 || d >= radix) throw new FormatException("Bad digit '" + c + "' for radix " + radix);
            r = r * radix + d;
        }
        v = neg ? -r : r;
    }

    public bool IsZero { get { return v.IsZero; } }

    public string ToString(int radix)
    {
        if (radix == 10) return ToString();
        if (v.IsZero) return "0";
        var n = N.Abs(v);
        var sb = new System.Text.StringBuilder();
        while (!n.IsZero)
        {
            int d = (int)(n % radix);
            sb.Insert(0, Digits[d]);
            n /= radix;
        }
        if (v.Sign < 0) sb.Insert(0, '-');
        return sb.ToString();
    }
    public override string ToString() { return v.ToString(CultureInfo.InvariantCulture); }

    public static long ToInt64(BigInteger b) { return (long)b.v; }
    public static int ToInt32(BigInteger b) { return (int)b.v; }

    public int CompareTo(BigInteger other) { return v.CompareTo(other.v); }
    public int CompareTo(object o) { return o is BigInteger b ? CompareTo(b) : 1; }
    public override bool Equals(object o) { return o is BigInteger b && b.v == v; }
    public override int GetHashCode() { return v.GetHashCode(); }

    public static implicit operator BigInteger(long x) { return new BigInteger(x); }
    public static implicit operator BigInteger(int x) { return new BigInteger((long)x); }

    public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.v + b.v); }
    public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.v - b.v); }
    public static BigInteger operator -(BigInteger a) { return new BigInteger(-a.v); }
    public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.v * b.v); }
    public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(a.v / b.v); }

    /// <summary>Null-safe: two nulls are equal, a null and a value are not.</summary>
    public static bool operator ==(BigInteger a, BigInteger b)
    {
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
        return a.v == b.v;
    }
    public static bool operator !=(BigInteger a, BigInteger b) { return !(a == b); }
    public static bool operator <(BigInteger a, BigInteger b) { return a.v < b.v; }
    public static bool operator >(BigInteger a, BigInteger b) { return a.v > b.v; }
    public static bool operator <=(BigInteger a, BigInteger b) { return a.v <= b.v; }
    public static bool operator >=(BigInteger a, BigInteger b) { return a.v >= b.v; }
}
