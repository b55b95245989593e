// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>An amount of money: a decimal value and a currency symbol ("PLN" by default).</summary>
    public struct Currency : System.IEquatable<Currency>
    {
        internal const string DefaultSymbol = "PLN";

        private readonly decimal value;
        private readonly string symbol;

        public Currency(decimal value) : this(value, null)
        {
        }

        public Currency(decimal value, string symbol)
        {
            this.value = value;
            this.symbol = symbol;
        }

        public static readonly Currency Zero = new Currency(0m);

        public decimal Value => value;
        public string Symbol => symbol ?? DefaultSymbol;

        /// <summary>Adds amounts of one currency; a zero amount takes the other side's symbol.</summary>
        public static Currency operator +(Currency a, Currency b)
        {
            if (a.Symbol == b.Symbol || b.value == 0m) return new Currency(a.value + b.value, a.Symbol);
            if (a.value == 0m) return new Currency(a.value + b.value, b.Symbol);
            throw new System.InvalidOperationException("Cannot add " + a.Symbol + " and " + b.Symbol + ".");
        }

        /// <summary>Equal values of one symbol; two zero amounts are equal whatever their symbols.</summary>
        public static bool operator ==(Currency a, Currency b) =>
            a.value == b.value && (a.value == 0m || a.Symbol == b.Symbol);

        public static bool operator !=(Currency a, Currency b) => !(a == b);

        /// <summary>Value per hour; a zero of the same symbol when the time is zero or empty.</summary>
        public static DoubleCy operator /(Currency a, Time b)
        {
            if (Time.ZeroOrEmpty(b))
                return new DoubleCy(0.0, a.Symbol);
            return new DoubleCy((double)a.value / b.TotalHours, a.Symbol);
        }

        public static explicit operator Currency(decimal d) => new Currency(d);

        public static explicit operator DoubleCy(Currency c) => new DoubleCy((double)c.value, c.Symbol);

        public bool Equals(Currency other) => this == other;
        public override bool Equals(object obj) => obj is Currency c && this == c;
        public override int GetHashCode() => value == 0m ? 0 : System.HashCode.Combine(value, Symbol);

        public override string ToString() =>
            value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + Symbol;
    }
}
