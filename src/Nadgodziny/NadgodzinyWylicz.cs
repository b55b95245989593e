namespace dorbenor.timetracking.place.Nadgodziny
{
    using Soneta.Kadry;
    using Soneta.Kalend;
    using Soneta.Place;
    using Soneta.Types;
    using dorbenor.timetracking.place.NadgodzinyOkres;

    public class NadgodzinyWylicz
    {
        private static ZestawienieNadgodzin Nadgodziny(FromTo okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin trybRozliczania, Pracownik prac) => new KalkulatorNadgodzin(new KalkulatorPracownika(prac).KalkPracy)
        {
            TrybRozliczania = trybRozliczania
        }.Nadgodziny(okres, Time.Zero);

        /// <summary>
        /// Overtime for a payslip component over the component's own range. Daily overtime is
        /// counted over that range; when the calendar settles daily overtime monthly, period
        /// overtime is counted over the settlement period of the calendar's month count, and only
        /// in the month that closes it.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(WypElement element, WypSkladnik składnik)
        {
            FromTo okres = składnik.Okres;
            if (okres == FromTo.Empty)
                return ZestawienieNadgodzin.Zero;
            FromTo okresowe = okres;
            if (element.Pracownik[okres.To].Etat.Kalendarz.Nadgodziny.DoboweMiesiecznie)
            {
                okresowe = KalkulatorNadgodzin.OkresRozliczaniaOkresowych(element.Pracownik, okres);
                if (okresowe.To != okres.To)
                    okresowe = FromTo.Empty;
            }
            if (okres == okresowe)
                return Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.Pełny, element.Pracownik);
            ZestawienieNadgodzin zestawienieNadgodzin = Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe, element.Pracownik);
            if (okresowe != FromTo.Empty)
                zestawienieNadgodzin += Nadgodziny(okresowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe, element.Pracownik);
            return zestawienieNadgodzin;
        }
    }
}
