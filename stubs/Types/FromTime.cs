// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>An interval of time of day: a start and a length.</summary>
    public struct FromTime : System.IEquatable<FromTime>
    {
        private readonly Time from;
        private readonly Time time;

        public FromTime(Time from, Time time)
        {
            this.from = from;
            this.time = time;
        }

        public Time From => from;

        /// <summary>The length of the interval.</summary>
        public Time Time => time;

        public Time To => from + time;

        public bool Equals(FromTime other) => from == other.from && time == other.time;
        public override bool Equals(object obj) => obj is FromTime f && Equals(f);
        public override int GetHashCode() => System.HashCode.Combine(from, time);
        public override string ToString() => from.ToString() + "-" + To.ToString();
    }
}
