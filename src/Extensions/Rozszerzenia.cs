using Soneta.Types;

namespace dorbenor.timetracking.Extensions
{
    /// <summary>
    /// Rozszerzenia daty i okresu używane przy rozliczaniu nadgodzin za cały rok.
    /// </summary>
    public static class Rozszerzenia
    {
        /// <summary>
        /// Pierwszy dzień roku, w którym leży data.
        /// </summary>
        public static Date FirstDayYear(this Date data) => new Date(data.Year, 1, 1);

        /// <summary>
        /// Ostatni dzień roku, w którym leży data.
        /// </summary>
        public static Date LastDayYear(this Date data) => new Date(data.Year, 12, 31);

        /// <summary>
        /// Okres jako zbiór okresów z jednym elementem.
        /// </summary>
        public static Periods ToPeriods(this FromTo okres) => Periods.New(okres);
    }
}
