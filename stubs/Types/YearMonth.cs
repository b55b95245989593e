// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A calendar month (year and month).</summary>
    public struct YearMonth : System.IComparable<YearMonth>, System.IEquatable<YearMonth>
    {
        private readonly int year;
        private readonly int month;

        public YearMonth(int year, int month)
        {
            if (month < 1 || month > 12)
                throw new System.ArgumentOutOfRangeException(nameof(month));
            if (year < 1 || year > 9999)
                throw new System.ArgumentOutOfRangeException(nameof(year));
            this.year = year;
            this.month = month;
        }

        public YearMonth(Date date) : this(date.Year, date.Month)
        {
        }

        public int Year => year;
        public int Month => month;

        // Months since year 0; used for arithmetic and ordering.
        private int Index => year * 12 + (month - 1);

        private static YearMonth FromIndex(int index) => new YearMonth(index / 12, index % 12 + 1);

        public Date FirstDay => new Date(year, month, 1);
        public Date LastDay => new Date(year, month, System.DateTime.DaysInMonth(year, month));

        public YearMonth AddMonths(int months) => FromIndex(checked(Index + months));

        public static YearMonth operator +(YearMonth a, int months) => a.AddMonths(months);
        public static YearMonth operator -(YearMonth a, int months) => a.AddMonths(-months);

        /// <summary>Number of months from b to a (a - b).</summary>
        public static int operator -(YearMonth a, YearMonth b) => a.Index - b.Index;

        public static bool operator ==(YearMonth a, YearMonth b) => a.year == b.year && a.month == b.month;
        public static bool operator !=(YearMonth a, YearMonth b) => !(a == b);
        public static bool operator <(YearMonth a, YearMonth b) => a.Index < b.Index;
        public static bool operator >(YearMonth a, YearMonth b) => a.Index > b.Index;

        /// <summary>The whole month.</summary>
        public static explicit operator FromTo(YearMonth ym) => ym.ToFromTo();

        public FromTo ToFromTo() => new FromTo(FirstDay, LastDay);

        public int CompareTo(YearMonth other) => Index.CompareTo(other.Index);
        public bool Equals(YearMonth other) => this == other;
        public override bool Equals(object obj) => obj is YearMonth ym && this == ym;
        public override int GetHashCode() => Index;

        public override string ToString() =>
            year.ToString("0000", System.Globalization.CultureInfo.InvariantCulture) + "-" +
            month.ToString("00", System.Globalization.CultureInfo.InvariantCulture);

        public string ToString(string format, System.IFormatProvider provider) => ToString();
    }
}
