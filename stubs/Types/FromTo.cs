// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>
    /// A closed range of days From..To. Enumerates each day. <see cref="Empty"/> has both ends
    /// Date.Empty and enumerates nothing; a range with an empty end or From &gt; To is Empty.
    /// </summary>
    public struct FromTo : System.Collections.Generic.IEnumerable<Date>, System.IEquatable<FromTo>
    {
        private readonly Date from;
        private readonly Date to;

        public FromTo(Date from, Date to)
        {
            if (from == Date.Empty || to == Date.Empty || from > to)
            {
                this.from = Date.Empty;
                this.to = Date.Empty;
            }
            else
            {
                this.from = from;
                this.to = to;
            }
        }

        public static readonly FromTo Empty = default(FromTo);

        public Date From => from;
        public Date To => to;

        private bool IsEmpty => from == Date.Empty;

        public int Days => IsEmpty ? 0 : to.DayIndex - from.DayIndex + 1;

        public bool Contains(Date date) => !IsEmpty && date != Date.Empty && from <= date && date <= to;

        /// <summary>True when the whole (non-empty) other range lies inside this one.</summary>
        public bool Contains(FromTo other) => !IsEmpty && !other.IsEmpty && from <= other.from && other.to <= to;

        public bool IsIntersected(FromTo other) => Intersection(other) != Empty;

        public FromTo Intersection(FromTo other)
        {
            if (IsEmpty || other.IsEmpty)
                return Empty;
            Date f = from > other.from ? from : other.from;
            Date t = to < other.to ? to : other.to;
            return f > t ? Empty : new FromTo(f, t);
        }

        public static FromTo operator *(FromTo a, FromTo b) => a.Intersection(b);
        public static FromTo operator *(FromTo a, YearMonth b) => a.Intersection(b.ToFromTo());

        public static bool operator ==(FromTo a, FromTo b) => a.from == b.from && a.to == b.to;
        public static bool operator !=(FromTo a, FromTo b) => !(a == b);

        /// <summary>The whole calendar year of the date.</summary>
        public static FromTo Year(Date date) => new FromTo(new Date(date.Year, 1, 1), new Date(date.Year, 12, 31));

        /// <summary>The month of From; default(YearMonth) for Empty.</summary>
        public YearMonth ToYearMonth() => IsEmpty ? default(YearMonth) : new YearMonth(from);

        public System.Collections.Generic.IEnumerator<Date> GetEnumerator()
        {
            if (IsEmpty)
                yield break;
            for (Date d = from; ; d++)
            {
                yield return d;
                if (d == to)
                    yield break;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(FromTo other) => this == other;
        public override bool Equals(object obj) => obj is FromTo f && this == f;
        public override int GetHashCode() => System.HashCode.Combine(from, to);

        public override string ToString() => IsEmpty ? "(empty)" : from.ToString() + ".." + to.ToString();

        public string ToString(string format, System.IFormatProvider provider) => ToString();
    }
}
