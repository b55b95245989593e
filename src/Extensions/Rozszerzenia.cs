using Soneta.Types;

namespace dorbenor.timetracking.Extensions
{
    /// <summary>
    /// Date and range extensions used when overtime is settled for a whole year.
    /// </summary>
    public static class Rozszerzenia
    {
        /// <summary>
        /// The first day of the date's year.
        /// </summary>
        public static Date FirstDayYear(this Date data) => new Date(data.Year, 1, 1);

        /// <summary>
        /// The last day of the date's year.
        /// </summary>
        public static Date LastDayYear(this Date data) => new Date(data.Year, 12, 31);

        /// <summary>
        /// The range as a set of ranges holding it alone.
        /// </summary>
        public static Periods ToPeriods(this FromTo okres) => Periods.New(okres);
    }
}
