// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A calendar day. Stored as a day number where 0 means <see cref="Empty"/>.</summary>
    public struct Date : System.IComparable<Date>, System.IEquatable<Date>
    {
        // DateOnly.DayNumber + 1; 0 is Empty.
        private readonly int day;

        private Date(int dayNumberPlusOne)
        {
            day = dayNumberPlusOne;
        }

        public Date(int year, int month, int day)
        {
            this.day = new System.DateOnly(year, month, day).DayNumber + 1;
        }

        public static readonly Date Empty = default(Date);
        public static readonly Date MinValue = new Date(System.DateOnly.MinValue.DayNumber + 1);
        public static readonly Date MaxValue = new Date(System.DateOnly.MaxValue.DayNumber + 1);

        private System.DateOnly AsDateOnly()
        {
            if (day == 0)
                throw new System.InvalidOperationException("Date.Empty has no calendar value.");
            return System.DateOnly.FromDayNumber(day - 1);
        }

        private static Date FromDayNumber(long dayNumberPlusOne)
        {
            if (dayNumberPlusOne < MinValue.day || dayNumberPlusOne > MaxValue.day)
                throw new System.ArgumentOutOfRangeException(nameof(dayNumberPlusOne), "Date out of range.");
            return new Date((int)dayNumberPlusOne);
        }

        public int Year => AsDateOnly().Year;
        public int Month => AsDateOnly().Month;
        public int Day => AsDateOnly().Day;
        public System.DayOfWeek DayOfWeek => AsDateOnly().DayOfWeek;

        /// <summary>The Monday of this date's week.</summary>
        public Date FirstWeekDay
        {
            get
            {
                int offset = ((int)DayOfWeek + 6) % 7; // Monday 0 ... Sunday 6
                return this - offset;
            }
        }

        public System.DateTime ToDateTime() => AsDateOnly().ToDateTime(System.TimeOnly.MinValue);

        /// <summary>Reads "yyyy-MM-dd"; null, "" and "(empty)" give <see cref="Empty"/>.</summary>
        public static Date Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Trim() == "(empty)")
                return Empty;
            System.DateOnly d = System.DateOnly.ParseExact(text.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            return new Date(d.DayNumber + 1);
        }

        public static Date Min(Date a, Date b) => a.day <= b.day ? a : b;

        public static Date operator +(Date d, int days)
        {
            if (d.day == 0) throw new System.InvalidOperationException("Cannot add days to Date.Empty.");
            return FromDayNumber((long)d.day + days);
        }

        public static Date operator -(Date d, int days)
        {
            if (d.day == 0) throw new System.InvalidOperationException("Cannot subtract days from Date.Empty.");
            return FromDayNumber((long)d.day - days);
        }

        public static Date operator ++(Date d) => d + 1;

        public static bool operator ==(Date a, Date b) => a.day == b.day;
        public static bool operator !=(Date a, Date b) => a.day != b.day;
        public static bool operator <(Date a, Date b) => a.day < b.day;
        public static bool operator <=(Date a, Date b) => a.day <= b.day;
        public static bool operator >(Date a, Date b) => a.day > b.day;
        public static bool operator >=(Date a, Date b) => a.day >= b.day;

        public static explicit operator YearMonth(Date d) => new YearMonth(d);

        // Used by FromTo for day counts; not part of the host surface.
        internal int DayIndex => day;

        public int CompareTo(Date other) => day.CompareTo(other.day);
        public bool Equals(Date other) => day == other.day;
        public override bool Equals(object obj) => obj is Date d && d.day == day;
        public override int GetHashCode() => day;

        public override string ToString()
        {
            if (day == 0) return "(empty)";
            return AsDateOnly().ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
