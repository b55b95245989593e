// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A money rate held as a double, with a currency symbol ("PLN" by default).</summary>
    [System.ComponentModel.TypeConverter(typeof(DoubleCyConverter))]
    public struct DoubleCy : System.IEquatable<DoubleCy>
    {
        private readonly double value;
        private readonly string symbol;

        public DoubleCy(double value) : this(value, null)
        {
        }

        public DoubleCy(decimal value) : this((double)value, null)
        {
        }

        public DoubleCy(double value, string symbol)
        {
            this.value = value;
            this.symbol = symbol;
        }

        public static readonly DoubleCy Zero = new DoubleCy(0.0);

        public double Value => value;
        public string Symbol => symbol ?? Currency.DefaultSymbol;

        public static DoubleCy Max(DoubleCy a, DoubleCy b) => a.value >= b.value ? a : b;

        // Symbol of a result of + or -: one currency, or the non-zero side's one.
        private static string CommonSymbol(DoubleCy a, DoubleCy b)
        {
            if (a.Symbol == b.Symbol || b.value == 0.0) return a.Symbol;
            if (a.value == 0.0) return b.Symbol;
            throw new System.InvalidOperationException("Cannot combine " + a.Symbol + " and " + b.Symbol + ".");
        }

        public static DoubleCy operator +(DoubleCy a, DoubleCy b) => new DoubleCy(a.value + b.value, CommonSymbol(a, b));
        public static DoubleCy operator -(DoubleCy a, DoubleCy b) => new DoubleCy(a.value - b.value, CommonSymbol(a, b));

        public static double operator /(DoubleCy a, DoubleCy b) => a.value / b.value;

        public static DoubleCy operator *(DoubleCy a, int b) => new DoubleCy(a.value * b, a.Symbol);

        /// <summary>Rate times hours.</summary>
        public static DoubleCy operator *(DoubleCy a, Time b) => new DoubleCy(a.value * b.TotalHours, a.Symbol);

        /// <summary>Equal values of one symbol; two zeros are equal whatever their symbols.</summary>
        public static bool operator ==(DoubleCy a, DoubleCy b) =>
            a.value == b.value && (a.value == 0.0 || a.Symbol == b.Symbol);

        public static bool operator !=(DoubleCy a, DoubleCy b) => !(a == b);

        /// <summary>Rounds to 2 decimals, midpoints away from zero.</summary>
        public static explicit operator Currency(DoubleCy d) =>
            new Currency(System.Math.Round((decimal)d.value, 2, System.MidpointRounding.AwayFromZero), d.Symbol);

        public static explicit operator DoubleCy(decimal d) => new DoubleCy(d);

        public bool Equals(DoubleCy other) => this == other;
        public override bool Equals(object obj) => obj is DoubleCy d && this == d;
        public override int GetHashCode() => value == 0.0 ? 0 : System.HashCode.Combine(value, Symbol);

        public override string ToString() => ToString(null, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The value (format "0.00" unless given) and the symbol, e.g. "12.50 PLN".</summary>
        public string ToString(string format, System.IFormatProvider provider) =>
            value.ToString(format ?? "0.00", provider ?? System.Globalization.CultureInfo.InvariantCulture) + " " + Symbol;
    }

    /// <summary>Converts stored configuration values (string, double, decimal, int) to DoubleCy.</summary>
    public class DoubleCyConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Type sourceType) =>
            sourceType == typeof(string) || sourceType == typeof(double) || sourceType == typeof(decimal) ||
            sourceType == typeof(int) || sourceType == typeof(DoubleCy) || base.CanConvertFrom(context, sourceType);

        /// <summary>Strings are read as invariant-culture numbers, optionally followed by a space and
        /// a symbol ("12.5" or "12.50 EUR"). A null value gives DoubleCy.Zero.</summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            switch (value)
            {
                case null:
                    return DoubleCy.Zero;
                case DoubleCy d:
                    return d;
                case double dbl:
                    return new DoubleCy(dbl);
                case decimal dec:
                    return new DoubleCy(dec);
                case int i:
                    return new DoubleCy((double)i);
                case string s:
                    {
                        string text = s.Trim();
                        if (text.Length == 0)
                            return DoubleCy.Zero;
                        string sym = null;
                        int space = text.LastIndexOf(' ');
                        if (space > 0)
                        {
                            sym = text.Substring(space + 1);
                            text = text.Substring(0, space).Trim();
                        }
                        double number = double.Parse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        return new DoubleCy(number, sym);
                    }
                default:
                    return base.ConvertFrom(context, culture, value);
            }
        }
    }
}
