// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A position size such as 1/1 or 1/2.</summary>
    public struct Fraction : System.IEquatable<Fraction>
    {
        private readonly int numerator;
        private readonly int denominator; // 0 only in default(Fraction), read as 0/1

        public Fraction(int numerator, int denominator)
        {
            if (denominator == 0)
                throw new System.ArgumentOutOfRangeException(nameof(denominator), "Denominator must not be zero.");
            this.numerator = numerator;
            this.denominator = denominator;
        }

        public static readonly Fraction Full = new Fraction(1, 1);

        private int Den => denominator == 0 ? 1 : denominator;

        public static explicit operator double(Fraction f) => (double)f.numerator / f.Den;

        /// <summary>Equal when they stand for the same number (1/2 equals 2/4).</summary>
        public bool Equals(Fraction other) => (long)numerator * other.Den == (long)other.numerator * Den;
        public override bool Equals(object obj) => obj is Fraction f && Equals(f);
        public override int GetHashCode() => ((double)this).GetHashCode();

        public override string ToString() =>
            numerator.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/" +
            Den.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
