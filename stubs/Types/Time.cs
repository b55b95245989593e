// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>
    /// A duration or time of day in whole minutes. <see cref="Empty"/> is a distinct value meaning
    /// "not provided / no such zone"; it counts as zero in arithmetic and in &lt; &lt;= &gt; &gt;=,
    /// but == and != tell it apart from <see cref="Zero"/>.
    /// </summary>
    public struct Time : System.IComparable<Time>, System.IEquatable<Time>
    {
        private const int EmptyMinutes = int.MinValue;
        private readonly int minutes;

        private Time(int totalMinutes)
        {
            minutes = totalMinutes;
        }

        public Time(int hours, int minutes)
        {
            this.minutes = checked(hours * 60 + minutes);
        }

        public static readonly Time Empty = new Time(EmptyMinutes);
        public static readonly Time Zero = new Time(0);
        public static readonly Time Midnight = new Time(24 * 60);

        // Minutes with Empty counted as zero.
        private int Value => minutes == EmptyMinutes ? 0 : minutes;

        public int TotalMinutes => Value;
        public double TotalHours => Value / 60.0;

        public static bool ZeroOrEmpty(Time t) => t.Value == 0;


        /// <summary>Reads "H:mm" or "-H:mm"; null, "" and "(empty)" give <see cref="Empty"/>.</summary>
        public static Time Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Trim() == "(empty)")
                return Empty;
            string s = text.Trim();
            bool negative = s.StartsWith("-", System.StringComparison.Ordinal);
            if (negative) s = s.Substring(1);
            int colon = s.IndexOf(':');
            if (colon < 0)
                throw new System.FormatException("Time must be written as H:mm: " + text);
            int h = int.Parse(s.Substring(0, colon), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
            int m = int.Parse(s.Substring(colon + 1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
            if (m >= 60)
                throw new System.FormatException("Minutes must be below 60: " + text);
            int total = checked(h * 60 + m);
            return new Time(negative ? -total : total);
        }

        public static Time operator +(Time a, Time b) => new Time(checked(a.Value + b.Value));
        public static Time operator -(Time a, Time b) => new Time(checked(a.Value - b.Value));
        public static Time operator -(Time a) => new Time(-a.Value);

        public static Time operator *(Time a, double b) =>
            new Time(checked((int)System.Math.Round(a.Value * b, System.MidpointRounding.AwayFromZero)));

        public static double operator /(Time a, Time b) => (double)a.Value / b.Value;

        public static bool operator ==(Time a, Time b) => a.minutes == b.minutes;
        public static bool operator !=(Time a, Time b) => a.minutes != b.minutes;
        public static bool operator <(Time a, Time b) => a.Value < b.Value;
        public static bool operator <=(Time a, Time b) => a.Value <= b.Value;
        public static bool operator >(Time a, Time b) => a.Value > b.Value;
        public static bool operator >=(Time a, Time b) => a.Value >= b.Value;

        /// <summary>Orders by value (Empty as zero); Empty sorts just before Zero.</summary>
        public int CompareTo(Time other)
        {
            int c = Value.CompareTo(other.Value);
            if (c != 0) return c;
            bool e1 = minutes == EmptyMinutes, e2 = other.minutes == EmptyMinutes;
            return e1 == e2 ? 0 : (e1 ? -1 : 1);
        }

        public bool Equals(Time other) => minutes == other.minutes;
        public override bool Equals(object obj) => obj is Time t && t.minutes == minutes;
        public override int GetHashCode() => minutes;

        public override string ToString()
        {
            if (minutes == EmptyMinutes) return "(empty)";
            long abs = System.Math.Abs((long)minutes);
            string sign = minutes < 0 ? "-" : "";
            return sign + (abs / 60).ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" +
                   (abs % 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
