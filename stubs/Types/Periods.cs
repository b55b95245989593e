// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>
    /// An ordered list of non-overlapping day ranges. Instances are immutable: every operation returns
    /// a new object. <see cref="Empty"/> is a shared empty instance.
    /// </summary>
    public class Periods : System.Collections.Generic.IEnumerable<FromTo>
    {
        private readonly System.Collections.Generic.List<FromTo> pieces;

        private Periods(System.Collections.Generic.List<FromTo> pieces)
        {
            this.pieces = pieces;
        }

        public static readonly Periods Empty = new Periods(new System.Collections.Generic.List<FromTo>());

        /// <summary>A list with the one range (no pieces when the range is empty).</summary>
        public static Periods New(FromTo okres)
        {
            var list = new System.Collections.Generic.List<FromTo>();
            if (okres != FromTo.Empty)
                list.Add(okres);
            return new Periods(list);
        }

        public int Count => pieces.Count;

        public int Days
        {
            get
            {
                int days = 0;
                foreach (FromTo p in pieces)
                    days += p.Days;
                return days;
            }
        }

        /// <summary>The last date; Date.Empty when there are no pieces.</summary>
        public Date To => pieces.Count == 0 ? Date.Empty : pieces[pieces.Count - 1].To;

        public FromTo this[int index] => pieces[index];

        /// <summary>The piece containing the date; FromTo.Empty when none does.</summary>
        public FromTo this[Date date]
        {
            get
            {
                foreach (FromTo p in pieces)
                    if (p.Contains(date))
                        return p;
                return FromTo.Empty;
            }
        }

        /// <summary>Splits the piece containing the date into [From, d-1] and [d, To]. No change when
        /// the date starts a piece or lies outside all pieces.</summary>
        public Periods Add(Date splitAt)
        {
            var list = new System.Collections.Generic.List<FromTo>();
            foreach (FromTo p in pieces)
            {
                if (p.Contains(splitAt) && p.From != splitAt)
                {
                    list.Add(new FromTo(p.From, splitAt - 1));
                    list.Add(new FromTo(splitAt, p.To));
                }
                else
                    list.Add(p);
            }
            return new Periods(list);
        }

        /// <summary>Union: pieces overlapping the added range merge with it; others stay separate.</summary>
        public static Periods operator +(Periods p, FromTo f)
        {
            var list = new System.Collections.Generic.List<FromTo>();
            if (!ReferenceEquals(p, null))
                list.AddRange(p.pieces);
            if (f == FromTo.Empty)
                return new Periods(list);
            Date from = f.From, to = f.To;
            var result = new System.Collections.Generic.List<FromTo>();
            foreach (FromTo piece in list)
            {
                if (piece.IsIntersected(new FromTo(from, to)))
                {
                    if (piece.From < from) from = piece.From;
                    if (piece.To > to) to = piece.To;
                }
                else
                    result.Add(piece);
            }
            result.Add(new FromTo(from, to));
            result.Sort((a, b) => a.From.CompareTo(b.From));
            return new Periods(result);
        }

        /// <summary>Clips every piece to the range, dropping pieces left empty.</summary>
        public static Periods operator *(Periods p, FromTo f)
        {
            var list = new System.Collections.Generic.List<FromTo>();
            if (!ReferenceEquals(p, null))
                foreach (FromTo piece in p.pieces)
                {
                    FromTo cut = piece * f;
                    if (cut != FromTo.Empty)
                        list.Add(cut);
                }
            return new Periods(list);
        }

        /// <summary>Merges overlapping or touching pieces.</summary>
        public Periods ToFlat()
        {
            var list = new System.Collections.Generic.List<FromTo>();
            foreach (FromTo piece in pieces)
            {
                if (list.Count > 0)
                {
                    FromTo last = list[list.Count - 1];
                    if (piece.From.DayIndex <= last.To.DayIndex + 1)
                    {
                        list[list.Count - 1] = new FromTo(last.From, piece.To > last.To ? piece.To : last.To);
                        continue;
                    }
                }
                list.Add(piece);
            }
            return new Periods(list);
        }

        /// <summary>Splits every piece at month boundaries.</summary>
        public Periods BreakByMonth()
        {
            var list = new System.Collections.Generic.List<FromTo>();
            foreach (FromTo piece in pieces)
            {
                Date start = piece.From;
                while (true)
                {
                    Date monthEnd = new YearMonth(start).LastDay;
                    if (monthEnd >= piece.To)
                    {
                        list.Add(new FromTo(start, piece.To));
                        break;
                    }
                    list.Add(new FromTo(start, monthEnd));
                    start = monthEnd + 1;
                }
            }
            return new Periods(list);
        }

        /// <summary>True when the list is exactly that one piece; an empty list equals FromTo.Empty.</summary>
        public static bool operator ==(Periods p, FromTo f)
        {
            int count = ReferenceEquals(p, null) ? 0 : p.pieces.Count;
            if (count == 0)
                return f == FromTo.Empty;
            return count == 1 && p.pieces[0] == f;
        }

        public static bool operator !=(Periods p, FromTo f) => !(p == f);

        public static bool operator ==(Periods a, Periods b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            if (a.pieces.Count != b.pieces.Count) return false;
            for (int i = 0; i < a.pieces.Count; i++)
                if (a.pieces[i] != b.pieces[i])
                    return false;
            return true;
        }

        public static bool operator !=(Periods a, Periods b) => !(a == b);

        public override bool Equals(object obj) => obj is Periods other && this == other;

        public override int GetHashCode()
        {
            var hash = new System.HashCode();
            foreach (FromTo piece in pieces)
                hash.Add(piece);
            return hash.ToHashCode();
        }

        public System.Collections.Generic.IEnumerator<FromTo> GetEnumerator() => pieces.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString()
        {
            if (pieces.Count == 0) return "(empty)";
            var parts = new System.Collections.Generic.List<string>();
            foreach (FromTo piece in pieces)
                parts.Add(piece.ToString());
            return string.Join(", ", parts);
        }
    }
}
