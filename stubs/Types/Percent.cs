// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A fraction shown as a percentage: new Percent(1, 2) is 50%, new Percent(1) is 100%.</summary>
    public struct Percent : System.IEquatable<Percent>
    {
        private readonly decimal value;

        public Percent(int numerator, int denominator)
        {
            if (denominator == 0)
                throw new System.DivideByZeroException("Percent denominator is zero.");
            value = (decimal)numerator / denominator;
        }

        public Percent(int value)
        {
            this.value = value;
        }

        /// <summary>The fraction, e.g. 0.5 for 50%.</summary>
        public decimal Value => value;

        public bool Equals(Percent other) => value == other.value;
        public override bool Equals(object obj) => obj is Percent p && p.value == value;
        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() =>
            System.Math.Round(value * 100m, 2, System.MidpointRounding.AwayFromZero)
                .ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%";
    }
}
