// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>
    /// An immutable set of time-of-day intervals, kept as a sorted union of disjoint pieces.
    /// Every operation returns a new object; <see cref="Empty"/> is one shared instance that callers
    /// compare by reference.
    /// </summary>
    public class FromTimes
    {
        // Disjoint, sorted [start, end) pairs in minutes, end > start.
        private readonly System.Collections.Generic.List<(int Start, int End)> pieces;

        private FromTimes(System.Collections.Generic.List<(int Start, int End)> pieces)
        {
            this.pieces = pieces;
        }

        public static readonly FromTimes Empty = new FromTimes(new System.Collections.Generic.List<(int Start, int End)>());

        public static FromTimes New(FromTime ft) => Empty.Add(ft);

        /// <summary>A new set with the interval unioned in (overlapping or touching pieces merge).
        /// Intervals of zero or negative length add nothing.</summary>
        public FromTimes Add(FromTime ft)
        {
            int start = ft.From.TotalMinutes;
            int end = ft.To.TotalMinutes;
            var result = new System.Collections.Generic.List<(int Start, int End)>();
            if (end <= start)
            {
                result.AddRange(pieces);
                return new FromTimes(result);
            }
            bool placed = false;
            foreach (var p in pieces)
            {
                if (p.End < start)
                    result.Add(p);
                else if (p.Start > end)
                {
                    if (!placed) { result.Add((start, end)); placed = true; }
                    result.Add(p);
                }
                else
                {
                    start = System.Math.Min(start, p.Start);
                    end = System.Math.Max(end, p.End);
                }
            }
            if (!placed)
                result.Add((start, end));
            return new FromTimes(result);
        }

        /// <summary>A new set holding the parts that lie in both sets.</summary>
        public FromTimes Intersection(FromTimes other)
        {
            var result = new System.Collections.Generic.List<(int Start, int End)>();
            if (other != null)
            {
                foreach (var a in pieces)
                    foreach (var b in other.pieces)
                    {
                        int s = System.Math.Max(a.Start, b.Start);
                        int e = System.Math.Min(a.End, b.End);
                        if (e > s)
                            result.Add((s, e));
                    }
            }
            result.Sort();
            return new FromTimes(result);
        }

        /// <summary>Total length of the union; Time.Zero when empty.</summary>
        public Time Time
        {
            get
            {
                int total = 0;
                foreach (var p in pieces)
                    total += p.End - p.Start;
                return new Time(0, total);
            }
        }

        /// <summary>The latest end; Time.Zero when empty.</summary>
        public Time To => pieces.Count == 0 ? Time.Zero : new Time(0, pieces[pieces.Count - 1].End);

        public override string ToString()
        {
            if (pieces.Count == 0) return "(empty)";
            var parts = new System.Collections.Generic.List<string>();
            foreach (var p in pieces)
                parts.Add(new Time(0, p.Start).ToString() + "-" + new Time(0, p.End).ToString());
            return string.Join(", ", parts);
        }
    }
}
